/*
 * Pulls one bookkeeping ledger from a remote web service and writes it into a single XML file of
 * tab-separated records. Login fetches the ledger list into a ListView and records the credentials
 * and the output folder. ExportOneAcct then requests ledger info, accounts, auxiliary items,
 * currencies, vouchers per period, opening balances and foreign-currency balances, plus fixed
 * assets and their types for "v4" ledgers. CreateExportXMLFile writes the file fresh, and each
 * later Append method reloads it from disk into the shared xmldoc, adds one section and saves it
 * again, so sections appear in call order. The account step fills the direction, currency and
 * fixed-asset maps that the balance and fixed-asset steps read, so it must run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace ObvaLor
{
    /// <summary>
    /// Keeps the credentials, the output folder and the per-ledger caches in instance fields, so
    /// one instance exports one ledger at a time. ExportOneAcct relies on an earlier successful
    /// Login having set the username, the password and FilePath.
    /// </summary>
    public class CYDExporter : IAcctExporter
    {
        /// <summary>
        /// Set by Login and read by ExportOneAcct, where the username goes into every request URL
        /// and the password only into the ledger-info request.
        /// </summary>
        private string curUsername;
        private string curPassword;
        /// <summary>
        /// A flag string, not a currency. ExportOneAcct resets it to "", and InnerWriteAccountXML
        /// sets it to "true" when any account row has a non-empty fcur, which triggers the
        /// foreign-currency balance request. InnerWriteAccountXML has a local of the same name, so
        /// it reaches this field through this.
        /// </summary>
        private string CurrNo;
        /// <summary>
        /// Sent as the etype query parameter on every request made by Login and ExportOneAcct.
        /// </summary>
        int iType = 5; //1、标准 2、珠宝 3、农业 4、商贸 5、影视传媒 6、餐饮娱乐 7、高科技 8、房地产
                       //9、建筑工程 10、物流 11、贸易外汇 12.小额贷款
        int KJType = 1;//会计类型 1.2007会计制度 3.民非会计制度
        //输出文件相关参数
        private string FilePath; //终导出文件保存路径
        /// <summary>
        /// Shared by every writer. Each Append method replaces its contents by loading the saved
        /// file, so it matches the disk only between a Load and the matching Save.
        /// </summary>
        private XmlDocument xmldoc = null;
        /// <summary>
        /// Points at the EXPDATA root created by CreateExportXMLFile; the later methods find the
        /// root with SelectSingleNode instead of this field.
        /// </summary>
        private XmlElement xmlelem = null;
        /// <summary>
        /// Maps the raw account_key, dots kept, to the account's currency code. It is recreated for
        /// each export and filled while accounts are written, and the RMB balance writers skip any
        /// key found here.
        /// </summary>
        private Dictionary<string, string> currKM;
        //缓存一些文件数据
        Dictionary<string, string> dctKMFZHS = new Dictionary<string, string>();  //辅助核算：key:科目代码
        /// <summary>
        /// Item id mapped to "ItemClass\tcode\tname\tsize\tunit", built by GetAssistItems and split
        /// again by GetAssisItemFromID.
        /// </summary>
        Dictionary<string, string> dctASSISTITEMS = new Dictionary<string, string>(); //辅助项目：key:辅助ID
        /// <summary>
        /// Depth mapped to the longest dotless code length seen at that depth, so the values are
        /// cumulative: depth 1 "1002" and depth 2 "1002.01" give {1:4, 2:6}.
        /// </summary>
        Dictionary<int, int> dctLevel = new Dictionary<int, int>();  //科目级长:key:科目级次
        /// <summary>
        /// Dotless account code mapped to its direction, "借" when dc is "1" and "贷" otherwise. The
        /// balance writers read it with the indexer, so a balance code that never appeared as an
        /// account row throws KeyNotFoundException.
        /// </summary>
        Dictionary<string, string> dctKMDM = new Dictionary<string, string>();  //科目代码:key:科目代码 
        /// <summary>
        /// Account name mapped to dotless code for the three names tested in InnerWriteAccountXML.
        /// AppendFixedAssetsToXML uses these codes in place of its default 1601/1602. The field is
        /// null until ExportOneAcct creates it.
        /// </summary>
        Dictionary<string, string> dctFixCode = null;                 //固定资产、累计折旧、
        /// <summary>
        /// Row index mapped to the listed name after duplicate suffixes are added; later rows of
        /// the same Login compare against these names.
        /// </summary>
        Dictionary<int, string> NameRedo = new Dictionary<int, string>();       //重名次数

        public CYDExporter()
        { }

        //返回验证码图片
        public bool DisplayVerifyPic(ref PictureBox pbVerify) { return false; }

        //登录
        public string Login(string username, string password,
            ref ListView lvAcct, string enterpriseno = "", string verifycode = "")
        {
            // Stored before the request, so they are kept even when login fails; FilePath is set
            // only on success at the end.
            curUsername = username;
            curPassword = password;
            //请求账套列表
            string UrlAcctlist = Program.IP + "/login?webdisplay=0&loginname="
                                 + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password)
                                 + "&etype=" + iType.ToString();
            string hrAcctlist = "";
            // Any exception from the request is shown in a message box and becomes the "LoginZWY"
            // return value instead of propagating.
            try
            {
                hrAcctlist = CommonUtils.CommonLogin(UrlAcctlist);
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
                return "LoginZWY";
            }
            // Turns the token None after a space into JSON null so the parser accepts it.
            hrAcctlist = hrAcctlist.Replace(" None", "null");
            // A body of exactly "555" is reported as rejected credentials. Any other body that is
            // not a JSON array makes the parse or cast below throw out of Login.
            if (hrAcctlist == "555")
            {
                MessageBox.Show("芸豆账号密码不正确");
                return "LoginFail";
            }
            // The list is expected as a top-level array of objects that carry c_id and
            // customerName.
            JArray jList = (JArray)JsonConvert.DeserializeObject(hrAcctlist);
            //获得账套列表
            var j_bookkpr = jList;
            lvAcct.Items.Clear();
            // Cleared so that duplicate-name numbering starts over with each Login.
            NameRedo.Clear();
            // BeginUpdate and EndUpdate hold back redrawing while all rows are added.
            lvAcct.BeginUpdate();
            for (int i = 0; i < j_bookkpr.Count; i++)
            {
                var obj = (JObject)j_bookkpr[i];
                ListViewItem lvi = new ListViewItem();
                lvi.Text = obj["c_id"].ToString();
                // Newlines become spaces so the name stays on one row.
                var CustomerName = obj["customerName"].ToString()
                            .Replace('\n', ' ');
                string CustomerName1 = CustomerName;

                // Duplicate names get the index of each earlier matching row appended. For
                // example, a second "甲公司" that matches row 0 becomes "甲公司0". NameRedo is keyed by
                // row index and starts empty at each Login.
                for (int q = 0; q < NameRedo.Count; q++)
                {
                    // Compares against the stored, already suffixed names, so a name can gain
                    // several suffixes. With row 0 "A" and row 1 "A0", a third "A" matches row 0
                    // and becomes "A0", then matches row 1 and becomes "A01".
                    if (NameRedo[q] == CustomerName1)
                    {
                        CustomerName1 += Convert.ToString(q);
                    }
                }
                // Stored before '.' and '?' are replaced, so later rows compare against the
                // unreplaced form.
                NameRedo[i] = CustomerName1;
                CustomerName1 = CustomerName1.Replace('.', ' ');//替换掉这两个特殊符号，否则软件会出现闪退的bug
                CustomerName1 = CustomerName1.Replace('?', ' ');

                // After the c_id text, the columns are the 1-based row number, the display name,
                // an empty column and the raw name with only newlines replaced.
                lvi.SubItems.Add((i + 1).ToString());
                lvi.SubItems.Add(CustomerName1);
                lvi.SubItems.Add("");
                lvi.SubItems.Add(CustomerName);
                lvAcct.Items.Add(lvi);
            }
            lvAcct.EndUpdate();
            // Every XML file of this session is written as FilePath + ledger name + ".xml" under a
            // folder for each username.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            // An empty string means success; the other returns are the strings above.
            return "";
        }

        //创建导出xml文件
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            // Starts a new document, so the Save at the end replaces any earlier file of the same
            // name. This is the only writer that does not load the file first.
            xmldoc = new XmlDocument();
            //加入XML的声明段落
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            //加入一个根元素
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            // Both name nodes receive the ledger name passed by ExportOneAcct.
            Program.AppendXMLNode(xmldoc, root, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, root, "COMANYNAME", FileName);
            //启用年份
            int StartYear = Convert.ToInt32(oBaseInfo["init_period"].ToString().Trim().Substring(0, 4));
            //启用期间
            int StartPeriod = Convert.ToInt32(oBaseInfo["init_period"].ToString());
            //启用期间
            int StartMonth = Convert.ToInt32(oBaseInfo["init_period"].ToString().Trim().Substring(4));

            // init_period is read as yyyyMM. For example, "201703" gives STARTDATE "20170301", and
            // its month part "03" parses to 3 for STARTPERIOD.
            Program.AppendXMLNode(xmldoc, root, "STARTDATE", oBaseInfo["init_period"].ToString() + "01");
            Program.AppendXMLNode(xmldoc, root, "STARTPERIOD", StartMonth.ToString()); //开始月份1-12
            //当前年
            int CurrentYear = Convert.ToInt32(oBaseInfo["current_period"].ToString().Trim().Substring(0, 4));
            // current_period is split the same way: "201811" gives CURRYEAR 2018 and CURRPERIOD
            // 11.
            Program.AppendXMLNode(xmldoc, root, "CURRYEAR", CurrentYear.ToString());
            //当前期
            int CurrentMonth = Convert.ToInt32(oBaseInfo["current_period"].ToString().Trim().Substring(4)); //当前期间(201701)
            Program.AppendXMLNode(xmldoc, root, "CURRPERIOD", CurrentMonth.ToString());
            Program.AppendXMLNode(xmldoc, root, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, root, "SOFTNAME", "芸豆会计");
            Program.AppendXMLNode(xmldoc, root, "SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, root, "ISNEW", "1");//权限指标，1表示最新
            Program.AppendXMLNode(xmldoc, root, "PERIODBYMONTH", "1"); //自然年纪 1.是 0.否
            Program.AppendXMLNode(xmldoc, root, "CLOSED", "True");//是否已经固化

            // 现金特定指标 
            Program.AppendXMLNode(xmldoc, root, "CASHACCT", "1001");
            // These account codes are written as constants, whatever codes the ledger's own chart
            // uses.
            Program.AppendXMLNode(xmldoc, root, "BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, root, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, root, "DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, root, "EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, root, "EARNDIVACCT", "3104");
            //会计制度
            string sysytemId = oBaseInfo["system"].ToString();
            string XQYType = "XQY.Normal";
            // system "3" switches DBTYPE and sets KJType to 3, which makes InnerWriteAccountXML
            // take account categories from Program.GetMFByKMDM. ExportOneAcct resets KJType to 1
            // before this method runs.
            if (sysytemId == "3")
            {
                XQYType = "MF.Normal";
                KJType = 3;
            }
            Program.AppendXMLNode(xmldoc, root, "DBTYPE", XQYType);
            //生成12个期间
            Program.AppendXMLNode(xmldoc, root, "PERIODCOUNT", "12");
            // Gregorian rule: 2000 and 2016 are leap years, 1900 is not.
            bool IsLeapYear = (StartYear % 400 == 0) || ((StartYear % 4 == 0) && (StartYear % 100 != 0));
            // All twelve periods use the start year, each written as "month,first day,last day".
            // For 2016, PERIOD2 is "2,20160201,20160229" and PERIOD4 is "4,20160401,20160430".
            // Months 1, 3, 5, 7, 8, 10 and 12 end on the 31st, February on the 28th or 29th, and
            // the rest on the 30th.
            for (int iMonth = 1; iMonth <= 12; iMonth++)
            {
                //period的规范格式为： "3,20150301,20150331"
                if (iMonth == 1 || iMonth == 3 || iMonth == 5 || iMonth == 7 ||
                        iMonth == 8 || iMonth == 10 || iMonth == 12)
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + iMonth.ToString(), iMonth.ToString() + ","
                        + StartYear.ToString()
                        + (iMonth > 9 ? iMonth.ToString() : "0" + iMonth.ToString()) + "01,"
                        + StartYear.ToString() + (iMonth > 9 ? iMonth.ToString() : "0" + iMonth.ToString())
                        + "31");
                else if (iMonth == 2)
                {
                    if (IsLeapYear)
                        Program.AppendXMLNode(xmldoc, root, "PERIOD2",
                            "2," + StartYear.ToString() + "0201," + StartYear.ToString() + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, root, "PERIOD2",
                            "2," + StartYear.ToString() + "0201," + StartYear.ToString() + "0228");
                }
                else
                {
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + iMonth.ToString(),
                        iMonth.ToString() + "," + StartYear.ToString()
                        + (iMonth > 9 ? iMonth.ToString() : "0" + iMonth.ToString()) + "01,"
                        + StartYear.ToString() + (iMonth > 9 ? iMonth.ToString() : "0" + iMonth.ToString())
                        + "30");
                }
            }
            // Later steps reload this saved file, so it must be written before any Append method
            // runs.
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //获取科目级长数组
        private void InnerGetMaxLevel(ref JObject obj, ref Dictionary<int, int> dctLevel,
            ref bool bIsNewAcct, ref int iMaxLevel)
        {
            // Called for each account row by GetMaxLevelLen; it fills dctLevel, iMaxLevel and
            // bIsNewAcct through its ref arguments.
            int iLevelDepth = Convert.ToInt32(obj["depth"]);
            string accCode = obj["account_code"].ToString().Trim();

            // Codes that contain "_" are account-plus-auxiliary rows rather than real accounts, so
            // they count neither toward the level lengths nor toward iMaxLevel.
            if (accCode.IndexOf("_") > 0) return;
            // Only rows without "_" reach this point, so iMaxLevel ends as the depth of the
            // deepest real account.
            if (iLevelDepth > iMaxLevel) iMaxLevel = iLevelDepth;
            //新会计科目
            if (accCode.Trim().Substring(0, 1) == "6" &&
                "6000" != accCode.Trim().Substring(0, 4) && "6001" != accCode)
            {
                // Set for any code starting with "6", except codes whose first four characters are
                // "6000" and the exact code "6001". For example, "6601" and "60011" set it. It is
                // only ever set to true, so the caller's false starting value stays unless such a
                // code appears.
                bIsNewAcct = true;
            }

            // Dots are dropped before measuring: "1002.01" counts as 6.
            int iCodeLen = accCode.Replace(".", "").Length;
            int iTmp = 0;
            dctLevel.TryGetValue(iLevelDepth, out iTmp);
            // Keeps the longest code for each depth: depth-2 codes "100201" and "1002001" leave 7.
            if (iTmp == 0 || iCodeLen > iTmp)
            {
                dctLevel[iLevelDepth] = iCodeLen;
            }
        }


        //获取科目级长数组
        private Dictionary<int, int> GetMaxLevelLen(JArray oAccounts, bool bV4, ref int iMaxLevel,
            ref string AcctLvStr, ref bool bIsNewAcct)
        {
            // A new dictionary on each call, which the caller assigns to the dctLevel field.
            Dictionary<int, int> dctLevel = new Dictionary<int, int>();
            iMaxLevel = 0;
            for (int i = 0; i < oAccounts.Count; i++)
            {
                // v4 data is a flat array of account objects. Older data is an array of groups,
                // each an array of account objects.
                if (bV4)
                {
                    JObject obj = (JObject)oAccounts[i];
                    InnerGetMaxLevel(ref obj, ref dctLevel, ref bIsNewAcct, ref iMaxLevel);
                }
                else
                {
                    JArray arrAccList = (JArray)oAccounts[i];
                    for (int j = 0; j < arrAccList.Count; j++)
                    {
                        JObject obj = (JObject)arrAccList[j];
                        InnerGetMaxLevel(ref obj, ref dctLevel, ref bIsNewAcct, ref iMaxLevel);
                    }
                }
            }
            // Turns the cumulative lengths into per-level segment lengths: {1:4, 2:6, 3:8} gives
            // "4,2,2". Every depth from 1 to iMaxLevel must be present, otherwise the indexer
            // throws and the caller returns the account data code. With iMaxLevel 0, AcctLvStr
            // keeps the caller's value.
            for (int i = 1; i <= iMaxLevel; i++)
            {
                if (i == 1)
                    AcctLvStr = dctLevel[i].ToString();
                else
                    AcctLvStr = AcctLvStr + "," + (dctLevel[i] - dctLevel[i - 1]).ToString();
            }
            return dctLevel;
        }

        //判断会计制度
        private void GetAccounting(JArray oAccounts, bool bV4)
        {
            for (int i = 0; i < oAccounts.Count; i++)
            {
                if (bV4)
                {
                    JObject obj = (JObject)oAccounts[i];
                    string FirstCp = obj["account_code"].ToString().Substring(0, 1);
                    string FirstTp = obj["account_type"].ToString().Substring(0, 1);
                    if (FirstCp == "4" && FirstTp == "5")
                        KJType = 3;  //按照民非会计制度
                }
                else
                {
                    JArray arrAccList = (JArray)oAccounts[i];
                    for (int j = 0; j < arrAccList.Count; j++)
                    {
                        JObject obj = (JObject)arrAccList[j];
                        string FirstCp = obj["account_code"].ToString().Substring(0, 1);
                        string FirstTp = obj["account_type"].ToString().Substring(0, 1);
                        if (FirstCp == "4" && FirstTp == "5")
                            KJType = 3;  //按照民非会计制度
                    }
                }
            }
        }

        //写一行会计科目描述
        private void InnerWriteAccountXML(JObject obj, bool bNewAcct, ref XmlElement acctRec)
        {
            // Maps aux_category codes 1 to 9 to item class names. Any other value, including
            // empty, leaves the row without an auxiliary class. Code "5" also marks the account as
            // quantity-tracked further down.
            string AssistItems = "";
            switch (obj["aux_category"].ToString())
            {
                case "2": AssistItems = "供应商"; break;
                case "1": AssistItems = "客户"; break;
                case "4": AssistItems = "职员"; break;
                case "3": AssistItems = "部门"; break;
                case "6": AssistItems = "项目"; break;
                case "5": AssistItems = "存货"; break;
                case "7": AssistItems = "第三方支付"; break;
                case "8": AssistItems = "职位"; break;
                case "9": AssistItems = "桶押金客户"; break;
                default: break;
            }

            int depth = Convert.ToInt32(obj["depth"]);
            // An auxiliary row may be deeper than any account, and then has no level length.
            int AcctLevel;
            dctLevel.TryGetValue(depth, out AcctLevel);
            string AcctCode = obj["account_code"].ToString().Trim();
            string NumAcct = "False";
            string CurrNo = "RMB";//科目币种
            string AcctName = obj["account_name"].ToString();

            // Dots are removed so codes match the dctLevel lengths and the dictionary keys:
            // "1002.01" becomes "100201".
            AcctCode = AcctCode.Replace(".", "");
            // An fcur of "1,USD" yields "USD", the part after the first comma; an fcur without a
            // comma is used whole. This runs before the "_" check, so auxiliary rows also register
            // in currKM and set the flag.
            if (obj.Property("fcur") != null && obj["fcur"].ToString() != "")
            {
                if (obj["fcur"].ToString().IndexOf(",") > -1)
                {
                    CurrNo = obj["fcur"].ToString().Split(',')[1];
                }
                else
                {
                    CurrNo = obj["fcur"].ToString();
                }
                // The key is the raw account_key with its dots kept. Both balance writers look it
                // up with the raw key.
                currKM[obj["account_key"].ToString().Trim()] = CurrNo;
                this.CurrNo = "true";
            }

            // Rows containing "_" stop here, so they write no ACCT record and get no direction
            // entry. The voucher and balance writers strip the suffix and use the base account's
            // entries.
            if (AcctCode.IndexOf("_") > 0) return;
            if (AssistItems != "") dctKMFZHS[AcctCode] = AssistItems;
            // Any dc other than "1", including empty, counts as credit.
            dctKMDM[AcctCode] = obj["dc"].ToString() == "1" ? "借" : "贷";

            if (obj["aux_category"].ToString() == "5") NumAcct = "True";
            // Names must match exactly. If several accounts share one of these names, the last one
            // written wins.
            if ((AcctName == "固定资产" || AcctName == "累计折旧") || AcctName == "折旧费")
                dctFixCode[AcctName] = AcctCode.ToString();

            // Ten values, each followed by a tab, in ACCTFIELD's order: code, depth, name,
            // category, D or C, an empty unit, currency, quantity flag, "False" for the 往来 flag,
            // and the item class.
            Program.AppendXMLNode(xmldoc, acctRec, "ACCT",
                AcctCode + "\t"
                + obj["depth"].ToString() + "\t"
                + Program.TrimTabKey(AcctName) + "\t"
                + (KJType == 3 ? Program.GetMFByKMDM(AcctCode, AcctName) :
                    Program.GetKMLBByKMDM(AcctCode, AcctName, bNewAcct)) + "\t"
                + (obj["dc"].ToString() == "1" ? "D" : "C") + "\t" //借贷标志：字符类型、D   借、 C  贷
                + "\t" //数量单位：字符类型
                + CurrNo + "\t"   //币别：字符类型
                + NumAcct + "\t"       //是否数量金额核算：字符类型、True是 False不是
                + "False" + "\t"          //是否往来核算：字符类型、True是 False不是 
                + AssistItems + "\t" //核算项目类别：字符类型，当该科目是往来科目时填写,从核算科目类别表中取
                );
        }

        //添加科目到文件
        private void AppendAccountToXML(string FileName, bool bV4, JArray oAccounts,
            Dictionary<int, int> dctLevel, bool bNewAcct)
        {
            // Reloads the file written by the earlier steps before adding this section.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            //科目描述：
            Program.AppendXMLNode(xmldoc, root, "ACCTFIELD",
                    "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别,是否数量金额辅助核算,是否往来核算,核算项目类别");
            XmlElement acctRec = xmldoc.CreateElement("ACCTRECORDS");
            dctLevel[0] = 0;
            // Walks the same flat or grouped layout as GetMaxLevelLen.
            for (int i = 0; i < oAccounts.Count; i++)
            {
                if (bV4)
                {
                    JObject obj = (JObject)oAccounts[i];
                    InnerWriteAccountXML(obj, bNewAcct, ref acctRec);
                }
                else
                {
                    JArray arrAccList = (JArray)oAccounts[i];
                    for (int j = 0; j < arrAccList.Count; j++)
                    {
                        JObject obj = (JObject)arrAccList[j];
                        InnerWriteAccountXML(obj, bNewAcct, ref acctRec);
                    }
                }
            }
            // The container is attached after all rows are added, so ACCTRECORDS follows ACCTFIELD
            // in the file.
            root.AppendChild(acctRec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //添加科目信息到文件
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            // Appended after ACCTRECORDS. For lengths {1:4, 2:6, 3:8}, ACCTLEVEL is "3" and
            // ACCTACL is "4,2,2".
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, root, "ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }


        //获取辅助核算列表
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            // A missing field becomes empty text, because a null from ?. concatenates as empty. An
            // id seen twice keeps its last value. An item with class "客户", code "C01", name "甲"
            // and no size or unit gives "客户\tC01\t甲\t\t".
            Dictionary<string, string> dctItems = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject obj = (JObject)jA[i];
                dctItems[obj["id"].ToString()] =
                    obj["ItemClass"]?.ToString() + "\t" +
                    obj["code"]?.ToString() + "\t" +
                    obj["name"]?.ToString() + "\t" +
                    obj["size"]?.ToString() + "\t" +
                    obj["unit"]?.ToString();
            }
            return dctItems;
        }

        // 根据辅助项ID获取辅助 itemClass itemCode itemName
        private bool GetAssisItemFromID(string sID, Dictionary<string, string> dctItems,
            ref string sItemClass, ref string sItemCode, ref string sItemName,
            ref string sSize, ref string sUnit)
        {
            // On a miss it returns false and leaves all five ref values untouched, so callers set
            // them to "" beforehand. The value is split on every tab, so a tab inside a stored
            // field would shift the later columns.
            string values = "";
            bool bresult = dctItems.TryGetValue(sID, out values);
            if (bresult)
            {
                values = dctItems[sID];
                string[] sValue = Regex.Split(values, "\t", RegexOptions.IgnoreCase); //辅助项列表
                sItemClass = sValue[0];
                sItemCode = sValue[1];
                sItemName = sValue[2];
                sSize = sValue[3];
                sUnit = sValue[4];
                return true;
            }
            return false;
        }

        //添加币别到文档
        private void AppendCurrencyToXML(string FileName, JArray oAccounts)
        {
            // The RMB row is written first, with 1 in the base column. Response rows with
            // CurrBasic "1" are skipped, so RMB stays the only base-currency row. Other rows carry
            // their code, name and CurrBasic value, then "*".
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
            XmlElement acctRec = xmldoc.CreateElement("CURRECORDS");
            //添加人民币的情况
            Program.AppendXMLNode(xmldoc, acctRec, "CUR", "RMB" + "\t" + "人民币" + "\t"
                + "1" + "\t" + "*" + "\t"//货币代码
                );
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject obj = (JObject)oAccounts[i];
                if (obj["CurrBasic"].ToString() == "1")
                {

                }
                else
                    Program.AppendXMLNode(xmldoc, acctRec, "CUR", obj["CurrCode"].ToString()
                    + "\t" + obj["CurrName"].ToString() + "\t" + obj["CurrBasic"].ToString()
                    + "\t" + "*" + "\t"//货币代码
                    );
            }
            root.AppendChild(acctRec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //凭证头
        private void AppendVoucherHeaderToXML(string FileName)
        {
            // Must run before AppendVoucherToXML, which looks up VOUCHERRECORDS and would get null
            // without this element.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            // Each VOUCHER record carries two more values after these fields, the item's size and
            // unit.
            Program.AppendXMLNode(xmldoc, root, "VOUCHERFIELD",
                 "期间,凭证日期,凭证字,凭证号,摘要,科目代码"
                 + ",货币代码,汇率,原币金额,借方金额,贷方金额,"
                 + "数量,单价,制单人,审核人,过账人,附单据数,是否已过账,"
                 + "结算方式,结算号,分录号,"
                 + "核算项目类别,核算项目编码,核算项目名称");
            XmlElement vouRec = xmldoc.CreateElement("VOUCHERRECORDS");
            root.AppendChild(vouRec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        // 摘要中提取数量单价
        private void GetNumAndPriceFromZY(string ZY, ref decimal num, ref decimal price)
        {
            int leftIndex = ZY.LastIndexOf("(");
            int rightIndex = ZY.LastIndexOf(")");
            if (leftIndex > 0 && rightIndex > 0 && rightIndex > leftIndex)
            {
                string values = ZY.Substring(leftIndex + 1, rightIndex - leftIndex - 1);
                if (values.IndexOf("单价:") >= 0)
                {
                    values = values.Replace("数量:", "");
                    values = values.Replace("单价:", "");
                    string[] zys = Regex.Split(values, ",", RegexOptions.IgnoreCase); //摘要数量单价列表
                    num = Convert.ToDecimal(zys[0].ToString());
                    price = Convert.ToDecimal(zys[1].ToString());
                }
                else
                {
                    num = 0;
                    price = 0;
                }
            }
            else
            {
                num = 0;
                price = 0;
            }
        }

        // 将内容追加写入文件
        private void SaveFile(string FileName, string content)
        {
            using (StreamWriter sw = new StreamWriter(FileName, true))
            {
                sw.Write(content);
            }
        }

        //附加凭证到Xml   
        private void AppendVoucherToXML(String FileName, int Period, JArray oAccounts)
        {
            // Called once per period. Rows go straight into the existing VOUCHERRECORDS, so all
            // periods accumulate in one element.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject obj = (JObject)oAccounts[i];
                JArray entries = (JArray)obj["VoucherEntry"];   //凭证分录
                for (int j = 0; j < entries.Count; j++)
                {
                    string ASSISTITEMCLASS = "";    //辅助项目类别
                    string ASSISTITEMCODE = "";     //辅助项目代码
                    string ASSISTITEMNAME = "";    //辅助项目名称
                    string GZ = "";
                    string JLDW = "";
                    string ZY = "";
                    string CURRNO = "RMB";     //货币代码
                    JObject entry = (JObject)entries[j];
                    // pjTime is parsed with the current culture and written as yyyy-MM-dd.
                    string PZDATE = Convert.ToDateTime(obj["pjTime"].ToString()).ToString("yyyy-MM-dd");//凭证日期
                    // Period is yyyyMM, so 201703 gives 3.
                    int PZPERIOD = Convert.ToInt32(Period.ToString().Substring(4));//会计期间
                    string ExRate = "1";
                    // pjNum is split on '-': "记-12" gives the word "记" and the number "12".
                    // Without a '-', the second index throws and the caller returns the voucher
                    // data code.
                    string[] temp = Regex.Split(obj["pjNum"].ToString(), "-", RegexOptions.IgnoreCase);
                    string PZZ = temp[0];//凭证字
                    string PZPAGE = temp[1];//凭证页
                    // "3张展开附件" and "3张" both reduce to "3".
                    string FJZS = obj["pjVoucherNum"].ToString().Trim().Replace("张展开附件", "");
                    FJZS = FJZS.Replace("张", "");

                    // An account_code like "1122.01_15" gives the account "112201" and the item id
                    // "15". An unknown id leaves the item fields empty.
                    string[] dctAssi = Regex.Split(entry["account_code"].ToString().Trim(), "_", RegexOptions.IgnoreCase);
                    string AcctKey = dctAssi[0];
                    string exp = "";
                    if (dctAssi.Count() > 1)
                    {
                        exp = dctAssi[1];
                        GetAssisItemFromID(exp, dctASSISTITEMS, ref ASSISTITEMCLASS, ref ASSISTITEMCODE,
                                ref ASSISTITEMNAME, ref GZ, ref JLDW); //取出辅助核算项目
                        AcctKey = AcctKey.Replace(".", "");
                    }
                    else
                        AcctKey = AcctKey.Replace(".", "");

                    // Thousands separators are removed, so "1,234.50" becomes "1234.50". An empty
                    // side is written as "0" later.
                    string debit = entry["debit"].ToString().Replace(",", "");
                    string credit = entry["credit"].ToString().Replace(",", "");

                    // The sum serves as the original amount: debit "100" with credit "" gives 100.
                    decimal FlagMoney = Convert.ToDecimal(debit == "" ? "0" : debit) +
                    Convert.ToDecimal(credit == "" ? "0" : credit);

                    decimal num = 0;
                    decimal price = 0;

                    // Explicit number and unit fields take priority, and unit is used as the unit
                    // price.
                    if (entry.Property("number") != null &&
                        entry["number"].ToString() != "")
                    {
                        num = Convert.ToDecimal(entry["number"].ToString());
                    }
                    if (entry.Property("unit") != null &&
                        entry["unit"].ToString() != "")
                    {
                        price = Convert.ToDecimal(entry["unit"].ToString());
                    }
                    ZY = Program.TrimTabKey(entry["exp"].ToString());

                    string[] zyArr = Regex.Split(ZY, ":", RegexOptions.IgnoreCase);
                    // Only for inventory items with no explicit quantity or price are these read
                    // from the summary. "购入(数量:10,单价:5.5)" splits on ':' into "购入(数量", "10,单价" and
                    // "5.5)", giving 10 from before the comma and 5.5 from before ')'. The
                    // full-width '，' and '）' are tried when the ASCII split finds no separator.
                    if (zyArr.Count() > 2 && num == 0 && price == 0 && ASSISTITEMCLASS == "存货")
                    {
                        string[] nums = zyArr[1].Split(',');
                        if (nums.Count() < 2)
                        {
                            nums = zyArr[1].Split('，');
                        }
                        num = Convert.ToDecimal(nums[0]);
                        string[] prices = zyArr[2].Split(')');
                        if (prices.Count() < 2)
                        {
                            prices = zyArr[2].Split('）');
                        }
                        price = Convert.ToDecimal(prices[0]);
                    }

                    // Empty or whitespace-only summaries are written as "空摘要".
                    if (ZY.Trim().Length < 1)
                    {
                        ZY = "空摘要";
                    }

                    // Any currency other than CNY or empty replaces the code, the rate and the
                    // original amount. The debit and credit columns stay in the base currency.
                    if (entry.Property("fcur") != null && entry["fcur"].ToString() != "" && entry["fcur"].ToString() != "CNY")
                    {
                        // For example, fcur "USD", exchange "6.9" and origin_money 100 write 100
                        // as the original amount, while the debit column still holds the base
                        // figure.
                        CURRNO = entry["fcur"].ToString();
                        ExRate = entry["exchange"].ToString();
                        FlagMoney = Convert.ToDecimal(entry["origin_money"]);
                    }

                    // pjPerson fills the preparer, auditor and poster columns. The settlement
                    // method and number stay empty, and the entry number is the 1-based position
                    // within the voucher.
                    Program.AppendXMLNode(xmldoc, root, "VOUCHER",
                            PZPERIOD.ToString() + "\t"
                            + PZDATE + "\t"
                            + PZZ + "\t"
                            + PZPAGE + "\t"
                            + ZY + "\t"
                            + AcctKey + "\t"
                            + CURRNO + "\t"
                            + ExRate + "\t"//汇率 
                            + FlagMoney.ToString() + "\t"//原币金额
                            + (debit == "" ? "0" : debit) + "\t"
                            + (credit == "" ? "0" : credit) + "\t"
                            + num.ToString() + "\t" //数量
                            + price.ToString() + "\t" //单价
                            + obj["pjPerson"].ToString() + "\t"
                            + obj["pjPerson"].ToString() + "\t"
                            + obj["pjPerson"].ToString() + "\t"
                            + FJZS + "\t"
                            + "False" + "\t"//是否已过账
                            + "" + "\t"
                            + "" + "\t"
                            + (j + 1).ToString() + "\t"
                            + ASSISTITEMCLASS + "\t"//核算项目类别
                            + ASSISTITEMCODE + "\t"//核算项目编码
                            + ASSISTITEMNAME + "\t"//核算项目名称
                            + GZ + "\t"
                            + JLDW + "\t"
                            );
                }
            }
            // Saved once per period, after all of that period's vouchers.
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //添加V4科目期初余额
        private void AppendV4InitBalanceToXML(string FileName,
            JArray oAccounts, int StartPeriod)
        {
            // Writes the opening balances from the v4 array. The account rows must already be
            // written, so that dctKMDM and currKM are filled.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, root, "BALFIELD",
                        "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,"
                        + "本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,"
                        + "本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,"
                        + "原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,"
                        + "期初贷方数量,核算项目类别,核算项目编码,核算项目名称");
            // StartPeriod is yyyyMM, so 201703 gives year 2017 and month 3. A value with fewer
            // than six digits makes Substring throw.
            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            XmlElement balRec = xmldoc.CreateElement("BALRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                string ASSISTITEMCLASS = "";//核算项目类别
                string ASSISTITEMCODE = "";//核算项目编码
                string ASSISTITEMNAME = ""; //核算项目名称
                string GZ = "";
                string JLDW = "";

                JObject obj = (JObject)oAccounts[i];
                // Looked up with the raw key, dots kept, to match how InnerWriteAccountXML stored
                // it. On a miss, TryGetValue sets JLDW to null, which concatenates as empty.
                string AcctKey = obj["account_key"].ToString();
                if (currKM.TryGetValue(AcctKey, out JLDW))  //外币科目不在此导出
                { }
                else
                {
                    AcctKey = AcctKey.Replace(".", "");
                    // An id missing from dctASSISTITEMS is passed over, leaving the item fields
                    // empty and showing no message.
                    if (AcctKey.IndexOf("_") > 0)
                    {
                        string[] sValue = Regex.Split(AcctKey, "_", RegexOptions.IgnoreCase);
                        AcctKey = sValue[0];
                        string AssistID = sValue[1];
                        if (dctASSISTITEMS.ContainsKey(AssistID))
                        {
                            if (!GetAssisItemFromID(AssistID, dctASSISTITEMS, ref ASSISTITEMCLASS,
                                ref ASSISTITEMCODE, ref ASSISTITEMNAME, ref GZ, ref JLDW))
                            {
                                MessageBox.Show("初始余额辅助核算项目解析出错，Err = " + AcctKey + "_" + AssistID);
                            }
                        }
                    }

                    // Indexer lookup, so a code absent from dctKMDM throws, and ExportOneAcct
                    // turns that into the balance data code.
                    bool bDirection = dctKMDM[AcctKey] == "借";

                    string CurrNo = "RMB";  //货币代码
                    decimal fc_begin_balance = 0;//原币期初余额
                    // endnum is copied as text into the opening quantity column on the account's
                    // direction side.
                    string endnum = obj["endnum"].ToString();
                    decimal fc_credit = 0;//原币本期贷方发生额
                    decimal fc_debit = 0;//原币本期借方发生额
                    decimal fc_endnum = 0;//数量
                    // A value that fails to parse stops the remaining ones. If debit is
                    // unparsable, credit keeps its value while debit and begin_balance stay 0. The
                    // exception is swallowed and the row is still written.
                    try
                    {
                        fc_credit = Convert.ToDecimal(obj["credit"].ToString() == "" ? "0.0" : obj["credit"].ToString());
                        fc_debit = Convert.ToDecimal(obj["debit"].ToString() == "" ? "0.0" : obj["debit"].ToString());
                        fc_begin_balance = Convert.ToDecimal(obj["begin_balance"].ToString() == "" ? "0.0" : obj["begin_balance"].ToString());
                    }
                    catch (Exception err)
                    {
                        err.GetHashCode();
                    }
                    // The current-period debits and credits fill both the original and base
                    // columns, and the period-end columns are 0. The opening balance goes to the
                    // account's side and is negated on the credit side, so a credit account with
                    // begin_balance -500 writes 500 there.
                    Program.AppendXMLNode(xmldoc, balRec, "BAL",
                    iYear.ToString() + "\t"//会计年度
                    + iMonth.ToString() + "\t"//会计期间
                    + AcctKey + "\t"
                    + CurrNo + "\t" // 币种
                    + fc_debit.ToString() + "\t"
                    + fc_debit.ToString() + "\t"
                    + fc_endnum.ToString() + "\t"
                    + fc_credit.ToString() + "\t"
                    + fc_credit.ToString() + "\t"
                    + fc_endnum.ToString() + "\t"
                    + "0" + "\t"//原币期末借方余额
                    + "0" + "\t"//本位币期末借方余额
                    + "0" + "\t"//期末借方数量
                    + "0" + "\t"//原币期末贷方余额
                    + "0" + "\t"//本位币期末贷方余额
                    + "0" + "\t"//期末贷方数量

                    + (bDirection ? fc_begin_balance.ToString() : "0") + "\t"//原币期初借方余额
                    + (bDirection ? fc_begin_balance.ToString() : "0") + "\t"//本位币期初借方余额 
                    + (bDirection ? endnum.ToString() : "0") + "\t"//期初借方数量
                    + (bDirection ? "0" : (fc_begin_balance * -1).ToString()) + "\t"//原币期初贷方余额
                    + (bDirection ? "0" : (fc_begin_balance * -1).ToString()) + "\t"//本位币期初贷方余额
                    + (bDirection ? "0" : endnum.ToString()) + "\t"//期初贷方数量

                    + ASSISTITEMCLASS + "\t"//核算项目类别
                    + ASSISTITEMCODE + "\t"//核算项目编码
                    + ASSISTITEMNAME + "\t"//核算项目名称
                    + GZ + "\t"
                    + JLDW + "\t"
                    );
                    // Each RMB record is followed by a second record with identical values, except
                    // "*" as the currency code.
                    Program.AppendXMLNode(xmldoc, balRec, "BAL",
                        iYear.ToString() + "\t"//会计年度
                        + iMonth.ToString() + "\t"//会计期间
                        + AcctKey + "\t"
                        + "*" + "\t" // 币种
                        + fc_debit.ToString() + "\t"//原币本期借方发生额
                        + fc_debit.ToString() + "\t"//本位币本期借方发生额
                        + fc_endnum.ToString() + "\t"//本期借方数量
                        + fc_credit.ToString() + "\t"//原币本期贷方发生额
                        + fc_credit.ToString() + "\t"//本位币本期贷方发生额
                        + fc_endnum.ToString() + "\t"//本期贷方数量
                        + "0" + "\t"//原币期末借方余额
                        + "0" + "\t"//本位币期末借方余额
                        + "0" + "\t"//期末借方数量
                        + "0" + "\t"//原币期末贷方余额
                        + "0" + "\t"//本位币期末贷方余额
                        + "0" + "\t"//期末贷方数量

                        + (bDirection ? fc_begin_balance.ToString() : "0") + "\t"//原币期初借方余额
                        + (bDirection ? fc_begin_balance.ToString() : "0") + "\t"//本位币期初借方余额 
                        + (bDirection ? endnum.ToString() : "0") + "\t"//期初借方数量
                        + (bDirection ? "0" : (fc_begin_balance * -1).ToString()) + "\t"//原币期初贷方余额
                        + (bDirection ? "0" : (fc_begin_balance * -1).ToString()) + "\t"//本位币期初贷方余额
                        + (bDirection ? "0" : endnum.ToString()) + "\t"//期初贷方数量

                        + ASSISTITEMCLASS + "\t"//核算项目类别
                        + ASSISTITEMCODE + "\t"//核算项目编码
                        + ASSISTITEMNAME + "\t"//核算项目名称
                        + GZ + "\t"
                        + JLDW + "\t"
                        );
                }
            }
            // Each balance writer appends its own BALFIELD and BALRECORDS, so a file that passes
            // through two balance writers holds two of each.
            root.AppendChild(balRec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        // 添加美金科目期初余额
        private void AppendUSDInitBalanceToXML(string FileName,
            JArray oAccounts, int StartPeriod)
        {
            // Each row of the foreign-currency response is written with currency "USD", and currKM
            // is not consulted.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, root, "BALFIELD",
                        "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,"
                        + "本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,"
                        + "本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,"
                        + "原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,"
                        + "期初贷方数量,核算项目类别,核算项目编码,核算项目名称");
            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            XmlElement balRec = xmldoc.CreateElement("BALRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                string ASSISTITEMCLASS = "";//核算项目类别
                string ASSISTITEMNAME = ""; //核算项目名称
                string GZ = "";
                string JLDW = "";
                string ASSISTITEMCODE = "";

                JObject obj = (JObject)oAccounts[i];
                string AcctKey = obj["account_key"].ToString();
                AcctKey = AcctKey.Replace(".", "");
                if (AcctKey.IndexOf("_") > 0)
                {
                    string[] sValue = Regex.Split(AcctKey, "_", RegexOptions.IgnoreCase);
                    AcctKey = sValue[0];
                    string AssistID = sValue[1];
                    // Unlike the v4 writer, an unknown item id here shows a message box, and the
                    // row is then written with empty item fields.
                    if (!GetAssisItemFromID(AssistID, dctASSISTITEMS, ref ASSISTITEMCLASS,
                        ref ASSISTITEMCODE, ref ASSISTITEMNAME, ref GZ, ref JLDW))
                    {
                        MessageBox.Show("初始余额辅助核算项目解析出错，Err = " + AcctKey + "_" + AssistID);
                    }
                }

                // Same indexer lookup as the v4 writer; a missing code throws and becomes the
                // foreign balance data code.
                bool bDirection = dctKMDM[AcctKey] == "借";

                string CurrNo = "USD";  //货币代码
                decimal fc_begin_balance = 0;//原币期初余额
                decimal begin_balance = 0;//本位币期初余额
                string endnum = obj["endnum"].ToString();
                decimal fc_credit = 0;//原币本期贷方发生额
                decimal fc_debit = 0;//原币本期借方发生额
                decimal fc_endnum = 0;//数量
                try
                {
                    fc_credit = Convert.ToDecimal(obj["credit"].ToString() == "" ? "0.0" : obj["credit"].ToString());
                    fc_debit = Convert.ToDecimal(obj["debit"].ToString() == "" ? "0.0" : obj["debit"].ToString());
                    // The original-currency columns use fc_begin_balance and the base columns use
                    // begin_balance. A debit account with 100 and 690 writes 100 and 690, while a
                    // credit account writes both values negated.
                    fc_begin_balance = Convert.ToDecimal(obj["fc_begin_balance"].ToString() == "" ? "0.0" : obj["fc_begin_balance"].ToString());
                    begin_balance = Convert.ToDecimal(obj["begin_balance"].ToString() == "" ? "0.0" : obj["begin_balance"].ToString());
                }
                catch (Exception err)
                {
                    err.GetHashCode();
                }
                Program.AppendXMLNode(xmldoc, balRec, "BAL",
                    iYear.ToString() + "\t"//会计年度
                    + iMonth.ToString() + "\t"//会计期间
                    + AcctKey + "\t"
                    + CurrNo + "\t" // 币种
                    + fc_debit.ToString() + "\t"
                    + fc_debit.ToString() + "\t"
                    + fc_endnum.ToString() + "\t"
                    + fc_credit.ToString() + "\t"
                    + fc_credit.ToString() + "\t"
                    + fc_endnum.ToString() + "\t"
                    + "0" + "\t"//原币期末借方余额
                    + "0" + "\t"//本位币期末借方余额
                    + "0" + "\t"//期末借方数量
                    + "0" + "\t"//原币期末贷方余额
                    + "0" + "\t"//本位币期末贷方余额
                    + "0" + "\t"//期末贷方数量
                    + (bDirection ? fc_begin_balance.ToString() : "0") + "\t"//原币期初借方余额
                    + (bDirection ? begin_balance.ToString() : "0") + "\t"//本位币期初借方余额 
                    + (bDirection ? endnum.ToString() : "0") + "\t"//期初借方数量
                    + (bDirection ? "0" : (fc_begin_balance * -1).ToString()) + "\t"//原币期初贷方余额
                    + (bDirection ? "0" : (begin_balance * -1).ToString()) + "\t"//本位币期初贷方余额
                    + (bDirection ? "0" : endnum.ToString()) + "\t"//期初贷方数量
                    + ASSISTITEMCLASS + "\t"//核算项目类别
                    + ASSISTITEMCODE + "\t"//核算项目编码
                    + ASSISTITEMNAME + "\t"//核算项目名称
                    + GZ + "\t"
                    + JLDW + "\t"
                    );
                // The same values are repeated with "*" as the currency code.
                Program.AppendXMLNode(xmldoc, balRec, "BAL",
                        iYear.ToString() + "\t"//会计年度
                        + iMonth.ToString() + "\t"//会计期间
                        + AcctKey + "\t"
                        + "*" + "\t" // 币种
                        + fc_debit.ToString() + "\t"//原币本期借方发生额
                        + fc_debit.ToString() + "\t"//本位币本期借方发生额
                        + fc_endnum.ToString() + "\t"//本期借方数量
                        + fc_credit.ToString() + "\t"//原币本期贷方发生额
                        + fc_credit.ToString() + "\t"//本位币本期贷方发生额
                        + fc_endnum.ToString() + "\t"//本期贷方数量
                        + "0" + "\t"//原币期末借方余额
                        + "0" + "\t"//本位币期末借方余额
                        + "0" + "\t"//期末借方数量
                        + "0" + "\t"//原币期末贷方余额
                        + "0" + "\t"//本位币期末贷方余额
                        + "0" + "\t"//期末贷方数量
                        + (bDirection ? fc_begin_balance.ToString() : "0") + "\t"//原币期初借方余额
                        + (bDirection ? begin_balance.ToString() : "0") + "\t"//本位币期初借方余额 
                        + (bDirection ? endnum.ToString() : "0") + "\t"//期初借方数量
                        + (bDirection ? "0" : (fc_begin_balance * -1).ToString()) + "\t"//原币期初贷方余额
                        + (bDirection ? "0" : (begin_balance * -1).ToString()) + "\t"//本位币期初贷方余额
                        + (bDirection ? "0" : endnum.ToString()) + "\t"//期初贷方数量

                        + ASSISTITEMCLASS + "\t"//核算项目类别
                        + ASSISTITEMCODE + "\t"//核算项目编码
                        + ASSISTITEMNAME + "\t"//核算项目名称
                        + GZ + "\t"
                        + JLDW + "\t"
                        );
            }
            root.AppendChild(balRec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //添加科目期初余额
        private void AppendInitBalanceToXML(string FileName,
            JObject oAccounts, int StartPeriod)
        {
            // Takes the older format's balance object, keyed by account key. When obj is null,
            // only the header and an empty BALRECORDS are written.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, root, "BALFIELD",
                        "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,"
                        + "本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,"
                        + "本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,"
                        + "原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,"
                        + "期初贷方数量,核算项目类别,核算项目编码,核算项目名称");
            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            XmlElement balRec = xmldoc.CreateElement("BALRECORDS");
            if (oAccounts != null)
            {
                // Each property name is an account key, and its value is an object holding
                // ytd_debit_total_amount, ytd_credit_total_amount and begin_balance.
                foreach (var account in oAccounts)
                {
                    string AcctKey = account.Key.ToString().Trim();
                    string ASSISTITEMCLASS = "";//核算项目类别
                    string ASSISTITEMCODE = "";//核算项目编码
                    string ASSISTITEMNAME = ""; //核算项目名称
                    string GZ = "";
                    string JLDW = "";
                    string KMCurr = "";
                    JObject obj = (JObject)account.Value;
                    AcctKey = AcctKey.Replace(".", "");
                    // The item lookup runs before the currency check, so its message box can
                    // appear even for a row that is then skipped as foreign currency.
                    if (AcctKey.IndexOf("_") > 0)
                    {
                        string[] sValue = Regex.Split(AcctKey, "_", RegexOptions.IgnoreCase);
                        AcctKey = sValue[0];
                        string AssistID = sValue[1];
                        if (!GetAssisItemFromID(AssistID, dctASSISTITEMS, ref ASSISTITEMCLASS,
                           ref ASSISTITEMCODE, ref ASSISTITEMNAME, ref GZ, ref JLDW))
                        {
                            MessageBox.Show("初始余额辅助核算项目解析出错，Err = " + AcctKey + "_" + AssistID);
                        }
                    }
                    // Uses the raw trimmed key, dots kept, which matches the keys of currKM.
                    if (currKM.TryGetValue(account.Key.ToString().Trim(), out KMCurr))  //外币科目不在此导出
                    { }
                    else
                    {
                        bool bDirection = dctKMDM[AcctKey] == "借";
                        string CurrNo = "RMB";  //货币代码
                        decimal credit = 0;//本位币本期贷方发生额
                        decimal debit = 0;//本位币本期借方发生额
                        // No quantity is read in this format, so all quantity columns are 0.
                        decimal endnum = 0;//数量
                        decimal begin_balance = 0;//本位币期初余额
                        try
                        {
                            // The year-to-date totals fill the current-period columns. Parsing
                            // runs in the order credit, debit, begin_balance, and a failure leaves
                            // the rest at 0.
                            credit = Convert.ToDecimal(obj["ytd_credit_total_amount"].ToString() == "" ? "0.0" : obj["ytd_credit_total_amount"].ToString());
                            debit = Convert.ToDecimal(obj["ytd_debit_total_amount"].ToString() == "" ? "0.0" : obj["ytd_debit_total_amount"].ToString());
                            begin_balance = Convert.ToDecimal(obj["begin_balance"].ToString() == "" ? "0.0" : obj["begin_balance"].ToString());
                        }
                        catch (Exception err)
                        {
                            err.GetHashCode();
                        }
                        Program.AppendXMLNode(xmldoc, balRec, "BAL",
                            iYear.ToString() + "\t"//会计年度
                            + iMonth.ToString() + "\t"//会计期间
                            + AcctKey + "\t"
                            + CurrNo + "\t" // 币种
                            + debit.ToString() + "\t"
                            + debit.ToString() + "\t"
                            + endnum.ToString() + "\t"
                            + credit.ToString() + "\t"
                            + credit.ToString() + "\t"
                            + endnum.ToString() + "\t"
                            + "0" + "\t"//原币期末借方余额
                            + "0" + "\t"//本位币期末借方余额
                            + "0" + "\t"//期末借方数量
                            + "0" + "\t"//原币期末贷方余额
                            + "0" + "\t"//本位币期末贷方余额
                            + "0" + "\t"//期末贷方数量

                            + (bDirection ? begin_balance.ToString() : "0") + "\t"//原币期初借方余额
                            + (bDirection ? begin_balance.ToString() : "0") + "\t"//本位币期初借方余额 
                            + (bDirection ? endnum.ToString() : "0") + "\t"//期初借方数量
                            + (bDirection ? "0" : (begin_balance * -1).ToString()) + "\t"//原币期初贷方余额
                            + (bDirection ? "0" : (begin_balance * -1).ToString()) + "\t"//本位币期初贷方余额
                            + (bDirection ? "0" : endnum.ToString()) + "\t"//期初贷方数量

                            + ASSISTITEMCLASS + "\t"//核算项目类别
                            + ASSISTITEMCODE + "\t"//核算项目编码
                            + ASSISTITEMNAME + "\t"//核算项目名称
                            + GZ + "\t"
                            + JLDW + "\t"
                            );
                        // The same values are repeated with "*" as the currency code.
                        Program.AppendXMLNode(xmldoc, balRec, "BAL",
                            iYear.ToString() + "\t"//会计年度
                            + iMonth.ToString() + "\t"//会计期间
                            + AcctKey + "\t"
                            + "*" + "\t" // 币种
                            + debit.ToString() + "\t"//原币本期借方发生额
                            + debit.ToString() + "\t"//本位币本期借方发生额
                            + endnum.ToString() + "\t"//本期借方数量
                            + credit.ToString() + "\t"//原币本期贷方发生额
                            + credit.ToString() + "\t"//本位币本期贷方发生额
                            + endnum.ToString() + "\t"//本期贷方数量
                            + "0" + "\t"//原币期末借方余额
                            + "0" + "\t"//本位币期末借方余额
                            + "0" + "\t"//期末借方数量
                            + "0" + "\t"//原币期末贷方余额
                            + "0" + "\t"//本位币期末贷方余额
                            + "0" + "\t"//期末贷方数量
                            + (bDirection ? begin_balance.ToString() : "0") + "\t"//原币期初借方余额
                            + (bDirection ? begin_balance.ToString() : "0") + "\t"//本位币期初借方余额 
                            + (bDirection ? endnum.ToString() : "0") + "\t"//期初借方数量
                            + (bDirection ? "0" : (begin_balance * -1).ToString()) + "\t"//原币期初贷方余额
                            + (bDirection ? "0" : (begin_balance * -1).ToString()) + "\t"//本位币期初贷方余额
                            + (bDirection ? "0" : endnum.ToString()) + "\t"//期初贷方数量

                            + ASSISTITEMCLASS + "\t"//核算项目类别
                            + ASSISTITEMCODE + "\t"//核算项目编码
                            + ASSISTITEMNAME + "\t"//核算项目名称
                            + GZ + "\t"
                            + JLDW + "\t"
                            );
                    }
                }
            }
            root.AppendChild(balRec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //固定资产类别
        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            /* 固定资产类别.xml 
                <FIXEDASSETSGROUP>类别代码,类别名称,主要折旧方法,预计残值率</FIXEDASSETSGROUP>
                <FIXEDASSETSGROUPRECORDS>
                    <FIXEDASSETSGROUP></FIXEDASSETSGROUP>
                    (类别代码：数字类型，所有类别代码不能重复//非空)
                    (类别名称：字符类型)
                    (主要折旧方法：必须为字符类型如："综合折旧法、年数总合法、双倍余额递减法、平均年限法")
                    (预计残值率：数字类型)
                </FIXEDASSETSGROUPRECORDS>
            */
            xmldoc.Load(FilePath + FileName + ".xml");
            // The category code is the 1-based position in the response and the name comes from
            // AssName. Every category gets "平均年限法" and a residual rate of 5.
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");
            XmlElement acctRec = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject obj = (JObject)oAccounts[i];
                decimal residualrate = new decimal(5);
                Program.AppendXMLNode(xmldoc, acctRec, "FIXEDASSETSGROUP",
                    (i + 1).ToString() + "\t"
                    + (obj["AssName"]).ToString() + "\t"
                    + "平均年限法" + "\t"
                    + (residualrate).ToString() + "\t"
                    );
            }
            root.AppendChild(acctRec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //添加固定资产
        private void AppendFixedAssetsToXML(string FileName, JArray array, int StartPeriod, int CurrentPeriod)
        {
            // The header text comes from Program.FIXEDASSETSRFIELD; each asset adds one
            // tab-separated FIXEDASSETS record.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement acctRec = xmldoc.CreateElement("FIXEDASSETSRECORDS");


            //处理明细行
            Dictionary<string, Dictionary<string, string>> dctAccounts =
                new Dictionary<string, Dictionary<string, string>>();
            foreach (var element in array)
            {
                JObject obj = (JObject)element;
                Dictionary<string, string> assetsRec = new Dictionary<string, string>();

                // Rates above 1 are read as percentages, so 5 becomes 0.05, while 0.05 and exactly
                // 1 stay as they are.
                double scrap_value_rate = Convert.ToDouble(obj["scrap_value_rate"].ToString());
                if (scrap_value_rate > 1) scrap_value_rate /= 100;
                string ClearRate = scrap_value_rate.ToString();//计提残值率
                string ID = obj["no"].ToString();//固定资产编号
                string Name = Program.TrimTabKey(obj["asset_name"].ToString());//固定资产名称
                string TypeName = obj["category_name"].ToString();//固定资产类别名称
                string Spec = obj["unit"].ToString();//固定资产计量单位

                DateTime entrydate = Convert.ToDateTime(obj["entrydate"]);//开始使用日期
                var year = Convert.ToInt32(entrydate.Year);
                var month = Convert.ToInt32(entrydate.Month);
                string DepartDate = obj["entrydate"].ToString();
                // Entry months earlier than the start period are moved to the first day of that
                // period. With StartPeriod 201703 and entry 2016-05-10, 201605 < 201703, so the
                // date becomes "2017-03-01". Other dates keep entrydate's original text.
                if (year * 100 + month < StartPeriod)//原始日期可能会比启用期间还小
                    DepartDate = StartPeriod.ToString().Substring(0, 4) + "-" + StartPeriod.ToString().Substring(4) + "-01";

                // Starts at "1", which is written as "正常".
                string BState = "1";//状态值
                // amortize_limit must be an integer string; it is written as the expected months
                // of use.
                double AssestNumber = Int32.Parse(obj["amortize_limit"].ToString());

                string CardCode = "1601";//固定资产科目
                string WearCode = "1602";//累计折旧科目
                string DepactCode = "1602";
                // The defaults are replaced by codes found among the accounts written earlier in
                // this export.
                if (dctFixCode.ContainsKey("固定资产")) CardCode = dctFixCode["固定资产"].ToString();
                if (dctFixCode.ContainsKey("累计折旧")) WearCode = dctFixCode["累计折旧"].ToString();
                if (dctFixCode.ContainsKey("折旧费")) DepactCode = dctFixCode["折旧费"].ToString();

                decimal KMMoney = Convert.ToDecimal(obj["original_value"]);//原价
                string PreMoney = obj["accumulate_depreciation"].ToString();//累计折旧
                string USENUM = "";
                string WEAROUT = obj["monthly_depreciation"].ToString();//月折旧额
                // Months used are counted from the original entry month, not the moved date. Entry
                // 2016-05 and current period 201803 give (2018-2016-1)*12 = 12, plus 12-5 = 7,
                // plus 3, for 22.
                int UseNuminFor = ((Convert.ToInt32(CurrentPeriod.ToString().Substring(0, 4)) - year - 1) * 12);
                int UseNuminSec = 12 - month;
                int UseNuminThre = Convert.ToInt32(CurrentPeriod.ToString().Substring(4));
                USENUM = (UseNuminFor + UseNuminSec + UseNuminThre).ToString();
                if (BState == "1")
                {
                    BState = "正常";
                }
                if (BState == "4")
                {
                    USENUM = AssestNumber.ToString();
                    BState = "折旧完毕";
                }
                // An empty category and an empty unit get placeholder texts.
                if (TypeName == "")
                {
                    TypeName = "空";
                }
                if (Spec == "")
                {
                    Spec = "公司";
                }
                // The record below writes code, name, category, unit, start date, an empty
                // department, state, method, expected months, residual rate, the three account
                // codes, original value, months used, accumulated depreciation and monthly
                // depreciation, in that order.
                if (USENUM == "")
                {
                    USENUM = "0";
                }
                //固定资产编码， 固定资产名称， 固定资产类别， 计量单位，开始使用日期，使用部门
                //使用状态， 折旧计算
                Program.AppendXMLNode(xmldoc, acctRec, "FIXEDASSETS",
                    ID + "\t"
                    + Name + "\t"
                    + TypeName + "\t"
                    + Spec + "\t"
                    + DepartDate + "\t"
                    + "" + "\t"
                    + BState + "\t"//使用状态
                    + "平均年限法" + "\t"//折旧计提
                    + AssestNumber.ToString() + "\t"//预计使用月份
                    + ClearRate.ToString() + "\t"//JucheDepRate
                    + CardCode + "\t"//科目代码 JucheAssACCtS
                    + WearCode + "\t"//累计折旧科目代码 JucheAssACCtM
                    + DepactCode + "\t"//折旧科目代码 JuchePreAcctS
                    + KMMoney.ToString() + "\t"//原值
                    + USENUM + "\t"//已计提月份
                    + PreMoney + "\t"
                    + WEAROUT + "\t"
                    );
            }
            root.AppendChild(acctRec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }



        //导出单个账套
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            // Per-ledger maps, the foreign-currency flag and the accounting type are reset here.
            // The other caches are only replaced when their step runs.
            dctFixCode = new Dictionary<string, string>();
            currKM = new Dictionary<string, string>();
            CurrNo = "";
            KJType = 1;
            //导出账套信息
            string url = Program.IP + "/getacct?bookid=" + bookId
                        + "&etype=" + iType.ToString()
                        + "&username=" + curUsername
                        + "&acctname=" + extInfo
                        + "&password=" + Uri.EscapeDataString(curPassword);
            // One WebClient serves every request in turn. Each OpenRead passes that step's URL,
            // and the reader is replaced at each step.
            WebClient wc = new WebClient();
            wc.BaseAddress = url;
            wc.Encoding = Encoding.UTF8;
            wc.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream stream = null;
            StreamReader StrH = null;
            //请求账套信息
            try
            {
                // Each step returns a short code naming the step, with "url" when the request
                // fails or "data" when parsing or writing fails. "True" means the whole export
                // finished.
                stream = wc.OpenRead(url);
                StrH = new StreamReader(stream);
            }
            catch (Exception err)
            {
                return "账套信息url";
            }
            string hr = Regex.Unescape(StrH.ReadToEnd());
            hr = hr.Replace("\\", " ");
            hr = hr.Replace("None,", "null,");
            JObject jo;
            try
            {
                // CreateExportXMLFile runs inside this try, so a missing field or a failed save
                // also returns the data code.
                jo = (JObject)JsonConvert.DeserializeObject(hr);
                if (jo == null) return "账套信息data";
                CreateExportXMLFile(AcctName, jo);
            }
            catch (Exception err)
            {
                return "账套信息data";
            }

            userId = jo["supervisorId"].ToString();
            int StartPeriod = Convert.ToInt32(jo["init_period"].ToString().Trim().Substring(0, 4));
            // Full yyyyMM periods, e.g. 201703 and 201811, bound the voucher loop; InitPeriod also
            // dates the opening balances.
            int InitPeriod = Convert.ToInt32(jo["init_period"].ToString());
            int CurrentPeriod = Convert.ToInt32(jo["current_period"]);
            // The url field carries the version, and "v4" selects the JSON account format and the
            // steps that run only for v4.
            string VersionStr = jo["url"].ToString();

            // 导出科目信息
            url = Program.IP + "/getsubject?bookid=" + bookId
                + "&etype=" + iType.ToString()
                + "&ver=" + VersionStr.ToString()
                + "&username=" + curUsername;
            try
            {
                stream = wc.OpenRead(url);
                StrH = new StreamReader(stream);
                hr = Regex.Unescape(StrH.ReadToEnd());
            }
            catch (Exception err)
            {
                return "科目信息url";
            }
            JObject obj = null;
            JArray arr = null;
            bool bIsNewAcct = false;//是否是v4账套

            try
            {
                // Backslashes are removed outright here, and the text passes through
                // Program.jsonString before parsing. The accounts are the flat data array.
                if (VersionStr == "v4")
                {
                    hr = hr.Replace("\\", "");
                    hr = Program.jsonString(hr);
                    jo = (JObject)JsonConvert.DeserializeObject(hr);
                    arr = (JArray)jo["data"];
                    // bIsNewAcct marks a v4 ledger and decides the balance and fixed-asset paths,
                    // while bIsAccounting below is derived from the account codes.
                    bIsNewAcct = true;
                }
                else
                {
                    // The older response embeds script text. The accounts sit between "var account
                    // =" and ";\n    var balance =", and the balances sit between that marker and
                    // ";\n    var shouldSetOpeningBalance =". A missing marker makes Substring
                    // throw, which returns the account data code; the asserts check only in debug
                    // builds.
                    int iStartIndex = hr.IndexOf("var account =");
                    int iEndIndex = hr.IndexOf(";\n    var balance =");
                    int iEndIndex1 = hr.IndexOf(";\n    var shouldSetOpeningBalance =");
                    Debug.Assert(iEndIndex >= iStartIndex);
                    Debug.Assert(iEndIndex1 >= iEndIndex);
                    string tmpV = hr.Substring(iStartIndex + "var account =".Length,
                                            iEndIndex - iStartIndex - "var account =".Length);
                    tmpV = tmpV.Replace("\\", " ");
                    tmpV = Program.jsonString(tmpV);
                    jo = (JObject)JsonConvert.DeserializeObject(tmpV);
                    // The groups property, debt, quity, cost and profit are concatenated into one
                    // list of groups. cost may be absent; the others must be present.
                    arr = (JArray)jo["property"];
                    JArray arrDebt = (JArray)jo["debt"];
                    JArray arrQuity = (JArray)jo["quity"];
                    JArray arrCost = (JArray)jo["cost"];
                    JArray arrProfit = (JArray)jo["profit"];

                    for (int i = 0; i < arrDebt.Count; i++)
                    {
                        arr.Add(arrDebt[i]);
                    }
                    for (int i = 0; i < arrQuity.Count; i++)
                    {
                        arr.Add(arrQuity[i]);
                    }
                    if (arrCost != null)
                    {
                        for (int i = 0; i < arrCost.Count; i++)
                        {
                            arr.Add(arrCost[i]);
                        }
                    }

                    for (int i = 0; i < arrProfit.Count; i++)
                    {
                        arr.Add(arrProfit[i]);
                    }

                    // The balance text is parsed only when it is longer than two characters after
                    // trimming, so "{}" leaves obj null and the older balance writer then writes
                    // no rows.
                    string strXN = hr.Substring(iEndIndex + ";\n    var balance =".Length,
                                        iEndIndex1 - iEndIndex - ";\n    var balance =".Length);
                    strXN = strXN.Replace("\\", " ");
                    strXN = strXN.Replace("None,", "null,");
                    if (strXN.Trim().Length > 2)
                        obj = (JObject)JsonConvert.DeserializeObject(strXN);
                }
            }
            catch (Exception err)
            {
                return "科目信息data";

            }
            int iMaxLevel = 0;
            bool bIsAccounting = false;//是否是新会计科目
            string AcctLvStr = "";
            try
            {
                // Order matters. The dctLevel field is set first, then the account rows fill
                // dctKMDM, currKM, dctFixCode and the currency flag, and then ACCTLEVEL and
                // ACCTACL are added.
                dctLevel = GetMaxLevelLen(arr, VersionStr == "v4", ref iMaxLevel, ref AcctLvStr, ref bIsAccounting);
                AppendAccountToXML(AcctName, VersionStr == "v4", arr, dctLevel, bIsAccounting);
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);
            }
            catch
            {
                return "科目信息data";
            }

            // 导出辅助核算
            url = Program.IP + "/getassistitem?bookid=" + bookId
                    + "&etype=" + iType.ToString()
                    + "&ver=" + VersionStr.ToString()
                    + "&username=" + curUsername;
            try
            {
                stream = wc.OpenRead(url);
                StrH = new StreamReader(stream);
                hr = Regex.Unescape(StrH.ReadToEnd());
            }
            catch (Exception err)
            {
                return "辅助核算信息url";
            }
            hr = hr.Replace("\\", " ");
            hr = hr.Replace("None,", "null,");

            try
            {
                // An empty body leaves dctASSISTITEMS as the previous export left it.
                if (hr.Length > 0)
                {
                    JArray p4 = (JArray)JsonConvert.DeserializeObject(hr);
                    dctASSISTITEMS = GetAssistItems(p4);  //辅助核算项列表
                }
            }
            catch
            {
                return "辅助核算信息data";
            }

            // 导出币别信息
            url = Program.IP + "/getcurrency?bookid=" + bookId.ToString()
                            + "&etype=" + iType.ToString()
                            + "&username=" + curUsername;
            try
            {
                stream = wc.OpenRead(url);

                StrH = new StreamReader(stream);
                hr = Regex.Unescape(StrH.ReadToEnd());
            }
            catch (Exception err)
            {
                return "币别信息url";
            }
            hr = hr.Replace("None,", "null,");
            hr = hr.Replace("None,", "null,");

            try
            {
                // An empty body writes no currency section at all.
                if (hr.Length > 0)
                {
                    JArray p4 = (JArray)JsonConvert.DeserializeObject(hr);
                    AppendCurrencyToXML(AcctName, p4);
                }
            }
            catch
            {
                return "币别信息data";
            }

            //初始化凭证信息导出流
            AppendVoucherHeaderToXML(AcctName);

            //导出凭证信息
            for (var i = InitPeriod; i <= CurrentPeriod; i = i + 1)
            {
                // Periods step as yyyyMM integers, so month 13 is rewritten to January of the next
                // year before any request is made. From 201711 to 201802, the loop requests
                // 201711, 201712, 201801 and 201802.
                int t_month = Convert.ToInt32(i.ToString().Substring(4, 2));//月份
                int t_year = Convert.ToInt32(i.ToString().Substring(0, 4));//年份
                if (t_month >= 13)
                {
                    i = (t_year + 1) * 100 + 1;
                }
                url = Program.IP + "/getvoucher?bookid=" + bookId
                        + "&period=" + i.ToString()
                        + "&etype=" + iType.ToString()
                        + "&ver=" + VersionStr.ToString()
                        + "&username=" + curUsername;

                try
                {
                    stream = wc.OpenRead(url);
                    StrH = new StreamReader(stream);
                    // Unlike the other steps, this body is not unescaped; backslashes are removed
                    // before jsonString.
                    hr = StrH.ReadToEnd();
                }
                catch (Exception err)
                {
                    return "凭证信息url";
                }
                hr = hr.Replace("\\", "");
                hr = hr.Replace("None,", "null,");
                JArray arrBalance;
                try
                {
                    hr = Program.jsonString(hr);
                    arrBalance = (JArray)JsonConvert.DeserializeObject(hr);
                    // Each period's vouchers are saved as they arrive, so a failing period returns
                    // the voucher data code with the earlier periods already in the file.
                    AppendVoucherToXML(AcctName, i, arrBalance);
                }
                catch 
                {
                    return "凭证信息data";
                }
            }

            //初始余额信息
            if (bIsNewAcct)
            {
                // The v4 balance request passes the full InitPeriod as syear.
                url = Program.IP + "/getbalanceinit?syear=" + InitPeriod.ToString()
                        + "&ztid=" + bookId
                        + "&ver=" + VersionStr
                        + "&etype=" + iType.ToString()
                        + "&username=" + curUsername;
                try
                {
                    stream = wc.OpenRead(url);
                    StrH = new StreamReader(stream);
                    hr = Regex.Unescape(StrH.ReadToEnd());
                }
                catch (Exception err)
                {
                    return "余额信息url";
                }
                hr = Program.jsonString(hr);
                try
                {
                    // An empty body falls back to the older writer with obj. On the v4 path obj is
                    // still null, so only an empty balance section is written.
                    if (hr != "")
                    {
                        JArray p4 = (JArray)JsonConvert.DeserializeObject(hr);
                        AppendV4InitBalanceToXML(AcctName, p4, InitPeriod);
                    }
                    else  //老余额
                    {
                        AppendInitBalanceToXML(AcctName, obj, InitPeriod);
                    }
                }
                catch
                {
                    return "余额信息data";
                }
            }
            else  //老版账套
            {
                // Not inside a try, so an exception here propagates to the caller instead of
                // becoming a return code.
                AppendInitBalanceToXML(AcctName, obj, InitPeriod);
            }

            // 导出外币科目余额
            if (CurrNo == "true")
            {
                // Requested only when some account row carried fcur.
                url = Program.IP + "/getbalanceinitusd?syear=" + InitPeriod.ToString()
                        + "&ztid=" + bookId
                        + "&ver=" + VersionStr
                        + "&etype=" + iType.ToString()
                        + "&username=" + curUsername;
                try
                {
                    stream = wc.OpenRead(url);
                    StrH = new StreamReader(stream);
                    hr = Regex.Unescape(StrH.ReadToEnd());
                }
                catch (Exception err)
                {
                    return "外币余额信息url";
                }
                hr = Program.jsonString(hr);
                try
                {
                    if (hr != "")
                    {
                        JArray p4 = (JArray)JsonConvert.DeserializeObject(hr);
                        AppendUSDInitBalanceToXML(AcctName, p4, InitPeriod);
                    }
                }
                catch
                {
                    return "外币余额信息data";
                }
            }

            //导出固定资产信息
            if (bIsNewAcct)
            {
                // Fixed assets are exported only for v4 ledgers. The current period bounds both
                // the request and the months-used count.
                int iAssetsEndPeriod = CurrentPeriod;//当前导出期间

                //导出一个账套的固定资产信息
                url = Program.IP + "/getfixedassets?bookid=" + bookId
                         + "&ver=" + VersionStr
                         + "&etype=" + iType.ToString()
                         + "&iperiod=" + iAssetsEndPeriod.ToString()
                         + "&username=" + curUsername;
                try
                {
                    stream = wc.OpenRead(url);
                    StrH = new StreamReader(stream);
                    hr = Regex.Unescape(StrH.ReadToEnd());
                }
                catch (Exception err)
                {
                    return "固定资产url";
                }
                hr = hr.Replace("\\", " ");
                hr = hr.Replace("None,", "null,");
                // An empty body, or a data value of "[]", writes no asset section. Otherwise
                // data.list holds the assets, and InitPeriod is the start period used to move
                // early entry dates.
                if (hr != "")
                {
                    try
                    {
                        // obj is reused here, because the older balance object is no longer needed
                        // once the balances are written.
                        obj = (JObject)JsonConvert.DeserializeObject(hr);
                        if (obj["data"].ToString() != "[]")
                        {
                            arr = (JArray)obj["data"]["list"];
                            AppendFixedAssetsToXML(AcctName, arr, InitPeriod, iAssetsEndPeriod);
                        }
                    }
                    catch (Exception err1)
                    {
                        return "固定资产data";
                    }
                }

                //导出固定资产类别
                url = Program.IP + "/getfixedassetstype?bookid=" + bookId
                         + "&etype=" + iType.ToString()
                         + "&ver=" + VersionStr
                         + "&username=" + curUsername;
                try
                {
                    stream = wc.OpenRead(url);
                    StrH = new StreamReader(stream);
                    hr = Regex.Unescape(StrH.ReadToEnd());
                }
                catch (Exception err)
                {
                    return "固定资产类别url";
                }
                hr = hr.Replace("\\", " ");
                hr = hr.Replace("None,", "null,");
                JArray TypeArr;
                try
                {
                    // The category section is written after the asset records. A body that is not
                    // a JSON array returns the category data code.
                    TypeArr = (JArray)JsonConvert.DeserializeObject(hr);
                    AppendFixedAssetTypesToXML(AcctName, TypeArr);
                }
                catch
                {
                    return "固定资产类别data";
                }
            }

            // Reached only after every requested step has succeeded.
            return "True";//导出成功
        }
    }
}
