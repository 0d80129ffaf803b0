/*
 * Exports one accounting book from a remote HTTP service into a single XML file under a per-user
 * folder, with a login step that lists the available books. Login calls the service, fills a
 * ListView with the books and sets FilePath. ExportOneAcct then fetches the book header, the
 * subjects, the assist items, vouchers period by period, opening balances, fixed asset types and
 * fixed asset cards in that order. Each Append step reloads the XML from disk, adds one section
 * and saves it again. Earlier steps fill shared dictionaries (dctLevel, dctKMDM, dctKMFZHS,
 * dctACCTNAME, dctASSISTITEMS) that later steps read, so the call order matters and Login must run
 * before any export.
 */
using System;
using System.IO;
using System.Web;
using System.Net;
using System.Xml;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RestSharp;
namespace rensavio
{
    /// <summary>
    /// One instance carries state from Login into ExportOneAcct: credentials, FilePath, the XML
    /// document and several lookup dictionaries. companyNAME and dctACCTNAME are only added to, so
    /// entries from earlier calls on the same instance stay in them.
    /// </summary>
    public class CYDZERPExporter : ObvaLor.IAcctExporter
    {
        /// <summary>
        /// Sent as the etype query value on every request this class builds, both at login and for
        /// each export stage.
        /// </summary>
        int iType = 999;
        /// <summary>
        /// Set by Login; curUsername names the output folder and is sent as the username value from
        /// the subject request onward.
        /// </summary>
        private string curUsername;
        private string curPassword;
        /// <summary>
        /// Always returns false and leaves pbVerify untouched, so no verification image is shown
        /// for this exporter.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            return false;
        }

        /// <summary>
        /// Rebuilds the book list from the login response: one row per usable entry, with accountId
        /// as the row text and subNumber, the cleaned subName and companyid as subitems. Entries
        /// that are not JSON objects, that have Step "0", or whose accountId is empty are dropped.
        /// A name that is already in companyNAME gets the array index appended, so two books named
        /// "ABC" at indexes 0 and 3 show as "ABC" and "ABC3".
        /// </summary>
        void RefreshAcctList(JArray ja, ref ListView lvAcct)
        {
            // Clearing first and wrapping the additions in BeginUpdate/EndUpdate makes the control
            // repaint once, after every row is added.
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            string ystr = "";
            for (int i = 0; i < ja.Count; i++)//galrivik 2.2后添加账套启停状态，启用状态可登录
            {
                JObject jo;
                try
                {
                    // A non-object element makes this cast throw; the catch skips that element
                    // rather than ending the whole list.
                    jo = (JObject)ja[i];
                }
                catch (Exception ex)
                {
                    continue;
                }
                // The Property check is needed because indexing a missing key gives null and
                // ToString would throw; entries with no Step at all are kept.
                if (jo.Property("Step") != null && jo["Step"].ToString() == "0") continue;
                ListViewItem lvItem = new ListViewItem();
                if (jo["accountId"].ToString() != "")
                {
                    lvItem.Text = jo["accountId"].ToString();

                    // Newlines become spaces so that each name stays on a single line in the list.
                    string ytn = jo["subName"].ToString().Replace('\n', ' ');
                    string num = jo["subNumber"].ToString().Replace('\n', ' ');
                    ytn = ytn.Replace('.', ' ');//金蝶k3中不接受公司名称中存在'.'
                    ytn = ytn.Replace('?', ' ');//金蝶K3中不接受公司名称包含特殊字符的，不直接导入的情况下（中心仅支持一个工作中心），KIS和标蜜字符没有硬性规定。
                    // Together with the two replacements above, "A.B*C?" becomes "A B C ".
                    ytn = ytn.Replace('*', ' ');
                    string companyid = jo["companyid"].ToString();
                    // The check only tells whether the cleaned name was seen before; the value
                    // written to ystr is not used.
                    if(companyNAME.TryGetValue(ytn,out ystr))
                    {
                        ytn += i.ToString();
                    }
                    // The key stored is the final, possibly suffixed, name, and it persists across
                    // logins on this instance.
                    companyNAME[ytn] = ytn;
                    lvItem.SubItems.Add(num);
                    lvItem.SubItems.Add(ytn);
                    lvItem.SubItems.Add(companyid);
                    lvAcct.Items.Add(lvItem);
                }

            }
            lvAcct.EndUpdate();
        }
        /// <summary>
        /// Returns "" after filling the list, "LoginFail" when the service replies with exactly
        /// "555", and "LoginZWY" when the request itself throws; the last two show a message box
        /// first. The response may be an object with data.items or a bare array, and both forms are
        /// handled.
        /// </summary>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno,string verifycode)
        {
            curUsername = username;
            curPassword = password;



            // ssername is sent by ExportOneAcct in its first request, so Login has to run before
            // any export.
            ssername = username;
            priseno = enterpriseno;
            // Only the user name and password are escaped with Uri.EscapeDataString; enterpriseno
            // and verifycode are placed into the query as given.
            string galrivikURL = ObvaLor.Program.IP + "/login?webdisplay=0&loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&entno=" + enterpriseno + "&verifycode=" + verifycode + "&etype=" + iType.ToString();
            string jsonResult = "";


            try
            {
                jsonResult = ObvaLor.CommonUtils.CommonLogin(galrivikURL);
            }
            catch (Exception ee)
            {
            
                MessageBox.Show(ee.Message);
                return "LoginZWY";
                
            }



            // Turns None tokens into JSON null so the parser accepts them; for example ': None'
            // becomes ':null', and the leading space is removed too.
            jsonResult = jsonResult.Replace(" None", "null");
            if (jsonResult == "555")
            {
                MessageBox.Show("云代账账号密码不正确");
                return "LoginFail";
            }
            JObject oAcct = null;
            JArray oYtxm = null;
            // A response whose top-level value is an array makes the cast to JObject throw; the
            // catch then parses the same text again as a JArray. Text that is neither form makes
            // that second cast throw out of Login.
            try
            {
                oAcct = (JObject)JsonConvert.DeserializeObject(jsonResult);
            }
            catch (Exception ex)
            {
                oYtxm = (JArray)JsonConvert.DeserializeObject(jsonResult);
            }

            if(oAcct !=null)
            {
                // When data.items is absent, RefreshAcctList is not called and the ListView keeps
                // whatever rows it already had.
                oYtxm = (JArray)oAcct["data"]["items"];
                if (oYtxm != null)
                {
                    RefreshAcctList(oYtxm, ref lvAcct);
                }
            }
            else
            {
                RefreshAcctList(oYtxm, ref lvAcct);
            }
            // The trailing backslash matters because every XML step builds its path as FilePath +
            // FileName + ".xml". This field is only set when Login reaches this line.
            FilePath = ObvaLor.MainConfig.FILE_PATH + "\\" + curUsername + "\\";

            return "";
        }

        private string FilePath;
        /// <summary>
        /// Taken from the book header's userName and used as the maker in a voucher row when the
        /// voucher's own maker is empty.
        /// </summary>
        private string makerName;
        /// <summary>
        /// Shared by every Append method; CreateExportXMLFile creates it, and each later step
        /// reloads it from disk before adding to it.
        /// </summary>
        private XmlDocument xmldoc;
        private XmlElement xmlelem;
        private bool bVer20 = false;
        private bool newVer20 = false;
        /// <summary>
        /// Set by CreateExportXMLFile from accountingSystemName. AppendAccountToXML reads it: value
        /// 2 sets is2020KMLX, and value 3 selects GetMFByKMDM for the category column.
        /// </summary>
        private int KJType = 1;//1,新企业会计系统,2行业会计,3民非会计
        /// <summary>
        /// Maps an original subject fullNumber to its assist class label. It is rebuilt by
        /// AppendAccountToXML and read by the voucher and balance writers.
        /// </summary>
        Dictionary<string, string> dctKMFZHS = new Dictionary<string, string>();
        /// <summary>
        /// Maps each output subject code to "name_level"; AppendFixedAssetsToXML splits these
        /// values on '_' to find subjects by name and by level 1.
        /// </summary>
        Dictionary<string, string> dctACCTNAME = new Dictionary<string, string>();
        /// <summary>
        /// Maps an assist item aid to "acName\tnumber\tname", as built by GetAssistItems.
        /// </summary>
        Dictionary<string, string> dctASSISTITEMS = new Dictionary<string, string>();
        /// <summary>
        /// Maps a subject level to its full code length, counted from the start of the code; it is
        /// produced by GetMaxLevelLen.
        /// </summary>
        Dictionary<int, int> dctLevel = new Dictionary<int, int>();
        Dictionary<string, string> dctVoucherNum;
        /// <summary>
        /// Maps an original subject code to its padded output code; vouchers and balances pass
        /// their codes through it so they match the subject rows.
        /// </summary>
        Dictionary<string, string> dctKMDM = new Dictionary<string, string>();
        /// <summary>
        /// Filled by AppendFixedAssetTypesToXML, mapping a type id to its propertyCName.
        /// </summary>
        Dictionary<string, string> FATypes = new Dictionary<string, string>();
        /// <summary>
        /// Names already shown in the book list; RefreshAcctList uses it to make duplicates unique.
        /// </summary>
        Dictionary<string, string> companyNAME = new Dictionary<string, string>();
        string priseno = "";
        string ssername = "";
        /// <summary>
        /// Starts a new XML document with an EXPDATA root, writes the book header and the twelve
        /// period rows, and saves it to FilePath + FileName + ".xml", replacing any older file.
        /// Every other Append method loads this file, so this must run first in an export.
        /// </summary>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            xmldoc = new XmlDocument();
            XmlDeclaration xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            ObvaLor.Program.AppendXMLNode(xmldoc, root, "AISNAME", FileName);
            // Both the AISNAME and COMANYNAME nodes get the book name that was passed in as
            // FileName.
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "COMANYNAME", FileName);
            // userName is optional; when it is missing, makerName keeps its earlier value.
            if (oBaseInfo.ContainsKey("userName"))
            {
                makerName = oBaseInfo["userName"].ToString();
            }
            int iStartYear = Convert.ToInt32(oBaseInfo["startYear"].ToString());
            int iStartPeriod = Convert.ToInt32(oBaseInfo["startPeriod"].ToString());
            // STARTDATE is yyyyMM followed by "01"; start year 2023 and period 4 give 202304 and
            // then "20230401".
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "STARTDATE", ((iStartYear * 100) + iStartPeriod).ToString() + "01");
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "STARTPERIOD", iStartPeriod.ToString());
            int iCurrYear = Convert.ToInt32(oBaseInfo["currentYear"].ToString().Trim());
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "CURRYEAR", iCurrYear.ToString());
            int iCurrPeriod = Convert.ToInt32(oBaseInfo["currentPeriod"].ToString().Trim());
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "CURRPERIOD", iCurrPeriod.ToString());
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "VERSIONS", ObvaLor.Program.Versions);
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "SOFTNAME", "云代帐ERP版");
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "SOFTVER", "1.0");
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "ISNEW", "1");
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "PERIODBYMONTH", "1");

            // These header values are fixed literals and are written the same way for every book.
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "CLOSED", "True");
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "CASHACCT", "1001");
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "BANKACCT", "1002");
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "ASSETACCT", "1601");
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "DEPRACCT", "1602");
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "EARNACCT", "3103");
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "EARNDIVACCT", "3104");
            string strKJTypeName = oBaseInfo["accountingSystemName"].ToString();
            // accountingSystemName "3" gives XKJ.Normal with KJType 2, "4" gives MF.Normal with
            // KJType 3, and any other value gives XQY.Normal with KJType 1.
            if (strKJTypeName == "3")
            {
                strKJTypeName = "XKJ.Normal";
                KJType = 2;
            }
            else if (strKJTypeName == "4")
            {
                strKJTypeName = "MF.Normal";
                KJType = 3;
            }
            else
            {
                strKJTypeName = "XQY.Normal";
                KJType = 1;
            }

            ObvaLor.Program.AppendXMLNode(xmldoc, root, "DBTYPE", strKJTypeName);

            ObvaLor.Program.AppendXMLNode(xmldoc, root, "PERIODCOUNT", "12");
            // Gregorian leap rule: 2024 and 2000 count as leap years, 1900 does not. Only the
            // start year is tested.
            bool bISLeap = (iStartYear % 400 == 0 || ((iStartYear % 4 == 0) && (iStartYear % 100 != 0)));
            // Writes PERIOD1 to PERIOD12 as "month,first day,last day", always dated in the start
            // year and never in the current year.
            for (int i = 1; i <= 12; i++)
            {
                switch (i)
                {
                    case 1:
                    case 3:
                    case 5:
                    case 7:
                    case 8:
                    case 10:
                    case 12:
                        {
                            // Months with 31 days; for a 2023 start, PERIOD10 is
                            // "10,20231001,20231031".
                            ObvaLor.Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(), i.ToString() + "," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "31");
                        }
                        break;
                    case 2:
                        // February ends on the 29th in a leap year, so for a 2024 start this
                        // writes "2,20240201,20240229".
                        if (bISLeap)
                            ObvaLor.Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + iStartYear.ToString() + "0201," + iStartYear.ToString() + "0229");
                        else
                            ObvaLor.Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + iStartYear.ToString() + "0201," + iStartYear.ToString() + "0228");
                        break;
                    default:
                        // The remaining months have 30 days; for a 2023 start, PERIOD4 is
                        // "4,20230401,20230430".
                        ObvaLor.Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(), i.ToString() + "," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "30");
                        break;
                }

            }

            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// The oAccounts argument is not read (ExportOneAcct passes null). The method writes the
        /// currency column header and three fixed tab-separated rows, and only RMB is flagged with
        /// 1 in the base-currency column.
        /// </summary>
        private void AppendCurrencyToXML(string FileName, JArray oAccounts)
        {
            // Reloading from disk picks up the sections saved by the previous steps before this
            // one adds its own.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");//货币字段
            XmlElement CurRecords = xmldoc.CreateElement("CURRECORDS");
            ObvaLor.Program.AppendXMLNode(xmldoc, CurRecords, "CUR", "RMB\t人民币\t1\t*\t");
            ObvaLor.Program.AppendXMLNode(xmldoc, CurRecords, "CUR", "USD\t美元\t0\t*\t");
            ObvaLor.Program.AppendXMLNode(xmldoc, CurRecords, "CUR", "HKD\t港币\t0\t*\t");
            root.AppendChild(CurRecords);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Writes the level count and the per-level length string computed by GetMaxLevelLen.
        /// </summary>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "ACCTLEVEL", iMaxLevel.ToString());
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Finds the longest fullNumber seen at each level and builds a length pattern such as
        /// "4,2,2" (first-level length, then the increment of each later level). The subjects must
        /// list parents before children, since dic[iThisLevel - 1] and dic[2] are indexed directly.
        /// </summary>
        private Dictionary<int, int> GetMaxLevelLen(JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            //使用Dictionary记录每个级次科目代码的最大长度
            Dictionary<int, int> dic = new Dictionary<int, int>();
            iMaxLevel = 0;
            int iMod = 0;
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAcct = (JObject)oAccounts[i];
                int iThisLevel = Convert.ToInt32(oAcct["level"]);
                string sfullnum = oAcct["fullNumber"].ToString();
                // Once at least two levels are recorded, a level-2 code more than one character
                // longer than the stored level-2 length is counted as level 3. For example, with
                // dic[2]=6, an 8-character level-2 code is treated as level 3.
                if (dic.Count() > 1)
                {
                    if (iThisLevel == 2 && sfullnum.Length - dic[2] > 1)
                    {
                        iThisLevel = 3;
                    }
                }
                if (iThisLevel > iMaxLevel) iMaxLevel = iThisLevel;
                int ilen = sfullnum.Trim().Length;
                int iStoredLen = 0;
                dic.TryGetValue(iThisLevel, out iStoredLen);
                // TryGetValue leaves iStoredLen at 0 for a level not yet seen, so the first code
                // at each level always sets the length.
                if (iStoredLen == 0 || ilen > iStoredLen)
                {
                    dic[iThisLevel] = ilen;
                }
                if (iThisLevel > 2)
                {
                    // When a level's step from the level above differs from the step between
                    // levels 1 and 2, iMod takes the larger of the two steps. Each later mismatch
                    // overwrites it, so the last one wins.
                    if (dic[iThisLevel] - dic[iThisLevel - 1] != dic[2] - dic[1])
                    {
                        if (dic[iThisLevel] - dic[iThisLevel - 1] > dic[2] - dic[1])
                            iMod = dic[iThisLevel] - dic[iThisLevel - 1];
                        else
                            iMod = dic[2] - dic[1];
                    }

                }

            }
            for (int i = 2; i <= iMaxLevel; i++)//处理长度大于2级时，多出一级长度且级间长度不相等的科目级次，通过计算补齐。这在现实中也出现过
            {
                if (iMod != 0)
                {
                    // Rebuilds every level from 2 up with an even step. With lengths 4,6,8,11,
                    // level 4's step of 3 sets iMod to 3, giving dic[3]=9 and dic[4]=12, and the
                    // pattern becomes "4,2,3,3".
                    dic[i] = (iMod * (i - 2)) + dic[2];
                }
            }
            //生成全账套长度代码格式
            for (int i = 1; i <= iMaxLevel; i++)
            {
                if (i == 1)
                    AcctLvStr = dic[i].ToString();
                else
                    AcctLvStr = AcctLvStr + "," + (dic[i] - dic[i - 1]).ToString();
            }


            // The caller stores the returned map as dctLevel, and AppendAccountToXML uses it to
            // choose the target length for each code.
            return dic;
        }
        /// <summary>
        /// Called only for codes shorter than their level's target length. A level-1 code is
        /// left-padded with 'A'. A deeper code keeps its parent prefix (the remapped parent if
        /// dctKMDM has one) and left-pads its own segment with 'a' to the level's step. With
        /// priorLevelLen 4, currLevelLen 6 and code "10021", the result is "1002a1".
        /// </summary>
        private string GetPaddingKMDM(int priorLevelLen, int currLevelLen, string parentLevelLen, int iLevel, string KMDM)
        {
            //金蝶K3 O8.0中科目代码不允许重复，即一级代码与二级代码不能由相同的字符组成，如一级代码为307,007，则无效；
            //由于ERP企业管理系统中多个公司共用一个科目体系软（kis商贸ERP），科目代码格式严格，统一的科目中级次间长度也必须一致。
            //为了处理上述两个问题，引入金蝶k3科目查询时，科目全编码是汉字格式问题来实现如下处理逻辑：
            //1.统一数据格式，分两种情况考虑：账套代码格式一致和不一致。
            //1.1账套科目代码格式一致且个科目代码不超过母账套长度，只需要按级次将多余长度部分以 ‘a'补齐。（这是主流格式）
            //1.2账套科目代码格式存在差异种类较多，如
            //<1>同一级次的科目代码位数不统一，且科目代码不超过母账套长度，无法通过补齐处理，需转换。
            //<2>同一账套中存在多级次长度不连续【如二级为2级，三级为5级，四级为10级】的级次使用，这是目前发现最恶心的，即科目代码别随便乱改（相信做会计都这么认为吧）。


            String DefaultStr = "a";
            if (iLevel == 1)
            {
                // For example, "101" with currLevelLen 4 becomes "A101". PadLeft never shortens,
                // so a longer code comes back unchanged.
                return KMDM.PadLeft(currLevelLen, 'A');
            }
            else
            {
                string[] sPrtKMLen = parentLevelLen.Split(new char[] { ',' });
                // The parent prefix length is the length of the second-to-last comma-separated
                // element of the path, so the path must contain at least two elements.
                int iPtLen = (sPrtKMLen[sPrtKMLen.Length - 2]).Length;
                string upKMDM = KMDM.Substring(0, iPtLen);

                string sOldPrtKMDM = upKMDM;
                if (dctKMDM.TryGetValue(upKMDM, out string ChangedKMDM))
                {
                    upKMDM = ChangedKMDM;
                }
                int icurrlen = 0;
                string lvLenstr = "";
                if (sOldPrtKMDM != upKMDM)
                {
                    // When the parent was remapped, such as "101" to "A101", the whole rest of the
                    // code after the old prefix is kept. Code "10101" then becomes "A101" plus
                    // "01".
                    lvLenstr = KMDM.Substring(iPtLen);
                }
                else
                {
                    // The segment length is clipped to the code. Code "10021" with priorLevelLen 4
                    // and currLevelLen 6 takes 5-4=1 character, "1".
                    icurrlen = currLevelLen > KMDM.Length ? KMDM.Length - priorLevelLen : currLevelLen - priorLevelLen;
                    lvLenstr = KMDM.Substring(priorLevelLen, icurrlen);
                }

                return upKMDM + lvLenstr.PadLeft(currLevelLen - priorLevelLen, DefaultStr[0]);
            }

        }
        /// <summary>
        /// Writes one ACCT row per subject and rebuilds dctKMDM and dctKMFZHS from scratch, both
        /// keyed by the original fullNumber. dctLevel must come from GetMaxLevelLen on the same
        /// array, because every subject's level is looked up in it.
        /// </summary>
        private void AppendAccountToXML(string FileName, JArray oAccounts, Dictionary<int, int> dctLevel)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "ACCTFIELD", "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别,是否数量金额辅助核算,是否往来核算,核算项目类别");//科目字段
            XmlElement acctRecords = xmldoc.CreateElement("ACCTRECORDS");

            string sFZHS = "";

            bool is2020KMLX = false;
            if (KJType == 2)//行业会计是2020后的规范
            {
                is2020KMLX = true;
            }
            dctLevel[0] = 0;
            int iLevel = 2;
            int iPriorLevel = 0;
            string sPrtKMDM = "";



            dctKMDM = new Dictionary<string, string>();
            dctKMFZHS = new Dictionary<string, string>();

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAcct = (JObject)oAccounts[i];
                // Subjects whose groupID is "0" get no row, no code mapping and no assist class.
                if(oAcct["groupID"].ToString()=="0")
                {
                    continue;
                }
                sFZHS = "";
                string sKmmc = oAcct["name"].ToString();
                // These checks run in order and each true flag overwrites the one before, so when
                // several are set the last one wins (for example "存货" over "客户").
                if (oAcct["isAssistingSupplier"].ToString() == "True") sFZHS = "供应商";
                if (oAcct["isAssistingCustom"].ToString() == "True") sFZHS = "客户";
                if (oAcct["isAssistingEmp"].ToString() == "True") sFZHS = "职员";
                if (oAcct["isAssistingDept"].ToString() == "True") sFZHS = "部门";
                if (oAcct["isAssistingProject"].ToString() == "True") sFZHS = "项目";
                if (oAcct["isAssistingInventory"].ToString() == "True") sFZHS = "存货";

                // A custom assist setting replaces any flag-based class with the raw text of the
                // assistings field.
                if (oAcct["isCustomAssisting"].ToString() == "True")
                    sFZHS = oAcct["assistings"].ToString();

                int iorglen = Convert.ToInt32(oAcct["level"]);
                // Throws KeyNotFoundException if a subject's level is not in dctLevel; the caller
                // reports that as a subject data failure.
                int ioutlvdmlen = dctLevel[iorglen];

                string sinsertKMDM = ((JObject)oAccounts[i])["fullNumber"].ToString().Trim();
                string skglevel = "";
                bool isLV1 = false;
                if (sPrtKMDM == "")
                {
                    sPrtKMDM = sinsertKMDM;
                }
                string sCurrency = "RMB";
                if (oAcct["currencyName"].ToString() != "")
                {
                    sCurrency = oAcct["currencyName"].ToString();
                }
                // Only codes shorter than their level's target length are rewritten and recorded
                // in dctKMDM; codes of equal or greater length pass through unchanged.
                if (sinsertKMDM.Length < ioutlvdmlen)
                {
                    string sParentLevelKMDM = ((JObject)oAccounts[i])["path"].ToString();
                    int iPriorClenLv = iorglen == 1 ? 0 : dctLevel[iorglen - 1];
                    sinsertKMDM = GetPaddingKMDM(iPriorClenLv, ioutlvdmlen, sParentLevelKMDM, iorglen, sinsertKMDM);
                    dctKMDM[((JObject)oAccounts[i])["fullNumber"].ToString()] = sinsertKMDM;//加入代码映射表

                    iLevel = iorglen;
                    sPrtKMDM = sinsertKMDM;
                    if (iorglen == 1) isLV1 = true;
                }
                // isLV1 is set only for level-1 codes that were padded. Those use "1001" for the
                // category lookup, while other subjects use their own output code.
                if (isLV1) skglevel = "1001"; else skglevel = sinsertKMDM;//1级科目关联是上级的科目【1001】
                // Keyed by the original code because voucher entries and balances arrive with
                // original codes and look this up before remapping.
                if (sFZHS != "") dctKMFZHS[((JObject)oAccounts[i])["fullNumber"].ToString()] = sFZHS;
                dctACCTNAME[sinsertKMDM] = sKmmc+"_"+ iorglen.ToString();
                // The fields follow ACCTFIELD order: code, level, name, category, "D" when dc is
                // True and "C" otherwise, unit, currency, quantity flag, a fixed "False", and the
                // assist class, followed by a trailing tab.
                ObvaLor.Program.AppendXMLNode(xmldoc, acctRecords, "ACCT", sinsertKMDM + "\t" + iorglen.ToString() + "\t"
                    + ObvaLor.Program.TrimTabKey(sKmmc) + "\t" + (KJType==3?ObvaLor.Program.GetMFByKMDM(skglevel, sKmmc): ObvaLor.Program.GetKMLBByKMDM(skglevel, sKmmc,is2020KMLX)) + "\t"
                    + (oAcct["dc"].ToString() == "True" ? "D" : "C") + "\t" + oAcct["unit"].ToString() + "\t"
                    + sCurrency + "\t"
                    + (oAcct["isQty"].ToString() == "True" ? "True" : "False") + "\t"
                    + "False" + "\t"
                    + sFZHS + "\t"
                    );
            }
            root.AppendChild(acctRecords);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Returns false and leaves both refs unchanged when sID is unknown. Otherwise it splits
        /// the stored "class\tnumber\tname" value and returns its second and third parts.
        /// </summary>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode, ref string sItemName)
        {
            string s;
            if (dctItems.TryGetValue(sID, out s))
            {
                s = dctItems[sID];
                string[] sDetail = Regex.Split(s, "\t", RegexOptions.IgnoreCase);
                sItemCode = sDetail[1];
                sItemName = sDetail[2];
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Builds the aid lookup used for vouchers and balances. Missing acName, number or name
        /// fields become empty text in the stored value, and a repeated aid keeps the last entry.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dct = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject job = (JObject)jA[i];
                dct[job["aid"].ToString()] = (job["acName"])?.ToString() + "\t" + job["number"]?.ToString() + "\t" + job["name"]?.ToString();
            }
            return dct;
        }
        /// <summary>
        /// Creates the empty VOUCHERRECORDS container. It must be saved before AppendVoucherToXML,
        /// which selects that node and adds rows to it.
        /// </summary>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称,存货规格,存货单位");//凭证字段
            //"结算方式和结算号列内容过多将造成金蝶无法开帐"
            XmlElement voucherRecords = xmldoc.CreateElement("VOUCHERRECORDS");
            root.AppendChild(voucherRecords);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Adds one VOUCHER row per entry of every voucher in the array. dctKMFZHS, dctKMDM and
        /// dctASSISTITEMS must already hold the results of the subject and assist item steps.
        /// </summary>
        private void AppendVoucherToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oRecord = (JObject)oAccounts[i];
                JArray voucherEntries = (JArray)oRecord["voucherEntries"];
                string sGroupName = oRecord["groupName"].ToString();
                for (int j = 0; j < voucherEntries.Count; j++)
                {
                    string sFZHS = "";
                    string sItemNumber = "";
                    string sItemName = "";
                    string sItemSpec = "";
                    string sItemUnit = "";
                    string sCurrency = "RMB";
                    JObject oCont = (JObject)voucherEntries[j];
                    // The date is parsed with the current culture and written as yyyy-MM-dd.
                    string ssdate = Convert.ToDateTime(oRecord["date"].ToString()).ToString("yyyy-MM-dd");
                    // Only the text before the first ':' is kept as the currency code; empty text
                    // or "{}" leaves the entry in RMB.
                    if (oCont["currency"].ToString() != "" && oCont["currency"].ToString() != null && oCont["currency"].ToString() != "{}")
                    {
                        sCurrency = oCont["currency"].ToString().Split(new char[] { ':' })[0];
                    }

                    int period = Convert.ToInt32(oRecord["period"].ToString());
                    string bookrate = "1";

                    string[] mccodename = Regex.Split(oCont["accountName"].ToString().Trim(), "  ", RegexOptions.IgnoreCase);

                    string sKM = oCont["accountNumber"].ToString();
                    // The assist class lookup uses the original account number, which is why the
                    // remap through dctKMDM happens only further down.
                    if (dctKMFZHS.TryGetValue(sKM, out sFZHS))
                    {
                        sFZHS = dctKMFZHS[sKM];
                        string assisID = string.Empty;
                        // The class label decides which entry field holds the item ID; any class
                        // not listed here, such as a custom one, reads itemId.
                        if (sFZHS == "客户")
                        {
                            assisID = oCont["customId"].ToString();
                        }
                        else if (sFZHS == "部门")
                        {
                            assisID = oCont["deptId"].ToString();
                        }
                        else if (sFZHS == "职员")
                        {
                            assisID = oCont["empId"].ToString();
                        }
                        else if (sFZHS == "存货")
                        {
                            assisID = oCont["inventoryId"].ToString();
                            sItemUnit = oCont["unit"].ToString();
                            sItemSpec = oCont["spec"].ToString();
                        }
                        else if (sFZHS == "项目")
                        {
                            assisID = oCont["projectId"].ToString();
                        }
                        else if (sFZHS == "供应商")
                        {
                            assisID = oCont["supplierId"].ToString();
                        }
                        else
                        {
                            assisID = oCont["itemId"].ToString();
                        }
                        if ("00000000-0000-0000-0000-000000000000" == assisID) assisID = oCont["itemId"].ToString();//ERP中暂存问题。
                        // The return value is ignored, so an unknown ID leaves the item number and
                        // name empty in the row.
                        GetAssisItemFromID(assisID, ref dctASSISTITEMS, ref sItemNumber, ref sItemName);
                    }


                    // Debit and credit are added together, with empty values counted as 0. Debit
                    // 100 and credit "" give 100, which fills the original-amount column and
                    // decides whether the row is written at all.
                    decimal debitAmt = Convert.ToDecimal(oCont["debit"].ToString() == "" ? "0" : oCont["debit"]) + Convert.ToDecimal(oCont["credit"].ToString() == "" ? "0" : oCont["credit"]);
                    decimal debitQty = Convert.ToDecimal(oCont["debitQty"].ToString() == "" ? "0" : oCont["debitQty"]) + Convert.ToDecimal(oCont["creditQty"].ToString() == "" ? "0" : oCont["creditQty"]);
                    
                    string sabstrct = ObvaLor.Program.TrimTabKey(oCont["summary"].ToString());
                    // Only the first entry of a voucher gets the "空摘要" placeholder for a blank
                    // summary; later blank entries stay blank.
                    if (j == 0 && sabstrct.Trim().Length < 1) sabstrct = "空摘要";
                    string sNewKMDM = "";
                    if (dctKMDM.TryGetValue(sKM, out sNewKMDM))
                        sKM = dctKMDM[sKM];
                    // The length test uses the trimmed summary but cuts the untrimmed text; a
                    // 300-character summary is cut to 253 characters.
                    if (sabstrct.Trim().Length > 255) sabstrct = sabstrct.Substring(0, 253);


                    // Entries whose debit and credit together come to zero produce no row.
                    if (debitAmt != 0)
                    {
                        // The columns follow VOUCHERFIELD order. checker fills the reviewer column
                        // and checked the poster column, the posted flag is fixed at "False", and
                        // the two settlement columns are left empty.
                        ObvaLor.Program.AppendXMLNode(xmldoc, root, "VOUCHER",
                            period.ToString() + "\t" + ssdate + "\t" + sGroupName
                            + "\t" + oRecord["number"].ToString() + "\t" + sabstrct + "\t"
                            + sKM
                            + "\t" + sCurrency + "\t" + bookrate + "\t" + debitAmt.ToString() + "\t"
                            + (oCont["debit"].ToString() == "" ? "0" : oCont["debit"]).ToString() + "\t"
                            + (oCont["credit"].ToString() == "" ? "0" : oCont["credit"]).ToString() + "\t"
                            + debitQty.ToString() + "\t"
                            + (oCont["price"].ToString() == "" ? "0.0" : oCont["price"]).ToString() + "\t"
                            + (oRecord["maker"].ToString() == "" ? makerName : oRecord["maker"].ToString()) + "\t"
                            + oRecord["checker"].ToString() + "\t" + oRecord["checked"].ToString() + "\t"
                            + oRecord["attachments"].ToString() + "\t" + "False" + "\t" + "" + "\t" + ""
                            + "\t" + oCont["entryNo"].ToString()
                            + "\t" + sFZHS
                            + "\t" + sItemNumber
                            + "\t" + sItemName
                            + "\t" + sItemSpec
                            + "\t" + sItemUnit
                            + "\t"
                            );

                    }
                }
            }
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Scans every assist item for a matching class and code and returns the first name found,
        /// or "" when none match. The cost grows with the size of the assist item list for each
        /// call.
        /// </summary>
        private string GetAssistItemNameByCode(Dictionary<string, string> dctAssistItem, string sItemClass, string sItemCode)//科目分录中会计系统行业会计、民非会计导入时不认
        {
            string sName = "";
            string sClass = "";
            string sCode = "";
            bool bFound = false;
            foreach (KeyValuePair<string, string> item in dctAssistItem)
            {
                string[] s = Regex.Split(item.Value, "\t", RegexOptions.IgnoreCase);
                sClass = s[0];
                sCode = s[1];
                if (sClass == sItemClass && sCode == sItemCode)
                {
                    bFound = true;
                    sName = s[2];
                    break;
                }
            }
            return sName;
        }
        /// <summary>
        /// Writes two BAL rows per subject, one with currency RMB and one with "*", carrying the
        /// year-to-date amounts and the opening balance. StartPeriod must be a six-digit yyyyMM
        /// value such as 202304, which gives year 2023 and period 4.
        /// </summary>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            ObvaLor.Program.AppendXMLNode(xmldoc, root, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称,存货规格,存货单位");//余额字段



            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iPeriod = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));

            XmlElement balRecords = xmldoc.CreateElement("BALRECORDS");


            for (int i = 0; i < oAccounts.Count; i++)
            {
                string sFZHS = "";
                string sItemNumber = "";
                string sItemName = "";
                JObject oAcct = (JObject)oAccounts[i];

                bool bdc = oAcct["dc"].ToString() == "True";
                string sCurrency = "RMB";
                string sKM = oAcct["fullNumber"].ToString().Trim();
                // A fullNumber of the form "code_item" is split so that the subject code and the
                // assist item number are handled separately.
                string[] aKMDM = Regex.Split(sKM, "_", RegexOptions.IgnoreCase);
                if (aKMDM.Length > 1)
                {
                    sKM = aKMDM[0];
                    sItemNumber = aKMDM[1];
                }
                // The assist class is looked up by the original code, before the remap through
                // dctKMDM below.
                if (dctKMFZHS.TryGetValue(sKM, out sFZHS))
                {
                    sFZHS = dctKMFZHS[sKM];
                    sItemName = GetAssistItemNameByCode(dctASSISTITEMS, sFZHS, sItemNumber);
                }
                else
                {
                    sFZHS = "";
                }
                // When an assist class is known but the item number or its name is missing, all
                // three assist fields are cleared and the balance is written against the subject
                // alone.
                if (sFZHS != "" && (sItemName == "" || sItemNumber == ""))
                {
                    sFZHS = "";
                    sItemNumber = "";
                    sItemName = "";
                }
                decimal bbal = 0;
                decimal fbal = 0;
                decimal bqty = 0;

                // A parse failure stops at the failing field: fields read before it keep their
                // values and fields after it stay 0. The row is written either way.
                try
                {
                    fbal = Convert.ToDecimal(oAcct["beginBalanceFor"].ToString() == "" ? "0.0" : oAcct["beginBalanceFor"].ToString());
                    bbal = Convert.ToDecimal(oAcct["beginBalance"].ToString() == "" ? "0.0" : oAcct["beginBalance"].ToString());
                    bqty = Convert.ToDecimal(oAcct["beginQTY"].ToString() == "" ? "0" : oAcct["beginQTY"].ToString());

                }
                catch (Exception ex)
                {
                }
                string outinkmdm = "";
                if (dctKMDM.TryGetValue(sKM, out outinkmdm))
                    sKM = dctKMDM[sKM];

                // The opening balance goes to the debit columns when dc is True. Otherwise it goes
                // to the credit columns with its sign flipped, so a credit-side -500 is written as
                // 500. Commas are removed from the year-to-date amounts, so "1,234.50" becomes
                // "1234.50".
                ObvaLor.Program.AppendXMLNode(xmldoc, balRecords, "BAL", iYear.ToString() + "\t" + iPeriod.ToString() + "\t" + sKM + "\t" + sCurrency + "\t"
                    + (oAcct["ytdDebitFor"].ToString() == "" ? "0" : oAcct["ytdDebitFor"].ToString().Replace(",", "")) + "\t"
                    + (oAcct["ytdDebit"].ToString() == "" ? "0" : oAcct["ytdDebit"].ToString().Replace(",", "")) + "\t"
                    + "0" + "\t"

                    + (oAcct["ytdCreditFor"].ToString() == "" ? "0" : oAcct["ytdCreditFor"].ToString().Replace(",", "")) + "\t"
                    + (oAcct["ytdCredit"].ToString() == "" ? "0" : oAcct["ytdCredit"].ToString().Replace(",", "")) + "\t"
                    + "0" + "\t"

                    + "0" + "\t"
                    + "0" + "\t"
                    + "0" + "\t"

                    + "0" + "\t"
                    + "0" + "\t"
                    + "0" + "\t"

                    + (bdc == true ? bbal.ToString() : "0") + "\t"
                    + (bdc == true ? bbal.ToString() : "0") + "\t"
                    + (bdc == true ? bqty.ToString() : "0") + "\t"

                    + (bdc == true ? "0" : (bbal * -1).ToString()) + "\t"
                    + (bdc == true ? "0" : (bbal * -1).ToString()) + "\t"
                    + (bdc == true ? "0" : bqty.ToString()) + "\t"

                    + sFZHS + "\t"
                    + sItemNumber + "\t"
                    + sItemName + "\t"
                    );
                // Carries the same values as the row above; only the currency column differs, set
                // to "*".
                ObvaLor.Program.AppendXMLNode(xmldoc, balRecords, "BAL", iYear.ToString() + "\t" + iPeriod.ToString() + "\t" + sKM + "\t*\t"
                    + (oAcct["ytdDebitFor"].ToString() == "" ? "0" : oAcct["ytdDebitFor"].ToString().Replace(",", "")) + "\t"
                    + (oAcct["ytdDebit"].ToString() == "" ? "0" : oAcct["ytdDebit"].ToString().Replace(",", "")) + "\t"
                    + "0" + "\t"

                    + (oAcct["ytdCreditFor"].ToString() == "" ? "0" : oAcct["ytdCreditFor"].ToString().Replace(",", "")) + "\t"
                    + (oAcct["ytdCredit"].ToString() == "" ? "0" : oAcct["ytdCredit"].ToString().Replace(",", "")) + "\t"
                    + "0" + "\t"

                    + "0" + "\t"
                    + "0" + "\t"
                    + "0" + "\t"

                    + "0" + "\t"
                    + "0" + "\t"
                    + "0" + "\t"

                    + (bdc == true ? bbal.ToString() : "0") + "\t"
                    + (bdc == true ? bbal.ToString() : "0") + "\t"
                    + (bdc == true ? bqty.ToString() : "0") + "\t"

                    + (bdc == true ? "0" : (bbal * -1).ToString()) + "\t"
                    + (bdc == true ? "0" : (bbal * -1).ToString()) + "\t"
                    + (bdc == true ? "0" : bqty.ToString()) + "\t"

                    + sFZHS + "\t"
                    + sItemNumber + "\t"
                    + sItemName + "\t"
                    );
            }
            root.AppendChild(balRecords);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes one row per asset type: number, name, the fixed "平均年限法" method, and the residual
        /// rate divided by 100, so 5 becomes 0.05. It also records each type's id and name in
        /// FATypes.
        /// </summary>
        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            ObvaLor.Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");

            XmlElement fixedAssetsGroupRecords = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                
                JObject oAcct = (JObject)oAccounts[i];
                decimal iexpectedResidualPct = Convert.ToDecimal(oAcct["expectedResidualPct"]) / 100;
                FATypes[oAcct["id"].ToString()] = oAcct["propertyCName"].ToString();

                ObvaLor.Program.AppendXMLNode(xmldoc, fixedAssetsGroupRecords, "FIXEDASSETSGROUP", oAcct["propertyCNumber"].ToString() + "\t" + oAcct["propertyCName"] + "\t平均年限法\t" + iexpectedResidualPct);
            }
            root.AppendChild(fixedAssetsGroupRecords);
            xmldoc.Save(FilePath + FileName + ".xml");

        }
        /// <summary>
        /// Writes one FIXEDASSETS row per card. Every subject code column starts as "1601" and is
        /// replaced only when a matching subject is found in dctACCTNAME, so the subject step must
        /// have run first.
        /// </summary>
        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            ObvaLor.Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSRFIELD", ObvaLor.Program.FIXEDASSETSRFIELD);
            XmlElement balRecords = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            Dictionary<string, Dictionary<string, string>> userdct = new Dictionary<string, Dictionary<string, string>>();
            foreach (JToken jar in array)
            {
                JObject oAcct = (JObject)jar;
                Dictionary<string, string> detailList = new Dictionary<string, string>();


                string fatype = oAcct["propertyCName"].ToString();
                // The residual percentage becomes a fraction, so 5 is written as 0.05.
                double iexpectedResidualPct = Convert.ToDouble(oAcct["expectedResidualPct"].ToString()) / 100;
                string expectedResidualPct = iexpectedResidualPct.ToString();
                string code = oAcct["propertyNumber"].ToString();
                string propertyName = ObvaLor.Program.TrimTabKey(oAcct["propertyName"].ToString());
                string deptName = ObvaLor.Program.TrimTabKey(oAcct["deptName"].ToString());//代表部门
                DateTime usedDate = Convert.ToDateTime(oAcct["usedDate"]);
                string dateValue = string.Format("{0:yyyy-MM-dd}", usedDate);
                string Madeby = "正常";
                double expectedUseMonth = Int32.Parse(oAcct["expectedUseMonth"].ToString());
                string usedstatus = "1601";
                string accountcredit = "1601";
                string accountdebit = "1601";


                // Only the text before the first '_' of the depreciation debit account is compared
                // with subject names.
                string[] a = oAcct["depreciationDebitAccount"].ToString().Split(new char[] { '_' });
                foreach (var item in dctACCTNAME)
                {
                    if (accountcredit == "" || usedstatus == "")
                    {
                        if (item.Value.Split(new char[] { '_' })[0].Equals(oAcct["depreciationCreditAccount"].ToString()) && item.Value.Split(new char[] { '_' })[1].Equals("1"))
                        {
                            accountcredit = item.Key;

                        }
                        if (item.Value.Split(new char[] { '_' })[0].Equals(oAcct["propertyTypeText"].ToString()) && item.Value.Split(new char[] { '_' })[1].Equals("1"))
                        {
                            usedstatus = item.Key;

                        }
                    }
                    else { break; }
                }
                // Looks for a level-1 subject (value ending in "_1") whose name equals that text,
                // then for the first subject whose code contains that code and whose name matches.
                // The key found becomes accountdebit.
                foreach (var item1 in dctACCTNAME)
                {
                   
                    if (item1.Value.Split(new char[] { '_' })[0].Equals(a[0]) && item1.Value.Split(new char[] { '_' })[1].Equals("1"))
                    {
                        accountdebit = item1.Key;
                        foreach (KeyValuePair<string, string> itemv in dctACCTNAME)
                        {
                            if (itemv.Key.Contains(accountdebit) && itemv.Value.Split(new char[] { '_' })[0].Equals(a[0]))
                            {
                                accountdebit = itemv.Key;
                                break;
                            }
                        }
                        break;
                    }
                }
                decimal actualCost = Convert.ToDecimal(oAcct["originalValue"]);
                string accumulatedDepreciation = oAcct["beginDepreciated"].ToString();
                string beforeUsedDepreciation = oAcct["depreciatedMonth"].ToString();
                string monthDepreciation = oAcct["monthDepreciation"].ToString();
                // The empty field after the date is a column left blank. When accountdebit is
                // empty, the credit account is written in its place.
                ObvaLor.Program.AppendXMLNode(xmldoc, balRecords, "FIXEDASSETS", code + "\t" + propertyName + "\t" + fatype + "\t" + deptName + "\t" + dateValue + "\t\t" + Madeby + "\t平均年限法\t" + expectedUseMonth + "\t" + expectedResidualPct +
                "\t" + usedstatus + "\t" + accountcredit + "\t" + (accountdebit == "" ? accountcredit : accountdebit) + "\t" + actualCost.ToString() + "\t" + beforeUsedDepreciation + "\t" + accumulatedDepreciation + "\t" + monthDepreciation + "\t");
            }

            root.AppendChild(balRecords);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Runs every export stage in a fixed order and returns "True" on success. On the first
        /// failure it returns a short Chinese label naming the stage and whether the request
        /// ("url") or the data ("data") failed. Sections saved before a failure stay in the file.
        /// Login must have run, because FilePath, ssername and curUsername come from it.
        /// </summary>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            string galrivikURL = ObvaLor.Program.IP + "/getacct?bookid=" + bookId+"&ztname="+AcctName+"&username="+ ssername.ToString()+ "&etype=" + iType.ToString();

            WebClient wc = new WebClient();
            wc.BaseAddress = galrivikURL;
            wc.Encoding = Encoding.UTF8;//查询账套信息
            Stream stream = null;
            StreamReader urlReader = null;
            
            try
            {
                stream = wc.OpenRead(galrivikURL);
                urlReader = new StreamReader(stream);
            }
            catch (Exception ex)
            {
                
                return "账套信息url";
            }

            string result = string.Empty;
            string ztid = string.Empty;
            int iStartYear = 0;
            int iStartPeriod = 0;
            int iCurPeriod = 0;
            string iVersion = string.Empty;

            try
            {
                result = System.Text.RegularExpressions.Regex.Unescape(urlReader.ReadToEnd());//得到账套信息
                result = result.Replace("\\", " ");
                result = result.Replace("None,", "null,");
                JObject oAcct = (JObject)JsonConvert.DeserializeObject(result);
                // A response that parses to null returns "True" without creating any XML file.
                if (oAcct == null) return "True";
                CreateExportXMLFile(AcctName, oAcct);
                ztid = oAcct["ZtID"].ToString();
                iStartYear = Convert.ToInt32(oAcct["startYear"].ToString());
                // Periods are kept as yyyyMM integers, so start year 2023 and period 4 give
                // 202304.
                iStartPeriod = (iStartYear * 100) + Convert.ToInt32(oAcct["startPeriod"]);
                iCurPeriod = (Convert.ToInt32(oAcct["currentYear"]) * 100) + Convert.ToInt32(oAcct["currentPeriod"]);
                // When the start and current periods are equal, vouchers are exported through
                // December of the start year; 202301 becomes 202312.
                if (iStartPeriod == iCurPeriod) iCurPeriod = iStartYear * 100 + 12;
                iVersion = oAcct["version"].ToString();
            }
            catch (Exception ex)
            {
                return "账套信息data";
            }
            // From here on, requests use the ZtID value from the book header instead of the bookId
            // argument.
            galrivikURL = ObvaLor.Program.IP + "/getsubject?bookid=" + ztid + "&version=" + iVersion + "&etype=" + iType.ToString()+ "&username="+curUsername;
            try
            {
                stream = wc.OpenRead(galrivikURL);
                urlReader = new StreamReader(stream);
                result = System.Text.RegularExpressions.Regex.Unescape(urlReader.ReadToEnd());//得到科目信息
            }
            catch (Exception ex)
            {

                return "科目信息url";
            }
            result = result.Replace("\\", " ");
            result = result.Replace("None,", "null,");

            int iAcctMaxLevel = 0;
            string sAcctMaxLenStr = "";
            JArray arrAccounts = new JArray();
            try
            {
                if (result != "")
                {
                    try
                    {
                        // If parsing fails, the raw text is shown in a JSONError dialog for the
                        // user to edit and is then parsed again. A second failure is caught below
                        // and reported as "科目信息data".
                        arrAccounts = (JArray)JsonConvert.DeserializeObject(result);
                    }
                    catch
                    {
                        ObvaLor.JSONError jE = new ObvaLor.JSONError(result);
                        jE.ShowDialog();
                        result = jE.richTextBox.Text;
                        arrAccounts = (JArray)JsonConvert.DeserializeObject(result);
                    }
                    // GetMaxLevelLen must run before AppendAccountToXML, which needs dctLevel. The
                    // subject step itself must come before vouchers and balances, which read
                    // dctKMDM and dctKMFZHS.
                    dctLevel = GetMaxLevelLen(arrAccounts, ref iAcctMaxLevel, ref sAcctMaxLenStr);
                    AppendAccountToXML(AcctName, arrAccounts, dctLevel);
                    AppendSubjectInfoToXML(AcctName, iAcctMaxLevel, sAcctMaxLenStr);

                }
            }
            catch (Exception ex)
            {
                return "科目信息data";
            }
            galrivikURL = ObvaLor.Program.IP + "/getassistitem?bookid=" + ztid + "&version=" + iVersion + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                stream = wc.OpenRead(galrivikURL);
                urlReader = new StreamReader(stream);
                result = System.Text.RegularExpressions.Regex.Unescape(urlReader.ReadToEnd());//得到辅助核算项目信息
            }
            catch (Exception ex)
            {
                return "辅助核算信息url";
            }
            result = result.Replace("\\", " ");
            result = result.Replace("None,", "null,");
            try
            {
                if (result != "")
                {
                    try
                    {
                        arrAccounts = (JArray)JsonConvert.DeserializeObject(result);
                    }
                    catch
                    {
                        ObvaLor.JSONError jE = new ObvaLor.JSONError(result);
                        jE.ShowDialog();
                        result = jE.richTextBox.Text;
                        arrAccounts = (JArray)JsonConvert.DeserializeObject(result);
                    }
                    // If the response is empty, dctASSISTITEMS keeps whatever it held before.
                    dctASSISTITEMS = GetAssistItems(arrAccounts);
                }
            }
            catch (Exception ex)
            {
                return "辅助核算信息data";
            }

            // The currency section ignores its array argument, and the voucher header creates the
            // container that the period loop fills.
            AppendCurrencyToXML(AcctName, null);
            AppendVoucherHeaderToXML(AcctName);

            // Walks the yyyyMM integers from start to current, fetching one period's vouchers per
            // pass.
            for (int i = iStartPeriod; i <= iCurPeriod; i++)
            {
                int iCurYear = Convert.ToInt32(i.ToString().Substring(0, 4));
                int iCurMonth = Convert.ToInt32(i.ToString().Substring(4, 2));
                // A month of 13 jumps to the next January: from 202311 to 202402 the loop visits
                // 202311, 202312, 202401 and 202402.
                if (iCurMonth >= 13) i = (iCurYear + 1) * 100 + 1;
                // The period is sent as "yyyy-MM", for example "2024-01".
                galrivikURL = ObvaLor.Program.IP + "/getvoucher?ztid=" + ztid + "&version=" + iVersion + "&period=" + i.ToString().Substring(0, 4) + "-" + i.ToString().Substring(4) + "&etype=" + iType.ToString() + "&username=" + curUsername;
                try
                {
                    stream = wc.OpenRead(galrivikURL);
                    urlReader = new StreamReader(stream);
                    result = System.Text.RegularExpressions.Regex.Unescape(urlReader.ReadToEnd());//得到凭证信息
                }
                catch (Exception ex)
                {
                    return "凭证信息url";
                }
                // Unlike the other stages, voucher responses have their backslashes removed rather
                // than replaced with spaces.
                result = result.Replace("\\", "");
                result = result.Replace("None,", "null,");

                try
                {
                    result = ObvaLor.Program.jsonString(result);
                    if (result != "")
                    {
                        try
                        {
                            try
                            {
                                // If the DeserializeObject result cannot be cast, the text is
                                // parsed again directly as a JArray before falling back to the
                                // edit dialog.
                                arrAccounts = (JArray)JsonConvert.DeserializeObject(result);
                            }
                            catch (Exception ex)
                            {
                                arrAccounts = JArray.Parse(result);
                            }
                        }
                        catch
                        {
                            ObvaLor.JSONError jE = new ObvaLor.JSONError(result);
                            jE.ShowDialog();
                            result = jE.richTextBox.Text;
                            arrAccounts = (JArray)JsonConvert.DeserializeObject(result);
                        }
                        AppendVoucherToXML(AcctName, arrAccounts);
                    }
                }
                catch (Exception ex)
                {
                    // A failure in any one period ends the whole export, while vouchers from
                    // earlier periods are already saved in the file.
                    return "凭证信息data";
                }
            }
            galrivikURL = ObvaLor.Program.IP + "/getbalanceinit?bookid=" + ztid + "&version=" + iVersion + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                stream = wc.OpenRead(galrivikURL);
                urlReader = new StreamReader(stream);
                result = System.Text.RegularExpressions.Regex.Unescape(urlReader.ReadToEnd());//得到期初余额信息
            }
            catch (Exception ex)
            {
                return "余额信息url";
            }
            result = result.Replace("\\", " ");
            result = result.Replace("None,", "null,");
            try
            {
                if (result != "")
                {
                    try
                    {
                        arrAccounts = (JArray)JsonConvert.DeserializeObject(result);
                    }
                    catch
                    {
                        ObvaLor.JSONError jE = new ObvaLor.JSONError(result);
                        jE.ShowDialog();
                        result = jE.richTextBox.Text;
                        arrAccounts = (JArray)JsonConvert.DeserializeObject(result);
                    }
                    AppendInitBalanceToXML(AcctName, arrAccounts, iStartPeriod);
                }
            }
            catch (Exception ex)
            {
                return "余额信息data";

            }

            galrivikURL = ObvaLor.Program.IP + "/getfixedassetstype?bookid=" + ztid + "&version=" + iVersion + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                stream = wc.OpenRead(galrivikURL);
                urlReader = new StreamReader(stream);
                result = System.Text.RegularExpressions.Regex.Unescape(urlReader.ReadToEnd());//得到固定资产类型信息
            }
            catch (Exception ex)
            {
                return "固定资产类别url";
            }
            result = result.Replace("\\", " ");
            result = result.Replace("None,", "null,");
            try
            {
                    // The response is an object with status and data; a status of "400" or an
                    // empty "[]" data value skips the asset type section without failing.
                    JObject oAccounts = (JObject)JsonConvert.DeserializeObject(result);
                    if ((oAccounts["status"].ToString() != "400") && (oAccounts["data"].ToString() != "[]"))
                    {
                        JArray ja = (JArray)oAccounts["data"];
                        AppendFixedAssetTypesToXML(AcctName, ja);
                    }
            }
            catch (Exception ex)
            {
                return "固定资产类别data";
            }
            // The fixed asset cards are requested for the last exported period as a yyyyMM number,
            // for example 202312.
            galrivikURL = ObvaLor.Program.IP + "/getfixedassets?bookid=" + ztid + "&version=" + iVersion + "&period=" + iCurPeriod + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                stream = wc.OpenRead(galrivikURL);
                urlReader = new StreamReader(stream);
                result = System.Text.RegularExpressions.Regex.Unescape(urlReader.ReadToEnd());//得到固定资产卡片信息
            }
            catch (Exception ex)
            {
                return "固定资产卡片信息url";
            }
            // Tabs become spaces here because tab is the field separator inside every exported
            // row.
            result = result.Replace("\t", " ");
            result = result.Replace("None,", "null,");
            try
            {

                JObject oAccounts = (JObject)JsonConvert.DeserializeObject(result);
                if (oAccounts != null)
                {
                    if ((oAccounts["status"].ToString() != "400") && (oAccounts["data"].ToString() != "[]"))
                    {
                        JArray ja;
                        try
                        {
                            // Cards are read from data.propertyList.items. When that path cannot
                            // be read, data itself is taken as the card array.
                            ja = (JArray)oAccounts["data"]["propertyList"]["items"];
                        }
                        catch (Exception ex)
                        {
                            ja = (JArray)oAccounts["data"];
                        }
                        AppendFixedAssetsToXML(AcctName, ja);
                    }
                }
            }
            catch (Exception ex)
            {
                return "固定资产卡片信息data";
            }


            return "True";
        }
        /// <summary>
        /// Writes nothing to the XML document; it rebuilds dctVoucherNum, mapping each FGroupID to
        /// its FName, and a repeated FGroupID keeps the last name.
        /// </summary>
        private void AppendVoucherNumToXML(JArray voucherNum)
        {
            dctVoucherNum = new Dictionary<string, string>();
            //[{"FControl":"无类型限制","FCurrency":100,"FGroupID":0,"FName":"现金收入","FNext":"0","FPrefix":"0"}],
            foreach (JToken jt in voucherNum)
            {
                JObject oTemp = (JObject)jt;
                dctVoucherNum[oTemp["FGroupID"].ToString()] = oTemp["FName"].ToString();
            }
        }
    }
}
