/*
 * Exports one accounting book from a web service into an XML file whose records hold tab-separated
 * fields. Login loads the list of books into a ListView and sets the output folder for the user.
 * ExportOneAcct then calls the service in a fixed order: book info, subjects, auxiliary items,
 * vouchers per period, opening balances and fixed assets. It passes each JSON reply to a private
 * Append method. Every Append method reloads the same file into the shared xmldoc, adds its
 * section under EXPDATA and saves it, so the file on disk carries state from one step to the next.
 * The subject and auxiliary steps fill dctKMFZHS and dctASSISTITEMS, which the voucher and balance
 * steps read later.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections.Generic;

namespace ObvaLor
{
    public class CKHExporter : IAcctExporter
    {
        /// <summary>
        /// Sent as the etype query parameter on every request this class builds.
        /// </summary>
        int iType = 23;
        /// <summary>
        /// Kept from Login and used both in every export URL and in FilePath.
        /// </summary>
        private string curUsername;
        private string curPassword;
        /// <summary>
        /// Output folder with a trailing backslash, set by Login; every Append method builds its
        /// path as FilePath + FileName + ".xml", so Login must succeed before an export.
        /// </summary>
        private string FilePath;
        //保存生成的XML文件
        private XmlDocument xmldoc = null;
        /// <summary>
        /// Document reused by every step: CreateExportXMLFile builds it new, and each later Append
        /// method overwrites it by loading the saved file again.
        /// </summary>
        private XmlElement xmlelem = null;
        //自定义科目名称
        private Dictionary<string, string> dctACCTNAME;
        //科目辅助核算对应
        private Dictionary<string, string> dctKMFZHS;
        //辅助核算对应
        private Dictionary<string, string> dctASSISTITEMS;
        /// <summary>
        /// Any call throws NotSupportedException, so callers must not ask this exporter for a
        /// verification picture.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Returns "" on success, "LoginZWY" when the request throws (after showing the exception
        /// message) and "LoginFail" when the service answers with the literal "555". On success the
        /// reply is parsed as a JSON array of books and written into lvAcct.
        /// </summary>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            curUsername = username;
            curPassword = password;
            // Username and password are URL-escaped, so characters such as '&' or '=' in them
            // cannot break the query string.
            string url = Program.IP + "/login?loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&etype=" + iType;
            string strWeb = "";
            JArray JA;
            try
            {
                strWeb = CommonUtils.CommonLogin(url);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }
            if(strWeb=="555")
            {
                MessageBox.Show("快合账号密码不正确");
                return "LoginFail";
            }
            // Any reply other than "555" is taken as a JSON array; a reply that is not valid JSON
            // throws here, outside the try block.
            JA = JArray.Parse(strWeb);
            // Existing rows are cleared before the update batch, so a second login replaces the
            // list instead of adding to it.
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            for (int i = 0; i < JA.Count; i++)
            {
                JObject JO = (JObject)JA[i];
                ListViewItem NewItem = new ListViewItem();
                // The book id goes into the item text; the subitems that follow hold, in order, a
                // 1-based row number, the cleaned name, the user id, and the start and current
                // data joined by a tab.
                NewItem.Text = JO["FDBBookId"].ToString();
                string FDBName = JO["FDBName"].ToString();
                //备份文件命名带有.后缀，需要换成空格
                FDBName = FDBName.Replace('.', ' ');
                // Question marks and tabs become spaces as well, so the name can be used for the
                // file name and cannot split a tab-delimited field.
                FDBName = FDBName.Replace('?', ' ');
                FDBName = FDBName.Replace('\t', ' ');
                NewItem.SubItems.Add((i + 1).ToString());
                NewItem.SubItems.Add(FDBName);
                string FDBUserId = JO["FDBUserId"].ToString();
                NewItem.SubItems.Add(FDBUserId);
                NewItem.SubItems.Add(JO["FDBStartData"].ToString() + "\t" + JO["FDBCurrentData"].ToString());
                lvAcct.Items.Add(NewItem);
            }
            lvAcct.EndUpdate();
            // FilePath is set only after the list has loaded, so a failed login leaves the
            // previous value in place.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            return "";
        }

        //向XML文件中添加科目信息
        private void AppendAccountToXML(string FileName, JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            // Loads the file written by CreateExportXMLFile; it must already exist under FilePath.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            // Maps each subject level to the length of the first code seen at that level; entry 0
            // is a base value of zero length.
            Dictionary<int, int> AcctLevelDic = new Dictionary<int, int>();
            Program.AppendXMLNode(xmldoc, root, "ACCTFIELD", "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别,是否数量金额辅助核算,是否往来核算,核算项目类别");
            XmlElement NewAcctNode = xmldoc.CreateElement("ACCTRECORDS");
            bool bIsNewACCT = Program.CheckIsNewACCT(oAccounts, "code");
            // Both ref outputs are reset here, so values the caller passes in are ignored.
            iMaxLevel = 0;
            AcctLvStr = "";
            AcctLevelDic[0] = 0;
            // The subject-to-category map is rebuilt for every export, so a category from an
            // earlier book is not carried over to this one.
            dctKMFZHS=new Dictionary<string,string>();
            dctACCTNAME = new Dictionary<string, string>();
            for (int i = 0; i < oAccounts.Count; i++)
            {

                JObject JO = (JObject)oAccounts[i];
                string strAsstActItem = "";
                string strUnit = "";
                string IsNum = "False";
                string IsST = "False";
                string strCurrency = "RMB";
                // Only the first entry of auxTypes sets the category; a type other than the six
                // below leaves strAsstActItem empty, and the subject is then left out of
                // dctKMFZHS.
                if (JO["auxTypes"].ToString() != null && JO["auxTypes"].ToString() != "")
                {
                    string sType = JO["auxTypes"][0].ToString();
                    if (sType == "staff")
                        strAsstActItem = "员工";
                    if (sType == "customer")
                        strAsstActItem = "客户";
                    if (sType == "supplier")
                        strAsstActItem = "供应商";
                    if (sType == "project")
                        strAsstActItem = "项目";
                    if (sType == "department")
                        strAsstActItem = "部门";
                    if (sType == "inventory")
                        strAsstActItem = "存货";
                }
                // The level-length list is built from the first subject seen at each new deepest
                // level. Example: code 1001 at level 1 gives "4", 100101 at level 2 gives "4,2"
                // and 10010101 at level 3 gives "4,2,2". The step reads the length of the level
                // above, so levels must first appear in rising order; a jump from 1 to 3 finds no
                // entry for level 2.
                if (Convert.ToInt32(JO["level"]) > iMaxLevel)
                {
                    iMaxLevel = Convert.ToInt32(JO["level"]);
                    AcctLevelDic[iMaxLevel] = JO["code"].ToString().Trim().Length;
                    if (iMaxLevel == 1)
                        AcctLvStr = AcctLevelDic[iMaxLevel].ToString();
                    else
                        AcctLvStr = AcctLvStr + "," + (AcctLevelDic[iMaxLevel] - AcctLevelDic[iMaxLevel - 1]).ToString();
                }
                if (strAsstActItem != "")
                {
                    // The key is the untrimmed code, while vouchers look it up with a trimmed
                    // subjectCode, so both must be stored without padding to match.
                    dctKMFZHS[JO["code"].ToString()] = strAsstActItem;
                }
                // Having a unit is what marks a subject as quantity-tracked: IsNum becomes "True"
                // only when unit is present and non-empty.
                if (JO["unit"] != null && JO["unit"].ToString() != "")
                {
                    strUnit = JO["unit"].ToString();
                    IsNum = "True";
                }
                // One ACCT record per subject, its fields in ACCTFIELD order; dir "1" becomes "D"
                // (debit) and any other value becomes "C", and the currency is always RMB.
                Program.AppendXMLNode(xmldoc, NewAcctNode, "ACCT", JO["code"].ToString().Trim() + "\t" + JO["level"].ToString() + "\t" +
                    Program.TrimTabKey(JO["text"].ToString()) + "\t" + Program.GetKMLBByKMDM(JO["code"].ToString(),JO["text"].ToString(), bIsNewACCT) + "\t" + (JO["dir"].ToString() == "1"?"D":"C") + "\t" +
                    strUnit + "\t" + strCurrency + "\t" + IsNum + "\t" + IsST + "\t" + strAsstActItem + "\t");

            }
            // The ACCTRECORDS container is attached only after all records have been added, so it
            // comes after the ACCTFIELD header in the file.
            root.AppendChild(NewAcctNode);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Writes the deepest subject level and the per-level code lengths produced by
        /// AppendAccountToXML, so it must run after that method.
        /// </summary>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, root, "ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        //创建生成的XML文件
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            // Starts a new document in memory and overwrites any file of the same name when it
            // saves, so this must be the first step of each export.
            xmldoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            // EXPDATA is the root that every later step selects before adding its section.
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            //添加AIS名称
            Program.AppendXMLNode(xmldoc, root, "AISNAME", FileName);
            //添加公司名称
            Program.AppendXMLNode(xmldoc, root, "COMANYNAME", FileName);
            //添加会计日期
            Program.AppendXMLNode(xmldoc, root, "STARTDATE", oBaseInfo["beginYear"].ToString() + oBaseInfo["beginMonth"] + "01");
            //添加开始会计年度
            int iSYear = Convert.ToInt32(oBaseInfo["beginYear"].ToString());
            //添加开始会计期间
            int iSMonth = Convert.ToInt32(oBaseInfo["beginMonth"].ToString());
            Program.AppendXMLNode(xmldoc, root, "STARTPERIOD", iSMonth.ToString());
            //添加当前会计年度
            int iEYear = Convert.ToInt32(oBaseInfo["endYear"].ToString());
            Program.AppendXMLNode(xmldoc, root, "CURRYEAR", iEYear.ToString());
            //添加当前会计期间
            int iEMonth = Convert.ToInt32(oBaseInfo["endMonth"].ToString());
            Program.AppendXMLNode(xmldoc, root, "CURRPERIOD", iEMonth.ToString());
            //添加版本
            Program.AppendXMLNode(xmldoc, root, "VERSIONS", Program.Versions);
            //添加软件名称
            Program.AppendXMLNode(xmldoc, root, "SOFTNAME", "快合财务");
            //添加软件版本
            Program.AppendXMLNode(xmldoc, root, "SOFTVER", "1.0");
            //是否创建
            Program.AppendXMLNode(xmldoc, root, "ISNEW", "1");
            //账套会计区间是否按自然月
            Program.AppendXMLNode(xmldoc, root, "PERIODBYMONTH", "1");
            //账套是否关闭
            Program.AppendXMLNode(xmldoc, root, "CLOSED", "1");
            //现金科目
            Program.AppendXMLNode(xmldoc, root, "CASHACCT", "1001");
            //银行科目
            Program.AppendXMLNode(xmldoc, root, "BANKACCT", "1002");
            //固定资产科目
            Program.AppendXMLNode(xmldoc, root, "ASSETACCT", "1601");
            //累计折旧科目
            Program.AppendXMLNode(xmldoc, root, "DEPRACCT", "1602");
            //本年利润
            Program.AppendXMLNode(xmldoc, root, "EARNACCT", "3103");
            //利润分配
            Program.AppendXMLNode(xmldoc, root, "EARNDIVACCT", "3104");
            //账套类型
            string dbType = "XQY.Normal";
            Program.AppendXMLNode(xmldoc, root, "DBTYPE", dbType);
            //账套周期数
            Program.AppendXMLNode(xmldoc, root, "PERIODCOUNT", "12");
            // Gregorian leap-year rule, applied to the start year only: a year divisible by 400,
            // or by 4 but not by 100, gives 29 days for February.
            int iDays = iSYear % 400 == 0 || (iSYear % 4 == 0 && iSYear % 100 != 0) ? 29 : 28;
            //添加会计区间
            for (int i = 1; i <= 12; i++)
            {
                if (i == 1 || i == 3 || i == 5 || i == 7 || i == 8 || i == 10 || i == 12)
                {
                    // Months with 31 days. For year Y, month 1 gives "1,Y0101,Y0131", and month 10
                    // needs no zero padding, so it gives "10,Y1001,Y1031".
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(), i.ToString() + "," + iSYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iSYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "31");
                }
                else if (i == 2)
                {
                    if (iDays == 29)
                        Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + iSYear.ToString() + "0201," + iSYear.ToString() + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + iSYear.ToString() + "0201," + iSYear.ToString() + "0228");
                }
                else
                {
                    // The remaining months (4, 6, 9 and 11) end on day 30; for example month 4
                    // gives "4,Y0401,Y0430".
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(), i.ToString() + "," + iSYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iSYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "30");
                }
            }
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //通过ID key 获得辅助核算字典数据
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode,
            ref string sItemName, ref string spec, ref string unit)
        {
            // Splits the stored value "code\tname\tspec\tunit" into the four ref outputs and
            // returns true. When the id is unknown it returns false and leaves all four outputs as
            // they were.
            string strTemp;
            if (dctItems.TryGetValue(sID, out strTemp))
            {
                strTemp = dctItems[sID];
                // The value always has four tab-separated parts when built by GetAssistItems; a
                // missing JSON field adds an empty part, because concatenating a null string
                // yields nothing.
                string[] SpliteStr = Regex.Split(strTemp, "\t", RegexOptions.IgnoreCase);
                sItemCode = SpliteStr[0];
                sItemName = SpliteStr[1];
                spec = SpliteStr[2];
                unit = SpliteStr[3];
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Builds a lookup from item id to "showCode\tname\tspecification\tunit"; when two items
        /// share an id, the later one wins.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dctItems = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count;i++)
            {
                JObject jo = (JObject)jA[i];
                dctItems[jo["id"].ToString()] = (jo["showCode"] == null ? null : jo["showCode"].ToString())
                    +"\t" + (jo["name"] == null ? null : jo["name"].ToString())
                    + "\t" + (jo["specification"] == null ? null : jo["specification"].ToString())
                    + "\t" + (jo["unit"]==null?null: jo["unit"].ToString());
            }
            return dctItems;
        }

        /// <summary>
        /// Adds the VOUCHERFIELD header and an empty VOUCHERRECORDS container. AppendVoucherToXML
        /// finds that container by XPath, so this must run before any voucher is appended.
        /// </summary>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称");
            XmlElement NewCurrencyNode = xmldoc.CreateElement("VOUCHERRECORDS");
            root.AppendChild(NewCurrencyNode);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Writes two fixed currencies: RMB, flagged "1" as the base currency, and USD, flagged
        /// "0".
        /// </summary>
        private void AppendCurrencyToXML(string FileName, JArray ja)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
            XmlElement NewCurrencyNode = xmldoc.CreateElement("CURRECORDS");
            Program.AppendXMLNode(xmldoc, NewCurrencyNode, "CUR",
                "RMB" + "\t" + "人民币" + "\t" + "1" + "\t" + "*" + "\t" + "");
            Program.AppendXMLNode(xmldoc, NewCurrencyNode, "CUR",
                "USD" + "\t" + "美元" + "\t" + "0" + "\t" + "*" + "\t" + "");
            root.AppendChild(NewCurrencyNode);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 向XML文件中添加凭证信息
        /// </summary>
        /// <param name="FileName">文件名称</param>
        /// <param name="oAccounts">凭证</param>
        private void AppendVoucherToXML(string FileName, JArray oAccounts)
        {
            // Records go into the existing VOUCHERRECORDS container, so calls for later periods
            // add to what earlier periods wrote.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");	
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject JO = (JObject)oAccounts[i];
                JArray JAitems = (JArray)JO["rows"];
                // Each row of a voucher becomes one VOUCHER record, and its 1-based entry number
                // is j + 1.
                for (int j = 0; j < JAitems.Count; j++)
                {
                    //辅助核算大类编码（科目分类)
                    string KMFZFLBM="";
                    //辅助核算大类名称，暂时无法用到，直接用编码
                    string KMFZFLMC = "";
                    string strMemo = "";
                    string spec = "";
                    string unit = "";
                    JObject JO1 = (JObject)JAitems[j];
                    string sCode = JO1["subjectCode"].ToString().Trim();
                    // A blank amount counts as zero.
                    decimal decDebit = Convert.ToDecimal(JO1["debitAmount"].ToString() == "" ? "0" : JO1["debitAmount"]);
                    decimal decCredit = Convert.ToDecimal(JO1["creditAmount"].ToString() == "" ? "0" : JO1["creditAmount"]);
                    // The original-currency amount is debit plus credit; for example, debit 100
                    // with a blank credit gives 100.
                    decimal decRate = decCredit + decDebit;
                    // The auxiliary category is looked up by subject code. On a miss, TryGetValue
                    // sets KMFZFLBM to null, which adds nothing when concatenated, so the category
                    // fields stay empty.
                    if (dctKMFZHS.TryGetValue(sCode, out  KMFZFLBM))
                    {
                        string sAssistID = JO1["auxId"].ToString().Trim();
                        // Fills the item code into KMFZFLMC and the item name into strMemo; an
                        // auxId not found in dctASSISTITEMS leaves them empty.
                        GetAssisItemFromID(sAssistID, ref dctASSISTITEMS, ref KMFZFLMC, ref strMemo, ref spec, ref unit);
                    }
                    //日期时间为几月
                    DateTime initTime=Convert.ToDateTime(JO["voucherDate"]);
                    string  g = string.Format("{0:yyyy-MM-dd}", initTime) ;
                    int dateM = initTime.Month;
                    string currency = "RMB";
                    if (JO1["currency"].ToString() != "")
                    {
                        currency = JO1["currency"].ToString();
                    }
                    // The rate is "1" for RMB; for other currencies changerate is used, and "0" is
                    // replaced with "1".
                    string crate = "1";
                    if (currency != "RMB")
                    {
                        crate = JO1["changerate"].ToString();
                    }
                    if (crate == "0")
                    {
                        crate = "1";
                    }
                    decimal decQuantity = 0;
                    decimal decPrice = 0;
                    // Quantity is debitNum plus creditNum, and is computed only when debitNum is
                    // present and non-empty.
                    if (JO1.Property("debitNum") != null && JO1.Property("debitNum").ToString() != "" && JO1["debitNum"].ToString()!="")
                        decQuantity = Convert.ToDecimal(JO1["debitNum"])+Convert.ToDecimal(JO1["creditNum"]);
                    if (JO1.Property("price") != null && JO1.Property("price").ToString() != "" && JO1["price"].ToString()!="")
                        decPrice = Convert.ToDecimal(JO1["price"]);
                    string sSummary = Program.TrimTabKey(JO1["summary"].ToString());
                    // For a non-RMB row, a non-empty cashtype replaces the currency code, after
                    // the rate was already chosen from changerate.
                    if (currency.ToString() != "RMB")
                        if (JO1.Property("cashtype") != null && JO1.Property("cashtype").ToString() != "" && JO1["cashtype"].ToString()!="")
                        {
                            currency = JO1["cashtype"].ToString();
                        }
                    // A blank or whitespace-only summary is written as "空" so the summary field is
                    // never empty.
                    if (sSummary.Trim().Length < 1)
                        sSummary = "空";

                    string sSmallBill = "";
                    if (JO.Property("attachNum") != null && JO.Property("attachNum").ToString() != "" && JO["attachNum"].ToString()!="")
                        sSmallBill = JO["attachNum"].ToString();
                    string sCreator = "";
                    string sAuditor = "";
                    string sPoster = "";
                    if (JO.Property("creatorName") != null && JO.Property("creatorName").ToString() != "" && JO["creatorName"].ToString()!="")
                        sCreator = JO["creatorName"].ToString();
                    if (JO.Property("auditorName") != null && JO.Property("auditorName").ToString() != "" && JO["auditorName"].ToString()!="")
                        sAuditor = JO["auditorName"].ToString();
                   
                    string sSerial = JO["no"].ToString();
                    // Fields follow VOUCHERFIELD order: the settlement method and number are left
                    // empty and the posted flag is always "False". After the item name come extra
                    // spec and unit fields that the header does not list.
                    Program.AppendXMLNode(xmldoc, root, "VOUCHER", dateM.ToString() + "\t" + g + "\t" + "记" + "\t" + sSerial + "\t" + sSummary + "\t" + sCode
                        + "\t" + currency + "\t" + crate + "\t" + decRate.ToString() + "\t" + decDebit.ToString() + "\t" + decCredit.ToString()
                        + "\t" + decQuantity.ToString() + "\t" + decPrice.ToString()
                        + "\t" + sCreator + "\t" + sAuditor + "\t" + sPoster + "\t" + sSmallBill + "\t" + "False" + "\t"
                        + "\t" + "\t" + (j + 1).ToString() + "\t" + KMFZFLBM + "\t" + KMFZFLMC + "\t" + strMemo + "\t" + spec + "\t" + unit + "\t");
                }
                
            }
            xmldoc.Save(FilePath + FileName + ".xml");
        }


        /// <summary>
        /// StartPeriod is a yyyyMM number such as Y*100+3; its first four digits give the year and
        /// the next two give the month for every BAL record.
        /// </summary>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称");
            int StartYearNo = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int StartMonthNo = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            XmlElement InitBalanceNode = xmldoc.CreateElement("BALRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject JO = (JObject)oAccounts[i];
                //期初（原币借方=期初借方）
                decimal decOriginBeginDebitBalance = JO["beginBalance"].ToString() == "" ? 0 : Convert.ToDecimal(JO["beginBalance"]);
                //期初（本匝借方=期初借方）
                decimal decBeginDebitBalance1 = JO["beginBalance"].ToString() == "" ? 0 : Convert.ToDecimal(JO["beginBalance"]);
                //本期借方发生额
                decimal decOriginDebitTotal = JO["debitBalance"].ToString() == "" ? 0 : Convert.ToDecimal(JO["debitBalance"]);
                //本期贷方发生额
                decimal decOriginCreditTotal = JO["creditBalance"].ToString() == "" ? 0 : Convert.ToDecimal(JO["creditBalance"]);
                decimal decInitStockTotal;
                decInitStockTotal = 0;

                // dir "1" marks a debit-side subject. Its beginBalance goes into the opening debit
                // columns and the credit columns get 0. Any other dir writes the negated value
                // into the opening credit columns: beginBalance 500 becomes -500, and -500 becomes
                // 500.
                string sDir = JO["dir"].ToString();
                bool bIsRightSubject = true;
                if (sDir != "1")
                {
                    bIsRightSubject = false;
                }
                string sCurrency = "RMB";
                string sCode = JO["code"].ToString();
                // Only the part of the code before the first '.' is kept (for example "1122.01"
                // gives "1122"); a row whose code is empty there is skipped.
                string[] ss3 = sCode.Split('.');
                sCode = ss3[0];
                if (sCode == "" || sCode == null)
                {
                    continue;
                }
                string sAssistsID = "";
                string strClass = "", strMemo = "";
                string sLB = "", spec="",unit="";
                // The auxiliary item is looked up only for subjects that have a category. The item
                // code lands in strMemo and the name in strClass, matching the encoding-then-name
                // order of the BALFIELD columns.
                if (dctKMFZHS.TryGetValue(sCode, out sLB))
                {
                    sAssistsID = JO["id"].ToString();
                    if (sAssistsID != "")
                    {
                        GetAssisItemFromID(sAssistsID, ref dctASSISTITEMS, ref strMemo, ref strClass, ref spec,ref unit);
                    }
                }
                // When no item was found, the category is cleared too, so a category is written
                // only together with an item code or name.
                if (strMemo == "" && strClass == "")
                    sLB = "";
                if (sCurrency == "RMB")
                {
                    // Two BAL records are written for each account: one for RMB and one for the
                    // "*" currency, with the same amounts. The period debit and credit totals fill
                    // both the original and base columns, and the quantity and closing-balance
                    // columns are all 0.
                    Program.AppendXMLNode(xmldoc, InitBalanceNode, "BAL",
                        StartYearNo.ToString() + "\t" + StartMonthNo.ToString() + "\t" + sCode + "\t" + sCurrency + "\t" + decOriginDebitTotal.ToString() +"\t" + decOriginDebitTotal.ToString() + "\t" + "0" + "\t" + decOriginCreditTotal.ToString() + "\t" + decOriginCreditTotal.ToString() + "\t" + "0" 
                    + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" 
                    + "\t" + "0" + "\t" + "0" + "\t" + (bIsRightSubject ? decOriginBeginDebitBalance.ToString() : "0") + "\t" + (bIsRightSubject ? decOriginBeginDebitBalance.ToString() : "0")
                    + "\t" + (bIsRightSubject ? decInitStockTotal.ToString() : "0") + "\t" +
                    (bIsRightSubject ? "0" : (decOriginBeginDebitBalance * -1).ToString()) + "\t" + (bIsRightSubject ? "0" : (decOriginBeginDebitBalance * -1).ToString()) + "\t" + (bIsRightSubject ? "0" : decInitStockTotal.ToString())
                    +"\t" + sLB + "\t" + strMemo + "\t" + strClass + "\t" + spec +"\t"+unit+"\t");
                    Program.AppendXMLNode(xmldoc, InitBalanceNode, "BAL",
                        StartYearNo.ToString() + "\t" + StartMonthNo.ToString() + "\t" + sCode + "\t" + "*" + "\t" + decOriginDebitTotal.ToString() + "\t" + decOriginDebitTotal.ToString() + "\t" + "0" + "\t" + decOriginCreditTotal.ToString() + "\t" + decOriginCreditTotal.ToString() + "\t" + "0" 
                    + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" 
                    + "\t" + "0" + "\t" + "0" + "\t" + (bIsRightSubject ? decOriginBeginDebitBalance.ToString() : "0") + "\t" + (bIsRightSubject ? decOriginBeginDebitBalance.ToString() : "0")
                    + "\t" + (bIsRightSubject ? decInitStockTotal.ToString() : "0") + "\t" +
                    (bIsRightSubject ? "0" : (decOriginBeginDebitBalance * -1).ToString()) + "\t" + (bIsRightSubject ? "0" : (decOriginBeginDebitBalance * -1).ToString()) + "\t" + (bIsRightSubject ? "0" : decInitStockTotal.ToString())
                    + "\t" + sLB + "\t" + strMemo + "\t" + strClass + "\t" + spec+"\t"+unit+"\t");
                }
                else
                {
                    //折合本位币后(原币借方=汇率*期初借方)                   
                    Program.AppendXMLNode(xmldoc, InitBalanceNode, "BAL",
                      StartYearNo.ToString() + "\t" + StartMonthNo.ToString() + "\t" + sCode + "\t" + sCurrency + "\t" + decOriginDebitTotal.ToString()
                      + "\t" + decOriginDebitTotal.ToString()
                      + "\t" + "0" + "\t" + decOriginCreditTotal.ToString() + "\t" + decOriginCreditTotal.ToString() + "\t" + "0"
                      + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0"
                      + "\t" + "0" + "\t" + "0" + "\t" + (bIsRightSubject ? decBeginDebitBalance1.ToString() : "0") + "\t" + (bIsRightSubject ? decOriginBeginDebitBalance.ToString() : "0")

                      + "\t" + (bIsRightSubject ? decInitStockTotal.ToString() : "0") + "\t" +
                      (bIsRightSubject ? "0" : (decBeginDebitBalance1 * -1).ToString()) + "\t" + (bIsRightSubject ? "0" : (decOriginBeginDebitBalance * -1).ToString()) + "\t" + (bIsRightSubject ? "0" : decInitStockTotal.ToString())

                      + "\t" + sLB + "\t" + strMemo + "\t" + strClass + "\t" + spec+"\t"+unit+"\t");
                    Program.AppendXMLNode(xmldoc, InitBalanceNode, "BAL", StartYearNo.ToString() + "\t" + StartMonthNo.ToString() + "\t" + sCode + "\t" + "*"
                        + "\t" + decOriginDebitTotal.ToString() + "\t" + decOriginDebitTotal.ToString() + "\t" + "0" + "\t" + decOriginCreditTotal.ToString() + "\t" + decOriginCreditTotal.ToString() + "\t" + "0"
                        + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t" + "0" + "\t"
                        + (bIsRightSubject ? decBeginDebitBalance1.ToString() : "0") + "\t" + (bIsRightSubject ? decOriginBeginDebitBalance.ToString() : "0") + "\t" + (bIsRightSubject ? decInitStockTotal.ToString() : "0") + "\t"
                        + (bIsRightSubject ? "0" : (decBeginDebitBalance1 * -1).ToString()) + "\t"
                        + (bIsRightSubject ? "0" : (decOriginBeginDebitBalance * -1).ToString()) + "\t" + (bIsRightSubject ? "0" : decInitStockTotal.ToString())
                        + "\t" + sLB + "\t" + strMemo + "\t" + strClass + "\t" + spec + "\t" + unit + "\t");
                    
                }
            }
            root.AppendChild(InitBalanceNode);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            // Adds the FIXEDASSETSGROUP header and one group record per element, using
            // straight-line depreciation and dividing eresidualvalues by 100 (5 becomes 0.05).
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            //创建固定资产类型表
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");
            XmlElement NewFAGNode = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject JO = (JObject)oAccounts[i];
                decimal decRemainRate = Convert.ToDecimal(JO["eresidualvalues"])/100;
                Program.AppendXMLNode(xmldoc, NewFAGNode, "FIXEDASSETSGROUP",JO["code"] + "\t" + JO["name"] + "\t" + "平均年限法" + "\t" + 0 + "\t" + decRemainRate);
            }
            root.AppendChild(NewFAGNode);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes one FIXEDASSETS record per asset card, then writes one asset-group record for
        /// each distinct type key met on the cards.
        /// </summary>
        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement NewFARNode = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            Dictionary<string, Dictionary<string, string>> typeDict = new Dictionary<string, Dictionary<string, string>>();
            foreach (JObject jo in array)
            {
                Dictionary<string, string> typeArray = new Dictionary<string, string>();
                string typeName = jo["propertyType"].ToString();
                string typeKey = "";
                #region 确定资产类型
                // Maps propertyType to a type name and a two-digit key. An unknown type gets key
                // "07", which has the same name as ASSETS_OTHER ("06") but forms its own group.
                switch (typeName)
                {
                    case "FURNITURE":
                        typeName = "与生产经营活动有关的器具、工具、家具";
                        typeKey = "01";
                        break;
                    case "BUILDING":
                        typeName = "房屋、建筑物";
                        typeKey = "02";
                        break;
                    case "TRAFFIC":
                        typeName = "飞机、火车、轮船以外的运输工具";
                        typeKey = "03";
                        break;
                    case "ELECTRONIC":
                        typeName = "电子设备";
                        typeKey = "04";
                        break;
                    case "MACHINE":
                        typeName = "飞机、火车、轮船、机器、机械和其他生产设备";
                        typeKey = "05";
                        break;
                    case "ASSETS_OTHER":
                        typeName = "其他";
                        typeKey = "06";
                        break;
                    default:
                        typeName = "其他";
                        typeKey = "07";
                        break;
                }
                #endregion
                // reduceRate is a percentage, so 5 becomes 0.05 in the record.
                double remainRate = Convert.ToDouble(jo["reduceRate"].ToString()) / 100;
                string remainRateStr = remainRate.ToString();
                string code2 = jo["auxIndex"].ToString();
                string summary = Program.TrimTabKey(jo["summary"].ToString());
                string custodian = "公司";
                string buyDate = jo["writePeriod"].ToString();
                // writePeriod is expected as yyyyMM; this turns it into yyyy-MM-01. Fewer than six
                // characters makes Substring throw, and the caller then returns its fixed-assets
                // data error.
                string buyDateStr = buyDate.Substring(0, 4) + "-" + buyDate.Substring(4, 2) + "-01";
                string useStatus = "正常";
                double useMonths = int.Parse(jo["useMonth"].ToString());
                string assetSubCode = "1601";
                string deprSubCode = jo["deductSubject"]["code"].ToString();
                string workSubCode = jo["costSubject"]["code"].ToString();
                decimal origValue= Convert.ToDecimal(jo["originAmount"]);
                string beginAccumDepr = jo["initAmount"].ToString();
                string deprPeriods = "0";
                string monthDepr = jo["reduceAmount"].ToString();
                string remainType = "平均年限法";
                // Straight-line is the default; ONCE_DEDUCE and NO_DEDUCE switch the method name,
                // and any other methodType keeps the default.
                if (jo["methodType"].ToString() == "ONCE_DEDUCE")remainType = "一次性折旧";
                if (jo["methodType"].ToString() == "NO_DEDUCE")remainType = "不折旧";

                // Fields follow Program.FIXEDASSETSRFIELD order: the custodian is always "公司", the
                // status is always "正常", the asset subject is always 1601 and depreciated periods
                // are always "0".
                Program.AppendXMLNode(xmldoc, NewFARNode, "FIXEDASSETS",
                        code2 + "\t" + summary + "\t" + typeName + "\t" + custodian + "\t" +
                        buyDateStr + "\t" + "" + "\t" + useStatus + "\t" + remainType + "\t" +
                        useMonths.ToString() + "\t" + remainRateStr + "\t" + assetSubCode + "\t" + deprSubCode + "\t" + workSubCode +
                        "\t" + origValue.ToString() + "\t"
                        + deprPeriods + "\t" + beginAccumDepr + "\t" + monthDepr + "\t");
                typeArray["assetsType"] = typeKey;
                typeArray["typeName"] = typeName;
                typeArray["remainType"] = remainType;
                typeArray["remainRate"] = remainRateStr;
                // Keyed by type key, so when several assets share a type, the last one decides the
                // method and residual rate of that group.
                typeDict[typeKey] = typeArray;
            }
            root.AppendChild(NewFARNode);
            // The file is saved once with the asset records and again with the group records added
            // below.
            xmldoc.Save(FilePath + FileName + ".xml");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSGROUP", Program.FIXEDASSETSGROUP);
            XmlElement NewFAGNode = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            foreach(string key in typeDict.Keys)
            {
                Program.AppendXMLNode(xmldoc, NewFAGNode, "FIXEDASSETSGROUP",
                    typeDict[key]["assetsType"].ToString() + "\t" + typeDict[key]["typeName"].ToString() + "\t" + typeDict[key]["remainType"].ToString() + "\t"
                    +typeDict[key]["remainRate"].ToString());
            }
            root.AppendChild(NewFAGNode);
            xmldoc.Save(FilePath + FileName + ".xml");
        }


        /// <summary>
        /// Runs the whole export for one book and returns "True" on success, or a stage-specific
        /// error string as soon as a request or its processing fails. extInfo must hold two
        /// tab-separated values that start with yyyyMM: the start period, then the end period.
        /// </summary>
        public string ExportOneAcct(string userId,string bookId, string AcctName,string extInfo="")
        {
            ///////////账套信息///
            string strWeb = "";
            string url = Program.IP + "/getacct?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            WebClient wc = new WebClient();
            wc.BaseAddress = url;
            wc.Encoding = Encoding.UTF8;
            wc.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream s = null;
            StreamReader sr = null;
            try
            {
                s = wc.OpenRead(url);
                sr = new StreamReader(s);
                strWeb = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "账套信息url";
            }
            JObject JOWEB;
            string[] subVoidStr = extInfo.Split(new char[] { '\t' });
            JObject TempJO = new JObject();
            string beginMonth = string.Empty;
            string beginYear = string.Empty;
            string endMonth = string.Empty;
            string endYear = string.Empty;
            try
            {
                JOWEB = (JObject)JsonConvert.DeserializeObject(strWeb);
                // Substring throws when extInfo has fewer than two parts or a part is shorter than
                // six characters; the catch then returns "账套信息data" before any file is created.
                beginMonth = subVoidStr[0].Substring(4, 2);
                beginYear = subVoidStr[0].Substring(0, 4);
                endMonth = subVoidStr[1].Substring(4, 2);
                endYear = subVoidStr[1].Substring(0, 4);
                TempJO["beginMonth"] = beginMonth;
                TempJO["beginYear"] = beginYear;
                TempJO["endMonth"] = endMonth;
                TempJO["endYear"] = endYear;
                TempJO["companyname"] = AcctName;
                CreateExportXMLFile(AcctName, TempJO);
            }
            catch (Exception)
            {
                return "账套信息data";
            }
            int sYear = Convert.ToInt32(beginYear);
            int sMonth = Convert.ToInt32(beginMonth);
            int eYear = Convert.ToInt32(endYear);
            int eMonth = Convert.ToInt32(endMonth);
            // Periods are encoded as year*100+month, for example Y*100+11; from also sets the year
            // and month of the opening balances, and to sets the period of the fixed assets.
            int from = sYear * 100 + sMonth;
            int to = eYear * 100 + eMonth;
            ///////////科目信息///
            url = Program.IP + "/getsubject?etype=" + iType + "&bookid=" + bookId + "&username=" + curUsername;
            try
            {
                s = wc.OpenRead(url);
                sr = new StreamReader(s);
                strWeb = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "科目信息url";
            }
            // Every "None" in the subject reply is removed before parsing.
            strWeb = strWeb.Replace("None", "");
            int iMaxLevel = 0;
            string AcctLvStr = "";
            // This parse is outside the try block, so a reply that is not valid JSON throws to the
            // caller instead of returning a stage error string.
            JOWEB = (JObject)JsonConvert.DeserializeObject(strWeb);
            JArray JAWEB = (JArray)JOWEB["dataMap"]["subjects"];
            try
            {
                // The subject step has to come before the voucher and balance steps, because it
                // fills dctKMFZHS, which they read.
                AppendAccountToXML(AcctName, JAWEB, ref iMaxLevel, ref AcctLvStr);
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);
            }
            catch (Exception)
            {
                return "科目信息data";
            }
            //////////辅助核算信息///
            url = Program.IP + "/getassistitem?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            // Reset first, so an empty reply leaves an empty item lookup instead of the previous
            // book's items.
            dctASSISTITEMS = new Dictionary<string, string>();
            try
            {
                s = wc.OpenRead(url);
                sr = new StreamReader(s);
                strWeb = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "辅助核算信息url";
            }
            // Backslashes become spaces and Python-style "None," becomes "null," before parsing.
            strWeb = strWeb.Replace("\\", " ");
            strWeb = strWeb.Replace("None,", "null,");
            try
            {
                if (strWeb.Length > 0)
                {
                    try
                    {
                        JAWEB = (JArray)JsonConvert.DeserializeObject(strWeb);
                    }
                    catch
                    {
                        // When the reply fails to parse, a dialog shows it for manual editing and
                        // the edited text is parsed again; a second failure returns "辅助核算信息data".
                        JSONError JF = new JSONError(strWeb);
                        JF.ShowDialog();
                        strWeb = JF.richTextBox.Text;
                        JAWEB = (JArray)JsonConvert.DeserializeObject(strWeb);
                    }
                    dctASSISTITEMS = GetAssistItems(JAWEB);
                }
            }
            catch (Exception)
            {
                return "辅助核算信息data";
            }
            ///////////凭证信息////
            AppendCurrencyToXML(AcctName, null);
            AppendVoucherHeaderToXML(AcctName);
            // Walks every month from from to to. A month of 13 jumps to January of the next year:
            // for year Y, the periods Y*100+11 and Y*100+12 are followed by (Y+1)*100+1, because
            // the loop variable itself is reset.
            for (int period = from; period <= to; period++)
            {
                int year = Convert.ToInt32(period.ToString().Substring(0, 4));
                int month = Convert.ToInt32(period.ToString().Substring(4, 2));
                if (month >= 13)
                {
                    period = (year + 1) * 100 + 1;
                    year = year + 1;
                    month = 1;
                }
                url = Program.IP + "/getvoucher?bookid=" + bookId + "&period=" + period + "&userid=" + userId + "&etype=" + iType + "&username=" + curUsername;
                try
                {
                    s = wc.OpenRead(url);
                    sr = new StreamReader(s);
                    strWeb = Regex.Unescape(sr.ReadToEnd());
                }
                catch (Exception)
                {
                    return "凭证数据url";
                }

                strWeb = strWeb.Replace("None,", "null,");
                // An empty reply for a period is skipped; a reply without a vouchers array parses
                // to null and is skipped as well.
                if (strWeb != "")
                {
                    strWeb = Program.jsonString(strWeb);
                    JOWEB = (JObject)JsonConvert.DeserializeObject(strWeb);
                    JAWEB = (JArray)JOWEB["dataMap"]["vouchers"];
                    try
                    {
                        if (JAWEB != null)
                        {
                            AppendVoucherToXML(AcctName, JAWEB);
                        }
                    }
                    catch (Exception)
                    {
                        return "凭证数据data";
                    }
                }

            }
            //////////余额信息///
            url = Program.IP + "/getbalanceinit?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            try
            {
                s = wc.OpenRead(url);
                sr = new StreamReader(s);
                strWeb = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "余额信息url";
            }
            strWeb = strWeb.Replace("None,", "null,");
            // The opening-balance reply is expected to be a bare JSON array, while the voucher and
            // asset replies are objects under dataMap.
            if (strWeb != "")
            {
                JAWEB = (JArray)JsonConvert.DeserializeObject(strWeb);
                try
                {
                    AppendInitBalanceToXML(AcctName, JAWEB, from);
                }
                catch (Exception)
                {
                    return "余额信息data";
                }
            }
            // Fixed-asset cards are requested for the end period only.
            url = Program.IP + "/getfixedassets?bookid=" + bookId + "&period=" + to + "&etype=" + iType +
                "&username=" + curUsername;
            try
            {
                s = wc.OpenRead(url);
                sr = new StreamReader(s);
                strWeb = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception)
            {
                return "固定资产卡片信息url";
            }
            strWeb = strWeb.Replace("None,", "null,");
            if (strWeb != "")
            {
                JOWEB = (JObject)JsonConvert.DeserializeObject(strWeb);
                JAWEB = (JArray)JOWEB["dataMap"]["assetsRows"];
                try
                {
                    if (JAWEB != null)
                    {
                        AppendFixedAssetsToXML(AcctName, JAWEB);
                    }
                }
                catch (Exception)
                {
                    return "固定资产卡片信息data";
                }
            }
            return "True";
        }
    }
}
