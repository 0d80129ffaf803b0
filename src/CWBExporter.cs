/*
 * Pulls one accounting book at a time from a remote service and writes it into a tab-separated XML
 * export file. Login sends the credentials, fills the caller's ListView with the books returned
 * and sets the per-user output folder. ExportOneAcct then fetches, in order, the book's start
 * date, accounts, assist items, each month's vouchers and opening balances, and hands each result
 * to an Append method. CreateExportXMLFile builds the file; every later Append method reloads it
 * from disk, adds its section under EXPDATA and saves it again, so sections appear in call order.
 * Fields carry state between steps: the account-to-assist-type map built with the accounts and the
 * assist-item map are both read while vouchers are written.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using RestSharp;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;
using System.Net;

namespace ObvaLor
{
    /// <summary>
    /// An instance keeps the logged-in user, the output folder, the working XML document and two
    /// lookup maps between Login and ExportOneAcct, so two exports on one instance would share
    /// these fields.
    /// </summary>
    public class CWBExporter : IAcctExporter
    {
        /// <summary>
        /// Set by Login. The username also names the output subfolder and is sent with every export
        /// request.
        /// </summary>
        private string curUsername;
        private string curPassword;
        string FilePath;
        /// <summary>
        /// Created by CreateExportXMLFile. Each later Append method reloads it from the file before
        /// editing, so CreateExportXMLFile must run first or those calls fail on a null document.
        /// </summary>
        private XmlDocument xmldoc;
        private XmlElement xmlelem;

        /// <summary>
        /// Returns false without touching the picture box, so no verification image is offered.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            return false;
        }

        /// <summary>
        /// Sent as the etype parameter on the login and on every export request.
        /// </summary>
        private int iType = 10;

        /// <summary>
        /// Logs in and lists the user's books. Returns "" on success and "LoginFail" when the
        /// service answers "555". Returns "LoginZWY" after showing the message of any exception
        /// from CommonLogin; exceptions from the later JSON parsing are not caught here.
        /// </summary>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            curUsername = username;
            curPassword = password;
            // Username and password are URL-escaped; the verify code and etype are appended as
            // given.
            string LoginURL = Program.IP + "/login?webdisplay=0&loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&verifycode=" + verifycode + "&etype=" +  iType.ToString(); ;

            string str = "";
            try
            {
                str = CommonUtils.CommonLogin(LoginURL);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }

            // The literal response "555" signals bad credentials. Any other response is parsed as
            // JSON holding a rows array.
            if (str == "555")
            {
                MessageBox.Show("微宝账号密码不正确");
                return "LoginFail";
            }

            //解析账套列表
            JObject jsonobj = (JObject)JsonConvert.DeserializeObject(str);
            JArray oaccts = (JArray)jsonobj["rows"];
            // The list is cleared first so repeated logins replace rows rather than add to them.
            // BeginUpdate/EndUpdate suppress repaints while rows are added.
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            // Each row holds bookId as the item text, then a 1-based row number, the cleaned book
            // name, orgId, and currentIssue with dashes removed (for example "2024-03" becomes
            // "202403").
            for (int a = 0; a < oaccts.Count; a++)
            {
                JObject oacct = (JObject)oaccts[a];
                ListViewItem lvi = new ListViewItem();
                lvi.Text = (oacct["bookId"]).ToString();
                // Newlines, dots, question marks and tabs in the book name all become spaces.
                string AcctNm = (oacct["bookName"]).ToString().Replace('\n', ' ');
                AcctNm = AcctNm.Replace('.', ' ');
                AcctNm = AcctNm.Replace('?', ' ');
                AcctNm = AcctNm.Replace('\t', ' ');
                lvi.SubItems.Add((a + 1).ToString());
                lvi.SubItems.Add(AcctNm);

                string eid = oacct["orgId"].ToString();
                lvi.SubItems.Add(eid);

                lvi.SubItems.Add(oacct["currentIssue"].ToString().Replace("-", ""));
                lvAcct.Items.Add(lvi);
            }
            lvAcct.EndUpdate();

            // Sets the output folder for this user; ExportOneAcct rebuilds the same path before
            // exporting.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";

            return "";

        }

        /// <summary>
        /// Writes the account list as ACCT records in ACCTFIELD column order. Through the ref
        /// parameters it also returns the deepest level seen and the per-level code-length
        /// increments. It rebuilds dctKMFZHS as well, so it must run after CreateExportXMLFile and
        /// before AppendVoucherToXML.
        /// </summary>
        private void AppendAccountToXML(string FileName, JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root1 = xmldoc.SelectSingleNode("EXPDATA");

            Dictionary<int, int> dctAcctLvCodLen = new Dictionary<int, int>();
            Program.AppendXMLNode(xmldoc, root1, "ACCTFIELD", "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别,是否数量金额辅助核算,是否往来核算,核算项目类别");
            XmlElement AcctRecordsElem = xmldoc.CreateElement("ACCTRECORDS");
            string Assist = "";
            // The CheckIsNewACCT result is passed to GetKMLBByKMDM for every account when that
            // account's category column is chosen.
            bool bCheckAcctCompleteness = Program.CheckIsNewACCT(oAccounts, "code");
            //获取未级次
            iMaxLevel = 0;
            AcctLvStr = "";
            // Seeds level 0 with length 0 so that level 1 also has a previous entry.
            dctAcctLvCodLen[0] = 0;
            dctKMFZHS = new Dictionary<string, string>();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAcct = (JObject)oAccounts[i];

                // After trimming, only the text before the first '/' is kept as the assist type,
                // so "Customer/Department" becomes "Customer". A '/' at position 0 leaves the
                // string whole.
                Assist = oAcct["assist"].ToString().Trim();
                int pos = Assist.IndexOf("/");
                if (pos > 0)
                {
                    Assist = Assist.Substring(0, pos);
                }
                if (Convert.ToInt32(oAcct["level"]) > iMaxLevel)
                {
                    iMaxLevel = Convert.ToInt32(oAcct["level"]);
                    dctAcctLvCodLen[iMaxLevel] = oAcct["code"].ToString().Trim().Length;
                    if (iMaxLevel == 1)
                        AcctLvStr = dctAcctLvCodLen[iMaxLevel].ToString();
                    else
                        AcctLvStr = AcctLvStr + "," + (dctAcctLvCodLen[iMaxLevel] - dctAcctLvCodLen[iMaxLevel - 1]).ToString();
                }
                // Only accounts with a non-empty assist type enter dctKMFZHS. AppendVoucherToXML
                // uses membership here to decide whether to look up a voucher line's assist item.
                if (Assist != "")
                    dctKMFZHS[oAcct["code"].ToString()] = Assist;
                string openingBalance = "";
                // A missing subjectAmount makes the indexer return null, and the ToString call
                // then throws. That is caught and leaves the sixth field empty, and an empty value
                // also writes False in the eighth field.
                try
                {
                    openingBalance = oAcct["subjectAmount"].ToString();
                }
                catch (Exception)
                {
                    openingBalance = "";
                }
                // Direction "借" maps to D and any other value maps to C.
                Program.AppendXMLNode(xmldoc, AcctRecordsElem, "ACCT",
                                        oAcct["code"].ToString() + "\t" +
                                        oAcct["level"].ToString() + "\t" +
                                        Program.TrimTabKey(oAcct["name"].ToString()) + "\t" +
                                        Program.GetKMLBByKMDM(oAcct["code"].ToString(), oAcct["name"].ToString(), bCheckAcctCompleteness) + "\t" +
                                        (oAcct["direction"].ToString() == "借" ? "D" : "C") + "\t" +
                                        openingBalance + "\t" +
                                        "RMB\t" +
                                        (openingBalance != "" ? "True" : "False") + "\t" +
                                        "False\t" + Assist + "\t");
            }
            root1.AppendChild(AcctRecordsElem);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Adds ACCTLEVEL, the deepest account level, and ACCTACL, the comma-separated code-length
        /// increments from AppendAccountToXML such as "4,2,2".
        /// </summary>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root1 = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root1, @"ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, root1, @"ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Starts a fresh document, replacing whatever xmldoc held. It writes the header fields and
        /// twelve period entries, then saves, overwriting any existing file of the same name.
        /// oBaseInfo must hold startdate as a date string and currentdate shaped as yyyyMM; a bad
        /// value throws to ExportOneAcct, which returns its book-info label.
        /// </summary>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            // 并在开始节点下创建输出XML的舆文
            xmldoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);

            XmlNode root1 = xmldoc.SelectSingleNode("EXPDATA");
            // The book name fills both AISNAME and COMANYNAME.
            Program.AppendXMLNode(xmldoc, root1, @"AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, root1, @"COMANYNAME", FileName);
            // STARTDATE is trimmed and has its dashes dropped, so "2023-03-01" becomes "20230301".
            Program.AppendXMLNode(xmldoc, root1, @"STARTDATE", oBaseInfo["startdate"].ToString().Trim().Replace("-", ""));//账套启用日期

            int iY1 = Convert.ToDateTime(oBaseInfo["startdate"].ToString()).Year;
            int iM1 = Convert.ToDateTime(oBaseInfo["startdate"].ToString()).Month;
            Program.AppendXMLNode(xmldoc, root1, @"STARTPERIOD", iM1.ToString());//账套启用日期
            // currentdate is read by position: "202402" gives year 2024 from the first four
            // characters and period 2 from the rest.
            int iY = Convert.ToInt32(oBaseInfo["currentdate"].ToString().Trim().Substring(0, 4));
            Program.AppendXMLNode(xmldoc, root1, @"CURRYEAR", iY.ToString());//当前的年份
            int iM = Convert.ToInt32(oBaseInfo["currentdate"].ToString().Trim().Substring(4));
            Program.AppendXMLNode(xmldoc, root1, @"CURRPERIOD", iM.ToString());//当前会计期间

            Program.AppendXMLNode(xmldoc, root1, @"VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, root1, @"SOFTNAME", "微宝");
            Program.AppendXMLNode(xmldoc, root1, @"SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, root1, @"ISNEW", "1");
            Program.AppendXMLNode(xmldoc, root1, @"PERIODBYMONTH", "1");
            Program.AppendXMLNode(xmldoc, root1, @"CLOSED", "1");
            // These account codes are fixed values, written whatever accounts the book itself has.
            Program.AppendXMLNode(xmldoc, root1, @"CASHACCT", "1001");
            Program.AppendXMLNode(xmldoc, root1, @"BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, root1, @"ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, root1, @"DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, root1, @"EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, root1, @"EARNDIVACCT", "3104");
            string sDBType = @"XQY.Normal";
            Program.AppendXMLNode(xmldoc, root1, @"DBTYPE", sDBType);
            Program.AppendXMLNode(xmldoc, root1, @"PERIODCOUNT", "12");
            // Gregorian leap-year rule applied to the start year: 2000 and 2024 are leap years,
            // 1900 is not.
            bool yearIsLeap = (iY1 % 400 == 0) || (iY1 % 4 == 0 && iY1 % 100 != 0);
            // Each PERIODn value is "n,first-day,last-day", with the days written as yyyyMMdd in
            // the start year. For 2024, month 4 gives "4,20240401,20240430" and month 2 gives
            // "2,20240201,20240229". All twelve periods use the start year, even when the current
            // year differs.
            for (int iMon = 1; iMon <= 12; iMon++)
            {
                switch (iMon)
                {
                    case 1:
                    case 3:
                    case 5:
                    case 7:
                    case 8:
                    case 10:
                    case 12:
                        Program.AppendXMLNode(xmldoc, root1, @"PERIOD" + iMon.ToString(), iMon.ToString() + "," + iY1.ToString() + (iMon > 9 ? iMon.ToString() : "0" + iMon.ToString()) + "01," + iY1.ToString() + (iMon > 9 ? iMon.ToString() : "0" + iMon.ToString()) + "31"); break;
                    case 2:
                        if (yearIsLeap)
                            Program.AppendXMLNode(xmldoc, root1, @"PERIOD2", "2," + iY1.ToString() + "0201," + iY1.ToString() + "0229");
                        else
                            Program.AppendXMLNode(xmldoc, root1, @"PERIOD2", "2," + iY1.ToString() + "0201," + iY1.ToString() + "0228"); break;
                    default:
                        Program.AppendXMLNode(xmldoc, root1, @"PERIOD" + iMon.ToString(), iMon.ToString() + "," + iY1.ToString() + (iMon > 9 ? iMon.ToString() : "0" + iMon.ToString()) + "01," + iY1.ToString() + (iMon > 9 ? iMon.ToString() : "0" + iMon.ToString()) + "30"); break;
                }
            }

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Looks up an assist item by id in a map whose values are "class\tcode\tname" and returns
        /// its code and name through the ref parameters. On a miss it returns false and leaves them
        /// unchanged. GetAssistItems always writes two tabs, so indexes 1 and 2 exist even when
        /// code or name was missing; they simply come back empty.
        /// </summary>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode, ref string sItemName)
        {
            string strTmp;
            if (dctItems.TryGetValue(sID, out strTmp))
            {
                strTmp = dctItems[sID];
                string[] sArray = Regex.Split(strTmp, "\t", RegexOptions.IgnoreCase);
                sItemCode = sArray[1];
                sItemName = sArray[2];
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Maps each item's id to "ItemClass\tcode\tname". A missing ItemClass, code or name
        /// becomes an empty segment through ?., while a missing id throws. When an id repeats, the
        /// last item wins.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dctMyItems = new Dictionary<string, string>();
            for (int a = 0; a < jA.Count; a++)
            {
                JObject jAssist = (JObject)jA[a];
                dctMyItems[jAssist["id"].ToString()] = jAssist["ItemClass"]?.ToString() + "\t" + jAssist["code"]?.ToString() + "\t" + jAssist["name"]?.ToString();
            }
            return dctMyItems;
        }

        //凭证处理--------------------------
        private void AppendVoucherHeaderToXML(string FileName)
        {
            // Adds the voucher column header and an empty VOUCHERRECORDS element.
            // AppendVoucherToXML finds that element by XPath, so this must run before any vouchers
            // are appended.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root1 = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root1, @"VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称");
            XmlElement VchRecordsElem = xmldoc.CreateElement("VOUCHERRECORDS");
            root1.AppendChild(VchRecordsElem);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Account code to assist type, rebuilt on each call to AppendAccountToXML.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS;
        /// <summary>
        /// Assist item id to "class\tcode\tname", rebuilt by ExportOneAcct before vouchers are
        /// fetched. It stays empty when the service returns an empty response.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS;

        /// <summary>
        /// Writes a single currency record: RMB marked as the base currency, with "*" in the
        /// conversion field.
        /// </summary>
        private void AppendCurrencyToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root1 = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root1, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
            XmlElement CurRecordsElem = xmldoc.CreateElement("CURRECORDS");
            Program.AppendXMLNode(xmldoc, CurRecordsElem, "CUR", @"RMB" + "\t" + "人民币" + "\t" + "1" + "\t" + "*" + "\t");
            root1.AppendChild(CurRecordsElem);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Appends one VOUCHER record per entry line under VOUCHERRECORDS. Each element of
        /// oAccounts is one voucher, holding a voucher object with gdate and month, plus a list of
        /// entry lines that each carry bizSubject and bizVoucher. The method is called once per
        /// month, so records from every month build up in the same element.
        /// </summary>
        private void AppendVoucherToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root1 = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject jChapter = (JObject)oAccounts[i];
                JObject voucher = (JObject)jChapter["voucher"];
                JArray voucherList = (JArray)jChapter["list"];
                JArray assistVoucherList = (JArray)jChapter["assistList"];

                // The entry number written is j+1, so numbering restarts at 1 for each voucher.
                for (int j = 0; j < voucherList.Count; j++)
                {
                    string AssiPar = "";
                    string itemcodetmp = "";
                    string itemnametmp = "";
                    string itemcodetmp2 = "";
                    string itempar = "";
                    JObject obj = (JObject)voucherList[j];
                    JObject bizSubject = (JObject)obj["bizSubject"];
                    JObject bizVoucher = (JObject)obj["bizVoucher"];

                    // The account code is the codeName text before the first space, then before
                    // the first underscore, so "1122_01 Receivables" gives "1122".
                    string[] str = Regex.Split(bizSubject["codeName"].ToString().Trim(), " ", RegexOptions.IgnoreCase);
                    string code = str[0];
                    str = Regex.Split(code.Trim(), "_", RegexOptions.IgnoreCase);
                    code = str[0];

                    // The whole assists value serves as the id for the assist-item lookup.
                    if (obj.Property("assists") != null && obj["assists"].ToString() != "")
                    {
                        itempar = obj["assists"].ToString();
                    }

                    // The lookup runs only for accounts that carry an assist type. On a miss,
                    // TryGetValue sets AssiPar to null, and null concatenates as empty text in the
                    // record.
                    if (dctKMFZHS.TryGetValue(code, out AssiPar) == true)
                    {
                        GetAssisItemFromID(itempar, ref dctASSISTITEMS, ref itemcodetmp, ref itemnametmp);
                    }
                    // With no assists value, the type, code and name fields are all empty. With
                    // assists present and a typed account whose id isn't found or has an empty
                    // code or name, the code becomes "00" with a placeholder name. With assists
                    // present but an untyped account, AssiPar stays null and all three fields come
                    // out empty.
                    if (itempar != "")
                    {
                        if ((AssiPar != null) && (itemcodetmp == "") || ((AssiPar != null) && (itemnametmp == "")))
                        {
                            itemcodetmp = "00";//末级的核算项目如果找不到代码名称，设置为空
                            itemnametmp = "空（请修改）";
                        }
                    }
                    else
                        AssiPar = "";


                    // gdate becomes the yyyy-MM-dd voucher date. The month field, not gdate,
                    // supplies the period number.
                    DateTime dt = Convert.ToDateTime(voucher["gdate"].ToString());
                    string dt3 = string.Format("{0:yyyy-MM-dd}", dt);
                    int dt1 = Convert.ToInt32(voucher["month"].ToString());
                    string curant = "RMB";
                    string currant_val = "1";
                    decimal var;
                    var = 0;
                    // An empty debtor or lender counts as 0, and the sum fills the
                    // original-currency amount column. For example, debtor 100 with an empty
                    // lender gives 100.
                    decimal convar = Convert.ToDecimal(obj["debtor"].ToString() == "" ? "0" : obj["debtor"]) + Convert.ToDecimal(obj["lender"].ToString() == "" ? "0" : obj["lender"]);
                    decimal quantity;
                    decimal unitprice;
                    quantity = 0;
                    unitprice = 0;
                    // A missing or empty quantity or unitPrice is written as 0.
                    if (obj.Property("quantity") == null || obj.Property("quantity").ToString() == "" || obj["quantity"].ToString() == "")
                        quantity = 0;
                    else
                        quantity = Convert.ToDecimal(obj["quantity"].ToString());
                    if (obj.Property("unitPrice") == null || obj.Property("unitPrice").ToString() == "" || obj["unitPrice"].ToString() == "")
                        unitprice = 0;
                    else
                        unitprice = Convert.ToDecimal(obj["unitPrice"].ToString());
                    string vchdesc = Program.TrimTabKey(obj["summary"].ToString());
                    if (curant.ToString() == "RMB")
                        var = convar;
                    // A summary that is blank after trimming is replaced with a placeholder, so
                    // the summary field is never empty.
                    if (vchdesc.Trim().Length < 1)
                        vchdesc = "空";
                    string adjunctNum = "";
                    // A missing or empty attachment count becomes "0". A missing operator, auditor
                    // or cashier becomes empty text; these three fill the preparer, auditor and
                    // poster columns.
                    if (bizVoucher.Property("adjunct") == null || bizVoucher.Property("adjunct").ToString() == "" || bizVoucher["adjunct"].ToString() == "")
                        adjunctNum = "0";
                    else
                        adjunctNum = bizVoucher["adjunct"].ToString();
                    string vchoperator;
                    if (bizVoucher.Property("operator") == null || bizVoucher.Property("operator").ToString() == "" || bizVoucher["operator"].ToString() == "")
                        vchoperator = "";
                    else
                        vchoperator = bizVoucher["operator"].ToString();
                    string vchaudit;
                    if (bizVoucher.Property("auditor") == null || bizVoucher.Property("auditor").ToString() == "" || bizVoucher["auditor"].ToString() == "")
                        vchaudit = "";
                    else
                        vchaudit = bizVoucher["auditor"].ToString();
                    string vchcashier;
                    if (bizVoucher.Property("cashier") == null || bizVoucher.Property("cashier").ToString() == "" || bizVoucher["cashier"].ToString() == "")
                        vchcashier = "";
                    else
                        vchcashier = bizVoucher["cashier"].ToString();
                    // title fills the voucher-word column and vchNo the voucher number. A missing
                    // one throws, which ExportOneAcct reports as a voucher-data error.
                    string bookNO = bizVoucher["title"].ToString();
                    string vchNO = bizVoucher["vchNo"].ToString();
                    string var_deb = "0";
                    string var_len = "0";
                    // These two conversions treat an empty string as 0 the way the line above
                    // does.
                    decimal convar_debtor = Convert.ToDecimal(obj["debtor"].ToString() == "" ? "0" : obj["debtor"].ToString());
                    decimal convar_lender = Convert.ToDecimal(obj["lender"].ToString() == "" ? "0" : obj["lender"].ToString());
                    // The debit and credit columns stay "0" unless their amount is non-zero, so a
                    // debit of 100 writes "100" as debit and "0" as credit.
                    if (!convar_debtor.Equals(decimal.Zero))
                        var_deb = convar_debtor.ToString();
                    if (!convar_lender.Equals(decimal.Zero))
                        var_len = convar_lender.ToString();
                    // Fields follow VOUCHERFIELD order. The currency is always RMB at rate 1, the
                    // posted flag is always False, and the settlement method and number are empty.
                    Program.AppendXMLNode(xmldoc, root1, @"VOUCHER", dt1.ToString() + "\t" + dt3 + "\t" +
                                        bookNO + "\t" + vchNO + "\t" + vchdesc + "\t" + code + "\t" + curant + "\t" + currant_val + "\t" + convar.ToString() + "\t" +
                                        (var_deb == "" ? "0" : var_deb + "\t") + (var_len == "" ? "0" : var_len) + "\t" +
                                        quantity.ToString() + "\t" + unitprice.ToString() + "\t" +
                                        vchoperator + "\t" + vchaudit + "\t" + vchcashier + "\t" + adjunctNum + "\t" +
                                        "False" + "\t" + "" + "\t" + "" + "\t" + (j + 1).ToString() + "\t" + AssiPar + "\t" + itemcodetmp + "\t" + itemnametmp + "\t");
                }
            }

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes two BAL records per account that differ only in the currency column: RMB in the
        /// first, "*" in the second. Every record carries the book's start year and month. The
        /// current-period quantity columns and all closing columns are 0, and the opening balance
        /// goes to the debit or credit opening columns according to direction.
        /// </summary>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root1 = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, root1, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称");
            // StartPeriod is yyyyMM, so 202303 gives y 2023 and m 3.
            int y = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int m = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));

            XmlElement BalRecordsElem = xmldoc.CreateElement("BALRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                //科目
                JObject oAccount = (JObject)oAccounts[i];
                // For a debit account, balance is written as-is to the debit opening columns. Any
                // other direction negates it into the credit opening columns, so -500 becomes 500.
                // amountY goes to the matching opening quantity column.
                bool bIs_Debit_Balance = (oAccount["direction"].ToString() == "借");// 账户余额方向

                string Currency = "RMB";
                string AcctCode = oAccount["code"].ToString();
                string assistpar = "";
                string itemcode = "";
                string itemname = "";
                // totalDebtor and totalLender fill both the original and base-currency
                // current-period columns. A missing token concatenates as empty text.
                Program.AppendXMLNode(xmldoc, BalRecordsElem, @"BAL",
                 y.ToString() + "\t" + m.ToString() + "\t" + AcctCode + "\t" + Currency + "\t" + oAccount["totalDebtor"] + "\t" +
                 oAccount["totalDebtor"] + "\t" + "0" + "\t" + oAccount["totalLender"] + "\t" +
                 oAccount["totalLender"] + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" +
                 (bIs_Debit_Balance ? oAccount["balance"].ToString() : "0") + "\t" + (bIs_Debit_Balance ? oAccount["balance"].ToString() : "0") + "\t" +
                 (bIs_Debit_Balance ? oAccount["amountY"].ToString() : "0") + "\t" +
                 (!bIs_Debit_Balance ? (Convert.ToDecimal(oAccount["balance"]) * (-1)).ToString() : "0") + "\t" +
                 (!bIs_Debit_Balance ? (Convert.ToDecimal(oAccount["balance"]) * (-1)).ToString() : "0") + "\t" +
                 (!bIs_Debit_Balance ? oAccount["amountY"].ToString() : "0") + "\t" + assistpar + "\t" + itemname + "\t" + itemcode + "\t");
                Program.AppendXMLNode(xmldoc, BalRecordsElem, @"BAL",
                 y.ToString() + "\t" + m.ToString() + "\t" + AcctCode + "\t" + "*" + "\t" + oAccount["totalDebtor"] + "\t" +
                 oAccount["totalDebtor"] + "\t" + "0" + "\t" + oAccount["totalLender"] + "\t" +
                 oAccount["totalLender"] + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" +
                 (bIs_Debit_Balance ? oAccount["balance"].ToString() : "0") + "\t" + (bIs_Debit_Balance ? oAccount["balance"].ToString() : "0") + "\t" +
                 (bIs_Debit_Balance ? oAccount["amountY"].ToString() : "0") + "\t" +
                 (!bIs_Debit_Balance ? (Convert.ToDecimal(oAccount["balance"]) * (-1)).ToString() : "0") + "\t" +
                 (!bIs_Debit_Balance ? (Convert.ToDecimal(oAccount["balance"]) * (-1)).ToString() : "0") + "\t" +
                 (!bIs_Debit_Balance ? oAccount["amountY"].ToString() : "0") + "\t" + assistpar + "\t" + itemname + "\t" + itemcode + "\t");
            }
            root1.AppendChild(BalRecordsElem);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Exports one book to FilePath\AcctName.xml and returns "True". Otherwise it stops at the
        /// first failing stage and returns that stage's label, covering URL fetch or data parsing
        /// for book info, accounts, assist items, vouchers and balances. userId is sent as orgid.
        /// extInfo must be the last period as yyyyMM; it bounds the voucher loop and sets CURRYEAR
        /// and CURRPERIOD.
        /// </summary>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            // One WebClient serves every request, and each call passes a full URL.
            WebClient webClient = new WebClient();
            Stream stream = null;
            StreamReader reader = null;
            string str = "";
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";

            string GetAcctInfoURL;
            GetAcctInfoURL = Program.IP + "/getacct?bookid=" + bookId + "&orgid=" + userId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            webClient.BaseAddress = GetAcctInfoURL;
            webClient.Encoding = Encoding.UTF8;
            webClient.Headers.Add(@"Connect_Type", @"application/x-www-form-urlencoded");
            try
            {
                stream = webClient.OpenRead(GetAcctInfoURL);
                reader = new StreamReader(stream);
                str = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "账套信息url";
            }

            int i = 0;
            int j = 0;
            string sday = string.Empty;
            int y = 0;
            int m = 0;
            int startperiod = 0;
            int endperiod = 0;
            try
            {
                // The start date is cut from the page text between "var createTime =" and the next
                // ";\r\n\tvar codes =". Example: " '2023-03-01 00:00:00'" loses its quotes and is
                // cut before " 00", leaving " 2023-03-01". A missing marker, or a time not
                // starting with 00, makes Substring throw and returns the book-info label.
                i = str.IndexOf("var createTime =");
                j = str.IndexOf(";\r\n\tvar codes =");
                sday = str.Substring(i + 16, j - i - 16);
                sday = sday.Replace("\\", " ");
                sday = sday.Replace("'", "");
                i = sday.IndexOf(" 00");
                sday = sday.Substring(0, i);
                JObject jsonBaseInfo = new JObject();
                jsonBaseInfo["startdate"] = sday;
                jsonBaseInfo["currentdate"] = extInfo;
                jsonBaseInfo["companyname"] = AcctName;
                // The XML file is created and saved here, before any further request, so a later
                // failure leaves a partly written file on disk.
                CreateExportXMLFile(AcctName, jsonBaseInfo);
                y = Convert.ToDateTime(sday).Year;
                m = Convert.ToDateTime(sday).Month;
                // startperiod is the start date as yyyyMM, so March 2023 gives 202303.
                startperiod = y * 100 + m;
                endperiod = Convert.ToInt32(extInfo);
            }
            catch (Exception ex)
            {
                return "账套信息url";
            }
            //科目
            string AcctURL = Program.IP + "/getsubject?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername; ;
            try
            {
                stream = webClient.OpenRead(AcctURL);
                reader = new StreamReader(stream);
                str = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "科目信息url";
            }
            // Backslashes left after unescaping become spaces, and every "None" substring is
            // removed before JSON parsing.
            str = str.Replace("\\", " ");
            str = str.Replace("None", "");

            int iMaxLevel = 0;
            string AcctLvStr = "";
            try
            {
                JArray jsonobj = (JArray)JsonConvert.DeserializeObject(str);
                // Accounts must be written before vouchers, because this call fills dctKMFZHS.
                AppendAccountToXML(AcctName, jsonobj, ref iMaxLevel, ref AcctLvStr);
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);
            }
            catch (Exception ex)
            {
                return "科目信息data";
            }

            //获取辅助核算项
            string ASSISTITEMSURL = Program.IP + "/getassistitem?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername; ;
            dctASSISTITEMS = new Dictionary<string, string>();
            try
            {
                stream = webClient.OpenRead(ASSISTITEMSURL);
                reader = new StreamReader(stream);
                str = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "辅助核算信息url";
            }
            str = str.Replace("\\", " ");
            // "None," becomes "null," so those values parse as JSON null.
            str = str.Replace("None,", "null,");
            try
            {
                // An empty response leaves the assist map empty, so every assist lookup then
                // misses.
                if (str.Length > 0)
                {
                    JArray jsonobj = (JArray)JsonConvert.DeserializeObject(str);
                    dctASSISTITEMS = GetAssistItems(jsonobj);
                }
            }
            catch (Exception ex)
            {
                return "辅助核算信息data";
            }

            AppendCurrencyToXML(AcctName, null);
            AppendVoucherHeaderToXML(AcctName);
            // Walks periods as yyyyMM integers from startperiod to endperiod. When k passes month
            // 12, for example 202313, it is reset to January of the next year (202401) before use,
            // and the loop's k++ continues from there. month is sent as "yyyy-MM", for example
            // "2024-01".
            for (int k = startperiod; k <= endperiod; k++)
            {
                int yy1 = Convert.ToInt32(k.ToString().Substring(0, 4));
                int mm1 = Convert.ToInt32(k.ToString().Substring(4, 2));
                if (mm1 >= 13) { k = (yy1 + 1) * 100 + 1; yy1 += 1; mm1 = 1; }
                string month = yy1.ToString() + "-" + k.ToString().Substring(4, 2);
                string VoucherURL = Program.IP + "/getvoucher?bookid=" + bookId + "&period=" + month + "&etype=" + iType.ToString() + "&username=" + curUsername;
                try
                {
                    stream = webClient.OpenRead(VoucherURL);
                    reader = new StreamReader(stream);
                    str = Regex.Unescape(reader.ReadToEnd());
                }
                catch (Exception ex)
                {
                    return "凭证信息url";
                }
                str = str.Replace("\\", " ");
                str = str.Replace("None,", "null,");
                try
                {
                    // Program.jsonString runs on the text before parsing. A parse or write failure
                    // returns the voucher-data label, leaving earlier months already saved in the
                    // file.
                    str = Program.jsonString(str);
                    JArray jsonobj = (JArray)JsonConvert.DeserializeObject(str);
                    AppendVoucherToXML(AcctName, jsonobj);
                }
                catch (Exception ex)
                {
                    return "凭证信息data";
                }
            }
            //期初余额
            string BalanceURL = Program.IP + "/getbalanceinit?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername; ;
            try
            {
                stream = webClient.OpenRead(BalanceURL);
                reader = new StreamReader(stream);
                str = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "余额信息url";
            }

            // Only "None," is replaced here; backslashes are not turned into spaces as they are
            // for the other responses.
            str = str.Replace("None,", "null,");
            try
            {
                JArray jsonobj = (JArray)JsonConvert.DeserializeObject(str);
                // startperiod stamps every balance record with the book's start month.
                AppendInitBalanceToXML(AcctName, jsonobj, startperiod);
               
            }
            catch (Exception ex)
            {
                return "余额信息data";
            }
      
            // Reached only when every stage has written its section to the file.
            return "True";

        }
    }
}
