/*
 * Pulls one set of books from a remote accounting service over HTTP and writes it into a single
 * XML export file, with each record built as a tab-joined string. Login checks the credentials,
 * fills the caller's ListView with the available books and fixes the output folder. ExportOneAcct
 * then gets a token and works through the data in a set order: book settings, currencies, assist
 * items, subjects, vouchers period by period, opening balances per currency, fixed-asset
 * categories and fixed assets. Each Append step reloads the shared xmldoc from disk, adds nodes
 * under EXPDATA and saves it again, so CreateExportXMLFile must run before any of them. Lookup
 * dictionaries link the steps: assist items must load before subjects, and subjects before
 * vouchers and balances, because each step reads maps that an earlier one fills.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

using System.Xml;
using System.Text.RegularExpressions;


namespace ObvaLor
{
    public class CJZCSExporter : IAcctExporter
    {
        /// <summary>
        /// Type code sent as the etype parameter of every request URL built here.
        /// </summary>
        private int iType = 12;//桔子财税

        /// <summary>
        /// Set by Login and sent as the username parameter of most export requests. It also names
        /// the per-user output folder, so Login must run before ExportOneAcct.
        /// </summary>
        private string curUsername;
        private string curPassword;
        /// <summary>
        /// Output folder, ending in a backslash; each export file is FilePath + book name + ".xml".
        /// </summary>
        private string FilePath;
        /// <summary>
        /// Shared document created by CreateExportXMLFile; every Append method reloads it from that
        /// file before changing it and saves it afterwards.
        /// </summary>
        XmlDocument xmldoc;
        XmlElement xmlelem;

        /// <summary>
        /// Maps a subject code to its assist category name. AppendAccountToXML rebuilds it and the
        /// voucher and balance writers read it; subjects without a category are absent.
        /// </summary>
        private Dictionary<string, string> dctKMFZHS = new Dictionary<string, string>(); //科目辅助核算
        /// <summary>
        /// Maps an assist item id to "category\tcode\tname\tspec\tunit". GetAssistItems builds it,
        /// and the balance writers split the value on tabs and read indexes 1 to 4.
        /// </summary>
        private Dictionary<string, string> dctASSISTITEMS = new Dictionary<string, string>(); //辅助核算
        private Dictionary<string, string> dctCURS = new Dictionary<string, string>();
        private Dictionary<string, string> dctCURIDS = new Dictionary<string, string>();
        /// <summary>
        /// Maps a custom assist category id to its name. GetAssistItems fills it and
        /// AppendAccountToXML uses it to resolve a subject's customId.
        /// </summary>
        private Dictionary<string, string> dctASSISTTYPES = new Dictionary<string, string>(); //辅助核算管理分类
        #region IAcctExporter 成员

        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends the login URL through CommonUtils.CommonLogin and turns the returned JSON array of
        /// books into ListView rows. Returns "LoginZWY" when the call throws, "LoginFail" when the
        /// response is "555", and "" on success; only the success path sets FilePath.
        /// </summary>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno = "", string verifycode = "")
        {
            curUsername = username;
            curPassword = password;
            // Username and password go through Uri.EscapeDataString so that reserved characters
            // survive in the query string.
            string sUrl = Program.IP + "/login?webdisplay=0&loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&etype=" + iType;
            
            string sRtn = "";
            //调用公共类
            try
            {
                sRtn = CommonUtils.CommonLogin(sUrl);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "LoginZWY";
            }

            // The raw text "555" is the credential-failure signal. It is checked before parsing
            // because casting it to JArray below would throw.
            if (sRtn == "555")
            {
                MessageBox.Show("桔子财税账号密码不正确");
                return "LoginFail";
            }

            // Only the CommonLogin call is guarded, so any other response that is not a JSON array
            // throws out of Login.
            JArray jA = (JArray)JsonConvert.DeserializeObject(sRtn);
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            // Each row holds the book id as item text, then a 1-based sequence number, the book
            // name and supervisorName. A book missing any of these keys makes the indexer return
            // null, and ToString then throws.
            for (int i = 0; i < jA.Count; i++)
            {
                JObject jo = (JObject)jA[i];

                ListViewItem oItem = new ListViewItem();
                oItem.Text = jo["id"].ToString();
                oItem.SubItems.Add((i + 1).ToString());

                oItem.SubItems.Add(jo["name"].ToString());
                oItem.SubItems.Add(jo["supervisorName"].ToString());
                lvAcct.Items.Add(oItem);
            }
            lvAcct.EndUpdate();

            // Per-user folder under MainConfig.FILE_PATH; for example, user "demo" gives
            // FILE_PATH\demo\. The trailing backslash lets the file name be appended directly.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";
            

            

            return "";
        }

        
        //辅助核算
        private void GetAssistItems(JArray jA)
        {
            // Both maps are rebuilt from scratch so that items from an earlier export do not carry
            // into this one. Each element of jA is a category that holds a records array.
            dctASSISTTYPES = new Dictionary<string, string>();
            dctASSISTITEMS = new Dictionary<string, string>();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject jo = (JObject)jA[i];
                // Only categories flagged isCustom "1" are registered by id; the records of every
                // category are stored in dctASSISTITEMS either way.
                if (jo["isCustom"].ToString() == "1")
                {
                    dctASSISTTYPES[jo["id"].ToString()] = jo["name"].ToString();
                    
                }
                JArray jA1 = (JArray)jo["records"];

                for (int ii = 0; ii < jA1.Count; ii++)
                {
                    JObject jo1 = (JObject)jA1[ii];

                    // Value layout example: category "客户", code "C01", name "N", with no spec or
                    // unit, gives "客户\tC01\tN\t\t". A missing spec or unit becomes an empty field
                    // so the split indexes still line up; an id repeated across categories keeps
                    // the last value.
                    dctASSISTITEMS[jo1["id"].ToString()] = jo["name"] + "\t" + jo1["code"] + "\t" + jo1["name"] + "\t" + (jo1.Property("spec") == null ? "" : jo1["spec"]) + "\t" + (jo1.Property("unit") == null ? "" : jo1["unit"]);
                }
            }
        }

        /// <summary>
        /// Writes a FIXEDASSETSGROUP header and one record per fixed-asset category. It also
        /// returns the first category's name through sDefTypeName, which becomes the default
        /// category for assets that have none; an empty list leaves the name "" until the final
        /// check turns it into "设备".
        /// </summary>
        private void AppendFixedAssetTypesToXML(string FileName,JArray oAccounts,ref string sDefTypeName )
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode currNode;

            currNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, currNode, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");

            XmlElement recordsXMLElem = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");

            for (int ii = 0; ii < oAccounts.Count; ii++)
            {
              
                // The fixed value 0.05 is written at the end of every category record, after 平均年限法
                // and 0.
                decimal dyGjzjl = new decimal(0.05);
                JObject oJO = (JObject)oAccounts[ii];
                if (ii == 0) sDefTypeName = oJO["name"].ToString();
                Program.AppendXMLNode(xmldoc, recordsXMLElem, "FIXEDASSETSGROUP", oJO["code"].ToString() + "\t" + oJO["name"].ToString() + "\t平均年限法\t0\t" + dyGjzjl.ToString());

            }

            currNode.AppendChild(recordsXMLElem);

            xmldoc.Save(FilePath + FileName + ".xml");
            if(sDefTypeName=="") sDefTypeName="设备";

        }
        /// <summary>
        /// Writes the FIXEDASSETSRFIELD header and one FIXEDASSETS record per asset card, with the
        /// tab-joined values in the header's column order. Cards with an empty id are skipped, and
        /// a card with an empty typeName takes sDefTypeName from AppendFixedAssetTypesToXML.
        /// </summary>
        private void AppendFixedAssetsToXML(string FileName, JArray oAccounts,string sDefTypeName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode currNode;

            currNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, currNode, "FIXEDASSETSRFIELD", "资产编号,资产名称,固定资产类别,使用部门,开始使用日期,备注,状态,折旧方法,预计使用期限,预计残值率,固定资产科目,累计折旧科目,折旧费用分摊科目,资产原值,已折旧期间数,期初累计折旧,月折旧额,清理期间");

            XmlElement recordsXMLElem = xmldoc.CreateElement("FIXEDASSETSRECORDS");

            for (int ii = 0; ii < oAccounts.Count; ii++)
            {
                JObject oJO = (JObject)oAccounts[ii];

                if (oJO["id"].ToString() == "")
                {
                    continue;
                }
                
                string sStutus = "使用中";
                string sCleanDate = "";
                // Empty monthDeprAmt and deprPeriods count as 0. Any other non-numeric text makes
                // Convert.ToDecimal throw, and ExportOneAcct reports that as the fixed-asset data
                // error.
                decimal iMonthDeprAmt = Convert.ToDecimal(oJO["monthDeprAmt"].ToString()==""?"0":oJO["monthDeprAmt"].ToString());
                decimal iDeprPeriod = Convert.ToDecimal(oJO["deprPeriods"].ToString() == "" ? "0" : oJO["deprPeriods"].ToString());
                // accountDate is read as milliseconds and divided by 1000 before
                // Program.ConvertIntDateTime; for example, 1577836800000 becomes 1577836800.
                string sDate =Program.ConvertIntDateTime(Convert.ToDouble(oJO["accountDate"]) / 1000);
                // Opening accumulated depreciation is accumulated depreciation less one month's
                // charge. For example, 1200 − 100 = 1100. Like the two lines above, this line
                // treats "" as "0".
                decimal iStartDeprAmt = Convert.ToDecimal(oJO["accuDeprAmt"].ToString() == "" ? "0" : oJO["accuDeprAmt"].ToString()) - iMonthDeprAmt;
                string sTypeName = oJO["typeName"].ToString() == "" ? sDefTypeName : oJO["typeName"].ToString();
                // residualRate is a percentage turned into a fraction, e.g. 5 becomes 0.05; "0" is
                // the fallback passed to CNulls.
                decimal dyJzl = Convert.ToDecimal(Program.CNulls(oJO["residualRate"].ToString(), "0")) / 100;
                // Status "3" marks a cleared asset. Its cleanAcctPeriod, read as yyyymm after
                // trimming, becomes the first day of that month, e.g. "202006" gives "2020-06-01".
                // Other statuses keep 使用中 and an empty clearing period, and a cleanAcctPeriod
                // shorter than six characters makes Substring throw.
                if (Program.CNulls(oJO["status"].ToString(), "1") == "3")
                {
                    sStutus = "清理";
                    sCleanDate = oJO["cleanAcctPeriod"].ToString().Trim().Substring(0, 4) + "-" + oJO["cleanAcctPeriod"].ToString().Trim().Substring(4, 2) + "-01";
                }

                // The department is always 总部, the remark column is empty and the method is always
                // 平均年限法. The three subject codes are passed to CNulls with a single space as
                // fallback, and the original amount with "0".
                Program.AppendXMLNode(xmldoc, recordsXMLElem, "FIXEDASSETS", oJO["code"].ToString() + "\t" + oJO["name"].ToString() + "\t" + sTypeName + "\t总部\t" + sDate + "\t\t" + sStutus + "\t平均年限法\t" + Program.CNulls(oJO["usePeriods"].ToString(),"0") + "\t" + dyJzl .ToString()+ "\t" + Program.CNulls(oJO["fixAssetSubjCode"].ToString()," ") + "\t" + Program.CNulls(oJO["accuDeprSubjCode"].ToString(), " ") + "\t" + Program.CNulls(oJO["deprChargeSubjCode"].ToString(), " ") + "\t" + Program.CNulls(oJO["orginAmt"].ToString(),"0") + "\t" + iDeprPeriod.ToString() + "\t" + iStartDeprAmt.ToString() + "\t" + iMonthDeprAmt.ToString() + "\t" + sCleanDate + "\t");
            }

            currNode.AppendChild(recordsXMLElem);
            xmldoc.Save(FilePath + FileName + ".xml");

        }
		
        /// <summary>
        /// On failure, each step returns a code that names it: the "url" variant when the request
        /// fails, and the "data" variant when parsing or writing fails. Some parse and write calls
        /// sit outside a try, so their exceptions leave the method instead of becoming a code.
        /// </summary>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            //token
            string sUrl = Program.IP + "/getacctoken?cid=" + bookId.ToString() + "&etype=" + iType.ToString() + "&username=" + Uri.EscapeDataString(curUsername);
            // This client is used only for the token; a second client is created for the book
            // request and reused for every later request.
            System.Net.WebClient wc = new System.Net.WebClient();
            wc.BaseAddress = sUrl;
            wc.Encoding = System.Text.Encoding.UTF8;
            wc.Headers.Add("Connect_Type","application/x-www-form-urlencoded");
            System.IO.Stream sm = null;
            System.IO.StreamReader ss = null;
            try
            {


                sm = wc.OpenRead(sUrl);
                ss = new System.IO.StreamReader(sm);
            }
            catch (Exception)
            {

                return "获取tokenurl";
            }
            // The token body goes through Regex.Unescape, and an empty result returns the same
            // code as a failed request.
            string token = System.Text.RegularExpressions.Regex.Unescape(ss.ReadToEnd());
            if (token == string.Empty || token == "")
            {
                return "获取tokenurl";
            }
            //账套信息
            sUrl = Program.IP + "/getacct?token=" + token + "&etype=" + iType.ToString() + "&username=" + Uri.EscapeDataString(curUsername);
            wc = new System.Net.WebClient();
            wc.BaseAddress = sUrl;
            wc.Encoding = System.Text.Encoding.UTF8;
            wc.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            sm = null;
            ss = null;
            try
            {
                
               
                sm = wc.OpenRead(sUrl);
                ss = new System.IO.StreamReader(sm);
            }
            catch (System.Exception)
            {
                
                return "账套信息url";
            }
            string sRtn = String.Empty;
            JObject jo;
            Dictionary<string, string> dctSysOption = new Dictionary<string, string>();
            try
            {
                
                sRtn = System.Text.RegularExpressions.Regex.Unescape(ss.ReadToEnd());

                // After unescaping, every remaining backslash becomes a space and every "None,"
                // becomes "null," so that the text parses as JSON. Most later responses get the
                // same cleanup.
                sRtn = sRtn.Replace("\\", " ");
                sRtn = sRtn.Replace("None,", "null,");
                jo = (JObject)JsonConvert.DeserializeObject(sRtn);
                // GetAcctPeriodInfo must succeed before CreateExportXMLFile, which reads the keys
                // it sets. A missing key, such as curYear when no period is current, throws and
                // returns the book-data code.
                dctSysOption = GetAcctPeriodInfo(jo, AcctName);
                CreateExportXMLFile(AcctName, dctSysOption);
            }
            catch 
            {
                
                return "账套信息data";
            }
            // This call runs outside the try, so its exceptions propagate to the caller. It
            // depends on jo, which is assigned only when the block above succeeds.
            AppendCurrencyToXML(AcctName, jo);
            //辅助核算
            sUrl = Program.IP + "/getassistitem?token=" + token+ "&etype=" + iType.ToString() + "&username=" + Uri.EscapeDataString(curUsername);
            try
            {
                
                
                sm = wc.OpenRead(sUrl);
                ss = new System.IO.StreamReader(sm);
                sRtn = System.Text.RegularExpressions.Regex.Unescape(ss.ReadToEnd());
            }
            catch
            {
                
                return "辅助核算信息url";
            }
            sRtn = sRtn.Replace("\\", " ");
            sRtn = sRtn.Replace("None,", "null,");
            JArray oArray;
            try
            {
                oArray = (JArray)JsonConvert.DeserializeObject(sRtn);
                // This step must come before the subject step, which reads dctASSISTTYPES to
                // resolve custom categories.
                GetAssistItems(oArray);
            }
            catch 
            {
                
                return "辅助核算信息data";
            }
            //科目信息
            sUrl = Program.IP + "/getsubject?cid=" + bookId.ToString() + "&token=" + token + "&etype=" + iType.ToString() + "&username=" + Uri.EscapeDataString(curUsername);
            try
            {
                
                sm = wc.OpenRead(sUrl);
                ss = new System.IO.StreamReader(sm);
                sRtn = System.Text.RegularExpressions.Regex.Unescape(ss.ReadToEnd());
            }
            catch 
            {
                
                return "科目信息url";
            }
            sRtn = sRtn.Replace("\\", " ");
            sRtn = sRtn.Replace("None,", "null,");
            // Parsing sits outside the try, so malformed subject JSON throws out of ExportOneAcct
            // instead of returning a code.
            oArray = (JArray)JsonConvert.DeserializeObject(sRtn);
            //科目输出

            try
            {
                
                // Fills dctKMFZHS, which the voucher and balance writers read, so this step must
                // come before both.
                AppendAccountToXML(AcctName, oArray);
            }
            catch 
            {
                
                return "科目信息data";
            }
            // Creates the empty VOUCHERRECORDS element that AppendVoucherToXML selects on every
            // period.
            AppendVoucherHeaderToXML(AcctName);
            //凭证
            JArray oVoucherArray;
            // Periods are yyyymm integers, e.g. start year 2019 and period 3 give 201903. The end
            // value comes from the first entry of endAccountPeriodList.
            int iStartPeriod = Convert.ToInt32(dctSysOption["startYear"]) * 100 + Convert.ToInt32(dctSysOption["startPeriod"]);
            int iMaxPeriod = Convert.ToInt32(dctSysOption["maxYear"]) * 100 + Convert.ToInt32(dctSysOption["maxPeriod"]);
            int yearr = 0;
            int month = 0;
            // Stepping past December gives month 13, which jumps to January of the next year:
            // 201912 + 1 = 201913 becomes 202001, and the jumped value is the one requested. If
            // the start is after the maximum, no vouchers are fetched.
            for (int ii = iStartPeriod; ii <= iMaxPeriod; ii++)
            {
                yearr = Convert.ToInt32(ii.ToString().Substring(0, 4));
                month = Convert.ToInt32(ii.ToString().Substring(4, 2));
                if (month >= 13)
                {
                    ii = (yearr + 1) * 100 + 1;
                }
                sUrl = Program.IP + "/getvoucher?token=" + token+ "&period=" + ii.ToString() + "&etype=" + iType.ToString() + "&username=" + Uri.EscapeDataString(curUsername);
                try
                {
                    
                    sm = wc.OpenRead(sUrl);
                    ss = new System.IO.StreamReader(sm);
                    sRtn = System.Text.RegularExpressions.Regex.Unescape(ss.ReadToEnd());
                }
                catch 
                {
                    
                    return "凭证信息url";
                }
                sRtn = sRtn.Replace("\\", " ");
                sRtn = sRtn.Replace("None,", "null,");
                try
                {
                    oVoucherArray = (JArray)JsonConvert.DeserializeObject(sRtn);
                    // A JSON null body writes nothing for that period; any other parse or write
                    // failure stops the export with the voucher-data code.
                    if (oVoucherArray != null) AppendVoucherToXML(AcctName, oVoucherArray);
                }
                catch 
                {
                    
                    return "凭证信息data";
                }
            }


            //余额
            AppendBalanceHeaderToXML(AcctName);

            // AppendBalanceHeaderToXML above creates BALRECORDS, which both balance writers
            // select. Balances are requested once per allCurrency entry, skipping empty ids with
            // the same filter that AppendCurrencyToXML uses.
            JArray jA = (JArray)jo["allCurrency"];
            JArray jaBal;
            for (int i = 0; i < jA.Count; i++)
            {
                JObject job = (JObject)jA[i];
                if (job["id"].ToString() == "")
                {
                    continue;
                }
                sUrl = Program.IP + "/getbalanceinit?token=" + token + "&cur=" + job["id"].ToString() + "&etype=" + iType.ToString() + "&username=" + Uri.EscapeDataString(curUsername);
                try
                {
                    
                    sm = wc.OpenRead(sUrl);
                    ss = new System.IO.StreamReader(sm);
                    sRtn = System.Text.RegularExpressions.Regex.Unescape(ss.ReadToEnd());
                }
                catch 
                {
                    
                    return "余额信息url";
                }
                // Unlike the other responses, this one keeps its backslashes. It also has "None}"
                // replaced so that None as an object's last value parses as null. Parsing here is
                // outside the try.
                sRtn = sRtn.Replace("None,", "null,");
                sRtn = sRtn.Replace("None}", "null}");
                jaBal = (JArray)JsonConvert.DeserializeObject(sRtn);
                try
                {
                    if (jaBal != null)
                    {
                        //本位币
                        if (job["isDefault"].ToString() == "1")
                        {
                            // The currency flagged isDefault "1" goes to the base-currency writer
                            // and every other currency goes to the foreign-currency writer; both
                            // date their rows from iStartPeriod.
                            AppendInitBalanceToXML(AcctName, jaBal, iStartPeriod, job["currCode"].ToString());
                        }
                        else
                        {
                            AppendInitBalanceUSDToXML(AcctName, jaBal, iStartPeriod, job["currCode"].ToString());
                        }
                    }
                }
                catch 
                {
                    
                    return "余额信息data";
                }
            }


            //固定资产类别
            sUrl = Program.IP + "/getfixedassetstype?token=" + token + "&etype=" + iType.ToString();
            // The fixed-asset requests carry the token and etype but no username.
            try
            {

                sm = wc.OpenRead(sUrl);
                ss = new System.IO.StreamReader(sm);
                sRtn = System.Text.RegularExpressions.Regex.Unescape(ss.ReadToEnd());
            }
            catch
            {

                return "固定资产类别url";
            }

            sRtn = sRtn.Replace("\\", " ");
            sRtn = sRtn.Replace("None,", "null,");
            jA = (JArray)JsonConvert.DeserializeObject(sRtn);
            // Stays "" when the category list is null, in which case assets without a typeName get
            // an empty category.
            string sDefTypeName = "";
            try
            {
                // A null category array skips the category output entirely.
                if (jA != null) AppendFixedAssetTypesToXML(AcctName, jA, ref sDefTypeName);
            }
            catch
            {

                return "固定资产类别data";
            }
            //固定资产
            sUrl = Program.IP + "/getfixedassets?token=" + token + "&etype=" + iType.ToString();
            try
            {

                sm = wc.OpenRead(sUrl);
                ss = new System.IO.StreamReader(sm);
                sRtn = System.Text.RegularExpressions.Regex.Unescape(ss.ReadToEnd());
            }
            catch
            {

                return "固定资产卡片信息url";
            }
            sRtn = sRtn.Replace("\\", " ");
            sRtn = sRtn.Replace("None,", "null,");
            jA = (JArray)JsonConvert.DeserializeObject(sRtn);
            
            try
            {
                if (jA != null) AppendFixedAssetsToXML(AcctName, jA, sDefTypeName);
            }
            catch
            {

                return "固定资产卡片信息data";
            }
            // Reached only when no step returned early.
            return "True";

        }
        //外币
        private void AppendInitBalanceUSDToXML(string FileName, JArray oAccounts, int StartPeriod, string cur)
        {
            // Writes opening balances for one foreign currency into BALRECORDS. StartPeriod is
            // yyyymm; for example, 201903 splits into year 2019 and period 3. Every record in each
            // account's records array produces one row at period 1, plus an identical row at the
            // start period when that period is not 1.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode currNode;

            currNode = xmldoc.SelectSingleNode("//EXPDATA//BALRECORDS");

            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iPeriod = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            int ii, jj;
            string KMFZH, ItemCode, ItemName, tmpItem ,sGG,sUnit;
            decimal dyENDAMT, dyENDNUM, debitAmt;
            bool bDebit;
            for (ii = 0; ii < oAccounts.Count; ii++)//枚举每个科目
            {
                JArray oAcctDtl = (JArray)oAccounts[ii]["records"];
                for (jj = 0; jj < oAcctDtl.Count; jj++)
                {
                    KMFZH = ""; ItemCode = ""; ItemName = ""; tmpItem = "";
                    JObject oJO = (JObject)oAcctDtl[jj];
                    sGG = ""; sUnit = "";
                    // Only orient "借" counts as debit; any other value, including empty, is
                    // handled as credit.
                    bDebit = oJO["orient"].ToString() == "借" ? true : false;

                    // When the subject has no category, TryGetValue sets KMFZH to null. A null
                    // concatenates as "" in the row, so such rows carry no assist data.
                    if (dctKMFZHS.TryGetValue(oJO["subjectCode"].ToString(), out KMFZH))//找到科目类别
                    {
                        KMFZH = dctKMFZHS[oJO["subjectCode"].ToString()];
                        // The category name decides which id field of the record is looked up. A
                        // custom category matches none of them and leaves tmpItem as "".
                        if (KMFZH == "供应商")
                        {
                            dctASSISTITEMS.TryGetValue(oJO["supplierId"].ToString(), out tmpItem);
                        }
                        if (KMFZH == "客户")
                        {
                            dctASSISTITEMS.TryGetValue(oJO["customerId"].ToString(), out tmpItem);
                        }
                        if (KMFZH == "职员")
                        {
                            dctASSISTITEMS.TryGetValue(oJO["emplId"].ToString(), out tmpItem);
                        }
                        if (KMFZH == "部门")
                        {
                            dctASSISTITEMS.TryGetValue(oJO["deptId"].ToString(), out tmpItem);
                        }
                        if (KMFZH == "项目")
                        {
                            dctASSISTITEMS.TryGetValue(oJO["projectId"].ToString(), out tmpItem);
                        }
                        if (KMFZH == "存货")
                        {
                            dctASSISTITEMS.TryGetValue(oJO["inventoryId"].ToString(), out tmpItem);
                        }
                        // tmpItem is null when the id is not in dctASSISTITEMS, and "" when no
                        // category branch matched. Both cases fall back to parsing assitCode and
                        // assitName, and if that fails the row is written with no category or
                        // item.
                        if (tmpItem == null || tmpItem.Length < 4)
                        {
                            if (!GetItemCodeAndNameFromData(oJO["assitCode"].ToString(), oJO["assitName"].ToString(), ref ItemCode, ref ItemName))//没找到辅助核算项目
                            {
                                KMFZH = "";
                                ItemCode = "";
                                ItemName = "";
                            }

                        }
                        else
                        {
                            // The stored value is category, code, name, spec and unit, so indexes
                            // 1 to 4 are read. A value with fewer than five tab-separated parts
                            // throws here.
                            string[] oAsst = tmpItem.Split('\t');
                            ItemCode = oAsst[1].ToString();
                            ItemName = oAsst[2].ToString();
                            sGG = oAsst[3].ToString();
                            sUnit = oAsst[4].ToString();
                        }
                    }
                    // Empty amounts read as zero. endAmt feeds the base-currency column and
                    // originCurrEndAmt the original-currency column.
                    dyENDAMT = Convert.ToDecimal(oJO["endAmt"].ToString() == "" ? "0.0" : oJO["endAmt"].ToString());
                    dyENDNUM = Convert.ToDecimal(oJO["endNum"].ToString() == "" ? "0" : oJO["endNum"].ToString());
                    debitAmt = Convert.ToDecimal(oJO["originCurrEndAmt"].ToString() == "" ? "0.0" : oJO["originCurrEndAmt"].ToString());
                    //起始期间
                    if (iPeriod != 1)
                    {
                        // All twelve current-period and closing columns are zero. The balance goes
                        // to the opening debit columns for debit records, or to the opening credit
                        // columns with its sign flipped, so a credit endAmt of -800 is written as
                        // 800. Quantity keeps its sign on either side, and the period-1 row that
                        // follows is always written.
                        Program.AppendXMLNode(xmldoc, currNode, "BAL", iYear.ToString() + "\t" + iPeriod.ToString() + "\t" +
                    oJO["subjectCode"].ToString() + "\t" + cur + "\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t" +
                    (bDebit ? debitAmt.ToString() : "0") + "\t" +
                    (bDebit ? dyENDAMT.ToString() : "0") + "\t" +
                    (bDebit ? dyENDNUM.ToString() : "0") + "\t" +
                    (bDebit ? "0" : (debitAmt * -1).ToString()) + "\t" +
                    (bDebit ? "0" : (dyENDAMT * -1).ToString()) + "\t" +
                    (bDebit ? "0" : dyENDNUM.ToString()) + "\t" +
                    KMFZH + "\t" +
                    ItemCode + "\t" +
                    ItemName + "\t" +
                    sGG + "\t" +
                    sUnit + "\t"
                    );

                    }
                    //外币
                    Program.AppendXMLNode(xmldoc, currNode, "BAL", iYear.ToString() + "\t1\t" +
                    oJO["subjectCode"].ToString() + "\t" + cur + "\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t" +
                    (bDebit ? debitAmt.ToString() : "0") + "\t" +
                    (bDebit ? dyENDAMT.ToString() : "0") + "\t" +
                    (bDebit ? dyENDNUM.ToString() : "0") + "\t" +
                    (bDebit ? "0" : (debitAmt * -1).ToString()) + "\t" +
                    (bDebit ? "0" : (dyENDAMT * -1).ToString()) + "\t" +
                    (bDebit ? "0" : dyENDNUM.ToString()) + "\t" +
                    KMFZH + "\t" +
                    ItemCode + "\t" +
                    ItemName + "\t" +
                    sGG + "\t" +
                    sUnit + "\t"
                    );
                }
            }




            // The document is saved once, after all rows, so a failure partway through leaves the
            // file as it was before this call.
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Takes the part after the first underscore of each string, e.g. "X_01" and "X_Name" give
        /// "01" and "Name"; any text after a second underscore is dropped. Any exception, such as a
        /// missing underscore, returns false, possibly after sItemCode was already set, so callers
        /// clear both values on false.
        /// </summary>
        private bool GetItemCodeAndNameFromData(string assistCode, string assitName, ref string sItemCode, ref string sItemName)
        {
            try
            {
                string[] assCode = assistCode.Split('_');
                string[] assName = assitName.Split('_');
                sItemCode = assCode[1].ToString();
                sItemName = assName[1].ToString();
                return true;

            }
            catch
            {

                return false;
            }

        }

        /// <summary>
        /// Writes the BALFIELD column list and an empty BALRECORDS element. It must run before
        /// either balance writer, since both select //EXPDATA//BALRECORDS.
        /// </summary>
        private void AppendBalanceHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode currNode;

            currNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, currNode, "BALFIELD", "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称,存货规格,存货单位");

            XmlElement recordsXMLElem = xmldoc.CreateElement("BALRECORDS");

            currNode.AppendChild(recordsXMLElem);

            xmldoc.Save(FilePath + FileName + ".xml");
        }
        /// <summary>
        /// Writes base-currency balances at the start period. Year-to-date debit and credit amounts
        /// and quantities fill the current-period columns, with the same amount as both original
        /// and base value. The closing columns are zero, and endAmt becomes the opening balance on
        /// its side. Each record produces two identical rows, one with its currency code and one
        /// with "*".
        /// </summary>
        private void AppendInitBalanceToXML(string FileName, JArray oAccounts,int StartPeriod,string cur)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode currNode;

            currNode = xmldoc.SelectSingleNode("//EXPDATA//BALRECORDS");

            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iPeriod = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));
            int ii, jj;
            string KMFZH, ItemCode, ItemName, tmpItem ,sGG, sUnit;
            decimal dyENDAMT, dyENDNUM, dyBDEBIT, dyBDEBITNUM, dyZMB, dyZDEBITNUM;
            bool bDebit;
            string sCURR;
            for (ii = 0; ii < oAccounts.Count; ii++)//枚举每个科目
            {
                JArray oAcctDtl = (JArray)oAccounts[ii]["records"];
                for (jj = 0; jj < oAcctDtl.Count; jj++)
                {
                    KMFZH = ""; ItemCode = ""; ItemName = ""; tmpItem = "";
                    JObject oJO = (JObject)oAcctDtl[jj];
                    sGG = ""; sUnit = "";
                    bDebit = oJO["orient"].ToString() == "借" ? true : false;
                    // cur is the fallback passed to CNulls, and it is also used when the code is
                    // the literal text "None".
                    sCURR = Program.CNulls(oJO["currCode"].ToString(),cur);
                    if (oJO["currCode"].ToString() == "None") sCURR = cur;
                    if (dctKMFZHS.TryGetValue(oJO["subjectCode"].ToString(), out KMFZH))//找到科目类别
                    {
                        KMFZH = dctKMFZHS[oJO["subjectCode"].ToString()];
                        if (KMFZH == "供应商")
                        {
                            dctASSISTITEMS.TryGetValue(oJO["supplierId"].ToString(), out tmpItem);
                        }
                        if (KMFZH == "客户")
                        {
                            dctASSISTITEMS.TryGetValue(oJO["customerId"].ToString(), out tmpItem);
                        }
                        if (KMFZH == "职员")
                        {
                            dctASSISTITEMS.TryGetValue(oJO["emplId"].ToString(), out tmpItem);
                        }
                        if (KMFZH == "部门")
                        {
                            dctASSISTITEMS.TryGetValue(oJO["deptId"].ToString(), out tmpItem);
                        }
                        if (KMFZH == "项目")
                        {
                            dctASSISTITEMS.TryGetValue(oJO["projectId"].ToString(), out tmpItem);
                        }
                        if (KMFZH == "存货")
                        {
                            dctASSISTITEMS.TryGetValue(oJO["inventoryId"].ToString(), out tmpItem);
                        }
                        if (tmpItem == null || tmpItem.Length < 4)
                        {
                            // This extra try also clears the item when reading assitCode or
                            // assitName throws, for example when either key is missing and
                            // ToString is called on null.
                            try
                            {
                            if (!GetItemCodeAndNameFromData(oJO["assitCode"].ToString(), oJO["assitName"].ToString(), ref ItemCode, ref ItemName))//没找到辅助核算项目
                            {
                                KMFZH = "";
                                ItemCode = "";
                                ItemName = "";
                            }
                            }
                            catch 
                            {
                                
                                KMFZH = "";
                                ItemCode = "";
                                ItemName = "";
                            }
                        }
                        else
                        {
                            string[] oAsst = tmpItem.Split('\t');
                            ItemCode = oAsst[1].ToString();
                            ItemName = oAsst[2].ToString();
                            sGG = oAsst[3].ToString();
                            sUnit = oAsst[4].ToString();
                        }
                    }
                    // Values are reset before each record. Because the try below swallows errors,
                    // a field that fails to parse leaves itself and every later field in the block
                    // at zero.
                    dyENDAMT = 0;dyENDNUM = 0;dyBDEBIT= 0;dyBDEBITNUM= 0;dyZMB= 0;dyZDEBITNUM= 0;
                    try
                    {
                        //credit 贷方
                        dyZMB = Convert.ToDecimal(oJO["yearCreditAmt"].ToString() == "" ? "0.0" : oJO["yearCreditAmt"].ToString());
                        dyZDEBITNUM = Convert.ToDecimal(oJO["yearCreditNum"].ToString() == "" ? "0.0" : oJO["yearCreditNum"].ToString());
                        //debit 借方
                        dyBDEBIT = Convert.ToDecimal(oJO["yearDebitAmt"].ToString() == "" ? "0.0" : oJO["yearDebitAmt"].ToString());
                        dyBDEBITNUM = Convert.ToDecimal(oJO["yearDebitNum"].ToString() == "" ? "0.0" : oJO["yearDebitNum"].ToString());

                        dyENDAMT = Convert.ToDecimal(oJO["endAmt"].ToString() == "" ? "0.0" : oJO["endAmt"].ToString());
                        dyENDNUM = Convert.ToDecimal(oJO["endNum"].ToString() == "" ? "0" : oJO["endNum"].ToString());
                    }
                    catch 
                    {
                        
                        
                    }
                    

                    //人民币
                    Program.AppendXMLNode(xmldoc, currNode, "BAL", iYear.ToString() + "\t" + iPeriod.ToString() + "\t" +
                    oJO["subjectCode"].ToString() + "\t" + sCURR + "\t" + 
                    dyBDEBIT.ToString() + "\t" +
                    dyBDEBIT.ToString() + "\t" +
                    dyBDEBITNUM.ToString() + "\t" +
                    dyZMB.ToString() + "\t" +
                    dyZMB.ToString() + "\t" +
                    dyZDEBITNUM.ToString() + "\t" +
                    "0\t0\t0\t0\t0\t0\t" +
                    (bDebit ? dyENDAMT.ToString() : "0") + "\t" +
                    (bDebit ? dyENDAMT.ToString() : "0") + "\t" +
                    (bDebit ? dyENDNUM.ToString() : "0") + "\t" +
                    (bDebit ? "0" : (dyENDAMT * -1).ToString()) + "\t" +
                    (bDebit ? "0" : (dyENDAMT * -1).ToString()) + "\t" +
                    (bDebit ? "0" : dyENDNUM.ToString()) + "\t" +
                    KMFZH + "\t" +
                    ItemCode + "\t" +
                    ItemName + "\t" +
                    sGG + "\t" +
                    sUnit + "\t"
                    );

                    // Repeats the same values under currency "*".
                    Program.AppendXMLNode(xmldoc, currNode, "BAL", iYear.ToString() + "\t" + iPeriod.ToString() + "\t" +
                    oJO["subjectCode"].ToString() + "\t*\t" +
                    dyBDEBIT.ToString() + "\t" +
                    dyBDEBIT.ToString() + "\t" +
                    dyBDEBITNUM.ToString() + "\t" +
                    dyZMB.ToString() + "\t" +
                    dyZMB.ToString() + "\t" +
                    dyZDEBITNUM.ToString() + "\t" +
                    "0\t0\t0\t0\t0\t0\t" +
                    (bDebit ? dyENDAMT.ToString() : "0") + "\t" +
                    (bDebit ? dyENDAMT.ToString() : "0") + "\t" +
                    (bDebit ? dyENDNUM.ToString() : "0") + "\t" +
                    (bDebit ? "0" : (dyENDAMT * -1).ToString()) + "\t" +
                    (bDebit ? "0" : (dyENDAMT * -1).ToString()) + "\t" +
                    (bDebit ? "0" : dyENDNUM.ToString()) + "\t" +
                    KMFZH + "\t" +
                    ItemCode + "\t" +
                    ItemName + "\t" +
                    sGG + "\t" +
                    sUnit + "\t"
                    );
                }
            }




            xmldoc.Save(FilePath + FileName + ".xml");
        }

        private void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode currNode;

            currNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, currNode, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, currNode, "ACCTACL", AcctStr);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes the VOUCHERFIELD column list and an empty VOUCHERRECORDS element; it must run
        /// once, before the period loop that appends into that element.
        /// </summary>
        private void AppendVoucherHeaderToXML(string FileName)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode currNode;

            currNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, currNode, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称,存货规格,存货单位");
            XmlElement recordsXMLElem = xmldoc.CreateElement("VOUCHERRECORDS");

            currNode.AppendChild(recordsXMLElem);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Appends one VOUCHER row per entry in each voucher's entryList and copies the
        /// voucher-level fields onto every entry row. It is called once per period, reloading and
        /// saving the file each time, so rows accumulate in period order.
        /// </summary>
        private void AppendVoucherToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode currNode;

            currNode = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");

            for (int ii = 0; ii < oAccounts.Count; ii++)
            {
                JObject oJO = (JObject)oAccounts[ii];
                JArray jArray = (JArray)oJO["entryList"];
                for (int jj = 0; jj < jArray.Count; jj++)
                {
                    string KMFZH, ItemCode, ItemName, sGG, sUnit;
                    KMFZH = ""; ItemCode = ""; ItemName = "";
                    JObject oJO4T = (JObject)jArray[jj];
                    // voucherDate is in milliseconds and is divided by 1000 before conversion.
                    string sTime = Program.ConvertIntDateTime(Convert.ToDouble(oJO["voucherDate"]) / 1000);
                    int iPeriod = Convert.ToInt32(oJO["acctPeriod"].ToString());
                    // An empty currency code means CNY. The rate is read only for other currencies
                    // and becomes "1" when empty, so CNY rows carry rate 1.
                    string CURR = oJO4T["currCode"].ToString() == "" ? "CNY" : oJO4T["currCode"].ToString();
                    string RATE = "1";
                    if (CURR != "CNY") RATE = oJO4T["rate"].ToString();
                    if (RATE == "") RATE = "1";
                    //科目辅助核算
                    sGG = ""; sUnit = "";
                    // Unlike the balance writers, this method takes the item code and name
                    // directly from the entry's assit fields instead of dctASSISTITEMS. Spec and
                    // unit are filled only for 存货.
                    if (dctKMFZHS.TryGetValue(oJO4T["subjectCode"].ToString(), out KMFZH))//找到科目类别
                    {
                        KMFZH = dctKMFZHS[oJO4T["subjectCode"].ToString()];
                        if (KMFZH == "供应商")
                        {
                            ItemCode = oJO4T["assitSuppCode"].ToString();
                            ItemName = oJO4T["assitSuppName"].ToString();
                        }
                        if (KMFZH == "客户")
                        {
                            ItemCode = oJO4T["assitCustCode"].ToString();
                            ItemName = oJO4T["assitCustName"].ToString();
                        }
                        if (KMFZH == "职员")
                        {
                            ItemCode = oJO4T["assitEmplCode"].ToString();
                            ItemName = oJO4T["assitEmplName"].ToString();

                        }
                        if (KMFZH == "部门")
                        {
                            ItemCode = oJO4T["assitDeptCode"].ToString();
                            ItemName = oJO4T["assitDeptName"].ToString();
                        }
                        if (KMFZH == "项目")
                        {
                            ItemCode = oJO4T["assitProjCode"].ToString();
                            ItemName = oJO4T["assitProjName"].ToString();
                        }
                        if (KMFZH == "存货")
                        {
                            ItemCode = oJO4T["assitInveCode"].ToString();
                            ItemName = oJO4T["assitInveName"].ToString();
                            sGG = oJO4T["assitInveSpec"].ToString();
                            sUnit = oJO4T["unit"].ToString();
                        }
                        // A non-empty assitCustomCode overrides whatever the category branch set.
                        if (oJO4T["assitCustomCode"].ToString() != "")
                        {
                            ItemCode = oJO4T["assitCustomCode"].ToString();
                            ItemName = oJO4T["assitCustomName"].ToString();
                        }
                    }

                    // Debit and credit are added into one amount, e.g. debitAmt 150 with an empty
                    // creditAmt gives 150. The separate debit and credit columns are still written
                    // from the raw fields, and quantity is summed the same way.
                    decimal originAmt = Convert.ToDecimal(oJO4T["originDebitAmt"].ToString() == "" ? "0" : oJO4T["originDebitAmt"])
                        + Convert.ToDecimal(oJO4T["originCreditAmt"].ToString() == "" ? "0" : oJO4T["originCreditAmt"]);
                    decimal debitAmt = Convert.ToDecimal(oJO4T["debitAmt"].ToString() == "" ? "0" : oJO4T["debitAmt"])
                        + Convert.ToDecimal(oJO4T["creditAmt"].ToString() == "" ? "0" : oJO4T["creditAmt"]);

                    decimal dyDebitNum = Convert.ToDecimal(oJO4T["debitNum"].ToString() == "" ? "0" : oJO4T["debitNum"])
                         + Convert.ToDecimal(oJO4T["creditNum"].ToString() == "" ? "0" : oJO4T["creditNum"]);
                    string sSUMMARY = Program.TrimTabKey(oJO4T["summary"].ToString());
                    // For CNY, the original amount is replaced by the base amount.
                    if (CURR == "CNY") originAmt = debitAmt;
                    // A summary that is blank after trimming is written as 空摘要 so that the column
                    // is not left empty.
                    if (sSUMMARY.Trim().Length < 1) sSUMMARY = "空摘要";
                    // Columns follow the VOUCHERFIELD order. approverName fills both 审核人 and 过账人,
                    // and the posted flag is always False.
                    Program.AppendXMLNode(xmldoc, currNode, "VOUCHER", iPeriod.ToString() + "\t" +
                        sTime + "\t" +
                        oJO["voucherTypeName"].ToString() + "\t" +
                        oJO["voucherNo"].ToString() + "\t" +
                        sSUMMARY + "\t" +
                        "" + oJO4T["subjectCode"].ToString() + "\t" +
                        CURR + "\t" +
                        RATE + "\t" +
                        originAmt.ToString() + "\t" +
                        (oJO4T["debitAmt"].ToString()==""?"0":oJO4T["debitAmt"]) + "\t" +
                        (oJO4T["creditAmt"].ToString()==""?"0":oJO4T["creditAmt"]) + "\t" +
                        (dyDebitNum) + "\t" +
                        (oJO4T["price"].ToString()==""? "0.0":oJO4T["price"]) + "\t" +
                        oJO["makerName"].ToString() + "\t" +
                        oJO["approverName"].ToString() + "\t" +
                        oJO["approverName"].ToString() + "\t" +
                        oJO["noteNum"].ToString() + "\t" +
                        "False\t" +//是否已过账：false
                        "\t" +//结算方式 :empty
                        "\t" +//结算号 :empty
                        oJO4T["entryNum"].ToString() + "\t" +//分录号
                        KMFZH + "\t" +
                        ItemCode + "\t" +
                        ItemName + "\t" +
                        sGG + "\t" +
                        sUnit + "\t"
                        );
                }


            }

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        private void AppendCurrencyToXML(string FileName, JObject jo)
        {
            // Rebuilds the currency maps, then writes one CUR record per allCurrency entry with a
            // non-empty id: code, name, "1" for the isDefault currency and "0" otherwise, and then
            // "*".
            dctCURS = new Dictionary<string, string>();
            dctCURIDS = new Dictionary<string, string>();
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode currNode;

            currNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, currNode, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");

            XmlElement recordsXMLElem = xmldoc.CreateElement("CURRECORDS");
            JArray jA = (JArray)jo["allCurrency"];
            for (int i = 0; i < jA.Count; i++)
            {
                JObject joo = (JObject)jA[i];
                if (joo["id"].ToString() == "")
                {
                    continue;
                }
                dctCURS[joo["id"].ToString()] = joo["currCode"].ToString();
                dctCURIDS[joo["currCode"].ToString()] = joo["id"].ToString();
                Program.AppendXMLNode(xmldoc, recordsXMLElem, "CUR", joo["currCode"].ToString() + "\t" + joo["currName"].ToString() + "\t" +
                    ((joo["isDefault"].ToString() == "1") ? "1" : "0") + "\t" + "*\t"
                    );
            }

            currNode.AppendChild(recordsXMLElem);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// Writes one ACCT record per subject and rebuilds dctKMFZHS from the subjects' assist
        /// flags.
        /// </summary>
        private void AppendAccountToXML(string FileName, JArray oAccounts)
        {
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode currNode;

            currNode = xmldoc.SelectSingleNode("EXPDATA");
            Dictionary<int, int> dctMaxLevels = new Dictionary<int, int>();
            dctKMFZHS = new Dictionary<string, string>(); //科目辅助核算
            Program.AppendXMLNode(xmldoc, currNode, "ACCTFIELD", "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别,是否数量金额辅助核算,是否往来核算,核算项目类别");

            XmlElement recordsXMLElem = xmldoc.CreateElement("ACCTRECORDS");

            string KMFZH = "";
            //判断科目是否新会计准则(科目代码格式不一样,带下划线的是新会计准则)
            bool bNewACCT = Program.CheckIsNewACCT(oAccounts, "subjectCode");
            dctMaxLevels[0] = 0;
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject oJO = (JObject)oAccounts[i];
                KMFZH = "";
                //isSupp = 1 供应商
                //isCust = 1 客户
                //isEmpl = 1 职员
                //isDept = 1 部门
                //isProj = 1 项目
                //isInve = 1 存货
                //customId = 自定义辅助核算类别
				if (oJO["isSupp"].ToString() == "1") KMFZH = "供应商";
                // The flags are tested in sequence and the last true one wins, so a subject with
                // isSupp and isCust both "1" gets 客户.
                if (oJO["isCust"].ToString() == "1") KMFZH = "客户";
                if (oJO["isEmpl"].ToString() == "1") KMFZH = "职员";
                if (oJO["isDept"].ToString() == "1") KMFZH = "部门";
                if (oJO["isProj"].ToString() == "1") KMFZH = "项目";
                if (oJO["isInve"].ToString() == "1") KMFZH = "存货";
                // A customId found in dctASSISTTYPES overrides the flags. An unknown id throws
                // KeyNotFoundException, which is swallowed, so the flag-based category stays.
                try
                {
                    if (oJO["customId"].ToString() != "") KMFZH = dctASSISTTYPES[oJO["customId"].ToString()].ToString();
                }
                catch 
                { }
                
                // Only subjects that have a category are stored, so lookups for any other subject
                // miss and its voucher and balance rows carry no assist data.
                if (KMFZH != "") dctKMFZHS[oJO["subjectCode"].ToString()] = KMFZH;
                // Direction is C when subjectOrient is "1" and D for anything else. The quantity
                // flag is True only for isNum "1", the 是否往来核算 column is always False, and the
                // subject class comes from GetKMLBByKMDM using bNewACCT.
                Program.AppendXMLNode(xmldoc, recordsXMLElem, "ACCT", oJO["subjectCode"].ToString() + "\t" + oJO["subjectLevel"].ToString() + "\t" + Program.TrimTabKey(oJO["subjectName"].ToString()) + "\t" +
                                        Program.GetKMLBByKMDM(oJO["subjectCode"].ToString(), oJO["subjectName"].ToString(), bNewACCT) + "\t" +
                                (oJO["subjectOrient"].ToString() == "1" ? "C" : "D") + "\t" + oJO["measUnit"].ToString() + "\t" + oJO["currCodeList"].ToString() + "\t" +
                                (oJO["isNum"].ToString() == "1" ? "True" : "False") + "\t" + "False\t" + KMFZH + "\t"
                                );
            }

            currNode.AppendChild(recordsXMLElem);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        //科目表基本信息
        private Dictionary<string, string> GetAcctPeriodInfo(JObject jo, string AcctName)
        {
            // Turns the book settings into the option map that CreateExportXMLFile and the voucher
            // period loop read.
            Dictionary<string, string> dctSysOption = new Dictionary<string, string>();

            dctSysOption["bookName"] = AcctName;
            string acctYear = jo["defaultParameter"]["GL0003"].ToString();
            // GL0003 has its dashes removed: "2019-03" becomes "201903", giving startYear "2019"
            // and startPeriod "03". A value shorter than four characters makes Substring throw.
            acctYear = acctYear.Replace("-", "");
            dctSysOption["startYear"] = acctYear.Substring(0, 4);
            dctSysOption["startPeriod"] = acctYear.Substring(4);
            string sysType = jo["defaultParameter"]["GL0006"].ToString();
            // Any GL0006 text containing 小企业 selects XQY.Normal; anything else selects QY.Normal.
            sysType = (sysType.IndexOf("小企业") > -1 ? "XQY.Normal" : "QY.Normal");
            dctSysOption["dbType"] = sysType;
            string acctLevel = jo["defaultParameter"]["GL0004"].ToString();
            dctSysOption["acctLevel"] = acctLevel;
            string acctAcl = jo["defaultParameter"]["GL0005"].ToString();
            // Dashes become commas, e.g. "4-2-2" becomes "4,2,2", which is later written as
            // ACCTACL.
            acctAcl = acctAcl.Replace("-", ",");
            dctSysOption["acctAcl"] = acctAcl;
            JArray jA = (JArray)jo["endAccountPeriodList"];
            // The first entry gives the maximum period for the voucher loop, and the scan stops at
            // the first entry with isCurrent "1". With no current entry, curYear and curPeriod are
            // absent and CreateExportXMLFile throws; with an empty list, maxYear is absent as
            // well.
            for (int i = 0; i < jA.Count; i++)
            {
                JObject job = (JObject)jA[i];
                if (i == 0)
                {
                    dctSysOption["maxYear"] = job["acctYear"].ToString();
                    dctSysOption["maxPeriod"] = job["acctPeriod"].ToString();
                }
                if (job["isCurrent"].ToString() == "1")
                {
                    dctSysOption["curYear"] = job["acctYear"].ToString();
                    dctSysOption["curPeriod"] = job["acctPeriod"].ToString();
                    break;
                }
            }

            return dctSysOption;
        }
        //创建XML文件
        private void CreateExportXMLFile(string FileName, Dictionary<string, string> oBaseInfo)
        {
            // Starts a new document in place of any earlier one held in xmldoc, with a UTF-8
            // declaration and an EXPDATA root. It fills the header fields and saves, and every
            // later Append step loads this file.
            xmldoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);

            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");
            xmldoc.AppendChild(xmlelem);

            XmlNode currNode;

            currNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, currNode, "AISNAME", oBaseInfo["bookName"]);
            Program.AppendXMLNode(xmldoc, currNode, "COMANYNAME", oBaseInfo["bookName"]);
            int iYear = Convert.ToInt32(oBaseInfo["startYear"]);
            int iPeriod = Convert.ToInt32(oBaseInfo["startPeriod"]);
            // STARTDATE is yyyymm followed by "01", e.g. 2019 and 3 give "20190301".
            Program.AppendXMLNode(xmldoc, currNode, "STARTDATE", (iYear * 100 + iPeriod).ToString() + "01");
            Program.AppendXMLNode(xmldoc, currNode, "STARTPERIOD", iPeriod.ToString());

            Program.AppendXMLNode(xmldoc, currNode, "CURRYEAR", oBaseInfo["curYear"]);
            Program.AppendXMLNode(xmldoc, currNode, "CURRPERIOD", oBaseInfo["curPeriod"]);
            Program.AppendXMLNode(xmldoc, currNode, "VERSIONS", Program.Versions);
            Program.AppendXMLNode(xmldoc, currNode, "SOFTNAME", "橘子财税");
            Program.AppendXMLNode(xmldoc, currNode, "SOFTVER", "1.0");
            Program.AppendXMLNode(xmldoc, currNode, "ISNEW", "1");
            Program.AppendXMLNode(xmldoc, currNode, "PERIODBYMONTH", "1");
            Program.AppendXMLNode(xmldoc, currNode, "CLOSED", "1");
            // These subject codes are constants and are not read from the book.
            Program.AppendXMLNode(xmldoc, currNode, "CASHACCT", "1001");
            Program.AppendXMLNode(xmldoc, currNode, "BANKACCT", "1002");
            Program.AppendXMLNode(xmldoc, currNode, "ASSETACCT", "1601");
            Program.AppendXMLNode(xmldoc, currNode, "DEPRACCT", "1602");
            Program.AppendXMLNode(xmldoc, currNode, "EARNACCT", "3103");
            Program.AppendXMLNode(xmldoc, currNode, "EARNDIVACCT", "3104");
            Program.AppendXMLNode(xmldoc, currNode, "DBTYPE", oBaseInfo["dbType"]);
            Program.AppendXMLNode(xmldoc, currNode, "PERIODCOUNT", "12");
            // Uses the Gregorian leap-year rule: 2000 and 2024 are leap years and 1900 is not. The
            // result decides whether February ends on the 28th or the 29th.
            bool isRun = (iYear % 400 == 0) || ((iYear % 4 == 0) && (iYear % 100 != 0));
            // Writes PERIOD1 to PERIOD12 for the start year only, as "n,first day,last day", e.g.
            // PERIOD4 is "4,20190401,20190430". Months 1, 3, 5, 7, 8, 10 and 12 end on the 31st
            // and the rest except February on the 30th.
            for (int i = 1; i <= 12; i++)
            {
                
                if (i == 1 || i == 3 || i == 5 || i == 7 || i == 8 || i == 10 || i == 12)
                {
                    Program.AppendXMLNode(xmldoc, currNode, "PERIOD" + i.ToString(), i.ToString() + "," + iYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "31");
                }
                else if (i == 2)
                {
                    if (isRun)
                        Program.AppendXMLNode(xmldoc, currNode, "PERIOD2", "2," + iYear.ToString() + "0201," + iYear.ToString() + "0229");
                    else
                        Program.AppendXMLNode(xmldoc, currNode, "PERIOD2", "2," + iYear.ToString() + "0201," + iYear.ToString() + "0228");
                }
                else
                {
                    Program.AppendXMLNode(xmldoc, currNode, "PERIOD" + i.ToString(), i.ToString() + "," + iYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "01," + iYear.ToString() + (i > 9 ? i.ToString() : "0" + i.ToString()) + "30");

                }
            }
            Program.AppendXMLNode(xmldoc, currNode, "ACCTLEVEL", oBaseInfo["acctLevel"]);
            Program.AppendXMLNode(xmldoc, currNode, "ACCTACL", oBaseInfo["acctAcl"]);
            // Save throws if the FilePath folder does not exist.
            xmldoc.Save(FilePath + FileName + ".xml");
        }
        #endregion
    }
}
