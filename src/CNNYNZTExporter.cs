/*
 * Exports one bookkeeping set from a remote accounting service, reached through the server at
 * Program.IP, into a single XML file of tab-separated records. Login sends the credentials, fills
 * a ListView with the returned sets and fixes the output folder. ExportOneAcct then fetches basic
 * settings, subjects, auxiliary items, monthly vouchers, opening balances and fixed assets, in
 * that order. Each Append method reloads the XML file from disk, adds one section under EXPDATA
 * and saves it again, so the file carries the state between steps and CreateExportXMLFile must run
 * first. Maps built while writing subjects and auxiliary items are read later when writing
 * vouchers and balances.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Linq;
using System.Net;
using System.IO;
using System.Web;
using System.Xml.Linq;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ObvaLor
{
    /// <summary>
    /// Implements IAcctExporter. One instance holds the login state and the maps shared between
    /// export steps. Repeated exports on the same instance therefore reuse KJType and any map that
    /// a later step does not rebuild.
    /// </summary>
    public class CNNYNZTExporter : IAcctExporter
    {
        /// <summary>
        /// Sent as the etype query value on the verification picture request, the login request and
        /// every export request.
        /// </summary>
        private int iType = 996;

        /// <summary>
        /// Chooses the category helper in AppendAccountToXML: 3 selects Program.GetMFByKMDM and any
        /// other value selects GetKMLBByKMDM. CreateExportXMLFile sets it only for accounting codes
        /// "4" and "3"; any other code leaves the earlier value in place.
        /// </summary>
        private int KJType = 1;
        
        /// <summary>
        /// Maps an original subject code to its first auxiliary type name and is filled by
        /// AppendAccountToXML. Vouchers and balances look codes up here before remapping them, so
        /// the keys are the unpadded codes.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS = new Dictionary<string, string>();
        /// <summary>
        /// Maps an auxiliary item id to "ItemClass\tcode\tname\tspec\tunit", as built by
        /// GetAssistItems. GetAssisItemFromID reads fields 1 to 4 of that value.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS = new Dictionary<string, string>();
        /// <summary>
        /// Maps a subject level to the longest code length seen at that level. ExportOneAcct
        /// assigns it from GetMaxLevelLen before the accounts are written.
        /// </summary>
        private Dictionary<int, int> dctLevel = new Dictionary<int, int>();
        /// <summary>
        /// Maps an original code to its zero-padded code. Only codes shorter than their level's
        /// longest code are added; any code not found here is written unchanged.
        /// </summary>
        private Dictionary<string, string> dctKMDM = new Dictionary<string, string>();
        private string priseno = "";
        private string ssername = "";
        /// <summary>
        /// Used as the username parameter of every export request and as the folder name under
        /// MainConfig.FILE_PATH.
        /// </summary>
        private string curUsername;
        /// <summary>
        /// Holds the password after Login's percent-encoding, not the text the user typed.
        /// </summary>
        private string curPassword;
        /// <summary>
        /// Output folder ending in a backslash, set only by Login. Every XML file is written to
        /// FilePath + account name + ".xml".
        /// </summary>
        private string FilePath;

        /// <summary>
        /// Created by CreateExportXMLFile and then reused by every Append method, each of which
        /// reloads it from the file before adding to it. It stays null until that first call.
        /// </summary>
        private XmlDocument xmldoc;
        private XmlElement xmlelem;

        /// <summary>
        /// Requests a verification picture with a 3-second timeout. A timeout or HTTP error throws
        /// from GetResponse to the caller. Only a Content-Type that starts with "image/"
        /// (case-insensitive) is decoded into pbVerify; any other reply is not read and the method
        /// returns false.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {

            string url = Program.IP + "/getverifypic?etype=" + iType.ToString();
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
            webRequest.UserAgent = "Mozilla/6.0 (MSIE 6.0; Windows NT 5.1; Natas.Robot)";
            webRequest.Timeout = 3000;

            WebResponse myResponse = webRequest.GetResponse();

            if (myResponse.ContentType.ToLower().StartsWith("image/"))
            {
                using (Stream stream = myResponse.GetResponseStream())
                {
                    pbVerify.Image = Image.FromStream(stream);
                }
                return true; //image
            }
            else
            {
                return false; //json
            }


        }


        /// <summary>
        /// Rebuilds lvAcct from the account array, reading the id, name and status under the keys
        /// passed in. BeginUpdate and EndUpdate wrap the adds so the list redraws once.
        /// </summary>
        private void RefreshAcctList(JArray ja, ref ListView lvAcct, string sID, string sAcctName, string sUserID)
        {
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            for (int i = 0; i < ja.Count; i++)
            {
                JObject jo = null;
                // An entry that is not a JSON object fails the cast and is skipped.
                try
                {
                    jo = (JObject)ja[i];
                }
                catch (Exception)
                {
                    continue;
                }
                ListViewItem lvi = new ListViewItem();
                // Rows with an empty id are skipped, but the second column still uses the array
                // position. A skipped entry therefore leaves a gap in the numbering, such as 1
                // then 3.
                if (jo[sID].ToString() != "")
                {
                    lvi.Text = jo[sID].ToString();
                    // Newlines, dots, question marks and asterisks all become spaces, e.g. "A.B*"
                    // → "A B ".
                    string sname = jo[sAcctName].ToString().Replace('\n', ' ');
                    sname = sname.Replace('.', ' ');
                    sname = sname.Replace('?', ' ');
                    sname = sname.Replace('*', ' ');
                    lvi.SubItems.Add((i+1).ToString());
                    lvi.SubItems.Add(sname); //统一去掉错误命名字符..?*
                    lvi.SubItems.Add(jo[sUserID].ToString());
                    lvAcct.Items.Add(lvi);
                }
            }
            lvAcct.EndUpdate();
        }

        /// <summary>
        /// Sends the credentials as query parameters, fills lvAcct with the returned sets and sets
        /// FilePath. Returns "" on success, "LoginZWY" when the request throws, and "LoginFail"
        /// when the reply is "555". ExportOneAcct depends on the curUsername and FilePath stored
        /// here, so Login must run first.
        /// </summary>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno = "", string verifycode = "")
        {
            // Percent-encodes the characters that would break the query string. % is replaced
            // first so that later escapes are not encoded twice, e.g. "a+b%" → "a+b%25" →
            // "a%2Bb%25". The user name and verification code are sent unencoded.
            password = password.Replace("%", "%25").Replace("+", "%2B").Replace(" ", "%20").Replace("/", "%2F").Replace("?", "%3F").Replace("#", "%23").Replace("&", "%26");
            curUsername = username;
            curPassword = password;
            ssername = username;
            priseno = enterpriseno;
            string url = Program.IP + "/login?loginname=" + username + "&loginpwd=" + password + "&verifycode=" + verifycode + "&etype=" + iType.ToString();
            string strRes = "";
            try
            {
                strRes = CommonUtils.CommonLogin(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }
            // The literal reply "555" leads to the credential message and "LoginFail"; any other
            // text is parsed as the account list.
            if (strRes == "555")
            {
                MessageBox.Show("诺诺云账号密码不正确");
                return "LoginFail";
            }
            // Turns " None", including its leading space, into "null" so that Json.NET can parse
            // it. The reply must then be a JSON array, or the cast throws to the caller.
            strRes = strRes.Replace(" None", "null"); 
            JObject jo = null;
            JArray ja = null;
            ja = (JArray)JsonConvert.DeserializeObject(strRes);
            RefreshAcctList(ja, ref lvAcct, "id", "name", "accountStatus");

            // The per-user folder set here is where ExportOneAcct saves every XML file.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            return "";
        }

        /// <summary>
        /// Starts a new XML document with root EXPDATA and header values taken from oBaseInfo, then
        /// writes it to FilePath + FileName + ".xml". Save overwrites any file of that name, so
        /// every later Append call builds on this fresh file.
        /// </summary>
        private void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            xmldoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);

            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");

            // The account name is written to both AISNAME and COMANYNAME.
            Program.AppendXMLNode(xmldoc, root, "AISNAME", FileName);
            Program.AppendXMLNode(xmldoc, root, "COMANYNAME", FileName);

            // year and month must convert to integers or Convert throws, which ExportOneAcct turns
            // into its account-info data error.
            Int32 initYear = Convert.ToInt32(((JValue)oBaseInfo["year"]).ToString());
            Int32 initMonth = Convert.ToInt32(((JValue)oBaseInfo["month"]).ToString());
            // STARTDATE is the yyyyMMdd of the first day of the start month: year 2023 and month 5
            // → 202305 + "01" = "20230501".
            Program.AppendXMLNode(xmldoc, root, "STARTDATE", (initYear * 100 + initMonth).ToString() + "01");
            Program.AppendXMLNode(xmldoc, root, "STARTPERIOD", initMonth.ToString());

            Int32 currYear = Convert.ToInt32(((JValue)oBaseInfo["currentYear"]).ToString());
            Program.AppendXMLNode(xmldoc, root, "CURRYEAR", currYear.ToString());
            Int32 currMonth = Convert.ToInt32(((JValue)oBaseInfo["currentMonth"]).ToString());
            Program.AppendXMLNode(xmldoc, root, "CURRPERIOD", currMonth.ToString());

            Program.AppendXMLNode(xmldoc, root, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, root, "SOFTNAME", "诺诺云诺帐通");
            Program.AppendXMLNode(xmldoc, root, "SOFTVER", "1.0");

            Program.AppendXMLNode(xmldoc, root, "ISNEW", "1");
            Program.AppendXMLNode(xmldoc, root, "PERIODBYMONTH", "1");
            Program.AppendXMLNode(xmldoc, root, "CLOSED", "True");

            Program.AppendXMLNode(xmldoc, root, "CASHACCT", "1001");
            Program.AppendXMLNode(xmldoc, root, "BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, root, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, root, "DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, root, "EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, root, "EARNDIVACCT", "3104");

            // Only "4" and "3" are mapped. Any other value goes to DBTYPE as it came, and KJType
            // keeps its earlier value.
            String sAccounting = ((JValue)oBaseInfo["accounting"]).ToString();
            switch (sAccounting)
            {
                case "4":
                    sAccounting = "XQY.Normal";
                    KJType = 1;
                    break;
                case "3":
                    sAccounting = "MF.Normal";
                    KJType = 3;
                    break;
            }
            Program.AppendXMLNode(xmldoc, root, "DBTYPE", sAccounting);
            Program.AppendXMLNode(xmldoc, root, "PERIODCOUNT", "12");

            // Applies the Gregorian leap-year rule: 2024 and 2000 are leap years, 1900 is not. It
            // only affects PERIOD2.
            Boolean isRun = (initYear % 400 == 0 || (initYear % 4 == 0 && initYear % 100 != 0));

            // Writes PERIOD1 to PERIOD12 as "month,first day,last day", e.g. PERIOD4 =
            // "4,20230401,20230430". All twelve use initYear even when the start month is later in
            // the year.
            for (int i = 1; i <= 12; i++)
            {
                // These are the 31-day months. A month below 10 gets a leading zero in both dates.
                if (i == 1 || i == 3 || i == 5 || i == 7 || i == 8 || i == 10 || i == 12)
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(),
                        i.ToString() + "," + initYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01"
                        + "," + initYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "31");
                else if (i == 2)
                {
                    if (isRun) Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + initYear.ToString() + "0201," + initYear.ToString() + "0229");
                    else Program.AppendXMLNode(xmldoc, root, "PERIOD2", "2," + initYear.ToString() + "0201," + initYear.ToString() + "0228");
                }
                else
                {
                    Program.AppendXMLNode(xmldoc, root, "PERIOD" + i.ToString(),
                            i.ToString() + "," + initYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01"
                            + "," + initYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "30");
                }
            }
            xmldoc.Save(FilePath + FileName + ".xml");

        }

        /// <summary>
        /// Adds a CURFIELD header and a CURRECORDS block with a fixed list of five currencies. Only
        /// RMB carries 1 in the base-currency field.
        /// </summary>
        private void AppendCurrencyToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");

            XmlElement subroot = xmldoc.CreateElement("CURRECORDS");

            // The fields follow CURFIELD: code, name, base flag and conversion marker "*", then a
            // trailing tab.
            Program.AppendXMLNode(xmldoc, subroot, "CUR", "RMB" + "\t" + "人民币" + "\t" + "1" + "\t" + "*" + "\t");
            Program.AppendXMLNode(xmldoc, subroot, "CUR", "USD" + "\t" + "美元" + "\t" + "0" + "\t" + "*" + "\t");
            Program.AppendXMLNode(xmldoc, subroot, "CUR", "EUR" + "\t" + "欧元" + "\t" + "0" + "\t" + "*" + "\t");
            Program.AppendXMLNode(xmldoc, subroot, "CUR", "HKD" + "\t" + "港币" + "\t" + "0" + "\t" + "*" + "\t");
            Program.AppendXMLNode(xmldoc, subroot, "CUR", "AUD" + "\t" + "澳元" + "\t" + "0" + "\t" + "*" + "\t");

            root.AppendChild(subroot);

            xmldoc.Save(FilePath + FileName + ".xml");

        }
        /// <summary>
        /// Adds ACCTLEVEL (the deepest level) and ACCTACL (the per-level digit counts) to EXPDATA.
        /// ExportOneAcct calls it right after AppendAccountToXML, so these elements follow
        /// ACCTRECORDS in the file.
        /// </summary>
        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, root, "ACCTACL", AcctStr);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Returns a map from level to the longest trimmed code length at that level. Through its
        /// ref parameters it also returns the deepest level and a comma list of how many digits
        /// each level adds. Example: 1001 (level 1), 100201 (level 2) and 10020101 (level 3) →
        /// {1:4, 2:6, 3:8}, iMaxLevel 3, AcctLvStr "4,2,2".
        /// </summary>
        private Dictionary<int, int> GetMaxLevelLen(JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            Dictionary<int, int> dctLevel = new Dictionary<int, int>();
            //得到最大级次与每一级的代码的长度
            iMaxLevel = 0;
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oJObject = (JObject)oAccounts[i];
                int iLevel = Convert.ToInt32((oJObject)["subjectLevel"]);
                if (iLevel > iMaxLevel) iMaxLevel = iLevel;
                int iLen = ((JValue)oJObject["subjectCode"]).ToString().Trim().Length;
                Int32 length = 0;
                // TryGetValue leaves length at 0 for a level not yet seen, so the first code at
                // each level always sets its width.
                dctLevel.TryGetValue(iLevel, out length);
                if (length == 0 || iLen > length)
                {
                    dctLevel[iLevel] = iLen;

                }
            }

            // Every level from 1 to iMaxLevel must occur at least once, or the dictionary indexer
            // throws KeyNotFoundException. Level 1 overwrites AcctLvStr, so any value passed in is
            // discarded unless the array is empty.
            for (int iTmp = 1; iTmp <= iMaxLevel; iTmp++)
            {
                if (iTmp == 1)
                    AcctLvStr = dctLevel[iTmp].ToString();
                else
                    AcctLvStr += "," + (dctLevel[iTmp] - dctLevel[iTmp - 1]).ToString();
            }
            return dctLevel;
        }

        /// <summary>
        /// Keeps the parent-level prefix and left-pads the remaining digits with zeros to the
        /// current level's width. Example with prior 4, current 6 and "10021": "1002" +
        /// "1".PadLeft(2,'0') = "100201". KMDM must be at least priorLevelLen long or Substring
        /// throws.
        /// </summary>
        private String GetPaddingKMDM(int priorLevelLen, int currLevelLen, String KMDM)
        {
            String priorKMDM = KMDM.Substring(0, priorLevelLen);
            // When the code is shorter than the level width, every digit after the prefix is
            // taken; otherwise exactly this level's share is taken.
            int currLen = (currLevelLen > KMDM.Length ? KMDM.Length - priorLevelLen : currLevelLen - priorLevelLen);
            String currKMDM = KMDM.Substring(priorLevelLen, currLen);
            return priorKMDM + currKMDM.PadLeft(currLevelLen - priorLevelLen, '0');
        }

        /// <summary>
        /// Writes one ACCT record per subject in ACCTFIELD order and rebuilds dctKMDM and dctKMFZHS
        /// from scratch. AppendVoucherToXML and AppendInitBalanceToXML later read those maps to
        /// remap codes and find auxiliary categories, so this must run before them.
        /// </summary>
        private void AppendAccountToXML(string FileName, JArray oAccounts, Dictionary<int, int> dctLevel)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "ACCTFIELD", "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别,是否数量金额辅助核算,是否往来核算,核算项目类别");

            XmlElement subroot = xmldoc.CreateElement("ACCTRECORDS");

            //验证科目是否标准(存在余额与发生额，升标)
            Boolean keMuBiaoZhun = Program.SubjectOfVerification(oAccounts, "subjectCode", "subjectName");

            // Adds a level-0 width of 0 to the dictionary passed in. From ExportOneAcct that
            // dictionary is the dctLevel field itself.
            dctLevel[0] = 0;
            dctKMDM = new Dictionary<string, string>();
            dctKMFZHS = new Dictionary<string, string>();

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oJObject = (JObject)oAccounts[i];
                string sAssCat = "";
                string sCurrency = "";
                // The auxiliary flag is the text of isAuxiliary, forced to "True" whenever
                // isQuantity is "True".
                string sIsAux = ((JValue)oJObject["isAuxiliary"]).ToString();
                String sQuantity = ((JValue)oJObject["isQuantity"]).ToString();
                if (sQuantity == "True")
                {
                    sIsAux = "True";
                }

                // Only the first auxiliary type is kept, so a subject with several types records
                // just the first name.
                if (oJObject["auxiliaryTypes"] != null && oJObject["auxiliaryTypes"].ToString() != "[]")
                {
                    JArray oSubAccounts = (JArray)oJObject["auxiliaryTypes"];
                    JObject ojSub = (JObject)oSubAccounts[0];
                    sAssCat = ((JValue)ojSub["auxiliaryTypeName"]).ToString();
                }
                // All currency codes are joined with "/", e.g. USD then EUR → "USD/EUR". An absent
                // or empty list leaves the field empty.
                if (oJObject["currencys"] != null && oJObject["currencys"].ToString() != "[]")
                {
                    JArray oSubAccounts = (JArray)oJObject["currencys"];
                    JObject ojSub = (JObject)oSubAccounts[0];
                    sCurrency = ((JValue)ojSub["currencyCode"]).ToString();
                    for (int j = 1; j < oSubAccounts.Count(); j++)
                    {
                        ojSub = (JObject)oSubAccounts[j];
                        sCurrency += "/" + ((JValue)ojSub["currencyCode"]).ToString();
                    }
                }

                int iLevel = Convert.ToInt32((oJObject)["subjectLevel"]);
                // Throws KeyNotFoundException if GetMaxLevelLen did not see this level. Because
                // ExportOneAcct passes the same array to both, every level is present.
                int iLen = dctLevel[iLevel];
                string syanshiCode = ((JValue)oJObject["subjectCode"]).ToString().Trim();
                string ssubjectname = ((JValue)oJObject["subjectName"]).ToString();

                // A code shorter than its level's longest code is padded, and the mapping from the
                // original code is kept. A code already at full width is written unchanged and is
                // not added to the map.
                if (syanshiCode.Length < iLen)
                {
                    // Level 1 has no parent prefix, so its whole code is left-padded, e.g. "101"
                    // with width 4 → "0101".
                    int iPriorLen = (iLevel == 1 ? 0 : dctLevel[iLevel - 1]);
                    syanshiCode = GetPaddingKMDM(iPriorLen, iLen,
                        ((JValue)oJObject["subjectCode"]).ToString().Trim());

                    //记录原始科目对应升级后的科目（用于辅助核算和凭证等科目处理）
                    dctKMDM[((JValue)oJObject["subjectCode"]).ToString().Trim()] = syanshiCode;
                }
                // Keyed by the unpadded code, which matches how voucher lines and balances look
                // codes up before remapping.
                if (sAssCat != "")
                    dctKMFZHS[((JValue)oJObject["subjectCode"]).ToString().Trim()] = sAssCat;
                string sUnit = "";
                if (oJObject.Property("unit") != null)
                {
                    sUnit = ((JValue)oJObject["unit"]).ToString();
                }

                // The tab-separated fields follow ACCTFIELD: padded code, level, name passed
                // through Program.TrimTabKey, category, direction, unit, currencies, auxiliary
                // flag, a constant "False" and the auxiliary type, then a trailing tab. Direction
                // is D for "借" and C for anything else.
                Program.AppendXMLNode(xmldoc, subroot, "ACCT",
                    syanshiCode + "\t"
                    + ((JValue)oJObject["subjectLevel"]).ToString() + "\t"
                    + Program.TrimTabKey(ssubjectname) + "\t"
                    + (KJType == 3
                        ? Program.GetMFByKMDM(syanshiCode, ssubjectname)
                        : Program.GetKMLBByKMDM(syanshiCode, ssubjectname, keMuBiaoZhun)) + "\t"
                    + (((JValue)oJObject["balanceDer"]).ToString() == "借" ? "D" : "C") + "\t"
                    + sUnit + "\t"
                    + sCurrency + "\t"
                    + sIsAux + "\t"
                    + "False" + "\t"
                    + sAssCat
                    + "\t");
            }

            root.AppendChild(subroot);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Looks sID up and splits its value on tabs. Fields 1 to 4 go to code, name, spec and
        /// unit, and field 0, the item class, is ignored. An unknown id returns false and leaves
        /// all four ref values unchanged; the callers in this file have set them to "" beforehand.
        /// </summary>
        private Boolean GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems,
            ref string sItemCode, ref string sItemName, ref string spec, ref string unit)
        {
            string temp;
            if (dctItems.TryGetValue(sID, out temp))
            {
                temp = dctItems[sID];
                String[] values = Regex.Split(temp, "\t", RegexOptions.IgnoreCase);
                sItemCode = values[1];
                sItemName = values[2];
                spec = values[3];
                unit = values[4];
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Builds a map from id to a tab-joined record. A missing key concatenates as empty text,
        /// so each value has five tab-separated fields. A repeated id keeps the last record.
        /// </summary>
        private Dictionary<string, string> GetAssistItems(JArray jA)
        {
            Dictionary<string, string> dctAssistItems = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject jo = (JObject)jA[i];
                dctAssistItems[jo["id"].ToString()] = jo["ItemClass"] + "\t"
                    + jo["code"] + "\t"
                    + jo["name"] + "\t"
                    + jo["spec"] + "\t"
                    + jo["unit"];
            }
            return dctAssistItems;
        }

        /// <summary>
        /// 截取startstr和endstr之间的内容
        /// </summary>
        /// <param name="sourse">源字符串</param>
        /// <param name="startstr">起始字符串</param>
        /// <param name="endstr">结束字符串</param>
        /// <returns>返回startstr和endstr之间的字符串</returns>
        public static string MidStrEx(string sourse, string startstr, string endstr)
        {
            // Takes the text between the first startstr and the next endstr after it, or "" if
            // either is missing. With an empty startstr IndexOf returns 0, so the result is the
            // text before the first endstr: ("1002.01", "", ".") → "1002".
            string result = string.Empty;
            try
            {
                int startindex, endindex;
                startindex = sourse.IndexOf(startstr);
                if (startindex == -1)
                    return result;
                string tmpstr = sourse.Substring(startindex + startstr.Length);
                endindex = tmpstr.IndexOf(endstr);
                if (endindex == -1)
                    return result;
                result = tmpstr.Remove(endindex);
            }
            catch (Exception)
            {
                // A null sourse or any other exception yields "" instead of throwing.
                return "";
            }

            return result;
        }

        /// <summary>
        /// Adds the VOUCHERFIELD header and an empty VOUCHERRECORDS element. AppendVoucherToXML
        /// finds that element by XPath, so this must run once before any voucher month is written.
        /// </summary>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称,存货规格,存货单位");
            XmlElement subroot = xmldoc.CreateElement("VOUCHERRECORDS");
            root.AppendChild(subroot);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Adds one VOUCHER record under VOUCHERRECORDS for each line of every voucher in
        /// oAccounts. Voucher-level values (date, period, word, number, creator, auditor and
        /// attachment count) repeat on each of its lines.
        /// </summary>
        private void AppendVoucherToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            // //EXPDATA//VOUCHERRECORDS resolves to the element that AppendVoucherHeaderToXML
            // created. Without that call root would be null.
            XmlNode root = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oJObject = (JObject)oAccounts[i];
                JArray jLines = (JArray)oJObject["lines"];
                // The voucher word defaults to "记" and is replaced by voucherTypeCode whenever
                // that field is not empty.
                string sWord = "记";
                if (((JValue)oJObject["voucherTypeCode"]).ToString() != "")
                    sWord = ((JValue)oJObject["voucherTypeCode"]).ToString();
                for (int j = 0; j < jLines.Count; j++)
                {
                    string sAssCat = "";
                    string sItemCode = "";
                    string sItemName = "";
                    string spec = "";
                    string unit = "";
                    string sCurrency = "RMB";
                    JObject ojSub = (JObject)jLines[j];
                    // voucherDate is parsed through DateTime and written as yyyy-MM-dd, and
                    // voucherMonth becomes the period number.
                    string sVoucherDate = Convert.ToDateTime(((JValue)oJObject["voucherDate"]).ToString()).ToString("yyyy-MM-dd");
                    int iPeriod = Convert.ToInt32(((JValue)oJObject["voucherMonth"]).ToString());
                    string sRate = "1";
                    // The subject code is the first space-separated token of jointSubjectName. A
                    // dot in that token cuts it to the part before the first dot, e.g. "1002.01" →
                    // "1002".
                    string[] arrNames = Regex.Split(((JValue)ojSub["jointSubjectName"]).ToString().Trim(), " ", RegexOptions.IgnoreCase);
                    if (arrNames[0].IndexOf(".") != -1)
                        arrNames[0] = MidStrEx(arrNames[0], "", ".");
                    string sKMDM = arrNames[0];
                    string sKMFZHS;
                    // Auxiliary details are filled only for a subject recorded with an auxiliary
                    // type and only when auxGroupRelation is not empty. When the lookup misses,
                    // sKMFZHS is null and concatenates as empty text.
                    if (dctKMFZHS.TryGetValue(sKMDM, out sKMFZHS))
                    {
                        if (((JValue)ojSub["auxGroupRelation"]).ToString() != "")
                        {
                            sKMFZHS = dctKMFZHS[sKMDM];
                            string sAuxID = "";
                            // Takes the first id after the colon: "x:12,34" → "12". An
                            // auxGroupRelation without a colon makes arr[1] throw, and
                            // ExportOneAcct reports that as its voucher data error.
                            string[] arr = Regex.Split(((JValue)ojSub["auxGroupRelation"]).ToString(), ":", RegexOptions.IgnoreCase);
                            sAuxID = Regex.Split(arr[1].ToString(), ",", RegexOptions.IgnoreCase)[0];
                            GetAssisItemFromID(sAuxID, ref dctASSISTITEMS, ref sItemCode, ref sItemName, ref spec, ref unit);
                        }
                    }
                    if (((JValue)ojSub["currencyCode"]) != null && ((JValue)ojSub["currencyCode"]).ToString() != "")
                    {
                        sCurrency = ((JValue)ojSub["currencyCode"]).ToString();
                    }
                    // Only the exact text "0" keeps the default rate of "1". Any other value,
                    // including empty text, is copied as it is.
                    if (((JValue)ojSub["exchangeRate"]).ToString() != "0")
                    {
                        sRate = ((JValue)ojSub["exchangeRate"]).ToString();
                    }
                    // An empty debit or credit amount counts as 0, and cost is their sum, e.g.
                    // debit 100 and credit "" → 100.
                    decimal cost = Convert.ToDecimal((((JValue)ojSub["debitAmt"]).ToString() == "" ? (JToken)"0" : ojSub["debitAmt"]))
                                        + Convert.ToDecimal((((JValue)ojSub["creditAmt"]).ToString() == "" ? (JToken)"0" : ojSub["creditAmt"]));
                    decimal quantity = Convert.ToDecimal(((JValue)ojSub["quantity"]).ToString() == "" ? (JToken)"0" : ojSub["quantity"]);//数量
                    string summary = Program.TrimTabKey(((JValue)ojSub["summary"]).ToString());
                    // A non-zero, non-empty currencyAmt replaces that sum, so the original-amount
                    // field carries currencyAmt when it is present.
                    if (((JValue)ojSub["currencyAmt"]).ToString() != "0" && ((JValue)ojSub["currencyAmt"]).ToString() != "")
                    {
                        cost = Convert.ToDecimal(((JValue)ojSub["currencyAmt"]).ToString());
                    }
                    if (summary.Trim().Length < 1) summary = "";
                    String newSKMDM = "";

                    String auditor = "";
                    String voucherAffixCount = "";

                    // The lookups above used the unpadded code. Only the code written out is
                    // switched to its padded form here.
                    if (dctKMDM.TryGetValue(sKMDM, out newSKMDM))
                        sKMDM = dctKMDM[sKMDM];

                    if (oJObject.Property("auditor") != null)
                        auditor = ((JValue)oJObject["auditor"]).ToString();

                    if (oJObject.Property("voucherAffixCount") != null)
                        voucherAffixCount = ((JValue)oJObject["voucherAffixCount"]).ToString();

                    // Writes 26 tab-separated fields in VOUCHERFIELD order. The auditor fills both
                    // the reviewer and the poster fields, the posted flag is always "False", and
                    // the two settlement fields stay empty. An empty debit, credit or price is
                    // written as "0", "0" or "0.0".
                    Program.AppendXMLNode(xmldoc, root, "VOUCHER",
                        iPeriod.ToString() + "\t"
                        + sVoucherDate + "\t"
                        + sWord + "\t"
                        + ((JValue)oJObject["voucherCode"]).ToString() + "\t"
                        + summary + "\t"
                        + sKMDM + "\t"
                        + sCurrency + "\t"
                        + sRate + "\t"
                        + cost.ToString() + "\t"
                        + (((JValue)ojSub["debitAmt"]).ToString() == "" ? (JToken)"0" : ojSub["debitAmt"]).ToString() + "\t"
                        + (((JValue)ojSub["creditAmt"]).ToString() == "" ? (JToken)"0" : ojSub["creditAmt"]).ToString() + "\t"
                        + quantity.ToString() + "\t"
                        + (((JValue)ojSub["price"]).ToString() == "" ? (JToken)"0.0" : ojSub["price"]).ToString() + "\t"
                        + ((JValue)oJObject["voucherCreator"]).ToString() + "\t"
                        + auditor + "\t"
                        + auditor + "\t"
                        + voucherAffixCount + "\t" //附单据数
                        + "False" + "\t"
                        + "\t"
                        + "\t"
                        + ((JValue)ojSub["lineSort"]).ToString() + "\t"
                        + sKMFZHS + "\t"
                        + sItemCode + "\t"
                        + sItemName + "\t"
                        + spec + "\t"
                        + unit + "\t");
                }
            }
            xmldoc.Save(FilePath + FileName + ".xml");
        }


        /// <summary>
        /// Writes one FIXEDASSETS record per asset, then a FIXEDASSETSGROUP header and one group
        /// record per type code built from the same assets. The file is saved after the asset
        /// records and again after the groups, so the final file holds both.
        /// </summary>
        private void AppendFixedAssetTypesToXML(string FileName, JArray array)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);

            XmlElement subroot = xmldoc.CreateElement("FIXEDASSETSRECORDS");

            //用于记录固定资产类型的编号以建立类型FIXEDASSETSGROUP 方便恢复时，建立对应关系
            Dictionary<String, Dictionary<String, String>> typeDCT = new Dictionary<String, Dictionary<string, string>>();

            foreach (JObject oAssetSub in array)
            {
                Dictionary<String, String> tempDCT = new Dictionary<string, string>();

                String assetTypeName = ((JValue)oAssetSub["assetTypeName"]).ToString();
                String assetsType = "";//类型对应的编码
                // remainingRatio is treated as a percentage and divided by 100 for the asset row,
                // e.g. 5 → 0.05. The group row below keeps the raw text "5".
                double remainingRatio = Convert.ToDouble(((JValue)oAssetSub["remainingRatio"]).ToString()) / 100;
                String remainingRatio_end = remainingRatio.ToString();
                // Known type names get codes 02 to 07. Any other name becomes code 01 with the
                // name "未选择", so all unrecognised types share one group.
                switch (assetTypeName)
                {
                    case "办公设备":
                        assetsType = "02";
                        break;
                    case "电子设备":
                        assetsType = "03";
                        break;
                    case "房屋及建筑物":
                        assetsType = "04";
                        break;
                    case "机械设备":
                        assetsType = "05";
                        break;
                    case "交通运输设备":
                        assetsType = "06";
                        break;
                    case "其他固定资产":
                        assetsType = "07";
                        break;
                    default:
                        assetsType = "01";
                        assetTypeName = "未选择";
                        break;

                }

                String assetCode = ((JValue)oAssetSub["assetCode"]).ToString();
                String assetName = Program.TrimTabKey(((JValue)oAssetSub["assetName"]).ToString());
                String depmode = "公司";
                String sBeforeTransDate = ((JValue)oAssetSub["buyDate"]).ToString();
                // buyDate must start with yyyyMM, and the day is always set to 01: "202303…" →
                // "2023-03-01". Shorter text makes Substring throw and ends the export with the
                // fixed-asset data error.
                string buydate = sBeforeTransDate.Substring(0, 4) + "-" + sBeforeTransDate.Substring(4, 2) + "-01";
                String stopdate = "";
                String isClear = ((JValue)oAssetSub["isClear"]).ToString();
                // Only "1" becomes "清理"; any other value passes through as its own text.
                if (isClear == "1") isClear = "清理";
                String remainType = "平均年限法";
                // ageLimit must be an integer string, because int.Parse throws on decimals or
                // empty text.
                double usetime = int.Parse(((JValue)oAssetSub["ageLimit"]).ToString());//使用年限
                // Each of the three subject fields keeps only its first space-separated token.
                string assetClass = ((JValue)oAssetSub["fixedAssetSubjectName"]).ToString().Split(' ')[0];
                string assetDepr = ((JValue)oAssetSub["depreciationSubjectName"]).ToString().Split(' ')[0];
                string assetCost = ((JValue)oAssetSub["costSubjectName"]).ToString().Split(' ')[0];
                decimal orival = Convert.ToDecimal(((JValue)oAssetSub["originalValue"]).ToString());
                String freevalue = "0";
                String alreadyDepAmt = ((JValue)oAssetSub["totalDepreciate"]).ToString();//计提累计额
                String base1 = ((JValue)oAssetSub["monthDepreciate"]).ToString();// 基数 本月折旧额

                // The fields are: code, name, type name, a constant department, purchase date,
                // empty stop date, clear flag, constant method, years, ratio, the three subject
                // tokens, original value, "0", accumulated depreciation and monthly depreciation.
                // The record ends with a trailing tab.
                Program.AppendXMLNode(xmldoc, subroot, "FIXEDASSETS",
                    assetCode + "\t"
                    + assetName + "\t"
                    + assetTypeName + "\t"
                    + depmode + "\t"
                    + buydate + "\t"
                    + stopdate + "\t"
                    + isClear + "\t"
                    + remainType + "\t"
                    + usetime.ToString() + "\t"
                    + remainingRatio_end + "\t"
                    + assetClass + "\t"
                    + assetDepr + "\t"
                    + assetCost + "\t"
                    + orival.ToString() + "\t"
                    + freevalue + "\t"
                    + alreadyDepAmt + "\t"
                    + base1 + "\t"
                );

                tempDCT["assetsType"] = assetsType;
                tempDCT["typeName"] = assetTypeName;
                tempDCT["remainType"] = remainType;
                tempDCT["remainRate"] = ((JValue)oAssetSub["remainingRatio"]).ToString();
                // Keyed by type code, so a later asset of the same type overwrites the earlier
                // asset's group data, including its ratio.
                typeDCT[assetsType] = tempDCT;
            }
            root.AppendChild(subroot);

            xmldoc.Save(FilePath + FileName + ".xml");

            //添加FIXEDASSETSGROUP信息!!!
            Program.AppendXMLNode(xmldoc, root, "FIXEDASSETSGROUP", Program.FIXEDASSETSGROUP);
            // The group header sits directly under EXPDATA. The group records use the same element
            // name but sit inside FIXEDASSETSGROUPRECORDS.
            XmlElement grouproot = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");

            // Dictionary enumeration order is not guaranteed, so the group rows need not follow
            // code order.
            foreach (string key in typeDCT.Keys)
            {
                Program.AppendXMLNode(xmldoc, grouproot, "FIXEDASSETSGROUP",
                        typeDCT[key]["assetsType"].ToString() + "\t"
                        + typeDCT[key]["typeName"].ToString() + "\t"
                        + typeDCT[key]["remainType"].ToString() + "\t"
                        + typeDCT[key]["remainRate"].ToString());

            }
            root.AppendChild(grouproot);

            xmldoc.Save(FilePath + FileName + ".xml");

        }

        /// <summary>
        /// Scans the auxiliary map for the first record whose class (field 0) and code (field 1)
        /// both match. Returns that record's name, or "" when none matches. Each value must have at
        /// least three tab-separated fields.
        /// </summary>
        private String GetAssistItemNameByCode(Dictionary<string, string> dctAssistItem, string sItemClass,
            string sItemCode)
        {
            string strName = "";
            string strClass = "";
            string strCode = "";
            foreach (KeyValuePair<string, string> pair in dctAssistItem)
            {

                string[] values = Regex.Split(pair.Value, "\t", RegexOptions.IgnoreCase);
                strClass = values[0];
                strCode = values[1];
                if (strClass == sItemClass && strCode == sItemCode)
                {
                    strName = values[2];
                    break;
                }
            }
            return strName;
        }

        /// <summary>
        /// Writes opening balances as BAL records in BALFIELD order, two rows per subject: one with
        /// the subject's currency and one with "*" and the same figures. Every row uses the year
        /// and month of StartPeriod and leaves all closing-balance columns at "0".
        /// </summary>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, root, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称,存货规格,存货单位");

            // StartPeriod is yyyyMM: 202305 → year 2023, month 5.
            Int32 iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            Int32 iMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            XmlElement subroot = xmldoc.CreateElement("BALRECORDS");
            string sAssCat = "";
            string sItemCode = "";
            string sItemName = "";
            string spec = "";
            string unit = "";
            string sCurrency = "RMB";

            for (int i = 0; i < oAccounts.Count; i++)
            {
                sAssCat = "";
                sItemCode = "";
                sItemName = "";
                spec = "";
                unit = "";
                sCurrency = "RMB";
                JObject oJObject = (JObject)oAccounts[i];
                Boolean bDir = ((JValue)oJObject["balanceDer"]).ToString() == "借";
                sCurrency = "RMB";
                string sKMDM = ((JValue)oJObject["subjectCode"]).ToString().Trim();
                // The currency comes from the first cyList entry, and a non-empty currencyCode on
                // the subject then overrides it. Without either, it stays RMB.
                if (oJObject["cyList"] != null && oJObject["cyList"].ToString() != "" && oJObject["cyList"].ToString() != "[]")
                {
                    JArray oSubAccounts = (JArray)oJObject["cyList"];
                    JObject ojSub = (JObject)oSubAccounts[0];
                    sCurrency = ((JValue)ojSub["currencyCode"]).ToString();
                }
                if (oJObject.ContainsKey("currencyCode"))
                {
                    if (((JValue)oJObject["currencyCode"]).ToString() != "" && oJObject["currencyCode"].ToString() != null)
                    {
                        sCurrency = ((JValue)oJObject["currencyCode"]).ToString();
                    }
                }
                string sKMFZHS;
                // A subject with an auxiliary type needs auxGroupId in "x:id" form, and the part
                // after the first colon is the item id. Without a colon arr[1] throws and the
                // export stops with the balance data error.
                if (dctKMFZHS.TryGetValue(sKMDM, out sKMFZHS))
                {
                    sKMFZHS = dctKMFZHS[sKMDM];
                    //获取 AssistItem
                    String sAuxID = "";
                    String[] arr = Regex.Split(((JValue)oJObject["auxGroupId"]).ToString(), ":", RegexOptions.IgnoreCase);
                    sAuxID = arr[1];
                    GetAssisItemFromID(sAuxID, ref dctASSISTITEMS, ref sItemCode, ref sItemName, ref spec, ref unit);
                }
                decimal decInitAmt = 0.0M;
                decimal decInitCur = 0.0M;
                // A failed parse leaves the value at 0. initAmt is parsed first, so bad isQuantity
                // text such as "True" keeps the amount and only zeroes the quantity.
                try
                {
                    decInitAmt = Convert.ToDecimal((((JValue)oJObject["initAmt"]).ToString() == "" ? "0.0" : ((JValue)oJObject["initAmt"]).ToString()));
                    decInitCur = Convert.ToDecimal((((JValue)oJObject["isQuantity"]).ToString() == "False" ? "0" : ((JValue)oJObject["isQuantity"]).ToString()));
                }
                catch (Exception)
                {
                }
                String newSKMDM = "";

                // The currency and auxiliary lookups used the original code; only the code written
                // out becomes the padded one.
                if (dctKMDM.TryGetValue(sKMDM, out newSKMDM))
                    sKMDM = dctKMDM[sKMDM];

                // RMB subjects use the year amounts for both the original-currency and the
                // local-currency columns.
                if (sCurrency == "RMB")
                {
                    // Commas are removed from the year amounts, e.g. "1,234.50" → "1234.50". For
                    // balanceDer "借" the opening amount fills the debit columns. Any other
                    // direction puts initAmt × -1 in the credit columns, e.g. 250 → -250.
                    Program.AppendXMLNode(xmldoc, subroot, "BAL",
                        iYear.ToString() + "\t" +
                        iMonth.ToString() + "\t" +
                        sKMDM + "\t" +
                        sCurrency + "\t" +
                        (((JValue)oJObject["yearDebitAmt"]).ToString() == "" ? "0" : ((JValue)oJObject["yearDebitAmt"]).ToString().Replace(",", "")) + "\t" +
                        (((JValue)oJObject["yearDebitAmt"]).ToString() == "" ? "0" : ((JValue)oJObject["yearDebitAmt"]).ToString().Replace(",", "")) + "\t" +
                        "0" + "\t" +
                        (((JValue)oJObject["yearCreditAmt"]).ToString() == "" ? "0" : ((JValue)oJObject["yearCreditAmt"]).ToString().Replace(",", "")) + "\t" +
                        (((JValue)oJObject["yearCreditAmt"]).ToString() == "" ? "0" : ((JValue)oJObject["yearCreditAmt"]).ToString().Replace(",", "")) + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        (bDir ? decInitAmt.ToString() : "0") + "\t" +
                        (bDir ? decInitAmt.ToString() : "0") + "\t" +
                        (bDir ? decInitCur.ToString() : "0") + "\t" +
                        (bDir ? "0" : (decInitAmt * -1).ToString()) + "\t" +
                        (bDir ? "0" : (decInitAmt * -1).ToString()) + "\t" +
                        (bDir ? "0" : decInitCur.ToString()) + "\t" +
                        sKMFZHS + "\t" +
                        sItemCode + "\t" +
                        sItemName + "\t" +
                        spec + "\t" +
                        unit + "\t");
                    // Repeats the same figures with currency code "*".
                    Program.AppendXMLNode(xmldoc, subroot, "BAL",
                        iYear.ToString() + "\t" +
                        iMonth.ToString() + "\t" +
                        sKMDM + "\t*\t" +
                        (((JValue)oJObject["yearDebitAmt"]).ToString() == "" ? "0" : ((JValue)oJObject["yearDebitAmt"]).ToString().Replace(",", "")) + "\t" +
                        (((JValue)oJObject["yearDebitAmt"]).ToString() == "" ? "0" : ((JValue)oJObject["yearDebitAmt"]).ToString().Replace(",", "")) + "\t" +
                        "0" + "\t" +
                        (((JValue)oJObject["yearCreditAmt"]).ToString() == "" ? "0" : ((JValue)oJObject["yearCreditAmt"]).ToString().Replace(",", "")) + "\t" +
                        (((JValue)oJObject["yearCreditAmt"]).ToString() == "" ? "0" : ((JValue)oJObject["yearCreditAmt"]).ToString().Replace(",", "")) + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        (bDir ? decInitAmt.ToString() : "0") + "\t" +
                        (bDir ? decInitAmt.ToString() : "0") + "\t" +
                        (bDir ? decInitCur.ToString() : "0") + "\t" +
                        (bDir ? "0" : (decInitAmt * -1).ToString()) + "\t" +
                        (bDir ? "0" : (decInitAmt * -1).ToString()) + "\t" +
                        (bDir ? "0" : decInitCur.ToString()) + "\t" +
                        sKMFZHS + "\t" +
                        sItemCode + "\t" +
                        sItemName + "\t" +
                        spec + "\t" +
                        unit + "\t");
                }
                else
                {
                    // These are parsed outside the try, so a bad initAmt or initCurrency throws to
                    // ExportOneAcct, which returns its balance data error.
                    decInitAmt = Convert.ToDecimal((((JValue)oJObject["initAmt"]).ToString() == "" ? "0.0" : ((JValue)oJObject["initAmt"]).ToString()));
                    decimal decInitCurAmt = Convert.ToDecimal((((JValue)oJObject["initCurrency"]).ToString() == "" ? "0.0" : ((JValue)oJObject["initCurrency"]).ToString()));
                    // The original-currency columns come from the Cy fields and initCurrency; the
                    // local columns come from the Amt fields and initAmt.
                    Program.AppendXMLNode(xmldoc, subroot, "BAL",
                        iYear.ToString() + "\t" +
                        iMonth.ToString() + "\t" +
                        sKMDM + "\t" +
                        sCurrency + "\t" +
                        (((JValue)oJObject["yearDebitCy"]).ToString() == "" ? "0" : ((JValue)oJObject["yearDebitCy"]).ToString().Replace(",", "")) + "\t" +
                        (((JValue)oJObject["yearDebitAmt"]).ToString() == "" ? "0" : ((JValue)oJObject["yearDebitAmt"]).ToString().Replace(",", "")) + "\t" +
                        "0" + "\t" +
                        (((JValue)oJObject["yearCreditCy"]).ToString() == "" ? "0" : ((JValue)oJObject["yearCreditCy"]).ToString().Replace(",", "")) + "\t" +
                        (((JValue)oJObject["yearCreditAmt"]).ToString() == "" ? "0" : ((JValue)oJObject["yearCreditAmt"]).ToString().Replace(",", "")) + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        (bDir ? decInitCurAmt.ToString() : "0") + "\t" +
                        (bDir ? decInitAmt.ToString() : "0") + "\t" +
                        (bDir ? decInitCur.ToString() : "0") + "\t" +
                        (bDir ? "0" : (decInitCurAmt * -1).ToString()) + "\t" +
                        (bDir ? "0" : (decInitAmt * -1).ToString()) + "\t" +
                        (bDir ? "0" : decInitCur.ToString()) + "\t" +
                        sKMFZHS + "\t" +
                        sItemCode + "\t" +
                        sItemName + "\t" +
                        spec + "\t" +
                        unit + "\t");
                    // Repeats the row with currency "*" and the same original and local amounts.
                    Program.AppendXMLNode(xmldoc, subroot, "BAL",
                        iYear.ToString() + "\t" +
                        iMonth.ToString() + "\t" +
                        sKMDM + "\t*\t" +
                        (((JValue)oJObject["yearDebitCy"]).ToString() == "" ? "0" : ((JValue)oJObject["yearDebitCy"]).ToString().Replace(",", "")) + "\t" +
                        (((JValue)oJObject["yearDebitAmt"]).ToString() == "" ? "0" : ((JValue)oJObject["yearDebitAmt"]).ToString().Replace(",", "")) + "\t" +
                        "0" + "\t" +
                        (((JValue)oJObject["yearCreditCy"]).ToString() == "" ? "0" : ((JValue)oJObject["yearCreditCy"]).ToString().Replace(",", "")) + "\t" +
                        (((JValue)oJObject["yearCreditAmt"]).ToString() == "" ? "0" : ((JValue)oJObject["yearCreditAmt"]).ToString().Replace(",", "")) + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        "0" + "\t" +
                        (bDir ? decInitCurAmt.ToString() : "0") + "\t" +
                        (bDir ? decInitAmt.ToString() : "0") + "\t" +
                        (bDir ? decInitCur.ToString() : "0") + "\t" +
                        (bDir ? "0" : (decInitCurAmt * -1).ToString()) + "\t" +
                        (bDir ? "0" : (decInitAmt * -1).ToString()) + "\t" +
                        (bDir ? "0" : decInitCur.ToString()) + "\t" +
                        sKMFZHS + "\t" +
                        sItemCode + "\t" +
                        sItemName + "\t" +
                        spec + "\t" +
                        unit + "\t");

                }
            }
            root.AppendChild(subroot);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Runs the whole export for one set in a fixed order: basic info, subjects, auxiliary
        /// items, currencies, voucher header, vouchers month by month, opening balances and fixed
        /// assets. Returns "True" at the end, or a stage tag ending in url or data. Sections
        /// written before a failure stay in the file.
        /// </summary>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            Program.ACCTNAME = AcctName;
            bool bRetry = true;
            // Every URL carries the set id, iType and the user name stored by Login. The same
            // WebClient serves every request below.
            string url = Program.IP + "/getacct?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername; ;
            WebClient wc = new WebClient();
            wc.BaseAddress = url;
            wc.Encoding = Encoding.UTF8;
            wc.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream mystream = null;
            StreamReader mysreader = null;
            try
            {
                mystream = wc.OpenRead(url);
                mysreader = new StreamReader(mystream);
            }
            catch (Exception)
            {
                // A failed first request is retried once here. If the retry's OpenRead throws, the
                // method returns this stage's url tag. bRetry is reset afterwards so that the next
                // stage can retry again.
                while (bRetry)
                {
                    try
                    {
                        try
                        {
                            mystream = wc.OpenRead(url);
                        }
                        catch (Exception)
                        {
                            return "账套信息url";
                        }
                        mysreader = new StreamReader(mystream);
                        bRetry = false;
                    }
                    catch (Exception)
                    {

                    }
                }
                bRetry = true;

            }
            //获取账套信息
            String sRes = string.Empty;

            JObject jo;

            int iYear = 0;
            int iBeginPeriod = 0;
            int iEndPeriod = 0;
            // The body is unescaped, its backslashes are turned into spaces, and each "None,"
            // becomes "null," before parsing.
            try
            {
                //获取账套基本信息
                sRes = Regex.Unescape(mysreader.ReadToEnd());

                //加系统转义
                sRes = sRes.Replace(@"\", @" ");
                //空返回
                sRes = sRes.Replace(@"None,", @"null,");
                jo = (JObject)JsonConvert.DeserializeObject(sRes);
                // An empty JSON reply parses to null and ends the export as a success without
                // creating a file.
                if (jo == null) return "True";

                CreateExportXMLFile(AcctName, jo);

                //获取期间
                iYear = Convert.ToInt32(((JValue)jo["year"]).ToString());
                // Periods are yyyyMM integers. When the start and current periods are equal, the
                // range runs to December of the start year, e.g. 202305 and 202305 → 202305 to
                // 202312.
                iBeginPeriod = iYear * 100 + Convert.ToInt32(jo["month"]);
                iEndPeriod = Convert.ToInt32(jo["currentYear"]) * 100 + Convert.ToInt32(jo["currentMonth"]);
                if (iBeginPeriod == iEndPeriod) iEndPeriod = iYear * 100 + 12;
            }
            catch (Exception)
            {
                return "账套信息data";
            }

            //获取科目信息
            url = Program.IP + "/getsubject?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                mystream = wc.OpenRead(url);
                mysreader = new StreamReader(mystream);
            }
            catch (Exception)
            {
                while (bRetry)
                {
                    try
                    {
                        try
                        {
                            mystream = wc.OpenRead(url);
                        }
                        catch (Exception)
                        {
                            return "科目信息url";
                        }

                        mysreader = new StreamReader(mystream);
                        bRetry = false;
                    }
                    catch (Exception)
                    {

                    }

                }
                bRetry = true;
            }



            JArray oAccounts;
            int iMaxLevel = 0;
            string AcctLvStr = "";
            try
            {
                sRes = Regex.Unescape(mysreader.ReadToEnd());
                //加系统转义
                sRes = sRes.Replace(@"\", @" ");
                //空返回
                sRes = sRes.Replace(@"None,", @"null,");
                // An empty subject reply skips the subject sections, and the export goes on.
                if (sRes != "")
                {
                    try
                    {
                        jo = (JObject)JsonConvert.DeserializeObject(sRes);

                    }
                    catch
                    {
                        // On a parse error the raw text is shown in a JSONError dialog, and the
                        // text left in its richTextBox is parsed instead. A second failure falls
                        // to the outer catch.
                        JSONError jsonerr = new JSONError(sRes);
                        jsonerr.ShowDialog();
                        sRes = jsonerr.richTextBox.Text;
                        jo = (JObject)JsonConvert.DeserializeObject(sRes);
                    }
                    JObject joData = (JObject)jo["data"];

                    JArray jaSub = (JArray)joData["list"];
                    // Levels are computed before the accounts are written, because
                    // AppendAccountToXML reads each level's width to pad codes.
                    dctLevel = GetMaxLevelLen(jaSub, ref iMaxLevel, ref AcctLvStr);
                    AppendAccountToXML(AcctName, jaSub, dctLevel);
                    AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);
                }

            }
            catch (Exception)
            {
                return "科目信息url";
            }


            //获取辅助核算信息
            url = Program.IP + "/getassistitem?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                mystream = wc.OpenRead(url);
                mysreader = new StreamReader(mystream);
            }
            catch (Exception)
            {
                while (bRetry)
                {
                    try
                    {
                        try
                        {
                            mystream = wc.OpenRead(url);
                        }
                        catch (Exception)
                        {
                            return "辅助核算信息url";
                        }

                        mysreader = new StreamReader(mystream);
                        bRetry = false;
                    }
                    catch (Exception)
                    {

                    }

                }
                bRetry = true;
            }


            try
            {
                // Besides the usual cleanup, each 5"" is collapsed into 5" before parsing.
                sRes = Regex.Unescape(mysreader.ReadToEnd());
                sRes = sRes.Replace(@"\", @" ");
                //有时接口返回信息会有问题。导致接口读取失效 用此方法暂时修复几点。
                sRes = sRes.Replace("5\"\"", "5\"");
                //空返回
                sRes = sRes.Replace(@"None,", @"null,");
                if (sRes.Length > 0)
                {
                    try
                    {
                        // The auxiliary reply must be a JSON array. Its items become
                        // dctASSISTITEMS, which the voucher and balance steps read later.
                        oAccounts = (JArray)JsonConvert.DeserializeObject(sRes);
                    }
                    catch
                    {
                        JSONError jsonerr = new JSONError(sRes);
                        jsonerr.ShowDialog();
                        sRes = jsonerr.richTextBox.Text;
                        oAccounts = (JArray)JsonConvert.DeserializeObject(sRes);
                    }
                    dctASSISTITEMS = GetAssistItems(oAccounts);
                }
            }
            catch (Exception)
            {
                return "辅助核算信息data";
            }

            // Currencies and the voucher header are written once, before the month loop appends
            // voucher records.
            AppendCurrencyToXML(AcctName, null);

            AppendVoucherHeaderToXML(AcctName);
            //获取凭证信息
            for (Int32 iPeriod = iBeginPeriod; iPeriod <= iEndPeriod; iPeriod++)
            {
                // Month 13 jumps to January of the next year: 202311, then 202312, then 202313
                // becomes 202401. The loop stops after iEndPeriod.
                Int32 iYear2 = Convert.ToInt32(iPeriod.ToString().Substring(0, 4));
                Int32 iMonth = Convert.ToInt32(iPeriod.ToString().Substring(4, 2));
                if (iMonth >= 13) iPeriod = (iYear2 + 1) * 100 + 1;
                // One request per month, with the same period sent as both begin and end.
                url = Program.IP + "/getvoucher?ztid=" + bookId + "&beginPeriod=" + iPeriod.ToString()
                + "&endPeriod=" + iPeriod.ToString() + "&etype=" + iType.ToString() + "&username=" + curUsername;
                try
                {
                    mystream = wc.OpenRead(url);
                    mysreader = new StreamReader(mystream);
                }
                catch (Exception)
                {

                    while (bRetry)
                    {
                        try
                        {
                            try
                            {
                                mystream = wc.OpenRead(url);
                            }
                            catch (Exception)
                            {
                                return "凭证数据url";
                            }

                            mysreader = new StreamReader(mystream);
                            bRetry = false;
                        }
                        catch (Exception)
                        {

                        }

                    }
                    bRetry = true;

                }



                try
                {
                    sRes = Regex.Unescape(mysreader.ReadToEnd());
                    // Here backslashes are removed rather than turned into spaces. The double
                    // quote after each of the two literal texts becomes a single quote, so it no
                    // longer ends a JSON string.
                    sRes = sRes.Replace(@"\", @"");
                    //有时接口返回信息会有问题。导致接口读取失效 用此方法暂时修复几点。
                    sRes = sRes.Replace("5\"\"", "5\"");
                    sRes = sRes.Replace("电子剪切钳 6\"", "电子剪切钳 6'");
                    sRes = sRes.Replace("枪/接头组,10bar,1/2\"", "枪/接头组,10bar,1/2'");
                    //空返回
                    sRes = sRes.Replace(@"None,", @"null,");
                    if (sRes != "")
                    {
                        try
                        {
                            jo = (JObject)JsonConvert.DeserializeObject(sRes);
                        }
                        catch
                        {
                            JSONError jsonerr = new JSONError(sRes);
                            jsonerr.ShowDialog();
                            sRes = jsonerr.richTextBox.Text;
                            jo = (JObject)JsonConvert.DeserializeObject(sRes);
                        }
                        JObject joData = (JObject)jo["data"];
                        JArray jaSub = (JArray)joData["list"];
                        // Each month appends to the same VOUCHERRECORDS element, so the records
                        // stay in month order.
                        AppendVoucherToXML(AcctName, jaSub);
                    }

                }
                catch (Exception)
                {
                    return "凭证数据data";
                }


            }

            //获取余额信息
            url = Program.IP + "/getbalanceinit?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                mystream = wc.OpenRead(url);
                mysreader = new StreamReader(mystream);
            }
            catch (Exception)
            {
                while (bRetry)
                {
                    try
                    {
                        try
                        {
                            mystream = wc.OpenRead(url);
                        }
                        catch (Exception)
                        {
                            return "余额信息url";
                        }
                        mysreader = new StreamReader(mystream);
                        bRetry = false;
                    }
                    catch (Exception)
                    {

                    }

                }
                bRetry = true;
            }



            try
            {
                sRes = Regex.Unescape(mysreader.ReadToEnd());
                sRes = sRes.Replace(@"\", @" ");
                //空返回
                sRes = sRes.Replace(@"None,", @"null,");
                if (sRes != "")
                {
                    try
                    {
                        // The balance reply must be a JSON array, and all its balances are dated
                        // to iBeginPeriod.
                        oAccounts = JArray.Parse(sRes);
                    }
                    catch
                    {
                        JSONError jsonerr = new JSONError(sRes);
                        jsonerr.ShowDialog();
                        sRes = jsonerr.richTextBox.Text;
                        oAccounts = JArray.Parse(sRes);
                    }

                    AppendInitBalanceToXML(AcctName, oAccounts, iBeginPeriod);
                }

            }
            catch (Exception)
            {
                return "余额信息data";
            }

            //-----添加固定资产信息
            url = Program.IP + "/getfixedassets?bookid=" + bookId + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                mystream = wc.OpenRead(url);
                mysreader = new StreamReader(mystream);
            }
            catch (Exception)
            {
                while (bRetry)
                {
                    try
                    {
                        try
                        {
                            mystream = wc.OpenRead(url);
                        }
                        catch (Exception)
                        {
                            return "固定资产类别url";
                        }
                        mysreader = new StreamReader(mystream);
                        bRetry = false;
                    }
                    catch (Exception)
                    {

                    }

                }
                bRetry = true;
            }
            try
            {
                // This reply gets no backslash or None replacement and no JSONError fallback, so
                // any failure returns the fixed-asset data tag.
                sRes = Regex.Unescape(mysreader.ReadToEnd());
                if (sRes != "")
                {
                    jo = (JObject)JsonConvert.DeserializeObject(sRes);
                    // The assets are read from data.fixedAssetListBOs.
                    JArray jaSub = (JArray)jo["data"]["fixedAssetListBOs"];
                    AppendFixedAssetTypesToXML(AcctName, jaSub);
                }
            }
            catch (Exception)
            {
                return "固定资产类别data";
            }

            // Reached only when every stage succeeded or had an empty reply.
            return "True";
        }

        /// <summary>
        /// After each :" it walks the value text. A double quote not followed by , or } becomes ”,
        /// and each - becomes a space, until a quote followed by , or } ends the value. Example:
        /// {"a":"x"y-z"} → {"a":"x”y z"}.
        /// </summary>
        public string JsonReplaceSign(string strJson)
        {
            char[] json = strJson.ToCharArray();
            int jsonLenth = json.Length;
            for (int i = 0; i < jsonLenth; i++)
            {
                // Only string values placed directly after a colon are changed; keys and values
                // that open with [ or { are left as they are.
                if (json[i] == ':' && json[i + 1] == '\"')
                {
                    for (int j = i + 2; j < jsonLenth; j++)
                    {
                        if (json[j] == '\"')
                        {
                            if (json[j + 1] != ',' && json[j + 1] != '}')
                            {
                                json[j] = '”';
                            }
                            else if (json[j + 1] == ',' || json[j + 1] == '}')
                            {
                                break;
                            }
                        }
                        else if (json[j] == '-')
                        {
                            json[j] = ' ';
                        }
                        else
                            continue;
                    }
                }
            }
            return new string(json);
        }
    }
}
