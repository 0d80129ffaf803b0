/*
 * Downloads one account book from the remote service at Program.IP and writes it into a single XML
 * file under a per-user folder. Login sends the credentials, fills a ListView with the returned
 * books and sets FilePath. ExportOneAcct then fetches, in a fixed order, the book header,
 * subjects, assist items, vouchers period by period, opening balances and fixed assets. Each step
 * reloads the file into xmldoc, appends one section and saves it. Later steps read maps that
 * earlier steps fill (padded codes, subject-to-assist-type, assist item records), so the order
 * matters. Each failure returns a short tag naming the failed step; success returns "True".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.ComponentModel.Design;
using System.Drawing;

namespace ObvaLor
{
    /// <summary>
    /// Export state is kept in instance fields (xmldoc, the code and assist maps, KJType,
    /// FilePath). One instance therefore holds one export at a time: a second export that runs in
    /// parallel would overwrite the maps and the document of the first.
    /// </summary>
    public class CNNYDZExporter : IAcctExporter
    {
        /// <summary>
        /// Sent as the etype query parameter in every URL built in this class: verify picture,
        /// login and each export request.
        /// </summary>
        private int iType = 16;
        /// <summary>
        /// CreateExportXMLFile sets this from the book's "accounting" field. AppendAccountToXML
        /// reads it to choose between two category lookups. Other "accounting" values leave it
        /// unchanged, so it keeps the default or whatever the previous export on this instance set.
        /// </summary>
        private int KJType = 1;//1会计准则 3小企业准则
        /// <summary>
        /// Cleared and refilled by AppendAccountToXML. The key is the trimmed original subject
        /// code, the value the name of its first auxiliary type. The voucher and balance steps look
        /// codes up here to decide whether a row gets assist-item columns.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS = new Dictionary<string, string>();//科目-辅助核算标识
        /// <summary>
        /// Filled by GetAssistItems from the assist-item response. The key is the item id, the
        /// value a five-field tab-joined record: class, code, name, spec, unit. GetAssisItemFromID
        /// splits this record.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS = new Dictionary<string, string>();//辅助核算详细信息
        /// <summary>
        /// ExportOneAcct replaces this with the result of GetMaxLevelLen: subject level to its
        /// longest code length. AppendAccountToXML also stores 0 under key 0.
        /// </summary>
        private Dictionary<int, int> dctLevel = new Dictionary<int, int>();
        /// <summary>
        /// Maps an original subject code to its zero-padded form. It holds only codes shorter than
        /// the length of their level, so vouchers and balances can rewrite those codes the same way
        /// the subject list did.
        /// </summary>
        private Dictionary<string, string> dctKMDM = new Dictionary<string, string>();
        private string curUsername;
        /// <summary>
        /// Holds the password after the percent replacements done in Login, not the raw text the
        /// user typed.
        /// </summary>
        private string curPassword;
        private string priseno = "";
        private string ssername = "";
        private string FilePath;
        /// <summary>
        /// Created by CreateExportXMLFile. Each Append method calls Load on it, so
        /// CreateExportXMLFile has to run first or those calls hit a null document.
        /// </summary>
        private XmlDocument xmldoc;
        private XmlElement xmlelem;

        /// <summary>
        /// 显示验证码
        /// </summary>
        /// <param name="pbVerify"></param>
        /// <returns></returns>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            // The URL carries only etype. The same verification code is later passed to Login as
            // the verifycode parameter.
            string url = Program.IP + "/getverifypic?etype=" + iType.ToString();
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.UserAgent = "Mozilla/6.0 (MSIE 6.0; Windows NT 5.1; Natas.Robot)";
            // The timeout is in milliseconds, so 3000 gives the request three seconds. GetResponse
            // throws on timeout or an HTTP error status, and nothing here catches it, so the
            // caller receives the exception.
            request.Timeout = 3000;
            WebResponse response = request.GetResponse();
            // Only an image content type is decoded. Any other type, such as a text or JSON error
            // body, returns false and leaves the PictureBox unchanged.
            if (response.ContentType.ToLower().StartsWith("image/"))
            {
                using (Stream stream = response.GetResponseStream())
                {
                    pbVerify.Image = Image.FromStream(stream);
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// 初始化账套列表记录
        /// </summary>
        /// <param name="ja"></param>
        /// <param name="lvAcct"></param>
        private void RefreshAcctList(JArray ja, ref ListView lvAcct, string sID, string sAcctName,string sUserID)
        {
            // The old rows are removed first, so the list shows only the books from the latest
            // response. BeginUpdate and EndUpdate stop redrawing while rows are added one by one.
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            for (int i = 0; i < ja.Count; i++)
            {
                //忽略： 未绑定账套的鉴权账户; 非代账公司账套
                //Json 文件crmCompanyName后多一个回车符号' '
                JObject jo = null;
                // An element that is not a JSON object makes the cast throw. It is skipped here
                // instead of stopping the whole list.
                try
                {
                    jo = (JObject)ja[i];
                }
                catch (Exception ex)
                {
                    continue;
                }
                ListViewItem lvitem = new ListViewItem();
                // An entry whose id field is empty gets no row. The id becomes the row text, which
                // the export later uses as the book id.
                if (jo[sID].ToString() != "")
                {
                    lvitem.Text = jo[sID].ToString();
                    // Newlines in the book name become spaces. This handles the stray line break
                    // after the company name that the earlier comment describes.
                    string sc = jo[sAcctName].ToString().Replace('\n',' ');
                    // When the customer name differs, it is appended to the display name. For
                    // example, book "A" with customer "B" becomes "A--客户名(B)". When the two are
                    // the same, the name is left alone.
                    if (jo["customerName"].ToString() != sc)
                        sc = sc + "--客户名(" + jo["customerName"].ToString() + ")";
                    //导出名不允许有如下字符
                    sc = sc.Replace('.', ' ');
                    // Together with the dot replacement above, '?' and '*' become spaces. For
                    // example "A.B?" turns into "A B ".
                    sc = sc.Replace('?', ' ');
                    sc = sc.Replace('*', ' ');
                    // Columns are: text = book id, then the 1-based position in the JSON array,
                    // the display name and the user or source field. Because the position comes
                    // from i, skipped entries leave gaps in the numbering.
                    lvitem.SubItems.Add((i + 1).ToString());
                    lvitem.SubItems.Add(sc);
                    lvitem.SubItems.Add(jo[sUserID].ToString());
                    lvAcct.Items.Add(lvitem);
                }
            }
            lvAcct.EndUpdate();

        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="lvAcct"></param>
        /// <returns></returns>
        public string Login(string username, string password, ref ListView lvAcct,string enterpriseno="",string verifycode = "")
        {
            //http请求中的Url中的！=？/% &#加密
            password = password.Replace("+", "%2B").Replace(" ", "%20").Replace("/", "%2F").Replace("?", "%3F").Replace("#", "%23").Replace("&", "%26");
            curUsername = username;
            curPassword = password;
            ssername = username;
            priseno = enterpriseno;

            // The password has already had +, space, /, ?, # and & replaced by percent codes.
            // Uri.EscapeDataString then escapes again, so those '%' signs themselves go out as
            // "%25". For example "a+b" becomes "a%2Bb" and then "a%252Bb" in the URL. The verify
            // code is not escaped.
            string url = Program.IP + "/login?loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&verifycode=" + verifycode + "&etype=" + iType.ToString();
            string responseMsg = "";
            try
            {
                // Any exception from CommonLogin is shown to the user and reported as "LoginZWY",
                // which the existing comment marks as an aborted login.
                responseMsg = CommonUtils.CommonLogin(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";//登录中止
            }
            // The service answers with the literal body "555" for a wrong username or password.
            // That body is not JSON, so it is checked before parsing.
            if (responseMsg == "555") {
                MessageBox.Show("诺诺云账号密码不正确");
                return "LoginFail";
            }
            // Replaces " None" with "null", so Python-style None values such as ": None" become
            // ":null" and parse as JSON null.
            responseMsg = responseMsg.Replace(" None", "null");
            JObject jo = null;
            JArray ja = null;
            // The body must be a JSON array of books. Any other shape makes the cast or the parse
            // throw, and this method does not catch that.
            ja = (JArray)JsonConvert.DeserializeObject(responseMsg);

            RefreshAcctList(ja, ref lvAcct, "accountId", "accountName", "accountSource");
            // Set only after a successful parse. An empty string return value means success to the
            // caller.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            return "";
        }

        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            // A fresh document replaces any earlier one, so each export starts a new file.
            // Sections appended later are loaded from disk, not kept only in memory.
            xmldoc = new XmlDocument();
            XmlDeclaration xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            // Both the AIS name and the company name get the export file name, which is the book
            // name passed in.
            Program.AppendXMLNode(xmldoc, xn, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, xn, "COMANYNAME", FileName);
            int iYear = Convert.ToInt32(oBaseInfo["year"].ToString());
            int iMonth = Convert.ToInt32(oBaseInfo["month"].ToString());
            // yyyymm plus "01". For example year 2023 and month 4 give 202304 and then "20230401".
            Program.AppendXMLNode(xmldoc, xn, "STARTDATE", (iYear * 100 + iMonth).ToString() + "01");
            Program.AppendXMLNode(xmldoc, xn, "STARTPERIOD", iMonth.ToString());
            int iYearNow = Convert.ToInt32(oBaseInfo["currentYear"].ToString());
            int iMonthNow = Convert.ToInt32(oBaseInfo["currentMonth"].ToString());
            Program.AppendXMLNode(xmldoc, xn, "CURRYEAR", iYearNow.ToString());
            Program.AppendXMLNode(xmldoc, xn, "CURRPERIOD", iMonthNow.ToString());
            Program.AppendXMLNode(xmldoc, xn, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, xn, "SOFTNAME", "诺诺云代账");
            Program.AppendXMLNode(xmldoc, xn, "SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, xn, "ISNEW", "1");
            Program.AppendXMLNode(xmldoc, xn, "PERIODBYMONTH", "1");
            // The book is marked closed, and the cash, bank, asset, depreciation and profit
            // subject codes are fixed values, not read from the book data.
            Program.AppendXMLNode(xmldoc, xn, "CLOSED", "True");
            Program.AppendXMLNode(xmldoc, xn, "CASHACCT", "1001");
            Program.AppendXMLNode(xmldoc, xn, "BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, xn, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, xn, "DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, xn, "EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, xn, "EARNDIVACCT", "3104");
            // "4" maps to DBTYPE "XQY.Normal" with KJType 1, and "3" maps to "MF.Normal" with
            // KJType 3. Any other value is written as DBTYPE unchanged.
            string sDBTYPE = oBaseInfo["accounting"].ToString();
            switch (sDBTYPE)
            {
                case "4": sDBTYPE = "XQY.Normal";
                    KJType = 1;
                    break;
                case "3": sDBTYPE = "MF.Normal";
                    KJType = 3;
                    break;
            }
            Program.AppendXMLNode(xmldoc, xn, "DBTYPE", sDBTYPE);

            Program.AppendXMLNode(xmldoc, xn, "PERIODCOUNT", "12");
            // Gregorian leap rule. 2000 and 2024 are leap years, 1900 is not. It decides whether
            // PERIOD2 ends on the 28th or the 29th.
            bool IsLeapYear = (iYear % 400 == 0) || (iYear % 4 == 0 && iYear % 100 != 0);
            for (int i = 1; i <= 12; i++)
            {
                // All twelve periods use the start year only. For year 2023, month 3 gives
                // "3,20230301,20230331" and month 11 gives "11,20231101,20231130". The two-digit
                // month comes from padding months below 10 with "0".
                if (i == 1 || i == 3 || i == 5 || i == 7 || i == 8 || i == 10 || i == 12)
                    Program.AppendXMLNode(xmldoc, xn, "PERIOD" + i.ToString(), i.ToString() + "," + iYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "31");
                else if (i == 2)
                {
                    if (IsLeapYear)
                        Program.AppendXMLNode(xmldoc, xn, "PERIOD2", "2," + iYear.ToString() + "0201," + iYear.ToString() + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, xn, "PERIOD2", "2," + iYear.ToString() + "0201," + iYear.ToString() + "0228");
                }
                else
                    Program.AppendXMLNode(xmldoc, xn, "PERIOD" + i.ToString(), i.ToString() + "," + iYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "30");
            }

            // This first Save creates the file. Every later Append method reloads from this path,
            // so the file name must stay the same across the whole export.
            xmldoc.Save(FilePath + FileName + ".xml");
        }


        /// <summary>
        /// 添加币种信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        private void AppendCurrencyToXML(string FileName, JArray oAccounts)
        {
            // Reloads the file so this section is added after whatever the previous step saved.
            // The currency list is fixed: five rows, with RMB flagged as the base currency (1) and
            // the others 0.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn1 = xmldoc.SelectSingleNode("EXPDATA");
            // The field header names the tab-separated columns of each CUR row. Each row also ends
            // with a tab.
            Program.AppendXMLNode(xmldoc, xn1, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
            XmlElement xe = xmldoc.CreateElement("CURRECORDS");
            Program.AppendXMLNode(xmldoc, xe, "CUR", "RMB\t人民币\t1\t*\t");
            Program.AppendXMLNode(xmldoc, xe, "CUR", "USD\t美元\t0\t*\t");
            Program.AppendXMLNode(xmldoc, xe, "CUR", "EUR\t欧元\t0\t*\t");
            Program.AppendXMLNode(xmldoc, xe, "CUR", "HKD\t港币\t0\t*\t");
            Program.AppendXMLNode(xmldoc, xe, "CUR", "AUD\t澳元\t0\t*\t");
            xn1.AppendChild(xe);
            xmldoc.Save(FilePath + FileName + ".xml");
        }


        /// <summary>
        /// 添加科目详细信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="iMaxLevel"></param>
        /// <param name="AcctStr"></param>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn1 = xmldoc.SelectSingleNode("EXPDATA");
            // ACCTLEVEL is the deepest subject level. ACCTACL is the comma list of segment widths
            // from GetMaxLevelLen, for example "4,2,2".
            Program.AppendXMLNode(xmldoc, xn1, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, xn1, "ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 添加科目结构信息
        /// </summary>
        /// <param name="oAccounts"></param>
        /// <returns>各级科目代码长度</returns>
        private Dictionary<int, int> GetMaxLevelLen(JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            // Built fresh here and returned. ExportOneAcct then assigns it to the field of the
            // same name, which AppendAccountToXML and the padding logic read.
            Dictionary<int, int> dctLevel = new Dictionary<int, int>();
            iMaxLevel = 0;
            for (int k = 0; k < oAccounts.Count; k++)
            {
                JObject oAccount = (JObject)oAccounts[k];
                int iLevel = Convert.ToInt32(oAccount["subjectLevel"]);
                if (iLevel > iMaxLevel) iMaxLevel = iLevel;
                // Stores the longest trimmed code seen at each level. For example, codes "1001"
                // (level 1), "100201" and "10021" (level 2) and "10020101" (level 3) give {1:4,
                // 2:6, 3:8}.
                int iKmLen = oAccount["subjectCode"].ToString().Trim().Length;
                int iKmLenTmp = 0;
                // When the level is new, TryGetValue leaves iKmLenTmp at 0, so the first code at a
                // level always sets its length.
                dctLevel.TryGetValue(iLevel, out iKmLenTmp);
                if (iKmLenTmp == 0 || iKmLen > iKmLenTmp)
                {
                    dctLevel[iLevel] = iKmLen;
                }
            }

            // Each level from 1 to the maximum must be present, or dctLevel[i] throws
            // KeyNotFoundException, which ExportOneAcct reports as "科目信息data". With {1:4, 2:6,
            // 3:8} the string becomes "4" then "4,2" then "4,2,2". Each entry is the width added
            // by that level.
            for (int i = 1; i <= iMaxLevel; i++)
            {
                if (i == 1)
                    AcctLvStr = dctLevel[i].ToString();
                else
                    AcctLvStr += "," + (dctLevel[i] - dctLevel[i - 1]).ToString();
            }

            return dctLevel;
        }

        /// <summary>
        /// Keeps the parent prefix and left-pads this level's segment with zeros to the level
        /// width. For example prior 4, current 6 and "10021" give prefix "1002" and segment "1".
        /// Padded to two places that is "01", so the result is "100201".
        /// </summary>
        private string GetPaddingKMDM(int priorLevelLen, int currLevelLen, string KMDM)
        {
            string txtPrior = KMDM.Substring(0, priorLevelLen);
            // AppendAccountToXML calls this only for codes shorter than currLevelLen, so the first
            // branch applies and the whole remainder becomes the segment. A code at least as long
            // would have its segment cut to the level width.
            int BeforePadding_Len = currLevelLen > KMDM.Length ? KMDM.Length - priorLevelLen : currLevelLen - priorLevelLen;//末级科目预期长度往往大于结构
            string KMDMBeforePadding = KMDM.Substring(priorLevelLen, BeforePadding_Len);
            return txtPrior + KMDMBeforePadding.PadLeft(currLevelLen - priorLevelLen, '0');
        }

        /// <summary>
        /// 添加科目信息
        /// </summary>
        /// <param name="oAccounts"></param>
        private void AppendAccountToXML(string FileName, JArray oAccounts,Dictionary<int,int> dctLevel)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn1 = xmldoc.SelectSingleNode("EXPDATA");
            // Ten column names. Every ACCT row below writes ten tab-separated values in this
            // order, followed by a trailing tab.
            Program.AppendXMLNode(xmldoc, xn1, "ACCTFIELD", "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别,是否数量金额辅助核算,是否往来核算,核算项目类别");
            XmlElement xe = xmldoc.CreateElement("ACCTRECORDS");

            // The result only reaches GetKMLBByKMDM, which uses it when working out the subject
            // category.
            bool IsPaddingKMDM = Program.SubjectOfVerification(oAccounts, "subjectCode", "subjectName");

            dctLevel[0] = 0;
            // Both maps are replaced here, so codes and assist types from a previously exported
            // book do not carry into this one.
            dctKMDM = new Dictionary<string, string>();
            dctKMFZHS = new Dictionary<string, string>();
            for (int k = 0; k < oAccounts.Count; k++)
            {
                JObject oAccount = (JObject)oAccounts[k];
                string AssistanceType = "";
                string sCurrency = "";
                string bIsAssistance = oAccount["isAuxiliary"].ToString();
                string bIsQuantityAccounting = oAccount["isQuantity"].ToString();
                // A quantity-tracked subject is also flagged as assisted. The flags are compared
                // as text, and a JSON true prints as "True".
                if (bIsQuantityAccounting == "True")
                {
                    bIsAssistance = "True";
                }
                // An empty array prints as "[]" and is skipped. When several auxiliary types
                // exist, only the first type's name is kept.
                if (oAccount["auxiliaryTypes"] != null && oAccount["auxiliaryTypes"].ToString() != "[]")
                {
                    JArray oAcctAssists = (JArray)oAccount["auxiliaryTypes"];
                    JObject oAcctAssist = (JObject)oAcctAssists[0];
                    AssistanceType = oAcctAssist["auxiliaryTypeName"].ToString();
                }
                // All currency codes are joined with "/". For example USD and EUR give "USD/EUR".
                // With no currencies the column stays empty.
                if (oAccount["currencys"] != null && oAccount["currencys"].ToString() != "[]")
                {
                    JArray oAcctCurrency = (JArray)oAccount["currencys"];
                    JObject Accouncurreny = (JObject)oAcctCurrency[0];
                    sCurrency = Accouncurreny["currencyCode"].ToString();
                    for (int j = 1; j < oAcctCurrency.Count(); j++)
                    {
                        Accouncurreny = (JObject)oAcctCurrency[j];
                        sCurrency += "/" + Accouncurreny["currencyCode"].ToString();
                    }
                }

                int iLevel = Convert.ToInt32(oAccount["subjectLevel"]);
                // The level length comes from GetMaxLevelLen, which saw the same list, so each
                // level here has an entry.
                int iLevelLen = dctLevel[iLevel];
                string KMDM = oAccount["subjectCode"].ToString().Trim();
                string KMMC = oAccount["subjectName"].ToString();
                //注意补科目代码时也要处理科目名称
                if (KMDM.Length < iLevelLen)
                {
                    int priorLevelLen = iLevel == 1 ? 0 : dctLevel[iLevel - 1];
                    // Both the padded form and its mapping are stored so vouchers and balances
                    // that use the short code are written with the same padded code. The name is
                    // left unchanged.
                    KMDM = GetPaddingKMDM(priorLevelLen, iLevelLen, oAccount["subjectCode"].ToString().Trim());
                    dctKMDM[oAccount["subjectCode"].ToString().Trim()] = KMDM;
                }

                // Keyed by the original, unpadded code, because vouchers and balances look up the
                // code as the service sends it before translating it through dctKMDM.
                if (AssistanceType != "")
                    dctKMFZHS[oAccount["subjectCode"].ToString().Trim()] = AssistanceType;

                string sUnit = "";
                // "unit" is optional on a subject. A missing property leaves the unit column empty
                // instead of throwing.
                if (oAccount.Property("unit") != null)
                {
                    sUnit = oAccount["unit"].ToString();
                }
                // The category is looked up from the padded code, with GetMFByKMDM when KJType is
                // 3 and GetKMLBByKMDM otherwise. The direction "借" (debit) writes D and anything
                // else writes C. The "是否往来核算" column is always written as False.
                Program.AppendXMLNode(xmldoc, xe, "ACCT", KMDM + "\t" + oAccount["subjectLevel"].ToString() + "\t" + Program.TrimTabKey(KMMC) + "\t" + (KJType == 3 ? Program.GetMFByKMDM(KMDM, KMMC) : Program.GetKMLBByKMDM(KMDM, KMMC, IsPaddingKMDM)) + "\t" + (oAccount["balanceDer"].ToString() == "借" ? "D" : "C") + "\t" + sUnit + "\t" + sCurrency + "\t" + bIsAssistance + "\tFalse\t" + AssistanceType + "\t");
            }

            xn1.AppendChild(xe);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 根据ID获取辅助核算项目ITEMID
        /// </summary>
        /// <param name="sID"></param>
        /// <param name="dctItems"></param>
        /// <returns></returns>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode, ref string sItemName,ref string spec,ref string unit)
        {
            string outval;
            // On a miss it returns false and leaves every ref value as the caller set it; the
            // callers in this file preset them to "". Field 0, the item class, is not returned.
            if (dctItems.TryGetValue(sID, out outval))
            {
                outval = dctItems[sID];
                // Relies on the five-field layout GetAssistItems builds: index 1 is the code, 2
                // the name, 3 the spec and 4 the unit.
                string[] sTemp = Regex.Split(outval, "\t", RegexOptions.IgnoreCase);
                sItemCode = sTemp[1];
                sItemName = sTemp[2];
                spec = sTemp[3];
                unit = sTemp[4];
                return true;
            }
            return false;
        }

        /// <summary>
        /// 取辅助核算项目
        /// </summary>
        /// <param name="jA"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dctItems = new Dictionary<string, string>();
            for (int k = 0; k < jA.Count; k++)
            {
                JObject jo = (JObject)jA[k];
                // A repeated id overwrites the earlier record. A missing property yields null
                // through ?., which concatenates as empty text, so the record still has five
                // tab-separated fields.
                dctItems[jo["id"].ToString()] = jo["ItemClass"]?.ToString() + "\t" + jo["code"]?.ToString() + "\t" + jo["name"]?.ToString() + "\t" + jo["spec"]?.ToString() + "\t" + jo["unit"]?.ToString();
            }
            return dctItems;
        }
        //取中间字符串
        public static string MidStrEx(string sourse, string startstr, string endstr)
        {
            string result = string.Empty;
            try
            {
                int startindex, endindex;
                // Returns the text between the first startstr and the next endstr after it, or ""
                // when either is not found. With an empty startstr, IndexOf returns 0, so the
                // result is everything before the first endstr: "5401.01.02" with "." gives
                // "5401".
                startindex = sourse.IndexOf(startstr);
                if (startindex == -1)
                    return result;
                string tmpstr = sourse.Substring(startindex + startstr.Length);
                endindex = tmpstr.IndexOf(endstr);
                if (endindex == -1)
                    return result;
                result = tmpstr.Remove(endindex);
            }
            catch (Exception ex)
            {
                // Any exception, such as a null source string, also yields "".
                return "";
            }
            return result;
        }

        /// <summary>
        /// 添加凭证头信息
        /// </summary>
        /// <param name="FileName"></param>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn1 = xmldoc.SelectSingleNode("EXPDATA");
            // Twenty-six column names. Each VOUCHER row written later has to follow this order.
            Program.AppendXMLNode(xmldoc, xn1, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称,存货规格,存货单位");
            // The empty VOUCHERRECORDS element must exist before AppendVoucherToXML runs, because
            // that method finds it by XPath and appends into it.
            XmlElement xe = xmldoc.CreateElement("VOUCHERRECORDS");
            xn1.AppendChild(xe);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 添加凭证信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        private void AppendVoucherToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            // This method runs once per period. Each call reloads the file, adds that period's
            // rows and saves, so the voucher records build up across calls.
            XmlNode xn1 = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");
            for (int k = 0; k < oAccounts.Count; k++)
            {
                JObject oVoucher = (JObject)oAccounts[k];
                JArray oAccountItems = (JArray)oVoucher["lines"];
                // When the voucher type code is empty, "记" is used as the voucher word.
                string sVType = "记";
                if(oVoucher["voucherTypeCode"].ToString()!="")
                    sVType= oVoucher["voucherTypeCode"].ToString();
                // Each voucher line becomes one VOUCHER row. The voucher-level values (date,
                // period, number, creator, auditor) are repeated on every row.
                for (int i = 0; i < oAccountItems.Count; i++)
                {
                    string sAssisternceID = "";//辅助核算id
                    string sACCT_ID = "";      //辅助核算标识
                    string sACCTSET_ID = "";     //辅助核算名称
                    var sRemark = "";
                    var spec = "";
                    var unit = "";
                    var sCurrency = "RMB";
                    JObject oVoucherItem = (JObject)oAccountItems[i];
                    // The date is parsed with the current culture and rewritten as yyyy-MM-dd.
                    string dtVoucher = Convert.ToDateTime(oVoucher["voucherDate"].ToString()).ToString("yyyy-MM-dd");
                    int iPeriod = Convert.ToInt32(oVoucher["voucherMonth"].ToString());
                    string sRate = "1";
                    //被合并的科目=合并后的科目 空格 尾缀{xxxxxxxx 
                    string[] sTemp = Regex.Split(oVoucherItem["jointSubjectName"].ToString().Trim(), " ", RegexOptions.IgnoreCase);
                    //'.':5401.01.02软件:8602.01分解=8602.0分解
                    if (!(sTemp[0].IndexOf(".") == -1)) sTemp[0] = MidStrEx(sTemp[0], "", ".");
                    string sSKMDM = sTemp[0];
                    // Assist columns are filled only when the subject was recorded with an
                    // auxiliary type and the line has a non-empty auxGroupRelation. sAssisternceID
                    // then holds the type name.
                    if (dctKMFZHS.TryGetValue(sSKMDM, out sAssisternceID))
                    {
                        if (oVoucherItem["auxGroupRelation"].ToString() != "")
                        {
                            sAssisternceID = dctKMFZHS[sSKMDM];//
                            string str = "";
                            //取第一个辅助核算项目
                            var auxGroupRelation = Regex.Split(oVoucherItem["auxGroupRelation"].ToString(), ":", RegexOptions.IgnoreCase);
                            str = Regex.Split(auxGroupRelation[1].ToString(), ",", RegexOptions.IgnoreCase)[0];
                            GetAssisItemFromID(str, ref dctASSISTITEMS, ref sACCT_ID, ref sACCTSET_ID, ref spec ,ref unit);
                        }
                    }

                    // The line's currency code overrides the RMB default. An exchange rate of "0"
                    // keeps the rate at "1".
                    if (oVoucherItem["currencyCode"] != null && oVoucherItem["currencyCode"].ToString() != "")
                    {
                        sCurrency = oVoucherItem["currencyCode"].ToString();
                    }
                    if (oVoucherItem["exchangeRate"].ToString() != "0")
                    {
                        sRate = oVoucherItem["exchangeRate"].ToString();
                    }
                    // The original amount is the debit plus the credit, with empty text treated as
                    // 0. Debit 100 and credit "" give 100. A non-zero currencyAmt replaces this
                    // sum.
                    decimal dAmt = Convert.ToDecimal(oVoucherItem["debitAmt"].ToString() == "" ? "0" : oVoucherItem["debitAmt"]) + Convert.ToDecimal(oVoucherItem["creditAmt"].ToString() == "" ? "0" : oVoucherItem["creditAmt"]);
                    decimal dQuant = Convert.ToDecimal(oVoucherItem["quantity"].ToString() == "" ? "0" : oVoucherItem["quantity"]);
                    sRemark = Program.TrimTabKey(oVoucherItem["summary"].ToString());
                    if (oVoucherItem["currencyAmt"].ToString() != "0")
                    {
                        dAmt = Convert.ToDecimal(oVoucherItem["currencyAmt"].ToString());
                    }
                    // A summary made only of whitespace is written as empty.
                    if (sRemark.Trim().Length < 1) sRemark = "";
                    string sSCode = "";

                    string sChecker = "";
                    string sNumofAtta = "";

                    // Short codes recorded while padding are replaced by their padded form so
                    // voucher rows match the ACCT rows.
                    if (dctKMDM.TryGetValue(sSKMDM, out sSCode))
                        sSKMDM = dctKMDM[sSKMDM];
                    // The auditor fills both the checker and the poster columns. A missing
                    // property leaves both empty.
                    if (oVoucher.Property("auditor") != null)
                        sChecker = oVoucher["auditor"].ToString();

                    if (oVoucher.Property("voucherAffixCount") != null)
                        sNumofAtta = oVoucher["voucherAffixCount"].ToString();

                    // The settlement method and settlement number columns are written empty. The
                    // posted flag is always "False".
                    Program.AppendXMLNode(xmldoc, xn1, "VOUCHER",
                        iPeriod.ToString()                                                       //期间
                        + "\t" + dtVoucher                       //凭证日期
                        + "\t" + sVType                                 //凭证字
                        + "\t" + oVoucher["voucherCode"].ToString()                             //凭证号
                        + "\t" + sRemark//摘要 
                        + "\t" + sSKMDM                        //科目代码
                        + "\t" + sCurrency                                                    //币种
                        + "\t" + sRate                                                      //汇率
                        + "\t" + dAmt.ToString()                                             //原币金额
                        + "\t" + (oVoucherItem["debitAmt"].ToString() == "" ? "0" : oVoucherItem["debitAmt"]).ToString()                               //借方发生额
                        + "\t" + (oVoucherItem["creditAmt"].ToString() == "" ? "0" : oVoucherItem["creditAmt"]).ToString()               //贷方发生额
                        + "\t" + dQuant.ToString()//数量
                        + "\t" + (oVoucherItem["price"].ToString() == "" ? "0.0" : oVoucherItem["price"]).ToString()//单价
                        + "\t" + oVoucher["voucherCreator"].ToString()                //经办人 
                        + "\t" + sChecker                                          //审核人
                        + "\t" + sChecker                                              //过账人 
                        + "\t" + sNumofAtta                               //附单据数
                        + "\t" + "False"                                                  //是否过账
                        + "\t"                                  //结算方式                   
                        + "\t"
                        + "\t" + oVoucherItem["lineSort"].ToString()                //分录号
                        + "\t" + sAssisternceID
                        + "\t" + sACCT_ID
                        + "\t" + sACCTSET_ID
                        + "\t" + spec 
                        + "\t" + unit
                        + "\t"
                        );
                }
            }

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 固定资产类别
        /// </summary>
        private void AppendFixedAssetTypesToXML(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn1 = xmldoc.SelectSingleNode("EXPDATA");
            // The field header text comes from Program.FIXEDASSETSRFIELD, so each FIXEDASSETS row
            // must follow its column order.
            Program.AppendXMLNode(xmldoc, xn1, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement xe = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            // Keyed by the category id. Each category keeps the values of the last asset seen in
            // it, and this feeds the group records written after the asset rows.
            Dictionary<string, Dictionary<string, string>> sas = new Dictionary<string, Dictionary<string, string>>();
            foreach (JObject jObject in array)
            {
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                string assetTypeName = jObject["assetTypeName"].ToString();
                string part_of_big_id="";
                double remainingRatio=Convert.ToDouble(jObject["remainingRatio"].ToString())/100;
                string part_of_remain_rate = remainingRatio.ToString();
                // The six known category names get ids "02" to "07". Any other name becomes id
                // "01" and is renamed "未选择".
                switch (assetTypeName)
                {
                    case "办公设备":
                        part_of_big_id = "02";
                        break;
                    case "电子设备":
                        part_of_big_id = "03";
                        break;
                    case "房屋及建筑物":
                        part_of_big_id = "04";
                        break;
                    case "机械设备":
                        part_of_big_id = "05";
                        break;
                    case "交通运输设备":
                        part_of_big_id = "06";
                        break;
                    case "其他固定资产":
                        part_of_big_id = "07";
                        break;
                    default:
                        part_of_big_id = "01";
                        assetTypeName = "未选择";
                        break;
                }
                string part_of_asset_code = jObject["assetCode"].ToString();
                string part_of_asset_name = Program.TrimTabKey(jObject["assetName"].ToString());
                string star_part = "公司";
                string part_of_buy_data = jObject["buyDate"].ToString();
                // Only the first six characters of buyDate are used, as year and month, and the
                // day is set to the 1st. "202103" gives "2021-03-01". A shorter value throws.
                string part_of_start_buy_data = part_of_buy_data.Substring(0, 4) + "-" + part_of_buy_data.Substring(4, 2) + "-01";
                string part_of_status_action = jObject["isClear"].ToString();
                // "1" is written as "清理". Any other isClear value is written as it stands.
                if (part_of_status_action == "1")
                    part_of_status_action = "清理";
                double part_of_use_year = int.Parse(jObject["ageLimit"].ToString());
                //科目名称带编码，用空格拆开
                var part_of_j_subject_code = jObject["fixedAssetSubjectName"].ToString().Split(' ')[0];
                var part_of_lj_subject_code = jObject["depreciationSubjectName"].ToString().Split(' ')[0];
                var part_of_zj_subject_code = jObject["costSubjectName"].ToString().Split(' ')[0];
                decimal part_of_origin_money = Convert.ToDecimal(jObject["originalValue"].ToString());
                string part_of_total_depreciation = jObject["totalDepreciate"].ToString();
                // The net residual value is always written as "0", and the depreciation method is
                // always "平均年限法".
                string part_of_net_residual_value = "0";
                string part_of_month_depreciation_amortization = jObject["monthDepreciate"].ToString();
                Program.AppendXMLNode(xmldoc, xe,
                    "FIXEDASSETS",
                    part_of_asset_code
                    + "\t" + part_of_asset_name
                    + "\t" + assetTypeName
                    + "\t" + star_part
                    + "\t" + part_of_start_buy_data
                    + "\t"//变动日期
                    + "\t" + part_of_status_action
                    + '\t' + "平均年限法"
                    + "\t" + part_of_use_year.ToString()//使用年限
                    + "\t" + part_of_remain_rate
                    + "\t" + part_of_j_subject_code
                    + "\t" + part_of_lj_subject_code
                    + "\t" + part_of_zj_subject_code
                    + "\t" + part_of_origin_money.ToString()
                    + "\t" + part_of_net_residual_value
                    + "\t" + part_of_total_depreciation
                    + "\t" + part_of_month_depreciation_amortization
                    + "\t"
                    );
                dictionary["assetsType"] = part_of_big_id;
                dictionary["typeName"] = assetTypeName;
                dictionary["remainType"] = "平均年限法";
                dictionary["remainRate"] = jObject["remainingRatio"].ToString();
                sas[part_of_big_id] = dictionary;
            }
            xn1.AppendChild(xe);
            // The asset records are saved before the group section is appended. The group section
            // is then saved by a second Save.
            xmldoc.Save(FilePath + FileName + ".xml");
            Program.AppendXMLNode(xmldoc, xn1, "FIXEDASSETSGROUP", Program.FIXEDASSETSGROUP);
            XmlElement xe2 = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            // One FIXEDASSETSGROUP row per distinct category id found among the assets.
            foreach (var k in sas.Keys)
            {
                Program.AppendXMLNode(xmldoc, xe2, "FIXEDASSETSGROUP",
                    sas[k]["assetsType"]
                    + "\t" + sas[k]["typeName"]
                    + "\t" + sas[k]["remainType"]
                    + "\t" + sas[k]["remainRate"]);
            }
            xn1.AppendChild(xe2);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 查找辅助核算项目
        /// </summary>
        /// <param name="dctAssistItem"></param>
        /// <param name="sItemClass"></param>
        /// <param name="sItemCode"></param>
        /// <returns></returns>
        private string GetAssistItemNameByCode(Dictionary<string, string> dctAssistItem, string sItemClass, string sItemCode)
        {
            // A linear scan over every record. It returns the name of the first record whose class
            // and code both match, or "" when none does.
            string sResult = "";
            string sClassInDic = "";
            string sCodeInDic = "";
            foreach (KeyValuePair<string, string> kvp in dctAssistItem)
            {
                string[] sTemp = Regex.Split(kvp.Value, "\t", RegexOptions.IgnoreCase);
                sClassInDic = sTemp[0];
                sCodeInDic = sTemp[1];
                if (sClassInDic == sItemClass && sCodeInDic == sItemCode)
                {
                    sResult = sTemp[2];
                    break;
                }
            }

            return sResult;
        }

        /// <summary>
        /// 添加初始余额信息 判断小企业准则或者会计准则
        /// </summary>
        /// <param name="oAccounts"></param>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn1 = xmldoc.SelectSingleNode("EXPDATA");
            // Twenty-seven column names. Every BAL row below writes them in this order.
            Program.AppendXMLNode(xmldoc, xn1, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称,存货规格,存货单位");
            // StartPeriod is yyyymm. For example 202304 gives year 2023 and month 4, and every BAL
            // row carries these two values.
            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));

            XmlElement xe = xmldoc.CreateElement("BALRECORDS");
            for (int k = 0; k < oAccounts.Count; k++)
            {
                string sACCT_ID = "";      //辅助核算标识
                string sACCTSET_ID = "";     //辅助核算名称
                var spec = "";
                var unit = "";
                JObject oAccount = (JObject)oAccounts[k];
                bool IsDebit = oAccount["balanceDer"].ToString() == "借";

                //民币默认原币别为RMB
                string CURRENCY_CODE = "RMB";
                //判断本公司账套所拥有的币种数量
                string sAcctCode = oAccount["subjectCode"].ToString().Trim();
                // The first entry of cyList sets the currency. A non-empty currencyCode property,
                // checked next, overrides it.
                if (oAccount["cyList"] != null && oAccount["cyList"].ToString() != "")
                {
                    JArray oAccountMC = (JArray)oAccount["cyList"];
                    JObject AccoutMC = (JObject)oAccountMC[0];
                    CURRENCY_CODE = AccoutMC["currencyCode"].ToString();
                }
                if (oAccount.ContainsKey("currencyCode"))
                {
                    if (oAccount["currencyCode"].ToString() != "" && oAccount["currencyCode"].ToString() != null)
                    {
                        CURRENCY_CODE = oAccount["currencyCode"].ToString();
                    }
                }
                string sResult = "";
                // Assist columns come from auxGroupId, using the part after the first ':'. A value
                // without ':' throws, which ExportOneAcct reports as "余额信息data".
                if (dctKMFZHS.TryGetValue(sAcctCode, out sResult))
                {
                    sResult = dctKMFZHS[sAcctCode];//辅助核算标识id
                    string sACCT_ITEMID = "";      //辅助核算id
                    string auxGroupId = Regex.Split(oAccount["auxGroupId"].ToString(), ":", RegexOptions.IgnoreCase)[1];
                    sACCT_ITEMID = auxGroupId;
                    GetAssisItemFromID(sACCT_ITEMID, ref dctASSISTITEMS, ref sACCT_ID, ref sACCTSET_ID ,ref spec,ref unit);
                }
                decimal INIT_AMOUNT = 0;
                decimal INIT_QUANTITY = 0;
                try
                {
                    // Empty initAmt counts as 0. An isQuantity of "False" gives 0 quantity. "True"
                    // is not a number, so that conversion throws and is swallowed. INIT_AMOUNT is
                    // already set by then, and INIT_QUANTITY stays 0.
                    INIT_AMOUNT = Convert.ToDecimal(oAccount["initAmt"].ToString() == "" ? "0.0" : oAccount["initAmt"].ToString());
                    INIT_QUANTITY = Convert.ToDecimal(oAccount["isQuantity"].ToString() == "False" ? "0" : oAccount["isQuantity"].ToString());
                }
                catch (Exception ex)
                {
                }
                string sCode = "";
                // Padded codes replace short ones here too, so balance rows match the ACCT rows.
                if (dctKMDM.TryGetValue(sAcctCode, out sCode))
                    sAcctCode = dctKMDM[sAcctCode];
                // For RMB two identical rows are written, one with "RMB" and one with "*" as the
                // currency. The period activity comes from the year totals with thousands commas
                // removed ("1,234.50" becomes "1234.50"). All closing balances are 0.
                if (CURRENCY_CODE == "RMB")
                {
                    Program.AppendXMLNode(xmldoc, xe, "BAL", iYear.ToString()
                      + "\t" + iMonth.ToString()
                      + "\t" + sAcctCode
                      + "\t" + CURRENCY_CODE
                      + "\t" + (oAccount["yearDebitAmt"].ToString() == "" ? "0" : oAccount["yearDebitAmt"].ToString().Replace(",", ""))        //原币本期借方发生额
                      + "\t" + (oAccount["yearDebitAmt"].ToString() == "" ? "0" : oAccount["yearDebitAmt"].ToString().Replace(",", ""))        //本位币本期借方发生额
                      + "\t" + "0"//本期借方数量
                      + "\t" + (oAccount["yearCreditAmt"].ToString() == "" ? "0" : oAccount["yearCreditAmt"].ToString().Replace(",", ""))//原币本期贷方发生额
                      + "\t" + (oAccount["yearCreditAmt"].ToString() == "" ? "0" : oAccount["yearCreditAmt"].ToString().Replace(",", ""))//本位币本期贷方发生额
                      + "\t" + "0"//本期贷方数量
                      + "\t" + "0"//原币期末借方余额
                      + "\t" + "0"//本位币期末借方余额
                      + "\t" + "0"//期末借方数量
                      + "\t" + "0"//原币期末贷方余额
                      + "\t" + "0"//本位币期末贷方余额
                      + "\t" + "0"//期末贷方数量
                      + "\t" + (IsDebit ? INIT_AMOUNT.ToString() : "0")//原币期初借方余额
                      + "\t" + (IsDebit ? INIT_AMOUNT.ToString() : "0")//本位币期初借方余额
                      + "\t" + (IsDebit ? INIT_QUANTITY.ToString() : "0")//期初借方数量
                      + "\t" + (IsDebit ? "0" : (INIT_AMOUNT * -1).ToString())//原币期初贷方余额
                      + "\t" + (IsDebit ? "0" : (INIT_AMOUNT * -1).ToString())//本位币期初贷方余额
                      + "\t" + (IsDebit ? "0" : INIT_QUANTITY.ToString())//期初贷方数量 
                      + "\t" + sResult + "\t" + sACCT_ID + "\t" + sACCTSET_ID + "\t" + spec + "\t" + unit + "\t");

                    Program.AppendXMLNode(xmldoc, xe, "BAL", iYear.ToString()
                      + "\t" + iMonth.ToString()
                      + "\t" + sAcctCode
                      + "\t" + "*"
                      + "\t" + (oAccount["yearDebitAmt"].ToString() == "" ? "0" : oAccount["yearDebitAmt"].ToString().Replace(",", ""))
                      + "\t" + (oAccount["yearDebitAmt"].ToString() == "" ? "0" : oAccount["yearDebitAmt"].ToString().Replace(",", ""))
                      + "\t" + "0"//本期借方数量
                      + "\t" + (oAccount["yearCreditAmt"].ToString() == "" ? "0" : oAccount["yearCreditAmt"].ToString().Replace(",", ""))//原币本期贷方发生额
                      + "\t" + (oAccount["yearCreditAmt"].ToString() == "" ? "0" : oAccount["yearCreditAmt"].ToString().Replace(",", ""))//本位币本期贷方发生额
                      + "\t" + "0"//本期贷方数量
                      + "\t" + "0"//原币期末借方余额
                      + "\t" + "0"//本位币期末借方余额
                      + "\t" + "0"//期末借方数量
                      + "\t" + "0"//原币期末贷方余额
                      + "\t" + "0"//本位币期末贷方余额
                      + "\t" + "0"//期末贷方数量
                      + "\t" + (IsDebit ? INIT_AMOUNT.ToString() : "0")//原币期初借方余额
                      + "\t" + (IsDebit ? INIT_AMOUNT.ToString() : "0")//本位币期初借方余额
                      + "\t" + (IsDebit ? INIT_QUANTITY.ToString() : "0")//期初借方数量
                      + "\t" + (IsDebit ? "0" : (INIT_AMOUNT * -1).ToString())//原币期初贷方余额
                      + "\t" + (IsDebit ? "0" : (INIT_AMOUNT * -1).ToString())//本位币期初贷方余额
                      + "\t" + (IsDebit ? "0" : INIT_QUANTITY.ToString())//期初贷方数量 
                      + "\t" + sResult + "\t" + sACCT_ID + "\t" + sACCTSET_ID + "\t" + spec + "\t" + unit + "\t");
                }
                else
                {
                    // Parsed again outside the try block above, so a malformed initAmt or
                    // initCurrency here throws and is reported as "余额信息data".
                    INIT_AMOUNT = Convert.ToDecimal(oAccount["initAmt"].ToString() == "" ? "0.0" : oAccount["initAmt"].ToString());
                    decimal INIT_AMOUNT_CURRENCY = Convert.ToDecimal(oAccount["initCurrency"].ToString() == "" ? "0.0" : oAccount["initCurrency"].ToString());

                    // Foreign-currency rows take the original-currency activity from the Cy fields
                    // and the base-currency activity from the Amt fields. The two opening columns
                    // hold initCurrency and initAmt in the same way. A second row repeats this
                    // with "*".
                    Program.AppendXMLNode(xmldoc, xe, "BAL", iYear.ToString()
                        + "\t" + iMonth.ToString()
                        + "\t" + sAcctCode
                        + "\t" + CURRENCY_CODE
                        + "\t" + (oAccount["yearDebitCy"].ToString() == "" ? "0" : oAccount["yearDebitCy"].ToString().Replace(",", ""))        //原币本期借方发生额
                        + "\t" + (oAccount["yearDebitAmt"].ToString() == "" ? "0" : oAccount["yearDebitAmt"].ToString().Replace(",", ""))        //本位币本期借方发生额
                        + "\t" + "0"//本期借方数量
                        + "\t" + (oAccount["yearCreditCy"].ToString() == "" ? "0" : oAccount["yearCreditCy"].ToString().Replace(",", ""))//原币本期贷方发生额
                        + "\t" + (oAccount["yearCreditAmt"].ToString() == "" ? "0" : oAccount["yearCreditAmt"].ToString().Replace(",", ""))//本位币本期贷方发生额
                        + "\t" + "0"//本期贷方数量
                        + "\t" + "0"//原币期末借方余额
                        + "\t" + "0"//本位币期末借方余额
                        + "\t" + "0"//期末借方数量
                        + "\t" + "0"//原币期末贷方余额
                        + "\t" + "0"//本位币期末贷方余额
                        + "\t" + "0"//期末贷方数量
                        + "\t" + (IsDebit ? INIT_AMOUNT_CURRENCY.ToString() : "0")//原币期初借方余额
                        + "\t" + (IsDebit ? INIT_AMOUNT.ToString() : "0")//本位币期初借方余额
                        + "\t" + (IsDebit ? INIT_QUANTITY.ToString() : "0")//期初借方数量
                        + "\t" + (IsDebit ? "0" : (INIT_AMOUNT_CURRENCY * -1).ToString())//原币期初贷方余额
                        + "\t" + (IsDebit ? "0" : (INIT_AMOUNT * -1).ToString())//本位币期初贷方余额
                        + "\t" + (IsDebit ? "0" : INIT_QUANTITY.ToString())//期初贷方数量 
                        + "\t" + sResult + "\t" + sACCT_ID + "\t" + sACCTSET_ID + "\t" + spec + "\t" + unit + "\t");

                    Program.AppendXMLNode(xmldoc, xe, "BAL", iYear.ToString()
                        + "\t" + iMonth.ToString()
                        + "\t" + sAcctCode
                        + "\t" + "*"
                        + "\t" + (oAccount["yearDebitCy"].ToString() == "" ? "0" : oAccount["yearDebitCy"].ToString().Replace(",", ""))
                        + "\t" + (oAccount["yearDebitAmt"].ToString() == "" ? "0" : oAccount["yearDebitAmt"].ToString().Replace(",", ""))//本位币本期借方发生额
                        + "\t" + "0"//本期借方数量
                        + "\t" + (oAccount["yearCreditCy"].ToString() == "" ? "0" : oAccount["yearCreditCy"].ToString().Replace(",", ""))//原币本期贷方发生额
                        + "\t" + (oAccount["yearCreditAmt"].ToString() == "" ? "0" : oAccount["yearCreditAmt"].ToString().Replace(",", ""))//本位币本期贷方发生额
                        + "\t" + "0"//本期贷方数量
                        + "\t" + "0"//原币期末借方余额
                        + "\t" + "0"//本位币期末借方余额
                        + "\t" + "0"//期末借方数量
                        + "\t" + "0"//原币期末贷方余额
                        + "\t" + "0"//本位币期末贷方余额
                        + "\t" + "0"//期末贷方数量
                        + "\t" + (IsDebit ? INIT_AMOUNT_CURRENCY.ToString() : "0")//原币期初借方余额
                        + "\t" + (IsDebit ? INIT_AMOUNT.ToString() : "0")//本位币期初借方余额
                        + "\t" + (IsDebit ? INIT_QUANTITY.ToString() : "0")//期初借方数量
                        + "\t" + (IsDebit ? "0" : (INIT_AMOUNT_CURRENCY * -1).ToString())//原币期初贷方余额
                        + "\t" + (IsDebit ? "0" : (INIT_AMOUNT * -1).ToString())//本位币期初贷方余额
                        + "\t" + (IsDebit ? "0" : INIT_QUANTITY.ToString())//期初贷方数量 
                        + "\t" + sResult + "\t" + sACCT_ID + "\t" + sACCTSET_ID + "\t" + spec + "\t" + unit + "\t");
                }
            }
            xn1.AppendChild(xe);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            // Sets the shared book name in Program before anything is downloaded.
            Program.ACCTNAME = AcctName;
            bool bTrying = true;
            string url = Program.IP + "/getacct?bookid=" + bookId 
                + "&etype=" + iType.ToString()
                + "&username=" + curUsername;
            // One WebClient serves every request in this export. Each step reopens it with a new
            // URL and replaces st and sr.
            WebClient client = new WebClient();
            client.BaseAddress = url;
            client.Encoding = Encoding.UTF8;
            client.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream st = null;
            StreamReader sr = null;
            #region 账套基本信息
            // The inner catch returns "账套基本信息url" on the first failure. The outer retry loop is
            // reached only if building the StreamReader throws.
            try
            {
                //client.OpenRead(url)可能产生很多场景下的异常（比如账套登录token过期）且会一直卡住
                try
                {
                    st = client.OpenRead(url);
                }
                catch (Exception ex) { 
                    return "账套基本信息url";
                }
                sr = new StreamReader(st);
            }
            catch (Exception ex)
            {
                while (bTrying)
                {
                    try
                    {
                        st = client.OpenRead(url);
                        sr = new StreamReader(st);
                        bTrying = false;
                    }
                    catch (Exception exx)
                    {
                    }
                }
                bTrying = true;
            }
            // Escape sequences are expanded, leftover backslashes become spaces and "None,"
            // becomes "null,", so Python-style None parses as JSON null.
            string msg = Regex.Unescape(sr.ReadToEnd());
            msg = msg.Replace("\\", " ");
            msg = msg.Replace("None,", "null,");
            JObject jsonRoot;
            int iStartDate = 0, iStartPeriod = 0, iEndPeriod = 0;

            //下载账套账基本信息信息
            try
            {
                // A body that deserializes to null, such as "null", ends the export with "True"
                // without creating the XML file.
                jsonRoot = (JObject)JsonConvert.DeserializeObject(msg);
                if (jsonRoot == null)
                    return "True";
                // Must come first. It creates the file every later step reloads and sets KJType
                // for the subject step.
                CreateExportXMLFile(AcctName, jsonRoot);//AisName COMPANY_NAME

                iStartDate = Convert.ToInt32(jsonRoot["year"].ToString());
                // Start and end are yyyymm integers. For example year 2023 month 4 to current 2024
                // month 2 gives 202304 to 202402. When they are equal, such as 202304 and 202304,
                // the end becomes December of the start year, 202312.
                iStartPeriod = iStartDate * 100 + Convert.ToInt32(jsonRoot["month"]);
                iEndPeriod = Convert.ToInt32(jsonRoot["currentYear"]) * 100 + Convert.ToInt32(jsonRoot["currentMonth"]);
                if (iStartPeriod == iEndPeriod)
                    iEndPeriod = iStartDate * 100 + 12;
            }
            catch (Exception ex)
            {
                return "账套基本信息data";
            }
            #endregion


            #region 科目信息
            //科目信息 
            url = Program.IP + "/getsubject?bookid=" + bookId + "&etype=" + iType.ToString()
                + "&username=" + curUsername;
            try
            {//减少http访问失败情况直接报错
                try
                {
                    st = client.OpenRead(url);
                }
                catch (Exception ex)
                {
                    return "科目信息url";
                }
                sr = new StreamReader(st);
            }
            catch (Exception ex)
            {
                while (bTrying)
                {
                    try
                    {
                        st = client.OpenRead(url);
                        sr = new StreamReader(st);
                        bTrying = false;
                    }
                    catch (Exception exx)
                    {
                    }
                }
                bTrying = true;
            }

            msg = Regex.Unescape(sr.ReadToEnd());
            msg = msg.Replace("\\", " ");
            msg = msg.Replace("None,", "null,");
            JObject data;
            JArray jaAccts;
            int iMaxLevel = 0;
            string sAcctLevelStr="";
            try
            {
                // An empty body skips the subject section. The padding, level and assist-type maps
                // then keep whatever an earlier export left in them.
                if (msg != "")
                {
                    try
                    {
                        jsonRoot = (JObject)JsonConvert.DeserializeObject(msg);
                    }
                    catch
                    {
                        // When parsing fails, the raw text is shown in a dialog for the user to
                        // edit. The edited text is parsed again, and a second failure becomes
                        // "科目信息data".
                        JSONError frm = new JSONError(msg);
                        frm.ShowDialog();
                        msg = frm.richTextBox.Text;
                        jsonRoot = (JObject)JsonConvert.DeserializeObject(msg);
                    }
                    data = (JObject)jsonRoot["data"];
                    jaAccts = (JArray)data["list"];
                    // The level widths must be known before AppendAccountToXML, which pads codes
                    // with them. ACCTLEVEL and ACCTACL are appended after the ACCTRECORDS section.
                    dctLevel = GetMaxLevelLen(jaAccts, ref iMaxLevel, ref sAcctLevelStr);
                    //科目级次：最大长度 因为科目长度可变，只能依赖结构
                    AppendAccountToXML(AcctName, jaAccts, dctLevel);//accounts
                    AppendSubjectInfoToXML(AcctName, iMaxLevel, sAcctLevelStr);
                }
            }
            catch (Exception ex)
            {
                return "科目信息data";
            }
            #endregion


            #region 辅助核算信息
            //科目辅助核算信息
            url = Program.IP + "/getassistitem?bookid=" + bookId + "&etype=" + iType.ToString()
                + "&username=" + curUsername;
            try
            {
                // The first attempt is not wrapped. After a failure the loop tries once more, and
                // a second OpenRead failure returns "辅助核算信息url".
                st = client.OpenRead(url);
                sr = new StreamReader(st);
            }
            catch (Exception ex)
            {
                while (bTrying)
                {
                    try
                    {
                        //减少http访问失败情况直接报错
                        try
                        {
                            st = client.OpenRead(url);
                        }
                        catch (Exception exx)
                        {
                            return "辅助核算信息url";
                        }
                        sr = new StreamReader(st);
                        bTrying = false;
                    }
                    catch (Exception exx)
                    {
                    }
                }
                bTrying = true;
            }
            try
            {
                msg = Regex.Unescape(sr.ReadToEnd());
                msg = msg.Replace("\\", " ");
                // Replaces the literal sequence 5"" with 5" before parsing. The same edit is made
                // on voucher bodies.
                msg = msg.Replace("5\"\"", "5\"");
                msg = msg.Replace("None,", "null,");
                if (msg.Length > 0)
                {
                    try
                    {
                        jaAccts = (JArray)JsonConvert.DeserializeObject(msg);
                    }
                    catch
                    {
                        JSONError frm = new JSONError(msg);
                        frm.ShowDialog();
                        msg = frm.richTextBox.Text;
                        jaAccts = (JArray)JsonConvert.DeserializeObject(msg);
                    }
                    // Must run before the voucher and balance steps, which look item ids up in
                    // this map. An empty body leaves the map from any earlier export in place.
                    dctASSISTITEMS = GetAssistItems(jaAccts);
                }
            }
            catch (Exception ex)
            {
                return "辅助核算信息data";
            }
            #endregion


            // Written after subjects and assist items. The currency list is fixed, so the argument
            // is not used.
            AppendCurrencyToXML(AcctName, null);

            #region 凭征
            // The voucher header and its empty records element have to exist before the period
            // loop appends into them.
            AppendVoucherHeaderToXML(AcctName);
            int iYearStart = 0;
            int iPeroidStart = 0;
            // Periods advance as yyyymm integers. For example 202311 and 202312 come first. Then
            // 202313 has month 13, which becomes 202401 before the request is built, and the loop
            // continues from there until iEndPeriod.
            for (int iPeriod = iStartPeriod; iPeriod <= iEndPeriod;iPeriod++)
            {
                iYearStart = Convert.ToInt32(iPeriod.ToString().Substring(0, 4));
                iPeroidStart = Convert.ToInt32(iPeriod.ToString().Substring(4, 2));
                if(iPeroidStart>12)
                   iPeriod = (iYearStart+1)*100+1;
                //获取凭证
                url = Program.IP + "/getvoucher?ztid=" + bookId
                    + "&beginPeriod=" + iPeriod.ToString()
                    + "&endPeriod=" + iPeriod.ToString()
                    + "&etype=" + iType.ToString()
                    + "&username=" + curUsername;
                try
                {
                    st = client.OpenRead(url);
                    sr = new StreamReader(st);
                }
                catch (Exception ex)
                {
                    while (bTrying)
                    {
                        try
                        {
                            //减少http访问失败情况直接报错
                            try
                            {
                                st = client.OpenRead(url);
                            }
                            catch (Exception exx)
                            {
                                return "凭证信息url";
                            }
                            sr = new StreamReader(st);
                            bTrying = false;
                        }
                        catch (Exception exx)
                        {
                        }
                    }
                    bTrying = true;
                }
                try
                {
                    msg = Regex.Unescape(sr.ReadToEnd());
                    // Unlike the other responses, backslashes in voucher bodies are removed
                    // instead of turned into spaces.
                    msg = msg.Replace("\\", "");
                    msg = msg.Replace("5\"\"", "5\"");
                    msg = msg.Replace("None,", "null,");
                    if (msg != "")
                    {
                        try
                        {
                            jsonRoot = (JObject)JsonConvert.DeserializeObject(msg);
                        }
                        catch
                        {
                            JSONError frm = new JSONError(msg);
                            frm.ShowDialog();
                            msg = frm.richTextBox.Text;
                            jsonRoot = (JObject)JsonConvert.DeserializeObject(msg);
                        }
                        // Voucher responses are expected as {"data":{"list":[...]}}. An empty body
                        // skips that period without writing rows.
                        data = (JObject)jsonRoot["data"];
                        jaAccts = (JArray)data["list"];
                        AppendVoucherToXML(AcctName, jaAccts);
                    }
                }
                catch (Exception ex)
                {
                    return "凭证信息data";
                }
            }
            #endregion


            #region 余额信息
            //科目余额信息
            url = Program.IP + "/getbalanceinit?bookid=" + bookId + "&etype=" + iType.ToString()
                + "&username=" + curUsername;
            try
            {
                st = client.OpenRead(url);
                sr = new StreamReader(st);
            }
            catch (Exception ex)
            {
                while (bTrying)
                {
                    try
                    {
                        //减少http访问失败情况直接报错
                        try
                        {
                            st = client.OpenRead(url);
                        }
                        catch (Exception exx)
                        {
                            return "余额信息url";
                        }
                        sr = new StreamReader(st);
                        bTrying = false;
                    }
                    catch (Exception exx)
                    {
                    }
                }
                bTrying = true;
            }
            try
            {
                msg = Regex.Unescape(sr.ReadToEnd());
                msg = msg.Replace("\\", " ");
                msg = msg.Replace("None,", "null,");
                if (msg != "")
                {
                    try
                    {
                        // Balance responses are a top-level JSON array. The rows carry the start
                        // period's year and month from iStartPeriod.
                        jaAccts = JArray.Parse(msg);
                    }
                    catch
                    {
                        JSONError frm = new JSONError(msg);
                        frm.ShowDialog();
                        msg = frm.richTextBox.Text;
                        jaAccts = JArray.Parse(msg);
                    }
                    AppendInitBalanceToXML(AcctName, jaAccts, iStartPeriod);
                }
            }
            catch (Exception ex)
            {
                return "余额信息data";
            }
            #endregion


            #region 固定资产类型在末尾
            url = Program.IP + "/getfixedassets?bookid=" + bookId + "&etype=" + iType.ToString()
                + "&username=" + curUsername;
            try
            {
                st = client.OpenRead(url);
                sr = new StreamReader(st);
            }
            catch (Exception ex)
            {
                while (bTrying)
                {
                    try
                    {
                        //减少http访问失败情况直接报错
                        try
                        {
                            st = client.OpenRead(url);
                        }
                        catch (Exception exx)
                        {
                            return "固定资产类别url";
                        }
                        sr = new StreamReader(st);
                        bTrying = false;
                    }
                    catch (Exception exx)
                    {
                    }
                }
                bTrying = true;
            }
            try
            {
                // Unlike the other responses, this body only has escapes expanded, with no
                // backslash or None replacement. The assets are read from data.fixedAssetListBOs.
                msg = Regex.Unescape(sr.ReadToEnd());
                if (msg != "")
                {
                    jsonRoot = (JObject)JsonConvert.DeserializeObject(msg);
                    jaAccts = (JArray)jsonRoot["data"]["fixedAssetListBOs"];
                    AppendFixedAssetTypesToXML(AcctName, jaAccts);
                }
            }
            catch (Exception ex)
            {
                return "固定资产类别data";
            }
            #endregion

            // "True" is returned only after all six sections finished. Every failure returns a tag
            // naming the failed step and its url or data stage.
            return "True";
        }
        /// <summary>
        /// 1.6.4.7.4 之前解析json会被单引号影响，现在转换
        /// </summary>
        /// <param name="strJson"></param>
        /// <returns></returns>
        public string JsonReplaceSign(string strJson)
        {
            char[] charArray = strJson.ToCharArray();
            int length = charArray.Length;
            for (int i = 0; i < length; i++)
            {
                // Starts at each ':' that opens a quoted value. Inside the value, every '"' not
                // followed by ',' or '}' becomes '”' and each '-' becomes a space. A quote
                // followed by ',' or '}' ends the value. For example {"a":"x"y-z","b":1} becomes
                // {"a":"x”y z","b":1}.
                if (charArray[i] == ':' && charArray[i + 1] == '"')
                {
                    for (int j = i + 2; j < length; j++)
                    {
                        if (charArray[j] == '"')
                        {
                            if (charArray[j + 1] != ',' && charArray[j + 1] != '}')
                            {
                                charArray[j] = '”';
                            }
                            else if (charArray[j + 1] == ',' || charArray[j + 1] == '}')
                            {
                                break;
                            }
                        }
                        else if (charArray[j] == '-')
                        {
                            charArray[j] = ' ';
                        }
                    }
                }
            }
            // The edits are made in place on the character array, so the returned string has the
            // same length as the input.
            return new string(charArray);
        }
    }
}
