/*
 * Pulls one accounting book at a time from a web service and writes it into a single XML file of
 * tab-separated records. Login fetches the user's books into a ListView and sets the per-user
 * output folder. ExportOneAcct then calls a fixed sequence of GET endpoints (book info, subjects,
 * currencies, assist items, vouchers per period, opening balances) and hands each parsed JSON
 * array to an Append method. Those methods share the xmldoc field: CreateExportXMLFile builds the
 * file, and every later step reloads it from disk, adds a section under EXPDATA and saves it
 * again. The subject step also fills the dctKMFZHS and dctACCTNAME lookups that the voucher,
 * balance and fixed-asset steps read, so the call order in ExportOneAcct matters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using Microsoft.Win32;
using NPOI.XSSF.UserModel;

namespace ObvaLor
{
    public class CLCYKJExporter : ObvaLor.IAcctExporter
    {
        /// <summary>
        /// Kept from Login; added as the username parameter of every export request and used as the
        /// subfolder name under MainConfig.FILE_PATH.
        /// </summary>
        private string curUsername;
        private string curPassword;
        /// <summary>
        /// Per-user output folder ending in a backslash, set only after a successful Login; until
        /// then it is null and GetXmlPath resolves names against the current directory instead, so
        /// ExportOneAcct relies on Login having run first.
        /// </summary>
        private string FilePath;

        /// <summary>
        /// Shared document for the book being exported: CreateExportXMLFile replaces it, and each
        /// Append method reloads it from the file, edits it and saves it, so the file on disk is
        /// the state that carries between steps.
        /// </summary>
        private XmlDocument xmldoc;
        private XmlElement xmlelem;
        /// <summary>
        /// Sent as the etype query value in the login request and in every export request.
        /// </summary>
        public static int iType = 31;
        #region 接口函数

        /// <summary>
        /// 加载验证码
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <returns></returns>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            // The credentials are stored before the request, so they are replaced even when the
            // login then fails.
            curUsername = username;
            curPassword = password;
            // Both credentials are percent-escaped so characters such as & or = in a password
            // cannot split the query string.
            string sInfo = Program.IP + "/login?loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&etype=" + iType.ToString();

            string sRes;
            try
            {
                // Any exception from the request is shown to the user and reported as LoginZWY,
                // which callers can tell apart from the wrong-password result below.
                sRes = ObvaLor.CommonUtils.CommonLogin(sInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }
            
            // The service answers with the literal string 555 for bad credentials; any other reply
            // is parsed as a JSON array of books, and a reply that is not one throws out of Login
            // because that parse is outside any try.
            if (sRes == "555")
            {
                MessageBox.Show("浪潮云会计账号密码不正确");
                return "LoginFail";
            }

            JArray ja = JArray.Parse(sRes);
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            // Each book becomes one row: the item text is the book id, then come a 1-based
            // position, the name with newlines flattened to spaces, the user id and a
            // tab-separated start and current period pair.
            for (int i = 0; i < ja.Count; i++)
            {
                JObject m = (JObject)ja[i];
                ListViewItem lvi = new ListViewItem { Text = m["FDBBookId"].ToString() };   //FDBBookId账套内码，FDBUserId用户内码  
                    string sAcctName = m["FDBName"].ToString().Replace('\n', ' ');

                    string sBeginPeriod = m["FDBStartData"].ToString();
                    string sCurPeriod = m["FDBCurrentData"].ToString();
                    string sBeginState = m["FDBStartState"].ToString();

                    string sFDBUserId = m["FDBUserId"].ToString();

                    // The position uses i, so it counts skipped books too; if the second of three
                    // books is skipped, the listed rows show 1 and 3.
                    lvi.SubItems.Add((i +1).ToString());
                    lvi.SubItems.Add(sAcctName);
                    lvi.SubItems.Add(sFDBUserId);
                    if (sBeginState != "") {    //通过状态值判断是否启用账套，为空则启用
                        continue;
                    }
                    else
                    {
                        // An empty start period defaults to 199701 and an empty current period to
                        // the start, so the pair always holds two yyyymm values for ExportOneAcct
                        // to split.
                        if (sBeginPeriod == "")
                            sBeginPeriod = "199701";
                        if (sCurPeriod == "")
                            sCurPeriod = sBeginPeriod;
                        // This tab-separated pair has the same form that ExportOneAcct parses from
                        // its extInfo argument.
                        lvi.SubItems.Add(sBeginPeriod + "\t" + sCurPeriod);

                        lvAcct.Items.Add(lvi);
                    }
                
            }
            lvAcct.EndUpdate();
            // The folder is set only on the success path, after the list has been filled.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            // An empty string means success; the failure paths return LoginZWY or LoginFail
            // instead.
            return "";
        }

        /// <summary>
        /// 根据账套ID和账套名称导出账套
        /// </summary>
        /// <returns>账套导出成功或失败</returns>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            // Each stage returns its own Chinese label on the first failure and stops at once,
            // leaving whatever the XML file holds so far on disk; only a full run returns the
            // string True.
            string sSysInfo = "";

            // extInfo must hold two yyyymm values separated by a tab, for example
            // "202303\t202405"; a shorter or missing value makes the Substring or index calls
            // below throw, which is reported as the book-info data failure.
            string[] startList = extInfo.Split(new char[] { '\t' });
            string start2 = "";
            string start1 = "";
            string end2 = "";
            string end1 = "";
            string webSite = "";
            string getInfoUrl = Program.IP + "/getacct?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            // One WebClient serves every request of the export; each stage builds a new URL and
            // opens it with the same client.
            WebClient wc = new WebClient { BaseAddress = getInfoUrl, Encoding = Encoding.UTF8 };
            wc.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            System.IO.Stream st = null;
            System.IO.StreamReader sr = null;
            try
            {
                st = wc.OpenRead(getInfoUrl);
                sr = new System.IO.StreamReader(st);
                sSysInfo = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                // A network failure at this point returns before any XML file has been created.
                return "账套信息url";
            } 
            int perstart = 0;
            int perend = 0;
            //获取账套信息
            try
            {
                JArray olstPersData = JArray.Parse(sSysInfo);
                JObject oPers = (JObject)olstPersData[0];
                // Only the first element of the book-info array is read; its AcctBackInfo value is
                // passed as the website parameter to every later request.
                webSite = oPers["AcctBackInfo"].ToString();
                start2 = startList[0].Substring(4, 2);
                start1 = startList[0].Substring(0, 4);
                end2 = startList[1].Substring(4, 2);
                end1 = startList[1].Substring(0, 4);
                int start_1 = Convert.ToInt32(start1);
                int start_2 = Convert.ToInt32(start2);
                int end_1 = Convert.ToInt32(end1);
                int end_2 = Convert.ToInt32(end2);
                // Periods become yyyymm integers; for example "202303" gives 2023 * 100 + 3 =
                // 202303, and these bounds drive the voucher loop.
                perstart = start_1 * 100 + start_2;
                perend = end_1 * 100 + end_2;

                JObject tPrefix = new JObject();
                // Only the begin month is zero-padded here; CreateExportXMLFile converts the end
                // values to integers, so padding does not matter for them.
                tPrefix["beginMonth"] = start_2.ToString("00");
                tPrefix["beginYear"] = start_1.ToString();
                tPrefix["endMonth"] = end_2.ToString();
                tPrefix["endYear"] = end_1.ToString();
                tPrefix["companyname"] = AcctName;
                // Creating the file inside this try means a file-system failure is also reported
                // with the book-info data label.
                CreateExportXMLFile(AcctName, tPrefix);
            }
            catch (Exception) {
                return "账套信息data";
            }

            string endPeriod = perend.ToString();

            //======================================科目信息url
            getInfoUrl = Program.IP + "/getsubject?bookid=" + bookId + "&website=" + webSite + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                st = wc.OpenRead(getInfoUrl);
                sr = new System.IO.StreamReader(st);
                sSysInfo = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "科目信息url";
            } 
            // Backslashes become spaces and every None text is deleted before parsing; the later
            // stages instead turn "None," into "null," to keep the JSON parseable.
            sSysInfo = sSysInfo.Replace("\\", " ");
            sSysInfo = sSysInfo.Replace("None", "");
            //科目信息data
            int iMaxLevel = 0;
            string AcctLvStr = "";
            try
            {
                JArray olstPersData = JArray.Parse(sSysInfo);
                // The subject step must come first: it resets and fills dctKMFZHS and dctACCTNAME,
                // and reports the level count and code-width string that AppendSubjectInfoToXML
                // writes next.
                AppendAccountToXML(AcctName, olstPersData, ref iMaxLevel, ref AcctLvStr);
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);
            }
            catch (Exception) {
                return "科目信息data";
            }

            //=============================币别信息url
            getInfoUrl = Program.IP + "/getcurrency?bookid=" + bookId + "&website=" + webSite + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                st = wc.OpenRead(getInfoUrl);
                sr = new System.IO.StreamReader(st);
                sSysInfo = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception) {
                return "币别url";
            } 
            sSysInfo = sSysInfo.Replace("\\", " ");
            sSysInfo = sSysInfo.Replace("None,", "null,");
            //币别信息data
            try
            {
                // An empty reply skips the currency section entirely, so no CURFIELD or CURRECORDS
                // element is written.
                if (sSysInfo.Length > 0)
                {
                    JArray olstPersData = JArray.Parse(sSysInfo);
                    AppendCurrencyToXML(AcctName, olstPersData);
                }
            }
            catch (Exception)
            {
                return "币别data";
            }


            //=========================================辅助核算项目基础信息
            getInfoUrl = Program.IP + "/getassistitem?bookid=" + bookId + "&website=" + webSite + "&etype=" + iType.ToString() + "&username=" + curUsername;

            // The lookup is reset before the request, so an empty reply leaves vouchers and
            // balances with no assist items to resolve rather than items from an earlier export.
            dctASSISTITEMS = new Dictionary<string, string>();    
            try
            {
                st = wc.OpenRead(getInfoUrl);
                sr = new System.IO.StreamReader(st);
                sSysInfo = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception) {
                return "辅助核算信息url";
            } 
            sSysInfo = sSysInfo.Replace("\\", " ");
            sSysInfo = sSysInfo.Replace("None,", "null,");
            //辅助核算信息data
            try
            {
                if (sSysInfo.Length > 0)
                {
                    JArray olstPersData = JArray.Parse(sSysInfo);
                    dctASSISTITEMS = GetAssistItems(olstPersData);
                }
            }
            catch (Exception) {
                return "辅助核算信息data";
            }

            //============================================
            AppendVoucherHeaderToXML(AcctName);
            //-------------------------------------凭证信息循环按期间
            for (int i = perstart; i <= perend; i++)
            {
                int iYear = Convert.ToInt32(i.ToString().Substring(0, 4));
                int iMonth = Convert.ToInt32(i.ToString().Substring(4, 2));
                if (iMonth < 13)
                {
                    
                }
                else
                {
                    // Month 13 rolls over to January of the next year, and the request below uses
                    // the rewritten i.
                    i = (iYear + 1) * 100 + 1;
                    iYear = iYear + 1;
                    iMonth = 1;
                }
                //凭证信息url
                getInfoUrl = Program.IP + "/getvoucher?bookid=" + bookId + "&website=" + webSite + "&period=" + i.ToString() + "&etype=" + iType.ToString() + "&username=" + curUsername;
                try
                {
                    st = wc.OpenRead(getInfoUrl);
                    sr = new System.IO.StreamReader(st);
                    sSysInfo = Regex.Unescape(sr.ReadToEnd());
                }
                catch (Exception) {
                    return "凭证信息url";
                } 
                try
                {
                    sSysInfo = sSysInfo.Replace("\\", " ");
                    sSysInfo = sSysInfo.Replace("None,", "null,");
                    // A period with an empty reply adds no vouchers; the month passed on is the
                    // loop's month, not one taken from the voucher dates.
                    if (sSysInfo != "")
                    {
                        sSysInfo = Program.jsonString(sSysInfo);
                        JArray olstPersData = JArray.Parse(sSysInfo);
                        //凭证信息data
                        AppendVoucherToXML(AcctName, olstPersData, iMonth); 
                    }
                }
                catch (Exception) {
                    return "凭证信息data";
                } 
            }


            //==========================科目期初余额信息url
            getInfoUrl = Program.IP + "/getbalanceinit?bookid=" + bookId + "&website=" + webSite + "&etype=" + iType.ToString() + "&username=" + curUsername;
            // Opening balances are fetched once for the whole book, after all voucher periods have
            // been written.
            try
            {
                st = wc.OpenRead(getInfoUrl);
                sr = new System.IO.StreamReader(st);
                sSysInfo = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception) {
                return "余额信息url";
            } 
            // Unlike the other stages, backslashes are not replaced in this reply before parsing.
            sSysInfo = sSysInfo.Replace("None,", "null,");
            //余额信息data
            try
            {
                if (sSysInfo != "")
                {
                    JArray olstPersData = JArray.Parse(sSysInfo);
                    // perstart is passed so every balance row is stamped with the starting year
                    // and month.
                    AppendInitBalanceToXML(AcctName, olstPersData, perstart);
                }
            }
            catch (Exception) {
                return "余额信息data";
            }
            return "True";
        }

        //－－－－－－－－－－－－－－－－－－科目信息--------------------------
        // Add Each Account infomation FileName = Account Name
        private void AppendAccountToXML(string FileName, JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            // Loads the file written by CreateExportXMLFile; ACCTFIELD is added first and the
            // ACCTRECORDS element is attached only after the loop has filled it.
            xmldoc.Load(GetXmlPath(FileName));
            //EXPDATA level
            XmlNode nodeExpData = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, nodeExpData, "ACCTFIELD", Program.ACCTFIELD);

            XmlElement nodeAcctRecords = xmldoc.CreateElement("ACCTRECORDS");
            // Maps each account level to the code length of the first subject seen at that level;
            // level 0 is seeded with length 0.
            Dictionary<int, int> dctAcctLevel = new Dictionary<int, int>();
            bool bLeadingFlag = Program.CheckIsNewACCT(oAccounts, "SubjectCode");
            iMaxLevel = 0;
            AcctLvStr = "";
            dctAcctLevel[0] = 0;
            // The shared lookups are recreated for every export so nothing carries over from an
            // earlier book; dctKMFZHS maps subject code to its assist class and dctACCTNAME holds
            // the codes of the two named fixed-asset subjects.
            dctKMFZHS = new Dictionary<string, string>();
            dctACCTNAME = new Dictionary<string, string>();
            dctCURS = new Dictionary<int, string>();

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAccount = (JObject)oAccounts[i];
                string AcctID = oAccount["SubjectCode"].ToString();
                string AcctName = oAccount["SubjectName"].ToString();
                string iLevel = oAccount["SubjectLevel"].ToString();
                string sItemClass = oAccount["SubjectItemClass"].ToString();
                string AcctUnit = oAccount["SubjectUnit"].ToString();
                string AcctOtherWay = "False";
                string sAcctCurrency = oAccount["SubjectCurrency"].ToString();
                string sAcctJD = oAccount["SubjectDirection"].ToString();
                string sAcctCount = oAccount["SubjectQuantity"].ToString();
                //去掉[]
                if (sItemClass == "[]")
                {
                    sItemClass = "";
                }

                // A subject whose assist class is exactly this value is flagged True in the
                // other-way column; every other subject gets False.
                if (sItemClass == "其他往来") {
                    AcctOtherWay = "True";
                }

                // Direction "1" maps to D; any other value, including an empty one, maps to C.
                if (sAcctJD == "1")
                    sAcctJD = "D";
                else
                    sAcctJD = "C";

                // 币别
                if (sAcctCurrency == "" )
                    sAcctCurrency = "RMB";

                // 数量核算
                if (sAcctCount == "Y")
                    sAcctCount = "True";
                else
                    sAcctCount = "False";

                // A level higher than any seen so far records its code length and extends
                // AcctLvStr with the width that level adds. With 1001 at level 1, 100101 at level
                // 2 and 10010101 at level 3, the lengths are 4, 6 and 8, so AcctLvStr becomes
                // "4,2,2" and iMaxLevel 3. Levels are expected to first appear in steps of one; a
                // jump from 1 to 3 would look up a missing level 2 and throw.
                if (Convert.ToInt32(iLevel) > iMaxLevel)
                {
                    //新的科目级次
                    iMaxLevel = Convert.ToInt32(iLevel);
                    dctAcctLevel[iMaxLevel] = AcctID.Trim().Length;
                    if (iMaxLevel == 1)
                        AcctLvStr = dctAcctLevel[iMaxLevel].ToString();
                    else
                        AcctLvStr = AcctLvStr + "," + (dctAcctLevel[iMaxLevel] - dctAcctLevel[iMaxLevel - 1]).ToString();
                }
                //AcctAssistItem
                if (AcctName == "固定资产" || AcctName == "累计折旧")
                {
                    // Records the codes of these two names for AppendFixedAssetsToXML; a later
                    // subject with the same name replaces the earlier code.
                    dctACCTNAME[AcctName] = AcctID;
                }
                // Only subjects with a non-empty assist class enter dctKMFZHS; vouchers and
                // balances use membership here to decide whether assist columns apply.
                if (sItemClass != "")
                    dctKMFZHS[AcctID] = sItemClass;
                // Each ACCT value is tab-separated: trimmed code, level, name passed through
                // TrimTabKey, the value from GetKMLBByKMDM, direction, unit, currency, quantity
                // flag, other-way flag and assist class, ending in a tab.
                Program.AppendXMLNode(xmldoc, nodeAcctRecords, "ACCT", AcctID.Trim() + "\t" + iLevel + "\t" + Program.TrimTabKey(AcctName) + "\t" + Program.GetKMLBByKMDM(AcctID, AcctName, bLeadingFlag) + "\t" + sAcctJD + "\t" + AcctUnit + "\t" + sAcctCurrency + "\t" + sAcctCount + "\t" + AcctOtherWay + "\t" + sItemClass + "\t");
            }

            nodeExpData.AppendChild(nodeAcctRecords);
            xmldoc.Save(GetXmlPath(FileName));
        }

        /// <summary>
        /// Passes the deepest level and the comma list of per-level code widths to
        /// Program.AppendXMLNode under EXPDATA, reloading and resaving the file around them.
        /// </summary>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            xmldoc.Load(GetXmlPath(FileName));
            XmlNode nodeExpData = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, nodeExpData, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, nodeExpData, "ACCTACL", AcctStr);
            xmldoc.Save(GetXmlPath(FileName));
        }
        //Create a xmldoc for one File
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {

            //Create a Node in the xmldoc
            xmldoc = new XmlDocument();
            // A fresh document replaces the shared field, so this must be the first XML step of
            // each export; the previous book's document is dropped.
            XmlDeclaration xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            
            
            //root EXPDATA
            string sDBType = "XQY.Normal";
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);
            XmlNode nodeExpData = xmldoc.SelectSingleNode("EXPDATA");

              //EXPDATA level
            Program.AppendXMLNode(xmldoc, nodeExpData, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, nodeExpData, "COMANYNAME", FileName);
            // The month arrives zero-padded. For example, 2023 and 3 become "2023" + "03" + "01".
            Program.AppendXMLNode(xmldoc, nodeExpData, "STARTDATE", ((JValue)oBaseInfo["beginYear"]).ToString() + ((JValue)oBaseInfo["beginMonth"]).ToString() + "01");
            // The year and month go back through int conversion, so STARTPERIOD drops any leading
            // zero and "03" is written as 3.
            int iYear = Convert.ToInt32(((JValue)oBaseInfo["beginYear"]).ToString());
            int tMonth = Convert.ToInt32(((JValue)oBaseInfo["beginMonth"]).ToString());
            Program.AppendXMLNode(xmldoc, nodeExpData, "STARTPERIOD", tMonth.ToString());
            int currYear = Convert.ToInt32(((JValue)oBaseInfo["endYear"]).ToString());
            Program.AppendXMLNode(xmldoc, nodeExpData, "CURRYEAR", currYear.ToString());
            int currMonth = Convert.ToInt32(((JValue)oBaseInfo["endMonth"]).ToString());
            Program.AppendXMLNode(xmldoc, nodeExpData, "CURRPERIOD", currMonth.ToString());
            Program.AppendXMLNode(xmldoc, nodeExpData, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, nodeExpData, "SOFTNAME", "浪潮云会计");
            Program.AppendXMLNode(xmldoc, nodeExpData, "SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, nodeExpData, "ISNEW", "1");
            Program.AppendXMLNode(xmldoc, nodeExpData, "PERIODBYMONTH", "1");
            Program.AppendXMLNode(xmldoc, nodeExpData, "CLOSED", "1");
            // These account codes are written as fixed values, whatever codes the subject reply
            // later contains.
            Program.AppendXMLNode(xmldoc, nodeExpData, "CASHACCT", "1001");
            Program.AppendXMLNode(xmldoc, nodeExpData, "BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, nodeExpData, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, nodeExpData, "DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, nodeExpData, "EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, nodeExpData, "EARNDIVACCT", "3104");

            Program.AppendXMLNode(xmldoc, nodeExpData, "DBTYPE", sDBType);
            Program.AppendXMLNode(xmldoc, nodeExpData, "PERIODCOUNT", "12");
            // Gregorian leap rule: 2024 and 2000 count as leap years, 1900 and 2023 do not.
            bool isLeapYear = (iYear % 400 == 0 || iYear % 4 == 0 && iYear % 100 != 0);
            // Writes PERIOD1 to PERIOD12, each "n,yyyymm01,yyyymmDD" for the start year only;
            // April 2023 gives "4,20230401,20230430" and February 2024 ends on 0229. The end year
            // is not used here even when the export spans two years.
            for (int month = 1; month <= 12; month++) {
                switch (month)
                {
                    case 1:
                    case 3:
                    case 5:
                    case 7:
                    case 8:
                    case 10:
                    case 12:
                        Program.AppendXMLNode(xmldoc, nodeExpData, "PERIOD" + month.ToString(), month.ToString() + "," + iYear.ToString() + (month > 9 ? month.ToString() : "0" + month.ToString()) + "01," + iYear.ToString() + (month > 9 ? month.ToString() : "0" + month.ToString()) + "31");
                        break;
                    case 2:
                        if (isLeapYear)
                            Program.AppendXMLNode(xmldoc, nodeExpData, "PERIOD2", "2," + iYear.ToString() + "0201," + iYear.ToString() + "0229");
                        else
                            Program.AppendXMLNode(xmldoc, nodeExpData, "PERIOD2", "2," + iYear.ToString() + "0201," + iYear.ToString() + "0228");
                        break;
                    default:
                        Program.AppendXMLNode(xmldoc, nodeExpData, "PERIOD" + month.ToString(), month.ToString() + "," + iYear.ToString() + (month > 9 ? month.ToString() : "0" + month.ToString()) + "01," + iYear.ToString() + (month > 9 ? month.ToString() : "0" + month.ToString()) + "30");
                        break;
                }
            }
            // Saving here makes the file exist before any Append method loads it.
            xmldoc.Save(GetXmlPath(FileName));
        }

        private string GetXmlPath(string FileName)
        {
            // Resolves the file name inside FilePath and throws if the result leaves that folder.
            // For example, a book name like "..\x" is rejected. The trailing separator on sBase
            // stops a sibling folder such as "user2" from matching "user".
            string sBase = Path.GetFullPath((FilePath ?? "") + ".").TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string sPath = Path.GetFullPath((FilePath ?? "") + FileName + ".xml");
            if (!sPath.StartsWith(sBase, StringComparison.OrdinalIgnoreCase))
                throw new IOException("文件名无效: " + FileName);
            return sPath;
        }

        /// <summary>
        /// Looks up an assist item by its key and splits the stored value on tabs; fields 1 to 4
        /// become code, name, spec and unit, field 0 being the class. Returns false and leaves the
        /// ref values untouched when the key is absent, which callers detect through a still-empty
        /// code or name.
        /// </summary>
        bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode, ref string sItemName, ref string spec, ref string unit)
        {
            string tValue;
            if (dctItems.TryGetValue(sID, out tValue))
            {
                tValue = dctItems[sID];

                string[] strList = System.Text.RegularExpressions.Regex.Split(tValue, "\t", RegexOptions.IgnoreCase);
                sItemCode = strList[1];
                sItemName = strList[2];
                spec = strList[3];
                unit = strList[4];
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// dctACCTNAME and dctKMFZHS are filled by AppendAccountToXML and dctASSISTITEMS by
        /// ExportOneAcct from the assist-item reply; those three are rebuilt on each export.
        /// </summary>
        Dictionary<string, string> dctACCTNAME;
        Dictionary<string, string> dctKMFZHS;
        Dictionary<string, string> dctASSISTITEMS;
        Dictionary<string, string> dctASSISTITEMSV;
        Dictionary<int, string> dctCURS;

        /// <summary>
        /// Keys are ItemClass + "*" + ItemCode, for example "A*01"; values are class, code, name,
        /// size and unit joined by tabs, always five fields because a missing size or unit becomes
        /// empty text. A missing class or code throws, and a repeated key keeps the last item.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dctItem = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject item = (JObject)jA[i];
                dctItem[((JValue)item["ItemClass"]).ToString() + "*" + ((JValue)item["ItemCode"]).ToString()] =
                    ((JValue)item["ItemClass"])?.ToString() + "\t" +
              ((JValue)item["ItemCode"])?.ToString() + "\t" +
              ((JValue)item["ItemName"])?.ToString() + "\t" +
              ((JValue)item["ItemSize"])?.ToString() + "\t" +
              ((JValue)item["ItemUnit"])?.ToString();
            }

            return dctItem;
        }
        //for voucher
        private Dictionary<string, string> GetAssistItemsForV(JArray jA)
        {
            // Same value layout as GetAssistItems, but keyed by class and name joined with no
            // separator, so class "A" with name "B1" and class "AB" with name "1" share the key
            // "AB1" and the later item wins.
            Dictionary<string, string> dctItem = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject item = (JObject)jA[i];
                dctItem[((JValue)item["ItemClass"]).ToString() + ((JValue)item["ItemName"]).ToString()] =
                    ((JValue)item["ItemClass"])?.ToString() + "\t" +
              ((JValue)item["ItemCode"])?.ToString() + "\t" +
              ((JValue)item["ItemName"])?.ToString() + "\t" +
              ((JValue)item["ItemSize"])?.ToString() + "\t" +
              ((JValue)item["ItemUnit"])?.ToString();
            }

            return dctItem;
        }
        /// <summary>
        /// Writes the voucher column list and an empty VOUCHERRECORDS element that
        /// AppendVoucherToXML then fills period by period.
        /// </summary>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(GetXmlPath(FileName));
            XmlNode nodeExpData = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, nodeExpData, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称");

            XmlElement nodeVchRecords = xmldoc.CreateElement("VOUCHERRECORDS");
            nodeExpData.AppendChild(nodeVchRecords);
            xmldoc.Save(GetXmlPath(FileName));
        }

        //--------------------------------币别数据------------------------------
        private void AppendCurrencyToXML(string FileName, Newtonsoft.Json.Linq.JArray ja)
        {
            // Each CUR value holds code, name and the CurrBasic value, with * in the
            // conversion-method column.
            xmldoc.Load(GetXmlPath(FileName));
            XmlNode nodeExpData = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, nodeExpData, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
            XmlElement nodeCurRecords = xmldoc.CreateElement("CURRECORDS");
            for (int i = 0; i < ja.Count; i++)
            {
                JObject m = (JObject)ja[i];
                Program.AppendXMLNode(xmldoc, nodeCurRecords, "CUR", ((JValue)m["CurrCode"]).ToString() + "\t" + ((JValue)m["CurrName"]).ToString() + "\t" + ((JValue)m["CurrBasic"]).ToString() + "\t*\t");
            }
            nodeExpData.AppendChild(nodeCurRecords);
            xmldoc.Save(GetXmlPath(FileName));
        }

        //--------------------------------凭证数据------------------------------
        private void AppendVoucherToXML(string FileName, JArray oAccounts, int month)
        {
            xmldoc.Load(GetXmlPath(FileName));
            // Finds the records element created by AppendVoucherHeaderToXML; vouchers are appended
            // to it on each call, one call per period, so earlier periods stay in place.
            XmlNode nodeExpData = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");
            //EXPDATA level
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAccount = (JObject)oAccounts[i];
                string sItemID = "";
                string sAssistCode = "";
                string sAssistName = "";
                string sAssistSpec = "";
                string sAssistUnit = "";

                string sVchSummary = oAccount["VoucherSummary"].ToString();
                string sVchWord = oAccount["VoucherWord"].ToString();
                string sVchNumber = oAccount["VoucherNumber"].ToString();
                string sVchCurrency = oAccount["VoucherCurrency"].ToString();
                string sVchExchange = oAccount["VoucherExchange"].ToString();
                string sVchCode = oAccount["VoucherCode"].ToString().Trim();
                // Money fields are treated as hundredths: an empty or "0.00" value becomes 0,
                // otherwise a VoucherDeMoney of 12345 becomes 123.45. Quantity is the one amount
                // here not divided by 100.
                decimal dVchMoneyFor = Convert.ToDecimal(((JValue)oAccount["VoucherMoneyFor"]).ToString() == "" || ((JValue)oAccount["VoucherMoneyFor"]).ToString() == "0.00" ? "0" : oAccount["VoucherMoneyFor"]) / 100;
                decimal dVchDeMoney = Convert.ToDecimal(((JValue)oAccount["VoucherDeMoney"]).ToString() == "" || ((JValue)oAccount["VoucherDeMoney"]).ToString() == "0.00" ? "0" : oAccount["VoucherDeMoney"]) / 100;
                decimal dVchCrMoney = Convert.ToDecimal(((JValue)oAccount["VoucherCrMoney"]).ToString() == "" || ((JValue)oAccount["VoucherCrMoney"]).ToString() == "0.00" ? "0" : oAccount["VoucherCrMoney"]) / 100;
                decimal dVchQuantity = Convert.ToDecimal(((JValue)oAccount["VoucherQuantity"]).ToString() == "" || ((JValue)oAccount["VoucherQuantity"]).ToString() == "0.00" ? "0" : oAccount["VoucherQuantity"]);
                decimal dVchPrice = Convert.ToDecimal(((JValue)oAccount["VoucherPrice"]).ToString() == "" || ((JValue)oAccount["VoucherPrice"]).ToString() == "0.00" ? "0" : oAccount["VoucherPrice"]) / 100;
                string sVchPrepared = oAccount["VoucherPrepare"].ToString();
                string sVchAuditor = oAccount["VoucherAudit"].ToString();
                string sVchPoster = oAccount["VoucherCarry"].ToString();
                string sVchAttached = oAccount["VoucherAttached"].ToString();
                string sVchIfPost = oAccount["VoucherIsCarry"].ToString();
                string sVchBalType = oAccount["VoucherClear"].ToString();
                string sVchBalCode = oAccount["VoucherClearNum"].ToString();
                string sVchRecno = oAccount["VoucherEntryNo"].ToString();
                string sWebSite = oAccount["VoucherBackInfo"].ToString();
                string sAssistClass = oAccount["VoucherItemClass"].ToString();
                string sDate = oAccount["VoucherData"].ToString();
                // sItemID receives the subject's assist class when the subject is in dctKMFZHS,
                // and null when it is not. VoucherItemClass is used directly as the lookup key, so
                // it must carry the same "class*code" form that GetAssistItems builds.
                if (dctKMFZHS.TryGetValue(sVchCode, out sItemID))
                {
                    if (sAssistClass != "")
                        GetAssisItemFromID(sAssistClass, ref dctASSISTITEMS, ref sAssistCode, ref sAssistName, ref sAssistSpec, ref sAssistUnit);
                }

                // For an assist-tracked subject whose item could not be resolved, placeholder code
                // 000 and a to-be-corrected name are written; a subject outside dctKMFZHS (sItemID
                // null) keeps the columns empty. A voucher with no item class clears the class
                // column.
                if (sAssistClass != "")
                {
                    if (sItemID != null && sAssistCode == "" || sItemID != null && sAssistName == "")
                    {
                        sAssistCode = "000";
                        sAssistName = "空（请修改）";
                    }
                }
                else
                {

                    sItemID = "";
                }

                // VoucherData is expected as yyyymmdd with at least eight characters; 20230315
                // becomes 2023-03-15.
                sDate = sDate.Substring(0, 4) + "-" + sDate.Substring(4, 2) + "-" + sDate.Substring(6, 2);

                int iMonth = month;
                if (sVchCurrency == "")
                {
                    sVchCurrency = "RMB";
                }
                if (sVchExchange == "0")
                {
                    sVchExchange = "1";
                }
                // When no original-currency amount is given it is derived from debit plus credit;
                // a debit of 123.45 and a credit of 0 give 123.45.
                if (dVchMoneyFor == 0)
                {
                    dVchMoneyFor = dVchDeMoney + dVchCrMoney;
                }
                if (sVchIfPost == "")
                {
                    sVchIfPost = "False";
                }
                // A missing entry number falls back to the entry's 1-based position within this
                // period's reply.
                if (sVchRecno == "")
                {
                    sVchRecno = (i + 1).ToString();
                }
                if (sVchAttached == "") {
                    sVchAttached = "0";
                }
                // Columns follow the VOUCHERFIELD order; the two settlement columns are written
                // empty, and spec and unit follow the assist name.
                Program.AppendXMLNode(xmldoc, nodeExpData, "VOUCHER", iMonth.ToString() + "\t" + sDate + "\t" + sVchWord + "\t" + sVchNumber + "\t" + sVchSummary + "\t" + sVchCode + "\t" + sVchCurrency + "\t" + sVchExchange + "\t" + dVchMoneyFor.ToString() + "\t" + dVchDeMoney.ToString() + "\t" + dVchCrMoney.ToString() + "\t" + dVchQuantity.ToString() + "\t" + dVchPrice.ToString() + "\t" + sVchPrepared + "\t" + sVchAuditor + "\t" + sVchPoster + "\t" + sVchAttached + "\t" + sVchIfPost + "\t\t\t" + sVchRecno + "\t" + sItemID + "\t" + sAssistCode + "\t" + sAssistName + "\t" + sAssistSpec + "\t" + sAssistUnit + "\t");

            }
            xmldoc.Save(GetXmlPath(FileName));
        }

        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            xmldoc.Load(GetXmlPath(FileName));
            XmlNode nodeExpData = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, nodeExpData, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称");


            // StartPeriod 202303 gives year 2023 and month 3, which are stamped on every balance
            // row.
            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));

            XmlElement nodeBalRecords = xmldoc.CreateElement("BALRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAccount = (JObject)oAccounts[i];
                string sAcctID = oAccount["BalanceCode"].ToString();

                string sAcctCurrency = oAccount["BalanceCurrency"].ToString();

                // Period and opening amounts and quantities are divided by 100; the closing values
                // read further down are used as received.
                decimal dAmtJA = (((JValue)oAccount["BalanceDeCurrFor"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeCurrFor"])) / 100;
                decimal dAmtJ = (((JValue)oAccount["BalanceDeCurr"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeCurr"])) / 100;
                decimal dQtyJ = (((JValue)oAccount["BalanceDeCurrNum"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeCurrNum"])) / 100;

                decimal dAmtDA = (((JValue)oAccount["BalanceCrCurrFor"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrCurrFor"])) / 100;
                decimal dAmtD = (((JValue)oAccount["BalanceCrCurr"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrCurr"])) / 100;
                decimal dQtyD = (((JValue)oAccount["BalanceCrCurrNum"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrCurrNum"])) / 100;

                decimal dAmtJAEnd = (((JValue)oAccount["BalanceDeEndFor"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeEndFor"]));
                decimal dAmtJEnd = (((JValue)oAccount["BalanceDeEnd"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeEnd"]));
                decimal dQtyJEnd = (((JValue)oAccount["BalanceDeEndNum"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeEndNum"]));

                decimal dAmtDAEnd = (((JValue)oAccount["BalanceCrEndFor"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrEndFor"]));
                decimal dAmtDEnd = (((JValue)oAccount["BalanceCrEnd"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrEnd"]));
                decimal dQtyDEnd = (((JValue)oAccount["BalanceCrEndNum"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrEndNum"]));

                decimal dAmtJABegin = (((JValue)oAccount["BalanceDeBeginFor"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeBeginFor"])) / 100;
                decimal dAmtJBegin = (((JValue)oAccount["BalanceDeBegin"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeBegin"])) / 100;
                decimal dQtyJBegin = (((JValue)oAccount["BalanceDeBeginNum"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeBeginNum"])) / 100;

                decimal dAmtDABegin = (((JValue)oAccount["BalanceCrBeginFor"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrBeginFor"])) / 100;
                decimal dAmtDBegin = (((JValue)oAccount["BalanceCrBegin"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrBegin"])) / 100;
                decimal dQtyDBegin = (((JValue)oAccount["BalanceCrBeginNum"]).ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrBeginNum"])) / 100;

                string sItemClass = oAccount["BalanceItemClass"].ToString();
                string sItemID = "";
                string sAssistCode = "";
                string sAssistName = "";
                string sAssistSpec = "";
                string sAssistUnit = "";
                // Rows with an empty balance code are skipped before any output.
                if (sAcctID == "" || sAcctID == null)
                    continue;
                // A currency of "False" or an empty currency becomes RMB.
                if (sAcctCurrency == "False") {
                    sAcctCurrency = "RMB";
                }
                if (sAcctCurrency == "") {
                    sAcctCurrency = "RMB";
                }
                // Same assist resolution as for vouchers, except that the placeholder code here is
                // 001.
                if (dctKMFZHS.TryGetValue(sAcctID, out sItemID))
                {
                    if (sItemClass != "")
                        GetAssisItemFromID(sItemClass, ref dctASSISTITEMS, ref sAssistCode, ref sAssistName, ref sAssistSpec, ref sAssistUnit);
                }

                if (sItemClass != "")
                {
                    if (sItemID != null && sAssistCode == "" || sItemID != null && sAssistName == "")
                    {
                        sAssistCode = "001";
                        sAssistName = "空（请修改）";
                    }
                }
                else
                {
                    sItemID = "";
                }
                // Opening credit amounts are negated on output, so a value received as 50000 is
                // written as -500.
                Program.AppendXMLNode(xmldoc, nodeBalRecords, "BAL", iYear.ToString() + "\t" + iMonth.ToString() + "\t" + sAcctID + "\t" + sAcctCurrency + "\t" + dAmtJA.ToString() + "\t" + dAmtJ.ToString() + "\t" + dQtyJ.ToString() + "\t" +
                    dAmtDA.ToString() + "\t" + dAmtD.ToString() + "\t" + dQtyD.ToString() + "\t" + dAmtJAEnd.ToString() +
                    "\t" + dAmtJEnd.ToString() + "\t" + dQtyJEnd.ToString() + "\t" + dAmtDAEnd.ToString() + "\t" + dAmtDEnd.ToString() + "\t" + dQtyDEnd.ToString() + "\t" +
                    dAmtJABegin.ToString() + "\t" + dAmtJBegin.ToString() + "\t" + dQtyJBegin.ToString() + "\t" + (dAmtDABegin * -1).ToString() + "\t" + (dAmtDBegin * -1).ToString() + "\t" + dQtyDBegin.ToString() + "\t" +
                    sItemID + "\t" + sAssistCode + "\t" + sAssistName + "\t" + sAssistSpec + "\t" + sAssistUnit + "\t");
                
                    // Every balance is written a second time with identical figures, this time
                    // with * in the currency column.
                    Program.AppendXMLNode(xmldoc, nodeBalRecords, "BAL", iYear.ToString() + "\t" + iMonth.ToString() + "\t" + sAcctID + "\t*\t" + dAmtJA.ToString() + "\t" + dAmtJ.ToString() + "\t" + dQtyJ.ToString() + "\t" +
                   dAmtDA.ToString() + "\t" + dAmtD.ToString() + "\t" + dQtyD.ToString() + "\t" + dAmtJAEnd.ToString() +
                   "\t" + dAmtJEnd.ToString() + "\t" + dQtyJEnd.ToString() + "\t" + dAmtDAEnd.ToString() + "\t" + dAmtDEnd.ToString() + "\t" + dQtyDEnd.ToString() + "\t" +
                   dAmtJABegin.ToString() + "\t" + dAmtJBegin.ToString() + "\t" + dQtyJBegin.ToString() + "\t" + (dAmtDABegin * -1).ToString() + "\t" + (dAmtDBegin * -1).ToString() + "\t" + dQtyDBegin.ToString() + "\t" +
                   sItemID + "\t" + sAssistCode + "\t" + sAssistName + "\t" + sAssistSpec + "\t" + sAssistUnit + "\t");
                
            }
            nodeExpData.AppendChild(nodeBalRecords);
            xmldoc.Save(GetXmlPath(FileName));
        }

        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(GetXmlPath(FileName));
            XmlNode nodeExpData = xmldoc.SelectSingleNode("EXPDATA");
            // Writes one group per fixed-asset type with code, name, a fixed depreciation-method
            // label and the FRatio value.
            Program.AppendXMLNode(xmldoc, nodeExpData, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");
            XmlElement nodeFTRecords = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oType = (JObject)oAccounts[i];
                Program.AppendXMLNode(xmldoc, nodeFTRecords, "FIXEDASSETSGROUP", ((JValue)oType["FCode"]).ToString() + "\t" + ((JValue)oType["FName"]).ToString() + "\t平均年限法\t" + ((JValue)oType["FRatio"]).ToString() + "\t");
            }
            nodeExpData.AppendChild(nodeFTRecords);
            xmldoc.Save(GetXmlPath(FileName));
        }

        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            xmldoc.Load(GetXmlPath(FileName));
            XmlNode nodeExpData = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, nodeExpData, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement nodeFARecords = xmldoc.CreateElement("FIXEDASSETSRECORDS");

            Dictionary<string, Dictionary<string, string>> dctDic = new Dictionary<string, Dictionary<string, string>>();

            //解析固定资产数据
            foreach (var itemJObj in array)
            {
                JObject item = (JObject)itemJObj;
                Dictionary<string, string> dic = new Dictionary<string, string>();

                string FR = ((JValue)item["FixedRatio"]).ToString();
                string FNumber = ((JValue)item["FixedNumber"]).ToString();
                string FName = Program.TrimTabKey(((JValue)item["FixedName"]).ToString());
                string FType = ((JValue)item["FixedType"]).ToString();
                string FDepartment = ((JValue)item["FixedDepartment"]).ToString();
                string BD = ((JValue)item["FixedBeginData"]).ToString();
                string FState = ((JValue)item["FixedState"]).ToString();
                // Only the exact state Normal maps to the normal label; any other value, including
                // empty, gets the other label.
                if (FState == "Normal")
                    FState = "正常";
                else
                    FState = "不正常";
                // FixedDeadline must be an integer string, since int.Parse throws on anything
                // else.
                double DL = int.Parse(((JValue)item["FixedDeadline"]).ToString());
                string PFF = ((JValue)item["FixedSubjectF"]).ToString().Split(' ')[0];
                string PFPD = ((JValue)item["FixedSubjectD"]).ToString().Split(' ')[0];
                string FDF = ((JValue)item["FixedSubjectDF"]).ToString().Split(' ')[0];
                decimal FO = Convert.ToDecimal(item["FixedOriginal"]);
                string BDepra = ((JValue)item["FixedBeginDepraciation"]).ToString();
                string FixedPeriods = ((JValue)item["FixedPeriods"]).ToString();
                string FixedMD = ((JValue)item["FixedMonthDepraciation"]).ToString();
                // The three account columns come from dctACCTNAME, so the subject export must have
                // found both named subjects or these lookups throw KeyNotFoundException; the
                // fixed-asset code fills both the first and the third column.
                PFF = dctACCTNAME["固定资产"];
                PFPD = dctACCTNAME["累计折旧"];
                FDF = dctACCTNAME["固定资产"];
                // An empty type or department becomes a placeholder text, and an empty period
                // count becomes 0.
                if (FType == "")
                {
                    FType = "空";
                }
                if (FDepartment == "")
                {
                    FDepartment = "空";
                }
                if (FixedPeriods == "")
                    FixedPeriods = "0";
                // The sixth column is always empty and the depreciation method is the same fixed
                // label used for asset groups.
                Program.AppendXMLNode(xmldoc, nodeFARecords, "FIXEDASSETS", FNumber + "\t" + FName + "\t" + FType + "\t" + FDepartment + "\t" + BD + "\t\t"
                        + FState + "\t平均年限法\t" + DL.ToString() + "\t" + FR + "\t" + PFF + "\t" + PFPD + "\t" + FDF +
                    "\t" + FO.ToString() + "\t" + FixedPeriods + "\t" + BDepra + "\t" + FixedMD + "\t");
            }
            
            nodeExpData.AppendChild(nodeFARecords);
            xmldoc.Save(GetXmlPath(FileName));
        }
        #endregion
    }
}
