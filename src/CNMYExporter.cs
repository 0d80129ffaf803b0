/*
 * Logs in to a remote accounting service over HTTP and lists the returned account sets in a
 * ListView. It then exports one account set into a local XML file that it builds stage by stage.
 * Login must run first, because it stores the credentials and sets FilePath, and every later stage
 * reads and writes the file FilePath + name + ".xml". ExportOneAcct fetches account info,
 * subjects, assist items, currencies, vouchers per period, opening balances, fixed asset types and
 * asset cards, in that order, and each Append method reloads the file into the shared xmldoc, adds
 * nodes and saves it again. The subject stage fills lookup dictionaries (dctKMFZHS, dctCurrBal)
 * that the voucher and balance stages read, and ExportOneAcct fills dctASSISTITEMS before the
 * vouchers are written, so this order must stay as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Net;
using Newtonsoft.Json;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace ObvaLor
{
    public class CNMYExporter : IAcctExporter
    {
        /// <summary>
        /// Sent as the etype query value on every request URL that this class builds.
        /// </summary>
        private int iType = 8;
        /// <summary>
        /// Set by CreateExportXMLFile: 3 when the account standard is "3", otherwise 1.
        /// AppendAccountToXML reads it to choose which Program method gives each subject's
        /// category.
        /// </summary>
        private int KJType = 1;
        private string curUsername;
        /// <summary>
        /// Holds the percent-escaped password from Login, which the getacct request later puts into
        /// its URL as it is.
        /// </summary>
        private string curPassword;
        /// <summary>
        /// Set by Login to the configured base folder plus the username and a trailing backslash.
        /// Every export stage joins it with the account name, so ExportOneAcct needs a successful
        /// Login first.
        /// </summary>
        private string FilePath;
        /// <summary>
        /// Shared document for all Append methods. Each one reloads it from disk first, so the
        /// saved file, not this object, carries the state between stages.
        /// </summary>
        XmlDocument xmldoc;
        XmlElement xmlelem;
        /// <summary>
        /// Names already shown, used to spot duplicate account-set names. It is never cleared, so
        /// names from an earlier Login call on this instance also count as duplicates.
        /// </summary>
        private Dictionary<string, string> NameRedo = new Dictionary<string, string>();
        /// <summary>
        /// Subject code → first comma-separated part of that subject's "ASN" assist setting.
        /// AppendAccountToXML fills it, and the voucher and opening-balance writers read it.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS;
        /// <summary>
        /// AAE_ID → "UNIT_NAME_NUM" text built in ExportOneAcct, where UNIT is empty for every item
        /// type except "10006". Readers split the value on '_': part 0 is the unit, part 1 the
        /// name, part 2 the number.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS;
        /// <summary>
        /// Numeric currency id text → currency code, loaded from GetCurrencyCode before subjects
        /// are processed.
        /// </summary>
        private Dictionary<string, string> dctCurrency;
        /// <summary>
        /// Subject code → currency code for subjects flagged as foreign currency.
        /// AppendInitBalanceToXMLUSD writes rows only for subjects found here.
        /// </summary>
        private Dictionary<string, string> dctCurrBal;

        /// <summary>
        /// Always throws NotSupportedException, because this exporter never shows a verification
        /// picture.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds a new map on each call from id strings "1" to "10" to three-letter codes, with
        /// "1" as the base currency. An FCIDS id outside this range makes the lookup in
        /// AppendAccountToXML throw, and ExportOneAcct reports that as a subject data error.
        /// </summary>
        public Dictionary<string, string> GetCurrencyCode()
        {
            Dictionary<string, string> dct = new Dictionary<string, string>();
            //币别参照
            //原币	1
            //美 元	- USD	2
            //欧 元	- EUR	3
            //日 元	- JPY	4
            //港 币	- HKD	5
            //英 镑	- GBP	6
            //澳 元	- AUD	7
            //新西兰 元	- NZD	8
            //新加坡 元	- SGD	9
            //瑞 郎	- CHF	10
            dct.Add("1", "RMB");
            dct.Add("2", "USD");
            dct.Add("3", "EUR");
            dct.Add("4", "JPY");
            dct.Add("5", "HKD");
            dct.Add("6", "GBP");
            dct.Add("7", "AUD");
            dct.Add("8", "NZD");
            dct.Add("9", "SGD");
            dct.Add("10", "CHF");
            return dct;
        }

        /// <summary>
        /// Returns "" on success, "LoginZWY" when the request throws and "LoginFail" when the
        /// service answers "555". On success it fills lvAcct with one row per account set.
        /// </summary>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            curUsername = username;
            // Escapes the password by hand. '%' is replaced first so that the percent signs added
            // by the later replacements are not escaped again: "a+b%" becomes "a+b%25" and then
            // "a%2Bb%25".
            curPassword = password.Replace("%", "%25").Replace("+", "%2B").Replace(" ", "%20").Replace("/", "%2F").Replace("?", "%3F").Replace("#", "%23").Replace("&", "%26");
            // Only the password is escaped. The username and verification code go into the query
            // as given.
            string url = Program.IP + "/login?webdisplay=0&loginname=" + username + "&loginpwd=" + curPassword + "&verifycode=" + verifycode + "&etype=" + iType;
            var JSONObj = ""; ;
            try
            {
                // Any exception from the call is shown in a message box and turns into the
                // "LoginZWY" result.
                JSONObj = CommonUtils.CommonLogin(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }

            // The literal reply "555" is taken as wrong credentials. Any other reply must be a
            // JSON array of account sets.
            if (JSONObj == "555")
            {
                MessageBox.Show("柠檬云账号密码不正确");
                return "LoginFail";//登陆失败，账号或密码不正确
            }
            else
            {
                // A reply that is not a JSON array fails this cast, and the exception is not
                // caught inside this method.
                JArray parsedData = (JArray)JsonConvert.DeserializeObject(JSONObj);
                JArray jA = parsedData;

                //输出解析出来的值
                lvAcct.Items.Clear();
                // BeginUpdate/EndUpdate batch the row inserts so the list redraws once.
                lvAcct.BeginUpdate();
                for (int i = 0; i < jA.Count; i++)
                {
                    JObject jo = (JObject)jA[i];
                    string sTmp = "";
                    // Newlines in the name become spaces so the name fits on one list row.
                    string bName = jo["ASName"].ToString().Replace('\n', ' ');
                    
                    // A repeated name gets its zero-based row index appended. If "Shop" is already
                    // listed and shows up again at index 3, it becomes "Shop3".
                    if (NameRedo.TryGetValue(bName, out sTmp))
                    {
                        //2015.10.11 若账套名称重复了，则用行号来识别
                        bName = bName + Convert.ToString(i);
                    }
                    // Records the final name, suffixed or not, so later rows compare against it.
                    NameRedo[bName] = bName;
                    ListViewItem item = new ListViewItem();
                    // Columns are ASID as the item text, then the 1-based row number, the name,
                    // AccountStandard and AppAsId.
                    item.Text = jo["ASID"].ToString();
                    item.SubItems.Add((i + 1).ToString());
                    item.SubItems.Add(bName);
                    string accounting = jo["AccountStandard"].ToString();
                    item.SubItems.Add(accounting);
                    string sAppAsId = jo["AppAsId"].ToString();
                    item.SubItems.Add(sAppAsId);
                    lvAcct.Items.Add(item);
                }
                lvAcct.EndUpdate();

                // Sets the export folder for this user. All XML files of later exports go under
                // this path.
                FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
                // An empty string signals a successful login.
                return "";
            } 
        }

        //创建柠檬云xml导入工具导出的本地xml文件
        private void CreateExportXMLFile(string FileName, string accounting, int iStartPeriod, int iCurrentPeriod)
        {
            // Starts a new document, replacing any earlier one. The save at the end overwrites an
            // existing file with the same name.
            xmldoc = new XmlDocument();
            //加入XML的声明段落
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            //加入一个根元素
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);

            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            // AISNAME and COMANYNAME both carry the account name passed in.
            Program.AppendXMLNode(xmldoc, root, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, root, "COMANYNAME", FileName);
            // STARTDATE is the start period with "01" appended, so 201507 becomes "20150701".
            Program.AppendXMLNode(xmldoc, root, "STARTDATE", string.Concat(iStartPeriod.ToString(), "01"));//根据起始产生期间，如果账套是2015.10.20查看2015.10的余额表，起始产生期间可能是2015日.07，这样起始期间就是2015.07，即201507
            //上面导入日期填的是起始期间的1日，如果为年初初始化就是1月1日，这个是对的，否则要填非零会计期间的起始日，即7月1日
            int nSP = Convert.ToInt32(iStartPeriod.ToString().Substring(0, 4));
            int nSPM = Convert.ToInt32(iStartPeriod.ToString().Substring(4, 2));
            // STARTPERIOD and CURRPERIOD are written as plain month numbers with no leading zero,
            // such as "7".
            Program.AppendXMLNode(xmldoc, root, "STARTPERIOD", nSPM.ToString());
            int nCP = Convert.ToInt32(iCurrentPeriod.ToString().Substring(0, 4));
            Program.AppendXMLNode(xmldoc, root, "CURRYEAR", nCP.ToString());
            int nCPM = Convert.ToInt32(iCurrentPeriod.ToString().Substring(4, 2));
            Program.AppendXMLNode(xmldoc, root, "CURRPERIOD", nCPM.ToString());
            // The remaining header values are fixed text, apart from VERSIONS, which comes from
            // Program.
            Program.AppendXMLNode(xmldoc, root, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, root, "SOFTNAME", "柠檬云");
            Program.AppendXMLNode(xmldoc, root, "SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, root, "ISNEW", "1");
            Program.AppendXMLNode(xmldoc, root, "PERIODBYMONTH", "1");
            Program.AppendXMLNode(xmldoc, root, "CLOSED", "1");
            Program.AppendXMLNode(xmldoc, root, "CASHACCT", "1001");
            Program.AppendXMLNode(xmldoc, root, "BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, root, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, root, "DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, root, "EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, root, "EARNDIVACCT", "3104");
            string sDbType = "XQY.Normal";
            // KJType is reset on every call, so a standard-"3" set exported earlier does not carry
            // over to the next export.
            KJType = 1;
            if (accounting == "3")
            {
                sDbType = "MF.Normal";
                KJType = 3;
            }
            Program.AppendXMLNode(xmldoc, root, "DBTYPE", sDbType);//"XQY.Normal"
            Program.AppendXMLNode(xmldoc, root, "PERIODCOUNT", "12");
            // Gregorian leap-year test on the start year: 2016 and 2000 are leap years, 1900 is
            // not.
            bool IsLeapYear = nSP % 400 == 0 || (nSP % 4 == 0 && (nSP % 100) != 0);
            // Writes twelve PERIODn nodes, all within the start year, as "n,yyyymm01,yyyymmdd",
            // with the month padded to two digits. For April 2015 the value is
            // "4,20150401,20150430", and February ends on 28 or 29.
            for (int i = 1; i <= 12; i++)
            {
                if ((i == 1) || (i == 3) || (i == 5) || (i == 7) || (i == 8) || (i == 10) || (i == 12))
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(), i.ToString() + "," + nSP.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + nSP.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "31");
                else if (i == 2)
                {
                    if (IsLeapYear)
                        Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + nSP.ToString() + "0201," + nSP.ToString() + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + nSP.ToString() + "0201," + nSP.ToString() + "0228");
                }
                else
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(), i.ToString() + "," + nSP.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + nSP.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "30");
            }
            // Writes the file. Every later stage loads it again from this path.
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //科目，科目级次，科目名称，科目类别，借贷方向，数量单位，币别，是否数量金额辅助核算，是否往来核算，核算项目类别
        //100101	1	现金	资产	D	@	RMB	True	False	现金流量	
        //1001	1	现金	资产	D	@	RMB	True	False	现金流量	
        private void AppendAccountToXML(string FileName, JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            // Loads the file saved by CreateExportXMLFile, which must already exist.
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");//获取根节点
            //根据目前科目最大结点来输出科目级次
            Dictionary<int, int> lvstrlen = new Dictionary<int, int>();
            // Column list for the ten tab-separated fields in each ACCT value below.
            Program.AppendXMLNode(xmldoc, root, "ACCTFIELD", "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别,是否数量金额辅助核算,是否往来核算,核算项目类别");

            XmlElement accts;//创建科目子节点
            accts = xmldoc.CreateElement("ACCTRECORDS");

            string sTmp = "";
            // The flag comes from Program.CheckIsNewACCT on the "Co" codes and is passed only to
            // GetKMLBByKMDM.
            bool bIsNewACCT = Program.CheckIsNewACCT(oAccounts, "Co");//审计云返回的科目是几位数的？
            //以下逻辑是根据当前科目集合，自动判断最大级次，比如审计云数据库只有2级科目，代码是4位2级式，这样最大级次就自动计算为2
            //如果审计云数据库只有1级科目，代码是4位1级式，这样最大级次就自动计算为1
            iMaxLevel = 0;
            AcctLvStr = "";
            // Level 0 has length 0, so the length step of level 1 is simply its code length.
            lvstrlen[0] = 0;
            // Both lookups are rebuilt on each call, so they hold only the subjects of the current
            // export.
            dctKMFZHS = new Dictionary<string, string>();
            dctCurrBal = new Dictionary<string, string>();
            for (int j = 0; j < oAccounts.Count; j++)
            {
                JObject jo = (JObject)oAccounts[j];
                // Only the first comma-separated part of the "ASN" assist setting is kept.
                sTmp = jo["ASN"].ToString().Trim();
                if (sTmp.IndexOf(",") != -1)
                {
                    sTmp = sTmp.Split(',')[0];
                }
                //审计云第一段最大长度是用科目代码长度来计算，代码必须连续，跳级则不行
                if (Convert.ToInt32(jo["AL"]) > iMaxLevel && Convert.ToInt32(jo["AL"]) - iMaxLevel == 1)
                {
                    iMaxLevel = Convert.ToInt32(jo["AL"]);
                    lvstrlen[iMaxLevel] = jo["Co"].ToString().Trim().Length;
                    if (iMaxLevel == 1)
                        AcctLvStr = lvstrlen[iMaxLevel].ToString();
                    else
                        AcctLvStr = AcctLvStr + "," + (lvstrlen[iMaxLevel] - lvstrlen[iMaxLevel - 1]).ToString();
                }
                // Subjects with no assist setting get no entry, so later lookups for them fail and
                // their assist fields stay empty.
                if (sTmp != "")
                    dctKMFZHS[jo["Co"].ToString()] = sTmp;//辅助核算映射表
                string muStr = "";
                string sCurr = "RMB";
                string sASUBCode = jo["Co"].ToString();
                // A missing "MU" makes the indexer return null, and ToString then throws. The
                // catch turns that into an empty unit.
                try
                {
                    muStr = jo["MU"].ToString();
                }
                catch (Exception)
                {
                    muStr = "";
                }
                // For a subject with FC "1", an FCIDS value with a comma at index 1 or later uses
                // the id after the first comma, so "1,2" maps to "USD". Otherwise the whole value
                // is looked up.
                if (jo["FC"].ToString() == "1")
                {
                    if (jo["FCIDS"].ToString().IndexOf(",") >= 1)
                    {
                        sCurr = dctCurrency[jo["FCIDS"].ToString().Split(',')[1]];
                    }
                    else
                    {
                        sCurr = dctCurrency[jo["FCIDS"].ToString()];
                    }
                    //2016.01.08 根据云账户解析货币情况错误修改
                    dctCurrBal[sASUBCode] = sCurr;
                }
                // The ACCT value holds the code, level, name (with tabs stripped by TrimTabKey),
                // category, "D" when Dir is "1" and "C" otherwise, unit, currency, a quantity flag
                // ("True" when there is a unit), a fixed "False", and the assist code. Each field
                // is followed by a tab.
                Program.AppendXMLNode(xmldoc, accts, "ACCT"
                    , sASUBCode + "\t"
                    + jo["AL"].ToString() + "\t"
                    + Program.TrimTabKey(jo["AN"].ToString()) + "\t"
                    + (KJType == 3 ? Program.GetMFByKMDM(sASUBCode, jo["AN"].ToString()) : Program.GetKMLBByKMDM(sASUBCode, jo["AN"].ToString(), bIsNewACCT)) + "\t"
                    + (jo["Dir"].ToString() == "1" ? "D" : "C") + "\t"
                    + muStr + "\t"
                    + sCurr + "\t"
                    + (muStr != "" ? "True" : "False") + "\tFalse\t"
                    + sTmp + "\t");
            }

            // The filled record node is attached to the root only after all subjects have been
            // added.
            root.AppendChild(accts);//完成后添加到根
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Adds ACCTLEVEL and ACCTACL after ACCTRECORDS, using the level count and the
        /// comma-separated length steps that AppendAccountToXML worked out.
        /// </summary>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");//获取根节点
            //根据目前科目最大结点来输出科目级次
            Program.AppendXMLNode(xmldoc, root, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, root, "ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Keys each entry by AA_NUM, with the value "name\tAAE_ID\tname". If an AA_NUM repeats,
        /// the last entry wins.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dctItems = new Dictionary<string, string>();

            for (int i = 0; i < jA.Count; i++)
            {
                JObject jo = (JObject)jA[i];
                dctItems[jo["AA_NUM"].ToString()] = jo["AA_NAME"] + "\t" + jo["AAE_ID"] + "\t" + jo["AA_NAME"];
            }
            return dctItems;
        }

        /// <summary>
        /// Scans every value in order, splitting on a tab. It returns part 2 of the first value
        /// whose part 0 and part 1 equal the given class and code, and "" when none match.
        /// </summary>
        private string GetAssistItemNameByCode(Dictionary<string, string> dctAssistItem, string sItemClass, string sItemCode)
        {
            string sName = "";
            string sItemClass1 = "";
            string sItemCode1 = "";
            foreach (KeyValuePair<string, string> de in dctAssistItem)
            {
                string[] sItemCodeClass = System.Text.RegularExpressions.Regex.Split(de.Value, "\t", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                sItemClass1 = sItemCodeClass[0];
                sItemCode1 = sItemCodeClass[1];
                if (sItemClass1 == sItemClass && sItemCode1 == sItemCode)
                {
                    sName = sItemCodeClass[2];
                    break;
                }
            }
            return sName;
        }

        /// <summary>
        /// Scans values in the '_' format of dctASSISTITEMS and returns the name (part 1) of the
        /// first value whose number (part 2) equals sItemCode. For "_Bank_S00001" that means
        /// matching "S00001" and returning "Bank". It returns "" when nothing matches.
        /// </summary>
        private string GetAssistItemNameByCodeCopy(Dictionary<string, string> dctAssistItem, string sItemCode)
        {
            string sName = "";
            string sItemClass1 = "";
            string sItemCode1 = "";
            foreach (KeyValuePair<string, string> de in dctAssistItem)
            {
                string[] sItemCodeClass = System.Text.RegularExpressions.Regex.Split(de.Value, "_", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                sItemCode1 = sItemCodeClass[2];
                if (sItemCode1 == sItemCode)
                {
                    sName = sItemCodeClass[1];
                    break;
                }
            }
            return sName;
        }

        /// <summary>
        /// Returns false and leaves both ref values untouched when sID is not a key. Otherwise it
        /// splits the tab-separated value and sets the code from part 1 and the name from part 2.
        /// </summary>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode, ref string sItemName)
        {
            string sVal;
            if (dctItems.TryGetValue(sID, out sVal))
            {
                sVal = dctItems[sID];
                string[] sItemCodeClass = System.Text.RegularExpressions.Regex.Split(sVal, "\t", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                sItemCode = sItemCodeClass[1];
                sItemName = sItemCodeClass[2];
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the 26-column VOUCHERFIELD list and an empty VOUCHERRECORDS node. This must run
        /// before AppendVoucherToXML, whose XPath looks for that node.
        /// </summary>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");//获取根节点

            //期间	凭证日期	凭证字	凭证号	摘要	科目代码	货币代码	汇率	原币金额	借方金额	贷方金额	数量	单价	制单人	审核人	过账人	附单据数	是否已过账	结算方式	结算号	分录号	核算项目类别	核算项目编码	核算项目名称	存货规格	存货单位
            Program.AppendXMLNode(xmldoc, root, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称,存货规格,存货单位");

            XmlElement voucher;//创建凭证子节点
            voucher = xmldoc.CreateElement("VOUCHERRECORDS");

            root.AppendChild(voucher);//完成后添加到根

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        private void AppendVoucherToXML(string FileName, JArray oAccounts, int iMonth)
        {
            xmldoc.Load(FilePath + FileName + ".xml");

            // Finds the record node that AppendVoucherHeaderToXML created, anywhere under EXPDATA.
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");//获取VOUCHERRECORDS节点

            // Writes one VOUCHER node per voucher line. The line number (j + 1) starts again at 1
            // for each voucher.
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject jo = (JObject)oAccounts[i];

                JArray VL = (JArray)jo["voucherline"];
                    
                for (int j = 0; j < VL.Count; j++)
                {
                    string AsubCode = "";
                    string AANum = "";
                    string AAName = "";
                    string xmAAEID = "";
                    string strNewItemCode = "";
                    string strNewItemType = "";
                    JObject joJournalItem = (JObject)VL[j];
                    // Every line takes its date from the voucher header, formatted as yyyy-MM-dd.
                    DateTime TP = Convert.ToDateTime(jo["V_DATE"].ToString());
                    string strTP = string.Format("{0:yyyy-MM-dd}", TP);
                    // The period column is the month number passed in by the caller, not a yyyymm
                    // value.
                    int nTNP = iMonth;
                    string sCurrency = "RMB";
                    decimal ExcRate = 1;
                    // When the line's subject has an assist setting, AsubCode takes that setting
                    // code and the first aaDetail entry supplies the item id, number and name.
                    // When it is not found, TryGetValue sets AsubCode to null, which the
                    // concatenation below writes as empty.
                    if (dctKMFZHS.TryGetValue(joJournalItem["ASUB_CODE"].ToString(), out AsubCode))
                    {
                        AsubCode = dctKMFZHS[joJournalItem["ASUB_CODE"].ToString()];
                        string strAA_TYPE = joJournalItem["ASSISTSETTING"].ToString();
                        if (strAA_TYPE.IndexOf(",") != -1)
                        {
                            strAA_TYPE = strAA_TYPE.Split(',')[0];
                        }
                        JArray jodetail = (JArray)joJournalItem["aaDetail"];
                        if (jodetail.Count > 0)
                        {
                            JObject xmobj = (JObject)jodetail[0];
                            xmAAEID = xmobj["AAEID"].ToString();
                            AANum = xmobj["AANum"].ToString();
                            AAName = xmobj["AAName"].ToString();
                        }
                    }

                    // An empty FC_AMOUNT counts as 0.
                    decimal AMOUNT = Convert.ToDecimal((joJournalItem["FC_AMOUNT"].ToString() == "" ? "0" : joJournalItem["FC_AMOUNT"]));
                    sCurrency = joJournalItem["FC_CODE"].ToString();
                    // The rate is read only for non-RMB lines, and RMB lines keep 1. A negative
                    // rate flips the amount's sign and is then made positive: rate -6.5 with
                    // amount 100 writes 6.5 and -100.
                    if (sCurrency != "RMB")
                        ExcRate = Convert.ToDecimal(joJournalItem["FC_RATE"]);
                    if (ExcRate < 0) AMOUNT = AMOUNT * (-1);
                    ExcRate = Math.Abs(ExcRate);
                    

                    decimal QUANTITY;
                    decimal PRICE;
                    // A missing or empty QUANTITY or PRICE becomes 0.
                    if(joJournalItem.Property("QUANTITY") == null || joJournalItem["QUANTITY"].ToString() == "")
                        QUANTITY = 0;
                    else
                        QUANTITY = Convert.ToDecimal(joJournalItem["QUANTITY"].ToString());
					if(joJournalItem.Property("PRICE") == null || joJournalItem["PRICE"].ToString() == "")
                        PRICE = 0;
                    else
                        PRICE = Convert.ToDecimal(joJournalItem["PRICE"].ToString());
                    
                    string ABSTRACT = Program.TrimTabKey(joJournalItem["DESCRIPTION"].ToString());
                    // A blank description is replaced with the placeholder "空" so the field is
                    // never empty.
                    if (ABSTRACT.Trim().Length < 1) ABSTRACT = "空";
                    string ATTACHMENTS;//附件数量
                    // The empty-string test runs on the JProperty's own text, which includes the
                    // property name. So the default is taken only when the property is missing,
                    // and the same holds for the two checks below.
                    if(jo.Property("ATTACHMENTS") == null || jo.Property("ATTACHMENTS").ToString() == "")
                        ATTACHMENTS = "0";
                    else
                        ATTACHMENTS = jo["ATTACHMENTS"].ToString();
                    
                    string PREPARED_BY;
                    if(jo.Property("PREPARED_BY") == null || jo.Property("PREPARED_BY").ToString() == "")
                        PREPARED_BY = "";
                    else
                        PREPARED_BY = jo["PREPARED_BY"].ToString();
                        
                    string APPROVED_BY;
                    if(jo.Property("APPROVED_BY") == null || jo.Property("APPROVED_BY").ToString() == "")
                        APPROVED_BY = "";
                    else
                        APPROVED_BY = jo["APPROVED_BY"].ToString();
                    
                    string strXJLL = "";
                    // Preparer and approver names are cut to their first 10 characters.
                    if (PREPARED_BY.Length > 10) PREPARED_BY = PREPARED_BY.Substring(0, 10);
                    if (APPROVED_BY.Length > 10) APPROVED_BY = APPROVED_BY.Substring(0, 10);
                    string VG_NAME = jo["VG_NAME"].ToString();
                    string V_NUM = jo["V_NUM"].ToString();
                    string KMBM = joJournalItem["ASUB_CODE"].ToString();
                    string JF = "0";
                    string DF = "0";
                    // An empty DEBIT or CREDIT counts as 0. A zero amount is written as the
                    // literal "0", and any other amount as its decimal text.
                    decimal dJF = Convert.ToDecimal(joJournalItem["DEBIT"].ToString() == "" ? "0" : joJournalItem["DEBIT"].ToString());
                    decimal dDF = Convert.ToDecimal(joJournalItem["CREDIT"].ToString() == "" ? "0" : joJournalItem["CREDIT"].ToString());

                    if (!dJF.Equals(new decimal(0))) JF = dJF.ToString();
                    if (!dDF.Equals(new decimal(0))) DF = dDF.ToString();

                    // The item type column takes part 0 of the dctASSISTITEMS value. That is the
                    // UNIT for "10006" items and empty for every other type.
                    if (xmAAEID != "")
                    {
                        if (dctASSISTITEMS.ContainsKey(xmAAEID))
                        {
                            strNewItemType = dctASSISTITEMS[xmAAEID].Split('_')[0];
                        }
                    }

                    // The fields follow VOUCHERFIELD: period, date, voucher group, number,
                    // summary, subject code, currency, rate, original amount, debit, credit,
                    // quantity, price, preparer, approver, an empty poster, attachments, "False"
                    // as the posted flag, two empty settlement fields, line number, then the
                    // assist code, number, name and two item columns.
                    Program.AppendXMLNode(xmldoc, root, "VOUCHER", nTNP.ToString() + "\t"
                        + strTP + "\t"
                        + VG_NAME + "\t"
                        + V_NUM + "\t"
                        + ABSTRACT + "\t"
                        + KMBM + "\t"
                        + sCurrency + "\t"
                        + ExcRate.ToString() + "\t"
                        + AMOUNT.ToString() + "\t"
                        + (JF == "" ? "0" : JF + "\t")
                        + (DF == "" ? "0" : DF) + "\t"
                        + QUANTITY.ToString() + "\t"
                        + PRICE.ToString() + "\t"
                        + PREPARED_BY + "\t"
                        + APPROVED_BY + "\t"
                        + strXJLL + "\t"
                        + ATTACHMENTS + "\tFalse\t\t\t"
                        + (j + 1).ToString() + "\t"
                        + AsubCode + "\t"
                        + AANum + "\t"
                        + AAName + "\t"
                        + strNewItemCode + "\t"
                        + strNewItemType + "\t");
                }
            }
            // Saves once after all vouchers of this period have been added.
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //保管币别
        private void AppendCurrencyToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");//获取根节点

            Program.AppendXMLNode(xmldoc, root, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");

            XmlElement currency;//创建币别子节点
            currency = xmldoc.CreateElement("CURRECORDS");
            string isMain = "1";
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject jo = (JObject)oAccounts[i];
                if (jo["FC_CODE"].ToString() != "RMB")
                    isMain = "0";
                else
                    isMain = "1";
                Program.AppendXMLNode(xmldoc, currency, "CUR", jo["FC_CODE"].ToString() + "\t" + jo["FC_NAME"].ToString() + "\t" + isMain + "\t*" + "\t"); 
            }

            root.AppendChild(currency);//完成后添加到根

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Adds BALFIELD from Program and an empty BALRECORDS node. Both opening-balance writers
        /// look up that node, so this must run before them.
        /// </summary>
        private void AppendBalanceHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");//获取根节点

            Program.AppendXMLNode(xmldoc, root, "BALFIELD", Program.BALFIELD);

            XmlElement balances;//创建余额子节点
            balances = xmldoc.CreateElement("BALRECORDS");
            root.AppendChild(balances);//完成后添加到根

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //起始期间是指第一个没有初始化账目的会计期间(monthbalanceinit)，利用起始期间可以计算出科目的期初数据。
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            xmldoc.Load(FilePath + FileName + ".xml");

            //根据账套启用期间取年月
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//BALRECORDS");//获取BALRECORDS节点
            // Every row uses the start year and month, taken from the yyyymm start period as in
            // CreateExportXMLFile.
            int nStartYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int nStartMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject jo = (JObject)oAccounts[i];
                // Direction "1" puts the opening balance in the debit columns. Any other value
                // uses the credit columns.
                bool bIsDebit = jo["Direction"].ToString() == "1";//借方向
                // An empty Forency, or "None" or "0", is written as RMB.
                string sCurrency = (jo["Forency"].ToString() == "" || jo["Forency"].ToString() == "None" || jo["Forency"].ToString() == "0") ? "RMB" : jo["Forency"].ToString();
                string sAcctCode = jo["AsubCode"].ToString();
                // When AsubId has more than one '-' part, part 2 is the AAE_ID key. A value with
                // exactly two parts throws here, and ExportOneAcct reports that as a balance data
                // error.
                string[] sAsubId = jo["AsubId"].ToString().Split('-');
                string FuNumber = "";
                string ASUBTYPE = "";
                string ASUBNAME = "";
                // Only the text before the first '_' of AsubCode is used as the subject code.
                string[] sAsubId1 = System.Text.RegularExpressions.Regex.Split(sAcctCode, "_", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                sAcctCode = sAsubId1[0];
                if (sAsubId.Count() > 1)
                {
                    if (dctASSISTITEMS.ContainsKey(sAsubId[2]))
                    {
                        // ASUBNAME receives part 2 of the assist value (the AA_NUM text) and
                        // ASUBTYPE receives part 1 (the AA_NAME text).
                        string[] sItem = dctASSISTITEMS[sAsubId[2]].Split('_');
                        ASUBNAME = sItem[2];
                        ASUBTYPE = sItem[1];
                    }
                    if (dctKMFZHS.ContainsKey(sAcctCode))
                        FuNumber = dctKMFZHS[sAcctCode];
                }

                // Each entry writes two BAL rows, the first with its own currency code and the
                // second with "*". Debit and credit totals fill both the original and base
                // columns. A credit-side Initial is negated, so -500 is written as 500 in the
                // credit opening columns.
                Program.AppendXMLNode(xmldoc, root, "BAL", nStartYear.ToString() + "\t"//"TP"
                    + nStartMonth.ToString() + "\t"//"TNP"
                    + sAcctCode + "\t" //科目代码
                    + sCurrency + "\t" //货币代码
                    + jo["Debit"].ToString() + "\t"//DJF
                    + jo["Debit"].ToString() + "\t"//BJF
                    + "0" + "\t"//JF
                    + jo["Credit"].ToString() + "\t"//DDF
                    + jo["Credit"].ToString() + "\t"//BDF
                    + "0" + "\t"
                    + "0" + "\t"
                    + "0" + "\t"
                    + "0" + "\t"
                    + "0" + "\t"//DF
                    + "0" + "\t"//HL
                    + "0" + "\t"//NMB
                    + (bIsDebit ? jo["Initial"].ToString() : "0") + "\t"//DQC

                    + (bIsDebit ? jo["Initial"].ToString() : "0") + "\t"//BQC
                    + (bIsDebit ? jo["Quantity"].ToString() : "0") + "\t"//SLQCYE
                    + (bIsDebit ? "0" : ((jo["Initial"].ToString() == "None")? "0": (Convert.ToDecimal(jo["Initial"])*-1).ToString())) + "\t"//DQC
                    + (bIsDebit ? "0" : ((jo["Initial"].ToString() == "None")? "0": (Convert.ToDecimal(jo["Initial"])*-1).ToString())) + "\t"//BQC
                    + (bIsDebit ? "0" : jo["Quantity"].ToString()) + "\t"//SLQCYE
                    + FuNumber + "\t"
                    + ASUBNAME + "\t"
                    + ASUBTYPE + "\t"
                    );

                //初始化期间余额
                Program.AppendXMLNode(xmldoc, root, "BAL", nStartYear.ToString() + "\t"//"TP"
                    + nStartMonth.ToString() + "\t"//"TNP"
                    + sAcctCode + "\t" //科目代码
                    + "*" + "\t" //货币代码
                    + jo["Debit"].ToString() + "\t"//DJF
                    + jo["Debit"].ToString() + "\t"//BJF
                    + "0" + "\t"//JF
                    + jo["Credit"].ToString() + "\t"//DDF
                    + jo["Credit"].ToString() + "\t"//BDF
                    + "0" + "\t"
                    + "0" + "\t"
                    + "0" + "\t"
                    + "0" + "\t"
                    + "0" + "\t"//DF
                    + "0" + "\t"//HL
                    + "0" + "\t"//NMB
                    + (bIsDebit ? jo["Initial"].ToString() : "0") + "\t"//DQC
                    + (bIsDebit ? jo["Initial"].ToString() : "0") + "\t"//BQC
                    + (bIsDebit ? jo["Quantity"].ToString() : "0") + "\t"//SLQCYE
                    + (bIsDebit ? "0" : ((jo["Initial"].ToString() == "None") ? "0" : (Convert.ToDecimal(jo["Initial"]) * -1).ToString())) + "\t"//DQC
                    + (bIsDebit ? "0" : ((jo["Initial"].ToString() == "None") ? "0" : (Convert.ToDecimal(jo["Initial"]) * -1).ToString())) + "\t"//BQC
                    + (bIsDebit ? "0" : jo["Quantity"].ToString()) + "\t"//SLQCYE
                    + FuNumber + "\t"
                    + ASUBNAME + "\t"
                    + ASUBTYPE + "\t"
                    );

            }
            // All rows for all entries are saved together.
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //初始化期间余额按科目级次外币
        private void AppendInitBalanceToXMLUSD(string FileName, JArray oAccounts, int StartPeriod)
        {
            xmldoc.Load(FilePath + FileName + ".xml");

            //根据账套启用期间取年月
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//BALRECORDS");//获取BALRECORDS节点
            int nStartYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int nStartMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));

            // Visits every entry, but only subjects listed in dctCurrBal produce rows.
            int i = 0;
            while(i< oAccounts.Count)
            {
                JObject jo = (JObject)oAccounts[i];
                bool IsDebit = jo["Direction"].ToString() == "1";//借方向

                string sCurrency = "";
                string sAsubCode = jo["AsubCode"].ToString();
                string FuNumber = "";
                string sItemCode = "";
                string sItemName = "";
                // Subjects with no foreign currency from the subject stage are skipped and write
                // nothing.
                if (!dctCurrBal.ContainsKey(sAsubCode.Split('_')[0]))
                {
                    
                }
                else 
                {
                    // The currency comes from the subject's FCIDS mapping, not from the balance
                    // entry.
                    sCurrency = dctCurrBal[sAsubCode.Split('_')[0]];
                    // An underscore after position 0 marks "code_itemcode". The part before it is
                    // the subject code and the part after it is the assist item number.
                    if (sAsubCode.IndexOf("_") > 0)//审计云返回的科目编码带辅助项编码codein_countno，将辅助项的编码属性换成暂时无用的属性countno
                    {

                        string[] sAsubCodeItemCode = System.Text.RegularExpressions.Regex.Split(sAsubCode, "_", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        sAsubCode = sAsubCodeItemCode[0];
                        sItemCode = sAsubCodeItemCode[1];
                        //审计云输出的辅助项有2种，科目辅助核算和凭证辅助核算，以辅助项索引库分区
                        if (dctKMFZHS.TryGetValue(sAsubCode, out FuNumber))
                        {
                            FuNumber = dctKMFZHS[sAsubCode];
                            //取科目辅助项，从辅助项索引库获取辅助项名称和编码
                            sItemName = GetAssistItemNameByCodeCopy(dctASSISTITEMS, sItemCode);
                        }
                    }
                    // Foreign-currency columns come from DebitFC, CreditFC and InitialFC, and base
                    // columns from Debit, Credit and Initial. For credit-side subjects both
                    // opening amounts are negated. A second row with currency "*" follows.
                    Program.AppendXMLNode(xmldoc, root, "BAL", nStartYear.ToString() + "\t"//"TP"
                        + nStartMonth.ToString() + "\t"//"TNP"
                        + sAsubCode + "\t" //科目代码
                        + sCurrency + "\t" //货币代码
                        + jo["DebitFC"].ToString() + "\t"//DJF
                        + jo["Debit"].ToString() + "\t"//BJF
                        + "0" + "\t"//JF
                        + jo["CreditFC"].ToString() + "\t"//DDF
                        + jo["Credit"].ToString() + "\t"//BDF
                        + "0" + "\t"
                        + "0" + "\t"
                        + "0" + "\t"
                        + "0" + "\t"
                        + "0" + "\t"//DF
                        + "0" + "\t"//HL
                        + "0" + "\t"//NMB
                        + (IsDebit ? jo["InitialFC"].ToString() : "0") + "\t"//DQC
                        + (IsDebit ? jo["Initial"].ToString() : "0") + "\t"//BQC
                        + (IsDebit ? jo["Quantity"].ToString() : "0") + "\t"//SLQCYE
                        + (IsDebit ? "0" : (Convert.ToDecimal(jo["InitialFC"]) * -1).ToString()) + "\t"//DQC
                        + (IsDebit ? "0" : (Convert.ToDecimal(jo["Initial"]) * -1).ToString()) + "\t"//BQC
                        + (IsDebit ? "0" : jo["Quantity"].ToString()) + "\t"//SLQCYE
                        + FuNumber + "\t"
                        + sItemCode + "\t"
                        + sItemName + "\t"
                    );

                    //初始化期间余额
                    Program.AppendXMLNode(xmldoc, root, "BAL", nStartYear.ToString() + "\t"//"TP"
                        + nStartMonth.ToString() + "\t"//"TNP"
                        + sAsubCode + "\t" //科目代码
                        + "*" + "\t" //货币代码
                        + jo["DebitFC"].ToString() + "\t"//DJF
                        + jo["Debit"].ToString() + "\t"//BJF
                        + "0" + "\t"//JF
                        + jo["CreditFC"].ToString() + "\t"//DDF
                        + jo["Credit"].ToString() + "\t"//BDF
                        + "0" + "\t"
                        + "0" + "\t"
                        + "0" + "\t"
                        + "0" + "\t"
                        + "0" + "\t"//DF
                        + "0" + "\t"//HL
                        + "0" + "\t"//NMB
                        + (IsDebit ? jo["InitialFC"].ToString() : "0") + "\t"//DQC
                        + (IsDebit ? jo["Initial"].ToString() : "0") + "\t"//BQC
                        + (IsDebit ? jo["Quantity"].ToString() : "0") + "\t"//SLQCYE
                        + (IsDebit ? "0" : (Convert.ToDecimal(jo["InitialFC"]) * -1).ToString()) + "\t"//DQC
                        + (IsDebit ? "0" : (Convert.ToDecimal(jo["Initial"]) * -1).ToString()) + "\t"//BQC
                        + (IsDebit ? "0" : jo["Quantity"].ToString()) + "\t"//SLQCYE
                        + FuNumber + "\t"
                        + sItemCode + "\t"
                        + sItemName + "\t"
                    );
                }
                // The counter moves on whether or not the entry was written.
                i++;
            }
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Adds one FIXEDASSETSGROUP row per asset type: code, name, a fixed depreciation method
        /// name, and the FRatio text as the residual rate.
        /// </summary>
        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");//获取根节点

            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");

            XmlElement typeRecords;//创建类别子节点
            typeRecords = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject jo = (JObject)oAccounts[i];
                Program.AppendXMLNode(xmldoc, typeRecords, "FIXEDASSETSGROUP"
                    , jo["FCode"].ToString() + "\t"
                    + jo["FName"].ToString() + "\t"
                    + "平均年限法" + "\t"
                    + jo["FRatio"].ToString() + "\t");
            }
            root.AppendChild(typeRecords);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 固定资产获取
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="array"></param>
        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");//获取根节点

            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);

            XmlElement fixedassetsrecord;//创建固定资产子节点
            fixedassetsrecord = xmldoc.CreateElement("FIXEDASSETSRECORDS");

            var types = new Dictionary<string, Dictionary<string, string>>();
            var timessave = string.Empty;
            var times = 1;
            foreach (JToken obj in array)
            {
                JObject jo = (JObject)obj;
                Dictionary<string, string> values = new Dictionary<string, string>();
                // FixedRatio is a percentage, so "5" becomes 0.05.
                var changeRate = (Convert.ToDecimal(jo["FixedRatio"]) / 100).ToString();
                var EDID = string.Empty;
                // Asset numbers get a "-n" suffix counting repeats of the same FixedNumber in a
                // row. A, A, B gives "A-1", "A-2", "B-1", which relies on the caller sorting by
                // FixedNumber.
                if (jo["FixedNumber"].ToString() == timessave)
                {
                    times = times + 1;
                    EDID = jo["FixedNumber"].ToString() + "-" + times;
                }
                else
                {
                    times = 1;
                    timessave = jo["FixedNumber"].ToString();
                    EDID = timessave + "-" + times;
                }

                string FixedNumber = EDID;
                string FixedName = Program.TrimTabKey(jo["FixedName"].ToString());
                string FixedType = jo["FixedType"].ToString();
                //2015.09.22
                string FixedDepartment = jo["FixedDepartment"].ToString();//使用部门
                string FixedBeginData = jo["FixedBeginData"].ToString();//开始使用日期
                string FixedState = jo["FixedState"].ToString();
                // Any state other than "正常" is written as "不正常".
                if (FixedState != "正常") FixedState = "不正常";
                string FixedDepreciation = jo["FixedDepreciation"].ToString();
                // The useful life must be integer text. Anything else throws, and ExportOneAcct
                // reports that as a card data error.
                decimal FixedDeadline = Int32.Parse(jo["FixedDeadline"].ToString());
                
                // Account codes are fixed, and the earn-account column reuses 1602.
                string FixedASSETSACCTCODE = "1601";
                string FixedDEPRACCTCODE = "1602";
                string FixedEARNACCTCODE = "1602";
                decimal FixedOriginal = Convert.ToDecimal(jo["FixedOriginal"]);
                string FixedBeginDepraciation = jo["FixedBeginDepraciation"].ToString();
                string FixedPeriods = jo["FixedPeriods"].ToString();
                string FixedNET = "0";
                // Per-period depreciation is (original − original × rate) / life, rounded to two
                // decimals. 12000 at 5% over 60 periods gives (12000 − 600) / 60 = 190.00. A life
                // of 0 gives "0".
                if (FixedDeadline != 0)
                    FixedNET = ((FixedOriginal - FixedOriginal * Decimal.Parse(changeRate)) / FixedDeadline).ToString("0.00");

                // Empty type and department become "空", and an empty period count becomes "0".
                if (FixedType == "") FixedType = "空";
                if (FixedDepartment == "") FixedDepartment = "空";
                if (FixedPeriods == "") FixedPeriods = "0";

                // The FIXEDASSETS value follows FIXEDASSETSRFIELD, with an empty disposal date and
                // the derived rate and depreciation values.
                Program.AppendXMLNode(xmldoc, fixedassetsrecord, "FIXEDASSETS"
                    , FixedNumber + "\t"
                    + FixedName + "\t"
                    + FixedType + "\t"//ASSETSGROUPTYPECODE
                    + FixedDepartment + "\t"//DEPTCODE
                    + FixedBeginData + "\t"//PUTUSEDATE
                    + "\t"//DISUSEDATE
                    + FixedState + "\t"//ASSETSNATURECODE
                    + FixedDepreciation + "\t"//DEPRNAME
                    + FixedDeadline + "\t"//ENABLEDEPRPERIODS
                    + changeRate + "\t"//ENABLEDEPRPERIODRATIO
                    + FixedASSETSACCTCODE + "\t"//ASSETSACCTCODE
                    + FixedDEPRACCTCODE + "\t"//DEPRACCTCODE
                    + FixedEARNACCTCODE + "\t"//EARNACCTCODE
                    + FixedOriginal + "\t"//ORIGINVALUES
                    + FixedPeriods + "\t"//BEGDEPRPERIOD
                    + FixedBeginDepraciation + "\t"//ACCMDEPR
                    + FixedNET + "\t"//DEPRPRICE
                    );
            }
            // The card records are attached after all assets have been added, then saved.
            root.AppendChild(fixedassetsrecord);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Runs the export stages in order. The first failing stage returns its own label (a "url"
        /// label when the request fails, a "data" label when parsing or writing fails), and the
        /// file keeps what was saved up to then. It returns "True" when every stage completes.
        /// </summary>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo="")
        {
            // Only this account-info request carries the stored password. Later requests send the
            // username, bookid and appasid.
            string url = Program.IP + "/getacct?bookid=" + bookId + "&username=" + curUsername + "&password=" + curPassword + "&etype=" + iType + "&appasid=" + extInfo;//账户接口
            // One WebClient serves every request. Each OpenRead gets an absolute URL, and the
            // header named "Connect_Type" goes along with each one.
            WebClient MyWebClient = new WebClient();
            MyWebClient.BaseAddress = url;
            MyWebClient.Encoding = System.Text.Encoding.UTF8;
            //设置为发出请求
            MyWebClient.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");

            Stream myStream = null;
            System.IO.StreamReader sr = null;
            string StatementResult = string.Empty;
            JObject parsedData;
            int CurPeriod = 0;
            int CurYear = 0;
            int StartPeriod = 0;
            int StartMonth = 0;
            int StartYear = 0;
            string strActiveAccountPeriod = string.Empty;
            try
            {
                myStream = MyWebClient.OpenRead(url);
                sr = new System.IO.StreamReader(myStream);
            }
            catch (System.Exception)
            {
                return "账套信息url";
            }

            try
            {
                // Regex.Unescape turns escape sequences in the body into characters, and "None,"
                // is then replaced with "null," so the JSON parser accepts it.
                StatementResult = System.Text.RegularExpressions.Regex.Unescape(sr.ReadToEnd());
                StatementResult = StatementResult.Replace("None,", "null,");
                // A reply that is not a JSON object, such as a bare 0 when there is no account-set
                // data, fails the cast and returns "账套信息data".
                parsedData = (JObject)JsonConvert.DeserializeObject(StatementResult);//这里异常，没有账套数据时，会返回0
                // The account standard chooses DBTYPE and KJType. endPeriod is sent later as the
                // fixed-asset period.
                string accounting = parsedData["accounting"].ToString();
                strActiveAccountPeriod = parsedData["endPeriod"].ToString();
                // CurPeriod ends up as the current date in yyyymm form, and StartPeriod as the
                // start date in yyyymm form. For example, startdate 2015-07-01 and currentdate
                // 2016-02-10 give 201507 and 201602.
                CurYear = Convert.ToDateTime(parsedData["currentdate"].ToString()).Year;
                // StartPeriod below is built the same way from startdate.
                CurPeriod = Convert.ToDateTime(parsedData["currentdate"].ToString()).Month;
                CurPeriod = CurYear * 100 + CurPeriod;
                StartYear = Convert.ToDateTime(parsedData["startdate"].ToString()).Year;
                StartMonth = Convert.ToDateTime(parsedData["startdate"].ToString()).Month;//取起始月，一般账套启用月
                StartPeriod = StartYear * 100 + StartMonth;
                // Creates the XML file. Every later Append method loads what this saves.
                CreateExportXMLFile(AcctName, accounting, StartPeriod, CurPeriod);
            }
            catch (System.Exception)
            {
                return "账套信息data";
            }  
            
            //科目信息接口
            dctCurrency = new Dictionary<string, string>();
            dctCurrency = GetCurrencyCode();//将币别键值取出备用
            url = Program.IP + "/getsubject?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername + "&appasid=" + extInfo;
            try
            {
                myStream = MyWebClient.OpenRead(url);
                sr = new System.IO.StreamReader(myStream);
                StatementResult = System.Text.RegularExpressions.Regex.Unescape(sr.ReadToEnd());
            }
            catch (System.Exception)
            {
                return "科目信息url";
            }
            // After unescaping, any backslash left over is turned into a space so it cannot break
            // the JSON text.
            StatementResult = StatementResult.Replace(@"\", " ");
            StatementResult = StatementResult.Replace("None,", "null,");
            int nMaxLevel = 0;
            string sAcctStr = "";
            try
            {
                JObject journal = (JObject)JsonConvert.DeserializeObject(StatementResult);//科目
                // Subjects arrive in eight arrays under "d". CASJ to EXSJ are added to the end of
                // AASJ in that order, and missing arrays are skipped. A missing AASJ throws on the
                // first Add. The order matters because level detection depends on the sequence of
                // subjects.
                JObject parsedData1 = (JObject)journal["d"];
                JArray jA1 = (JArray)parsedData1["AASJ"];
                JArray CL = (JArray)parsedData1["CASJ"];
                JArray DL = (JArray)parsedData1["DASJ"];
                JArray IL = (JArray)parsedData1["IASJ"];
                JArray NL = (JArray)parsedData1["NASJ"];
                JArray OL = (JArray)parsedData1["OASJ"];
                JArray RL = (JArray)parsedData1["RESJ"];
                JArray EL = (JArray)parsedData1["EXSJ"];
                if (CL != null)
                {
                    for (int i = 0; i < CL.Count; i++)
                    {
                        jA1.Add(CL[i]);
                    }
                }
                if (DL != null)
                {
                    for (int i = 0; i < DL.Count; i++)
                    {
                        jA1.Add(DL[i]);
                    }
                }
                if (IL != null)
                {
                    for (int i = 0; i < IL.Count; i++)
                    {
                        jA1.Add(IL[i]);
                    }
                }
                if (NL != null)
                {
                    for (int i = 0; i < NL.Count; i++)
                    {
                        jA1.Add(NL[i]);
                    }
                }
                if (OL != null)
                {
                    for (int i = 0; i < OL.Count; i++)
                    {
                        jA1.Add(OL[i]);
                    }
                }
                if (RL != null)
                {
                    for (int i = 0; i < RL.Count; i++)
                    {
                        jA1.Add(RL[i]);
                    }
                }
                if (EL != null)
                {
                    for (int i = 0; i < EL.Count; i++)
                    {
                        jA1.Add(EL[i]);
                    }
                }
                // This fills dctKMFZHS and dctCurrBal, then writes the level count and length
                // steps that AppendAccountToXML computed.
                AppendAccountToXML(AcctName, jA1, ref nMaxLevel, ref sAcctStr);
                AppendSubjectInfoToXML(AcctName, nMaxLevel, sAcctStr);
            }
            catch (System.Exception)
            {
                return "科目信息data";
            }

            //辅助项接口
            /*
                bookid:账套ID
             {
                "AA_NUM" : "S00001",//辅助项编号
                "AA_NAME" : "中国银行",//辅助项名称
                "AAE_ID" : "",
                "AA_TYPE" : "10004",//辅助项类型 10004-客户 10005-银行账户 10006-存货 10007-供应商 10008-部门 10009-职员 10010-自定义 10011-项目 10012-通用类型
                            10014-往来单位类型
                "UNIT" : "",//存货辅助项对应单位
            }
             */
            url = Program.IP + "/getassistitem?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername + "&appasid=" + extInfo;
            // Assist items are rebuilt for each export. An empty reply leaves the map empty.
            dctASSISTITEMS = new Dictionary<string, string>();
            try
            {
                myStream = MyWebClient.OpenRead(url);
                sr = new System.IO.StreamReader(myStream);
                StatementResult = System.Text.RegularExpressions.Regex.Unescape(sr.ReadToEnd());
            }
            catch (System.Exception)
            {
                return "辅助核算信息url";
            }

            JArray jA2 = null;
            StatementResult = StatementResult.Replace(@"\", " ");
            StatementResult = StatementResult.Replace("None,", "null,");
            try
            {
                if (StatementResult.Length > 0)
                {
                    // The reply is an array of arrays, flattened here by AAE_ID. A repeated AAE_ID
                    // keeps the last entry.
                    jA2 = (JArray)JsonConvert.DeserializeObject(StatementResult);
                    for (int i = 0; i < jA2.Count; i++)
                    {
                        JArray JAA = (JArray)jA2[i];
                        for (int j = 0; j < JAA.Count; j++)
                        {
                            JObject jo = (JObject)JAA[j];
                            if (jo["AA_TYPE"].ToString() == "10006")
                            {
                                // For "10006" items the unit comes first, so "pcs_Steel_C001"
                                // splits into unit, name and number. Other types start with an
                                // empty unit, as in "_Bank_S00001".
                                dctASSISTITEMS[jo["AAE_ID"].ToString()] = jo["UNIT"].ToString() + "_" + jo["AA_NAME"].ToString() + "_" + jo["AA_NUM"].ToString();
                            }
                            else
                            {
                                dctASSISTITEMS[jo["AAE_ID"].ToString()] = "_" + jo["AA_NAME"].ToString() + "_" + jo["AA_NUM"].ToString();
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                return "辅助核算信息data";
            }

            //币别
            /*
            {
                "FC_CODE" : "RMB",
                "FC_NAME" : "人民币",
            }
            */
            url = Program.IP + "/getcurrency?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername + "&appasid=" + extInfo;
            try
            {
                myStream = MyWebClient.OpenRead(url);
                sr = new System.IO.StreamReader(myStream);
                StatementResult = System.Text.RegularExpressions.Regex.Unescape(sr.ReadToEnd());
            }
            catch (System.Exception)
            {
                return "币别信息url";
            }
            StatementResult = StatementResult.Replace(@"\", " ");
            StatementResult = StatementResult.Replace("None,", "null,");
            try
            {
                StatementResult = Program.jsonString(StatementResult);
                parsedData = (JObject)JsonConvert.DeserializeObject(StatementResult);//币别
                // Currencies are read from the "rows" array of the reply object.
                JArray jA3 = (JArray)parsedData["rows"];

                // The currency records and the voucher header share one try block. The header must
                // exist before the period loop below adds vouchers.
                AppendCurrencyToXML(AcctName, jA3);//外币业务里有表体记录人民币以外的币别
                AppendVoucherHeaderToXML(AcctName);//外币业务里有汇率和原币
            }
            catch (System.Exception)
            {
                return "币别信息datal";
            }
            // Steps through yyyymm values one by one. A month of 13 jumps to January of the next
            // year: 201511 to 201602 visits 201511, 201512, then 201513 becomes 201601, then
            // 201602.
            for (int i = StartPeriod; i <= CurPeriod; i++)
            {
                int yy = Convert.ToInt32(i.ToString().Substring(0, 4));
                int mm = Convert.ToInt32(i.ToString().Substring(4, 2));
                if (mm >= 13)
                {
                    i = (yy + 1) * 100 + 1;
                    yy = yy + 1;
                    mm = 1;
                }
                // The period sent counts months from January of the start year: with StartYear
                // 2015, 201511 sends 11 and 201601 sends 13.
                int m = (yy - StartYear) * 12 + mm;
                url = Program.IP + "/getvoucher?bookid=" + bookId + "&period=" + m + "&etype=" + iType + "&username=" + curUsername + "&appasid=" + extInfo;//凭证接口
                try
                {
                    myStream = MyWebClient.OpenRead(url);
                    sr = new System.IO.StreamReader(myStream);
                    StatementResult = System.Text.RegularExpressions.Regex.Unescape(sr.ReadToEnd());
                }
                catch (System.Exception)
                {
                    return "凭证信息url";
                }

                StatementResult = StatementResult.Replace(@"\", " ");
                StatementResult = StatementResult.Replace("None,", "null,");//2015.10.13
                try
                {
                    StatementResult = Program.jsonString(StatementResult);
                    parsedData = (JObject)JsonConvert.DeserializeObject(StatementResult);
                    try
                    {
                        // A reply with no "vouchers" array skips this period, and continue still
                        // runs the loop's increment.
                        jA2 = (JArray)parsedData["vouchers"];
                        if (jA2 == null) continue;
                    }
                    catch (System.Exception)
                    {
                        continue;
                    }
                    // The plain month is passed on as the voucher period column.
                    AppendVoucherToXML(AcctName, jA2, mm);
                }
                catch (System.Exception)
                {
                    return "凭证信息data";
                }
            }
            // The balance header is written only after every period's vouchers, so BALRECORDS
            // follows VOUCHERRECORDS in the file.
            AppendBalanceHeaderToXML(AcctName);//创建余额表头
            // The balance requests send no bookid. The account set is chosen by username and
            // appasid.
            url = Program.IP + "/getbalanceinit?&etype=" + iType + "&username=" + curUsername + "&appasid=" + extInfo;
            try
            {
                myStream = MyWebClient.OpenRead(url);
                sr = new System.IO.StreamReader(myStream);
                StatementResult = System.Text.RegularExpressions.Regex.Unescape(sr.ReadToEnd());
            }
            catch (System.Exception)
            {
                return "余额信息url";
            }
            // After "None," becomes "null,", every remaining "None" becomes "0", including any
            // inside text values. That is why AppendInitBalanceToXML's "None" checks see "0".
            StatementResult = StatementResult.Replace("None,", "null,");
            StatementResult = StatementResult.Replace("None", "0");
            try
            {
                jA2 = (JArray)JsonConvert.DeserializeObject(StatementResult);
                AppendInitBalanceToXML(AcctName, jA2, StartPeriod);
            }
            catch (System.Exception)
            {
                return "余额信息data";
            }

            url = Program.IP + "/getbalanceinitusd?&etype=" + iType + "&username=" + curUsername + "&appasid=" + extInfo;
            try
            {
                myStream = MyWebClient.OpenRead(url);
                sr = new System.IO.StreamReader(myStream);
                StatementResult = System.Text.RegularExpressions.Regex.Unescape(sr.ReadToEnd());
            }
            catch (System.Exception)
            {
                return "期初外币余额信息url";
            }
            // Only "None," is replaced for the foreign-currency balances.
            StatementResult = StatementResult.Replace("None,", "null,");
            try
            {
                jA2 = (JArray)JsonConvert.DeserializeObject(StatementResult);
                AppendInitBalanceToXMLUSD(AcctName, jA2, StartPeriod);
            }
            catch (System.Exception)
            {
                return "期初外币余额信息data";
            }
            //添加固定资产类别信息
            /*
            {
             "FCode" : "031",//固定资产类别编码
             "FName" : "农业生产用固定资产",//固定资产类别名称
             "FRatio" : "10",//净残值
            }
             */
            url = Program.IP + "/getfixedassetstype?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername + "&appasid=" + extInfo;
            try
            {
                myStream = MyWebClient.OpenRead(url);
                sr = new System.IO.StreamReader(myStream);
                StatementResult = System.Text.RegularExpressions.Regex.Unescape(sr.ReadToEnd());
            }
            catch (System.Exception)
            {
                return "固定资产类别url";
            }
            StatementResult = StatementResult.Replace(@"\", " ");
            StatementResult = StatementResult.Replace("None,", "null,");
            try
            {
                // The reply is parsed straight as a JSON array of asset types.
                jA2 = JArray.Parse(StatementResult);
                AppendFixedAssetTypesToXML(AcctName, jA2);
            }
            catch (System.Exception)
            {
                return "固定资产类别data";
            }

            // Asset cards are requested for the endPeriod value read in the account-info stage.
            url = Program.IP + "/getfixedassets?bookid=" + bookId + "&etype=" + iType + "&period=" + strActiveAccountPeriod + "&username=" + curUsername + "&appasid=" + extInfo;
            try
            {
                myStream = MyWebClient.OpenRead(url);
                sr = new System.IO.StreamReader(myStream);
                StatementResult = System.Text.RegularExpressions.Regex.Unescape(sr.ReadToEnd());
            }
            catch (System.Exception)
            {
                return "固定资产卡片信息url";
            }
            StatementResult = StatementResult.Replace(@"\", " ");
            StatementResult = StatementResult.Replace("None,", "null,");
            //2015.09.18
            try
            {
                // An empty reply skips the cards entirely, so no FIXEDASSETSRECORDS node is
                // written.
                if (StatementResult != "")
                {
                    jA2 = JArray.Parse(StatementResult);
                    //按编号排序，为了方便生成固定资产编号时计算是第几条记录
                    jA2 = new JArray(jA2.OrderBy(obj => obj["FixedNumber"]));
                    AppendFixedAssetsToXML(AcctName, jA2);
                }
            }
            catch (System.Exception)
            {
                return "固定资产卡片信息dadta";
            }
            // "True" is the only success result. Every other return value names the stage that
            // failed.
            return "True";
        }
    }
}
