/*
 * Logs in to a remote conversion service, lists the returned account books in a ListView, and
 * exports one book into a tab-delimited XML file under the configured file path. ExportOneAcct
 * drives the export. It calls the service endpoints in a fixed order and hands each parsed JSON
 * response to a private Append method. Each Append method reloads the XML file from disk, adds one
 * section and saves it again. CreateExportXMLFile must run first because every later step loads
 * the file it writes, and Login must run before ExportOneAcct because it sets the credentials and
 * the output folder. The map from account to assist category, built while accounts are written,
 * and the map of assist items are shared fields that the voucher and opening-balance steps read.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace ObvaLor
{
    public class CNMYDZExporter : IAcctExporter
    {
        /// <summary>
        /// Credentials kept from Login; ExportOneAcct sends both to the basic-info endpoint and the
        /// username to the later endpoints.
        /// </summary>
        private string curUsername;
        private string curPassword;
        /// <summary>
        /// Interface type sent as the etype query parameter on each request.
        /// </summary>
        private int iType = 108;
        /// <summary>
        /// Output folder, set by Login to the configured file path plus the username; each XML path
        /// is this folder plus the account name plus .xml.
        /// </summary>
        private string FilePath;
        /// <summary>
        /// Shared document: created by CreateExportXMLFile, then reloaded from disk and saved again
        /// by each Append method.
        /// </summary>
        private XmlDocument xmldoc;
        private XmlElement xmlelem;
        /// <summary>
        /// Accounting standard flag: 1 by default, set to 3 by CreateExportXMLFile when the basic
        /// info reports accounting "3"; AppendAccountToXML reads it to pick the account-category
        /// lookup.
        /// </summary>
        private int KJType = 1;
        /// <summary>
        /// Account code to assist-item category, filled by AppendAccountToXML for accounts with a
        /// non-empty ASN; voucher and opening-balance rows use it to decide whether to fill the
        /// assist-item columns.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS;
        /// <summary>
        /// Assist-item id to "category\tcode\tname", rebuilt for each export before vouchers are
        /// written.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS;
        /// <summary>
        /// Names already listed; because it is a field, names from earlier Login calls on this
        /// instance also count as duplicates.
        /// </summary>
        private Dictionary<string, string> companyNAME = new Dictionary<string, string>();
        /// <summary>
        /// No verification picture is used for this login, so the caller gets false and the picture
        /// box is not touched.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            return false;
        }

        /// <summary>
        /// Sends the credentials to the login endpoint and fills lvAcct with one row per returned
        /// book. Returns "LoginZWY" when the request throws, "LoginFail" when the service answers
        /// "555", and an empty string on success, after FilePath has been set.
        /// </summary>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            this.curUsername = username;
            this.curPassword = password;
            // Username and password are URL-escaped; the verification code is appended as given.
            string Url = Program.IP + "/login?webdisplay=0&loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&verifycode=" + verifycode + "&etype=" + this.iType;
            string sResponse = "";
            try
            {
                sResponse = CommonUtils.CommonLogin(Url);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
                return "LoginZWY";
            }
            if (sResponse == "555")
            {
                MessageBox.Show("柠檬云代账版账号密码不正确");
                return "LoginFail";
            }

            // The book list is expected under Data.Items; a response of another shape throws here,
            // outside the try block, and the exception reaches the caller.
            JObject jp = (JObject)JsonConvert.DeserializeObject(sResponse);
            JArray v_jarr = (JArray)jp["Data"]["Items"];
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();

            string tmps = "";
            for (int i = 0; i < v_jarr.Count; i++)
            {
                JObject v_jObject = (JObject)v_jarr[i];
                ListViewItem item = new ListViewItem();

                string sAccAsId = v_jObject["AccAsId"].ToString();
                string iCashierEnabled = v_jObject["CashierEnabled"].ToString();
                // Books whose AccAsId is "0" or empty are left out, but the loop index still
                // advances, so the numbers in the second column can have gaps.
                if (v_jObject["AccAsId"].ToString() == "0" || v_jObject["AccAsId"].ToString() == "") continue;
                string sAccName = v_jObject["AccAsName"].ToString();
                // A duplicate name gets the loop index appended: two books named "A" at positions
                // 0 and 2 are listed as "A" and "A2".
                if (companyNAME.TryGetValue(sAccName, out tmps))
                {
                    sAccName = sAccName + i.ToString();
                }
                companyNAME[sAccName] = sAccName;
                // Row layout read back by the caller: the text is AppAsId, followed by the row
                // number, display name, AccAsId, and the start and current periods joined by a tab
                // with 年 and 期 removed.
                item.Text = v_jObject["AppAsId"].ToString();
                item.SubItems.Add((i + 1).ToString());
                item.SubItems.Add(sAccName);
                string currentBookId = v_jObject["AccAsId"].ToString();
                item.SubItems.Add(currentBookId);
                string strstartperiod = v_jObject["StrAsStartDate"].ToString().Replace("年", "").Replace("期", "");
                string strnowperiod = v_jObject["StrCurrentAccDate"].ToString().Replace("年", "").Replace("期", "");
                item.SubItems.Add(strstartperiod + "\t" + strnowperiod);
                lvAcct.Items.Add(item);
            }
            lvAcct.EndUpdate();
            // Output folder for ExportOneAcct; the trailing backslash lets file names be appended
            // directly.
            this.FilePath = MainConfig.FILE_PATH + "\\" + this.curUsername + "\\";
            return "";
        }

        /// <summary>
        /// Starts a new XML file for the book, replacing any earlier one, and writes the header
        /// elements. iStartPeriod and iCurrentPeriod are yyyymm integers: the first four digits are
        /// the year and the next two the month.
        /// </summary>
        private void CreateExportXMLFile(string FileName, string accounting, int iStartPeriod, int iCurrentPeriod)
        {
            xmldoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, root, "COMANYNAME", FileName);
            // For iStartPeriod 202303 this writes STARTDATE 20230301 and STARTPERIOD 3.
            Program.AppendXMLNode(xmldoc, root, "STARTDATE", iStartPeriod.ToString() + "01");
            int iStartYear = Convert.ToInt32(iStartPeriod.ToString().Substring(0, 4));
            int iStartMonth = Convert.ToInt32(iStartPeriod.ToString().Substring(4, 2));
            Program.AppendXMLNode(xmldoc, root, "STARTPERIOD", iStartMonth.ToString());
            int iCurrentYear = Convert.ToInt32(iCurrentPeriod.ToString().Substring(0, 4));
            Program.AppendXMLNode(xmldoc, root, "CURRYEAR", iCurrentYear.ToString()); //当前期间年份
            int iCurrentMonth = Convert.ToInt32(iCurrentPeriod.ToString().Substring(4, 2));
            Program.AppendXMLNode(xmldoc, root, "CURRPERIOD", iCurrentMonth.ToString());//当前会计期间
            Program.AppendXMLNode(xmldoc, root, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, root, "SOFTNAME", "柠檬云");
            Program.AppendXMLNode(xmldoc, root, "SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, root, "ISNEW", "1");
            Program.AppendXMLNode(xmldoc, root, "PERIODBYMONTH", "1");
            Program.AppendXMLNode(xmldoc, root, "CLOSED", "1");
            // Fixed control-account codes written for every book.
            Program.AppendXMLNode(xmldoc, root, "CASHACCT", "1001");
            Program.AppendXMLNode(xmldoc, root, "BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, root, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, root, "DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, root, "EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, root, "EARNDIVACCT", "3104");
            // Any accounting value other than "3" keeps the default type and leaves KJType
            // unchanged.
            string accType = "XQY.Normal";
            if (accounting == "3")
            {
                accType = "MF.Normal";//小企业会计准则
                this.KJType = 3;//小企业会计准则
            }
            Program.AppendXMLNode(xmldoc, root, "DBTYPE", accType);
            Program.AppendXMLNode(xmldoc, root, "PERIODCOUNT", "12");
            // Gregorian leap-year test; && binds tighter than ||, so it reads as divisible by 400,
            // or divisible by 4 and not by 100.
            bool isRun = ((iStartYear % 400 == 0) || (iStartYear % 4 == 0) && (iStartYear % 100 != 0));
            // Twelve calendar-month periods, all dated in the start year. For 2023, PERIOD4 is
            // "4,20230401,20230430" and PERIOD2 ends on 0228; for 2024, PERIOD2 ends on 0229.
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
                        Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(), i.ToString() + "," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "31");
                        break;
                    case 2:
                        if (isRun)
                            Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + iStartYear.ToString() + "0201," + iStartYear.ToString() + "0229");
                        else
                            Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + iStartYear.ToString() + "0201," + iStartYear.ToString() + "0228");
                        break;
                    default:
                        Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(), i.ToString() + "," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "30");
                        break;
                }

            }
            // Later Append methods load this path, so it must exist before any of them run.
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes one ACCT record per account and reports, through the ref parameters, the deepest
        /// level and the per-level code lengths for AppendSubjectInfoToXML. It also rebuilds
        /// dctKMFZHS, which the voucher and balance steps read later.
        /// </summary>
        private void AppendAccountToXML(string FileName, JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Dictionary<int, int> dctAcctLen = new Dictionary<int, int>();
            Program.AppendXMLNode(xmldoc, root, "ACCTFIELD", "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别,是否数量金额辅助核算,是否往来核算,核算项目类别");
            XmlElement records = xmldoc.CreateElement("ACCTRECORDS");
            string ASUB_CODE = "";
            bool bCheckNewAcct = Program.CheckIsNewACCT(oAccounts, "Co");
            iMaxLevel = 0;
            AcctLvStr = "";
            dctAcctLen[0] = 0;
            dctKMFZHS = new Dictionary<string, string>();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject v_jObject_I = (JObject)oAccounts[i];
                ASUB_CODE = v_jObject_I["ASN"].ToString().Trim();
                // Each new deepest level records the code length of the first account at that
                // level and appends the digits it adds. Codes 1001, 100101 and 10010101 arriving
                // in that order give "4,2,2". If levels jump, say from 1 to 3, the length for
                // level 2 is missing and the lookup throws KeyNotFoundException, which ends the
                // export with the subject-data label.
                if (Convert.ToInt32(v_jObject_I["AL"]) > iMaxLevel)
                {
                    iMaxLevel = Convert.ToInt32(v_jObject_I["AL"]);
                    dctAcctLen[iMaxLevel] = v_jObject_I["Co"].ToString().Trim().Length;
                    if (iMaxLevel == 1)
                        AcctLvStr = dctAcctLen[iMaxLevel].ToString();
                    else
                        AcctLvStr = AcctLvStr + "," + (dctAcctLen[iMaxLevel] - dctAcctLen[iMaxLevel - 1]).ToString();
                }
                // Only accounts with a non-empty ASN get an entry, keyed by the untrimmed code.
                if (ASUB_CODE != "") dctKMFZHS[v_jObject_I["Co"].ToString()] = ASUB_CODE;
                string sUnit = "";
                // A missing MU field makes ToString throw on null; the catch turns that into an
                // empty unit.
                try
                {
                    sUnit = v_jObject_I["MU"].ToString();
                }
                catch (Exception)
                {
                    sUnit = "";
                }
                // Ten tab-separated fields in ACCTFIELD order plus a trailing tab. Direction "1"
                // becomes D and anything else C. The quantity flag is True exactly when a unit was
                // found. The category comes from GetMFByKMDM when KJType is 3, otherwise from
                // GetKMLBByKMDM.
                Program.AppendXMLNode(xmldoc, records, "ACCT", v_jObject_I["Co"].ToString() + "\t"
                    + v_jObject_I["AL"].ToString() + "\t"
                    + Program.TrimTabKey(v_jObject_I["AN"].ToString()) + "\t"
                    + (this.KJType == 3 ? Program.GetMFByKMDM(v_jObject_I["Co"].ToString(), v_jObject_I["AN"].ToString()) : Program.GetKMLBByKMDM(v_jObject_I["Co"].ToString(), v_jObject_I["AN"].ToString(), bCheckNewAcct)) + "\t"
                    + (v_jObject_I["Dir"].ToString() == "1" ? "D" : "C") + "\t"
                    + sUnit + "\t"
                    + "RMB" + "\t"//币别
                    + (sUnit != "" ? "True" : "False") + "\t"//是否数量核算
                    + "False" + "\t"//是否往来
                    + ASUB_CODE + "\t"
                    );
            }
            root.AppendChild(records);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Adds the level count and the per-level code lengths gathered by AppendAccountToXML.
        /// </summary>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, root, "ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Maps each item id to "ItemClass\tcode\tname"; a repeated id keeps the last item.
        /// GetAssisItemFromID and GetAssistItemNameByCode split this string back on the tab.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dct = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject v_jObject_I = (JObject)jA[i];
                dct[v_jObject_I["id"].ToString()] = v_jObject_I["ItemClass"] + "\t" + v_jObject_I["code"] + "\t" + v_jObject_I["name"];
            }
            return dct;
        }
        /// <summary>
        /// Scans in order for the first item whose category and code both match; returns an empty
        /// string when none does.
        /// </summary>
        private string GetAssistItemNameByCode(Dictionary<string, string> dctAssistItem, string sItemClass, string sItemCode)
        {
            string sItemName = "";
            string curClass = "";
            string curCode = "";
            foreach (KeyValuePair<string, string> item in dctAssistItem)
            {
                string[] arr = Regex.Split(item.Value, "\t", RegexOptions.IgnoreCase);
                curClass = arr[0];
                curCode = arr[1];
                if (curClass == sItemClass && curCode == sItemCode)
                {
                    sItemName = arr[2];
                    break;
                }
            }
            return sItemName;
        }
        /// <summary>
        /// Looks up an item by id and writes its code and name into the ref arguments. On a miss it
        /// returns false and leaves them unchanged, so the caller's empty strings stay in place.
        /// </summary>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode, ref string sItemName)
        {
            string v_Val;
            if (dctItems.TryGetValue(sID, out v_Val))
            {
                v_Val = dctItems[sID];
                string[] arr = Regex.Split(v_Val, "\t", RegexOptions.IgnoreCase);
                sItemCode = arr[1];
                sItemName = arr[2];
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Must run before AppendVoucherToXML, which finds the VOUCHERRECORDS element this adds.
        /// </summary>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称");
            XmlElement records = xmldoc.CreateElement("VOUCHERRECORDS");
            root.AppendChild(records);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Writes one VOUCHER record per entry line of each voucher in oAccounts, in VOUCHERFIELD
        /// order. iMonth is the calendar month from the export loop and is written as the period of
        /// every line.
        /// </summary>
        private void AppendVoucherToXML(string FileName, JArray oAccounts, int iMonth)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject v_jObject_I = (JObject)oAccounts[i];
                JArray v_voucherline = (JArray)v_jObject_I["voucherline"];
                for (int j = 0; j < v_voucherline.Count; j++)
                {
                    string sKMFZHSLB = "";
                    string sItemCode = "";
                    string sItemName = "";
                    string sDesc = "";
                    JObject v_jObject_J = (JObject)v_voucherline[j];
                    // The voucher date is re-formatted as yyyy-MM-dd and repeated on each of its
                    // lines.
                    DateTime dtDate = Convert.ToDateTime(v_jObject_I["V_DATE"].ToString());
                    string vDate = string.Format("{0:yyyy-MM-dd}", dtDate);
                    int iPeriod = iMonth;
                    string currName = "RMB";
                    string exchangeRate = "1";
                    // Assist columns are filled only when the entry's account is in dctKMFZHS; the
                    // entry's ASSISTSETTING is then used as an assist-item id.
                    if (dctKMFZHS.TryGetValue(v_jObject_J["ASUB_CODE"].ToString(), out sKMFZHSLB))
                    {
                        sKMFZHSLB = dctKMFZHS[v_jObject_J["ASUB_CODE"].ToString()];
                        string sAssistSetting = v_jObject_J["ASSISTSETTING"].ToString();
                        GetAssisItemFromID(sAssistSetting, ref dctASSISTITEMS, ref sItemCode, ref sItemName);
                    }
                    decimal origineDebit = 0;
                    // An empty debit or credit counts as 0, and the original amount is their sum:
                    // DEBIT "150.00" with CREDIT "" gives 150.00.
                    decimal originalAmount = Convert.ToDecimal(v_jObject_J["DEBIT"].ToString() == "" ? "0" : v_jObject_J["DEBIT"]) + Convert.ToDecimal(v_jObject_J["CREDIT"].ToString() == "" ? "0" : v_jObject_J["CREDIT"]);
                    decimal dbAmount = 0;
                    decimal dcAmount = 0;
                    decimal dcQuantity;
                    decimal dcUnitPrice;
                    // A missing or empty quantity or price is written as 0.
                    if (v_jObject_J.Property("QUANTITY") == null || v_jObject_J["QUANTITY"].ToString() == "")
                        dcQuantity = 0;
                    else
                        dcQuantity = Convert.ToDecimal(v_jObject_J["QUANTITY"].ToString());
                    if (v_jObject_J.Property("PRICE") == null || v_jObject_J["PRICE"].ToString() == "")
                        dcUnitPrice = 0;
                    else
                        dcUnitPrice = Convert.ToDecimal(v_jObject_J["PRICE"].ToString());
                    sDesc = Program.TrimTabKey(v_jObject_J["DESCRIPTION"].ToString());
                    if (currName.ToString() == "RMB")
                        origineDebit = originalAmount;
                    // A blank description is written as 空.
                    if (sDesc.Trim().Length < 1) sDesc = "空";
                    string iTotalAttachments;

                    // A missing ATTACHMENTS property gives an attachment count of 0; a missing
                    // preparer or approver gives an empty field.
                    if (v_jObject_I.Property("ATTACHMENTS") == null || v_jObject_I.Property("ATTACHMENTS").ToString() == "") iTotalAttachments = "0";
                    else iTotalAttachments = v_jObject_I["ATTACHMENTS"].ToString();
                    string PREPARED_BY = "";
                    if (v_jObject_I.Property("PREPARED_BY") == null || v_jObject_I.Property("PREPARED_BY").ToString() == "") PREPARED_BY = "";
                    else PREPARED_BY = v_jObject_I["PREPARED_BY"].ToString();
                    string APPROVED_BY = "";
                    if (v_jObject_I.Property("APPROVED_BY") == null || v_jObject_I.Property("APPROVED_BY").ToString() == "") APPROVED_BY = "";
                    else APPROVED_BY = v_jObject_I["APPROVED_BY"].ToString();
                    // The poster field is left empty.
                    string v_POSTED_BY = "";
                    string VG_NAME = v_jObject_I["VG_NAME"].ToString();
                    string V_NUM = v_jObject_I["V_NUM"].ToString();
                    string kemu = v_jObject_J["ASUB_CODE"].ToString();
                    string DebitAmount = "0";
                    string CreditAmount = "0";
                    // Debit and credit are written as the parsed decimal when non-zero, and as "0"
                    // otherwise.
                    decimal DebitAmount100 = Convert.ToDecimal(v_jObject_J["DEBIT"].ToString() == "" ? "0" : v_jObject_J["DEBIT"].ToString());
                    decimal CreditAmount100 = Convert.ToDecimal(v_jObject_J["CREDIT"].ToString() == "" ? "0" : v_jObject_J["CREDIT"].ToString());
                    if (DebitAmount100 != 0) DebitAmount = DebitAmount100.ToString();
                    if (CreditAmount100 != 0) CreditAmount = CreditAmount100.ToString();
                    // After the posted flag "False" come two empty fields, for settlement method
                    // and number. Then come the 1-based line number within the voucher and the
                    // assist category, code and name.
                    Program.AppendXMLNode(xmldoc, root, "VOUCHER",
                       iPeriod.ToString() + "\t"
                        + vDate + "\t"
                        + VG_NAME + "\t"
                        + V_NUM + "\t"
                        + sDesc + "\t"
                        + kemu + "\t"
                        + currName + "\t"
                        + exchangeRate + "\t" + originalAmount.ToString() + "\t" +
                        (DebitAmount == "" ? "0" : DebitAmount + "\t") +
                        (CreditAmount == "" ? "0" : CreditAmount) + "\t"
                        + dcQuantity.ToString() + "\t"
                        + dcUnitPrice.ToString() + "\t"
                        + PREPARED_BY + "\t"
                        + APPROVED_BY + "\t"
                        + v_POSTED_BY + "\t"
                        + iTotalAttachments + "\t"
                        + "False" + "\t" + "\t" + "\t"
                        + (j + 1).ToString() + "\t"
                        + sKMFZHSLB + "\t"
                        + sItemCode + "\t"
                        + sItemName + "\t"
                        );
                }
            }
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Writes a single RMB base-currency record; oAccounts is not read, and the caller passes
        /// null.
        /// </summary>
        private void AppendCurrencyToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
            XmlElement records = xmldoc.CreateElement("CURRECORDS");
            Program.AppendXMLNode(xmldoc, records, "CUR", "RMB\t人民币\t1\t*\t");
            root.AppendChild(records);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Writes opening balances dated at the start year and month, two BAL records per input
        /// row. The first uses the row's currency, or RMB when Forency is empty or "None". The
        /// second has "*" in the currency field and is otherwise identical.
        /// </summary>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称");
            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            XmlElement records = xmldoc.CreateElement("BALRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject v_jObject_I = (JObject)oAccounts[i];
                var DC = v_jObject_I["Direction"].ToString() == "1";
                string currname = (v_jObject_I["Forency"].ToString() == "" || v_jObject_I["Forency"].ToString() == "None") ? "RMB" : v_jObject_I["Forency"].ToString();
                string subject = v_jObject_I["AsubCode"].ToString();
                string v_KemuFZLB = "";
                string v_Itemcode = "";
                string v_ItemName = "";
                // An AsubCode such as "1122_001" splits into account 1122 and item code 001. The
                // item name is looked up only when that account has an assist category in
                // dctKMFZHS, and a code starting with the underscore is not split.
                if (subject.IndexOf("_") > 0)
                {
                    string[] arr = Regex.Split(subject, "_", RegexOptions.IgnoreCase);
                    subject = arr[0];
                    v_Itemcode = arr[1];
                    if (dctKMFZHS.TryGetValue(subject, out v_KemuFZLB))
                    {
                        v_KemuFZLB = dctKMFZHS[subject];
                        v_ItemName = this.GetAssistItemNameByCode(dctASSISTITEMS, v_KemuFZLB, v_Itemcode);
                    }
                }
                // Period debit and credit go into both the original and the base-currency columns,
                // with zero quantities and zero ending balances. Direction "1" puts Initial and
                // Quantity into the opening debit columns. Any other direction puts the negated
                // Initial into the opening credit columns, so an Initial of -500 is written as
                // 500.
                Program.AppendXMLNode(xmldoc, records, "BAL", iYear.ToString() + "\t" + iMonth.ToString() + "\t" + subject + "\t" + currname + "\t" +
                                      v_jObject_I["Debit"].ToString() + "\t" + v_jObject_I["Debit"].ToString() + "\t0\t" +
                                      v_jObject_I["Credit"].ToString() + "\t" + v_jObject_I["Credit"].ToString() + "\t0\t0\t0\t0\t0\t0\t0\t"
                                      + (DC ? v_jObject_I["Initial"].ToString() : "0") + "\t" + (DC ? v_jObject_I["Initial"].ToString() : "0") + "\t" + (DC ? v_jObject_I["Quantity"].ToString() : "0") + "\t"
                                      + (DC ? "0" : (Convert.ToDecimal(v_jObject_I["Initial"]) * (-1)).ToString()) + "\t" + (DC ? "0" : (Convert.ToDecimal(v_jObject_I["Initial"]) * (-1)).ToString()) + "\t" + (DC ? "0" : v_jObject_I["Quantity"].ToString()) + "\t"
                                      + v_KemuFZLB + "\t" + v_Itemcode + "\t" + v_ItemName + "\t");
                Program.AppendXMLNode(xmldoc, records, "BAL", iYear.ToString() + "\t" + iMonth.ToString() + "\t" + subject + "\t*" + "\t" +
                                      v_jObject_I["Debit"].ToString() + "\t" + v_jObject_I["Debit"].ToString() + "\t0\t" +
                                      v_jObject_I["Credit"].ToString() + "\t" + v_jObject_I["Credit"].ToString() + "\t0\t0\t0\t0\t0\t0\t0\t"
                                      + (DC ? v_jObject_I["Initial"].ToString() : "0") + "\t" + (DC ? v_jObject_I["Initial"].ToString() : "0") + "\t" + (DC ? v_jObject_I["Quantity"].ToString() : "0") + "\t"
                                      + (DC ? "0" : (Convert.ToDecimal(v_jObject_I["Initial"]) * (-1)).ToString()) + "\t" + (DC ? "0" : (Convert.ToDecimal(v_jObject_I["Initial"]) * (-1)).ToString()) + "\t" + (DC ? "0" : v_jObject_I["Quantity"].ToString()) + "\t"
                                      + v_KemuFZLB + "\t" + v_Itemcode + "\t" + v_ItemName + "\t");
            }
            root.AppendChild(records);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// One FIXEDASSETSGROUP record per category, with 平均年限法 as the depreciation method and
        /// FRatio as given.
        /// </summary>
        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");
            XmlElement records = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject v_jObject_I = (JObject)oAccounts[i];
                Program.AppendXMLNode(xmldoc, records, "FIXEDASSETSGROUP", v_jObject_I["FCode"].ToString() + "\t" + v_jObject_I["FName"].ToString() + "\t平均年限法\t" + v_jObject_I["FRatio"].ToString() + "\t");
            }
            root.AppendChild(records);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes one FIXEDASSETS record per card. The input must be sorted by FixedNumber, as
        /// ExportOneAcct does, because a run of numbering continues only while consecutive cards
        /// share the same FixedNumber.
        /// </summary>
        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement records = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            Dictionary<string, Dictionary<string, string>> fixedNumberList = new Dictionary<string, Dictionary<string, string>>();
            string currentfatherClassNumber = string.Empty;
            int number = 1;
            foreach (var item in array)
            {
                JObject data = (JObject)item;
                Dictionary<string, string> EveryDictionary = new Dictionary<string, string>();
                // FixedRatio is a percentage: 5 becomes 0.05.
                string fixedRatio = (Convert.ToDecimal(data["FixedRatio"]) / 100).ToString();
                string fixedNumber = string.Empty;
                // Cards with FixedNumber 001, 001, 002 in that order become 001-1, 001-2 and
                // 002-1; an unsorted 001, 002, 001 would restart and give 001-1 twice.
                if (data["FixedNumber"].ToString() == currentfatherClassNumber)
                {
                    number = number + 1;
                    fixedNumber = data["FixedNumber"].ToString() + "-" + number.ToString();
                }
                else
                {
                    number = 1;
                    currentfatherClassNumber = data["FixedNumber"].ToString();
                    fixedNumber = currentfatherClassNumber + "-" + number.ToString();
                }
                string fixedName = Program.TrimTabKey(data["FixedName"].ToString());
                string fixedType = data["FixedType"].ToString();
                string fixedDepartment = data["FixedDepartment"].ToString();
                string fixedBeginDate = data["FixedBeginData"].ToString();
                string fixedState = data["FixedState"].ToString();
                // Any state other than 正常 is written as 不正常.
                if (fixedState != "正常")
                    fixedState = "不正常";
                string fixedDepreciation = data["FixedDepreciation"].ToString();
                // Useful life must parse as an int; anything else throws, and ExportOneAcct
                // reports the card-data label.
                decimal fixedDeadline = int.Parse(data["FixedDeadline"].ToString());
                // Asset, depreciation and expense accounts are the fixed codes 1601, 1602 and
                // 1602.
                string fixedAssetAccount = "1601";
                string fixedDeprAccount = "1602";
                string fixedExpenseAccount = "1602";
                decimal fixedOriginal = Convert.ToDecimal(data["FixedOriginal"]);
                string beginFixedDate = data["FixedBeginDepraciation"].ToString();
                string accruedDepreciation = data["FixedPeriods"].ToString();
                string fixeP = "0";
                // Per-period depreciation after residual value, to two decimals. Original 12000,
                // ratio 0.05 and life 60 give (12000 - 600) / 60 = 190.00, and a life of 0 writes
                // 0 instead of dividing.
                if (fixedDeadline != 0)
                    fixeP = ((fixedOriginal - fixedOriginal * decimal.Parse(fixedRatio)) / (fixedDeadline)).ToString("0.00");
                // An empty type or department becomes 空, and empty accrued periods become 0.
                if (fixedType == "")
                {
                    fixedType = "空";
                }
                if (fixedDepartment == "")
                {
                    fixedDepartment = "空";
                }
                if (accruedDepreciation == "")
                {
                    accruedDepreciation = "0";
                }
                // The sixth field is left empty.
                Program.AppendXMLNode(xmldoc, records, "FIXEDASSETS", fixedNumber + "\t"
                    + fixedName + "\t"
                    + fixedType + "\t"
                    + fixedDepartment + "\t"
                    + fixedBeginDate + "\t"
                    + "\t"
                    + fixedState + "\t"
                    + fixedDepreciation + "\t"
                    + fixedDeadline.ToString() + "\t"
                    + fixedRatio + "\t"
                    + fixedAssetAccount + "\t"
                    + fixedDeprAccount + "\t"
                    + fixedExpenseAccount + "\t"
                    + fixedOriginal.ToString() + "\t"
                    + accruedDepreciation + "\t"
                    + beginFixedDate + "\t"
                    + fixeP + "\t");
            }
            root.AppendChild(records);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Exports one book; Login must have run on this instance. The steps run in order: basic
        /// info, subjects, assist items, currency and voucher header, vouchers month by month,
        /// opening balances, asset categories and asset cards. Returns "True" on success. The first
        /// failing request or parse returns a label naming its step with a url or data suffix, and
        /// the XML file then holds only the sections written so far.
        /// </summary>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            //账套基本信息
            string url = Program.IP + "/getacct?bookid=" + userId + "&username=" + Uri.EscapeDataString(this.curUsername) + "&password=" + Uri.EscapeDataString(this.curPassword) + "&etype=" + this.iType + "&appasid=" + bookId;
            // The basic-info and asset requests pass userId as bookid and bookId as appasid; the
            // subject, assist-item, voucher and balance requests pass bookId as bookid. One
            // WebClient is reused for every request.
            System.Net.WebClient wc = new System.Net.WebClient();
            wc.BaseAddress = url;
            wc.Encoding = Encoding.UTF8;
            wc.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream st = null;
            StreamReader sr = null;
            string response;
            try
            {
                st = wc.OpenRead(url);
                sr = new System.IO.StreamReader(st);
            }
            catch (System.Exception)
            {
                return "账套基本信息url";
            }
            response = string.Empty;
            int iCurrentYear = 0;
            int iCurrentPeriod = 0;
            int iStartYear = 0;
            int iStartPeriod = 0;
            int iVouchersPeriod = 0;
            string endperiod = string.Empty;
            try
            {
                // Each response is unescaped, then "None," is replaced with "null," so the JSON
                // parser accepts it.
                response = Regex.Unescape(sr.ReadToEnd());
                response = response.Replace("None,", "null,");
                JObject jp = (JObject)JsonConvert.DeserializeObject(response);
                string accounting = jp["accounting"].ToString();
                endperiod = jp["endPeriod"].ToString();
                // Dates become yyyymm integers: startdate 2023-03-01 gives iVouchersPeriod 202303,
                // and currentdate 2024-02-15 gives iCurrentPeriod 202402.
                iCurrentYear = Convert.ToDateTime(jp["currentdate"].ToString()).Year;
                iCurrentPeriod = Convert.ToDateTime(jp["currentdate"].ToString()).Month;
                iCurrentPeriod = iCurrentYear * 100 + iCurrentPeriod;
                iStartYear = Convert.ToDateTime(jp["startdate"].ToString()).Year;
                iStartPeriod = Convert.ToDateTime(jp["startdate"].ToString()).Month;
                iVouchersPeriod = iStartYear * 100 + iStartPeriod;
                // Creates or replaces the XML file; every later step depends on it.
                CreateExportXMLFile(AcctName, accounting, iVouchersPeriod, iCurrentPeriod);
            }
            catch (System.Exception)
            {
                return "账套基本信息data";
            }
            //科目信息
            url = Program.IP + "/getsubject?bookid=" + bookId + "&etype=" + this.iType + "&username=" + this.curUsername;
            try
            {
                st = wc.OpenRead(url);
                sr = new System.IO.StreamReader(st);
                response = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "科目信息url";
            }
            // From here on, backslashes left after unescaping are replaced with spaces before
            // parsing.
            response = response.Replace("\\", " ");
            response = response.Replace("None,", "null,");
            int iMaxLevel = 0;
            string AcctLvStr = "";
            try
            {
                // The subject response holds up to eight category arrays under d, and the others
                // are appended to AASJ, so asset accounts come first. If AASJ itself is absent,
                // Add throws and the subject-data label is returned.
                JObject v_tmpObj = (JObject)JsonConvert.DeserializeObject(response);
                JObject tjo = (JObject)v_tmpObj["d"];
                JArray AASJ = (JArray)tjo["AASJ"]; //资产
                JArray CASJ = (JArray)tjo["CASJ"]; //成本
                JArray DASJ = (JArray)tjo["DASJ"]; //共同
                JArray IASJ = (JArray)tjo["IASJ"]; //损益
                JArray NASJ = (JArray)tjo["NASJ"]; //所有者权益
                JArray OASJ = (JArray)tjo["OASJ"]; //备查
                JArray RESJ = (JArray)tjo["RESJ"]; //往来
                JArray EXSJ = (JArray)tjo["EXSJ"]; //支出
                if (CASJ != null)
                    for (int i = 0; i < CASJ.Count; i++)
                    {
                        AASJ.Add(CASJ[i]);
                    }
                if (DASJ != null)
                    for (int i = 0; i < DASJ.Count; i++)
                    {
                        AASJ.Add(DASJ[i]);
                    }
                if (IASJ != null)
                    for (int i = 0; i < IASJ.Count; i++)
                    {
                        AASJ.Add(IASJ[i]);
                    }
                if (NASJ != null)
                    for (int i = 0; i < NASJ.Count; i++)
                    {
                        AASJ.Add(NASJ[i]);
                    }
                if (OASJ != null)
                    for (int i = 0; i < OASJ.Count; i++)
                    {
                        AASJ.Add(OASJ[i]);
                    }
                if (RESJ != null)
                    for (int i = 0; i < RESJ.Count; i++)
                    {
                        AASJ.Add(RESJ[i]);
                    }
                if (EXSJ != null)
                    for (int i = 0; i < EXSJ.Count; i++)
                    {
                        AASJ.Add(EXSJ[i]);
                    }
                AppendAccountToXML(AcctName, AASJ, ref iMaxLevel, ref AcctLvStr);
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);
            }
            catch (Exception)
            {
                return "科目信息data";
            }
            //辅助核算信息
            url = Program.IP + "/getassistitem?bookid=" + bookId + "&userid=" + userId + "&etype=" + this.iType + "&username=" + this.curUsername;
            // Reset before the request so items from an earlier export on this instance are not
            // reused; an empty response leaves it empty.
            dctASSISTITEMS = new Dictionary<string, string>();
            try
            {
                st = wc.OpenRead(url);
                sr = new System.IO.StreamReader(st);
                response = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "辅助核算信息url";
            }
            JArray tmpjr = null;
            response = response.Replace("\\", " ");
            response = response.Replace("None,", "null,");
            try
            {
                if (response.Length > 0)
                {
                    tmpjr = (JArray)JsonConvert.DeserializeObject(response);
                    dctASSISTITEMS = GetAssistItems(tmpjr);
                }
            }
            catch (Exception)
            {
                return "辅助核算信息data";
            }
            //货币信息
            AppendCurrencyToXML(AcctName, null);
            //凭证
            AppendVoucherHeaderToXML(AcctName);
            // Walks yyyymm values from the start period to the current one. Incrementing past
            // December gives month 13, which becomes January of the next year: 202312, then 202313
            // turns into 202401.
            for (int iCurIndex = iVouchersPeriod; iCurIndex <= iCurrentPeriod; iCurIndex++)
            {
                int iCurYear = Convert.ToInt32(iCurIndex.ToString().Substring(0, 4));
                int iCurMonth = Convert.ToInt32(iCurIndex.ToString().Substring(4, 2));
                if (iCurMonth >= 13)
                {
                    iCurIndex = (iCurYear + 1) * 100 + 1;
                    iCurYear++;
                    iCurMonth = 1;
                }
                // Period number counted from January of the start year: a start of 2023-03 gives 3
                // for 2023-03 and 13 for 2024-01.
                int iYearPeriod = (iCurYear - iStartYear) * 12 + iCurMonth;
                url = Program.IP + "/getvoucher?bookid=" + bookId + "&period=" + iYearPeriod + "&etype=" + this.iType + "&username=" + this.curUsername;
                try
                {
                    st = wc.OpenRead(url);
                    sr = new System.IO.StreamReader(st);
                    response = Regex.Unescape(sr.ReadToEnd());
                }
                catch (Exception)
                {
                    return "凭证信息url";
                }
                response = response.Replace("\\", " ");
                response = response.Replace("None,", "null,");
                try
                {
                    response = Program.jsonString(response);
                    JObject v_jObject = (JObject)JsonConvert.DeserializeObject(response);
                    try
                    {
                        // A missing or non-array vouchers value skips the month without an error.
                        tmpjr = (JArray)v_jObject["vouchers"];
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (tmpjr == null) continue;
                    // iCurMonth, not iYearPeriod, is written as the period of each line.
                    AppendVoucherToXML(AcctName, tmpjr, iCurMonth);
                }
                catch (Exception)
                {
                    return "凭证信息data";
                }
            }

            //余额信息
            url = Program.IP + "/getbalanceinit?bookid=" + bookId + "&etype=" + this.iType + "&username=" + this.curUsername;
            try
            {
                st = wc.OpenRead(url);
                sr = new System.IO.StreamReader(st);
                response = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "余额信息url";
            }
            try
            {
                response = response.Replace("None,", "null,");
                // The balance response is a bare JSON array; backslashes are not replaced for this
                // one.
                tmpjr = (JArray)JsonConvert.DeserializeObject(response);
                AppendInitBalanceToXML(AcctName, tmpjr, iVouchersPeriod);
            }
            catch (Exception)
            {
                return "余额信息data";
            }
            //固定资产类别
            url = Program.IP + "/getfixedassetstype?bookid=" + userId + "&etype=" + this.iType + "&username=" + this.curUsername + "&appasid=" + bookId;
            try
            {
                st = wc.OpenRead(url);
                sr = new System.IO.StreamReader(st);
                response = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "固定资产类别url";
            }
            response = response.Replace("\\", " ");
            response = response.Replace("None,", "null,");
            try
            {
                tmpjr = JArray.Parse(response);
                AppendFixedAssetTypesToXML(AcctName, tmpjr);
            }
            catch (Exception)
            {
                return "固定资产类别data";
            }
            //固定资产卡片信息
            url = Program.IP + "/getfixedassets?bookid=" + userId + "&etype=" + this.iType + "&period=" + endperiod + "&username=" + this.curUsername + "&appasid=" + bookId;
            // The card request passes the endPeriod value from the basic info as its period.
            try
            {
                st = wc.OpenRead(url);
                sr = new System.IO.StreamReader(st);
                response = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "固定资产卡片信息url";
            }
            response = response.Replace("\\", " ");
            response = response.Replace("None,", "null,");
            try
            {
                // An empty response skips the card section. Otherwise the cards are sorted by
                // FixedNumber so equal numbers sit next to each other, which the numbering in
                // AppendFixedAssetsToXML needs.
                if (response != "")
                {
                    tmpjr = JArray.Parse(response);
                    tmpjr = new JArray(tmpjr.OrderBy(x => x["FixedNumber"]));
                    AppendFixedAssetsToXML(AcctName, tmpjr);
                }
            }
            catch (Exception)
            {
                return "固定资产卡片信息data";
            }
            return "True";
        }
    }
}
