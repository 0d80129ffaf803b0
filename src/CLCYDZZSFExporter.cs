/*
 * Pulls one accounting book from a remote HTTP service as JSON and writes it into one
 * tab-delimited XML export file, section by section. Login checks the credentials, fills the book
 * list and sets the output folder; ExportOneAcct then fetches book info, accounts, assist items,
 * vouchers per period, opening balances, fixed-asset types and fixed-asset cards, in that order,
 * with one Append method per section. Each Append method reloads the file from disk, adds its
 * nodes under EXPDATA and saves it again, so the file made by CreateExportXMLFile must exist
 * first. The account step fills shared dictionaries of remapped codes, assist classes and account
 * names, which the voucher, balance and fixed-asset steps read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Xml;
using System.Windows.Forms;
using System.Net;
using Newtonsoft.Json;
using System.IO;
using System.Drawing;
using System.Text.RegularExpressions;

namespace ObvaLor
{
    /// <summary>
    /// Holds session values set by Login (credentials, response-format flags, output folder) that
    /// ExportOneAcct reads, plus lookup tables filled while one book is exported and read by later
    /// steps of the same export.
    /// </summary>
    public class CLCYDZZSFExporter : IAcctExporter
    {
        //记录当前的用户名和密码
        private string curUsername;
        private string curPassword;
        /// <summary>
        /// priseno and ssername are copied from Login's arguments and placed into the book-info URL
        /// built in ExportOneAcct.
        /// </summary>
        private string priseno = "";
        private string ssername = "";
        /// <summary>
        /// Sent as the etype query value on the login request and on every request made by
        /// ExportOneAcct.
        /// </summary>
        private int iType = 401;
        /// <summary>
        /// Set by Login when the response is an object carrying data or rows; ExportOneAcct then
        /// adds ver20=1 and the chosen custid to the book-info URL.
        /// </summary>
        private bool bVer20 = false;
        /// <summary>
        /// Set by Login when the response object carries items; ExportOneAcct then adds new20=1 to
        /// the book-info URL.
        /// </summary>
        private bool newVer20 = false;
        /// <summary>
        /// Set in CreateExportXMLFile from ProSetName to 1, 2 or 3; AppendAccountToXML uses it to
        /// choose how each account's category is looked up.
        /// </summary>
        private int KJType = 1;
        /// <summary>
        /// Output folder ending in a backslash, set by Login; every section reads and writes
        /// FilePath + book name + ".xml".
        /// </summary>
        private string FilePath;
        /// <summary>
        /// Shared document: CreateExportXMLFile replaces it, and each Append method reloads it from
        /// the saved file before adding nodes.
        /// </summary>
        private XmlDocument xmldoc;
        private XmlElement xmlelem;
        /// <summary>
        /// Maps an account's original fullNumber to its assist class; filled by AppendAccountToXML
        /// and read by the voucher and opening-balance steps.
        /// </summary>
        Dictionary<string, string> dctKMFZHS = new Dictionary<string, string>();
        /// <summary>
        /// Maps the written (possibly padded) account code to "name_level"; the fixed-asset step
        /// matches names and the level suffix against it.
        /// </summary>
        Dictionary<string, string> dctACCTNAME = new Dictionary<string, string>();
        /// <summary>
        /// Maps an assist item id to "class\tcode\tname" as built by GetAssistItems.
        /// </summary>
        Dictionary<string, string> dctASSISTITEMS = new Dictionary<string, string>();
        /// <summary>
        /// Maps account level to the cumulative code length from GetMaxLevelLen; AppendAccountToXML
        /// also adds level 0 with length 0.
        /// </summary>
        Dictionary<int, int> dctLevel = new Dictionary<int, int>();
        /// <summary>
        /// Maps an original account code to the padded code written to the file, so vouchers and
        /// balances can translate their codes.
        /// </summary>
        Dictionary<string, string> dctKMDM = new Dictionary<string, string>();
        /// <summary>
        /// Maps fixed-asset type number to type name; AppendFixedAssetsToXML2 resolves a card's
        /// type through it.
        /// </summary>
        Dictionary<string, string> FATypes = new Dictionary<string, string>();
        /// <summary>
        /// Filled only by AppendVoucherNumToXML, mapping FGroupID to FName.
        /// </summary>
        private Dictionary<string, string> dctVoucherNum;
        /// <summary>
        /// Holds every cleaned book name shown so far by this instance, across calls, so repeated
        /// names can be told apart.
        /// </summary>
        private Dictionary<string, string> companyNAME = new Dictionary<string, string>();
        /// <summary>
        /// Taken from the book info's userName; used as the voucher maker when a voucher has no
        /// maker of its own.
        /// </summary>
        private string makerName;
        /// <summary>
        /// 显示电子版验证码
        /// </summary>
        /// <param name="pbVerify">验证码控件</param>
        /// <returns>是否是验证码图片</returns>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            // Fetches the verification image from the service configured in Program.IP; etype=4 is
            // fixed here rather than taken from iType.
            string reqUrl = Program.IP + "/getverifypic?etype=4";
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(reqUrl);
            req.UserAgent = @"Mozilla/6.0 (MSIE 6.0; Windows NT 5.1; Natas.Robot)";
            // Timeout is in milliseconds, so the request waits at most three seconds for the
            // image.
            req.Timeout = 3000;
            //发送请求并获取相应回应数据
            HttpWebResponse res = (HttpWebResponse)req.GetResponse();
            //判断返回内容是否为图片，如果是图片则显示
            if (res.ContentType.ToLower().StartsWith("image/"))
            {
                //返回图片
                using (Stream stream = res.GetResponseStream())
                {
                    pbVerify.Image = Image.FromStream(stream);
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Rebuilds the ListView from the JSON book list, reading id, name and user id from the
        /// property names passed in, because each login response format uses different keys.
        /// </summary>
        private void RefreshAcctList(JArray ja, ref ListView lvAcct, string sID, string sAcctName, string sUserID)
        {
            // Clears the old rows first; BeginUpdate/EndUpdate around the loop stop the control
            // redrawing once per added row.
            lvAcct.Items.Clear();
            //登录成功，显示账套列表
            lvAcct.BeginUpdate();
            string bookname = "";
            for (int i = 0; i < ja.Count; i++)
            {
                JObject jo = null;
                try
                {
                    // Entries that are not JSON objects fail this cast and are skipped.
                    jo = (JObject)ja[i];
                }
                catch (Exception ex)
                {
                    continue;
                }
                // Entries whose Step property is "0" are left out of the list.
                if (jo.Property("Step") != null && jo["Step"].ToString() == "0")
                    continue;

                ListViewItem lvi = new ListViewItem();
                // Rows are added only when the id is not empty.
                if (jo[sID].ToString() != "")
                {
                    lvi.Text = jo[sID].ToString();
                    // Newlines, '.', '?' and '*' are turned into spaces, since the name later
                    // becomes part of the export file name.
                    string AcctName = jo[sAcctName].ToString().Replace('\n', ' ');
                    //字符过滤
                    AcctName = AcctName.Replace('.', ' ');
                    AcctName = AcctName.Replace('?', ' ');
                    AcctName = AcctName.Replace('*', ' ');
                    string UserID = jo[sUserID].ToString();
                    // A name already in companyNAME gets the loop index appended: two "ABC" books
                    // at positions 0 and 3 show as "ABC" and "ABC3".
                    if (companyNAME.TryGetValue(AcctName, out bookname))
                    {
                        AcctName = AcctName + i.ToString();
                    }
                    companyNAME[AcctName] = AcctName;
                    // Columns are: id as the item text, 1-based position in the JSON array,
                    // cleaned name, user id.
                    lvi.SubItems.Add((i + 1).ToString());
                    lvi.SubItems.Add(AcctName);
                    lvi.SubItems.Add(UserID);
                    lvAcct.Items.Add(lvi);
                }
            }
            lvAcct.EndUpdate();
        }
        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="lvAcct"></param>
        /// <param name="enterpriseno">企业编号</param>
        /// <param name="verifycode"></param>
        /// <returns></returns>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            // Credentials and enterprise number are kept in fields because ExportOneAcct builds
            // its URLs from them.
            curUsername = username;
            curPassword = password;
            ssername = username;
            priseno = enterpriseno;
            //验证用户名密码，并获得账套列表
            string url = Program.IP + "/login?webdisplay=0&loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&entno=" + enterpriseno + "&verifycode=" + verifycode + "&etype=" + iType.ToString();
            string sResult = "";

            try
            {
                // Any exception from the login call is shown in a message box and reported to the
                // caller as "LoginZWY".
                sResult = CommonUtils.CommonLogin(url);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return "LoginZWY";
            }
            // " None" is replaced with "null" so the reply can be parsed as JSON.
            sResult = sResult.Replace(" None", "null");
            // The service answers "555" for a bad username or password; this is reported as
            // "LoginFail".
            if (sResult == "555")
            {
                MessageBox.Show("云代账账号密码不正确");
                return "LoginFail";
            }
            //将结果反序列化为JSON对象
            JObject jObjResult = null;
            JArray jarrResult = null;
            // The reply is tried as a JSON object first; if that cast fails it is read as a
            // top-level array.
            try
            {
                jObjResult = (JObject)JsonConvert.DeserializeObject(sResult);
            }
            catch (Exception ex)
            {
                jarrResult = (JArray)JsonConvert.DeserializeObject(sResult);
            }
            if (jObjResult != null)
            {
                // For an object reply, rows is the default list; the data and items checks below
                // can replace it.
                jarrResult = (JArray)jObjResult["rows"];
                //2015.12.09 新增处理有些返回的是data
                if ((JArray)jObjResult["data"] != null)
                {
                    bVer20 = true;
                    jarrResult = (JArray)jObjResult["data"];
                    if (jObjResult.ContainsKey("trueName"))
                        RefreshAcctList(jarrResult, ref lvAcct, "ZtID", "CustomerName", "ID");
                    else
                        RefreshAcctList(jarrResult, ref lvAcct, "ZtID", "ZtName", "UserID");
                }
                else if ((JArray)jObjResult["items"] != null)
                {
                    newVer20 = true;
                    jarrResult = (JArray)jObjResult["items"];
                    RefreshAcctList(jarrResult, ref lvAcct, "id", "name", "id");
                }
                else
                {
                    // An object with neither data nor items uses rows with ZtID, CName and
                    // CCustomerID.
                    bVer20 = true;
                    RefreshAcctList(jarrResult, ref lvAcct, "ZtID", "CName", "CCustomerID");
                }
            }
            else
            {
                // A bare array reply clears bVer20 and uses ID, CustomerName and UserID.
                bVer20 = false;
                RefreshAcctList(jarrResult, ref lvAcct,"ID", "CustomerName", "UserID");
            }

            // Output folder is FILE_PATH plus the username, so each user's exports go to their own
            // folder; an empty return means success.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            return "";
        }

        /// <summary>
        /// 创建导出XML文件
        /// </summary>
        /// <param name="FileName"></param>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            // Starts a new document, so any content from a previous book is dropped before this
            // file is written.
            xmldoc = new XmlDocument();

            XmlDeclaration xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);

            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);

            // Root is EXPDATA; every later section is appended under it.
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            //AISNAME	否	账套名称(长度最大30字节，即50个中文汉字)
            Program.AppendXMLNode(xmldoc, root, "AISNAME", FileName);
            //COMANYNAME	是	公司名称(长度最大60字节，即30个中文汉字)
            Program.AppendXMLNode(xmldoc, root, "COMANYNAME", FileName);
            // userName is optional in the book info; without it makerName keeps its earlier value.
            if (oBaseInfo.ContainsKey("userName"))
            {
                makerName = oBaseInfo["userName"].ToString();
            }
            //STARTDATE	否	账套启用日期(YYYYMMDD)
            int iStartYear = Convert.ToInt32(oBaseInfo["startYear"].ToString());
            int iStartMonth = Convert.ToInt32(oBaseInfo["startPeriod"].ToString());
            // STARTDATE is year*100+month followed by "01": startYear 2019 and startPeriod 3 give
            // 201903 then "20190301".
            Program.AppendXMLNode(xmldoc, root, "STARTDATE", (iStartYear * 100 + iStartMonth).ToString() + "01");//STARTDATE
            Program.AppendXMLNode(xmldoc, root, "STARTPERIOD", iStartMonth.ToString());//STARTPERIOD
            //CURRYEAR	否	账套最后操作年份(4位YYYY)
            int iCurrYear = Convert.ToInt32(oBaseInfo["currentYear"].ToString().Trim());
            Program.AppendXMLNode(xmldoc, root, "CURRYEAR", iCurrYear.ToString());
            //CURRPERIOD	是	账套最后操作月份(MM)
            int iCurrMonth = Convert.ToInt32(oBaseInfo["currentPeriod"].ToString().Trim());
            Program.AppendXMLNode(xmldoc, root, "CURRPERIOD", iCurrMonth.ToString());
            //VERSIONS	是	本标准版本号(2.0)
            Program.AppendXMLNode(xmldoc, root, "VERSIONS", Program.Versions);
            //SOFTNAME	是	数据源软件名称(长度最大60个字节)
            Program.AppendXMLNode(xmldoc, root, "SOFTNAME", "浪潮云代账");
            //SOFTVER	是	数据源软件版本号(长度最大30个字节,建议格式 “大版本.子版本 ” )
            Program.AppendXMLNode(xmldoc, root, "SOFTVER", "1.0");
            //ISNEW	是	是启动账套(1是;0不是)
            Program.AppendXMLNode(xmldoc, root, "ISNEW", "1");
             //PERIODBYMONTH	否	以月为期间?表示是，0表示天为期间
            Program.AppendXMLNode(xmldoc, root, "PERIODBYMONTH", "1");
             //CLOSED	是	期末裁剩处理方式	期末将损益类科目裁剩处理至本年利润科目? 表示是，0表示否
            Program.AppendXMLNode(xmldoc, root, "CLOSED", "True");
            //CASHACCT	否	现金科目代码
            Program.AppendXMLNode(xmldoc, root, "CASHACCT", "1001");
            //BANKACCT	否	银行存款科目代码
            Program.AppendXMLNode(xmldoc, root, "BANKACCT", "1002");
            //ASSETACCT	否	固定资产科目代码
            Program.AppendXMLNode(xmldoc, root, "ASSETACCT", "1601");
            //DEPRACCT	否	累计折旧科目代码
            Program.AppendXMLNode(xmldoc, root, "DEPRACCT", "1602");
             //EARNACCT	否   本年利润科目代码
            Program.AppendXMLNode(xmldoc, root, "EARNACCT", "3103");
             //EARNDIVACCT	否	利润分配科目代码
            Program.AppendXMLNode(xmldoc, root, "EARNDIVACCT", "3104");
            //DBTYPE	是   所用会计制度代码	见附录a
            string sKJType = oBaseInfo["ProSetName"].ToString();
            if (sKJType == "3")
            {
                sKJType = "XKJ.Normal";
                KJType = 2;
            }
            else if (sKJType == "4")
            {
                sKJType = "MF.Normal";
                KJType = 3;
            }
            else
            {
                sKJType = "XQY.Normal";
                KJType = 1;
            }
            Program.AppendXMLNode(xmldoc, root, "DBTYPE", sKJType);
            //PERIODCOUNT	是	一年中的会计期间数量
            Program.AppendXMLNode(xmldoc, root, "PERIODCOUNT", "12");
            // Gregorian leap-year rule: 2020 and 2000 are leap years, 2100 is not; only February's
            // end day depends on it.
            bool bIsRS = iStartYear % 400 == 0 || (iStartYear % 4 == 0 && iStartYear % 100 != 0);
            //PERIODX	否	每个会计期间对应的会计期间的起止日期
            for (int i = 1; i <= 12; i++)
            {
                // Months with 31 days end on day 31, February on 28 or 29, the rest on 30; all
                // twelve periods use the start year.
                if (i == 1 || i == 3 || i == 5 || i == 7 || i == 8 || i == 10 || i == 12)
                {
                    // Each PERIODn value is "n,start,end": month 4 of 2019 gives
                    // "4,20190401,20190430"; months below 10 get a leading zero.
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(), i.ToString() + "," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "31");
                }
                else if (i == 2)
                {
                    if (bIsRS)
                        Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + iStartYear.ToString() + "0201," + iStartYear.ToString() + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + iStartYear.ToString() + "0201," + iStartYear.ToString() + "0228");
                }
                else
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(), i.ToString() + "," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "30");
            }
            // Saving here creates the file that every later Append method loads from the same
            // path.
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 导出币种信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        private void AppendCurrencyToXML(string FileName, JArray oAccounts)
        {
            // Reloads the file saved by the previous step before appending.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
            XmlElement CURRECORDS = xmldoc.CreateElement("CURRECORDS");
            // Each CUR row is code, name, base-currency flag (1 only for RMB), conversion mark
            // "*", each followed by a tab; the three rows are fixed.
            Program.AppendXMLNode(xmldoc, CURRECORDS, "CUR", "RMB" + "\t" + "人民币" + "\t" + "1" + "\t" + "*" + "\t");
            Program.AppendXMLNode(xmldoc, CURRECORDS, "CUR", "USD" + "\t" + "美元" + "\t" + "0" + "\t" + "*" + "\t");
            Program.AppendXMLNode(xmldoc, CURRECORDS, "CUR", "HKD" + "\t" + "港币" + "\t" + "0" + "\t" + "*" + "\t");
            root.AppendChild(CURRECORDS);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 导出科目层次长度信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="iMaxLevel"></param>
        /// <param name="AcctStr"></param>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            // Writes the level count and the per-level code lengths computed by GetMaxLevelLen.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            //ACCTLEVEL	否	科目级次数量
            Program.AppendXMLNode(xmldoc, root, "ACCTLEVEL", iMaxLevel.ToString());
            //ACCTACL	是	各级科目的编码长度(全部科目级次的编码各级长度集合 ，用逗号连接，连续性)
            Program.AppendXMLNode(xmldoc, root, "ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 获取科目最大级次及长度
        /// </summary>
        /// <param name="oAccounts"></param>
        /// <param name="iMaxLevel"></param>
        /// <param name="AcctLvStr"></param>
        /// <returns></returns>
        private Dictionary<int, int> GetMaxLevelLen(JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            // Works out, per level, the longest full code seen, then the level count and a comma
            // list of each level's own code width; returns the cumulative lengths.
            Dictionary<int, int> dctMaxLenLevel = new Dictionary<int, int>();
            iMaxLevel = 0;
            int lvAdd = 0;//各级之间的累加长度
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject jo = (JObject)oAccounts[i];
                int iLevel = Convert.ToInt32(jo["level"]);
                string sFullKMDM = jo["fullNumber"].ToString();
                // Once two or more levels are recorded, a level-2 code more than one character
                // longer than the level-2 maximum is counted as level 3: with level 2 at 6, an
                // 8-character level-2 code becomes level 3.
                if (dctMaxLenLevel.Count() > 1)
                {
                    if (iLevel == 2 && sFullKMDM.Length - dctMaxLenLevel[2] > 1)
                    {
                        iLevel = 3;
                    }
                }
                if (iLevel > iMaxLevel) iMaxLevel = iLevel;
                // Lengths are measured on the trimmed code, and the largest length seen for each
                // level is kept.
                int iCurrLen = sFullKMDM.Trim().Length;
                int PriorLen = 0;
                dctMaxLenLevel.TryGetValue(iLevel, out PriorLen);
                if (PriorLen == 0 || iCurrLen > PriorLen)
                {
                    dctMaxLenLevel[iLevel] = iCurrLen;
                }
                //计算相邻级次间的累加长度
                if (iLevel > 2)
                {
                    // When a level above 2 steps by a different width than level 1 to 2, lvAdd
                    // keeps the larger of the two widths; the last such case in the array wins.
                    if (dctMaxLenLevel[iLevel] - dctMaxLenLevel[iLevel - 1] != (dctMaxLenLevel[2] - dctMaxLenLevel[1]))
                    {
                        // Example: lengths 4, 6, 9 give a level-3 step of 3 against a level-2 step
                        // of 2, so lvAdd becomes 3.
                        if ((dctMaxLenLevel[iLevel] - dctMaxLenLevel[iLevel - 1]) > (dctMaxLenLevel[2] - dctMaxLenLevel[1]))
                            lvAdd = dctMaxLenLevel[iLevel] - dctMaxLenLevel[iLevel - 1];
                        else
                            lvAdd = dctMaxLenLevel[2] - dctMaxLenLevel[1];
                    }
                }
            }
            //保证2级以上各级长度平滑过渡
            for (int i = 2; i <= iMaxLevel; i++)
            {
                // When lvAdd was set, every level from 2 up is rebuilt as the level-2 length plus
                // lvAdd per extra level: 6, then 9, then 12.
                if (lvAdd != 0)
                {
                    dctMaxLenLevel[i] = lvAdd * (i - 2) + dctMaxLenLevel[2];
                }
            }
            //科目层级长度
            for (int i = 1; i <= iMaxLevel; i++)
            {
                // AcctLvStr holds the level-1 length and then the difference between each pair of
                // neighbouring levels: cumulative 4, 6, 9 become "4,2,3".
                if (i == 1)
                    AcctLvStr = dctMaxLenLevel[i].ToString();
                else
                {
                    // Reads dctMaxLenLevel[i] for each level up to iMaxLevel, so every level in
                    // that range needs at least one account.
                    AcctLvStr = AcctLvStr + "," + (dctMaxLenLevel[i] - dctMaxLenLevel[i - 1]).ToString();
                }
            }
            return dctMaxLenLevel;
        }

        /// <summary>
        /// 格式化科目代码
        /// </summary>
        /// <param name="priorLevelLen"></param>
        /// <param name="currLevelLen"></param>
        /// <param name="iLevel"></param>
        /// <param name="KMDM"></param>
        /// <returns></returns>
        private string GetPaddingKMDM(int priorLevelLen,int currLevelLen,string parentLevelLen, int iLevel, string KMDM)
        {
            // Builds a code of the target cumulative length for an account whose fullNumber is
            // shorter than its level's length; parentLevelLen is the account's path string.
            string fullParentKMDM = "";
            string parentKMDM = "";
            if (iLevel == 1)
            {//如果是1级,则应当左侧补齐
                // Level-1 codes are padded on the left with 'A': "101" with length 4 becomes
                // "A101".
                return KMDM.PadLeft(currLevelLen, 'A');
            }
            else
            {
                string[] parLevelLen = parentLevelLen.Split(',');
                // Len is the length of the second-to-last comma-separated element of the path,
                // which sets how many leading characters of KMDM count as the parent code.
                int Len = parLevelLen[parLevelLen.Length - 2].Length;
                string FullParentKMDM = KMDM.Substring(0, Len);
                fullParentKMDM = FullParentKMDM;
                // If the parent code was itself padded earlier, its padded form from dctKMDM
                // replaces it; this depends on parents being processed before their children.
                if (dctKMDM.TryGetValue(FullParentKMDM, out parentKMDM))
                {
                    FullParentKMDM = parentKMDM;
                }
                int sSubLength = 0;
                string AddKMDM = "";
                // With a remapped parent, all characters after the original parent prefix are kept
                // as the child's own part.
                if (fullParentKMDM != FullParentKMDM)
                {
                    AddKMDM = KMDM.Substring(Len);//父科目代码补齐使两级总长符合要求
                }
                else
                {
                    // Without a remap, the child part starts at priorLevelLen and stops at the end
                    // of KMDM or at currLevelLen, whichever comes first.
                    sSubLength = currLevelLen > KMDM.Length ? KMDM.Length - priorLevelLen : currLevelLen - priorLevelLen;
                    AddKMDM = KMDM.Substring(priorLevelLen, sSubLength);//父科目代码补齐使两级总长符合要求
                }
                // The child part is left-padded with 'a' to the level width: parent "1001", child
                // part "1", widths 4 and 6 give "1001a1"; with parent remapped to "A101" and part
                // "01" the result is "A10101".
                return FullParentKMDM + AddKMDM.PadLeft(currLevelLen - priorLevelLen,'a');
            }
        }
        /// <summary>
        /// 导出会计科目
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        /// <param name="dctLevel"></param>
        private void AppendAccountToXML(string FileName, JArray oAccounts, Dictionary<int, int> dctLevel)
        {
            // Writes ACCTFIELD and one tab-separated ACCT row per account, padding short codes and
            // recording the original-to-written mapping used by later steps.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "ACCTFIELD", "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别,是否数量金额辅助核算,是否往来核算,核算项目类别");
            XmlElement ACCTRECORDS = xmldoc.CreateElement("ACCTRECORDS");
            string sAssisItem = "";
            bool bB = false;
            // KJType 2 sets bB, which is passed to the category lookup for every row.
            if (KJType == 2)
            {
                bB = true;
            }
            dctLevel[0] = 0;
            int parentLevel = 2;
            int PriorLen = 0;
            string parentLevelLen = "";
            // dctKMDM and dctKMFZHS start empty for each book so codes from another book are not
            // reused.
            dctKMDM = new Dictionary<string, string>();
            dctKMFZHS = new Dictionary<string, string>();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject jo = (JObject)oAccounts[i];
                // Accounts with groupID "0" are skipped and get no row, remap or assist entry.
                if (jo["groupID"].ToString() == "0") continue;
                sAssisItem = "";
                string sKMDM_Name = jo["name"].ToString();
                //主体数据
                if (jo["isAssistingSupplier"].ToString() == "True") sAssisItem = "供应商";
                if (jo["isAssistingCustom"].ToString() == "True") sAssisItem = "客户";
                if (jo["isAssistingEmp"].ToString() == "True") sAssisItem = "职员";
                if (jo["isAssistingDept"].ToString() == "True") sAssisItem = "部门";
                if (jo["isAssistingProject"].ToString() == "True") sAssisItem = "项目";
                if (jo["isAssistingInventory"].ToString() == "True") sAssisItem = "存货";
                if (jo["isCustomAssisting"].ToString() == "True") sAssisItem = jo["assistings"].ToString();
                // level is taken from the JSON as is, so any level with no entry in dctLevel makes
                // the following lookup throw.
                int level = Convert.ToInt32(jo["level"]);
                //科目层级长度
                int prioritylevelLen = dctLevel[level];
                //科目代码
                string sPriorKMDM = jo["fullNumber"].ToString().Trim();
                string sKMDM = "";
                bool bIsFirst = false;
                if (parentLevelLen == "")
                {
                    parentLevelLen = sPriorKMDM;//将第一级科目记录下来
                }
                string sCurrency = "RMB";
                if (jo["currencyName"].ToString() != "")
                {
                    sCurrency = jo["currencyName"].ToString();
                }
                // Only codes shorter than their level's cumulative length are padded; codes of
                // full length are written unchanged.
                if (sPriorKMDM.Length < prioritylevelLen)
                {
                    string parentPath = jo["path"].ToString();
                    // Level 1 has no parent width, so its prior length is 0.
                    int priorLevelLen = level == 1 ? 0 : dctLevel[level - 1];
                    sPriorKMDM = GetPaddingKMDM(priorLevelLen, prioritylevelLen, parentPath, level, sPriorKMDM);
                    //原科目代码保存
                    dctKMDM[jo["fullNumber"].ToString()] = sPriorKMDM;
                    parentLevel = level;
                    parentLevelLen = sPriorKMDM;
                    if (level == 1)
                        bIsFirst = true;
                }
                // A padded level-1 account is passed to the category lookup as "1001" rather than
                // its padded code; all others pass the written code.
                if (bIsFirst)
                    sKMDM = "1001";
                else
                    sKMDM = sPriorKMDM;
                // Assist classes are keyed by the original fullNumber, not the padded one.
                if (sAssisItem != "") dctKMFZHS[jo["fullNumber"].ToString()] = sAssisItem;
                dctACCTNAME[sPriorKMDM] = sKMDM_Name + "_" + level.ToString();
                // Row fields follow ACCTFIELD: code, level, name without tabs, category, D when dc
                // is "True" else C, unit, currency (RMB when empty), quantity flag, "False",
                // assist class.
                Program.AppendXMLNode(xmldoc, ACCTRECORDS, "ACCT", sPriorKMDM + "\t" + level.ToString() + "\t" + Program.TrimTabKey(sKMDM_Name) + "\t" + (KJType == 3 ? Program.GetMFByKMDM(sKMDM, sKMDM_Name) : Program.GetKMLBByKMDM(sKMDM, sKMDM_Name,bB)) + "\t" + (jo["dc"].ToString() == "True" ? "D" : "C") + "\t" + jo["unit"].ToString() + "\t" + sCurrency + "\t" + (jo["isQty"].ToString() == "True" ? "True" : "False") + "\t" + "False" + "\t" + sAssisItem + "\t");
            }
            root.AppendChild(ACCTRECORDS);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// 通过辅助核算id获取相关信息
        /// </summary>
        /// <param name="sID"></param>
        /// <param name="dctItems"></param>
        /// <returns></returns>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems,ref string sItemCode,ref string sItemName)
        {
            //判断存不存在字典当中
            string sValue = "";
            // The value is "class\tcode\tname"; code and name are the second and third parts. On a
            // miss the ref values are left as they were and false is returned.
            if (dctItems.TryGetValue(sID, out sValue))
            {
                sValue = dctItems[sID];
                string[] sAssisArr = Regex.Split(sValue, "\t", RegexOptions.IgnoreCase);
                sItemCode = sAssisArr[1];
                sItemName = sAssisArr[2];
                return true;
            }
            return false;
        }
        /// <summary>
        /// 处理辅助核算请求的数据
        /// </summary>
        /// <param name="jA"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dctAssistItems = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject jo = (JObject)jA[i];
                //供应商id,code,name
                dctAssistItems[jo["id"].ToString()] = jo["ItemClass"]?.ToString() + "\t" + jo["code"]?.ToString() + "\t" + jo["name"]?.ToString();
            }
            return dctAssistItems;
        }
        /// <summary>
        /// 导出记账凭证表头
        /// </summary>
        /// <param name="FileName"></param>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称,存货规格,存货单位");
            XmlElement VOUCHERRECORDS = xmldoc.CreateElement("VOUCHERRECORDS");
            // Creates the empty VOUCHERRECORDS element that AppendVoucherToXML selects, so this
            // must run before any voucher period is appended.
            root.AppendChild(VOUCHERRECORDS);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// 导出记账凭证
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        private void AppendVoucherToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            // Appends rows into the VOUCHERRECORDS element created by AppendVoucherHeaderToXML.
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                // Each voucher gives its date, period, group name, number, maker, checked flag and
                // attachment count to every entry row under it.
                JObject jo = (JObject)oAccounts[i];
                string groupName = jo["groupName"].ToString();
                JArray jarr = (JArray)jo["voucherEntries"];
                for (int j = 0; j < jarr.Count; j++)
                {
                    string sAssisItem = "";
                    string sAssisItemCode = "";
                    string sAssisItemName = "";
                    string sAcctCode = "";
                    string sCurrency = "RMB";
                    string sAssistItemSpec = "";
                    string sAssistItemUnit = "";
                    JObject jrec = (JObject)jarr[j];
                    //日期
                    string sTime = Convert.ToDateTime(jo["date"].ToString()).ToString("yyyy-MM-dd");
                    //币种
                    if (jrec["currency"].ToString() != "" && jrec["currency"].ToString() != null && jrec["currency"].ToString() != "{}")
                    {
                        // Currency text is cut at the first ':' and only the part before it is
                        // kept; empty or "{}" leaves RMB.
                        sCurrency = jrec["currency"].ToString().Split(':')[0];
                    }
                    //期间
                    int iPeriod = Convert.ToInt32(jo["period"].ToString());
                    string sRate = "1";
                    string[] s = Regex.Split(jrec["accountName"].ToString().Trim(), "  ", RegexOptions.IgnoreCase);
                    sAcctCode = jrec["accountNumber"].ToString();
                    // The assist class is looked up with the original account number, before any
                    // remap below, because dctKMFZHS uses original codes as keys.
                    if (dctKMFZHS.TryGetValue(sAcctCode, out sAssisItem))
                    {
                        #region 
                        sAssisItem = dctKMFZHS[sAcctCode];
                        string sID = string.Empty;
                        //按辅助核算类型取对应的ID
                        if (sAssisItem == "客户")
                        {
                            sID = jrec["customId"].ToString();
                        }
                        else if (sAssisItem == "部门")
                        {
                            sID = jrec["deptId"].ToString();
                        }
                        else if (sAssisItem == "职员")
                        {
                            sID = jrec["empId"].ToString();
                        }
                        else if (sAssisItem == "存货")
                        {
                            sID = jrec["inventoryId"].ToString();
                            if (jrec.ContainsKey("unit"))
                                sAssistItemUnit = jrec["unit"].ToString();
                            if (jrec.ContainsKey("spec"))
                                sAssistItemSpec = jrec["spec"].ToString(); 
                                
                        }
                        else if (sAssisItem == "项目")
                        {
                            sID = jrec["projectId"].ToString();
                        }
                        else if (sAssisItem == "供应商")
                        {
                            sID = jrec["supplierId"].ToString(); 
                        }
                        else
                        {
                            sID = jrec["itemId"].ToString();
                        }
                        // When the type-specific id equals the GUID literal compared here, itemId
                        // is used instead.
                        if ("00000000-0000-0000-0000-000000000000" == sID)
                            sID = jrec["itemId"].ToString();
                        // If the id is not in dctASSISTITEMS, code and name stay empty while the
                        // class is still written.
                        GetAssisItemFromID(sID,ref dctASSISTITEMS, ref sAssisItemCode,ref sAssisItemName);
                        #endregion
                    }
                    Decimal dDebit, dDebitQty;
                    // One amount column carries debit plus credit, with empty values read as 0:
                    // debit 100 and credit empty give 100. The quantity is summed the same way.
                    dDebit = Convert.ToDecimal(jrec["debit"].ToString() == "" ? "0" : jrec["debit"]) + Convert.ToDecimal(jrec["credit"].ToString() == "" ? "0" : jrec["credit"]);
                    dDebitQty = Convert.ToDecimal(jrec["debitQty"].ToString() == "" ? "0" : jrec["debitQty"]) + Convert.ToDecimal(jrec["creditQty"].ToString() == "" ? "0" : jrec["creditQty"]);
                    string sSummary = Program.TrimTabKey(jrec["summary"].ToString());
                    //2015.8.4 凭证摘要为空时报错，若为空则赋值空摘要
                    if (j == 0 && sSummary.Trim().Length < 1)
                        sSummary = "空摘要";
                    string newKMDM = "";
                    //验证是否科目科目代码已被掉包
                    if (dctKMDM.TryGetValue(sAcctCode, out newKMDM))
                        sAcctCode = dctKMDM[sAcctCode];
                    //摘要长度限制
                    if (sSummary.Trim().Length > 255)
                        sSummary = sSummary.Substring(0, 253);
                    //借贷都为零的数据则不导入
                    if (dDebit != 0)
                        Program.AppendXMLNode(xmldoc, root, "VOUCHER", iPeriod.ToString() + "\t" + sTime + "\t" + groupName + "\t" + jo["number"].ToString() + "\t" + sSummary + "\t" + sAcctCode + "\t" + sCurrency + "\t" + sRate + "\t" + dDebit.ToString() + "\t" + (jrec["debit"].ToString() == "" ? "0" : jrec["debit"]).ToString() + "\t" + (jrec["credit"].ToString() == "" ? "0" : jrec["credit"]).ToString() + "\t" + dDebitQty.ToString() + "\t" + (jrec["price"].ToString() == "" ? "0.0" : jrec["price"]).ToString() + "\t" + (jo["maker"].ToString() == "" ? makerName : jo["maker"].ToString()) + "\t" + jo["checked"].ToString() + "\t" + jo["checked"].ToString() + "\t" + jo["attachments"].ToString() + "\t" + "False" + "\t" + "" + "\t" + "" + "\t" + jrec["entryNo"].ToString() + "\t" + sAssisItem + "\t" + sAssisItemCode + "\t" + sAssisItemName + "\t" + sAssistItemSpec + "\t" + sAssistItemUnit + "\t");
                }
            }
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //通过代码获取各辅助核算名称
        private string GetAssistItemNameByCode(Dictionary<string, string> dctAssistItem,string sItemClass,string sItemCode)
        {
            
            string sName = "";
            string dctItemClass = "";
            string dctItemCode = "";
            bool bFind = false;
            // Scans every entry linearly and returns the name of the first whose class and code
            // both match, or an empty string when none do.
            foreach (KeyValuePair<string, string> kvp in dctAssistItem)
            {
                string[] sArr = Regex.Split(kvp.Value, "\t", RegexOptions.IgnoreCase);
                dctItemClass = sArr[0];
                dctItemCode = sArr[1];
                if (dctItemClass == sItemClass && dctItemCode == sItemCode)
                {
                    bFind = true;
                    sName = sArr[2];
                    break;
                }
            }
            return sName;
        }

        /// <summary>
        /// 导出科目初始余额
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        /// <param name="StartPeriod"></param>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            // Writes BALFIELD and two BAL rows per balance record: one in RMB and one with
            // currency "*".
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称,存货规格,存货单位");
            // StartPeriod is year*100+month: 201903 gives year 2019 and month 3.
            int iStartYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iStartMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            XmlElement BALRECORDS = xmldoc.CreateElement("BALRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                string sAssistItemClass = "";
                string sAssistItemCode = "";
                string sAssistItemName = "";
                JObject jrec = (JObject)oAccounts[i];
                bool bIsDC = jrec["fdc"].ToString() == "True";
                string Currency = "RMB";
                string sKMDM = jrec["kmdm"].ToString().Trim();
                // A kmdm like "1122_C01" is split into the account code "1122" and the assist code
                // "C01".
                string[] sArr = Regex.Split(sKMDM, "_", RegexOptions.IgnoreCase);
                if (sArr.Length > 1)
                {
                    sKMDM = sArr[0];
                    sAssistItemCode = sArr[1];
                }
                //辅助核算ID——核算项目编码ID
                if (dctKMFZHS.TryGetValue(sKMDM, out sAssistItemClass))
                {
                    sAssistItemClass = dctKMFZHS[sKMDM];
                    sAssistItemName = GetAssistItemNameByCode(dctASSISTITEMS, sAssistItemClass, sAssistItemCode);
                }
                else
                    sAssistItemClass = "";
                //核算项目编码或核算项目名称为空时，则应该把这两个编码都置为空
                if (sAssistItemClass != "" && (sAssistItemName == "" || sAssistItemCode == ""))
                {
                    sAssistItemClass = "";
                    sAssistItemCode = "";
                    sAssistItemName = "";
                }
                decimal OriginalBeginDebit,OriginalBeginCredit,sQty;
                OriginalBeginDebit = OriginalBeginCredit = sQty = 0;
                decimal iCurrAMT;
                // A value that fails to convert leaves itself and the values after it at 0.
                try
                {
                    iCurrAMT = Convert.ToDecimal(jrec["beginbalanceFor"].ToString() == "" ? "0.0" : jrec["beginbalanceFor"].ToString());
                    OriginalBeginDebit = Convert.ToDecimal(jrec["beginbalance"].ToString() == "" ? "0.0" : jrec["beginbalance"].ToString());
                    sQty = Convert.ToDecimal(jrec["beginbalanceqty"].ToString() == "" ? "0" : jrec["beginbalanceqty"].ToString());
                }
                catch (Exception ex)
                {
                }
                string newKMDM = "";
                //验证是否科目科目代码已被掉包
                if (dctKMDM.TryGetValue(sKMDM, out newKMDM))
                    sKMDM = dctKMDM[sKMDM];
                // Period amounts are written with commas removed ("1,234.50" becomes "1234.50");
                // all end-balance fields are "0".
                Program.AppendXMLNode(xmldoc, BALRECORDS, "BAL", iStartYear.ToString() + "\t" + iStartMonth.ToString() + "\t" + sKMDM + "\t" + Currency + "\t" + (jrec["ytdDebitFor"].ToString() == "" ? "0" : jrec["ytdDebitFor"].ToString().Replace(",", "")) + "\t" + (jrec["ytdDebit"].ToString() == "" ? "0" : jrec["ytdDebit"].ToString().Replace(",", "")) + "\t" + "0" + "\t" + (jrec["ytdCreditFor"].ToString() == "" ? "0" : jrec["ytdCreditFor"].ToString().Replace(",", "")) + "\t" + (jrec["ytdCredit"].ToString() == "" ? "0" : jrec["ytdCredit"].ToString().Replace(",", "")) + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + (bIsDC ? OriginalBeginDebit.ToString() : "0") + "\t" + (bIsDC ? OriginalBeginDebit.ToString() : "0") + "\t" + (bIsDC ? sQty.ToString() : "0") + "\t" + (bIsDC ? "0" : (OriginalBeginDebit * -1).ToString()) + "\t" + (bIsDC ? "0" : (OriginalBeginDebit * -1).ToString()) + "\t" + (bIsDC ? "0" : sQty.ToString()) + "\t" + sAssistItemClass + "\t" + sAssistItemCode + "\t" + sAssistItemName + "\t");
                //外币部分
                Program.AppendXMLNode(xmldoc, BALRECORDS, "BAL", iStartYear.ToString() + "\t" + iStartMonth.ToString() + "\t" + sKMDM + "\t*\t" + (jrec["ytdDebitFor"].ToString() == "" ? "0" : jrec["ytdDebitFor"].ToString().Replace(",","")) + "\t" + (jrec["ytdDebit"].ToString() == "" ? "0" : jrec["ytdDebit"].ToString().Replace(",", "")) + "\t" + "0" + "\t" + (jrec["ytdCreditFor"].ToString() == "" ? "0" : jrec["ytdCreditFor"].ToString().Replace(",", "")) + "\t" + (jrec["ytdCredit"].ToString() == "" ? "0" : jrec["ytdCredit"].ToString().Replace(",", "")) + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + (bIsDC ? OriginalBeginDebit.ToString() : "0") + "\t" + (bIsDC ? OriginalBeginDebit.ToString() : "0") + "\t" + (bIsDC ? sQty.ToString() : "0") + "\t" + (bIsDC ? "0" : (OriginalBeginDebit * -1).ToString()) + "\t" + (bIsDC ? "0" : (OriginalBeginDebit * -1).ToString()) + "\t" + (bIsDC ? "0" : sQty.ToString()) + "\t" + sAssistItemClass + "\t" + sAssistItemCode + "\t" + sAssistItemName + "\t");
            }
            root.AppendChild(BALRECORDS);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes one row per fixed-asset type and records type number to name in FATypes for
        /// AppendFixedAssetsToXML2.
        /// </summary>
        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");
            XmlElement FIXEDASSETSGROUPRECORDS = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject jrec = (JObject)oAccounts[i];
                // The residual percent is divided by 100: 5 becomes 0.05.
                decimal remainRate = Convert.ToDecimal(jrec["expectedResidualPct"]) / 100;
                FATypes[jrec["propertyCNumber"].ToString()] = jrec["propertyCName"].ToString();
                // The row uses the type's id as its code, then its name, the fixed method text and
                // the residual rate.
                Program.AppendXMLNode(xmldoc, FIXEDASSETSGROUPRECORDS, "FIXEDASSETSGROUP", jrec["id"].ToString() + "\t" + jrec["propertyCName"].ToString() + "\t" + "平均年限法" + "\t" + remainRate.ToString());
            }
            root.AppendChild(FIXEDASSETSGROUPRECORDS);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Writes one FIXEDASSETS row per card read from the propertyName, deptName and usedDate
        /// field layout.
        /// </summary>
        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement FIXEDASSETSRECORDS = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            Dictionary<string, Dictionary<string, string>> _fixDct = new Dictionary<string, Dictionary<string, string>>();
            foreach (JToken oJson in array)
            {
                JObject jrec = (JObject)oJson;
                Dictionary<string, string> _fixdct = new Dictionary<string, string>();
                //固定资产类别   根据资产类别定义生成规则
                string sPropType = jrec["propertyCName"].ToString();

                //预计残值率
                double remainRate = Convert.ToDouble(jrec["expectedResidualPct"].ToString()) / 100;
                // Residual rate is the percent over 100, as a double: 5 gives "0.05".
                string sRemainRate = remainRate.ToString();
                //固定资产编码
                string propertyNumber = jrec["propertyNumber"].ToString();
                //固定资产名称
                string proName = Program.TrimTabKey(jrec["propertyName"].ToString());
                //使用部门
                string deptName = Program.TrimTabKey(jrec["deptName"].ToString());
                DateTime dtUsedDate = Convert.ToDateTime(jrec["usedDate"]);
                string usedDate = string.Format("{0:yyyy-MM-dd}", dtUsedDate);
                //状态
                string status = "正常";
                //使用年限
                double lRemainRate = int.Parse(jrec["expectedUseMonth"].ToString());
                // All three account codes start as "1601" and keep it unless a name match below
                // replaces them.
                string AssetAcctdm = "1601";
                string AmmotizationAcctdm = "1601";
                string ReduceAcctdm = "1601";
                // Only the part of depreciationDebitAccount before the first '_' is compared with
                // account names.
                string[] acctAssetID = (jrec["depreciationDebitAccount"].ToString()).Split('_');
                
                foreach (KeyValuePair<string, string> kvp in dctACCTNAME)
                {
                    if (AmmotizationAcctdm == "" || AssetAcctdm == "")
                    {
                        if (kvp.Value.Split('_')[0].Equals(jrec["depreciationCreditAccount"].ToString()) && kvp.Value.Split('_')[1].Equals("1"))
                        {
                            AmmotizationAcctdm = kvp.Key;
                        }
                        if (kvp.Value.Split('_')[0].Equals(jrec["propertyTypeText"].ToString()) && kvp.Value.Split('_')[1].Equals("1"))
                        {
                            AssetAcctdm = kvp.Key;
                        }
                    }
                    else
                        break;
                }
                // Finds the first level-1 account named like that part, then takes the first
                // account whose code contains that account's code and whose name matches too.
                foreach (KeyValuePair<string, string> kvp in dctACCTNAME)
                {
                    if (kvp.Value.Split('_')[0].Equals(acctAssetID[0]) && kvp.Value.Split('_')[1].Equals("1"))
                    {
                        ReduceAcctdm = kvp.Key;
                        foreach (KeyValuePair<string, string> kvp1 in dctACCTNAME)
                        {
                            if (kvp1.Key.Contains(ReduceAcctdm) && kvp1.Value.Split('_')[0].Equals(acctAssetID[0]))
                            {
                                ReduceAcctdm = kvp1.Key;
                                break;
                            }
                        }
                        break;
                    }
                }
                //原值
                decimal OldPrice = Convert.ToDecimal(jrec["originalValue"]);
                //累计折旧
                string depreciated = jrec["beginDepreciated"].ToString();
                //已提折旧期数
                string TotalDepreciation = jrec["depreciatedMonth"].ToString();
                //月折旧率
                string monthRate = jrec["monthDepreciation"].ToString();
                 
                // Fields in order: number, name, type name, department, use date, an empty field,
                // status, method, months, residual rate, asset, amortization and reduce accounts,
                // original value, depreciated months, accumulated depreciation, monthly
                // depreciation.
                Program.AppendXMLNode(xmldoc, FIXEDASSETSRECORDS, "FIXEDASSETS", propertyNumber + "\t" + proName + "\t" + sPropType + "\t" + deptName + "\t" + usedDate + "\t\t" + status + "\t平均年限法\t" + lRemainRate.ToString() + "\t" + sRemainRate + "\t" + AssetAcctdm + "\t" + AmmotizationAcctdm + "\t" + (ReduceAcctdm == "" ? AmmotizationAcctdm : ReduceAcctdm) + "\t" + OldPrice.ToString() + "\t" + TotalDepreciation + "\t" + depreciated + "\t" + monthRate + "\t");
            }
            root.AppendChild(FIXEDASSETSRECORDS);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Exports one book to FilePath + AcctName + ".xml"; returns "True" on success, or a short
        /// tag naming the step that failed, ending in "url" when the fetch failed and "data" when
        /// parsing or writing failed.
        /// </summary>
        public string ExportOneAcct(string userId,string bookId, string AcctName, string extInfo="")
        {
            //账套信息
            string url = Program.IP + "/getacct?bookid=" + bookId+"&entno="+priseno.ToString() + "&username=" + ssername.ToString() + "&etype=" + iType.ToString()+"&username="+curUsername;
            if (bVer20)
            {
                url = url + "&ver20=1&custid=" + userId;
            }
            if (newVer20)
            {
                url = url + "&new20=1";
            }
            // The same WebClient serves every request below; each step opens a new stream with
            // OpenRead.
            WebClient web = new WebClient();
            web.BaseAddress = url;
            web.Encoding = System.Text.Encoding.UTF8;
            web.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream s = null;
            StreamReader reader = null;
            try
            {
                s = web.OpenRead(url);
                reader = new StreamReader(s);
            }
            catch(Exception ex)
            {
                return "账套信息url";
            }
            string json = string.Empty;
            string ZtID = string.Empty;
            string Res = string.Empty;
            int iStartTime = 0;
            int iStartPeriod = 0;
            int iCurrPeriod = 0;
            try
            {
                // Each reply is unescaped, then remaining backslashes are turned into spaces and
                // "None," into "null," before parsing.
                json= System.Text.RegularExpressions.Regex.Unescape(reader.ReadToEnd());
                json = json.Replace("\\", " ");
                json = json.Replace("None,", "null,");
                JObject oAccount = (JObject)JsonConvert.DeserializeObject(json);
                // A reply that parses to null ends the export with "True" and writes nothing.
                if (oAccount == null) return "True";
                // The file is created here, before any section is appended; the other Append
                // methods reload it from disk.
                CreateExportXMLFile(AcctName, oAccount);
                ZtID = oAccount["ZtID"].ToString();
                iStartTime = Convert.ToInt32(oAccount["startYear"].ToString());
                // Periods are year*100+month: startYear 2019 and startPeriod 3 give 201903.
                iStartPeriod = iStartTime * 100 + Convert.ToInt32(oAccount["startPeriod"]);
                iCurrPeriod = Convert.ToInt32(oAccount["currentYear"]) * 100 + Convert.ToInt32(oAccount["currentPeriod"]);
                // When start and current period match, vouchers are fetched through December of
                // the start year: 201903 to 201912.
                if (iStartPeriod == iCurrPeriod) iCurrPeriod = iStartTime * 100 + 12;
                // ZtID and res from the book info are sent with every later request.
                Res = oAccount["res"].ToString();
            }
            catch (Exception ex)
            {
                return "账套信息data";
            }
            #region 科目信息
            //科目信息
            url = Program.IP + "/getsubject?bookid=" + ZtID + "&res=" + Res + "&etype=" + iType.ToString()+"&username="+curUsername;
            try
            {
                s = web.OpenRead(url);
                reader = new StreamReader(s);
                json = System.Text.RegularExpressions.Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "科目信息url";
            }
            json = json.Replace("\\", " ");
            json = json.Replace("None,", "null,");
            int iMaxLevel = 0;
            string AcctStr = "";
            JArray oAccounts = new JArray();
            try
            {
                if (json != "")
                {
                    try
                    {
                        // On a parse failure the JSON is shown in a JSONError dialog and the
                        // edited text is parsed again; a second failure is reported as "科目信息data".
                        oAccounts = (JArray)JsonConvert.DeserializeObject(json);
                    }
                    catch
                    {
                        JSONError _je = new JSONError(json);
                        _je.ShowDialog();
                        json = _je.richTextBox.Text;
                        oAccounts = (JArray)JsonConvert.DeserializeObject(json);
                    }
                    // Lengths must be computed before accounts are written because padding reads
                    // dctLevel; this step also fills dctKMDM, dctKMFZHS and dctACCTNAME for later
                    // steps.
                    dctLevel = GetMaxLevelLen(oAccounts, ref iMaxLevel, ref AcctStr);
                    AppendAccountToXML(AcctName, oAccounts, dctLevel);
                    AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctStr);
                }
            }
            catch (Exception ex)
            {
                return "科目信息data";
            }
            #endregion
            #region 辅助核算信息
            //辅助核算项目基础资料
            url = Program.IP + "/getassistitem?bookid=" + ZtID + "&res=" + Res + "&etype=" + iType.ToString()+"&username="+curUsername;
            try
            {
                s = web.OpenRead(url);
                reader = new StreamReader(s);
                json = System.Text.RegularExpressions.Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "辅助核算信息url";
            }
            json = json.Replace("\\", " ");
            json = json.Replace("None,", "null,");
            try
            {
                if (json != "")
                {
                    try
                    {
                        oAccounts = (JArray)JsonConvert.DeserializeObject(json);
                    }
                    catch
                    {
                        JSONError _je = new JSONError(json);
                        _je.ShowDialog();
                        json = _je.richTextBox.Text;
                        oAccounts = (JArray)JsonConvert.DeserializeObject(json);
                    }
                    // Assist items feed both the voucher and the opening-balance rows, so this
                    // step comes before them.
                    dctASSISTITEMS = GetAssistItems(oAccounts);
                }
            }
            catch (Exception ex)
            {
                return "辅助核算信息data";
            }
            #endregion
            #region 币种（暂时全人民币）
            //币种信息(暂时写死为人民币，若账套有多币种，则需要另行维护)
            AppendCurrencyToXML(AcctName, null);
            #endregion
            #region 凭证信息
            //凭证表头
            AppendVoucherHeaderToXML(AcctName);
            //凭证数据期间开始到当前最大期间
            for (int i = iStartPeriod; i <= iCurrPeriod; i++)
            {
                int iYear = Convert.ToInt32(i.ToString().Substring(0, 4));
                int iMonth = Convert.ToInt32(i.ToString().Substring(4, 2));
                // When the counter passes December it jumps to January of the next year: 201912
                // then 201913 becomes 202001, which this iteration fetches.
                if (iMonth >= 13)
                    i = (iYear + 1) * 100 + 1;
                url = Program.IP + "/getvoucher?ztid=" + ZtID + "&res=" + Res + "&period=" + i.ToString() + "&etype=" + iType.ToString()+"&username="+curUsername;
                try
                {
                    s = web.OpenRead(url);
                    reader = new StreamReader(s);
                    json = System.Text.RegularExpressions.Regex.Unescape(reader.ReadToEnd());
                }
                catch (Exception ex)
                {
                    return "凭证信息url";
                }
                    // Voucher replies drop backslashes entirely, unlike the other steps, which
                    // turn them into spaces.
                    json = json.Replace("\\", "");
                    json = json.Replace("None,", "null,");
                try
                {
                    json = Program.jsonString(json);
                    if (json != "") {
                        JObject oVoucherData = null;
                        try
                        {
                            // Replies are read as an object with data.items first, then as a bare
                            // array; if both fail the user edits the text in a JSONError dialog
                            // and it is read as data.items.
                            try
                            {
                                oVoucherData = (JObject)JsonConvert.DeserializeObject(json);
                                oAccounts = (JArray)oVoucherData["data"]["items"];
                            }
                            catch
                            {
                                oAccounts = JArray.Parse(json);
                            }
                        }
                        catch
                        {
                            JSONError _je = new JSONError(json);
                            _je.ShowDialog();
                            json = _je.richTextBox.Text;
                            oVoucherData = (JObject)JsonConvert.DeserializeObject(json);
                            oAccounts = (JArray)oVoucherData["data"]["items"];
                        }
                        // Periods with an empty reply add no rows.
                        AppendVoucherToXML(AcctName, oAccounts);
                    }
                }
                catch (Exception ex)
                {
                    return "凭证信息data";
                }
            }
            #endregion
            #region 科目初始值信息
            //科目初始值信息
            //实现科目对应余额表
            url = Program.IP + "/getbalanceinit?bookid=" + ZtID + "&res=" + Res + "&etype=" + iType.ToString()+"&username="+curUsername;
            try
            {
                s = web.OpenRead(url);
                reader = new StreamReader(s);
                json = System.Text.RegularExpressions.Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "余额信息url";
            }
            json = json.Replace("\\", " ");
            json = json.Replace("None,", "null,");
            try
            {
                if (json != "")
                {
                    try
                    {
                        oAccounts = (JArray)JsonConvert.DeserializeObject(json);
                    }
                    catch
                    {
                        JSONError _je = new JSONError(json);
                        _je.ShowDialog();
                        json = _je.richTextBox.Text;
                        oAccounts = (JArray)JsonConvert.DeserializeObject(json);
                    }
                    // The start period gives the year and month written on every balance row.
                    AppendInitBalanceToXML(AcctName, oAccounts, iStartPeriod);
                }
            }
            catch (Exception ex)
            {
                return "余额信息data";
            }
            #endregion
            #region 固定资产类别
            //固定资产类别
            url = Program.IP + "/getfixedassetstype?bookid=" + ZtID + "&res=" + Res + "&etype=" + iType.ToString()+"&username="+curUsername;
            try
            {
                s = web.OpenRead(url);
                reader = new StreamReader(s);
                json = System.Text.RegularExpressions.Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "固定资产类别url";
            }
            json = json.Replace("\\", " ");
            json = json.Replace("None,", "null,");
            try
            {
                JObject oAccount = (JObject)JsonConvert.DeserializeObject(json);
                // Types are written only when status is not "400" and data is not an empty array.
                if (oAccount["status"].ToString() != "400" && oAccount["data"].ToString() != "[]")
                {
                    oAccounts = (JArray)oAccount["data"];
                    AppendFixedAssetTypesToXML(AcctName, oAccounts);
                }
            }
            catch (Exception ex)
            {
                return "固定资产类别data";
            }
            #endregion
            #region 固定资产卡片
            //固定资产卡片
            url = Program.IP + "/getfixedassets?bookid=" + ZtID + "&res=" + Res + "&period=" + iCurrPeriod.ToString() + "&etype=" + iType.ToString()+"&username="+curUsername;
            try
            {
                s = web.OpenRead(url);
                reader = new StreamReader(s);
                json = System.Text.RegularExpressions.Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "固定资产卡片信息url";
            }
            // Tabs become spaces so card text cannot split the tab-separated row fields.
            json = json.Replace("\t", " ");
            json = json.Replace("None,", "null,");
            try
            {
                JObject oAccount = (JObject)JsonConvert.DeserializeObject(json);
                if (oAccount != null)
                {
                    if (oAccount["status"].ToString() != "400" && oAccount["data"].ToString() != "[]")
                    {
                        try
                        {
                            // Cards are read from data.propertyList.items when present, otherwise
                            // data is taken as the array.
                            oAccounts = (JArray)oAccount["data"]["propertyList"]["items"];
                        }
                        catch
                        {
                            oAccounts = (JArray)oAccount["data"];
                        }
                        try
                        {
                            // If the first field layout throws, AppendFixedAssetsToXML2 reloads
                            // the file from disk, so the partly built nodes of the failed try are
                            // not saved.
                            AppendFixedAssetsToXML(AcctName, oAccounts);
                        }
                        catch
                        {
                            AppendFixedAssetsToXML2(AcctName, oAccounts);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return "固定资产卡片信息data";
            }
            #endregion
            return "True";
        }

        private void AppendVoucherNumToXML(JArray voucherNum)
        {
            // Replaces the map on each call; a later duplicate FGroupID keeps its last FName.
            dctVoucherNum = new Dictionary<string, string>();
            foreach (JToken jrec in voucherNum)
            {
                JObject jo = (JObject)jrec;
                dctVoucherNum[jo["FGroupID"].ToString()] = jo["FName"].ToString();
            }
        }
        /// <summary>
        /// Writes fixed-asset cards from the Pcode, Pname and Psyrq field layout; department is
        /// fixed and all three account codes are "1601".
        /// </summary>
        private void AppendFixedAssetsToXML2(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement FIXEDASSETSRECORDS = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            Dictionary<string, Dictionary<string, string>> _fixDct = new Dictionary<string, Dictionary<string, string>>();
            foreach (JToken oJson in array)
            {
                JObject jrec = (JObject)oJson;
                Dictionary<string, String> _fixdct = new Dictionary<string, string>();
                //固定资产类别   根据资产类别定义生成规则
                string sPropType = jrec["Pzclb"].ToString();
                string propValue = "";
                // The type name comes from FATypes filled by AppendFixedAssetTypesToXML; a Pzclb
                // not in it throws KeyNotFoundException.
                propValue = FATypes[sPropType];
                //预计残值率
                double remainRate = Convert.ToDouble(jrec["Pczl"].ToString()) / 100;
                string sRemainRate = remainRate.ToString();
                //固定资产编码
                string propertyNumber = jrec["Pcode"].ToString();
                //固定资产名称
                string proName = Program.TrimTabKey(jrec["Pname"].ToString());
                //使用部门
                string deptName = "管理";
                DateTime dtUsedDate = Convert.ToDateTime(jrec["Psyrq"]);
                string usedDate = string.Format("{0:yyyy-MM-dd}", dtUsedDate);
                //状态
                string status = "正常";
                //使用年限
                double lRemainRate = int.Parse(jrec["Pyjsyqs"].ToString());
                string AssetAcctdm = "1601";
                string AmmotizationAcctdm = "1601";
                string ReduceAcctdm = "1601";
                //原值
                decimal OldPrice = Convert.ToDecimal(jrec["Pyz"]);
                //累计折旧
                string monthRate = jrec["Pqcljzj"].ToString();
                //已提折旧期数
                string TotalDepreciation = jrec["Pyzjqs"].ToString();
                //月折旧率/工作量
                string depreciated = jrec["Pyzj"].ToString();
                // The last three fields are written from Pyzjqs, Pqcljzj and Pyzj in that order;
                // the other fields match AppendFixedAssetsToXML.
                Program.AppendXMLNode(xmldoc, FIXEDASSETSRECORDS, "FIXEDASSETS", propertyNumber + "\t" + proName + "\t" + propValue + "\t" + deptName + "\t" + usedDate + "\t\t" + status + "\t平均年限法\t" + lRemainRate.ToString() + "\t" + sRemainRate + "\t" + AssetAcctdm + "\t" + AmmotizationAcctdm + "\t" + ReduceAcctdm + "\t" + OldPrice.ToString() + "\t" + TotalDepreciation + "\t" + monthRate + "\t" + depreciated + "\t");
            }
            root.AppendChild(FIXEDASSETSRECORDS);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
    }
}
