/*
 * Exports one remote account book into a single XML file by pulling JSON from a series of HTTP
 * endpoints under Program.IP and appending one section per response. Login records the user name,
 * fills the account list and sets the per-user output folder that GetExportFile resolves against.
 * ExportOneAcct then runs a fixed order of steps: header and periods, subjects and level widths,
 * currencies, auxiliary items, voucher header, one voucher request per month, opening balances,
 * asset categories, and asset cards. CreateExportXMLFile creates the shared xmldoc, and every
 * later Append method reloads the file, adds its section and saves it again. The subject,
 * auxiliary-item and asset-category dictionaries filled by earlier steps are read by the voucher,
 * balance and asset-card steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Web;
using System.Xml;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObvaLor
{
    /// <summary>
    /// Holds state across calls, so Login must run before ExportOneAcct: Login supplies curUsername
    /// and FilePath, and each export request and output path is built from them.
    /// </summary>
    public class CKZExporter : IAcctExporter
    {
        /// <summary>
        /// Sent as the etype query value on every request this class builds.
        /// </summary>
        private int iType = 27; //27代表快账，无实际作用作为标识。
        private string curUsername;
        private string curPassword;
        /// <summary>
        /// The per-user output folder, set by Login as MainConfig.FILE_PATH, the user name and a
        /// trailing backslash; GetExportFile requires it to stay inside MainConfig.FILE_PATH.
        /// </summary>
        private string FilePath;

        /// <summary>
        /// Created by CreateExportXMLFile and reloaded from disk by each Append method, so the file
        /// on disk, not this object, carries the export between steps.
        /// </summary>
        private XmlDocument xmldoc;
        private XmlElement xmlelem;
        private Dictionary<string, string> dctACCTNAME;//获取科目代码与名字缓存
        /// <summary>
        /// Maps a subject code to its non-empty auxiliary class string; AppendAccountToXML rebuilds
        /// it, and the voucher and balance steps use it to decide whether a row gets auxiliary
        /// columns.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS ;//科目代码辅助核算标志
        /// <summary>
        /// Maps an auxiliary item id to "class, code, name, size, unit" joined with Program.tabKey,
        /// in that field order, as GetAssisItemFromID expects when it splits the value.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS ;
        /// <summary>
        /// Maps an asset category name to its '|' separated info string, in the order method, life,
        /// residual ratio, asset account, depreciation account, which AppendFixedAssetsToXML reads
        /// by index.
        /// </summary>
        private Dictionary<string, string> dctFIXS ;
        private Dictionary<int, string> dctCURS; //币种和汇率缓存

        /// <summary>
        /// Returns false and leaves pbVerify untouched.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            return false;
        }
        /// <summary>
        /// 获取账套目录
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="enterpriseno"></param>
        /// <param name="verifycode"></param>
        /// <returns></returns>
        public string Login(string username, string password, ref ListView lvAcct,string enterpriseno, string verifycode)
        {
            // Kept for the later export calls, which put the user name in every request URL and in
            // the output folder path.
            curUsername = username;
            curPassword = password;

            string url;
            string str_json;
            // Both credentials are percent-escaped with Uri.EscapeDataString so characters such as
            // '&' or '=' in a password cannot split the query string.
            url = Program.IP + "/login?loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&etype=" + iType;
            str_json = "";
            try
            {
                str_json = CommonUtils.CommonLogin(url);
            }
            catch (Exception ex)
            {
                // Any exception during the request is shown to the user, and the distinct return
                // value "LoginZWY" lets the caller tell a failed request from bad credentials.
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }
            // The body "555" is the only credential-failure signal checked here; any other body is
            // parsed as a JSON array of account books below.
            if (str_json == "555")
            {
                MessageBox.Show("快账账号密码不正确");
                return "LoginFail";
            }
            
            // A body that is not a JSON array throws here, before the list is cleared.
            JArray jNode = JArray.Parse(str_json);
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            for (int i = 0; i < jNode.Count; i++)
            {
                JObject jObj = (JObject)jNode[i];
                ListViewItem item = new ListViewItem();
                // Column order in each row is book id (item text), 1-based position in the
                // response, name, user id, start period; newlines in the name become spaces so a
                // row stays on one line.
                string bookid = jObj["FDBBookId"].ToString();
                string bookname = jObj["FDBName"].ToString().Replace('\n', ' ');
                string period = jObj["FDBStartData"].ToString();
                string currentPeriod = jObj["FDBCurrentData"].ToString();
                string startState = jObj["FDBStartState"].ToString();
                string userid = jObj["FDBUserId"].ToString();
                item.Text = bookid;
                item.SubItems.Add((i + 1).ToString());
                item.SubItems.Add(bookname);
                item.SubItems.Add(userid);
                // Books whose state is not the normal value are dropped from the list, but i still
                // advances, so the position column can skip numbers: with three books where the
                // second is dropped, the rows show 1 and 3.
                if (startState != "正常")
                    continue;
                // An empty start period is shown as "199701", so the column always holds six
                // yyyymm characters, which ExportOneAcct later reads by position from extInfo.
                if (period == "")
                    period = "199701";
                if (currentPeriod == "")
                    currentPeriod = period;

                item.SubItems.Add(period);
                lvAcct.Items.Add(item);
            }
            lvAcct.EndUpdate();
               

            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            // An empty string signals success to the caller.
            return "";
        }
        /// <summary>
        /// 导出一个账套
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="bookId"></param>
        /// <param name="AcctName"></param>
        /// <param name="extInfo"></param>
        /// <returns></returns>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            // Returns "True" on success; every failure returns a short label naming the stage, and
            // the file may already hold the sections written before that stage.
            string str_json = "";


            #region 导出账套信息
            string url, BeginMonth, BeginYear, CurrentMonth, CurrentYear;
            // extInfo must begin with a six-character yyyymm start period; the text before the
            // first tab is sent as iperiod, and the first six characters give the begin year and
            // month below.
            string[] arrPeriod = extInfo.Split('\t');
            BeginMonth = "";
            BeginYear = "";
            CurrentMonth = "";
            CurrentYear = "";

            // One WebClient is reused for every request in the export; only the URL passed to
            // OpenRead changes between stages.
            url = Program.IP + "/getacct?bookid=" + bookId + "&iperiod=" + arrPeriod[0] + "&etype=" + iType + "&username=" + curUsername;
            WebClient MyWebClient = new WebClient();
            MyWebClient.BaseAddress = url;
            MyWebClient.Encoding = Encoding.UTF8;
            MyWebClient.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream MyStream = null;
            StreamReader reader = null;
            try
            {
                MyStream = MyWebClient.OpenRead(url);
                reader = new StreamReader(MyStream);
                str_json = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                // A failure to fetch the book header ends the export before any file is created.
                return "账套信息url";
            }

            JArray jA;
            string iPeriod = string.Empty;
            JObject sElem = new JObject();
            int beginYear = 0, beginMonth = 0, currentYear = 0, currentMonth = 0;
            int bYM = 0, cYM = 0;
            try
            {

                // Parsed once before the retry check so that a body which is not JSON fails at
                // once and returns the header data label.
                jA = JArray.Parse(str_json);
                //数据返回错误，继续请求
                if (str_json == "[{}]")
                {
                    int i = 0;
                    // An empty-object answer is requested again up to 100 more times, stopping at
                    // the first different body; if every retry still returns "[{}]", that text is
                    // parsed and the missing AcctCurrentData field then fails inside this try.
                    while (i < 100)
                    {
                        try
                        {
                            MyStream = MyWebClient.OpenRead(url);
                            reader = new StreamReader(MyStream);
                            str_json = Regex.Unescape(reader.ReadToEnd());
                        }
                        catch (Exception ex)
                        {
                            return "账套信息data";
                        }
                        if (str_json != "[{}]")
                           break;
                        i++;

                    }
                    // The first element of this array supplies the current period and the
                    // back-info value used later for opening balances.
                    jA = JArray.Parse(str_json);
                }

                // The begin year and month come from extInfo, not from the server: "201501" gives
                // BeginYear "2015" and BeginMonth "01".
                BeginMonth = extInfo.ToString().Substring(4, 2);
                BeginYear = extInfo.ToString().Substring(0, 4);
                // AcctCurrentData must hold the year in its first four characters and the month at
                // positions 5–6, as in "2016-03-31", which yields "2016" and "03".
                CurrentMonth = jA[0]["AcctCurrentData"].ToString().Substring(5, 2);
                CurrentYear = jA[0]["AcctCurrentData"].ToString().Substring(0, 4);

                // Kept until the opening-balance request, which sends it as the period value.
                iPeriod = jA[0]["AcctBackInfo"].ToString();
                sElem["beginMonth"] = BeginMonth;
                sElem["beginYear"] = BeginYear;
                sElem["endMonth"] = CurrentMonth;
                sElem["endYear"] = CurrentYear;
                sElem["companyname"] = AcctName;
                // Starts a fresh XML file for this account; every later Append call reloads and
                // extends the file written here.
                CreateExportXMLFile(AcctName, sElem);


                beginYear = Convert.ToInt32(BeginYear);
                beginMonth = Convert.ToInt32(BeginMonth);
                currentYear = Convert.ToInt32(CurrentYear);
                currentMonth = Convert.ToInt32(CurrentMonth);
                // Periods become yyyymm integers so months can be walked in order: 2015 and 1 give
                // 201501, 2016 and 3 give 201603.
                bYM = beginYear * 100 + beginMonth;
                cYM = currentYear * 100 + currentMonth;
            }
            catch (Exception ex)
            {
                return "账套信息data";
            }
            #endregion

            #region 科目信息
            url = Program.IP + "/getsubject?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;


            try
            {
                MyStream = MyWebClient.OpenRead(url);
                reader = new StreamReader(MyStream);
                str_json = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "科目信息url";
            }

            // After unescaping, any remaining backslash becomes a space and bare None tokens are
            // removed so the text can parse as JSON.
            str_json =str_json.Replace("\\", " ");
            str_json = str_json.Replace("None", "");
            int iLevel = 0;
            string strACCLv = "";

            // This parse and the two Append calls are outside a try block, so bad subject data
            // raises an exception to the caller instead of returning a stage label.
            jA = JArray.Parse(str_json);
            // Fills iLevel with the deepest subject level and strACCLv with the per-level code
            // widths, and rebuilds the subject dictionaries that later stages read.
            AppendAccountToXML(AcctName, jA, ref iLevel, ref strACCLv);


            // Must follow AppendAccountToXML, since the level count and width string are only
            // known after every subject has been scanned.
            AppendSubjectInfoToXML(AcctName, iLevel, strACCLv);
            #endregion 


            #region 币种汇率设置
            url = Program.IP + "/getcurrency?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;

            try
            {
                MyStream = MyWebClient.OpenRead(url);
                reader = new StreamReader(MyStream);
                str_json = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "科目信息data";
            }
            // An empty body skips the currency section entirely.
            if (str_json != "")
            {
                JArray jCur = JArray.Parse(str_json);


                AppendCurrencyToXML(AcctName, jCur);
            }
            #endregion

            #region 辅助核算信息
            url = Program.IP + "/getassistitem?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            // Reset before the request so an empty answer leaves an empty dictionary, and vouchers
            // and balances then find no auxiliary items.
            dctASSISTITEMS = new Dictionary<string, string>();
            try
            {
                MyStream = MyWebClient.OpenRead(url);
                reader = new StreamReader(MyStream);
                str_json = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "辅助核算信息url";
            }
            str_json = str_json.Replace("\\", " ");
            // "None," becomes "null," so Python-style values in the array become JSON null.
            str_json = str_json.Replace("None,", "null,");

            try
            {
                if(str_json.Length>0)
                {
                    jA = JArray.Parse(str_json);
                    dctASSISTITEMS = GetAssistItems(jA);
                }
            }
            catch (Exception ex)
            {
                return "辅助核算信息data";
            }
            #endregion

            //添加凭证表头
            AppendVoucherHeaderToXML(AcctName);
            //遍历月份
            for (int i_YM = bYM; i_YM <= cYM; i_YM++)
            {
                // The yyyymm integer is split back into year and month by position, which assumes
                // a four-digit year.
                int y = System.Convert.ToInt32(i_YM.ToString().Substring(0, 4));
                int m = System.Convert.ToInt32(i_YM.ToString().Substring(4, 2));

                // Stepping past December gives month 13; the counter then jumps to January of the
                // next year: 201512 becomes 201513 on the next pass, and this branch sets it to
                // 201601, so the loop ends after cYM's month.
                if(m>12)
                {
                    i_YM = (y+1) * 100 + 1;
                    y ++;
                    m = 1;
                }

                string s_YM = i_YM.ToString();

                // The period sent is the six-digit yyyymm string, e.g. "201601".
                url = Program.IP + "/getvoucher?bookid=" + bookId+ "&period=" + s_YM + "&etype=" + iType + "&username=" + curUsername;

                try
                {
                    MyStream = MyWebClient.OpenRead(url);
                    reader = new StreamReader(MyStream);
                    str_json = Regex.Unescape(reader.ReadToEnd());
                }
                catch (Exception ex)
                {
                    return "凭证信息url";
                }
                // Each '/' in the body, including any in summaries or dates, becomes a space
                // before parsing.
                str_json = str_json.Replace("\\", " ");
                str_json = str_json.Replace("None,", "null,");
                str_json = str_json.Replace("/", " ");

                try
                {
                    if (str_json != "")
                    {

                        // The body is passed through Program.jsonString before JArray.Parse, and
                        // an exception from either returns the voucher data label.
                        str_json = Program.jsonString(str_json);
                        jA = JArray.Parse(str_json);
                        AppendVoucherToXML(AcctName, jA, s_YM);
                    }
                }
                catch (Exception ex)
                {
                    return "凭证信息data";
                }
            }


            #region 科目余额设置
            // Uses the AcctBackInfo value from the header response rather than a yyyymm built from
            // the period loop.
            url = Program.IP + "/getbalanceinit?bookid=" + bookId + "&period=" + iPeriod + "&etype=" + iType + "&username=" + curUsername;
            try
            {
                MyStream = MyWebClient.OpenRead(url);
                reader = new StreamReader(MyStream);
                str_json = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "余额信息url";
            }

            str_json = str_json.Replace("None,", "null,");
            try
            {
                if (str_json != "")
                {
                    jA = JArray.Parse(str_json);
                    // bYM is passed so each balance row is stamped with the book's start year and
                    // month.
                    AppendInitBalanceToXML(AcctName, jA, bYM);
                }
            }
            catch (Exception ex)
            {
                return "余额信息data";
            }

            #endregion

            #region 固定资产类别
            // The category request must come before the card request, since the categories fill
            // dctFIXS and the cards look their category up in it.
            url = Program.IP + "/getfixedassetstype?bookid=" + bookId+ "&etype=" + iType + "&username=" + curUsername;

            try
            {
                MyStream = MyWebClient.OpenRead(url);
                reader = new StreamReader(MyStream);
                str_json = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "固定资产类别url";
            }
            str_json = str_json.Replace("\\", " ");
            str_json = str_json.Replace("None,", "null,");

            try
            {
                if (str_json != "")
                {
                    jA = JArray.Parse(str_json);
                    // Also rebuilds dctFIXS from this array.
                    AppendFixedAssetTypesToXML(AcctName, jA);
                }
            }
            catch (Exception ex)
            {
                return "固定资产类别data";
            }
            #endregion

            #region 固定资产卡片信息
            // The current period is rebuilt as yyyymm from the header values, e.g. "2016" and "03"
            // give "201603".
            string CurrentPeriod = CurrentYear + CurrentMonth;
            url = Program.IP + "/getfixedassets?bookid=" + bookId + "&etype=" + iType + "&period=" + CurrentPeriod + "&username=" + curUsername;

            

            try
            {
                MyStream = MyWebClient.OpenRead(url);
                reader = new StreamReader(MyStream);
                str_json = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "固定资产卡片信息url";
            }
            str_json = str_json.Replace("\\", " ");
            str_json = str_json.Replace("None,", "null,");
            try
            {
                if (str_json != "")
                {
                    jA = JArray.Parse(str_json);
                    AppendFixedAssetsToXML(AcctName, jA);
                }
            }
            catch (Exception ex)
            {
                return "固定资产卡片信息data";
            }

            #endregion

            // The text "True" signals that every section was written.
            return "True";

        }
        #region APPendSample
        /// <summary>
        /// Writes the subject list and, from the same scan, works out the deepest level and the
        /// code width added at each level.
        /// </summary>
        private void AppendAccountToXML(string FileName, JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            // Reloads the file saved by the previous step so the new section is added after the
            // header.
            xmldoc.Load(GetExportFile(FileName));

            XmlNode node = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, node, "ACCTFIELD", Program.ACCTFIELD);
            XmlElement accountRecordElem = xmldoc.CreateElement("ACCTRECORDS");


            // Maps each level to the code length of the first subject seen at that level; level 0
            // is seeded with length 0.
            Dictionary<int, int> dict = new Dictionary<int, int>();
            // The result is passed to Program.GetKMLBByKMDM for each subject along with its code
            // and name.
            bool isNewACCT = Program.CheckIsNewACCT(oAccounts, "SubjectCode");
            iMaxLevel = 0;
            AcctLvStr = "";
            dict[0] = 0;
            // Both subject dictionaries and the currency cache are reset here, so a second export
            // on the same instance does not keep the first book's codes.
            dctKMFZHS = new Dictionary<string, string>();
            dctACCTNAME = new Dictionary<string, string>();
            dctCURS = new Dictionary<int, string>();

            for (int i = 0; i < oAccounts.Count; i++)
            {

                JObject oTmp = (JObject)oAccounts[i];

                string SubjectCode = oTmp["SubjectCode"].ToString();
                string SubjectName = oTmp["SubjectName"].ToString();
                string SubjectLevel = oTmp["SubjectLevel"].ToString();
                string KMFZHSValue = oTmp["SubjectItemClass"].ToString();
                string ActUnit = oTmp["SubjectUnit"].ToString();
                string Assist = "False";//辅助核算
                string Num = "False";
                string SubjectCurrency = oTmp["SubjectCurrency"].ToString();
                string Direction = oTmp["SubjectDirection"].ToString();
                string SubjectQuantity = oTmp["SubjectQuantity"].ToString();


                // An empty JSON list in the class field is treated as no auxiliary class.
                if (KMFZHSValue == "[]")
                {
                    KMFZHSValue = "";
                }
                // Only the class text "其他往来" marks the subject as using auxiliary accounting;
                // other non-empty classes still go into dctKMFZHS but keep the flag "False".
                if (KMFZHSValue == "其他往来")
                {
                    Assist = "True";
                }
                // The direction is reduced to two letters: "借" maps to "D" and every other value,
                // including an empty one, maps to "C".
                if(Direction=="借")
                {
                    Direction = "D";
                }
                else
                {
                    Direction = "C";
                }
                // A currency field of "False" means no foreign currency, so the base code "RMB" is
                // written instead.
                if (SubjectCurrency == "False")
                    SubjectCurrency = "RMB";
                 
                // A level becomes the new maximum only the first time a deeper level appears, so
                // levels must first appear in order without gaps; a jump from 1 straight to 3
                // reads a missing dict[2] and throws.
                if (Convert.ToInt32(SubjectLevel) > iMaxLevel)
                {
                    iMaxLevel = Convert.ToInt32(SubjectLevel);
                    // Worked example: first subjects "1001" (level 1), "100101" (level 2),
                    // "10010101" (level 3) give dict values 4, 6, 8 and AcctLvStr "4", then "4,2",
                    // then "4,2,2".
                    dict[iMaxLevel] = SubjectCode.Trim().Length;
                    if (iMaxLevel == 1)
                        AcctLvStr = dict[iMaxLevel].ToString();
                    else
                        AcctLvStr = AcctLvStr + "," + (dict[iMaxLevel] - dict[iMaxLevel - 1]).ToString();
                }

                // Only subjects with a class are stored, so a missing key later means no auxiliary
                // class.
                if(KMFZHSValue != "")
                dctKMFZHS[SubjectCode] = KMFZHSValue;


                // Any non-empty quantity field marks the subject as tracking quantities.
                if (SubjectQuantity != null && SubjectQuantity != "")
                    Num = "True";
                // Fields are written in the order of the ACCTFIELD header added above, each
                // followed by Program.tabKey, so the record ends with a trailing separator.
                Program.AppendXMLNode(xmldoc, accountRecordElem, "ACCT", SubjectCode.Trim() + Program.tabKey + SubjectLevel + Program.tabKey + Program.TrimTabKey(SubjectName) + Program.tabKey + Program.GetKMLBByKMDM(SubjectCode,SubjectName,isNewACCT) + Program.tabKey + Direction + Program.tabKey + ActUnit + Program.tabKey + SubjectCurrency + Program.tabKey + Num + Program.tabKey + Assist + Program.tabKey + KMFZHSValue + Program.tabKey);
            }

            // The records element is attached only after the loop, so all ACCT children appear
            // together under one ACCTRECORDS node.
            node.AppendChild(accountRecordElem);
            xmldoc.Save(GetExportFile(FileName));
        }
        /// <summary>
        /// 各级科目信息
        /// </summary>
        /// <param name="FileName"></param>
        private void AppendSubjectInfoToXML(string FileName,int iMaxLevel,string AcctStr)
        {
            xmldoc.Load(GetExportFile(FileName));

            XmlNode node = xmldoc.SelectSingleNode("EXPDATA");
            // ACCTACL gets the comma-separated width list, e.g. "4,2,2" for a three-level chart.
            Program.AppendXMLNode(xmldoc, node, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, node, "ACCTACL", AcctStr);
            

            xmldoc.Save(GetExportFile(FileName));
        }
        /// <summary>
        /// Builds a new document and saves it under FileName; this replaces xmldoc and any file of
        /// that name, so it has to run before every Append method.
        /// </summary>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            #region 创建导出的XML文档结构
            // Creating the document here is what makes xmldoc usable; the Append methods call
            // xmldoc.Load and need this instance to exist.
            xmldoc = new XmlDocument();
            //添加XML声明
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            //创建一个根节点
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);

            XmlNode node = xmldoc.SelectSingleNode("EXPDATA");
            //基本账套信息
            Program.AppendXMLNode(xmldoc, node, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, node, "COMANYNAME", FileName);
            // STARTDATE is yyyymm01, e.g. "2015" and "01" give "20150101".
            Program.AppendXMLNode(xmldoc, node, "STARTDATE", oBaseInfo["beginYear"].ToString() + oBaseInfo["beginMonth"].ToString() + "01");
            //获取账套开始日期
            int startYear, startMonth, endYear, endMonth;
            startYear = Convert.ToInt32(oBaseInfo["beginYear"].ToString());
            startMonth = Convert.ToInt32(oBaseInfo["beginMonth"].ToString());
            // Converting to int drops the leading zero, so month "01" is written as "1"; the
            // current year and period below are treated the same way.
            Program.AppendXMLNode(xmldoc, node, "STARTPERIOD", startMonth.ToString());
            endYear = Convert.ToInt32(oBaseInfo["endYear"].ToString());
            Program.AppendXMLNode(xmldoc, node, "CURRYEAR", endYear.ToString());
            endMonth = Convert.ToInt32(oBaseInfo["endMonth"].ToString());
            Program.AppendXMLNode(xmldoc, node, "CURRPERIOD", endMonth.ToString());
            Program.AppendXMLNode(xmldoc, node, "VERSIONS", Program.Versions);
            //增加对其他软件的兼容处理
            Program.AppendXMLNode(xmldoc, node, "SOFTNAME", "快账");
            Program.AppendXMLNode(xmldoc, node, "SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, node, "ISNEW", "1");
            Program.AppendXMLNode(xmldoc, node, "PERIODBYMONTH", "1");
            Program.AppendXMLNode(xmldoc, node, "CLOSED", "1");
            Program.AppendXMLNode(xmldoc, node, "CASHACCT", "1001");
            Program.AppendXMLNode(xmldoc, node, "BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, node, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, node, "DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, node, "EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, node, "EARNDIVACCT", "3104");
            
            // The database type is always written as this fixed value.
            string s_DBLX = "XQY.Normal";
            

            Program.AppendXMLNode(xmldoc, node, "DBTYPE", s_DBLX);
            Program.AppendXMLNode(xmldoc, node, "PERIODCOUNT", "12");

            // Gregorian leap-year rule: 2016 and 2000 are leap years, 1900 is not, so February
            // ends on the 29th only in the first two.
            bool isBigYear = false;
            if (((startYear % 400) == 0)
                || ((startYear % 4) == 0) && ((startYear % 100) != 0))
            {
                isBigYear = true;
            }
            // Writes twelve calendar-month periods, all in the start year whatever the start
            // month; each value is "month,first day,last day", e.g. i = 4 in 2016 gives
            // "4,20160401,20160430".
            for (int i = 1; i <= 12; i++)
            {
                if (i == 1 || i == 3 || i == 5 || i == 7 ||
                    i == 8 || i == 10 || i == 12)
                    Program.AppendXMLNode(xmldoc, node, "PERIOD" + i.ToString(), i.ToString() + "," + startYear.ToString() + (i > 9 ? i.ToString() : ("0" + i.ToString())) + "01," + startYear.ToString() + (i > 9 ? i.ToString() : ("0" + i.ToString())) + "31");
                else if (i == 2)
                {
                    if (isBigYear)
                        Program.AppendXMLNode(xmldoc, node, "PERIOD2", "2," + startYear.ToString() + "0201," + startYear.ToString() + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, node, "PERIOD2", "2," + startYear.ToString() + "0201," + startYear.ToString() + "0228");
                }
                else
                {
                    Program.AppendXMLNode(xmldoc, node, "PERIOD" + i.ToString(), i.ToString() + "," + startYear.ToString() + (i > 9 ? i.ToString() : ("0" + i.ToString())) + "01," + startYear.ToString() + (i > 9 ? i.ToString() : ("0" + i.ToString())) + "30");
                }
            }
            // Saving creates the file that every later step reloads.
            xmldoc.Save(GetExportFile(FileName));
            #endregion
        }
        /// <summary>
        /// Fills the four ref strings from the stored item in order code, name, size, unit; returns
        /// false and leaves them unchanged when the id is not present.
        /// </summary>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode, ref string sItemName, ref string spec, ref string unit)
        {
            string sName;
            if (dctItems.TryGetValue(sID, out sName))
            {
                sName = dctItems[sID];
                // The stored value is split with Program.tabKey used as a regex pattern; index 0
                // holds the class, which callers do not receive.
                string[] sFiled = Regex.Split(sName, Program.tabKey, RegexOptions.IgnoreCase);
                sItemCode = sFiled[1];
                sItemName = sFiled[2];
                spec = sFiled[3];
                unit = sFiled[4];
                return true;
            }
            return false;

        }
        /// <summary>
        /// Builds a fresh map from item id to its tab-joined fields; a repeated ItemId keeps the
        /// last entry.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dct = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject tJo = (JObject)jA[i];

                // The order class, code, name, size, unit must match the indices
                // GetAssisItemFromID reads.
                dct[tJo["ItemId"].ToString()] = tJo["ItemClass"] + Program.tabKey + tJo["ItemCode"] + Program.tabKey + tJo["ItemName"] + Program.tabKey + tJo["ItemSize"] + Program.tabKey + tJo["ItemUnit"];
            }
            return dct;
        }
        /// <summary>
        /// Creates the empty VOUCHERRECORDS container that AppendVoucherToXML finds by path, so
        /// this must run before the month loop.
        /// </summary>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(GetExportFile(FileName));
            XmlNode node = xmldoc.SelectSingleNode("EXPDATA");
            // The column header list for voucher records is written once, before any voucher rows.
            Program.AppendXMLNode(xmldoc, node, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称");

            XmlElement voucherElem = xmldoc.CreateElement("VOUCHERRECORDS");

            // Appended after the column header, so voucher rows added later sit under this
            // element.
            node.AppendChild(voucherElem);
            xmldoc.Save(GetExportFile(FileName));
        }
        /// <summary>
        /// Writes the currency list with the base currency first, followed by each currency from
        /// the server.
        /// </summary>
        private void AppendCurrencyToXML(string FileName, JArray ja)
        {
            xmldoc.Load(GetExportFile(FileName));
            XmlNode node = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, node, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");

            XmlElement curElem = xmldoc.CreateElement("CURRECORDS");
            // The base currency row is always added, so the section has at least one row even when
            // the server list is empty.
            Program.AppendXMLNode(xmldoc, curElem, "CUR", "RMB" + Program.tabKey + "人民币" + Program.tabKey + "1" + Program.tabKey + "*" + Program.tabKey);
            for (int i = 0; i < ja.Count; i++)
            {
                JObject oTmp = (JObject)ja[i];
                // The rate mode column is written as "*" for every currency, and CurrBasic is
                // copied as the base-currency flag.
                Program.AppendXMLNode(xmldoc, curElem, "CUR", oTmp["CurrCode"] + Program.tabKey + oTmp["CurrName"] + Program.tabKey + oTmp["CurrBasic"] + Program.tabKey + "*" + Program.tabKey);
            }
            node.AppendChild(curElem);
            xmldoc.Save(GetExportFile(FileName));
        }
        /// <summary>
        /// Appends one month's voucher lines to the existing VOUCHERRECORDS node; called once per
        /// month from the export loop, so rows accumulate across months.
        /// </summary>
        private void AppendVoucherToXML(string FileName, JArray oAccounts, string sCurPeriod)
        {
            xmldoc.Load(GetExportFile(FileName));
            // The descendant path finds the container added by AppendVoucherHeaderToXML; rows are
            // appended straight to it, so no new records element is created per month.
            XmlNode node = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oTmp = (JObject)oAccounts[i];
                string SubjectName = "";
                string FZItemClass = "";
                string FZ1 = "";
                string K1 = "";
                string SY1 = "";
                string VoucherSummary = oTmp["VoucherSummary"].ToString(); //摘要
                string VoucherWord = oTmp["VoucherWord"].ToString();      //凭证字
                string VoucherNumber = oTmp["VoucherNumber"].ToString(); //凭证号
                string VoucherCurrency = oTmp["VoucherCurrency"].ToString(); //币种
                string VoucherExchange = oTmp["VoucherExchange"].ToString(); //汇率
                string SubjectCode = ((oTmp["VoucherCode"].ToString()).Trim());//科目

                decimal VoucherMoneyFor = Convert.ToDecimal((((oTmp["VoucherMoneyFor"].ToString() == "" || oTmp["VoucherMoneyFor"].ToString() == "0.00") ? "0" : oTmp["VoucherMoneyFor"])));//金额(原币)
                decimal VoucherDeMoney = Convert.ToDecimal((((oTmp["VoucherDeMoney"].ToString() == "" || oTmp["VoucherDeMoney"].ToString() == "0.00" ? "0" : oTmp["VoucherDeMoney"]))));//借方金额
                decimal VoucherCrMoney = Convert.ToDecimal((((oTmp["VoucherCrMoney"].ToString() == "" ||oTmp["VoucherCrMoney"].ToString()=="0.00") ? "0" : oTmp["VoucherCrMoney"])));//贷方金额
                decimal VoucherQuantity = Convert.ToDecimal((((oTmp["VoucherQuantity"].ToString() == "" ||oTmp["VoucherQuantity"].ToString()=="0.00") ? "0" : oTmp["VoucherQuantity"])));//数量
                decimal VoucherPrice = Convert.ToDecimal((((oTmp["VoucherPrice"].ToString() == "" || oTmp["VoucherPrice"].ToString()=="0.00") ? "0" : oTmp["VoucherPrice"])));//单价
                string VoucherPrepare = oTmp["VoucherPrepare"].ToString();//制单人
                string VoucherAudit = oTmp["VoucherAudit"].ToString();//审核人
                string VoucherCarry = oTmp["VoucherCarry"].ToString();//记账人
                string VoucherAttached = oTmp["VoucherAttached"].ToString();//附单据数量
                string VoucherIsCarry = oTmp["VoucherIsCarry"].ToString();//是否已记账
                string VoucherClear = oTmp["VoucherClear"].ToString();//结算方式
                string VoucherClearNum = oTmp["VoucherClearNum"].ToString();//支票号
                string VoucherEntryNo = oTmp["VoucherEntryNo"].ToString();//分录号
                string iPeriod = oTmp["VoucherBackInfo"].ToString();

                string aFZHXID = "";
                string VoucherItemClass = oTmp["VoucherItemClass"].ToString();

                // The item class is scanned only when it contains 'A' or 'D'; then every known
                // item id that appears as a substring is a match, and the last one found in
                // enumeration order is kept.
                if (VoucherItemClass.Contains('A') || VoucherItemClass.Contains('D'))
                {
                    foreach (KeyValuePair<string, string> kv in dctASSISTITEMS)
                    {
                        if (VoucherItemClass.Contains(kv.Key))
                        {
                            aFZHXID = kv.Key;
                        }
                    }
                }

                string VoucherData = oTmp["VoucherData"].ToString();

                // When the subject is not in dctKMFZHS, TryGetValue leaves FZItemClass null, so
                // the placeholder below is not applied and an empty class column is written.
                if (dctKMFZHS.TryGetValue(SubjectCode, out FZItemClass))
                {
                    // The item fields are looked up only when the subject has an auxiliary class
                    // and an item id was matched; the ref order puts code into FZ1, name into K1,
                    // size into SY1 and unit into SubjectName.
                    if (aFZHXID != "")
                        GetAssisItemFromID(aFZHXID, ref dctASSISTITEMS, ref FZ1, ref K1, ref SY1, ref SubjectName);
                }
                // A matched item that yields no code or no name on a subject with a class gets
                // code "001" and a name text asking for correction, so the row still carries both
                // values.
                if(aFZHXID!="")
                {
                    if ((FZItemClass != null && FZ1 == "") || (FZItemClass != null && K1 == ""))
                    {
                        FZ1 = "001";
                        K1 = "空（请修改）";
                    }
                }
                else
                {
                    // Without a matched item id the class column is cleared even when the subject
                    // has a class.
                    FZItemClass = "";
                }

                // The period month comes from characters 4–5 of the yyyymm string, e.g. "201603"
                // gives 3.
                int iMonth = Convert.ToInt32(sCurPeriod.Substring(4, 2));

                if (VoucherCurrency == "")
                {
                    VoucherCurrency = "RMB";
                }

                // A zero rate on a base-currency line is written as 1.
                if (VoucherExchange == "0" && VoucherCurrency == "RMB")
                {
                    VoucherExchange = "1";
                }
                // A zero original amount is filled with debit plus credit, e.g. debit 100 and
                // credit 0 give 100, so base-currency lines carry their amount in both columns.
                if (VoucherMoneyFor == 0)
                {
                    VoucherMoneyFor = VoucherDeMoney + VoucherCrMoney;
                }
 
                if(VoucherIsCarry=="")
                {
                    VoucherIsCarry = "False";
                }
                // A missing entry number falls back to the line's 1-based position in this month's
                // array, e.g. the third record gets "3".
                if(VoucherEntryNo=="")
                {
                    VoucherEntryNo = (i+1).ToString();
                }
                if(VoucherAttached=="")
                {
                    VoucherAttached="0";
                }
                if(VoucherQuantity.ToString() == "")
                {
                    VoucherQuantity = 0;
                }
                if(VoucherPrice.ToString() == "")
                {
                    VoucherPrice = 0;
                }

                // Lines whose original, debit and credit amounts are all zero are not written.
                if (VoucherMoneyFor == 0 && VoucherDeMoney == 0 && VoucherCrMoney == 0)
                { }
                else
                Program.AppendXMLNode(xmldoc, node, "VOUCHER", iMonth + Program.tabKey + VoucherData + Program.tabKey + VoucherWord + Program.tabKey + VoucherNumber + Program.tabKey + VoucherSummary + Program.tabKey + SubjectCode + Program.tabKey + VoucherCurrency + Program.tabKey + VoucherExchange + Program.tabKey + VoucherMoneyFor + Program.tabKey + VoucherDeMoney + Program.tabKey + VoucherCrMoney + Program.tabKey + VoucherQuantity + Program.tabKey + VoucherPrice + Program.tabKey + VoucherPrepare + Program.tabKey + VoucherAudit + Program.tabKey + VoucherCarry + Program.tabKey + VoucherAttached + Program.tabKey + VoucherIsCarry + Program.tabKey + Program.tabKey + Program.tabKey + VoucherEntryNo + Program.tabKey + FZItemClass + Program.tabKey + FZ1 + Program.tabKey + K1 + Program.tabKey + SY1 + Program.tabKey + SubjectName + Program.tabKey);
            }
            //end for
            xmldoc.Save(GetExportFile(FileName));
        }
        /// <summary>
        /// 期初余额
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            // Writes the opening-balance records, stamping each with the book's start year and
            // month.
            xmldoc.Load(GetExportFile(FileName));

            XmlNode node = xmldoc.SelectSingleNode("EXPDATA");


            //期初余额
            Program.AppendXMLNode(xmldoc, node, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称");
            // StartPeriod is a yyyymm integer: 201501 gives year 2015 and month 1.
            Int32 StartYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            Int32 BeginMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            XmlElement balanceElem = xmldoc.CreateElement("BALRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oTmp = (JObject)oAccounts[i];
                string SubjectCode = oTmp["BalanceCode"].ToString();//科目
                string BalanceCurrency = oTmp["BalanceCurrency"].ToString();//币种
                // Each empty amount field counts as zero; any other text must convert to decimal,
                // or the exception ends the balance stage.
                decimal BalanceDeCurrFor = ((oTmp["BalanceDeCurrFor"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceDeCurrFor"]));//原币本期发生借方
                decimal BalanceDeCurr = ((oTmp["BalanceDeCurr"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceDeCurr"]));//本位币本期发生借方
                decimal BalanceDeCurrNum = ((oTmp["BalanceDeCurrNum"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceDeCurrNum"]));//本期发生借方数量
                decimal BalanceCrCurrFor = ((oTmp["BalanceCrCurrFor"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceCrCurrFor"]));//原币本期发生贷方
                decimal BalanceCrCurr = ((oTmp["BalanceCrCurr"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceCrCurr"]));//本位币本期发生贷方
                decimal BalanceCrCurrNum = ((oTmp["BalanceCrCurrNum"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceCrCurrNum"]));//本期发生贷方数量
                decimal BalanceDeEndFor = ((oTmp["BalanceDeEndFor"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceDeEndFor"]));//原币期末余额借方
                decimal BalanceDeEnd = ((oTmp["BalanceDeEnd"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceDeEnd"]));//本位币期末余额借方
                decimal BalanceDeEndNum = ((oTmp["BalanceDeEndNum"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceDeEndNum"]));//期末余额借方数量
                decimal BalanceCrEndFor = ((oTmp["BalanceCrEndFor"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceCrEndFor"]));//原币期末余额贷方
                decimal BalanceCrEnd = ((oTmp["BalanceCrEnd"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceCrEnd"]));//本位币期末余额贷方
                decimal BalanceCrEndNum = ((oTmp["BalanceCrEndNum"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceCrEndNum"]));//期末余额贷方数量
                decimal BalanceDeBeginFor = ((oTmp["BalanceDeBeginFor"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceDeBeginFor"]));//原币期初余额借方
                decimal BalanceDeBegin = ((oTmp["BalanceDeBegin"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceDeBegin"]));//本位币期初余额借方
                decimal BalanceDeBeginNum = ((oTmp["BalanceDeBeginNum"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceDeBeginNum"]));//期初借方余额数量
                decimal BalanceCrBeginFor = ((oTmp["BalanceCrBeginFor"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceCrBeginFor"]));//原币期初余额贷方
                decimal BalanceCrBegin = ((oTmp["BalanceCrBegin"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceCrBegin"]));//本位币期初余额贷方
                decimal BalanceCrBeginNum = ((oTmp["BalanceCrBeginNum"].ToString()) == "" ? 0 : Convert.ToDecimal(oTmp["BalanceCrBeginNum"]));//期初余额贷方数量
                // Unlike vouchers, the balance row's item class field is used directly as the item
                // id.
                string aFZHXID = oTmp["BalanceItemClass"].ToString(); //辅助核算
                string FZItemClass = "";
                string FZ1 = "";
                string K1 = "";
                string SY1 = "";
                string SubjectName = "";
                // Rows without a subject code are skipped.
                if (SubjectCode == "" || SubjectCode == null)
                {
                    continue;
                }
                if (BalanceCurrency == "")
                    BalanceCurrency = "RMB";

                // Auxiliary columns follow the same rules as in the voucher export, including the
                // "001" placeholder when the item gives no code or name.
                if (dctKMFZHS.TryGetValue(SubjectCode, out FZItemClass))
                {
                    if (aFZHXID != "")
                        GetAssisItemFromID(aFZHXID, ref dctASSISTITEMS, ref FZ1, ref K1, ref SY1, ref SubjectName);
                }
                if (aFZHXID != "")
                {
                    if ((FZItemClass != null && FZ1 == "") || (FZItemClass != null && K1 == ""))
                    {
                        FZ1 = "001";
                        K1 = "空（请修改）";
                    }
                }
                else
                {
                    FZItemClass = "";
                }
                // The two opening credit amounts, original and base, are negated when written,
                // e.g. 500 becomes -500; the credit quantity and all other amounts keep their
                // sign.
                Program.AppendXMLNode(xmldoc, balanceElem, "BAL", StartYear + Program.tabKey + BeginMonth + Program.tabKey + SubjectCode + Program.tabKey + BalanceCurrency + Program.tabKey + BalanceDeCurrFor + Program.tabKey + BalanceDeCurr + Program.tabKey + BalanceDeCurrNum + Program.tabKey + BalanceCrCurrFor + Program.tabKey + BalanceCrCurr + Program.tabKey + BalanceCrCurrNum + Program.tabKey + BalanceDeEndFor + Program.tabKey + BalanceDeEnd + Program.tabKey + BalanceDeEndNum + Program.tabKey + BalanceCrEndFor + Program.tabKey + BalanceCrEnd + Program.tabKey + BalanceCrEndNum + Program.tabKey + BalanceDeBeginFor + Program.tabKey + BalanceDeBegin + Program.tabKey + BalanceDeBeginNum + Program.tabKey + BalanceCrBeginFor * -1 + Program.tabKey + BalanceCrBegin * -1 + Program.tabKey + BalanceCrBeginNum + Program.tabKey + FZItemClass + Program.tabKey + FZ1 + Program.tabKey + K1 + Program.tabKey + SY1 + Program.tabKey + SubjectName + Program.tabKey);
                // Each balance is written a second time with "*" in place of the currency code and
                // identical amounts, so every source row gives two BAL records.
                Program.AppendXMLNode(xmldoc, balanceElem, "BAL", StartYear + Program.tabKey + BeginMonth + Program.tabKey + SubjectCode + Program.tabKey + "*" + Program.tabKey + BalanceDeCurrFor + Program.tabKey + BalanceDeCurr + Program.tabKey + BalanceDeCurrNum + Program.tabKey + BalanceCrCurrFor + Program.tabKey + BalanceCrCurr + Program.tabKey + BalanceCrCurrNum + Program.tabKey + BalanceDeEndFor + Program.tabKey + BalanceDeEnd + Program.tabKey + BalanceDeEndNum + Program.tabKey + BalanceCrEndFor + Program.tabKey + BalanceCrEnd + Program.tabKey + BalanceCrEndNum + Program.tabKey + BalanceDeBeginFor + Program.tabKey + BalanceDeBegin + Program.tabKey + BalanceDeBeginNum + Program.tabKey + BalanceCrBeginFor * -1 + Program.tabKey + BalanceCrBegin * -1 + Program.tabKey + BalanceCrBeginNum + Program.tabKey + FZItemClass + Program.tabKey + FZ1 + Program.tabKey + K1 + Program.tabKey + SY1 + Program.tabKey + SubjectName + Program.tabKey);
            }
            //end for
            node.AppendChild(balanceElem);
            xmldoc.Save(GetExportFile(FileName));
        }
              
        /// <summary>
        /// Writes the asset categories and rebuilds dctFIXS, which the asset card step reads.
        /// </summary>
        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(GetExportFile(FileName));

            XmlNode node = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, node, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");
            XmlElement fixedassetsgroupElem = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            // Reset on each call so categories from an earlier export do not remain.
            dctFIXS = new Dictionary<string, string>();


            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oTmp = (JObject)oAccounts[i];

                // Keyed by category name because cards refer to their category by name; a repeated
                // name keeps the last info string.
                dctFIXS[oTmp["FName"].ToString()] = oTmp["FBackInfo"].ToString();

                // Each row is code, name, method and ratio copied from the server fields.
                Program.AppendXMLNode(xmldoc, fixedassetsgroupElem, "FIXEDASSETSGROUP", oTmp["FCode"] + Program.tabKey + oTmp["FName"] + Program.tabKey + oTmp["FMethod"] + Program.tabKey + oTmp["FRatio"] + Program.tabKey);
            }
            //end for
            node.AppendChild(fixedassetsgroupElem);
            xmldoc.Save(GetExportFile(FileName));
        }
        /// <summary>
        /// 固定资产卡片信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="array"></param>
        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            // Writes one record per asset card, taking method, life, ratio and accounts from the
            // card's category when it is known.
            xmldoc.Load(GetExportFile(FileName));
            XmlNode node = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, node, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement fixedassetsElem = xmldoc.CreateElement("FIXEDASSETSRECORDS");


            Dictionary<string, Dictionary<string, string>> fixMaps = new Dictionary<string, Dictionary<string, string>>();

            foreach (JToken json in array)
            {
                JObject oTmp = (JObject)json;
                Dictionary<string, string> fixMap = new Dictionary<string, string>();
                // The card's category name is the key into dctFIXS.
                string s_ZILB = oTmp["FixedType"].ToString();
                string sLBBH;
                // A card whose category is empty or not in the list keeps its own life, ratio
                // and accounts, with no method.
                if (!dctFIXS.TryGetValue(s_ZILB, out sLBBH))
                    sLBBH = "|" + oTmp["FixedDeadline"] + "|" + oTmp["FixedRatio"] + "|" + oTmp["FixedSubjectF"].ToString().Split(' ')[0] + "|" + oTmp["FixedSubjectD"].ToString().Split(' ')[0];
                // Indices used below: 0 method, 1 life, 2 residual ratio, 3 asset account, 4
                // depreciation account; the fallback string starts with '|', so index 0 is empty
                // for cards without a category.
                string[] tempLBBH = sLBBH.Split('|');
                double assetsRatio = Convert.ToDouble(tempLBBH[2]);
                
                // Ratios above 1 are read as percentages: 5 becomes 0.05, while 0.05 and 1 stay as
                // they are.
                if (assetsRatio > 1)
                    assetsRatio = assetsRatio / 100;
                string residualRatio = assetsRatio.ToString();
                //资产编号
                string assetsID = oTmp["FixedNumber"].ToString();
                string assetsName = Program.TrimTabKey(oTmp["FixedName"].ToString());
                string department = oTmp["FixedDepartment"].ToString();
                // A start date such as "2016年3月" becomes "2016-3", which gives year "2016" and
                // month "3".
                string assetsDate = oTmp["FixedBeginData"].ToString().Replace("年","-").Replace("月","");
                string year = assetsDate.Split('-')[0];
                string month = assetsDate.Split('-')[1];
                // The branches compare the month against unpadded values such as "4" and add the
                // leading zero themselves; each date is moved to the month's last day, with
                // February always the 28th: "2016-3" becomes "2016-03-31" and "2016-11" becomes
                // "2016-11-30".
                if (month == "2")
                {
                    assetsDate = year + "-0" + month + "-28";
                }
                else if (month == "4" || month == "6" || month == "9" || month == "11")
                {
                    if (month == "11")
                        assetsDate = year + "-" + month + "-30";
                    else
                        assetsDate = year + "-0" + month + "-30";
                }
                else
                {
                    if (month == "10" || month == "12")
                        assetsDate = year + "-" + month + "-31";
                    else
                        assetsDate = year + "-0" + month + "-31";
                }
                string assetsStatus = oTmp["FixedState"].ToString();
                
                string assetsWay = tempLBBH[0];
                // The life must be integer text; anything else throws and ends the asset card
                // stage.
                double assetsExpires = Int32.Parse(tempLBBH[1]);
                //原值科目
                string f_AssetLeft = oTmp["FixedSubjectF"].ToString().Split(' ')[0];
                string f_DeprLeft = oTmp["FixedSubjectD"].ToString().Split(' ')[0];
                string f_DeprRight = oTmp["FixedSubjectDF"].ToString().Split(' ')[0];

                decimal current = Convert.ToDecimal(oTmp["FixedOriginal"]);  //变动前金额
                string beginDepreciation = oTmp["FixedBeginDepraciation"].ToString();//已计提折旧金额
                string fixedPeriods = oTmp["FixedPeriods"].ToString();       //折旧总月数
                string monthDepreciation = oTmp["FixedMonthDepraciation"].ToString();//月折旧额

                // The account codes read from the card are replaced by the category's values, and
                // both depreciation columns take index 4.
                f_AssetLeft = tempLBBH[3];
                f_DeprLeft = tempLBBH[4];
                f_DeprRight = tempLBBH[4];

                // Empty category and department are written as "空", and empty period counts and
                // monthly depreciation as "0", so those columns always have a value; the lookup
                // above used the original empty category.
                if(s_ZILB == "")
                {
                    s_ZILB = "空";
                }
                if(department == "")
                {
                    department = "空";
                }
                if(fixedPeriods == "")
                {
                    fixedPeriods = "0";
                }
                if(monthDepreciation == "")
                {
                    monthDepreciation = "0";
                }

                // The double Program.tabKey after the date leaves one column empty between the
                // date and the status.
                Program.AppendXMLNode(xmldoc, fixedassetsElem, "FIXEDASSETS", assetsID + Program.tabKey + assetsName + Program.tabKey + s_ZILB + Program.tabKey + department + Program.tabKey + assetsDate + Program.tabKey
                                                                             + Program.tabKey + assetsStatus + Program.tabKey + assetsWay + Program.tabKey + assetsExpires + Program.tabKey
                                                                             + residualRatio + Program.tabKey + f_AssetLeft + Program.tabKey + f_DeprLeft + Program.tabKey + f_DeprRight + Program.tabKey
                                                                             + current + Program.tabKey + fixedPeriods + Program.tabKey + beginDepreciation + Program.tabKey + monthDepreciation + Program.tabKey);
            }
            //end for
            node.AppendChild(fixedassetsElem);
            xmldoc.Save(GetExportFile(FileName));
        }
        /// <summary>
        /// Resolves the XML path for an account name and throws ArgumentException if it would leave
        /// the output folders.
        /// </summary>
        private string GetExportFile(string FileName)
        {
            // Each path is made absolute with Path.GetFullPath so ".." parts are resolved before
            // the prefix checks.
            string baseDir = Path.GetFullPath(MainConfig.FILE_PATH + "\\");
            string userDir = Path.GetFullPath(FilePath);
            string fullPath = Path.GetFullPath(userDir + FileName + ".xml");
            // Both checks ignore case: the user folder must lie under FILE_PATH, and the file
            // under the user folder; a name such as "..\x" resolves to the parent of the user
            // folder and is rejected.
            if (!userDir.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)
                || !fullPath.StartsWith(userDir, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("导出文件路径无效: " + FileName);
            // The same absolute path is returned on every call for a given name, so each Append
            // method loads and saves the one file.
            return fullPath;
        }
        #endregion

    }
}
