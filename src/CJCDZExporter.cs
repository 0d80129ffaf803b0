/*
 * Exports one account set from a remote bookkeeping service into a single XML file. Login fetches
 * the account sets, fills a ListView and fixes the output folder from the user name. ExportOneAcct
 * then requests, in this order, the book header, subjects, currencies, assist items, vouchers
 * month by month, opening balances and fixed assets. After CreateExportXMLFile starts the
 * document, each Append method loads the file, adds nodes under EXPDATA and saves it again.
 * AppendAccountToXML fills the subject lookups that the voucher and balance writers read, so it
 * has to run before them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;

using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;

namespace ObvaLor
{
	/// <summary>
	/// Implements IAcctExporter. One instance keeps the logged-in user and the output folder
	/// between Login and ExportOneAcct, so Login must succeed before an export runs.
	/// </summary>
	public class CJCDZExporter : IAcctExporter
	{
        /// <summary>
        /// Sent as the etype query value on every request this class makes.
        /// </summary>
        private int iType = 18;
        /// <summary>
        /// Set by CreateExportXMLFile from the book's accounting standard and read by
        /// AppendAccountToXML. With 2, units are passed to the category lookup. With 3,
        /// Program.GetMFByKMDM chooses the category.
        /// </summary>
        private int KJType = 1;
        /// <summary>
        /// Sent as the username query value on every export request, and also used as the name of
        /// the output subfolder.
        /// </summary>
        private string curUsername;
        private string curPassword;
        /// <summary>
        /// Output folder, ending in a backslash. It is empty until Login succeeds, so every XML
        /// path depends on Login running first.
        /// </summary>
        private string FilePath;
        /// <summary>
        /// Shared document. CreateExportXMLFile replaces it, and each Append method reloads it from
        /// disk before editing it.
        /// </summary>
        private XmlDocument xmldoc;
        private XmlElement xmlelem;
        /// <summary>
        /// Maps a subject code to its assist item class. Only subjects with a non-empty class are
        /// added, and voucher and balance rows look up assist data only for these codes.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS;
        /// <summary>
        /// Maps an assist item id to "class\tcode\tname\tspec\tunit". It is rebuilt for each export
        /// before vouchers are written.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS;
        private Dictionary<string, string> dctCurr;
        /// <summary>
        /// Maps each subject whose currency is not "RMB" to its currency code. Voucher and balance
        /// rows use it to choose the currency column and, for vouchers, the amount source.
        /// </summary>
        private Dictionary<string, string> dctWBHS;
        #region log in
        /// <summary>
        /// Returns "" on success and "LoginZWY" when the request fails or the reply has no account
        /// list. Only accounts that are not flagged with isFinanceInit "0" are listed. Columns are
        /// orgId, position, name and agencyId.
        /// </summary>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            this.curUsername = username;
            this.curPassword = password;
            // The credentials are URL-encoded, so characters such as & or # keep the query intact.
            string url = Program.IP + "/login?webdisplay=0&" + "loginname=" + Uri.EscapeDataString(username) + "&" + "loginpwd=" + Uri.EscapeDataString(password) + "&" + "etype="+iType.ToString();
            string result = "";
            try
            {
                result = CommonUtils.CommonLogin(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }
            // The reply is expected to be a JSON object. Accounts are read from value.list.
            JObject o1 = (JObject)JsonConvert.DeserializeObject(result);
            // A response without value.list, for example a login error body, is reported as a
            // failed login.
            JArray oAccounts = (JArray)o1?["value"]?["list"];
            if (oAccounts == null)
                return "LoginZWY";
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAccount = (JObject)oAccounts[i];
                // An account with isFinanceInit exactly "0" is left out. The shown number still
                // counts it, because i covers the full server list, so numbers can have gaps.
                if (oAccount["isFinanceInit"].ToString() == "0")
                    continue;
                ListViewItem oItem = new ListViewItem();
                oItem.Text = oAccount["orgId"].ToString();
                oItem.SubItems.Add((i + 1).ToString());
                oItem.SubItems.Add(oAccount["name"].ToString());
                string agencyId = oAccount["agencyId"].ToString();
                oItem.SubItems.Add(agencyId);
                lvAcct.Items.Add(oItem);
            }
            lvAcct.EndUpdate();
            // Every XML file of this user is written under the configured root, in a subfolder
            // named after the login name.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            // An empty string tells the caller that login succeeded and the list view is filled.
            return "";
        }

        #endregion

        #region and other info to xml

        /// <summary>
        /// Runs after AppendAccountToXML and writes the deepest level and the per-level code
        /// lengths. When the subject reply was empty, these are 0 and "".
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
        /// Writes one ACCT record per subject under ACCTRECORDS. It returns the deepest level and
        /// the code-length string through the ref arguments, and rebuilds the currency and
        /// assist-class lookups that later steps read.
        /// </summary>
        private void AppendAccountToXML(string FileName, JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Dictionary<int, int> dctMaxLevelItems = new Dictionary<int, int>();

            Program.AppendXMLNode(xmldoc, root, "ACCTFIELD", Program.ACCTFIELD);
            XmlElement elem = xmldoc.CreateElement("ACCTRECORDS");
            string sSubjectItemClass = "";
            bool bShowUnit = false;
            if (KJType == 2)
                bShowUnit = true;
            // The outputs and lookups are reset, so each call reflects only this subject list.
            // Level 0 has length 0, which lets the level-1 step compute its length from nothing.
            iMaxLevel = 0;
            AcctLvStr = "";
            dctMaxLevelItems[0] = 0;
            dctKMFZHS = new Dictionary<string, string>();
            dctCurr = new Dictionary<string, string>();
            dctWBHS = new Dictionary<string, string>();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAccount = (JObject)oAccounts[i];

                // These fields are read with ToString, so every subject object must carry each of
                // them.
                sSubjectItemClass = oAccount["SubjectItemClass"].ToString();
                string strSubjectCurrency = oAccount["SubjectCurrency"].ToString();
                string sSubjectUnit = oAccount["SubjectUnit"].ToString();
                string iSubjectNumberEnabled = oAccount["SubjectQuantity"].ToString();
                int iMaxLevelThis = Convert.ToInt32(oAccount["SubjectLevel"].ToString());
                string strSubjectCode = oAccount["SubjectCode"].ToString();
                string strSubjectName = oAccount["SubjectName"].ToString();
                string iSubjectDirection = oAccount["SubjectDirection"].ToString();
                // A level's code length is taken from the first subject that reaches a new deepest
                // level, so the list should reach levels in order from 1. For example, "1001" at
                // level 1, "100101" at level 2 and "10010101" at level 3 give "4,2,2".
                if (iMaxLevelThis > iMaxLevel)
                {
                    iMaxLevel = iMaxLevelThis;
                    dctMaxLevelItems[iMaxLevel] = strSubjectCode.Trim().Length;
                    if (iMaxLevel == 1)
                        AcctLvStr = dctMaxLevelItems[iMaxLevel].ToString();
                    else
                        AcctLvStr += "," + (dctMaxLevelItems[iMaxLevel] - dctMaxLevelItems[iMaxLevel - 1]).ToString();
                }
                // Only subjects that have an assist class go into dctKMFZHS. Later lookups depend
                // on the exact code text.
                if (sSubjectItemClass != "")
                    dctKMFZHS[strSubjectCode] = sSubjectItemClass;
                if (iSubjectNumberEnabled == "")
                {
                    iSubjectNumberEnabled = "False";
                }
                // Any currency other than "RMB" marks the subject as foreign-currency, even when
                // the value is empty.
                if (strSubjectCurrency != "RMB")
                    dctWBHS[strSubjectCode] = strSubjectCurrency;
                string sMF;
                // KJType must already be set by CreateExportXMLFile, which is why the header file
                // is created before subjects are exported.
                if (KJType == 3)
                    sMF = Program.GetMFByKMDM(strSubjectCode, strSubjectName);
                else
                    sMF = Program.GetKMLBByKMDM(strSubjectCode, strSubjectName, bShowUnit);
                // The record is code, level, name, category, direction, unit, currency, quantity
                // flag, a fixed "False" and the assist class, each followed by a tab. A direction
                // of "0" becomes "D" and every other value becomes "C".
                string sSubjectRec = strSubjectCode
                                + "\t" + iMaxLevelThis.ToString() + "\t" + Program.TrimTabKey(strSubjectName) + "\t"
                                + sMF + "\t"
                                + (iSubjectDirection == "0" ? "D" : "C") + "\t"
                                + sSubjectUnit + "\t"
                                + strSubjectCurrency + "\t"
                                + iSubjectNumberEnabled + "\t"
                                + "False" + "\t"
                                + sSubjectItemClass + "\t";
                Program.AppendXMLNode(xmldoc, elem, "ACCT", sSubjectRec);
            }
            // The records element is attached only after all records are built, then the file is
            // saved.
            root.AppendChild(elem);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Maps an account code and account type id to a category code
        /// </summary>
        /// <param name="sKMDM">account code</param>
        /// <param name="aTypeId">account type id</param>
        /// <returns></returns>
        private string GetKMLB(string sKMDM, string aTypeId)
        {
            // The code must have at least two characters and the type id at least one, or
            // Substring throws.
            string result = string.Empty;
            string skmdm4 = string.Empty;
            // Codes of two or three characters leave skmdm4 empty, so only the two-digit rules can
            // match for them.
            string skmdm1 = sKMDM.Substring(0, 2);
            if (sKMDM.Length > 3)
                skmdm4 = sKMDM.Substring(0, 4);
            // Only the last character of the type id selects the branch. For example, "…1" with
            // code "1601" has prefix "16" and gives "102", while code "1002" gives "101".
            string accountType = aTypeId.Substring(aTypeId.Length - 1);
            switch (accountType)
            {
                case "1"://资产
                    if (skmdm1 == "15" || skmdm1 == "16" || skmdm1 == "17" || skmdm1 == "18" || skmdm1 == "19")
                        result = "102";
                    else
                        result = "101";
                    break;
                case "2":////负债
                    if (skmdm1 == "25" || skmdm1 == "27")
                        result = "202";
                    else
                        result = "201";
                    break;
                case "3":////权益
                    result = "701";
                    break;
                case "4":////成本
                    result = "301";
                    break;
                case "5":////损益
                    result = "401";
                    break;
                case "6":////支出
                    // Four-digit matches are checked before two-digit ones. For example, "5602"
                    // with type "…6" matches no four-digit code, then prefix "56" gives "503", and
                    // "5401" gives "505".
                    if (skmdm4 == "5001")
                    {
                        result = "501";
                    }
                    else
                    {
                        if (skmdm4 == "5051")
                            result = "502";
                        else if (skmdm4 == "5401")
                            result = "505";
                        else if (skmdm4 == "5402")
                            result = "504";
                        else if (skmdm4 == "5403")
                            result = "505";
                        else if (skmdm4 == "5801")
                            result = "507";
                        else if (skmdm1 == "51" || skmdm1 == "53")
                            result = "502";
                        else if (skmdm1 == "56")
                            result = "503";
                        else if (skmdm1 == "57")
                            result = "504";
                        else
                            result = "501";
                    }
                    break;
                default:
                    // Any other type character c gives c followed by "01". For example, "9" gives
                    // "901".
                    result = accountType + "01";
                    break;
            }
            return result;
        }

        #region 导出帐套数据

        /// <summary>
        /// Starts a new document and overwrites any earlier file of the same name. It writes the
        /// book header, picks the accounting standard and KJType, and writes twelve monthly periods
        /// for the start year.
        /// </summary>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
		{
			// 创建 DOM 文档实例。
			xmldoc = new XmlDocument();
			// 创建声明部分并加到文档中。
			XmlDeclaration dec = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
			xmldoc.AppendChild(dec);
			// 创建根元素并添加到文档中。
			xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
			xmldoc.AppendChild(xmlelem);
			XmlNode xmlroot = xmldoc.SelectSingleNode("EXPDATA");
			Program.AppendXMLNode(xmldoc, xmlroot, "AISNAME", FileName);
			Program.AppendXMLNode(xmldoc, xmlroot, "COMANYNAME", FileName);
			// startdate comes in as year and month, such as 202301. Appending "01" gives the date
			// 20230101, and the month part gives STARTPERIOD 1.
			Program.AppendXMLNode(xmldoc, xmlroot, "STARTDATE", oBaseInfo["startdate"].ToString() + "01");
			int iStartYear = Convert.ToInt32(oBaseInfo["startdate"].ToString().Trim().Substring(0, 4));
			int iStartMonth = Convert.ToInt32(oBaseInfo["startdate"].ToString().Trim().Substring(4));
			Program.AppendXMLNode(xmldoc, xmlroot, "STARTPERIOD", iStartMonth.ToString());
			// currentdate is the period date with dashes removed. For example, "2023-05" gives
			// CURRYEAR 2023 and CURRPERIOD 5.
			int iCurrYear = Convert.ToInt32(oBaseInfo["currentdate"].ToString().Trim().Substring(0, 4));
			Program.AppendXMLNode(xmldoc, xmlroot, "CURRYEAR", iCurrYear.ToString());
			int iCurrMonth = Convert.ToInt32(oBaseInfo["currentdate"].ToString().Trim().Substring(4));
			Program.AppendXMLNode(xmldoc, xmlroot, "CURRPERIOD", iCurrMonth.ToString());
			Program.AppendXMLNode(xmldoc, xmlroot, "VERSIONS", Program.Versions);
			Program.AppendXMLNode(xmldoc, xmlroot, "SOFTNAME", "金财代账");
			Program.AppendXMLNode(xmldoc, xmlroot, "SOFTVER", "1.0");
			Program.AppendXMLNode(xmldoc, xmlroot, "ISNEW", "1");
			Program.AppendXMLNode(xmldoc, xmlroot, "PERIODBYMONTH", "1");
			Program.AppendXMLNode(xmldoc, xmlroot, "CLOSED", "1");
			// These fixed subject codes are written for every book, whatever its chart of
			// accounts.
			Program.AppendXMLNode(xmldoc, xmlroot, "CASHACCT", "1001");
			Program.AppendXMLNode(xmldoc, xmlroot, "BANKACCT", "1002");
			Program.AppendXMLNode(xmldoc, xmlroot, "ASSETACCT", "1601");
			Program.AppendXMLNode(xmldoc, xmlroot, "DEPRACCT", "1602");
			Program.AppendXMLNode(xmldoc, xmlroot, "EARNACCT", "3103");
			Program.AppendXMLNode(xmldoc, xmlroot, "EARNDIVACCT", "3104");
			string std = "XQY.Normal";
            string accountingStandards = oBaseInfo["accountingStandards"].ToString();
            // Standard ids not listed here fall back to the same result as "2000020002". The
            // chosen KJType is kept for the subject export.
            switch (accountingStandards)
            {
                case "2000020002":
                    std = "XQY.Normal";
                    KJType = 1;
                    break;
                case "2000020001":
                    std = "XKJ.Normal";
                    KJType = 2;
                    break;
                case "2000020008":
                    std = "MF.Normal";
                    KJType = 3;
                    break;
                default:
                    std = "XQY.Normal";
                    KJType = 1;
                    break;
            }
            Program.AppendXMLNode(xmldoc, xmlroot, "DBTYPE", std);
			Program.AppendXMLNode(xmldoc, xmlroot, "PERIODCOUNT", "12");
			// Gregorian leap rule, applied to the start year only. For 2024 this gives PERIOD2
			// "2,20240201,20240229" and PERIOD4 "4,20240401,20240430". For 2023, PERIOD2 ends on
			// 0228.
			bool isLeap = iStartYear % 400 == 0 || (iStartYear % 4 == 0 && iStartYear % 100 != 0);
			for (int i = 1; i <= 12; i++)
				if (i == 1 || i == 3 || i == 5 || i == 7 || i == 8 || i == 10 || i == 12)
					Program.AppendXMLNode(xmldoc, xmlroot, "PERIOD" + i.ToString(), i.ToString() + "," + iStartYear.ToString()
						+ (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iStartYear.ToString()
						+ (i > 9 ? i.ToString() : "0" + i.ToString()) + "31");
				else if (i == 2)
				{
					if (isLeap)
						Program.AppendXMLNode(xmldoc, xmlroot, "PERIOD2", "2," + iStartYear.ToString() + "0201," + iStartYear.ToString() + "0229");
					else
						Program.AppendXMLNode(xmldoc, xmlroot, "PERIOD2", "2," + iStartYear.ToString() + "0201," + iStartYear.ToString() + "0228");
				}
				else
					Program.AppendXMLNode(xmldoc, xmlroot, "PERIOD" + i.ToString(), i.ToString() + "," + iStartYear.ToString()
						+ (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iStartYear.ToString()
						+ (i > 9 ? i.ToString() : "0" + i.ToString()) + "30");
			xmldoc.Save(FilePath + FileName + ".xml");
		}
        /// <summary>
        /// Writes the currency table. RMB is always the first record and the only one marked as
        /// base currency, with "1".
        /// </summary>
        private void AppendCurrencyToXML(string FileName, JArray oAccounts)
		{
			xmldoc.Load(FilePath + FileName + ".xml");
			XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
			Program.AppendXMLNode(xmldoc, root, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
			XmlElement elem = xmldoc.CreateElement("CURRECORDS");
			// Fields are code, name, base flag and conversion mode, each followed by a tab.
			Program.AppendXMLNode(xmldoc, elem, "CUR", "RMB" + "\t"
								+ "人民币" + "\t"
								+ "1" + "\t"
								+ "*" + "\t");
			foreach (JObject oAccount in oAccounts)
			{
				string sName = oAccount["name"].ToString();
				string sCode = oAccount["code"].ToString();
                // RMB is skipped in the server list because it is already written above. Otherwise
                // it would appear twice.
                if (sCode == "RMB")
                    continue;
                string sMeasurementUnit = "*";
                string sCurRec = "" + sCode + "\t"
					+ "" + sName + "\t"
					+ "0" + "\t"
					+ sMeasurementUnit + "\t";
				Program.AppendXMLNode(xmldoc, elem, "CUR", sCurRec);
			}
			root.AppendChild(elem);
			xmldoc.Save(FilePath + FileName + ".xml");
		}
        /// <summary>
        /// Fills the code, name, spec and unit outputs from the tab-separated value of dctItems and
        /// returns true. When the id is absent it returns false and leaves the outputs unchanged,
        /// so callers test for empty outputs afterwards.
        /// </summary>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode, ref string sItemName, ref string spec, ref string unit)
        {
            string tmpData;

            if (dctItems.TryGetValue(sID, out tmpData))
            {
                tmpData = dctItems[sID];
                // Index 0 holds the item class and is not returned. The value must have at least
                // five fields, which GetAssistItems always builds.
                string[] aryTemp = Regex.Split(tmpData, "\t", RegexOptions.IgnoreCase);
                sItemCode = aryTemp[1];
                sItemName = aryTemp[2];
                spec = aryTemp[3];
                unit = aryTemp[4];
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Builds the assist-item lookup keyed by id. A repeated id keeps the last entry. A missing
        /// optional field becomes an empty part between tabs, because concatenating null adds
        /// nothing.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dctAssist = new Dictionary<string, string>();

            for (int i = 0; i < jA.Count; i++)
            {
                JObject oAssist = (JObject)jA[i];
                // The value layout is class, code, name, spec and unit. GetAssisItemFromID relies
                // on this order.
                dctAssist[oAssist["id"].ToString()] = 
                     oAssist["ItemClass"]?.ToString()
                    + "\t" + oAssist["code"]?.ToString()
                    + "\t" + oAssist["name"]?.ToString()
                    + "\t" + oAssist["spec"]?.ToString()
                    + "\t" + oAssist["unit"]?.ToString();
            }

            return dctAssist;
        }
        /// <summary>
        /// Adds the voucher field list and an empty VOUCHERRECORDS element. This must run before
        /// AppendVoucherToXML, which looks for that element.
        /// </summary>
        private void AppendVoucherHeaderToXML(string FileName)
		{
			xmldoc.Load(FilePath + FileName + ".xml");
			XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

			Program.AppendXMLNode(xmldoc, root, "VOUCHERFIELD", Program.VOUCHERFIELD);
			XmlElement elem = xmldoc.CreateElement("VOUCHERRECORDS");
			root.AppendChild(elem);

			xmldoc.Save(FilePath + FileName + ".xml");
		}

		/// <summary>
		/// Adds the balance field list and an empty BALRECORDS element. AppendInitBalanceToXML
		/// writes into this element, so this call must come first.
		/// </summary>
		private void AppendInitBalanceVoucherHeaderToXML(string FileName)
		{
			xmldoc.Load(FilePath + FileName + ".xml");
			XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

			Program.AppendXMLNode(xmldoc, root, "BALFIELD", Program.BALFIELD);
			XmlElement elem = xmldoc.CreateElement("BALRECORDS");
			root.AppendChild(elem);

			xmldoc.Save(FilePath + FileName + ".xml");
		}
        /// <summary>
        /// For each row with a non-empty AuxAccItem, requests that item from the service and maps
        /// the AuxAccItem value to the Name field of the reply.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA, string bookid)
        {
            Dictionary<string, string> dctAssist = new Dictionary<string, string>();
            List<string> lstItemIDS = new List<string>();
            for (int i = 0; i < jA.Count; i++)
            {
                Dictionary<string, object> dicAs = new Dictionary<string, object>();
                JObject oAssist = (JObject)jA[i];
                // Each qualifying row costs one HTTP request, so a long list means many round
                // trips.
                if ((string)oAssist["AuxAccItem"] != "")
                {
                    string url_as = Program.IP + "/getassistitem?"
                        + "&etype=" + iType.ToString() + "" + "&AuxAccItem=" + oAssist["AuxAccItem"]?.ToString() + "&bookid=" + bookid + "&username=" + curUsername;
                    WebClient wc_as = new WebClient();
                    wc_as.BaseAddress = url_as;
                    wc_as.Encoding = Encoding.UTF8;
                    wc_as.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
                    string jsonStr_as = null;
                    Stream objStream_as = null; ;
                    StreamReader objReader_as = null;
                    try
                    {
                        objStream_as = wc_as.OpenRead(url_as);
                        objReader_as = new StreamReader(objStream_as);
                        // Escape sequences in the body are turned into their characters before the
                        // JSON is parsed.
                        jsonStr_as = Regex.Unescape(objReader_as.ReadToEnd());
                    }
                    catch (Exception e)
                    {
                    }
                    JObject oAccounts_item = (JObject)JsonConvert.DeserializeObject(jsonStr_as);
                    // A repeated AuxAccItem value overwrites the earlier name.
                    dctAssist[(string)oAssist["AuxAccItem"]] = (string)oAccounts_item["Name"];
                }
            }
            return dctAssist;
        }

        /// <summary>
        /// Parses an amount string into a decimal. Strings containing an uppercase "E" are read as
        /// scientific notation, and an empty string counts as 0.
        /// </summary>
        private decimal ConvertDec(string strData)
        {
            decimal dValue = new decimal();
            // For example, "1.5E-05" gives 0.000015. Other strings go through Convert.ToDecimal,
            // which uses the current culture's number format.
            if (strData.Contains("E"))
            {
                dValue = Convert.ToDecimal(decimal.Parse(strData, System.Globalization.NumberStyles.Float));
            }
            else
            {
                if (strData == "")
                    strData = "0";
                dValue = Convert.ToDecimal(strData);
            }
            return dValue;
        }

        /// <summary>
        /// Writes one VOUCHER record per entry line of each voucher into VOUCHERRECORDS. It depends
        /// on dctWBHS and dctKMFZHS from AppendAccountToXML and on the assist lookup passed in.
        /// </summary>
        private void AppendVoucherToXML(string FileName, JArray oAccounts, Dictionary<string, string> dctASSISTITEMS)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            // The VOUCHERRECORDS element must already exist, which AppendVoucherHeaderToXML
            // ensures.
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");
            JArray oVouchers = oAccounts;
            for (int iVoucher = 0; iVoucher < oVouchers.Count; iVoucher++)// 单张凭证
            {
                JObject oVoucher = (JObject)oVouchers[iVoucher];
                string vdate = oVoucher["voucherDate"].ToString();
                // The period column is the month of voucherDate. The full date string is written
                // unchanged in the next column.
                int imonth1 = Convert.ToDateTime(oVoucher["voucherDate"].ToString()).Month;
                JArray details = (JArray)oVoucher["entrys"];
                // The line number restarts at 1 for each voucher and counts every entry line.
                int inumber = 0;
                for (int i = 0; i < details.Count; i++)// 单张凭证的每个明细行
                {
                    string Currency = "";
                    string FZHSXJBM = "";
                    string FZHSMC = "";
                    string spec = "";
                    string unit = "";
                    string exchangeRate = "";
                    string subAccountDm = "", projectDm = "";
                    decimal iQuantity = 0, iUnitPrice = 0, iOrigAmount = 0, idebit = 0, iCredit = 0, sumamount = 0;
                    JObject detail = (JObject)details[i];
                    inumber = inumber + 1;
                    // The attachment count comes from the voucher, so every line of a voucher
                    // repeats it.
                    string sFZHS = oVoucher["attachedNum"].ToString();
                    string strPerson = "", strAuditer = "", strCashier = "";

                    string strAbs;
                    string kmdm = detail["accountCode"].ToString();
                    string strCur;

                    strAbs = Program.TrimTabKey(detail["summary"].ToString());

                    // Only the first line of a voucher gets the placeholder summary when its
                    // summary is blank. Later blank lines stay empty.
                    if (i == 0 && strAbs.Trim().Length < 1)
                        strAbs = "空摘要";

                    // A foreign-currency subject takes its currency from the subject table and its
                    // rate from the line.
                    if (dctWBHS.TryGetValue(kmdm, out strCur))
                    {
                        Currency = dctWBHS[kmdm];
                        exchangeRate = detail["exchangeRate"].ToString();
                        // A zero rate is written as "1.00". RMB lines fall through to "1" below.
                        if (exchangeRate == "0.000000" || exchangeRate == "0")
                            exchangeRate = "1.00";
                    }
                    else
                    {
                        Currency = "RMB";
                    }
                    exchangeRate = exchangeRate == "" ? "1" : exchangeRate;
                    string strTmpJz;
                    // For a subject with assist accounting, the line's assistId selects the item.
                    // If none is found, a placeholder is used with code "000" and a name made from
                    // "空" plus the class.
                    if (dctKMFZHS.TryGetValue(kmdm, out strTmpJz))
                    {
                        if (detail.Property("assistId") != null && detail["assistId"].ToString() != "")
                        {
                            string sID = detail["assistId"].ToString().Trim();
                            GetAssisItemFromID(sID, ref dctASSISTITEMS, ref FZHSXJBM, ref FZHSMC, ref spec, ref unit);
                        }
                        if (FZHSXJBM == "" && FZHSMC == "")
                        {
                            FZHSMC = "空" + strTmpJz;
                            FZHSXJBM = "000";
                        }
                    }
                    // Without an assist item, the class column is cleared. This also covers
                    // subjects not found in dctKMFZHS.
                    if (FZHSXJBM == "" && FZHSMC == "")
                    {
                        strTmpJz = "";
                    }

                    if (oVoucher.Property("creator") != null && oVoucher["creator"].ToString() != "")
                    {
                        strPerson = oVoucher["creator"].ToString();
                        // Names longer than 20 characters are cut to their first 15.
                        if (strPerson.Length > 20)
                            strPerson = strPerson.Substring(0, 15);
                    }
                    if (oVoucher.Property("auditor") != null && oVoucher["auditor"].ToString() != "")
                    {
                        strAuditer = oVoucher["auditor"].ToString();
                        if (strAuditer.Length > 20)
                            strAuditer = strAuditer.Substring(0, 15);
                    }
                    // The cashier column repeats the auditor.
                    strCashier = strAuditer;
                    if (detail.Property("origAmount") != null && detail["origAmount"].ToString() != "")
                    {
                        iOrigAmount = ConvertDec(detail["origAmount"].ToString());
                    }
                    if (detail.Property("amountDr") != null && detail["amountDr"].ToString() != "")
                    {
                        idebit = ConvertDec(detail["amountDr"].ToString());
                    }
                    if (detail.Property("amountCr") != null && detail["amountCr"].ToString() != "")
                    {
                        iCredit = ConvertDec(detail["amountCr"].ToString());
                    }
                    if (detail.Property("quantity") != null && detail["quantity"].ToString() != "")
                    {
                        iQuantity = Convert.ToDecimal((detail["quantity"].ToString() != "" ? ConvertDec(detail["quantity"].ToString()).ToString() : "0"));
                    }
                    if (detail.Property("price") != null && detail["price"].ToString() != "")
                    {
                        iUnitPrice = decimal.Parse(detail["price"].ToString(), System.Globalization.NumberStyles.Float);
                    }

                    // A foreign-currency line uses the original amount as its amount. An RMB line
                    // uses debit plus credit. For example, debit 100 and credit 0 give 100.
                    if (dctWBHS.TryGetValue(kmdm, out strCur))
                    {
                        sumamount = iOrigAmount;
                    }
                    else
                    {
                        sumamount = iCredit + idebit;
                    }
                    // A zero debit or credit is written as "0" rather than as the decimal's own
                    // text, such as "0.00".
                    string iDrFor = "0";
                    if (!idebit.Equals(decimal.Zero))
                        iDrFor = idebit.ToString();
                    string iCrFor = "0";
                    if (!iCredit.Equals(decimal.Zero))
                        iCrFor = iCredit.ToString();

                    if (Currency == "RMB")
                    {
                        // docCode passes through an integer, so leading zeros disappear, for
                        // example "0007" becomes "7". A non-numeric code throws.
                        Program.AppendXMLNode(xmldoc, root, "VOUCHER", imonth1.ToString() + "\t"
                       + vdate + "\t"
                       + "记" + "\t"
                       + (Convert.ToInt32(oVoucher["docCode"].ToString())).ToString() + "\t"
                       + strAbs + "\t"
                       + kmdm + "\t"
                       + Currency + "\t"
                       + exchangeRate + "\t"
                       + sumamount.ToString() + "\t"
                       + iDrFor + "\t"
                       + iCrFor + "\t"
                       + iQuantity.ToString() + "\t"
                       + iUnitPrice.ToString() + "\t"
                       + strPerson + "\t"
                       + strAuditer + "\t"
                       + strCashier + "\t"
                       + sFZHS + "\t"
                       + "False" + "\t"
                       + subAccountDm + "\t"
                       + projectDm + "\t"
                       + inumber.ToString() + "\t"
                       + strTmpJz + "\t"
                       + FZHSXJBM + "\t"
                       + FZHSMC + "\t"
                       + spec + "\t"
                       + unit + "\t");
                    }
                    else
                    {
                        Program.AppendXMLNode(xmldoc, root, "VOUCHER", imonth1.ToString() + "\t"
                       + vdate + "\t"
                       + "记" + "\t"
                       + (Convert.ToInt32(oVoucher["docCode"].ToString())).ToString() + "\t"
                       + strAbs + "\t"
                       + kmdm + "\t"
                       + Currency + "\t"
                       + exchangeRate + "\t"
                       + sumamount.ToString() + "\t"
                       + iDrFor + "\t"
                       + iCrFor + "\t"
                       + iQuantity.ToString() + "\t"
                       + iUnitPrice.ToString() + "\t"
                       + strPerson + "\t"
                       + strAuditer + "\t"
                       + strCashier + "\t"
                       + sFZHS + "\t"
                       + "False" + "\t"
                       + subAccountDm + "\t"
                       + projectDm + "\t"
                       + inumber.ToString() + "\t"
                       + strTmpJz + "\t"
                       + FZHSXJBM + "\t"
                       + FZHSMC + "\t"
                       + spec + "\t"
                       + unit + "\t");
                    }
                }
            }

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes opening balances for each account row as two BAL records. The first record
        /// carries the account's currency and the second carries "*". Both records are dated at the
        /// start year and month taken from StartPeriod.
        /// </summary>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod, string bookId)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//BALRECORDS");
            // StartPeriod is year times 100 plus month. For example, 202301 gives year 2023 and
            // month 1.
            int StartYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int StartMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4,2));
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAccount = (JObject)oAccounts[i];
                // The summary row named "合计" is skipped.
                if (oAccount["accountName"].ToString() == "合计")
                    continue;
                string FZHSXJBM = "";
                string FZHSMC = "";
                string spec = "";
                string unit = "";
                string strTmpJz;
                string strAcctCode = oAccount["accountCode"].ToString();
                if (dctKMFZHS.TryGetValue(strAcctCode, out strTmpJz))
                {
                    string sID = "";
                    // An id field counts only when its value is not empty. When several id fields
                    // have values, the last one checked wins: exCalc1, then inventoryId, and so on.
                    if (oAccount.Property("customerId") != null && oAccount["customerId"].ToString() != "")
                        sID = oAccount["customerId"].ToString().Trim();
                    if (oAccount.Property("supplierId") != null && oAccount["supplierId"].ToString() != "")
                        sID = oAccount["supplierId"].ToString().Trim();
                    if (oAccount.Property("personId") != null && oAccount["personId"].ToString() != "")
                        sID = oAccount["personId"].ToString().Trim();
                    if (oAccount.Property("projectId") != null && oAccount["projectId"].ToString() != "")
                        sID = oAccount["projectId"].ToString().Trim();
                    if (oAccount.Property("inventoryId") != null && oAccount["inventoryId"].ToString() != "")
                        sID = oAccount["inventoryId"].ToString().Trim();
                    if (oAccount.Property("exCalc1") != null && oAccount["exCalc1"].ToString() != "")
                        sID = oAccount["exCalc1"].ToString().Trim();
                    GetAssisItemFromID(sID, ref dctASSISTITEMS, ref FZHSXJBM, ref FZHSMC, ref spec, ref unit);
                    // The placeholder is used only when an id was given but no item was found.
                    // With no id at all, the assist columns stay empty.
                    if (FZHSXJBM == "" && FZHSMC == "" && sID != "")
                    {
                        FZHSMC = "空" + strTmpJz;
                        FZHSXJBM = "000";
                    }
                }
                if (FZHSXJBM == "" && FZHSMC == "")
                {
                    strTmpJz = "";
                }

                bool bDR;
                decimal dbeginAmount = 0, dbeginOrigAmount = 0, idebit = 0, iCredit = 0, dbeginQuantity = 0, sumamount = 0, qamount = 0;
                string strCur;
                string Currency = "";
                string kmdm = strAcctCode;
                // Only the exact text "借" counts as the debit side. Every other direction is
                // treated as credit.
                bDR = oAccount["directionName"].ToString() == "借";
                if (dctWBHS.TryGetValue(kmdm, out strCur))
                {
                    Currency = dctWBHS[kmdm];
                }
                else
                {
                    Currency = "RMB";
                }

                // A value that fails to parse stops the balance export with an error.
                try
                {
                    // The property text includes its name, so it is never empty. The inner test is
                    // what turns an empty value into 0.
                    if (oAccount.Property("amountCr") != null && oAccount.Property("amountCr").ToString() != "")
                    {
                        iCredit = Convert.ToDecimal(oAccount["amountCr"].ToString() == "" ? "0" : oAccount["amountCr"].ToString());
                    }
                    if (oAccount.Property("amountDr") != null && oAccount.Property("amountDr").ToString() != "")
                    {
                        idebit = Convert.ToDecimal(oAccount["amountDr"].ToString() == "" ? "0" : oAccount["amountDr"].ToString());
                    }
                    if (oAccount.Property("beginAmount") != null && oAccount.Property("beginAmount").ToString() != "")
                    {
                        dbeginAmount = Convert.ToDecimal(oAccount["beginAmount"].ToString() == "" ? "0" : oAccount["beginAmount"].ToString());
                    }
                    if (oAccount.Property("beginOrigAmount") != null && oAccount.Property("beginOrigAmount").ToString() != "")
                    {
                        dbeginOrigAmount = Convert.ToDecimal(oAccount["beginOrigAmount"].ToString() == "" ? "0" : oAccount["beginOrigAmount"].ToString());
                    }
                    if (oAccount.Property("beginQuantity") != null && oAccount.Property("beginQuantity").ToString() != "")
                    {
                        dbeginQuantity = Convert.ToDecimal(oAccount["beginQuantity"].ToString() == "" ? "0" : oAccount["beginQuantity"].ToString());
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                // sumamount and qamount are never changed, so they are written as 0. A debit
                // balance fills the debit-side begin columns. A credit balance fills the credit
                // side with the amount and original amount negated, for example 500 becomes -500,
                // while the quantity keeps its sign.
                Program.AppendXMLNode(xmldoc, root, "BAL", StartYear.ToString() + "\t"
                    + StartMonth.ToString() + "\t"
                    + strAcctCode + "\t"
                    + Currency + "\t"
                    + idebit.ToString() + "\t"
                    + idebit.ToString() + "\t"
                    + sumamount.ToString() + "\t"
                    + iCredit.ToString() + "\t"
                    + iCredit.ToString() + "\t"
                    + qamount.ToString() + "\t"
                    + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t"
                    + (bDR ? dbeginOrigAmount.ToString() : "0") + "\t"
                    + (bDR ? dbeginAmount.ToString() : "0") + "\t"
                    + (bDR ? dbeginQuantity.ToString() : "0") + "\t"
                    + (bDR ? "0" : (dbeginOrigAmount * -1).ToString()) + "\t"
                    + (bDR ? "0" : (dbeginAmount * -1).ToString()) + "\t"
                    + (bDR ? "0" : dbeginQuantity.ToString()) + "\t"
                    + strTmpJz + "\t"
                    + FZHSXJBM + "\t"
                    + FZHSMC + "\t"
                    + spec + "\t"
                    + unit + "\t");
                // This record is the same as the one above except that the currency column is "*".
                Program.AppendXMLNode(xmldoc, root, "BAL", StartYear.ToString() + "\t"
                    + StartMonth.ToString() + "\t"
                    + strAcctCode + "\t"
                    + "*" + "\t"
                    + idebit.ToString() + "\t"
                    + idebit.ToString() + "\t"
                    + sumamount.ToString() + "\t"
                    + iCredit.ToString() + "\t"
                    + iCredit.ToString() + "\t"
                    + qamount.ToString() + "\t"
                    + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t"
                    + (bDR ? dbeginOrigAmount.ToString() : "0") + "\t"
                    + (bDR ? dbeginAmount.ToString() : "0") + "\t"
                    + (bDR ? dbeginQuantity.ToString() : "0") + "\t"
                    + (bDR ? "0" : (dbeginOrigAmount * -1).ToString()) + "\t"
                    + (bDR ? "0" : (dbeginAmount * -1).ToString()) + "\t"
                    + (bDR ? "0" : dbeginQuantity.ToString()) + "\t"
                    + strTmpJz + "\t"
                    + FZHSXJBM + "\t"
                    + FZHSMC + "\t"
                    + spec + "\t"
                    + unit + "\t");
            }


            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Writes one FIXEDASSETS record per asset, then one FIXEDASSETSGROUP record per asset
        /// class. The file is saved after each part.
        /// </summary>
        private void AppendFixedAssetToXML(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement elem = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            Dictionary<string, Dictionary<string, string>> dics = new Dictionary<string, Dictionary<string, string>>();
            foreach (JObject assetsObj in array)
            {
                string seq = assetsObj["seq"].ToString();
                // The "合计" row ends the loop, so any row after it is ignored.
                if (seq == "合计")
                {
                    break;
                }
                // When the isDraft field is present, only assets with isDraft "1" are exported.
                // Rows without the field are kept.
                if (assetsObj.ContainsKey("isDraft"))
                {
                    if (assetsObj["isDraft"].ToString() != "1")
                    {
                        continue;
                    }

                }
                Dictionary<string, string> dic = new Dictionary<string, string>();
                string assetClassId = "";
                if (assetsObj.Property("assetClassId") != null && assetsObj.Property("assetClassId").ToString() != "")
                {
                    assetClassId = assetsObj["assetClassId"].ToString() == "" ? "0" : assetsObj["assetClassId"].ToString();
                }
                string typeName = "";
                // The salvage rate arrives as a percentage. For example, 5 becomes 0.05, which is
                // also written as the remain rate.
                double salvageRate = Convert.ToDouble(assetsObj["salvageRate"].ToString())/100;
                string remainRate = salvageRate.ToString();
                // Class ids 35 to 39 get fixed type names. Any other id, including an empty one,
                // is written as other fixed assets.
                switch (assetClassId)
                {
                    case "35":
                        typeName = "房屋、建筑物";
                        break;
                    case "36":
                        typeName = "机器设备";
                        break;
                    case "37":
                        typeName = "办公家具";
                        break;
                    case "38":
                        typeName = "运输工具";
                        break;
                    case "39":
                        typeName = "电子设备";
                        break;
                    default:
                        typeName = "其他固定资产";
                        break;
                }
                string sName = Program.TrimTabKey(assetsObj["name"].ToString());
                string sDept = assetsObj["departmentName"].ToString() == "" ? "公司" : assetsObj["departmentName"].ToString();
                string sStartDate = assetsObj["buyDate"].ToString();
                string sSt = assetsObj["isDraftName"].ToString();
                double iEstLife = int.Parse(assetsObj["deprMonth"].ToString());
                string vAccount = "";
                if (assetsObj.Property("assetClassVsAccountStr") != null && assetsObj.Property("assetClassVsAccountStr") .ToString() != "")
                {
                    vAccount = assetsObj["assetClassVsAccountStr"].ToString();
                }
                // Only the text before the first space is kept. For example, "1601 name" becomes
                // "1601", and an empty value stays empty.
                string[] account = Regex.Split(vAccount, " ", RegexOptions.IgnoreCase);
                vAccount = account[0];
                string dAccount = "";
                if (assetsObj.Property("depreciationVsAccountStr") != null && assetsObj.Property("depreciationVsAccountStr").ToString() != "")
                {
                    dAccount = assetsObj["depreciationVsAccountStr"].ToString();
                }
                string[] account1 = Regex.Split(dAccount, " ", RegexOptions.IgnoreCase);
                dAccount = account1[0];
                string cAccount = "";
                if (assetsObj.Property("chargeVsAccountStr") != null && assetsObj.Property("chargeVsAccountStr").ToString() != "")
                {
                    cAccount = assetsObj["chargeVsAccountStr"].ToString();
                }
                string[] account2 = Regex.Split(cAccount, " ", RegexOptions.IgnoreCase);
                cAccount = account2[0];
                decimal iValue = Convert.ToDecimal(assetsObj["origValue"].ToString());
                double initAccuDepreciation = Convert.ToDouble(assetsObj["initAccuDepreciation"].ToString());
                double accuDepreciation = Convert.ToDouble(assetsObj["accuDepreciation"].ToString());
                string sRem = Math.Round(initAccuDepreciation, 2).ToString();
                int iCurLife = int.Parse(assetsObj["hasDeprMonths"].ToString());
                double iValues = Convert.ToDouble(iValue);
                int initDeprMonths = int.Parse(assetsObj["initDeprMonths"].ToString());
                decimal iCurDepreciation = 0;
                // A zero life gives zero monthly depreciation. sRem then stays the rounded initial
                // accumulated depreciation.
                if (iEstLife == 0)
                {
                    iCurDepreciation = 0;
                }
                else
                {
                    // With no depreciation months at the start, or with every month already
                    // counted there, depreciation is value ÷ life × (1 − rate). For example, 12000
                    // over 60 months at 0.05 gives 190.
                    if (initDeprMonths == 0 || iEstLife == initDeprMonths)
                    {
                        iCurDepreciation = Convert.ToDecimal(Math.Round((iValues / iEstLife) * (1 - salvageRate), 2));
                    }
                    else
                    {
                        // Otherwise the remaining depreciable amount is spread over the remaining
                        // months. For example, (12000 × 0.95 − 2280) ÷ (60 − 12) gives 190.
                        iCurDepreciation = Convert.ToDecimal(Math.Round(((iValues * (1 - salvageRate) - initAccuDepreciation) / (iEstLife - initDeprMonths)), 2));
                    }

                    double dCurDepre = Convert.ToDouble(iCurDepreciation);
                    // The written accumulated figure is accumulated depreciation minus one month's
                    // depreciation. For example, 950 − 190 gives 760.
                    sRem = (Convert.ToDecimal(Math.Round(accuDepreciation - dCurDepre, 2))).ToString();

                }
                // A missing asset, depreciation or expense account falls back to "1601".
                if (vAccount == "")
                    vAccount = "1601";
                if (dAccount == "")
                    dAccount = "1601";
                if (cAccount == "")
                    cAccount = "1601";
                Program.AppendXMLNode(xmldoc, elem, "FIXEDASSETS", seq + "\t" + sName + "\t" + typeName + "\t"
                                + sDept + "\t"
                                 + sStartDate + "\t"
                                 + "" + "\t"
                                 + sSt + "\t"
                                 + "平均年限法" + "\t"
                                 + iEstLife.ToString() + "\t"
                                 + remainRate + "\t"
                                 + vAccount + "\t"
                                 + dAccount + "\t"
                                 + cAccount + "\t"
                                 + iValue.ToString() + "\t"
                                 + iCurLife.ToString() + "\t"
                                 + sRem + "\t"
                                 + iCurDepreciation.ToString() + "\t");
                // Group data is keyed by class id, so the last asset of each class sets that
                // class's group record.
                dic["assetsType"] = assetClassId;
                dic["typeName"] = typeName;
                dic["remainType"] = "平均年限法";
                dic["remainRate"] = remainRate;
                dics[assetClassId] = dic;
            }
            root.AppendChild(elem);
            xmldoc.Save(FilePath + FileName + ".xml");
            // The group part is added after the first save. The final save below writes both
            // parts.
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSGROUP", Program.FIXEDASSETSGROUP);
            XmlElement elemG = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");

            foreach (string key in dics.Keys)
            {
                Program.AppendXMLNode(xmldoc, elemG, "FIXEDASSETSGROUP", dics[key]["assetsType"].ToString() + "\t" + dics[key]["typeName"].ToString() + "\t" + dics[key]["remainType"].ToString() + "\t" + dics[key]["remainRate"].ToString());
            }
            root.AppendChild(elemG);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        #endregion
        #endregion
        #region office
        /// <summary>
        /// Runs the whole export for one book into AcctName.xml. It returns "True" on success. On
        /// failure it returns a short code naming the step and whether the request ("url") or the
        /// processing ("data") failed. Login must have set curUsername and FilePath first.
        /// </summary>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            bool Tbool = true;
            // get account info
            string url = Program.IP + "/getacct?" + "bookid=" + bookId+"&" + "etype=" + iType+"&" + "username="+curUsername;
            // One WebClient is reused for every request in this export.
            WebClient webClient = new WebClient();
            webClient.BaseAddress = url;
            webClient.Encoding = Encoding.UTF8;
            webClient.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream objStream = null; ;
            StreamReader objReader = null;
            try
            {
                objStream = webClient.OpenRead(url);
                objReader = new StreamReader(objStream);
            }
            catch (Exception e)
            {
                return "账套信息url";
            }
            // After unescaping, a bare None followed by a comma is replaced with JSON null so that
            // the parser accepts it.
            string jsonStr = Regex.Unescape(objReader.ReadToEnd());
            jsonStr = jsonStr.Replace(@"None,", "null,");
            JObject o1 = (JObject)JsonConvert.DeserializeObject(jsonStr);
            // The period date loses its dashes. For example, "2023-05" gives 202305 as iCurrDate.
            string st = o1["periodDate"].ToString().Replace("-", "");
            int iCurrYear = Convert.ToInt32(st.Trim().Substring(0, 4));
            int iCurrDate = iCurrYear * 100 + Convert.ToInt32(st.Trim().Substring(4));
            int sy= Convert.ToInt32(o1["enabledYear"]);
            int sm = Convert.ToInt32(o1["enabledMonth"]);
            // The start period is year times 100 plus month. For example, 2023 and 1 give 202301.
            // Both values are stored back into o1 for CreateExportXMLFile.
            int iStartDate = sy * 100+ sm;
            o1["startdate"] = iStartDate;
            o1["currentdate"] = st;
            try
            {
                CreateExportXMLFile(AcctName, o1);// xml创建文件
            }
            catch (Exception e)
            {
                return "账套信息data";
            }
            // get subject info
            url = Program.IP + "/getsubject?" + "bookid=" + bookId + "&" + "etype=" + iType.ToString() + "&" + "username=" + curUsername;
            try
            {
                objStream = webClient.OpenRead(url);
                objReader = new StreamReader(objStream);
                jsonStr = Regex.Unescape(objReader.ReadToEnd());
            }
            catch (Exception e)
            {
                return "科目信息url";
            }
            int iMaxLevel = 0;
            string AcctLvStr = "";
            JObject oAccounts_tem;
            JArray oAccounts;
            try
            {
                // An empty subject reply skips the subject records but still writes the level
                // information, with 0 and "".
                if (jsonStr != "")
                {
                    oAccounts = JArray.Parse(jsonStr);
                    AppendAccountToXML(AcctName, oAccounts, ref iMaxLevel, ref AcctLvStr);
                }
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);// 添加会计层级等其他信息
            }
            catch (Exception e)
            {
                return "科目信息data";
            }
            // currency info
            url = Program.IP + "/getcurrency?" + "bookid=" + bookId + "&" + "etype=" + iType.ToString() + "&" + "username=" + curUsername;
            try
            {
                objStream = webClient.OpenRead(url);
                objReader = new StreamReader(objStream);
                jsonStr = Regex.Unescape(objReader.ReadToEnd());
            }
            catch (Exception e)
            {
                return "币别url";
            }
            // If the currency reply does not parse, a dialog shows the text so it can be edited.
            // The edited text is parsed again, and a second failure is not caught here.
            if (jsonStr != "")
            {
                try
                {
                    oAccounts_tem = (JObject)JsonConvert.DeserializeObject(jsonStr);
                    oAccounts = (JArray)oAccounts_tem["value"]["list"];
                }
                catch
                {
                    JSONError frm = new JSONError(jsonStr);
                    frm.ShowDialog();
                    jsonStr = frm.richTextBox.Text;
                    oAccounts_tem = (JObject)JsonConvert.DeserializeObject(jsonStr);
                    oAccounts = (JArray)oAccounts_tem["value"]["list"];
                }
                try
                {
                    AppendCurrencyToXML(AcctName, oAccounts);
                }
                catch (Exception e)
                {
                    return "币别data";
                }
            }

            // AssistItemclass info
            url = Program.IP + "/getassistitem?" + "bookid=" + bookId + "&" + "etype=" + iType.ToString()+ "&" + "username=" + curUsername;
            // The assist lookup is reset so that items from an earlier export are not reused.
            dctASSISTITEMS = new Dictionary<string, string>();
            try
            {
                objStream = webClient.OpenRead(url);
                objReader = new StreamReader(objStream);
                jsonStr = Regex.Unescape(objReader.ReadToEnd());
            }
            catch (Exception e)
            {
                return "辅助核算url";
            }
            // Backslashes left after unescaping become spaces before parsing.
            jsonStr = jsonStr.Replace(@"\", " ");
            jsonStr = jsonStr.Replace(@"None,", "null,");
            if (jsonStr.Length > 0)
            {
                oAccounts = (JArray)JsonConvert.DeserializeObject(jsonStr);
                dctASSISTITEMS = GetAssistItems(oAccounts);
            }
            try
            {
                AppendVoucherHeaderToXML(AcctName);// xml添加EXPDATA 和VOUCHERFIELD节点
            }
            catch (Exception e)
            {
                return "辅助核算data";
            }
            // voucher info
            int vstartdate = iStartDate;
            // Vouchers are requested one period at a time, from the start period up to iCurrDate.
            while (true)
            {
                // The bound is checked before the month rollover. For example, with current period
                // 202402, 202313 passes this check and is then turned into 202401.
                if (vstartdate > iCurrDate)
                {
                    break;
                }
                int index = 0;
                int indexOffset = 500;
                int iCurYear = Convert.ToInt32(vstartdate.ToString().Substring(0, 4));
                int iCurMonth = Convert.ToInt32(vstartdate.ToString().Substring(4,2));
                // Incrementing past December gives month 13. This block moves it to January of the
                // next year, for example 202313 becomes 202401.
                if (iCurMonth >= 13)
                {
                    vstartdate = (iCurYear + 1) * 100 + 1;
                    iCurYear = iCurYear + 1;
                    iCurMonth = 1;
                }
                // Each request sends both the period being read and the book's current period.
                url = Program.IP + "/getvoucher?bookid=" + bookId + "&period=" + vstartdate.ToString() + "&currentperiod=" + st.ToString() + "&etype=" + iType.ToString() + "&username="+ curUsername;
                try
                {
                    objStream = webClient.OpenRead(url);
                    objReader = new StreamReader(objStream);
                    jsonStr = Regex.Unescape(objReader.ReadToEnd());

                }
                catch (Exception e)
                {
                    Tbool = true;
                    // Up to 10 retries, made even after one succeeds. If all fail, the export
                    // stops with an error code.
                    for (int i = 1; i <= 10; i++)
                    {
                        try
                        {
                            objStream = webClient.OpenRead(url);
                            objReader = new StreamReader(objStream);
                            jsonStr = Regex.Unescape(objReader.ReadToEnd());
                            Tbool = false;
                        }
                        catch (Exception e1)
                        {

                        }
                    }
                    if (Tbool)
                    {
                        return "凭证url";
                    }
                }
                jsonStr = Program.jsonString(jsonStr);
                // An empty reply or an empty array means the month has no vouchers, and the loop
                // moves on.
                if (jsonStr != "" && jsonStr != "[]")
                {
                    JArray oAccounts_t = new JArray();
                    try
                    {
                        oAccounts = (JArray)JsonConvert.DeserializeObject(jsonStr);
                    }
                    catch
                    {
                        JSONError frm = new JSONError(jsonStr);
                        frm.ShowDialog();
                        jsonStr = frm.richTextBox.Text;
                        oAccounts = (JArray)JsonConvert.DeserializeObject(jsonStr);
                    }
                    try
                    {
                        AppendVoucherToXML(AcctName, oAccounts, dctASSISTITEMS);// xml添加凭证
                    }
                    catch (Exception e)
                    {
                        return "凭证data";
                    }
                }
                // Moves to the next month number. The rollover above handles the month after
                // December.
                vstartdate ++;
            }

            // The balance header goes in after all vouchers, so BALRECORDS follows VOUCHERRECORDS
            // in the file.
            AppendInitBalanceVoucherHeaderToXML(AcctName);
            long accountTypeId = 0;
            // The loop body runs once, with accountTypeId 5000010001.
            for (int m = 1; m <= 1; m++)
            {
                 accountTypeId = 5000010000;
                accountTypeId+=m;

                url = Program.IP + "/getbalanceinit?" + "bookid=" + bookId + "&" + "startYear=" + sy.ToString() + "&" + "accountTypeId=" + accountTypeId.ToString() + "&" + "etype=" + iType.ToString() + "&" + "username=" + curUsername;
                try
                {
                    objStream = webClient.OpenRead(url);
                    objReader = new StreamReader(objStream);
                    jsonStr = Regex.Unescape(objReader.ReadToEnd());

                }
                catch (Exception e)
                {
                    return "余额信息url";
                }
                jsonStr = Program.jsonString(jsonStr);
                try
                {
                    o1 = (JObject)JsonConvert.DeserializeObject(jsonStr);
                }
                catch
                {
                    JSONError frm = new JSONError(jsonStr);
                    frm.ShowDialog();
                    jsonStr = frm.richTextBox.Text;
                    o1 = (JObject)JsonConvert.DeserializeObject(jsonStr);
                }
                try
                {
                    // If value is missing, the indexer throws and the balance step is skipped. If
                    // value exists without dataList, the result is null, which the next check
                    // skips.
                    oAccounts = (JArray)o1["value"]["dataList"];
                }
                catch (Exception e)
                {
                  
                    continue;
                }
                if (oAccounts != null)
                {
                    try
                    {
                        AppendInitBalanceToXML(AcctName, oAccounts, iStartDate, bookId);
                    }
                    catch (Exception e)
                    {
                        return "余额信息data";
                    }
                }
            }
            //kJFixedAsset

            url = Program.IP + "/getfixedassets?" + "bookid=" + bookId + "&" + "iPeriod=" + st.ToString() + "&" + "etype=" + iType.ToString() + "&" + "username=" + curUsername;
            try
            {
                objStream = webClient.OpenRead(url);
                objReader = new StreamReader(objStream);
                jsonStr = Regex.Unescape(objReader.ReadToEnd());

            }
            catch (Exception e)
            {
                return "固定资产类别url";
            }
            jsonStr =  Program.jsonString(jsonStr);
            // This parse is outside any handler, so malformed fixed-asset JSON propagates out of
            // the method.
            o1 = (JObject)JsonConvert.DeserializeObject(jsonStr);
            try
            {
                oAccounts = (JArray)o1["value"]["assetList"];
                if (oAccounts != null)

                    AppendFixedAssetToXML(AcctName, oAccounts);
            }
            catch (Exception e)
            {
                return "固定资产类别data";
            }

            // The literal "True" marks success, unlike Login, which returns an empty string on
            // success.
            return "True";
        }
        /// <summary>
        /// Always returns false, so this exporter never asks for a verification picture.
        /// </summary>
        bool IAcctExporter.DisplayVerifyPic(ref PictureBox pbVerify)
        {
            return false;
        }

        #endregion
    }
}
