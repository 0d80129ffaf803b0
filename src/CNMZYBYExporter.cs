/*
 * Logs in to a remote service at Program.IP, lists the returned account sets in a ListView, and
 * exports one chosen set into a local XML file built from JSON fetched from a series of endpoints.
 * Login must run first, because it stores the username, the escaped password and FilePath that
 * ExportOneAcct and every Append helper depend on. ExportOneAcct creates the file with
 * CreateExportXMLFile, then each Append method reloads the file from disk, adds nodes under
 * EXPDATA and saves it again, so the call order fixes the section order in the file. Dictionaries
 * filled while writing subjects (assist category per subject, currency per subject) and the assist
 * items fetched afterwards are read later by the voucher and balance writers. Each failure returns
 * a short tag naming the step and whether its url or data part failed, and success returns "True".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Linq;

namespace ObvaLor
{
    public class CNMZYBYExporter:IAcctExporter
    {
        /// <summary>
        /// Username captured by Login and placed in every export request URL.
        /// </summary>
        private string curUsername;
        /// <summary>
        /// Password after Login's percent-escaping; only the login URL and the getacct URL carry
        /// it.
        /// </summary>
        private string curPassword;
        /// <summary>
        /// Output folder, built in Login as MainConfig.FILE_PATH + "\" + username + "\". Each
        /// export writes FilePath + AcctName + ".xml", so it is unset until Login succeeds.
        /// </summary>
        private string FilePath;
        /// <summary>
        /// Shared document object, recreated by CreateExportXMLFile and reloaded from the file at
        /// the start of every Append method, so only changes that were saved survive into the next
        /// step.
        /// </summary>
        private XmlDocument xmldoc;
        private XmlElement xmlelem;        
        /// <summary>
        /// Sent unchanged as the etype query parameter on the login request and on every export
        /// request.
        /// </summary>
        private int iType = 888;
        /// <summary>
        /// Filled by AppendAccountToXML: maps a subject code (Co) to the first comma-separated part
        /// of its ASN, only when that part is non-empty. The voucher and balance writers use it to
        /// decide whether a line gets assist-category columns.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS;
        /// <summary>
        /// Read by AppendAccountToXML to choose the category function; CreateExportXMLFile sets it
        /// to 3 when the account set's accounting value is "3".
        /// </summary>
        private int KJType = 1;//XQY
        /// <summary>
        /// Assist items keyed by AA_NUM, each value "AA_NAME\tAAE_ID\tUNIT". Rebuilt as empty
        /// before each fetch, and any lookup that finds no key leaves the related output column
        /// empty.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS;
        /// <summary>
        /// Currency id to code table from GetCurrencyCode, loaded before subjects are written
        /// because foreign-currency subjects resolve their FCIDS through it.
        /// </summary>
        private Dictionary<string, string> dctCurrency;
        /// <summary>
        /// Subject code to currency code, recorded only for subjects flagged FC "1".
        /// AppendInitBalanceToXMLUSD writes rows only for subjects found here.
        /// </summary>
        private Dictionary<string, string> dctCurrBal;
        /// <summary>
        /// No verification image is used: the method returns false and leaves the picture box
        /// untouched.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            return false;
        }
        /// <summary>
        /// Fixed table from string ids "1" to "10" to currency codes. An FCIDS id outside this
        /// range throws KeyNotFoundException inside AppendAccountToXML, and ExportOneAcct reports
        /// that as a subject data failure.
        /// </summary>
        public Dictionary<string, string> GetCurrencyCode()
        {
            Dictionary<string, string> dctCurrency = new Dictionary<string, string>();
            dctCurrency.Add("1", "RMB");
            dctCurrency.Add("2", "USD");
            dctCurrency.Add("3", "EUR");
            dctCurrency.Add("4", "JPY");
            dctCurrency.Add("5", "HKD");
            dctCurrency.Add("6", "GBP");
            dctCurrency.Add("7", "AUD");
            dctCurrency.Add("8", "NZD");
            dctCurrency.Add("9", "SGD");
            dctCurrency.Add("10", "CHF");

            return dctCurrency;

        }
        /// <summary>
        /// Sends the credentials through CommonUtils.CommonLogin. A thrown error shows a message
        /// box and returns "LoginZWY", a "555" reply returns "LoginFail", and any other reply is
        /// parsed as JSON whose AccountList fills lvAcct. Returns "" on success.
        /// </summary>
        public string Login(string username, string password,ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            curUsername = username;
            // "%" is replaced first so that the "%" characters added by the later replacements are
            // not escaped a second time; for example "a+b%" becomes "a+b%25" and then "a%2Bb%25".
            // The username is inserted into the URL without escaping.
            curPassword = password.Replace("%", "%25").Replace("+", "%2B").Replace(" ", "%20").Replace("/", "%2F").Replace("?", "%3F").Replace("#", "%23").Replace("&", "%26");
            string url = Program.IP + "/login?webdisplay=0&loginname=" + username + "&loginpwd=" + curPassword + "&verifycode=" + verifycode+"&etype="+iType.ToString();
            string sResult = "";
            try
            {
                sResult = CommonUtils.CommonLogin(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }
            // A reply of exactly "555" is treated as wrong credentials; any other text goes on to
            // JSON parsing.
            if (sResult == "555")
            {
                MessageBox.Show("柠檬云账号密码不正确");
                return "LoginFail";
            }
            // Parsing and field reads here sit outside any try block, so a reply that is not the
            // expected JSON object with an AccountList array throws to the caller.
            JObject resp = (JObject)JsonConvert.DeserializeObject(sResult);
            JArray oAccounts = (JArray)resp["AccountList"];
            // Old rows are cleared before BeginUpdate, and EndUpdate below repaints once after all
            // rows are added.
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject item = (JObject)oAccounts[i];
                ListViewItem lvtem = new ListViewItem();
                // Row layout: ASID as the item text, then the 1-based position, ASName,
                // AccountStandard and AppAsId as sub-items, in that order.
                lvtem.Text = item["ASID"].ToString();
                lvtem.SubItems.Add((i + 1).ToString());
                lvtem.SubItems.Add(item["ASName"].ToString());
                string sAcctStandard = item["AccountStandard"].ToString();
                lvtem.SubItems.Add(sAcctStandard);
                string sAppAsid = item["AppAsId"].ToString();
                lvtem.SubItems.Add(sAppAsid);

                lvAcct.Items.Add(lvtem);
            }
            lvAcct.EndUpdate();
            // FilePath is assigned only after a successful login, so an export needs a prior
            // successful Login.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";//获取文件保存路径

            return "";
        }

        //创建帐套导出XML
        private void CreateExportXMLFile(string FileName, string accounting, int iStartPeriod, int iCurrentPeriod)
        {
            // Starts a fresh document for each export, replacing any earlier one, with a UTF-8
            // declaration and an EXPDATA root. Header values are then written, and the file is
            // saved so the Append methods can reload it.
            xmldoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            // The export file name serves as both AISNAME and COMANYNAME.
            Program.AppendXMLNode(xmldoc, root, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, root, "COMANYNAME", FileName);
            // iStartPeriod is yyyyMM, so 202303 gives STARTDATE "20230301".
            Program.AppendXMLNode(xmldoc, root, "STARTDATE", iStartPeriod.ToString() + "01");

            // Year and month come from the digits of the yyyyMM value: 202303 gives year 2023 and
            // month 3, and STARTPERIOD is written as "3" without a leading zero. CURRYEAR and
            // CURRPERIOD are derived from iCurrentPeriod the same way.
            int iStartYear = Convert.ToInt32(iStartPeriod.ToString().Substring(0, 4));
            int iStartMonth = Convert.ToInt32(iStartPeriod.ToString().Substring(4, 2));
            Program.AppendXMLNode(xmldoc, root, "STARTPERIOD", iStartMonth.ToString());
            int iYear = Convert.ToInt32(iCurrentPeriod.ToString().Substring(0, 4));
            Program.AppendXMLNode(xmldoc, root, "CURRYEAR", iYear.ToString());
            int iMonth = Convert.ToInt32(iCurrentPeriod.ToString().Substring(4, 2));
            Program.AppendXMLNode(xmldoc, root, "CURRPERIOD", iMonth.ToString());
            Program.AppendXMLNode(xmldoc, root, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, root, "SOFTNAME", "柠檬云");
            Program.AppendXMLNode(xmldoc, root, "SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, root, "ISNEW", "1");
            Program.AppendXMLNode(xmldoc, root, "PERIODBYMONTH", "1");
            Program.AppendXMLNode(xmldoc, root, "CLOSED", "1");
            // Cash, bank, asset, depreciation and earnings subject codes are fixed values, not
            // read from the account set.
            Program.AppendXMLNode(xmldoc, root, "CASHACCT", "1001");
            Program.AppendXMLNode(xmldoc, root, "BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, root, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, root, "DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, root, "EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, root, "EARNDIVACCT", "3104");
            // Any accounting value other than "3" keeps the default DBTYPE; "3" switches both
            // DBTYPE and KJType.
            string DBType = "XQY.Normal";
            if (accounting == "3")
            {
                DBType = "MF.Normal";//民非小企业会计
                KJType = 3;
            }

            Program.AppendXMLNode(xmldoc, root, "DBTYPE", DBType);
            
            Program.AppendXMLNode(xmldoc, root, "PERIODCOUNT","12");
            //起始日期判断:是否闰年?29:28!

            bool isLeap = iStartYear % 400 == 0 || (iStartYear % 4 == 0 && iStartYear % 100 != 0);
            //告诉它每个月的起至日期
            for (int i = 1; i <= 12; ++i)
            {
                // Writes PERIOD1 to PERIOD12 as "n,yyyyMM01,yyyyMMdd", always using the start year
                // and always starting at month 1, whatever the start month is. Months 1, 3, 5, 7,
                // 8, 10 and 12 end on 31, months 4, 6, 9 and 11 (the default branch) end on 30,
                // and February ends on 29 only in a leap year. For example, 2024 gives
                // "2,20240201,20240229", and 2100, divisible by 100 but not by 400, gives "…0228".
                switch (i)
                {
                    case 1:
                    case 3:
                    case 5:
                    case 7:
                    case 8:
                    case 10:
                    case 12:
                        // The i > 9 test pads single-digit months, so month 7 of 2023 gives
                        // "7,20230701,20230731" and month 10 gives "10,20231001,20231031".
                        Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(), i.ToString() + "," + iStartYear.ToString() + (i > 9? i.ToString():"0" + i.ToString()) + "01," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "31");
                        break;
                    case 2:
                        if(isLeap)
                            Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + iStartYear.ToString() + "0201," + iStartYear.ToString() + "0229");
                        else
                            Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + iStartYear.ToString() + "0201," + iStartYear.ToString() + "0228");
                        break;
                    default:
                        Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(), i.ToString() + "," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "30");
                        break;
                }
                
            }            
            // The file is written under FilePath. An error here propagates to ExportOneAcct, which
            // returns the account-set data tag.
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //在帐套导出XML中附加科目数据
        private void AppendAccountToXML(string FileName, JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            // Reloads the saved file, then writes one tab-separated ACCT line per subject into an
            // ACCTRECORDS node that is attached only after the loop. In the same pass it derives
            // the code-length levels and fills dctKMFZHS and dctCurrBal.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Dictionary<int, int> dctMaxCodeLength = new Dictionary<int, int>();
            Program.AppendXMLNode(xmldoc, root, "ACCTFIELD", "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别,是否数量金额辅助核算,是否往来核算,核算项目类别");
            XmlNode nodePeriod;
            nodePeriod = xmldoc.CreateElement("ACCTRECORDS");
            string sSubCode = "";
            // The returned flag is used only as an argument to Program.GetKMLBByKMDM when building
            // each subject's category.
            bool isNewAcct = Program.CheckIsNewACCT(oAccounts, "Co");
            iMaxLevel = 0;
            AcctLvStr = "";
            // Level 0 is seeded with length 0 so that level 1's segment width is its full code
            // length.
            dctMaxCodeLength[0] = 0;
            dctKMFZHS = new Dictionary<string, string>();
            dctCurrBal = new Dictionary<string, string>();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject item = (JObject)oAccounts[i];

                // Only the part before the first comma is kept, so "A,B" gives "A".
                sSubCode = item["ASN"].ToString().Trim();
                if (sSubCode.IndexOf(",") != -1)
                {
                    sSubCode = sSubCode.Split(',')[0];
                }

                // A level is recorded only when a subject's AL is exactly one more than the
                // deepest level seen so far, so widths come from the first subject met at each new
                // depth in input order. For example, "1001" at AL 1, "100101" at AL 2 and
                // "10010101" at AL 3 give lengths 4, 6 and 8, AcctLvStr "4,2,2" and iMaxLevel 3.
                // An AL 3 subject seen before any AL 2 subject does not raise the level.
                if (Convert.ToInt32(item["AL"]) > iMaxLevel && Convert.ToInt32(item["AL"]) - iMaxLevel == 1)
                {
                    iMaxLevel = Convert.ToInt32(item["AL"]);
                    dctMaxCodeLength[iMaxLevel] = item["Co"].ToString().Trim().Length;
                    if (iMaxLevel == 1)
                        AcctLvStr = dctMaxCodeLength[iMaxLevel].ToString();
                    else
                        AcctLvStr = AcctLvStr + "," + (dctMaxCodeLength[iMaxLevel] - dctMaxCodeLength[iMaxLevel - 1]).ToString();
                }

                //科目对应辅助核算
                if (sSubCode != "")
                    dctKMFZHS[item["Co"].ToString()] = sSubCode;
                string Unit ="";
                string Currency="RMB";
                string subCode = item["Co"].ToString();
                // A subject without an MU field makes item["MU"] null, so ToString throws and the
                // catch falls back to an empty unit.
                try
                {
                    Unit = item["MU"].ToString();
                }
                catch (Exception)
                {

                    Unit = "";

                }
                // For foreign-currency subjects, an FCIDS with a comma at index 1 or later uses
                // its second element, so "1,2" gives id "2", which is USD. Otherwise the whole
                // value is looked up, so "3" gives EUR. An id missing from dctCurrency throws,
                // which fails the subject step.
                if (item["FC"].ToString() == "1")
                {
                    if (item["FCIDS"].ToString().IndexOf(",") >= 1)
                    {
                        Currency = dctCurrency[item["FCIDS"].ToString().Split(',')[1]];
                    }
                    else
                    {
                        Currency = dctCurrency[item["FCIDS"].ToString()];
                    }
                    // Only FC subjects are recorded; all others keep the default "RMB" in their
                    // ACCT line and are skipped by the foreign-currency balance writer.
                    dctCurrBal[subCode] = Currency;
                }
                // Fields follow the ACCTFIELD order: code, level, name passed through TrimTabKey,
                // category, direction ("D" when Dir is "1", otherwise "C"), unit, currency, "True"
                // only when a unit exists, a constant "False", and the assist category, followed
                // by a trailing tab. The category comes from GetMFByKMDM when KJType is 3 and from
                // GetKMLBByKMDM otherwise.
                Program.AppendXMLNode(xmldoc, nodePeriod, "ACCT",
                    subCode + "\t" +
                    item["AL"].ToString() + "\t" +
                    Program.TrimTabKey(item["AN"].ToString()) + "\t" +
                    (KJType == 3 ? Program.GetMFByKMDM(subCode, item["AN"].ToString()) :
                        Program.GetKMLBByKMDM(subCode, item["AN"].ToString(), isNewAcct))
                    + "\t" +
                    (item["Dir"].ToString() == "1" ? "D" : "C") + "\t" +
                    Unit + "\t" +
                    Currency + "\t" +
                    (Unit != "" ? "True" : "False") + "\t" +
                    "False\t" +
                    sSubCode + "\t"
                    );
            }
            // The records node is attached after all lines are built, so it follows ACCTFIELD
            // under EXPDATA.
            root.AppendChild(nodePeriod);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        //给科目表增加科目等级表
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            // Adds the level count and the comma-separated segment widths worked out by
            // AppendAccountToXML, for example "3" and "4,2,2", after the subject records.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, root, "ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //获取辅助项目
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            // Later entries with the same AA_NUM overwrite earlier ones. A missing name, id or
            // unit field gives an empty piece through ?., so every value still has three
            // tab-separated parts.
            Dictionary<string, string> dctItems = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject jItem = (JObject)jA[i];

                dctItems[jItem["AA_NUM"].ToString()] = jItem["AA_NAME"]?.ToString() + "\t" + jItem["AAE_ID"]?.ToString() + "\t" + jItem["UNIT"]?.ToString(); ;
            }
            return dctItems;

        }
        private string GetAssistItemNameByCode(Dictionary<string, string> dctAssistItem, string sItemCode)
        {
            // Scans the whole dictionary for a key equal to sItemCode and returns the first
            // tab-separated part, the AA_NAME, of the first match. Returns "" when no key matches.
            string sItemName = "";
            string sAich = "";
            string sItemType = "";
            foreach (KeyValuePair<string, string> item in dctAssistItem)
            {
                string[] ID = (Regex.Split(item.Value, "\t", RegexOptions.IgnoreCase));
                if (item.Key == sItemCode)
                {
                    sItemName = ID[0];
                    break;
                }
            }
            return sItemName;

        }
        private bool GetAssisItemFromID(string sID,ref Dictionary<string,string> dctItems,ref string sItemCode,ref string sItemName)
        {
            // On a hit, returns true and sets sItemCode to the second part and sItemName to the
            // third part of the stored value, which are AAE_ID and UNIT in the layout built by
            // GetAssistItems. On a miss, returns false and leaves both refs unchanged.
            string temStr = "";
            if (dctItems.TryGetValue(sID, out temStr))
            {
                temStr = dctItems[sID];
                string[] ID = (Regex.Split(temStr, "\t", RegexOptions.IgnoreCase));
                sItemCode = ID[1];
                sItemName = ID[2];
                return true;
            }
            else
                return false;
        }
        //附加凭证头信息
        private void AppendVoucherHeaderToXML(string FileName)
        {
            // Writes the VOUCHERFIELD column list and an empty VOUCHERRECORDS node. This must run
            // before AppendVoucherToXML, which locates that node by XPath.
            xmldoc.Load(FilePath + FileName + ".xml");
            

            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称,存货规格,存货单位");
            
            XmlElement nodePeriod = xmldoc.CreateElement("VOUCHERRECORDS");
            root.AppendChild(nodePeriod);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        //在帐套导出XML中附加发生信息
        private void AppendVoucherToXML(string FileName, JArray oAccounts, int iMonth)
        {            
            // Each call appends the voucher lines of one period to the existing VOUCHERRECORDS
            // node and saves, so the file grows period by period.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject itemPZ = (JObject)oAccounts[i];
                // Each voucher's voucherline array produces one VOUCHER line per entry, numbered j
                // + 1 within the voucher.
                JArray itemFLs = (JArray)itemPZ["voucherline"];
                //期间
                for (int j = 0; j < itemFLs.Count; j++)
                {
                    string K3KMFZKM = "";
                    string K3ID = "";
                    string K3ItemCode = "";
                    string K3ItemName = "";
                    string K3Spec = "";
                    string K3Unit = "";


                    JObject ItemFL = (JObject)itemFLs[j];

                    // The voucher date is normalized to yyyy-MM-dd, so a parsed date of 5 March
                    // 2023 is written as "2023-03-05".
                    DateTime pingzhengriq = Convert.ToDateTime(itemPZ["V_DATE"].ToString());//凭证日期
                    string pzriq = string.Format("{0:yyyy-MM-dd}", pingzhengriq);
                    // The period column takes the month from ExportOneAcct's loop, not the month
                    // of the voucher date.
                    int iMonthPZ = iMonth;
                    string CurrencyCode = "RMB";
                    decimal ExchangeRate = 1;
                    // Assist columns are filled only when the entry's subject has an assist
                    // category in dctKMFZHS, and then only from the first aaDetail element;
                    // entries with an empty aaDetail keep empty assist fields.
                    if (dctKMFZHS.TryGetValue(ItemFL["ASUB_CODE"].ToString(), out K3KMFZKM))
                    {
                        K3KMFZKM = dctKMFZHS[ItemFL["ASUB_CODE"].ToString()];
                        string fzhsSettting = ItemFL["ASSISTSETTING"].ToString();//分录针对的辅助科目
                        if (fzhsSettting.IndexOf(",") != -1) {

                            fzhsSettting = fzhsSettting.Split(',')[0];
                        }
                        
                        
                        JArray jAssistItems = (JArray)ItemFL["aaDetail"];

                        if (jAssistItems.Count > 0)
                        {
                            JObject item = (JObject)jAssistItems[0];
                            K3ID = item["AANum"].ToString();//辅助核算编码
                            K3ItemName = item["AAName"].ToString();//辅助核算名
                        }
                    }
                    // An empty FC_AMOUNT is treated as 0.
                    decimal Foreignamount = Convert.ToDecimal(ItemFL["FC_AMOUNT"].ToString() == "" ? "0" : ItemFL["FC_AMOUNT"]);//外币金额
                    
                    // The rate is read only for non-RMB entries and otherwise stays 1. A negative
                    // rate flips the sign of the foreign amount and is then made positive, so rate
                    // -6.9 with amount 100 is written as rate 6.9 and amount -100.
                    CurrencyCode = ItemFL["FC_CODE"].ToString();//外币币别
                    if (CurrencyCode != "RMB")
                        ExchangeRate = Convert.ToDecimal(ItemFL["FC_RATE"]);//汇率
                    if (ExchangeRate < 0)
                        Foreignamount = Foreignamount * -1;
                    ExchangeRate = Math.Abs(ExchangeRate);

                    decimal sl, dj;

                    // Quantity and price default to 0 when the property is missing or empty.
                    if (ItemFL.Property("QUANTITY") == null || ItemFL["QUANTITY"].ToString() == "")
                        sl = 0;
                    else
                        sl = Convert.ToDecimal(ItemFL["QUANTITY"].ToString());//数量
                    if (ItemFL.Property("PRICE") == null || ItemFL["PRICE"].ToString() == "")
                        dj = 0;
                    else
                        dj = Convert.ToDecimal(ItemFL["PRICE"].ToString());//单价

                    // An all-blank description is replaced with the placeholder "空" so the column
                    // is never empty.
                    string zhaoyao = Program.TrimTabKey(ItemFL["DESCRIPTION"].ToString());//摘要
                    if (zhaoyao.Trim().Length < 1)
                        zhaoyao = "空";
                    string ATTACH = "";//附单据数
                    // An entry whose voucher lacks the ATTACHMENTS property gets "0" attachments.
                    if (itemPZ.Property("ATTACHMENTS") == null || itemPZ.Property("ATTACHMENTS").ToString() == "")
                        ATTACH = "0";
                    else
                        ATTACH = itemPZ["ATTACHMENTS"].ToString();
                        string zhidanren = "";
                    if (itemPZ.Property("PREPARED_BY") == null || itemPZ.Property("PREPARED_BY").ToString() == "")
                        zhidanren = "";
                    else
                        zhidanren = itemPZ["PREPARED_BY"].ToString();//制单人
                    string shenheren = "";//审核人
                    if (itemPZ.Property("APPROVED_BY") == null || itemPZ.Property("APPROVED_BY").ToString() == "")
                        shenheren = "";
                    else
                        shenheren = itemPZ["APPROVED_BY"].ToString();
                    string guozhangren = "";//过账人
                    // Preparer and approver names are cut to at most 10 characters.
                    if (zhidanren.Length > 10)
                        zhidanren = zhidanren.Substring(0, 10);
                    if (shenheren.Length > 10)
                        shenheren = shenheren.Substring(0, 10);
                    string pingzhenglx = itemPZ["VG_NAME"].ToString();//凭证类型
                    string pingzhenghao = itemPZ["V_NUM"].ToString();//凭证号
                    string kmdm = ItemFL["ASUB_CODE"].ToString();//科目代码
                    string sjje = "0";
                    string dfje = "0";
                    // Empty DEBIT or CREDIT text is read as 0. sjje carries the debit text and
                    // dfje the credit text, and a zero amount stays "0".
                    decimal adfje = Convert.ToDecimal(ItemFL["DEBIT"].ToString() == "" ? "0" : ItemFL["DEBIT"].ToString());//借
                    decimal asjje = Convert.ToDecimal(ItemFL["CREDIT"].ToString() == "" ? "0" : ItemFL["CREDIT"].ToString());//贷
                    if (!adfje.Equals(0))
                        sjje = adfje.ToString();
                    if (!asjje.Equals(0))
                        dfje = asjje.ToString();
                    // The item name is used as the key into dctASSISTITEMS. A missing key throws
                    // KeyNotFoundException, which is caught and leaves the code empty.
                    if (K3ItemName != "")
                    {
                        try
                        {
                            K3ItemCode = dctASSISTITEMS[K3ItemName];
                        }
                        catch (Exception)
                        {

                            K3ItemCode = "";
                            
                        }
                    }

                    //写凭证
                    Program.AppendXMLNode(xmldoc, root, "VOUCHER", //凭证XML

                        iMonthPZ.ToString() + "\t" +
                        pzriq + "\t" +
                        pingzhenglx + "\t" +
                        pingzhenghao + "\t" +
                        zhaoyao + "\t" +
                        kmdm + "\t" +
                        CurrencyCode + "\t" +
                        ExchangeRate.ToString() + "\t" +
                        Foreignamount.ToString() + "\t" +
                        (sjje == "" ? "0" : sjje + "\t") +
                        (dfje == "" ? "0" : dfje) + "\t" +
                        sl.ToString() + "\t" +
                        dj.ToString() + "\t" + 
                        zhidanren + "\t" +
                        shenheren + "\t" +
                        guozhangren + "\t" +
                        ATTACH + "\tFalse\t\t\t" +
                        (j + 1).ToString() + "\t" +
                        K3KMFZKM + "\t" +
                        K3ID + "\t"+
                        K3ItemName + "\t" +
                        K3Spec + "\t" +
                        K3ItemCode + "\t"
                        );

                }
            }

            // Saved once after all entries of this period are appended.
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //导出币种信息
        private void AppendCurrencyToXML(string FileName, JArray oAccounts)
        {
            // Writes one CUR line per currency row: code, name, base-currency flag and "*". sRMB
            // starts at "1" and becomes "0" from the first non-RMB row onward, so rows RMB, USD,
            // EUR get flags 1, 0, 0.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
            XmlNode nodePeriod = xmldoc.CreateElement("CURRECORDS");
            string sRMB = "1";
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject item = (JObject)oAccounts[i];
                if (item["FC_CODE"].ToString() != "RMB")
                    sRMB = "0";
                Program.AppendXMLNode(xmldoc, nodePeriod, "CUR", 
                    item["FC_CODE"].ToString() + "\t" +
                    item["FC_NAME"].ToString() + "\t" +
                    sRMB + "\t*\t"
                    );
            }
            root.AppendChild(nodePeriod);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        //附加期初余额头部
        private void AppendBalanceHeaderToXML(string FileName)
        {
            // Writes the BALFIELD column list from Program and an empty BALRECORDS node. Both
            // balance writers locate that node by XPath, so this must run before them.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "BALFIELD", Program.BALFIELD);
            XmlNode nodePeriod = xmldoc.CreateElement("BALRECORDS");
            root.AppendChild(nodePeriod);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        //在帐套导出XML中附加期初余额数据
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            // For every balance row, writes two BAL lines that differ only in the currency column:
            // the real code in one and "*" in the other. Year and month come from the yyyyMM start
            // period.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//BALRECORDS");
            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject item = (JObject)oAccounts[i];
                // Direction "1" puts Initial and Quantity into the debit-side columns. Any other
                // direction puts the negated Initial into the credit-side columns, so a
                // credit-direction Initial of -500 is written as 500.
                bool isDebit = item["Direction"].ToString() == "1";
                // An empty or "None" currency defaults to RMB.
                string currencyCode = (item["Forency"].ToString() == "" || item["Forency"].ToString() == "None") ? "RMB" : item["Forency"].ToString();
                string subjectCode = item["AsubCode"].ToString();
                string assistCode = "";
                string assistItenName = "";
                string sID = "";
                // A code such as "1122_5" is split into subject "1122" and assist id "5". Assist
                // columns are filled only when the subject has an assist category, with the name
                // looked up by id in dctASSISTITEMS. A leading "_" (index 0) is not split.
                if (subjectCode.IndexOf("_") > 0)
                {
                    string[] arrSubjectCode = Regex.Split(subjectCode, "_", RegexOptions.IgnoreCase);
                    subjectCode = arrSubjectCode[0];
                    sID = arrSubjectCode[1];
                    if (dctKMFZHS.TryGetValue(subjectCode, out assistCode))
                    {
                        assistCode = dctKMFZHS[subjectCode];
                        assistItenName = GetAssistItemNameByCode(dctASSISTITEMS, sID);
                    }
                }
                Program.AppendXMLNode(xmldoc, root, "BAL",
                    iYear.ToString() + "\t" +
                    iMonth.ToString() + "\t" +
                    subjectCode + "\t" +
                    currencyCode + "\t" +
                    item["Debit"].ToString() + "\t" +
                    item["Debit"].ToString() + "\t0\t" +
                    item["Credit"].ToString() + "\t" +
                    item["Credit"].ToString() + "\t0\t0\t0\t0\t0\t0\t0\t" +
                    (isDebit ? item["Initial"].ToString() : "0") + "\t" +
                    (isDebit ? item["Initial"].ToString() : "0") + "\t" +
                    (isDebit ? item["Quantity"].ToString() : "0") + "\t" +
                    (isDebit ? "0" : (Convert.ToDecimal(item["Initial"]) * -1).ToString()) + "\t" +
                    (isDebit ? "0" : (Convert.ToDecimal(item["Initial"]) * -1).ToString()) + "\t" +
                    (isDebit ? "0" : item["Quantity"].ToString()) + "\t" +
                    assistCode + "\t" +
                    sID + "\t" +
                    assistItenName + "\t"
                    );
                Program.AppendXMLNode(xmldoc, root, "BAL",
                    iYear.ToString() + "\t" +
                    iMonth.ToString() + "\t" +
                    subjectCode + "\t" +
                    "*\t" +
                    item["Debit"].ToString() + "\t" +
                    item["Debit"].ToString() + "\t0\t" +
                    item["Credit"].ToString() + "\t" +
                    item["Credit"].ToString() + "\t0\t0\t0\t0\t0\t0\t0\t" +
                    (isDebit ? item["Initial"].ToString() : "0") + "\t" +
                    (isDebit ? item["Initial"].ToString() : "0") + "\t" +
                    (isDebit ? item["Quantity"].ToString() : "0") + "\t" +
                    (isDebit ? "0" : (Convert.ToDecimal(item["Initial"]) * -1).ToString()) + "\t" +
                    (isDebit ? "0" : (Convert.ToDecimal(item["Initial"]) * -1).ToString()) + "\t" +
                    (isDebit ? "0" : item["Quantity"].ToString()) + "\t" +
                    assistCode + "\t" +
                    sID + "\t" +
                    assistItenName + "\t"
                    );
            
            }
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        //在帐套导出XML中附加期初余额数据
        private void AppendInitBalanceToXMLUSD(string FileName, JArray oAccounts, int StartPeriod)
        {
            // Same two-line layout as AppendInitBalanceToXML, but only for subjects recorded in
            // dctCurrBal. The currency code is taken from that map, foreign-currency amounts
            // (DebitFC, CreditFC, InitialFC) fill the original-currency columns, and base amounts
            // fill the others.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//BALRECORDS");
            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject item = (JObject)oAccounts[i];
                bool isDebit = item["Direction"].ToString() == "1";
                string currencyCode = "";
                string subjectCode = item["AsubCode"].ToString();
                string assistCode = "";
                string assistItenName = "";
                string sID = "";
                // The subject part before "_" decides inclusion, so "1122_5" is kept when "1122"
                // is a foreign-currency subject, and rows for other subjects are skipped.
                if (!dctCurrBal.ContainsKey(subjectCode.Split('_')[0]))
                {
                    continue;
                }
                
                currencyCode = dctCurrBal[subjectCode.Split('_')[0]];
                if (subjectCode.IndexOf("_") > 0)
                {
                    string[] arrSubjectCode = Regex.Split(subjectCode, "_", RegexOptions.IgnoreCase);
                    subjectCode = arrSubjectCode[0];
                    sID = arrSubjectCode[1];
                    if (dctKMFZHS.TryGetValue(subjectCode, out assistCode))
                    {
                        assistCode = dctKMFZHS[subjectCode];
                        assistItenName = GetAssistItemNameByCode(dctASSISTITEMS, sID);
                    }
                }
                Program.AppendXMLNode(xmldoc, root, "BAL",
                    iYear.ToString() + "\t" +
                    iMonth.ToString() + "\t" +
                    subjectCode + "\t" +
                    currencyCode + "\t" +
                    item["DebitFC"].ToString() + "\t" +
                    item["Debit"].ToString() + "\t0\t" +
                    item["CreditFC"].ToString() + "\t" +
                    item["Credit"].ToString() + "\t0\t0\t0\t0\t0\t0\t0\t" +
                    (isDebit ? item["InitialFC"].ToString() : "0") + "\t" +
                    (isDebit ? item["Initial"].ToString() : "0") + "\t" +
                    (isDebit ? item["Quantity"].ToString() : "0") + "\t" +
                    (isDebit ? "0" : (Convert.ToDecimal(item["InitialFC"]) * -1).ToString()) + "\t" +
                    (isDebit ? "0" : (Convert.ToDecimal(item["Initial"]) * -1).ToString()) + "\t" +
                    (isDebit ? "0" : item["Quantity"].ToString()) + "\t" +
                    assistCode + "\t" +
                    sID + "\t" +
                    assistItenName + "\t"
                    );
                Program.AppendXMLNode(xmldoc, root, "BAL",
                    iYear.ToString() + "\t" +
                    iMonth.ToString() + "\t" +
                    subjectCode + "\t" +
                    "*\t" +
                    item["DebitFC"].ToString() + "\t" +
                    item["Debit"].ToString() + "\t0\t" +
                    item["CreditFC"].ToString() + "\t" +
                    item["Credit"].ToString() + "\t0\t0\t0\t0\t0\t0\t0\t" +
                    (isDebit ? item["InitialFC"].ToString() : "0") + "\t" +
                    (isDebit ? item["Initial"].ToString() : "0") + "\t" +
                    (isDebit ? item["Quantity"].ToString() : "0") + "\t" +
                    (isDebit ? "0" : (Convert.ToDecimal(item["InitialFC"]) * -1).ToString()) + "\t" +
                    (isDebit ? "0" : (Convert.ToDecimal(item["Initial"]) * -1).ToString()) + "\t" +
                    (isDebit ? "0" : item["Quantity"].ToString()) + "\t" +
                    assistCode + "\t" +
                    sID + "\t" +
                    assistItenName + "\t"
                    );

            }
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        //附加固定资产类别信息
        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            // Writes one record per asset type: code, name, the fixed depreciation method text
            // "平均年限法" and the FRatio value unchanged. The column header and each record share the
            // element name FIXEDASSETSGROUP.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");
            XmlNode nodePeriod = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject item = (JObject)oAccounts[i];
                Program.AppendXMLNode(xmldoc, nodePeriod, "FIXEDASSETSGROUP",
                    item["FCode"].ToString() + "\t" +
                    item["FName"].ToString() + "\t" +
                    "平均年限法\t" +
                    item["FRatio"].ToString() + "\t"
                    );
            }
            root.AppendChild(nodePeriod);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        //附加固定资产卡片信息
        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            // Writes one FIXEDASSETS line per card. Repeated card numbers are made distinct with a
            // counter suffix, which depends on ExportOneAcct having sorted the cards so that equal
            // numbers are adjacent.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlNode fixedAssetsRecords = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            Dictionary<string, Dictionary<string, string>> dct = new Dictionary<string, Dictionary<string, string>>();
            string lastID = string.Empty;
            int suffix = 1;
            foreach (JToken token in array)
            {
                JObject item = (JObject)token;
                Dictionary<string, string> content = new Dictionary<string, string>();
                // FixedRatio is a percentage, so 5 becomes 0.05.
                string fixedRatio = (Convert.ToDecimal(item["FixedRatio"]) / 100).ToString();
                string fixedNumber;
                // Consecutive equal numbers are numbered -1, -2 and so on: "A", "A", "B" give
                // "A-1", "A-2" and "B-1".
                if (item["FixedNumber"].ToString() == lastID)
                {
                    suffix++;
                    fixedNumber = item["FixedNumber"].ToString() + "-" + suffix.ToString();
                }
                else
                {
                    suffix = 1;

                    lastID = item["FixedNumber"].ToString();

                    fixedNumber = lastID + "-" + suffix.ToString();


                }
                string fixedName = Program.TrimTabKey(item["FixedName"].ToString());
                string fixedType = item["FixedType"].ToString();
                string fixedDepartment = item["FixedDepartment"].ToString();
                string fixedBeginData = item["FixedBeginData"].ToString();
                string fixedState = item["FixedState"].ToString();
                // Any state other than "正常" is written as "不正常".
                if (fixedState != "正常")
                    fixedState = "不正常";
                string fixedDepreciation = item["FixedDepreciation"].ToString();
                // int.Parse throws on an empty or non-integer deadline, which ExportOneAcct
                // reports as a card data failure.
                decimal fixedLife = int.Parse(item["FixedDeadline"].ToString());
                string fixedSubject = "1601";
                string dixedDepreciationSubject = "1602";
                string dixedDepreciationExpensesSubject = "1602";
                decimal fixedOriginalValue = Convert.ToDecimal(item["FixedOriginal"]);
                string beginDepraciation = item["FixedBeginDepraciation"].ToString();
                string periods = item["FixedPeriods"].ToString();
                string usedPeriods = "0";

                // Computes (original - original * ratio) / life to two decimals and writes it in
                // the last column. For example, 12000 with ratio 0.05 and life 60 gives 11400 / 60
                // = "190.00", and a life of 0 leaves "0".
                if (fixedLife != 0)
                    usedPeriods = ((fixedOriginalValue - fixedOriginalValue * decimal.Parse(fixedRatio)) / fixedLife).ToString("0.00");
                // Empty type and department become "空", and empty periods become "0".
                if (fixedType == "")
                {
                    fixedType = "空";
                }
                if (fixedDepartment == "")
                {
                    fixedDepartment = "空";
                }
                if (periods == "")
                {
                    periods = "0";
                }

                // Asset, accumulated-depreciation and expense subjects are fixed codes, and the
                // depreciation start date column is left empty.
                Program.AppendXMLNode(xmldoc, fixedAssetsRecords, "FIXEDASSETS",
                    fixedNumber + "\t" +    //固定资产编号
                    fixedName + "\t" +      //固定资产名称
                    fixedType + "\t" +  //固定资产类别
                    fixedDepartment + "\t" +    //固定资产使用部门
                    fixedBeginData + "\t" +     //固定资产启用日期
                    "" + "\t" + //固定资产开始折旧日期
                    fixedState + "\t" + //折旧
                    fixedDepreciation + "\t" +  //折旧方法
                    fixedLife + "\t" +      //预计使用期间数
                    fixedRatio + "\t" + //预计残值率
                    fixedSubject + "\t" +   //固定资产科目
                    dixedDepreciationSubject + "\t" +   //累计折旧科目
                    dixedDepreciationExpensesSubject + "\t" +   //折旧费用科目
                    fixedOriginalValue + "\t" + //原值
                    periods + "\t" +    //已使用期间数
                    beginDepraciation + "\t" +  //已计提月份
                    usedPeriods + "\t"  //已提累计折旧
                    );
            }
        
        // The records node is attached after all cards are written.
        root.AppendChild(fixedAssetsRecords);
            xmldoc.Save(FilePath + FileName + ".xml");
        
        }

        /// <summary>
        /// Runs the export as a fixed sequence: account-set header, subjects and levels, assist
        /// items, currencies and voucher header, vouchers per period, base and foreign-currency
        /// opening balances, asset types, then asset cards. Each step returns its url or data tag
        /// on the first failure, leaving the partly written file on disk, and "True" after all
        /// steps succeed.
        /// </summary>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            //账套信息
            string URL = Program.IP + "/getacct?bookid=" + bookId + "&username=" + curUsername + "&password=" + curPassword + "&etype="+iType.ToString() + "&appasid=" + extInfo;            
            // One WebClient serves every request. Each OpenRead call receives a full URL.
            WebClient wc = new WebClient();
            wc.BaseAddress = URL;
            wc.Encoding = Encoding.UTF8;
            wc.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream objStream = null;
            StreamReader sr = null;
            try
            {
                objStream = wc.OpenRead(URL);
                sr = new StreamReader(objStream);
            }
            catch (Exception)
            {
                return "账套信息url";
            }

            string sResult = string.Empty;
            int CurrentYear = 0, CurrentPeriod = 0, StartYear = 0, StartPeriod = 0,iStartPeriod=0 ;
            string sEndPeriod = string.Empty;
            try
            {
                // After Regex.Unescape, bare "None" tokens followed by a comma are turned into
                // JSON null so that the text parses.
                sResult = Regex.Unescape(sr.ReadToEnd());                
                sResult = sResult.Replace("None,", "null,");
                JObject jResult = (JObject)JsonConvert.DeserializeObject(sResult);
                string accounting = jResult["accounting"].ToString();
                sEndPeriod =  jResult["endPeriod"].ToString();
                // The current date and the start date become yyyyMM integers, so 15 March 2023
                // gives 202303. These bound the voucher loop and feed the XML header.
                CurrentYear =Convert.ToDateTime(jResult["currentdate"].ToString()).Year;
                CurrentPeriod = Convert.ToDateTime(jResult["currentdate"].ToString()).Month;
                CurrentPeriod = CurrentYear * 100 + CurrentPeriod;
                StartYear= Convert.ToDateTime(jResult["startdate"].ToString()).Year;
                StartPeriod = Convert.ToDateTime(jResult["startdate"].ToString()).Month;
                iStartPeriod = StartYear * 100 + StartPeriod;
                // The file is created inside this try block, so a save failure also returns the
                // account-set data tag.
                CreateExportXMLFile(AcctName, accounting,iStartPeriod,CurrentPeriod);
            }
            catch (Exception)
            {
                return "账套信息data";
            }

            // The currency table must exist before AppendAccountToXML resolves FCIDS values.
            dctCurrency = new Dictionary<string, string>();
            dctCurrency = GetCurrencyCode();

            //科目信息
            URL = Program.IP + "/getsubject?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername + "&appasid=" + extInfo;
            try
            {
                objStream = wc.OpenRead(URL);
                sr = new StreamReader(objStream);               
                sResult = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "科目信息url";
            }
            // Backslashes left after unescaping are turned into spaces before parsing.
            sResult = sResult.Replace("\\"," ");
            sResult = sResult.Replace("None,", "null,");

            int iMaxLevel=0;
            string AcctLvStr="";
            try
            {
                // AASJ is the base list, and CASJ, DASJ, IASJ, NASJ, OASJ, RESJ and EXSJ are
                // appended to it in that order when present. This order matters because
                // AppendAccountToXML learns code widths from the first subject at each new level.
                JObject o = (JObject)JsonConvert.DeserializeObject(sResult);
                JObject jsonD = (JObject)o["d"];
                JArray accounts = (JArray)jsonD["AASJ"];
                JArray jca = (JArray)jsonD["CASJ"];
                JArray jda = (JArray)jsonD["DASJ"];
                JArray jia = (JArray)jsonD["IASJ"];
                JArray jna = (JArray)jsonD["NASJ"];
                JArray jOa = (JArray)jsonD["OASJ"];
                JArray jRa = (JArray)jsonD["RESJ"];
                JArray jEa = (JArray)jsonD["EXSJ"];

                if (jca != null)
                {
                    for (int i = 0; i < jca.Count; i++)
                    {
                        accounts.Add(jca[i]);
                    }
                }
                if (jda != null)
                {
                    for (int i = 0; i < jda.Count; i++)
                    {
                        accounts.Add(jda[i]);
                    }
                }
                if (jia != null)
                {
                    for (int i = 0; i < jia.Count; i++)
                    {
                        accounts.Add(jia[i]);
                    }
                }
                if (jna != null)
                {
                    for (int i = 0; i < jna.Count; i++)
                    {
                        accounts.Add(jna[i]);
                    }
                }
                if (jOa != null)
                {
                    for (int i = 0; i < jOa.Count; i++)
                    {
                        accounts.Add(jOa[i]);
                    }
                }
                if (jRa != null)
                {
                    for (int i = 0; i < jRa.Count; i++)
                    {
                        accounts.Add(jRa[i]);
                    }
                }
                if (jEa != null)
                {
                    for (int i = 0; i < jEa.Count; i++)
                    {
                        accounts.Add(jEa[i]);
                    }
                }
                // Runs before the voucher and balance steps because it fills dctKMFZHS and
                // dctCurrBal, which those steps read.
                AppendAccountToXML(AcctName, accounts,ref iMaxLevel,ref AcctLvStr);
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);

            }
            catch (Exception)
            {

                return "科目信息data";
            }

            //辅助核算信息
            URL = Program.IP + "/getassistitem?bookid=" + bookId  + "&etype=" + iType.ToString() + "&username=" + curUsername + "&appasid=" + extInfo;
            // Reset before the request, so an empty reply leaves no assist items.
            dctASSISTITEMS = new Dictionary<string, string>();
            try
            {
                objStream = wc.OpenRead(URL);
                sr = new StreamReader(objStream);
                sResult = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {

                return "辅助核算信息url";
            }
            JArray jassist = null;
            sResult = sResult.Replace("\\", " ");
            sResult = sResult.Replace("None,", "null,");

            try
            {
                // An empty reply skips parsing and is not treated as an error.
                if (sResult.Length > 0)
                {
                    jassist = (JArray)JsonConvert.DeserializeObject(sResult);
                    dctASSISTITEMS = GetAssistItems(jassist);
                }

            }
            catch (Exception)
            {
                return "辅助核算信息data";
            }

            //币别信息
            URL = Program.IP + "/getcurrency?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername + "&appasid=" + extInfo;
            try
            {
                objStream = wc.OpenRead(URL);
                sr = new StreamReader(objStream);
                sResult = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "币别信息url";
            }
            sResult = sResult.Replace("\\", " ");
            sResult = sResult.Replace("None,", "null,");
            try
            {
                sResult = Program.jsonString(sResult);
                JObject jaresult = (JObject)JsonConvert.DeserializeObject(sResult);
                // The rows array feeds the currency section. The voucher header is added in the
                // same try block, so its failure also returns the currency data tag.
                jassist = (JArray)jaresult["rows"];
                AppendCurrencyToXML(AcctName, jassist);
                AppendVoucherHeaderToXML(AcctName);
            }
            catch (Exception)
            {
                return "币别信息data";
            }
            
            //凭证信息  
            for (int iPeriod = iStartPeriod; iPeriod <= CurrentPeriod; iPeriod++)
            {
                // iPeriod walks yyyyMM integers, and month 13 jumps to January of the next year,
                // so 202312 is followed by 202313, which becomes 202401. The requested period
                // counts months from January of the start year: with a 2023 start, 202401 gives
                // (2024 - 2023) * 12 + 1 = 13, and a 202303 start first requests period 3.
                int iYear = Convert.ToInt32(iPeriod.ToString().Substring(0, 4));
                int iMonth = Convert.ToInt32(iPeriod.ToString().Substring(4, 2));
                //下一月
                if (iMonth >= 13)
                {
                    iPeriod = (iYear + 1) * 100 + 1;
                    iYear = iYear + 1;
                    iMonth = 1;
                }
                
                int print_Period = (iYear - StartYear) * 12 + iMonth;

                URL = Program.IP + "/getvoucher?bookid=" + bookId + "&period=" + print_Period.ToString() + "&etype=" + iType.ToString() + "&username=" + curUsername + "&appasid=" + extInfo;
                try
                {
                    objStream = wc.OpenRead(URL);
                    sr = new StreamReader(objStream);

                    sResult = Regex.Unescape(sr.ReadToEnd());
                   
                }
                catch (Exception)
                {
                    return "凭证信息url";
                }
                sResult = sResult.Replace("\\", " ");
                sResult = sResult.Replace("None,", "null,");
                try
                {
                    sResult = Program.jsonString(sResult);
                    JObject jaresult = (JObject)JsonConvert.DeserializeObject(sResult);
                    try
                    {
                        // A vouchers value that cannot be cast to JArray skips the period. A
                        // missing vouchers key yields null, which fails inside AppendVoucherToXML
                        // and returns the voucher data tag.
                        jassist = (JArray)jaresult["vouchers"];
                    }
                    catch (Exception)
                    {

                        continue;
                    }
                    // The loop's month, not the voucher dates, goes into each line's period
                    // column.
                    AppendVoucherToXML(AcctName, jassist, iMonth);
                }
                catch (Exception)
                {
                    return "凭证信息data";
                }
                
           
            }

            //期初余额信息
            AppendBalanceHeaderToXML(AcctName);
            // This request carries only etype, username and appasid, with no bookid.
            URL = Program.IP + "/getbalanceinit?&etype=" + iType.ToString() + "&username=" + curUsername + "&appasid=" + extInfo;
            try
            {
                objStream = wc.OpenRead(URL);
                sr = new StreamReader(objStream);
                sResult = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "余额信息url";
            }
            try
            {
                sResult = sResult.Replace("None,", "null,");
                jassist = (JArray)JsonConvert.DeserializeObject(sResult);
                // Balance rows are stamped with the start period's year and month.
                AppendInitBalanceToXML(AcctName, jassist, iStartPeriod);
            }
            catch (Exception)
            {
                return "余额信息data";
            }

            //期初外币余额信息
            URL = Program.IP + "/getbalanceinitusd?&etype=" + iType.ToString() + "&username=" + curUsername + "&appasid=" + extInfo;
            try
            {
                objStream = wc.OpenRead(URL);
                sr = new StreamReader(objStream);
                sResult = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "期初外币余额信息url";
            }
            sResult = sResult.Replace("None,", "null,");
            try
            {
                jassist = (JArray)JsonConvert.DeserializeObject(sResult);
                // Foreign-currency rows go into the same BALRECORDS node and rely on dctCurrBal
                // from the subject step.
                AppendInitBalanceToXMLUSD(AcctName, jassist, iStartPeriod);
            }

                

            catch (Exception)
            {
                return "期初外币余额信息data";
            }
            //固定资产类别表
            URL = Program.IP + "/getfixedassetstype?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername + "&appasid=" + extInfo;
            try
            {
                objStream = wc.OpenRead(URL);
                sr = new StreamReader(objStream);
                sResult = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "固定资产类别url";
            }

            sResult = sResult.Replace("\\", " ");
            sResult = sResult.Replace("None,", "null,");
            try
            {
                // The reply must be a top-level JSON array; anything else returns the asset-type
                // data tag.
                jassist = JArray.Parse(sResult);
                AppendFixedAssetTypesToXML(AcctName, jassist); 
            }
            catch (Exception)
            {
                return "固定资产类别data";
            }
            // Cards are requested for the endPeriod value read from the account-set reply.
            URL = Program.IP + "/getfixedassets?bookid=" + bookId + "&etype=" + iType.ToString() + "&period=" + sEndPeriod + "&username=" + curUsername + "&appasid=" + extInfo;
            try
            {
                objStream = wc.OpenRead(URL);
                sr = new StreamReader(objStream);
                sResult = Regex.Unescape(sr.ReadToEnd());
                
            }
            catch (Exception)
            {
                return "固定资产卡片信息url";
            }
            sResult = sResult.Replace("\\", " ");
            sResult = sResult.Replace("None,", "null,");
            try
            {
                // An empty reply skips the card section entirely, including its header.
                if (sResult != "")
                {
                    jassist = JArray.Parse(sResult);
                    // Cards are sorted by FixedNumber so that equal numbers are adjacent, which
                    // AppendFixedAssetsToXML needs for its suffix counter.
                    jassist = new JArray(jassist.OrderBy(x => x["FixedNumber"])); //按卡片号排序
                    AppendFixedAssetsToXML(AcctName, jassist);

                }
            }
           

            catch (Exception)
            {

                return "固定资产卡片信息data";
            }

            // Reached only after every step has succeeded.
            return "True";
        }
    }

}
