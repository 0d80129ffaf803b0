/*
 * Exports one account book from a remote service into a local XML file, converting each JSON reply
 * into tab-separated nodes. Login stores the user name, lists the books whose state is Doing and
 * sets the export folder, so it must run before ExportOneAcct, which puts that name in every
 * request and in the file path. ExportOneAcct builds a fresh document with the header, then
 * fetches each section in turn; each Append helper reloads the file, adds its nodes and saves it
 * again. The subject pass fills lookup maps that the voucher, balance and asset passes read, so
 * the section order matters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;
using System.Net;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;

namespace ObvaLor
{
    /// <summary>
    /// One instance carries state from Login into ExportOneAcct: the user name, the output folder,
    /// the shared XML document and the lookup maps. The protected fields let a derived class change
    /// the etype code sent with each request and the names shown in messages and written to the
    /// file.
    /// </summary>
    public class CPLPExporter : IAcctExporter
    {
        /// <summary>
        /// 劈里啪
        /// </summary> 
        protected int iType = 26;
        /// <summary>
        /// 软件名称（写入SOFTNAME）与提示信息中的名称，子类可另给
        /// </summary>
        protected string SoftName = "噼里啪会计";
        /// <summary>
        /// MsgName prefixes the wrong-password message in Login, while SoftName is what
        /// CreateExportXMLFile writes as SOFTNAME.
        /// </summary>
        protected string MsgName = "劈里啪";
        /// <summary>
        /// 登录用户名
        /// </summary>
        private string curUsername;
        /// <summary>
        /// 登录密码
        /// </summary>
        private string curPassword;

        /// <summary>
        /// 文件导出路径
        /// </summary>
        private string FilePath;        
        /// <summary>
        /// Shared by every step of one export. CreateExportXMLFile replaces it and saves it, and
        /// each later Append helper reloads it from that file before adding its section. The file
        /// on disk, not this object, carries the data from one step to the next.
        /// </summary>
        private XmlDocument xmldoc = null;
        private XmlElement xmlelem = null;       
        /// <summary>
        /// Maps the two fixed-asset subject names to their subject codes. AppendAccountToXML fills
        /// it and AppendFixedAssetsToXML indexes both keys directly, so a subject list that lacks
        /// either name makes the asset-card step throw and return its data code.
        /// </summary>
        private Dictionary<string, string> dctACCTNAME = null;
        /// <summary>
        /// Maps a subject code to its item class text, holding only subjects whose class is not
        /// empty. Voucher and balance rows look up their subject here to decide whether to resolve
        /// an assist item.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS = null;
        /// <summary>
        /// Maps an assist item id to the tab-joined text "class, code, name, size, unit" built by
        /// GetAssistItems. ExportOneAcct resets it before the fetch, so an empty or failed reply
        /// leaves no entries from an earlier book.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS = null;
        private Dictionary<int, string> dctCURS = null;
        /// <summary>
        /// Returns false and leaves the picture box untouched, so this login offers no verification
        /// image.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            return false;
        }
        //登录劈里啪
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            //记录当前用户名 密码
            this.curUsername = username;
            this.curPassword = password;
            // User name and password are percent-escaped, so characters such as & or spaces cannot
            // break the query string. etype carries iType.
            string Url = Program.IP + "/login?loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&etype=" + iType;
            string buffer = "";
            JArray objarr;
            try
            {
                // The login helper returns the reply body as text. A thrown error, such as a
                // network failure, is shown to the user and reported as LoginZWY, which differs
                // from the LoginFail result for a rejected password.
                buffer = CommonUtils.CommonLogin(Url);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return "LoginZWY";
            }
            // The reply 555 means the credentials were rejected. Any other reply is parsed as the
            // JSON array of books, so a reply that is not JSON throws out of Login itself.
            if (buffer == "555")
            {
                System.Windows.Forms.MessageBox.Show(MsgName + "账号密码不正确");
                return "LoginFail";
            }
            objarr = JArray.Parse(buffer);
            // The list is rebuilt from scratch on each login. BeginUpdate and EndUpdate hold back
            // repainting while the rows are added.
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            for (int i = 0; i < objarr.Count; i++)
            {
                JObject obj = (JObject)objarr[i];
                ListViewItem item = new ListViewItem();
                // Column layout: Text is the book id, then the row number, name, user id and the
                // tab-joined start and current periods. ExportOneAcct splits its extInfo argument
                // on that same tab.
                item.Text = obj["FDBBookId"].ToString();
                string name = obj["FDBName"].ToString().Replace('\n', ' ');
                string perioddata = obj["FDBStartData"].ToString();
                string currentdata = obj["FDBCurrentData"].ToString();
                string status = obj["FDBStartState"].ToString();
                string FDBUserId = obj["FDBUserId"].ToString();
                item.SubItems.Add((i + 1).ToString());
                item.SubItems.Add(name);
                item.SubItems.Add(FDBUserId);
                // Books not in the Doing state are skipped after their sub-items are built, so
                // they never reach the list. The row number still counts them: if book 2 is not
                // Doing, the list shows numbers 1 and 3.
                if (status != "Doing")
                {
                    continue;
                }
                // An empty start period falls back to 199701 and an empty current period to the
                // start period, so both parts of the period cell are always filled.
                if (perioddata == "")
                    perioddata = "199701";
                if (currentdata == "")
                    currentdata = perioddata;
                item.SubItems.Add(perioddata + "\t" + currentdata);
                lvAcct.Items.Add(item);
            }
            lvAcct.EndUpdate();
            //产生文件
            FilePath = MainConfig.FILE_PATH + "\\" + this.curUsername + "\\";
            // The folder path set above ends in a backslash, so each helper adds the book name and
            // .xml straight after it. An empty return means the login succeeded.
            return "";
        }
        //导出一个账套
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            string buffer = "";
            // extInfo holds the start and current periods joined by a tab, and only the first part
            // goes into the book request. An empty extInfo still splits into one empty element, so
            // period[0] always exists.
            string[] period = extInfo.Split('\t');
            string StartM = "";
            string StartY = "";
            string EndM = "";
            string EndY = "";
            //账套信息
            string Url = Program.IP + "/getacct?bookid=" + bookId + "&iperiod=" + period[0] + "&etype=" + iType + "&username=" + Uri.EscapeDataString(this.curUsername);
            // One WebClient serves every request in this method. Each section opens a new stream
            // from it, reads it to the end and runs Regex.Unescape on the text, so escaped
            // sequences become plain characters before JSON parsing.
            WebClient client = new WebClient();
            client.BaseAddress = Url;
            client.Encoding = Encoding.UTF8;
            client.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream objSteam = null;
            StreamReader objSR = null;
            try
            {
                objSteam = client.OpenRead(Url);
                objSR = new StreamReader(objSteam);
                buffer = Regex.Unescape(objSR.ReadToEnd());
            }
            catch (Exception ex)
            {
                // On failure each step returns its own short code. A code ending in url means the
                // request failed and one ending in data means the parsing failed. Sections saved
                // before the failure stay in the file.
                return "账套信息url";
            }
            JArray objarr;
            Int32 beginYear = 0;
            Int32 beginMonth = 0;
            Int32 endMonth = 0;
            Int32 endYear = 0;
            Int32 beginPeriod = 0;
            Int32 endPeriod = 0;
            String BackInfo = string.Empty;
            try
            {
                objarr = JArray.Parse(buffer);
                // Year and month are cut by position, so the date text must begin yyyy-MM; for
                // example, 2021-03-15 gives StartY 2021 and StartM 03. Shorter text throws, and
                // the method returns the book-data code.
                StartM = objarr[0]["AcctStartData"].ToString().Substring(5, 2);
                StartY = objarr[0]["AcctStartData"].ToString().Substring(0, 4);
                EndM = objarr[0]["AcctCurrentData"].ToString().Substring(5, 2);
                EndY = objarr[0]["AcctCurrentData"].ToString().Substring(0, 4);
                // AcctBackInfo is kept unchanged and later sent as the period of the
                // opening-balance request.
                BackInfo = objarr[0]["AcctBackInfo"].ToString();
                //年份

                JObject objAdapter = new JObject();
                // The months stay two-digit strings, so STARTDATE written by CreateExportXMLFile
                // reads, for example, 20210301.
                objAdapter["beginMonth"] = StartM;
                objAdapter["beginYear"] = StartY;
                objAdapter["endMonth"] = EndM;
                objAdapter["endYear"] = EndY;
                // The book name serves as both the file name and the company name in the header.
                // CreateExportXMLFile must run before any Append helper, because each of them
                // loads the file it saves.
                objAdapter["companyname"] = AcctName;
                //创建导出文件
                CreateExportXMLFile(AcctName, objAdapter);
                //核算期间
                beginYear = Convert.ToInt32(StartY);
                // Periods are coded as yyyyMM integers so the voucher loop can step them as
                // numbers; for example, 2021 and 3 give 202103.
                beginMonth = Convert.ToInt32(StartM);
                endYear = Convert.ToInt32(EndY);
                endMonth = Convert.ToInt32(EndM);
                beginPeriod = beginYear * 100 + beginMonth;
                endPeriod = endYear * 100 + endMonth;
            }
            catch (Exception ex)
            {
                return "账套信息data";
            }
            //科目信息
            Url = Program.IP + "/getsubject?bookid=" + bookId + "&etype=" + iType + "&username=" + Uri.EscapeDataString(this.curUsername);
            try
            {
                objSteam = client.OpenRead(Url);
                objSR = new StreamReader(objSteam);
                buffer = Regex.Unescape(objSR.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "科目信息url";
            }
            // Backslashes left after unescaping become spaces. In this section every occurrence of
            // None is deleted, while the later sections change only "None," into null.
            buffer = buffer.Replace("\\", " ");
            buffer = buffer.Replace("None", "");
            Int32 iMaxLevel = 0;
            string AcctLvStr = "";
            try
            {
                objarr = JArray.Parse(buffer);
                // AppendAccountToXML returns the deepest level and the width of each level, which
                // AppendSubjectInfoToXML writes next. It also fills dctKMFZHS and dctACCTNAME,
                // which the voucher, balance and asset steps read.
                AppendAccountToXML(AcctName, objarr, out iMaxLevel, out AcctLvStr);
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);
            }
            catch (Exception ex)
            {
                return "科目信息data";
            }
            

            //币别信息

            Url = Program.IP + "/getcurrency?bookid=" + bookId + "&etype=" + iType + "&username=" + Uri.EscapeDataString(this.curUsername);

            try
            {
                objSteam = client.OpenRead(Url);
                objSR = new StreamReader(objSteam);
                buffer = Regex.Unescape(objSR.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "币别url";
            }
            try
            {
                // An empty currency reply is accepted and writes no currency section.
                if (buffer != "")
                {
                    JArray arrCurs = JArray.Parse(buffer);
                    AppendCurrencyToXML(AcctName, arrCurs);
                }
            }
            catch (Exception ex)
            {
                return "币别data";
            }

            Url = Program.IP + "/getassistitem?bookid=" + bookId + "&etype=" + iType + "&username=" + Uri.EscapeDataString(this.curUsername);
            dctASSISTITEMS = new Dictionary<string, string>();
            try
            {
                objSteam = client.OpenRead(Url);
                objSR = new StreamReader(objSteam);
                buffer = Regex.Unescape(objSR.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "辅助核算信息url";
            }
            buffer = buffer.Replace("\\", " ");
            // Only None followed by a comma is replaced with null here.
            buffer = buffer.Replace("None,", "null,");
            try
            {
                if (buffer.Length > 0)
                {
                    objarr = JArray.Parse(buffer);
                    // The returned map replaces the empty one created above.
                    dctASSISTITEMS = GetAssistItems(objarr);
                }
            }
            catch (Exception ex)
            {
                return "辅助核算信息data";
            }
            // The voucher field list and an empty VOUCHERRECORDS element are written once, before
            // the month loop. AppendVoucherToXML finds that element by path, so it must already
            // exist in the file.
            AppendVoucherHeaderToXML(AcctName);
            // The loop walks yyyyMM integers from the start period to the current one. When the
            // month part reaches 13 it jumps to January of the next year: after 202112, the value
            // 202113 becomes 202201. If the start is later than the current period, the body never
            // runs and no vouchers are fetched.
            for (int i = beginPeriod; i <= endPeriod; i++)
            {
                int y = Convert.ToInt32(i.ToString().Substring(0, 4));
                int m = Convert.ToInt32(i.ToString().Substring(4, 2));
                if (m >= 13)
                {
                    i = (y + 1) * 100 + 1;
                    y = y + 1;
                    m = 1;
                }
                // sPeriod takes the form yyyy-MM, for example 2022-01. The request sends it, and
                // AppendVoucherToXML reads the month from it by position.
                string sPeriod = i.ToString().Substring(0, 4) + "-" + i.ToString().Substring(4, 2);
                Url = Program.IP + "/getvoucher?bookid=" + bookId + "&period=" + sPeriod + "&etype=" + iType + "&username=" + Uri.EscapeDataString(this.curUsername);

                try
                {
                    objSteam = client.OpenRead(Url);
                    objSR = new StreamReader(objSteam);
                    buffer = Regex.Unescape(objSR.ReadToEnd());
                }
                catch (Exception ex)
                {
                    return "凭证信息url";
                }
                buffer = buffer.Replace("\\", " ");
                buffer = buffer.Replace("None,", "null,");
                try
                {
                    // An empty reply means the month has no vouchers. Any other reply is passed
                    // through Program.jsonString before parsing.
                    if (buffer != "")
                    {
                        buffer = Program.jsonString(buffer);
                        objarr = JArray.Parse(buffer);
                        AppendVoucherToXML(AcctName, objarr, sPeriod);
                    }
                }
                catch (Exception ex)
                {
                    return "凭证信息data";
                }
            }
            //余额
            Url = Program.IP + "/getbalanceinit?bookid=" + bookId + "&period=" + BackInfo + "&etype=" + iType + "&username=" + Uri.EscapeDataString(this.curUsername);

            // The opening-balance request sends AcctBackInfo as its period. The rows are then
            // stamped with the start year and month taken from beginPeriod.
            try
            {
                objSteam = client.OpenRead(Url);
                objSR = new StreamReader(objSteam);
                buffer = Regex.Unescape(objSR.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "余额信息url";
            }
            buffer = buffer.Replace("None,", "null,");
            try
            {
                if (buffer != "")
                {
                    objarr = JArray.Parse(buffer);
                    AppendInitBalanceToXML(AcctName, objarr, beginPeriod);
                }

            }
            catch (Exception ex)
            {
                return "余额信息data";
            }
            Url = Program.IP + "/getfixedassetstype?bookid=" + bookId + "&etype=" + iType + "&username=" + Uri.EscapeDataString(this.curUsername);

            try
            {
                objSteam = client.OpenRead(Url);
                objSR = new StreamReader(objSteam);
                buffer = Regex.Unescape(objSR.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "固定资产类别url";
            }
            buffer = buffer.Replace("\\", " ");
            buffer = buffer.Replace("None,", "null,");
            // Unlike the currency, voucher, balance and asset-card replies, the asset-type reply
            // is parsed without an empty check, so an empty body returns the asset-type data code.
            try
            {
                objarr = JArray.Parse(buffer);
                AppendFixedAssetTypesToXML(AcctName, objarr);
            }
            catch (Exception ex)
            {
                return "固定资产类别data";
            }
            // Asset cards are requested for the current period, built from the raw year and month
            // strings, for example 2022-06.
            String period2 = EndY + "-" + EndM;
            //固定资产信息
            Url = Program.IP + "/getfixedassets?bookid=" + bookId + "&etype=" + iType + "&period=" + period2 + "&username=" + Uri.EscapeDataString(this.curUsername);

            try
            {
                objSteam = client.OpenRead(Url);
                objSR = new StreamReader(objSteam);
                buffer = Regex.Unescape(objSR.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "资产卡片信息url";
            }
            buffer = buffer.Replace("\\", " ");
            buffer = buffer.Replace("None,", "null,");
            try
            {
                if (buffer != "")
                {
                    objarr = JArray.Parse(buffer);
                    AppendFixedAssetsToXML(AcctName, objarr);
                }
            }
            catch (Exception ex)
            {
                return "资产卡片信息data";
            }

            // Success is reported as the text True, while Login reports success with an empty
            // string.
            return "True";
        }

        #region 账户信息
        /// <summary>
        /// 添加科目信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        private void AppendAccountToXML(string FileName, JArray oAccounts, out Int32 iMaxLevel, out string AcctLvStr)
        {
            // The file saved by CreateExportXMLFile is loaded into the shared document, replacing
            // its contents. This method adds the field list and ACCTRECORDS and then saves the
            // file again.
            this.xmldoc.Load(this.FilePath + FileName + ".xml");
            XmlNode xmlMainNode = xmldoc.SelectSingleNode("EXPDATA");
            //科目字段

            //科目编码 级次 科目名称 科目类型 科目方向 科目计量单位 科目币别 是否往来科目 是否往来业务科目 是否现金流量科目 是否核算项目
            //科目币别 科目数量，方向
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "ACCTFIELD", Program.ACCTFIELD);
            //科目信息
            XmlElement AcctElement = xmldoc.CreateElement("ACCTRECORDS");
            // Maps each level to the code length of the first subject found at that level. The
            // differences between consecutive levels give the segment widths in AcctLvStr.
            Dictionary<int, int> dctLevelCount = new Dictionary<int, int>();
            // The result is passed to Program.GetKMLBByKMDM for every row to choose the subject
            // category.
            Boolean isNew = Program.CheckIsNewACCT(oAccounts, "SubjectCode");
            //层数
            iMaxLevel = 0;
            AcctLvStr = "";
            dctLevelCount[0] = 0;
            //科目与核算项类别对应
            dctKMFZHS = new Dictionary<string, string>();
            dctACCTNAME = new Dictionary<string, string>();
            dctCURS = new Dictionary<int, string>();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAccount = (JObject)oAccounts[i];
                string SubjectCode = oAccount["SubjectCode"].ToString();
                string SubjectName = oAccount["SubjectName"].ToString();
                string SubjectLevel = oAccount["SubjectLevel"].ToString();
                string SubjectItemClass = oAccount["SubjectItemClass"].ToString();
                string SubjectUnit = oAccount["SubjectUnit"].ToString();
                // Both flags start as False. SubjectQty becomes True when the quantity field is
                // not empty, and SubjectCheck becomes True only for one specific item class.
                string SubjectCheck = "False";
                string SubjectQty = "False";
                string SubjectCurrency = oAccount["SubjectCurrency"].ToString();
                string SubjectDirection = oAccount["SubjectDirection"].ToString();
                string SubjectQuantity = oAccount["SubjectQuantity"].ToString();
                // An item class of [] is an empty list and counts as no class.
                if (SubjectItemClass == "[]")
                {
                    SubjectItemClass = "";
                }
                // Only the class 其他往来 marks the subject as a settlement subject.
                if (SubjectItemClass == "其他往来")
                {
                    SubjectCheck = "True";
                }
                // Any direction other than Debit, including an empty one, is written as C.
                if (SubjectDirection == "Debit")
                {
                    SubjectDirection = "D";
                }
                else
                {
                    SubjectDirection = "C";
                }
                // A currency of False means the subject has no foreign currency and is written as
                // CNY.
                if (SubjectCurrency == "False")
                    SubjectCurrency = "CNY";
                // A level is recorded only when it is deeper than every level seen so far, so
                // parents must come before their children. Codes 1001 (level 1), 100101 (level 2)
                // and 10010101 (level 3) have lengths 4, 6 and 8, which give AcctLvStr 4,2,2 and
                // iMaxLevel 3. If a level-2 subject comes before any level-1 subject, the lookup
                // of dctLevelCount[1] throws and the step returns the subject data code.
                if (Convert.ToInt32(SubjectLevel) > iMaxLevel)
                {
                    iMaxLevel = Convert.ToInt32(SubjectLevel);
                    dctLevelCount[iMaxLevel] = SubjectCode.Trim().Length;
                    if (iMaxLevel == 1)
                        AcctLvStr = dctLevelCount[iMaxLevel].ToString();
                    else
                        AcctLvStr = AcctLvStr + "," + (dctLevelCount[iMaxLevel] - dctLevelCount[iMaxLevel - 1]).ToString();
                }
                // The codes of these two subjects are kept for the asset cards. If several
                // subjects share one of these names, the last one wins.
                if (SubjectName == "固定资产" || SubjectName == "累计折旧")
                {
                    dctACCTNAME[SubjectName] = SubjectCode;
                }
                // Only subjects with a class are recorded, keyed by their untrimmed code.
                if (SubjectItemClass != "")
                    dctKMFZHS[SubjectCode] = SubjectItemClass;
                //数量核算
                if (SubjectQuantity != null && SubjectQuantity != "")
                    SubjectQty = "True";
                //科目编码
                //科目级别
                //科目名称
                //科目类型
                //科目方向
                //科目计量单位 SubjectUnit
                //科目币别 SubjectCurrency
                //科目数量，方向 
                //是否往来科目 辅助核算项包括 客户，供应商，人员，项目
                //是否往来业务科目
                //是否现金流量科目
                //是否核算项目
                //核算项目类别
                //以上字段尽量按照要求写。
                Program.AppendXMLNode(this.xmldoc,AcctElement, "ACCT", SubjectCode.Trim() + "\t" + SubjectLevel + "\t"
                                    + Program.TrimTabKey(SubjectName) + "\t" + Program.GetKMLBByKMDM(SubjectCode, SubjectName, isNew) + "\t" 
                                    + SubjectDirection + "\t" + SubjectUnit + "\t" + SubjectCurrency + "\t" + SubjectQty + "\t"
                                    + SubjectCheck + "\t" + SubjectItemClass + "\t");
            }
            // Each ACCT row has ten tab-ended fields: trimmed code, level, name, category,
            // direction, unit, currency, quantity flag, settlement flag and item class.
            // ACCTRECORDS is attached after all rows are built, and then the file is saved.
            xmlMainNode.AppendChild(AcctElement);
            this.xmldoc.Save(this.FilePath + FileName + ".xml");
        }
        /// <summary>
        /// 其他科目相关信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="iMaxLevel"></param>
        /// <param name="AcctStr"></param>
        private void AppendSubjectInfoToXML(string FileName, Int32 iMaxLevel, String AcctStr)
        {
            // ACCTLEVEL and ACCTACL take the results of AppendAccountToXML, for example 3 and
            // 4,2,2. They come after ACCTRECORDS in the file because the file is reloaded and
            // appended to.
            this.xmldoc.Load(this.FilePath + FileName + ".xml");
            XmlNode xmlMainNode = xmldoc.SelectSingleNode("EXPDATA");
            //科目层级
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "ACCTLEVEL", iMaxLevel.ToString());
            //科目级次
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "ACCTACL", AcctStr);
            this.xmldoc.Save(this.FilePath + FileName + ".xml");
        }
        #endregion
        /// <summary>
        /// 初始化XML文件，做为所有导出Action的公用方法
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oBaseInfo"></param>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            // The shared document is replaced and the file is overwritten on save, so nothing from
            // an earlier book remains. The cash, bank, asset, depreciation and profit subject
            // codes below are fixed values, not read from the book.
            xmldoc = new XmlDocument();
            //创建头
            XmlDeclaration xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            // Create the root element
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);
            XmlNode xmlMainNode = xmldoc.SelectSingleNode("EXPDATA");
            //添加必要属性，以备导入时使用
            //AISNAME
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "AISNAME", FileName);
            //公司名称
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "COMANYNAME", FileName);
            //启用日期
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "STARTDATE", oBaseInfo["beginYear"].ToString()
                                                                      + oBaseInfo["beginMonth"].ToString()
                                                                      + "01");
            // STARTPERIOD and CURRPERIOD pass through Convert.ToInt32, so 03 is written as 3,
            // while STARTDATE keeps the two-digit text.
            Int32 StartYear = Convert.ToInt32(oBaseInfo["beginYear"].ToString());
            Int32 StartPeriod = Convert.ToInt32(oBaseInfo["beginMonth"].ToString());
            //启用期间
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "STARTPERIOD", StartPeriod.ToString());
            //当前年份
            Int32 CurrYear = Convert.ToInt32(oBaseInfo["endYear"].ToString());
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "CURRYEAR", CurrYear.ToString());

            //当前期间
            Int32 CurrPeriod = Convert.ToInt32(oBaseInfo["endMonth"].ToString());

            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "CURRPERIOD", CurrPeriod.ToString());
            //版本
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "VERSIONS", Program.Versions);
            //来源账套
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "SOFTNAME", SoftName);
            //来源账套版本
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "SOFTVER", "1.0");
            
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "ISNEW", "1");
            //记账单位:1、年；2、季；3、月；4、旬；5、周：6、天
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "PERIODBYMONTH", "1");
            //已结账：True 1/未结账：False 0；
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "CLOSED", "1");
            //现金科目
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "CASHACCT", "1001");
            //银行科目
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "BANKACCT", "1002");
            //固定资产科目
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "ASSETACCT", "1601");
            //累计折旧科目
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "DEPRACCT", "1602");
            //期末利润结转科目
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "EARNACCT", "3103");
            //利润分配科目
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "EARNDIVACCT", "3104");
            //数据库类型
            string DBType = "XQY.Normal";
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "DBTYPE", DBType);
            //核算期间
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "PERIODCOUNT", "12");
            // This is the Gregorian leap-year rule: 2000 and 2024 are leap years, 1900 and 2023
            // are not. Only the start year is used, so all twelve PERIODn entries are dated in
            // that year.
            Boolean bleap = StartYear % 400 == 0 || (StartYear % 4 == 0 && StartYear % 100 != 0);
            for (int i = 1; i <= 12; i++)
            {
                if (i == 1 || i == 3 || i == 5 || i == 7 || i == 8 || i == 10 || i == 12)
                {
                    // Each PERIODn holds the month, its first day and its last day; for example,
                    // PERIOD3 is 3,20210301,20210331. Months below 10 get a leading zero in the
                    // dates.
                    Program.AppendXMLNode(this.xmldoc, xmlMainNode, "PERIOD" + i, i + "," + StartYear + (i > 9 ? i.ToString() : "0" + i) + "01" + "," + StartYear + (i > 9 ? i.ToString() : "0" + i) + "31");
                }
                else if (i == 2)
                {
                    if (bleap)
                        Program.AppendXMLNode(this.xmldoc, xmlMainNode, "PERIOD2", "2," + StartYear + "0201" + "," + StartYear + "0229");
                    else
                        Program.AppendXMLNode(this.xmldoc, xmlMainNode, "PERIOD2", "2," + StartYear + "0201" + "," + StartYear + "0228");
                }
                else
                {
                    Program.AppendXMLNode(this.xmldoc, xmlMainNode, "PERIOD" + i, i + "," + StartYear + (i > 9 ? i.ToString() : "0" + i) + "01" + "," + StartYear + (i > 9 ? i.ToString() : "0" + i) + "30");
                }
            }
            xmldoc.Save(this.FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Looks up an assist item by id and splits its stored text on tabs into code, name, size
        /// and unit, skipping part 0, the class. GetAssistItems always stores five parts, so
        /// indexes 1 to 4 exist. When the id is missing it returns false and leaves the ref values
        /// unchanged, and callers then keep their empty strings.
        /// </summary>
        private Boolean GetAssisItemFromID(string sID, ref Dictionary<String, String> dctItems
                    , ref String sItemCode, ref String sItemName, ref String spec, ref String unit)
        {
            string s;
            if (dctItems.TryGetValue(sID, out s))
            {
                s = dctItems[sID];
                string[] sParts = System.Text.RegularExpressions.Regex.Split(s, "\t",
                            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                sItemCode = sParts[1];
                sItemName = sParts[2];
                spec = sParts[3];
                unit = sParts[4];
                return true;
            }
            return false;
        }
        /// <summary>
        /// Joins each item's class, code, name, size and unit with tabs, keyed by ItemId. A later
        /// duplicate id overwrites the earlier entry. A missing field adds nothing to the join, so
        /// each entry still has five tab-separated parts.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dctItems = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject oJ = (JObject)jA[i];
                dctItems[oJ["ItemId"].ToString()] = oJ["ItemClass"] + "\t" + oJ["ItemCode"] + "\t"
                                    + oJ["ItemName"] + "\t" + oJ["ItemSize"] + "\t" + oJ["ItemUnit"];
            }
            return dctItems;
        }
        /// <summary>
        /// 增加凭证头
        /// </summary>
        /// <param name="FileName"></param>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            this.xmldoc.Load(this.FilePath + FileName + ".xml");
            XmlNode xmlMainNode = xmldoc.SelectSingleNode("EXPDATA");
            // The header names 24 columns. Each VOUCHER row follows this order and adds the item
            // size and unit after the last column.
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要"
                        + ",科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人"
                        + ",附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称");
            //凭证信息
            //期间 凭证日期 凭证字 凭证号 摘要 科目代码 货币代码 
            //汇率  原币金额 借方金额 贷方金额  数量  单价 制单人  
            //审核人  过账人 附单据数 是否已过账 是否已审核  
            //分录号 核算项目类别 核算项目编码(根据核算项目类别编码区分所属的科目，目前导出以下核算项目类型： 客户，供应商，人员，科目，自由核算项目)   
            //以上字段尽量按照要求写。
            XmlElement Voucher = xmldoc.CreateElement("VOUCHERRECORDS");
            xmlMainNode.AppendChild(Voucher);
            this.xmldoc.Save(this.FilePath + FileName + ".xml");
        }
        /// <summary>
        /// 添加币种信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ja"></param>
        private void AppendCurrencyToXML(string FileName, JArray ja)
        {
            // Each CUR row holds the currency code, the name, the CurrBasic value as given, and *
            // in the conversion-method column.
            this.xmldoc.Load(this.FilePath + FileName + ".xml");
            XmlNode xmlMainNode = xmldoc.SelectSingleNode("EXPDATA");
            //币种字段

            //货币代码 货币名称 是否本位币
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
            //币种信息
            XmlElement CurAcctElement = xmldoc.CreateElement("CURRECORDS");
            for (int i = 0; i < ja.Count; i++)
            {
                JObject oAccount = (JObject)ja[i];

                Program.AppendXMLNode(this.xmldoc, CurAcctElement, "CUR",
                                    oAccount["CurrCode"].ToString() + "\t" + oAccount["CurrName"].ToString()
                                + "\t" + oAccount["CurrBasic"].ToString() + "\t*\t");
            }
            xmlMainNode.AppendChild(CurAcctElement);
            this.xmldoc.Save(this.FilePath + FileName + ".xml");
        }
        /// <summary>
        /// 添加凭证
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        /// <param name="sCurPeriod"></param>
        private void AppendVoucherToXML(string FileName, JArray oAccounts, string sCurPeriod)
        {
            this.xmldoc.Load(this.FilePath + FileName + ".xml");
            // Selects the VOUCHERRECORDS element written by AppendVoucherHeaderToXML. Each month's
            // call reloads the file, so its rows follow those of earlier months.
            XmlNode xmlMainNode = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                //凭证信息
                //期间 凭证日期 凭证字 凭证号 摘要 科目代码 货币代码 
                //汇率  原币金额 借方金额 贷方金额  数量  单价 制单人  
                //审核人  过账人 附单据数 是否已过账 是否已审核  
                //分录号 核算项目类别 核算项目编码(根据核算项目类别编码区分所属的科目，目前导出以下核算项目类型： 客户，供应商，人员，科目，自由核算项目)   
                //以上字段尽量按照要求写。
                string subjectCode;
                string sItemCode = "";
                string sItemName = "";
                string sItemSize = "";
                string sItemUnit = "";
                JObject oAccount = (JObject)oAccounts[i];
                string sDigest = oAccount["VoucherSummary"].ToString();
                string voucher_word = oAccount["VoucherWord"].ToString();
                string voucher_num = oAccount["VoucherNumber"].ToString();
                string voucher_currency = oAccount["VoucherCurrency"].ToString();
                string voucher_exchange_rate = oAccount["VoucherExchange"].ToString();
                string voucher_subject_id = oAccount["VoucherCode"].ToString().Trim();
                // An amount that is empty or exactly 0.00 becomes 0. Other text goes to
                // Convert.ToDecimal, so 12.50 parses normally, while text that is not a number
                // throws and ends the export with the voucher data code.
                decimal voucher_amount_original = Convert.ToDecimal(((oAccount["VoucherMoneyFor"].ToString() == "" || oAccount["VoucherMoneyFor"].ToString() == "0.00") ? "0" :oAccount["VoucherMoneyFor"]));
                decimal voucher_debit_amount = Convert.ToDecimal(((oAccount["VoucherDeMoney"].ToString() == "" || oAccount["VoucherDeMoney"].ToString() == "0.00") ? "0" :oAccount["VoucherDeMoney"]));
                decimal voucher_credit_amount = Convert.ToDecimal(((oAccount["VoucherCrMoney"].ToString() == "" || oAccount["VoucherCrMoney"].ToString() == "0.00") ? "0" :oAccount["VoucherCrMoney"]));
                decimal voucher_quantity = Convert.ToDecimal(((oAccount["VoucherQuantity"].ToString() == "" || oAccount["VoucherQuantity"].ToString() == "0.00") ? "0" :oAccount["VoucherQuantity"]));
                decimal voucher_Price = Convert.ToDecimal(((oAccount["VoucherPrice"].ToString() == "" || oAccount["VoucherPrice"].ToString() == "0.00") ? "0" :oAccount["VoucherPrice"]));
                string voucher_maker = oAccount["VoucherPrepare"].ToString();
                string voucher_reviewer = oAccount["VoucherAudit"].ToString();
                string voucher_booked_maker = oAccount["VoucherCarry"].ToString();
                string voucher_attachment = oAccount["VoucherAttached"].ToString();
                string voucher_posting_flag = oAccount["VoucherIsCarry"].ToString();
                string sSettlement = oAccount["VoucherClear"].ToString();
                string sSettlementNo = oAccount["VoucherClearNum"].ToString();
                string entry_no = oAccount["VoucherEntryNo"].ToString();
                string sCurrency = oAccount["VoucherBackInfo"].ToString();
                string sItemClass = oAccount["VoucherItemClass"].ToString();
                string VoucherData = oAccount["VoucherData"].ToString();

                // Item details are resolved only for subjects found in dctKMFZHS whose row has a
                // non-empty item class, and that class is the id looked up. subjectCode receives
                // the subject's class text from the map and fills the item-class column. When the
                // subject is not found it stays null, and that column is written empty.
                if (dctKMFZHS.TryGetValue(voucher_subject_id, out subjectCode))
                {
                    //含项目核算
                    if (sItemClass != "")
                        GetAssisItemFromID(sItemClass, ref dctASSISTITEMS
                                , ref sItemCode, ref sItemName, ref sItemSize, ref sItemUnit);
                }
                if (sItemClass != "")
                {
                    //分类查找科目
                    if ((subjectCode != null && sItemCode == "") || (subjectCode != null && sItemName == ""))
                    {
                        // A mapped subject whose item was not found gets the placeholder code 001
                        // and a placeholder name, so the row still carries an item that can be
                        // corrected by hand.
                        sItemCode = "001";
                        sItemName = "空（请修改）";
                    }
                }
                else
                {
                    // Without an item class, the class column is blanked even for mapped subjects.
                    subjectCode = "";
                }
                // The voucher date from the reply is replaced with a month-end date built from
                // sPeriod. February always gets the 28th, so 2021-02 gives 2021-02-28, and 2021-04
                // gives 2021-04-30.
                int iPeriod = Convert.ToInt32(sCurPeriod.Substring(5, 2));
                //补充当前日期
                if (iPeriod == 2)
                {
                    VoucherData = sCurPeriod + "-28";
                }
                else if (iPeriod == 4 || iPeriod == 6 || iPeriod == 9 || iPeriod == 11)
                {
                    VoucherData = sCurPeriod + "-30";
                }
                else
                {
                    VoucherData = sCurPeriod + "-31";
                }
                if (voucher_currency == "")
                {
                    voucher_currency = "CNY";
                }
                // A rate of 0 becomes 1 only for CNY; rows in other currencies keep 0.
                if (voucher_exchange_rate == "0" && voucher_currency == "CNY")
                {
                    voucher_exchange_rate = "1";
                }
                // A missing original amount becomes debit plus credit; for example, debit 100 and
                // credit 0 give 100.
                if (voucher_amount_original == 0)
                {
                    voucher_amount_original = voucher_debit_amount + voucher_credit_amount;
                }
                if (voucher_posting_flag == "")
                {
                    voucher_posting_flag = "False";
                }
                // A missing entry number becomes the row's 1-based position in this month's reply,
                // so the third row gets 3.
                if (entry_no == "")
                {
                    entry_no = (i + 1).ToString();
                }
                // The period column holds only the month number, for example 3 for 2021-03, and
                // both settlement columns are written empty.
                Program.AppendXMLNode(this.xmldoc, xmlMainNode, "VOUCHER", iPeriod.ToString() + "\t" + VoucherData 
                                      + "\t" + voucher_word
                                      + "\t" + voucher_num + "\t" + sDigest
                                      + "\t" + voucher_subject_id + "\t" + voucher_currency + "\t" + voucher_exchange_rate
                                      + "\t" + voucher_amount_original + "\t" + voucher_debit_amount
                                      + "\t" + voucher_credit_amount
                                      + "\t" + voucher_quantity + "\t" + voucher_Price
                                      + "\t" + voucher_maker + "\t" + voucher_reviewer + "\t" + voucher_booked_maker
                                      + "\t" + voucher_attachment + "\t" + voucher_posting_flag + "\t" + ""
                                      + "\t" + "" + "\t" + entry_no + "\t" + subjectCode
                                      + "\t" + sItemCode + "\t" + sItemName + "\t" + sItemSize + "\t" + sItemUnit + "\t");
            }
            this.xmldoc.Save(this.FilePath + FileName + ".xml");
        }
        /// <summary>
        /// 添加期初余额
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        /// <param name="StartPeriod"></param>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            // Writes BALFIELD and BALRECORDS from the opening-balance rows. Every row is stamped
            // with the start year and month split from StartPeriod, so 202103 gives 2021 and 3.
            this.xmldoc.Load(this.FilePath + FileName + ".xml");
            XmlNode xmlMainNode = xmldoc.SelectSingleNode("EXPDATA");
            //余额字段

            //会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量
            //原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量
            //原币期末借方余额,本位币期末借方余额,期末借方数量
            //原币期末贷方余额,本位币期末贷方余额,期末贷方数量
            //原币期初借方余额,本位币期初借方余额,期初借方数量
            //原币期初贷方余额,本位币期初贷方余额,期初贷方数量
            //核算项目类别,核算项目编码,核算项目名称
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量"
                                +",原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量"
                                + ",原币期末借方余额,本位币期末借方余额,期末借方数量"
                                + ",原币期末贷方余额,本位币期末贷方余额,期末贷方数量"
                                + ",原币期初借方余额,本位币期初借方余额,期初借方数量"
                                + ",原币期初贷方余额,本位币期初贷方余额,期初贷方数量"
                                + ",核算项目类别,核算项目编码,核算项目名称");
            int beginYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int beginMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            //余额信息
            XmlElement AcctElement = xmldoc.CreateElement("BALRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAccount = (JObject)oAccounts[i];
                string balance_subject_id = oAccount["BalanceCode"].ToString();
                string balance_currency_id = oAccount["BalanceCurrency"].ToString();
                // An empty amount becomes 0. Other text goes to Convert.ToDecimal, and a bad value
                // throws, so the export returns the balance data code.
                decimal balance_debit_amount_original = ((oAccount["BalanceDeCurrFor"].ToString() == "") ? 0 : Convert.ToDecimal(oAccount["BalanceDeCurrFor"]));
                decimal balance_debit_amount = ((oAccount["BalanceDeCurr"].ToString() == "") ? 0 : Convert.ToDecimal(oAccount["BalanceDeCurr"]));
                decimal balance_debit_quantity = ((oAccount["BalanceDeCurrNum"].ToString() == "") ? 0 : Convert.ToDecimal(oAccount["BalanceDeCurrNum"]));
                decimal balance_credit_amount_original = ((oAccount["BalanceCrCurrFor"].ToString() == "") ? 0 : Convert.ToDecimal(oAccount["BalanceCrCurrFor"]));
                decimal balance_credit_amount = ((oAccount["BalanceCrCurr"].ToString() == "") ? 0 : Convert.ToDecimal(oAccount["BalanceCrCurr"]));
                decimal balance_credit_quantity = ((oAccount["BalanceCrCurrNum"].ToString() == "") ? 0 : Convert.ToDecimal(oAccount["BalanceCrCurrNum"]));
                decimal balance_debit_end_amount_original = ((oAccount["BalanceDeEndFor"].ToString() == "") ? 0 : Convert.ToDecimal(oAccount["BalanceDeEndFor"]));
                decimal balance_debit_end_amount = ((oAccount["BalanceDeEnd"].ToString() == "") ? 0 : Convert.ToDecimal(oAccount["BalanceDeEnd"]));
                decimal balance_debit_end_quantity = ((oAccount["BalanceDeEndNum"].ToString() == "") ? 0 : Convert.ToDecimal(oAccount["BalanceDeEndNum"]));
                decimal balance_credit_end_amount_original = ((oAccount["BalanceCrEndFor"].ToString() == "") ? 0 : Convert.ToDecimal(oAccount["BalanceCrEndFor"]));
                decimal balance_credit_end_amount = ((oAccount["BalanceCrEnd"].ToString() == "") ? 0 : Convert.ToDecimal(oAccount["BalanceCrEnd"]));
                decimal balance_credit_end_quantity = ((oAccount["BalanceCrEndNum"].ToString() == "") ? 0 : Convert.ToDecimal(oAccount["BalanceCrEndNum"]));
                decimal balance_debit_begin_amount_original = ((oAccount["BalanceDeBeginFor"].ToString() == "") ? 0 : Convert.ToDecimal(oAccount["BalanceDeBeginFor"]));
                decimal balance_debit_begin_amount = ((oAccount["BalanceDeBegin"].ToString() == "") ? 0 : Convert.ToDecimal(oAccount["BalanceDeBegin"]));
                decimal balance_debit_begin_quantity = ((oAccount["BalanceDeBeginNum"].ToString() == "") ? 0 : Convert.ToDecimal(oAccount["BalanceDeBeginNum"]));
                decimal balance_credit_begin_amount_original = ((oAccount["BalanceCrBeginFor"].ToString() == "") ? 0: Convert.ToDecimal(oAccount["BalanceCrBeginFor"]));
                decimal balance_credit_begin_amount = ((oAccount["BalanceCrBegin"].ToString() == "") ? 0: Convert.ToDecimal(oAccount["BalanceCrBegin"]));
                decimal balance_credit_begin_quantity = ((oAccount["BalanceCrBeginNum"].ToString() == "") ? 0 : Convert.ToDecimal(oAccount["BalanceCrBeginNum"]));
                string itemClass = oAccount["BalanceItemClass"].ToString();
                string sSubjectCode;
                string assName = "";
                string assCode = "";
                string assSpec = "";
                string assUnit = "";

                // Rows without a subject code produce no output.
                if (balance_subject_id == "" || balance_subject_id == null)
                {
                    
                }
                else
                {
                    // An empty currency becomes RMB here, while vouchers default to CNY.
                    if (balance_currency_id == "")
                        balance_currency_id = "RMB";
                    // Item resolution and the placeholder follow the same rules as in
                    // AppendVoucherToXML.
                    if (dctKMFZHS.TryGetValue(balance_subject_id, out sSubjectCode))
                    {
                        //含项目核算
                        if (itemClass != "")
                            GetAssisItemFromID(itemClass, ref dctASSISTITEMS
                                    , ref assCode, ref assName, ref assSpec, ref assUnit);
                    }
                    if (itemClass != "")
                    {
                        //分类查找科目
                        if ((sSubjectCode != null && assCode == "") || (sSubjectCode != null && assName == ""))
                        {
                            assCode = "001";
                            assName = "空（请修改）";
                        }
                    }
                    else
                    {
                        sSubjectCode = "";
                    }
                    // Each balance row is written twice with the same amounts: first with its
                    // currency, then with * in the currency column. The opening credit amount and
                    // opening credit original amount are negated, so 500 becomes -500, but the
                    // opening credit quantity is not.
                    Program.AppendXMLNode(this.xmldoc, AcctElement, "BAL", beginYear + "\t" + beginMonth + "\t" + balance_subject_id
                                        + "\t" + balance_currency_id
                                        + "\t" + balance_debit_amount_original + "\t" + balance_debit_amount + "\t" + balance_debit_quantity
                                        + "\t" + balance_credit_amount_original + "\t" + balance_credit_amount + "\t" + balance_credit_quantity
                                        + "\t" + balance_debit_end_amount_original + "\t" + balance_debit_end_amount + "\t" + balance_debit_end_quantity
                                        + "\t" + balance_credit_end_amount_original + "\t" + balance_credit_end_amount + "\t" + balance_credit_end_quantity
                                        + "\t" + balance_debit_begin_amount_original + "\t" + balance_debit_begin_amount + "\t" + balance_debit_begin_quantity
                                        + "\t" + balance_credit_begin_amount_original * -1 + "\t" + balance_credit_begin_amount * -1 + "\t" + balance_credit_begin_quantity
                                        + "\t" + sSubjectCode + "\t" + assCode + "\t" + assName + "\t" + assSpec + "\t" + assUnit + "\t");
                    Program.AppendXMLNode(this.xmldoc, AcctElement, "BAL", beginYear + "\t" + beginMonth + "\t" + balance_subject_id
                                    + "\t*"
                                    + "\t" + balance_debit_amount_original + "\t" + balance_debit_amount + "\t" + balance_debit_quantity
                                    + "\t" + balance_credit_amount_original + "\t" + balance_credit_amount + "\t" + balance_credit_quantity
                                    + "\t" + balance_debit_end_amount_original + "\t" + balance_debit_end_amount + "\t" + balance_debit_end_quantity
                                    + "\t" + balance_credit_end_amount_original + "\t" + balance_credit_end_amount + "\t" + balance_credit_end_quantity
                                    + "\t" + balance_debit_begin_amount_original + "\t" + balance_debit_begin_amount + "\t" + balance_debit_begin_quantity
                                    + "\t" + balance_credit_begin_amount_original * -1 + "\t" + balance_credit_begin_amount * -1 + "\t" + balance_credit_begin_quantity
                                    + "\t" + sSubjectCode + "\t" + assCode + "\t" + assName + "\t" + assSpec + "\t" + assUnit + "\t");
                }
            }
            xmlMainNode.AppendChild(AcctElement);
            this.xmldoc.Save(this.FilePath + FileName + ".xml");
        }
        #region 资产信息
        /// <summary>
        /// 添加固定资产类别
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            // Each type row holds the code, the name, a fixed straight-line method and FRatio as
            // given. The field header and the rows share the tag FIXEDASSETSGROUP: the header sits
            // under EXPDATA and the rows under FIXEDASSETSGROUPRECORDS.
            this.xmldoc.Load(this.FilePath + FileName + ".xml");
            XmlNode xmlMainNode = xmldoc.SelectSingleNode("EXPDATA");
            //类别代码 类别名称 主要折旧方法 预计残值率
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");
            //类别信息
            XmlElement ClassElement = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oAccount = (JObject)oAccounts[i];
                //类别编码
                Program.AppendXMLNode(this.xmldoc, ClassElement, "FIXEDASSETSGROUP",
                                    oAccount["FCode"].ToString() + "\t" + oAccount["FName"].ToString()
                                + "\t" + "平均年限法\t" + oAccount["FRatio"] + "\t");
            }
            xmlMainNode.AppendChild(ClassElement);
            this.xmldoc.Save(this.FilePath + FileName + ".xml");
        }
        /// <summary>
        /// 添加固定资产
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="array"></param>
        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            this.xmldoc.Load(this.FilePath + FileName + ".xml");
            XmlNode xmlMainNode = xmldoc.SelectSingleNode("EXPDATA");
            //资产编码 资产名称 资产分类 部门　使用日期         停用日期    折旧类型      平均年限法使用年限数 折旧率   
            //原值 本月折旧 累计折旧  净值  已使用月份  科目编码  科目名称  核算项目编码  核算项目名称
            //余额-原值 余额-累计折旧 余额-净值 余额-已使用月份 余额-科目编码  余额-科目名称 余额-核算项目编码 余额-核算项目名称
            Program.AppendXMLNode(this.xmldoc, xmlMainNode, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement ClassElement = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            Dictionary<string, Dictionary<string,string>> dctCodes = new Dictionary<string,Dictionary<string,string>>();
            foreach (JObject row in array)
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                // A rate above 1 is treated as a percentage, so 5 becomes 0.05, while 0.05 and
                // exactly 1 are kept unchanged.
                double rate = Convert.ToDouble(row["FixedRatio"].ToString());
                if (rate > 1)
                    rate = rate / 100;
                //折旧率
                string fixedRatio = rate.ToString();
                //资产编码
                string fixedNumber = row["FixedNumber"].ToString();
                //资产名称
                string fixedName = Program.TrimTabKey(row["FixedName"].ToString());
                //资产分类，写类型代码就行
                string fixedType = row["FixedType"].ToString();
                //部门
                string FixedDepartment = row["FixedDepartment"].ToString();
                //使用日期
                string FixedBeginData = row["FixedBeginData"].ToString();
                //状态
                string FixedState = row["FixedState"].ToString();
                // Only Normal maps to the normal label; every other state, including an empty one,
                // is written as not normal.
                if (FixedState == "Normal")
                    FixedState = "正常";
                else
                    FixedState = "不正常";
                //使用月限
                double fixedDeadline = int.Parse(row["FixedDeadline"].ToString());
                //科目
                string SubjectF = row["FixedSubjectF"].ToString().Split(' ')[0];
                string SubjectD = row["FixedSubjectD"].ToString().Split(' ')[0];
                string SubjectDF = row["FixedSubjectDF"].ToString().Split(' ')[0];
                // FixedOriginal must convert to decimal and FixedDeadline, read above, must be an
                // integer string. If either fails, the method throws and the export returns the
                // asset-card data code.
                decimal fixedOriginal = Convert.ToDecimal(row["FixedOriginal"]);
                string fixedBeginDepraciation = row["FixedBeginDepraciation"].ToString();
                string fixedPeriods = row["FixedPeriods"].ToString();
                string fixedMonthDepraciation = row["FixedMonthDepraciation"].ToString();
                // SubjectF and SubjectDF both take the fixed-asset subject code and SubjectD the
                // accumulated-depreciation code collected by AppendAccountToXML. If either name
                // was missing from the subject list, the indexer throws.
                SubjectF = dctACCTNAME["固定资产"];
                SubjectD = dctACCTNAME["累计折旧"];
                SubjectDF = dctACCTNAME["固定资产"];
                // An empty type or department becomes a placeholder and empty used periods become
                // 0, so those columns are never blank.
                if (fixedType == "")
                {
                    fixedType = "空";
                }
                if (FixedDepartment == "")
                {
                    FixedDepartment = "空";
                }
                if (fixedPeriods == "")
                {
                    fixedPeriods = "0";
                }
                //资产编码 资产名称 资产分类 部门　使用日期         停用日期    折旧类型      平均年限法使用年限数 折旧率   
                //原值 本月折旧 累计折旧  净值  已使用月份  科目编码  科目名称  核算项目编码  核算项目名称
                Program.AppendXMLNode(this.xmldoc, ClassElement, "FIXEDASSETS",
                                    fixedNumber + "\t" + fixedName + "\t" + fixedType + "\t" + FixedDepartment
                                + "\t" + FixedBeginData + "\t" + "" + "\t" + FixedState + "\t" + "平均年限法"
                                + "\t" + fixedDeadline + "\t" + fixedRatio + "\t" + SubjectF + "\t" + SubjectD
                                + "\t" + SubjectDF + "\t" + fixedOriginal + "\t" + fixedPeriods + "\t" + fixedBeginDepraciation
                                + "\t" + fixedMonthDepraciation + "\t");
            }
            // Each card row carries 17 fields. The stop date is left empty and the method is
            // always straight-line, and the row ends with the original value, used periods,
            // opening accumulated depreciation and monthly depreciation.
            xmlMainNode.AppendChild(ClassElement);
            this.xmldoc.Save(this.FilePath + FileName + ".xml");
        }
        #endregion
    }
}
