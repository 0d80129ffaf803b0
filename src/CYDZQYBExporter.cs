/*
 * Exports one accounting book from a remote bookkeeping service into a tab-delimited XML file
 * under a per-user folder. Login sends the credentials, fills a ListView with the returned books
 * and sets the output folder. ExportOneAcct then fetches, in a fixed order, the book header,
 * currencies, accounts, assist items, voucher-number groups, vouchers period by period, opening
 * balances and fixed assets. Each XML step reloads the file from disk, adds its nodes and saves it
 * again. Dictionary fields carry state between these steps: the currency map, padded account
 * codes, account assist classes and assist items built by earlier steps are read by the voucher
 * and balance steps. So the account step must run before those two.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace ObvaLor
{
    /// <summary>
    /// Implements IAcctExporter for this service. An instance keeps login state and lookup
    /// dictionaries across calls, so the dictionaries filled while exporting one book stay in place
    /// until a later export rebuilds them.
    /// </summary>
    public class CYDZQYBExporter : IAcctExporter
    {
        /// <summary>
        /// Set by Login. Every request URL in ExportOneAcct sends it as the username parameter, and
        /// it also names the per-user output folder.
        /// </summary>
        private string curUsername; 
        /// <summary>
        /// Stored by Login next to the user name. Only the login URL sends the password.
        /// </summary>
        private string curPassword;
        /// <summary>
        /// Output folder set at the end of Login, with a trailing backslash. Each XML step writes
        /// FilePath + FileName + ".xml", so Login must run before ExportOneAcct.
        /// </summary>
        private string FilePath;
        /// <summary>
        /// Working document shared by the XML steps. CreateExportXMLFile builds it fresh, and each
        /// later step reloads it from disk with Load, which discards whatever was left in memory.
        /// </summary>
        private XmlDocument xmldoc;
        /// <summary>
        /// Root EXPDATA element created by CreateExportXMLFile.
        /// </summary>
        private XmlElement xmlelem;
        /// <summary>
        /// Filled by AppendVoucherNumToXML, mapping each FGroupID to its FName.
        /// </summary>
        private Dictionary<string, string> dctVoucherNum; //凭证号字典
        /// <summary>
        /// Sent as the etype query parameter on the login and on every export request.
        /// </summary>
        private int iType = 998;
        /// <summary>
        /// Login resets this to false. When it is true, ExportOneAcct adds ver20=1 and the custid
        /// value to the book request.
        /// </summary>
        private bool bVer20 = false;
        /// <summary>
        /// When true, ExportOneAcct adds new20=1 to the book request.
        /// </summary>
        private bool newVer20 = false;
        /*
        1标准版
        2新会计准则
        3民非
        */
        private int KJType = 1;
        /// <summary>
        /// Maps an account's full number, as the service sends it before any padding, to its assist
        /// class name. The voucher and balance steps look it up before they turn codes into padded
        /// form.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS = new Dictionary<string, string>();
        /// <summary>
        /// Maps the service's account ID to the code written to the XML, which is the padded code
        /// when padding was applied. No step shown here clears it.
        /// </summary>
        private Dictionary<string, string> dctACCTNAME = new Dictionary<string, string>(); //供应链科目ID
        /// <summary>
        /// Maps an assist item ID to the string "class\tcode\tname\tspec\tunit". GetAssistItems
        /// builds it, and GetAssisItemFromID and GetAssistItemNameByCode read it.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS = new Dictionary<string, string>();
        /// <summary>
        /// Maps a currency name to "code\trate". AppendCurrencyToXML rebuilds it; account export
        /// reads the code, and AppendVoucherToXML2 matches the rate.
        /// </summary>
        private Dictionary<string, string> dctCur = new Dictionary<string, string>();
        /// <summary>
        /// Maps an account level to its cumulative code length. GetMaxLevelLen2 fills it and
        /// AppendAccountToXML2 adds a level-0 entry; for example, with level lengths 4,2,2 it holds
        /// {1:4, 2:6, 3:8}.
        /// </summary>
        private Dictionary<int, int> dctLevel = new Dictionary<int, int>();
        /// <summary>
        /// Maps an original full account code to the code padded with 'A'. It is rebuilt per
        /// account export, and vouchers and balances read it to replace codes.
        /// </summary>
        private Dictionary<string, string> dctKMDM = new Dictionary<string, string>();
        /// <summary>
        /// Maps a fixed-asset category ID to its name. AppendFixedAssetTypesToXML2 fills it.
        /// </summary>
        private Dictionary<string, string> FATypes = new Dictionary<string, string>();//固定资产类别
        /// <summary>
        /// Book names already shown in the list. It is never cleared, so a name seen in an earlier
        /// refresh also counts as a duplicate.
        /// </summary>
        private Dictionary<string, string> companyNAME = new Dictionary<string, string>();//公司

        /// <summary>
        /// Enterprise number stored by Login and sent as the entno parameter of the book request.
        /// </summary>
        private string priseno = ""; //登录云代账
        /// <summary>
        /// Login sets this to the user name.
        /// </summary>
        private string ssername = "";//账套企业名称

        /// <summary>
        /// Requests a verification image with a three-second timeout. When the response content
        /// type starts with "image/", the image goes into the picture box and the method returns
        /// true; otherwise it returns false and leaves the box as it was. Any network error from
        /// GetResponse reaches the caller as an exception.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            string sUrl = Program.IP + "/getverifypic?etype=4";
            HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(sUrl);
            Request.UserAgent = "Mozilla/6.0 (MSIE 6.0; Windows NT 5.1; Natas.Robot)";
            Request.Timeout = 3000;
            WebResponse response = Request.GetResponse();
            if (response.ContentType.ToLower().StartsWith("image/"))
            {
                using (Stream stream = response.GetResponseStream())
                {
                    // Image.FromStream decodes the bytes into a Bitmap that the picture box then
                    // shows.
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
        /// Rebuilds the book list from the login JSON. sID, sAcctName, sUserID and CustomerID are
        /// the names of the JSON properties to read, not values. Rows are skipped when the element
        /// is not an object, when its Step is "0" or when its ID is empty. The second column is i +
        /// 1, so skipped rows leave gaps in that numbering.
        /// </summary>
        private void RefreshAcctList(JArray ja, ref ListView lvAcct, string sID, string sAcctName, string sUserID,string CustomerID)
        {
            lvAcct.Items.Clear();
            // BeginUpdate holds back repainting until EndUpdate, so adding many items does not
            // redraw the list each time.
            lvAcct.BeginUpdate();
            string sBookName = "";
            for (int i = 0; i < ja.Count; i++)
            {
                JObject jo = null;
                try
                {
                    // An element that cannot be cast to JObject throws; the catch just moves on to
                    // the next element.
                    jo = (JObject)ja[i];

                }
                catch (Exception ex)
                {
                    continue;
                }
                // A Step property equal to "0" hides the book. Books without a Step property are
                // kept.
                if (jo.Property("Step") != null && jo["Step"].ToString() == "0") continue;
                ListViewItem lvi = new ListViewItem();
                if (jo[sID].ToString() != "")
                {
                    lvi.Text = jo[sID].ToString();
                    // Newlines in the book name and the customer ID become spaces so each fits on
                    // one list row.
                    string bookname = jo[sAcctName].ToString().Replace('\n',' ');
                    string customerID = jo[CustomerID].ToString().Replace('\n',' ');
                    //Excel中的sheetName是不允许存在下面这些特殊字符
                    bookname = bookname.Replace('.', ' ');
                    bookname = bookname.Replace('?', ' ');
                    bookname = bookname.Replace('*', ' ');
                    // The user name comes from the first entry of the tD_ZC_User_ZTs array. A book
                    // whose array is missing or empty throws at this point, and that exception
                    // leaves RefreshAcctList.
                    string UserName = jo["tD_ZC_User_ZTs"][0][sUserID].ToString();
                    // A name already present gets the array index appended. For example, two books
                    // named "ABC" at indices 3 and 5 are listed as "ABC" and "ABC5". The name is
                    // then recorded, so later duplicates are caught too.
                    if (companyNAME.TryGetValue(bookname, out sBookName))
                    {
                        bookname += (i).ToString();
                    }
                    companyNAME[bookname] = bookname;
                    lvi.SubItems.Add((i + 1).ToString());
                    lvi.SubItems.Add(bookname);
                    lvi.SubItems.Add(UserName);
                    lvi.SubItems.Add(customerID);
                    lvAcct.Items.Add(lvi);

                }
            }
            lvAcct.EndUpdate();
        }
        /// <summary>
        /// Returns "" on success, "LoginZWY" when the request throws and "LoginFail" when the
        /// service answers "555". On success it fills lvAcct and sets FilePath. All four values are
        /// URI-escaped, and a null value is sent as an empty one.
        /// </summary>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            curUsername = username;
            curPassword = password;
            ssername = username;
            priseno = enterpriseno;

            string sPostURL = Program.IP + "/login?webdisplay=0&loginname=" + Uri.EscapeDataString(username ?? "") + "&loginpwd=" + Uri.EscapeDataString(password ?? "") + "&entno=" + Uri.EscapeDataString(enterpriseno ?? "") + "&verifycode=" + Uri.EscapeDataString(verifycode ?? "") + "&etype=" + iType.ToString();
            string returnJson = "";
            JObject jo;
            JArray ja;
            try
            {
                // CommonLogin performs the request. Any exception it raises is shown in a message
                // box and turns into the "LoginZWY" result, so nothing else is changed.
                returnJson = CommonUtils.CommonLogin(sPostURL);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }

            // The literal None after a space becomes JSON null so that the text parses. The "555"
            // check below still sees the unchanged text, because that reply contains no " None".
            returnJson = returnJson.Replace(" None", "null");
            if (returnJson == "555")
            {
                MessageBox.Show("云代账账号密码不正确");
                return "LoginFail";
            }
            jo = null;
            ja = null;

            // Expects an object with a "list" array of books. Text that is not JSON, or that has
            // no such array, throws out of Login.
            jo = (JObject)JsonConvert.DeserializeObject(returnJson);
            ja = (JArray)jo["list"];

            // Each login starts with the ver20 extra parameters turned off for the exports that
            // follow.
            bVer20 = false;

            RefreshAcctList(ja, ref lvAcct, "ZTID", "CustomerName", "UserID", "CustomerID");

            // The trailing backslash matters, because the XML steps append the file name directly
            // to this path.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            return "";
        }

        /// <summary>
        /// Creates a new XML document with the EXPDATA root and the book header, and overwrites any
        /// file of the same name. oBaseInfo must carry startYear, startPeriod, currentPeriod and
        /// ProSetName. This call also sets KJType, which the account export relies on later.
        /// </summary>
        private void CreateExportXMLFile(string FileName,JObject oBaseInfo)
        {
            xmldoc = new XmlDocument();
            XmlDeclaration dec = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(dec);

            //创建一个根节点
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);

            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, xn, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, xn, "COMANYNAME", FileName);
            int iSYear = Convert.ToInt32(oBaseInfo["startYear"].ToString());
            int iSPeriod =Convert.ToInt32(oBaseInfo["startPeriod"].ToString());

            // Builds yyyymmdd with day 01. For example, startYear 2021 and startPeriod 3 give 2021
            // * 100 + 3 = 202103, written as "20210301".
            Program.AppendXMLNode(xmldoc, xn, "STARTDATE", (iSYear * 100 + iSPeriod).ToString() + "01");
            Program.AppendXMLNode(xmldoc, xn, "STARTPERIOD", iSPeriod.ToString());

            // The current year and month stand in when the book reports no current period.
            int iCurrYear = Convert.ToInt32(DateTime.Now.Year);
            int iCurrPeriod = Convert.ToInt32(DateTime.Now.Month);

            // currentPeriod is read as yyyymm: "202306" gives year 2023 from the first four
            // characters and period 6 from the rest. Both the string "None" and the empty string
            // keep the defaults.
            if ((oBaseInfo["currentPeriod"].ToString() != "None" && oBaseInfo["currentPeriod"].ToString() != ""))
            {
                iCurrYear = Convert.ToInt32(oBaseInfo["currentPeriod"].ToString().Trim().Substring(0, 4));
                iCurrPeriod = Convert.ToInt32(oBaseInfo["currentPeriod"].ToString().Trim().Substring(4));
            }

            Program.AppendXMLNode(xmldoc, xn, "CURRYEAR", iCurrYear.ToString());
            Program.AppendXMLNode(xmldoc, xn, "CURRPERIOD", iCurrPeriod.ToString());

            Program.AppendXMLNode(xmldoc, xn, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, xn, "SOFTNAME", "云代账企业版");
            Program.AppendXMLNode(xmldoc, xn, "SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, xn, "ISNEW", "1");


            Program.AppendXMLNode(xmldoc, xn, "PERIODBYMONTH", "1");
            Program.AppendXMLNode(xmldoc, xn, "CLOSED", "True");
            Program.AppendXMLNode(xmldoc, xn, "CASHACCT", "1001"); //默认现金科目为1001
            Program.AppendXMLNode(xmldoc, xn, "BANKACCT", "1002"); //默认银行科目为1002
            Program.AppendXMLNode(xmldoc, xn, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, xn, "DEPRACCT", "1602");
            //新会计准则改为3103 ,3104
            Program.AppendXMLNode(xmldoc, xn, "EARNACCT", "3103"); //默认未分配利润科目
            Program.AppendXMLNode(xmldoc, xn, "EARNDIVACCT", "3104"); //默认利润分配

            string sProjectName = ((string)oBaseInfo["ProSetName"]).ToString();
            // The checks run in order, so a name containing "新会计" wins over any later test. A name
            // matching neither text falls back to XQY.Normal with KJType 1.
            if (sProjectName.IndexOf("新会计") >=0)
            {
                sProjectName = "XKJ.Normal";
                KJType = 2;
            }
            else if (sProjectName.IndexOf("民间非营利") >= 0)
            {
                sProjectName = "MF.Normal";
                KJType = 3;
            }
            else
            {
                sProjectName = "XQY.Normal";
                KJType = 1;
            }

            Program.AppendXMLNode(xmldoc, xn, "DBTYPE", sProjectName);
            Program.AppendXMLNode(xmldoc, xn, "PERIODCOUNT", "12");

            // Gregorian leap-year rule applied to the start year: 2024 and 2000 are leap years,
            // 1900 is not.
            bool isLeap = (iSYear % 400 == 0) || (iSYear % 4 == 0 && iSYear % 100 != 0);
            // Writes PERIOD1 to PERIOD12 as "n,first day,last day", all in the start year. For
            // example, month 4 of 2023 gives "4,20230401,20230430". Months below 10 get a leading
            // zero.
            for (int i = 1; i <= 12; i++)
            {
                if (i == 1 || i == 3 || i == 5 || i == 7 || i == 8 || i == 10 || i == 12)
                {
                    Program.AppendXMLNode(xmldoc, xn, "PERIOD" + i.ToString(), i.ToString() + "," + iSYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iSYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "31");
                }
                else if (i == 2)
                {
                    // February ends on the 29th in a leap start year and on the 28th otherwise;
                    // for example, 2024 gives "2,20240201,20240229".
                    if (isLeap)
                        Program.AppendXMLNode(xmldoc, xn, "PERIOD" + 2, "2," + iSYear.ToString() + "0201," + iSYear.ToString() + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, xn, "PERIOD" + 2, "2," + iSYear.ToString() + "0201," + iSYear.ToString() + "0228");
                }
                else
                {
                    Program.AppendXMLNode(xmldoc, xn, "PERIOD" + i.ToString(), i.ToString() + "," + iSYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iSYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "30");
                }
            }

            // Saving here creates the file that every later Append step loads.
            xmldoc.Save(FilePath + FileName + ".xml");

        }

        /// <summary>
        /// Adds the currency list and rebuilds dctCur. Each CUR row holds the code, the name, a
        /// base-currency flag and "*". The flag is 1 only for the code "RMB".
        /// </summary>
        private void AppendCurrencyToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xn, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");

            // All CUR rows go under one CURRECORDS element, which is attached to EXPDATA after the
            // loop.
            XmlElement CurRec = xmldoc.CreateElement("CURRECORDS");
            dctCur = new Dictionary<string, string>();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                if (oAccounts[i]["_fnumber"].ToString() == "RMB")
                {
                    Program.AppendXMLNode(xmldoc, CurRec, "CUR", oAccounts[i]["_fnumber"].ToString() + "\t" + oAccounts[i]["_fname"].ToString() + "\t1\t*\t");
                }
                else
                {
                    Program.AppendXMLNode(xmldoc, CurRec, "CUR", oAccounts[i]["_fnumber"].ToString() + "\t" + oAccounts[i]["_fname"].ToString() + "\t0\t*\t");
                }
                // Dictionary.Add throws on a repeated currency name. In ExportOneAcct this step
                // runs outside any try block, so such an exception leaves ExportOneAcct.
                dctCur.Add(oAccounts[i]["_fname"].ToString(), oAccounts[i]["_fnumber"].ToString() + "\t" + oAccounts[i]["_ffixrate"].ToString());
            }
            xn.AppendChild(CurRec);

            xmldoc.Save(FilePath + FileName + ".xml");
        }


        /// <summary>
        /// Adds ACCTLEVEL (the deepest level) and ACCTACL (the per-level lengths such as "4,2,2").
        /// ExportOneAcct calls this after the accounts are written, so both nodes come after
        /// ACCTRECORDS in the file.
        /// </summary>
        private void AppendSubjectInfoToXML(string FileName,int iMaxLevel,string AcctStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xn, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, xn, "ACCTACL", AcctStr);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Works on the tree form of the accounts (level, number, sonAccounts). At the top level
        /// only accounts with a non-empty sonAccounts are counted; dg1 then walks their
        /// descendants. It finds the longest number per level, writes those lengths to AcctLvStr
        /// and returns the lengths made cumulative.
        /// </summary>
        private Dictionary<int,int> GetMaxLevelLen(JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            Dictionary<int, int> dctLen = new Dictionary<int, int>();
            iMaxLevel = 0;
            int iLevel = 0;
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oJson = (JObject)oAccounts[i];
                int iAcctLevel = Convert.ToInt32(oJson["level"]);
                string sfnumber = oJson["number"].ToString();
                if (oJson["sonAccounts"] != null && oJson["sonAccounts"].ToString() != "")
                {
                    // Only accounts with children reach this point, so a top-level account without
                    // children does not raise iMaxLevel or the length for its level.
                    if (iAcctLevel > iMaxLevel) iMaxLevel = iAcctLevel;
                    int slen = sfnumber.Trim().Length;
                    if (slen > 0)
                    {
                        if (dctLen.ContainsKey(iAcctLevel))
                        {
                            if (slen > dctLen[iAcctLevel])
                            {
                                dctLen[iAcctLevel] = slen;
                            }
                        }
                        else
                        {
                            dctLen[iAcctLevel] = slen;
                        }
                    }

                    // sonAccounts must hold a JSON array here, or the cast throws.
                    JArray ja1 = (JArray)oJson["sonAccounts"];
                    if (ja1.Count > 0)
                    {
                        dg1(ja1, ref dctLen, ref iMaxLevel);
                    }
                }
            }

            // Runs in ascending order because each level adds the already-cumulative value of the
            // level before it. For example, lengths {1:4, 2:2, 3:2} become AcctLvStr "4,2,2" and
            // {1:4, 2:6, 3:8}. Every level from 1 to iMaxLevel needs at least one non-empty
            // number, or the lookup throws.
            for (int i = 1; i <= iMaxLevel; i++)
            {
                if (i == 1)
                {
                    AcctLvStr = dctLen[i].ToString();
                }
                else
                {
                    AcctLvStr = AcctLvStr + "," + dctLen[i].ToString();
                    dctLen[i] = dctLen[i] + dctLen[i - 1];
                }
            }
            return dctLen;
        }

        /// <summary>
        /// Flat-list version used by ExportOneAcct. Every element counts, using _flevel and
        /// _fnumber, whether or not it has children. The result has the same shape as
        /// GetMaxLevelLen's: AcctLvStr lists the raw longest length per level, and the dictionary
        /// returned holds cumulative lengths.
        /// </summary>
        private Dictionary<int, int> GetMaxLevelLen2(JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            Dictionary<int, int> dctLen = new Dictionary<int, int>();
            iMaxLevel = 0;
            int iLevel = 0;
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oJson = (JObject)oAccounts[i];
                int iAcctLevel = Convert.ToInt32(oJson["_flevel"]);
                string sfnumber = oJson["_fnumber"].ToString();
                if (iAcctLevel > iMaxLevel) iMaxLevel = iAcctLevel;
                int slen = sfnumber.Trim().Length;
                if (slen > 0)
                {
                    if (dctLen.ContainsKey(iAcctLevel))
                    {
                        // Turning the int into a string and parsing it back gives the same value,
                        // so this is a plain "longer than the stored length" test.
                        if (int.Parse(dctLen[iAcctLevel].ToString()) < slen)
                        {
                            dctLen[iAcctLevel] = slen;
                        }
                    }
                    else
                    {
                        dctLen[iAcctLevel] = slen;
                    }
                }

            }

            // Turns the lengths into running totals, as in GetMaxLevelLen. For example, lengths
            // 4,2,3 become {1:4, 2:6, 3:9}.
            for (int i = 1; i <= iMaxLevel; i++)
            {
                if (i == 1)
                {
                    AcctLvStr = dctLen[i].ToString();
                }
                else
                {
                    AcctLvStr = AcctLvStr + "," + dctLen[i].ToString();
                    dctLen[i] = dctLen[i] + dctLen[i - 1];
                }
            }
            return dctLen;
        }

        /// <summary>
        /// Walks sonAccounts recursively. It raises iMaxLevel and stores the longest number length
        /// per level in the dictionary passed in, so the caller sees the results in its own
        /// objects. It always returns null.
        /// </summary>
        public static JArray dg1(JArray jA1, ref Dictionary<int, int> dctLevel, ref int iMaxLevel)
        {

            if (jA1.Count > 0)
            {
                for (int i = 0; i < jA1.Count; i++)
                {
                    JObject oJson = (JObject)jA1[i];
                    int iAcctLevel = Convert.ToInt32(oJson["level"]);
                    string sfnumber = oJson["number"].ToString();
                    int slen = sfnumber.Trim().Length;
                    // Unlike the top level of GetMaxLevelLen, every descendant counts toward
                    // iMaxLevel, whether or not it has children.
                    if (iAcctLevel > iMaxLevel) iMaxLevel = iAcctLevel;
                    if (slen > 0)
                    {
                        if (dctLevel.ContainsKey(iAcctLevel))
                        {
                            if (slen > dctLevel[iAcctLevel])
                            {
                                dctLevel[iAcctLevel] = slen;
                            }
                        }
                        else
                        {
                            dctLevel[iAcctLevel] = slen;
                        }
                    }
                    if (oJson["sonAccounts"] != null && oJson["sonAccounts"].ToString() != "")
                    {
                        JArray ja1 = (JArray)oJson["sonAccounts"];
                        if (ja1.Count > 0)
                        {
                            dg1(ja1, ref dctLevel, ref iMaxLevel);
                        }
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// Pads a code shorter than its level's cumulative length with 'A' so that every code at a
        /// level has the same length. priorLevelLen and currLevelLen are the cumulative lengths of
        /// the parent's level and of this level. parentLevelLen is the account's path; the
        /// second-to-last comma-separated entry is taken as the parent's code. A parent already
        /// padded in dctKMDM replaces the original prefix.
        /// </summary>
        private string GetPaddingKMDM(int priorLevelLen,int currLevelLen,string parentLevelLen, int iLevel, string KMDM)
        {
            string fullKMDM = "";
            string padKMDM = "";
            int iLen = 0;
            if (iLevel == 1)
            {
                // At level 1 the whole code counts as the "parent" prefix. So the lookup below
                // only finds a padded value when the same code was padded before.
                iLen = KMDM.Length;
            }
            else
            {
                string[] arrLevelLen = parentLevelLen.Split(',');
                iLen = arrLevelLen[arrLevelLen.Length - 2].Length;
            }
            // Throws if the path entry is longer than the code itself.
            string sParentKMDM = KMDM.Substring(0, iLen); //得到父科目编码
            fullKMDM = sParentKMDM;
            if (dctKMDM.TryGetValue(sParentKMDM,out padKMDM))
            {
                sParentKMDM = padKMDM;
            }
            int iPadLen = 0;
            string sKMDMLeft = "";
            // The parent was padded. The rest of the code after the original parent prefix is
            // left-padded to this level's own width. For example, the parent "101" padded to
            // "101A" and the child "10101" with widths 4 and 2 give "101A" + "01" = "101A01".
            if (fullKMDM != sParentKMDM)
            {
                sKMDMLeft = KMDM.Substring(iLen);   
            }
            else
            {
                if (iLevel == 1)
                {
                    iPadLen = currLevelLen - KMDM.Length;
                    // Level 1: priorLevelLen is 0, so the code is right-padded to the full level-1
                    // length. For example, "101" with a level-1 length of 4 becomes "101A".
                    return KMDM.PadRight(currLevelLen - priorLevelLen, 'A');
                }
                else
                {
                    // The caller only pads codes shorter than currLevelLen, so this takes the part
                    // after priorLevelLen. For example, "10011" with cumulative lengths 4 and 6
                    // yields a one-character tail, "1".
                    iPadLen = currLevelLen > KMDM.Length ? KMDM.Length - priorLevelLen: currLevelLen - priorLevelLen;
                }
                sKMDMLeft = KMDM.Substring(priorLevelLen, iPadLen); //得到科目编码后面的串
            }
            // The tail is left-padded to this level's width. Continuing the example: parent "1001"
            // plus "1".PadLeft(2, 'A') = "A1" gives "1001A1".
            return sParentKMDM + sKMDMLeft.PadLeft(currLevelLen - priorLevelLen, 'A');
        }

        /// <summary>
        /// Writes ACCTRECORDS from the flat account list and rebuilds dctKMDM and dctKMFZHS. A
        /// child gets its parent's padded prefix only if the parent came earlier in the array,
        /// because GetPaddingKMDM reads dctKMDM as it fills. dctLevel must hold the cumulative
        /// lengths from GetMaxLevelLen2.
        /// </summary>
        private void AppendAccountToXML2(string FileName, JArray oAccounts, Dictionary<int, int> dctLevel)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xn, "ACCTFIELD", "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别,是否数量金额辅助核算,是否往来核算,核算项目类别");
            XmlElement AcctRec = xmldoc.CreateElement("ACCTRECORDS");
            string sGroupID = "";
            bool bIsPost = false;
            if (KJType == 2)
            {
                bIsPost = true;
            }

            // Adds a level-0 entry of length 0, so a lookup for level 0 finds a value.
            dctLevel[0] = 0;
            int iRepLevel = 2;
            string repPath="";
            dctKMDM = new Dictionary<string, string>();
            dctKMFZHS = new Dictionary<string, string>();
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oJson = (JObject)oAccounts[i];
                // Rows whose _fgroupid is "0" are left out of the export and out of every map
                // built here.
                if (oJson["_fgroupid"].ToString() == "0") continue;
                sGroupID = "";

                //科目全名称
                string fullName = oJson["_ffullname"].ToString();//如果是借贷分体的情况，供应链里面是只有科目的最后一部分

                // The flags are checked in sequence, and a later true flag overwrites an earlier
                // one. For example, an account flagged for both supplier and customer gets "客户". A
                // custom assist takes its class name from _fassistingtext and beats all the
                // others.
                if (oJson["_fisassistingsupplier"].ToString() == "True") sGroupID = "供应商";
                if (oJson["_fisassistingcustom"].ToString() == "True") sGroupID = "客户";
                if (oJson["_fisassistingemp"].ToString() == "True") sGroupID = "职员";
                if (oJson["_fisassistingdept"].ToString() == "True") sGroupID = "部门";
                if (oJson["_fisassistingproject"].ToString() == "True") sGroupID = "项目";
                if (oJson["_fisassistinginventory"].ToString() == "True") sGroupID = "存货";
                if (oJson["_fiscustomassisting"].ToString() == "True") sGroupID = oJson["_fassistingtext"].ToString();

                int iLevel = Convert.ToInt32(oJson["_flevel"]);
                // dctLevel must contain every _flevel that occurs, or this lookup throws and
                // ExportOneAcct reports the account data step as failed.
                int iPriorLen = dctLevel[iLevel];
                string fullKMDM = oJson["_ffullnumber"].ToString().Trim();
              

                if (repPath == "")
                {
                    repPath = fullKMDM;
                }
           
                // A currency name that is empty or not in dctCur keeps the default code "RMB". A
                // name that is found yields the code part of the "code\trate" entry.
                string sCurrencyCode = "RMB";
                if (oJson["_fcurrentcyname"].ToString() != "")
                {
                    if (dctCur.ContainsKey(oJson["_fcurrentcyname"].ToString()))
                    {
                        sCurrencyCode = dctCur[oJson["_fcurrentcyname"].ToString()].Split('\t')[0];
                    }
                }

                // Only codes shorter than their level's cumulative length are padded. The original
                // code is then mapped to the padded one so that children, vouchers and balances
                // can translate it.
                if (fullKMDM.Length < iPriorLen)
                {                    
                    //取父科目代码位数
                    string parentLevelLen = oJson["_fpath"].ToString();
                    int pPriorLen = (iLevel == 1) ? 0 : dctLevel[iLevel - 1];
                     //补零
                   fullKMDM = GetPaddingKMDM(pPriorLen, iPriorLen,parentLevelLen,iLevel, fullKMDM);
                    //保存受补零影响的字典
                    dctKMDM[oJson["_ffullnumber"].ToString().Trim()] = fullKMDM;

                    iRepLevel = iLevel;
                    repPath = fullKMDM;
                }

                // Assist classes are keyed by the original code. The voucher and balance steps
                // therefore look them up before replacing the code with its padded form.
                if (sGroupID != "") dctKMFZHS[oJson["_ffullnumber"].ToString().Trim()] = sGroupID;
                dctACCTNAME[oJson["_faccountid"].ToString()] = fullKMDM;

                // Fields follow ACCTFIELD: code, level, name, category, direction, unit, currency,
                // quantity flag, the fixed "False" and the assist class. The category lookup gets
                // the original number and full name, not the padded code. _fdc equal to "1" writes
                // D; anything else writes C.
                Program.AppendXMLNode(xmldoc, AcctRec, "ACCT", fullKMDM + "\t" + oJson["_flevel"].ToString() + "\t" +
                    Program.TrimTabKey(oJson["_fname"].ToString()) + "\t" + (KJType == 3 ? Program.GetMFByKMDM(oJson["_ffullnumber"].ToString(), oJson["_ffullname"].ToString()) : Program.GetKMLBByKMDM(oJson["_ffullnumber"].ToString(), oJson["_ffullname"].ToString(), bIsPost)) + "\t" + (oJson["_fdc"].ToString() == "1" ? "D" : "C") + "\t" + oJson["_funit"].ToString() +
                    "\t" + sCurrencyCode + "\t" + (oJson["_fisqty"].ToString() == "True" ? "True" : "False") + "\tFalse\t" + sGroupID + "\t"
                    );
            }
            xn.AppendChild(AcctRec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Recursive tree form of the account writer, reading camelCase properties. It appends ACCT
        /// rows to acctRec depth first, so each parent comes before its children. It uses the
        /// dctLevel field and fills the same maps as AppendAccountToXML2. Currency is always RMB,
        /// and dc equal to "True" writes D.
        /// </summary>
        private void dg(JArray jA1, ref XmlElement acctRec)
        {
            bool bIsPost = false;
            string repPath = "";
            if (KJType == 2)
            {
                bIsPost = true;
            }

            if (jA1.Count > 0)
            {
                for (int i = 0; i < jA1.Count; i++)
                {
                    JObject oJson = (JObject)jA1[i];
                    // Accounts whose groupID is "0" are skipped together with their sonAccounts,
                    // because the recursion below is never reached for them.
                    if (oJson["groupID"].ToString() == "0") continue;
                    string sGroupID = "";

                    //科目全名称
                    string fullName = oJson["fullName"].ToString();//如果是借贷分体的情况，供应链里面是只有科目的最后一部分

                    if (oJson["isAssistingSupplier"].ToString() == "True") sGroupID = "供应商";
                    if (oJson["isAssistingCustom"].ToString() == "True") sGroupID = "客户";
                    if (oJson["isAssistingEmp"].ToString() == "True") sGroupID = "职员";
                    if (oJson["isAssistingDept"].ToString() == "True") sGroupID = "部门";
                    if (oJson["isAssistingProject"].ToString() == "True") sGroupID = "项目";
                    if (oJson["isAssistingInventory"].ToString() == "True") sGroupID = "存货";
                    // As in the flat writer, the last true flag wins. A custom assist uses the
                    // text of the "assistings" property.
                    if (oJson["isCustomAssisting"].ToString() == "True") sGroupID = oJson["assistings"].ToString();

                    int iLevel = Convert.ToInt32(oJson["level"]);
                    int iPriorLen = dctLevel[iLevel];
                    int iRepLevel = 2;
                    string fullKMDM = oJson["fullNumber"].ToString().Trim();

                    if (repPath == "")
                    {
                        repPath = fullKMDM;
                    }

                    // Padding here follows the same rules as the flat writer, with the path taken
                    // from "path".
                    if (fullKMDM.Length < iPriorLen)
                    {
                        //取父科目代码位数
                        string parentLevelLen = oJson["path"].ToString();
                        int pPriorLen = (iLevel == 1) ? 0 : dctLevel[iLevel - 1];
                        //补零
                        fullKMDM = GetPaddingKMDM(pPriorLen, iPriorLen, parentLevelLen, iLevel, fullKMDM);
                        //保存受补零影响的字典
                        dctKMDM[oJson["fullNumber"].ToString().Trim()] = fullKMDM;
                        iRepLevel = iLevel;
                        repPath = fullKMDM;
                    }

                    if (sGroupID != "") dctKMFZHS[oJson["fullNumber"].ToString().Trim()] = sGroupID;
                    dctACCTNAME[oJson["accountID"].ToString()] = fullKMDM;

                    Program.AppendXMLNode(xmldoc, acctRec, "ACCT", fullKMDM + "\t" + oJson["level"].ToString() + "\t" +
                        Program.TrimTabKey(oJson["name"].ToString()) + "\t" + (KJType == 3 ? Program.GetMFByKMDM( oJson["fullNumber"].ToString() ,oJson["fullName"].ToString()) : Program.GetKMLBByKMDM(oJson["fullNumber"].ToString(), oJson["fullName"].ToString(), bIsPost))+ "\t" + (oJson["dc"].ToString() == "True" ? "D" : "C") + "\t" + oJson["unit"].ToString() +
                        "\tRMB\t" + (oJson["isQty"].ToString() == "True" ? "True" : "False") + "\tFalse\t" + sGroupID + "\t"
                        );
                    // The children are handled after their parent's row is written and its padded
                    // code recorded, so they can pick up the padded prefix.
                    if (oJson["sonAccounts"] != null && oJson["sonAccounts"].ToString() != "")
                    {
                        JArray ja1 = (JArray)oJson["sonAccounts"];
                        if (ja1.Count > 0)
                        {
                            dg(ja1, ref acctRec);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Looks up an assist item ID and returns its code, name, spec and unit through the ref
        /// parameters; the class at index 0 is not returned. A missing ID returns false and leaves
        /// all four refs unchanged, so the voucher writers keep their empty defaults.
        /// </summary>
        private bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems,ref string sItemCode, ref string sItemName,ref string spec,ref string unit)
        {
            string sAssisItem = "";
            if (dctItems.TryGetValue(sID,out sAssisItem))
            {
                sAssisItem = dctItems[sID];
                // The stored value always has five tab-separated parts from GetAssistItems, unless
                // one of the values itself contains a tab.
                string[] iArray = Regex.Split(sAssisItem, "\t", RegexOptions.IgnoreCase);
                sItemCode = iArray[1];
                sItemName = iArray[2];
                spec = iArray[3];
                unit = iArray[4];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the ID-to-"class\tcode\tname\tspec\tunit" map. A missing property becomes an
        /// empty part through ?. and concatenation with null, for example "客户\tC01\tName\t\t". A
        /// repeated ID keeps the last item.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dctAssistItems = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject jo = (JObject)jA[i];
                dctAssistItems[jo["id"].ToString()] = jo["ItemClass"]?.ToString() + "\t" + jo["code"]?.ToString() + "\t" + jo["name"]?.ToString() + "\t" + jo["spec"]?.ToString()  + "\t" + jo["unit"]?.ToString() ;
            }
            return dctAssistItems;
        }


        /// <summary>
        /// Writes the VOUCHERFIELD header and an empty VOUCHERRECORDS container. It must run once
        /// before the voucher steps, which find that container by XPath and append to it.
        /// </summary>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xn, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称,存货规格,存货单位");

            XmlElement VouchRec = xmldoc.CreateElement("VOUCHERRECORDS");
            xn.AppendChild(VouchRec);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Appends the entries of the camelCase voucher format. Every row gets the type "记", the
        /// currency RMB and the rate 1. The account code is accountNumber as sent, and an empty
        /// summary is replaced by a placeholder. Vouchers are read from oAccounts and rows go into
        /// VOUCHERRECORDS.
        /// </summary>
        private void AppendVoucherToXML(string FileName, JArray oAccounts)
        {//新格式的凭证json
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oJson = (JObject)oAccounts[i];
                JArray oZYJsonArr = (JArray)oJson["voucherEntries"];
                string sZZ = "记";
                for (int j = 0; j < oZYJsonArr.Count; j++)
                {
                    string sFirstKMFZHS = "";//核算项目类别
                    string AssistItemName = "";//核算项目名称
                    string AssistItemID = "";//核算项目  项目ID
                    string AssistItemCodeName = "";
                    string AssistItemSpec = "";//核算项目-规格
                    string AssistItemUnit = "";//核算项目-单位

                    JObject oSonJson = (JObject)oZYJsonArr[j];

                    // Every entry of one voucher shares its date, formatted yyyy-MM-dd, and its
                    // period.
                    string sZKDate = System.Convert.ToDateTime(oJson["date"].ToString()).ToString("yyyy-MM-dd");
                    int accPeriod = Convert.ToInt32(oJson["period"].ToString());

                    string sCurCode = "RMB";

                    string sRate = "1";

                    string[] iArray = Regex.Split(oSonJson["accountName"].ToString().Trim(), "  ", RegexOptions.IgnoreCase);

                    string sAcctID = oSonJson["accountNumber"].ToString();

                    //科目辅助核算
                    if (dctKMFZHS.TryGetValue(sAcctID, out sFirstKMFZHS))
                    {
                        sFirstKMFZHS = dctKMFZHS[sAcctID];

                        //辅助核算项目
                        string sFZHSID = "";

                        if (sFirstKMFZHS == "客户")
                        {
                            sFZHSID = oSonJson["customId"].ToString();
                        }
                        else if (sFirstKMFZHS == "部门")
                        {
                            sFZHSID = oSonJson["deptId"].ToString();
                        }
                        else if (sFirstKMFZHS == "职员")
                        {
                            sFZHSID = oSonJson["empId"].ToString();
                        }
                        else if (sFirstKMFZHS == "存货")
                        {
                            sFZHSID = oSonJson["inventoryId"].ToString();
                        }
                        else if (sFirstKMFZHS == "项目")
                        {
                            sFZHSID = oSonJson["projectId"].ToString();
                        }
                        else if (sFirstKMFZHS == "供应商")
                        {
                            sFZHSID = oSonJson["supplierId"].ToString();
                        }
                        else
                        {
                            sFZHSID = oSonJson["itemId"].ToString();
                        }
                        // When the class-specific ID equals the all-zero GUID literal, itemId is
                        // used instead.
                        if ("00000000-0000-0000-0000-000000000000" == sFZHSID) sFZHSID = oSonJson["itemId"].ToString();
                        GetAssisItemFromID(sFZHSID, ref dctASSISTITEMS, ref AssistItemID, ref AssistItemName, ref AssistItemSpec, ref AssistItemUnit);
                    }
                    // The amount is debit plus credit, with an empty string read as 0. For
                    // example, debit "100.50" and credit "" give 100.50. The debit and credit
                    // columns still carry the two raw values.
                    decimal decDoc = Convert.ToDecimal((((oSonJson["debit"].ToString() == "") ? "0" : oSonJson["debit"].ToString()))) + Convert.ToDecimal((((oSonJson["credit"].ToString() == "") ? "0" : oSonJson["credit"].ToString())));
                    decimal sQty = Convert.ToDecimal((((oSonJson["debitQty"].ToString() == "") ? "0" : oSonJson["debitQty"].ToString()))) + Convert.ToDecimal((((oSonJson["creditQty"].ToString() == "") ? "0" : oSonJson["creditQty"].ToString())));
                    string sAcctName = Program.TrimTabKey(oSonJson["summary"].ToString());
                    if (sAcctName.Trim().Length < 1) sAcctName = "";
                    if (sAcctName == "")
                    {
                        sAcctName = "空(请修改)";
                    }
                    string sPriorAcctID = "";
                    // The code is translated to its padded form only after the assist lookup,
                    // because dctKMFZHS is keyed by the original code.
                    if (dctKMDM.TryGetValue(sAcctID, out sPriorAcctID)) sAcctID = dctKMDM[sAcctID];

                    // Entries whose debit and credit add up to zero are not written.
                    if (decDoc != decimal.Zero)
                        Program.AppendXMLNode(xmldoc, xn, "VOUCHER", accPeriod.ToString() + "\t" + sZKDate + "\t" + sZZ + "\t" +
                        oJson["number"].ToString() + "\t" +
                    sAcctName + "\t" + sAcctID + "\t" + sCurCode + "\t" + sRate + "\t" + (decDoc / decimal.Parse(sRate)).ToString("f8") + "\t" +
                    (((oSonJson["debit"].ToString() == "") ? "0" : oSonJson["debit"].ToString())) + "\t" +
                    (((oSonJson["credit"].ToString() == "") ? "0" : oSonJson["credit"].ToString())) + "\t" +
                    sQty.ToString() + "\t" + (((oSonJson["price"].ToString() == "") ? "0.0" : oSonJson["price"].ToString())) + "\t" +
                    oJson["maker"].ToString() + "\t" + oJson["checker"].ToString() + "\t" + oJson["checker"].ToString() + "\t" + oJson["attachments"].ToString() + "\t" + "False" + "\t\t\t" +
                    oSonJson["entryNo"].ToString() + "\t" +
                    sFirstKMFZHS + "\t" +
                    AssistItemID + "\t" +
                    AssistItemName + "\t" +
                    AssistItemSpec + "\t" +
                    AssistItemUnit + "\t"
                    );

                }

            }

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Appends the F-prefixed voucher format; this is the one ExportOneAcct calls once per
        /// period. The currency is found by matching the entry's FExchangeRate string to the rates
        /// in dctCur. The account code is the first part of FullActName, and an empty summary stays
        /// empty.
        /// </summary>
        private void AppendVoucherToXML2(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oJson = (JObject)oAccounts[i];
                JArray oZYJsonArr = (JArray)oJson["VoucherEntryList"];
                string sZZ = "记";
                for (int j = 0; j < oZYJsonArr.Count; j++)
                {
                    string sFirstKMFZHS = "";//核算项目类别
                    string AssistItemName = "";//核算项目名称
                    string AssistItemID = "";//核算项目  项目ID
                    string AssistItemCodeName = "";
                    string AssistItemSpec = "";//核算项目-规格
                    string AssistItemUnit = "";//核算项目-单位

                    JObject oSonJson = (JObject)oZYJsonArr[j];
                    string sZKDate = System.Convert.ToDateTime(oJson["FDate"].ToString()).ToString("yyyy-MM-dd");
                    int accPeriod = Convert.ToInt32(oJson["FPeriod"].ToString());

                    string sCurCode = "RMB";

                    string sRate = oSonJson["FExchangeRate"].ToString();
                    // The rate strings must match exactly, so "6.5" does not match "6.50". When
                    // several currencies share a rate, the last one enumerated wins. With no match
                    // the code stays "RMB".
                    foreach (KeyValuePair<string, string> kvp in dctCur)
                    {
                        string[] arrCur = Regex.Split(kvp.Value, "\t", RegexOptions.IgnoreCase);
                        if (arrCur[1] == sRate)
                        {
                            sCurCode = arrCur[0];
                        }
                    }


                    //科目编码和辅助核算项目名称
                    string[] iArray = Regex.Split(oSonJson["FullActName"].ToString().Trim(), "  ", RegexOptions.IgnoreCase);

                    string sAcctID = iArray[0];

                    //科目辅助核算
                    if (dctKMFZHS.TryGetValue(sAcctID, out sFirstKMFZHS))
                    {
                        sFirstKMFZHS = dctKMFZHS[sAcctID];

                        //辅助核算项目
                        string sFZHSID = "";

                        if (sFirstKMFZHS == "客户")
                        {
                            sFZHSID = oSonJson["FCustomId"].ToString();
                        }
                        else if (sFirstKMFZHS == "部门")
                        {
                            sFZHSID = oSonJson["FDeptId"].ToString();
                        }
                        else if (sFirstKMFZHS == "职员")
                        {
                            sFZHSID = oSonJson["FEmpId"].ToString();
                        }
                        else if (sFirstKMFZHS == "存货")
                        {
                            sFZHSID = oSonJson["FInventoryId"].ToString();
                        }
                        else if (sFirstKMFZHS == "项目")
                        {
                            sFZHSID = oSonJson["FProjectId"].ToString();
                        }
                        else if (sFirstKMFZHS == "供应商")
                        {
                            sFZHSID = oSonJson["FSupplierId"].ToString();
                        }
                        else
                        {
                            sFZHSID = oSonJson["FItemId"].ToString();
                        }
                        // When the class-specific ID equals the all-zero GUID literal, FItemId is
                        // used instead.
                        if ("00000000-0000-0000-0000-000000000000" == sFZHSID) sFZHSID = oSonJson["FItemId"].ToString();
                        GetAssisItemFromID(sFZHSID, ref dctASSISTITEMS, ref AssistItemID, ref AssistItemName, ref AssistItemSpec, ref AssistItemUnit);
                    }

                    // The original-currency column below is this amount divided by the rate. For
                    // example, 650 at rate "6.5" gives 100.00000000 (f8). A rate of "0" or a rate
                    // that cannot be parsed throws, and ExportOneAcct reports "凭证信息 data".
                    decimal decDoc = Convert.ToDecimal((((oSonJson["FDebit"].ToString() == "") ? "0" : oSonJson["FDebit"].ToString()))) + Convert.ToDecimal((((oSonJson["FCredit"].ToString() == "") ? "0" : oSonJson["FCredit"].ToString())));
                    decimal sQty = Convert.ToDecimal((((oSonJson["FDebitQty"].ToString() == "") ? "0" : oSonJson["FDebitQty"].ToString()))) + Convert.ToDecimal((((oSonJson["FCreditQty"].ToString() == "") ? "0" : oSonJson["FCreditQty"].ToString())));
                    string sAcctName = Program.TrimTabKey(oSonJson["FSummary"].ToString());
                    if (sAcctName.Trim().Length < 1) sAcctName = "";
                    string sPriorAcctID = "";
                    if (dctKMDM.TryGetValue(sAcctID, out sPriorAcctID)) sAcctID = dctKMDM[sAcctID];

                    // Zero-amount entries are skipped here too. The checker is written both as
                    // reviewer and as poster, the posted flag is "False", and the two settlement
                    // columns stay empty.
                    if (decDoc != decimal.Zero)
                        Program.AppendXMLNode(xmldoc, xn, "VOUCHER", accPeriod.ToString() + "\t" + sZKDate + "\t" + sZZ + "\t" +
                            oJson["FNumber"].ToString() + "\t" +
                            sAcctName + "\t" + sAcctID + "\t" + sCurCode + "\t" + sRate + "\t" + (decDoc / decimal.Parse(sRate)).ToString("f8") + "\t" +
                            (((oSonJson["FDebit"].ToString() == "") ? "0" : oSonJson["FDebit"].ToString())) + "\t" +
                            (((oSonJson["FCredit"].ToString() == "") ? "0" : oSonJson["FCredit"].ToString())) + "\t" +
                            sQty.ToString() + "\t" + (((oSonJson["FPrice"].ToString() == "") ? "0.0" : oSonJson["FPrice"].ToString())) + "\t" +
                            oJson["FMaker"].ToString() + "\t" + oJson["FChecker"].ToString() + "\t" + oJson["FChecker"].ToString() + "\t" + oJson["FAttachments"].ToString() + "\t" + "False" + "\t\t\t" +
                            oSonJson["FEntryNo"].ToString() + "\t" +
                            sFirstKMFZHS + "\t" +
                            AssistItemID + "\t" +
                            AssistItemName + "\t" +
                            AssistItemSpec + "\t" +
                            AssistItemUnit + "\t"
                            );
                }
            }
            xmldoc.Save(FilePath + FileName + ".xml");
        }


        /// <summary>
        /// Scans the assist items for the first one whose class and code both match and returns its
        /// name, or "" if none match. The class passed in is the class name taken from dctKMFZHS,
        /// so it must equal the item's ItemClass text exactly.
        /// </summary>
        private string GetAssistItemNameByCode(Dictionary<string, string> dctAssistItem,string sItemClass,string sItemCode)
        {
            string itemName = "";
            string iItemCode = "";
            string iItemClass = "";
            foreach (KeyValuePair<string, string> kvp in dctAssistItem)
            {
                string[] iArray = Regex.Split(kvp.Value, "\t", RegexOptions.IgnoreCase);
                iItemClass = iArray[0];
                iItemCode = iArray[1];
                if (iItemClass == sItemClass && iItemCode == sItemCode)
                {
                    itemName = iArray[2];
                    break;
                }
            }
            return itemName;
        }

        /// <summary>
        /// Writes BALRECORDS from the opening-balance list. StartPeriod is yyyymm; for example,
        /// 202103 gives year 2021 and period 3. Each account produces two identical BAL rows except
        /// for the currency column: one with RMB and one with "*".
        /// </summary>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xn, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称,存货规格,存货单位");
            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iPeriod = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));

            XmlElement BalRec = xmldoc.CreateElement("BALRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                string sAssistClass = "";
                string sAssistItemCode = "";
                string sAssistItemName = "";

                JObject oJson = (JObject)oAccounts[i];
                bool bIs_Fdc = (oJson["fdc"].ToString() == "True" ? true : false);
                string sCurr = "RMB";
                string sAcct = oJson["kmdm"].ToString().Trim();
                // A kmdm of the form "account_itemcode" is split on the underscore into the
                // account code and the assist item code. For example, "1122_C01" gives "1122" and
                // "C01".
                string[] arr = Regex.Split(sAcct, "_", RegexOptions.IgnoreCase);
                if (arr.Length > 1)
                {
                    sAcct = arr[0];
                    sAssistItemCode = arr[1];
                }
                
                if (dctKMFZHS.TryGetValue(sAcct, out sAssistClass))
                {
                    sAssistClass = dctKMFZHS[sAcct];
                    sAssistItemName = GetAssistItemNameByCode(dctASSISTITEMS, sAssistClass, sAssistItemCode);
                }
                else
                {
                    sAssistClass = "";
                }
                // When an assisted account lacks an item code, or the code names no known item,
                // all three assist fields are cleared. The balance then stays on the account with
                // no assist item.
                if (sAssistClass != "" && (sAssistItemName == "" || sAssistItemCode == ""))
                {
                    sAssistClass = "";
                    sAssistItemCode = "";
                    sAssistItemName = "";
                }
                decimal dMoney = 0;
                decimal dNum = 0;
                decimal dMoneyFor = 0;
                try
                {
                    // Empty values become zero. A value that is not a number throws out of this
                    // method, and ExportOneAcct reports "余额信息 data".
                    dMoneyFor = Convert.ToDecimal((oJson["beginbalanceFor"].ToString() == "" ? "0.0" : oJson["beginbalanceFor"].ToString()));
                    dMoney = Convert.ToDecimal((oJson["beginbalance"].ToString() == "" ? "0.0" : oJson["beginbalance"].ToString()));
                    dNum = Convert.ToDecimal((oJson["beginbalanceqty"].ToString() == "" ? "0" : oJson["beginbalanceqty"].ToString()));
                } catch(Exception e) { throw; }

                string getDctKMDM = "";
                // The code is replaced with its padded form after the assist lookup, which needs
                // the original code.
                if (dctKMDM.TryGetValue(sAcct, out getDctKMDM)) sAcct = dctKMDM[sAcct];

                // Year-to-date amounts have their thousands separators removed, so "1,234.50"
                // becomes "1234.50". The period-end and quantity movement columns are fixed at 0.
                Program.AppendXMLNode(xmldoc, BalRec, "BAL", iYear.ToString() + "\t" +
                    iPeriod.ToString() + "\t" + sAcct + "\t" + sCurr + "\t" + 
                    (oJson["ytdDebitFor"].ToString() == "" ? "0" : oJson["ytdDebitFor"].ToString().Replace(",","")) + "\t" +
                    (oJson["ytdDebit"].ToString() == "" ? "0" : oJson["ytdDebit"].ToString().Replace(",", "")) + "\t" +
                    "0" + "\t" +
                     (oJson["ytdCreditFor"].ToString() == "" ? "0" : oJson["ytdCreditFor"].ToString().Replace(",", "")) + "\t" +
                      (oJson["ytdCredit"].ToString() == "" ? "0" : oJson["ytdCredit"].ToString().Replace(",", "")) + "\t" +
                       "0" + "\t" +
                        "0" + "\t" +
                         "0" + "\t" +
                          "0" + "\t" +
                           "0" + "\t" +
                            "0" + "\t" +
                            "0" + "\t" +
                            (bIs_Fdc ? dMoney.ToString() : "0") + "\t" +
                            (bIs_Fdc ? dMoney.ToString() : "0") + "\t" +
                            (bIs_Fdc ? dNum.ToString() : "0") + "\t" +
                             (bIs_Fdc ? "0" : ((dMoney*-1)).ToString()) + "\t" +
                              (bIs_Fdc ? "0" : ((dMoney *-1)).ToString()) + "\t" +
                               (bIs_Fdc ? "0" : dNum.ToString()) + "\t" +
                               sAssistClass + "\t" +
                               sAssistItemCode + "\t" +
                               sAssistItemName + "\t"
                    );

                Program.AppendXMLNode(xmldoc, BalRec, "BAL", iYear.ToString() + "\t" +
                   iPeriod.ToString() + "\t" + sAcct + "\t" + "*"+ "\t" +
                    (oJson["ytdDebitFor"].ToString() == "" ? "0" : oJson["ytdDebitFor"].ToString().Replace(",", "")) + "\t" +
                    (oJson["ytdDebit"].ToString() == "" ? "0" : oJson["ytdDebit"].ToString().Replace(",", "")) + "\t" +
                    "0" + "\t" +
                     (oJson["ytdCreditFor"].ToString() == "" ? "0" : oJson["ytdCreditFor"].ToString().Replace(",", "")) + "\t" +
                      (oJson["ytdCredit"].ToString() == "" ? "0" : oJson["ytdCredit"].ToString().Replace(",", "")) + "\t" +
                       "0" + "\t" +
                        "0" + "\t" +
                         "0" + "\t" +
                          "0" + "\t" +
                           "0" + "\t" +
                            "0" + "\t" +
                            "0" + "\t" +
                            (bIs_Fdc ? dMoney.ToString() : "0") + "\t" +
                            (bIs_Fdc ? dMoney.ToString() : "0") + "\t" +
                            (bIs_Fdc ? dNum.ToString() : "0") + "\t" +
                             (bIs_Fdc ? "0" : ((dMoney * -1)).ToString()) + "\t" +
                              (bIs_Fdc ? "0" : ((dMoney * -1)).ToString()) + "\t" +
                               (bIs_Fdc ? "0" : dNum.ToString()) + "\t" +
                               sAssistClass + "\t" +
                               sAssistItemCode + "\t" +
                               sAssistItemName + "\t"
                    );
            }
            xn.AppendChild(BalRec);
            xmldoc.Save(FilePath + FileName + ".xml");
        }


        /// <summary>
        /// Writes FIXEDASSETSGROUPRECORDS, one row per category: code, name, the fixed
        /// straight-line method text and the residual rate. The percentage is divided by 100, so
        /// ResidualRatio 5 is written as 0.05. Each category ID is also recorded in FATypes.
        /// </summary>
        private void AppendFixedAssetTypesToXML2(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xn, "FIXEDASSETSGROUP",
                "类别代码,类别名称,主要折旧方法,预计残值率");
 
            XmlElement fixedassetsgrouprecords = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oJson = (JObject)oAccounts[i];
                decimal residual = Convert.ToDecimal(oJson["ResidualRatio"])/100;
                FATypes[oJson["GenresId"].ToString()] = oJson["GenreName"].ToString();
                Program.AppendXMLNode(xmldoc, fixedassetsgrouprecords, "FIXEDASSETSGROUP", oJson["GenreCode"] + "\t" + oJson["GenreName"] + "\t平均年限法\t" + residual);
            }
            xn.AppendChild(fixedassetsgrouprecords);

            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Writes one FIXEDASSETS row per card for the propertyList format. The category text is
        /// the card's propertyCName. The use type "管理" and the state "正常" are fixed, and the codes
        /// 1601, 1602 and 1601 are written as AI, AD and EP. The card values fill the rest of the
        /// row.
        /// </summary>
        private void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xn, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);
            XmlElement fixedassetsitemrecords = xmldoc.CreateElement("FIXEDASSETSRECORDS");

            Dictionary<string, Dictionary<string, string>> fAssItem = new Dictionary<string, Dictionary<string, string>>();

            foreach (JToken item in array)
            {
                JObject jsonObj = (JObject)item;
                Dictionary<string, string> dict = new Dictionary<string, string>();
                string creator = "";
                string GenreName = jsonObj["propertyCName"].ToString();
                // The residual rate is sent as a percentage; for example, expectedResidualPct "5"
                // is written as 0.05.
                double ResidualRatio = Convert.ToDouble(jsonObj["expectedResidualPct"].ToString()) / 100;
                string ResidualValue = ResidualRatio.ToString();
                string AssetCode = jsonObj["propertyNumber"].ToString();
                string AssetName = Program.TrimTabKey(jsonObj["propertyName"].ToString());
                string AssetType = "管理";
                // The date is written as yyyy-MM-dd, followed by one empty column.
                DateTime purchaseDate = Convert.ToDateTime(jsonObj["usedDateText"]);
                string PurchaseDate = string.Format("{0:yyyy-MM-dd}", purchaseDate);
                string assetState = "正常";
                // expectedUseMonth must be a whole number; it is parsed as an int and written
                // through a double, so 60 is written as "60".
                double UsagePeriod = int.Parse(jsonObj["expectedUseMonth"].ToString());
                string AI = "1601";
                string AD = "1602";
                string EP = "1601";
                decimal originalValue = Convert.ToDecimal(jsonObj["originalValue"]);

                // Accumulated depreciation, depreciated months and monthly depreciation are copied
                // as the service sends them, with no parsing.
                string cumulativeDepreciation = jsonObj["beginDepreciated"].ToString();
                string cumulativePeriod = jsonObj["depreciatedMonth"].ToString();
                string TakePartDepreciateValue = jsonObj["monthDepreciation"].ToString();

                Program.AppendXMLNode(xmldoc, fixedassetsitemrecords, "FIXEDASSETS",
                    AssetCode + "\t" + AssetName + "\t" + GenreName + "\t" + AssetType + "\t" + PurchaseDate + "\t\t"
                    + assetState + "\t平均年限法\t" + UsagePeriod.ToString() + "\t"
                    + ResidualValue + "\t" + AI + "\t" + AD + "\t" + EP + "\t" + originalValue.ToString() + "\t"
                    + cumulativePeriod + "\t" + cumulativeDepreciation + "\t" + TakePartDepreciateValue + "\t"
                );
            }
            xn.AppendChild(fixedassetsitemrecords);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Same row layout as AppendFixedAssetsToXML, read from the P-prefixed card format.
        /// ExportOneAcct falls back to it when the propertyList path fails.
        /// </summary>
        private void AppendFixedAssetsToXML2(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode xn = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, xn, "FIXEDASSETSRFIELD",Program.FIXEDASSETSRFIELD);
            XmlElement fixedassetsitemrecords = xmldoc.CreateElement("FIXEDASSETSRECORDS");

            Dictionary<string, Dictionary<string, string>> fAssItem = new Dictionary<string, Dictionary<string, string>>();

            foreach (JToken item in array)
            {
                JObject jsonObj = (JObject)item;
                Dictionary<string, string> dict = new Dictionary<string, string>();
                string creator = "";
                string GenreName = jsonObj["Pzclb"].ToString();
                // As above, the Pczl percentage is divided by 100, so 5 becomes 0.05.
                double ResidualRatio = Convert.ToDouble(jsonObj["Pczl"].ToString()) / 100;
                string ResidualValue = ResidualRatio.ToString();
                string AssetCode = jsonObj["Pcode"].ToString();
                string AssetName = Program.TrimTabKey(jsonObj["Pname"].ToString());
                string AssetType = "管理";
                DateTime purchaseDate = Convert.ToDateTime(jsonObj["Psyrq"]);
                string PurchaseDate = string.Format("{0:yyyy-MM-dd}", purchaseDate);
                string assetState = "正常";
                double UsagePeriod = int.Parse(jsonObj["Pyjsyqs"].ToString());
                string AI = "1601";
                string AD = "1602";
                string EP = "1601";
                decimal originalValue = Convert.ToDecimal(jsonObj["Pyz"]);

                string cumulativeDepreciation = jsonObj["Pqcljzj"].ToString();
                string cumulativePeriod = jsonObj["Pyzjqs"].ToString();
                string TakePartDepreciateValue = jsonObj["Pyzj"].ToString();

                Program.AppendXMLNode(xmldoc, fixedassetsitemrecords, "FIXEDASSETS",
                    AssetCode + "\t" + AssetName + "\t" + GenreName + "\t" + AssetType + "\t" + PurchaseDate + "\t\t"
                    + assetState + "\t平均年限法\t" + UsagePeriod.ToString() + "\t"
                    + ResidualValue + "\t" + AI + "\t" + AD + "\t" + EP + "\t" + originalValue.ToString() + "\t"
                    + cumulativePeriod + "\t" + cumulativeDepreciation + "\t" + TakePartDepreciateValue + "\t"
                );
            }
            xn.AppendChild(fixedassetsitemrecords);

            xmldoc.Save(FilePath + FileName + ".xml");
        }



        /// <summary>
        /// Exports one book into AcctName.xml and returns "True" on success. Otherwise it returns a
        /// short label naming the failed request or parse step. bookId selects the book, extInfo is
        /// sent as CustomerID, and userId is used only when bVer20 is set. The steps must keep this
        /// order, because later ones read the dictionaries and file nodes that earlier ones build.
        /// </summary>
        public string ExportOneAcct(string userId,string bookId,string AcctName,string extInfo="")
        {
            bool bIsPost = true;
            if (bIsPost)
            {
                string sRequestUrl = Program.IP + "/getacct?bookid=" + Uri.EscapeDataString(bookId ?? "") + "&CustomerID="+ Uri.EscapeDataString(extInfo ?? "") + "&entno=" + Uri.EscapeDataString(priseno.ToString()) + "&username=" + Uri.EscapeDataString(curUsername ?? "") + "&etype=" + iType.ToString();
                if (bVer20)
                {
                    sRequestUrl = sRequestUrl + "&ver20=1&custid=" +userId;
                }
                if(newVer20)
                {
                    sRequestUrl += "&new20=1";
                }
                // One WebClient serves every request. Each call passes a full URL to OpenRead, and
                // every response is decoded as UTF-8.
                WebClient mywebclient = new WebClient();
                mywebclient.BaseAddress = sRequestUrl;
                mywebclient.Encoding = Encoding.UTF8;
                // The header name Connect_Type is sent as written.
                mywebclient.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
                Stream stream = null;
                StreamReader sr = null;
                try
                {
                    stream=mywebclient.OpenRead(sRequestUrl);
                    sr = new StreamReader(stream);
                }
                catch (Exception ex)
                {
                    return "账套信息url";
                }

                string jsonResult = string.Empty;
                string sResZip = string.Empty;
                string ztID=string.Empty;
                
                JObject jo;
                int StartPeriod1 = 0; //账套启用年度
                int StartPeriod=0; //账套启用期间
                int EndPeriod = 0; //当前期间
                try
                {
                    // The response is unescaped, backslashes become spaces and "None," becomes
                    // "null," before parsing.
                    jsonResult = Regex.Unescape(sr.ReadToEnd());
                    jsonResult = jsonResult.Replace("\\", " ");
                    jsonResult = jsonResult.Replace("None,", "null,");
                    jo = (JObject)JsonConvert.DeserializeObject(jsonResult);
                    // A body that parses to null returns "True" before CreateExportXMLFile runs,
                    // so no file is written for that book.
                    if (jo == null) return "True";
                    // The file is created before anything else is read from jo. A book missing
                    // ZtID, startYear or startPeriod throws after the file exists, and the method
                    // returns "账套信息data".
                    CreateExportXMLFile(AcctName, jo);
                    ztID = jo["ZtID"].ToString();
                    StartPeriod1 = Convert.ToInt32(jo["startYear"].ToString());
                    // StartPeriod is yyyymm; for example, startYear 2021 and startPeriod 3 give
                    // 202103.
                    StartPeriod = StartPeriod1 * 100 + Convert.ToInt32(jo["startPeriod"]);
                    // The default end period is the current year and month as yyyymm; March 2024
                    // gives 202403.
                    EndPeriod = Convert.ToInt32(DateTime.Now.Year.ToString()
                        + (DateTime.Now.Month < 10 ? "0" + DateTime.Now.Month.ToString() : DateTime.Now.Month.ToString()));

                    if (jo["currentPeriod"].ToString() != "None" && jo["currentPeriod"].ToString() != "")
                    {
                        EndPeriod = Convert.ToInt32(jo["currentPeriod"].ToString());
                    }
                    // When the start and end periods are equal, the end becomes December of the
                    // start year. For example, 202103 becomes 202112, so the loop covers the rest
                    // of that year.
                    if (StartPeriod == EndPeriod) EndPeriod = StartPeriod1 * 100 + 12;
                   
                    //获取解压密码
                    sResZip = jo["res"].ToString();
                }
                catch (Exception ex)
                {
                    return "账套信息data";
                }
                JArray jarr = new JArray();
                
                //获取币别
                sRequestUrl = Program.IP + "/getcurrency?ztid=" + bookId.ToString() + "&period=" + EndPeriod.ToString() + "&etype=" + iType.ToString()
                    +"&res=" + sResZip + "&username=" + Uri.EscapeDataString(curUsername ?? "");

                // The currency request and its parse are not wrapped in try, so a failure here
                // leaves ExportOneAcct as an exception instead of a label.
                stream = mywebclient.OpenRead(sRequestUrl);
                sr = new StreamReader(stream);
                jsonResult = Regex.Unescape(sr.ReadToEnd());
                jsonResult = jsonResult.Replace("None,", "null,");
                jo = (JObject)JsonConvert.DeserializeObject(jsonResult);

                jarr = (JArray)jo["items"];

                AppendCurrencyToXML(AcctName, jarr);

                sRequestUrl = Program.IP + "/getsubject?bookid=" + ztID + "&res=" + sResZip + "&etype=" + iType.ToString() + "&username=" + Uri.EscapeDataString(curUsername ?? "");
                //获取科目
                try
                {
                    stream = mywebclient.OpenRead(sRequestUrl);
                    sr = new StreamReader(stream);
                }
                catch (Exception ex)
                {
                    return "科目信息url";
                }
                //获取科目
                try
                {
                    jsonResult = Regex.Unescape(sr.ReadToEnd());
                    jsonResult = jsonResult.Replace("\\", " ");
                    jsonResult = jsonResult.Replace("None,", "null,");
                    // JsonReplaceSign runs after the backslashes are removed, so it sees the plain
                    // quotes.
                    jsonResult = JsonReplaceSign(jsonResult);
                    int iMaxLevel = 0;
                    string AcctLvStr="";
                    jarr = (JArray)JsonConvert.DeserializeObject(jsonResult);
                    // dctLevel must hold the cumulative lengths before AppendAccountToXML2 runs,
                    // and the account rows go in before the ACCTLEVEL and ACCTACL nodes.
                    dctLevel= GetMaxLevelLen2(jarr, ref iMaxLevel,ref AcctLvStr); //科目级次加总字典
                    AppendAccountToXML2(AcctName, jarr, dctLevel);
                    AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);
                }
                catch (Exception ex)
                {
                    return "科目信息data";
                }

                //获取辅助核算档案
                sRequestUrl = Program.IP + "/getassistitem?bookid=" + ztID + "&res=" + sResZip + "&etype=" + iType.ToString() + "&username=" + Uri.EscapeDataString(curUsername ?? "");

                try
                {
                    stream = mywebclient.OpenRead(sRequestUrl);
                    sr = new StreamReader(stream);
                }
                catch (Exception ex)
                {
                    return "辅助核算信息url";
                }
                //获取辅助核算
                try
                {
                    jsonResult = Regex.Unescape(sr.ReadToEnd());
                    jsonResult = jsonResult.Replace("\\", " ");
                    jsonResult = jsonResult.Replace("None,", "null,");
                    // An empty body leaves dctASSISTITEMS as it was, so vouchers and balances then
                    // find no assist items for this book.
                    if (jsonResult != "")
                    {
                        try {
                            jarr = (JArray)JsonConvert.DeserializeObject(jsonResult);

                        } catch {
                            // When parsing fails, the text is shown in an editable dialog and the
                            // edited text is parsed again. A second failure is caught by the outer
                            // catch and returns the data label.
                            JSONError jee = new JSONError(jsonResult);
                            jee.ShowDialog();
                            jsonResult = jee.richTextBox.Text;
                            jarr = (JArray)JsonConvert.DeserializeObject(jsonResult);

                        }
                        dctASSISTITEMS = GetAssistItems(jarr);
                    }
                }
                catch (Exception ex)
                {
                    return "辅助核算信息data";
                }

                //获取凭证号
                sRequestUrl = Program.IP + "/getvouchernum?bookid=" + ztID + "&res=" + sResZip + "&etype=" + iType.ToString() + "&username=" + Uri.EscapeDataString(curUsername ?? "");
                try
                {
                    stream = mywebclient.OpenRead(sRequestUrl);
                    sr = new StreamReader(stream);
                }
                catch (Exception ex)
                {
                    return "vouchernum url";
                }
                //获取凭证号
                try
                {
                    jsonResult = Regex.Unescape(sr.ReadToEnd());
                    jsonResult = jsonResult.Replace("\\", " ");
                    jsonResult = jsonResult.Replace("None,", "null,");
                    jsonResult = JsonReplaceSign(jsonResult);
                    if (jsonResult != "")
                    {
                        jo = (JObject)JsonConvert.DeserializeObject(jsonResult);
                        jarr = (JArray)jo["items"];
                        // An empty body skips this step, and dctVoucherNum keeps whatever it held
                        // before.
                        AppendVoucherNumToXML(jarr);
                    }

                }
                catch (Exception ex)
                {
                    return "vouchernum data";
                }

                //循环从账套期间导出凭证
                AppendVoucherHeaderToXML(AcctName);
                // Periods are counted as yyyymm integers. When the month reaches 13, iPeriod jumps
                // to January of the next year, and the request uses that value. For example, with
                // the end at 202203: 202112, then 202113 becomes 202201, then 202202 and 202203.
                // With the end at 202112, the loop stops before 202113.
                for (int iPeriod = StartPeriod; iPeriod <= EndPeriod; iPeriod++)
                {
                    int iYear = Convert.ToInt32(iPeriod.ToString().Substring(0, 4));
                    int iMonth = Convert.ToInt32(iPeriod.ToString().Substring(4, 2));
                    if (iMonth >= 13) iPeriod = (iYear+1) * 100 +1;
                     
                    sRequestUrl = Program.IP + "/getvoucher?bookid=" + ztID + "&res=" + sResZip + "&period=" + iPeriod.ToString() + "&etype=" + iType.ToString()
                        + "&username=" + Uri.EscapeDataString(curUsername ?? "");
                    try
                    {
                        stream = mywebclient.OpenRead(sRequestUrl);
                        sr = new StreamReader(stream);
                    }
                    catch (Exception ex)
                    {
                        return "凭证信息 url";
                    }
                    //获取凭证
                    try
                    {
                        jsonResult = Regex.Unescape(sr.ReadToEnd());
                        // In this response backslashes are removed outright, not turned into
                        // spaces.
                        jsonResult = jsonResult.Replace("\\", "");
                        jsonResult = jsonResult.Replace("None,", "null,");
                        // The pattern deletes three characters: a digit, a double quote, and any
                        // next character other than a space, comma, newline or closing brace. For
                        // example, 5"x is removed completely.
                        jsonResult = Regex.Replace(jsonResult, "\\d\"[^ ,\n}]", "");
                        jsonResult = Program.jsonString(jsonResult);
                        if (jsonResult != "")
                        {
                            try {
                                jo = (JObject)JsonConvert.DeserializeObject(jsonResult);
                            }
                            catch {
                                JSONError jee = new JSONError(jsonResult);
                                jee.ShowDialog();
                                jsonResult = jee.richTextBox.Text;
                                jo = (JObject)JsonConvert.DeserializeObject(jsonResult);

                            }
                            jarr = (JArray)jo["items"];
                            // Each period's vouchers are added to the same container, in period
                            // order.
                            AppendVoucherToXML2(AcctName, jarr);
                        }


                    }
                    catch (Exception ex)
                    {
                        return "凭证信息 data";
                    }
                }

                //获取初始余额
                sRequestUrl = Program.IP + "/getbalanceinit?bookid=" + ztID + "&res=" + sResZip 
                    + "&etype=" + iType.ToString() + "&username=" + Uri.EscapeDataString(curUsername ?? "");
                try
                {
                    stream = mywebclient.OpenRead(sRequestUrl);
                    sr = new StreamReader(stream);
                }
                catch (Exception ex)
                {
                    return "余额信息 url";
                }
                //获取余额
                try
                {
                    jsonResult = Regex.Unescape(sr.ReadToEnd());
                    jsonResult = jsonResult.Replace("\\", " ");
                    jsonResult = jsonResult.Replace("None,", "null,");
                    jsonResult = JsonReplaceSign(jsonResult);
                    if (jsonResult != "")
                    {
                        try
                        {
                            jarr = (JArray)JsonConvert.DeserializeObject(jsonResult);
                        }
                        catch
                        {
                            JSONError jee = new JSONError(jsonResult);
                            jee.ShowDialog();
                            jsonResult = jee.richTextBox.Text;
                            jarr = (JArray)JsonConvert.DeserializeObject(jsonResult);

                        }
                        // The balances are written with the book's start period as their year and
                        // period.
                        AppendInitBalanceToXML(AcctName, jarr, StartPeriod);
                    }
                }
                catch (Exception ex)
                {
                    return "余额信息 data";
                }

                //获取固定资产类别
                sRequestUrl = Program.IP + "/getfixedassetstype?bookid=" + ztID + "&res=" + sResZip
                    + "&etype=" + iType.ToString() + "&username=" + Uri.EscapeDataString(curUsername ?? "");
                try
                {
                    stream = mywebclient.OpenRead(sRequestUrl);
                    sr = new StreamReader(stream);
                }
                catch (Exception ex)
                {
                    return "固定资产类别 url";
                }
                //获取固定资产类别
                try
                {
                    jsonResult = Regex.Unescape(sr.ReadToEnd());
                    jsonResult = jsonResult.Replace("\\", " ");
                    jsonResult = jsonResult.Replace("None,", "null,");
                    jo = (JObject)JsonConvert.DeserializeObject(jsonResult);
                    // The category step is skipped when code is "400" or msg is "暂无数据". A reply
                    // without either property throws and returns the data label.
                    if ((jo["code"].ToString() != "400") && jo["msg"].ToString() != "暂无数据")
                    {
                        jarr = (JArray)jo["data"];
                        AppendFixedAssetTypesToXML2(AcctName, jarr);
                    }
                }
                catch (Exception ex)
                {
                    return "固定资产类别 data";
                }
                //获取固定资产卡片信息
                sRequestUrl = Program.IP + "/getfixedassets?bookid=" + ztID + "&res=" + sResZip 
                    + "&period=" + EndPeriod.ToString() + "&etype=" + iType.ToString() + "&username=" + Uri.EscapeDataString(curUsername ?? "");
                try
                {
                    stream = mywebclient.OpenRead(sRequestUrl);
                    sr = new StreamReader(stream);
                }
                catch (Exception ex)
                {
                    return "固定资产卡片信息 url";
                }
                //获取固定资产
                try
                {
                    jsonResult = Regex.Unescape(sr.ReadToEnd());
                    jsonResult = jsonResult.Replace("\\", " ");
                    jsonResult = jsonResult.Replace("None,", "null,");
                    jo = (JObject)JsonConvert.DeserializeObject(jsonResult);

                    if ((jo["code"].ToString() != "400") && jo["msg"].ToString() != "暂无数据")
                    {
                        // The nested propertyList path is tried first. Any exception on that path,
                        // including one inside AppendFixedAssetsToXML, falls back to reading
                        // "data" as a flat array. The fallback reloads the file from disk, so rows
                        // from the failed attempt, never saved, are discarded.
                        try
                        {
                            jarr = (JArray)jo["data"]["propertyList"]["items"];
                            AppendFixedAssetsToXML(AcctName, jarr);
                        }
                        catch (Exception ex)
                        {
                            jarr = (JArray)jo["data"];
                            AppendFixedAssetsToXML2(AcctName, jarr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    return "固定资产卡片信息 data";
                }
            }

            return "True";
        }

        /// <summary>
        /// Fills dctVoucherNum from FGroupID to FName, starting from an empty map. Nothing is
        /// written to the XML file; a repeated FGroupID keeps the last name.
        /// </summary>
        private void AppendVoucherNumToXML(JArray voucherNum)
        {
            dctVoucherNum = new Dictionary<string, string>();
            foreach (JToken item in voucherNum)
            {
                JObject jsonObj = (JObject)item;
                dctVoucherNum[jsonObj["FGroupID"].ToString()] = jsonObj["FName"].ToString();
            }
        }

        /// <summary>
        /// Walks the JSON text and fixes string values that open with :" so they parse. Inside such
        /// a value, a double quote not followed directly by a comma or } becomes the full-width ”
        /// character, and each hyphen becomes a space. The first quote followed by a comma or }
        /// ends the value. For example, {"a":"x"y-z"} becomes {"a":"x”y z"}.
        /// </summary>
        public string JsonReplaceSign(string strJson)
        {
            char[] chars = strJson.ToCharArray();
            int len = chars.Length;
            for (int k = 0; k < len; k++)
            {
                if (chars[k] == ':' && chars[k + 1] == '"')
                {
                    // The closing quote must be followed directly by a comma or a brace. A quote
                    // followed by a space or newline is replaced instead, and the scan runs on
                    // into the text after it. A quoted "-500" also becomes " 500".
                    for (int i = k + 2; i < len; i++)
                    {
                        if (chars[i] == '"')
                        {
                            if (chars[i + 1] != ',' && chars[i + 1] != '}')
                            {
                                chars[i] = '”';
                            }
                            else if (chars[i + 1] == ',' || chars[i + 1] == '}')
                            {
                                break;
                            }
                        }
                        else if (chars[i] == '-')
                        {
                            chars[i] = ' ';
                        }
                        else
                        {
                            continue;
                        }

                    }
                }

            }
            // The scan changes characters in place, so the result has the same length as the
            // input.
            return new string(chars);
        }

    }
}
