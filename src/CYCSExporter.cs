/*
 * Logs in to a remote service, lists the account sets it returns, and exports a chosen set into
 * one XML file with an EXPDATA root. ExportOneAcct drives the export. It fetches base info,
 * subjects, auxiliary items, vouchers for each month and opening balances over HTTP, then hands
 * each part to a private writer. CreateExportXMLFile creates the file. Each later writer reloads
 * that file into the shared xmldoc, adds nodes and saves it again, so the writers must run in the
 * order ExportOneAcct calls them. Login must run first because it sets curUsername and FilePath,
 * which every later request URL and file path uses.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace ObvaLor
{
    /// <summary>
    /// Exporter behind IAcctExporter. Most records are written as tab-separated strings inside XML
    /// elements, so field order inside each string is the record layout.
    /// </summary>
    public class CYCSExporter : IAcctExporter
    {
        /// <summary>
        /// Sent as the etype query value on every request this class builds.
        /// </summary>
        private int iType = 9;

        /// <summary>
        /// Set by Login and sent as the username parameter on every export request.
        /// </summary>
        private String curUsername;
        private String curPassword;

        /// <summary>
        /// Per-user folder under MainConfig.FILE_PATH, ending in a backslash. Writers append the
        /// account name and ".xml" to it.
        /// </summary>
        private String FilePath;

        /// <summary>
        /// Created by CreateExportXMLFile and reused by every writer. Each writer reloads it from
        /// disk first, so its in-memory state between calls does not matter.
        /// </summary>
        private XmlDocument xmldoc;
        private XmlElement xmlelem;

        /// <summary>
        /// Maps a subject code to its auxiliary item name. It is rebuilt by each AppendAccountToXML
        /// call and holds only subjects that have an auxiliary item.
        /// </summary>
        private Dictionary<String, String> dctKMFZHS;
        /// <summary>
        /// Maps an AuxAccItem id to the Name returned by getassistitem. ExportOneAcct fills it
        /// before subjects and vouchers are written.
        /// </summary>
        private Dictionary<String, String> dctASSISTITEMS;
        /// <summary>
        /// Maps a currency name as it appears in WBDW to a currency code. It is filled from
        /// AppendCurrencyToXML before subjects and balances read it.
        /// </summary>
        private Dictionary<String, String> dctCurr;
        
        /// <summary>
        /// Escapes the credentials into the login URL and fills lvAcct from the "list" array of the
        /// JSON response. On a request exception it shows the message and returns "LoginZWY". On
        /// success it returns an empty string.
        /// </summary>
        public String Login(String username, String password, ref ListView lvAcct, String enterpriseno, String verifycode)
        {
            curUsername = username;
            curPassword = password;

            String url = Program.IP + "/login?webdisplay=0&loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&etype=" + iType;
            String strResult = "";
            try
            {
                strResult = CommonUtils.CommonLogin(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }

            JObject jo = (JObject)JsonConvert.DeserializeObject(strResult);
            JArray ja = (JArray)jo["list"];
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            // Each row shows khId as its text, then a 1-based ordinal, then khmc, then nsqj and
            // nsrsbh joined by a tab.
            for (Int32 i = 0; i < ja.Count; i++)
            {
                JObject joList = (JObject)ja[i];
                ListViewItem item = new ListViewItem();

                item.Text = joList["khId"].ToString();                  //账套ID
                item.SubItems.Add((i + 1).ToString());
                item.SubItems.Add(joList["khmc"].ToString());             //账套名称
                String jzinfo = joList["nsqj"].ToString() + "\t" + joList["nsrsbh"].ToString();
                item.SubItems.Add(jzinfo);

                lvAcct.Items.Add(item);
            }
            lvAcct.EndUpdate();

            //账套文件夹路径
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";

            // FilePath is only set on this successful path, so export writers depend on a prior
            // successful login.
            return "";
        }

        /// <summary>
        /// Called after AppendAccountToXML so the level count and per-level code lengths are
        /// already known.
        /// </summary>
        private void AppendSubjectInfoToXML(String FileName, Int32 iMaxLevel, String AcctStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode oRootXMLNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "ACCTLEVEL", iMaxLevel.ToString());    //科目级次
            Program.AppendXMLNode(xmldoc, oRootXMLNode, "ACCTACL", AcctStr);        //长度

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes one ACCT record per subject and returns, through the ref parameters, the deepest
        /// level and the code-length string. A subject's level is its parent's level plus one. That
        /// is correct only when parents appear before their children in oAccounts.
        /// </summary>
        private void AppendAccountToXML(String FileName, JArray oAccounts, ref Int32 iMaxLevel, ref String AcctLvStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode oRootXMLNode = xmldoc.SelectSingleNode("EXPDATA");

            //计算ACCTLEVEL与ACCTACL
            Dictionary<Int32, Int32> dctKMJC = new Dictionary<Int32, Int32>();

            // The field list header goes before the ACCTRECORDS container, which is appended after
            // the loop.
            Program.AppendXMLNode(xmldoc, oRootXMLNode, "ACCTFIELD", Program.ACCTFIELD);

            XmlElement xeASSISTITEMS = xmldoc.CreateElement("ACCTRECORDS");

            String strAssisItem = "";
            // Computed once over the Code values and passed to GetKMLBByKMDM for every subject.
            Boolean bNewData = Program.CheckIsNewACCT(oAccounts, "Code");

            iMaxLevel = 0;
            AcctLvStr = "";
            // dctKMJC maps a level to the trimmed code length of the first subject that reached
            // that level.
            dctKMJC[0] = 0;

            dctKMFZHS = new Dictionary<string, string>();
            Dictionary<String, Int32> dctLevels = new Dictionary<String, Int32>();

            for (Int32 i = 0; i < oAccounts.Count; i++)
            {
                JObject joList = (JObject)oAccounts[i];

                strAssisItem = "";

                String wbbz = "";
                // WBHS must parse as a boolean such as "True" or "False". A foreign-currency
                // subject maps its WBDW name through dctCurr, and an unknown name throws
                // KeyNotFoundException. All other subjects get RMB.
                if (Convert.ToBoolean(joList["WBHS"].ToString()))
                {
                    wbbz = dctCurr[joList["WBDW"].ToString()];
                }
                else
                {
                    wbbz = "RMB";
                }

                // The id is looked up in dctASSISTITEMS, which GetAssistItems built from the same
                // rows. A subject therefore carries the item's name, not its id.
                if (joList["AuxAccItem"].ToString() != "") strAssisItem = dctASSISTITEMS[joList["AuxAccItem"].ToString()];

                #region 科目级数和科目长度

                Int32 iTmpLevel;
                if (joList["parentKmCode"].ToString() == "")
                {
                    iTmpLevel = 1;
                    dctLevels[joList["Code"].ToString()] = 1;
                }
                else
                {
                    // When the parent code has not been seen yet, TryGetValue leaves 0, so the
                    // subject ends up at level 1.
                    dctLevels.TryGetValue(joList["parentKmCode"].ToString(), out iTmpLevel);
                    iTmpLevel++;
                    dctLevels[joList["Code"].ToString()] = iTmpLevel;
                }

                // The length string grows only when a deeper level first appears. For codes 1001,
                // 100101 and 10010101 in that order, the result is iMaxLevel 3 and AcctLvStr
                // "4,2,2": the first length, then each difference from the level above.
                if (iTmpLevel > iMaxLevel)
                {
                    iMaxLevel = iTmpLevel;
                    dctKMJC[iMaxLevel] = joList["Code"].ToString().Trim().Length;
                    if (iMaxLevel == 1)
                        AcctLvStr = dctKMJC[iMaxLevel].ToString();
                    else
                        AcctLvStr += "," + (dctKMJC[iMaxLevel] - dctKMJC[iMaxLevel - 1]).ToString();
                }
                #endregion

                //含辅助项的科目特征存入字典dctKMFZHS
                if (strAssisItem != "")
                {
                    // Recorded only for subjects that have an auxiliary item, keyed by subject
                    // code.
                    dctKMFZHS[joList["Code"].ToString()] = strAssisItem;
                }

                String Unit = joList["Unit"].ToString();
                // An empty SLJEHS is written as "False".
                String strSLJEHS = joList["SLJEHS"].ToString() != "" ? joList["SLJEHS"].ToString() : "False";
                // Field order is: code, level, name through TrimTabKey, category from
                // GetKMLBByKMDM, then D when YEFX is 借 and C otherwise. Then come unit, currency
                // code, quantity flag, a literal False, the auxiliary item name and a trailing
                // tab.
                Program.AppendXMLNode(xmldoc, xeASSISTITEMS, "ACCT", joList["Code"].ToString() + "\t" + iTmpLevel.ToString() + "\t" + Program.TrimTabKey(joList["Name"].ToString()) + "\t"
                    + Program.GetKMLBByKMDM(joList["Code"].ToString(), joList["Name"].ToString(), bNewData)
                    + "\t" + (joList["YEFX"].ToString() == "借" ? "D" : "C")
                    + "\t" + Unit + "\t" + wbbz + "\t" + strSLJEHS + "\tFalse\t" + strAssisItem + "\t");
            }
            oRootXMLNode.AppendChild(xeASSISTITEMS);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Starts a fresh document, so calling it again replaces any earlier file for this name.
        /// startdate and currentdate must begin with a four-digit year and a two-digit month,
        /// because both are cut with Substring.
        /// </summary>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            xmldoc = new XmlDocument();
            XmlDeclaration XMLdec = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(XMLdec);

            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);

            XmlNode oRootXMLNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "AISNAME", FileName);        //保存路径账套名称
            Program.AppendXMLNode(xmldoc, oRootXMLNode, "COMANYNAME", FileName);     //公司名称

            // Appending "01" turns a yyyyMM value such as "202103" into "20210301".
            Program.AppendXMLNode(xmldoc, oRootXMLNode, "STARTDATE", oBaseInfo["startdate"].ToString() + "01");   //起始年月，例如201001

            // For startdate "202103" this gives year 2021 and month 3. The month goes into
            // STARTPERIOD and the year drives the PERIOD entries below.
            Int32 iStartYear = Convert.ToInt32(oBaseInfo["startdate"].ToString().Trim().Substring(0, 4));
            Int32 iStartMonth = Convert.ToInt32(oBaseInfo["startdate"].ToString().Trim().Substring(4, 2));

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "STARTPERIOD", iStartMonth.ToString());

            // Only the first six characters of currentdate are read, so a full "20210615" gives
            // CURRYEAR 2021 and CURRPERIOD 6.
            Int32 iCurYear = Convert.ToInt32(oBaseInfo["currentdate"].ToString().Trim().Substring(0, 4));

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "CURRYEAR", iCurYear.ToString());   //当前年份，例如2010
            Int32 iCurMonth = Convert.ToInt32(oBaseInfo["currentdate"].ToString().Trim().Substring(4, 2));
            Program.AppendXMLNode(xmldoc, oRootXMLNode, "CURRPERIOD", iCurMonth.ToString());    //当前期间

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "VERSIONS", Program.Versions);

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "SOFTNAME", "金财代账");//软件类型

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "SOFTVER", "1.0");      //软件版本

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "ISNEW", "1");          //0 原始凭证 1账套升级包

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "PERIODBYMONTH", "1");  //按月分帐 1 是 0 否

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "CLOSED", "1");         //账套初始日之前是否已结账 1 是 0 否

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "CASHACCT", "1001");    //现金科目，格式：1001

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "BANKACCT", "1002");    //银行科目，格式：1001

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "ASSETACCT", "1601");   //固定资产科目，格式：1001

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "DEPRACCT", "1602");    //累计折旧科目，格式：1001

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "EARNACCT", "3103");    //本年利润科目，格式：1001

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "EARNDIVACCT", "3104"); //利润分配科目，格式：1001

            String dbType = "XQY.Normal";       //标准版

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "DBTYPE", dbType);      //数据库类型 

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "PERIODCOUNT", "12");   //会计期间数，每年会计期间数12或者13

            Boolean bIsRunNian = false;        //是否是闰年
            // Gregorian leap-year rule: 2000 and 2024 are leap years, 1900 is not.
            if (iStartYear % 400 == 0 || (iStartYear % 4 == 0 && iStartYear % 100 != 0))
            {
                bIsRunNian = true;
            }

            //会计月份
            for (Int32 i = 1; i <= 12; i++)
            {
                // The twelve PERIOD entries always run January to December of the start year,
                // whatever the start month. Months with 31 days give, for example, PERIOD3
                // "3,20210301,20210331".
                if (i == 1 || i == 3 || i == 5 || i == 7 || i == 8 || i == 10 || i == 12)
                {
                    Program.AppendXMLNode(xmldoc, oRootXMLNode, "PERIOD" + i.ToString(), i.ToString() + "," + iStartYear.ToString()
                        + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01" + "," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "31");
                }
                else if (i == 2)
                {
                    // February ends on the 29th in a leap start year and on the 28th otherwise.
                    if (bIsRunNian)
                        Program.AppendXMLNode(xmldoc, oRootXMLNode, "PERIOD2", "2," + iStartYear.ToString() + "0201" + "," + iStartYear.ToString() + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, oRootXMLNode, "PERIOD2", "2," + iStartYear.ToString() + "0201" + "," + iStartYear.ToString() + "0228");
                }
                else
                {
                    // Covers April, June, September and November, which end on the 30th, such as
                    // "4,20210401,20210430".
                    Program.AppendXMLNode(xmldoc, oRootXMLNode, "PERIOD" + i.ToString(), i.ToString()
                        + "," + iStartYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01" + "," + iStartYear.ToString()
                        + (i > 9 ? i.ToString() : "0" + i.ToString()) + "30");
                }
            }

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// No verification image is used. The method returns false and leaves pbVerify as it is.
        /// </summary>
        bool IAcctExporter.DisplayVerifyPic(ref PictureBox pbVerify)
        {
            return false;
        }

        /// <summary>
        /// Writes a fixed currency list with RMB as the only base currency, flag 1. It returns the
        /// name-to-code map that becomes dctCurr. The key "*" maps to RMB.
        /// </summary>
        private Dictionary<String, String> AppendCurrencyToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode oRootXMLNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");

            XmlElement xeASSISTITEMS = xmldoc.CreateElement("CURRECORDS");

            //RMB USD,EUR,JPY,HKD,GBP,AUD
            Program.AppendXMLNode(xmldoc, xeASSISTITEMS, "CUR", "RMB\t人民币\t1\t*\t");
            Program.AppendXMLNode(xmldoc, xeASSISTITEMS, "CUR", "USD\t美元\t0\t*\t");
            Program.AppendXMLNode(xmldoc, xeASSISTITEMS, "CUR", "EUR\t欧元\t0\t*\t");
            Program.AppendXMLNode(xmldoc, xeASSISTITEMS, "CUR", "JPY\t日元\t0\t*\t");
            Program.AppendXMLNode(xmldoc, xeASSISTITEMS, "CUR", "HKD\t港元\t0\t*\t");
            Program.AppendXMLNode(xmldoc, xeASSISTITEMS, "CUR", "GBP\t英镑\t0\t*\t");
            Program.AppendXMLNode(xmldoc, xeASSISTITEMS, "CUR", "AUD\t澳元\t0\t*\t");

            // Keys are the Chinese currency names used in WBDW. A name outside these seven makes
            // later dctCurr lookups throw.
            Dictionary<String, String> dctWBNewToOldCurrCode = new Dictionary<String, String>();
            dctWBNewToOldCurrCode["美元"] = "USD";
            dctWBNewToOldCurrCode["欧元"] = "EUR";
            dctWBNewToOldCurrCode["日元"] = "JPY";
            dctWBNewToOldCurrCode["港元"] = "HKD";
            dctWBNewToOldCurrCode["英镑"] = "GBP";
            dctWBNewToOldCurrCode["澳元"] = "AUD";
            dctWBNewToOldCurrCode["*"] = "RMB";

            oRootXMLNode.AppendChild(xeASSISTITEMS);

            xmldoc.Save(FilePath + FileName + ".xml");

            return dctWBNewToOldCurrCode;            
        }

        /// <summary>
        /// Looks up sID and, when found, returns the second and third tab-separated fields of its
        /// entry through the ref parameters. On a missing id it returns false and leaves both
        /// outputs unchanged. An entry with fewer than three fields throws
        /// IndexOutOfRangeException.
        /// </summary>
        private Boolean GetAssisItemFromID(String sID, ref Dictionary<String, String> dctItems, ref String sItemCode, ref String sItemName)
        {            
            String items;            
            if (dctItems.TryGetValue(sID, out items))
            {
                items = dctItems[sID];

                String[] values = Regex.Split(items, "\t", RegexOptions.IgnoreCase);
                sItemCode = values[1];
                sItemName = values[2];
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Writes the VOUCHERFIELD header and an empty VOUCHERRECORDS element. AppendVoucherToXML
        /// later finds that element by XPath, so this must run first.
        /// </summary>
        private void AppendVoucherHeaderToXML(String FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode oRootXMLNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "VOUCHERFIELD", Program.VOUCHERFIELD);

            XmlElement xeASSISTITEMS = xmldoc.CreateElement("VOUCHERRECORDS");

            oRootXMLNode.AppendChild(xeASSISTITEMS);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// For each subject with a non-empty AuxAccItem, it requests getassistitem and stores the
        /// response's Name under that id. Subjects sharing an id repeat the request and overwrite
        /// the entry with the newer name.
        /// </summary>
        private Dictionary<String, String> GetAssistItems(JArray jA, String bookid)
        {
            Dictionary<String, String> jObj = new Dictionary<String, String>();

            List<String> lstStaffNames = new List<String>();

            for (Int32 i = 0; i < jA.Count; i++)
            {
                Dictionary<String, Object> dctValues = new Dictionary<String, Object>();

                JObject jo = (JObject)jA[i];
                if ((String)jo["AuxAccItem"] != "")
                {
                    String getassistitemurl = Program.IP + "/getassistitem?" + "&etype=" + iType + "&AuxAccItem="
                        + jo["AuxAccItem"]+ "&bookid=" + bookid + "&username="
                        + curUsername;

                    WebClient client = new WebClient();
                    client.BaseAddress = getassistitemurl;
                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");

                    String strResult = null;
                    Stream instream = null;
                    StreamReader oStreamReader = null;
                    try
                    {
                        instream = client.OpenRead(getassistitemurl);
                        oStreamReader = new StreamReader(instream);
                        strResult = Regex.Unescape(oStreamReader.ReadToEnd());
                    }
                    catch (Exception ex)
                    {
                    }
                    JObject ojo = (JObject)JsonConvert.DeserializeObject(strResult);

                    // Subjects with an empty AuxAccItem never get an entry.
                    jObj[(String)jo["AuxAccItem"]] = (String)ojo["Name"];
                }
            }

            return jObj;
        }


        /// <summary>
        /// Text containing "E" is parsed in float style, so "1.5E+3" becomes 1500. Empty text
        /// becomes 0. Anything else goes through Convert.ToDecimal with the current culture.
        /// </summary>
        private decimal ConvertDec(String strData)
        {
            Decimal decTmpValue = new System.Decimal();
            if (strData.Contains("E"))
            {
                decTmpValue = Convert.ToDecimal(Decimal.Parse(strData, System.Globalization.NumberStyles.Float));
            }
            else
            {
                if (strData == "") strData = "0";
                decTmpValue = Convert.ToDecimal(strData);
            }

            return decTmpValue;
        }

        /// <summary>
        /// oAccounts holds vouchers here, not subjects. Each voucher's detail.rows entries become
        /// one VOUCHER record each, appended under the VOUCHERRECORDS element made by
        /// AppendVoucherHeaderToXML.
        /// </summary>
        private void AppendVoucherToXML(String FileName, JArray oAccounts, Dictionary<String, String> dctASSISTITEMS)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode oRootXMLNode = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");

            for (Int32 i = 0; i < oAccounts.Count; i++)
            {
                JObject joAccount = (JObject)oAccounts[i];

                JArray ja = (JArray)joAccount["detail"]["rows"];

                for (Int32 j = 0; j < ja.Count; j++)
                {
                    String strItemCode = "";
                    String strItemName = "";
                    String strItemValue = "";
                    String strParKCode = "";

                    JObject jo = (JObject)ja[j];
                    String voucherDate = joAccount["CDate"].ToString();
                    // The accounting month is read from CDate by DateTime parsing, so CDate must
                    // be a date string the current culture accepts.
                    Int32 month = Convert.ToDateTime(joAccount["CDate"].ToString()).Month;
                    String currency = (jo["Currency"].ToString() == "") ? "RMB" : jo["Currency"].ToString();
                    // An ExRate of "0" or empty is written as "1.00", which later also selects the
                    // no-conversion branch.
                    String exChangeRate = (jo["ExRate"].ToString() == "0") ? "1.00" : jo["ExRate"].ToString();
                    exChangeRate = (exChangeRate == "") ? "1.00" : exChangeRate;
                    Decimal d_wb, d_amt, d_num, d_price;

                    #region 辅助项
                    if (jo["AuxAccItem"].ToString() != "")
                    {
                        // A value longer than six characters is treated as "code,name". Both the
                        // item id and the value keep only the text after the first comma, so
                        // "001,Sales" gives "Sales". Without a comma, IndexOf returns -1 and the
                        // whole string is kept.
                        if (jo["AuxAccValue"].ToString().Length > 6)
                        {
                            String sID = jo["AuxAccItem"].ToString();
                            String sValue = jo["AuxAccValue"].ToString();
                            strItemCode = dctASSISTITEMS[sID.Substring(sID.IndexOf(",") + 1)];
                            strItemValue = sValue.Substring(sValue.IndexOf(",") + 1);//帐套json数据中likeAuxAccValue包含编码和名称，用逗号分隔
                        }
                        else
                        {
                            // Short values are used as they are, and the item id is looked up
                            // directly. An id missing from dctASSISTITEMS throws
                            // KeyNotFoundException.
                            strItemCode = dctASSISTITEMS[jo["AuxAccItem"].ToString()];
                            strItemValue = jo["AuxAccValue"].ToString();
                        }
                        // Keeps the part of KM_Code after its first "/", or all of it when there
                        // is no "/".
                        strParKCode = jo["KM_Code"].ToString().Substring(jo["KM_Code"].ToString().IndexOf("/") + 1);
                    }
                    #endregion

                    //汇率转换，金财辅助帐要求按本位币金额导入
                    d_wb = 0;
                    // Debit and credit are summed, with empty text counting as zero.
                    Decimal d_je = ConvertDec(((jo["JFJE"].ToString() == "") ? "0" : jo["JFJE"].ToString()))
                        + ConvertDec(((jo["DFJE"].ToString() == "") ? "0" : jo["DFJE"].ToString()));

                    // With a rate other than "1.00", each side is divided by the rate and the sum
                    // is rounded to two places. JFJE "700" at rate "7" gives 100.00. Otherwise the
                    // summed amount is used unchanged.
                    if (exChangeRate.ToString() != "1.00" && exChangeRate.ToString() != "")
                    {
                        d_wb = ConvertDec(((jo["JFJE"].ToString() == "") ? "0" : jo["JFJE"].ToString())) / ConvertDec(exChangeRate.ToString())
                            + ConvertDec(((jo["DFJE"].ToString() == "") ? "0" : jo["DFJE"].ToString())) / ConvertDec(exChangeRate.ToString());
                        d_wb = Math.Round(d_wb, 2);
                    }
                    else
                    {
                        d_wb = d_je;
                    }

                    d_num = Convert.ToDecimal(jo["T_Qty"].ToString() != "" ? jo["T_Qty"].ToString() : "0");
                    d_price = Convert.ToDecimal(jo["T_Price"].ToString() != "" ? jo["T_Price"].ToString() : "0");

                    //摘要不能为空，凭证明细中摘要为空时填写"空摘要"
                    String Summary = Program.TrimTabKey(jo["Summary"].ToString());
                    // A summary that is empty after trimming is replaced with 空摘要.
                    if (Summary.Trim().Length < 1)
                        Summary = "空摘要";

                    String PZ_Num = joAccount["detail"]["Att_Num"].ToString();   //附件数
                    String oper = joAccount["Operator"].ToString();     //操作员
                    String shr = joAccount["SHR"].ToString();           //审核员
                    String checker1 = shr;                              //签字
                    String dataSource = "0";
                    String operOrigin = "0";
                    // Only the text before the first space is kept. For "1001 库存现金" the code is
                    // "1001".
                    String[] itemCodeAry = Regex.Split(jo["KM_Code"].ToString(), " ", RegexOptions.IgnoreCase);  //凭证的科目编码和科目名称是用空格分割，故科目编码要分割出来
                    String itemCode = itemCodeAry[0];   //凭证的科目编码
                    Decimal jfje = ConvertDec(jo["JFJE"].ToString());
                    Decimal dfje = ConvertDec(jo["DFJE"].ToString());
                    String dc = "";             //借贷方向
                    String cydw = "";           //存货单位

                    String jfjeTmp = "0";
                    String dfjeTmp = "0";
                    // Zero amounts are written as "0". Others use decimal's ToString, which keeps
                    // their scale, so 100.50 stays "100.50".
                    if (!jfje.Equals(new decimal(0)))
                        jfjeTmp = jfje.ToString();
                    if (!dfje.Equals(new decimal(0)))
                        dfjeTmp = dfje.ToString();

                    // Field order is: month, date, PZZH, PZ_Num, summary, subject code, currency,
                    // rate, converted amount, debit, credit, quantity, price, operator, auditor,
                    // signer, attachment count, a literal False, two empty fields, Mx_id, item
                    // name, item value and parent code part.
                    Program.AppendXMLNode(xmldoc, oRootXMLNode, "VOUCHER", month.ToString() + "\t" + voucherDate.ToString() + "\t" 
                        + joAccount["PZZH"].ToString() + "\t" + joAccount["PZ_Num"].ToString() + "\t" + Summary + "\t" + itemCode + "\t" + currency + "\t" + exChangeRate + "\t" 
                        + d_wb.ToString() + "\t" + jfjeTmp + "\t" + dfjeTmp + "\t" + d_num.ToString() + "\t" + d_price.ToString() + "\t" + oper + "\t" + shr  + "\t" + checker1
                        + "\t" + PZ_Num + "\tFalse\t\t\t" + jo["Mx_id"].ToString() + "\t" + strItemCode + "\t" + strItemValue + "\t" + strParKCode + "\t");
                }
            }
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// StartPeriod is a yyyyMM number, so 202103 gives year 2021 and month 3. Each subject
        /// produces two BAL records: one with its own currency code and one with "*". The auxiliary
        /// fields at the end are always empty here.
        /// </summary>
        private void AppendInitBalanceToXML(String FileName, JArray oAccounts, Int32 StartPeriod, String bookId)
        {
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode oRootXMLNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, oRootXMLNode, "BALFIELD", Program.BALFIELD);

            Int32 iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            Int32 iMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));

            XmlElement xeASSISTITEMS = xmldoc.CreateElement("BALRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                String TmpstrItemCode = "";
                String TmpstrItemName = "";
                String TmpstrItemValue = "";

                JObject jo = (JObject)oAccounts[i];

                String wbbz = "";
          
                // The YEFX direction decides which side gets the opening balance. Debit subjects
                // put it in the debit columns and leave the credit columns at "0".
                Boolean bDebitDir = (jo["YEFX"].ToString() == "借");
                if (Convert.ToBoolean(jo["WBHS"].ToString()))
                {
                    wbbz = dctCurr[jo["WBDW"].ToString()];
                }
                else
                {
                    wbbz = "RMB";
                }


                //期初余额
                Decimal dInitBalanceAmount = 0;
                Decimal dInitBalanceQty = 0;

                //本期发生
                Decimal dCurrentSumDebitAmount = 0;
                Decimal dCurrentSumDebitQty = 0;
                Decimal dCurrentSumCreditAmount = 0;
                Decimal dCurrentSumCreditQty = 0;

                // The four parses run in order. A parse failure keeps the values already read,
                // leaves the rest at zero, and the record is still written.
                try
                {
                    dCurrentSumDebitAmount = Convert.ToDecimal(jo["LJ_JF"].ToString()=="" ?"0.0" : jo["LJ_JF"].ToString());
                    dCurrentSumCreditAmount = Convert.ToDecimal(jo["LJ_DF"].ToString()=="" ? "0.0" : jo["LJ_DF"].ToString());
                    dInitBalanceAmount = Convert.ToDecimal(jo["YB_Balance"].ToString()=="" ? "0.0" : jo["YB_Balance"].ToString());
                    dInitBalanceQty = Convert.ToDecimal(jo["Num"].ToString() == "" ? "0" : jo["Num"].ToString());
                }
                catch (Exception ex)
                {

                }
                // Debit and credit totals are each written twice, and quantity totals stay 0. A
                // credit subject's balance is negated, so a YB_Balance of -500 is written as 500
                // in both credit amount columns.
                Program.AppendXMLNode(xmldoc, xeASSISTITEMS, "BAL", iYear.ToString() + "\t" + iMonth.ToString() + "\t" + jo["Code"].ToString() + "\t" + wbbz + "\t" + dCurrentSumDebitAmount.ToString() + "\t" + dCurrentSumDebitAmount.ToString()
                    + "\t" + dCurrentSumDebitQty.ToString() + "\t" + dCurrentSumCreditAmount.ToString() + "\t" + dCurrentSumCreditAmount.ToString() + "\t" + dCurrentSumCreditQty.ToString() + "\t0\t0\t0\t0\t0\t0\t"
                    + (bDebitDir ? dInitBalanceAmount.ToString() : "0") + "\t" + (bDebitDir ? dInitBalanceAmount.ToString() : "0") + "\t" + (bDebitDir ? dInitBalanceQty.ToString() : "0") + "\t"
                    + (bDebitDir ? "0" : (dInitBalanceAmount * -1).ToString()) + "\t" + (bDebitDir ? "0" : (dInitBalanceAmount * -1).ToString()) + "\t" + (bDebitDir ? "0" : dInitBalanceQty.ToString()) + "\t" + TmpstrItemCode + "\t" + TmpstrItemValue + "\t" + TmpstrItemName + "\t");

                // Same figures as the record above, but with "*" in the currency field.
                Program.AppendXMLNode(xmldoc, xeASSISTITEMS, "BAL", iYear.ToString() + "\t" + iMonth.ToString() + "\t" + jo["Code"].ToString() + "\t*\t" + dCurrentSumDebitAmount.ToString() + "\t" + dCurrentSumDebitAmount.ToString()
                    + "\t" + dCurrentSumDebitQty.ToString() + "\t" + dCurrentSumCreditAmount.ToString() + "\t" + dCurrentSumCreditAmount.ToString() + "\t" + dCurrentSumCreditQty.ToString() + "\t0\t0\t0\t0\t0\t0\t"
                    + (bDebitDir ? dInitBalanceAmount.ToString() : "0") + "\t" + (bDebitDir ? dInitBalanceAmount.ToString() : "0") + "\t" + (bDebitDir ? dInitBalanceQty.ToString() : "0") + "\t"
                    + (bDebitDir ? "0" : (dInitBalanceAmount * -1).ToString()) + "\t" + (bDebitDir ? "0" : (dInitBalanceAmount * -1).ToString()) + "\t" + (bDebitDir ? "0" : dInitBalanceQty.ToString()) + "\t" + TmpstrItemCode + "\t" + TmpstrItemValue + "\t" + TmpstrItemName + "\t");
            }
            // BALRECORDS is attached only after every subject has been added.
            oRootXMLNode.AppendChild(xeASSISTITEMS);
            xmldoc.Save(FilePath + FileName + ".xml");
        }


        /// <summary>
        /// Returns "True" on success, or a short tag naming the stage that failed: base info,
        /// subjects, vouchers or balances, each split into its URL step and its data step. userId
        /// must hold a dash-separated current date, a tab, and a second field.
        /// </summary>
        public String ExportOneAcct(String userId, String bookId, String AcctName, String extInfo = "")
        {
            String getAcctInfourl = Program.IP + "/getacct?" 
                + "bookid=" + bookId 
                + "&etype=" + iType 
                + "&username=" + curUsername;

            WebClient client = new WebClient();
            client.BaseAddress = getAcctInfourl;
            client.Encoding = Encoding.UTF8;
            client.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");

            Stream instream = null;
            StreamReader oStreamReader = null;

            try
            {
                // One WebClient is reused for every request in this export.
                instream = client.OpenRead(getAcctInfourl);
                oStreamReader = new StreamReader(instream);
            }
            catch (Exception ex)
            {
                return "账套信息url";
            }

            String strResult = string.Empty;

            JObject joResult;

            Int32 iCurYear = 0;
            Int32 iCurMonth = 0;
            Int32 iEndMonth = 0;
            Int32 iStartYear = 0;
            Int32 iStartMonth = 0;
            Int32 iStartPeriod = 0;

            //获取基本信息,当前期间，起始期间等
            try
            {
                // After unescaping, "None," is rewritten as "null," so the JSON parser accepts
                // those values.
                strResult = Regex.Unescape(oStreamReader.ReadToEnd());
                strResult = strResult.Replace("None,", "null,");
                joResult = (JObject)JsonConvert.DeserializeObject(strResult);    //将Json字符串转换为JObject

                String[] vals = Regex.Split(userId, "\t", RegexOptions.IgnoreCase);
                // currentdate is replaced by the first userId field without dashes, so
                // "2021-06-15" becomes "20210615". startdate loses its dashes and must end up as
                // six yyyyMM digits, because it is later parsed whole as an int period.
                joResult["currentdate"] = vals[0].Replace("-", "");
                joResult["startdate"] = joResult["startdate"].ToString().Replace("-", "");
                String sCurYMD = vals[0].Replace("-", "");
                String sBookStatus = vals[1];
                // The year and month of the dash-stripped date, such as 202106, become the upper
                // bound of the period loop.
                iCurYear = Convert.ToInt32(sCurYMD.Trim().Substring(0, 4));
                // The year and month of the dash-stripped date, such as 202102, are the upper
                // bound of the period loop.
                iCurMonth = Convert.ToInt32(sCurYMD.ToString().Trim().Substring(0, 6));

                // Must come before any other writer, because every writer reloads the file created
                // here.
                CreateExportXMLFile(AcctName, joResult);

                iStartYear = Convert.ToInt32(joResult["startdate"].ToString().Substring(0, 4));
                iStartMonth = Convert.ToInt32(joResult["startdate"].ToString().Substring(4, 2));
                iStartPeriod = Convert.ToInt32(joResult["startdate"].ToString());
            }
            catch (Exception ex)
            {
                return "账套信息data";
            }

            //获取账套科目
            getAcctInfourl = Program.IP + "/getsubject?" + "bookid=" 
                + bookId + "&etype=" + iType 
                + "&username=" + curUsername;

            try
            {
                instream = client.OpenRead(getAcctInfourl);
                oStreamReader = new StreamReader(instream);
                strResult = Regex.Unescape(oStreamReader.ReadToEnd());
            }
            catch (Exception ex)
            {
                return "科目信息url";
            }

            // Backslashes left after unescaping become spaces, and "CM" and "TM" in double quotes
            // are rewritten with single quotes before parsing.
            strResult = strResult.Replace("\\", " ");
            strResult = strResult.Replace("\"CM\"", "'CM'");
            strResult = strResult.Replace("\"TM\"", "'TM'");

            //写账户科目信息
            Int32 iMaxLevel = 0;        //记录科目最大等级
            String AcctLvStr = "";      //记录科目长度的字符串
            JArray jaAcct;
            try
            {
                JObject joAccount = (JObject)JsonConvert.DeserializeObject(strResult);
                jaAcct = (JArray)joAccount["rows"];                                        //取出Json项名为rows的数组数据，即科目信息
                // Auxiliary items and the currency map are built first because AppendAccountToXML
                // reads dctASSISTITEMS and dctCurr. The subject level data then feeds
                // AppendSubjectInfoToXML.
                dctASSISTITEMS = GetAssistItems(jaAcct, bookId);
                dctCurr = AppendCurrencyToXML(AcctName, null);
                AppendAccountToXML(AcctName, jaAcct, ref iMaxLevel, ref AcctLvStr);            //将每个科目的信息写入对应的xml元素，并得到iMaxLevel与AcctLvStr
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);                        //按照得到的科目最大级次，得到的科目长度字符串写入XML
            }
            catch (Exception ex)
            {
                return "科目信息data";
            }

            #region 导出凭证和科目期初余额
            // The same subject rows later supply the opening balance fields, such as YB_Balance,
            // LJ_JF and LJ_DF.
            JArray initBalances = jaAcct;
            JArray oAccounts = null;

            AppendVoucherHeaderToXML(AcctName);

            //从起始期间到当前期间逐月导出凭证
            for (Int32 iPeriod = iStartPeriod; iPeriod <= iCurMonth; iPeriod++)
            {
                // Periods are yyyyMM integers that count up by one. When the month reaches 13, the
                // period jumps to January of the next year. From 202111 to a bound of 202202, the
                // requests are 202111, 202112, 202201 and 202202.
                Int32 iYear = Convert.ToInt32(iPeriod.ToString().Substring(0, 4));
                Int32 iMonth = Convert.ToInt32(iPeriod.ToString().Substring(4, 2));
                if (iMonth >= 13)
                {
                    iPeriod = (iYear + 1) * 100 + 1;
                }

                getAcctInfourl = Program.IP + "/getvoucher?" + "bookid=" + bookId 
                    + "&period=" + iPeriod
                    + "&etype=" + iType 
                    + "&username=" + curUsername;

                try
                {
                    instream = client.OpenRead(getAcctInfourl);
                    oStreamReader = new StreamReader(instream);
                    strResult = Regex.Unescape(oStreamReader.ReadToEnd());
                }
                catch (Exception ex)
                {
                    return "凭证信息url";
                }

                strResult = strResult.Replace("\\", " ");
                strResult = strResult.Replace("None,", "null,");
                try
                {
                    // The response passes through Program.jsonString after the backslash and None
                    // replacements.
                    strResult = Program.jsonString(strResult);

                    joResult = (JObject)JsonConvert.DeserializeObject(strResult);
                    try
                    {
                        // A rows value that is not an array fails the cast and the period is
                        // skipped. A missing rows value gives null and writes nothing for that
                        // period.
                        oAccounts = (JArray)(joResult["rows"]);
                    }
                    catch (Exception e)
                    {
                        continue;
                    }
                    if (oAccounts != null)
                        AppendVoucherToXML(AcctName, oAccounts, dctASSISTITEMS);             //取rows，写入凭证
                }
                catch (Exception ex)
                {
                    return "凭证信息data";
                }
            }

            //写账户科目期初余额信息
            try
            {
                // Balances are written after all vouchers, using the start period for every BAL
                // record.
                AppendInitBalanceToXML(AcctName, initBalances, iStartPeriod, bookId);
            }
            catch (Exception ex)
            {
                return "余额data";
            }

            #endregion

            return "True";
        }
    }
}
