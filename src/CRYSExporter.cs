/*
 * Exports one account book at a time from the HTTP service at Program.IP into a tab-delimited XML
 * file at FilePath + book name + ".xml". Login must run first: it caches the user name, fills the
 * book list and sets FilePath, which every later request and file path relies on. ExportOneAcct
 * then fetches book info, subjects, currencies, per-month vouchers, opening balances, asset types
 * and assets, in that order, and hands each JSON reply to an Append...ToXML method. Each of those
 * methods reloads the shared xmldoc from disk, adds its section under EXPDATA and saves it again.
 * CreateExportXMLFile creates the file and must come before the others. AppendAccountToXML fills
 * dctKMFZHS and dctACCTNAME, which the voucher, balance and asset steps read later.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObvaLor;
using System.Drawing;


namespace ObvaLor
{
    /// <summary>
    /// One instance keeps the login state, the open XML document and the subject lookups in fields
    /// between calls, so one book's export is built across many method calls that share this state.
    /// </summary>
    public class CRYSExporter : IAcctExporter
    {
        /// <summary>
        /// Sent as the etype query parameter on every request this class makes, including the
        /// verification image and login.
        /// </summary>
        public static int iType = 34;
        /// <summary>
        /// Appended as the username parameter to every data URL and used as the folder name in
        /// FilePath.
        /// </summary>
        private string curUsername;
        private string curPassword;
        /// <summary>
        /// Assigned only on Login's success path; it ends in a backslash so the book name and
        /// ".xml" can be appended directly.
        /// </summary>
        private string FilePath;
        /// <summary>
        /// Replaced by a new document in CreateExportXMLFile; every Append method reloads it from
        /// the saved file before editing.
        /// </summary>
        private XmlDocument xmldoc;
        private XmlElement xmlelem;
        /// <summary>
        /// Subject name to code, rebuilt per book in AppendAccountToXML; only the fixed-asset
        /// subject name is ever stored, and AppendFixedAssetsToXML reads it back.
        /// </summary>
        private Dictionary<string, string> dctACCTNAME;
        /// <summary>
        /// Subject code (as received, untrimmed) to its auxiliary item class; only subjects with a
        /// non-empty class get an entry. Voucher and balance rows use it to decide whether their
        /// item fields apply.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS;
        /// <summary>
        /// Passed by ref to GetAssisItemFromID from the balance step, where the raw
        /// BalanceItemClass text is the lookup key.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS = new Dictionary<string, string>();
        private Dictionary<string, string> dctASSISTITEMSV;
        private Dictionary<int, string> dctCURS;


        /// <summary>
        /// 显示验证码图片  
        /// </summary>
        /// <param name="pbVerify"></param>
        /// <returns></returns>
        public bool DisplayVerifyPic(ref System.Windows.Forms.PictureBox pbVerify)
        {
            // Requests the verification image for this exporter type with a three-second timeout;
            // GetResponse is not wrapped, so a network failure throws to the caller.
            string url = Program.IP + "/getverifypic?etype=" + iType.ToString();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = "Mozilla/6.0 (MSIE 6.0; Windows NT 5.1; Natas.Robot)";
            request.Timeout = 3000;

            //对方服务器返回的是JPG图片，所以别以为只有htm,html才是网页，其实JPG也是一样的，只是它不是文本文件而已，还有CSS,JS其实也都一样的
            WebResponse res = request.GetResponse();
            if (res.ContentType.ToLower().StartsWith("image/"))
            {
                using (Stream stream = res.GetResponseStream())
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
        /// 登录，先登录后更新账户类别
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="lvAcct"></param>
        /// <param name="enterpriseno"></param>
        /// <param name="verifycode"></param>
        /// <returns></returns>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {

            // Cached before the request so later export URLs carry the user name even though
            // FilePath is set only after success.
            curUsername = username;
            curPassword = password;

            // Username and password are URL-escaped; the verification code is appended as typed.
            string loginurl = Program.IP + "/login?loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&verifycode=" + verifycode + "&etype=" + iType.ToString();
            string rs;
            try
            {
                // Any exception from the login call is shown in a message box and reported as
                // "LoginZWY"; the list view is not touched on this path.
                rs = CommonUtils.CommonLogin(loginurl);       
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }
            
            // A reply of exactly "555" is treated as bad credentials. Any other reply is parsed as
            // a JSON array of books, so a non-array reply throws out of Login.
            if (rs == "555")
            {
                MessageBox.Show("融易算账号密码不正确");
                return "LoginFail";
            }
            JArray oLoginReturn = JArray.Parse(rs);
            //账户列表

            lvAcct.Items.Clear();
            // BeginUpdate/EndUpdate keep the list from repainting once per added row.
            lvAcct.BeginUpdate();
            for(int i=0;i<oLoginReturn.Count;i++)
            {
                JObject oRA = (JObject)oLoginReturn[i];
                // Column layout per row: text is FDBBookId, then a running number, the book name,
                // FDBUserId, and "start\tcurrent" periods.
                ListViewItem oItem = new ListViewItem { Text = oRA["FDBBookId"].ToString() };

                // Newlines in the book name become spaces so the name fits in one list cell.
                string sAcctName = oRA["FDBName"].ToString().Replace('\n',' ');
                string sDateStart = oRA["FDBStartData"].ToString();
                string sDateCurrent = oRA["FDBCurrentData"].ToString();
                string sstartState = oRA["FDBStartState"].ToString();
                string sAcctId = oRA["FDBUserId"].ToString();

                // The number counts every server row, including skipped ones, so visible numbering
                // can have gaps: if the second row has a start state, the listed rows show 1 and
                // 3.
                oItem.SubItems.Add((i+1).ToString());   //自设账套序号
                oItem.SubItems.Add(sAcctName);
                oItem.SubItems.Add(sAcctId);
                // A non-empty FDBStartState skips the row; its subitems were already built, but
                // the item is never added to the list.
                if (sstartState != "")
                {
                    continue;
                }
                // Missing periods get defaults: both empty gives "199701\t199701", and an empty
                // current period copies the start period.
                if (sDateStart == "")
                    sDateStart = "199701";
                if (sDateCurrent == "")
                    sDateCurrent = sDateStart;

                oItem.SubItems.Add(sDateStart + "\t" + sDateCurrent);

                //必须要有账期信息 2013.10.08
                lvAcct.Items.Add(oItem);
            }
            lvAcct.EndUpdate();


            //全局变量初始化
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            // Empty string means success; a failed login returns earlier and leaves any previous
            // FilePath unchanged.
            return "";

        }

        /// <summary>
        /// 导出一个账套
        /// </summary>
        /// <returns></returns>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            // One buffer is reused for every reply below; each stage overwrites it.
            string sJson = "";
            string[] ss = extInfo.Split('\t');
            string accoutMonth = "";
            string accoutYear = "";
            string accountEndingMonth = "";
            string accountEndingYear = "";
            // Every endpoint takes bookid, userId, etype and username; before Login has run,
            // curUsername is null and concatenates as an empty value.
            string urlStr = Program.IP + "/getacct?bookid=" + bookId + "&userId=" + userId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            //curUsername这个用户名即使key
            WebClient wc = new WebClient();
            // One WebClient serves all the requests of this export.
            wc.BaseAddress = urlStr;
            wc.Encoding = Encoding.UTF8;
            wc.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream s = null;
            StreamReader sr = null;
            try
            {
                // Regex.Unescape turns backslash escape sequences in the reply into the characters
                // they stand for before the JSON is parsed.
                s = wc.OpenRead(urlStr);
                sr = new StreamReader(s);
                sJson = Regex.Unescape(sr.ReadToEnd());
                
            }
            catch (Exception e1)
            {
                // Each failure returns a short stage label and ends the export at once. Sections
                // already saved stay in the file.
                return "账套信息url";
            }

            int iStartYear = 0;
            int iStartMonth = 0;
            int iEndYear = 0;
            int iEndMonth = 0;
            //账套信息           
            int iStartTotal = 0;
            int iEndTotal = 0;
            JArray jA;
            JObject oBaseInfo;
            string AcctStartStr = string.Empty;
            try
            {
                // Only the first array element is read. AcctStartData and AcctCurrentData must be
                // yyyyMM text; a shorter or non-numeric value throws and yields the data error.
                jA = JArray.Parse(sJson);
                oBaseInfo = (JObject)jA[0];

                accoutMonth = oBaseInfo["AcctStartData"].ToString().Substring(4, 2);
                accoutYear = oBaseInfo["AcctStartData"].ToString().Substring(0, 4);
                accountEndingMonth = oBaseInfo["AcctCurrentData"].ToString().Substring(4, 2);
                accountEndingYear = oBaseInfo["AcctCurrentData"].ToString().Substring(0, 4);
                iStartYear = Convert.ToInt32(accoutYear);
                iStartMonth = Convert.ToInt32(accoutMonth);
                iEndYear = Convert.ToInt32(accountEndingYear);
                iEndMonth = Convert.ToInt32(accountEndingMonth);

                // Periods are packed as year*100+month, so year 2019 month 3 packs to 201903; the
                // voucher loop and later requests iterate over these packed values.
                iStartTotal = iStartYear * 100 + iStartMonth;
                iEndTotal = iEndYear * 100 + iEndMonth;

                // tmp carries the parsed pieces to CreateExportXMLFile, which starts a new file
                // under this book name and overwrites any earlier export of the same name.
                JObject tmp = new JObject();
                tmp["AcctStartData"] = oBaseInfo["AcctStartData"].ToString();
                tmp["beginMonth"] = iStartMonth.ToString();
                tmp["beginYear"] = iStartYear.ToString();
                tmp["endMonth"] = iEndMonth.ToString();
                tmp["endYear"] = iEndYear.ToString();
                tmp["companyname"] = AcctName;
                CreateExportXMLFile(AcctName, tmp);
                AcctStartStr = iEndTotal.ToString();
            }

            catch (Exception e2)
            {
                return "账套信息data";
            }



            urlStr = Program.IP + "/getsubject?bookid=" + bookId + "&userId=" + userId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            //科目信息
            try
            {
                s = wc.OpenRead(urlStr);
                sr = new StreamReader(s);
                sJson = Regex.Unescape(sr.ReadToEnd());
                
            }
            catch (Exception e1)
            {
                return "科目信息data";
            }
            // Backslashes left after unescaping become spaces, and every occurrence of the text
            // None is deleted, including any inside string values, before parsing.
            sJson = sJson.Replace("\\", " ");
            sJson = sJson.Replace("None", "");
            
            int iMaxLevel = 0;
            string AcctLvStr = "";
            try
            {
                jA = JArray.Parse(sJson);
                // AppendAccountToXML must run first: it produces the level count and code-length
                // list that AppendSubjectInfoToXML writes, and it rebuilds the subject lookups
                // that the voucher, balance and asset steps read.
                AppendAccountToXML(AcctName, jA, out iMaxLevel, out AcctLvStr);
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);
            }

            catch (Exception e2)
            {
                return "科目信息data";
            }
            

            //币别信息
            urlStr = Program.IP + "/getcurrency?bookid=" + bookId + "&userId=" + userId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                s = wc.OpenRead(urlStr);
                sr = new StreamReader(s);
                sJson = Regex.Unescape(sr.ReadToEnd());               
            }
            catch (Exception e1)
            {
                return "币别url";
            }
            sJson = sJson.Replace("\\", " ");
            // Here only "None," (with its comma) becomes null; a None with no comma after it stays
            // as it is.
            sJson = sJson.Replace("None,", "null,");
            //20190617 币别信息可为空
            try
            {
                // An empty reply skips the currency section entirely, so neither CURFIELD nor
                // CURRECORDS is written.
                if (sJson.Length > 0)
                {
                    jA = JArray.Parse(sJson);
                    AppendCurrencyToXML(AcctName, jA); 
                }

            }

            catch (Exception e2)
            {
                return "币别data";
            }

            // The VOUCHERRECORDS container is created once, before the loop, because
            // AppendVoucherToXML finds it by XPath and appends into it.
            AppendVoucherHeaderToXML(AcctName);

            // Walks packed periods and jumps from month 13 to January of the next year. With start
            // 201811 and end 201902 the requests go to 201811, 201812, then 201813 becomes 201901,
            // then 201902. The bound is checked before the jump, so an end of 201812 stops at
            // 201813.
            for (int i = iStartTotal; i <= iEndTotal; i++)
            {
                int tYear = Convert.ToInt32(i.ToString().Substring(0, 4));
                int tMonth = Convert.ToInt32(i.ToString().Substring(4, 2));
                if (tMonth >= 13)
                {
                    i = (tYear + 1) * 100 + 1;
                    tYear++;
                    tMonth = 1;
                }

                // The period parameter uses the adjusted packed value, so a wrapped month requests
                // the January period.
                urlStr = Program.IP + "/getvoucher?bookid=" + bookId + "&userId=" + userId + "&period=" + i.ToString() + "&etype=" + iType.ToString() + "&username=" + curUsername;
                try
                {
                    s = wc.OpenRead(urlStr);
                    sr = new StreamReader(s);
                    sJson = Regex.Unescape(sr.ReadToEnd());
                }
                catch (Exception e1)
                {
                    return "凭证信息url";
                }
                sJson = sJson.Replace("\\", " ");
                sJson = sJson.Replace("None,", "null,");
                //凭证信息允许为空 2013.08.12
                try
                {
                    // An empty reply means a month without vouchers; a non-empty reply passes
                    // through Program.jsonString before it is parsed.
                    if (sJson != "")
                    {
                        sJson = Program.jsonString(sJson);
                        jA = JArray.Parse(sJson);
                        // Only the month number is passed, so vouchers from different years of one
                        // book get the same period numbers in the output.
                        AppendVoucherToXML(AcctName, jA, tMonth);
                    }


                }
                catch (Exception e2)
                {
                    return "凭证信息data";
                }

            }

            urlStr = Program.IP + "/getbalanceinit?bookid=" + bookId + "&userId=" + userId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            // 取科目余额信息
            try
            {
                s = wc.OpenRead(urlStr);
                sr = new StreamReader(s);
                sJson = Regex.Unescape(sr.ReadToEnd());
            }
            catch (Exception e1)
            {
                return "余额信息url";
            }
            // Unlike the other stages, backslashes are not replaced with spaces in this reply.
            sJson = sJson.Replace("None,", "null,");

            try
            {
                if (sJson != "")
                {
                    jA = JArray.Parse(sJson);
                    // The packed start period is passed so that every balance row is stamped with
                    // the book's start year and month.
                    AppendInitBalanceToXML(AcctName, jA, iStartTotal);

                }

            }
            catch (Exception e2)
            {
                return "余额信息data";
            }
            
            urlStr = Program.IP + "/getfixedassetstype?bookid=" + bookId + "&userId=" + userId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            //取的固定资产类别信息
            try
            {
                s = wc.OpenRead(urlStr);
                sr = new StreamReader(s);
                sJson = Regex.Unescape(sr.ReadToEnd());

            }
            catch (Exception e1)
            {
                return "固定资产类别url";
            }
            sJson = sJson.Replace("\\", " ");
            sJson = sJson.Replace("None,", "null,");
            try
            {
                // There is no empty-reply check here, so an empty body fails parsing and ends the
                // export with the type data error.
                jA = JArray.Parse(sJson);
                AppendFixedAssetTypesToXML(AcctName, jA);
            }
            catch (Exception e2)
            {
                return "固定资产类别data";
            }
            
            // Assets are requested for the book's current (end) period only.
            urlStr = Program.IP + "/getfixedassets?bookid=" + bookId + "&userId=" + userId + "&etype=" + iType.ToString() + "&period=" + iEndTotal.ToString() + "&username=" + curUsername;
            //取的固定资产信息
            try
            {
                s = wc.OpenRead(urlStr);
                sr = new StreamReader(s);
                sJson = Regex.Unescape(sr.ReadToEnd());

            }
            catch (Exception e1)
            {
                // The same labels as the asset-type stage are returned here, for both the request
                // and the parse failure.
                return "固定资产类别url";
            }
            sJson = sJson.Replace("\\", " ");
            sJson = sJson.Replace("None,", "null,");
            //固定资产可以为空 2013.08.12
            try
            {
                if (sJson != "")
                {
                    jA = JArray.Parse(sJson);
                    AppendFixedAssetsToXML(AcctName, jA);
                }

            }
            catch (Exception e2)
            {
                return "固定资产类别data";
            }

            // Success is the string "True"; Login, by contrast, signals success with an empty
            // string.
            return "True";


        }


        /// <summary>
        /// 生成账户信息
        /// </summary>
        /// <param name="oAccounts"></param>
        private void AppendAccountToXML(string FileName, JArray oAccounts, out int iMaxLevel, out string AcctLvStr)
        {
            // The file must already exist from CreateExportXMLFile; the document is reloaded,
            // extended and saved again.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xmlnode = xmldoc.SelectSingleNode("EXPDATA");
            // Column header text comes from Program.ACCTFIELD; each ACCT row below must follow
            // that column order.
            Program.AppendXMLNode(xmldoc, xmlnode, "ACCTFIELD", Program.ACCTFIELD);
            //科目余额

            XmlElement xe11 = xmldoc.CreateElement("ACCTRECORDS");

            // Maps a level to the trimmed code length of the first subject seen at that level;
            // entry 0 is 0 so level 1's difference is its own length.
            Dictionary<int, int> dctCodeLength = new Dictionary<int, int>();
            // The result is passed to Program.GetKMLBByKMDM, which derives each subject's category
            // column.
            bool bIsNewACCT = Program.CheckIsNewACCT(oAccounts, "SubjectCode");
            iMaxLevel = 0;
            AcctLvStr = "";
            dctCodeLength[0] = 0;
            // These lookups are recreated for each book, so one book's subjects never leak into
            // another book's vouchers or assets.
            dctKMFZHS = new Dictionary<string, string>();
            dctACCTNAME = new Dictionary<string, string>();
            dctCURS = new Dictionary<int, string>();

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oA = (JObject)oAccounts[i];


                string SubjectCode = oA["SubjectCode"].ToString();
                string SubjectName = oA["SubjectName"].ToString();
                string SubjectLevel = oA["SubjectLevel"].ToString();
                string SubjectItemClass = oA["SubjectItemClass"].ToString();
                string SubjectUnit = oA["SubjectUnit"].ToString();
                string SubjectItemClassX = "False";
                string SubjectCurrency = oA["SubjectCurrency"].ToString();
                string SubjectDirection = oA["SubjectDirection"].ToString();
                string SubjectQuantity = oA["SubjectQuantity"].ToString();
                // The literal text "[]" (an empty JSON array) means the subject has no item class.
                if (SubjectItemClass == "[]")
                {
                    SubjectItemClass = "";
                }

                // Only this exact class text sets the ninth ACCT column to "True"; any other class
                // leaves it "False".
                if (SubjectItemClass == "其他往来")
                {
                    SubjectItemClassX = "True";
                }


                // A direction of "1" becomes debit "D"; any other value, including empty, becomes
                // credit "C".
                if (SubjectDirection == "1") SubjectDirection = "D"; else SubjectDirection = "C";
                if (SubjectCurrency == "") SubjectCurrency = "RMB";

                // A non-empty quantity value is written into the unit column, and the quantity
                // column becomes the flag "True".
                if (SubjectQuantity != "")
                {
                    SubjectUnit = SubjectQuantity;
                    SubjectQuantity = "True";
                }
                else
                {
                    SubjectQuantity = "False";
                }

                // A new deepest level records its code length and appends the step to AcctLvStr.
                // Codes of length 4, 6 and 8 at levels 1, 2 and 3 give "4,2,2". A jump of more
                // than one level throws KeyNotFoundException, which the caller reports as a
                // subject data error.
                if (Convert.ToInt32(SubjectLevel) > iMaxLevel)
                {
                    iMaxLevel = Convert.ToInt32(SubjectLevel);
                    dctCodeLength[iMaxLevel] = SubjectCode.Trim().Length;
                    if (iMaxLevel == 1)
                        AcctLvStr = dctCodeLength[iMaxLevel].ToString();
                    else
                        AcctLvStr = AcctLvStr + "," + (dctCodeLength[iMaxLevel] - dctCodeLength[iMaxLevel - 1]).ToString();
                }

                //2017-04-06 物业资产项目规格下的特殊处理
                if (SubjectName == "固定资产")
                {
                    // If several subjects carry this name, the last one seen wins; its code later
                    // replaces every fixed asset's account code.
                    dctACCTNAME[SubjectName] = SubjectCode;
                }
                

                // Stored under SubjectCode as received, without Trim, while the ACCT row writes
                // the trimmed code.
                if (SubjectItemClass != "")
                    dctKMFZHS[SubjectCode] = SubjectItemClass;
                // Ten tab-separated fields plus a trailing tab: code, level, name, category, D/C,
                // unit, currency, quantity flag, class flag and class text.
                Program.AppendXMLNode(xmldoc, xe11, "ACCT", SubjectCode.Trim() + "\t" + SubjectLevel + "\t" + Program.TrimTabKey(SubjectName) + "\t" +
                        Program.GetKMLBByKMDM(SubjectCode, SubjectName, bIsNewACCT) + "\t" + SubjectDirection + "\t" + SubjectUnit + "\t" +
                    SubjectCurrency + "\t" + SubjectQuantity + "\t" + SubjectItemClassX + "\t" + SubjectItemClass + "\t");
            }
            // The container is attached only after it has been filled.
            xmlnode.AppendChild(xe11);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes ACCTLEVEL (deepest level found) and ACCTACL (per-level code lengths such as
        /// "4,2,2") under EXPDATA, using the same load, modify and save cycle.
        /// </summary>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xmlnode = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc,xmlnode, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc,xmlnode, "ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 生成导出账套的账户信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oBaseInfo"></param>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            // A new document replaces the one left by the previous book, which is why this must be
            // the first write of every export.
            xmldoc = new XmlDocument();
            XmlDeclaration xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);

            // EXPDATA is the root that every later section looks up by name.
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);

            XmlNode xmlnode = xmldoc.SelectSingleNode("EXPDATA");

            //导出账套信息，假的,导回时按文件名字来            
            Program.AppendXMLNode(xmldoc, xmlnode, "AISNAME", FileName);
            // The book name fills both name elements, so the exported file carries no separate
            // company identity.
            Program.AppendXMLNode(xmldoc, xmlnode, "COMANYNAME", FileName);
            // "01" is appended to the yyyyMM start period to give a full yyyyMMdd start date.
            Program.AppendXMLNode(xmldoc, xmlnode, "STARTDATE", oBaseInfo["AcctStartData"].ToString() + "01");
            int StartYear = Convert.ToInt32(oBaseInfo["beginYear"].ToString());
            int StartMonth = Convert.ToInt32(oBaseInfo["beginMonth"].ToString());
            // STARTPERIOD holds only the month, while CURRYEAR and CURRPERIOD below hold the end
            // year and month.
            Program.AppendXMLNode(xmldoc, xmlnode, "STARTPERIOD", StartMonth.ToString());
            int CurrYear = Convert.ToInt32(oBaseInfo["endYear"].ToString());
            Program.AppendXMLNode(xmldoc, xmlnode, "CURRYEAR", CurrYear.ToString());
            int CurrMonth = Convert.ToInt32(oBaseInfo["endMonth"].ToString());
            Program.AppendXMLNode(xmldoc, xmlnode, "CURRPERIOD", CurrMonth.ToString());
            Program.AppendXMLNode(xmldoc, xmlnode, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, xmlnode, "SOFTNAME", "融易算");
            Program.AppendXMLNode(xmldoc, xmlnode, "SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, xmlnode, "ISNEW", "1");

            // The settings from here through DBTYPE are fixed constants, written the same way for
            // every book whatever its data.
            Program.AppendXMLNode(xmldoc, xmlnode, "PERIODBYMONTH", "1");
            Program.AppendXMLNode(xmldoc, xmlnode, "CLOSED", "1");
            Program.AppendXMLNode(xmldoc, xmlnode, "CASHACCT", "1001");
            Program.AppendXMLNode(xmldoc, xmlnode, "BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, xmlnode, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, xmlnode, "DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, xmlnode, "EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, xmlnode, "EARNDIVACCT", "3104");
            String paiZhaoFlag = "XQY.Normal";
            Program.AppendXMLNode(xmldoc, xmlnode, "DBTYPE", paiZhaoFlag);//Access 的值可以是： XQY.Normal：普通XQY格式账套; XQY.Pz:拍照XQY格式账套; XQY.Access:Access格式账套; XQY.MySql: MySql格式账套; XQY.MsSql: SQLSEVER格式账套; XQY.ACT：ACT单机版; XQY.Kernel：旗舰版; XQY.DBF：用友U8 DBF格式账套; XQY.T3DBF：用友T3 DBF格式账套; XQY.KP：金蝶KIS/KP plus SQLSERVER2000格式账套;

            // The book is described as having exactly twelve monthly periods.
            Program.AppendXMLNode(xmldoc, xmlnode, "PERIODCOUNT", "12");

            // Gregorian rule applied to the start year: divisible by 400, or by 4 but not by 100.
            // So 2000 is a leap year and 1900 is not.
            bool _isLeapYear = ((StartYear % 400 == 0) || ((StartYear % 4 == 0) && (StartYear % 100 != 0)));
            // Each PERIODn is "n,start,end" for the start year Y, e.g. "4,Y0401,Y0430". All twelve
            // use the start year even when the book spans later years.
            for (int i = 1; i <= 12; i++)
            {
                if (i == 1 || i == 3 || i == 5 || i == 7 || i == 8 || i == 10 || i == 12)
                {
                    // Months with 31 days; months below 10 get a leading zero so each date stays
                    // eight digits.
                    Program.AppendXMLNode(xmldoc, xmlnode, "PERIOD" + i.ToString(), i.ToString() + "," + StartYear.ToString() + (i > 9 ? i.ToString() : ("0" + i.ToString())) + "01," + StartYear.ToString() + (i > 9 ? i.ToString() : ("0" + i.ToString())) + "31");
                }
                else if (i == 2)
                {
                    // February ends on the 29th only in a leap start year.
                    if (_isLeapYear)
                        Program.AppendXMLNode(xmldoc, xmlnode, "PERIOD2", "2," + StartYear.ToString() + "0201," + StartYear.ToString() + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, xmlnode, "PERIOD2", "2," + StartYear.ToString() + "0201," + StartYear.ToString() + "0228");
                }
                else
                {
                    Program.AppendXMLNode(xmldoc, xmlnode, "PERIOD" + i.ToString(), i.ToString() + "," + StartYear.ToString() + (i > 9 ? i.ToString() : ("0" + i.ToString())) + "01," + StartYear.ToString() + (i > 9 ? i.ToString() : ("0" + i.ToString())) + "30");
                }

            }

            // Saved so the Append methods can reload the document from disk.
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 根据ID寻找核算项目名称
        /// </summary>
        /// <param name="sID"></param>
        /// <param name="dctItems"></param>
        /// <param name="sItemCode"></param>
        /// <param name="sItemName"></param>
        /// <param name="spec"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode,
            ref string sItemName, ref string spec, ref string unit)
        {
            // A hit returns true and fills the ref values from the stored value
            // "class\tcode\tname\tsize\tunit" (fields 1 to 4). A miss returns false and leaves
            // them unchanged.
            string realID;
            if (dctItems.TryGetValue(sID, out realID))
            {
                realID = dctItems[sID];
                // A stored value with fewer than five tab fields throws IndexOutOfRangeException
                // here.
                string[] aT = Regex.Split(realID, "\t", RegexOptions.IgnoreCase);
                sItemCode = aT[1];
                sItemName = aT[2];
                spec = aT[3];
                unit = aT[4];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keys are "class*code" and values are five tab-joined fields. A repeated key overwrites
        /// the earlier row, and a missing ItemClass or ItemCode throws because the key is built
        /// without the null-conditional.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dctItems = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject oA = (JObject)jA[i];
                string sData = dctItems[oA["ItemClass"].ToString() + "*" + oA["ItemCode"].ToString()] =
                      oA["ItemClass"]?.ToString() + "\t" +
                      oA["ItemCode"]?.ToString() + "\t" +
                      oA["ItemName"]?.ToString() + "\t" +
                      oA["ItemSize"]?.ToString() + "\t" +
                      oA["ItemUnit"]?.ToString();
            }
            return dctItems;
        }

        /// <summary>
        /// Same value layout, but the key is class and name joined with no separator, so class "A"
        /// with name "BC" and class "AB" with name "C" share the key "ABC".
        /// </summary>
        private Dictionary<string, string> GetAssistItemsForV(JArray jA)
        {
            Dictionary<string, string> dctItems = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject oA = (JObject)jA[i];
                string sData = dctItems[oA["ItemClass"].ToString() + oA["ItemName"].ToString()] =
                      oA["ItemClass"]?.ToString() + "\t" +
                      oA["ItemCode"]?.ToString() + "\t" +
                      oA["ItemName"]?.ToString() + "\t" +
                      oA["ItemSize"]?.ToString() + "\t" +
                      oA["ItemUnit"]?.ToString();
            }
            return dctItems;
        }


        /// <summary>
        /// 生成单个账套的的凭证头部标题
        /// </summary>
        /// <param name="FileName"></param>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            // Runs once per export, after the currencies and before the monthly voucher loop.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xmlnode = xmldoc.SelectSingleNode("EXPDATA");
            // Twenty-four header columns; each VOUCHER row written later follows this order and
            // adds two trailing fields, item size and unit.
            Program.AppendXMLNode(xmldoc, xmlnode, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额," +
                "贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称");

            //凭证头
            XmlElement xe14 = xmldoc.CreateElement("VOUCHERRECORDS");
            // Left empty here; AppendVoucherToXML later finds it with the XPath
            // //EXPDATA//VOUCHERRECORDS.
            xmlnode.AppendChild(xe14);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 生成单个账套币别信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ja"></param>
        private void AppendCurrencyToXML(string FileName, JArray ja)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xmlnode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, xmlnode, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");

            //币别
            XmlElement xe9 = xmldoc.CreateElement("CURRECORDS");
            // The RMB row is written first for every book; if the reply also lists RMB, it appears
            // a second time.
            Program.AppendXMLNode(xmldoc, xe9, "CUR", "RMB\t人民币\t1\t*\t");
            for (int i = 0; i < ja.Count; i++)
            {

                JObject oA = (JObject)ja[i];
                // CurrBasic fills the base-currency column, and the conversion column is the fixed
                // "*".
                Program.AppendXMLNode(xmldoc, xe9, "CUR", oA["CurrCode"].ToString() + "\t" +
                    oA["CurrName"].ToString() + "\t"
                    + oA["CurrBasic"].ToString() + "\t*\t");
            }

            xmlnode.AppendChild(xe9);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 生成账套的凭证信息
        /// </summary>
        /// <param name="oAccounts"></param>
        private void AppendVoucherToXML(string FileName, JArray oAccounts, int month)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            // The container from AppendVoucherHeaderToXML; if that step has not run, this lookup
            // returns null.
            XmlNode xmlnode = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oA = (JObject)oAccounts[i];

                string ItemClass = "";
                string ItemClassCode = "";
                string ItemClassName = "";
                string ItemClassSize = "";
                string ItemClassUnit = "";
                string VoucherSummary = oA["VoucherSummary"].ToString();
                string VoucherWord = oA["VoucherWord"].ToString();
                string VoucherNumber = oA["VoucherNumber"].ToString();
                string VoucherCurrency = oA["VoucherCurrency"].ToString();
                string VoucherExchange = oA["VoucherExchange"].ToString();
                string VoucherCode = oA["VoucherCode"].ToString().Trim();
                // An empty value or exactly "0.00" becomes 0; anything else is converted directly
                // from the JSON token, e.g. "12.50" gives 12.50.
                decimal VoucherMoneyFor = Convert.ToDecimal(oA["VoucherMoneyFor"].ToString() == "" || oA["VoucherMoneyFor"].ToString() == "0.00" ? "0" : oA["VoucherMoneyFor"]);
                decimal VoucherDeMoney = Convert.ToDecimal(oA["VoucherDeMoney"].ToString() == "" || oA["VoucherDeMoney"].ToString() == "0.00" ? "0" : oA["VoucherDeMoney"]);
                decimal VoucherCrMoney = Convert.ToDecimal(oA["VoucherCrMoney"].ToString() == "" || oA["VoucherCrMoney"].ToString() == "0.00" ? "0" : oA["VoucherCrMoney"]);
                decimal VoucherQuantity = Convert.ToDecimal(oA["VoucherQuantity"].ToString() == "" || oA["VoucherQuantity"].ToString() == "0.00" ? "0" : oA["VoucherQuantity"]);
                decimal VoucherPrice = Convert.ToDecimal(oA["VoucherPrice"].ToString() == "" || oA["VoucherPrice"].ToString() == "0.00" ? "0" : oA["VoucherPrice"]);

                string VoucherPrepare = oA["VoucherPrepare"].ToString();
                string VoucherAudit = oA["VoucherAudit"].ToString();
                string VoucherCarry = oA["VoucherCarry"].ToString();
                string VoucherAttached = oA["VoucherAttached"].ToString();
                string VoucherIsCarry = oA["VoucherIsCarry"].ToString();
                string VoucherClear = oA["VoucherClear"].ToString();
                string VoucherClearNum = oA["VoucherClearNum"].ToString();
                string VoucherEntryNo = oA["VoucherEntryNo"].ToString();
                string VoucherBackInfo = oA["VoucherBackInfo"].ToString();
                string VoucherItemClass = oA["VoucherItemClass"].ToString();
                // The date comes from the field named VoucherData and is written unchanged.
                string VoucherDate = oA["VoucherData"].ToString();

                //获取科目编码对应的辅助核算项目类别
                if (dctKMFZHS.TryGetValue(VoucherCode, out ItemClass))
                {
                    // For a subject with an item class, the text is split on '|' into code and
                    // name, e.g. "01|Shop" gives code "01" and name "Shop"; text with no '|'
                    // throws and is reported as a voucher data error.
                    if (VoucherItemClass != "")
                    {
                        //核算项目类别编码为ICC ，名称为ICName
                        ItemClassCode = VoucherItemClass.Split('|')[0];
                        ItemClassName = VoucherItemClass.Split('|')[1];
                    }

                }
                if (VoucherItemClass != "")
                {

                    // && binds tighter than ||, so this reads (class found and code empty) or
                    // (class found and name empty). When the subject has no class, TryGetValue set
                    // ItemClass to null and the placeholder is skipped.
                    if (ItemClass != null && ItemClassCode == "" || ItemClass != null && ItemClassName == "")
                    {
                        ItemClassCode = "000";
                        ItemClassName = "空（请修改）";
                    }
                }
                else
                {
                    // Without item text, the class column is blank even for a subject that has a
                    // class.
                    ItemClass = "";
                }
                // Only the month is written as the period; the year is not part of the row.
                int VoucherPeriod = month;

                if (VoucherCurrency == "")
                {
                    VoucherCurrency = "RMB";
                }

                // Only an exact "0" becomes "1"; an empty rate stays empty.
                if (VoucherExchange == "0")
                {
                    VoucherExchange = "1";
                }

                // A zero original amount is filled from the base amounts, e.g. debit 100 and
                // credit 0 give 100.
                if (VoucherMoneyFor == 0)
                {
                    VoucherMoneyFor = VoucherDeMoney + VoucherCrMoney;
                }
                //原币

                if (VoucherIsCarry == "")
                {
                    VoucherIsCarry = "False";  //此处与用友相反
                }

                if (VoucherEntryNo == "")
                {
                    // A missing entry number falls back to the 1-based position in this month's
                    // reply, not within its voucher: the third row gets "3".
                    VoucherEntryNo = (i + 1).ToString();
                }
                if (VoucherAttached == "")
                    VoucherAttached = "0";
                // The two empty fields after the posted flag fill the settlement-method and
                // settlement-number columns; the item size and unit are empty for every voucher.
                Program.AppendXMLNode(xmldoc, xmlnode, "VOUCHER", VoucherPeriod.ToString() + "\t" +
                    VoucherDate + "\t" +
                    VoucherWord + "\t" +
                    VoucherNumber + "\t" +
                    VoucherSummary + "\t" + VoucherCode + "\t" +
                    VoucherCurrency + "\t" + VoucherExchange + "\t" + VoucherMoneyFor.ToString() + "\t" + VoucherDeMoney.ToString() + "\t" +
                    VoucherCrMoney.ToString() + "\t" + VoucherQuantity.ToString() + "\t" + VoucherPrice.ToString() + "\t" +
                    VoucherPrepare + "\t" + VoucherAudit + "\t" + VoucherCarry + "\t" + VoucherAttached + "\t" + VoucherIsCarry + "\t\t\t"
                    + VoucherEntryNo + "\t" + ItemClass + "\t" + ItemClassCode + "\t" + ItemClassName + "\t" + ItemClassSize + "\t" + ItemClassUnit + "\t");
            }

            xmldoc.Save(FilePath + FileName + ".xml");
        }


        /// <summary>
        /// 生成账套的初始余额信息，科目余额信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        /// <param name="StartPeriod"></param>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xmlnode = xmldoc.SelectSingleNode("EXPDATA");
            // Twenty-five columns: year, month, code, currency, then current, closing and opening
            // amounts, each as original currency, base currency and quantity for debit and for
            // credit, then the item fields.
            Program.AppendXMLNode(xmldoc, xmlnode, "BALFIELD", "会计年度,会计期间,科目代码,货币代码," +
                "原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额," +
                "本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额," +
                "本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量," +
                "原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称");

            // Every balance row is stamped with the book's start year and month, taken from the
            // packed period.
            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            //科目余额
            XmlElement xe3 = xmldoc.CreateElement("BALRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oA = (JObject)oAccounts[i];
                string BalanceCode = oA["BalanceCode"].ToString();
                string BalanceCurrency = oA["BalanceCurrency"].ToString();

                // An empty value becomes 0; any other value is converted from the token and throws
                // if it is not numeric, which the caller reports as a balance data error.
                decimal BalanceDeCurrFor = oA["BalanceDeCurrFor"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceDeCurrFor"]); //原币本期借方发生额
                decimal BalanceDeCurr = oA["BalanceDeCurr"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceDeCurr"]); //本位币本期借方发生额
                decimal BalanceDeCurrNum = oA["BalanceDeCurrNum"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceDeCurrNum"]); //本期借方数量

                decimal BalanceCrCurrFor = oA["BalanceCrCurrFor"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceCrCurrFor"]); //原币本期贷方发生额
                decimal BalanceCrCurr = oA["BalanceCrCurr"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceCrCurr"]); //本位币本期贷方发生额
                decimal BalanceCrCurrNum = oA["BalanceCrCurrNum"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceCrCurrNum"]); //本期贷方数量

                decimal BalanceDeEndFor = oA["BalanceDeEndFor"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceDeEndFor"]); //原币期末借方余额
                decimal BalanceDeEnd = oA["BalanceDeEnd"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceDeEnd"]); //本位币期末借方余额
                decimal BalanceDeEndNum = oA["BalanceDeEndNum"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceDeEndNum"]); //期末借方数量

                decimal BalanceCrEndFor = oA["BalanceCrEndFor"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceCrEndFor"]); //原币期末贷方余额
                decimal BalanceCrEnd = oA["BalanceCrEnd"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceCrEnd"]); //本位币期末贷方余额
                decimal BalanceCrEndNum = oA["BalanceCrEndNum"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceCrEndNum"]); //期末贷方数量

                decimal BalanceDeBeginFor = oA["BalanceDeBeginFor"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceDeBeginFor"]); //原币期初借方余额
                decimal BalanceDeBegin = oA["BalanceDeBegin"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceDeBegin"]); //本位币期初借方余额
                decimal BalanceDeBeginNum = oA["BalanceDeBeginNum"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceDeBeginNum"]); //期初借方数量

                decimal BalanceCrBeginFor = oA["BalanceCrBeginFor"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceCrBeginFor"]); //原币期初贷方余额
                decimal BalanceCrBegin = oA["BalanceCrBegin"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceCrBegin"]); //本位币期初贷方余额
                decimal BalanceCrBeginNum = oA["BalanceCrBeginNum"].ToString() == "" ? 0 : Convert.ToDecimal(oA["BalanceCrBeginNum"]); //期初贷方数量

                string iCC = oA["BalanceItemClass"].ToString();

                // The code check comes after the amounts are parsed, so a bad amount in a row
                // without a code still ends the export.
                if ((BalanceCode == "") || (BalanceCode == null))
                { continue; }

                string iccd = "";
                string iccn = "";
                string sItemCode = "";
                string sItemName = "";
                string sItemSize = "";
                string sItemUnit = "";
                // A currency of "False" or empty becomes RMB.
                if (BalanceCurrency == "False")
                    BalanceCurrency = "RMB";
                if (BalanceCurrency == "")
                    BalanceCurrency = "RMB";
                // iccd receives the subject's class, or null when the subject has none, which
                // decides whether the placeholder below applies.
                if (dctKMFZHS.TryGetValue(BalanceCode, out iccd))
                {
                    // dctASSISTITEMS is never filled in this class, so this lookup finds nothing
                    // and the placeholder below is used.
                    if (iCC != "")
                        GetAssisItemFromID(iCC, ref dctASSISTITEMS,
                              ref sItemCode, ref sItemName, ref sItemSize, ref sItemUnit);
                }
                if (iCC != "")
                {
                    // Same precedence as in the voucher step: the placeholder applies only when
                    // the subject has a class; it uses code "001", while vouchers use "000".
                    if (iccd != null && sItemCode == "" || iccd != null && sItemName == "")
                    {
                        sItemCode = "001";
                        sItemName = "空（请修改）";
                    }
                }
                else
                {
                    // Without item text, the class column is blank.
                    iccd = "";
                }

                // Each source row produces two BAL rows with the same amounts: this one with the
                // real currency, and the next one with currency "*". The opening credit amounts
                // are negated in both, so 500 is written as -500.
                Program.AppendXMLNode(xmldoc, xe3, "BAL", iYear.ToString() + "\t" + iMonth.ToString() + "\t" + BalanceCode
                      + "\t" + BalanceCurrency + "\t" + BalanceDeCurrFor.ToString() + "\t" + BalanceDeCurr.ToString() + "\t" + BalanceDeCurrNum.ToString() + "\t" + BalanceCrCurrFor.ToString() +
                    "\t" + BalanceCrCurr.ToString() + "\t" + BalanceCrCurrNum.ToString() + "\t" + BalanceDeEndFor.ToString() + "\t" + BalanceDeEnd.ToString() + "\t" + BalanceDeEndNum.ToString()
                    + "\t" + BalanceCrEndFor.ToString() + "\t" + BalanceCrEnd.ToString() + "\t" + BalanceCrEndNum.ToString() + "\t" + BalanceDeBeginFor.ToString() + "\t" + BalanceDeBegin.ToString()
                    + "\t" + BalanceDeBeginNum.ToString() + "\t" + (BalanceCrBeginFor * -1).ToString() + "\t" +
                    (BalanceCrBegin * -1).ToString() + "\t" + BalanceCrBeginNum.ToString() + "\t"
                    + iccd + "\t" + sItemCode + "\t" + sItemName + "\t" + sItemSize + "\t" + sItemUnit + "\t");

                //非本位币需插入默认"*"行
                Program.AppendXMLNode(xmldoc, xe3, "BAL", iYear.ToString() + "\t" + iMonth.ToString() + "\t" + BalanceCode
                      + "\t*\t" + BalanceDeCurrFor.ToString() + "\t" + BalanceDeCurr.ToString() + "\t" + BalanceDeCurrNum.ToString() + "\t" + BalanceCrCurrFor.ToString() +
                    "\t" + BalanceCrCurr.ToString() + "\t" + BalanceCrCurrNum.ToString() + "\t" + BalanceDeEndFor.ToString() + "\t" + BalanceDeEnd.ToString() + "\t" + BalanceDeEndNum.ToString()
                    + "\t" + BalanceCrEndFor.ToString() + "\t" + BalanceCrEnd.ToString() + "\t" + BalanceCrEndNum.ToString() + "\t" + BalanceDeBeginFor.ToString() + "\t" + BalanceDeBegin.ToString()
                    + "\t" + BalanceDeBeginNum.ToString() + "\t" + (BalanceCrBeginFor * -1).ToString() + "\t" +
                    (BalanceCrBegin * -1).ToString() + "\t" + BalanceCrBeginNum.ToString() + "\t"
                    + iccd + "\t" + sItemCode + "\t" + sItemName + "\t" + sItemSize + "\t" + sItemUnit + "\t");
            }
            // Attached after the loop, so an empty reply still adds an empty BALRECORDS.
            xmlnode.AppendChild(xe3);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 生成单个账套信息的固定资产类别
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="oAccounts"></param>
        private void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            //固定资产卡片分组
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xmlnode = xmldoc.SelectSingleNode("EXPDATA");
            // The header element and the row elements below share the name FIXEDASSETSGROUP; the
            // rows sit inside FIXEDASSETSGROUPRECORDS.
            Program.AppendXMLNode(xmldoc, xmlnode, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");
            XmlElement xe4 = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {

                JObject oA = (JObject)oAccounts[i];
                // The depreciation method is the fixed text 平均年限法, and FRatio is copied as the
                // residual-rate column.
                Program.AppendXMLNode(xmldoc, xe4, "FIXEDASSETSGROUP", oA["FCode"].ToString() + "\t" + oA["FName"].ToString() + "\t平均年限法\t" + oA["FRatio"].ToString() + "\t");

            }
            xmlnode.AppendChild(xe4);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 生成单个账套信息的固定资产信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="array"></param>
        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xmlnode = xmldoc.SelectSingleNode("EXPDATA");
            //固定资产信息
            Program.AppendXMLNode(xmldoc, xmlnode, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement xe15 = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            Dictionary<string, Dictionary<string, string>> dctGDZCGROUPS = new Dictionary<string, Dictionary<string, string>>();
            foreach (JObject oA in array)
            {
                Dictionary<string, string> dctGROUPs = new Dictionary<string, string>();
                string FixedRatio = oA["FixedRatio"].ToString();
                string FixedNumber = oA["FixedNumber"].ToString();
                string FixedName = Program.TrimTabKey(oA["FixedName"].ToString());
                string FixedTypeID = oA["FixedType"].ToString();
                string FixedDepartment = oA["FixedDepartment"].ToString();
                string FixedBeginDate = oA["FixedBeginData"].ToString();
                string FixedState = oA["FixedState"].ToString();
                // Parsed with int.Parse, so a non-integer or empty deadline throws (reported as an
                // asset data error); the value is then stored as a double.
                double FixedDeadline = int.Parse(oA["FixedDeadline"].ToString());
                // Each subject field keeps the text before its first space, so "code name" becomes
                // "code"; a value with no space is kept whole.
                string AccountCode = oA["FixedSubjectF"].ToString().Split(' ')[0];
                string AccuCode = oA["FixedSubjectD"].ToString().Split(' ')[0];
                string ExpCode = oA["FixedSubjectDF"].ToString().Split(' ')[0];
                decimal FixedOriginal = Convert.ToDecimal(oA["FixedOriginal"]);
                string FixedBeginDeprecia = oA["FixedBeginDepraciation"].ToString();
                string FixedPeriods = oA["FixedPeriods"].ToString();
                // The lines after this override AccountCode with the code of the subject named
                // 固定资产 whenever AppendAccountToXML recorded one, so all assets share that account.
                string FixedMonthDepraciation = oA["FixedMonthDepraciation"].ToString();
                //设备新购置组-4103004之上级科目编号为固定资产-1601科目
                if (dctACCTNAME.TryGetValue("固定资产", out _))
                    AccountCode = dctACCTNAME["固定资产"];
                // Empty type, department and period values get the placeholders "空", "空" and "0"
                // before the row is written.
                if (FixedTypeID == "")
                {
                    FixedTypeID = "空";
                }
                if (FixedDepartment == "")
                {
                    FixedDepartment = "空";
                }
                if (FixedPeriods == "")
                {
                    FixedPeriods = "0";
                }
                // The sixth field is always empty and the method is fixed; the amount fields are
                // copied as received, apart from the decimal original value.
                Program.AppendXMLNode(xmldoc, xe15, "FIXEDASSETS", FixedNumber + "\t" + FixedName + "\t" + FixedTypeID + "\t" + FixedDepartment + "\t"
                    + FixedBeginDate + "\t" + "" + "\t" + FixedState + "\t" + "平均年限法" + "\t" + FixedDeadline.ToString() + "\t" + FixedRatio + "\t" +
                    AccountCode + "\t" + AccuCode + "\t" + ExpCode + "\t" + FixedOriginal.ToString() + "\t" + FixedPeriods + "\t" + FixedBeginDeprecia + "\t" + FixedMonthDepraciation + "\t");


            }
            // The container is attached after the loop; an empty array adds an empty
            // FIXEDASSETSRECORDS.
            xmlnode.AppendChild(xe15);
            // This is the last save of the export; ExportOneAcct returns "True" after it.
            xmldoc.Save(FilePath + FileName + ".xml");
        }
    }
}
