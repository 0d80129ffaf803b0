using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;
using Newtonsoft.Json.Linq;

namespace ObvaLor
{
    /// <summary>
    /// Instances keep per-session state: the credentials from Login, the output folder, the working
    /// XmlDocument and the lookup dictionaries filled during ExportOneAcct. One instance therefore
    /// holds only one book's lookups at a time, and each export rebuilds them.
    /// </summary>
    public class CCWGJExporter : IAcctExporter
    {

        /// <summary>
        /// Sent as the username parameter on every export request and used as the output subfolder
        /// name.
        /// </summary>
        private string curUsername;
        private string curPassword;
        public static int iType = 28; // 接口的省份编码

        /// <summary>
        /// Set by Login to MainConfig.FILE_PATH plus the username and a trailing backslash. Every
        /// writer builds its path as FilePath + book name + ".xml". Before Login it is null, and
        /// the concatenation then yields just the bare file name.
        /// </summary>
        string FilePath;

        /// <summary>
        /// Created by CreateExportXMLFile and reused by every later writer through Load. If a
        /// writer is called before it exists, a NullReferenceException is thrown.
        /// </summary>
        XmlDocument xmldoc = null;
        XmlElement xmlelem = null;
        /// <summary>
        /// Filled by AppendAccountToXML with the subject codes named 固定资产 and 累计折旧.
        /// AppendFixedAssetsToXML indexes both keys directly, so a chart lacking either one throws
        /// KeyNotFoundException during the fixed-asset stage.
        /// </summary>
        System.Collections.Generic.Dictionary<string, String> dctACCTNAME = null;
        /// <summary>
        /// Key is SubjectCode exactly as received, untrimmed, and the value is its item class.
        /// Voucher and balance rows only attempt an auxiliary-item lookup when their subject code
        /// is a key here.
        /// </summary>
        Dictionary<string, string> dctKMFZHS; // 科目辅助核算
        /// <summary>
        /// Keyed by ItemId and read by the balance export. The value is the tab-joined class, code,
        /// name, size and unit.
        /// </summary>
        Dictionary<string, string> dctASSISTITEMS; // 辅助核算项目
        /// <summary>
        /// Same values as dctASSISTITEMS, but keyed by ItemClass followed directly by ItemName;
        /// read by the voucher export.
        /// </summary>
        Dictionary<string, string> dctASSISTITEMSV; // 辅助核算项目
        private Dictionary<int, string> dctCURS; // 币别

        /// <summary>
        /// The service uses no verification image, so this returns false and leaves pbVerify
        /// untouched.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            return false;
        }

        /// <summary>
        /// Returns "LoginZWY" when the request throws, "LoginFail" when the service answers "555",
        /// and an empty string on success. On success it refills lvAcct with one row per book and
        /// sets FilePath.
        /// </summary>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            curUsername = username;
            curPassword = password;
            // Uri.EscapeDataString keeps characters such as &, = or spaces in the credentials from
            // splitting or corrupting the query string.
            string sUrl = Program.IP + "/login?loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&etype=" + iType.ToString();
            string result;
            try
            {
                result = CommonUtils.CommonLogin(sUrl);
            }
            catch (Exception ca)
            {
                MessageBox.Show(ca.Message);
                return "LoginZWY";
            }
            // The "555" sentinel is checked before parsing because it is not a JSON array.
            if (result == "555")
            {
                MessageBox.Show("财务管家账号密码不正确");
                return "LoginFail";
            }
            // Only the CommonLogin call is inside the try. Any other response that is not a JSON
            // array makes JArray.Parse throw straight out of Login.
            JArray raw = JArray.Parse(result);
            // Rows from a previous login are removed, and BeginUpdate/EndUpdate suspend repainting
            // while the new rows are added.
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            for (int i = 0; i < raw.Count; i++)
            {
                JObject rawP = (JObject)raw[i];
                ListViewItem lvi = new ListViewItem();
                // The item text holds the book id. The subitems that follow are a 1-based row
                // number, the name, the user id, and a start/current period pair.
                lvi.Text = rawP["FDBBookId"].ToString();
                // Newlines are turned into spaces so a multi-line book name stays in a single
                // ListView cell.
                string sFAcctName = rawP["FDBName"].ToString().Replace('\n', ' ');
                string sFStartPeriod = rawP["FDBStartData"].ToString();
                string sFCurPeriod = rawP["FDBCurrentData"].ToString();
                string sFBeginPeriod = rawP["FDBStartState"].ToString();
                string sFUserId = rawP["FDBUserId"].ToString();
                lvi.SubItems.Add((i + 1).ToString());
                lvi.SubItems.Add(sFAcctName);
                lvi.SubItems.Add(sFUserId);
                // Empty periods get defaults. Start "" with current "" becomes "199701\t199701",
                // and start "201905" with current "" becomes "201905\t201905". The tab-joined pair
                // has the same shape ExportOneAcct splits from extInfo.
                if (sFStartPeriod == "") sFStartPeriod = "199701";
                if (sFCurPeriod == "") sFCurPeriod = sFStartPeriod;
                lvi.SubItems.Add(sFStartPeriod + "\t" + sFCurPeriod);
                lvAcct.Items.Add(lvi);
            }
            lvAcct.EndUpdate();
            // FilePath is set only after the book list has parsed, so a failed login leaves any
            // earlier value in place.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            return "";
        }

        /// <summary>
        /// Returns "True" when every stage succeeds; otherwise it returns a short tag naming the
        /// stage that failed. Tags ending in url mark a fetch failure, and tags ending in data mark
        /// a parse or XML failure. Stages already written stay in the file.
        /// </summary>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            String sResult = "";
            // Split always yields at least one element, so extInfos[0] exists even for an empty
            // extInfo and is sent as the iperiod parameter.
            string[] extInfos = extInfo.Split('\t');
            string startMonth = "";
            string startYear = "";
            string endMonth = "";
            string endYear = "";
            String url = Program.IP + "/getacct?bookid=" + bookId + "&iperiod=" + extInfos[0] + "&etype=" + iType.ToString() + "&username=" + curUsername;
            // One WebClient serves every request in this method. Each OpenRead is given an
            // absolute URL, so BaseAddress does not change the target.
            WebClient client = new WebClient();
            client.BaseAddress = url;
            client.Encoding = System.Text.Encoding.UTF8;
            client.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            try
            {
                Stream stream2 = client.OpenRead(url);
                StreamReader reader = new StreamReader(stream2);
                sResult = Regex.Unescape(reader.ReadToEnd());//一直读取到最后
            }
            catch (Exception ca)
            {
                return "账套信息url";
            }
            JArray ja = JArray.Parse(sResult);
            // The dates are split on '-' into year and month. "2019-04-01" gives year 2019 and
            // month 4, so StartPeriod is 201904. An end date of "2020-03-31" gives CurPeriod
            // 202003.
            startMonth = ja[0]["AcctStartData"].ToString().Split('-')[1];
            startYear = ja[0]["AcctStartData"].ToString().Split('-')[0];
            endMonth = ja[0]["AcctCurrentData"].ToString().Split('-')[1];
            endYear = ja[0]["AcctCurrentData"].ToString().Split('-')[0];
            int AStartYear = Convert.ToInt32(startYear);
            int AStartMonth = Convert.ToInt32(startMonth);
            int AEndYear = Convert.ToInt32(endYear);
            int AEndMonth = Convert.ToInt32(endMonth);
            int StartPeriod = AStartYear * 100 + AStartMonth;
            int CurPeriod = AEndYear * 100 + AEndMonth;

            // Only beginMonth is zero-padded here. CreateExportXMLFile converts both months back
            // to integers, so the padding only shows in its STARTDATE value.
            JObject jobase = new JObject();
            jobase["beginMonth"] = AStartMonth.ToString("00");
            jobase["beginYear"] = AStartYear.ToString();
            jobase["endMonth"] = AEndMonth.ToString();
            jobase["endYear"] = AEndYear.ToString();
            jobase["companyname"] = AcctName;
            try
            {
                CreateExportXMLFile(AcctName, jobase);
            }
            catch
            {
                return "账套信息data";
            }
            // Kept as yyyyMM without a dash, such as "202003", for the balance request. The
            // voucher requests use the yyyy-MM form instead.
            String sCurPeriod_New = CurPeriod.ToString();
            url = Program.IP + "/getsubject?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                Stream stream2 = client.OpenRead(url);
                StreamReader reader = new StreamReader(stream2);
                sResult = Regex.Unescape(reader.ReadToEnd());//一直读取到最后
            }
            catch
            {
                return "科目信息url";
            }
            // Leftover backslashes become spaces. Every occurrence of "None" is then deleted,
            // including any inside subject names, so the text parses as JSON.
            sResult = sResult.Replace("\\", " ");
            sResult = sResult.Replace("None", "");
            // Both values are filled by AppendAccountToXML through ref and then written by
            // AppendSubjectInfoToXML. This means the subject section must be written before
            // ACCTLEVEL and ACCTACL.
            int iMaxLevel = 0;
            string AcctLvStr = "";
            try
            {
                ja = JArray.Parse(sResult);
                AppendAccountToXML(AcctName, ja, ref iMaxLevel, ref AcctLvStr);

                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);
            }
            catch
            {
                return "科目信息data";
            }

            url = Program.IP + "/getcurrency?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                Stream stream2 = client.OpenRead(url);
                StreamReader reader = new StreamReader(stream2);
                sResult = Regex.Unescape(reader.ReadToEnd());//一直读取到最后
            }
            catch
            {
                return "币别url";
            }
            try
            {
                // An empty currency response skips the currency section entirely, so no CURFIELD
                // or CURRECORDS appears in the file.
                if (sResult != "")
                {
                    JArray oCurs = JArray.Parse(sResult);
                    AppendCurrencyToXML(AcctName, oCurs);
                }
            }
            catch
            {
                return "币别data";
            }

            url = Program.IP + "/getassistitem?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            // With an empty response both lookups stay empty.
            dctASSISTITEMS = new Dictionary<string, string>();
            dctASSISTITEMSV = new Dictionary<string, string>();
            try
            {
                Stream stream2 = client.OpenRead(url);
                StreamReader reader = new StreamReader(stream2);
                sResult = Regex.Unescape(reader.ReadToEnd());//一直读取到最后
            }
            catch
            {
                return "辅助核算信息url";
            }
            sResult = sResult.Replace("\\", " ");
            // Only "None," followed by a comma is rewritten to null, which keeps the value
            // position valid for JArray.Parse.
            sResult = sResult.Replace("None,", "null,");
            try
            {
                if (sResult.Length > 0)
                {
                    ja = JArray.Parse(sResult);
                    dctASSISTITEMS = GetAssistItems(ja);
                    dctASSISTITEMSV = GetAssistItemsForV(ja);
                }
                // The voucher header is written even when there are no auxiliary items. It must
                // come before the month loop because AppendVoucherToXML appends into the
                // VOUCHERRECORDS element created here.
                AppendVoucherHeaderToXML(AcctName);
            }
            catch
            {
                return "辅助核算信息data";
            }

            // Periods are yyyyMM integers stepped by one. When the month reaches 13 the value is
            // reset to January of the next year. For example, 201912 is followed by 201913, which
            // becomes 202001, and the loop's increment then continues from there.
            for (int iCurPeriod = StartPeriod; iCurPeriod <= CurPeriod; iCurPeriod++)
            {
                // The Substring calls assume a six-digit period with a four-digit year.
                int iyear = Convert.ToInt32(iCurPeriod.ToString().Substring(0, 4));
                int imonth = Convert.ToInt32(iCurPeriod.ToString().Substring(4, 2));
                if (imonth >= 13)
                {
                    iCurPeriod = (iyear + 1) * 100 + 1;
                    iyear = iyear + 1;
                    imonth = 1;
                }
                // The period is reformatted as yyyy-MM, for example 202001 becomes "2020-01". This
                // form goes to the service and to AppendVoucherToXML.
                string spitem = iCurPeriod.ToString().Substring(0, 4) + "-" + iCurPeriod.ToString().Substring(4, 2);
                url = Program.IP + "/getvoucher?bookid=" + bookId + "&period=" + spitem + "&etype=" + iType.ToString() + "&username=" + curUsername;
                try
                {
                    Stream stream2 = client.OpenRead(url);
                    StreamReader reader = new StreamReader(stream2);
                    sResult = Regex.Unescape(reader.ReadToEnd());//一直读取到最后
                }
                catch
                {
                    return "凭证信息url";
                }
                sResult = sResult.Replace("\\", " ");
                sResult = sResult.Replace("None,", "null,");
                try
                {
                    if (sResult != "")
                    {
                        sResult = Program.jsonString(sResult);
                        ja = JArray.Parse(sResult);
                        // Every month's entries are appended to the same VOUCHERRECORDS element. A
                        // failure in any month stops the export at that month.
                        AppendVoucherToXML(AcctName, ja, spitem);
                    }
                }
                catch
                {
                    return "凭证信息data";
                }
            }

            // The request uses the current period, while AppendInitBalanceToXML labels every row
            // with StartPeriod's year and month.
            url = Program.IP + "/getbalanceinit?bookid=" + bookId + "&period=" + sCurPeriod_New + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                Stream stream2 = client.OpenRead(url);
                StreamReader reader = new StreamReader(stream2);
                sResult = Regex.Unescape(reader.ReadToEnd());//一直读取到最后
            }
            catch
            {
                return "余额信息url";
            }
            // Unlike the other stages, only "None," is rewritten here, and backslashes are left as
            // they are.
            sResult = sResult.Replace("None,", "null,");
            try
            {
                if (sResult != "")
                {
                    ja = JArray.Parse(sResult);
                    AppendInitBalanceToXML(AcctName, ja, StartPeriod);
                }
            }
            catch
            {
                return "余额信息data";
            }

            url = Program.IP + "/getfixedassetstype?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                Stream stream2 = client.OpenRead(url);
                StreamReader reader = new StreamReader(stream2);
                sResult = Regex.Unescape(reader.ReadToEnd());//一直读取到最后
            }
            catch
            {
                return "固定资产类别url";
            }
            sResult = sResult.Replace("\\", " ");
            sResult = sResult.Replace("None,", "null,");
            ja = JArray.Parse(sResult);
            try
            {
                AppendFixedAssetTypesToXML(AcctName, ja);
            }
            catch
            {
                return "固定资产类别data";
            }

            // The original year and month strings are reused, keeping their padding. A book ending
            // in March 2020 sends "2020-03".
            string sAcctEndPeriod = endYear + "-" + endMonth;
            url = Program.IP + "/getfixedassets?bookid=" + bookId + "&etype=" + iType.ToString() + "&period=" + sAcctEndPeriod + "&username=" + curUsername;
            try
            {
                Stream stream2 = client.OpenRead(url);
                StreamReader reader = new StreamReader(stream2);
                sResult = Regex.Unescape(reader.ReadToEnd());//一直读取到最后
            }
            catch
            {
                return "固定资产卡片信息url";
            }
            sResult = sResult.Replace("\\", " ");
            sResult = sResult.Replace("None,", "null,");
            try
            {
                if (sResult != "")
                {
                    ja = JArray.Parse(sResult);
                    AppendFixedAssetsToXML(AcctName, ja);
                }
            }
            catch
            {
                return "固定资产卡片信息data";
            }



            // Success is reported as the string "True", not as an empty string as Login does.
            return "True";

        }

        /// <summary>
        /// Reloads the file and appends ACCTFIELD and an ACCTRECORDS section with one tab-separated
        /// ACCT row per subject. It also resets the subject lookup dictionaries and derives the
        /// level count and the per-level code widths returned through ref.
        /// </summary>
        private void AppendAccountToXML(string FileName, JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xn, "ACCTFIELD", Program.ACCTFIELD);
            XmlElement xmlele = xmldoc.CreateElement("ACCTRECORDS");
            Dictionary<int, int> lvMaxLen = new Dictionary<int, int>();
            bool bIsNewACCT = Program.CheckIsNewACCT(oAccounts, "SubjectCode");
            iMaxLevel = 0;
            AcctLvStr = "";
            // Subject levels must first appear in ascending order with no gap. A jump from level 1
            // to level 3 reads lvMaxLen[2], which is absent, and throws.
            lvMaxLen[0] = 0;
            dctKMFZHS = new Dictionary<string, string>();
            dctACCTNAME = new Dictionary<string, string>();
            this.dctCURS = new Dictionary<int, string>();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject rawP = (JObject)oAccounts[i];
                string SubjectCode = rawP["SubjectCode"].ToString();
                string SubjectName = rawP["SubjectName"].ToString();
                string SubjectLevel = rawP["SubjectLevel"].ToString();
                string SubjectItemClass = rawP["SubjectItemClass"].ToString();
                string SubjectUnit = rawP["SubjectUnit"].ToString();
                // Every subject is written as not-end unless its item class is 其他往来.
                string SubjectIsEnd = "False";
                string SubjectCurrency = rawP["SubjectCurrency"].ToString();
                string SubjectDirection = rawP["SubjectDirection"].ToString();
                string SubjectQuantity = rawP["SubjectQuantity"].ToString();
                // An empty JSON array rendered as "[]" is normalised to "", so the subject is not
                // recorded in dctKMFZHS.
                if(SubjectItemClass=="[]")
                {
                    SubjectItemClass = "";
                }
                if (SubjectItemClass == "其他往来")
                {
                    SubjectIsEnd = "True";
                }
                // Only 借 (debit) maps to D. Every other value, including an empty one, becomes C.
                if (SubjectDirection == "借")
                {
                    SubjectDirection = "D";
                }
                else
                {
                    SubjectDirection = "C";
                }
                // A currency of "False" means no foreign currency, and the subject is written as
                // RMB.
                if (SubjectCurrency == "False") SubjectCurrency = "RMB";
                // Width is recorded only when a subject's level exceeds the deepest level seen so
                // far. If "1001" is the first level-1 code, AcctLvStr is "4". A first level-2 code
                // "100101" makes it "4,2", and a first level-3 code "10010101" makes it "4,2,2".
                if (Convert.ToInt32(SubjectLevel) > iMaxLevel)
                {
                    iMaxLevel = Convert.ToInt32(SubjectLevel);
                    lvMaxLen[iMaxLevel] = SubjectCode.Trim().Length;
                    if (iMaxLevel == 1) AcctLvStr = lvMaxLen[iMaxLevel].ToString();
                    else AcctLvStr = AcctLvStr + ',' + (lvMaxLen[iMaxLevel] - lvMaxLen[iMaxLevel - 1]).ToString();
                }
                // These codes are kept for the fixed-asset cards. If several subjects share one of
                // these names, the last one wins.
                if (SubjectName == "固定资产" || SubjectName == "累计折旧")
                {
                    dctACCTNAME[SubjectName] = SubjectCode;
                }
                // Only subjects carrying an item class become keys, and that presence is what
                // later enables auxiliary-item lookups for vouchers and balances.
                if (SubjectItemClass != "")
                    dctKMFZHS[SubjectCode] = SubjectItemClass;
                // The row fields are: trimmed code, level, name via TrimTabKey, category from
                // GetKMLBByKMDM, direction, unit, currency, quantity flag, end flag, item class,
                // and a trailing empty field.
                Program.AppendXMLNode(xmldoc, xmlele, "ACCT", SubjectCode.Trim() + "\t" + SubjectLevel + "\t" + Program.TrimTabKey(SubjectName) + "\t" + Program.GetKMLBByKMDM(SubjectCode, SubjectName, bIsNewACCT) + "\t" + SubjectDirection
                       + "\t" + SubjectUnit + "\t" + SubjectCurrency + "\t" + SubjectQuantity + "\t" + SubjectIsEnd + "\t"
                       + SubjectItemClass + "\t" + "");
            }
            // The section is attached only after all rows are built, so a throw inside the loop
            // leaves the file without ACCTRECORDS.
            xn.AppendChild(xmlele);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Appends ACCTLEVEL and ACCTACL using the values AppendAccountToXML computed, so it must
        /// run after that method.
        /// </summary>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xn, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, xn, "ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Starts a new XmlDocument with an EXPDATA root and writes the book header, fixed metadata
        /// and twelve month periods. Saving it replaces any existing file of the same name, and
        /// every later writer loads this file.
        /// </summary>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            xmldoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);

            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");


            Program.AppendXMLNode(xmldoc, xn, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, xn, "COMANYNAME", FileName);
            // The month arrives zero-padded, so a start in April 2019 yields "20190401".
            Program.AppendXMLNode(xmldoc, xn, "STARTDATE", oBaseInfo["beginYear"] + oBaseInfo["beginMonth"].ToString() + "01");
            // STARTPERIOD is the month as a plain integer, so "04" is written as "4".
            int StartYear = Convert.ToInt32(oBaseInfo["beginYear"].ToString());
            int StartMonth = Convert.ToInt32(oBaseInfo["beginMonth"].ToString());
            Program.AppendXMLNode(xmldoc, xn, "STARTPERIOD", StartMonth.ToString());
            int EndYear = Convert.ToInt32(oBaseInfo["endYear"].ToString());
            Program.AppendXMLNode(xmldoc, xn, "CURRYEAR", EndYear.ToString());
            int EndMonth = Convert.ToInt32(oBaseInfo["endMonth"].ToString());
            Program.AppendXMLNode(xmldoc, xn, "CURRPERIOD", EndMonth.ToString());
            Program.AppendXMLNode(xmldoc, xn, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, xn, "SOFTNAME", "财务管家");
            Program.AppendXMLNode(xmldoc, xn, "SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, xn, "ISNEW", "1");
            Program.AppendXMLNode(xmldoc, xn, "PERIODBYMONTH", "1");
            Program.AppendXMLNode(xmldoc, xn, "CLOSED", "1");
            // These subject codes are written as constants and do not depend on the chart fetched
            // later.
            Program.AppendXMLNode(xmldoc, xn, "CASHACCT", "1001");
            Program.AppendXMLNode(xmldoc, xn, "BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, xn, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, xn, "DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, xn, "EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, xn, "EARNDIVACCT", "3104");

            string sDBType = "XQY.Normal";
            Program.AppendXMLNode(xmldoc, xn, "DBTYPE", sDBType);
            Program.AppendXMLNode(xmldoc, xn, "PERIODCOUNT", "12");
            // Gregorian rule: divisible by 400, or by 4 but not by 100. So 2000 and 2020 are leap
            // years, and 1900 is not.
            bool isLeap = (((StartYear % 400) == 0) || ((StartYear % 4 == 0) && ((StartYear % 100) != 0)));
            // All twelve periods use the start year only, whatever the current year is. For
            // example, 2019 yields PERIOD1 "1,20190101,20190131" and PERIOD4
            // "4,20190401,20190430".
            for (int i = 1; i <= 12; i++)
            {
                if (i == 1 || i == 3 || i == 5 || i == 7 || i == 8 || i == 10 || i == 12)
                {
                    Program.AppendXMLNode(xmldoc, xn, "PERIOD" + i.ToString(), i.ToString() + "," + StartYear.ToString() + (i > 9 ? i.ToString() : ("0" + i.ToString())) + "01," + StartYear.ToString() + (i > 9 ? i.ToString() : ("0" + i.ToString())) + "31");
                }
                else if (i == 2)
                {
                    // A leap year ends February on the 29th, so 2020 gives "2,20200201,20200229".
                    if (isLeap)
                        Program.AppendXMLNode(xmldoc, xn, "PERIOD2", "2," + StartYear.ToString() + "0201," + StartYear.ToString() + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, xn, "PERIOD2", "2," + StartYear.ToString() + "0201," + StartYear.ToString() + "0228");
                }
                else
                {
                    Program.AppendXMLNode(xmldoc, xn, "PERIOD" + i.ToString(), i.ToString() + "," + StartYear.ToString() + (i > 9 ? i.ToString() : ("0" + i.ToString())) + "01," + StartYear.ToString() + (i > 9 ? i.ToString() : ("0" + i.ToString())) + "30");
                }
            }
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Looks up sID and, if it is found, splits the tab-joined value and copies fields 1 to 4
        /// into code, name, spec and unit. Field 0, the class, is not used. On a miss it returns
        /// false and leaves all ref values as they were.
        /// </summary>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode,
            ref string sItemName, ref string spec, ref string unit)
        {
            string sItem;
            if (dctItems.TryGetValue(sID, out sItem))
            {
                sItem = dctItems[sID];
                string[] sItemArr = Regex.Split(sItem, "\t", RegexOptions.IgnoreCase);
                sItemCode = sItemArr[1];
                sItemName = sItemArr[2];
                spec = sItemArr[3];
                unit = sItemArr[4];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the ItemId-keyed lookup. A repeated ItemId keeps its last record. A missing
        /// optional field becomes an empty part through ?. and concatenation, but ItemId itself
        /// must be present.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<String, String> retDct = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject jo = (JObject)jA[i];
                retDct[jo["ItemId"].ToString()] = jo["ItemClass"]?.ToString() + '\t' + jo["ItemCode"]?.ToString() + '\t' +
                    jo["ItemName"]?.ToString() + '\t' + jo["ItemSize"]?.ToString() + '\t' + jo["ItemUnit"]?.ToString();
            }
            return retDct;
        }

        /// <summary>
        /// The key joins ItemClass and ItemName with no separator, so class "部门" with name "财务"
        /// gives "部门财务". The voucher side builds its key in the same order from VoucherBackInfo and
        /// VoucherItemClass.
        /// </summary>
        private Dictionary<string, string> GetAssistItemsForV(JArray jA)
        {
            Dictionary<String, String> retDct = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject jo = (JObject)jA[i];
                retDct[jo["ItemClass"].ToString() + jo["ItemName"].ToString()] = jo["ItemClass"]?.ToString() + '\t' + jo["ItemCode"]?.ToString() + '\t' +
                    jo["ItemName"]?.ToString() + '\t' + jo["ItemSize"]?.ToString() + '\t' + jo["ItemUnit"]?.ToString();
            }
            return retDct;
        }

        /// <summary>
        /// Writes the voucher column header and an empty VOUCHERRECORDS container. The 24 named
        /// columns are later followed by spec and unit in each row.
        /// </summary>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            string strheader = "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称";
            Program.AppendXMLNode(xmldoc, xn, "VOUCHERFIELD", strheader);
            XmlElement xmlele = xmldoc.CreateElement("VOUCHERRECORDS");
            xn.AppendChild(xmlele);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// One CUR row per currency: code, name, the base-currency flag as received, a "*"
        /// conversion mode and a trailing empty field.
        /// </summary>
        private void AppendCurrencyToXML(string FileName, JArray ja)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            string strheader = "货币代码,货币名称,是否本位币,折算方式";
            Program.AppendXMLNode(xmldoc, xn, "CURFIELD", strheader);
            XmlElement xmlele = xmldoc.CreateElement("CURRECORDS");
            for (int i = 0; i < ja.Count; i++)
            {
                JObject rawP = (JObject)ja[i];
                Program.AppendXMLNode(xmldoc, xmlele, "CUR", rawP["CurrCode"].ToString() + "\t" + rawP["CurrName"].ToString() + "\t" + rawP["CurrBasic"].ToString() + "\t*\t");
            }
            xn.AppendChild(xmlele);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Appends one VOUCHER row per entry of a single month directly into the existing
        /// VOUCHERRECORDS element. That element is found by XPath and created earlier by
        /// AppendVoucherHeaderToXML.
        /// </summary>
        private void AppendVoucherToXML(string FileName, JArray oAccounts, string sCurPeriod)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject rawP = (JObject)oAccounts[i];
                string SubjectItemClass1 = "";
                string SubjectItemCode1 = "";
                string SubjectItemName1 = "";
                string spec = "";
                string unit = "";

                string VoucherSummary = rawP["VoucherSummary"].ToString();

                string VoucherWord = rawP["VoucherWord"].ToString();
                string VoucherNumber = rawP["VoucherNumber"].ToString();
                string VoucherCurrency = rawP["VoucherCurrency"].ToString();
                string VoucherExchange = rawP["VoucherExchange"].ToString();
                string VoucherCode = rawP["VoucherCode"].ToString().Trim();
                // An empty value or "0.00" is replaced by "0" before conversion. Any other value
                // is converted from the token as received.
                decimal VoucherMoneyFor = Convert.ToDecimal((rawP["VoucherMoneyFor"].ToString() == "" || rawP["VoucherMoneyFor"].ToString() == "0.00") ? "0" : rawP["VoucherMoneyFor"]);
                decimal VoucherDeMoney = Convert.ToDecimal((rawP["VoucherDeMoney"].ToString() == "" || rawP["VoucherDeMoney"].ToString() == "0.00") ? "0" : rawP["VoucherDeMoney"]);
                decimal VoucherCrMoney = Convert.ToDecimal((rawP["VoucherCrMoney"].ToString() == "" || rawP["VoucherCrMoney"].ToString() == "0.00") ? "0" : rawP["VoucherCrMoney"]);
                decimal VoucherQuantity = Convert.ToDecimal((rawP["VoucherQuantity"].ToString() == "" || rawP["VoucherQuantity"].ToString() == "0.00") ? "0" : rawP["VoucherQuantity"]);
                decimal VoucherPrice = Convert.ToDecimal((rawP["VoucherPrice"].ToString() == "" || rawP["VoucherPrice"].ToString() == "0.00") ? "0" : rawP["VoucherPrice"]);
                string VoucherPrepare = rawP["VoucherPrepare"].ToString();
                string VoucherAudit = rawP["VoucherAudit"].ToString();
                string VoucherCarry = rawP["VoucherCarry"].ToString();
                string VoucherAttached = rawP["VoucherAttached"].ToString();
                string VoucherIsCarry = rawP["VoucherIsCarry"].ToString();
                string VoucherClear = rawP["VoucherClear"].ToString();
                string VoucherClearNum = rawP["VoucherClearNum"].ToString();
                string VoucherEntryNo = rawP["VoucherEntryNo"].ToString();
                string VoucherBackInfo = rawP["VoucherBackInfo"].ToString();
                string VoucherItemClass = rawP["VoucherItemClass"].ToString();
                string VoucherData = rawP["VoucherData"].ToString();


                //设置核算项目
                if (dctKMFZHS.TryGetValue(VoucherCode, out SubjectItemClass1))
                {
                    // For a subject that has an item class, the lookup key becomes VoucherBackInfo
                    // followed by VoucherItemClass, matching the key shape of dctASSISTITEMSV.
                    if (VoucherItemClass != "") VoucherItemClass = VoucherBackInfo + VoucherItemClass;
                    GetAssisItemFromID(VoucherItemClass, ref dctASSISTITEMSV, ref SubjectItemCode1, ref SubjectItemName1, ref spec, ref unit);
                }
                // When the subject code is not in dctKMFZHS, TryGetValue leaves SubjectItemClass1
                // null. The null checks then skip the placeholder, and the null class is written
                // as an empty field.
                if (VoucherItemClass != "")
                {
                    if ((SubjectItemClass1 != null && SubjectItemCode1 == "") || (SubjectItemClass1 != null && SubjectItemName1 == ""))
                    {
                        // A subject with an item class whose item was not found gets code "001"
                        // and a placeholder name.
                        SubjectItemCode1 = "001";
                        SubjectItemName1 = "空（请修改）";
                    }
                }
                else
                {
                    // Without item data on the entry, the class column is blanked even if the
                    // subject carries a class.
                    SubjectItemClass1 = "";
                }


                // Characters 5 and 6 of "2020-03" are "03", so the period is 3.
                int iVoucherPeriod = Convert.ToInt32(sCurPeriod.Substring(5, 2));


                // The voucher date is replaced by the month's last day. February always gets the
                // 28th, for example "2020-02-28".
                if (iVoucherPeriod == 2)
                {
                    VoucherData = sCurPeriod + "-28";
                }
                else if (iVoucherPeriod == 4 || iVoucherPeriod == 6 || iVoucherPeriod == 9 || iVoucherPeriod == 11)
                {
                    VoucherData = sCurPeriod + "-30";
                }
                else
                {
                    VoucherData = sCurPeriod + "-31";
                }

                if (VoucherCurrency == "")
                {
                    VoucherCurrency = "CNY";
                }
                // The rate becomes 1 only when the currency is CNY and the rate is exactly "0".
                if (VoucherExchange == "0" && VoucherCurrency == "CNY") VoucherExchange = "1";
                // A zero original amount is replaced by debit plus credit. Debit 150.00 with
                // credit 0 gives 150.00.
                if (VoucherMoneyFor == 0) VoucherMoneyFor = (VoucherDeMoney + VoucherCrMoney);
                if (VoucherIsCarry == "") VoucherIsCarry = "False";
                // A missing entry number falls back to the 1-based position within this month's
                // array.
                if (VoucherEntryNo == "") VoucherEntryNo = (i + 1).ToString();
                if (VoucherAttached == "") VoucherAttached = "0";
                // The two empty fields fill the settlement-method and settlement-number columns of
                // the header.
                Program.AppendXMLNode(xmldoc, xn, "VOUCHER", iVoucherPeriod.ToString()
                    + "\t" + VoucherData + "\t"
                    + VoucherWord + "\t" + VoucherNumber + "\t" + VoucherSummary + "\t" + VoucherCode + "\t"
                    + VoucherCurrency + "\t" + VoucherExchange.ToString() + "\t" + VoucherMoneyFor.ToString() + "\t" + VoucherDeMoney.ToString() + "\t" + VoucherCrMoney.ToString() + "\t"
                    + VoucherQuantity.ToString() + "\t" + VoucherPrice.ToString() + "\t" + VoucherPrepare + "\t" + VoucherAudit + "\t" + VoucherCarry + "\t"
                    + VoucherAttached + "\t" + VoucherIsCarry + "\t" + "" + "\t" + "" + "\t"
                    + VoucherEntryNo + "\t" + SubjectItemClass1 + "\t"
                    + SubjectItemCode1 + "\t" + SubjectItemName1 + "\t" + spec + "\t" + unit + "\t"
                    );
            }
            xmldoc.Save(FilePath + FileName + ".xml");

        }

        /// <summary>
        /// Writes BALFIELD and a BALRECORDS section. Each record with a subject code yields two BAL
        /// rows: one for its currency and one marked "*". Every row is labelled with the year and
        /// month of StartPeriod.
        /// </summary>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            string strheader = "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称";
            Program.AppendXMLNode(xmldoc, xn, "BALFIELD", strheader);
            int startyear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int startmonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            XmlElement xmlele = xmldoc.CreateElement("BALRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject rawP = (JObject)oAccounts[i];
                String subjectCode = rawP["BalanceCode"].ToString();
                String currency = rawP["BalanceCurrency"].ToString();
                // Empty fields become 0. Other values are converted as received.
                decimal FirstDebitMoneyFor = rawP["BalanceDeCurrFor"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceDeCurrFor"]);
                decimal FirstDebitMoney = rawP["BalanceDeCurr"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceDeCurr"]);
                decimal FirstDebitQuantity = rawP["BalanceDeCurrNum"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceDeCurrNum"]);
                decimal FirstCreditMoneyFor = rawP["BalanceCrCurrFor"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceCrCurrFor"]);
                decimal FirstCreditMoney = rawP["BalanceCrCurr"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceCrCurr"]);
                decimal FirstCreditQuantity = rawP["BalanceCrCurrNum"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceCrCurrNum"]);
                decimal LastDebitMoneyFor = rawP["BalanceDeEndFor"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceDeEndFor"]);
                decimal LastDebitMoney = rawP["BalanceDeEnd"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceDeEnd"]);
                decimal LastDebitQuantity = rawP["BalanceDeEndNum"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceDeEndNum"]);
                decimal LastCreditMoneyFor = rawP["BalanceCrEndFor"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceCrEndFor"]);
                decimal LastCreditMoney = rawP["BalanceCrEnd"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceCrEnd"]);
                decimal LastCreditQuantity = rawP["BalanceCrEndNum"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceCrEndNum"]);
                decimal BeginDebitMoneyFor = rawP["BalanceDeBeginFor"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceDeBeginFor"]);
                decimal BeginDebitMoney = rawP["BalanceDeBegin"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceDeBegin"]);
                decimal BeginDebitQuantity = rawP["BalanceDeBeginNum"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceDeBeginNum"]);
                decimal BeginCreditMoneyFor = rawP["BalanceCrBeginFor"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceCrBeginFor"]);
                decimal BeginCreditMoney = rawP["BalanceCrBegin"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceCrBegin"]);
                decimal BeginCreditQuantity = rawP["BalanceCrBeginNum"].ToString() == "" ? 0.00M : Convert.ToDecimal(rawP["BalanceCrBeginNum"]);
                string ValuableClass = rawP["BalanceItemClass"].ToString();

                string SubjectItemClass1 = "";
                string SubjectItemCode1 = "";
                string SubjectItemName1 = "";
                string spec = "";
                string unit = "";

                // Records without a subject code are skipped entirely, so they produce neither
                // row.
                if (subjectCode == "" || subjectCode == null)
                {
                    continue;
                }

                //设置核算项目

                if (currency == "False") currency = "RMB";
                // Both "False" and an empty currency are written as RMB.
                if (currency == "") currency = "RMB";

                // The item lookup here goes by ItemId through dctASSISTITEMS and only runs when
                // BalanceItemClass is non-empty. The fallback rules match the voucher export: null
                // class means no placeholder, and a missing item means "001" with a placeholder
                // name.
                if (dctKMFZHS.TryGetValue(subjectCode, out SubjectItemClass1))
                {
                    if (ValuableClass != "")
                        GetAssisItemFromID(ValuableClass, ref dctASSISTITEMS, ref SubjectItemCode1, ref SubjectItemName1, ref spec, ref unit);
                }
                if (ValuableClass != "")
                {
                    if ((SubjectItemClass1 != null && SubjectItemCode1 == "") || (SubjectItemClass1 != null && SubjectItemName1 == ""))
                    {
                        SubjectItemCode1 = "001";
                        SubjectItemName1 = "空（请修改）";
                    }
                }
                else
                {
                    SubjectItemClass1 = "";
                }
                // Opening credit amounts are negated while quantities are not, so a BalanceCrBegin
                // of 500 is written as -500.
                Program.AppendXMLNode(xmldoc, xmlele, "BAL", startyear.ToString()
                    + "\t" + startmonth.ToString()
                    + "\t" + subjectCode + "\t" + currency + "\t"
                    + FirstDebitMoneyFor.ToString() + "\t" + FirstDebitMoney.ToString() + "\t" + FirstDebitQuantity.ToString() + "\t"
                    + FirstCreditMoneyFor.ToString() + "\t" + FirstCreditMoney.ToString() + "\t" + FirstCreditQuantity.ToString() + "\t"
                    + LastDebitMoneyFor.ToString() + "\t" + LastDebitMoney.ToString() + "\t" + LastDebitQuantity.ToString() + "\t"
                    + LastCreditMoneyFor.ToString() + "\t" + LastCreditMoney.ToString() + "\t" + LastCreditQuantity.ToString() + "\t"
                    + BeginDebitMoneyFor.ToString() + "\t" + BeginDebitMoney.ToString() + "\t" + BeginDebitQuantity.ToString() + "\t"
                    + (BeginCreditMoneyFor * (-1)).ToString() + "\t" + (BeginCreditMoney * (-1)).ToString() + "\t" + BeginCreditQuantity.ToString() + "\t"
                    + SubjectItemClass1 + "\t"
                    + SubjectItemCode1 + "\t" + SubjectItemName1 + "\t" + spec + "\t" + unit + "\t"
                    );
                // The second row repeats the first with currency "*" in place of the actual
                // currency.
                Program.AppendXMLNode(xmldoc, xmlele, "BAL", startyear.ToString()
                    + "\t" + startmonth.ToString()
                    + "\t" + subjectCode + "\t*\t"
                    + FirstDebitMoneyFor.ToString() + "\t" + FirstDebitMoney.ToString() + "\t" + FirstDebitQuantity.ToString() + "\t"
                    + FirstCreditMoneyFor.ToString() + "\t" + FirstCreditMoney.ToString() + "\t" + FirstCreditQuantity.ToString() + "\t"
                    + LastDebitMoneyFor.ToString() + "\t" + LastDebitMoney.ToString() + "\t" + LastDebitQuantity.ToString() + "\t"
                    + LastCreditMoneyFor.ToString() + "\t" + LastCreditMoney.ToString() + "\t" + LastCreditQuantity.ToString() + "\t"
                    + BeginDebitMoneyFor.ToString() + "\t" + BeginDebitMoney.ToString() + "\t" + BeginDebitQuantity.ToString() + "\t"
                    + (BeginCreditMoneyFor * (-1)).ToString() + "\t" + (BeginCreditMoney * (-1)).ToString() + "\t" + BeginCreditQuantity.ToString() + "\t"
                    + SubjectItemClass1 + "\t"
                    + SubjectItemCode1 + "\t" + SubjectItemName1 + "\t" + spec + "\t" + unit + "\t"
                    );
            }
            xn.AppendChild(xmlele);
            xmldoc.Save(FilePath + FileName + ".xml");

        }
        /// <summary>
        /// Writes the FIXEDASSETSGROUP header and one row per asset type. Each row holds code,
        /// name, the constant method 平均年限法 and the ratio as received. The header and the rows share
        /// the element name but sit at different levels.
        /// </summary>
        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            string strheader = "类别代码,类别名称,主要折旧方法,预计残值率";
            Program.AppendXMLNode(xmldoc, xn, "FIXEDASSETSGROUP", strheader);
            XmlElement xmlele = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject rawP = (JObject)oAccounts[i];
                Program.AppendXMLNode(xmldoc, xmlele, "FIXEDASSETSGROUP", rawP["FCode"].ToString() + "\t" + rawP["FName"].ToString() + "\t平均年限法\t" + rawP["FRatio"].ToString() + "\t");
            }
            xn.AppendChild(xmlele);
            xmldoc.Save(FilePath + FileName + ".xml");

        }

        /// <summary>
        /// Writes FIXEDASSETSRFIELD and a FIXEDASSETSRECORDS section with one FIXEDASSETS row per
        /// asset card. It relies on dctACCTNAME from the subject stage for the three subject
        /// columns.
        /// </summary>
        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xn, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement xmlele = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            Dictionary<string, Dictionary<string, string>> dctAllOBJ = new Dictionary<string, Dictionary<string, string>>();
            foreach (var fixedassetsrecord in array)
            {
                JObject rawP = (JObject)fixedassetsrecord;
                Dictionary<string, string> dctOBJ = new Dictionary<string, string>();
                string FRatio = rawP["FixedRatio"].ToString();
                string FixedNumber = rawP["FixedNumber"].ToString();
                string FixedName = Program.TrimTabKey(rawP["FixedName"].ToString());
                string FixedType = rawP["FixedType"].ToString();
                string FixedDepartment = rawP["FixedDepartment"].ToString();
                string FixedBeginData = rawP["FixedBeginData"].ToString();
                string FixedState = rawP["FixedState"].ToString();
                // Only the exact state "Normal" maps to 正常; any other value maps to 不正常.
                if (FixedState == "Normal") FixedState = "正常";
                else FixedState = "不正常";
                // The useful life must be an integer string, because int.Parse throws on values
                // such as "5.5" or "".
                double FixedDeadline = int.Parse(rawP["FixedDeadline"].ToString());
                string FixedSubjectF = rawP["FixedSubjectF"].ToString().Split(' ')[0];
                string FixedSubjectD = rawP["FixedSubjectD"].ToString().Split(' ')[0];
                string FixedSubjectDF = rawP["FixedSubjectDF"].ToString().Split(' ')[0];
                decimal FixedOriginal = Convert.ToDecimal(rawP["FixedOriginal"]);
                string FixedBeginDepraciation = rawP["FixedBeginDepraciation"].ToString();
                string FixedPeriods = rawP["FixedPeriods"].ToString();
                string FixedMonthDepraciation = rawP["FixedMonthDepraciation"].ToString();

                // The subject columns are taken from dctACCTNAME, not from the card. The asset
                // code is used for the first and third columns and the depreciation code for the
                // second. A missing key throws here.
                FixedSubjectF = dctACCTNAME["固定资产"];
                FixedSubjectD = dctACCTNAME["累计折旧"];
                FixedSubjectDF = dctACCTNAME["固定资产"];


                // Empty type and department become 空, and empty periods become 0.
                if (FixedType == "") FixedType = "空";
                if (FixedDepartment == "") FixedDepartment = "空";
                if (FixedPeriods == "") FixedPeriods = "0";
                // An empty column is written between the begin date and the state.
                Program.AppendXMLNode(xmldoc, xmlele, "FIXEDASSETS", FixedNumber + "\t" + FixedName + "\t" + FixedType + "\t" + FixedDepartment + "\t"
                   + FixedBeginData + "\t" + "\t" + FixedState + "\t平均年限法\t" + FixedDeadline + "\t" + FRatio + "\t" + FixedSubjectF + "\t"
                   + FixedSubjectD + "\t" + FixedSubjectDF + "\t" + FixedOriginal.ToString() + "\t" + FixedPeriods + "\t"
                    + FixedBeginDepraciation + "\t" + FixedMonthDepraciation + "\t");
            }
            xn.AppendChild(xmlele);
            xmldoc.Save(FilePath + FileName + ".xml");

        }



    }
}
