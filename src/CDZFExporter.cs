/*
 * Exports one accounting set from a remote web service into a single XML file with an EXPDATA
 * root, where most data rows are tab-separated strings. A caller shows the verification picture,
 * then calls Login, which stores encoded credentials and FilePath and lists the visible
 * enterprises in a ListView. ExportOneAcct then rebuilds the file section by section: header and
 * periods, subjects and code structure, currency, voucher header, vouchers month by month, and
 * opening balances. The file is reloaded and saved around each section. The subject pass fills
 * dctKMFZHS, which the voucher and balance writers read, so the step order matters. Most failing
 * steps return a short tag naming the step instead of throwing, and success returns "True".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Drawing;

using System.Xml;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObvaLor
{
    /// <summary>
    /// Shares one XmlDocument and the login state across all methods, so the fields Login sets are
    /// what ExportOneAcct relies on; two exports running on one instance would overwrite each
    /// other's fields.
    /// </summary>
    class CDZFExporter : IAcctExporter
    {
        /// <summary>
        /// Set by Login; sent as the username query parameter on every later request and used as
        /// the subfolder name in FilePath.
        /// </summary>
        private String curUsername;//登录所用用户名
        /// <summary>
        /// Encoded forms of the credentials, taken from the getrsainfo response in Login and reused
        /// in the login and getacct URLs.
        /// </summary>
        private String enUsername;
        private String enPassword;
        private String curPassword;
        /// <summary>
        /// Sent as the etype parameter on every request made by this class.
        /// </summary>
        private int iType = 6;
        #region 成员变量
        /// <summary>
        /// Set only on Login's success path as the configured folder, then the username, then a
        /// backslash; every writer appends FileName + ".xml" to it.
        /// </summary>
        private String FilePath;
        /// <summary>
        /// Recreated in CreateExportXMLFile; each later writer reloads it from disk, so the saved
        /// file carries the data between steps.
        /// </summary>
        private XmlDocument xmldoc;
        private XmlElement xmlelem;
        /// <summary>
        /// Filled by AppendAccountToXML: the key is a subject code (kmbm), and the value is the
        /// name of the first auxiliary-accounting category flagged for that subject.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS;//科目辅助核算表，从id到code和name
        /// <summary>
        /// Filled by GetAssistItems: the key is an item id, and the value is "class\tcode\tname";
        /// it is read through GetAssisItemFromID.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS;
        #endregion

        /// <summary>
        /// Uses a 3-second timeout and decodes the body into the PictureBox only when the content
        /// type starts with image/; otherwise it returns false and leaves the picture as it was.
        /// Exceptions from GetResponse reach the caller.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            string URL = Program.IP + "/getverifypic?etype=" + iType;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL);
            request.ContentType = "text/xml";
            request.UserAgent = "Mozilla/6.0 (MSIE 6.0; Windows NT 5.1; Natas.Robot)";
            request.Timeout = 3000;
            WebResponse response = request.GetResponse();
            if (response.ContentType.ToLower().StartsWith("image/"))
            {
                using (Stream stream = response.GetResponseStream())
                {
                    pbVerify.Image = Image.FromStream(stream);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 输出当前科目层级与层级编码结构信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="iMaxLevel"></param>
        /// <param name="AcctStr"></param>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            // Runs after AppendAccountToXML, which computes the level count and the
            // comma-separated per-level code lengths written here.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode rootNode = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, rootNode, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, rootNode, "ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// 出口科目信息到XML文件
        /// </summary>
        /// <returns></returns>
        private void AppendAccountToXML(string FileName, JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode rootNode = xmldoc.SelectSingleNode("EXPDATA");
            // Maps each level to the code length of the first subject seen at that level; level 0
            // is seeded with 0 so the level-1 difference equals its full length.
            Dictionary<int, int> dctLENGTH = new Dictionary<int, int>();
            // Column names, in order, for the tab-separated ACCT rows written below.
            Program.AppendXMLNode(xmldoc, rootNode, "ACCTFIELD", "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别,是否数量金额辅助核算,是否往来核算,核算项目类别");
            XmlElement acctRec = xmldoc.CreateElement("ACCTRECORDS");

            string strFZHS = string.Empty;

            // Computed once over every kmbm and passed to GetKMLBByKMDM, which picks each
            // subject's category.
            bool bNewAcct = Program.CheckIsNewACCT(oAccounts, "kmbm");
            iMaxLevel = 0;
            AcctLvStr = "";
            dctLENGTH[0] = 0;//第0级长度
            // Rebuilt on each export so categories from an earlier account set do not carry over.
            dctKMFZHS = new Dictionary<string, string>();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject obj = (JObject)oAccounts[i];
                strFZHS = "";
                // isfzhs is read as ten flag characters that line up with lstfzhs. The first '1'
                // wins, so "0001000000" gives 项目. A string shorter than ten characters makes
                // Substring throw, and ExportOneAcct turns that into its 科目信息data tag.
                String strTemp = obj["isfzhs"].ToString().Trim();
                List<string> lstfzhs = new List<string>() { "客户", "供应商", "职员", "项目", "部门", "存货", "自定义1", "自定义2", "自定义3", "自定义4" };
                for (int j = 0; j < 10; j++)
                {
                    if ("1" == strTemp.Substring(j, 1))
                    {
                        strFZHS = lstfzhs[j];
                        break;
                    }
                }
                // The level string grows only when a deeper level first appears. For example, 1001
                // (level 1), 100101 (level 2) and 10010101 (level 3) give "4,2,2" and iMaxLevel 3.
                // A jump from level 1 straight to level 3 finds no entry for level 2 and throws.
                if (Convert.ToInt32(obj["kmcc"]) > iMaxLevel)
                {
                    iMaxLevel = Convert.ToInt32(obj["kmcc"]);
                    dctLENGTH[iMaxLevel] = obj["kmbm"].ToString().Trim().Length;
                    if (iMaxLevel == 1)
                        AcctLvStr = dctLENGTH[iMaxLevel].ToString();
                    else
                        AcctLvStr = AcctLvStr + "," + (dctLENGTH[iMaxLevel] - dctLENGTH[iMaxLevel - 1]).ToString();
                }

                // Only subjects with a flagged category are added, so a failed lookup later means
                // the subject has no category.
                if (strFZHS != "")
                    dctKMFZHS[obj["kmbm"].ToString()] = strFZHS;
                string jldw = "";
                // A missing jldw makes the indexer return null and ToString throw; the catch turns
                // that into an empty unit.
                try
                {
                    jldw = obj["jldw"].ToString();
                }
                catch (Exception ex)
                {
                    jldw = "";
                }
                // Row fields: code, level, name with tabs removed, category, direction (kmfx "1"
                // gives C, anything else D), unit, RMB, whether sfsz is 是, a fixed False, the
                // category, and a trailing tab.
                Program.AppendXMLNode(xmldoc, acctRec, "ACCT", obj["kmbm"].ToString() + "\t" + obj["kmcc"].ToString() + "\t" +
                    Program.TrimTabKey(obj["kmmc"].ToString()) + "\t" + Program.GetKMLBByKMDM(obj["kmbm"].ToString(), obj["kmmc"].ToString(), bNewAcct) + "\t" +
                    (obj["kmfx"].ToString() == "1" ? "C" : "D") +
                     "\t" + jldw + "\tRMB\t" + (obj["sfsz"].ToString() == "是" ? "True" : "False") + "\tFalse\t" + strFZHS + "\t");
            }
            // The record container is attached only after every subject is added, then the file is
            // saved.
            rootNode.AppendChild(acctRec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// On a hit, splits the stored "class\tcode\tname" value and returns parts 1 and 2 through
        /// the ref arguments. On a miss it returns false and leaves those arguments as they were,
        /// so values the caller already set survive.
        /// </summary>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode, ref string sItemName)
        {
            string sItem="";
            if (dctItems.TryGetValue(sID, out sItem))
            {
                sItem = dctItems[sID];
                string[] sitems = Regex.Split(sItem, "\t", RegexOptions.IgnoreCase);
                sItemCode = sitems[1];
                sItemName = sitems[2];
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Adds one entry per row keyed by id, and a later duplicate id overwrites an earlier one.
        /// A missing ItemClass, code or name becomes an empty segment through ?. and string
        /// concatenation, so the value always splits into three parts.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dctAssistItem = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject obj = (JObject)jA[i];
                dctAssistItem[obj["id"].ToString()] = obj["ItemClass"]?.ToString() + "\t" + obj["code"]?.ToString() + "\t" + obj["name"]?.ToString();
            }

            return dctAssistItem;
        }

        /// <summary>
        /// 连接账套
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno = "", string verifycode="")
        {
            curUsername = username;
            curPassword = password;
            // The first request sends the plain username and password, URL-encoded; its JSON reply
            // supplies the uid_en and pwd_en values used from then on.
            string URL = Program.IP + "/getrsainfo?uid=" + HttpUtility.UrlEncode(username, Encoding.UTF8) + "&password=" + HttpUtility.UrlEncode(password, Encoding.UTF8)+"&etype="+iType;
            WebClient client = new WebClient { BaseAddress = URL, Encoding = Encoding.UTF8 };
            client.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            client.Headers.Add("Connect_Type", "txt/xml");
            Stream stream = client.OpenRead(URL);
            StreamReader reader = new StreamReader(stream);
            // The whole body is unescaped with Regex.Unescape before JSON parsing.
            string st = Regex.Unescape(reader.ReadToEnd());
            JObject json = (JObject)JsonConvert.DeserializeObject(st);

            enUsername = json["uid_en"].ToString();
            enPassword = json["pwd_en"].ToString();

            // The encoded credentials go into the URL as received, while the plain username is
            // URL-encoded.
            URL = Program.IP + "/login?webdisplay=0&loginname=" + enUsername + "&loginpwd=" + enPassword+"&verifycode="+verifycode+"&etype="+iType+"&username="+HttpUtility.UrlEncode(curUsername, Encoding.UTF8);
            string enterpriseInfo = "";
            try
            {
                // A failure here shows the message and returns the LoginZWY tag without touching
                // the list or FilePath.
                enterpriseInfo = CommonUtils.CommonLogin(URL);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }
            json = (JObject)JsonConvert.DeserializeObject(enterpriseInfo);
            JArray oEnterprises = (JArray)json["rows"];

            // Each row holds primaryKey as the item text, a 1-based position, uname and bdate.
            // BeginUpdate/EndUpdate wrap the loop to batch the redraw.
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            for (int i = 0; i < oEnterprises.Count; i++)
            {
                JObject obj = (JObject)oEnterprises[i];
                ListViewItem item = new ListViewItem();
                item.Text = obj["primaryKey"].ToString();
                item.SubItems.Add((i + 1).ToString());
                item.SubItems.Add(obj["uname"].ToString());
                string bdate = "";
                // A missing bdate makes ToString throw on null; the catch leaves the column empty.
                try
                {
                    bdate = obj["bdate"].ToString();
                }
                catch (Exception)
                {
                    bdate = "";
                }
                item.SubItems.Add(bdate);
                lvAcct.Items.Add(item);
            }
            lvAcct.EndUpdate();
            // Reached only after the enterprise list parsed, so ExportOneAcct must follow a
            // successful Login.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            return "";
        }

        /// <summary>
        /// 新建用友格式的XML总分类账文档
        /// </summary>
        /// <param name="FileName">文件名</param>
        /// <param name="oBaseInfo">账套基本信息</param>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            // Starts a fresh document, which replaces any earlier one. FileName, the account set
            // name, fills both AISNAME and COMANYNAME.
            xmldoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null); //这一句只是生成<?xml version="1.0" encoding="UTF-8"?>，对标记进行声明 
            xmldoc.AppendChild(xmldecl);

            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");//生成根标记<EXPDATA></EXPDATA>
            xmldoc.AppendChild(xmlelem);
            XmlNode rootNode = xmldoc.SelectSingleNode("EXPDATA");//获得根节点

            //登录话帐套名称
            Program.AppendXMLNode(xmldoc, rootNode, "AISNAME", FileName);
            //登录话公司名称
            Program.AppendXMLNode(xmldoc, rootNode, "COMANYNAME", FileName);
            //启用日期
            Program.AppendXMLNode(xmldoc, rootNode, "STARTDATE", oBaseInfo["startdate"].ToString());
            // startdate and currentdate must parse with Convert.ToDateTime; ExportOneAcct calls
            // this inside a try, so a bad date returns its 账套信息data tag.
            int iStartY = Convert.ToDateTime(oBaseInfo["startdate"].ToString()).Year;
            int iStartM = Convert.ToDateTime(oBaseInfo["startdate"].ToString()).Month;
            Program.AppendXMLNode(xmldoc, rootNode, "STARTPERIOD", iStartM.ToString());
            int iCurY = Convert.ToDateTime(oBaseInfo["currentdate"].ToString()).Year;
            Program.AppendXMLNode(xmldoc, rootNode, "CURRYEAR", iCurY.ToString());
            int iCurM = Convert.ToDateTime(oBaseInfo["currentdate"].ToString()).Month;
            Program.AppendXMLNode(xmldoc, rootNode, "CURRPERIOD", iCurM.ToString());

            Program.AppendXMLNode(xmldoc, rootNode, "VERSIONS", Program.Versions);

            Program.AppendXMLNode(xmldoc, rootNode, "SOFTNAME", "大账房");

            Program.AppendXMLNode(xmldoc, rootNode, "SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, rootNode, "ISNEW", "1");
            Program.AppendXMLNode(xmldoc, rootNode, "PERIODBYMONTH", "1");
            Program.AppendXMLNode(xmldoc, rootNode, "CLOSED", "1");
            Program.AppendXMLNode(xmldoc, rootNode, "CASHACCT", "1001");
            Program.AppendXMLNode(xmldoc, rootNode, "BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, rootNode, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, rootNode, "DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, rootNode, "EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, rootNode, "EARNDIVACCT", "3104");


            // The database type written is fixed here and does not depend on the response.
            String DBType = "XQY.Normal";

            Program.AppendXMLNode(xmldoc, rootNode, "DBTYPE", DBType);
            Program.AppendXMLNode(xmldoc, rootNode, "PERIODCOUNT", "12");
            // Gregorian rule: 2024 and 2000 are leap years, 1900 is not.
            bool IsLeapYear = iStartY % 400 == 0 || (iStartY % 4 == 0 && iStartY % 100 != 0);
            // Writes twelve periods, all in the start year, each as "n,yyyymm01,yyyymmdd"; for
            // start year 2023, i = 4 gives "4,20230401,20230430".
            for (int i = 1; i <= 12; i++)
            {
                switch (i)
                {
                    case 1:
                    case 3:
                    case 5:
                    case 7:
                    case 8:
                    case 10:
                    case 12:
                        Program.AppendXMLNode(xmldoc, rootNode, "PERIOD" + i.ToString(), i.ToString() + "," +
                        iStartY.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iStartY.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "31");
                        break;
                    case 2:
                        if (IsLeapYear)
                            Program.AppendXMLNode(xmldoc, rootNode, "PERIOD2", "2," + iStartY.ToString() + "0201," + iStartY.ToString() + "0229");
                        else
                            Program.AppendXMLNode(xmldoc, rootNode, "PERIOD2", "2," + iStartY.ToString() + "0201," + iStartY.ToString() + "0228");
                        break;
                    // Only months 4, 6, 9 and 11 reach here, so they get day 30.
                    default:
                        Program.AppendXMLNode(xmldoc, rootNode, "PERIOD" + i.ToString(), i.ToString() + "," +
                        iStartY.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iStartY.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "30");
                        break;
                }
            }
            // First save of the file; every later Append method loads this file from disk.
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes one fixed RMB row; oAccounts is not read, and ExportOneAcct passes null.
        /// </summary>
        private void AppendCurrencyToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode rootNode = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, rootNode, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
            XmlElement acctRec = xmldoc.CreateElement("CURRECORDS");
            Program.AppendXMLNode(xmldoc, acctRec, "CUR", "RMB\t人民币\t1\t*\t");
            rootNode.AppendChild(acctRec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 添加凭证头
        /// </summary>
        /// <param name="FileName"></param>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode rootNode = xmldoc.SelectSingleNode("EXPDATA");
           
            // Lists 24 column names in the order of each VOUCHER row written by
            // AppendVoucherToXML.
            Program.AppendXMLNode(xmldoc, rootNode, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称");
           
            // Creates the empty container that AppendVoucherToXML finds by XPath, so this must run
            // before any month's vouchers are appended.
            XmlElement voucherRecords = xmldoc.CreateElement("VOUCHERRECORDS");
            rootNode.AppendChild(voucherRecords);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// 添加凭证
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        private void AppendVoucherToXML(string FileName, JArray oAccounts)
        {
            // Here oAccounts holds the vouchers for one month. Each voucher has a children array
            // of entries, and every entry becomes one VOUCHER row.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode rootNode = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");    
            for (int i = 0; i < oAccounts.Count; i++)//每个凭证
            {
                JObject obj = (JObject)oAccounts[i];
                JArray details = (JArray)obj["children"];
                for(int j=0;j<details.Count;j++)//每个凭证里面的分录
                {
                    string strFZHSType = "";
                    string sAssistItemCode = "";
                    string sAssisItemName = "";
                    string sAssisItemID = "";
                    JObject item = (JObject)details[j];
                    String date = obj["zdrq"].ToString();
                    // The month is read from characters 5–6 of qj; a value such as "2023-04" gives
                    // period 4.
                    Int32 iPeriod =Convert.ToInt32(obj["qj"].ToString().Substring(5,2));
                    String cur = "RMB";
                    String exrate = "1";
                    // Assist data is looked up only for subjects in dctKMFZHS. With no chid, the
                    // first fzhslist element supplies the code and name; otherwise chid is
                    // resolved through dctASSISTITEMS. A lookup miss keeps whatever the fzhslist
                    // step set. An empty fzhslist array makes index 0 throw.
                    if (dctKMFZHS.TryGetValue(item["kmcode"].ToString(), out strFZHSType))
                    {
                        strFZHSType = dctKMFZHS[item["kmcode"].ToString()];

                        if (item.Property("chid") == null || item.Property("chid").Value.ToString() == "")//优先跳出核算项目
                        {
                            JArray fzhslist = (JArray)item["fzhslist"];
                            if (fzhslist != null)
                            {
                                JObject fzhs = (JObject)fzhslist[0];
                                sAssistItemCode = fzhs["code"].ToString();
                                sAssisItemName = fzhs["name"].ToString();
                            }
                        }
                        else
                            sAssisItemID = item["chid"].ToString();
                        GetAssisItemFromID(sAssisItemID, ref dctASSISTITEMS, ref sAssistItemCode, ref sAssisItemName);
                    }
                    // hj is the sum of the debit and credit amounts of the entry.
                    decimal wbje = 0, hj = 0;
                    if (item.Property("jfmny") != null && item.Property("jfmny").Value.ToString() != "")
                    {
                        hj += Convert.ToDecimal(item["jfmny"].ToString());
                    }
                    if (item.Property("dfmny") != null && item.Property("dfmny").Value.ToString() != "")
                    {
                        hj += Convert.ToDecimal(item["dfmny"].ToString());
                    }
                    if (item.Property("ybdfmny") == null || item.Property("ybdfmny").ToString() == "")
                    {
                        if (item.Property("ybjfmny") == null || item.Property("ybjfmny").ToString() == "")
                            wbje = hj;
                        else
                            wbje = Convert.ToDecimal(item["ybjfmny"].ToString() == "" ? "0" : item["ybjfmny"].ToString());
                    }
                    else if (item.Property("ybjfmny") == null || item.Property("ybjfmny").ToString() == "")
                        wbje = Convert.ToDecimal(item["ybdfmny"].ToString() == "" ? "0" : item["ybdfmny"].ToString());
                    else
                        wbje = Convert.ToDecimal(item["ybjfmny"].ToString() == "" ? "0" : item["ybjfmny"].ToString())
                            + Convert.ToDecimal(item["ybdfmny"].ToString() == "" ? "0" : item["ybdfmny"].ToString());
                    // Quantity (chnum) and unit price (chdj) default to 0 when absent or empty.
                    decimal sl = 0, dj = 0;
                    if (item.Property("chnum") != null && item.Property("chnum").Value.ToString() != "")
                        sl = Convert.ToDecimal(item["chnum"].ToString());
                    if (item.Property("chdj") != null && item.Property("chdj").Value.ToString() != "")
                        dj = Convert.ToDecimal(item["chdj"].ToString());
                    string zy = Program.TrimTabKey(item["zy"].ToString());
                    // For RMB, the original-currency column carries hj.
                    if (cur == "RMB")
                        wbje = hj;
                    // A blank summary after tab removal is written as 空摘要.
                    if (zy.Trim().Length < 1)
                        zy = "空摘要";
                    // Voucher-level fields: attachment count defaults to "0", and reviewer and
                    // poster default to empty.
                    string fdjs = "";
                    if (obj.Property("fdjs") == null || obj.Property("fdjs").ToString() == "")
                        fdjs = "0";
                    else
                        fdjs = obj["fdjs"].ToString();
                    string shr = "";
                    if (obj.Property("shr") == null || obj.Property("shr").ToString() == "")
                        shr = "";
                    else
                        shr = obj["shr"].ToString();
                    string jzr = "";
                    if (obj.Property("jzr") == null || obj.Property("jzr").ToString() == "")
                        jzr = "";
                    else
                        jzr = obj["jzr"].ToString();
                    // The raw debit and credit strings are written as sent, not the parsed
                    // decimals. Missing keys give "0", or empty for the maker.
                    string dfv = item.ContainsKey("dfmny") ? item["dfmny"].ToString() : "0";
                    string jfv = item.ContainsKey("jfmny") ? item["jfmny"].ToString() : "0";
                    string zdrv = item.ContainsKey("zdr") ? item["zdr"].ToString() : "";
                    // TryGetValue sets the out value to null on a miss, so it is reset to empty
                    // before building the row.
                    strFZHSType = strFZHSType != null ? strFZHSType : "";
                    //“期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,
                    //过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称”
                    

                    Program.AppendXMLNode(xmldoc, rootNode, "VOUCHER", iPeriod.ToString() + "\t" + date + "\t记\t" +
                        obj["pzh"].ToString() + "\t" + zy
                        + "\t" + item["kmcode"].ToString() + "\t"
                        + cur + "\t"
                        + exrate + "\t" + wbje.ToString() + "\t" + jfv + "\t" + dfv + "\t" + sl.ToString() + "\t" + dj.ToString() + "\t" + zdrv + "\t"
                        + shr + "\t"
                        + jzr + "\t"
                        + fdjs + "\tFalse\t"
                        + "\t"//结算方式
                        + "\t"//结算号
                        + item["rowno"].ToString() + "\t" //分录号
                        + strFZHSType + "\t" //核算项目类别
                        + sAssistItemCode + "\t" //核算项目编码
                        + sAssisItemName + "\t");
                }//for(int j=0;j<details.Count;j++)//每个凭证里面的分录
            }//for (int i = 0; i < oAccounts.Count; i++)//每个凭证
            // Saved once after all entries of this month's vouchers.
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// 写入余额信息
        /// </summary>
        private void WriteInitBalanceRecord(int iYear, int iPeriod, ref XmlElement acctRec, ref JObject obj)
        {
            string fzhsType = "";
            string code = "";
            string name = "";
            bool kmdir =false;
            
            // kmdir "0" puts the opening balance in the debit opening columns; any other value
            // puts the negated amount in the credit opening columns.
            kmdir = obj["kmdir"].ToString() == "0" ? true : false;
            string kmcode = obj["kmcode"].ToString().Trim();
            string kmname = obj["kmname"].ToString().Trim();
            string wbjz = "RMB";
            // A code such as "1122_C001" splits into subject 1122 and item code C001; the name
            // splits on "_" in the same way.
            string[] A = Regex.Split(kmcode, "_", RegexOptions.IgnoreCase);
            string[] B = Regex.Split(kmname, "_", RegexOptions.IgnoreCase);

            if (A.Length > 1)
            {
                kmcode = A[0];
                code = A[1];
            }
            if (B.Length > 1)
            {
                kmname = B[0];
                name = B[1];
            }
            // The category comes from the subject part of the code only.
            if (dctKMFZHS.TryGetValue(kmcode, out fzhsType))
            {
                fzhsType = dctKMFZHS[kmcode];
            }
            // Without an item code the row is subject-level, so the category and name are cleared
            // even for subjects that have a category.
            if (code == "")
            {
                fzhsType = "";
                name = "";
            }
            // fs (from njf) fills the current-period debit columns and lf (from ndf) the credit
            // columns. fsws (from monthqc) is the opening amount and dfws (from monthqmnum) the
            // opening quantity.
            decimal fs = 0, lf = 0, wbye = 0, fsws = 0, dfws = 0, wbyews = 0;
            try
            {
                if (obj.Property("ndf") == null || obj.Property("ndf").Value.ToString() == "")
                    lf = 0;
                else
                    lf = Convert.ToDecimal(obj["ndf"].ToString());
                if (obj.Property("njf") == null || obj.Property("njf").Value.ToString() == "")
                    fs = 0;
                else
                    fs = Convert.ToDecimal(obj["njf"].ToString());
                wbye = 0;
                wbyews = 0;
                if (obj.Property("monthqc") == null || obj.Property("monthqc").Value.ToString() == "")
                    fsws = 0;
                else
                    fsws = Convert.ToDecimal(obj["monthqc"].ToString());
                if (obj.Property("monthqmnum") == null || obj.Property("monthqmnum").Value.ToString() == "")
                    dfws = 0;
                else
                    dfws = Convert.ToDecimal(obj["monthqmnum"].ToString());


            }
            catch (Exception ex)
            {
                // Rethrows, so a bad number escapes to ExportOneAcct, which returns the 余额信息data
                // tag.
                throw ex;
            }

            // Fields follow BALFIELD: year, period, subject, currency, three debit and three
            // credit current-period columns, six closing zeros, three debit and three credit
            // opening columns, then category, code and name. With monthqc 500 and kmdir "1", the
            // credit opening amounts read -500.
            Program.AppendXMLNode(xmldoc, acctRec, "BAL", iYear.ToString() + "\t"
                + iPeriod.ToString() + "\t"
                + kmcode + "\t" + wbjz + "\t" +
               fs.ToString() + "\t" + fs.ToString() + "\t" + wbyews.ToString() + "\t" +
               lf.ToString() + "\t" + lf.ToString() + "\t" + wbye.ToString() + "\t" +
               "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" +
                (kmdir ? fsws.ToString() : "0") + "\t" + (kmdir ? fsws.ToString() : "0") + "\t" + (kmdir ? dfws.ToString() : "0") + "\t" +
               (!kmdir ? (fsws * -1).ToString() : "0") + "\t" + (!kmdir?(fsws * -1).ToString():"0") + "\t" + (!kmdir?dfws.ToString() : "0") +
               "\t" + fzhsType + "\t" + code + "\t" + name + "\t");
            // A second row, identical except for the currency code "*", is written for every
            // record.
            Program.AppendXMLNode(xmldoc, acctRec, "BAL", iYear.ToString() + "\t"
                + iPeriod.ToString() + "\t"
                + kmcode + "\t" + "*" + "\t" +
               fs.ToString() + "\t" + fs.ToString() + "\t" + wbyews.ToString() + "\t" +
               lf.ToString() + "\t" + lf.ToString() + "\t" + wbye.ToString() + "\t" +
               "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" +
                (kmdir ? fsws.ToString() : "0") + "\t" + (kmdir ? fsws.ToString() : "0") + "\t" + (kmdir ? dfws.ToString() : "0") + "\t" +
               (!kmdir ? (fsws * -1).ToString() : "0") + "\t" + (!kmdir ? (fsws * -1).ToString() : "0") + "\t" + (!kmdir ? dfws.ToString() : "0") +
               "\t" + fzhsType + "\t" + code + "\t" + name + "\t");
        }
        /// <summary>
        /// 添加余额
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            // StartPeriod is a yyyymm integer, so 202301 gives year 2023 and period 1; every
            // balance row is stamped with that period.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode rootNode = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, rootNode, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称");
            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iPeriod = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            XmlElement acctRec = xmldoc.CreateElement("BALRECORDS");
            // Walks at most five nested levels through children arrays, writing each node before
            // its children; isleaf "否" marks a node with children. Only the top level checks that
            // isleaf exists, and deeper levels read it directly.
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject obj = (JObject)oAccounts[i];
                WriteInitBalanceRecord(iYear, iPeriod, ref acctRec, ref obj);
                Boolean hasChild = false;
                if (obj.Property("isleaf") != null && obj.Property("isleaf").ToString() != "")
                    hasChild = obj["isleaf"].ToString() == "否";
               
                if (hasChild)
                {
                    JArray subAccts= (JArray)obj["children"];
                    for (int j = 0; j < subAccts.Count; j++)
                    {
                        JObject subobj = (JObject) subAccts[j];
                        WriteInitBalanceRecord(iYear, iPeriod, ref acctRec, ref subobj);
                        bool hasSubChild = subobj["isleaf"].ToString() == "否";
                        if (hasSubChild)
                        {
                            JArray subsubAccts = (JArray)subobj["children"];
                            for (int k = 0; k < subsubAccts.Count; k++)
                            {
                                JObject subsubobj = (JObject)subsubAccts[k];
                                WriteInitBalanceRecord(iYear, iPeriod, ref acctRec, ref subsubobj);
                                bool hasThreeLevels = subsubobj["isleaf"].ToString() == "否";
                                if (hasThreeLevels)
                                {
                                    JArray fourLevels = (JArray)subsubobj["children"];
                                    
                                    for (int m = 0; m < fourLevels.Count; m++)
                                    {
                                        JObject fourlevelObj = (JObject)fourLevels[m];
                                        WriteInitBalanceRecord(iYear, iPeriod, ref acctRec, ref fourlevelObj);
                                        bool hasFiveLevels = fourlevelObj["isleaf"].ToString() == "否";
                                        if (hasFiveLevels)
                                        {
                                            JArray fiveLevels = (JArray)fourlevelObj["children"];
                                            for (int n = 0; n < fiveLevels.Count; n++)
                                            {
                                                JObject fiveLevelObj = (JObject)fiveLevels[n];
                                                WriteInitBalanceRecord(iYear, iPeriod, ref acctRec, ref fiveLevelObj);
                                            }
                                        }

                                    }
                                }
                            }
                        }
                        
                    }
                }
            }
            // The container is attached after all records, then the file is saved.
            rootNode.AppendChild(acctRec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// 导出账套
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="bookId"></param>
        /// <param name="AcctName"></param>
        /// <returns></returns>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            // Depends on enUsername and enPassword from Login; the same WebClient is reused for
            // every later request.
            string URL = Program.IP + "/getacct?bookid=" + bookId + "&uid=" + enUsername + "&password=" + enPassword+"&etype="+iType+"&username="+curUsername;
            WebClient client = new WebClient();
            client.BaseAddress = URL;
            client.Encoding = Encoding.UTF8;
            client.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream stream;
            StreamReader reader;
            try
            {
                // Every request in this method catches failures and returns a tag naming the step,
                // either url (request) or data (parse).
                stream = client.OpenRead(URL);
                reader = new StreamReader(stream);
            }
            catch (Exception ex)
            {
                return "账套信息url";
            }
            JObject json=new JObject();
            string st=string.Empty;
            int iMaxYear = 0;
            int iMaxPeriod=0;
            int iMinPeriod = 0;
            try
            {
                st = Regex.Unescape(reader.ReadToEnd());
                // Bare None tokens followed by a comma are turned into JSON null before parsing.
                st = st.Replace("None,", "null,");
                json = (JObject)JsonConvert.DeserializeObject(st);
                iMaxYear = Convert.ToDateTime(json["currentdate"].ToString()).Year;
                iMaxPeriod = Convert.ToDateTime(json["currentdate"].ToString()).Month;
                // Periods are compared as yyyymm integers, so a currentdate in March 2024 gives
                // 202403.
                iMaxPeriod = iMaxYear * 100 + iMaxPeriod;
                // Inside the try, so bad dates or a failed save return 账套信息data.
                CreateExportXMLFile(AcctName, json);
            }
            catch (Exception exc)
            {
                return "账套信息data";
            }
            // Parsed again outside the try; this already succeeded inside CreateExportXMLFile.
            int iStartY = Convert.ToDateTime(json["startdate"].ToString()).Year;
            int iStartM = Convert.ToDateTime(json["startdate"].ToString()).Month;

            iMinPeriod = iStartY * 100 + iStartM;
            URL = Program.IP + "/getsubject?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            try
            {
                stream = client.OpenRead(URL);
                reader = new StreamReader(stream);
                st = Regex.Unescape(reader.ReadToEnd());

            }
            catch (Exception ex)
            {
                return "科目信息url";
            }
            // Backslashes left after unescaping are replaced with spaces so they cannot break the
            // JSON.
            st = st.Replace(@"\", " ");
            st = st.Replace("None,", "null,");
            int iMaxLevel = 0;
            string AcctLvStr = "";
            JArray oSubject=new JArray();
            try
            {
                JObject objSubj = (JObject)JsonConvert.DeserializeObject(st);
                oSubject = (JArray)objSubj["rows"];
                // Must come before vouchers and balances, because it builds dctKMFZHS, which both
                // of them read.
                AppendAccountToXML(AcctName, oSubject, ref iMaxLevel, ref AcctLvStr);
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);
            }
            catch (Exception ex)
            {
                return "科目信息data";
            }


            URL = Program.IP + "/getassistitem?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            // Reset on each export; it stays empty when the assist-item body is empty.
            dctASSISTITEMS = new Dictionary<string, string>();
            try
            {
                stream = client.OpenRead(URL);
                reader = new StreamReader(stream);
                st = Regex.Unescape(reader.ReadToEnd());

            }
            catch (Exception ex)
            {
                return "辅助核算信息url";
            }
            st = st.Replace(@"\", " ");
            st = st.Replace("None,", "null,");
            try
            {
               
                // An empty body skips parsing, and a non-empty one must be a top-level JSON array.
                if (st.Length > 0)
                {
                    oSubject = (JArray)JsonConvert.DeserializeObject(st);
                    dctASSISTITEMS = GetAssistItems(oSubject);
                }
                // Currency and voucher header share this try, so their failure also returns
                // 辅助核算信息data.
                AppendCurrencyToXML(AcctName, null);
                AppendVoucherHeaderToXML(AcctName);
                
            }
            catch (Exception ex)
            {
                return "辅助核算信息data";
            }
            // Steps month by month from the start period to the current one. When the increment
            // reaches 13, the value jumps to January of the next year: 202311, 202312, then 202313
            // becomes 202401, then 202402.
            for (int day = iMinPeriod; day <= iMaxPeriod; )
            {
                
                int iYear = Convert.ToInt32(day.ToString().Substring(0, 4));
                int iPeriod = Convert.ToInt32(day.ToString().Substring(4, 2));
                if (iPeriod >= 13)
                {
                    day = (iYear + 1) * 100 + 1;
                    iYear = iYear + 1;
                    iPeriod = 1;
                }
                URL = Program.IP + "/getvoucher?bookid=" + bookId + "&iyear=" + iYear.ToString() + "&imonth=" + iPeriod.ToString() + "&etype=" + iType + "&username=" + curUsername;

                
                try
                {
                    stream = client.OpenRead(URL);
                    reader = new StreamReader(stream);
                    st = Regex.Unescape(reader.ReadToEnd());
                }
                catch (Exception ex)
                {
                    return "凭证url";
                }
                st = st.Replace(@"\", " ");
                st = st.Replace("None,", "null,");
                // Program.jsonString transforms the body once more before parsing.
                st = Program.jsonString(st);
                try
                {
                    json = (JObject)JsonConvert.DeserializeObject(st);
                }
                catch (Exception ex)
                {
                    return "凭证data";
                }
                try
                {
                    // A month without rows, or whose rows fail the cast, is skipped rather than
                    // treated as an error.
                    oSubject = (JArray)json["rows"];
                    if (oSubject == null)
                    {
                        day++;
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    day++;
                    continue;
                }
                try
                {
                    AppendVoucherToXML(AcctName, oSubject);
                }
                catch (Exception ex)
                {
                    return "凭证data";
                }
                day++;
            }
            // The reply is parsed outside any try, so malformed balance JSON throws out of this
            // method.
            URL = Program.IP + "/getbalanceinit?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            try
            {
                stream = client.OpenRead(URL);
                reader = new StreamReader(stream);
                st = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "余额信息url";
            }
            json = (JObject)JsonConvert.DeserializeObject(st);
            // o0 and o1 are used without a null check; o2 to o5 and fzqc are optional. Every part
            // is appended to o0 in order so a single walk writes all of them.
            JArray o0 = (JArray)json["o0"];
            JArray o1 = (JArray)json["o1"];
            JArray o2 = (JArray)json["o2"];
            JArray o3 = (JArray)json["o3"];
            JArray o4 = (JArray)json["o4"];
            JArray o5 = (JArray)json["o5"];
            JArray fzqc = (JArray)json["fzqc"];
            for (int i = 0; i < o1.Count; i++)
            {
                o0.Add(o1[i]);

            }
            if(o2 != null)
            {
                for (int i = 0; i < o2.Count; i++)
                {
                    o0.Add(o2[i]);
                }
            }
            if (o3 != null)
            {
                for (int i = 0; i < o3.Count; i++)
                {
                    o0.Add(o3[i]);
                }
            }
            if (o4 != null)
            {
                for (int i = 0; i < o4.Count; i++)
                {
                    o0.Add(o4[i]);
                }
            }
            if (o5 != null)
            {
                for (int i = 0; i < o5.Count; i++)
                {
                    o0.Add(o5[i]);
                }
            }
            if(fzqc != null)
            {
                for(int i = 0; i < fzqc.Count; i++)
                {
                    o0.Add(fzqc[i]);
                }
            }
            try
            {
                // The start period, not the current one, is the period stamped on every balance
                // row.
                AppendInitBalanceToXML(AcctName, o0, iMinPeriod);

            }
            catch (Exception ex)
            {
                return "余额信息data";
            }
            // Success is the string "True"; every other return value is a step tag.
            return "True";
        }
    }
}
