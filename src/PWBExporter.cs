/*
 * Exports one accounting book from a remote HTTP service into a local XML file. Login sends the
 * credentials, lists the returned books in a ListView and sets the per-user output folder.
 * ExportOneAcct then fetches, in a fixed order, the book's period range, chart of subjects,
 * currencies, auxiliary items, monthly vouchers and opening balances. Each response is unescaped,
 * cleaned and parsed as a JSON array, and one Append method per section writes it by reloading the
 * file, adding nodes and saving. The dictionaries built from subjects and auxiliary items are read
 * later when voucher and balance rows are written, so Login must run first and the export steps
 * must keep their order.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;
using System.Web;
using System.Windows.Forms;

namespace ObvaLor
{
    /// <summary>
    /// Every request goes to an endpoint under Program.IP and carries etype from iType; after Login
    /// it also carries the stored user name, so one instance keeps state between the two calls.
    /// </summary>
    public class PWBExporter : ObvaLor.IAcctExporter
    {

        // 新版微宝
        private int iType = 101;

        /// <summary>
        /// Both are set by Login; curUsername is put into every ExportOneAcct query string and into
        /// FilePath.
        /// </summary>
        private string curUsername, curPassword;
        /// <summary>
        /// Set only by Login, to MainConfig.FILE_PATH plus the user name and a trailing backslash;
        /// each export file is FilePath + account name + ".xml".
        /// </summary>
        private string FilePath;
        /// <summary>
        /// Created by CreateExportXMLFile. Each later Append method reloads the file from disk into
        /// this object, edits it and saves it, so the file on disk carries the work from one step
        /// to the next.
        /// </summary>
        private XmlDocument xmldoc;
        /// <summary>
        /// Holds the EXPDATA root made at creation; later steps find the root again with
        /// SelectSingleNode instead of using this field.
        /// </summary>
        private XmlElement xmlelem;
        /// <summary>
        /// Filled only for subjects named 固定资产 and 累计折旧; AppendFixedAssetsToXML indexes it directly
        /// and throws KeyNotFoundException if either name was absent from the chart.
        /// </summary>
        private Dictionary<string, string> dctACCTNAME;// 科目名称对应科目编码

        /// <summary>
        /// Maps a subject code to its auxiliary item class, only for subjects whose class is
        /// non-empty; voucher and balance rows look up auxiliary items only for codes found here.
        /// Rebuilt on each chart load.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS;
        /// <summary>
        /// Keyed by ItemId and read by the opening-balance step; each value is
        /// "class\tcode\tname\tsize\tunit".
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS;
        /// <summary>
        /// Same values as dctASSISTITEMS, but keyed by item class followed by item name; read by
        /// the voucher step.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMSV;
        /// <summary>
        /// Replaced with a new empty dictionary each time AppendAccountToXML runs.
        /// </summary>
        private Dictionary<int, string> dctCURS;

        /// <summary>
        /// This source has no verification image, so false is returned and pbVerify is left
        /// untouched.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            return false;
        }

        /// <summary>
        /// Returns "" on success, "LoginFail" when the service answers "555", and "LoginZWY" when
        /// the login call throws; a message box is shown in both failure cases.
        /// </summary>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            curUsername = username;
            curPassword = password;
            // Both credentials are escaped with Uri.EscapeDataString, so characters such as & or =
            // stay inside their own query parameter.
            string postString = Program.IP + "/login?loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&etype=" + iType;
            string sLoginInfo = "";
            try
            {
                sLoginInfo = CommonUtils.CommonLogin(postString);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }
            // "555" is checked before parsing; any other reply is parsed as a JSON array of books,
            // and a non-JSON reply would throw from JArray.Parse here, outside the try block.
            if (sLoginInfo == "555")
            {
                MessageBox.Show("微宝新版账号密码不正确");
                return "LoginFail";
            }
            else
            {
                JArray jA = JArray.Parse(sLoginInfo);

                // BeginUpdate and EndUpdate bracket the additions so the list repaints once, after
                // every item is in place.
                lvAcct.Items.Clear();
                lvAcct.BeginUpdate();

                for (int i = 0; i < jA.Count; i++)
                {
                    JObject o = (JObject)jA[i];
                    ListViewItem lvi = new ListViewItem();
                    // The item text carries the book id. Appending "" turns a missing property,
                    // which the indexer returns as null, into an empty string instead of an
                    // exception.
                    lvi.Text = o["FDBBookId"] + "";
                    // Newlines inside the book name become spaces so the name fits on one list
                    // row.
                    string FDBName = (o["FDBName"] + "").Replace('\n', ' ');
                    string FDBStartTime = o["FDBStartData"] + "";
                    string FDBCurrentTime = o["FDBCurrentData"] + "";
                    string FDBIsEnding = o["FDBStartState"] + "";
                    string FDBUserId = o["FDBUserId"] + "";
                    string FDBBackInfo = o["FDBBackInfo"] + "";
                    // 账套序号
                    lvi.SubItems.Add((i + 1) + "");
                    // 账套名称
                    lvi.SubItems.Add(FDBName);
                    // 操作员
                    lvi.SubItems.Add(FDBUserId);
                    // Only books whose FDBStartState renders exactly as "False" are listed. Any
                    // other value, empty included, drops the half-built item before the
                    // FDBBackInfo column is added.
                    if (FDBIsEnding != "False")
                    {
                        continue;
                    }
                    lvi.SubItems.Add(FDBBackInfo);

                    lvAcct.Items.Add(lvi);
                }
                lvAcct.EndUpdate();
                // The output folder is fixed only after a successful login; ExportOneAcct writes
                // under it.
                FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
                return "";
            }
        }

        /// <summary>
        /// Runs the fetch, clean, parse and append sequence once per section, reusing one
        /// WebClient. It returns "True" when every step succeeds, and otherwise a short tag naming
        /// the step plus "url" for a failed fetch or "data" for a failed parse or write; sections
        /// saved before the failure stay in the file.
        /// </summary>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            // 获得账套信息
            string dataString = "";
            // The extra info is split on tabs and only its first field is used, as the token. The
            // default "" splits into one empty element, so extInfos[0] always exists.
            string[] extInfos = extInfo.Split('\t');
            string iBeginMonth = "";
            string iBeginYear = "";
            string iEndMonth = "";
            string iEndYear = "";

            // Only the book-info request sends the token; the later requests send only bookid,
            // etype and username.
            string postString = Program.IP + "/getacct?bookid=" + bookId + "&token=" + extInfos[0] + "&etype=" + iType + "&username=" + curUsername;
            WebClient wc = new WebClient();
            wc.BaseAddress = postString;
            wc.Encoding = Encoding.UTF8;
            // The header is added once, and the same WebClient serves every request in this
            // method, so the header is sent with each of them.
            wc.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream objStream = null;
            StreamReader objReader = null;
            try
            {
                objStream = wc.OpenRead(postString);
                objReader = new StreamReader(objStream);
                dataString = Regex.Unescape(objReader.ReadToEnd());// 去除Json的转义
            }
            catch (Exception ex)
            {
                // A fetch failure here stops the export before any XML file is created.
                return "账套信息 url";
            }

            JArray jA;
            int iStartYear = 0, iStartMonth = 0, iCurYear = 0, iCurMonth = 0;
            int iBeginPeriod = 0; int iEndPeriod = 0;
            string ExpInitPeriod = String.Empty;
            try
            {
                jA = JArray.Parse(dataString);

                // Only the first element of the array is read. An empty array or a non-numeric
                // year or month throws, and the caller gets "账套信息 data".
                iBeginMonth = jA[0]["startMonth"] + "";
                iBeginYear = jA[0]["startYear"] + "";
                iEndMonth = jA[0]["currentMonth"] + "";
                iEndYear = jA[0]["currentYear"] + "";

                iStartYear = Convert.ToInt32(iBeginYear);
                iStartMonth = Convert.ToInt32(iBeginMonth);

                iCurYear = Convert.ToInt32(iEndYear);
                iCurMonth = Convert.ToInt32(iEndMonth);
                // Periods are encoded as year*100+month, so 2012 and 3 give 201203; the voucher
                // loop and the balance step both use this form.
                iBeginPeriod = iStartYear * 100 + iStartMonth;
                iEndPeriod = iCurYear * 100 + iCurMonth;

                JObject o = new JObject();

                // Only beginMonth is zero-padded, which makes STARTDATE read like "20120301"; the
                // other three values are written unpadded.
                o["beginMonth"] = iStartMonth.ToString("00");
                o["beginYear"] = iStartYear.ToString();
                o["endMonth"] = iCurMonth.ToString();
                o["endYear"] = iCurYear.ToString();

                o["companyname"] = AcctName;

                // Builds xmldoc and the first version of the file; every Append call below loads
                // this file, so this must come first.
                CreateExportXMLFile(AcctName, o);
                // The begin period as text, sent later as the speriod of the balance request.
                ExpInitPeriod = iBeginPeriod + "";
            }
            catch (Exception e)
            {
                return "账套信息 data";
            }

            // 获得科目信息

            postString = Program.IP + "/getsubject?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            try
            {
                objStream = wc.OpenRead(postString);
                objReader = new StreamReader(objStream);
                dataString = Regex.Unescape(objReader.ReadToEnd());// 去除Json的转义
            }
            catch (Exception ex)
            {
                return "科目信息 url";
            }
            // After unescaping, any backslashes left become spaces, and every literal None is
            // removed, even inside names, before parsing.
            dataString = dataString.Replace("\\", " ");
            dataString = dataString.Replace("None", "");

            int iMaxLevel = 0;
            string AcctStr = "";
            try
            {
                jA = JArray.Parse(dataString);

                // Fills iMaxLevel and AcctStr by ref and rebuilds dctKMFZHS and dctACCTNAME, which
                // the voucher and balance steps read; AppendSubjectInfoToXML then writes the two
                // ref values.
                AppendAccountToXML(AcctName, jA, ref iMaxLevel, ref AcctStr);

                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctStr);

            }
            catch (Exception e)
            {
                return "科目信息 data";
            }

            // 获得币别信息

            postString = Program.IP + "/getcurrency?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            try
            {
                objStream = wc.OpenRead(postString);
                objReader = new StreamReader(objStream);
                dataString = Regex.Unescape(objReader.ReadToEnd());// 去除Json的转义
            }
            catch (Exception ex)
            {
                return "币别 url";
            }
            try
            {
                // An empty currency response skips the section, so no CURRECORDS node is written.
                if (dataString != "")
                {
                    JArray jA3 = JArray.Parse(dataString);
                    AppendCurrencyToXML(AcctName, jA3);
                }
            }
            catch (Exception e)
            {
                return "币别 data";
            }

            // 获得辅助核算信息

            postString = Program.IP + "/getassistitem?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            // dctASSISTITEMS starts empty for every export; both item maps are replaced only when
            // this response has content.
            dctASSISTITEMS = new Dictionary<string, string>();

            try
            {
                objStream = wc.OpenRead(postString);
                objReader = new StreamReader(objStream);
                dataString = Regex.Unescape(objReader.ReadToEnd());// 去除Json的转义
            }
            catch (Exception ex)
            {
                return "辅助核算信息 url";
            }
            dataString = dataString.Replace("\\", " ");
            // Only "None," followed by a comma becomes "null,", so JSON null values parse; None
            // elsewhere is left as it is.
            dataString = dataString.Replace("None,", "null,");
            try
            {
                if (dataString.Length > 0)
                {
                    jA = JArray.Parse(dataString);
                    dctASSISTITEMS = GetAssistItems(jA);
                    dctASSISTITEMSV = GetAssistItemsForV(jA);
                }
            }
            catch (Exception e)
            {
                return "辅助核算信息 data";
            }

            // 获得凭证信息
            AppendVoucherHeaderToXML(AcctName);

            // Walks the encoded periods and jumps over month 13. For example, from 201211 to
            // 201302 the loop visits 201211 and 201212; then 201213 shows month 13 and becomes
            // 201301, followed by 201302. The Substring calls need a four-digit year.
            for (int i = iBeginPeriod; i <= iEndPeriod; i++)
            {
                int iPeriodYear = Convert.ToInt32(i.ToString().Substring(0, 4));
                int iPeriodMonth = Convert.ToInt32(i.ToString().Substring(4, 2));

                // 处理跨年的问题
                if (iPeriodMonth >= 13)
                {
                    // Setting i inside the loop body means the next i++ continues from January of
                    // the new year.
                    i = (iPeriodYear + 1) * 100 + 1;
                    iPeriodYear = iPeriodYear + 1;
                    iPeriodMonth = 1;
                }
                // Produces the "yyyy-MM" form, such as "2013-01", which is sent as the period and
                // passed to AppendVoucherToXML, which reads the month from characters 5 and 6.
                string periodStr = i.ToString().Substring(0, 4) + "-" + i.ToString().Substring(4, 2);//201212

                postString = Program.IP + "/getvoucher?bookid=" + bookId + "&period=" + periodStr + "&etype=" + iType + "&username=" + curUsername;
                try
                {
                    objStream = wc.OpenRead(postString);
                    objReader = new StreamReader(objStream);
                    dataString = Regex.Unescape(objReader.ReadToEnd());// 去除Json的转义
                }
                catch (Exception ex)
                {
                    // A failure in any period stops the whole export; the periods already written
                    // stay saved in the file.
                    return "凭证信息 url";
                }
                dataString = dataString.Replace("\\", " ");
                dataString = dataString.Replace("None,", "null,");
                try
                {
                    // An empty response skips the period. Otherwise the text goes through
                    // Program.jsonString before it is parsed.
                    if (dataString != "")
                    {
                        dataString = Program.jsonString(dataString);
                        jA = JArray.Parse(dataString);
                        AppendVoucherToXML(AcctName, jA, periodStr);
                    }
                }
                catch (Exception e)
                {
                    return "凭证信息 data";
                }
            }

            // Opening balances are requested once, for the begin period only.
            postString = Program.IP + "/getbalanceinit?bookid=" + bookId + "&speriod=" + ExpInitPeriod + "&etype=" + iType + "&username=" + curUsername;
            try
            {
                objStream = wc.OpenRead(postString);
                objReader = new StreamReader(objStream);
                dataString = Regex.Unescape(objReader.ReadToEnd());// 去除Json的转义
            }
            catch (Exception ex)
            {
                return "余额信息 url";
            }
            // Unlike the earlier steps, backslashes are not replaced here; only "None," becomes
            // "null,".
            dataString = dataString.Replace("None,", "null,");
            try
            {
                if (dataString != "")
                {
                    jA = JArray.Parse(dataString);
                    // The begin period is passed as an int, and AppendInitBalanceToXML splits it
                    // back into year and month.
                    AppendInitBalanceToXML(AcctName, jA, iBeginPeriod);
                }
            }
            catch (Exception e)
            {
                return "余额信息 data";
            }

            // "True" is the only success value; every other return is a failure tag.
            return "True";
        }

        /// <summary>
        /// Writes the ACCTFIELD header and one tab-separated ACCT record per subject under
        /// ACCTRECORDS. In the same pass it derives the number of levels and the code length added
        /// at each level, and rebuilds the subject maps used later.
        /// </summary>
        private void AppendAccountToXML(string FileName, JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "ACCTFIELD", Program.ACCTFIELD);

            XmlElement xe1 = xmldoc.CreateElement("ACCTRECORDS");

            Dictionary<int, int> dctSubCodeLength = new Dictionary<int, int>();

            // The rule flag is computed from the SubjectCode values and passed to
            // Program.GetKMLBByKMDM, which fills the category column of each record.
            bool IsNewRule = Program.CheckIsNewACCT(oAccounts, "SubjectCode");
            iMaxLevel = 0;
            AcctLvStr = "";
            // Level 0 is seeded with length 0, so level 1's width is its whole code length.
            dctSubCodeLength[0] = 0;

            dctKMFZHS = new Dictionary<string, string>();
            dctACCTNAME = new Dictionary<string, string>();
            dctCURS = new Dictionary<int, string>();

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject o = (JObject)oAccounts[i];

                string SubjectCode = o["SubjectCode"] + "";
                string SubjectName = o["SubjectName"] + "";
                string SubjectGrade = o["SubjectLevel"] + "";
                string SubjectItemClass = o["SubjectItemClass"] + "";
                string SubjectUnit = o["SubjectUnit"] + "";
                string SubjectCurrency = "False";
                string IsQuantity = "False";
                string SubjectCurrency2 = o["SubjectCurrency"] + "";
                string Dir = o["SubjectDirection"] + "";// 0表示借方 1表示贷方
                // A class of "[]" counts as no class, so such a subject is left out of dctKMFZHS.
                if (SubjectItemClass == "[]") SubjectItemClass = "";
                if (SubjectItemClass == "其他往来") SubjectCurrency = "True";
                // "0" is debit (D); every other value, empty included, is credit (C).
                if (Dir == "0") Dir = "D"; else Dir = "C";
                // A subject without a currency is written as RMB. A non-empty unit marks the
                // subject as a quantity account.
                if (SubjectCurrency2 == "") SubjectCurrency2 = "RMB";
                if (SubjectUnit != "") IsQuantity = "True";
                // Convert.ToInt32 throws on an empty or non-numeric level, which the caller
                // reports as "科目信息 data".
                if (Convert.ToInt32(SubjectGrade) > iMaxLevel)
                {
                    iMaxLevel = Convert.ToInt32(SubjectGrade);
                    // The width of a level is taken from the trimmed code of the first subject
                    // that reaches it. The step reads the previous level's entry, so each new
                    // level must first appear after a subject of the level below it.
                    dctSubCodeLength[iMaxLevel] = SubjectCode.Trim().Length;
                    // Example: codes 1001, 100101 and 10010101 first reaching levels 1, 2 and 3
                    // give "4", then "4,2", then "4,2,2"; iMaxLevel ends at 3.
                    if (iMaxLevel == 1) AcctLvStr = dctSubCodeLength[iMaxLevel].ToString();
                    else AcctLvStr = AcctLvStr + "," + (dctSubCodeLength[iMaxLevel] - dctSubCodeLength[iMaxLevel - 1]);
                }
                // If several subjects share one of these names, the last one's code is kept.
                if (SubjectName == "固定资产" || SubjectName == "累计折旧")
                {
                    dctACCTNAME[SubjectName] = SubjectCode;
                }
                // The SubjectCurrency value written in the record's 往来 column is "True" only when
                // the class is 其他往来.
                if (SubjectItemClass != "")
                    dctKMFZHS[SubjectCode] = SubjectItemClass;
                // 科目代码，科目级次，科目名称，类别，方向（D/C）,数量计量单位,币别代码,是否数量账,是否往来账,核算项目类别\
                Program.AppendXMLNode(xmldoc, xe1, "ACCT", SubjectCode.Trim() + "\t" + SubjectGrade + "\t" + Program.TrimTabKey(SubjectName) + "\t" + Program.GetKMLBByKMDM(SubjectCode, SubjectName, IsNewRule) + "\t" + Dir + "\t" + SubjectUnit + "\t" + SubjectCurrency2 + "\t" + IsQuantity + "\t" + SubjectCurrency + "\t" + SubjectItemClass + "\t");
            }

            // ACCTRECORDS is attached only after every record is built, then the whole document is
            // saved.
            root.AppendChild(xe1);
            xmldoc.Save(FilePath + FileName + ".xml");
        }


        /// <summary>
        /// Writes the level count and the comma-separated level widths, so it must run after
        /// AppendAccountToXML has computed them.
        /// </summary>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, root, "ACCTLEVEL", iMaxLevel + "");
            Program.AppendXMLNode(xmldoc, root, "ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Starts a new document with a UTF-8 declaration and an EXPDATA root, writes header values
        /// from the book info, and saves it, overwriting any earlier file of the same name. The
        /// account name fills both AISNAME and COMANYNAME.
        /// </summary>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {

            //创建XML声明
            xmldoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);

            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);

            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            // 账套名称
            Program.AppendXMLNode(xmldoc, root, "AISNAME", FileName);

            // 企业名称
            Program.AppendXMLNode(xmldoc, root, "COMANYNAME", FileName);

            // 起始年月日
            Program.AppendXMLNode(xmldoc, root, "STARTDATE", oBaseInfo["beginYear"] + "" + oBaseInfo["beginMonth"] + "01");

            // The begin year is needed both for the period table and for the leap-year test below.
            int iStartYear = Convert.ToInt32(oBaseInfo["beginYear"] + "");

            // 起始月份
            int iStartMonth = Convert.ToInt32(oBaseInfo["beginMonth"] + "");
            Program.AppendXMLNode(xmldoc, root, "STARTPERIOD", iStartMonth + "");

            // 当前年份
            int iCurYear = Convert.ToInt32(oBaseInfo["endYear"] + "");

            Program.AppendXMLNode(xmldoc, root, "CURRYEAR", iCurYear + "");

            // 当前月份
            int iCurMonth = Convert.ToInt32(oBaseInfo["endMonth"] + "");
            Program.AppendXMLNode(xmldoc, root, "CURRPERIOD", iCurMonth + "");

            // These header values, including the subject codes 1001, 1002, 1601, 1602, 3103 and
            // 3104, are the same for every export.
            Program.AppendXMLNode(xmldoc, root, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, root, "SOFTNAME", "微宝新版");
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

            string curtDBType = "XQY.Normal";

            Program.AppendXMLNode(xmldoc, root, "DBTYPE", curtDBType);
            Program.AppendXMLNode(xmldoc, root, "PERIODCOUNT", "12");


            // 是否闰年
            bool IsLeapYear = (iStartYear % 400 == 0) || (iStartYear % 4 == 0 && iStartYear % 100 != 0);
            // Writes PERIOD1 to PERIOD12 as "n,first day,last day", all within the start year. For
            // 2012, which is divisible by 4 and not by 100 and so is a leap year, PERIOD2 is
            // "2,20120201,20120229" and PERIOD11 is "11,20121101,20121130"; 1900 would get 0228,
            // 2000 would get 0229.
            for (int i = 1; i <= 12; i++)
            {
                if (i == 1 || i == 3 || i == 5 || i == 7 || i == 8 || i == 10 || i == 12)
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + i, i + "," + iStartYear + ((i > 9) ? (i + "") : ("0" + i)) + "01," + iStartYear + ((i > 9) ? (i + "") : ("0" + i)) + "31");
                else if (i == 2)
                    if (IsLeapYear) Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + iStartYear + "0201," + iStartYear + "0229");
                    else Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + iStartYear + "0201," + iStartYear + "0228");
                else
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + i, i + "," + iStartYear + ((i > 9) ? (i + "") : ("0" + i)) + "01," + iStartYear + ((i > 9) ? (i + "") : ("0" + i)) + "30");
            }
            // Saves the header; from here on each step reloads this file.
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Splits the stored tab-separated value and returns parts 1 to 4 (code, name, size, unit),
        /// skipping the class in part 0. A missing key returns false and leaves every ref argument
        /// unchanged. Values built by GetAssistItems and GetAssistItemsForV always have five parts,
        /// so the indexes stay in range.
        /// </summary>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode, ref string sItemName, ref string spec, ref string unit)
        {
            string sItemValue = "";
            if (dctItems.TryGetValue(sID, out sItemValue))
            {
                sItemValue = dctItems[sID];
                string[] A1 = Regex.Split(sItemValue, "\t", RegexOptions.IgnoreCase);
                sItemCode = A1[1];
                sItemName = A1[2];
                spec = A1[3];
                unit = A1[4];
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Keys items by ItemId. If an id repeats, the later item overwrites the earlier one.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dctItems = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {

                JObject o = (JObject)jA[i];
                dctItems[o["ItemId"] + ""] = o["ItemClass"] + "" + "\t" + o["ItemCode"] + "" + "\t" + o["ItemName"] + "" + "\t" + o["ItemSize"] + "" + "\t" + o["ItemUnit"] + "";

            }
            return dctItems;

        }

        /// <summary>
        /// The key is the class followed directly by the name with no separator, so class 客户 and
        /// name A公司 give "客户A公司". Repeated class-and-name pairs keep the last item.
        /// </summary>
        private Dictionary<string, string> GetAssistItemsForV(JArray jA)
        {
            Dictionary<string, string> dctItems = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {

                JObject o = (JObject)jA[i];
                dctItems[o["ItemClass"] + "" + o["ItemName"] + ""] = o["ItemClass"] + "" + "\t" + o["ItemCode"] + "" + "\t" + o["ItemName"] + "" + "\t" + o["ItemSize"] + "" + "\t" + o["ItemUnit"] + "";
            }
            return dctItems;
        }

        /// <summary>
        /// Writes the voucher column list and an empty VOUCHERRECORDS container; the per-period
        /// calls append into this container.
        /// </summary>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, root, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称");

            XmlElement xe1 = xmldoc.CreateElement("VOUCHERRECORDS");

            root.AppendChild(xe1);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Each CUR record holds code, name, the CurrBasic flag, and "*" in the conversion-method
        /// column.
        /// </summary>
        private void AppendCurrencyToXML(string FileName, JArray ja)
        {

            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
            XmlElement xe1 = xmldoc.CreateElement("CURRECORDS");
            for (int i = 0; i < ja.Count; i++)
            {
                JObject o = (JObject)ja[i];
                Program.AppendXMLNode(xmldoc, xe1, "CUR", o["CurrCode"] + "" + "\t" + o["CurrName"] + "" + "\t" + o["CurrBasic"] + "" + "\t*" + "\t");
            }
            root.AppendChild(xe1);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Appends one VOUCHER record per entry of one period's array to the existing
        /// VOUCHERRECORDS node, then saves once. Missing values get defaults, and the size and unit
        /// of the matched auxiliary item follow the item name at the end of the record.
        /// </summary>
        private void AppendVoucherToXML(string FileName, JArray oAccounts, string sCurPeriod)
        {

            xmldoc.Load(FilePath + FileName + ".xml");
            // The XPath finds the node only because AppendVoucherHeaderToXML has already saved it
            // to the file.
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");
            string CustomCode, sCode, sName, no;


            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject o = (JObject)oAccounts[i];
                string AssistKey = "";
                CustomCode = ""; sCode = ""; sName = "";
                no = "";

                // 凭证摘要
                string VoucherAbstract = o["VoucherSummary"] + "";
                // 凭证字
                string VoucherWord = o["VoucherWord"] + "";
                // 凭证号
                string VoucherNumber = o["VoucherNumber"] + "";
                // 凭证币别(目前微宝新版不支持外币)
                string iExchangeCode = o["VoucherCurrency"] + "";
                // 汇率
                string curRate = o["VoucherExchange"] + "";

                // 分录科目编号
                string SubjectCode = (o["VoucherCode"] + "").Trim();
                // 外币
                decimal VoucherOriginalCurrency = Convert.ToDecimal(((o["VoucherMoneyFor"] + "") == "" || (o["VoucherMoneyFor"] + "") == "0.00") ? "0" : o["VoucherMoneyFor"]);
                // 本币金额
                decimal VoucherOriginalCurrency2 = Convert.ToDecimal(((o["VoucherDeMoney"] + "") == "" || (o["VoucherDeMoney"] + "") == "0.00") ? "0" : o["VoucherDeMoney"]);
                // An empty value or "0.00" counts as zero. Any other text goes to
                // Convert.ToDecimal, which throws on non-numeric text, and the caller reports
                // "凭证信息 data".
                decimal VoucherOriginalCurrency22 = Convert.ToDecimal(((o["VoucherCrMoney"] + "") == "" || (o["VoucherCrMoney"] + "") == "0.00") ? "0" : o["VoucherCrMoney"]);

                decimal VoucherQuantity = Convert.ToDecimal(((o["VoucherQuantity"] + "") == "" || (o["VoucherQuantity"] + "") == "0.00") ? "0" : o["VoucherQuantity"]);
                decimal VoucherPrice = Convert.ToDecimal(((o["VoucherPrice"] + "") == "" || (o["VoucherPrice"] + "") == "0.00") ? "0" : o["VoucherPrice"]);
                string VoucherPrepare = o["VoucherPrepare"] + "";
                string VoucherAudit = o["VoucherAudit"] + "";
                string VoucherCarry = o["VoucherCarry"] + "";
                string VoucherAttached = o["VoucherAttached"] + "";
                //记账标志
                string IsCarry = o["VoucherIsCarry"] + "";
                string VoucherClear = o["VoucherClear"] + "";
                string VoucherClearNum = o["VoucherClearNum"] + "";
                string VoucherEntryNo = o["VoucherEntryNo"] + "";
                string VoucherBackInfo = o["VoucherBackInfo"] + "";

                string VoucherItemClass = o["VoucherItemClass"] + "";
                string VoucherData = o["VoucherData"] + "";
                // Auxiliary items are only looked up for subjects recorded in dctKMFZHS during the
                // chart-of-accounts step. The lookup key is VoucherBackInfo followed by
                // VoucherItemClass (item class and name), as GetAssistItemsForV keys it.
                if (dctKMFZHS.TryGetValue(SubjectCode, out CustomCode))
                {
                    // If the subject is not in dctKMFZHS, TryGetValue sets CustomCode to null and
                    // no lookup is made.
                    if (VoucherItemClass != "")
                        VoucherItemClass = VoucherBackInfo + VoucherItemClass;
                    GetAssisItemFromID(VoucherItemClass, ref dctASSISTITEMSV, ref sCode, ref sName, ref no, ref AssistKey);
                }
                // A placeholder code "001" and name 空（请修改） are used when the entry has an item
                // class, its subject has one too, and the lookup left the code or name empty. A
                // subject missing from dctKMFZHS keeps a null class, which writes as empty. An
                // entry without an item class always gets an empty class column.
                if (VoucherItemClass != "")
                {
                    if ((CustomCode != null && sCode == "") || (CustomCode != null && sName == ""))
                    {
                        sCode = "001";
                        sName = "空（请修改）";
                    }
                }
                else
                {
                    CustomCode = "";
                }

                // "2013-02" gives month 2. The month is also written as the record's period.
                int sMonth = Convert.ToInt32(sCurPeriod.Substring(5, 2));
                // The voucher date is replaced by the last day of the period: February always gets
                // 28 (leap years too), months 4, 6, 9 and 11 get 30, and the rest get 31. For
                // example, "2012-04" gives "2012-04-30".
                if (sMonth == 2)
                {
                    VoucherData = sCurPeriod + "-28";
                }
                else if (sMonth == 4 || sMonth == 6 || sMonth == 9 || sMonth == 11)
                {
                    VoucherData = sCurPeriod + "-30";
                }
                else
                {
                    VoucherData = sCurPeriod + "-31";
                }

                // An empty currency becomes CNY. A rate of "0" becomes "1" only when the currency
                // is CNY.
                if (iExchangeCode == "")
                {
                    iExchangeCode = "CNY";
                }
                if (curRate == "0" && iExchangeCode == "CNY")
                {
                    curRate = "1";
                }
                // When no foreign amount is given, debit plus credit is used instead, so debit 0
                // and credit 250.00 give 250.00.
                if (VoucherOriginalCurrency == 0)
                {
                    VoucherOriginalCurrency = VoucherOriginalCurrency2 + VoucherOriginalCurrency22;
                }
                // Empty posting flag defaults to "False", and empty attachment count to "0".
                if (IsCarry == "")
                {
                    IsCarry = "False";
                }
                // A missing entry number becomes the entry's 1-based position in this period's
                // array; the third entry gets "3".
                if (VoucherEntryNo == "")
                {
                    VoucherEntryNo = (i + 1) + "";
                }
                if (VoucherAttached == "") VoucherAttached = "0";
                //期间
                Program.AppendXMLNode(xmldoc, root, "VOUCHER", sMonth + "\t"
                    //凭证日期
                    + VoucherData + "\t"
                    //凭证字
                    + VoucherWord + "\t"
                    //凭证号
                    + VoucherNumber + "\t"
                    //摘要
                    + VoucherAbstract + "\t"
                    //科目代码
                    + SubjectCode + "\t"
                    //货币代码
                    + iExchangeCode + "\t"
                    //汇率
                    + curRate + "\t"
                    //外币
                    + VoucherOriginalCurrency.ToString() + "\t"
                    //本币借方金额
                    + VoucherOriginalCurrency2.ToString() + "\t"
                    //本币贷方金额
                    + VoucherOriginalCurrency22.ToString() + "\t"
                    //数量
                    + VoucherQuantity.ToString() + "\t"
                    //单价
                    + VoucherPrice.ToString() + "\t"
                    //制单人
                    + VoucherPrepare + "\t"
                    + VoucherAudit + "\t"
                    + VoucherCarry + "\t"
                    //附单据
                    + VoucherAttached + "\t"
                    //是否已过账
                    + IsCarry + "\t"
                    //结算方式
                    + "\t"
                    + "\t"
                    //分录号
                    + VoucherEntryNo + "\t"
                    //核算项目类别
                    + CustomCode + "\t"
                    + sCode + "\t"
                    + sName + "\t"
                    + no + "\t"
                    + AssistKey + "\t");

            }
            // Saved once per period, after all of that period's entries are appended.
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes the BALFIELD header and two BAL records per balance row under BALRECORDS. Every
        /// record is dated with the begin period's year and month.
        /// </summary>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {

            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称");

            // 201203 splits into year 2012 and month 3; this needs a four-digit year.
            int sYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int sMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));

            XmlElement xe1 = xmldoc.CreateElement("BALRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject o = (JObject)oAccounts[i];

                // 科目代码
                string SubjectCode = o["BalanceCode"] + "";
                // 货币代码
                string iExchangeName = o["BalanceCurrency"] + "";

                // Only an empty value is treated as zero here; "0.00" and other numeric text are
                // converted as given.
                decimal BalanceDeCurrFor = Convert.ToDecimal((o["BalanceDeCurrFor"] + "") == "" ? decimal.Zero : o["BalanceDeCurrFor"]);
                decimal BalanceDeCurr = Convert.ToDecimal((o["BalanceDeCurr"] + "") == "" ? decimal.Zero : o["BalanceDeCurr"]);
                decimal iquantity = Convert.ToDecimal((o["BalanceDeCurrNum"] + "") == "" ? decimal.Zero : o["BalanceDeCurrNum"]);
                decimal BalanceCrCurrFor = Convert.ToDecimal((o["BalanceCrCurrFor"] + "") == "" ? decimal.Zero : o["BalanceCrCurrFor"]);
                decimal BalanceCrCurr = Convert.ToDecimal((o["BalanceCrCurr"] + "") == "" ? decimal.Zero : o["BalanceCrCurr"]);
                decimal BalanceCrCurrNum = Convert.ToDecimal((o["BalanceCrCurrNum"] + "") == "" ? decimal.Zero : o["BalanceCrCurrNum"]);
                // 期末借方余额  
                decimal BalanceDeEndFor = Convert.ToDecimal((o["BalanceDeEndFor"] + "") == "" ? decimal.Zero : o["BalanceDeEndFor"]);
                decimal BalanceDeEnd = Convert.ToDecimal((o["BalanceDeEnd"] + "") == "" ? decimal.Zero : o["BalanceDeEnd"]);
                decimal BalanceDeEndNum = Convert.ToDecimal((o["BalanceDeEndNum"] + "") == "" ? decimal.Zero : o["BalanceDeEndNum"]);
                // 期末贷方余额
                decimal BalanceCrEndFor = Convert.ToDecimal((o["BalanceCrEndFor"] + "") == "" ? decimal.Zero : o["BalanceCrEndFor"]);
                decimal BalanceCrEnd = Convert.ToDecimal((o["BalanceCrEnd"] + "") == "" ? decimal.Zero : o["BalanceCrEnd"]);
                decimal BalanceCrEndNum = Convert.ToDecimal((o["BalanceCrEndNum"] + "") == "" ? decimal.Zero : o["BalanceCrEndNum"]);

                decimal BalanceDeBeginFor = Convert.ToDecimal((o["BalanceDeBeginFor"] + "") == "" ? decimal.Zero : o["BalanceDeBeginFor"]);
                decimal BalanceDeBegin = Convert.ToDecimal((o["BalanceDeBegin"] + "") == "" ? decimal.Zero : o["BalanceDeBegin"]);
                decimal BalanceDeBeginNum = Convert.ToDecimal((o["BalanceDeBeginNum"] + "") == "" ? decimal.Zero : o["BalanceDeBeginNum"]);
                decimal BalanceCrBeginFor = Convert.ToDecimal((o["BalanceCrBeginFor"] + "") == "" ? decimal.Zero : o["BalanceCrBeginFor"]);
                decimal BalanceCrBegin = Convert.ToDecimal((o["BalanceCrBegin"] + "") == "" ? decimal.Zero : o["BalanceCrBegin"]);
                decimal BalanceCrBeginNum = Convert.ToDecimal((o["BalanceCrBeginNum"] + "") == "" ? decimal.Zero : o["BalanceCrBeginNum"]);

                string SubjectItemClass = o["BalanceItemClass"] + "";

                string CustomCode = "";
                string sCode, sName, spec, unit;
                sCode = ""; sName = ""; spec = ""; unit = "";
                // Rows without a subject code are skipped entirely.
                if (SubjectCode == "" || SubjectCode == null)
                {
                    continue;
                }

                // A currency of "False" or empty is written as RMB.
                if (iExchangeName == "False") iExchangeName = "RMB";
                if (iExchangeName == "") iExchangeName = "RMB";

                if (dctKMFZHS.TryGetValue(SubjectCode, out CustomCode))
                {
                    // Here BalanceItemClass is looked up as an item id in dctASSISTITEMS, the map
                    // keyed by ItemId, not by class and name as for vouchers.
                    if (SubjectItemClass != "")
                        GetAssisItemFromID(SubjectItemClass, ref dctASSISTITEMS, ref sCode, ref sName, ref spec, ref unit);
                }

                if (SubjectItemClass != "")
                {
                    // Same placeholder rule as for vouchers: a missing code or name becomes "001"
                    // and 空（请修改）.
                    if ((CustomCode != null && sCode == "") || (CustomCode != null && sName == ""))
                    {
                        sCode = "001";
                        sName = "空（请修改）";
                    }
                }
                else
                {
                    CustomCode = "";
                }
                // The first record uses the row's currency code. Credit opening amounts are
                // negated, so 500.00 is written as -500.00; the credit opening quantity keeps its
                // sign.
                Program.AppendXMLNode(xmldoc, xe1, "BAL", sYear + "\t"
                    + sMonth + "\t"
                    + SubjectCode + "\t"
                    + iExchangeName + "\t"
                    + BalanceDeCurrFor.ToString() + "\t"
                    + BalanceDeCurr.ToString() + "\t"
                    + iquantity.ToString() + "\t"
                    + BalanceCrCurrFor.ToString() + "\t"
                    + BalanceCrCurr.ToString() + "\t"
                    + BalanceCrCurrNum.ToString() + "\t"
                    + BalanceDeEndFor.ToString() + "\t"
                    + BalanceDeEnd.ToString() + "\t"
                    + BalanceDeEndNum.ToString() + "\t"
                    + BalanceCrEndFor.ToString() + "\t"
                    + BalanceCrEnd.ToString() + "\t"
                    + BalanceCrEndNum.ToString() + "\t"
                    + BalanceDeBeginFor.ToString() + "\t"
                    + BalanceDeBegin.ToString() + "\t"
                    + BalanceDeBeginNum.ToString() + "\t"
                    + (BalanceCrBeginFor * decimal.MinusOne).ToString() + "\t"
                    + (BalanceCrBegin * decimal.MinusOne).ToString() + "\t"
                    + BalanceCrBeginNum.ToString() + "\t"
                    + CustomCode + "\t"
                    + sCode + "\t"
                    + sName + "\t"
                    + spec + "\t"
                    + unit + "\t");

                // The second record repeats the first with "*" in the currency column.
                Program.AppendXMLNode(xmldoc, xe1, "BAL", sYear + "\t"
                    + sMonth + "\t"
                    + SubjectCode + "\t"
                    + "*" + "\t"
                    + BalanceDeCurrFor.ToString() + "\t"
                    + BalanceDeCurr.ToString() + "\t"
                    + iquantity.ToString() + "\t"
                    + BalanceCrCurrFor.ToString() + "\t"
                    + BalanceCrCurr.ToString() + "\t"
                    + BalanceCrCurrNum.ToString() + "\t"
                    + BalanceDeEndFor.ToString() + "\t"
                    + BalanceDeEnd.ToString() + "\t"
                    + BalanceDeEndNum.ToString() + "\t"
                    + BalanceCrEndFor.ToString() + "\t"
                    + BalanceCrEnd.ToString() + "\t"
                    + BalanceCrEndNum.ToString() + "\t"
                    + BalanceDeBeginFor.ToString() + "\t"
                    + BalanceDeBegin.ToString() + "\t"
                    + BalanceDeBeginNum.ToString() + "\t"
                    + (BalanceCrBeginFor * decimal.MinusOne).ToString() + "\t"
                    + (BalanceCrBegin * decimal.MinusOne).ToString() + "\t"
                    + BalanceCrBeginNum.ToString() + "\t"
                    + CustomCode + "\t"
                    + sCode + "\t"
                    + sName + "\t"
                    + spec + "\t"
                    + unit + "\t");
            }

            // BALRECORDS is attached after the loop, so all balance records land in one container.
            root.AppendChild(xe1);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes one FIXEDASSETSGROUP record per type: code, name, 平均年限法 as the depreciation
        /// method, and the FRatio residual rate.
        /// </summary>
        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");

            XmlElement xe1 = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject o = (JObject)oAccounts[i];

                Program.AppendXMLNode(xmldoc, xe1, "FIXEDASSETSGROUP", o["FCode"] + "" + "\t" + o["FName"] + "" + "\t平均年限法\t" + o["FRatio"] + "" + "\t");
            }

            root.AppendChild(xe1);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes one FIXEDASSETS record per asset under FIXEDASSETSRECORDS. The three subject
        /// columns come from dctACCTNAME, so a chart including 固定资产 and 累计折旧 must have been loaded
        /// first.
        /// </summary>
        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);

            XmlElement xe1 = xmldoc.CreateElement("FIXEDASSETSRECORDS");

            Dictionary<string, Dictionary<string, string>> codes = new Dictionary<string, Dictionary<string, string>>();

            foreach (JToken j in array)
            {
                JObject o = (JObject)j;

                Dictionary<string, string> h = new Dictionary<string, string>();
                //残值率
                string sValueRatio = o["FixedRatio"] + "";
                //资产编号
                string sAssetNumber = o["FixedNumber"] + "";
                //资产名称
                string sAssetName = Program.TrimTabKey(o["FixedName"] + "");
                //资产类别
                string sAssetTypeID = o["FixedType"] + "";
                //使用部门
                string sTypeId = o["FixedDepartment"] + "";
                //开始使用期间
                string sStartDate = o["FixedBeginData"] + "";
                string sState = o["FixedState"] + "";
                // "Normal" maps to 正常; any other state, empty included, becomes 不正常.
                if (sState == "Normal") sState = "正常";
                else sState = "不正常";
                //可使用月份
                double sAssetUsefulPeriod = int.Parse(o["FixedDeadline"] + "");
                // Only the text before the first space of each subject field is kept.
                string FCode = o["FixedSubjectF"].ToString().Split(' ')[0];
                string FCode1 = o["FixedSubjectD"].ToString().Split(' ')[0];
                string FCode2 = o["FixedSubjectDF"].ToString().Split(' ')[0];

                // The original cost goes to Convert.ToDecimal, which throws on non-numeric text.
                decimal iOriCost = Convert.ToDecimal(o["FixedOriginal"]);

                string iOriAccuDepre = o["FixedBeginDepraciation"] + "";
                // 累计折旧期间

                string iAccuDeprePeriod = o["FixedPeriods"] + "";
                // 月折旧额
                string iDeprePerMonth = o["FixedMonthDepraciation"] + "";

                // The written subject codes replace the per-asset values: 固定资产's code fills the
                // first and third columns and 累计折旧's the second.
                FCode = dctACCTNAME["固定资产"];
                FCode1 = dctACCTNAME["累计折旧"];
                FCode2 = dctACCTNAME["固定资产"];

                // Empty type and department become 空, and empty depreciated periods become "0".
                if (sAssetTypeID == "") { sAssetTypeID = "空"; }
                if (sTypeId == "") { sTypeId = "空"; }
                if (iAccuDeprePeriod == "") { iAccuDeprePeriod = "0"; }

                // The doubled tab after the start date leaves one empty column, and the method is
                // fixed as 平均年限法.
                Program.AppendXMLNode(xmldoc, xe1, "FIXEDASSETS",
                    sAssetNumber + "\t" + sAssetName + "\t" + sAssetTypeID + "\t" + sTypeId + "\t" + sStartDate + "\t\t" + sState + "\t" + "平均年限法\t" + sAssetUsefulPeriod + "\t" + sValueRatio + "\t" + FCode + "\t" + FCode1 + "\t" + FCode2 + "\t" + iOriCost + "\t" + iAccuDeprePeriod + "\t" + iOriAccuDepre + "\t" + iDeprePerMonth + "\t");
            }


            // FIXEDASSETSRECORDS is attached after the loop, and the document is saved once.
            root.AppendChild(xe1);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
    }
}
