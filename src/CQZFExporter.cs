/*
 * Exports one account set from a remote web service into a tab-delimited XML file under a folder
 * named after the logged-in user. DisplayVerifyPic fetches a captcha image and stores its id in
 * Program.VerifyId, which Login sends with the credentials before filling a ListView with the
 * account sets the service returns and fixing FilePath. ExportOneAcct then fetches the set's
 * header, subjects, vouchers for each period, opening balances and fixed-asset cards in that
 * order, handing each JSON array to an Append method that reloads the XML file, adds nodes and
 * saves it. The shared xmldoc and the code dictionaries built while the subjects are written are
 * read again by the voucher, balance and asset writers, so these steps depend on running in this
 * sequence.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObvaLor
{
    /// <summary>
    /// Holds per-login state: the credentials and folder set by Login, the XML document being
    /// built, and the code maps filled while one account set is exported.
    /// </summary>
    public class CQZFExporter : IAcctExporter
    {
        /// <summary>
        /// Sent as the etype query value on every request this class builds.
        /// </summary>
        public static int iType = 32;
        /// <summary>
        /// Set by Login; curUsername also goes into every export request and into the output folder
        /// path.
        /// </summary>
        string curUsername, curPassword;
        /// <summary>
        /// Set by Login to the configured export root plus the user name and a trailing backslash;
        /// every XML path is this folder plus the account name plus ".xml".
        /// </summary>
        string FilePath;
        /// <summary>
        /// Created fresh by CreateExportXMLFile and reloaded from disk at the start of each Append
        /// method, so the file on disk is the state passed between steps.
        /// </summary>
        XmlDocument xmldoc;
        /// <summary>
        /// Reused by AppendAccountToXML as the ACCTRECORDS element; other methods declare a local
        /// of the same name instead.
        /// </summary>
        XmlElement xmlelem;
        Dictionary<string, string> dctACCTNAME; //将科目名+科目级别作为key,科目代码为value
        /// <summary>
        /// Maps a dot-free source subject code to its rebuilt code, whose segments are left-padded
        /// with 'a' to the widest width seen at their level; read by the voucher, balance and asset
        /// writers.
        /// </summary>
        Dictionary<string, string> dctACCTCODE; //完整科目代码
        /// <summary>
        /// Used as a set of known dot-free subject codes (key and value are the same); a voucher
        /// code missing here causes new subject rows to be created.
        /// </summary>
        Dictionary<string, string> dctKMFZHS; //科目是否存在
        Dictionary<string, string> dctASSISTITEMS; //辅助项
        Dictionary<string, string> dctASSISTITEMSV; //辅助项
        /// <summary>
        /// Maps a subject code to a code one level deeper that starts with it; the voucher writer
        /// follows these links so postings land on a deeper subject.
        /// </summary>
        Dictionary<string, string> dctFillAcct; //vo 补齐科目
        /// <summary>
        /// Maps a subject level to the widest segment seen at that level; key 0 holds 0, so Count
        /// is the deepest level plus one.
        /// </summary>
        Dictionary<int, int> dctLevel; //科目级别
        /// <summary>
        /// Maps a rebuilt subject code to its currency when that currency is not RMB; the balance
        /// writer uses it to override a row's currency.
        /// </summary>
        Dictionary<string, string> dctCURS; //科目币别

        /// <summary>
        /// 显示验证码图片
        /// </summary>
        /// <param name="pbVerify"></param>
        /// <returns></returns>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            // The captcha request carries only etype; its response is the JSON object read below.
            string sRequestUrl, responseString;
            sRequestUrl = Program.IP + "/getverifypic?etype=" + iType;
            responseString = CommonUtils.CommonLogin(sRequestUrl);
            JObject jsondata = (JObject)JsonConvert.DeserializeObject(responseString);
            // The image text sits three levels deep under "data", and the captcha id is kept in
            // Program.VerifyId for Login to send back with the verify code.
            string image = jsondata["data"]["data"]["data"].ToString();
            Program.VerifyId= jsondata["data"]["data"]["captchaId"].ToString();
            if (image != "")
            {
                // Each listed data-URI prefix is removed so only the base64 payload remains; a
                // prefix not in this list would make FromBase64String throw a FormatException.
                image = image.Replace("data:image/png;base64,", "").Replace("data:image/jgp;base64,", "").Replace("data:image/jpg;base64,", "").Replace("data:image/jpeg;base64,", "");
                byte[] arr = Convert.FromBase64String(image);
                // The stream is left open for the image; an image created by Image.FromStream
                // needs its stream for as long as the image is used.
                MemoryStream ms = new MemoryStream(arr);
                pbVerify.Image = Bitmap.FromStream(ms);
                return true;
            }
            // An empty image string leaves the picture box unchanged and reports false.
            return false;
        }
        /// <summary>
        /// 账套列表登录
        /// </summary>
        /// <returns></returns>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            // Stored before the request so FilePath below and later export URLs use this user
            // name.
            curUsername = username;
            curPassword = password;
            string sRequestUrl, responseString;
            // The user name and password are URL-encoded, so characters such as & or # in them
            // keep the query intact.
            sRequestUrl = Program.IP + "/login?loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&captchaId=" + Program.VerifyId + "&verifycode=" + verifycode + "&etype=" + iType;
            // A transport failure shows the exception message and returns "LoginZWY" without
            // touching the list.
            try
            {
                 responseString = CommonUtils.CommonLogin(sRequestUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show("" + ex.Message);
                return "LoginZWY";
            }
            // The service reports failures as plain bodies rather than JSON; each known body maps
            // to its own return code, and anything else is parsed as a JSON array.
            if (responseString == "555")
            {
                MessageBox.Show("企账房账号密码不正确");
                return "LoginFail";
            }
            if (responseString == "666")
            {
                MessageBox.Show("企账房验证码不正确");
                return "LoginYZMFail";
            }
            if (responseString == "该账号不存在")
            {
                MessageBox.Show("该版本账号不存在换个版本试试");
                return "LoginFailNull";
            }
            // A body that is neither a known failure string nor a JSON array throws here, since no
            // handler surrounds the parse.
            JArray jdata = JArray.Parse(responseString);
            // The list is cleared first, so a failed parse below leaves it empty; BeginUpdate and
            // EndUpdate suppress repainting while rows are added.
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            for (int i = 0; i < jdata.Count; i++)
            {
                JObject job = (JObject)jdata[i];
                // Item text is the book id; sub-items follow as row number, account name, user id
                // and then "start\tend".
                var item = new ListViewItem() { Text = job["FDBBookId"].ToString() };
                string sAcctName = job["FDBName"].ToString().Replace('\n', ' ');
                string sAcctStart = job["FDBStartData"].ToString();
                string sAcctEnd = job["FDBCurrentData"].ToString();
                string sAcctStatus = job["FDBStartState"].ToString();
                string sUserId = job["FDBUserId"].ToString();
                // The row number is the position in the response, counting skipped entries too, so
                // shown numbers can have gaps.
                item.SubItems.Add((i + 1).ToString());
                item.SubItems.Add(sAcctName);
                item.SubItems.Add(sUserId);
                // Any account whose start state is non-empty is skipped and never added to the
                // list.
                if (sAcctStatus != "")
                {
                    continue;
                }
                // A missing start defaults to "199701" and a missing end reuses the start, so the
                // last sub-item always holds two yyyyMM values.
                if (sAcctStart == "") sAcctStart = "199701";
                if (sAcctEnd == "") sAcctEnd = sAcctStart;
                item.SubItems.Add(sAcctStart + "\t" + sAcctEnd);
                lvAcct.Items.Add(item);
            }
            lvAcct.EndUpdate();
            // Export files for this login go into a sub-folder named after the user.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            // An empty string signals success; every failure path above returns a non-empty code.
            return "";
        }
        /// <summary>
        /// 导出一个账号至XML
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="bookId"></param>
        /// <param name="AcctName"></param>
        /// <param name="extInfo"></param>
        /// <returns></returns>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            // Every return other than "True" names the stage that failed: the prefix names the
            // data set and the suffix "url" or "data" says whether fetching or parsing failed.
            string responseString = "";
            string[] extarr = extInfo.Split('\t');
            string q_s_month = "";
            string q_s_year = "";
            string q_e_month = "";
            string q_e_year = "";

            // Set from Program.IsHisData: "是" selects history mode and any other value leaves it
            // false.
            bool isHistoryData = false;

            #region 获取账套基本信息
            // Requests the account set's header; the book id and user name are placed in the query
            // unencoded.
            string sRequestUrl = Program.IP + "/getacct?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            // One WebClient serves every request of this export; each fetch assigns a new response
            // stream and reader to the same two locals.
            System.Net.WebClient client = new System.Net.WebClient() { BaseAddress = sRequestUrl, Encoding = System.Text.Encoding.UTF8 };
            client.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream myResponseStream = null;
            StreamReader myStreamReader = null;
            try
            {
                myResponseStream = client.OpenRead(sRequestUrl);
                myStreamReader = new StreamReader(myResponseStream);
                responseString = Regex.Unescape(myStreamReader.ReadToEnd());
            }
            catch (Exception e)
            {
                return "账套信息url";
            }
            int startYear = 0, startMonth = 0, startPeriod = 0;
            int curYear = 0, curMonth = 0, currPeriod = 0;
            string prevPeriod = string.Empty;
            string TokenData = string.Empty;
            if (Program.IsHisData != "")
            {
                if (Program.IsHisData == "是") isHistoryData = true;
                if (Program.IsHisData == "否") isHistoryData = false;
            }
            try
            {
                // Only the first element of the returned array is used as the account header.
                JArray jdata = JArray.Parse(responseString);
                var jobAcctInfo = (JObject)jdata[0];
                // q_s_year takes characters 0-3 and q_s_month characters 4-5 of a yyyyMM value:
                // "202103" gives startYear 2021 and startMonth 3.
                if (isHistoryData)
                {
                    // History mode starts the export at AcctStartData; otherwise it starts at
                    // AcctStartPeriod.
                    q_s_month = jobAcctInfo["AcctStartData"].ToString().Substring(4, 2);
                    q_s_year = jobAcctInfo["AcctStartData"].ToString().Substring(0, 4);
                }
                else
                {
                    q_s_month = jobAcctInfo["AcctStartPeriod"].ToString().Substring(4, 2);
                    q_s_year = jobAcctInfo["AcctStartPeriod"].ToString().Substring(0, 4);
                }

                // The end period always comes from AcctCurrentData, whichever mode is used.
                q_e_month = jobAcctInfo["AcctCurrentData"].ToString().Substring(4, 2);
                q_e_year = jobAcctInfo["AcctCurrentData"].ToString().Substring(0, 4);

                startYear = Convert.ToInt32(q_s_year);
                startMonth = Convert.ToInt32(q_s_month);
                curYear = Convert.ToInt32(q_e_year);
                curMonth = Convert.ToInt32(q_e_month);
                // Periods are yyyyMM integers: start year 2021 and month 3 give 2021 * 100 + 3 =
                // 202103.
                startPeriod = startYear * 100 + startMonth;
                currPeriod = curYear * 100 + curMonth;
                TokenData = jobAcctInfo["AcctTokenData"].ToString();
                // Kept as the raw string so it can be compared with each period's ToString form in
                // the loops below.
                prevPeriod = jobAcctInfo["AcctStartPeriod"].ToString();
                // Carries the header values into CreateExportXMLFile, which converts them back to
                // integers.
                JObject jobj = new JObject();
                jobj["iStartPeriod"] = startPeriod.ToString();
                jobj["beginYear"] = startYear.ToString(); //账套使用始年 
                jobj["beginMonth"] = startMonth.ToString();//账套使用始月
                jobj["endMonth"] = curMonth.ToString();    //账套使用止月
                jobj["endYear"] = curYear.ToString();//账套使用止年
                jobj["companyname"] = AcctName;
                jobj["accountSystem"] = TokenData;
                // Creates the XML file that every later Append method loads, so it must run first;
                // an account name that resolves outside the export folder throws here and ends in
                // the "data" return below.
                CreateExportXMLFile(AcctName, jobj);
            }
            catch (Exception e)
            {
                // Also reached when a period value has fewer than six characters, since Substring
                // then throws.
                return "账套信息data";
            }
            #endregion

            #region 获取科目信息

            // Requests the chart of subjects for the book.
            sRequestUrl = Program.IP + "/getsubject?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            try
            {
                try
                {
                    myResponseStream = client.OpenRead(sRequestUrl);
                    myStreamReader = new StreamReader(myResponseStream);
                    responseString = Regex.Unescape(myStreamReader.ReadToEnd());

                }
                catch (Exception ex)
                {
                    return "科目信息url";
                }
            }
            catch (Exception ex)
            {
                for (int i = 1; i <= 10; i++)
                {
                    try
                    {
                        myResponseStream = client.OpenRead(sRequestUrl);
                        myStreamReader = new StreamReader(myResponseStream);
                        responseString = Regex.Unescape(myStreamReader.ReadToEnd());
                        break;
                    }
                    catch (Exception ex1)
                    {
                        if (i == 10)
                        {
                            return "科目信息url";
                        }
                    }
                }
            }
            // Backslashes become spaces, and every occurrence of "None" is removed wherever it
            // appears in the text, before the JSON is parsed.
            responseString = responseString.Replace("\\", " ");
            responseString = responseString.Replace("None", "");
            int iMaxLevel = 0;
            string AcctLvStr = "";
            try
            {
                JArray jdata = JArray.Parse(responseString);
                #region 写基本科目
                // Builds the code maps used by every later step and returns the deepest level and
                // the comma-separated width list.
                AppendAccountToXML(AcctName, jdata, out iMaxLevel, out AcctLvStr);
                #endregion

                #region 写科目辅助信息
                // Writes ACCTLEVEL and ACCTACL, which AppendVoucherToXML looks up and may rewrite
                // when vouchers need deeper levels.
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);
                #endregion
            }
            catch (Exception e)
            {
                return "科目信息data";
            }

            #endregion

            #region 设置账套币别
            // Writes a fixed currency list; the array argument is not read.
            AppendCurrencyToXML(AcctName, null);
            #endregion

            #region 设置凭证头
            // Creates the empty VOUCHERRECORDS node that AppendVoucherToXML selects, so it has to
            // precede the voucher loop.
            AppendVoucherHeaderToXML(AcctName);
            #endregion

            #region 根据每一个账套，分期间取凭证信息
            // The service receives "1" in history mode and "2" otherwise.
            string hisData = isHistoryData ? "1" : "2";
            string voucherHisData = hisData;
            // The loop counts yyyyMM integers one by one; after 202112 it reaches 202113, which
            // the rollover below turns into 202201, and it stops once past currPeriod.
            for (int period = startPeriod; period <= currPeriod; period++)
            {
                //年開始 -
                int year = Convert.ToInt32((period.ToString().Substring(0, 4)));
                // Characters 4-5 give the month; 202113 gives year 2021 and month 13, which
                // triggers the rollover.
                int month = Convert.ToInt32((period.ToString().Substring(4, 2)));

                // Jumps to January of the next year so months 13 to 99 are never requested.
                if (month >= 13)
                {
                    period = (year + 1) * 100 + 1;
                    year = year + 1;
                    month = 1;
                }
                //年終 -

                // 已结账期间的期初，需要特殊处理
                if (period.ToString() == prevPeriod)
                    voucherHisData = "2";

                
                // Once a period equals prevPeriod, voucherHisData becomes "2" and is never reset,
                // so that period and every later one are requested with hisdata 2.
                sRequestUrl = Program.IP + "/getvoucher?bookid=" + bookId + "&period=" + period + "&etype=" + iType + "&hisdata="+ voucherHisData+ "&username=" + curUsername;
                try
                {
                    try
                    {
                        myResponseStream = client.OpenRead(sRequestUrl);
                        myStreamReader = new StreamReader(myResponseStream);
                        responseString = Regex.Unescape(myStreamReader.ReadToEnd());
                    }
                    catch (Exception ex)
                    {
                        return "凭证信息url";
                    }
                }
                catch (Exception ex)
                {
                    for (int i = 1; i <= 10; i++)
                    {
                        try
                        {
                            myResponseStream = client.OpenRead(sRequestUrl);
                            myStreamReader = new StreamReader(myResponseStream);
                            responseString = Regex.Unescape(myStreamReader.ReadToEnd());
                            break;
                        }
                        catch (Exception ex1)
                        {
                            if (i == 10)
                            {
                                return "凭证信息url";
                            }
                        }
                    }
                }
                // "None," becomes "null," so the JSON parser accepts the service's empty values.
                responseString = responseString.Replace("\\", " ");
                responseString = responseString.Replace("None,", "null,");
                // An empty array means the period has no vouchers and nothing is written for it.
                if (responseString != "[]")
                {
                    try
                    {

                        responseString = Program.jsonString(responseString);
                        JArray jdata = JArray.Parse(responseString);
                        #region 写凭证明细
                        // The period's month, not the voucher's own period field, becomes the
                        // first column of each voucher row.
                        AppendVoucherToXML(AcctName, jdata, month, AcctLvStr);
                        #endregion
                    }
                    catch (Exception e)
                    {
                        return "凭证信息data";
                    }
                }
            }

            #endregion

            #region 获取账套期初余额

            // 取年初余额
            if(startPeriod.ToString()== prevPeriod)
                hisData = "2";
            // Opening balances are requested only for the start period; hisData is switched to "2"
            // just before this when the start period equals prevPeriod.
            sRequestUrl = Program.IP + "/getbalanceinit?bookid=" + bookId + "&period=" + startPeriod + "&etype=" + iType + "&hisdata=" + hisData + "&username=" + curUsername;
            try
            {
                try
                {
                    myResponseStream = client.OpenRead(sRequestUrl);
                    myStreamReader = new StreamReader(myResponseStream);
                    responseString = Regex.Unescape(myStreamReader.ReadToEnd());
                }
                catch (Exception ex)
                {
                    return "余额信息url";
                }
            }
            catch (Exception ex)
            {
                for (int i = 1; i <= 10; i++)
                {
                    try
                    {
                        myResponseStream = client.OpenRead(sRequestUrl);
                        myStreamReader = new StreamReader(myResponseStream);
                        responseString = Regex.Unescape(myStreamReader.ReadToEnd());
                        break;
                    }
                    catch (Exception ex2)
                    {
                        if (i == 10)
                        {
                            return "余额信息url";
                        }
                    }
                }
            }
            // Unlike the other responses, backslashes are kept here; only "None," is replaced.
            responseString = responseString.Replace("None,", "null,");
            try
            {
                // An empty array writes no balance section at all, so BALFIELD and BALRECORDS are
                // then absent from the file.
                if (responseString != "[]")
                {
                    JArray jdataY = JArray.Parse(responseString);
                    #region 写账套余额
                    AppendInitBalanceToXML(AcctName, jdataY, startPeriod);
                    #endregion
                }
            }
            catch (Exception e)
            {
                return "余额信息data";
            }
            #endregion

            #region 获取账套固定资产卡片信息
            // Fixed-asset cards are requested for the current period, the last one exported.
            sRequestUrl = Program.IP + "/getfixedassets?bookid=" + bookId + "&etype=" + iType + "&period=" + currPeriod + "&username=" + curUsername;
            try
            {
                myResponseStream = client.OpenRead(sRequestUrl);
                myStreamReader = new StreamReader(myResponseStream);
                responseString = Regex.Unescape(myStreamReader.ReadToEnd());
            }
            catch (Exception ex)
            {
                for (int i = 1; i <= 10; i++)
                {
                    try
                    {
                        try
                        {
                            myResponseStream = client.OpenRead(sRequestUrl);
                            myStreamReader = new StreamReader(myResponseStream);
                            responseString = Regex.Unescape(myStreamReader.ReadToEnd());
                        }
                        catch (Exception)
                        {
                            return "固定资产卡片信息url";
                        }
                        break;
                    }
                    catch (Exception ex2)
                    {
                        if (i == 10)
                        {
                            return "固定资产卡片信息url";
                        }
                    }
                }
            }
            responseString = responseString.Replace("\\", " ");
            responseString = responseString.Replace("None,", "null,");
            try
            {
                // Only an empty body is skipped; "[]" parses to an empty array and still writes
                // the asset headers and empty record sections.
                if (responseString != "")
                {
                    JArray jdata = JArray.Parse(responseString);
                    #region 固定资产卡片基本信息
                    AppendFixedAssetsToXML(AcctName, jdata);
                    #endregion
                }
            }
            catch (Exception e)
            {
                return "固定资产卡片信息data";
            }
            #endregion
            // Reached only when every stage completed.
            return "True";
        }

        #region 写基本科目信息XML
        /// <summary>
        /// Writes the chart of subjects as ACCT rows and builds dctLevel, dctKMFZHS, dctACCTCODE,
        /// dctCURS and dctFillAcct; the out values give the deepest level and the per-level widths.
        /// </summary>
        private void AppendAccountToXML(string FileName, JArray oAccounts, out int iMaxLevel, out string AcctLvStr)
        {
            #region xml基本信息读取
            // Loads the file saved by CreateExportXMLFile, discarding any unsaved changes in
            // xmldoc.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA"); //查找<EXPDATA>    
            Program.AppendXMLNode(xmldoc, root, "ACCTFIELD", Program.ACCTFIELD);
            xmlelem = xmldoc.CreateElement("ACCTRECORDS");
            // All code maps are replaced here, so maps from a previous export do not carry over
            // into this one.
            dctLevel = new Dictionary<int, int>();
            // The result is only passed on to Program.GetKMLBByKMDM for each chart row.
            bool isNewACCT = Program.CheckIsNewACCT(oAccounts, "SubjectCode");
            #endregion

            #region 判断科目长度，重新生成科目代码
            iMaxLevel = 0;
            AcctLvStr = "";
            // Level 0 holds width 0 so dctLevel.Count equals the deepest level plus one and the
            // width list below can start at level 1.
            dctLevel[0] = 0;
            dctKMFZHS = new Dictionary<string, string>();
            dctACCTNAME = new Dictionary<string, string>();
            dctACCTCODE = new Dictionary<string, string>();
            dctCURS = new Dictionary<string, string>();
            dctFillAcct = new Dictionary<string, string>();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                var joTag = (JObject)oAccounts[i];
                int iLevel = Convert.ToInt32(joTag["SubjectLevel"].ToString());
                // Takes the segment belonging to this subject's level: "1122.01.003" at level 3
                // gives "003", width 3; a code with fewer segments than its level throws.
                int sublvlen = joTag["SubjectCode"].ToString().Split('.')[iLevel - 1].Length;
                // This assumes that no level appears before a shallower one in the input.
                // Otherwise dctLevel[iLevel] would not exist yet where its width is compared.
                if (iLevel > iMaxLevel)
                {
                    // A new deepest level records its first width; later subjects at that level
                    // can only widen it.
                    iMaxLevel = iLevel;
                    dctLevel[iMaxLevel] = sublvlen;
                }
                if (dctLevel[iLevel] < sublvlen)
                {
                    dctLevel[iLevel] = sublvlen;
                }
            }
            // Joins the widths from level 1 upward: widths 4, 2 and 3 give "4,2,3".
            for (int i = 1; i < dctLevel.Count; i++)
            {
                if (i == 1)
                    AcctLvStr = dctLevel[i].ToString();
                else
                    AcctLvStr += "," + dctLevel[i];
            }
            #endregion

            #region 写基本科目
            string sAcctCode, sAcctName;
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject joTag = (JObject)oAccounts[i];
                sAcctCode = joTag["SubjectCode"].ToString();
                sAcctName = joTag["SubjectName"].ToString();
                int iLevel = Convert.ToInt32(joTag["SubjectLevel"].ToString());
                string subItemClass = joTag["SubjectItemClass"].ToString();
                string acctunit = joTag["SubjectUnit"].ToString();
                string akm_hs = "False";
                string acctcur = joTag["SubjectCurrency"].ToString();
                string acctdirect = joTag["SubjectDirection"].ToString();
                string IsQuantity = joTag["SubjectQuantity"].ToString();

                // "[]" means the subject has no auxiliary class, so an empty field is written.
                if (subItemClass == "[]")
                {
                    subItemClass = "";
                }
                // Only this one class value marks the subject with True in the akm_hs column.
                if(subItemClass== "其他往来")
                {
                    akm_hs = "True";
                }
                // "1" means debit (D); any other value, including empty, is written as credit (C).
                if (acctdirect == "1") acctdirect = "D";else acctdirect = "C";
                if (acctcur == "") acctcur = "RMB";
                // Only "Y" marks a quantity subject; any other value writes False.
                if (IsQuantity == "Y") IsQuantity = "True";else IsQuantity = "False";
                #endregion
                #region  重构科目代码
                // Rebuilds the code by left-padding each segment with 'a' to its level's width:
                // with widths 4, 2, 3, "1122.1.03" becomes "1122" + "a1" + "a03" = "1122a1a03".
                string AcctSAcct = "";
                int sublen = dctLevel[iLevel];
                string tAcctCode = "";
                for (int j = 0; j < iLevel; j++)
                {
                    tAcctCode = sAcctCode.Split('.')[j].ToString();
                    if (tAcctCode.Length < dctLevel[j + 1])
                    {
                        AcctSAcct = AcctSAcct + tAcctCode.PadLeft(dctLevel[j + 1], 'a');
                    }
                    else
                    {
                        AcctSAcct = AcctSAcct + tAcctCode;
                    }
                }
                #endregion

                if (sAcctName == "") sAcctName = "空";
                // Links a dot-free prefix of twice the level's length to the full code:
                // "1122.01.003" gives "112201" to "112201003"; several children of the same prefix
                // overwrite each other, so the last one in the input stays.
                if (sAcctCode.Contains(".")) dctFillAcct[sAcctCode.Replace(".", "").Substring(0, iLevel * 2)] = sAcctCode.Replace(".", "");
                sAcctCode = sAcctCode.Trim().Replace(".", "");
                // Known codes are stored dot-free and unpadded, the form the service uses in
                // vouchers and balances.
                dctKMFZHS[sAcctCode] = sAcctCode;
                // The rebuilt code replaces the source code in the row; AcctSAcct stays empty only
                // when the level is 0 or less.
                if (AcctSAcct != "") {
                    dctACCTCODE[sAcctCode] = AcctSAcct;
                    sAcctCode = AcctSAcct;
                }
                // Keyed by the rebuilt code, which is the form the balance writer has after its
                // own mapping.
                if (acctcur != "RMB") dctCURS[sAcctCode] = acctcur;

                // Each ACCT row is tab-joined: code, level, name, the category from
                // Program.GetKMLBByKMDM, direction, unit, currency, quantity flag, akm_hs flag and
                // auxiliary class.
                Program.AppendXMLNode(xmldoc, xmlelem, "ACCT", sAcctCode + "\t" + iLevel + "\t" + Program.TrimTabKey(sAcctName) + "\t" + Program.GetKMLBByKMDM(sAcctCode, sAcctName, isNewACCT) + "\t" + acctdirect + "\t" + acctunit + "\t" + acctcur + "\t" + IsQuantity + "\t" + akm_hs + "\t" + subItemClass + "\t");

            }
            root.AppendChild(xmlelem);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        #endregion

        #region 写科目辅助信息 
        /// <summary>
        /// Adds the deepest level and the width list as ACCTLEVEL and ACCTACL directly under the
        /// root.
        /// </summary>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            //设置XML头
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA"); //查找<EXPDATA> 
            Program.AppendXMLNode(xmldoc, root, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, root, "ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        #endregion

        #region 创建摘单位XML帐套模板
        /// <summary>
        /// Starts a new XML file for the account set with header fields and twelve month periods of
        /// the start year.
        /// </summary>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            // Throws ArgumentException before anything is written when the account name would
            // place the file outside the user's folder.
            EnsureInExportFolder(FileName);
            #region 写XML头
            // A new document replaces whatever xmldoc held before, so nothing from a previous
            // export is carried over.
            xmldoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA"); //查找<EXPDATA>    
            Program.AppendXMLNode(xmldoc, root, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, root, "COMANYNAME", FileName);
            // The start date is the yyyyMM start period with day 01 appended: 202103 gives
            // "20210301".
            Program.AppendXMLNode(xmldoc, root, "STARTDATE", oBaseInfo["iStartPeriod"].ToString() + "01");
            int iStartyear = Convert.ToInt32(oBaseInfo["beginYear"].ToString());
            int iStartmonth = Convert.ToInt32(oBaseInfo["beginMonth"].ToString());
            Program.AppendXMLNode(xmldoc, root, "STARTPERIOD", iStartmonth.ToString());
            int iCurrYear = Convert.ToInt32(oBaseInfo["endYear"].ToString());
            Program.AppendXMLNode(xmldoc, root, "CURRYEAR", iCurrYear.ToString());
            int iCurrmonth = Convert.ToInt32(oBaseInfo["endMonth"].ToString());
            Program.AppendXMLNode(xmldoc, root, "CURRPERIOD", iCurrmonth.ToString());
            Program.AppendXMLNode(xmldoc, root, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, root, "SOFTNAME", "企账房");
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
            string sDBType = "XQY.Normal";
            string sAccountSystem = oBaseInfo["accountSystem"].ToString();
            Program.AppendXMLNode(xmldoc, root, "DBTYPE", sDBType);
            Program.AppendXMLNode(xmldoc, root, "PERIODCOUNT", "12");
            // Gregorian leap-year rule: 2024 and 2000 are leap years, 1900 is not.
            bool isRunYear = ((iStartyear % 400 == 0) || ((iStartyear % 4 == 0) && (iStartyear % 100 != 0)));

            // Writes PERIOD1 to PERIOD12 as "month,first day,last day", all in the start year:
            // month 4 of 2021 gives "4,20210401,20210430".
            for (int j = 1; j <= 12; j++)
            {
                if (j == 1 || j == 3 || j == 5 || j == 7 || j == 8 || j == 10 || j == 12)
                {
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + j, j +
                        "," + iStartyear + ((j > 9) ? j.ToString() : "0" + j) + "01" +
                        "," + iStartyear + ((j > 9) ? j.ToString() : "0" + j) + "31");
                }
                else if (j == 2)
                {
                    if (isRunYear)
                        Program.AppendXMLNode(xmldoc, root, "PERIOD2", 2 +
                            "," + iStartyear + "0201" +
                            "," + iStartyear + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, root, "PERIOD2", 2 +
                            "," + iStartyear + "0201" +
                            "," + iStartyear + "0228");
                        
                }
                else
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + j, j +
                        "," + iStartyear + ((j > 9) ? j.ToString() : "0" + j) + "01" +
                        "," + iStartyear + ((j > 9) ? j.ToString() : "0" + j) + "30");
            }
            // Saved at once because each following Append method reloads the file instead of
            // reusing xmldoc.
            xmldoc.Save(FilePath + FileName + ".xml");
            #endregion
        }

        private void EnsureInExportFolder(string FileName)
        {
            // Both paths are made absolute so "..\" segments in the account name are resolved
            // before comparing; a name such as "..\x" resolves outside the folder and fails the
            // prefix test.
            string baseDir = Path.GetFullPath(FilePath);
            string fullPath = Path.GetFullPath(FilePath + FileName + ".xml");
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("账套名称无效: " + FileName);
        }
        #endregion

        #region 获取科目辅助项
        /// <summary>
        /// 获取科目辅助项
        /// </summary>
        /// <param name="sID">科目辅助项长ID</param>
        /// <param name="dctItems">辅助项列表</param>
        /// <param name="sItemCode">辅助项编号</param>
        /// <param name="sItemName">辅助项名称</param>
        /// <param name="spec">辅助项规格</param>
        /// <param name="unit">辅助项单位</param>
        private bool
        GetAssisItemFromID(string sID,
        ref Dictionary<string, string> dctItems,
        ref string sItemCode,
        ref string sItemName,
        ref string spec,
        ref string unit
        )
        {
            string sValue;
            if (dctItems.TryGetValue(sID.ToString(), out sValue))
            {
                sValue = dctItems[sID.ToString()];
                string[] values = Regex.Split(sValue, "\t", RegexOptions.IgnoreCase);
                sItemCode = values[1];
                sItemName = values[2];
                spec = values[3];
                unit = values[4];
                return true;
                
            }
            return false;
        }

        /// <summary>
        /// 获得辅助项目列表
        /// </summary>
        /// <param name="jA">辅助项数据</param>
        /// <returns></returns>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dct = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject job = (JObject)jA[i];
                string AssItemCode = job["ItemClass"].ToString() + "*" + job["ItemCode"].ToString();
                string OneAssis = job["ItemClass"] + "\t" +
                                 job["ItemCode"] + "\t" +
                                 job["ItemName"] + "\t" +
                                 job["ItemSize"] + "\t" +
                                 job["ItemUnit"];
                //以辅助项类别和编号的组合值作为辅助项ID
                dct[AssItemCode] = OneAssis;

            }
            return dct;
        }
        /// <summary>
        /// 获得辅助项目列表
        /// </summary>
        /// <param name="jA">辅助项数据</param>
        /// <returns></returns>
        private Dictionary<string, string> GetAssistItemsForV(JArray jA)
        {
            Dictionary<string, string> dct = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject job = (JObject)jA[i];
                string AssItemCode = job["ItemClass"].ToString() + job["ItemName"].ToString();
                string OneAssis = job["ItemClass"] + "\t" +
                                 job["ItemCode"] + "\t" +
                                 job["ItemName"] + "\t" +
                                 job["ItemSize"] + "\t" +
                                 job["ItemUnit"];
                //以辅助项类别和名称的组合值作为辅助项ID
                dct[AssItemCode] = OneAssis;

            }
            return dct;
        }
        #endregion

        #region 写凭证XML头
        /// <summary>
        /// Adds the voucher column list and an empty VOUCHERRECORDS node to be filled period by
        /// period.
        /// </summary>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            //设置XML头
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA"); //查找<EXPDATA> 
            Program.AppendXMLNode(xmldoc, root, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称");
            // This local shadows the field, so the ACCTRECORDS element held in xmlelem is left
            // untouched.
            XmlElement xmlelem = xmldoc.CreateElement("VOUCHERRECORDS");
            root.AppendChild(xmlelem);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        #endregion

        #region 写币别XML头
        /// <summary>
        /// Writes a fixed list of six currencies with RMB flagged as the base currency; the array
        /// parameter is not used.
        /// </summary>
        private void AppendCurrencyToXML(string FileName, JArray ja)
        {
            //设置XML头
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA"); //查找<EXPDATA> 
            Program.AppendXMLNode(xmldoc, root, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
            XmlElement xmlelem = xmldoc.CreateElement("CURRECORDS");
            Program.AppendXMLNode(xmldoc, xmlelem, "CUR", "RMB\t人民币\t1\t*\t");
            Program.AppendXMLNode(xmldoc, xmlelem, "CUR", "美元\t美元\t0\t*\t");
            Program.AppendXMLNode(xmldoc, xmlelem, "CUR", "欧元\t欧元\t0\t*\t");
            Program.AppendXMLNode(xmldoc, xmlelem, "CUR", "港币\t港币\t0\t*\t");
            Program.AppendXMLNode(xmldoc, xmlelem, "CUR", "英镑\t英镑\t0\t*\t");
            Program.AppendXMLNode(xmldoc, xmlelem, "CUR", "日元\t日元\t0\t*\t");
            root.AppendChild(xmlelem);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        #endregion

        #region 写凭证信息XML
        /// <summary>
        /// Appends one VOUCHER row per voucher line of one period and adds any subject the chart
        /// lacks, rewriting the level nodes when deeper levels are needed.
        /// </summary>
        private void AppendVoucherToXML(string FileName, JArray oAccounts, int month, string AcctLvStr)
        {
            // Selects nodes created by earlier steps; if the voucher header or subject info were
            // not written first, these lookups return null and the appends below fail.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode rootm = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS"); //查找<EXPDATA><VOUCHERRECORDS>    
            XmlNode rootKM = xmldoc.SelectSingleNode("//EXPDATA//ACCTRECORDS"); //查找<EXPDATA><ACCTRECORDS>
            XmlNode rootKMLVL = xmldoc.SelectSingleNode("//EXPDATA//ACCTLEVEL"); //查找<EXPDATA><ACCTLEVEL>
            XmlNode rootKMLVLStr = xmldoc.SelectSingleNode("//EXPDATA//ACCTACL"); //查找<EXPDATA><ACCTACL>
            string PreparePerson, CarryPerson, CheckPerson;
            // detailcount is declared with the loop counter but reset for each row further down.
            for (int i = 0,detailcount=0; i < oAccounts.Count; i++)
            {
                JObject joTag = (JObject)(oAccounts[i]);
                string VoucherSummary = joTag["VoucherSummary"].ToString();
                 string VoucherWord = joTag["VoucherWord"].ToString();
                 string VoucherNumber = joTag["VoucherNumber"].ToString();
                 string VoucherCurrency = joTag["VoucherCurrency"].ToString();
                 string VoucherExchange = joTag["VoucherExchange"].ToString();
                 string SubjectCode = joTag["VoucherCode"].ToString().Trim();
                // An empty string or exactly "0.00" becomes 0; other values go through
                // Convert.ToDecimal, and a non-numeric one throws, which ExportOneAcct turns into
                // its voucher "data" return.
                decimal VoucherMoneyBase = Convert.ToDecimal((((joTag["VoucherMoneyFor"]).ToString() == "") ||
                                                                (joTag["VoucherMoneyFor"]).ToString() == "0.00")
                                                                     ? "0" : joTag["VoucherMoneyFor"]);
                decimal DebitMoney = Convert.ToDecimal((((joTag["VoucherDeMoney"]).ToString() == "") ||
                                                                  (joTag["VoucherDeMoney"]).ToString() == "0.00")
                                                                      ? "0" : joTag["VoucherDeMoney"]);
                decimal CreditMoney = Convert.ToDecimal((((joTag["VoucherCrMoney"]).ToString() == "") ||
                                                                    (joTag["VoucherCrMoney"]).ToString() == "0.00")
                                                                         ? "0" : joTag["VoucherCrMoney"]);
                decimal Quantity = Convert.ToDecimal((((joTag["VoucherQuantity"]).ToString() == "") ||
                                                                   (joTag["VoucherQuantity"]).ToString() == "0.00")
                                                                        ? "0" : joTag["VoucherQuantity"]);
                decimal Price = Convert.ToDecimal((((joTag["VoucherPrice"]).ToString() == "") ||
                                                                   (joTag["VoucherPrice"]).ToString() == "0.00")
                                                                        ? "0" : joTag["VoucherPrice"]);
                PreparePerson = joTag["VoucherPrepare"].ToString();
                CheckPerson = joTag["VoucherAudit"].ToString();
                CarryPerson = joTag["VoucherCarry"].ToString();
                 string Attached = joTag["VoucherAttached"].ToString();
                 string VoucherIsCarry = joTag["VoucherIsCarry"].ToString();
                 string settlTypeCode = joTag["VoucherClear"].ToString();
                 string settlType = joTag["VoucherClearNum"].ToString();
                 string entry = joTag["VoucherEntryNo"].ToString();
                 string assItemStr = joTag["VoucherBackInfo"].ToString();
                 string assItemClass = joTag["VoucherItemClass"].ToString();
                 // The service may send a minimum date when none is set. It is replaced below with
                 // day one of the line's own period.
                 string VoucherDate = Convert.ToDateTime(joTag["VoucherData"].ToString()).ToString("yyyy-MM-dd");
                 string PeriodStr = joTag["VoucherPeriod"].ToString();
                // A line without a subject code is skipped, but only after its amounts and date
                // have been parsed.
                if (SubjectCode == "") continue;
                if (VoucherDate == "0001-01-01")
                    {
                        // Builds the date from the line's yyyyMM period: "202103" gives
                        // "2021-03-01".
                        VoucherDate = PeriodStr.Substring(0, 4) + "-" + PeriodStr.Substring(4, 2) + "-01";
                    }
                    #region 写凭证头
                    // The row's period column uses the month of the loop in ExportOneAcct, not
                    // VoucherPeriod.
                    int curmonth = month;

                    // Every row gets the same voucher word, and that character and "-" are
                    // stripped from the number: "记-12" becomes "12".
                    VoucherWord = "记";
                    VoucherNumber = VoucherNumber.Replace(VoucherWord, "").Replace("-", "");
                    #endregion
                    #region 凭证借贷方取反
                    if (VoucherMoneyBase.ToString() == "")
                        VoucherMoneyBase = DebitMoney + CreditMoney;
                    // A zero foreign amount falls back to debit plus credit, so a 100.00 debit
                    // line gets 100.
                    if (VoucherMoneyBase == 0)
                        VoucherMoneyBase = DebitMoney + CreditMoney;
                    
                    if (DebitMoney > 0 || CreditMoney > 0)
                    {
                        if (VoucherMoneyBase < 0)
                        {
                            // Subtracting the value from itself and then once more negates it:
                            // -100 - (-100) - (-100) = 100, so a positive debit or credit gets a
                            // positive foreign amount.
                            VoucherMoneyBase = VoucherMoneyBase - VoucherMoneyBase - VoucherMoneyBase;
                        }
                    }
                    if (DebitMoney < 0 || CreditMoney < 0)
                    {
                        if (VoucherMoneyBase > 0)
                        {
                            // The mirror case: a negative debit or credit turns a positive foreign
                            // amount negative, e.g. 100 becomes -100.
                            VoucherMoneyBase = VoucherMoneyBase - VoucherMoneyBase - VoucherMoneyBase;
                        }
                    }
                    #endregion
                    #region 数据填充
                    if (VoucherCurrency == "")
                    {
                        VoucherCurrency = "RMB";
                    }
                    if (VoucherExchange == "")
                    {
                        VoucherExchange = "1";
                    }
                    if (VoucherExchange == "0")
                    {
                        VoucherExchange = "1";
                    }
                    // Empty or zero rates become 1 and negative rates lose their sign: "-6.5" is
                    // written as 6.5.
                    VoucherExchange = Math.Abs(Convert.ToDecimal(VoucherExchange)).ToString();
                    if (VoucherIsCarry == "")
                    {
                        VoucherIsCarry = "False";
                    }
                    if (entry == "")
                    {
                        VoucherIsCarry = (i + 1).ToString();
                    }
                    if (Attached == "") Attached = "0";
                    if (VoucherSummary == "") VoucherSummary = "空";
                    #endregion
                    //科目不存在就认为父级科目，如不存在创建；存在则修改最大长度并更新科目信息
                    detailcount = 0;
                    string tAcctCode = SubjectCode;
                        string DirectionStr = "D";
                        // The direction is C only when the debit prints as "0"; it is used only
                        // for subjects created from this line.
                        if (DebitMoney.ToString() == "0") DirectionStr = "C";
                    string txml = "";
                    // A code missing from the chart gets a subject row built from the voucher
                    // itself, plus rows for any missing parents.
                    if (!dctKMFZHS.TryGetValue(SubjectCode, out txml))
                    {
                        int sublen = 0, iLen = 0;
                        string[] arr = assItemStr.Split('_');
                        // The new subject's name is the text after the last underscore of
                        // VoucherBackInfo, or the whole text when there is none.
                        string substrname = arr[arr.Count() - 1];
                        string temp = "";
                        string stremp = "";
                        // Codes are read as four characters and then two per level: "11220103" has
                        // length 8, so (8 - 2) / 2 = 3 levels.
                        detailcount = (tAcctCode.Length - 2) / 2;
                        // The voucher needs more levels than the chart. Each new level is 2 wide,
                        // and ",2" is appended to the width list. The ACCTLEVEL and ACCTACL nodes
                        // are rewritten at once.
                        if (detailcount >= dctLevel.Count)
                        {
                            for (int j = dctLevel.Count; j <= detailcount; j++)
                            {
                                dctLevel[j] = 2;
                                AcctLvStr += ",2";
                            } 
                            // The deepest level written to the file becomes this code's level
                            // count.
                            rootKMLVL.InnerText = detailcount.ToString();
                            rootKMLVLStr.InnerText = AcctLvStr;
                            xmldoc.Save(FilePath + FileName + ".xml");
                        }

                        // Rebuilds the padded code piece by piece: with widths 4, 3, 3 the code
                        // "11220103" becomes "1122" + "a01" + "a03".
                        for (int j = 1; j <= detailcount; j++)
                        {
                            sublen = dctLevel[j];   //字符长度
                            if (j > 1)
                            {
                                temp = tAcctCode.Substring(iLen, 2);
                                iLen += 2;
                            }
                            else
                            {
                                temp = tAcctCode.Substring(iLen, 4);
                                iLen += 4;
                            }
                            if (temp.Length < sublen && j > 1)
                            {
                                stremp = stremp + temp.PadLeft(sublen, 'a');
                            }
                            else
                            {
                                stremp = stremp + temp;
                            }
                        }
                        // Registered at once so later lines with the same code reuse the rows
                        // written here.
                        dctKMFZHS[SubjectCode]=SubjectCode;

                        if (detailcount > 1)
                        {
                            // Walks every ancestor from level 1 (the first four characters) down
                            // to the direct parent; for "11220103" these are "1122" and "112201".
                            for (int k = 2; k <= detailcount; k++)
                            {
                                string stremp2 = "";
                                string sth_subcode = tAcctCode.Substring(0, k * 2);

                                int sublength = (sth_subcode.Length - 2) / 2;
                                // Each ancestor is linked to the next code down this line's path,
                                // overwriting any earlier link: "1122" to "112201" and "112201" to
                                // "11220103".
                                dctFillAcct[sth_subcode] = tAcctCode.Substring(0, k * 2 + 2);
                                if (!dctKMFZHS.TryGetValue(sth_subcode, out txml))
                                {
                                    dctKMFZHS[sth_subcode]=sth_subcode;
                                    iLen = 0;
                                    for (int j = 1; j <= sublength; j++)
                                    {
                                        sublen = dctLevel[j];
                                        if (j > 1)
                                        {
                                            temp = sth_subcode.Substring(iLen, 2);
                                            iLen += 2;
                                        }
                                        else
                                        {
                                            temp = sth_subcode.Substring(iLen, 4);
                                            iLen += 4;
                                        }
                                        if (temp.Length < sublen && j > 1)
                                        {
                                            stremp2 = stremp2 + temp.PadLeft(sublen, 'a');
                                        }
                                        else
                                        {
                                            stremp2 = stremp2 + temp;
                                        }
                                    }
                                    // Ancestors get padded codes the same way as the line's own
                                    // code, and the mapping is recorded for lookups below and in
                                    // later steps.
                                    if (stremp2 != "")
                                    {
                                        dctACCTCODE[sth_subcode] = stremp2;
                                        sth_subcode = stremp2;
                                    }
                                    // A created ancestor uses its own code as its name and takes
                                    // direction and currency from the voucher line that caused it.
                                    Program.AppendXMLNode(xmldoc, rootKM, "ACCT", sth_subcode + "\t" + sublength + "\t" + Program.TrimTabKey(sth_subcode) + "\t" + Program.GetKMLBByKMDM(sth_subcode, sth_subcode, false) + "\t" + DirectionStr + "\t" + "" + "\t" + VoucherCurrency + "\t" + "False" + "\t" + "False" + "\t" + "" + "\t");
                                }
                            }
                        }
                        if (stremp != "")
                        {
                            dctACCTCODE[tAcctCode] = stremp;
                            tAcctCode = stremp;
                        }
                        // The leaf row uses the level count and the name taken from
                        // VoucherBackInfo.
                        Program.AppendXMLNode(xmldoc, rootKM, "ACCT", tAcctCode + "\t" + detailcount + "\t" + Program.TrimTabKey(substrname) + "\t" + Program.GetKMLBByKMDM(tAcctCode, substrname, false) + "\t" + DirectionStr + "\t" + "" + "\t" + VoucherCurrency + "\t" + "False" + "\t" + "False" + "\t" + "" + "\t");
                        xmldoc.Save(FilePath + FileName + ".xml");
                    }
                    // Follows the links from dctFillAcct, up to nine steps, so a parent code is
                    // replaced by the deepest descendant recorded last: "1122" to "112201" to
                    // "11220103".
                    if (dctFillAcct.TryGetValue(SubjectCode, out txml))
                    {
                        SubjectCode = dctFillAcct[SubjectCode];
                        for (int iHop = 0; iHop < 8; iHop++)
                        {
                            if (dctFillAcct.TryGetValue(SubjectCode, out txml))
                                SubjectCode = dctFillAcct[SubjectCode];
                        }
                    }
                    // Codes of four characters or fewer are written as they stand; longer ones are
                    // swapped for their padded form when one is recorded.
                    if (SubjectCode.Length > 4)
                    {
                        if (dctACCTCODE.TryGetValue(SubjectCode, out txml)) SubjectCode = dctACCTCODE[SubjectCode];
                    }
                    // Settlement fields and the auxiliary item columns are written empty, and the
                    // entry number goes in its own column.
                    Program.AppendXMLNode(xmldoc, rootm, "VOUCHER", curmonth + "\t" + VoucherDate + "\t" + VoucherWord + "\t" + VoucherNumber + "\t" + VoucherSummary + "\t" + SubjectCode + "\t" + VoucherCurrency + "\t" + VoucherExchange + "\t" + VoucherMoneyBase + "\t" + DebitMoney + "\t" + CreditMoney + "\t" + Quantity + "\t" + Price + "\t" + PreparePerson + "\t" + CheckPerson + "\t" + CarryPerson + "\t" + Attached + "\t" + VoucherIsCarry + "\t" + "" + "\t" + "" + "\t" + entry + "\t" + "" + "\t" + "" + "\t" + "" + "\t" + "" + "\t" + "" + "\t");
            }
            
            // Saves the voucher rows once, after the loop; the earlier saves happen only when
            // subjects were added.
            xmldoc.Save(FilePath + FileName + ".xml");

        }

        #endregion

        #region 写期初余额XML文件
        /// <summary>
        /// Writes two BAL rows for each balance line whose code is a known subject, first mapping
        /// codes onto subjects that actually appear in the chart.
        /// </summary>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode rootm = xmldoc.SelectSingleNode("EXPDATA"); //查找<EXPDATA>
            XmlNode rootKM = xmldoc.SelectSingleNode("//EXPDATA//ACCTRECORDS"); //查找<EXPDATA><ACCTRECORDS>
            Program.AppendXMLNode(xmldoc, rootm, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称");
            // The start period is split back into year and month: 202103 gives 2021 and 3.
            int StartYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int StartMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            XmlElement rootBalance = xmldoc.CreateElement("BALRECORDS");
            //余额中出现的科目代码，缺少余额的一级科目，带明细的一级科目
            Dictionary<string, string> dctAccIsLevel1 = new Dictionary<string, string>();
            // Maps a four-character prefix to a known code that has no balance line, so a level-1
            // balance can be moved to such a code.
            Dictionary<string, string> dctLevel1 = new Dictionary<string, string>();
            // Collects level-1 codes that are directly followed by known sub-codes in the balance
            // data; these keep their own code when written.
            List<string> lsLevel = new List<string>();
            string currKeyForKM = "";
            // currKeyForKM tracks the last known four-character code; a longer known code starting
            // with it adds that prefix: "1122" followed by "112201" adds "1122".
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject joTag = (JObject)oAccounts[i];
                string oldcode = "";
                string accountingSubjectCode = joTag["BalanceCode"].ToString();
                dctAccIsLevel1[accountingSubjectCode] = accountingSubjectCode;
                if (dctKMFZHS.TryGetValue(accountingSubjectCode, out oldcode))
                {
                    if (accountingSubjectCode.Length == 4)
                    {
                        currKeyForKM = accountingSubjectCode;
                    }
                    else
                    {
                        if (accountingSubjectCode.Substring(0, 4) == currKeyForKM) lsLevel.Add(accountingSubjectCode.Substring(0, 4)); ;
                    }
                }
            }
            // For each known code without a balance line, its first four characters point to it;
            // when several share a prefix, the last one in the map wins.
            for (int i = 0; i < dctKMFZHS.Count; i++)
            {
                string value = "";
                string key = dctKMFZHS.ToList()[i].Key;
                if (!dctAccIsLevel1.TryGetValue(key, out value))
                {
                    if (key.Length == 4)
                    {
                        dctLevel1[key] = key;
                    }
                    else
                    {
                        dctLevel1[key.Substring(0, 4)] = key;
                    }
                }
            }
            #region 写账套余额
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject joTag = (JObject)oAccounts[i];

                string oldkey = "";
                string accountingSubjectCode = joTag["BalanceCode"].ToString();
                string hsType = "", hsTypeCode = "", hsTypeName = "", spec = "", unit = "", accountingCurrency = joTag["BalanceCurrency"].ToString(); ;
                // An empty amount becomes 0 before conversion; other non-numeric text throws and
                // ends in the balance "data" return.
                decimal AccountingbalanceOpen = Convert.ToDecimal(joTag["BalanceDeCurrFor"].ToString() == "" ? "0" : joTag["BalanceDeCurrFor"]);
                decimal AccountingbalanceOpenBase = Convert.ToDecimal(joTag["BalanceDeCurr"].ToString() == "" ? "0" : joTag["BalanceDeCurr"]);
                decimal AccountingbalanceOpenQuantity = Convert.ToDecimal(joTag["BalanceDeCurrNum"].ToString() == "" ? "0" : joTag["BalanceDeCurrNum"]);
                decimal AccountingCreditOpen = Convert.ToDecimal(joTag["BalanceCrCurrFor"].ToString() == "" ? "0" : joTag["BalanceCrCurrFor"]);
                decimal AccountingCreditOpenBase = Convert.ToDecimal(joTag["BalanceCrCurr"].ToString() == "" ? "0" : joTag["BalanceCrCurr"]);
                decimal AccountingCreditOpenQuantity = Convert.ToDecimal(joTag["BalanceCrCurrNum"].ToString() == "" ? "0" : joTag["BalanceCrCurrNum"]);
                decimal AccountingbalanceCurrent = Convert.ToDecimal(joTag["BalanceDeEndFor"].ToString() == "" ? "0" : joTag["BalanceDeEndFor"]);
                decimal AccountingbalanceCurrentBase = Convert.ToDecimal(joTag["BalanceDeEnd"].ToString() == "" ? "0" : joTag["BalanceDeEnd"]);
                decimal AccountingbalanceCurrentQuantity = Convert.ToDecimal(joTag["BalanceDeEndNum"].ToString() == "" ? "0" : joTag["BalanceDeEndNum"]);
                decimal AccountingCreditCurrent = Convert.ToDecimal(joTag["BalanceCrEndFor"].ToString() == "" ? "0" : joTag["BalanceCrEndFor"]);
                decimal AccountingCreditCurrentBase = Convert.ToDecimal(joTag["BalanceCrEnd"].ToString() == "" ? "0" : joTag["BalanceCrEnd"]);
                decimal AccountingCreditCurrentQuantity = Convert.ToDecimal(joTag["BalanceCrEndNum"].ToString() == "" ? "0" : joTag["BalanceCrEndNum"]);
                decimal AccountingbalanceYearOpen = Convert.ToDecimal(joTag["BalanceDeBeginFor"].ToString() == "" ? "0" : joTag["BalanceDeBeginFor"]);
                decimal AccountingbalanceYearOpenBase = Convert.ToDecimal(joTag["BalanceDeBegin"].ToString() == "" ? "0" : joTag["BalanceDeBegin"]);
                decimal AccountingbalanceYearOpenQuantity = Convert.ToDecimal(joTag["BalanceDeBeginNum"].ToString() == "" ? "0" : joTag["BalanceDeBeginNum"]);
                decimal AccountingCreditYearOpen = Convert.ToDecimal(joTag["BalanceCrBeginFor"].ToString() == "" ? "0" : joTag["BalanceCrBeginFor"]);
                decimal AccountingCreditYearOpenBase = Convert.ToDecimal(joTag["BalanceCrBegin"].ToString() == "" ? "0" : joTag["BalanceCrBegin"]);
                decimal AccountingCreditYearOpenQuantity = Convert.ToDecimal(joTag["BalanceCrBeginNum"].ToString() == "" ? "0" : joTag["BalanceCrBeginNum"]);
                string assItemClass = joTag["BalanceItemClass"].ToString();
                string temp = "";
                // Lines without a code are skipped, as are codes not in the chart.
                if (accountingSubjectCode == "" || accountingSubjectCode == null) continue;
                if (dctKMFZHS.TryGetValue(accountingSubjectCode, out temp))
                {
                    // Each foreign-currency amount that is zero is replaced with its base-currency
                    // amount.
                    if (AccountingbalanceOpen == 0) AccountingbalanceOpen = AccountingbalanceOpenBase;
                    if (AccountingCreditOpen == 0) AccountingCreditOpen = AccountingCreditOpenBase;
                    if (AccountingbalanceYearOpen == 0) AccountingbalanceYearOpen = AccountingbalanceYearOpenBase;
                    if (AccountingCreditYearOpen == 0) AccountingCreditYearOpen = AccountingCreditYearOpenBase;
                    if (accountingCurrency == "False") accountingCurrency = "RMB";
                    if (accountingCurrency == "") accountingCurrency = "RMB";
                    // lsLevel holds only four-character codes, so every longer code is always
                    // mapped, while level-1 codes that have sub-codes in the data keep their code.
                    if (!lsLevel.Contains(accountingSubjectCode))
                    {
                        // A level-1 code is moved to the sub-code recorded for its prefix, then
                        // swapped for that code's padded form.
                        if (dctLevel1.TryGetValue(accountingSubjectCode, out oldkey)) accountingSubjectCode = dctLevel1[accountingSubjectCode];
                        if (dctACCTCODE.TryGetValue(accountingSubjectCode, out oldkey))
                            accountingSubjectCode = dctACCTCODE[accountingSubjectCode];
                    }
                    // A subject charted with a non-RMB currency overrides the currency sent with
                    // the balance line.
                    if (dctCURS.TryGetValue(accountingSubjectCode, out oldkey)) accountingCurrency = dctCURS[accountingSubjectCode];
                    // The year-opening credit amounts are written negated, e.g. 500 becomes -500;
                    // their quantity keeps its sign.
                    Program.AppendXMLNode(xmldoc, rootBalance, "BAL", StartYear + "\t" + StartMonth + "\t" + accountingSubjectCode + "\t" + accountingCurrency + "\t" + AccountingbalanceOpen + "\t" + AccountingbalanceOpenBase + "\t" + AccountingbalanceOpenQuantity + "\t" + AccountingCreditOpen + "\t" + AccountingCreditOpenBase + "\t" + AccountingCreditOpenQuantity + "\t" + AccountingbalanceCurrent + "\t" + AccountingbalanceCurrentBase + "\t" + AccountingbalanceCurrentQuantity + "\t" + AccountingCreditCurrent + "\t" + AccountingCreditCurrentBase + "\t" + AccountingCreditCurrentQuantity + "\t" + AccountingbalanceYearOpen + "\t" + AccountingbalanceYearOpenBase + "\t" + AccountingbalanceYearOpenQuantity + "\t" + (AccountingCreditYearOpen * -1) + "\t" + (AccountingCreditYearOpenBase * -1) + "\t" + AccountingCreditYearOpenQuantity + "\t" + hsType + "\t" + hsTypeCode + "\t" + hsTypeName + "\t" + spec + "\t" + unit + "\t");
                    // A second row with the same figures is written with "*" in the currency
                    // column.
                    Program.AppendXMLNode(xmldoc, rootBalance, "BAL", StartYear + "\t" + StartMonth + "\t" + accountingSubjectCode + "\t*\t" + AccountingbalanceOpen + "\t" + AccountingbalanceOpenBase + "\t" + AccountingbalanceOpenQuantity + "\t" + AccountingCreditOpen + "\t" + AccountingCreditOpenBase + "\t" + AccountingCreditOpenQuantity + "\t" + AccountingbalanceCurrent + "\t" + AccountingbalanceCurrentBase + "\t" + AccountingbalanceCurrentQuantity + "\t" + AccountingCreditCurrent + "\t" + AccountingCreditCurrentBase + "\t" + AccountingCreditCurrentQuantity + "\t" + AccountingbalanceYearOpen + "\t" + AccountingbalanceYearOpenBase + "\t" + AccountingbalanceYearOpenQuantity + "\t" + (AccountingCreditYearOpen * -1) + "\t" + (AccountingCreditYearOpenBase * -1) + "\t" + AccountingCreditYearOpenQuantity + "\t" + hsType + "\t" + hsTypeCode + "\t" + hsTypeName + "\t" + spec + "\t" + unit + "\t");
                }
            }
            #endregion
            // The balance records are attached only after every row is built, then saved.
            rootm.AppendChild(rootBalance);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        #endregion

        #region 写固定资产类别XML文件
        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode rootm = xmldoc.SelectSingleNode("EXPDATA"); //查找<EXPDATA>    
            Program.AppendXMLNode(xmldoc, rootm, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");
            XmlElement rootFixedAssetsGroup = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject joTag = (JObject)oAccounts[i];
                Program.AppendXMLNode(xmldoc, rootFixedAssetsGroup, "FIXEDASSETSGROUP",
                    joTag["FCode"].ToString()+"\t"+
                    joTag["FName"].ToString()+"\t"+
                    "平均年限法\t"+
                    joTag["FRatio"].ToString()+"\t"
                    );
            }
            rootm.AppendChild(rootFixedAssetsGroup);
            xmldoc.Save(FilePath + FileName + ".xml");
            
        }
        #endregion

        #region 写账套固定资产卡片信
        /// <summary>
        /// Writes one FIXEDASSETS row per card, then one FIXEDASSETSGROUP row per distinct asset
        /// type taken from those cards.
        /// </summary>
        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");    
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement rootFixedAssets = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            // Keyed by type name, so each distinct type gives one group row and the last card of
            // that type supplies its method and ratio.
            Dictionary<string, Dictionary<string, string>> dctfixtype = new Dictionary<string, Dictionary<string, string>>();
            foreach (JObject job in array)
            {
                Dictionary<string, string> dctfix = new Dictionary<string, string>();
                string FixRatio = job["FixedRatio"].ToString();
                string FixNo = job["FixedNumber"].ToString();
                string FixName = Program.TrimTabKey(job["FixedName"].ToString());
                string FixType = job["FixedType"].ToString();//没有分类则归于“99-其他”类
                string FixTypeNo = "";
                string SAssetDept = job["FixedDepartment"].ToString();
                string DepreciationMethods = job["FixedDepreciation"].ToString();
                string tmp = "";

                // Known type names map to codes 01 to 06; any other value, including empty, gets
                // 99.
                switch (FixType)
                {
                    case "飞机、火车、轮船、机器、机械和其他生产设备":
                        FixTypeNo = "01";
                        break;
                    case "生产经营活动有关的器具、工具、家具":
                        FixTypeNo = "02";
                        break;
                    case "飞机、火车、轮船以外的运输工具":
                        FixTypeNo = "03";
                        break;

                    case "电子设备":
                        FixTypeNo = "04";
                        break;
                    case "房屋、建筑物":
                        FixTypeNo = "05";
                        break;
                    case "其他":
                        FixTypeNo = "06";
                        break;
                    default:
                        FixTypeNo = "99";
                        break;
                }
                // Any date text DateTime can parse is accepted and written as yyyy-MM-dd;
                // unparseable text throws and ends in the asset "data" return.
                string DateStart = Convert.ToDateTime(job["FixedBeginData"].ToString()).ToString("yyyy-MM-dd");
                string FixStatus = job["FixedState"].ToString();
                // An empty state is written as "不正常" and any non-empty state as "正常".
                if (FixStatus == "")
                    FixStatus = "不正常";
                else
                    FixStatus = "正常";
                decimal UseMonths = Convert.ToDecimal(job["FixedDeadline"]);
                // Dots are removed and the codes are swapped for their padded forms when recorded,
                // so asset subjects match the ACCT rows.
                string SubjectFGoal = job["FixedSubjectF"].ToString().Replace(".","");
                string SubjectDGoal = job["FixedSubjectD"].ToString().Replace(".", "");
                string SubjectFGoal1 = job["FixedSubjectDF"].ToString().Replace(".","");
                if (dctACCTCODE.TryGetValue(SubjectFGoal, out tmp))
                {
                    SubjectFGoal = dctACCTCODE[SubjectFGoal];
                }
                if (dctACCTCODE.TryGetValue(SubjectDGoal, out tmp))
                    SubjectDGoal = dctACCTCODE[SubjectDGoal];
                if (dctACCTCODE.TryGetValue(SubjectFGoal1, out tmp))
                {
                    SubjectFGoal1 = dctACCTCODE[SubjectFGoal1];
                }
                decimal DepreciationBase = Convert.ToDecimal(job["FixedOriginal"]);
                string BeginDepraciation = job["FixedBeginDepraciation"].ToString();
                string monthDepraciation = job["FixedMonthDepraciation"].ToString();
                string Periods = job["FixedPeriods"].ToString();
                // An empty type is renamed after its code was chosen, so such cards are grouped
                // under "空" with code 99.
                if (FixType == "") FixType = "空";
                if (SAssetDept == "") SAssetDept = "空";
                Program.AppendXMLNode(xmldoc, rootFixedAssets, "FIXEDASSETS",
                    FixNo + "\t" +               //卡片号
                    FixName + "\t" +             //卡片名称
                    FixType + "\t" +             //类别
                    SAssetDept + "\t" +          //使用部门
                    DateStart + "\t"  +          //开始使用日期
                    "" + "\t" +                  //折旧终止日期-空
                    FixStatus + "\t" +           //使用状态
                    DepreciationMethods + "\t"+  //折旧方法
                    UseMonths + "\t" +        // 使用月份
                    FixRatio + "\t" +            //折旧率
                    SubjectFGoal + "\t" +        //固定资产资产科目
                    SubjectDGoal + "\t" +        //累计折旧科目
                    SubjectFGoal1    +"\t" +        //减值准备科目
                    DepreciationBase + "\t" +     // 资产原值
                    Periods + "\t" +           // 已使用期限
                    BeginDepraciation + "\t" +    // 累积折旧
                    monthDepraciation + "\t"             // 月折旧额
                    );
                // These four values become the card type's group row after the loop.
                dctfix["FixedTypeNum"] = FixTypeNo;
                dctfix["FixedType"] = FixType;
                dctfix["FixedDepreciation"] = DepreciationMethods;
                dctfix["FixedRatio"] = FixRatio;
                dctfixtype[FixType] = dctfix;

            }
            root.AppendChild(rootFixedAssets);
            // The cards are saved before the group section is added, and the file is saved again
            // at the end.
            xmldoc.Save(FilePath + FileName + ".xml");
            #region【固定资产卡片类型】
            // The header node has the same name as the group rows, but it sits directly under the
            // root while the rows sit inside FIXEDASSETSGROUPRECORDS.
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSGROUP", Program.FIXEDASSETSGROUP); 
            XmlElement rootFixedAssetsType = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            foreach (string s in dctfixtype.Keys)
            {
                Program.AppendXMLNode(xmldoc, rootFixedAssetsType, "FIXEDASSETSGROUP",
                    dctfixtype[s]["FixedTypeNum"].ToString() + "\t" +      //类别代码
                    dctfixtype[s]["FixedType"].ToString() + "\t" +      //类别名称
                    dctfixtype[s]["FixedDepreciation"].ToString() + "\t" +      //折旧方法
                    dctfixtype[s]["FixedRatio"].ToString()   //残值率
                    );
            }
            root.AppendChild(rootFixedAssetsType);
            #endregion
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        #endregion
    }
}
