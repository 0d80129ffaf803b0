/*
 * Exports one book from a remote accounting service into an XML file, after first listing the
 * user's books in a ListView. Login must run first: it stores the user name and sets FilePath,
 * which every later request and file path depends on. ExportOneAcct then fetches the book,
 * subjects, assist items, vouchers for each month and opening balances over HTTP, and hands each
 * parsed JSON array to an Append method. Each Append method reloads the file into the shared
 * xmldoc, adds one section of tab-separated rows and saves it again, so the file on disk carries
 * state from step to step. AppendAccountToXML also fills dctKMFZHS and dctACCTNAME, and the
 * voucher, balance and fixed-asset steps read them later.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Xml;
using System.Windows.Forms;
namespace ObvaLor
{
    /// <summary>
    /// Exporter selected by iType; every request to Program.IP carries that value as the etype
    /// query parameter.
    /// </summary>
    public class CYUNKJExporter : IAcctExporter
    {
        /// <summary>
        /// Sent as etype on the login URL and on every export URL built in ExportOneAcct.
        /// </summary>
        public static int iType = 30;

        /// <summary>
        /// Set by Login; curUsername is appended to every export URL and names the output folder.
        /// </summary>
        string curUsername;
        string curPassword;

        /// <summary>
        /// Set at the end of a successful Login as MainConfig.FILE_PATH plus the user name, ending
        /// in a backslash so FileName + ".xml" can be appended directly; it is null until then.
        /// </summary>
        string FilePath;

        /// <summary>
        /// Created fresh by CreateExportXMLFile and then reloaded from disk at the start of each
        /// Append method, so it holds whatever the last Save wrote.
        /// </summary>
        XmlDocument xmldoc;
        /// <summary>
        /// Root EXPDATA element of the document built by CreateExportXMLFile.
        /// </summary>
        XmlElement xmlelem;

        /// <summary>
        /// Maps the subject names 固定资产 and 累计折旧 to their codes; AppendFixedAssetsToXML indexes it
        /// directly, so a missing name throws KeyNotFoundException there.
        /// </summary>
        Dictionary<string, string> dctACCTNAME;
        /// <summary>
        /// Keyed by subject code and holding only non-empty item classes; voucher and balance rows
        /// use TryGetValue on it to decide whether to look up an assist item.
        /// </summary>
        Dictionary<string, string> dctKMFZHS;     //科目辅助核算的状态
        /// <summary>
        /// Keyed by ItemClass + "*" + ItemName, each value holding five tab-separated fields:
        /// class, code, name, size, unit.
        /// </summary>
        Dictionary<string, string> dctASSISTITEMS;  //辅助核算
        Dictionary<string, string> dctASSISTITEMSV;  //辅助核算
        Dictionary<int, string> dctCURS;
        /// <summary>
        /// Returns false without touching pbVerify, so no verification picture is shown for this
        /// exporter.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            return false;
        }
        /// <summary>
        /// Returns "" on success, "LoginZWY" when the login call throws and "LoginFail" when the
        /// server answers "555". On success the list view holds one row per book whose
        /// FDBStartState is empty.
        /// </summary>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            curUsername = username;
            curPassword = password;

            // EscapeDataString keeps characters such as & or = in the credentials from splitting
            // the query string.
            string url = Program.IP + "/login?loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&etype=" + iType.ToString();
            string responseStr = string.Empty;


            try
            {
                responseStr = CommonUtils.CommonLogin(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }
            // "555" is compared as a raw string before parsing; any other body that is not a JSON
            // array makes JArray.Parse throw, and that exception reaches the caller.
            if (responseStr == "555")
            {
                MessageBox.Show("云会计账号密码不正确");
                return "LoginFail";
            }
            JArray array = null;
            array = JArray.Parse(responseStr);

            // The list is cleared first so a second login does not append to the old rows;
            // BeginUpdate and EndUpdate suppress redrawing while rows are added.
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            for (int i = 0; i < array.Count; i++)
            {
                JObject accountObj = (JObject)array[i];
                var bookid = accountObj["FDBBookId"].ToString();

                ListViewItem item = new ListViewItem() { Text = bookid };

                // Newlines become spaces so the name stays on one list row.
                var name = accountObj["FDBName"].ToString().Replace('\n', ' ');
                var startYear = accountObj["FDBStartData"].ToString();
                var currentYear = accountObj["FDBCurrentData"].ToString();
                var state = accountObj["FDBStartState"].ToString();
                var userId = accountObj["FDBUserId"].ToString();

                // The row number counts every book in the response, including ones skipped below,
                // so shown numbers can have gaps.
                item.SubItems.Add((i + 1).ToString());
                item.SubItems.Add(name);
                item.SubItems.Add(userId);

                // A non-empty start state drops the book: the item is built but never added to the
                // list.
                if (state != "")
                {
                    continue;
                }

                // A missing start period defaults to 199701, and a missing current period falls
                // back to the start period.
                if (startYear == "")
                    startYear = "199701";

                if (currentYear == "")
                    currentYear = startYear;

                // ExportOneAcct splits this "yyyyMM\tyyyyMM" value on the tab to get its period
                // range; for example "201703\t201812".
                item.SubItems.Add(startYear + "\t" + currentYear);
                lvAcct.Items.Add(item);
            }

            lvAcct.EndUpdate();
            // Set only after the book list loaded, so ExportOneAcct writes under a folder named
            // after the logged-in user.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";

            return "";
        }

        /// <summary>
        /// Runs the export stages in a fixed order and returns "True" on success or a short text
        /// naming the failed stage with "url" (request failed) or "data" (parse or write failed).
        /// The file created in the first stage stays on disk when a later stage fails. The order
        /// matters: the file must exist before any Append call, subjects must be loaded before
        /// vouchers and balances, and the voucher header must exist before vouchers are appended.
        /// </summary>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            string url = "";
            string responseStr = "";

            // extInfo is expected as "yyyyMM\tyyyyMM" from the list view; a malformed value makes
            // the Substring or index calls below throw, which is reported as "账套信息 data".
            string[] a = extInfo.Split('\t');
            string bMonth = "";
            string bYear = "";
            string eMonth = "";
            string eYear = "";

            //获取账套信息 bookid=777&etype=30

            url = Program.IP + "/getacct?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            // One WebClient serves every request; each OpenRead receives a full URL, so
            // BaseAddress adds nothing to the later calls.
            WebClient wc = new WebClient { BaseAddress = url, Encoding = Encoding.UTF8 };
            wc.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream stream = null;
            StreamReader sr = null;

            try
            {
                stream = wc.OpenRead(url);
                sr = new StreamReader(stream);
                responseStr = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "账套信息 url";
            }

            JArray array = null;
            int nBeginYear = 0;
            int nBeginMonth = 0;
            int nEndYear = 0;
            int nEndMonth = 0;
            int nBeginPeriod = 0;
            int nEndPeriod = 0;
            string iCurPeriod = string.Empty;

            try
            {
                // Parsing rejects a body that is not a JSON array; the period range itself comes
                // from extInfo, not from this response.
                array = JArray.Parse(responseStr);

                // For extInfo "201703\t201812": bYear 2017, bMonth 03, eYear 2018, eMonth 12,
                // giving nBeginPeriod 201703 and nEndPeriod 201812.
                bMonth = a[0].Substring(4, 2);
                bYear = a[0].Substring(0, 4);
                eMonth = a[1].Substring(4, 2);
                eYear = a[1].Substring(0, 4);

                nBeginYear = Convert.ToInt32(bYear);
                nBeginMonth = Convert.ToInt32(bMonth);
                nEndYear = Convert.ToInt32(eYear);
                nEndMonth = Convert.ToInt32(eMonth);


                nBeginPeriod = nBeginYear * 100 + nBeginMonth;
                nEndPeriod = nEndYear * 100 + nEndMonth;

                JObject accountInfo = new JObject();
                // beginMonth is zero-padded because CreateExportXMLFile concatenates it into
                // STARTDATE; endMonth is converted back to an int there, so it needs no padding.
                accountInfo["beginMonth"] = nBeginMonth.ToString("00");
                accountInfo["beginYear"] = nBeginYear.ToString();
                accountInfo["endMonth"] = nEndMonth.ToString();
                accountInfo["endYear"] = nEndYear.ToString();
                accountInfo["companyname"] = AcctName;

                CreateExportXMLFile(AcctName, accountInfo);
                iCurPeriod = nEndPeriod.ToString();
            }
            catch (Exception ex)
            {
                return "账套信息 data";
            }


            //获取科目信息 bookid=777&etype=30

            url = Program.IP + "/getsubject?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;

            try
            {
                stream = wc.OpenRead(url);
                sr = new StreamReader(stream);
                responseStr = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "科目信息 url";
            }

            // Backslashes left after unescaping become spaces and every "None" is removed so the
            // text parses as JSON; this also removes those four letters from inside any text
            // value.
            responseStr = responseStr.Replace("\\", " ");
            responseStr = responseStr.Replace("None", "");

            int iMaxLevel = 0;
            string AcctLvStr = "";

            try
            {
                array = JArray.Parse(responseStr);

                // AppendAccountToXML returns the deepest subject level and the per-level code
                // lengths through the ref arguments, and AppendSubjectInfoToXML writes them as
                // ACCTLEVEL and ACCTACL.
                AppendAccountToXML(AcctName, array, ref iMaxLevel, ref AcctLvStr);
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);
            }
            catch (Exception ex)
            {
                return "科目信息 data";
            }

            //币种
            AppendCurrencyToXML(AcctName);

            //获取辅助核算  bookid=777&etype=30

            url = Program.IP + "/getassistitem?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;

            // Reset before the request so an empty body leaves an empty dictionary rather than
            // items from an earlier export.
            dctASSISTITEMS = new Dictionary<string, string>();

            try
            {
                stream = wc.OpenRead(url);
                sr = new StreamReader(stream);
                responseStr = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "辅助核算信息 url";
            }

            //需存入字典中
            responseStr = responseStr.Replace("\\", " ");
            // Only "None" followed by a comma becomes a JSON null here; a None in last position
            // stays as it is.
            responseStr = responseStr.Replace("None,", "null,");
            try
            {
                // An empty body skips parsing, leaving dctASSISTITEMS empty, so voucher and
                // balance rows fall back to the placeholder item.
                if (responseStr.Length > 0)
                {
                    array = JArray.Parse(responseStr);
                    dctASSISTITEMS = GetAssistItems(array);
                }
            }
            catch (Exception ex)
            {
                return "辅助核算信息 data";
            }


            // Creates the VOUCHERRECORDS node that AppendVoucherToXML selects, so it must run
            // before the period loop.
            AppendVoucherHeaderToXML(AcctName);
            // i is a yyyyMM number. After 201712 the increment gives 201713; m is 13, so i jumps
            // to 201801 and that month is requested next. The loop stops once i passes nEndPeriod.
            for (int i = nBeginPeriod; i <= nEndPeriod; i++)
            {
                // The substrings assume a six-digit period, that is a four-digit year.
                int y = Convert.ToInt32(i.ToString().Substring(0, 4));
                int m = Convert.ToInt32(i.ToString().Substring(4, 2));

                if (m >= 13)
                {
                    i = (y + 1) * 100 + 1;
                    y = y + 1;
                    m = 1;
                }

                // The period is sent as yyyyMM, for example 201801.
                url = Program.IP + "/getvoucher?bookid=" + bookId + "&period=" + i.ToString() + "&etype=" + iType.ToString() + "&username=" + curUsername;

                //获取凭证封面 book_id=777&period=201701&etype=30

                try
                {
                    stream = wc.OpenRead(url);
                    sr = new StreamReader(stream);
                    responseStr = Regex.Unescape(sr.ReadToEnd());
                }
                catch (Exception ex)
                {
                    return "凭证信息 url";
                }


                responseStr = responseStr.Replace("\\", " ");
                responseStr = responseStr.Replace("None,", "null,");

                //写入XML
                try
                {
                    // An empty body means no vouchers for the month and skips the period;
                    // otherwise Program.jsonString rewrites the body before parsing.
                    if (responseStr != "")
                    {
                        /*因LPK返回不规则值*/
                        responseStr = Program.jsonString(responseStr);

                        array = JArray.Parse(responseStr);
                        // Every month's vouchers go into the same VOUCHERRECORDS node, with the
                        // file reloaded and saved once per month.
                        AppendVoucherToXML(AcctName, array);
                    }
                }
                catch (Exception ex)
                {
                    return "凭证信息 data";
                }

            }

            //获取科目余额

            url = Program.IP + "/getbalanceinit?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;

            try
            {
                stream = wc.OpenRead(url);
                sr = new StreamReader(stream);
                responseStr = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "余额信息 url";
            }


            // Unlike the earlier stages, backslashes are not replaced for balance data; only
            // "None," becomes "null,".
            responseStr = responseStr.Replace("None,", "null,");
            try
            {
                if (responseStr != "")
                {
                    array = JArray.Parse(responseStr);
                    // nBeginPeriod is passed so every balance row is stamped with the start year
                    // and month of the exported range.
                    AppendInitBalanceToXML(AcctName, array, nBeginPeriod);
                }
            }
            catch (Exception ex)
            {
                return "余额信息 data";
            }

            // Callers get the string "True" on success and a stage description on any failure.
            return "True";
        }

        /// <summary>
        /// Writes ACCTFIELD and one ACCT row per subject under ACCTRECORDS, and resets and refills
        /// dctKMFZHS, dctACCTNAME and dctCURS for the current book. It tracks the deepest level
        /// seen and the code length at each level to build the level layout string.
        /// </summary>
        private void AppendAccountToXML(string FileName, JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, root, "ACCTFIELD", Program.ACCTFIELD);

            XmlElement child = xmldoc.CreateElement("ACCTRECORDS");

            Dictionary<int, int> dctLen = new Dictionary<int, int>();

            // The result is passed to Program.GetKMLBByKMDM for each subject's category column.
            bool IsNewACCT = Program.CheckIsNewACCT(oAccounts, "SubjectCode");

            iMaxLevel = 0;
            AcctLvStr = "";
            // Level 0 has length 0 so the first level's length can be measured from it.
            dctLen[0] = 0;

            dctKMFZHS = new Dictionary<string, string>();
            dctACCTNAME = new Dictionary<string, string>();
            dctCURS = new Dictionary<int, string>();


            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAccount = (JObject)oAccounts[i];
                string SubjectCode = oAccount["SubjectCode"].ToString();
                string SubjectName = oAccount["SubjectName"].ToString();
                string SubjectLevel = oAccount["SubjectLevel"].ToString();
                string subjectItemClass = oAccount["SubjectItemClass"].ToString();
                var num = oAccount["SubjectUnit"].ToString();
                string SubjectIsAux = "False";
                string SubjectCurrency = oAccount["SubjectCurrency"].ToString();
                string SubjectDirection = oAccount["SubjectDirection"].ToString();
                string quantity = oAccount["SubjectQuantity"].ToString();

                // An item class of "[]" is treated as no class, so that subject gets no entry in
                // dctKMFZHS.
                if (subjectItemClass == "[]")
                {
                    subjectItemClass = "";
                }
                // Only the class 其他往来 marks a subject as aux; all other classes leave "False".
                if (subjectItemClass == "其他往来")
                {
                    SubjectIsAux = "True";
                }
                // Direction "1" becomes D; any other value, including empty, becomes C. An empty
                // currency becomes RMB, and quantity "Y" becomes True, anything else False.
                if (SubjectDirection == "1") SubjectDirection = "D"; else SubjectDirection = "C";
                if (SubjectCurrency == "") SubjectCurrency = "RMB";
                if (quantity == "Y") quantity = "True"; else quantity = "False";

                int iSubjectLevel = Convert.ToInt32(SubjectLevel);
                // A new level is recorded only when it first exceeds the maximum, using that
                // subject's code length. For 1001 (level 1), 100101 (level 2), 10010101 (level 3)
                // the result is iMaxLevel 3 and AcctLvStr "4,2,2". If a level shows up before the
                // level just above it, dctLen has no entry for that level, the lookup throws, and
                // the stage is reported as "科目信息 data".
                if (((iSubjectLevel) > iMaxLevel))
                {
                    iMaxLevel = Convert.ToInt32(SubjectLevel);
                    dctLen[iMaxLevel] = SubjectCode.Trim().Length;

                    if (iMaxLevel == 1)
                        AcctLvStr = dctLen[iMaxLevel].ToString();
                    else
                        AcctLvStr = AcctLvStr + "," + (dctLen[iMaxLevel] - dctLen[iMaxLevel - 1]).ToString();
                }

                // These two codes are later needed for fixed-asset rows; if a name repeats, the
                // last subject with it wins.
                if (SubjectName == "固定资产" || SubjectName == "累计折旧")
                {
                    dctACCTNAME[SubjectName] = SubjectCode;
                }

                if (subjectItemClass != "") dctKMFZHS[SubjectCode] = subjectItemClass;

                // Ten tab-separated fields plus a trailing tab: code, level, name, category,
                // direction, unit, currency, quantity flag, aux flag, item class.
                Program.AppendXMLNode(xmldoc, child, "ACCT",
                    SubjectCode.Trim() + "\t" +
                    SubjectLevel + "\t" +
                    Program.TrimTabKey(SubjectName) + "\t" +
                    Program.GetKMLBByKMDM(SubjectCode, SubjectName, IsNewACCT) + "\t" +
                    SubjectDirection + "\t" +
                    num + "\t" +
                    SubjectCurrency + "\t" +
                    quantity + "\t" +
                    SubjectIsAux + "\t" +
                    subjectItemClass + "\t"
                );
            }

            // The records node is attached only after all rows are built, then the file is saved.
            root.AppendChild(child);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes the deepest subject level and the comma-separated per-level code lengths, for
        /// example "3" and "4,2,2".
        /// </summary>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, root, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, root, "ACCTACL", AcctStr);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //创建导出XML文件并填充基本信息
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            // A new document replaces the shared one, and the Save at the end overwrites any
            // earlier export file with the same account name.
            xmldoc = new XmlDocument();
            XmlDeclaration xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);

            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            // Both AISNAME and COMANYNAME receive the account name passed in, not the companyname
            // entry of oBaseInfo.
            Program.AppendXMLNode(xmldoc, root, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, root, "COMANYNAME", FileName);
            // STARTDATE joins the year and the zero-padded month. For example, 2017 and 3 give
            // "20170301".
            Program.AppendXMLNode(xmldoc, root, "STARTDATE", oBaseInfo["beginYear"].ToString() + oBaseInfo["beginMonth"].ToString() + "01");
            int startyear = Convert.ToInt32(oBaseInfo["beginYear"].ToString());
            var startmonth = Convert.ToInt32(oBaseInfo["beginMonth"].ToString());
            // Converting to int drops the padding, so month "03" is written as "3".
            Program.AppendXMLNode(xmldoc, root, "STARTPERIOD", startmonth.ToString());
            var endyear = Convert.ToInt32(oBaseInfo["endYear"].ToString());
            // CURRYEAR and CURRPERIOD come from the end of the requested range, for example 2018
            // and 12.
            Program.AppendXMLNode(xmldoc, root, "CURRYEAR", endyear.ToString());
            var endmonth = Convert.ToInt32(oBaseInfo["endMonth"].ToString());
            Program.AppendXMLNode(xmldoc, root, "CURRPERIOD", endmonth.ToString());
            Program.AppendXMLNode(xmldoc, root, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, root, "SOFTNAME", "云会计");
            Program.AppendXMLNode(xmldoc, root, "SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, root, "ISNEW", "1");
            Program.AppendXMLNode(xmldoc, root, "PERIODBYMONTH", "1");
            Program.AppendXMLNode(xmldoc, root, "CLOSED", "1");
            // These subject codes are fixed for every export and do not depend on the fetched
            // chart of subjects.
            Program.AppendXMLNode(xmldoc, root, "CASHACCT", "1001");
            Program.AppendXMLNode(xmldoc, root, "BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, root, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, root, "DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, root, "EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, root, "EARNDIVACCT", "3104");
            string dbtype = "XQY.Normal";
            Program.AppendXMLNode(xmldoc, root, "DBTYPE", dbtype);
            Program.AppendXMLNode(xmldoc, root, "PERIODCOUNT", "12");
            //PERIOD1=1,20170101,20170131
            //PERIOD2=2,20170201,20170228
            bool bRun = ((((startyear % 400) == 0) || (((startyear % 4) == 0)) && ((startyear % 100) != 0)));
            // All twelve periods use the start year even when the range spans several years; for
            // 2017, PERIOD4 is "4,20170401,20170430" and PERIOD12 is "12,20171201,20171231".
            for (int i = 1; i <= 12; i++)
            {
                // Months with 31 days; February uses the leap-year flag, and the rest end on the
                // 30th.
                if (i == 1 || i == 3 || i == 5 || i == 7 || i == 8 || i == 10 || i == 12)
                {
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(), i.ToString() + "," + startyear.ToString() + (i > 9 ? i.ToString() : ("0" + i.ToString())) + "01," + startyear.ToString() + (i > 9 ? i.ToString() : ("0" + i.ToString())) + "31");
                }
                else if (i == 2)
                {
                    if (bRun)
                        Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + startyear.ToString() + "0201," + startyear.ToString() + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + startyear.ToString() + "0201," + startyear.ToString() + "0228");
                }
                else
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(), i.ToString() + "," + startyear.ToString() + (i > 9 ? i.ToString() : ("0" + i.ToString())) + "01," + startyear.ToString() + (i > 9 ? i.ToString() : ("0" + i.ToString())) + "30");

            }

            xmldoc.Save(FilePath + FileName + ".xml");
        }


        /// <summary>
        /// Looks sID up in dctItems, whose keys have the form ItemClass*ItemName. On a hit it
        /// splits the value on tabs and returns code, name, spec and unit from fields 1 to 4 (field
        /// 0 is the class). On a miss it returns false and leaves all ref arguments unchanged.
        /// </summary>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode, ref string sItemName, ref string spec, ref string unit)
        {
            string sItemsInfo;
            if (dctItems.TryGetValue(sID, out sItemsInfo))
            {
                sItemsInfo = dctItems[sID];
                string[] a = Regex.Split(sItemsInfo, "\t", RegexOptions.IgnoreCase);

                sItemCode = a[1];
                sItemName = a[2];
                spec = a[3];
                unit = a[4];
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Builds one entry per item, keyed by ItemClass + "*" + ItemName; a repeated key keeps the
        /// later item. A missing ItemClass or ItemName throws when the key is built, because those
        /// two reads have no null check.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> arrItems = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject o = (JObject)jA[i];
                string sItems = arrItems[o["ItemClass"].ToString() + "*" + o["ItemName"].ToString()] = o["ItemClass"]?.ToString() + "\t" + o["ItemCode"]?.ToString() + "\t" + o["ItemName"]?.ToString() + "\t" + o["ItemSize"]?.ToString() + "\t" + o["ItemUnit"]?.ToString();
            }

            return arrItems;
        }

        /// <summary>
        /// Same as GetAssistItems except that the key joins class and name with no separator.
        /// </summary>
        private Dictionary<string, string> GetAssistItemsForV(JArray jA)
        {
            Dictionary<string, string> arrItems = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject o = (JObject)jA[i];
                arrItems[o["ItemClass"].ToString() + o["ItemName"].ToString()] = (o["ItemClass"])?.ToString() + "\t" + o["ItemCode"]?.ToString() + "\t" + o["ItemName"]?.ToString() + "\t" + o["ItemSize"]?.ToString() + "\t" + o["ItemUnit"]?.ToString();
            }

            return arrItems;
        }

        /// <summary>
        /// Writes the 24 voucher column names and an empty VOUCHERRECORDS node. Voucher rows later
        /// carry two extra trailing fields, spec and unit, beyond these names.
        /// </summary>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称");

            XmlElement child = xmldoc.CreateElement("VOUCHERRECORDS");
            root.AppendChild(child);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes the same three currencies for every export, with RMB marked 1 as the base
        /// currency and the others 0.
        /// </summary>
        private void AppendCurrencyToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");

            XmlElement child = xmldoc.CreateElement("CURRECORDS");
            Program.AppendXMLNode(xmldoc, child, "CUR", "RMB\t人民币\t1\t*\t");
            Program.AppendXMLNode(xmldoc, child, "CUR", "USD\t美元\t0\t*\t");
            Program.AppendXMLNode(xmldoc, child, "CUR", "JPY\t日元\t0\t*\t");

            root.AppendChild(child);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Appends one VOUCHER row per element of a month's voucher array to the VOUCHERRECORDS
        /// node made by AppendVoucherHeaderToXML. Each row has 26 tab-separated fields, filled with
        /// the item class, code and name for subjects that carry assist items.
        /// </summary>
        private void AppendVoucherToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode child = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAccount = (JObject)oAccounts[i];
                string sItemsClass = "";  //核算项目类别
                string sItemsCode = "";   //核算项目编码
                string sItemsName = "";  //核算项目名称
                string spec = "";
                string unit = "";
                string VoucherSummary = oAccount["VoucherSummary"].ToString();
                string VoucherWord = oAccount["VoucherWord"].ToString();
                string VoucherNumber = oAccount["VoucherNumber"].ToString();
                string VoucherCurrency = oAccount["VoucherCurrency"].ToString();
                string VoucherExchange = oAccount["VoucherExchange"].ToString();
                string VoucherCode = oAccount["VoucherCode"].ToString().Trim();
                // "" and "0.00" become 0; any other value is converted by Convert.ToDecimal, so
                // non-numeric text throws and the month is reported as "凭证信息 data".
                decimal VoucherMoneyFor = Convert.ToDecimal(oAccount["VoucherMoneyFor"].ToString() == "" ||
                    oAccount["VoucherMoneyFor"].ToString() == "0.00" ? (JToken)"0" : oAccount["VoucherMoneyFor"]);
                decimal VoucherDeMoney = Convert.ToDecimal(oAccount["VoucherDeMoney"].ToString() == "" ||
                    oAccount["VoucherDeMoney"].ToString() == "0.00" ? (JToken)"0" : oAccount["VoucherDeMoney"]);
                decimal VoucherCrMoney = Convert.ToDecimal(oAccount["VoucherCrMoney"].ToString() == "" ||
                    oAccount["VoucherCrMoney"].ToString() == "0.00" ? (JToken)"0" : oAccount["VoucherCrMoney"]);
                decimal VoucherQuantity = Convert.ToDecimal(oAccount["VoucherQuantity"].ToString() == "" ||
                    oAccount["VoucherQuantity"].ToString() == "0.00" ? (JToken)"0" : oAccount["VoucherQuantity"]);
                decimal VoucherPrice = Convert.ToDecimal(oAccount["VoucherPrice"].ToString() == "" ||
                    oAccount["VoucherPrice"].ToString() == "0.00" ? (JToken)"0" : oAccount["VoucherPrice"]);


                string VoucherPrepare = oAccount["VoucherPrepare"].ToString();
                string VoucherAudit = oAccount["VoucherAudit"].ToString();
                string VoucherCarry = oAccount["VoucherCarry"].ToString();
                string VoucherAttached = oAccount["VoucherAttached"].ToString();
                string VoucherIsCarry = oAccount["VoucherIsCarry"].ToString();
                string VoucherClear = oAccount["VoucherClear"].ToString();
                string VoucherClearNum = oAccount["VoucherClearNum"].ToString();
                string VoucherEntryNo = oAccount["VoucherEntryNo"].ToString();


                string VoucherBackInfo = oAccount["VoucherBackInfo"].ToString();
                string VoucherItemClass = oAccount["VoucherItemClass"].ToString();
                string VoucherItemName = oAccount["VoucherData"].ToString();

                // When the code is not in dctKMFZHS, TryGetValue sets sItemsClass to null, which
                // keeps the placeholder below from applying to subjects without assist items.
                if (dctKMFZHS.TryGetValue(VoucherCode, out sItemsClass)) //科目存在辅助
                {
                    if (VoucherItemClass != "") GetAssisItemFromID(VoucherItemClass, ref dctASSISTITEMS, ref sItemsCode, ref sItemsName, ref spec, ref unit);
                }
                if (VoucherItemClass != "")
                {
                    // For an assist subject whose item is not found, the code becomes "001" and
                    // the name "空（请修改）"; a row with no item class clears the class column.
                    if ((sItemsClass != null && sItemsCode == "") || (sItemsClass != null && sItemsName == ""))
                    {
                        sItemsCode = "001";
                        sItemsName = "空（请修改）";
                    }
                }
                else {
                    sItemsClass = "";
                }

                // VoucherData fills the date column, and characters 5 and 6 give the period; a
                // value such as "2017-03-15" gives 3.
                int iItemno1 = Convert.ToInt32(VoucherItemName.Substring(5, 2));

                if (VoucherCurrency == "")
                {
                    VoucherCurrency = "RMB";
                }
                // Exchange rate "0" becomes 1.
                if (VoucherExchange == "0") VoucherExchange = "1";

                // A zero original-currency amount is replaced by debit plus credit; debit 100 and
                // credit 0 give 100.
                if (VoucherMoneyFor == 0)
                {
                    VoucherMoneyFor = VoucherDeMoney + VoucherCrMoney;
                }

                if (VoucherIsCarry == "") VoucherIsCarry = "False";

                // A missing entry number falls back to the row's 1-based position in this month's
                // array.
                if (VoucherEntryNo == "") VoucherEntryNo = (i + 1).ToString();

                if (VoucherAttached == "") VoucherAttached = "0";

                // The two empty fields are the settlement method and settlement number columns.
                Program.AppendXMLNode(xmldoc, child, "VOUCHER",
                        iItemno1.ToString() + "\t" +
                        VoucherItemName + "\t" +
                        VoucherWord + "\t" +
                        VoucherNumber + "\t" +

                        VoucherSummary + "\t" +
                        VoucherCode + "\t" +
                        VoucherCurrency + "\t" +
                        VoucherExchange + "\t" +

                        VoucherMoneyFor + "\t" +
                        VoucherDeMoney + "\t" +
                        VoucherCrMoney + "\t" +
                        VoucherQuantity + "\t" +
                        VoucherPrice + "\t" +

                        VoucherPrepare + "\t" +
                        VoucherAudit + "\t" +
                        VoucherCarry + "\t" +
                        VoucherAttached + "\t" +
                        VoucherIsCarry + "\t" +
                        "" + "\t" +
                        "" + "\t" +
                        VoucherEntryNo + "\t" +

                        sItemsClass + "\t" +
                        sItemsCode + "\t" +
                        sItemsName + "\t" +
                        spec + "\t" +
                        unit + "\t");
            }

            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Writes the 25 balance column names and two BAL rows per subject into BALRECORDS, each
        /// row stamped with the start year and month. StartPeriod 201703 gives year 2017 and month
        /// 3.
        /// </summary>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称");

            int year = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int month = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));

            XmlElement child = xmldoc.CreateElement("BALRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAccount = (JObject)oAccounts[i];
                string sKMBM = oAccount["BalanceCode"].ToString();//科目代码
                string BalanceCurrency = oAccount["BalanceCurrency"].ToString();
                // Each empty amount or quantity becomes 0, and any other value must convert to
                // decimal or the stage fails as "余额信息 data".
                decimal BalanceDeCurrFor = oAccount["BalanceDeCurrFor"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeCurrFor"]);
                decimal BalanceDeCurr = oAccount["BalanceDeCurr"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeCurr"]);
                decimal BalanceDeCurrNum = oAccount["BalanceDeCurrNum"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeCurrNum"]);
                decimal BalanceCrCurrFor = oAccount["BalanceCrCurrFor"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrCurrFor"]);
                decimal BalanceCrCurr = oAccount["BalanceCrCurr"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrCurr"]);
                decimal BalanceCrCurrNum = oAccount["BalanceCrCurrNum"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrCurrNum"]);
                decimal BalanceDeEndFor = oAccount["BalanceDeEndFor"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeEndFor"]);
                decimal BalanceDeEnd = oAccount["BalanceDeEnd"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeEnd"]);
                decimal BalanceDeEndNum = oAccount["BalanceDeEndNum"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeEndNum"]);
                decimal BalanceCrEndFor = oAccount["BalanceCrEndFor"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrEndFor"]);
                decimal BalanceCrEnd = oAccount["BalanceCrEnd"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrEnd"]);
                decimal BalanceCrEndNum = oAccount["BalanceCrEndNum"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrEndNum"]);
                decimal BalanceDeBeginFor = oAccount["BalanceDeBeginFor"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeBeginFor"]);
                decimal BalanceDeBegin = oAccount["BalanceDeBegin"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeBegin"]);
                decimal BalanceDeBeginNum = oAccount["BalanceDeBeginNum"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceDeBeginNum"]);
                decimal BalanceCrBeginFor = oAccount["BalanceCrBeginFor"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrBeginFor"]);
                decimal BalanceCrBegin = oAccount["BalanceCrBegin"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrBegin"]);
                decimal BalanceCrBeginNum = oAccount["BalanceCrBeginNum"].ToString() == "" ? 0 : Convert.ToDecimal(oAccount["BalanceCrBeginNum"]);
                string BalanceItemClass = oAccount["BalanceItemClass"].ToString(); //核算项目类别
                string sItemsClass = ""; //核算项目类别
                string sItemsCode = "";   //核算项目编码
                string sItemsName = "";   //核算项目名称
                string spec = "";
                string unit = "";

                // Rows without a subject code are skipped, but only after the conversions above,
                // so a bad number in such a row still throws.
                if (sKMBM == "" || sKMBM == null) continue;

                // Both "False" and "" become RMB.
                if (BalanceCurrency == "False") BalanceCurrency = "RMB";

                if (BalanceCurrency == "") BalanceCurrency = "RMB";
                // Same assist-item rule as for vouchers, including the "001" placeholder when the
                // item is not found.
                if (dctKMFZHS.TryGetValue(sKMBM, out sItemsClass)) //科目存在辅助
                {
                    if (BalanceItemClass != "") GetAssisItemFromID(BalanceItemClass, ref dctASSISTITEMS, ref sItemsCode, ref sItemsName, ref spec, ref unit);
                }
                if (BalanceItemClass != "")
                {
                    if ((sItemsClass != null && sItemsCode == "") || (sItemsClass != null && sItemsName == ""))
                    {
                        sItemsCode = "001";
                        sItemsName = "空（请修改）";
                    }
                }
                else
                {
                    sItemsClass = "";
                }


                // The credit opening amounts are negated in both currencies, so 500 is written as
                // -500; the credit opening quantity keeps its sign.
                Program.AppendXMLNode(xmldoc, child, "BAL",
                    year.ToString() + "\t" +
                    month.ToString() + "\t" +
                    sKMBM + "\t" +
                    BalanceCurrency + "\t" +
                    BalanceDeCurrFor + "\t" +
                    BalanceDeCurr + "\t" +
                    BalanceDeCurrNum + "\t" +
                    BalanceCrCurrFor + "\t" +
                    BalanceCrCurr + "\t" +
                    BalanceCrCurrNum + "\t" +
                    BalanceDeEndFor + "\t" +
                    BalanceDeEnd + "\t" +
                    BalanceDeEndNum + "\t" +
                    BalanceCrEndFor + "\t" +
                    BalanceCrEnd + "\t" +
                    BalanceCrEndNum + "\t" +
                    BalanceDeBeginFor + "\t" +
                    BalanceDeBegin + "\t" +
                    BalanceDeBeginNum + "\t" +
                    (BalanceCrBeginFor * -1).ToString() + "\t" +
                    (BalanceCrBegin * -1).ToString() + "\t" +
                    BalanceCrBeginNum + "\t" +
                    sItemsClass + "\t" +
                    sItemsCode + "\t" +
                    sItemsName + "\t" +
                    spec + "\t" +
                    unit + "\t");
                // A second row with the same values and currency "*" follows each currency row.
                Program.AppendXMLNode(xmldoc, child, "BAL",
                    year.ToString() + "\t" +
                    month.ToString() + "\t" +
                    sKMBM + "\t" +
                    "*" + "\t" +
                    BalanceDeCurrFor + "\t" +
                    BalanceDeCurr + "\t" +
                    BalanceDeCurrNum + "\t" +
                    BalanceCrCurrFor + "\t" +
                    BalanceCrCurr + "\t" +
                    BalanceCrCurrNum + "\t" +
                    BalanceDeEndFor + "\t" +
                    BalanceDeEnd + "\t" +
                    BalanceDeEndNum + "\t" +
                    BalanceCrEndFor + "\t" +
                    BalanceCrEnd + "\t" +
                    BalanceCrEndNum + "\t" +
                    BalanceDeBeginFor + "\t" +
                    BalanceDeBegin + "\t" +
                    BalanceDeBeginNum + "\t" +
                    (BalanceCrBeginFor * -1).ToString() + "\t" +
                    (BalanceCrBegin * -1).ToString() + "\t" +
                    BalanceCrBeginNum + "\t" +
                    sItemsClass + "\t" +
                    sItemsCode + "\t" +
                    sItemsName + "\t" +
                    spec + "\t" +
                    unit + "\t");
            }

            root.AppendChild(child);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes the group column names and one FIXEDASSETSGROUP row per asset type under
        /// FIXEDASSETSGROUPRECORDS: code, name, the fixed method 平均年限法 and the ratio. The header
        /// node and the rows share the element name, but the header sits directly under EXPDATA.
        /// </summary>
        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");

            XmlElement child = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAccount = (JObject)oAccounts[i];

                Program.AppendXMLNode(xmldoc, child, "FIXEDASSETSGROUP",
                    oAccount["FCode"].ToString() + "\t" +
                    oAccount["FName"].ToString() + "\t" +
                    "平均年限法" + "\t" +
                    oAccount["FRatio"].ToString() + "\t");
            }

            root.AppendChild(child);

            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Writes one FIXEDASSETS row of 17 tab-separated fields per asset. It depends on
        /// dctACCTNAME, so AppendAccountToXML must have run for the same book.
        /// </summary>
        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);

            XmlElement child = xmldoc.CreateElement("FIXEDASSETSRECORDS");

            Dictionary<string, Dictionary<string, string>> a = new Dictionary<string, Dictionary<string, string>>();
            foreach (var item in array)
            {
                JObject oAccount = (JObject)item;
                Dictionary<string, string> b = new Dictionary<string, string>();
                string FCleanRatio = oAccount["FixedRatio"].ToString();
                string FCode = oAccount["FixedNumber"].ToString();
                string FName = Program.TrimTabKey(oAccount["FixedName"].ToString());
                string sTypeCode = oAccount["FixedType"].ToString();
                string sDeptCode = oAccount["FixedDepartment"].ToString();
                string sCreateDate = oAccount["FixedBeginData"].ToString();
                string sState = oAccount["FixedState"].ToString();
                // Only "Normal" maps to 正常; every other state, empty included, becomes 不正常.
                if (sState == "Normal")
                    sState = "正常";
                else sState = "不正常";
                // The useful life must be an integer string; a value such as "5.5" or "" throws.
                double UsefulLife = Int32.Parse(oAccount["FixedDeadline"].ToString());
                string nCardAccount = oAccount["FixedSubjectF"].ToString().Split(' ')[0];
                string nCardDeprecAccount = oAccount["FixedSubjectD"].ToString().Split(' ')[0];
                string nCardMagAccount = oAccount["FixedSubjectDF"].ToString().Split(' ')[0];
                decimal nCardBuy = Convert.ToDecimal(oAccount["FixedOriginal"]);
                string sCurPeriodDeprec = oAccount["FixedBeginDepraciation"].ToString();
                string sCurPeriodDeprecNum = oAccount["FixedPeriods"].ToString();
                string sMonthDeprec = oAccount["FixedMonthDepraciation"].ToString();
                // The subject codes read from the asset are replaced by the book's 固定资产 and 累计折旧
                // codes, and the third account also takes the 固定资产 code; a book lacking either
                // subject throws here.
                nCardAccount = dctACCTNAME["固定资产"];
                nCardDeprecAccount = dctACCTNAME["累计折旧"];
                nCardMagAccount = dctACCTNAME["固定资产"];
                // Empty type and department become 空, and an empty depreciated-period count
                // becomes 0.
                if (sTypeCode == "")
                {
                    sTypeCode = "空";
                }
                if (sDeptCode == "")
                {
                    sDeptCode = "空";
                }
                if (sCurPeriodDeprecNum == "")
                {
                    sCurPeriodDeprecNum = "0";
                }
                Program.AppendXMLNode(xmldoc, child, "FIXEDASSETS",
                    FCode + "\t" +
                    FName + "\t" +
                    sTypeCode + "\t" +
                    sDeptCode + "\t" +
                    sCreateDate + "\t" +
                    "" + "\t" +
                    sState + "\t" +
                    "平均年限法" + "\t" +
                    UsefulLife.ToString() + "\t" +
                    FCleanRatio + "\t" +
                    nCardAccount + "\t" +
                    nCardDeprecAccount + "\t" +
                    nCardMagAccount + "\t" +
                    nCardBuy.ToString() + "\t" +
                    sCurPeriodDeprecNum + "\t" +
                    sCurPeriodDeprec + "\t" +
                    sMonthDeprec + "\t");

            }

            root.AppendChild(child);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

    }
}
