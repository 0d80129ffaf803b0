/*
 * Logs in to a remote accounting service over HTTP, lists the user's account books in a ListView,
 * and exports one chosen book to a local XML file of tab-separated records. Login must run first,
 * because it stores the user name that every later request URL and the per-user export folder
 * depend on. ExportOneAcct then fetches, in a fixed order, the book, subjects, currencies, assist
 * items, vouchers for each period, opening balances, fixed-asset categories and fixed-asset cards,
 * and turns each JSON reply into records under the EXPDATA root. CreateExportXMLFile starts a new
 * document; each later Append method reloads that file into the shared xmldoc field, adds its
 * section and saves it again, so the file on disk carries the state between steps. The subject
 * step fills dctKMFZHS and the assist-item step fills dctASSISTITEMS, which the voucher and
 * balance steps then read to attach assist-item codes and names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

// IAcctExporter的实现类
namespace ObvaLor
{
    /// <summary>
    /// 财务软件数据导出类
    /// </summary>
    public class CHKJExporter : IAcctExporter
    {
        // 软件类型标识
        private int iType = 24;
        /// <summary>
        /// Set by Login and read by ExportOneAcct: the user name goes into every request URL and
        /// into the export folder path, so exporting before a successful Login builds URLs and
        /// paths without it.
        /// </summary>
        private string curUsername;
        private string curPassword;

        // 数据文件存放根目录
        private string FilePath;
        // XML文档对象
        private XmlDocument xmldoc;
        // XML节点对象
        private XmlElement xmlelem;
        // 保存科目名称和科目代码
        private Dictionary<string, string> dctACCTNAME;
        // 凭证中的科目代码和科目辅助核算之间的关系字典
        private Dictionary<string, string> dctKMFZHS;
        // 核算项目目录字典
        private Dictionary<string, string> dctASSISTITEMS;
        private Dictionary<string, string> dctCURS;


        #region IAcctExporter实现
        /// <summary>
        /// This exporter shows no verification image: it leaves the picture box untouched and
        /// returns false.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            return false;
        }

        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="lvAcct">用来显示账套列表的listview</param>
        /// <param name="enterpriseno">企业编号</param>
        /// <param name="verifycode">验证码</param>
        /// <returns>登录是否成功</returns>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            // Stored before the request is made, so it holds the latest attempted user name even
            // when the login call fails.
            curUsername = username;

            // The password goes into a query string, so characters that URL syntax gives a meaning
            // to are percent-encoded by hand. "%" must be replaced first: every later replacement
            // adds "%", so encoding it afterwards would corrupt an earlier step.
            curPassword = password.Replace("%", "%25");
            curPassword = curPassword.Replace("+", "%2B");
            curPassword = curPassword.Replace(" ", "%20");
            curPassword = curPassword.Replace("/", "%2F");
            curPassword = curPassword.Replace("?", "%3F");
            curPassword = curPassword.Replace("#", "%23");
            curPassword = curPassword.Replace("&", "%26");

            string sPara;
            // The user name and the type code go into the URL as they are; only the password
            // passes through the escaping above.
            sPara = Program.IP + "/login?loginname=" + username + "&loginpwd=" + curPassword + "&etype=" + iType;

            string sResult = "";
            #region 获取账套列表
            try
            {
                // Any failure in the login call is shown to the user and reported back as
                // "LoginZWY" instead of an exception; an empty string at the end means success.
                sResult = CommonUtils.CommonLogin(sPara);
            }
            catch (Exception ex1)
            {
                MessageBox.Show(ex1.Message);
                return "LoginZWY";
            }
            // Parsing sits outside the try block, so a reply that is not a JSON array throws to
            // the caller instead of returning a code.
            JArray jA = JArray.Parse(sResult);
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            // Each book becomes one row: the book id as the row text, then a 1-based position, the
            // name, the user id, and the start and current periods joined by a tab.
            for (int i = 0; i < jA.Count; i++)
            {
                JObject ele = (JObject)jA[i];
                ListViewItem item = new ListViewItem();

                string acctid = ele["FDBBookId"].ToString();
                // Line breaks in the book name become spaces so the name stays on one line in the
                // list.
                string acctname = ele["FDBName"].ToString().Replace('\n', ' ');
                string startdate = ele["FDBStartData"].ToString();
                string currentdate = ele["FDBCurrentData"].ToString();
                string initstate = ele["FDBStartState"].ToString();
                string userid = ele["FDBUserId"].ToString();

                item.Text = acctid;
                item.SubItems.Add((i + 1).ToString());
                item.SubItems.Add(acctname);
                item.SubItems.Add(userid);
                // Books whose start state is the string "true" are skipped and never added to the
                // list, though the row number i + 1 still counts them.
                if (initstate == "true")
                {

                }
                else
                {
                    // An empty start period falls back to 199701, and an empty current period
                    // falls back to the start period. For example, "" and "" become
                    // "199701\t199701".
                    if (startdate == "") startdate = "199701";
                    if (currentdate == "") currentdate = startdate;
                    // This tab-joined "yyyymm\tyyyymm" text is the format ExportOneAcct expects in
                    // extInfo, where it is split on the tab again.
                    item.SubItems.Add(startdate + "\t" + currentdate);

                    lvAcct.Items.Add(item);
                }
            }
            lvAcct.EndUpdate();
            #endregion

            // The per-user export folder always ends in a backslash, so GetExportFileName can
            // append the book name plus ".xml" straight after it.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";

            return "";
        }


        /// <summary>
        /// 导出指定账套包括科目、辅助核算、核算项目、凭证等相关会计信息
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="bookId">账套ID</param>
        /// <param name="AcctName">账套名字</param>
        /// <param name="extInfo">账套附加信息，如：200606 year+period</param>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            // Returns "True" on success; otherwise it stops at the first failing stage and returns
            // a short code that names the stage, ending in "url" when the download failed and
            // "data" when parsing or writing failed. Sections written before the failure stay in
            // the file.
            string sResult = "";
            string sPara;

            // 提取指定账套
            sPara = Program.IP + "/getacct?userid=" + userId + "&etype=" + iType + "&username=" + curUsername;
            // One WebClient serves every request in this method; each OpenRead call is given a
            // full URL, so the BaseAddress set here does not change where later calls go.
            WebClient wc4acct = new WebClient();
            wc4acct.BaseAddress = sPara;
            wc4acct.Encoding = System.Text.Encoding.UTF8;
            wc4acct.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream resultStream4acct = null;
            StreamReader readStream4acct = null;
            try
            {
                resultStream4acct = wc4acct.OpenRead(sPara);
                readStream4acct = new StreamReader(resultStream4acct);
                sResult = Regex.Unescape(readStream4acct.ReadToEnd());
            }
            catch (Exception ex12)
            {
                return "账套信息url";
            }

            // 创建XML导出文件
            string[] arrTemp = extInfo.Split('\t');
            JObject joExtInfo = new JObject();
            string strMonth = string.Empty;
            string strCurYear = string.Empty;
            string strEndMonth = string.Empty;
            string strEndYear = string.Empty;
            try
            {
                // extInfo must look like "yyyymm\tyyyymm". For "202003\t202112" this gives a start
                // of month 03 in 2020 and an end of month 12 in 2021. A missing tab or a shorter
                // value throws here, and the method returns "账套信息data".
                strMonth = arrTemp[0].Substring(4, 2);
                strCurYear = arrTemp[0].Substring(0, 4);
                strEndMonth = arrTemp[1].Substring(4, 2);
                strEndYear = arrTemp[1].Substring(0, 4);
                joExtInfo["beginMonth"] = strMonth;
                joExtInfo["beginYear"] = strCurYear;
                joExtInfo["endMonth"] = strEndMonth;
                joExtInfo["endYear"] = strEndYear;
                joExtInfo["companyname"] = AcctName;
                // This creates the XML file and the xmldoc instance that every later Append method
                // reloads, so it must succeed before any other section is written.
                CreateExportXMLFile(AcctName, joExtInfo);
            }
            catch (Exception ex12)
            {
                return "账套信息data";
            }

            int iStartYear = Convert.ToInt32(strCurYear);
            int iStartMonth = Convert.ToInt32(strMonth);
            int iEndYear = Convert.ToInt32(strEndYear);
            int iEndMonth = Convert.ToInt32(strEndMonth);
            // Periods are packed as year * 100 + month, so 2020/03 becomes 202003 and the range
            // can be walked as integers.
            int iStartPeriod = iStartYear * 100 + iStartMonth;     
            int iLastPeriod = iEndYear * 100 + iEndMonth;

            // 提取科目信息
            sPara = Program.IP + "/getsubject?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            try
            {
                resultStream4acct = wc4acct.OpenRead(sPara);
                readStream4acct = new StreamReader(resultStream4acct);
                sResult = Regex.Unescape(readStream4acct.ReadToEnd());
            }
            catch (Exception ex12)
            {
                return "科目信息url";
            }
            // Backslashes left after unescaping become spaces so that JSON parsing does not read
            // them as escapes.
            sResult = sResult.Replace("\\", " ");
            // Every "None" in the subject reply is removed here, including any inside names; the
            // other replies only replace "None," with "null,".
            sResult = sResult.Replace("None", "");
            int iMaxLevel = 0;
            string AcctLvStr = "";

            JArray jsonAccounts = new JArray();

            try
            {
                jsonAccounts = JArray.Parse(sResult);
                // This must run before the voucher and balance steps: it rebuilds dctKMFZHS and
                // dctACCTNAME and works out the level data passed on to the next call.
                AppendAccountToXML(AcctName, jsonAccounts, ref iMaxLevel, ref AcctLvStr);
                // Uses the maximum level and the level-length string that the previous call
                // returned through its ref parameters.
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);
            }
            catch (Exception ex12)
            {
                return "科目信息data";
            }

            // 币别信息
            sPara = Program.IP + "/getcurrency?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            try
            {
                resultStream4acct = wc4acct.OpenRead(sPara);
                readStream4acct = new StreamReader(resultStream4acct);
                sResult = Regex.Unescape(readStream4acct.ReadToEnd());
            }
            catch (Exception ex12)
            {
                return "币别url";
            }
            try
            {
                // An empty currency reply is not an error; the currency section is then left out
                // of the file.
                if (sResult != "")
                {
                    JArray jsonCurs = JArray.Parse(sResult);
                    AppendCurrencyToXML(AcctName, jsonCurs);
                }
            }
            catch (Exception ex12)
            {
                return "币别data";
            }

            // 核算项目导出
            sPara = Program.IP + "/getassistitem?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            // Reset before the download so an empty reply still leaves an empty dictionary for the
            // voucher and balance lookups, not one left over from an earlier export.
            dctASSISTITEMS = new Dictionary<string, string>();
            try
            {
                resultStream4acct = wc4acct.OpenRead(sPara);
                readStream4acct = new StreamReader(resultStream4acct);
                sResult = Regex.Unescape(readStream4acct.ReadToEnd());
            }
            catch (Exception ex12)
            {
                return "辅助核算信息url";
            }
            sResult = sResult.Replace("\\", " ");
            // A bare None followed by a comma is not valid JSON; turning it into null lets
            // JArray.Parse accept the reply.
            sResult = sResult.Replace("None,", "null,");
            try
            {
                if (sResult.Length > 0)
                {
                    jsonAccounts = JArray.Parse(sResult);
                    dctASSISTITEMS = GetAssistItems(jsonAccounts);
                }
            }
            catch (Exception ex12)
            {
                return "辅助核算信息data";
            }

            // Writes the voucher column list and the empty VOUCHERRECORDS element that
            // AppendVoucherToXML later looks up by path, so it must come before the period loop.
            AppendVoucherHeaderToXML(AcctName);
            // Walks every period from start to end inclusive, one request per period. The counter
            // steps through month values such as 13 that are not real; the check below skips them.
            for (int iPeriod = iStartPeriod; iPeriod <= iLastPeriod; iPeriod++)
            {
                // 凭证信息
                int iYear = Convert.ToInt32((iPeriod.ToString().Substring(0, 4)));
                int iMonth = Convert.ToInt32((iPeriod.ToString().Substring(4, 2)));
                // After December the counter reaches month 13, and here it jumps to January of the
                // next year. For example, 202012 + 1 = 202013 becomes 202101, and the loop's
                // increment then moves on from 202101.
                if (iMonth >= 13)
                {
                    iPeriod = (iYear + 1) * 100 + 1;//调到下一年的期初
                    iYear++;
                    iMonth = 1;
                }
                string sPeriod = iPeriod.ToString();
                // The period is sent in the packed yyyymm form, such as "202101".
                sPara = Program.IP + "/getvoucher?bookid=" + bookId + "&period=" + sPeriod + "&etype=" + iType + "&username=" + curUsername;
                try
                {
                    resultStream4acct = wc4acct.OpenRead(sPara);
                    readStream4acct = new StreamReader(resultStream4acct);
                    sResult = Regex.Unescape(readStream4acct.ReadToEnd());
                }
                catch (Exception ex21)
                {
                    return "凭证url";
                }
                sResult = sResult.Replace("\\", " ");
                sResult = sResult.Replace("None,", "null,");
                try
                {
                    if (sResult != "")
                    {
                        // The reply passes through Program.jsonString before it is parsed; a
                        // failure in either step returns "凭证data".
                        sResult = Program.jsonString(sResult);
                        jsonAccounts = JArray.Parse(sResult);
                        AppendVoucherToXML(AcctName, jsonAccounts);
                    }
                }
                catch (Exception ex22)
                {
                    return "凭证data";
                }
            }

            // 获取余额信息
            sPara = Program.IP + "/getbalanceinit?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            try
            {
                resultStream4acct = wc4acct.OpenRead(sPara);
                readStream4acct = new StreamReader(resultStream4acct);
                sResult = Regex.Unescape(readStream4acct.ReadToEnd());
            }
            catch (Exception ex31)
            {
                return "余额信息url";
            }
            // Unlike the other replies, backslashes are not replaced here; only "None," becomes
            // "null,".
            sResult = sResult.Replace("None,", "null,");
            try
            {
                if (sResult != "")
                {
                    jsonAccounts = JArray.Parse(sResult);
                    // The balances are stamped with the start period, whose year and month are
                    // written into every balance record.
                    AppendInitBalanceToXML(AcctName, jsonAccounts, iStartPeriod);
                }
            }
            catch (Exception ex32)
            {
                return "余额信息data";
            }

            // 固定资产
            // 卡片类别（计算折旧用）
            sPara = Program.IP + "/getfixedassetstype?bookid=" + bookId + "&etype=" + iType + "&username=" + curUsername;
            try
            {
                resultStream4acct = wc4acct.OpenRead(sPara);
                readStream4acct = new StreamReader(resultStream4acct);
                sResult = Regex.Unescape(readStream4acct.ReadToEnd());
            }
            catch (Exception ex31)
            {
                return "固定资产类别url";
            }
            sResult = sResult.Replace("\\", " ");
            sResult = sResult.Replace("None,", "null,");
            try
            {
                // There is no empty-reply check here, so an empty fixed-asset category reply fails
                // to parse and returns "固定资产类别data".
                jsonAccounts = JArray.Parse(sResult);
                AppendFixedAssetTypesToXML(AcctName, jsonAccounts);
            }
            catch (Exception ex32)
            {
                return "固定资产类别data";
            }

            // 卡片数据
            sPara = Program.IP + "/getfixedassets?bookid=" + bookId + "&etype=" + iType + "&period=" + iLastPeriod + "&username=" + curUsername;
            // Asset cards are requested for the last period of the range only, not for each
            // period.
            try
            {
                resultStream4acct = wc4acct.OpenRead(sPara);
                readStream4acct = new StreamReader(resultStream4acct);
                sResult = Regex.Unescape(readStream4acct.ReadToEnd());
            }
            catch (Exception ex31)
            {
                return "固定资产卡片信息url";
            }
            sResult = sResult.Replace("\\", " ");
            sResult = sResult.Replace("None,", "null,");
            try
            {
                if (sResult != "")
                {
                    jsonAccounts = JArray.Parse(sResult);
                    AppendFixedAssetsToXML(AcctName, jsonAccounts);
                }
            }
            catch (Exception ex32)
            {
                return "固定资产卡片信息data";
            }
            // The string "True" marks success; every other return value is a stage code.
            return "True";
        }
        #endregion

        #region 程序自定义函数
        #region 科目信息
        /// <summary>
        /// 追加账户信息到本地XML文件
        /// </summary>
        /// <param name="FileName">导出文件名称</param>
        /// <param name="oAccounts">账户信息</param>
        /// <param name="iMaxLevel">科目最大级次</param>
        /// <param name="AcctLvStr">科目级次字符串</param>
        private void AppendAccountToXML(string FileName, JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            // Reloads the file that CreateExportXMLFile saved, so this section is appended to the
            // header written there.
            xmldoc.Load(GetExportFileName(FileName));
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xn, "ACCTFIELD", Program.ACCTFIELD);

            //处理子元素 
            XmlElement xe = xmldoc.CreateElement("ACCTRECORDS");

            // Maps each level to the full code length first seen for that level; entry 0 is set to
            // 0.
            Dictionary<int, int> iLvLen = new Dictionary<int, int>();
            bool IsNewAcct = Program.CheckIsNewACCT(oAccounts, "SubjectCode");

            iMaxLevel = 0;
            AcctLvStr = "";
            // Both dictionaries are rebuilt on each call, so they only hold the subjects of the
            // book being exported.
            iLvLen[0] = 0;
            dctKMFZHS = new Dictionary<string, string>();
            dctACCTNAME = new Dictionary<string, string>();

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject ele = (JObject)oAccounts[i];
                string sAccountCode = ele["SubjectCode"].ToString();
                string sAccountName = ele["SubjectName"].ToString();
                string sAccountLevel = ele["SubjectLevel"].ToString();
                string sAccountFzhs = ele["SubjectItemClass"].ToString();
                string sMeasurement = ele["SubjectUnit"].ToString();
                string sIsAmt = "False";
                string sIsTxDw = "False";   // 是否往来单位
                string sAccountCurr = ele["SubjectCurrency"].ToString();
                string sFX = ele["SubjectDirection"].ToString();
                string isNum = ele["SubjectQuantity"].ToString();
                // An empty list of assist classes arrives as the text "[]" and is stored as an
                // empty string, so the subject counts as having no assist accounting.
                if (sAccountFzhs == "[]")
                {
                    sAccountFzhs = "";
                }
                if (sAccountFzhs == "往来单位")
                {
                    sIsTxDw = "True";
                }
                // Direction "1" maps to debit "D"; any other value, including an empty one, maps
                // to credit "C".
                if (sFX == "1")
                {
                    sFX = "D";
                }
                else
                {
                    sFX = "C";
                }


                // Only the first subject found at a new, higher level extends the level string, so
                // subjects must arrive with each level first seen in rising order. For example,
                // codes 1001 (level 1), 100101 (level 2) and 10010101 (level 3) give lengths 4, 6,
                // 8 and the string "4,2,2". A jump from level 1 straight to level 3 finds no entry
                // for level 2 and throws.
                if (Convert.ToInt32(sAccountLevel) > iMaxLevel)
                {
                    iMaxLevel = Convert.ToInt32(sAccountLevel);
                    // The code is trimmed before its length is taken, so stray spaces do not
                    // change the level widths.
                    iLvLen[iMaxLevel] = sAccountCode.Trim().Length;
                    if (iMaxLevel == 1)
                        AcctLvStr = iLvLen[iMaxLevel].ToString();
                    else
                        AcctLvStr = AcctLvStr + "," + (iLvLen[iMaxLevel] - iLvLen[iMaxLevel - 1]);
                }
                //科目辅助核算
                if (sAccountFzhs != "")
                    dctKMFZHS[sAccountCode] = sAccountFzhs;

                // Any non-empty quantity field marks the subject as tracking quantities, whatever
                // its value.
                if (isNum != null && isNum != "")
                    sIsAmt = "True";

                // Each subject becomes one tab-separated ACCT record, with a trailing tab after
                // the last field. Its columns are trimmed code, level, name with tabs removed,
                // subject category, direction, unit, currency, quantity flag, counterparty flag
                // and assist class.
                Program.AppendXMLNode(xmldoc, xe, "ACCT", sAccountCode.Trim() + "\t" +
                    sAccountLevel + "\t" +
                    Program.TrimTabKey(sAccountName) + "\t" +
                    Program.GetKMLBByKMDM(sAccountCode, sAccountName, IsNewAcct) + "\t" +   // 账户类别
                    sFX + "\t" +
                    sMeasurement + "\t" +
                    sAccountCurr + "\t" +
                    sIsAmt + "\t" +
                    sIsTxDw + "\t" +
                    sAccountFzhs + "\t"
                    );
            }
            // The records element is attached only after the loop, so a failure partway through
            // the loop leaves no subject records in the saved file.
            xn.AppendChild(xe);
            xmldoc.Save(GetExportFileName(FileName));
        }

        /// <summary>
        /// 追加账户辅助核算目录信息到本地XML文件
        /// </summary>
        /// <param name="FileName">目录XML文件名称</param>
        /// <param name="iMaxLevel">账户最大级次</param>
        /// <param name="AcctStr">账户级次联码字符串</param>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            xmldoc.Load(GetExportFileName(FileName));
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            // ACCTLEVEL holds the deepest level and ACCTACL holds the per-level code widths, such
            // as "4,2,2".
            Program.AppendXMLNode(xmldoc, xn, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, xn, "ACCTACL", AcctStr);

            xmldoc.Save(GetExportFileName(FileName));
        }

        /// <summary>
        /// 创建XML导出文件
        /// </summary>
        /// <param name="FileName">导出文件名称</param>
        /// <param name="oBaseInfo">基本信息</param>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            //声明XML对象
            xmldoc = new XmlDocument();
            //加入XML的声明段落 
            XmlDeclaration xmldecl;
            // Declares UTF-8, so the Chinese names and column titles are written as UTF-8 text.
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            //加入一个根元素 
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);

            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");

            // The book name is written as both AISNAME and COMANYNAME.
            Program.AppendXMLNode(xmldoc, xn, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, xn, "COMANYNAME", FileName);

            // STARTDATE is the first day of the start month; for 2020 and "03" it becomes
            // "20200301".
            Program.AppendXMLNode(xmldoc, xn, "STARTDATE", oBaseInfo["beginYear"].ToString() + oBaseInfo["beginMonth"].ToString() + "01");
            int StartYear = Convert.ToInt32(oBaseInfo["beginYear"].ToString());
            int StartMonth = Convert.ToInt32(oBaseInfo["beginMonth"].ToString());
            // The month is converted to an int and back, so "03" is written as "3"; CURRPERIOD
            // below works the same way.
            Program.AppendXMLNode(xmldoc, xn, "STARTPERIOD", StartMonth.ToString());

            int CurrYear = Convert.ToInt32(oBaseInfo["endYear"].ToString());
            Program.AppendXMLNode(xmldoc, xn, "CURRYEAR", CurrYear.ToString());
            int CurrMonth = Convert.ToInt32(oBaseInfo["endMonth"].ToString());
            Program.AppendXMLNode(xmldoc, xn, "CURRPERIOD", CurrMonth.ToString());
            Program.AppendXMLNode(xmldoc, xn, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, xn, "SOFTNAME", "好会计");
            Program.AppendXMLNode(xmldoc, xn, "SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, xn, "ISNEW", "1");
            Program.AppendXMLNode(xmldoc, xn, "PERIODBYMONTH", "1");
            Program.AppendXMLNode(xmldoc, xn, "CLOSED", "1");
            Program.AppendXMLNode(xmldoc, xn, "CASHACCT", "1001");
            Program.AppendXMLNode(xmldoc, xn, "BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, xn, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, xn, "DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, xn, "EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, xn, "EARNDIVACCT", "3104");

            string sDBType = "XQY.Normal";
            Program.AppendXMLNode(xmldoc, xn, "DBTYPE", sDBType);
            Program.AppendXMLNode(xmldoc, xn, "PERIODCOUNT", "12");

            // Gregorian leap-year rule, applied to the start year only. For example, 2000 and 2020
            // are leap years and 1900 is not.
            bool isLeapYear = (StartYear % 400 == 0) || (StartYear % 4 == 0 && StartYear % 100 != 0);
            for (int i = 1; i <= 12; i++)
            {
                if (i == 1 || i == 3 || i == 5 || i == 7 || i == 8 || i == 10 || i == 12)
                {
                    // Months with 31 days. Each PERIODn value is "n,first day,last day", so month
                    // 3 of 2020 gives "3,20200301,20200331". Months below 10 get a leading zero in
                    // the dates.
                    Program.AppendXMLNode(xmldoc, xn, "PERIOD" + i.ToString(), i + "," + StartYear + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + StartYear + (i > 9 ? i.ToString() : "0" + i.ToString()) + "31");
                }
                else if (i == 2)
                {
                    if (isLeapYear)
                        Program.AppendXMLNode(xmldoc, xn, "PERIOD2", "2," + StartYear + "0201," + StartYear + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, xn, "PERIOD2", "2," + StartYear + "0201," + StartYear + "0228");
                }
                else
                {
                    // The remaining months (4, 6, 9, 11) end on day 30. All twelve periods use the
                    // start year, even when the exported range ends in a later year.
                    Program.AppendXMLNode(xmldoc, xn, "PERIOD" + i.ToString(), i + "," + StartYear + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + StartYear + (i > 9 ? i.ToString() : "0" + i.ToString()) + "30");
                }
            }
            // Saving here creates the file; every later Append method depends on it existing.
            xmldoc.Save(GetExportFileName(FileName));
        }
        #endregion
        #region 凭证信息
        /// <summary>
        /// 追加凭证文件头信息到本地XML文件
        /// </summary>
        /// <param name="FileName">文件名称</param>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(GetExportFileName(FileName));
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            // Lists the column titles, comma separated; each VOUCHER record below fills these
            // columns in the same order, separated by tabs.
            Program.AppendXMLNode(xmldoc, xn, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称");

            // Saved empty now; AppendVoucherToXML finds this element by the path
            // //EXPDATA//VOUCHERRECORDS and adds records to it for each period.
            XmlElement xe = xmldoc.CreateElement("VOUCHERRECORDS");
            xn.AppendChild(xe);

            xmldoc.Save(GetExportFileName(FileName));
        }

        /// <summary>
        /// 追加币别信息到本地XML文件
        /// </summary>
        /// <param name="FileName">导出文件名称</param>
        /// <param name="ja">币别信息</param>
        private void AppendCurrencyToXML(string FileName, JArray ja)
        {
            xmldoc.Load(GetExportFileName(FileName));
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            // Each currency record is code, name, base-currency flag and a literal "*" for the
            // conversion method, each followed by a tab.
            Program.AppendXMLNode(xmldoc, xn, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");

            XmlElement xe = xmldoc.CreateElement("CURRECORDS");
            dctCURS = new Dictionary<string, string>();
            for (int i = 0; i < ja.Count; i++)
            {
                JObject ele = (JObject)ja[i];
                Program.AppendXMLNode(xmldoc, xe, "CUR", ele["CurrCode"].ToString() + "\t"
                    + ele["CurrName"].ToString() + "\t"
                    + ele["CurrBasic"].ToString() + "\t*\t");
            }
            xn.AppendChild(xe);

            xmldoc.Save(GetExportFileName(FileName));
        }
        /// <summary>
        /// 追加凭证信息到本地XML文件
        /// </summary>
        /// <param name="FileName">文件名称</param>
        /// <param name="oAccounts">凭证信息</param>
        private void AppendVoucherToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(GetExportFileName(FileName));
            // Unlike the other sections, vouchers go into the existing VOUCHERRECORDS element, so
            // the calls for successive periods add to one list in period order.
            XmlNode xn = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject ele = (JObject)oAccounts[i];

                string sKMFZHS = "";
                string astCode = "";
                string astName = "";
                string astSpec = "";
                string astUnit = "";

                string sBillDate = "";
                string sSummary = ele["VoucherSummary"].ToString();
                string sBillType = ele["VoucherWord"].ToString();
                string sBillID = ele["VoucherNumber"].ToString();
                string sTpye = ele["VoucherCurrency"].ToString();
                string sRate = ele["VoucherExchange"].ToString();
                string sAcctCode = ele["VoucherCode"].ToString().Trim();
                // Empty amounts default to 0. An empty original-currency amount is filled in
                // further below.
                Decimal dDe = Convert.ToDecimal(ele["VoucherMoneyFor"].ToString() == "" ? "0" : ele["VoucherMoneyFor"]);
                Decimal dDeLocal = Convert.ToDecimal(ele["VoucherDeMoney"].ToString() == "" ? "0" : ele["VoucherDeMoney"]);
                Decimal dCrLocal = Convert.ToDecimal(ele["VoucherCrMoney"].ToString() == "" ? "0" : ele["VoucherCrMoney"]);
                Decimal dNum = Convert.ToDecimal(ele["VoucherQuantity"].ToString() == "" ? "0" : ele["VoucherQuantity"]);
                Decimal dPrice = Convert.ToDecimal(ele["VoucherPrice"].ToString() == "" ? "0" : ele["VoucherPrice"]);
                string sChecker = ele["VoucherPrepare"].ToString();
                string sChecker1 = ele["VoucherAudit"].ToString();
                string sBooker = ele["VoucherCarry"].ToString();
                string sAttachments = ele["VoucherAttached"].ToString();
                string isYJZ = ele["VoucherIsCarry"].ToString();

                string sSettlement = ele["VoucherClear"].ToString();
                string sSettleNo = ele["VoucherClearNum"].ToString();

                string sEntryNo = ele["VoucherEntryNo"].ToString();
                string sAssInfo = ele["VoucherBackInfo"].ToString();
                string sItemClass = ele["VoucherItemClass"].ToString();
                string sLongDate = ele["VoucherData"].ToString();

                // Only subjects with an assist class are in dctKMFZHS. For the rest, TryGetValue
                // leaves sKMFZHS null, and a null is written as an empty string when the record is
                // joined.
                if (dctKMFZHS.TryGetValue(sAcctCode, out sKMFZHS))
                {
                    // The voucher's item-class field is used as the key into the assist-item
                    // dictionary.
                    string sTempAssistID = sItemClass;
                    //用ASSISTITEMID取代码、名称、规格、计量单位
                    GetAssisItemFromID(sTempAssistID, ref dctASSISTITEMS, ref astCode, ref astName, ref astSpec, ref astUnit);
                }
                // When the voucher names an assist item but the subject has an assist class and
                // the item cannot be resolved to both a code and a name, a placeholder "00" item
                // is written so the record still carries an item.
                if (sItemClass != "")
                {
                    if (sKMFZHS != null && (astCode == "" || astName == ""))
                    {
                        astCode = "00";
                        astName = "空（请修改）";
                    }
                }
                else
                {
                    // A voucher without an item class never carries an assist class, even when its
                    // subject has one.
                    sKMFZHS = "";  // 标记为无辅助核算则赋空值
                }

                // 毫秒数转成正确时间
                DateTime time = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                long lTime = long.Parse(sLongDate) * 10000;
                TimeSpan toNow = new TimeSpan(lTime);
                DateTime dtResult = time.Add(toNow);

                // The voucher's period is taken from the month of its date, not from the period
                // that was requested.
                sBillDate = string.Format("{0:yyyy-MM-dd}", dtResult);
                int iMonth = dtResult.Month;

                if (sTpye == "") { sTpye = "RMB"; }
                // A missing currency defaults to "RMB" and a rate of "0" becomes "1"; an empty
                // rate string stays empty.
                if (sRate == "0") { sRate = "1"; }
                // A zero original-currency amount is filled in from the local sides. For example,
                // debit 100 and credit 0 give 100.
                if (dDe == 0) dDe = dDeLocal + dCrLocal;


                if (isYJZ == "") { isYJZ = "False"; }
                // A missing entry number falls back to the 1-based position of the line within
                // this period's reply.
                if (sEntryNo == "") { sEntryNo = (i + 1).ToString(); }
                // One VOUCHER record per line. Settlement method and settlement number are always
                // written empty, and the assist code, name, size and unit end the record.
                Program.AppendXMLNode(xmldoc, xn, "VOUCHER",
                    iMonth.ToString() + "\t" +                   //期间
                    sBillDate + "\t" +                           //日期
                    sBillType + "\t" +                           //凭证字
                    sBillID + "\t" +                             //凭证号
                    sSummary + "\t" +                             //摘要
                    sAcctCode + "\t" +                               //科目代码
                    sTpye + "\t" +                                   //货币代码
                    sRate + "\t" +                                   //汇率
                    dDe + "\t" +                                     //原币
                    dDeLocal + "\t" +                                //借方
                    dCrLocal + "\t" +                                //贷方
                    dNum + "\t" +                                    //数量
                    dPrice + "\t" +                                  //单价
                    sChecker + "\t" +                             //制单人
                    sChecker1 + "\t" +                             //审核人
                    sBooker + "\t" +                      //过账人
                    sAttachments + "\t" +                              //附单据数
                    isYJZ + "\t" +                                     //已记账
                    "\t" +                              //结算方式
                    "\t" +                             //结算号
                    sEntryNo + "\t" +                           //分录号
                    sKMFZHS + "\t" +                         //核算项目类别
                    astCode + "\t" +
                    astName + "\t" +
                    astSpec + "\t" +
                    astUnit + "\t"
                    );
            }
            xmldoc.Save(GetExportFileName(FileName));
        }
        #endregion

        /// <summary>
        /// 追加初始余额信息到本地XML文件
        /// </summary>
        /// <param name="FileName">文件名</param>
        /// <param name="oAccounts">余额信息列表</param>
        /// <param name="StartPeriod">启用期</param>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            xmldoc.Load(GetExportFileName(FileName));
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            // The column titles listed here are followed, in order, by the assist code, name, size
            // and unit in each record.
            Program.AppendXMLNode(xmldoc, xn, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称");

            // The year and month are split from the packed start period, so 202003 gives year 2020
            // and month 3 on every record.
            int CurrYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int CurrMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));

            XmlElement xe = xmldoc.CreateElement("BALRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject ele = (JObject)oAccounts[i];

                string sCode = ele["BalanceCode"].ToString();
                string sBz = ele["BalanceCurrency"].ToString();
                Decimal jfbwlj = ele["BalanceDeCurrFor"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceDeCurrFor"]);
                Decimal jflj = ele["BalanceDeCurr"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceDeCurr"]);
                Decimal jfljNum = ele["BalanceDeCurrNum"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceDeCurrNum"]);
                Decimal dfbwlj = ele["BalanceCrCurrFor"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceCrCurrFor"]);
                Decimal dflj = ele["BalanceCrCurr"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceCrCurr"]);
                Decimal dfljNum = ele["BalanceCrCurrNum"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceCrCurrNum"]);
                Decimal jfymwj = ele["BalanceDeEndFor"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceDeEndFor"]);
                Decimal jfymj = ele["BalanceDeEnd"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceDeEnd"]);
                Decimal jfymjNum = ele["BalanceDeEndNum"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceDeEndNum"]);
                Decimal dfymwj = ele["BalanceCrEndFor"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceCrEndFor"]);
                Decimal dfymj = ele["BalanceCrEnd"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceCrEnd"]);
                Decimal dfymjNum = ele["BalanceCrEndNum"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceCrEndNum"]);
                Decimal jfymwc = ele["BalanceDeBeginFor"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceDeBeginFor"]);
                Decimal jfymc = ele["BalanceDeBegin"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceDeBegin"]);
                Decimal jfymcNum = ele["BalanceDeBeginNum"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceDeBeginNum"]);
                Decimal dfymwc = ele["BalanceCrBeginFor"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceCrBeginFor"]);
                Decimal dfymc = ele["BalanceCrBegin"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceCrBegin"]);
                Decimal dfymcNum = ele["BalanceCrBeginNum"].ToString() == "" ? 0 : Convert.ToDecimal(ele["BalanceCrBeginNum"]);
                string sItemClass = ele["BalanceItemClass"].ToString();

                string sKMFZHS = "";
                string astCode = "";
                string astName = "";
                string astSpec = "";
                string astUnit = "";
                // Rows with an empty subject code are skipped and write nothing.
                if (sCode == null || sCode == "")
                { }
                else
                {
                    if (sBz == "") sBz = "RMB";
                    // The assist item is looked up only when the subject has an assist class and
                    // the row names an item; the placeholder rule below then works the same way as
                    // for vouchers.
                    if (dctKMFZHS.TryGetValue(sCode, out sKMFZHS))
                    {
                        if (sItemClass != "")
                        {
                            //用ASSISTITEMID取代码、名称、规格、计量单位
                            GetAssisItemFromID(sItemClass, ref dctASSISTITEMS, ref astCode, ref astName, ref astSpec, ref astUnit);
                        }
                    }
                    if (sItemClass != "")
                    {
                        if (sKMFZHS != null && (astCode == "" || astName == ""))
                        {
                            astCode = "00";
                            astName = "空（请修改）";
                        }
                    }
                    else
                    {
                        sKMFZHS = "";  // 标记为无辅助核算则赋空值
                    }

                    // Two records are written per row: this one with the row's currency,
                    // defaulting to "RMB", and a second one below with the currency "*" and the
                    // same amounts. In both, the opening credit balances are negated, so 1000 is
                    // written as -1000, while every other amount keeps its sign.
                    Program.AppendXMLNode(xmldoc, xe, "BAL",
                        CurrYear.ToString() + "\t" +                    //会计年度
                        CurrMonth.ToString() + "\t" +                   //会计期间
                        sCode + "\t" +                          //科目代码
                        sBz + "\t" +                            //币种
                        jfbwlj.ToString() + "\t" +                         //原币本期借方发生额
                        jflj.ToString() + "\t" +                           //本位币本期借方发生额
                        jfljNum.ToString() + "\t" +                          //本期借方数量
                        dfbwlj.ToString() + "\t" +                         //原币本期贷方发生额
                        dflj.ToString() + "\t" +                           //本位币本期贷方发生额
                        dfljNum.ToString() + "\t" +                          //本期贷方数量
                        jfymwj.ToString() + "\t" +                         //原币期末借方余额
                        jfymj.ToString() + "\t" +                          //本位币期末借方余额
                        jfymjNum.ToString() + "\t" +                         //期末借方数量
                        dfymwj.ToString() + "\t" +                         //原币期末贷方余额
                        dfymj.ToString() + "\t" +                        //本位币期末贷方余额
                        dfymjNum.ToString() + "\t" +                         //期末贷方数量
                        jfymwc.ToString() + "\t" +                            //原币期初借方余额
                        jfymc.ToString() + "\t" +                              //本位币期初借方余额
                        jfymcNum.ToString() + "\t" +                              //期初借方数量
                        (dfymwc * -1).ToString() + "\t" +            //原币期初贷方余额
                        (dfymc * -1).ToString() + "\t" +               //本位币期初贷方余额
                        dfymcNum.ToString() + "\t" +                        //期初贷方数量
                        sKMFZHS + "\t" +                        //核算项目类别
                        astCode + "\t" +                              //核算项目编码
                        astName + "\t" +                              //核算项目名称
                        astSpec + "\t" +
                        astUnit + "\t");

                    // 有时候少了币种为人民币的记录，强行补写一条
                    Program.AppendXMLNode(xmldoc, xe, "BAL",
                        CurrYear.ToString() + "\t" +                    //会计年度
                        CurrMonth.ToString() + "\t" +                   //会计期间
                        sCode + "\t" +                          //科目代码
                        "*\t" +                            //币种
                        jfbwlj.ToString() + "\t" +                         //原币本期借方发生额
                        jflj.ToString() + "\t" +                           //本位币本期借方发生额
                        jfljNum.ToString() + "\t" +                          //本期借方数量
                        dfbwlj.ToString() + "\t" +                         //原币本期贷方发生额
                        dflj.ToString() + "\t" +                           //本位币本期贷方发生额
                        dfljNum.ToString() + "\t" +                          //本期贷方数量
                        jfymwj.ToString() + "\t" +                         //原币期末借方余额
                        jfymj.ToString() + "\t" +                          //本位币期末借方余额
                        jfymjNum.ToString() + "\t" +                         //期末借方数量
                        dfymwj.ToString() + "\t" +                         //原币期末贷方余额
                        dfymj.ToString() + "\t" +                        //本位币期末贷方余额
                        dfymjNum.ToString() + "\t" +                         //期末贷方数量
                        jfymwc.ToString() + "\t" +                            //原币期初借方余额
                        jfymc.ToString() + "\t" +                              //本位币期初借方余额
                        jfymcNum.ToString() + "\t" +                              //期初借方数量
                        (dfymwc * -1).ToString() + "\t" +            //原币期初贷方余额
                        (dfymc * -1).ToString() + "\t" +               //本位币期初贷方余额
                        dfymcNum.ToString() + "\t" +                        //期初贷方数量
                        sKMFZHS + "\t" +                        //核算项目类别
                        astCode + "\t" +                              //核算项目编码
                        astName + "\t" +                              //核算项目名称
                        astSpec + "\t" +
                        astUnit + "\t");
                }
            }
            // All balance records are attached only after the loop finishes.
            xn.AppendChild(xe);

            xmldoc.Save(GetExportFileName(FileName));
        }

        /// <summary>
        /// (固定资产)卡片类别
        /// </summary>
        /// <param name="FileName">文件名称</param>
        /// <param name="oAccounts">资产列表</param>
        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(GetExportFileName(FileName));
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xn, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");

            XmlElement xe = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            // A fixed "00" category named "空" is always written first; asset cards with an empty
            // category name are given the name "空" below, so they match this entry.
            Program.AppendXMLNode(xmldoc, xe, "FIXEDASSETSGROUP", "00\t空\t年限平均\t5\t");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject ele = (JObject)oAccounts[i];

                // The ratio is scaled to a percentage, so 0.05 is written as 5.
                Decimal fjzl = Convert.ToDecimal(ele["FRatio"]) * 100;

                // One record per category: code, name, the method text as received, and the
                // percentage.
                Program.AppendXMLNode(xmldoc, xe, "FIXEDASSETSGROUP", ele["FCode"].ToString() + "\t" +
                    ele["FName"].ToString() + "\t" +
                    ele["FMethod"].ToString() + "\t" +
                    fjzl.ToString() + "\t"
                    );

            }
            xn.AppendChild(xe);
            xmldoc.Save(GetExportFileName(FileName));
        }

        /// <summary>
        /// (固定资产)卡片信息
        /// </summary>
        /// <param name="FileName">文件名</param>
        /// <param name="array">(固定资产)数组</param>
        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            xmldoc.Load(GetExportFileName(FileName));
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xn, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);

            XmlElement xe = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            Dictionary<string, Dictionary<string, string>> dic = new Dictionary<string, Dictionary<string, string>>();
            for (int i = 0; i < array.Count; i++)
            {

                JObject ele = (JObject)array[i];
                Dictionary<string, string> item = new Dictionary<string, string>();

                // 折旧费用比率(本月折旧额比率) 改成5%的格式，原为5，与本期折旧额一致
                double cbl = Convert.ToDouble(ele["FixedRatio"].ToString());
                // Accepts either form of the ratio: 5 becomes 0.05, while 0.05 is left as it is. A
                // value of exactly 1 is kept as 1.
                if (cbl > 1)
                    cbl = cbl / 100;
                string ZJFY = cbl.ToString();

                // 资产编号
                string FixedAssetsCode = ele["FixedNumber"].ToString();
                // 资产名称
                string FixedAssetsName = Program.TrimTabKey(ele["FixedName"].ToString());
                // 资产类别名称
                string TypeName = ele["FixedType"].ToString();
                // 使用部门名称
                string DepartName = ele["FixedDepartment"].ToString();

                // 开始计提日期
                string sdate = ele["FixedBeginData"].ToString().Substring(0, 4);
                // The begin date must be at least six characters in yyyymm form; "202003" becomes
                // "2020-03-01".
                string mdate = ele["FixedBeginData"].ToString().Substring(4, 2);
                string sAccountData = sdate + "-" + mdate + "-01";

                // 是否正常计提折旧
                string fixedState = ele["FixedState"].ToString();
                // Only the exact text "True" counts as normal depreciation; any other value,
                // including "true", is written as "不正常".
                if (fixedState == "True")
                    fixedState = "正常";
                else
                    fixedState = "不正常";

                // 预计使用年限（月）
                double GJDate = int.Parse(ele["FixedDeadline"].ToString());

                // 累计折旧贷方科目
                string CreditSubject = ele["FixedSubjectF"].ToString().Split(' ')[0];
                // 折旧(摊销费用)
                string DebitSubject = ele["FixedSubjectD"].ToString().Split(' ')[0];
                // 固定资产贷方科目
                string AssetsDebitSubject = ele["FixedSubjectDF"].ToString().Split(' ')[0];

                // 固定资产原值
                Decimal AuxiliaryOriginalValue = Convert.ToDecimal(ele["FixedOriginal"]);

                // 开始折旧日期
                string startDepreciationDate = ele["FixedBeginDepraciation"].ToString();
                // 已计提月份
                string sFixedPeriods = ele["FixedPeriods"].ToString();
                // 月折旧额（元）
                string ydjje = ele["FixedMonthDepraciation"].ToString();

                // Empty category and department names become "空", and empty elapsed periods become
                // "0", so those columns are never blank.
                if (TypeName == "")
                {
                    TypeName = "空";
                }
                if (DepartName == "")
                {
                    DepartName = "空";
                }
                if (sFixedPeriods == "")
                {
                    sFixedPeriods = "0";
                }
                // The years-usable column is always empty and the depreciation method is always
                // the fixed text "平均年限法", whatever the card says. The subject columns hold only
                // the text before the first space of each field.
                Program.AppendXMLNode(xmldoc, xe, "FIXEDASSETS",
                    FixedAssetsCode + "\t" +                 //卡片编号
                    FixedAssetsName + "\t" +                                       //资产名称
                    TypeName + "\t" +                                //类别名称
                    DepartName + "\t" +                                       //使用部门
                    sAccountData + "\t" +                                      //开始使用年月
                    "" + "\t" +                                      //可使用年数
                    fixedState + "\t" +                                          //计提属性
                    "平均年限法" + "\t" +                               //折旧方法
                    GJDate.ToString() + "\t" +                                      //预计使用年限
                    ZJFY + "\t" +                                    //折旧费用比率
                    CreditSubject + "\t" +                               //累计折旧贷方科目
                    DebitSubject + "\t" +                               //折旧(摊销费用)
                    AssetsDebitSubject + "\t" +                               //固定资产贷方科目
                    AuxiliaryOriginalValue.ToString() + "\t" +                               //固定资产原值
                    sFixedPeriods + "\t" +                                      //已计提月份
                    startDepreciationDate + "\t" +                                      //开始折旧日期
                    ydjje + "\t" +                                      //月折旧额（元）
                    ""
                      );

            }
            xn.AppendChild(xe);
            xmldoc.Save(GetExportFileName(FileName));
        }

        #endregion
        /// <summary>
        /// 字典，查找辅助核算名称编码和助记码
        /// </summary>
        /// <param name="sID">ID</param>
        /// <param name="dctItems">字典对象</param>
        /// <param name="sItemCode">核算项目编码</param>
        /// <param name="sItemName">核算项目名称</param>
        /// <param name="spec">规格型号</param>
        /// <param name="unit">计量单位</param>
        /// <returns></returns>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode, ref string sItemName, ref string spec, ref string unit)
        {
            string sIssue = "";
            // Returns false and leaves all four ref values as they were when the id is unknown;
            // the callers then fall back to the "00" placeholder.
            if (dctItems.TryGetValue(sID, out sIssue))
            {
                sIssue = dctItems[sID];
                // Values are stored as class, code, name, size and unit joined by tabs; index 0
                // (the class) is skipped, and indexes 1 to 4 fill the ref values.
                string[] arrTemp = Regex.Split(sIssue, "\t", RegexOptions.IgnoreCase);
                sItemCode = arrTemp[1];
                sItemName = arrTemp[2];
                spec = arrTemp[3];
                unit = arrTemp[4];
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Builds the lookup that GetAssisItemFromID reads, keyed by item id; when an id repeats,
        /// the later item replaces the earlier one.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dctItems = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject ele = (JObject)jA[i];
                // The ?. calls make missing fields empty, so each value always splits into five
                // tab-separated parts for GetAssisItemFromID.
                dctItems[ele["ItemId"].ToString()] = ele["ItemClass"]?.ToString() + "\t" + ele["ItemCode"]?.ToString() + "\t" + ele["ItemName"]?.ToString() + "\t" + ele["ItemSize"]?.ToString() + "\t" + ele["ItemUnit"]?.ToString();
            }
            return dctItems;
        }

        /// <summary>
        /// 取得导出文件路径，文件须位于数据文件目录内
        /// </summary>
        /// <param name="FileName">导出文件名称</param>
        /// <returns>导出文件路径</returns>
        private string GetExportFileName(string FileName)
        {
            string sFile = FilePath + FileName + ".xml";
            // Both paths are made absolute first, so ".." segments in the book name are resolved
            // before the check.
            string sBase = Path.GetFullPath(FilePath);
            // Because the base keeps its trailing backslash, the file must lie inside the user's
            // folder itself, not in a sibling folder whose name starts the same way. A name that
            // resolves outside it throws, and when this happens during file creation ExportOneAcct
            // returns "账套信息data".
            if (!Path.GetFullPath(sFile).StartsWith(sBase, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("导出文件路径无效", "FileName");
            return sFile;
        }
    }
}
