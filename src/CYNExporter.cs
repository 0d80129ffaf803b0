/*
 * Logs in to a remote bookkeeping service over HTTP and exports one account set into a
 * tab-delimited XML file in a per-user folder. Login fills the caller's ListView with the account
 * sets the service returns and sets FilePath. ExportOneAcct then fetches base info, the chart of
 * accounts, each period's vouchers and the opening balances, and passes each JSON result to an
 * Append method. Those methods share the xmldoc field and the file on disk: CreateExportXMLFile
 * builds a new document, and each later step reloads the file, appends its section under EXPDATA
 * and saves it again. The account step also fills dctKMFZHS, which the voucher step reads to
 * attach auxiliary items, so the call order in ExportOneAcct matters.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Net;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO;
using System.Xml;

namespace ObvaLor
{
    public class CYNExporter : IAcctExporter
    {
        //online version type
        private int iType = 21;
        /// <summary>
        /// Set by Login. The username is reused in FilePath and as the username parameter of every
        /// export request.
        /// </summary>
        private string curUsername;
        private string curPassword;
        private string FilePath;
        /// <summary>
        /// Shared by all Append methods. CreateExportXMLFile assigns it, so the other Append
        /// methods need that call to have run first, or Load is called on a null reference.
        /// </summary>
        private XmlDocument xmldoc;
        private XmlElement xmlelem;
        /// <summary>
        /// Looked up by account name ("固定资产", "累计折旧", "折旧费") when writing fixed asset cards. A
        /// missing key leaves the matching column empty.
        /// </summary>
        private Dictionary<string, string> dctACCTNAME;
        //科目辅助核算
        private Dictionary<string, string> dctKMFZHS;
        //辅助核算项
        private Dictionary<string, string> dctASSISTITEMS;

        /// <summary>
        /// Always returns false and leaves the picture box untouched, so this exporter never shows
        /// a verification image.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            return false;
        }
        /// <summary>
        /// Returns "" on success, "LoginZWY" when the request throws, and "LoginFail" for rejected
        /// credentials. The list view is changed only on success, and FilePath is set only then
        /// too, which ExportOneAcct depends on.
        /// </summary>
        public string Login(string username, string password,ref ListView lvAcct,string enterpriseno,string verifycode)
        {
            this.curUsername = username;
            this.curPassword = password;
            string IP = Program.IP;

            // Username and password are URL-escaped. iType goes out as the etype parameter, as it
            // does on every export request.
            string url = IP + "/login?loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&etype=" + iType.ToString();
            string strRtn = "";
            
            
            try
            {
                // CommonLogin returns the raw response body. Any exception is shown to the user,
                // and the method returns before the list view or FilePath is touched.
                strRtn = CommonUtils.CommonLogin(url);
                
             }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }
            
            // A body of exactly "555" is treated as rejected credentials. Any other body is parsed
            // as a JSON array of account sets, and a non-array body would throw here.
            if (strRtn == "555")
            {
                MessageBox.Show("一诺账号密码不正确");
                return "LoginFail";
            }

            //登录成功后续操作
            JArray array = (JArray)JsonConvert.DeserializeObject(strRtn);


            // Old rows are cleared first so that a repeated login does not append duplicates.
            // BeginUpdate/EndUpdate suspend repainting while the rows are added.
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            for (int i = 0; i < array.Count; i++)
            {
                var oAcct = (JObject)array[i];

                ListViewItem l = new ListViewItem();

                l.Text = oAcct["FClientId"].ToString();

                // Newlines, dots, question marks and tabs in the company name become spaces. For
                // example, "A.B?C" turns into "A B C".
                string sAcctName = oAcct["FCompanyName"].ToString().Replace('\n', ' ');
                sAcctName = sAcctName.Replace('.', ' ');
                sAcctName = sAcctName.Replace('?', ' ');
                sAcctName = sAcctName.Replace('\t', ' ');

                // Column order after the client id: a 1-based sequence number, the cleaned name,
                // the account set id, then acctTime.
                l.SubItems.Add((i + 1).ToString());
                l.SubItems.Add(sAcctName);
                string acctid = oAcct["FAcctID"].ToString();
                l.SubItems.Add(acctid);//账套编号
                // Hyphens are removed from acctTime, so "2023-03" is shown as "202303".
                l.SubItems.Add(oAcct["acctTime"].ToString().Replace("-", ""));
                lvAcct.Items.Add(l);
            }
            lvAcct.EndUpdate();

            //登陆成功了记录文件路径
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";

            // The empty string is the success signal that callers check against the failure tags
            // above.
            return "";
        }
        /// <summary>
        /// Writes the ACCTFIELD header and one ACCT row per account. It derives each account's
        /// level from the parent links, and returns through the ref parameters the deepest level
        /// and a comma list of the extra code width each level adds.
        /// </summary>
        private void AppendAccountToXML(string FileName, JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            //EXPDATA root node
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xs = xmldoc.SelectSingleNode("EXPDATA");
            
            // dctCodeLv maps a level to the code length of the first account met at that level.
            // dID maps an account's Fid to its level, so a child can find its parent's level.
            Dictionary<int, int> dctCodeLv = new Dictionary<int, int>();
            Dictionary<int, int> dC = new Dictionary<int, int>();
            Dictionary<string, int> dID = new Dictionary<string, int>();

            Program.AppendXMLNode(xmldoc, xs, "ACCTFIELD", "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别,是否数量金额辅助核算,是否往来核算,核算项目类别");
             
            XmlElement xss = xmldoc.CreateElement("ACCTRECORDS");

            // The result is passed to GetKMLBByKMDM for every row to choose the account category
            // column.
            bool isNewAcctCode = Program.CheckIsNewACCT(oAccounts, "FCode");

            iMaxLevel = 0;
            AcctLvStr = "";
            // Level 0 has length 0. This seed lets the width step below subtract for level 1
            // without a special case.
            dC[0] = 0;
            dctCodeLv[0] = 0;

            // Both lookups are rebuilt on each call, so entries from a previously exported account
            // set do not leak into this one.
            dctKMFZHS = new Dictionary<string, string>();
            dctACCTNAME = new Dictionary<string, string>();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                var o = (JObject)oAccounts[i];
                string strItem = "";
                string strAssisteNumAcct = "False";
                int iLevel = 1;
                // An empty Fparentid gives level 1. Otherwise the level is one more than the
                // parent's, which works only when a parent row comes before its children. A row
                // without the Fparentid key stays at level 1 and is not recorded in dID.
                if (o.ContainsKey("Fparentid"))
                {
                    if (o["Fparentid"].ToString() == "")
                    {
                        iLevel = 1;
                        dID[o["Fid"].ToString()] = 1;
                    }
                    else
                    {
                        // If the parent id was never seen, TryGetValue sets iLevel to 0, so the
                        // account lands at level 1.
                        dID.TryGetValue(o["Fparentid"].ToString(), out iLevel);
                        iLevel = iLevel + 1;

                        dID[o["Fid"].ToString()] = iLevel;
                    }
                }
                // Widths come from the first account that reaches each new depth. For example,
                // codes "1001", "100101" and "10010101" give iMaxLevel 3 and AcctLvStr "4,2,2".
                if (iLevel > iMaxLevel)
                {
                    iMaxLevel = iLevel;

                    dctCodeLv[iMaxLevel] = o["FCode"].ToString().Trim().Length;

                    if (iMaxLevel == 1)
                        AcctLvStr = dctCodeLv[iMaxLevel].ToString();
                    else
                        AcctLvStr += "," + (dctCodeLv[iMaxLevel] - dctCodeLv[iMaxLevel - 1]).ToString();

                }

                // Accounts flagged with auxiliary accounting record their category name under the
                // account code. The voucher step reads this map to fill the auxiliary columns.
                if (o["FIsAddist"].ToString() == "True")
                {
                    strItem = o["FNameAss"].ToString().Trim();
                    dctKMFZHS[o["FCode"].ToString()] = strItem;
                }
                string strIsNumAccount = o["FIsNumAccount"].ToString();

                
                // Fields follow the ACCTFIELD order and end with a trailing tab. FDC "1" maps to D
                // and anything else to C. The unit is written only when FIsNumAccount is "True",
                // and the auxiliary-quantity flag is always "False".
                Program.AppendXMLNode(xmldoc, xss, "ACCT",
                   o["FCode"].ToString().Trim() + "\t"
                   + iLevel.ToString() + "\t"
                   + Program.TrimTabKey(o["FName"].ToString()) + "\t"
                   + Program.GetKMLBByKMDM(o["FCode"].ToString(), o["FName"].ToString(), isNewAcctCode) + "\t"
                   + (o["FDC"].ToString() == "1" ? "D" : "C") + "\t"
                   + (strIsNumAccount == "True" ? o["FSLDW"].ToString() : "") + "\t"
                   + "RMB" + "\t"
                   + strIsNumAccount + "\t"
                   + strAssisteNumAcct + "\t"
                   + strItem + "\t"
                   );

                
                
            }
            // ACCTRECORDS is attached only after all rows are built. An exception in the loop
            // therefore leaves the file without this section, because the save below is never
            // reached.
            xs.AppendChild(xss);

            xmldoc.Save(FilePath + FileName + ".xml");


        }
        /// <summary>
        /// Adds the level count and per-level code widths produced by AppendAccountToXML as two
        /// single-value nodes.
        /// </summary>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            //科目级次供科目属性调入模块校验时验证科目长度
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xs = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, xs, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, xs, "ACCTACL", AcctStr);

            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Starts a new document, discarding any previous one held in xmldoc. It writes the header
        /// fields, fixed account codes and twelve period date ranges, then saves, which creates the
        /// file that every later step reloads.
        /// </summary>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            xmldoc = new XmlDocument();
            //xml header
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            //root
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);
            //EXPDATA root node
            XmlNode xs = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, xs, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, xs, "COMANYNAME", FileName);
            // The month is zero-padded to two digits, and the day is fixed at 01. For example,
            // year "2023" and month "3" give "20230301".
            Program.AppendXMLNode(xmldoc, xs, "STARTDATE",
                oBaseInfo["beginYear"].ToString()
                + (oBaseInfo["beginMonth"].ToString().Count() < 2 ? "0" + oBaseInfo["beginMonth"].ToString() : oBaseInfo["beginMonth"].ToString()) + "01"
                );
            // A non-numeric year or month throws here. ExportOneAcct catches this and returns its
            // base-info data error.
            int iBeginYear = Convert.ToInt32(oBaseInfo["beginYear"].ToString());
            int iBeginMonth = Convert.ToInt32(oBaseInfo["beginMonth"].ToString());
            Program.AppendXMLNode(xmldoc, xs, "STARTPERIOD", iBeginMonth.ToString());//开始月份
            int iEndYear = Convert.ToInt32(oBaseInfo["endYear"].ToString());
            Program.AppendXMLNode(xmldoc, xs, "CURRYEAR", iEndYear.ToString());//当前年份
            int iCurPeriod = Convert.ToInt32(oBaseInfo["endMonth"].ToString());
            Program.AppendXMLNode(xmldoc, xs, "CURRPERIOD", iCurPeriod.ToString());//当前月份
            Program.AppendXMLNode(xmldoc, xs, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, xs, "SOFTNAME", "小蝶云代帐");
            Program.AppendXMLNode(xmldoc, xs, "SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, xs, "ISNEW", "1");
            Program.AppendXMLNode(xmldoc, xs, "PERIODBYMONTH", "1");
            Program.AppendXMLNode(xmldoc, xs, "CLOSED", "1");
            Program.AppendXMLNode(xmldoc, xs, "CASHACCT", "1001");
            Program.AppendXMLNode(xmldoc, xs, "BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, xs, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, xs, "DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, xs, "EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, xs, "EARNDIVACCT", "3104");
            string strDBType = "XQY.Normal";
            Program.AppendXMLNode(xmldoc, xs, "DBTYPE", strDBType);

            Program.AppendXMLNode(xmldoc, xs, "PERIODCOUNT", "12");

            // Gregorian leap-year test on the begin year only. 2024 gives true (ends February on
            // 29), 1900 gives false (ends on 28), and 2000 gives true.
            bool is400 = (iBeginYear % 400 == 0) || (iBeginYear % 4 == 0 && iBeginYear % 100 != 0);

            // Each PERIODn value is "n,start,end", and all twelve use the begin year. For example,
            // begin year 2023 gives PERIOD4 "4,20230401,20230430" and PERIOD12
            // "12,20231201,20231231".
            for (int i = 1; i <= 12; i++)
            {
                if (i == 1 || i == 3 || i == 5 || i == 7 || i == 8 || i == 10 || i == 12 || i == 12)
                {
                    Program.AppendXMLNode(xmldoc, xs, "PERIOD" + i.ToString(), i.ToString() + "," + iBeginYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iBeginYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "31");
                }
                else if (i == 2)
                {
                    if (is400)
                        Program.AppendXMLNode(xmldoc, xs, "PERIOD2", "2," + iBeginYear.ToString() + "0201," + iBeginYear.ToString() + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, xs, "PERIOD2", "2," + iBeginYear.ToString() + "0201," + iBeginYear.ToString() + "0228");
                }
                else
                {
                    Program.AppendXMLNode(xmldoc, xs, "PERIOD" + i.ToString(), i.ToString() + "," + iBeginYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iBeginYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "30");
                }
            }
            // This first save writes the file that later Append methods reload. The per-user
            // folder under FilePath must already exist, or the save throws.
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Looks up an id in a map built by GetAssistItems and splits the stored
        /// "class\tcode\tname" text on tabs. For example, "C\t01\tX" sets the code to "01" and the
        /// name to "X". It returns false and leaves the ref values unchanged when the id is absent.
        /// </summary>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode, ref string sItemName)
        {
            string dateItem;
            if (dctItems.TryGetValue(sID, out dateItem))
            {
                dateItem = dctItems[sID];
                string[] strSplitItem = Regex.Split(dateItem, "\t", RegexOptions.IgnoreCase);
                sItemCode = strSplitItem[1];
                sItemName = strSplitItem[2];
                return true;
            }
            return false;
        }

        // 使用dictionary 存储辅助核算项信息
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            // Keys are item ids, and a repeated id keeps only its last entry. A missing ItemClass,
            // code or name becomes an empty segment through the null-conditional calls, so every
            // value still splits into three parts.
            Dictionary<string, string> itemsDict = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                var o = (JObject)jA[i];
                itemsDict[o["id"].ToString()] = o["ItemClass"]?.ToString() + "\t" + o["code"]?.ToString()  + "\t" + o["name"]?.ToString() ;
            }

            return itemsDict;
        }

        /// <summary>
        /// Creates the empty VOUCHERRECORDS container that AppendVoucherToXML finds by XPath. This
        /// must run before any voucher period is appended.
        /// </summary>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xs = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xs, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称");

            XmlElement xss = xmldoc.CreateElement("VOUCHERRECORDS");
            xs.AppendChild(xss);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Writes one fixed RMB currency record. The array argument is not read, so callers pass
        /// null.
        /// </summary>
        private void AppendCurrencyToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xs = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xs, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");

            XmlElement xss = xmldoc.CreateElement("CURRECORDS");
            Program.AppendXMLNode(xmldoc, xss, "CUR", "RMB\t人民币\t1\t*\t");
            xs.AppendChild(xss);

            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Appends one VOUCHER row per entry to the existing VOUCHERRECORDS node. It is called once
        /// per period, and each call reloads the file, appends and saves.
        /// </summary>
        private void AppendVoucherToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            // The descendant XPath finds the container created by AppendVoucherHeaderToXML. If
            // that node is missing, xs is null and AppendXMLNode receives a null parent.
            XmlNode xs = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");
            string strBeforeFIDVoucher = "";
            int iIndexIDVoucher = 0;

            for (int i = 0; i < oAccounts.Count; i++)
            {
                

                string strDeptCode = "";
                string strAssistAcctItem = "";
                string strAssistAcctItemt = "";
                string strMemo = "";

                var o = (JObject)oAccounts[i];


                
                // ccodename is split on spaces. The account code is the first part; for an
                // auxiliary account the second part's last underscore segment becomes the item
                // code and the third part the item name. For example, "1122 c_003 X" gives code
                // "1122", item "003" and name "X".
                string[] strSplitter = o["ccodename"].ToString().Split(' ');
                string acctCode = strSplitter[0];
                decimal sngJf = System.Convert.ToDecimal(o["cJf"].ToString());
                decimal sngDf = System.Convert.ToDecimal(o["cDf"].ToString());
                // Amount is the debit when it is non-zero, otherwise the credit. For example, cJf
                // 0 and cDf 150 give 150.
                decimal sngAmt = System.Convert.ToDecimal(sngJf == 0 ? sngDf : sngJf);

                // On a hit, strDeptCode gets the category name even when the name has fewer than
                // three parts. Without a hit, TryGetValue sets it to null, which concatenates as
                // an empty column.
                if (dctKMFZHS.TryGetValue(acctCode, out strDeptCode) && strSplitter.Length > 2)
                {
                    string typeCode = strSplitter[1];
                    string[] splitStr = typeCode.Split(new Char[] { '_' });
                    strAssistAcctItem = splitStr[splitStr.Length - 1];
                    strAssistAcctItemt = strSplitter[2];
                    if (strAssistAcctItemt == "" || strAssistAcctItemt == null)
                        strAssistAcctItemt = "空";
                }
                //Period
                DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
                // cdate is milliseconds since the 1970 epoch. Multiplying by 10000 turns it into
                // 100 ns ticks, so 86400000 adds exactly one day to the local-time epoch.
                long ltime = Convert.ToInt64(o["cdate"]) * 10000;
                var toNow = new System.TimeSpan(ltime);
                var dtResult = dtStart.Add(toNow);

                string strCjrq = string.Format("{0:yyyy-MM-dd}", dtResult);
                // The period column is the calendar month of the entry date, not the period
                // requested from the service.
                int iMonth = System.Convert.ToInt32(dtResult.Month.ToString());

                string curCode = "RMB";
                string exchRate = "1";

                decimal exchCur = 0;
                decimal sngPrice = 0;
                string cmaker = "";
                string cauditor = "";
                string cposter = "";
                string memo = "";
                string cfjs = "";

                //相关数量
                if (o["cSljf"].ToString() != "" && o["cSljf"].ToString() != null)
                    exchCur = System.Convert.ToDecimal(o["cSljf"].ToString());

                //相关数量
                if (o["cSldf"].ToString() != "" && o["cSldf"].ToString() != null && exchCur == 0)
                    exchCur = System.Convert.ToDecimal(o["cSldf"].ToString());

                //单价
                if (o["unitprice"].ToString() != "" && o["unitprice"].ToString() != null)
                    sngPrice = System.Convert.ToDecimal(o["unitprice"].ToString());

                // Tabs are stripped so the memo cannot shift the tab-separated columns. A memo
                // that is empty or all spaces is written as "空".
                strMemo = Program.TrimTabKey(o["cdigest"].ToString());

                if (strMemo.Trim().Length < 1)
                    strMemo = "空";

                cfjs = "";

                if (o["cFj"].ToString() != "" && o["cFj"].ToString() != null)
                    cfjs = o["cFj"].ToString();
                cmaker = "";
                cauditor = "";
                cposter = "";
                if (o["cmaker"].ToString() != "" && o["cmaker"].ToString() != null)
                    cmaker = o["cmaker"].ToString();

                if (o["capprover"].ToString() != "" && o["capprover"].ToString() != null)
                    cauditor = o["capprover"].ToString();
                // The poster column always repeats the approver.
                cposter = cauditor;

                
                string strThisFIDVoucher = o["dcsigntext"].ToString();
                string strIDVoucher = o["caccno"].ToString();

                // Entry numbers restart at 1 whenever caccno differs from the previous row. The
                // caccno sequence 7,7,8 gives numbers 1,2,1, which holds only if a voucher's rows
                // arrive consecutively. The tracking variables are local, so numbering also
                // restarts with each period.
                if (strIDVoucher != strBeforeFIDVoucher)
                    iIndexIDVoucher = 0;

                strBeforeFIDVoucher = strIDVoucher;

                iIndexIDVoucher++;
                // There are 24 fields in VOUCHERFIELD order, ending with a trailing tab. Currency
                // is always RMB with rate 1, the posted flag is "False", and the settlement fields
                // are empty.
                Program.AppendXMLNode(xmldoc, xs, "VOUCHER",iMonth.ToString() + "\t"
                    + strCjrq + "\t"
                    + strThisFIDVoucher + "\t"
                    + strIDVoucher + "\t"
                    + strMemo + "\t"
                    + acctCode + "\t"
                    + curCode + "\t"
                    + exchRate + "\t"
                    + sngAmt.ToString() + "\t"
                    + sngJf.ToString() + "\t"
                    + sngDf.ToString() + "\t"
                    + exchCur.ToString() + "\t"
                    + sngPrice.ToString() + "\t"
                    + cmaker + "\t"
                    + cauditor + "\t"
                    + cposter + "\t"
                    + cfjs + "\t"
                    + "False" + "\t"
                    + "" + "\t"
                    + "" + "\t"
                    + iIndexIDVoucher.ToString() + "\t"
                    + strDeptCode + "\t"
                    + strAssistAcctItem + "\t"
                    + strAssistAcctItemt + "\t"
                    );
            }

            // Saving per call means each period's rows are on disk before the next period is
            // requested and reloaded.
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Writes two BAL rows per account with non-empty ccode. Period debit and credit totals
        /// come from jfsum and dfsum, and closing columns are zero. The opening balance is placed
        /// on the debit or credit side depending on ccodetype.
        /// </summary>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {

            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xs = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xs, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称");

            // StartPeriod is yyyymm, so 202303 gives year 2023 and month 3. A value shorter than
            // six digits would throw in Substring.
            int StartYear = System.Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int StartMonth = System.Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));

            XmlElement xss = xmldoc.CreateElement("BALRECORDS");
            for (int i = 0; i < oAccounts.Count; ++i)
            {
                var o = (JObject)oAccounts[i];
                decimal sngBalance = System.Convert.ToDecimal(o["qcye"]);
                decimal sngSL = System.Convert.ToDecimal(o["slqc"]);
                bool bXS = true;

                // ccodetype "0" puts the opening balance on the credit side with its sign flipped,
                // so qcye -500 is written as credit 500. Any other type puts it on the debit side
                // as is.
                if (o["ccodetype"].ToString() == "0")
                {
                    bXS = false;
                }

                string acctCode = o["ccode"].ToString();

                // Rows without an account code produce no BAL rows at all.
                if (acctCode == "" || acctCode == null)
                    continue;
                string curCode = "RMB";

                string strAssistAcctItemt = "";
                //科目编码
                string strAcctNO = "";

                //辅助核算类别名称
                string strAssistAcctItemEALS = "";
                

                //项目辅助核算类别
                string strTHCode = "";

                string FAssitemid = "";

                if (FAssitemid != "0" && FAssitemid != "")
                {

                    //科目辅助核算设置
                    if (dctKMFZHS.TryGetValue(acctCode, out strAcctNO))
                    {
                        //表头   科目代码	辅助核算类别	辅助核算项
                        string[] strSplitArr = Regex.Split(dctASSISTITEMS[FAssitemid], "\t", RegexOptions.IgnoreCase);

                        strAcctNO = dctKMFZHS[acctCode];

                        strAssistAcctItemt = strSplitArr[1];

                        //fzhs:辅助核算类别名称
                        strTHCode = strAssistAcctItemEALS;
                    }
                }

                // Column order matches BALFIELD's 25 fields. After the period totals come seven
                // zeros for credit quantity and the closing balances, then the six opening balance
                // fields, then the three auxiliary columns.
                Program.AppendXMLNode(xmldoc, xss, "BAL", StartYear.ToString() + "\t"
                + StartMonth.ToString() + "\t"
                + acctCode + "\t"
                + curCode + "\t"
                + o["jfsum"].ToString() + "\t"
                + o["jfsum"].ToString() + "\t0\t"
                + o["dfsum"].ToString() + "\t"
                + o["dfsum"].ToString() + "\t0\t0\t0\t0\t0\t0\t0\t"
                + (bXS ? sngBalance.ToString() : "0") + "\t"
                + (bXS ? sngBalance.ToString() : "0") + "\t"
                + (bXS ? sngSL.ToString() : "0") + "\t"
                + (bXS ? "0" : (sngBalance * -1).ToString()) + "\t"
                + (bXS ? "0" : (sngBalance * -1).ToString()) + "\t"
                + (bXS ? "0" : sngSL.ToString()) + "\t"
                + strAcctNO + "\t"
                + strAssistAcctItemt + "\t"
                + strTHCode + "\t"
                );



                // Same values as the row above, but with "*" in place of RMB as the currency code.
                Program.AppendXMLNode(xmldoc, xss, "BAL", StartYear.ToString() + "\t"
                + StartMonth.ToString() + "\t"
                + acctCode + "\t"
                + "*" + "\t"
                + o["jfsum"].ToString() + "\t"
                + o["jfsum"].ToString() + "\t0\t"
                + o["dfsum"].ToString() + "\t"
                + o["dfsum"].ToString() + "\t0\t0\t0\t0\t0\t0\t0\t"
                + (bXS ? sngBalance.ToString() : "0") + "\t"
                + (bXS ? sngBalance.ToString() : "0") + "\t"
                + (bXS ? sngSL.ToString() : "0") + "\t"
                + (bXS ? "0" : (sngBalance * -1).ToString()) + "\t"
                + (bXS ? "0" : (sngBalance * -1).ToString()) + "\t"
                + (bXS ? "0" : sngSL.ToString()) + "\t"
                + strAcctNO + "\t"
                + strAssistAcctItemt + "\t"
                + strTHCode + "\t"
                );





            }
            xs.AppendChild(xss);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Writes one FIXEDASSETS card per asset, then a FIXEDASSETSGROUP row for each distinct
        /// type code. The file is saved once after the cards and again after the groups.
        /// </summary>
        private void AppendFixedAssetTypesToXML(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xs = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xs, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);

            XmlElement xss = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            Dictionary<string, Dictionary<string, string>> dctItems = new Dictionary<string, Dictionary<string, string>>();


            foreach (JObject o in array)
            {
                Dictionary<string, string> dctItem = new Dictionary<string, string>();
                string type = o["FAssetsFixedClass"].ToString();
                string strType = "";

                double sngSalvageRate = System.Convert.ToDouble(o["FSalvageRate"].ToString());
                string sRemainRate = sngSalvageRate.ToString();


                // Five known class names map to codes 02 to 06, and any other class, including an
                // empty one, falls back to 01.
                switch (type)
                {
                    case "生产设备":
                        strType = "02";
                        break;
                    case "器具工具家具":
                        strType = "03";
                        break;
                    case "运输工具":
                        strType = "04";
                        break;
                    case "电子设备":
                        strType = "05";
                        break;
                    case "其他固定资产":
                        strType = "06";
                        break;
                    default:
                        strType = "01";
                        break;
                }
                string cardNo = o["FNumber"].ToString();
                string cardName = Program.TrimTabKey(o["FName"].ToString());
                string sUse = "公司";

                // Convert.ToDateTime on the token throws if FBuyDate is missing or not a date. The
                // date is written as yyyy-MM-dd.
                DateTime cDate = System.Convert.ToDateTime(o["FBuyDate"]);
                string cBuyDate = string.Format("{0:yyyy-MM-dd}", cDate);

                string cUse = o["FStatus"].ToString();
                // FTotalMonth must be an integer string, or int.Parse throws. The value is written
                // unchanged into the usage-period column.
                double dUsYear = int.Parse(o["FTotalMonth"].ToString());

                string cFCodeName = "";
                string cDepCodeName = "";
                string cDepNameName = "";
                if (dctACCTNAME.ContainsKey("固定资产"))
                    cFCodeName = dctACCTNAME["固定资产"];
                if (dctACCTNAME.ContainsKey("累计折旧"))
                    cDepCodeName = dctACCTNAME["累计折旧"];
                if (dctACCTNAME.ContainsKey("折旧费"))
                    cDepNameName = dctACCTNAME["折旧费"];




                decimal dPrice = Convert.ToDecimal(o["FPrice"].ToString());
                string dDDepPrd = o["FDepreciationMoney"].ToString();
                string IPreDepNum = o["FDepreciationMonth"].ToString();
                string dUnitDepPrd = o["FMonthMoney"].ToString();


                // When the depreciation expense account name is empty, the fixed asset account
                // name is used in its place.
                Program.AppendXMLNode(xmldoc, xss, "FIXEDASSETS", cardNo + "\t"
                    + cardName + "\t"
                    + type + "\t"
                    + sUse + "\t"
                    + cBuyDate + "\t"
                    + "" + "\t"
                    + cUse + "\t"
                    + "平均年限法" + "\t"
                    + dUsYear.ToString() + "\t"
                    + sRemainRate + "\t"
                    + cFCodeName + "\t"
                    + cDepCodeName + "\t"
                    + (cDepNameName == "" ? cFCodeName : cDepNameName) + "\t"
                    + dPrice.ToString() + "\t"
                    + IPreDepNum + "\t"
                    + dDDepPrd + "\t"
                    + dUnitDepPrd + "\t"
                    );



                dctItem["assetsType"] = strType;
                dctItem["typeName"] = type;
                dctItem["remainType"] = "平均年限法";
                dctItem["remainRate"] = sRemainRate;

                // Entries are keyed by type code, so the last asset of each code decides that
                // group's salvage rate. Two class names that both fall back to 01 also share one
                // group.
                dctItems[strType] = dctItem;
            }

            xs.AppendChild(xss);
            xmldoc.Save(FilePath + FileName + ".xml");


            // The group header reuses the FIXEDASSETSGROUP element name that the group rows below
            // also use.
            Program.AppendXMLNode(xmldoc, xs, "FIXEDASSETSGROUP", Program.FIXEDASSETSGROUP);

            XmlElement xsd = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            foreach (string kStr in dctItems.Keys)
            {
                Program.AppendXMLNode(xmldoc, xsd, "FIXEDASSETSGROUP", dctItems[kStr]["assetsType"].ToString() + "\t"
                    + dctItems[kStr]["typeName"].ToString() + "\t"
                    + dctItems[kStr]["remainType"].ToString() + "\t"
                    + dctItems[kStr]["remainRate"].ToString()
                    );
            }

            xs.AppendChild(xsd);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Runs the whole export for one account set and returns "True" on success. On failure it
        /// returns a short tag naming the stage and whether the request ("url") or the parsing
        /// ("data") failed, and the file keeps whatever earlier steps saved. Login must have run
        /// first to set FilePath and curUsername.
        /// </summary>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo="")
        {

            string sResult = "";
            string IP = Program.IP;
            //基础信息,账套账目时间段
            string url = IP + "/getacct?bookid=" + bookId + "&etype=" + iType.ToString() + "&username="+ curUsername;


            WebClient wc = new WebClient();
            wc.BaseAddress = url;
            wc.Encoding = Encoding.UTF8;
            wc.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");

            Stream stream = null;
            StreamReader reader = null;
            try
            {
                // The response body is unescaped with Regex.Unescape before parsing. The same
                // WebClient is reused for every later request.
                stream = wc.OpenRead(url);
                reader = new StreamReader(stream);
                sResult = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception se)
            {
                return "账套信息 url";
            }

            JObject objBase;
            JArray arrBase;
            JObject objDef;

            string startMon= string.Empty;
            string startYear = string.Empty;
            string endYear = string.Empty;
            string endMon = string.Empty;
            int iBeginYear = 0;//账套账号开始年
            int iBeginMonth = 0;
            int iEndYear = 0;
            int iEndMonth = 0;
            int iBeginPeriod = 0;
            int iEndPeriod = 0;

            try
            {
                arrBase = (JArray)JsonConvert.DeserializeObject(sResult);
                objDef = (JObject)arrBase[0];
                // startym is read as yyyymm and endtime as yyyy-mm. For example, "202303" and
                // "2024-02-..." give a begin of 2023/3 and an end of 2024/2; leading zeros are
                // dropped by the integer round trip.
                startMon = Convert.ToInt32(objDef["startym"].ToString().Substring(4, 2)).ToString();
                startYear = objDef["startym"].ToString().Substring(0, 4);
                endMon = Convert.ToInt32(objDef["endtime"].ToString().Substring(5, 2)).ToString();
                endYear = objDef["endtime"].ToString().Substring(0, 4);

                JObject oBaseInfo = new JObject();
                oBaseInfo["beginMonth"] = startMon;
                oBaseInfo["beginYear"] = startYear;
                oBaseInfo["endMonth"] = endMon;
                oBaseInfo["endYear"] = endYear;
                oBaseInfo["companyname"] = AcctName;
                // The XML file is created as soon as the dates are known, so every later step has
                // a file to reload.
                CreateExportXMLFile(AcctName, oBaseInfo);

                iBeginYear = Convert.ToInt32(startYear);
                iBeginMonth = Convert.ToInt32(startMon);
                iEndYear = Convert.ToInt32(endYear);
                iEndMonth = Convert.ToInt32(endMon);

                // Periods are encoded as year*100+month, so 2023/3 becomes 202303. The voucher
                // loop below steps through these values.
                iBeginPeriod = iBeginYear * 100 + iBeginMonth;
                iEndPeriod = iEndYear * 100 + iEndMonth;
            }
            catch (Exception ee)
            {

                return "账套信息 data";
            }

            //Get account code
            url = IP + "/getsubject?bookid=" + bookId + "&cyear=" + iBeginYear.ToString() + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                stream = wc.OpenRead(url);
                reader = new StreamReader(stream);
                sResult = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception se1)
            {
                return "科目信息 url";
            }
            // Backslashes become spaces and every "None" is removed before the chart of accounts
            // is parsed.
            sResult = sResult.Replace("\\", " ");
            sResult = sResult.Replace("None", "");
            int iMaxLevel = 0;
            string AcctLvStr = "";
            try
            {

                JArray arrSub;
                arrSub = (JArray)JsonConvert.DeserializeObject(sResult);
                // The account step must come first because it returns the level data for
                // AppendSubjectInfoToXML and fills dctKMFZHS for the voucher step.
                AppendAccountToXML(AcctName, arrSub, ref iMaxLevel, ref AcctLvStr);
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);

            }
            catch (Exception se2)
            {
                return "科目信息 data";
            }
            //Append Common Information

            AppendCurrencyToXML(AcctName, null);
            AppendVoucherHeaderToXML(AcctName);

            // Months are stepped as plain integers, and month 13 is rolled to January of the next
            // year. For 202311 to 202402, the requests go for 202311, 202312, 202401 and 202402.
            for (int i = iBeginPeriod; i <= iEndPeriod; i++)
            {
                
                int iYear = Convert.ToInt32(i.ToString().Substring(0, 4));
                int iMonth = Convert.ToInt32(i.ToString().Substring(4, 2));

                if (iMonth >= 13)
                {
                    i = (iYear + 1) * 100 + 1;
                    iYear = iYear + 1;
                    iMonth = 1;
                }

                //Down voucher
                url = IP + "/getvoucher?bookid=" + bookId + "&period=" + i.ToString() + "&etype=" + iType.ToString() + "&username=" + curUsername;
                try
                {
                    stream = wc.OpenRead(url);
                    reader = new StreamReader(stream);
                    sResult = Regex.Unescape(reader.ReadToEnd());
                }
                catch (Exception se3)
                {
                    return "凭证信息 url";
                }
                sResult = sResult.Replace("\\", " ");
                sResult = sResult.Replace("None,", "null,");
                try
                {
                    // An empty body skips the period without error. Otherwise the entries are read
                    // from data.rows.
                    if (sResult != "")
                    {
                        sResult = Program.jsonString(sResult);
                        objBase = (JObject)JsonConvert.DeserializeObject(sResult);
                        arrBase = (JArray)objBase["data"]["rows"];
                        AppendVoucherToXML(AcctName, arrBase);

                    }
                }
                catch (Exception se4)
                {
                    return "凭证信息 data";
                }

            }
            //balanceinit
            url = IP + "/getbalanceinit?bookid=" + bookId + "&cyear=" + iBeginYear.ToString() + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                stream = wc.OpenRead(url);
                reader = new StreamReader(stream);
                sResult = Regex.Unescape(reader.ReadToEnd());
            }
            catch (Exception se5)
            {
                return "余额信息 url";
            }
            // Here only "None," is replaced with "null,", and backslashes are left as they are.
            sResult = sResult.Replace("None,", "null,");
            try
            {
                if (sResult != "")
                {
                    arrBase = (JArray)JsonConvert.DeserializeObject(sResult);
                    AppendInitBalanceToXML(AcctName, arrBase, iBeginPeriod);
                }
            }
            catch (Exception se6)
            {
                return "余额信息 data";
            }

            // "True" is returned only after the balance step; every earlier failure has already
            // returned its stage tag.
            return "True";
        }
    }
}
