/*
 * Logs in to a remote service over HTTP, lists the returned account books in a ListView, and
 * exports one chosen book to an XML file named after the book, in a folder per username. Login
 * must run first, because it stores the username and the output folder that ExportOneAcct and
 * every writer method rely on. ExportOneAcct fetches JSON from a fixed sequence of endpoints: book
 * info, subjects, currencies, assist items, vouchers for each period, opening balances,
 * fixed-asset types and fixed-asset cards. It hands each parsed array to one Append writer.
 * CreateExportXMLFile builds the document first, and each later writer reloads the same file,
 * appends its section under EXPDATA and saves, so sections appear in call order. The subject step
 * fills dctKMFZHS and the assist-item step fills dctASSISTITEMS, which the voucher and balance
 * writers read to fill their assist columns.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;

namespace ObvaLor
{
    /// <summary>
    /// The instance carries state from Login into ExportOneAcct, and from each export step into the
    /// next, so the steps of one export must run in order on the same instance.
    /// </summary>
    public class CNEWYDZExporter : IAcctExporter
    {      
        /// <summary>
        /// Set by Login; sent as the username parameter on every export request and used as the
        /// name of the output folder.
        /// </summary>
        private string curUsername;
        /// <summary>
        /// Holds the password after percent-escaping, in the form placed into the login URL.
        /// </summary>
        private string curPassword;
        /// <summary>
        /// Output folder ending in a backslash, set at the end of a successful Login; every writer
        /// builds its file path as FilePath + book name + ".xml".
        /// </summary>
        private string FilePath;

        #region 参数定义
        /// <summary>
        /// Sent as the etype query parameter on every request this class makes.
        /// </summary>
        private int iType = 29;

        /// <summary>
        /// Shared document: CreateExportXMLFile replaces it, and each Append method loads the file
        /// into it, edits it and saves it, so it matches the file only between a Load and the Save
        /// that follows.
        /// </summary>
        private XmlDocument xmldoc;
        /// <summary>
        /// Root EXPDATA element created by CreateExportXMLFile; later steps find the root again
        /// through SelectSingleNode instead of reading this field.
        /// </summary>
        private XmlElement xmlelem;

        private Dictionary<string, string> dctACCTNAME;        
        /// <summary>
        /// Maps a subject code, as received and untrimmed, to its assist item class, only for
        /// subjects whose class is non-empty; rebuilt by AppendAccountToXML and read by the voucher
        /// and balance writers, so the subject step must run before them.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS;
        /// <summary>
        /// Maps an assist item id to a tab-joined "class, code, name, size, unit" string built by
        /// GetAssistItems; reset to empty before each fetch, so an empty response leaves no items
        /// to look up.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS;
        private Dictionary<string, string> dctCURS;
        #endregion

        /// <summary>
        /// Returns false and leaves the picture box untouched, so this exporter shows no
        /// verification picture.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            return false;
        }
        /// <summary>
        /// 判断登录
        /// </summary>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            // Returns an empty string on success, or "LoginZWY" when the login request throws,
            // after showing the exception message; a successful call refills lvAcct with the
            // usable books and sets the output folder.
            curUsername = username;
            // Percent-escapes characters that would break the query string. "%" is replaced first,
            // so the "%" signs added by the later replacements are not escaped a second time; e.g.
            // "a+b%" becomes "a+b%25" and then "a%2Bb%25".
            curPassword = password
                .Replace("%", "%25")
                .Replace("+", "%2B")
                .Replace(" ", "%20")
                .Replace("/", "%2F")
                .Replace("?", "%3F")
                .Replace("#", "%23")
                .Replace("&", "%26");
            string url = Program.IP + "/login?loginname=" + username + "&loginpwd=" + curPassword + "&etype=" + iType.ToString();

            string jsonLogin = "";
            try
            {
                // Any exception from CommonUtils.CommonLogin is shown in a message box and
                // reported as "LoginZWY" before the list is touched, so the previous rows stay
                // visible.
                jsonLogin = CommonUtils.CommonLogin(url);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return "LoginZWY";
            }
            // The response must be a JSON array of book objects; a parse error here is not caught
            // and reaches the caller.
            JArray arrayLogin = JArray.Parse(jsonLogin);

            //用户登录
            lvAcct.Items.Clear();
            // Redraw is suspended while rows are added and resumed by EndUpdate below; the list
            // was cleared first, so only books from this response remain.
            lvAcct.BeginUpdate();
            for (int i = 0; i < arrayLogin.Count; i++)
            {
                // Row layout: the item text is FDBBookId, followed by a 1-based position, the name
                // with newlines turned into spaces, the user id, and a "start<tab>current" period
                // cell.
                JObject item = (JObject)arrayLogin[i];
                ListViewItem lviBook = new ListViewItem();
                lviBook.Text = item["FDBBookId"].ToString();
                string FDBName = item["FDBName"].ToString().Replace('\n',' ');
                string FDBStartData = item["FDBStartData"].ToString();
                string FDBCurrentData = item["FDBCurrentData"].ToString();
                string FDBStartState = item["FDBStartState"].ToString();
                string FDBUserId = item["FDBUserId"].ToString();
                // The position counts every returned book, including the ones skipped below, so
                // visible numbers can have gaps: if the second of three books is skipped, the rows
                // show 1 and 3.
                lviBook.SubItems.Add((i+1).ToString());
                lviBook.SubItems.Add(FDBName);
                lviBook.SubItems.Add(FDBUserId);
                // Books whose FDBStartState is "I" are skipped; their row is built but never added
                // to the list.
                if (FDBStartState == "I")
                {
                    //暂时取消状态值为I的账套，对应为账套处于停用状态
                    continue;
                }
                else
                {
                    // An empty start period falls back to "199701", and an empty current period
                    // falls back to the start period, so neither half of the period cell is empty.
                    if (FDBStartData == "")
                        FDBStartData = "199701";
                    if (FDBCurrentData == "")
                        FDBCurrentData = FDBStartData;
                    // The tab joins the two periods into one cell; ExportOneAcct splits its
                    // extInfo on the same tab and reads year and month by position, e.g.
                    // "202301<tab>202312".
                    lviBook.SubItems.Add(FDBStartData + "\t" + FDBCurrentData);
                    lvAcct.Items.Add(lviBook);
                }
            }
            lvAcct.EndUpdate();
            // Set only on this success path; every export writer builds its file path from it.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            // An empty string signals success to the caller.
            return "";
        }

        /// <summary>
        /// 导出账套指定期间内的数据
        /// </summary>
        /// <param name="extInfo">账套信息</param>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            //提取基础信息
            string webData = "";
            // Runs the whole export of one book. Returns "True" on success; on the first failure
            // it returns a label naming the stage, ending in "url" when the request threw and
            // "data" when parsing or writing threw, and all later stages are skipped. Sections
            // already saved stay in the file.
            string url = Program.IP + "/getacct?userid=" + userId + "&etype=" + iType.ToString() + "&username=" + curUsername;

            // A single WebClient serves every request below; each OpenRead call passes an absolute
            // URL, which takes precedence over BaseAddress.
            WebClient wbClient = new WebClient()
            {
                BaseAddress = url,
                Encoding = System.Text.Encoding.UTF8
            };
            wbClient.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream webStream = null;
            StreamReader readStream = null;
            try
            {
                webStream = wbClient.OpenRead(url);
                readStream = new StreamReader(webStream);
                webData = Regex.Unescape(readStream.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "账套信息url";
            }

            // extInfo must hold "yyyyMM<tab>yyyyMM". With the default empty string, or a shorter
            // value, the Substring calls throw outside any try, so the exception reaches the
            // caller.
            string[] strACCTDATE = extInfo.Split('\t');
            // E.g. "202303<tab>202402" gives beginY "2023", beginM "03", endY "2024" and endM
            // "02".
            string beginM = strACCTDATE[0].Substring(4, 2);
            string beginY = strACCTDATE[0].Substring(0, 4);
            string endM = strACCTDATE[1].Substring(4, 2);
            string endY = strACCTDATE[1].Substring(0, 4);

            JObject oBaseInfo = new JObject();
            try
            {
                oBaseInfo["beginMonth"] = beginM;
                oBaseInfo["beginYear"] = beginY;
                oBaseInfo["endMonth"] = endM;
                oBaseInfo["endYear"] = endY;
                oBaseInfo["companyname"] = AcctName;
                // Creates the file from scratch, replacing any earlier file of that name; every
                // later step loads this file and appends to it.
                CreateExportXMLFile(AcctName, oBaseInfo);
            }
            catch (Exception ex)
            {
                return "账套信息data";
            }

            int STBEGIN = Convert.ToInt32(beginY); //开始年份
            int STBEGINMONTH = Convert.ToInt32(beginM); //开始月份
            int STEND = Convert.ToInt32(endY);
            int STENDMONTH = Convert.ToInt32(endM);
            // Periods are packed as yyyyMM integers, e.g. year 2023 and month 3 give 202303.
            int STARTPERIOD = STBEGIN * 100 + STBEGINMONTH;
            int ENDPERIOD = STEND * 100 + STENDMONTH;

            //科目信息
            url = Program.IP + "/getsubject?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                webStream = wbClient.OpenRead(url);
                readStream = new StreamReader(webStream);
                webData = Regex.Unescape(readStream.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "科目信息url";
            }
            // Backslashes become spaces and every occurrence of the text None is removed, wherever
            // it appears in the body.
            webData = webData.Replace("\\", " ");
            webData = webData.Replace("None", "");

            int iMaxLevel = 0;
            string AcctLvStr = "";
            JArray arrayAccounts;
            try
            {
                arrayAccounts = JArray.Parse(webData);
                // Fills iMaxLevel and AcctLvStr through ref, and the next call writes them as
                // ACCTLEVEL and ACCTACL; a non-numeric SubjectLevel throws here and yields
                // "科目信息data".
                AppendAccountToXML(AcctName, arrayAccounts,ref iMaxLevel, ref AcctLvStr);
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);
            }
            catch (Exception ex)
            {
                return "科目信息data";
            }
            

            //取货币信息
            url = Program.IP + "/getcurrency?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                webStream = wbClient.OpenRead(url);
                readStream = new StreamReader(webStream);
                webData = Regex.Unescape(readStream.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "币别url";
            }
            try
            {
                // An empty response skips the currency section entirely, so no CURFIELD or
                // CURRECORDS element is written.
                if (webData != "")
                {
                    JArray arrayCurs = JArray.Parse(webData);
                    AppendCurrencyToXML(AcctName, arrayCurs);
                }
            }
            catch (Exception ex)
            {
                return "币别data";
            }

            //获取辅助核算信息
            url = Program.IP + "/getassistitem?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            dctASSISTITEMS = new Dictionary<string, string>();
            try
            {
                webStream = wbClient.OpenRead(url);
                readStream = new StreamReader(webStream);
                webData = Regex.Unescape(readStream.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "辅助核算信息url";
            }
            webData = webData.Replace("\\", " ");
            // Only None followed by a comma becomes null, which keeps the JSON valid where None
            // stood as a value before the next field.
            webData = webData.Replace("None,", "null,");
            try
            {
                // With an empty response the dictionary stays empty, so vouchers and balances on
                // subjects that have an item class fall back to the "00" placeholder code.
                if (webData.Length > 0)
                {
                    arrayAccounts = JArray.Parse(webData);
                    dctASSISTITEMS = GetAssistItems(arrayAccounts);
                }
            }
            catch (Exception ex)
            {
                return "辅助核算信息data";
            }

            //凭证接口
            AppendVoucherHeaderToXML(AcctName);
            // Steps i through yyyyMM values one at a time; when i reaches month 13 it jumps to
            // January of the next year. E.g. from 202311 to 202402 the loop visits 202311 and
            // 202312, then 202313 becomes 202401, then 202402. It appends to the VOUCHERRECORDS
            // element that the header call just before it created.
            for (int i = STARTPERIOD; i <= ENDPERIOD; i++)
            {
                int iYear = Convert.ToInt32(i.ToString().Substring(0, 4));
                int iMonth = Convert.ToInt32(i.ToString().Substring(4, 2));
                if (iMonth >= 13)
                {
                    i = (iYear + 1) * 100 + 1;
                    iYear = iYear + 1;
                    iMonth = 1;
                }
                string strPeriod = i.ToString();
                // One request per period; the first failing period ends the export with "凭证信息url",
                // while vouchers of earlier periods are already saved in the file.
                url = Program.IP + "/getvoucher?bookid=" + bookId + "&period=" + strPeriod + "&etype=" + iType.ToString() + "&username=" + curUsername;
                try
                {
                    webStream = wbClient.OpenRead(url);
                    readStream = new StreamReader(webStream);
                    webData =  Regex.Unescape(readStream.ReadToEnd());
                }
                catch (Exception ex)
                {
                    return "凭证信息url";
                }
                webData = webData.Replace("None,", "null,");
                try
                {
                    // An empty response means the period has no vouchers, and nothing is written
                    // for it.
                    if (webData != "")
                    {
                        webData = Program.jsonString(webData);
                        arrayAccounts = JArray.Parse(webData);
                        AppendVoucherToXML(AcctName, arrayAccounts);
                    }
                }
                catch (Exception ex)
                {
                    return "凭证信息data";
                }
            }

            //科目余额接口
            url = Program.IP + "/getbalanceinit?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            // Opening balances are fetched once for the book, not per period, and
            // AppendInitBalanceToXML stamps every row with STARTPERIOD.
            try
            {
                webStream = wbClient.OpenRead(url);
                readStream = new StreamReader(webStream);
                webData = Regex.Unescape(readStream.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "余额信息url";
            }
            webData = webData.Replace("None,", "null,");
            try
            {
                if (webData != "")
                {
                    arrayAccounts = JArray.Parse(webData);
                    AppendInitBalanceToXML(AcctName, arrayAccounts, STARTPERIOD);
                }
            }
            catch (Exception ex)
            {
                return "余额信息data";
            }


            //固定资产类别接口
            url = Program.IP + "/getfixedassetstype?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                webStream = wbClient.OpenRead(url);
                readStream = new StreamReader(webStream);
                webData = Regex.Unescape(readStream.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "固定资产类别url";
            }
            webData = webData.Replace("\\", " ");
            webData = webData.Replace("None,", "null,");
            try
            {
                // Unlike the other sections, an empty response still calls the writer, with an
                // empty array, so the type section and its placeholder row are always written.
                arrayAccounts = webData != "" ? JArray.Parse(webData) : new JArray();
                AppendFixedAssetTypesToXML(AcctName, arrayAccounts);
            }
            catch (Exception ex)
            {
                return "固定资产类别data";
            }


            //固定资产卡片接口
            url = Program.IP + "/getfixedassets?bookid=" + bookId + "&etype=" + iType.ToString() + "&period=" + ENDPERIOD.ToString() + "&username=" + curUsername;
            // Cards are requested only for ENDPERIOD, the last period of the range.
            try
            {
                webStream = wbClient.OpenRead(url);
                readStream = new StreamReader(webStream);
                webData = Regex.Unescape(readStream.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "固定资产卡片信息url";
            }
            webData = webData.Replace("\\", " ");
            webData = webData.Replace("None,", "null,");
            try
            {
                if (webData != "")
                {
                    arrayAccounts = JArray.Parse(webData);
                    AppendFixedAssetsToXML(AcctName, arrayAccounts);
                }
            }
            catch (Exception ex)
            {
                return "固定资产卡片信息data";
            }

            // The string "True" is the success value; each failure returns a stage label instead.
            return "True";
        }

        #region 一般方法

        /// <summary>
        /// 科目表相关信息导出
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        /// <param name="iMaxLevel"></param>
        /// <param name="AcctLvStr"></param>
        private void AppendAccountToXML(string FileName, JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            // Writes ACCTFIELD and one ACCTRECORDS element holding a tab-separated ACCT row per
            // subject, and derives the code length of each level. It loads the file first, so
            // CreateExportXMLFile must have created it.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, root, "ACCTFIELD", Program.ACCTFIELD);

            XmlElement xe1 = xmldoc.CreateElement("ACCTRECORDS");

            //各级科目长度 - 易代账必须填写字段
            Dictionary<int, int> dctACCTLVL = new Dictionary<int, int>();

            // Program.CheckIsNewACCT looks at the SubjectCode values of all subjects, and its
            // result goes to GetKMLBByKMDM for every row.
            bool blIsNewACCTRows = Program.CheckIsNewACCT(oAccounts, "SubjectCode");

            // Resetting the ref outputs means the level values reflect only this array.
            iMaxLevel = 0;
            AcctLvStr = "";
            dctACCTLVL[0] = 0;
            // Both dictionaries are rebuilt here, so mappings from an earlier export on this
            // instance are dropped.
            dctKMFZHS = new Dictionary<string, string>();
            dctACCTNAME = new Dictionary<string, string>();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject item = (JObject)oAccounts[i];
                string SubjectCode = item["SubjectCode"].ToString();
                string SubjectName = item["SubjectName"].ToString();
                string SubjectLevel = item["SubjectLevel"].ToString();
                string SubjectItemClass = item["SubjectItemClass"].ToString();
                string SubjectUnit = item["SubjectUnit"].ToString();
                string SubjectCurrency = item["SubjectCurrency"].ToString();
                string SubjectDirection = item["SubjectDirection"].ToString();
                string SubjectQuantity = item["SubjectQuantity"].ToString();

                string isAcctItem = "False";    // 往来科目标志
                string hasQuantity = "False";   // 是否有数量核算
                //添加是否往来科目标记，部分核算类别可能有数据为空的情况
                if (SubjectItemClass == "[]")
                {
                    // An item class of "[]" counts as no class, so such a subject gets no
                    // dctKMFZHS entry and an empty class column.
                    SubjectItemClass = "";
                }

                // Only this exact class text sets the flag.
                if (SubjectItemClass == "往来单位")
                {
                    isAcctItem = "True";
                }

                // "1" becomes debit "D"; any other value, including an empty one, becomes credit
                // "C".
                if (SubjectDirection == "1")
                {
                    SubjectDirection = "D";
                }
                else
                {
                    SubjectDirection = "C";
                }

                // Level lengths come from the first subject seen at each new deepest level. E.g.
                // 1001 at level 1, then 100101 at level 2, then 10010101 at level 3 give lengths
                // 4, 6 and 8, AcctLvStr "4,2,2" and iMaxLevel 3. An empty level leaves both
                // untouched.
                if (SubjectLevel != "")
                {
                    if (Convert.ToInt32(SubjectLevel) > iMaxLevel)
                    {
                        iMaxLevel = Convert.ToInt32(SubjectLevel);
                        dctACCTLVL[iMaxLevel] = SubjectCode.Trim().Length;
                        if (iMaxLevel == 1)
                            AcctLvStr = dctACCTLVL[iMaxLevel].ToString();
                        else
                            AcctLvStr = AcctLvStr + "," + (dctACCTLVL[iMaxLevel] - dctACCTLVL[iMaxLevel - 1]).ToString();
                    }
                }

                if (SubjectItemClass != "")
                    dctKMFZHS[SubjectCode] = SubjectItemClass;
                // Any non-empty quantity value, whatever it holds, marks the subject as having
                // quantity accounting.
                if (SubjectQuantity != null && SubjectQuantity != "")
                    hasQuantity = "True";

                // Fields in order: trimmed code, level, name passed through Program.TrimTabKey,
                // the category from Program.GetKMLBByKMDM, direction, unit, currency, quantity
                // flag, 往来 flag and item class, with a trailing tab.
                Program.AppendXMLNode(xmldoc, xe1, "ACCT",
                    SubjectCode.Trim() + '\t'
                    + SubjectLevel + '\t'
                    + Program.TrimTabKey(SubjectName) + '\t'
                    + Program.GetKMLBByKMDM(SubjectCode.Trim(), SubjectName,blIsNewACCTRows) + '\t'
                    + SubjectDirection + '\t'
                    + SubjectUnit + '\t'
                    + SubjectCurrency + '\t'
                    + hasQuantity + '\t'
                    + isAcctItem + '\t'
                    + SubjectItemClass + '\t');
            }
            // The records element is attached only after all rows are built, and the file is saved
            // once.
            root.AppendChild(xe1);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 科目表相关信息导出
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="iMaxLevel"></param>
        /// <param name="AcctStr"></param>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            // Appends ACCTLEVEL and ACCTACL after the subject records, e.g. "3" and "4,2,2" for
            // the three-level example in AppendAccountToXML.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, root, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, root, "ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 创建系统基础数据XML文件
        /// </summary>
        /// <param name="FileName">账套名称</param>
        /// <param name="oBaseInfo">账套期间信息</param>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            // Replaces the shared document, dropping anything loaded earlier; the Save at the end
            // overwrites any file of the same name.
            xmldoc = new XmlDocument();
            XmlDeclaration xmldelc = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);

            //添加xml的声明段落
            xmldoc.AppendChild(xmldelc);

            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            //把根节点添加到XmlDocument容器中
            xmldoc.AppendChild(xmlelem);

            XmlNode root1 = xmldoc.SelectSingleNode("EXPDATA");
            // The book name fills both AISNAME and COMANYNAME.
            Program.AppendXMLNode(xmldoc, root1, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, root1, "COMANYNAME", FileName);
            // STARTDATE is yyyyMM01, e.g. beginYear "2023" and beginMonth "03" give "20230301".
            Program.AppendXMLNode(xmldoc, root1, "STARTDATE", ((string)oBaseInfo["beginYear"]).ToString() + ((string)oBaseInfo["beginMonth"]).ToString() + "01");
            int beginYear = Convert.ToInt32(((string)oBaseInfo["beginYear"]).ToString());
            // Here STARTPERIOD holds only the month number, e.g. "03" becomes 3, unlike the yyyyMM
            // value of the same name in ExportOneAcct.
            int STARTPERIOD = Convert.ToInt32(((string)oBaseInfo["beginMonth"]).ToString());
            Program.AppendXMLNode(xmldoc, root1, "STARTPERIOD", STARTPERIOD.ToString());
            int CURRYEAR = Convert.ToInt32(((string)oBaseInfo["endYear"]).ToString());
            Program.AppendXMLNode(xmldoc, root1, "CURRYEAR", CURRYEAR.ToString());
            int CURRPERIOD = Convert.ToInt32(((string)oBaseInfo["endMonth"]).ToString());
            Program.AppendXMLNode(xmldoc, root1, "CURRPERIOD", CURRPERIOD.ToString());
            Program.AppendXMLNode(xmldoc, root1, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, root1, "SOFTNAME", "新版易代账");
            Program.AppendXMLNode(xmldoc, root1, "SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, root1, "ISNEW", "1");
            Program.AppendXMLNode(xmldoc, root1, "PERIODBYMONTH", "1");
            Program.AppendXMLNode(xmldoc, root1, "CLOSED", "1");
            // These account codes are fixed values, written the same for every book regardless of
            // its subjects.
            Program.AppendXMLNode(xmldoc, root1, "CASHACCT", "1001");
            Program.AppendXMLNode(xmldoc, root1, "BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, root1, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, root1, "DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, root1, "EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, root1, "EARNDIVACCT", "3104");
            string dbtype = "XQY.Normal";
            Program.AppendXMLNode(xmldoc, root1, "DBTYPE", dbtype);
            // The count of 12 matches the twelve PERIODn elements written by the loop below.
            Program.AppendXMLNode(xmldoc, root1, "PERIODCOUNT", "12");
            // Leap year test: divisible by 400, or by 4 but not by 100; e.g. 2024 and 2000 are
            // leap years, 1900 is not.
            bool blRun = ((((beginYear % 400) == 0) || (((beginYear % 4) == 0) && ((beginYear % 100) != 0))));
            // Each PERIODn holds "n,first day,last day" for month n of beginYear, even when the
            // export range runs into later years; e.g. for 2023, PERIOD1 is "1,20230101,20230131"
            // and PERIOD4 is "4,20230401,20230430".
            for (int i = 1; i <= 12; i++)
                switch (i)
                {
                    case 1:
                    case 3:
                    case 5:
                    case 7:
                    case 8:
                    case 10:
                    case 12: Program.AppendXMLNode(xmldoc, root1, "PERIOD" + i.ToString(), i.ToString() + "," + beginYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + beginYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "31"); break;
                    // February ends on the 29th in a leap beginYear and on the 28th otherwise.
                    case 2: if (blRun)
                            Program.AppendXMLNode(xmldoc, root1, "PERIOD2", "2," + beginYear.ToString() + "0201," + beginYear.ToString() + "0229");
                        else
                            Program.AppendXMLNode(xmldoc, root1, "PERIOD2", "2," + beginYear.ToString() + "0201," + beginYear.ToString() + "0228"); break;
                    // The remaining months, 4, 6, 9 and 11, end on the 30th.
                    default: Program.AppendXMLNode(xmldoc, root1, "PERIOD" + i.ToString(), i.ToString() + "," + beginYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + beginYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "30"); break;
                }

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 根据ID取辅助核算项目
        /// </summary>
        /// <param name="sID"></param>
        /// <param name="dctItems"></param>
        /// <param name="sItemCode"></param>
        /// <param name="sItemName"></param>
        /// <param name="spec"></param>
        /// <param name="unit"></param>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode, ref string sItemName, ref string spec, ref string unit)
        {            
            // Everything from the first "." on is dropped, e.g. "57.0" becomes "57". On a hit,
            // parts 1 to 4 of the tab-joined value go to code, name, spec and unit, and the method
            // returns true. On a miss it returns false and leaves the ref values unchanged, so
            // callers keep their empty defaults.
            sID = sID.Split('.')[0];
            string sResult;
            if (dctItems.TryGetValue(sID, out sResult))
            {
                sResult = dctItems[sID];
                // GetAssistItems always joins five parts with four tabs, so indexes 1 to 4 exist;
                // part 0, the class, is not returned.
                string[] tbArray = Regex.Split(sResult, "\t", RegexOptions.IgnoreCase);
                sItemCode = tbArray[1];
                sItemName = tbArray[2];
                spec = tbArray[3];
                unit = tbArray[4];
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 辅助核算项目字典
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            // Builds the lookup used by GetAssisItemFromID. Missing optional fields become empty
            // parts through ?., and a repeated ItemId keeps the later entry.
            Dictionary<string, string> dctItems = new Dictionary<string, string>();

            for (int i = 0; i < jA.Count; i++)
            {
                JObject item = (JObject)jA[i];
                dctItems[item["ItemId"].ToString()] = item["ItemClass"]?.ToString() + "\t" + item["ItemCode"]?.ToString() + "\t" + item["ItemName"]?.ToString() + "\t" + item["ItemSize"]?.ToString() + "\t" + item["ItemUnit"]?.ToString();
            }
            return dctItems;
        }

        private void AppendVoucherHeaderToXML(string FileName)
        {
            // Writes VOUCHERFIELD and an empty VOUCHERRECORDS element, which AppendVoucherToXML
            // finds by path, so it must run once before any voucher period is written.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称");
            XmlElement xe1 = xmldoc.CreateElement("VOUCHERRECORDS");
            root.AppendChild(xe1);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 币别信息导出
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ja"></param>
        private void AppendCurrencyToXML(string FileName, JArray ja)
        {
            // Writes CURFIELD and one CUR row per currency: code, name, CurrBasic as sent, and "*"
            // in the conversion field.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
            XmlElement xe1 = xmldoc.CreateElement("CURRECORDS");
            dctCURS = new Dictionary<string, string>();
            for (int i = 0; i < ja.Count; i++)
            {
                JObject item = (JObject)ja[i];

                Program.AppendXMLNode(xmldoc, xe1, "CUR",
                    item["CurrCode"].ToString() + '\t'
                    + item["CurrName"].ToString() + '\t'
                    + item["CurrBasic"].ToString() + '\t'
                    + "*" + '\t');
            }
            root.AppendChild(xe1);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 凭证相关信息导出
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        private void AppendVoucherToXML(string FileName, JArray oAccounts)
        {
            // Appends one VOUCHER row per entry to the VOUCHERRECORDS element made by
            // AppendVoucherHeaderToXML, and saves once after all entries of this period.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject item = (JObject)oAccounts[i];
                //期间: //凭证日期: //凭证字: //凭证号: //摘要: //科目代码: //货币代码:人民币. //汇率:1 //原币金额: //借方金额: //贷方金额: //制单人:财务人员. //审核人://记账人:. //附单据数:. //过账标志:N
                string DeptCode = "";       // 规格型号
                string Type = "";           // 类型
                string TypeCode = "";       // 类型代码
                string TypeName = "";       // 类型名称
                string FECName = "";        // 计量单位
                string VoucherSummary = item["VoucherSummary"].ToString();
                string VoucherWord = item["VoucherWord"].ToString();
                string VoucherNumber = item["VoucherNumber"].ToString();
                string VoucherCurrency = item["VoucherCurrency"].ToString();
                string VoucherExchange = item["VoucherExchange"].ToString();
                string VoucherCode = item["VoucherCode"].ToString().Trim();
                // Empty amounts read as 0; a non-numeric value throws, and ExportOneAcct then
                // reports "凭证信息data".
                decimal VoucherMoneyFor = Convert.ToDecimal(item["VoucherMoneyFor"].ToString() == "" ? "0" : item["VoucherMoneyFor"].ToString());
                decimal VoucherDeMoney = Convert.ToDecimal(item["VoucherDeMoney"].ToString() == ""? "0" : item["VoucherDeMoney"]);
                decimal VoucherCrMoney = Convert.ToDecimal(item["VoucherCrMoney"].ToString() == ""? "0" : item["VoucherCrMoney"]);
                decimal VoucherQuantity = Convert.ToDecimal(item["VoucherQuantity"].ToString() == ""? "0" : item["VoucherQuantity"]);
                decimal VoucherPrice = Convert.ToDecimal(item["VoucherPrice"].ToString() == ""? "0" : item["VoucherPrice"]);
                string VoucherPrepare = item["VoucherPrepare"].ToString();
                string VoucherAudit = item["VoucherAudit"].ToString();
                string VoucherCarry = item["VoucherCarry"].ToString();
                string VoucherAttached = item["VoucherAttached"].ToString();
                string VoucherIsCarry = item["VoucherIsCarry"].ToString();
                string VoucherClear = item["VoucherClear"].ToString();
                string VoucherClearNum = item["VoucherClearNum"].ToString();
                string VoucherEntryNo = item["VoucherEntryNo"].ToString();
                string ItemClasses = item["VoucherBackInfo"].ToString();
                string VoucherItemClass = item["VoucherItemClass"].ToString();

                string VoucherDate = item["VoucherData"].ToString();

                // Looks up the trimmed account code. On a hit, Type receives the item class and
                // the assist item is found from VoucherItemClass; on a miss, out sets Type to
                // null.
                if (dctKMFZHS.TryGetValue(VoucherCode, out Type))
                {
                    string sValue = VoucherItemClass;
                    GetAssisItemFromID(sValue, ref dctASSISTITEMS, ref TypeCode, ref TypeName, ref DeptCode, ref FECName);
                }

                // Cases: item class set, account known, item not found gives code "00" and name
                // "空（请修改）"; item class set, account unknown leaves Type null, which concatenates
                // as empty; item class empty clears Type so no class is written.
                if (VoucherItemClass != "")
                {
                    if ((Type != null && TypeCode == "") || (Type != null && TypeName == ""))
                    {
                        TypeCode = "00";
                        TypeName = "空（请修改）";
                    }
                }
                else
                {
                    Type = "";
                }

                // 时间戳转换为本地日期
                var start = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                // VoucherData is read as milliseconds since 1970; times 10000 gives 100-nanosecond
                // ticks, e.g. 86400000 ms is 864000000000 ticks, one day after the converted
                // epoch.
                long lTime = long.Parse(VoucherDate) * 10000;
                System.TimeSpan toNow = new TimeSpan(lTime);
                DateTime dateTimeResult = start.Add(toNow);
                string strDate = string.Format("{0:yyyy-MM-dd}", dateTimeResult);
                // The period column comes from the month of the converted date, not from the
                // period that was requested.
                int Month = dateTimeResult.Month;

                // Empty currency defaults to "RMB", and an exchange rate of "0" becomes "1".
                if (VoucherCurrency == "")
                {
                    VoucherCurrency = "RMB";
                }
                if (VoucherExchange == "0")
                {
                    VoucherExchange = "1";
                }
                if (VoucherMoneyFor == 0)
                {
                    // With no original-currency amount, debit plus credit stands in for it, e.g.
                    // debit 250 and credit 0 give 250.
                    VoucherMoneyFor = VoucherDeMoney + VoucherCrMoney;
                }
                if (VoucherIsCarry == "")
                {
                    VoucherIsCarry = "False";
                }
                if (VoucherEntryNo == "")
                {
                    // The fallback entry number is the position in this period's array, restarting
                    // at 1 for each period.
                    VoucherEntryNo = (i+1).ToString();
                }

                // Each row holds 26 tab-separated fields, with a trailing tab, in the order of the
                // column comments; the settlement fields are always empty.
                Program.AppendXMLNode(xmldoc, root, "VOUCHER",
                    Month.ToString() + '\t'             //期间
                    + strDate + '\t'                    //凭证日期
                    + VoucherWord + '\t'                //凭证字
                    + VoucherNumber + '\t'              //凭证号
                    + VoucherSummary + '\t'             //摘要
                    + VoucherCode + '\t'                //科目代码
                    + VoucherCurrency + '\t'            //货币代码
                    + VoucherExchange + '\t'            //汇率
                    + VoucherMoneyFor.ToString() + '\t' //原币金额
                    + VoucherDeMoney.ToString() + '\t'  //借方金额
                    + VoucherCrMoney.ToString() + '\t'  //贷方金额
                    + VoucherQuantity.ToString() + '\t' //数量
                    + VoucherPrice.ToString() + '\t'    //单价
                    + VoucherPrepare + '\t'             //制单人
                    + VoucherAudit + '\t'               //审核人
                    + VoucherCarry + '\t'               //过账人
                    + VoucherAttached + '\t'            //附单据数
                    + VoucherIsCarry + '\t'             //过账标志
                    + "" + '\t'                         //结算方式
                    + "" + '\t'                         //结算号
                    + VoucherEntryNo + '\t'             //分录号
                    + Type + '\t'                       //核算项目类别
                    + TypeCode + '\t'                   //核算项目代码
                    + TypeName + '\t'                   //核算项目名称
                    + DeptCode + '\t'                   //规格型号
                    + FECName + '\t');                  //计量单位
            }
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 年初初始数据
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        /// <param name="StartPeriod"></param>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            // Writes BALFIELD and a BALRECORDS element with two BAL rows per balance that has a
            // code, all stamped with the start period.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称");

            // E.g. StartPeriod 202403 gives year 2024 and month 3 for every row.
            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            XmlElement xe1 = xmldoc.CreateElement("BALRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject item = (JObject)oAccounts[i];
                string BalanceCode = item["BalanceCode"].ToString();
                string BalanceCurrency = item["BalanceCurrency"].ToString();
                // Empty amounts read as 0; a non-numeric value throws, and ExportOneAcct reports
                // "余额信息data".
                decimal BalanceDeCurrFor = Convert.ToDecimal((item["BalanceDeCurrFor"].ToString() == "") ? 0.0 : item["BalanceDeCurrFor"]);
                decimal BalanceDeCurr = Convert.ToDecimal((item["BalanceDeCurr"].ToString() == "") ? 0.0 : item["BalanceDeCurr"]);
                decimal BalanceDeCurrNum = Convert.ToDecimal((item["BalanceDeCurrNum"].ToString() == "") ? 0.0 : item["BalanceDeCurrNum"]);
                decimal BalanceCrCurrFor = Convert.ToDecimal((item["BalanceCrCurrFor"].ToString() == "") ? 0.0 : item["BalanceCrCurrFor"]);
                decimal BalanceCrCurr = Convert.ToDecimal((item["BalanceCrCurr"].ToString() == "") ? 0.0 : item["BalanceCrCurr"]);
                decimal BalanceCrCurrNum = Convert.ToDecimal((item["BalanceCrCurrNum"].ToString() == "") ? 0.0 : item["BalanceCrCurrNum"]);
                decimal BalanceDeEndFor = Convert.ToDecimal((item["BalanceDeEndFor"].ToString() == "") ? 0.0 : item["BalanceDeEndFor"]);
                decimal BalanceDeEnd = Convert.ToDecimal((item["BalanceDeEnd"].ToString() == "") ? 0.0 : item["BalanceDeEnd"]);
                decimal BalanceDeEndNum = Convert.ToDecimal((item["BalanceDeEndNum"].ToString() == "") ? 0.0 : item["BalanceDeEndNum"]);
                decimal BalanceCrEndFor = Convert.ToDecimal((item["BalanceCrEndFor"].ToString() == "") ? 0.0 : item["BalanceCrEndFor"]);
                decimal BalanceCrEnd = Convert.ToDecimal((item["BalanceCrEnd"].ToString() == "") ? 0.0 : item["BalanceCrEnd"]);
                decimal BalanceCrEndNum = Convert.ToDecimal((item["BalanceCrEndNum"].ToString() == "") ? 0.0 : item["BalanceCrEndNum"]);
                decimal BalanceDeBeginFor = Convert.ToDecimal((item["BalanceDeBeginFor"].ToString() == "") ? 0.0 : item["BalanceDeBeginFor"]);
                decimal BalanceDeBegin = Convert.ToDecimal((item["BalanceDeBegin"].ToString() == "") ? 0.0 : item["BalanceDeBegin"]);
                decimal BalanceDeBeginNum = Convert.ToDecimal((item["BalanceDeBeginNum"].ToString() == "") ? 0.0 : item["BalanceDeBeginNum"]);
                decimal BalanceCrBeginFor = Convert.ToDecimal((item["BalanceCrBeginFor"].ToString() == "") ? 0.0 : item["BalanceCrBeginFor"]);
                decimal BalanceCrBegin = Convert.ToDecimal((item["BalanceCrBegin"].ToString() == "") ? 0.0 : item["BalanceCrBegin"]);
                decimal BalanceCrBeginNum = Convert.ToDecimal((item["BalanceCrBeginNum"].ToString() == "") ? 0.0 : item["BalanceCrBeginNum"]);
                string BalanceItemClass = item["BalanceItemClass"].ToString();
                string DeptCode = "", Type = "", TypeCode = "", TypeName = "", FECName = "";

                // Rows without a code are skipped, and this check runs only after the amounts
                // above have been parsed.
                if (BalanceCode == "" || BalanceCode == null)
                    continue;

                if (BalanceCurrency == "")
                    BalanceCurrency = "RMB";
                // Unlike the voucher writer, the assist item lookup runs only when
                // BalanceItemClass is non-empty.
                if (dctKMFZHS.TryGetValue(BalanceCode, out Type))
                {
                    if (BalanceItemClass != "")
                    {
                        string sValue = BalanceItemClass;
                        GetAssisItemFromID(sValue, ref dctASSISTITEMS, ref TypeCode, ref TypeName, ref DeptCode, ref FECName);
                    }
                        
                }
                // Same placeholder rule as for vouchers: a set item class on a known account with
                // no found item gives "00" and "空（请修改）".
                if (BalanceItemClass != "")
                {
                    if ((Type != null && TypeCode == "") || (Type != null && TypeName == ""))
                    {
                        TypeCode = "00";
                        TypeName = "空（请修改）";
                    }
                }
                else
                {
                    Type = "";
                }

                // The first row carries the balance currency; the opening credit amounts are
                // negated, e.g. 500 is written as -500.
                Program.AppendXMLNode(xmldoc, xe1, "BAL",
                    iYear.ToString() + '\t'                                                                                                  // 会计年度                            
                    + iMonth.ToString() + '\t'                                                                                               // 会计期间  
                    + BalanceCode + '\t'                                                                                                     // 科目代码  
                    + BalanceCurrency + '\t'                                                                                            // 货币代码 
                    + BalanceDeCurrFor + '\t'                                                                                                // 原币本期借方发生额    
                    + BalanceDeCurr + '\t'                                                                                                   // 本位币本期借方发生额  
                    + BalanceDeCurrNum + '\t'                                                                                                // 本期借方数量  
                    + BalanceCrCurrFor + '\t'                                                                                                // 原币本期贷方发生额    
                    + BalanceCrCurr + '\t'                                                                                                   // 本位币本期贷方发生额  
                    + BalanceCrCurrNum + '\t'                                                                                                // 本期贷方数量  
                    + BalanceDeEndFor + '\t'                                                                                                 // 原币期末借方余额  
                    + BalanceDeEnd + '\t'                                                                                                    // 本位币期末借方余额    
                    + BalanceDeEndNum + '\t'                                                                                                 // 期末借方数量  
                    + BalanceCrEndFor + '\t'                                                                                                 // 原币期末贷方余额  
                    + BalanceCrEnd + '\t'                                                                                                    // 本位币期末贷方余额    
                    + BalanceCrEndNum + '\t'                                                                                                 // 期末贷方数量  
                    + BalanceDeBeginFor + '\t'                                                                                               // 原币期初借方余额  
                    + BalanceDeBegin + '\t'                                                                                                  // 本位币期初借方余额    
                    + BalanceDeBeginNum + '\t'                                                                                               // 期初借方数量  
                    + (BalanceCrBeginFor * -1).ToString() + '\t'                                                                             // 原币期初贷方余额  
                    + (BalanceCrBegin * -1).ToString() + '\t'                                                                                // 本位币期初贷方余额    
                    + BalanceCrBeginNum + '\t'                                                                                               // 期初贷方数量  
                    + Type + '\t'                                                                                                            // 核算项目类别  
                    + TypeCode + '\t'                                                   // 核算项目代码  
                    + TypeName + '\t'                                                           // 核算项目名称
                    + DeptCode + '\t'                                                           // 规格型号
                    + FECName + '\t');                                                          // 计量单位

                // The second row repeats the first with "*" as the currency, so each balance
                // yields two BAL rows.
                Program.AppendXMLNode(xmldoc, xe1, "BAL",
                    iYear.ToString() + '\t'                                                                                                  // 会计年度                            
                    + iMonth.ToString() + '\t'                                                                                               // 会计期间  
                    + BalanceCode + '\t'                                                                                                     // 科目代码  
                    + "*" + '\t'                                                                                            // 货币代码 
                    + BalanceDeCurrFor + '\t'                                                                                                // 原币本期借方发生额    
                    + BalanceDeCurr + '\t'                                                                                                   // 本位币本期借方发生额  
                    + BalanceDeCurrNum + '\t'                                                                                                // 本期借方数量  
                    + BalanceCrCurrFor + '\t'                                                                                                // 原币本期贷方发生额    
                    + BalanceCrCurr + '\t'                                                                                                   // 本位币本期贷方发生额  
                    + BalanceCrCurrNum + '\t'                                                                                                // 本期贷方数量  
                    + BalanceDeEndFor + '\t'                                                                                                 // 原币期末借方余额  
                    + BalanceDeEnd + '\t'                                                                                                    // 本位币期末借方余额    
                    + BalanceDeEndNum + '\t'                                                                                                 // 期末借方数量  
                    + BalanceCrEndFor + '\t'                                                                                                 // 原币期末贷方余额  
                    + BalanceCrEnd + '\t'                                                                                                    // 本位币期末贷方余额    
                    + BalanceCrEndNum + '\t'                                                                                                 // 期末贷方数量  
                    + BalanceDeBeginFor + '\t'                                                                                               // 原币期初借方余额  
                    + BalanceDeBegin + '\t'                                                                                                  // 本位币期初借方余额    
                    + BalanceDeBeginNum + '\t'                                                                                               // 期初借方数量  
                    + (BalanceCrBeginFor * -1).ToString() + '\t'                                                                             // 原币期初贷方余额  
                    + (BalanceCrBegin * -1).ToString() + '\t'                                                                                // 本位币期初贷方余额    
                    + BalanceCrBeginNum + '\t'                                                                                               // 期初贷方数量  
                    + Type + '\t'                                                                                                            // 核算项目类别  
                    + TypeCode + '\t'                                                   // 核算项目代码  
                    + TypeName + '\t'                                                           // 核算项目名称
                    + DeptCode + '\t'                                                           // 规格型号
                    + FECName + '\t');                                                          // 计量单位
            }
            // The records element is attached after the loop, and the file is saved once.
            root.AppendChild(xe1);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //固定资产类别
        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            // Writes the FIXEDASSETSGROUP column header under EXPDATA, then FIXEDASSETSGROUP rows
            // under FIXEDASSETSGROUPRECORDS; the header and the rows share an element name but
            // have different parents.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");
            XmlElement xe1 = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            // A placeholder group, code "00", name "空", method "年限平均" and rate 5, is always the
            // first row, even when the server sends no types.
            Program.AppendXMLNode(xmldoc, xe1, "FIXEDASSETSGROUP", "00" + '\t' + "空" + '\t' +"年限平均"  + '\t' + "5" + '\t');
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject item = (JObject)oAccounts[i];
                // FRatio is a fraction turned into a percent, e.g. 0.05 becomes 5.00.
                decimal RatioF = Convert.ToDecimal(item["FRatio"]) * 100; //预计残值率
                Program.AppendXMLNode(xmldoc, xe1, "FIXEDASSETSGROUP",
                    item["FCode"].ToString() + '\t'                   // 类别代码:
                    + item["FName"].ToString() + '\t'                 // 类别名称
                    + item["FMethod"].ToString() + '\t'               // 主要折旧方法
                    + RatioF.ToString() + '\t');                      // 预计残值率                        
            }
            root.AppendChild(xe1);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //固定资产卡片
        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            // Writes FIXEDASSETSRFIELD and one tab-separated FIXEDASSETS row per card under
            // FIXEDASSETSRECORDS.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            //固定资产编号  固定资产名称 类别代码 部门代码 开始使用日期 变动原因 状态 折旧方法 使用年限  预计残值率 原值科目代码  辅助折旧科目代码 折旧科目代码   初始价值  已提期间  已提折旧  上月累计折旧
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement xe = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            var ToTypeCode = new Dictionary<string, Dictionary<string, string>>();
            foreach (var item in array)
            {
                JObject jItem = (JObject)item;
                Dictionary<string, string> TypedCode = new Dictionary<string, string>();
                // A value above 1 counts as a percent and becomes a fraction, e.g. 5 becomes 0.05,
                // while 0.05 and 1 stay as they are.
                double FixedRatio = Convert.ToDouble(jItem["FixedRatio"].ToString());
                if (FixedRatio > 1)
                    FixedRatio = FixedRatio / 100;
                string FixedRatio1 = FixedRatio.ToString();
                string FixedNumber = jItem["FixedNumber"].ToString(); //编号
                string FixedName = Program.TrimTabKey(jItem["FixedName"].ToString()); //名称
                string FixedType = jItem["FixedType"].ToString(); //固定资产类别
                string FixedDepartment = jItem["FixedDepartment"].ToString(); //部门
                string FixedBeginDate = jItem["FixedBeginData"].ToString();
                // FixedBeginData must start with yyyyMM; e.g. "20230615" becomes "2023-06-01". A
                // shorter value throws and yields "固定资产卡片信息data".
                string FixedBeginY = FixedBeginDate.Substring(0, 4);
                string FixedBeginM = FixedBeginDate.Substring(4, 2);
                string FixedBeginDate1 = FixedBeginY + "-" + FixedBeginM + "-" + "01";
                string FixedState = jItem["FixedState"].ToString();
                // Only the exact text "True" counts as normal; any other value, including empty,
                // becomes "不正常".
                if (FixedState == "True") FixedState = "正常"; else FixedState = "不正常";
                // Int32.Parse requires a whole number, so a value such as "10.5" throws.
                double FixedDeadline = Int32.Parse(jItem["FixedDeadline"].ToString()); //使用年限
                // Only the first space-separated token of each subject is kept, e.g. "160101 Name"
                // becomes "160101".
                string FixedSubjectF = jItem["FixedSubjectF"].ToString().Split(' ')[0]; //原始价值科目
                string FixedSubjectD = jItem["FixedSubjectD"].ToString().Split(' ')[0]; //折旧科目
                string FixedSubjectDF = jItem["FixedSubjectDF"].ToString().Split(' ')[0]; //辅助折旧科目
                decimal Fixedoriginal = Convert.ToDecimal(jItem["FixedOriginal"]); //原始价值
                string fixedbegindepraciation = jItem["FixedBeginDepraciation"].ToString(); //期初累计折旧
                string FixedPeriods = jItem["FixedPeriods"].ToString(); //折旧期数(折旧月份)
                string FixedMonthDepraciation = jItem["FixedMonthDepraciation"].ToString(); //月折旧额

                // An empty type or department falls back to "空", the same text the placeholder
                // group uses as its name, and an empty period count becomes "0".
                if (FixedType == "")
                {
                    FixedType = "空";
                }
                if (FixedDepartment == "")
                {
                    FixedDepartment = "空";
                }
                if (FixedPeriods == "")
                {
                    FixedPeriods = "0";
                }
                // Each row holds 17 tab-separated fields; the change reason is always empty, and
                // the depreciation method is always the fixed text "平均年限法", whatever the card's
                // type specifies.
                Program.AppendXMLNode(xmldoc, xe, "FIXEDASSETS",
                    FixedNumber  + '\t'                 // 固定资产编号
                    + FixedName + '\t'                  // 固定资产名称
                    + FixedType + '\t'                  // 类别代码
                    + FixedDepartment + '\t'            // 部门代码
                    + FixedBeginDate1 + '\t'            // 开始使用日期
                    + '\t'                             //变动原因
                    + FixedState   + '\t'               // 状态
                    + "平均年限法" + '\t'               // 折旧方法
                    + FixedDeadline.ToString() + '\t'   // 使用年限
                    + FixedRatio1 + '\t'                //预计残值率
                    + FixedSubjectF + '\t'              // 原值科目代码
                    + FixedSubjectD + '\t'              // 辅助原值科目代码
                    + FixedSubjectDF + '\t'             // 折旧科目代码
                    + Fixedoriginal.ToString() + '\t'   // 初始价值
                    + FixedPeriods + '\t'                     // 已提期间
                    + fixedbegindepraciation + '\t'                             // 已提折旧 //期初累计折旧
                    + FixedMonthDepraciation + '\t' //上月累计折旧
                    );
            }

            // The records element is attached after all cards are built, and the file is saved
            // once.
            root.AppendChild(xe);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        #endregion
    }
}
