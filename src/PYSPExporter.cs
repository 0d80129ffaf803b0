/*
 * Exports one accounting book from an HTTP service into a tab-separated XML file that is built in
 * several passes. Login stores the user name, fills a list view with the books and sets the output
 * folder. ExportOneAcct then calls the service in a fixed order: book info, subjects, assist
 * items, item quantities, vouchers for each period, opening balances, asset depreciation and fixed
 * assets. Each Append method reloads the file, adds one section under EXPDATA and saves it again.
 * Instance dictionaries built from the subjects are read by the voucher, balance and asset stages,
 * so the call order matters.
 */
namespace ObvaLor
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// Keeps per-export state in instance fields. Two exports must not run at the same time on one
    /// instance, because each stage reads dictionaries and the document that earlier stages filled.
    /// </summary>
    public class PYSPExporter : IAcctExporter
    {
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes the whole export for bookId to FilePath + AcctName + ".xml" and returns the
        /// string "True" once every stage has succeeded. The first stage that fails returns its
        /// label right away, and the file keeps only the sections saved before that point. Login
        /// must have run first, because curUsername and FilePath come from it.
        /// </summary>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            string jsonString = "";
            JObject jobject = new JObject();
            // curUsername and iType go into every request as the username and etype query values;
            // the book id picks which book's data comes back.
            string url = Program.IP + "/getacct?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            // One WebClient serves every request in this method. Each OpenRead call passes a full
            // absolute URL, so the BaseAddress set from the first URL does not steer the later
            // calls.
            System.Net.WebClient client = new System.Net.WebClient();
            client.BaseAddress = url;
            client.Encoding = Encoding.UTF8;
            client.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            System.IO.Stream responseStream = null;
            System.IO.StreamReader reader = null;
            try
            {
                responseStream = client.OpenRead(url);
                reader = new System.IO.StreamReader(responseStream);
                jsonString = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception)
            {
                // Each stage returns a short label that names the stage. A label ending in "url"
                // means the request or read failed, and one ending in "data" means the parse or
                // XML step failed.
                return "账套信息 url";
            }
            string sStartPeriod = string.Empty;
            string sCurrPeriod = string.Empty;
            string sAccountId = string.Empty;
            string sStartMonth = string.Empty;
            string sStartYear = string.Empty;
            string sCurrMonth = string.Empty;
            string sCurrYear = string.Empty;
            int iStartYear = 0;
            int iStartMonth = 0;
            int iCurrYear = 0;
            int iCurrMonth = 0;
            int iStartPeriod = 0;
            int iCurrPeriod = 0;
            JArray jaData;
            try
            {
                jaData = (JArray)JsonConvert.DeserializeObject(jsonString);
                // Only the first element of the returned array is read. Both periods must look
                // like "yyyy-MM...": Substring(0, 4) gives the year and Substring(5, 2) the month,
                // so "2023-04" gives "2023" and "04". A shorter value throws, and the method
                // returns the book-info data label.
                sStartPeriod = jaData[0]["startPeriod"].ToString();
                sCurrPeriod = jaData[0]["currentPeriod"].ToString();
                sAccountId = jaData[0]["accountId"].ToString();
                sStartMonth = sStartPeriod.Substring(5, 2);
                sStartYear = sStartPeriod.Substring(0, 4);
                sCurrMonth = sCurrPeriod.Substring(5, 2);
                sCurrYear = sCurrPeriod.Substring(0, 4);
                JObject oBaseInfo = new JObject();
                oBaseInfo["beginMonth"] = sStartMonth;
                oBaseInfo["beginYear"] = sStartYear;
                oBaseInfo["endMonth"] = sCurrMonth;
                oBaseInfo["endYear"] = sCurrYear;
                oBaseInfo["companyname"] = AcctName;
                // AccountingStandard goes into oBaseInfo under MFaccount. CreateExportXMLFile
                // compares it with one value to choose the DBTYPE and KJType.
                oBaseInfo["MFaccount"] = jaData[0]["AccountingStandard"].ToString();
                // This must come before every Append method. It creates xmldoc and saves the first
                // version of the file, which the later methods load.
                this.CreateExportXMLFile(AcctName, oBaseInfo);
                iStartYear = Convert.ToInt32(sStartYear);
                iStartMonth = Convert.ToInt32(sStartMonth);
                iCurrYear = Convert.ToInt32(sCurrYear);
                iCurrMonth = Convert.ToInt32(sCurrMonth);
                // Periods are stored as yyyymm integers, so 2023 and 4 give 202304. This lets the
                // voucher loop count through them and lets the asset stage compare dates against
                // the start period.
                iStartPeriod = (iStartYear * 100) + iStartMonth;
                iCurrPeriod = (iCurrYear * 100) + iCurrMonth;
            }
            catch (Exception)
            {
                return "账套信息 data";
            }
            // The accountId read from the book info is sent with every later request, so this
            // stage needs the first one to have parsed.
            url = Program.IP + "/getsubject?bookid=" + bookId + "&accountid=" + sAccountId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                responseStream = client.OpenRead(url);
                reader = new System.IO.StreamReader(responseStream);
                jsonString = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception)
            {
                return "科目信息 url";
            }
            // Backslashes left after unescaping become spaces. Every "None" is then deleted
            // wherever it appears, including inside names, before the subject JSON is parsed.
            jsonString = jsonString.Replace("\\", " ");
            jsonString = jsonString.Replace("None", "");
            int iMaxLevel = 0;
            string AcctLvStr = "";
            try
            {
                jobject = (JObject)JsonConvert.DeserializeObject(jsonString);
                jaData = (JArray)jobject["result"];
                // GetMaxLevelLen fills codeLevel and returns the running code widths for each
                // level, kept in dctLevel. AppendAccountToXML needs both, so it must run after
                // this call.
                this.dctLevel = this.GetMaxLevelLen(jaData, ref iMaxLevel, ref AcctLvStr);
                // ACCTLEVEL and ACCTACL are written before the ACCTRECORDS section, so they sit
                // ahead of it under the root.
                this.AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);
                this.AppendAccountToXML(AcctName, jaData, this.dctLevel);
            }
            catch (Exception)
            {
                return "科目信息 data";
            }
            // The currency list is fixed in AppendCurrencyToXML, so no data is passed in.
            this.AppendCurrencyToXML(AcctName, null);
            url = Program.IP + "/getassistitem?bookid=" + bookId + "&accountid=" + sAccountId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            // The dictionary is replaced before the request. An empty response then leaves an
            // empty map, and no ids from an earlier export are kept.
            this.dctASSISTITEMS = new Dictionary<string, string>();
            try
            {
                responseStream = client.OpenRead(url);
                reader = new System.IO.StreamReader(responseStream);
                jsonString = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception)
            {
                return "辅助核算信息 url";
            }
            jsonString = jsonString.Replace("\\", " ");
            // Only "None," followed by a comma becomes JSON null here. The subject stage above
            // deletes every "None" instead.
            jsonString = jsonString.Replace("None,", "null,");
            try
            {
                // An empty body skips parsing, so voucher lines later find no assist items by id.
                if (jsonString.Length > 0)
                {
                    jaData = (JArray)JsonConvert.DeserializeObject(jsonString);
                    this.dctASSISTITEMS = this.GetAssistItems(jaData);
                }
            }
            catch (Exception)
            {
                return "辅助核算信息 data";
            }
            url = Program.IP + "/getvouchernum?bookid=" + bookId + "&accountid=" + sAccountId + "&startperiod=" + sStartPeriod + "&endperiod=" + sCurrPeriod + "&etype=" + iType.ToString() + "&username=" + curUsername;
            // dctVOUCHERITEMS and dctBALITEMS are reset per export, so items from a previous
            // company never leak into this one.
            this.dctVOUCHERITEMS = new Dictionary<string, string>();
            this.dctBALITEMS = new Dictionary<string, string>();
            try
            {
                responseStream = client.OpenRead(url);
                reader = new System.IO.StreamReader(responseStream);
                jsonString = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception)
            {
                return "辅助核算数量 url";
            }
            jsonString = jsonString.Replace("\\", " ");
            try
            {
                if (jsonString.Length > 0)
                {
                    // The body is expected to be an array of two arrays. GetVoucherItems reads the
                    // first into dctBALITEMS and the second into dctVOUCHERITEMS.
                    jaData = JArray.Parse(jsonString);
                    this.GetVoucherItems(jaData);
                }
            }
            catch (Exception)
            {
                return "辅助核算数量 data";
            }
            // The header creates the VOUCHERRECORDS element that AppendVoucherToXML selects, so it
            // must be saved before the period loop starts.
            this.AppendVoucherHeaderToXML(AcctName);
            // Counts yyyymm values from the start period to the current one. For start 202311 and
            // current 202402, j runs 202311, 202312, then 202313, which the month check turns into
            // 202401, then 202402. The year must have four digits for the substrings to line up.
            for (int j = iStartPeriod; j <= iCurrPeriod; j++)
            {
                int iYear = Convert.ToInt32(j.ToString().Substring(0, 4));
                int iMonth = Convert.ToInt32(j.ToString().Substring(4, 2));
                // A month of 13 means the counter has passed December. j jumps to January of the
                // next year, and the loop's own j++ then moves on from there.
                if (iMonth >= 13)
                {
                    j = ((iYear + 1) * 100) + 1;
                    iYear++;
                    iMonth = 1;
                }
                // Builds the "yyyy-MM" form the service takes, for example "2024-01" from j =
                // 202401.
                string sPeriod = iYear.ToString() + "-" + j.ToString().Substring(4, 2);
                url = Program.IP + "/getvoucher?bookid=" + bookId + "&period=" + sPeriod + "&accountid=" + sAccountId + "&etype=" + iType.ToString() + "&username=" + curUsername;
                try
                {
                    responseStream = client.OpenRead(url);
                    reader = new System.IO.StreamReader(responseStream);
                    jsonString = Regex.Unescape(reader.ReadToEnd());
                }
                catch (Exception)
                {
                    return "凭证信息 url";
                }
                jsonString = jsonString.Replace("\\", " ");
                jsonString = jsonString.Replace("None,", "null,");
                try
                {
                    // An empty body for a period writes nothing and moves on to the next period.
                    // Only a non-empty body is passed through Program.jsonString before it is
                    // parsed.
                    if (jsonString != "")
                    {
                        jsonString = Program.jsonString(jsonString);
                        jaData = (JArray)JsonConvert.DeserializeObject(jsonString);
                        this.AppendVoucherToXML(AcctName, jaData);
                    }
                }
                catch (Exception)
                {
                    return "凭证信息 data";
                }
            }
            // Opening balances are asked for only at the start period, so 202304 becomes
            // "2023-04".
            string sInitPeriod = iStartPeriod.ToString().Substring(0, 4) + "-" + iStartPeriod.ToString().Substring(4, 2);
            url = Program.IP + "/getbalanceinit?bookid=" + bookId + "&accountid=" + sAccountId + "&iperiod=" + sInitPeriod + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                responseStream = client.OpenRead(url);
                reader = new System.IO.StreamReader(responseStream);
                jsonString = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception)
            {
                return "余额信息 url";
            }
            // Unlike the earlier stages, backslashes are left as they are here; only "None," is
            // turned into "null,".
            jsonString = jsonString.Replace("None,", "null,");
            try
            {
                if (jsonString != "")
                {
                    jaData = JArray.Parse(jsonString);
                    if (jaData != null)
                    {
                        // The start period is passed so that every BAL record carries the start
                        // year and month.
                        this.AppendInitBalanceToXML(AcctName, jaData, iStartPeriod);
                    }
                }
            }
            catch (Exception)
            {
                return "余额信息 data";
            }
            // Both asset requests use the current period, so 202402 becomes "2024-02".
            string sAssetPeriod = iCurrPeriod.ToString().Substring(0, 4) + "-" + iCurrPeriod.ToString().Substring(4, 2);
            // If the depreciation body is empty, result stays an empty array and every asset's
            // opening depreciation is written as 0.
            JArray result = new JArray();
            url = Program.IP + "/getfixedassetstype?bookid=" + bookId + "&accountid=" + sAccountId + "&etype=" + iType.ToString() + "&iPeriod=" + sAssetPeriod + "&username=" + curUsername;
            try
            {
                responseStream = client.OpenRead(url);
                reader = new System.IO.StreamReader(responseStream);
                jsonString = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception)
            {
                return "固定资产累计折旧数据 url";
            }
            try
            {
                if (jsonString != "")
                {
                    jobject = (JObject)JsonConvert.DeserializeObject(jsonString);
                    // The depreciation rows sit under "result". They are matched to assets by
                    // asset_id inside AppendFixedAssetTypesToXML.
                    result = (JArray)jobject["result"];
                }
            }
            catch (Exception)
            {
                return "固定资产累计折旧数据 data";
            }
            url = Program.IP + "/getfixedassets?bookid=" + bookId + "&accountid=" + sAccountId + "&etype=" + iType.ToString() + "&iPeriod=" + sAssetPeriod + "&username=" + curUsername;
            try
            {
                responseStream = client.OpenRead(url);
                reader = new System.IO.StreamReader(responseStream);
                jsonString = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception)
            {
                return "固定资产 url";
            }
            try
            {
                // An empty asset body leaves the file with no fixed-asset sections at all, and the
                // method still returns "True".
                if (jsonString != "")
                {
                    jobject = (JObject)JsonConvert.DeserializeObject(jsonString);
                    jaData = (JArray)jobject["result"];
                    this.AppendFixedAssetTypesToXML(AcctName, jaData, result, iStartPeriod, iCurrPeriod);
                }
            }
            catch (Exception)
            {
                return "固定资产 data";
            }
            // The literal "True" is the success value; every other return is a stage label.
            return "True";
        }

        /// <summary>
        /// Logs in and lists the user's books in lvAcct. It returns an empty string on success. If
        /// the login call throws, it shows the message and returns "LoginZWY". It also sets
        /// curUsername and FilePath, which ExportOneAcct uses.
        /// </summary>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            curUsername = username;
            curPassword = password;
            // The user name and password are URL-encoded into the query string, and etype carries
            // iType.
            string strurl = Program.IP + "/login?loginname=" + HttpUtility.UrlEncode(username) + "&loginpwd=" + HttpUtility.UrlEncode(password) + "&etype=" + iType.ToString();
            string response = "";
            try
            {
                // CommonUtils.CommonLogin returns the response body. Any exception from it is
                // shown to the user in a message box.
                response = CommonUtils.CommonLogin(strurl);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }
            
            // Parsing is outside the try block, so a body that is not a JSON object, or has no
            // "result" array, throws out of Login to the caller.
            JObject jo = (JObject)JsonConvert.DeserializeObject(response);
            JArray oAccounts = (JArray)jo["result"];
            // Old rows are cleared before BeginUpdate, and EndUpdate comes after the loop, so the
            // list view redraws once for the whole batch.
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAcct = (JObject)oAccounts[i];
                ListViewItem lvitem = new ListViewItem();
                string status = oAcct["status"].ToString();
                // Books whose status is "1" are left out. The number column still uses i + 1, so
                // skipping the second of three books shows the numbers 1 and 3.
                if (status == "1") continue;
                lvitem.Text = oAcct["enterpriseId"].ToString();
                // Newlines, dots, question marks and tabs in the name are each replaced by a space
                // before the name is shown.
                string enterpriseName = oAcct["enterpriseName"].ToString().Replace('\n', ' ');
                enterpriseName = enterpriseName.Replace('.', ' ');
                enterpriseName = enterpriseName.Replace('?', ' ');
                enterpriseName = enterpriseName.Replace('\t', ' ');
                lvitem.SubItems.Add((i + 1).ToString());
                lvitem.SubItems.Add(enterpriseName);
                string st = oAcct["accountantUserId"].ToString();
                lvitem.SubItems.Add(st);
                lvAcct.Items.Add(lvitem);
            }
            lvAcct.EndUpdate();
            // Each user gets their own folder under MainConfig.FILE_PATH. The trailing backslash
            // lets the Append methods add the file name directly.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            return "";
        }

        /// <summary>
        /// Finds each subject's level and the width of each level. A code split on '-' into two to
        /// nine segments gets that many as its level; other codes stay at level 1. For codes
        /// "1001", "1001-01" and "1001-01-001", the widths are 4, 2 and 3. AcctLvStr becomes
        /// "4,2,3", iMaxLevel becomes 3, and the returned running totals are {1:4, 2:6, 3:9}.
        /// </summary>
        private Dictionary<int, int> GetMaxLevelLen(JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            Dictionary<int, int> dctLevelLen = new Dictionary<int, int>();
            iMaxLevel = 0;
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject onesubj = (JObject)oAccounts[i];
                string code = onesubj["code"].ToString();
                string sCode = code.Replace("-", "");
                string[] lvs = code.Split('-');
                int iLv = 1;

                if (lvs.Length > 1)
                {
                    if (lvs.Length == 2) iLv = 2;
                    if (lvs.Length == 3) iLv = 3;
                    if (lvs.Length == 4) iLv = 4;
                    if (lvs.Length == 5) iLv = 5;
                    if (lvs.Length == 6) iLv = 6;
                    if (lvs.Length == 7) iLv = 7;
                    if (lvs.Length == 8) iLv = 8;
                    if (lvs.Length == 9) iLv = 9;
                }
                // codeLevel is keyed by the code without dashes and is never cleared in this
                // class, so entries from earlier exports on the same instance stay.
                // AppendAccountToXML reads it for every subject.
                codeLevel[sCode] = iLv;
                if (iLv > iMaxLevel)
                    iMaxLevel = iLv;
                // Only the last segment is measured, so "1001-01" adds a width of 2 to level 2 and
                // nothing to level 1.
                int LevelLen = lvs[iLv - 1].Length;

                int iIndex = 0;
                // A missing level leaves iIndex at 0, so the first code seen at a level always
                // sets that level's width. After that, only a longer segment replaces it.
                dctLevelLen.TryGetValue(iLv, out iIndex);
                if (iIndex == 0 || LevelLen > dctLevelLen[iLv])
                {
                    dctLevelLen[iLv] = LevelLen;
                }
            }
            // Levels are read as 1 up to the number of levels seen, so they must be contiguous
            // from 1. A gap, such as levels 1 and 3 with no level 2, throws KeyNotFoundException.
            for (int j = 1; j <= dctLevelLen.Count(); j++)
            {
                if (j == 1)
                {
                    AcctLvStr = dctLevelLen[j].ToString();
                    dctLevelLen[j] = dctLevelLen[j];
                }
                else
                {
                    AcctLvStr += "," + dctLevelLen[j].ToString();
                    // Turns the per-level widths into running totals, so level j holds the full
                    // code length at that level: with widths 4 and 2, level 2 becomes 6.
                    dctLevelLen[j] = dctLevelLen[j] + dctLevelLen[j - 1];
                }
            }
            return dctLevelLen;
        }

        private string GetPaddingKMDM(int priorLevelLen, int currLevelLen, string KMDM)
        {
            string priorKMDM = KMDM.Substring(0, priorLevelLen);
            int len = currLevelLen > KMDM.Length ? KMDM.Length - priorLevelLen : currLevelLen - priorLevelLen;
            string thisKMDM = KMDM.Substring(priorLevelLen, len);
            return priorKMDM + thisKMDM.PadLeft(currLevelLen - priorLevelLen, '0');
        }

        /// <summary>
        /// Writes one ACCT record per subject and fills three lookups that later stages use.
        /// dctKMDM maps the dashed code to the padded code. dctKMFZHS maps the padded code to its
        /// assist category. dctACCTNAME maps certain subject names to padded codes, and the asset
        /// stage reads it.
        /// </summary>
        private void AppendAccountToXML(string FileName, JArray oAccounts, Dictionary<int, int> dctLevel)
        {
            // The file is loaded from disk again, so xmldoc holds exactly what the last stage
            // saved.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            // The ACCTFIELD header lists the column order that each ACCT record written below
            // follows.
            Program.AppendXMLNode(xmldoc, root, "ACCTFIELD", "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别," + "是否数量金额辅助核算,是否往来核算,核算项目类别");
            XmlElement acctRec = xmldoc.CreateElement("ACCTRECORDS");

            // isNewACCT is worked out once from the subject codes and passed to GetKMLBByKMDM for
            // each record.
            bool isNewACCT = Program.CheckIsNewACCT(oAccounts, "code");

            // Level 0 is given width 0, so the width of level 1 comes out as dctLevel[1] -
            // dctLevel[0] in the padding loop.
            dctLevel[0] = 0;
            // These three lookups are rebuilt on each export, so codes and names from an earlier
            // book are not carried over.
            dctKMFZHS = new Dictionary<string, string>();
            dctKMDM = new Dictionary<string, string>();
            dctACCTNAME = new Dictionary<string, string>();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject onesubj = (JObject)oAccounts[i];

                string sAssembly = "";
                string sKMZCL_1 = "False";
                string sKMZCL_2 = "False";
                string sCurrency = "RMB";
                string sPadding = "";

                string name = onesubj["name"].ToString();
                string sCode = onesubj["code"].ToString().Replace("-", "");
                string[] lsCode = onesubj["code"].ToString().Split('-');
                string auxiliary = onesubj["auxiliary"].ToString();
                
                // The dash-less code must be in codeLevel. GetMaxLevelLen filled it from the same
                // array just before, so every code here has an entry.
                int iLen = codeLevel[sCode];
                int Lvlen = dctLevel[iLen];

                int iLen1 = 0;
                // Maps the numeric auxiliary code to a category label. An unknown code leaves
                // sAssembly empty, and the subject then gets no dctKMFZHS entry unless it is one
                // of the stock subjects below.
                if (auxiliary == "10")
                    sAssembly = "账户";
                if (auxiliary == "20")
                    sAssembly = "客户";
                if (auxiliary == "21")
                    sAssembly = "供应商";
                if (auxiliary == "22")
                    sAssembly = "其他往来";
                if (auxiliary == "23")
                    sAssembly = "股东";
                if (auxiliary == "24")
                    sAssembly = "职员";
                if (auxiliary == "30")
                    sAssembly = "部门";
                if (auxiliary == "31")
                    sAssembly = "项目";
                if (sAssembly == "往来单位")
                {
                    sKMZCL_1 = "True";
                }

                // Pads only when the dash-less code is shorter than the full width for its level.
                // With widths {1:4, 2:6, 3:9}, "1001-1-1" joins to "100111", which has 6
                // characters against 9. Each segment is then padded to 4, 2 and 3 characters,
                // giving "100101001".
                if (sCode.Length < Lvlen)
                {
                    sCode = "";
                    for (int i1 = 0; i1 < lsCode.Length; i1++)
                    {
                        // The width of level i1+1 is the difference between two running totals:
                        // for level 3 with {2:6, 3:9}, it is 3.
                        iLen1 = dctLevel[i1 + 1] - dctLevel[i1];
                        if (lsCode[i1].Length != iLen1)
                        {
                            sPadding = "";
                            // Adds zeros to fill up to the level width. A segment that is already
                            // as long as the width, or longer, is appended unchanged because the
                            // loop does not run.
                            for (int k = 0; k < (iLen1 - lsCode[i1].Length); k++) sPadding += "0";
                            sCode = sCode + sPadding + lsCode[i1];
                        }
                        else
                        {
                            sCode += lsCode[i1];
                        }
                    }

                }
                // Keyed by the trimmed dashed code. Voucher and balance rows look up their raw
                // codes here and swap them for the padded form.
                dctKMDM[onesubj["code"].ToString().Trim()] = sCode;
                // The second space-separated part of fullName is used, so fullName must contain at
                // least one space. If it does not, the index throws and the subject stage returns
                // its data label.
                string[] acctNames = onesubj["fullName"].ToString().Split(' ');
                string acctName1 = acctNames[1];
                // These three expense subjects are stored under department names. The asset stage
                // picks an asset's expense account by looking up its department name here.
                if (acctName1 == "管理费用-折旧费")
                    dctACCTNAME["管理部"] = sCode;

                if (acctName1 == "销售费用-折旧费")
                    dctACCTNAME["销售部"] = sCode;
                if (acctName1 == "制造费用-折旧费")
                    dctACCTNAME["生产部"] = sCode;
                // The fixed-asset and accumulated-depreciation subjects are stored by name so that
                // every asset record can carry their padded codes.
                if (name == "固定资产" || name == "累计折旧")
                {
                    dctACCTNAME[name] = sCode;
                }
                // These three stock subjects always get the inventory category and a quantity flag
                // of True, which replaces any category the auxiliary code gave.
                if (name == "原材料" || name == "库存商品" || name == "周转材料")
                {
                    sAssembly = "存货";
                    sKMZCL_2 = "True";
                }
                if (sAssembly != "")
                    dctKMFZHS[sCode] = sAssembly;

                sCurrency = "RMB";
                // Columns follow the ACCTFIELD order. The category comes from GetMFByKMDM when
                // KJType is 3, which CreateExportXMLFile sets for one accounting standard, and
                // from GetKMLBByKMDM otherwise. A direction of "0" is written as D and anything
                // else as C. The unit column is left empty.
                Program.AppendXMLNode(xmldoc, acctRec, "ACCT", sCode + "\t" +
                    iLen.ToString() + "\t" + Program.TrimTabKey(name.ToString()) + "\t" + (this.KJType == 3 ? Program.GetMFByKMDM(sCode, onesubj["name"].ToString()) : Program.GetKMLBByKMDM(sCode, onesubj["name"].ToString(), isNewACCT)) + "\t" + 
                    (onesubj["direction"].ToString() == "0" ? "D" : "C") + "\t" + "\t" + 
                    sCurrency + "\t" + sKMZCL_2 + "\t" + sKMZCL_1 + "\t" + sAssembly + "\t");
            }

            // The ACCTRECORDS element is attached to the root only after all subjects are added,
            // then the file is saved.
            root.AppendChild(acctRec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes the deepest level count and the comma-separated width list, for example "3" and
        /// "4,2,3".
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
        /// Starts a new document that replaces any earlier xmldoc, writes the book header, and
        /// saves it under FilePath. Saving replaces any file of the same name, so every export
        /// starts from a fresh file.
        /// </summary>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            xmldoc = new XmlDocument();
            XmlDeclaration dec = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(dec);
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, root, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, root, "COMANYNAME", FileName);

            // STARTDATE is the first day of the start month in yyyyMMdd form: year "2023" and
            // month "04" give "20230401".
            Program.AppendXMLNode(xmldoc, root, "STARTDATE", oBaseInfo["beginYear"].ToString() + oBaseInfo["beginMonth"].ToString() + "01");
            int iYear = Convert.ToInt32(oBaseInfo["beginYear"].ToString());
            int iMonth = Convert.ToInt32(oBaseInfo["beginMonth"].ToString());
            // The month goes through an integer so the leading zero is dropped: "04" is written as
            // 4.
            Program.AppendXMLNode(xmldoc, root, "STARTPERIOD", iMonth.ToString());
            int iFYear = Convert.ToInt32(oBaseInfo["endYear"].ToString());
            Program.AppendXMLNode(xmldoc, root, "CURRYEAR", iFYear.ToString());
            int iFMonth = Convert.ToInt32(oBaseInfo["endMonth"].ToString());
            Program.AppendXMLNode(xmldoc, root, "CURRPERIOD", iFMonth.ToString());
            Program.AppendXMLNode(xmldoc, root, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, root, "SOFTNAME", "云算盘代帐");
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
            string sQYLX = "XQY.Normal";
            string sMFaccount = oBaseInfo["MFaccount"].ToString();
            // Only this one standard switches DBTYPE and sets KJType to 3. KJType is assigned only
            // here, so it keeps that value for later exports through the same instance.
            if (sMFaccount == "non_profit_accountsystem")
            {
                sQYLX = "MF.Normal";
                KJType = 3;
            }
            Program.AppendXMLNode(xmldoc, root, "DBTYPE", sQYLX);
            Program.AppendXMLNode(xmldoc, root, "PERIODCOUNT", "12");

            // Gregorian leap-year rule: 2024 and 2000 are leap years, 1900 is not. All twelve
            // periods use the start year.
            bool bIsLeap = ((iYear % 400 == 0) || ((iYear % 4 == 0) && (iYear % 100 != 0)));
            for (int i = 1; i <= 12; i++)
            {
                // Each PERIODn value is "month,first day,last day". April 2023 gives
                // "4,20230401,20230430". Months 1, 3, 5, 7, 8, 10 and 12 end on the 31st, and
                // February ends on the 28th or the 29th.
                if (i == 1 || i == 3 || i == 5 || i == 7 || i == 8 || i == 10 || i == 12)
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(), i.ToString() + "," + iYear.ToString() +
                        (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "31");
                else if (i == 2)
                    if (bIsLeap)
                        Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + iYear.ToString() +
                          "0201," + iYear.ToString() + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + iYear.ToString() +
                          "0201," + iYear.ToString() + "0228");
                else
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(), i.ToString() + "," + iYear.ToString() +
                        (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "30");

            }

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Looks up an assist item id in a map built by GetAssistItems and splits the stored
        /// "class\tcode\tname\tspec\tunit" text. It fills code, name, spec and unit and returns
        /// true. If the id is missing it returns false and leaves all four refs unchanged.
        /// </summary>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems,
          ref string sItemCode, ref string sItemName, ref string spec, ref string unit)
        {
            string sValue;

            if (dctItems.TryGetValue(sID, out sValue))
            {
                sValue = dctItems[sID];
                string[] lsValue = System.Text.RegularExpressions.Regex.Split(sValue, "\t",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                sItemCode = lsValue[1];
                sItemName = lsValue[2];
                spec = lsValue[3];
                unit = lsValue[4];
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Maps each item id to "class\tcode\tname\tspec\tunit". A missing field becomes empty text
        /// in the concatenation. A repeated id keeps the last row.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dct = new Dictionary<string, string>();

            for (int i = 0; i < jA.Count; i++)
            {
                JObject aItem = (JObject)jA[i];
                dct[aItem["id"].ToString()] = aItem["ItemClass"]
                    + "\t" + aItem["code"]
                    + "\t" + aItem["name"]
                    + "\t" + aItem["spec"]
                    + "\t" + aItem["unit"];
            }
            return dct;
        }

        /// <summary>
        /// Reads only the first two inner arrays. The first fills dctBALITEMS, keyed by item code.
        /// The second fills dctVOUCHERITEMS, keyed by item id plus position. Both store eight
        /// tab-separated fields: class, code, name, size, unit, number, money and DC at indexes 0
        /// to 7. Those indexes are what the voucher and balance stages read.
        /// </summary>
        private void GetVoucherItems(JArray jA)
        {
            for (int i = 0; i < jA.Count; i++)
            {
                if (i == 0)
                {
                    for (int j = 0; j < ((JArray)jA[i]).Count(); j++)
                    {
                        JObject aItem = (JObject)jA[i][j];
                        // Keyed by ItemCode, so a later row with the same code replaces an earlier
                        // one. AppendInitBalanceToXML takes its quantity from this map first.
                        dctBALITEMS[aItem["ItemCode"].ToString()] = aItem["ItemClass"]
                              + "\t" + aItem["ItemCode"]
                              + "\t" + aItem["ItemName"]
                              + "\t" + aItem["ItemSize"]
                              + "\t" + aItem["ItemUnit"]
                              + "\t" + aItem["ItemNumber"]
                              + "\t" + aItem["ItemMoney"]
                              + "\t" + aItem["ItemDC"];
                    }
                }
                else
                if (i == 1)
                {
                    for (int j = 0; j < ((JArray)jA[i]).Count(); j++)
                    {
                        JObject aItem = (JObject)jA[i][j];
                        // Adding the position keeps several items for one detail id apart. Id "88"
                        // at positions 0 and 3 gives "88*0" and "88*3", and Split('*')[0] gets
                        // "88" back.
                        string sKey = aItem["ItemId"].ToString() + '*' + j.ToString();
                        dctVOUCHERITEMS[sKey] = aItem["ItemClass"]
                             + "\t" + aItem["ItemCode"]
                             + "\t" + aItem["ItemName"]
                             + "\t" + aItem["ItemSize"]
                             + "\t" + aItem["ItemUnit"]
                             + "\t" + aItem["ItemNumber"]
                             + "\t" + aItem["ItemMoney"]
                             + "\t" + aItem["ItemDC"];
                    }
                }
            }
        }

        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,"
              + "制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,"
              + "分录号,核算项目类别,核算项目编码,核算项目名称");
            XmlElement voucherRecords = xmldoc.CreateElement("VOUCHERRECORDS");
            root.AppendChild(voucherRecords);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        private void AppendCurrencyToXML(string FileName, JArray ja)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
            XmlElement curRec = xmldoc.CreateElement("CURRECORDS");
            Program.AppendXMLNode(xmldoc, curRec, "CUR", "RMB\t人民币\t1\t*\t");
            Program.AppendXMLNode(xmldoc, curRec, "CUR", "USD\t美元\t0\t*\t");
            Program.AppendXMLNode(xmldoc, curRec, "CUR", "HKD\t港币\t0\t*\t");
            root.AppendChild(curRec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes VOUCHER records for one period's vouchers. A detail whose id has items in
        /// dctVOUCHERITEMS is expanded into one record per item by AppendVoucherInventoryToXML; any
        /// other detail gives one record. n is the line number within the voucher and starts at 1
        /// for each voucher.
        /// </summary>
        private void AppendVoucherToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            // Records are added to the VOUCHERRECORDS element that AppendVoucherHeaderToXML saved,
            // so that header must come first.
            XmlNode vouchRec = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject onesubj = (JObject)oAccounts[i];
                JArray saleDetails = (JArray)onesubj["voucherDetails"];
                int n = 1;
                // j is advanced inside the body on every path, once for each detail.
                for (int j = 0; j < saleDetails.Count; )
                {
                    string sAssembly = "";
                    string sAssemblyCode = "";
                    string sAssemblyName = "";
                    string sItemSpec = "";
                    string sItemUnit = "";
                    string exist = "";
                    int iPrior = 0;

                    JObject onesubj1 = (JObject)saleDetails[j];
                    JObject accountTitle = (JObject)onesubj1["accountTitle"];
                    JObject assistObj = (JObject)onesubj1["auxiliary"];

                    // Scans every stored item for each detail. The first one with a matching id
                    // triggers the inventory call, which writes all of that id's items itself, so
                    // the scan stops there.
                    foreach (KeyValuePair<string, string> kvp in dctVOUCHERITEMS)
                    {
                        if (kvp.Key.Split('*')[0] == onesubj1["id"].ToString())
                        {
                            iPrior = this.AppendVoucherInventoryToXML(FileName, onesubj, j, n - 1, vouchRec);
                            exist = "1";
                            n = iPrior + 1;
                            break;
                        }
                    }
                    if (exist == "1")
                    {
                        j++;
                        continue;
                    }
                    string sCode = accountTitle["code"].ToString().Trim();
                    string sCode1 = "";
                    // A code known from the subject stage is replaced by its padded form; an
                    // unknown code is written as it came.
                    if (dctKMDM.TryGetValue(sCode, out sCode1))
                        sCode = dctKMDM[sCode];

                    // Amounts arrive in hundredths and an empty value counts as 0, so "12345"
                    // becomes 123.45. The record amount is the credit when the credit is non-zero,
                    // and the debit otherwise.
                    decimal dcDecimalBorrowMoney = Convert.ToDecimal(onesubj1["borrowMoney"].ToString() == "" ? "0" : onesubj1["borrowMoney"]) / 100;
                    decimal dcDecimalLoanMoney = Convert.ToDecimal(onesubj1["loanMoney"].ToString() == "" ? "0" : onesubj1["loanMoney"]) / 100;
                    decimal dcVoucherAmount = Convert.ToDecimal(dcDecimalLoanMoney == 0 ? dcDecimalBorrowMoney : dcDecimalLoanMoney);
                    string sVHAbbr = onesubj["serialNumberPrefix"].ToString();
                    string sVHNo = onesubj["serialNumberSuffix"].ToString();
                    // Assist columns are filled only when the padded code has a category. On a
                    // miss, TryGetValue sets sAssembly to null, which is written as empty text.
                    if (dctKMFZHS.TryGetValue(sCode, out sAssembly))
                    {
                        if (assistObj != null)
                        {
                            // When auxiliaryValueList is present and not empty, its first entry's
                            // id is looked up in dctASSISTITEMS. If the lookup misses, code and
                            // name stay empty.
                            if (assistObj.Property("auxiliaryValueList") != null && assistObj["auxiliaryValueList"].ToString() != "")
                            {
                                string assistItemId = assistObj["auxiliaryValueList"][0]["id"].ToString().Trim();
                                GetAssisItemFromID(assistItemId, ref dctASSISTITEMS, ref sAssemblyCode, ref sAssemblyName, ref sItemSpec, ref sItemUnit);
                            }
                            else
                            {
                                // Otherwise the part of the auxiliary code after its first '-' is
                                // used. A code without '-' throws, and the period returns the
                                // voucher data label.
                                sAssemblyCode = assistObj["code"].ToString().Split('-')[1];
                                sAssemblyName = assistObj["name"].ToString();
                            }
                        }
                        else
                        {
                            // A subject that has a category but no auxiliary object gets the code
                            // "000" and a fixed placeholder name.
                            sAssemblyCode = "000";
                            sAssemblyName = "空";
                        }
                    }
                    if (iPrior == 0)
                    {
                        // The month column comes from the voucher's own date, not from the period
                        // the loop asked for.
                        DateTime date = Convert.ToDateTime(onesubj["voucherDate"]);
                        string dt = String.Format("{0:yyyy-MM-dd}", date);
                        int iMonth = date.Month;
                        string Currency = "RMB";
                        string ExchRate = "1";
                        decimal amount;
                        amount = 0;
                        decimal price;
                        price = 0;
                        // Quantity and price are optional; a missing or empty value is written as
                        // 0.
                        if (onesubj1.Property("amount") != null && onesubj1["amount"].ToString() != "")
                            amount = Convert.ToDecimal(onesubj1["amount"]);
                        if (onesubj1.Property("price") != null && onesubj1["price"].ToString() != "")
                            price = Convert.ToDecimal(onesubj1["price"]);
                        string vhZY = Program.TrimTabKey(onesubj1["summary"].ToString());
                        // A summary that is blank after removing tabs is replaced by a fixed
                        // placeholder, so the column is never empty.
                        if (vhZY.Trim().Length < 1)
                            vhZY = "空";
                        string invoiceNumber = "";
                        if (onesubj.Property("invoiceNumber") != null && onesubj.Property("invoiceNumber").ToString() != "")
                            invoiceNumber = onesubj["invoiceNumber"].ToString();
                        string creatorName = "";
                        string auditorName = "";
                        string modifierName = "";
                        if (onesubj.Property("creatorName") != null && onesubj.Property("creatorName").ToString() != "")
                            creatorName = onesubj["creatorName"].ToString();
                        if (onesubj.Property("auditorName") != null && onesubj.Property("auditorName").ToString() != "")
                            auditorName = onesubj["auditorName"].ToString();
                        if (onesubj.Property("modifierName") != null && onesubj.Property("modifierName").ToString() != "")
                            modifierName = onesubj["modifierName"].ToString();
                        // Columns follow VOUCHERFIELD: period, date, prefix, number, summary,
                        // code, currency, rate, amount, debit, credit, quantity, price, three user
                        // names, invoice number, "False", two empty columns, and the line number.
                        // After these come category, item code and item name, and then spec and
                        // unit.
                        Program.AppendXMLNode(xmldoc, vouchRec, "VOUCHER", iMonth.ToString() + "\t" + dt + "\t" + sVHAbbr + "\t" + sVHNo
                                              + "\t" + vhZY + "\t"
                          + sCode + "\t"
                          + Currency + "\t" + ExchRate + "\t" + dcVoucherAmount.ToString()
                          + "\t" + dcDecimalBorrowMoney.ToString() + "\t" + dcDecimalLoanMoney.ToString() + "\t" + amount.ToString() + "\t" + price.ToString()
                          + "\t" + creatorName + "\t" + auditorName + "\t" + modifierName + "\t"
                          + invoiceNumber + "\t" + "False" + "\t\t\t" + n.ToString() + "\t"
                          + sAssembly + "\t" + sAssemblyCode + "\t" + sAssemblyName + "\t" + sItemSpec + "\t" + sItemUnit + "\t");
                        // The line number goes up only when a record is actually written.
                        n++;
                        j++;
                    }
                    else
                    {
                        j++;
                    }
                }
            }
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes one VOUCHER record for each voucher item whose id matches detail j, and returns
        /// the last line number used. n is the line number before them and is increased before
        /// each write, so with n 2 the first record gets line number 3.
        /// </summary>
        private int AppendVoucherInventoryToXML(string FileName, JObject obj, int j, int n, XmlNode acctRec)
        {
            // Reads detail j of the voucher again, so it sees the same detail id that
            // AppendVoucherToXML matched.
            JArray entList = (JArray)obj["voucherDetails"];
            string sItemClass_1 = "";
            string sItemSpec_1 = "";
            string sItemUnit_1 = "";
            string sWHCode = "";
            string sWHName = "";
            JObject item = (JObject)entList[j];
            JObject itemObj = (JObject)item["accountTitle"];
            JObject assistObj = (JObject)item["auxiliary"];

            foreach (KeyValuePair<string, string> kvp in dctVOUCHERITEMS)
            {
                // Only items whose id part matches this detail are written. Each match adds one to
                // n first, so the first record gets the number after the one passed in.
                if (kvp.Key.Split('*')[0] != item["id"].ToString())
                {
                    continue;
                }
                n++;
                string[] arrValue;
                arrValue = kvp.Value.ToString().Split('\t');

                string sCode = itemObj["code"].ToString().Trim();
                string sCode1 = "";
                if (dctKMDM.TryGetValue(sCode, out sCode1))
                    sCode = dctKMDM[sCode];

                // Index 7 holds the direction and index 6 the money in hundredths. Money "5000"
                // with DC "0" gives a debit of 50, a credit of 0 and an amount of 50; any other DC
                // makes it a 50 credit.
                decimal dcDecimalBorrowMoney = Convert.ToDecimal(arrValue[7].ToString() == "0" ? arrValue[6].ToString() : "0") / 100;
                decimal dcDecimalLoanMoney = Convert.ToDecimal(arrValue[7].ToString() == "0" ? "0" : arrValue[6].ToString()) / 100;
                decimal dcVoucherAmount = Convert.ToDecimal(dcDecimalLoanMoney == 0 ? dcDecimalBorrowMoney : dcDecimalLoanMoney);
                dcVoucherAmount = Math.Round(dcVoucherAmount, 2);

                string sVHAbbr = obj["serialNumberPrefix"].ToString();
                string sVHNo = obj["serialNumberSuffix"].ToString();
                sItemClass_1 = arrValue[0];
                sItemSpec_1 = arrValue[3];
                sItemUnit_1 = arrValue[4];
                // The item's code and name fill the assist code and name columns, and an empty one
                // is written as a fixed placeholder.
                sWHCode = arrValue[1];
                sWHName = arrValue[2];
                if (sWHName == "")
                {
                    sWHName = "无";
                }
                if (sWHCode == "")
                {
                    sWHCode = "无";
                }

                DateTime date = Convert.ToDateTime(obj["voucherDate"]);
                string dt = String.Format("{0:yyyy-MM-dd}", date);
                int iMonth = date.Month;
                string Currency = "RMB";
                string ExchRate = "1";
                decimal amount = 0;
                if (arrValue[5].ToString() != "")
                    amount = Math.Round(Convert.ToDecimal(arrValue[5].ToString()), 2);
                decimal price = 0;
                // Unit price is the amount divided by the quantity, rounded to two places, and is
                // computed only when the quantity text is neither empty nor "0". An amount of 50
                // with quantity 4 gives 12.5.
                if ((arrValue[5].ToString() != "") && (arrValue[5].ToString() != "0"))
                    price = Math.Round(Convert.ToDecimal(dcVoucherAmount / amount), 2);
                string vhZY = Program.TrimTabKey(item["summary"].ToString());
                if (vhZY.Trim().Length < 1)
                    vhZY = "空";
                string invoiceNumber = "";
                if (obj.Property("invoiceNumber") != null && obj.Property("invoiceNumber").ToString() != "")
                    invoiceNumber = obj["invoiceNumber"].ToString();
                string creatorName = "";
                string auditorName = "";
                string modifierName = "";

                if (obj.Property("creatorName") != null && obj.Property("creatorName").ToString() != "")
                    creatorName = obj["creatorName"].ToString();
                if (obj.Property("auditorName") != null && obj.Property("auditorName").ToString() != "")
                    auditorName = obj["auditorName"].ToString();
                if (obj.Property("modifierName") != null && obj.Property("modifierName").ToString() != "")
                    modifierName = obj["modifierName"].ToString();

                // Same column order as the plain voucher records, but the category, code, name,
                // spec and unit come from the stored item, not from dctKMFZHS.
                Program.AppendXMLNode(xmldoc, acctRec, "VOUCHER", iMonth.ToString() + "\t" + dt + "\t" + sVHAbbr + "\t" + sVHNo
                                      + "\t" + vhZY + "\t"
                  + sCode + "\t"
                  + Currency + "\t" + ExchRate + "\t" + dcVoucherAmount.ToString()
                  + "\t" + dcDecimalBorrowMoney.ToString() + "\t" + dcDecimalLoanMoney.ToString() + "\t" + amount.ToString() + "\t" + price.ToString()
                  + "\t" + creatorName + "\t" + auditorName + "\t" + modifierName + "\t"
                  + invoiceNumber + "\t" + "False" + "\t\t\t" + n.ToString() + "\t"
                  + sItemClass_1 + "\t" + sWHCode + "\t" + sWHName + "\t" + sItemSpec_1 + "\t" + sItemUnit_1 + "\t");
            }
            return n;
        }

        private int AppendVoucherInventoryToXML2(string FileName, JObject obj, int n, XmlNode acctRec, string sItemClass)
        {
            JArray entList = (JArray)obj["voucherDetails"];
            string sWHCode = "";
            string sWHName = "";
            JObject item = (JObject)entList[n];
            JObject itemObj = (JObject)item["accountTitle"];
            JObject assistObj = (JObject)item["auxiliary"];

            foreach (KeyValuePair<string, string> kvp in dctVOUCHERITEMS)
            {
                if (kvp.Key.Split('*')[0] != assistObj["auxiliaryValueList"][0]["id"].ToString().Trim())
                {
                    continue;
                }
                n++;
                string[] arrValue;
                arrValue = kvp.Value.ToString().Split('\t');
                string sCode = itemObj["code"].ToString().Trim();
                string sCode1 = "";
                if (dctKMDM.TryGetValue(sCode, out sCode1))
                    sCode = dctKMDM[sCode];

                decimal dcDecimalBorrowMoney = Convert.ToDecimal(arrValue[7].ToString() == "0" ? arrValue[6].ToString() : "0") / 100;
                decimal dcDecimalLoanMoney = Convert.ToDecimal(arrValue[7].ToString() == "0" ? "0" : arrValue[6].ToString()) / 100;
                decimal dcVoucherAmount = Convert.ToDecimal(dcDecimalLoanMoney == 0 ? dcDecimalBorrowMoney : dcDecimalLoanMoney);
                dcVoucherAmount = Math.Round(dcVoucherAmount, 2);

                string sVHAbbr = obj["serialNumberPrefix"].ToString();
                string sVHNo = obj["serialNumberSuffix"].ToString();
                sWHCode = arrValue[1];
                sWHName = arrValue[2];
                if (sWHCode == "")
                {
                    sWHCode = "无";
                }
                if (sWHName == "")
                {
                    sWHName = "无";
                }
                string sItemSpec_1 = arrValue[3];
                string sItemUnit_1 = arrValue[4];

                DateTime date = Convert.ToDateTime(obj["voucherDate"]);
                string dt = String.Format("{0:yyyy-MM-dd}", date);
                int iMonth = date.Month;
                string Currency = "RMB";
                string ExchRate = "1";
                decimal amount = 0;
                if (arrValue[5].ToString() != "")
                    amount = Math.Round(Convert.ToDecimal(arrValue[5].ToString()), 2);
                decimal price = 0;
                if ((arrValue[5].ToString() != "") && (arrValue[5].ToString() != "0"))
                    price = Math.Round(Convert.ToDecimal(dcVoucherAmount / amount), 2);
                string vhZY = Program.TrimTabKey(item["summary"].ToString());
                if (vhZY.Trim().Length < 1)
                    vhZY = "空";
                string invoiceNumber = "";
                if (obj.Property("invoiceNumber") != null && obj.Property("invoiceNumber").ToString() != "")
                    invoiceNumber = obj["invoiceNumber"].ToString();
                string creatorName = "";
                string auditorName = "";
                string modifierName = "";
                if (obj.Property("creatorName") != null && obj.Property("creatorName").ToString() != "")
                    creatorName = obj["creatorName"].ToString();
                if (obj.Property("auditorName") != null && obj.Property("auditorName").ToString() != "")
                    auditorName = obj["auditorName"].ToString();
                if (obj.Property("modifierName") != null && obj.Property("modifierName").ToString() != "")
                    modifierName = obj["modifierName"].ToString();

                Program.AppendXMLNode(xmldoc, acctRec, "VOUCHER", iMonth.ToString() + "\t" + dt + "\t" + sVHAbbr + "\t" + sVHNo
                                      + "\t" + vhZY + "\t"
                  + sCode + "\t"
                  + Currency + "\t" + ExchRate + "\t" + dcVoucherAmount.ToString()
                  + "\t" + dcDecimalBorrowMoney.ToString() + "\t" + dcDecimalLoanMoney.ToString() + "\t" + amount.ToString() + "\t" + price.ToString()
                  + "\t" + creatorName + "\t" + auditorName + "\t" + modifierName + "\t"
                  + invoiceNumber + "\t" + "False" + "\t\t\t" + n.ToString() + "\t"
                  + sItemClass + "\t" + sWHCode + "\t" + sWHName + "\t" + sItemSpec_1 + "\t" + sItemUnit_1 + "\t");
            }
            return n;
        }

        /// <summary>
        /// Writes two BAL records for each opening-balance row, all dated at the start year and
        /// month. The first carries the row's currency and the second "*". Rows whose code is empty
        /// after mapping are skipped.
        /// </summary>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "BALFIELD",
              "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,"
              + "原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,"
              + "原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称");
            // The yyyymm start period is split apart, so 202304 gives year 2023 and month 4.
            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            XmlElement balRec = xmldoc.CreateElement("BALRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject onesubj = (JObject)oAccounts[i];

                string sSubject = onesubj["BalanceCode"].ToString();
                string sCurrency = onesubj["BalanceCurrency"].ToString();
                // Each of the eighteen amount and quantity fields reads an empty value as 0.
                decimal dcDebitOrg = onesubj["BalanceDeCurrFor"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceDeCurrFor"]);
                decimal dcDebit = onesubj["BalanceDeCurr"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceDeCurr"]);
                decimal dcDebitQty = onesubj["BalanceDeCurrNum"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceDeCurrNum"]);
                decimal dcCreditOrg = onesubj["BalanceCrCurrFor"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceCrCurrFor"]);
                decimal dcCredit = onesubj["BalanceCrCurr"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceCrCurr"]);
                decimal dcCreditQty = onesubj["BalanceCrCurrNum"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceCrCurrNum"]);
                decimal dcEndDebitOrg = onesubj["BalanceDeEndFor"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceDeEndFor"]);
                decimal dcEndDebit = onesubj["BalanceDeEnd"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceDeEnd"]);
                decimal dcEndDebitQty = onesubj["BalanceDeEndNum"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceDeEndNum"]);
                decimal dcEndCreditOrg = onesubj["BalanceCrEndFor"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceCrEndFor"]);
                decimal dcEndCredit = onesubj["BalanceCrEnd"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceCrEnd"]);
                decimal dcEndCreditQty = onesubj["BalanceCrEndNum"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceCrEndNum"]);
                decimal dcBeginDebitOrg = onesubj["BalanceDeBeginFor"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceDeBeginFor"]);
                decimal dcBeginDebit = onesubj["BalanceDeBegin"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceDeBegin"]);
                decimal dcBeginDebitQty = onesubj["BalanceDeBeginNum"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceDeBeginNum"]);
                decimal dcBeginCreditOrg = onesubj["BalanceCrBeginFor"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceCrBeginFor"]);
                decimal dcBeginCredit = onesubj["BalanceCrBegin"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceCrBegin"]);
                decimal dcBeginCreditQty = onesubj["BalanceCrBeginNum"].ToString() == "" ? 0 : Convert.ToDecimal(onesubj["BalanceCrBeginNum"]);
                string sj_item_class = onesubj["BalanceItemClass"].ToString();
                string sj_item_id = onesubj["BalanceBackInfo"].ToString();
                string sAssembly = "";
                string aa = "";
                string bb = "";
                string cc = "";
                string dd = "";
                string sSubject1 = "";
                // The raw code is swapped for its padded form when the subject stage saw it. An
                // empty code then skips the row.
                if (dctKMDM.TryGetValue(sSubject, out sSubject1))
                    sSubject = dctKMDM[sSubject];
                if (sSubject == "" || sSubject == null)
                {
                    continue;
                }

                // A currency of "False" or empty text is written as RMB.
                if (sCurrency == "False")
                    sCurrency = "RMB";
                if (sCurrency == "")
                    sCurrency = "RMB";
                // For a subject with a category, quantities are filled only when the row has both
                // an item class and an item id. With either one missing, the category is cleared
                // and no item columns are written.
                if (dctKMFZHS.TryGetValue(sSubject, out sAssembly))
                {

                    if (sj_item_class != "" && sj_item_id != "")
                    {
                        bb = sj_item_id;
                        aa = sj_item_class;
                        foreach (string s in dctVOUCHERITEMS.Values)
                        {
                            string[] arrValue = System.Text.RegularExpressions.Regex.Split(s, "\t",
                                  System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            // The row's item id is matched against the code field at index 1 of
                            // the voucher items. The search stops at the first match, and a row
                            // with no match keeps its quantities as received.
                            if (arrValue[1] == bb)
                            {
                                decimal num;
                                num = 0;
                                if (dctBALITEMS.ContainsKey(bb))
                                {
                                    string[] arrValue1 = System.Text.RegularExpressions.Regex.Split(dctBALITEMS[bb], "\t",
                                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                    // The quantity comes from dctBALITEMS when it holds the code,
                                    // and from the matched voucher item otherwise. Either way,
                                    // text that is not a number throws, and the whole balance
                                    // stage returns its data label.
                                    num = decimal.Parse(arrValue1[5]);
                                }
                                else
                                {
                                    num = decimal.Parse(arrValue[5]);
                                }
                                // dd takes the spec and cc the unit of the matched item. aa and bb
                                // keep the row's own class and id.
                                dd = arrValue[3];
                                cc = arrValue[4];
                                // Every amount pair that is non-zero gets the absolute quantity. A
                                // debit row of 100 with quantity -3 gets 3 in its debit quantity
                                // column.
                                if (dcDebitOrg != 0 || dcDebit != 0)
                                {
                                    dcDebitQty = Math.Abs(num);
                                }
                                if (dcCreditOrg != 0 || dcCredit != 0)
                                {
                                    dcCreditQty = Math.Abs(num);
                                }
                                if (dcEndDebitOrg != 0 || dcEndDebit != 0)
                                {
                                    dcEndDebitQty = Math.Abs(num);
                                }
                                if (dcEndCreditOrg != 0 || dcEndCredit != 0)
                                {
                                    dcEndCreditQty = Math.Abs(num);
                                }
                                if (dcBeginDebitOrg != 0 || dcBeginDebit != 0)
                                {
                                    dcBeginDebitQty = Math.Abs(num);
                                }
                                if (dcBeginCreditOrg != 0 || dcBeginCredit != 0)
                                {
                                    dcBeginCreditQty = Math.Abs(num);
                                }
                                break;
                            }
                        }
                    }

                    else
                    {
                        sAssembly = "";
                    }
                }
                // Opening credit amounts are written negated, so 500 becomes -500, while the
                // quantities keep their sign. The line ends with category, item id, class, spec
                // and unit.
                Program.AppendXMLNode(xmldoc, balRec, "BAL", iYear.ToString() + "\t" + iMonth.ToString()
                    + "\t" + sSubject + "\t" + sCurrency
                    + "\t" + dcDebitOrg.ToString() + "\t" + dcDebit.ToString() + "\t" + dcDebitQty.ToString()
                    + "\t" + dcCreditOrg.ToString() + "\t" + dcCredit.ToString() + "\t" + dcCreditQty.ToString()
                    + "\t" + dcEndDebitOrg.ToString() + "\t" + dcEndDebit.ToString() + "\t" + dcEndDebitQty.ToString()
                    + "\t" + dcEndCreditOrg.ToString() + "\t" + dcEndCredit.ToString() + "\t" + dcEndCreditQty.ToString()
                    + "\t" + dcBeginDebitOrg.ToString() + "\t" + dcBeginDebit.ToString() + "\t" + dcBeginDebitQty.ToString()
                    + "\t" + (dcBeginCreditOrg * -1).ToString() + "\t" + (dcBeginCredit * -1).ToString() + "\t" + dcBeginCreditQty.ToString()
                    + "\t" + sAssembly + "\t" + bb + "\t" + aa + "\t" + dd + "\t" + cc + "\t");
                // The copy is the same except that its currency column is "*".
                Program.AppendXMLNode(xmldoc, balRec, "BAL", iYear.ToString() + "\t" + iMonth.ToString()
                  + "\t" + sSubject + "\t" + "*"
                  + "\t" + dcDebitOrg.ToString() + "\t" + dcDebit.ToString() + "\t" + dcDebitQty.ToString()
                  + "\t" + dcCreditOrg.ToString() + "\t" + dcCredit.ToString() + "\t" + dcCreditQty.ToString()
                  + "\t" + dcEndDebitOrg.ToString() + "\t" + dcEndDebit.ToString() + "\t" + dcEndDebitQty.ToString()
                  + "\t" + dcEndCreditOrg.ToString() + "\t" + dcEndCredit.ToString() + "\t" + dcEndCreditQty.ToString()
                  + "\t" + dcBeginDebitOrg.ToString() + "\t" + dcBeginDebit.ToString() + "\t" + dcBeginDebitQty.ToString()
                  + "\t" + (dcBeginCreditOrg * -1).ToString() + "\t" + (dcBeginCredit * -1).ToString() + "\t" + dcBeginCreditQty.ToString()
                  + "\t" + sAssembly + "\t" + bb + "\t" + aa + "\t" + dd + "\t" + cc + "\t");
            }
            root.AppendChild(balRec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes a FIXEDASSETS record for each asset and collects one group entry per category
        /// code, which becomes the FIXEDASSETSGROUP records. The group entry for a code holds the
        /// last asset seen with it. A category name not listed in the switch gets an empty code, so
        /// all such assets share one group entry.
        /// </summary>
        private void AppendFixedAssetTypesToXML(string FileName, JArray array, JArray fixValue, int StartPeriod, int CurrentPeriod)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement fixedAssetsRec = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            Dictionary<string, Dictionary<string, string>> dctTypeInfo = new Dictionary<string, Dictionary<string, string>>();

            foreach (JToken t in array)
            {
                JObject item = (JObject)t;
                Dictionary<string, string> dctInfo = new Dictionary<string, string>();
                string sType = item["categoryName"].ToString();
                string sType1 = "";

                // The residual rate is a fraction. It is written as a fraction in the asset record
                // and multiplied by 100 for the group record, so 0.05 becomes "5".
                double dResidualRate = Convert.ToDouble(item["residualValueRate"].ToString());
                string sResidualRate = dResidualRate.ToString();
                    switch (sType)
                {
                    case "房屋、建筑物":
                        sType1 = "1";
                        break;
                    case "飞机、火车、轮船、机器、机械和其他生产设备":
                        sType1 = "2";
                        break;
                    case "与生产经营活动有关的器具、工具、家具等":
                        sType1 = "3";
                        break;
                    case "飞机、火车、轮船以外的运输工具":
                        sType1 = "4";
                        break;
                    case "电子设备":
                        sType1 = "5";
                        break;
                    case "其他固定资产":
                        sType1 = "6";
                        break;
                }
                string sNO = item["serialNumber"].ToString();
                string sName = Program.TrimTabKey(item["name"].ToString());
                string sDept = Program.TrimTabKey(item["departmentName"].ToString());
                DateTime date = Convert.ToDateTime(item["accountDate"]);
                int iYear = Convert.ToInt32(date.Year);
                int iMonth = Convert.ToInt32(date.Month);
                string sDate = String.Format("{0:yyyy-MM-dd}", date);
                string method = item["depreciationMethodName"].ToString();
                // An asset dated before the start period is given the first day of the start
                // month: with 202304 it is written as "2023-04-01".
                if (((iYear * 100) + iMonth) < StartPeriod)
                    sDate = StartPeriod.ToString().Substring(0, 4) + "-" + StartPeriod.ToString().Substring(4) + "-01";
                string sStatus = item["status"].ToString();
                // depreciationPeriod must be an integer string, because int.Parse throws on
                // anything else and the asset stage then returns its data label.
                double dPeriods = int.Parse(item["depreciationPeriod"].ToString());
                // All three accounts default to "1601". They are replaced when AppendAccountToXML
                // found the matching subject. The expense account is looked up by the asset's
                // department name.
                string sAssetAcct = "1601";
                string sDeprAcct = "1601";
                string sExpenseAcct = "1601";
                if (dctACCTNAME.ContainsKey("固定资产"))
                    sAssetAcct = dctACCTNAME["固定资产"];
                if (dctACCTNAME.ContainsKey("累计折旧"))
                    sDeprAcct = dctACCTNAME["累计折旧"];
                if (dctACCTNAME.ContainsKey(sDept))
                    sExpenseAcct = dctACCTNAME[sDept];
                // The original value arrives in hundredths: "1200000" becomes 12000.
                decimal dcOverall = Convert.ToDecimal(item["originalValue"].ToString()) / 100;

                decimal dcBeginDepr = 0;
                // Opening depreciation comes from the first depreciation row whose asset_id equals
                // the asset's id, in hundredths. If no row matches, it is 0.
                foreach (JToken b in fixValue)
                {
                    JObject item1 = (JObject)b;
                    if (item["id"].ToString() == item1["asset_id"].ToString())
                    {
                        dcBeginDepr = Convert.ToDecimal(item1["zj_month_begin"]) / 100;
                        break;
                    }
                }
                string sDeprMonths = "0";
                // Months from the asset date to the current period, using the asset's own date
                // even when the start-period date was written: (current year − year − 1) × 12 +
                // (12 − month) + current month. For an asset from 202103 with current period
                // 202304, that is 12 + 9 + 4 = 25.
                int iYearsMonths = (Convert.ToInt32(CurrentPeriod.ToString().Substring(0, 4)) - iYear - 1) * 12;
                int iFirstYearMonths = 12 - iMonth;
                int iCurrMonths = Convert.ToInt32(CurrentPeriod.ToString().Substring(4));
                sDeprMonths = (iYearsMonths + iFirstYearMonths + iCurrMonths).ToString();

                double dOverall = Convert.ToDouble(dcOverall);
                // Monthly depreciation is the original value divided by the periods, times one
                // minus the residual rate, rounded to two places. For 12000 over 60 periods at
                // 0.05, that is 200 × 0.95 = 190.
                decimal dcMonthDepr = Convert.ToDecimal(Math.Round(((dOverall / dPeriods) * (1 - dResidualRate)), 2));
                Program.AppendXMLNode(xmldoc, fixedAssetsRec, "FIXEDASSETS", sNO + "\t" + sName + "\t" + sType + "\t"
                  + sDept + "\t" + sDate + "\t" + "\t" + sStatus + "\t" + method + "\t" + dPeriods.ToString() + "\t" + sResidualRate + "\t" + sAssetAcct + "\t" + sDeprAcct + "\t" + sExpenseAcct + "\t"
                  + dcOverall.ToString() + "\t" + sDeprMonths + "\t" + dcBeginDepr.ToString() + "\t" + dcMonthDepr.ToString() + "\t");

                dctInfo["assetsType"] = sType1; //序号order
                dctInfo["typeName"] = sType; //资产类别
                dctInfo["remainType"] = method; //适用方法
                dctInfo["remainRate"] = (dResidualRate * 100).ToString(); ;///残值比例
                // Keyed by category code, so later assets of the same category overwrite earlier
                // ones, and each code yields one group record.
                dctTypeInfo[sType1] = dctInfo;
            }

            // The asset records are saved first. The group header and records are then added to
            // the same in-memory document and saved again.
            root.AppendChild(fixedAssetsRec);
            xmldoc.Save(FilePath + FileName + ".xml");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSGROUP", Program.FIXEDASSETSGROUP);
            XmlElement fixedAssetsRec1 = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            foreach (string type in dctTypeInfo.Keys)
            {
                // Each group record holds category code, category name, depreciation method and
                // the residual rate as a percentage.
                Program.AppendXMLNode(xmldoc, fixedAssetsRec1, "FIXEDASSETSGROUP",
                  dctTypeInfo[type]["assetsType"].ToString() + "\t" + dctTypeInfo[type]["typeName"].ToString()
                + "\t" + dctTypeInfo[type]["remainType"].ToString() + "\t" + dctTypeInfo[type]["remainRate"].ToString());

            }
            root.AppendChild(fixedAssetsRec1);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Shared by every Append method. Each one reloads it from the file before changing it, and
        /// CreateExportXMLFile replaces it at the start of each export.
        /// </summary>
        private XmlDocument xmldoc;
        private XmlElement xmlelem;
        /// <summary>
        /// Item-code to item-fields map from the first quantity array. It is rebuilt in
        /// ExportOneAcct and read by the balance stage.
        /// </summary>
        private Dictionary<string, string> dctBALITEMS = new Dictionary<string, string>();
        private Dictionary<string, string> dctVOUCHERCHITEMS = new Dictionary<string, string>();
        /// <summary>
        /// Subject name or department name to padded subject code. AppendAccountToXML fills it and
        /// AppendFixedAssetTypesToXML reads it.
        /// </summary>
        private Dictionary<string, string> dctACCTNAME;
        /// <summary>
        /// Running code width for each level, from GetMaxLevelLen, plus a level 0 of width 0 added
        /// before padding.
        /// </summary>
        private Dictionary<int, int> dctLevel = new Dictionary<int, int>();
        /// <summary>
        /// Dash-less subject code to level. It is not cleared between exports, so it grows across
        /// books on the same instance.
        /// </summary>
        private Dictionary<string, int> codeLevel = new Dictionary<string, int>();
        /// <summary>
        /// Padded subject code to assist category. Voucher and balance records get category columns
        /// only for codes in this map.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS;
        /// <summary>
        /// Trimmed dashed subject code to padded code, used to rewrite the codes in vouchers and
        /// balances.
        /// </summary>
        private Dictionary<string, string> dctKMDM = new Dictionary<string, string>();
        /// <summary>
        /// Assist item id to its tab-separated fields, read by GetAssisItemFromID when a voucher
        /// line names an auxiliary value.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS;
        /// <summary>
        /// "id*position" to the eight item fields. It decides which voucher details are expanded
        /// into several records and supplies the balance quantities.
        /// </summary>
        private Dictionary<string, string> dctVOUCHERITEMS;
        /// <summary>
        /// Set by Login and sent as the username on every export request.
        /// </summary>
        private string curUsername;
        private string curPassword;
        /// <summary>
        /// The per-user output folder, ending in a backslash, which every XML read and write goes
        /// through.
        /// </summary>
        private string FilePath;
        /// <summary>
        /// Sent as the etype value on the login request and on every export request.
        /// </summary>
        private int iType = 104;
        /// <summary>
        /// Picks how account categories are worked out in AppendAccountToXML; CreateExportXMLFile
        /// sets it to 3 for one accounting standard.
        /// </summary>
        private int KJType = 1;
    }
}
