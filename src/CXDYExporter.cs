/*
 * Pulls one bookkeeping set from an HTTP service and writes it into a single XML file under an
 * EXPDATA root, with each record stored as a tab-separated string. Login fills a ListView with the
 * enabled sets and fixes the output folder. ExportOneAcct then fetches, in order, set info,
 * accounts, auxiliary items, voucher quantities, monthly vouchers, fixed assets and opening
 * balances. Each Append step reloads the file into the shared xmldoc, adds its section and saves
 * it, so CreateExportXMLFile must run first. Lookup maps built from the accounts and auxiliary
 * items are kept in fields and read by the later voucher, asset and balance steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using System.Net;
using System.Data;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using ObvaLor;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace ObvaLor
{
    /// <summary>
    /// Login stores curUsername and FilePath. Every request URL and file path built in
    /// ExportOneAcct uses them, so both calls belong on the same instance.
    /// </summary>
    public class CXDYExporter : IAcctExporter
    {
        /// <summary>
        /// Sent as the etype query value on every service request.
        /// </summary>
        private int iType = 19;
        private string curUsername; //当前登陆用户名
        private string curPassword; //当前登陆密码
        /// <summary>
        /// Set by Login to the configured root plus the login name. Every XML path is FilePath +
        /// set name + ".xml".
        /// </summary>
        private string FilePath; //xml文件保存目录
        /// <summary>
        /// Created by CreateExportXMLFile and reused by every Append method, each of which reloads
        /// it from disk before editing.
        /// </summary>
        private XmlDocument xmldoc;
        private XmlElement xmlelem;
        /// <summary>
        /// Maps a voucher id to its tab-joined inventory quantity lines, filled by
        /// GetVoucherQuantity. Lines for an id seen again are appended to that id's existing list.
        /// </summary>
        private Dictionary<string, List<string>> dctVOUCHERQTY = new Dictionary<string, List<string>>();
        /// <summary>
        /// Maps the account names 固定资产, 累计折旧 and 折旧费 to their account codes. AppendAccountToXML
        /// rebuilds it and AppendFixedAssetTypesToXML reads it.
        /// </summary>
        private Dictionary<string, string> dctACCTNAME;
        /// <summary>
        /// Maps an account code to its auxiliary class, kept only for 往来单位, 产品名称 and 存货. It is read
        /// when a voucher entry has no matched item class and when balances add inventory rows.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS;      //科目辅助核算项目，用于判断科目是否存在往来客户/供应商、存货辅助核算属性
        /// <summary>
        /// Maps an auxiliary item id to "class\tcode\tname". It is reset to empty before its fetch,
        /// so it stays empty when the service returns nothing.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS;

        #region "Interface Implementation"
        /// <summary>
        /// Always returns false; this exporter shows no verification image and leaves the picture
        /// box untouched.
        /// </summary>
        public bool DisplayVerifyPic(ref System.Windows.Forms.PictureBox pbVerify)
        {
            return false;
        }


        /// <summary>
        /// Returns an empty string on success. It returns "LoginZWY" when the request throws, after
        /// showing the exception message, and "LoginFail" when the service answers "555".
        /// </summary>
        public String Login(String username, String password, ref System.Windows.Forms.ListView lvAcct, String enterpriseno, String verifycode)
        {
            curUsername = username;
            curPassword = password;
            // Uri.EscapeDataString keeps characters such as & or = in a name or password from
            // splitting the query string.
            String url = Program.IP + "/login?" + "loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&etype=" + iType;
            String res = "";
            try
            {
                res = CommonUtils.CommonLogin(url);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }

            // Wrong credentials are signalled by the literal body 555 instead of JSON. Any other
            // body must be a JSON array of set objects for the cast below.
            if (res == "555")
            {
                MessageBox.Show("小蝶云账号密码不正确");
                return "LoginFail";
            }
            JArray ja = (JArray)JsonConvert.DeserializeObject(res);
            lvAcct.Items.Clear();
            // BeginUpdate and EndUpdate suppress repainting while rows are added.
            lvAcct.BeginUpdate();
            for (int i=0;i<ja.Count;i++)
            {
                JObject jo = (JObject)ja[i];
                ListViewItem lvItem = new ListViewItem();
                lvItem.Text = jo["FClientId"].ToString();
                string AcctName = jo["FCompanyName"].ToString().Replace('\n', ' ');
                AcctName = AcctName.Replace('.', ' ');
                AcctName = AcctName.Replace('?', ' ');
                AcctName = AcctName.Replace('\t', ' ');
                // The sequence number is i + 1 over the whole array and is taken before the
                // enabled check. Skipped sets therefore leave gaps: if the second of three is
                // disabled, the list shows 1 and 3.
                lvItem.SubItems.Add((i + 1).ToString());
                lvItem.SubItems.Add(AcctName);
                string AcctNo = jo["FAcctID"].ToString();
                // Only sets whose FGlIsEnable converts to true are added; the item built for a
                // disabled set is dropped.
                if (!Convert.ToBoolean(jo["FGlIsEnable"])) //账套是否启用
                { continue; }
                lvItem.SubItems.Add(AcctNo);
                lvAcct.Items.Add(lvItem);
            }
            lvAcct.EndUpdate();

            // The output folder is per login name, as root\<user>\. It is assigned only on the
            // successful path.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            return "";
        }

        /// <summary>
        /// 添加科目数据到XML文件中
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        private void AppendAccountToXML(string FileName, JArray oAccounts,ref int iMaxLevel,ref string AcctLvStr)
        {
            // Writes the chart of accounts as ACCT rows and returns, through the ref parameters,
            // the deepest level and the per-level code lengths. It also rebuilds dctKMFZHS and
            // dctACCTNAME, which the voucher, asset and balance steps read later.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            //科目表字段
            Dictionary<int, int> dctLevelLen = new Dictionary<int, int>();
            // Column header for the ten tab-separated fields written in each ACCT row below.
            Program.AppendXMLNode(xmldoc, root, "ACCTFIELD", "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别,是否数量金额辅助核算,是否往来核算,核算项目类别");
            XmlElement acctrec = xmldoc.CreateElement("ACCTRECORDS");
            string sItemClass = "";
            string account_is_auxy = "False";
            // The flag from Program.CheckIsNewACCT, computed over all FNumber values, is passed to
            // GetKMLBByKMDM when each account's category is derived.
            bool account_is_new = Program.CheckIsNewACCT(oAccounts, "FNumber");
            iMaxLevel = 0;
            AcctLvStr = "";
            // Seeds level 0 with length 0 so that a level-to-level difference always has a
            // previous entry.
            dctLevelLen[0] = 0;
            dctKMFZHS = new Dictionary<string, string>();
            dctACCTNAME = new Dictionary<string, string>();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAccount = (JObject)oAccounts[i];
                // FItemClassId "0" means no auxiliary accounting. Any other value takes the class
                // name from gicFName and marks the account as auxiliary.
                sItemClass = oAccount["FItemClassId"].ToString().Trim();
                if (sItemClass != "0")
                {
                    sItemClass = oAccount["gicFName"].ToString().Trim();
                    account_is_auxy = "True";
                }
                else
                {
                    sItemClass = "";
                    account_is_auxy = "False";
                }
                //科目级次
                if (Convert.ToInt32(oAccount["FLevel"]) > iMaxLevel)
                {
                    // A new deepest level records the code length of the first account seen at
                    // that level, and AcctLvStr gets the digits that level adds. For example,
                    // codes 1001 then 100101 give "4,2", and 10010101 extends it to "4,2,2".
                    // Levels must first appear in the order 1, 2, 3..., because each step looks up
                    // the previous level's length.
                    iMaxLevel = Convert.ToInt32(oAccount["FLevel"]);
                    dctLevelLen[iMaxLevel] = oAccount["FNumber"].ToString().Trim().Length;
                    if (iMaxLevel == 1)
                        AcctLvStr = dctLevelLen[iMaxLevel].ToString();
                    else
                        AcctLvStr = AcctLvStr + "," + (dctLevelLen[iMaxLevel] - dctLevelLen[iMaxLevel - 1]).ToString();
                }
                // Kept as the service's text and written unchanged into the quantity-accounting
                // column.
                string FIsNumAccount = oAccount["FIsNumAccount"].ToString(); //是否数量核算科目
                // Only these three classes are remembered per account code. Other auxiliary
                // classes are still written to the ACCT row but are not looked up later.
                if (sItemClass == "往来单位" || sItemClass == "产品名称" || sItemClass == "存货") dctKMFZHS[oAccount["FNumber"].ToString()] = sItemClass;
                //记录固定资产科目
                if (oAccount["FName"].ToString() == "固定资产" || oAccount["FName"].ToString() == "累计折旧" || oAccount["FName"].ToString() == "折旧费")
                {
                    // A later account with the same name replaces the stored code, so the last
                    // match wins.
                    dctACCTNAME[oAccount["FName"].ToString()] = oAccount["FNumber"].ToString().Trim();
                }
                //添加科目记录
                Program.AppendXMLNode(xmldoc, acctrec, "ACCT", oAccount["FNumber"].ToString().Trim() + "\t" +
                    oAccount["FLevel"].ToString() + "\t" +
                    Program.TrimTabKey(oAccount["FName"].ToString()) + "\t" +
                    Program.GetKMLBByKMDM(oAccount["FNumber"].ToString(), oAccount["FName"].ToString(),account_is_new) + "\t" +
                    (oAccount["FDC"].ToString() == "D" ? "D" : "C") + "\t" +    //科目余额方向，D-借，C-贷
                    "\t" +    //数量单位
                    "RMB" + "\t" +    //币别
                    FIsNumAccount + "\t" + account_is_auxy + "\t" + sItemClass + "\t");
            }

            // Records are collected under ACCTRECORDS and attached to the root once, after the
            // loop.
            root.AppendChild(acctrec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 添加帐套科目级次信息到XML中
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="iMaxLevel"></param>
        /// <param name="AcctStr"></param>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            // Stores the deepest level and the comma-joined digits per level computed by
            // AppendAccountToXML, for example 3 and "4,2,2".
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, root, "ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 创建导出XML的文件头信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oBaseInfo"></param>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            // Starts a fresh document and replaces whatever xmldoc held. Every later Append step
            // loads the file saved at the end of this method.
            xmldoc = new XmlDocument();
            //创建类型声明节点
            XmlDeclaration xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);

            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            // The set name serves as both the system name and the company name.
            Program.AppendXMLNode(xmldoc, root, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, root, "COMANYNAME", FileName);
            // The start date is year + two-digit month + 01; beginYear 2021 and beginMonth 3 give
            // 20210301.
            Program.AppendXMLNode(xmldoc,
                root,
                "STARTDATE",
                oBaseInfo["beginYear"].ToString() + (oBaseInfo["beginMonth"].ToString().Count() < 2 ? "0" + oBaseInfo["beginMonth"].ToString() : oBaseInfo["beginMonth"].ToString()) + "01");
            int iStartYear = Convert.ToInt32(oBaseInfo["beginYear"].ToString());
            int iStartPeriod = Convert.ToInt32(oBaseInfo["beginMonth"].ToString());
            Program.AppendXMLNode(xmldoc,
                root,
                "STARTPERIOD",
                iStartPeriod.ToString());
            // CURRYEAR and CURRPERIOD come from the end year and month passed in oBaseInfo.
            int iCurrYear = Convert.ToInt32(oBaseInfo["endYear"].ToString());
            Program.AppendXMLNode(xmldoc, root, "CURRYEAR", iCurrYear.ToString());
            int iCurrPeriod = Convert.ToInt32(oBaseInfo["endMonth"].ToString());
            Program.AppendXMLNode(xmldoc, root, "CURRPERIOD", iCurrPeriod.ToString());
            Program.AppendXMLNode(xmldoc, root, "VERSIONS", Program.Versions);
            // The remaining header values are fixed for this exporter, including the standard
            // codes for the cash, bank, asset, depreciation and earnings accounts.
            Program.AppendXMLNode(xmldoc, root, "SOFTNAME", "小蝶云代帐");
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
            string dbType = "XQY.Normal";
            Program.AppendXMLNode(xmldoc, root, "DBTYPE", dbType);
            Program.AppendXMLNode(xmldoc, root, "PERIODCOUNT", "12");
            // Gregorian leap rule: 2020 and 2000 are leap years, while 1900 and 2021 are not.
            bool isLeapYear = (iStartYear % 400 == 0) || (iStartYear % 4 == 0 && iStartYear % 100 != 0);
            // Writes PERIOD1 to PERIOD12 as "month,first day,last day" for the start year only.
            // For example, PERIOD4 for 2021 is "4,20210401,20210430".
            for (int n = 1; n <= 12; n++)
            {
                if (n == 1 || n == 3 || n == 5 || n == 7 || n == 8 || n == 10 || n == 12)
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + n.ToString(), n.ToString() + "," + iStartYear.ToString() + (n > 9 ? n.ToString() : "0" + n.ToString()) + "01," + iStartYear.ToString() + (n > 9 ? n.ToString() : "0" + n.ToString()) + "31");
                else if (n == 2)
                {
                    if (isLeapYear)
                        Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + iStartYear.ToString() + "0201," + iStartYear.ToString() + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + iStartYear.ToString() + "0201," + iStartYear.ToString() + "0228");
                }
                else
                {
                    // The months left here are 4, 6, 9 and 11, which end on day 30.
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + n.ToString(), n.ToString() + "," + iStartYear.ToString() + (n > 9 ? n.ToString() : "0" + n.ToString()) + "01," + iStartYear.ToString() + (n > 9 ? n.ToString() : "0" + n.ToString()) + "30");
                }
            }
            // Save writes to FilePath + FileName + ".xml", so that folder has to exist.
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        
                
        /// <summary>
        /// 根据核算项目ID获取核算项目编码，核算项目名称
        /// </summary>
        /// <param name="sID"></param>
        /// <param name="dctItems"></param>
        /// <param name="sItemCode"></param>
        /// <param name="sItemName"></param>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode, ref string sItemName)
        {
            // Looks up an id in a map shaped like dctASSISTITEMS and returns the code and name
            // through the ref parameters. On a miss it returns false and leaves both unchanged.
            string sValue;
            if (dctItems.TryGetValue(sID, out sValue))
            {
                sValue = dctItems[sID];
                // Values are "class\tcode\tname", so index 1 is the code and index 2 the name. A
                // value with fewer than three parts makes these indexes throw.
                string[] values = Regex.Split(sValue, "\t", RegexOptions.IgnoreCase);
                sItemCode = values[1];
                sItemName = values[2];
                return true;
            }
            else
            {
                return false;
            }
            
        }

        /// <summary>
        /// 获取辅助核算项目目录
        /// </summary>
        /// <param name="jA"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            // Builds a map from id to "class\tcode\tname"; for example, id 17 with class 往来单位 and
            // code C01 yields "往来单位\tC01\t" plus the name. A repeated id keeps its last row, and
            // only the id and the code are trimmed.
            Dictionary<string, string> dItems = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject oValue = (JObject)jA[i];
                dItems[oValue["id"].ToString().Trim()] = oValue["ItemClass"] + "\t" + oValue["code"].ToString().Trim() + "\t" + oValue["name"];
            }
            return dItems;
        }

        /// <summary>
        /// 获得带数量的凭证对应的凭证信息
        /// </summary>
        /// <param name="jA"></param>
        /// <returns></returns>
        private void GetVoucherQuantity(JArray jA)
        {
            // Groups inventory quantity rows by FVoucherId into dctVOUCHERQTY. Each row becomes a
            // string of 存货 followed by item number, name, model, unit, quantity, cost price, cost
            // amount and price source.
            int n = 0;
            string s = "";
            string s1 = "";
            for (int i = 0; i < jA.Count; i++)
            {
                JObject oValue = (JObject)jA[i];
                // A voucher id already present gets the row added to its existing list; otherwise
                // a new one-element list is stored.
                if (dctVOUCHERQTY.ContainsKey(oValue["FVoucherId"].ToString()))
                {
                    List<string> lstQty = dctVOUCHERQTY[oValue["FVoucherId"].ToString()];
                    lstQty.Add("存货" + "\t" + oValue["FItemNumber"] + "\t" + oValue["FItemName"] + "\t" + oValue["FModel"] + "\t" + oValue["FUnit"] + "\t" + oValue["FQty"] + "\t" + oValue["FCostPrice"] + "\t" + oValue["FCostMoney"] + "\t" + oValue["FCostPriceFrom"]);
                    dctVOUCHERQTY[oValue["FVoucherId"].ToString()] = lstQty;
                }
                else
                {
                    List<string> lstQty = new List<string>();
                    lstQty.Add("存货" + "\t" + oValue["FItemNumber"] + "\t" + oValue["FItemName"] + "\t" + oValue["FModel"] + "\t" + oValue["FUnit"] + "\t" + oValue["FQty"] + "\t" + oValue["FCostPrice"] + "\t" + oValue["FCostMoney"] + "\t" + oValue["FCostPriceFrom"]);
                    dctVOUCHERQTY.Add(oValue["FVoucherId"].ToString(), lstQty);
                }
            }
        }

        /// <summary>
        /// 生成凭证表头信息
        /// </summary>
        /// <param name="FileName"></param>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            // Adds the voucher column list and an empty VOUCHERRECORDS element. AppendVoucherToXML
            // finds that element by XPath, so this must run before any month of vouchers is
            // appended.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc,
                root,
                "VOUCHERFIELD",
                "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称");
            XmlElement voucherrec = xmldoc.CreateElement("VOUCHERRECORDS");
            root.AppendChild(voucherrec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// 添加币别到XML文件中
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        private void AppendCurrencyToXML(string FileName, JArray oAccounts)
        {
            // Writes two fixed currencies, RMB as the base currency and USD.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            //币别字段、记录
            Program.AppendXMLNode(xmldoc, root, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
            XmlElement currrec = xmldoc.CreateElement("CURRECORDS");
            // Fields are code, name, base-currency flag (1 only for RMB) and * for the conversion
            // method.
            Program.AppendXMLNode(xmldoc, currrec, "CUR", "RMB\t人民币\t1\t*\t");
            Program.AppendXMLNode(xmldoc, currrec, "CUR", "USD\t美元\t0\t*\t");
            root.AppendChild(currrec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 添加凭证到XML文件中
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        private void AppendVoucherToXML(string FileName, JArray oAccounts)
        {
            // Appends one VOUCHER row for each entry of every voucher in the array into the
            // existing VOUCHERRECORDS element. It runs once per month, so rows accumulate across
            // calls.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                // Entry numbers restart at 1 for each voucher.
                int iLineNo = 1;
                string sTemp;
                int j = 0;
                JObject obj = (JObject)oAccounts[i];
                // Entries are ordered by their FNumber token before numbering, so entry numbers
                // follow that order rather than the order the service sent.
                JArray rows = new JArray(obj["voucherEntrys"].OrderBy(x => x["FNumber"]));
                JObject voucher = (JObject)obj["voucher"];
                JArray dataAry = rows;
                for (j = 0; j < dataAry.Count; j++)
                {
                    //核算项目类别
                    string sItemClass = "";
                    string sItemCode = "";
                    string sItemName = "";
                    string sDeptCode = "";
                    string sDeptName = "";
                    JObject oAcct = (JObject)dataAry[j];
                    // Within an entry, FNumber is the account code written to the row, and FDC,
                    // the D or C side, chooses the amount column.
                    string sAcctNo = oAcct["FNumber"].ToString().Trim();
                    string cAbsDC = oAcct["FDC"].ToString().Trim(); //借贷方向

                    // Scans every auxiliary item and keeps the class of the last one whose code
                    // equals this entry's FItemNumber. The match is on code, not id, and is exact
                    // and untrimmed.
                    foreach (KeyValuePair<string, string> kvp in dctASSISTITEMS)
                    {
                        string[] sValue = Regex.Split(kvp.Value, "\t", RegexOptions.IgnoreCase);
                        if (sValue[1] == oAcct["FItemNumber"].ToString())
                        {
                            sItemClass = sValue[0].Trim();
                        }
                    }
                    sItemCode = oAcct["FItemNumber"].ToString().Trim();
                    sItemName = oAcct["FItemName"].ToString().Trim();
                    // An empty AMount is read as 0. The same value is written as the
                    // original-currency amount and, depending on FDC, as the debit or the credit
                    // amount.
                    decimal cAmount = Convert.ToDecimal(oAcct["AMount"].ToString() == "" ? "0" : oAcct["AMount"]);//Fprimitive原币金额
                    decimal cDebitAmountF = 0;
                    decimal cCreditAmountF = Convert.ToDecimal(oAcct["AMount"].ToString() == "" ? "0" : oAcct["AMount"]);
                    //如果没有指定核算项目，且科目为往来科目，则以科目全名来反算核算项目类别和核算项目编码、名称
                    if(sItemClass == "") {
                        // When no item code matched, accounts listed in dctKMFZHS still get their
                        // class, and 000 or a placeholder name fills a missing code or name. On a
                        // miss, TryGetValue sets sItemClass to null, which concatenates as empty
                        // text.
                        if (dctKMFZHS.TryGetValue(sAcctNo, out sItemClass))
                        {
                            sItemCode = oAcct["FItemNumber"].ToString().Trim();
                            sItemName = oAcct["FItemName"].ToString().Trim();
                            if (sItemName == "" || sItemName == null) sItemName = "名称暂无（请修改）";
                            if (sItemCode == "" || sItemCode == null) sItemCode = "000";
                        }
                    }

                    //帐套启用日期，凭证日期
                    DateTime utcTime = Convert.ToDateTime(voucher["FDate"]);
                    DateTime chinaTime = utcTime;
                    // FDate is shifted by eight hours before only the date is kept, so
                    // 2021-03-31T18:00 is written as 2021-04-01.
                    chinaTime = chinaTime.AddHours(8);
                    string sVoucherDate = chinaTime.ToString("yyyy-MM-dd");  //凭证日期
                    // The period column comes from FMonth and is not derived from the shifted
                    // date.
                    int iPeriod = Convert.ToInt32(voucher["FMonth"].ToString());
                    string sCurr = oAcct["FCurrencyName"].ToString(); //货币类型
                    string sRate = oAcct["FExchangeRate"].ToString();    //汇率
                    // A missing or empty quantity or unitPrice is written as 0.
                    decimal iQuantity = 0;
                    decimal iUnitPrice = 0;
                    if (oAcct["quantity"] != null && oAcct["quantity"].ToString() != "")
                        iQuantity = Convert.ToDecimal(oAcct["quantity"].ToString()); //数量
                    if (oAcct["unitPrice"] != null && oAcct["unitPrice"].ToString() != "")
                        iUnitPrice = Convert.ToDecimal(oAcct["unitPrice"].ToString()); //单价
                    sTemp = Program.TrimTabKey(oAcct["FExplanation"].ToString()); //摘要
                    if (sTemp.ToString() == "RMB") { }
                    if (sCurr.ToString() == "RMB") cDebitAmountF = cCreditAmountF;
                    // An empty or whitespace-only summary is written as 空, so that field is never
                    // blank.
                    if (sTemp.Trim().Length < 1) sTemp = "空";
                    string sBillCount = "";
                    // The attachment count stays empty when the property is absent or empty.
                    if (voucher.Property("FAttachments") != null && voucher["FAttachments"].ToString() != "")
                        sBillCount = voucher["FAttachments"].ToString();//附件数量
                    string sVoucherBy = "";
                    //制单人
                    string sCheckBy = "";
                    //审核人
                    string sPostBy = "";
                    //记账人
                    if (voucher.Property("FPreparer") != null && voucher["FPreparer"].ToString() != "")
                        sVoucherBy = voucher["FPreparer"].ToString();
                    // Preparer, checker and poster all carry FPreparer, or empty text when it is
                    // absent.
                    sCheckBy = sVoucherBy;
                    sPostBy = sVoucherBy;
                    // The voucher word column takes FGroupName and the number column the voucher's
                    // own FNumber, which differs from the entry FNumber used as the account code.
                    string sCharacterTag = voucher["FGroupName"].ToString(); //凭证类型
                    string sVoucherNo = voucher["FNumber"].ToString();//凭证号
                    // Builds one row of 26 tab-joined fields with a trailing tab. The debit column
                    // gets the amount only when FDC is D and the credit column only when it is C,
                    // otherwise each is 0. Posted is always False, and the settlement and
                    // department fields are always empty.
                    Program.AppendXMLNode(xmldoc, root, "VOUCHER", iPeriod.ToString() + "\t" + //会计期间
                        sVoucherDate + "\t" + //凭证日期
                        sCharacterTag + "\t" + //凭证类型
                        sVoucherNo + "\t" + //凭证号
                        sTemp + "\t" + //摘要
                        sAcctNo + "\t" + //科目代码
                        sCurr + "\t" + //币别
                        sRate + "\t" + //汇率
                        cCreditAmountF.ToString() + "\t" + //原币金额
                        (cAbsDC == "D" ? cAmount.ToString() : "0") + "\t" + //借方金额
                        (cAbsDC == "C" ? cAmount.ToString() : "0") + "\t" + //贷方金额
                        iQuantity.ToString() + "\t" + //数量
                        iUnitPrice.ToString() + "\t" + //单价
                        sVoucherBy + "\t" + //制单人
                        sCheckBy + "\t" + //审核人
                        sPostBy + "\t" + //记账人
                        sBillCount.ToString() + "\t" + //附单据数
                        "False" + "\t" + //是否已过账
                        "" + "\t" + //结算方式
                        "" + "\t" + //结算号
                        iLineNo.ToString() + "\t" + //分录号
                        sItemClass + "\t" + //核算项目类别
                        sItemCode + "\t" + //核算项目编码
                        sItemName + "\t" +  //核算项目名称
                        sDeptCode + "\t"  //部门编码
                        + sDeptName + "\t");  //部门名称
                    iLineNo++;
                }
            }
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 添加数量凭证信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="obj"></param>
        private int AppendVoucherQuantityToXML(string FileName, JObject obj, int n, XmlNode acctRec)
        {
            JObject voucher = (JObject)obj["voucher"];
            JArray voucherEntrys = (JArray)obj["voucherEntrys"];
            string sAcctCode = "";
            string cAbsDC = "";
            string sCurr = "";
            string sRate = "";
            string sIllFlag = "";
            string sBillCount = "";
            JObject oEntry = (JObject)voucherEntrys[n];
            return n;
        }

        /// <summary>
        /// 合并余额信息
        /// </summary>
        /// <param name="oAccounts"></param>
        private Dictionary<string, Dictionary<string, string>> AppendInitBalanceToXMLCopy(JArray oAccounts)
        {
            // Merges balance rows by account code. The first row for a code is stored under the
            // code itself; later rows without an item code add their end and begin balances into
            // it, while rows with one go under code + item code, summing repeats. For example,
            // (1122, none, 100), (1122, C01, 30), (1122, none, 50) give 1122 → 150 and 1122C01 →
            // 30. Year-to-date debit and credit stay as in the row that created each entry.
            Dictionary<string, Dictionary<string, string>> dctNewAccts = new Dictionary<string, Dictionary<string, string>>();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                Dictionary<string, string> dItem = new Dictionary<string, string>();
                JObject oAccount = (JObject)oAccounts[i];
                // End and begin balances pass through decimal before being stored as text.
                dItem["FEndBalance"] = Convert.ToDecimal(oAccount["FEndBalance"]).ToString();   //期末余额
                dItem["FBeginBalance"] = Convert.ToDecimal(oAccount["FBeginBalance"]).ToString();   //期初余额
                dItem["FDC"] = oAccount["FDC"].ToString();  //借贷方向
                dItem["FNumber"] = oAccount["FNumber"].ToString(); //科目编码
                dItem["FItemId"] = oAccount["FItemId"].ToString(); //辅助核算项
                dItem["FYtdDebit"] = oAccount["FYtdDebit"].ToString();  //年累计借方
                dItem["FYtdCredit"] = oAccount["FYtdCredit"].ToString(); //年累计贷方
                dItem["sItemClass"] = "";
                dItem["sItemName"] = "";
                dItem["sItemCode"] = "";
                // Item class, code and name are filled only when FItemId is found in
                // dctASSISTITEMS. Otherwise they stay empty and the row counts as having no item.
                if (dctASSISTITEMS.ContainsKey(oAccount["FItemId"].ToString()))
                {
                    string[] values = Regex.Split(dctASSISTITEMS[oAccount["FItemId"].ToString()], "\t", RegexOptions.IgnoreCase);
                    dItem["sItemClass"] = values[0].Trim();
                    dItem["sItemCode"] = values[1].Trim();
                    dItem["sItemName"] = values[2].Trim();
                }

                if (dctNewAccts.ContainsKey(oAccount["FNumber"].ToString()))
                {
                    if (dItem["sItemCode"] == "")
                    {
                        // Sums are computed in double and turned back into text.
                        dctNewAccts[oAccount["FNumber"].ToString()]["FEndBalance"] = (Convert.ToDouble(dctNewAccts[oAccount["FNumber"].ToString()]["FEndBalance"]) + Convert.ToDouble(oAccount["FEndBalance"])).ToString();
                        dctNewAccts[oAccount["FNumber"].ToString()]["FBeginBalance"] = (Convert.ToDouble(dctNewAccts[oAccount["FNumber"].ToString()]["FBeginBalance"]) + Convert.ToDouble(oAccount["FBeginBalance"])).ToString();
                    }
                    else
                    {
                        if (dctNewAccts.ContainsKey(oAccount["FNumber"].ToString() + dItem["sItemCode"]))
                        {
                            dctNewAccts[oAccount["FNumber"].ToString() + dItem["sItemCode"]]["FEndBalance"] = (Convert.ToDouble(dctNewAccts[oAccount["FNumber"].ToString() + dItem["sItemCode"]]["FEndBalance"]) + Convert.ToDouble(oAccount["FEndBalance"])).ToString();
                            dctNewAccts[oAccount["FNumber"].ToString() + dItem["sItemCode"]]["FBeginBalance"] = (Convert.ToDouble(dctNewAccts[oAccount["FNumber"].ToString() + dItem["sItemCode"]]["FBeginBalance"]) + Convert.ToDouble(oAccount["FBeginBalance"])).ToString();
                        }
                        else
                            dctNewAccts[oAccount["FNumber"].ToString() + dItem["sItemCode"]] = dItem;
                    }
                }
                else
                {
                    dctNewAccts[oAccount["FNumber"].ToString()] = dItem;
                }
            }
            return dctNewAccts;
        }

        /// <summary>
        /// 添加余额信息到XML文件中
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        /// <param name="StartPeriod">年月,如201401</param>
        private void AppendInitBalanceToXML(string FileName, Dictionary<string, Dictionary<string, string>> oAccounts,int StartPeriod)
        {
            // Writes BAL rows for each merged entry at the start period given as yyyymm; for
            // example, 202103 gives year 2021 and period 3.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称");
            // StartPeriod needs six digits: the year is read from the first four and the month
            // from the next two.
            int iCarrYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iCarrPeriod = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            XmlElement balrec = xmldoc.CreateElement("BALRECORDS");
            foreach (KeyValuePair<string, Dictionary<string, string>> v in oAccounts)
            {
                Dictionary<string, string> dAcct = v.Value;
                decimal iEndBalance = Convert.ToDecimal(dAcct["FEndBalance"]);
                decimal iBeginBalance = Convert.ToDecimal(dAcct["FBeginBalance"]);
                bool isDebit = true;
                // Only FDC C makes the entry credit-side; any other value counts as debit.
                if (dAcct["FDC"].ToString() == "C")
                {
                    isDebit = false;
                }
                //币别
                string sCurCode = "RMB";
                //科目
                string sAcctCode = dAcct["FNumber"].ToString();
                if (sAcctCode == "" || sAcctCode == null) continue;//不存在此科目
                //核算项目类别
                string sItemClass = "";
                string sItemCode = "";
                string sItemName = "";
                string sItemId = dAcct["FItemId"].ToString();
                // TryGetValue first puts the whole tab-joined value into sItemClass, and the split
                // then replaces it with the class alone. On a miss sItemClass becomes null and is
                // written as empty.
                if (dctASSISTITEMS.TryGetValue(sItemId, out sItemClass))
                {
                    string[] values = Regex.Split(dctASSISTITEMS[sItemId], "\t", RegexOptions.IgnoreCase);
                    sItemClass = values[0].Trim();
                    sItemCode = values[1].Trim();
                    sItemName = values[2].Trim();
                }
                // Each entry gets two rows with the same figures, one with currency RMB and one
                // with *. Year-to-date debit and credit fill the debit and credit movement pairs.
                // FEndBalance fills either the debit or the credit pair commented as opening
                // balance, according to isDebit.
                Program.AppendXMLNode(xmldoc, balrec, "BAL", iCarrYear.ToString() + "\t" +
                    iCarrPeriod.ToString() + "\t" + sAcctCode + "\t" + sCurCode + "\t" +
                    dAcct["FYtdDebit"].ToString() + "\t" + dAcct["FYtdDebit"].ToString() + "\t" + 0 + "\t" + //本期借方发生额
                    dAcct["FYtdCredit"].ToString() + "\t" + dAcct["FYtdCredit"].ToString() + "\t" + 0 + "\t" + //本期贷方发生额
                    0 + "\t" + 0 + "\t" + 0 + "\t" +    //期末借方
                    0 + "\t" + 0 + "\t" + 0 + "\t" +    //期末贷方
                    (isDebit ? iEndBalance.ToString() : "0") + "\t" + (isDebit ? iEndBalance.ToString() : "0") + "\t" + 0 + "\t" + //期初借方余额
                    (isDebit ? "0" : iEndBalance.ToString()) + "\t" + (isDebit ? "0" : iEndBalance.ToString()) + "\t" + 0 + "\t" + //期初贷方余额
                    sItemClass + "\t" + sItemCode + "\t" + sItemName + "\t");
                Program.AppendXMLNode(xmldoc, balrec, "BAL", iCarrYear.ToString() + "\t" +
                    iCarrPeriod.ToString() + "\t" + sAcctCode + "\t*\t" +
                    dAcct["FYtdDebit"].ToString() + "\t" + dAcct["FYtdDebit"].ToString() + "\t" + 0 + "\t" + //本期借方发生额
                    dAcct["FYtdCredit"].ToString() + "\t" + dAcct["FYtdCredit"].ToString() + "\t" + 0 + "\t" + //本期贷方发生额
                    0 + "\t" + 0 + "\t" + 0 + "\t" +    //期末借方
                    0 + "\t" + 0 + "\t" + 0 + "\t" +    //期末贷方
                    (isDebit ? iEndBalance.ToString() : "0") + "\t" + (isDebit ? iEndBalance.ToString() : "0") + "\t" + 0 + "\t" + //期初借方余额
                    (isDebit ? "0" : iEndBalance.ToString()) + "\t" + (isDebit ? "0" : iEndBalance.ToString()) + "\t" + 0 + "\t" + //期初贷方余额
                    sItemClass + "\t" + sItemCode + "\t" + sItemName + "\t");
                // Accounts whose class in dctKMFZHS is 存货 get two more rows, RMB and *, that carry
                // item code 0 and name 空 in addition to the rows above.
                if (dctKMFZHS.TryGetValue(sAcctCode, out sItemClass))
                {
                    //存货科目默认添加一个空核算项目
                    if (sItemClass == "存货")
                    {
                        sItemCode = "0";
                        sItemName = "空";
                        Program.AppendXMLNode(xmldoc, balrec, "BAL", iCarrYear.ToString() + "\t" +
                            iCarrPeriod.ToString() + "\t" + sAcctCode + "\t" + sCurCode + "\t" +
                            dAcct["FYtdDebit"].ToString() + "\t" + dAcct["FYtdDebit"].ToString() + "\t" + 0 + "\t" + //本期借方发生额
                            dAcct["FYtdCredit"].ToString() + "\t" + dAcct["FYtdCredit"].ToString() + "\t" + 0 + "\t" + //本期贷方发生额
                            0 + "\t" + 0 + "\t" + 0 + "\t" +    //期末借方
                            0 + "\t" + 0 + "\t" + 0 + "\t" +    //期末贷方
                            (isDebit ? iEndBalance.ToString() : "0") + "\t" + (isDebit ? iEndBalance.ToString() : "0") + "\t" + 0 + "\t" + //期初借方余额
                            (isDebit ? "0" : iEndBalance.ToString()) + "\t" + (isDebit ? "0" : iEndBalance.ToString()) + "\t" + 0 + "\t" + //期初贷方余额
                            sItemClass + "\t" + sItemCode + "\t" + sItemName + "\t");
                        Program.AppendXMLNode(xmldoc, balrec, "BAL", iCarrYear.ToString() + "\t" +
                            iCarrPeriod.ToString() + "\t" + sAcctCode + "\t*\t" +
                            dAcct["FYtdDebit"].ToString() + "\t" + dAcct["FYtdDebit"].ToString() + "\t" + 0 + "\t" + //本期借方发生额
                            dAcct["FYtdCredit"].ToString() + "\t" + dAcct["FYtdCredit"].ToString() + "\t" + 0 + "\t" + //本期贷方发生额
                            0 + "\t" + 0 + "\t" + 0 + "\t" +    //期末借方
                            0 + "\t" + 0 + "\t" + 0 + "\t" +    //期末贷方
                            (isDebit ? iEndBalance.ToString() : "0") + "\t" + (isDebit ? iEndBalance.ToString() : "0") + "\t" + 0 + "\t" + //期初借方余额
                            (isDebit ? "0" : iEndBalance.ToString()) + "\t" + (isDebit ? "0" : iEndBalance.ToString()) + "\t" + 0 + "\t" + //期初贷方余额
                            sItemClass + "\t" + sItemCode + "\t" + sItemName + "\t");
                    }
                }
            }
            // BALRECORDS is attached after all rows are built, and then the file is saved.
            root.AppendChild(balrec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        private void AppendFixedAssetTypesToXML(string FileName, JArray array)
        {
            // Writes one FIXEDASSETS row per asset, then one group row per distinct type code. The
            // account codes come from dctACCTNAME, so AppendAccountToXML must have run first.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement fixedassetsrec = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            Dictionary<string, Dictionary<string, string>> dctAssetType = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> dAssetType;
            int step = 0;
            foreach (JToken token in array)
            {
                JObject jo = (JObject)token;
                step++;
                dAssetType = new Dictionary<string, string>();
                string sAssetsType = jo["FAssetsFixedClass"].ToString();
                string sAssetsTypecode = "";
                double salvagerate = Convert.ToDouble(jo["FSalvageRate"].ToString());
                string remainRate = salvagerate.ToString();
                // Known type names get the fixed codes 02 to 06. Any other name gets 0 plus the
                // 1-based row position, so the third row gives 03 and the twelfth gives 012.
                switch (sAssetsType)
                {
                    case "生产设备": sAssetsTypecode = "02";break;
                    case "器具工具家具": sAssetsTypecode = "03"; break;
                    case "运输工具": sAssetsTypecode = "04"; break;
                    case "电子设备": sAssetsTypecode = "05"; break;
                    case "其他固定资产": sAssetsTypecode = "06"; break;
                    default: sAssetsTypecode = "0"+step.ToString(); break;
                }
                string sCode = jo["FNumber"].ToString();
                string sName = Program.TrimTabKey(jo["FName"].ToString());
                string sUseOrg = "公司";
                // Only the date part of FBuyDate is kept, formatted yyyy-MM-dd.
                DateTime tempDt = Convert.ToDateTime(jo["FBuyDate"]);
                string sUsedDate = string.Format("{0:yyyy-MM-dd}", tempDt); //使用日期
                string sState = jo["FStatus"].ToString();   //状态
                // FTotalMonth is parsed as an integer and written unchanged into the life column.
                double lifeyear = int.Parse(jo["FTotalMonth"].ToString());  //使用年限
                string sAssetsCode = "";    //固定资产科目代码
                string sAccuDepCode = "";   //累计折旧科目代码
                string sDepExpCode = "";    //折旧费用科目
                // An account that was not found leaves its code empty.
                if (dctACCTNAME.ContainsKey("固定资产"))
                    sAssetsCode = dctACCTNAME["固定资产"];
                if (dctACCTNAME.ContainsKey("累计折旧"))
                    sAccuDepCode = dctACCTNAME["累计折旧"];
                if (dctACCTNAME.ContainsKey("折旧费"))
                    sDepExpCode = dctACCTNAME["折旧费"];
                decimal initAsset = Convert.ToDecimal(jo["FPrice"].ToString());  //固定资产原值（原币）
                string initDep = jo["FDepreciationMoney"].ToString();    //期初累计折旧（原币）
                string depMonth = jo["FDepreciationMonth"].ToString();  //期初折旧月份
                string remainEvery = jo["FMonthMoney"].ToString();    //每月折旧额（原币）
                // Fields follow the order of Program.FIXEDASSETSRFIELD, and the method is always
                // 平均年限法. The expense account falls back to the asset account when no 折旧费 account
                // was found.
                Program.AppendXMLNode(xmldoc, fixedassetsrec, "FIXEDASSETS", sCode + "\t" +
                   sName + "\t" +
                   sAssetsType + "\t" +
                   sUseOrg + "\t" +
                   sUsedDate + "\t" +
                   "" + "\t" +
                   sState + "\t" +
                   "平均年限法" + "\t" +
                   lifeyear.ToString() + "\t" +
                   remainRate + "\t" +
                   sAssetsCode + "\t" +
                   sAccuDepCode + "\t" +
                   (sDepExpCode == "" ? sAssetsCode : sDepExpCode) + "\t" +
                   initAsset.ToString() + "\t" +
                   depMonth + "\t" +
                   initDep + "\t" +
                   remainEvery + "\t");
                dAssetType["assetsType"] = sAssetsTypecode;
                dAssetType["typeName"] = sAssetsType;
                dAssetType["remainType"] = "平均年限法";
                dAssetType["remainRate"] = remainRate;
                // Groups are keyed by type code, so a later asset with the same code replaces the
                // earlier group entry, including its salvage rate.
                dctAssetType[sAssetsTypecode] = dAssetType;
            }

            root.AppendChild(fixedassetsrec);
            // The asset records are saved before the group section is added; the final save below
            // writes both.
            xmldoc.Save(FilePath + FileName + ".xml");
            // FIXEDASSETSGROUP names both the header element and each group row inside
            // FIXEDASSETSGROUPRECORDS.
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSGROUP", Program.FIXEDASSETSGROUP);
            XmlElement ga = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            foreach (string key in dctAssetType.Keys)
            {
                Program.AppendXMLNode(xmldoc, ga, "FIXEDASSETSGROUP", dctAssetType[key]["assetsType"].ToString() + "\t" +
                    dctAssetType[key]["typeName"].ToString() + "\t" +
                    dctAssetType[key]["remainType"].ToString() + "\t" +
                    dctAssetType[key]["remainRate"].ToString());
            }
            root.AppendChild(ga);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 导出某账套的信息
        /// </summary>
        /// <param name="userId">登陆名</param>
        /// <param name="bookId">账套ID</param>
        /// <param name="AcctName">账套名</param>
        /// <param name="extInfo">对方软件传递的额外信息，如用户ID</param>
        /// <returns></returns>
        public String ExportOneAcct(String userId, String bookId, String AcctName, String extInfo = "")
        {
            // Runs the export steps in a fixed order and returns "True" when all of them finish.
            // Otherwise it returns a short label naming the step and whether the request ("url")
            // or the parsing ("data") failed. The first failure stops the export, leaving the file
            // with only the sections written so far.
            String sRes = "";
            // Every request carries the set id, etype and the login name saved by Login.
            String serviceUrl = Program.IP + "/getacct?bookid=" + bookId + "&etype=" + iType+"&username="+curUsername;
            WebClient wc = new WebClient();
            wc.BaseAddress = serviceUrl;
            wc.Encoding = Encoding.UTF8;
            wc.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream stream = null;
            StreamReader sr = null;
            try
            {
                stream = wc.OpenRead(serviceUrl);
                sr = new StreamReader(stream);
                sRes = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "账套信息url";
            }
            JObject jo;
            String sPeriodFrom = String.Empty;
            String sYearFrom = String.Empty;
            String sPeriodTo = String.Empty;
            String sYearTo = String.Empty;
            int iYearFrom = 0;
            int iPeriodFrom = 0;
            int iYearTo = 0;
            int iPeriodTo = 0;
            int iStartPeriod = 0;
            int iEndPeriod = 0;
            try
            {
                jo = (JObject)JsonConvert.DeserializeObject(sRes);
                // The set info lives under obj: GlTime holds the start year and month, and
                // CurrYear and CurrMonth hold the end.
                JObject jo_obj = (JObject)jo["obj"];
                sPeriodFrom = jo_obj["GlTime"]["beginMonth"].ToString();     //起始月份 
                sYearFrom = jo_obj["GlTime"]["beginYear"].ToString();        //起始年份
                sPeriodTo = jo_obj["CurrMonth"].ToString();           //终止月份
                sYearTo = jo_obj["CurrYear"].ToString();             //终止年份
                JObject jo1 = new JObject();
                jo1["beginMonth"] = sPeriodFrom;
                jo1["beginYear"] = sYearFrom;
                jo1["endMonth"] = sPeriodTo;
                jo1["endYear"] = sYearTo;
                jo1["companyname"] = AcctName;
                // The XML file named after AcctName is created here, before any other section is
                // appended.
                CreateExportXMLFile(AcctName, jo1);
                iYearFrom = Convert.ToInt32(sYearFrom);
                iPeriodFrom = Convert.ToInt32(sPeriodFrom);
                iYearTo = Convert.ToInt32(sYearTo);
                iPeriodTo = Convert.ToInt32(sPeriodTo);

                // Periods are encoded as yyyymm; 2021 and 3 give 202103.
                iStartPeriod = iYearFrom * 100 + iPeriodFrom;
                iEndPeriod = iYearTo * 100 + iPeriodTo;
            }
            catch (Exception)
            {
                return "账套信息data";
            }
            //科目
            serviceUrl = Program.IP + "/getsubject?bookid=" + bookId + "&etype=" + iType+"&username="+curUsername;
            try
            {
                stream = wc.OpenRead(serviceUrl);
                sr = new StreamReader(stream);
                sRes = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "科目信息url";
            }
            // Backslashes left after unescaping become spaces, and the bare word None is removed
            // from the account body before parsing.
            sRes = sRes.Replace("\\", " ");
            sRes = sRes.Replace("None", "");
            int iMaxLevel = 0;
            string AcctStr = "";
            try
            {
                JArray ja = (JArray)JsonConvert.DeserializeObject(sRes);
                //添加科目信息到文件
                AppendAccountToXML(AcctName, ja, ref iMaxLevel,ref AcctStr);
                //添加科目级次信息
                AppendSubjectInfoToXML(AcctName, iMaxLevel,AcctStr);
            }
            catch (Exception)
            {
                return "科目信息data";
            }
            //辅助核算
            serviceUrl = Program.IP + "/getassistitem?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            // Reset before the request, so items from an earlier export on this instance are not
            // reused.
            dctASSISTITEMS = new Dictionary<string, string>();
            try
            {
                stream = wc.OpenRead(serviceUrl);
                sr = new StreamReader(stream);
                sRes = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "辅助核算信息url";
            }
            sRes = sRes.Replace("\\", " ");
            // Here None followed by a comma becomes null, unlike the account body, where None is
            // removed.
            sRes =  sRes.Replace("None,", "null,");
            try
            {
                // An empty body leaves dctASSISTITEMS empty, and voucher entries then get their
                // class only through dctKMFZHS.
                if (sRes.Length > 0)
                {
                    JArray ja = (JArray)JsonConvert.DeserializeObject(sRes);
                    dctASSISTITEMS = GetAssistItems(ja);
                }
            }
            catch (Exception)
            {
                return "辅助核算信息data";
            }
            // Turns 202103 into 2021-03 for the quantity request.
            string sXhStartDate = iStartPeriod.ToString().Substring(0, 4) + "-" + iStartPeriod.ToString().Substring(4);
            string sXhEndDate = iEndPeriod.ToString().Substring(0, 4) + "-" + iEndPeriod.ToString().Substring(4);
            serviceUrl = Program.IP + "/getvouchernum?bookid=" + bookId + "&sdata=" +
                sXhStartDate + "&edata=" + sXhEndDate + "&etype=" + iType + "&username=" + curUsername;
            try
            {
                stream = wc.OpenRead(serviceUrl);
                sr = new StreamReader(stream);
                sRes = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "数量单位url";
            }
            sRes = sRes.Replace("\\", " ");
            sRes = sRes.Replace("None,", "null,");
            try
            {
                if (sRes.Length > 0)
                {
                    // Program.jsonString rewrites the body before it is parsed, and the quantity
                    // rows are read from the obj array.
                    sRes = Program.jsonString(sRes);
                    jo = (JObject)JsonConvert.DeserializeObject(sRes);
                    JArray xhitems = (JArray)jo["obj"];
                    GetVoucherQuantity(xhitems);
                }
            }
            catch (Exception)
            {
                return "数量单位data";
            }
            
            /**********导出凭证*********/
            AppendCurrencyToXML(AcctName, null);//币种
            AppendVoucherHeaderToXML(AcctName);//创建凭证表头
            // Walks yyyymm values one at a time, including the end period. Reaching month 13 jumps
            // to January of the next year: after 202112, the value 202113 becomes 202201.
            for (int iPeriod = iStartPeriod; iPeriod <= iEndPeriod; iPeriod++)
            {
                int iYear = Convert.ToInt32(iPeriod.ToString().Substring(0, 4));
                int iMonth = Convert.ToInt32(iPeriod.ToString().Substring(4, 2));
                if (iMonth >= 13)
                {
                    iPeriod = (iYear + 1) * 100 + 1;
                    iYear = iYear + 1;
                    iMonth = 1;
                }
                // The request period is yyyy-MM, for example 2022-01.
                string sVoucherDateFromTo = iYear.ToString()+"-"+iPeriod.ToString().Substring(4,2);
                serviceUrl = Program.IP + "/getvoucher?bookid=" + bookId + "&period=" +
                   sVoucherDateFromTo + "&userid=" + userId + "&etype=" + iType +"&username="+curUsername;
                try
                {
                    stream = wc.OpenRead(serviceUrl);
                    sr = new StreamReader(stream);
                    sRes = Regex.Unescape(sr.ReadToEnd());
                }
                catch (Exception)
                {
                    return "凭证信息url";
                }
                sRes = sRes.Replace("\\", " ");
                sRes = sRes.Replace("None,", "null,");
                try
                {
                    // An empty body skips the month; otherwise the vouchers come from the rows
                    // array.
                    if (sRes != "")
                    {
                        sRes = Program.jsonString(sRes);
                        jo = (JObject)JsonConvert.DeserializeObject(sRes);
                        JArray ja = (JArray)jo["rows"];
                        AppendVoucherToXML(AcctName, ja);
                    }
                }
                catch (Exception)
                {
                    return "凭证信息data";
                }
            }
            
            // Fixed assets are requested as of the end period, for example 2022-03.
            string endPeriod = iEndPeriod.ToString().Substring(0, 4) + "-" + iEndPeriod.ToString().Substring(4, 2);
            serviceUrl = Program.IP + "/getfixedassets?bookid=" + bookId + "&etype=" + iType + "&iPeriod=" + endPeriod + "&username=" + curUsername;
            try
            {
                stream = wc.OpenRead(serviceUrl);
                sr = new StreamReader(stream);
                sRes = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "固定资产类别url";
            }
            try
            {
                if (sRes != "")
                {
                    jo = (JObject)JsonConvert.DeserializeObject(sRes);
                    JArray obj = (JArray)jo["obj"];
                    AppendFixedAssetTypesToXML(AcctName, obj);
                }
            }
            catch (Exception)
            {
                return "固定资产类别data";
            }
            //余额
            serviceUrl = Program.IP + "/getbalanceinit?userid=" + userId + "&etype=" + iType +"&username="+curUsername;
            try
            {
                stream = wc.OpenRead(serviceUrl);
                sr = new StreamReader(stream);
                sRes = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "余额信息url";
            }
            sRes = sRes.Replace("None,", "null,");
            try
            {
                if (sRes != "")
                {
                    // Rows are merged per account and item before writing, and the start period
                    // sets the year and period columns.
                    JArray ja = (JArray)JsonConvert.DeserializeObject(sRes);
                    Dictionary<string, Dictionary<string, string>> newBalEndBook = new Dictionary<string, Dictionary<string, string>>();
                    newBalEndBook = AppendInitBalanceToXMLCopy(ja);
                    AppendInitBalanceToXML(AcctName, newBalEndBook, iStartPeriod);
                }
            }
            catch (Exception)
            {
                return "余额信息data";
            }
            
            // Reached only when every step succeeded; callers get the text "True", not a boolean.
            return "True";
        }

        #endregion  
    }
}
