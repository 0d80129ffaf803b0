/*
 * Pulls one bookkeeping account set from a remote HTTP service and writes it into one XML file per
 * account set. Login fetches the user's account sets into a ListView. ExportOneAcct then calls the
 * service in a fixed order: account info, subjects, currencies, auxiliary items, vouchers per
 * period, opening balances, fixed-asset types and fixed-asset cards. It hands each parsed JSON
 * array to an Append...ToXML method. Each Append method reloads the same file from FilePath, adds
 * its section under the EXPDATA root and saves again, so sections appear in call order. FilePath,
 * KJType and the subject and auxiliary-item dictionaries carry state from earlier steps into later
 * ones.
 */
using Newtonsoft.Json.Linq;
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
    /// One instance carries state from Login into ExportOneAcct, so exports must run on the same
    /// instance that logged in.
    /// </summary>
    public class CWYExporter : IAcctExporter
    {
        /// <summary>
        /// Sent as the username query parameter on every export request, and used as the name of
        /// the per-user output folder.
        /// </summary>
        string curUsername;
        string curPassword;
        /// <summary>
        /// Output folder ending in a backslash, set only by Login; every export method appends the
        /// account-set name plus ".xml" to it.
        /// </summary>
        string FilePath;
        /// <summary>
        /// Replaced with a new document in CreateExportXMLFile; each later Append method calls Load
        /// on it, discarding what is in memory and reading back the last saved file.
        /// </summary>
        XmlDocument xmldoc = null;
        XmlElement xmlelem = null;

        /// <summary>
        /// Sent as the etype query parameter on the login request and on every export request.
        /// </summary>
        int iType = 25; //导出请求的访问类型
        /// <summary>
        /// Set from the backInfo value in CreateExportXMLFile; when that value is not "1", "2" or
        /// "3", it keeps whatever it held before. AppendAccountToXML uses it to choose the
        /// subject-category helper.
        /// </summary>
        int KJType = 1; //账套类型
        Dictionary<string, string> dctACCTNAME = null; //科目名称-科目编码对应字典
        /// <summary>
        /// Rebuilt by AppendAccountToXML from subjects that have an auxiliary type; voucher and
        /// balance export look subject codes up here to decide whether to resolve an auxiliary
        /// item.
        /// </summary>
        Dictionary<string, string> dctKMFZHS = null;   //科目代码-辅助核算映射字典
        /// <summary>
        /// Keyed by ItemId, with each value holding "class\tcode\tname\tsize\tunit" as built by
        /// GetAssistItems; GetAssisItemFromID reads fields 1 to 4 back out.
        /// </summary>
        Dictionary<string, string> dctASSISTITEMS = null;   //辅助核算字典
        Dictionary<int, string> dctCURS = null; //币种ID-币种名称字典

        /// <summary>
        /// This exporter's login uses no verification picture, so every call throws
        /// NotSupportedException.
        /// </summary>
        public bool DisplayVerifyPic(ref PictureBox pbVerify)
        {
            throw new NotSupportedException();
        }

        #region 账套列表导入
        /// <summary>
        /// Returns "" on success, "LoginFail" when the service answers "555", and "LoginZWY" when
        /// the request throws. In both failure cases the ListView is left as it was.
        /// </summary>
        public string Login(string username, string password, ref ListView lvAcct, string enterpriseno, string verifycode)
        {
            // Kept in fields so that ExportOneAcct can send the username with each request and
            // build the output folder.
            curUsername = username;
            curPassword = password;

            // Escaping keeps characters such as '&', '=' or spaces in the credentials from
            // breaking the query string.
            string url = Program.IP + "/login?loginname=" + Uri.EscapeDataString(username) + "&loginpwd=" + Uri.EscapeDataString(password) + "&etype=" + iType.ToString();
            string strHtml = "";
            try
            {
                // Any exception from the request is shown to the user and reported as "LoginZWY"
                // without touching the list.
                strHtml = CommonUtils.CommonLogin(url);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return "LoginZWY";
            }

            // "555" is the service's wrong-credentials answer. Any other reply goes to
            // JArray.Parse, so a non-JSON reply throws out of this method.
            if (strHtml == "555")
            {
                MessageBox.Show("唯易账号密码不正确");
                return "LoginFail";
            }

            JArray jA = JArray.Parse(strHtml);

            // The list is cleared first; BeginUpdate/EndUpdate stop the control from redrawing for
            // every row that is added.
            lvAcct.Items.Clear();
            lvAcct.BeginUpdate();
            for (int i = 0; i < jA.Count; i++)
            {
                JObject jObj = (JObject)jA[i];
                ListViewItem lvi = new ListViewItem();
                // Row layout: the text is the book id, followed by the 1-based position in the
                // reply, the name, the user id, and the "start\tcurrent" period pair that
                // ExportOneAcct later splits on the tab.
                lvi.Text = jObj["FDBBookId"].ToString();          //账套ID
                String AcctName = jObj["FDBName"].ToString().Replace('\n', ' ');    //账套名称
                String AcctStartData = jObj["FDBStartData"].ToString();            //账套起始日期
                String AcctCurrentData = jObj["FDBCurrentData"].ToString();        //账套结束日期
                String FDBStartState = jObj["FDBStartState"].ToString();    //账套状态
                String FDBUserId = jObj["FDBUserId"].ToString();    //用户

                // The position counts every entry in the reply, including skipped ones: if the
                // second entry has not been started, the rows show 1 and 3.
                lvi.SubItems.Add((i + 1).ToString());
                lvi.SubItems.Add(AcctName);
                lvi.SubItems.Add(FDBUserId);

                // Account sets in the not-started state get no row, so they cannot be picked for
                // export.
                if (FDBStartState == "未启用")
                {
                }
                else
                {
                    // An empty start period defaults to 199701 and an empty current period to the
                    // start, so start "" and current "" give "199701\t199701", while start
                    // "202003" and current "" give "202003\t202003".
                    if (AcctStartData == "")
                        AcctStartData = "199701";
                    if (AcctCurrentData == "")
                        AcctCurrentData = AcctStartData;
                    lvi.SubItems.Add(AcctStartData + "\t" + AcctCurrentData);
                    lvAcct.Items.Add(lvi);
                }
            }
            lvAcct.EndUpdate();

            // Per-user folder under MainConfig.FILE_PATH; for example, user "abc" gives
            // FILE_PATH\abc\.
            FilePath = MainConfig.FILE_PATH + "\\" + curUsername + "\\";

            return "";
        }
        #endregion

        #region 导出一个账套
        /// <summary>
        /// 保存一个账套信息到xml
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="bookId">账套ID</param>
        /// <param name="AcctName">账套名称</param>
        /// <param name="extInfo">账套期间信息</param>
        public string ExportOneAcct(string userId, string bookId, string AcctName, string extInfo = "")
        {
            // Each step returns a short label naming the step and whether fetching (url) or
            // parsing/writing (data) failed; "True" is returned only after every step succeeds.
            // Sections written before a failure are already saved in the file.
            string strHtml = "";

            // extInfo is the "start\tcurrent" text from the ListView row, and only its first part
            // is sent as iperiod. With the default empty extInfo, Split yields one empty element,
            // so iperiod is sent empty.
            string[] strArrays = extInfo.Split('\t');
            string tempMStartMon = "";
            string tempMStartYear = "";
            string tempMEndMon = "";
            string tempMEndYear = "";
            string url = Program.IP + "/getacct?bookid=" + bookId.ToString() + "&iperiod=" + strArrays[0] + "&etype=" + iType.ToString() + "&username=" + curUsername;
            // One WebClient is reused for every request in this export.
            WebClient MyWebClient = new WebClient();
            MyWebClient.BaseAddress = url;
            MyWebClient.Encoding = Encoding.UTF8;
            MyWebClient.Headers.Add("Connect_Type", "application/x-www-form-urlencoded");
            Stream s = null;
            StreamReader r = null;
            try
            {
                s = MyWebClient.OpenRead(url);
                r = new StreamReader(s);
                strHtml = Regex.Unescape(r.ReadToEnd());
            }
            catch (Exception)
            {
                return "账套信息url";
            }

            int iStartDate = 0, iStartMonth = 0, iEndYear = 0, iEndMonth = 0, iStartACCTStr = 0, iEndACCTStr = 0;

            JArray jA;

            try
            {
                jA = JArray.Parse(strHtml);
                // Periods are read as yyyymm text: "202003" gives year "2020" and month "03". A
                // value shorter than six characters throws, and the method returns the
                // account-data label.
                tempMStartMon = (jA[0]["AcctStartData"]).ToString().Substring(4, 2);
                tempMStartYear = (jA[0]["AcctStartData"]).ToString().Substring(0, 4);
                tempMEndMon = (jA[0]["AcctCurrentData"]).ToString().Substring(4, 2);
                tempMEndYear = (jA[0]["AcctCurrentData"]).ToString().Substring(0, 4);
                JObject jobj = new JObject();
                jobj["beginMonth"] = tempMStartMon;
                jobj["beginYear"] = tempMStartYear;
                jobj["endMonth"] = tempMEndMon;
                jobj["endYear"] = tempMEndYear;
                jobj["companyname"] = AcctName;
                jobj["backInfo"] = (jA[0]["AcctBackInfo"]).ToString();
                // Creates the file and its root here, so every later Append method has a file to
                // Load. A failure before this point leaves no file.
                CreateExportXMLFile(AcctName, jobj);
                iStartDate = Convert.ToInt32(tempMStartYear);
                iStartMonth = Convert.ToInt32(tempMStartMon);
                iEndYear = Convert.ToInt32(tempMEndYear);
                iEndMonth = Convert.ToInt32(tempMEndMon);
                // Builds yyyymm integers, e.g. 2020*100+3 = 202003. They bound the voucher loop,
                // stamp the opening balances and pick the fixed-asset period.
                iStartACCTStr = iStartDate * 100 + iStartMonth;
                iEndACCTStr = iEndYear * 100 + iEndMonth;
            }
            catch (Exception)
            {
                return "账套信息data";
            }

            //基础科目信息抽取
            url = Program.IP + "/getsubject?bookid=" + bookId.ToString() + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                s = MyWebClient.OpenRead(url);
                r = new StreamReader(s);
                strHtml = Regex.Unescape(r.ReadToEnd());
            }
            catch (Exception)
            {
                return "获取科目信息url";
            }
            // Backslashes left after unescaping become spaces, and every occurrence of the text
            // "None" is removed before parsing.
            strHtml = strHtml.Replace("\\", " ");
            strHtml = strHtml.Replace("None", "");
            int iMaxLevel = 0; string AcctLvStr = "";
            try
            {
                jA = JArray.Parse(strHtml);
                // Must run before vouchers and balances, because it rebuilds dctKMFZHS. It also
                // returns the deepest level and the per-level code lengths, which
                // AppendSubjectInfoToXML writes next.
                AppendAccountToXML(AcctName, jA, ref iMaxLevel, ref AcctLvStr);
                AppendSubjectInfoToXML(AcctName, iMaxLevel, AcctLvStr);

            }
            catch (Exception)
            {
                return "获取科目信息data";
            }

            //账套币别信息抽取
            url = Program.IP + "/getcurrency?bookid=" + bookId.ToString() + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                s = MyWebClient.OpenRead(url);
                r = new StreamReader(s);
                strHtml = Regex.Unescape(r.ReadToEnd());
            }
            catch (Exception)
            {
                return "币别url";
            }
            try
            {
                // An empty reply means no currency section is written at all.
                if (strHtml != "")
                {
                    JArray jaCur = JArray.Parse(strHtml);
                    AppendCurrencyToXML(AcctName, jaCur);
                }
            }
            catch (Exception)
            {
                return "币别data";
            }

            //辅助核算抽取
            url = Program.IP + "/getassistitem?bookid=" + bookId.ToString() + "&etype=" + iType.ToString() + "&username=" + curUsername;
            // Reset for every export so that items from an earlier account set are not reused; it
            // stays empty when the reply is empty.
            dctASSISTITEMS = new Dictionary<string, string>();
            try
            {
                s = MyWebClient.OpenRead(url);
                r = new StreamReader(s);
                strHtml = Regex.Unescape(r.ReadToEnd());
            }
            catch (Exception)
            {
                return "核算信息url";
            }
            strHtml = strHtml.Replace("\\", " ");
            // Replacing "None," with "null," turns bare None values into JSON nulls, but only
            // where a comma follows them.
            strHtml = strHtml.Replace("None,", "null,");
            try
            {
                if (strHtml.Length > 0)
                {
                    jA = JArray.Parse(strHtml);
                    dctASSISTITEMS = GetAssistItems(jA);
                }
            }
            catch (Exception)
            {
                return "核算信息data";
            }
            // Must run before the voucher loop, because AppendVoucherToXML looks up the
            // VOUCHERRECORDS node that this creates.
            AppendVoucherHeaderToXML(AcctName);

            // Walks the yyyymm values one request per period. When the month part reaches 13, i is
            // rewritten to January of the next year. For example, 201911 and 201912 are fetched,
            // 201913 becomes 202001, and the loop then continues with 202002.
            for (int i = iStartACCTStr; i <= iEndACCTStr; i++)
            {
                int iYear = Convert.ToInt32(i.ToString().Substring(0, 4));
                int iMonth = Convert.ToInt32(i.ToString().Substring(4, 2));

                if (iMonth >= 13)
                {
                    i = ((iYear + 1) * 100 + 1);
                    iYear++;
                    iMonth = 1;
                }
                string period = i.ToString();
                url = Program.IP + "/getvoucher?bookid=" + bookId.ToString() + "&period=" + period + "&etype=" + iType.ToString() + "&username=" + curUsername;
                try
                {
                    s = MyWebClient.OpenRead(url);
                    r = new StreamReader(s);
                    strHtml = Regex.Unescape(r.ReadToEnd());
                }
                catch (Exception)
                {
                    return "凭证信息url";
                }
                strHtml = strHtml.Replace("\\", " ");
                strHtml = strHtml.Replace("None,", "null,");
                try
                {
                    if (strHtml != "")
                    {
                        // The reply passes through Program.jsonString before it is parsed; a
                        // period with an empty reply adds no rows.
                        strHtml = Program.jsonString(strHtml);
                        jA = JArray.Parse(strHtml);
                        AppendVoucherToXML(AcctName, jA);
                    }
                }
                catch (Exception)
                {
                    return "凭证信息data";
                }
            }

            //期初余额抽取
            url = Program.IP + "/getbalanceinit?bookid=" + bookId.ToString() + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                s = MyWebClient.OpenRead(url);
                r = new StreamReader(s);
                strHtml = Regex.Unescape(r.ReadToEnd());
            }
            catch (Exception)
            {
                return "余额信息url";
            }
            // Only "None," is replaced here, and backslashes are kept, unlike the other sections.
            strHtml = strHtml.Replace("None,", "null,");
            try
            {
                if (strHtml != "")
                {
                    jA = JArray.Parse(strHtml);
                    // The start period is passed in so that every balance row is stamped with the
                    // start year and month.
                    AppendInitBalanceToXML(AcctName, jA, iStartACCTStr);
                }
            }
            catch (Exception)
            {
                return "余额信息data";
            }

            //固定资产类别
            url = Program.IP + "/getfixedassetstype?bookid=" + bookId.ToString() + "&etype=" + iType.ToString() + "&username=" + curUsername;
            try
            {
                s = MyWebClient.OpenRead(url);
                r = new StreamReader(s);
                strHtml = Regex.Unescape(r.ReadToEnd());
            }
            catch (Exception)
            {
                return "固定资产类别url";
            }
            strHtml = strHtml.Replace("\\", " ");
            strHtml = strHtml.Replace("None,", "null,");
            try
            {
                jA = JArray.Parse(strHtml);
                AppendFixedAssetTypesToXML(AcctName, jA);
            }
            catch (Exception)
            {
                return "固定资产类别data";
            }

            //固定资产卡片
            url = Program.IP + "/getfixedassets?bookid=" + bookId.ToString() + "&etype=" + iType.ToString() + "&period=" + iEndACCTStr.ToString() + "&username=" + curUsername;
            try
            {
                s = MyWebClient.OpenRead(url);
                r = new StreamReader(s);
                strHtml = Regex.Unescape(r.ReadToEnd());
            }
            catch (Exception)
            {
                return "固定资产卡片信息url";
            }
            strHtml = strHtml.Replace("\\", " ");
            strHtml = strHtml.Replace("None,", "null,");
            try
            {
                if (strHtml != "")
                {
                    jA = JArray.Parse(strHtml);
                    AppendFixedAssetsToXML(AcctName, jA);
                }
            }
            catch (Exception)
            {
                return "固定资产卡片信息data";
            }

            // The literal string "True" is what signals a complete export to the caller.
            return "True";
        }

        /// <summary>
        /// 导出会计科目信息
        /// </summary>
        /// <param name="FileName">导出文件名(不含路径)</param>
        /// <param name="oAccounts">待导出科目信息</param>
        void AppendAccountToXML(string FileName, JArray oAccounts, ref int iMaxLevel, ref string AcctLvStr)
        {
            // Reloads the file saved by CreateExportXMLFile. The ACCTFIELD header goes in before
            // the ACCTRECORDS element, which is attached after all rows are built.
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode oParentNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, oParentNode, "ACCTFIELD", Program.ACCTFIELD);
            XmlElement oAcctNode = xmldoc.CreateElement("ACCTRECORDS");
            // Maps each level to the total code length at that level. Level 0 is seeded with 0 so
            // that level 1 has a base to subtract from.
            Dictionary<int, int> dctLength = new Dictionary<int, int>();
            // Program.CheckIsNewACCT decides this from the subject codes; it matters only when
            // GetKMLBByKMDM is used, that is, when KJType is not 3.
            bool isNewAcct = Program.CheckIsNewACCT(oAccounts, "SubjectCode");
            iMaxLevel = 0;
            AcctLvStr = "";
            dctLength[0] = 0;
            // All three dictionaries are rebuilt on every call, so lookups reflect only this
            // account set's subjects.
            dctKMFZHS = new Dictionary<string, string>();   //初始化科目代码-辅助核算映射字典
            dctACCTNAME = new Dictionary<string, string>();
            dctCURS = new Dictionary<int, string>();//初始化币种字典 
            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject jObj = (JObject)oAccounts[i];
                string sKMNO = jObj["SubjectCode"].ToString();                   //科目编码
                string sKMNAME = (jObj["SubjectName"]).ToString();               //科目名称
                string sJB = jObj["SubjectLevel"].ToString();                    //级别
                string sFZHS = jObj["SubjectItemClass"].ToString();            //辅助核算名称
                string sCURS = jObj["SubjectUnit"].ToString();                   //计量单位
                string sJM = "False";                                         //是否印名
                string sSL = "False";                                         //数量核算
                string sBZ = jObj["SubjectCurrency"].ToString();                //币种ID
                string sYE = jObj["SubjectDirection"].ToString();             //余额方向 1-借 其他-贷
                string sWB = jObj["SubjectQuantity"].ToString();               //数量

                // "[]" is how a subject with no auxiliary type arrives, and it is treated as an
                // empty type.
                if (sFZHS == "[]") //无辅助核算设为空
                {
                    sFZHS = "";
                }
                // Only the exact type "其他往来" sets the sJM flag to True.
                if (sFZHS == "其他往来")
                {
                    sJM = "True";
                }
                // Direction "1" becomes D; any other value, including an empty one, becomes C.
                if (sYE == "1")
                {
                    sYE = "D";
                }
                else
                {
                    sYE = "C";
                }
                // A level's code length is recorded only the first time a deeper level shows up,
                // so parents must come before children. For example, 1001 (level 1), 100101 (level
                // 2) and 10010101 (level 3) give iMaxLevel 3 and AcctLvStr "4,2,2". A non-numeric
                // level throws, and the export returns the subject-data label.
                if (Convert.ToInt32(sJB) > iMaxLevel)
                {
                    iMaxLevel = Convert.ToInt32(sJB);
                    dctLength[iMaxLevel] = sKMNO.Trim().Length;
                    if (iMaxLevel == 1)
                        AcctLvStr = dctLength[iMaxLevel].ToString();
                    else
                        AcctLvStr = AcctLvStr + "," + (dctLength[iMaxLevel] - dctLength[iMaxLevel - 1]).ToString();
                }

                // A later subject with the same name overwrites the earlier code. dctKMFZHS is
                // keyed by the code exactly as received, without trimming.
                if (sKMNAME != "" && sKMNO != "")
                    dctACCTNAME[sKMNAME] = sKMNO;    //存入科目名称代码对应字典
                if (sFZHS != "")
                    dctKMFZHS[sKMNO] = sFZHS;
                // Any non-empty quantity value marks the subject for quantity accounting.
                if (sWB != null && sWB != "")
                    sSL = "True";
                // A blank name is replaced by a placeholder that carries the code. TrimTabKey
                // keeps tabs out of the name, because the record's fields are tab-separated.
                if (sKMNAME == "")
                    sKMNAME = "科目：" + sKMNO.Trim() + "名称为空（请手动修改）";
                // Fields are joined with tabs in this order, and a tab also follows the last
                // field.
                Program.AppendXMLNode(xmldoc, oAcctNode, "ACCT",
                     sKMNO.Trim() + "\t" +                              //********科目代码**********
                     sJB + "\t" +                                      //****科目级层**********
                     Program.TrimTabKey(sKMNAME) + "\t" +                         //******科目名称*****
                     (KJType == 3 ? Program.GetMFByKMDM(sKMNO, sKMNAME) : Program.GetKMLBByKMDM(sKMNO, sKMNAME, isNewAcct)) + "\t" +       //******科目类别*****
                     sYE + "\t" +                                     //*********科目方向***************
                     sCURS + "\t" +                                   //********计量单位**********
                     sBZ + "\t" +                                     //********币种*************
                     sSL + "\t" +                                     //********数量核算*************
                     sJM + "\t" +                                     //********是否印名*************
                     sFZHS + "\t" //********辅助核算类型*************
                     );
            }
            oParentNode.AppendChild(oAcctNode);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        void AppendSubjectInfoToXML(string FileName, int iMaxLevel, string AcctStr)
        {
            // Writes ACCTLEVEL and ACCTACL from AppendAccountToXML's results, for example "3" and
            // "4,2,2".
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode oParentNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, oParentNode, "ACCTLEVEL", iMaxLevel.ToString());
            Program.AppendXMLNode(xmldoc, oParentNode, "ACCTACL", AcctStr);

            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 根据选择的账套，创建相应的xml文件
        /// </summary>
        /// <param name="FileName">导出的文件名(不加路径)</param>
        /// <param name="oBaseInfo">账套基本信息</param>
        void CreateExportXMLFile(string FileName, JObject oBaseInfo)
        {
            // A new document replaces the one from any earlier export, so this must be the first
            // write for an account set.
            xmldoc = new XmlDocument();
            XmlDeclaration xmldecl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmldoc.AppendChild(xmldecl);
            xmlelem = xmldoc.CreateElement("", "EXPDATA", "");//创建指定名称和命名空间的元素节点。
            xmldoc.AppendChild(xmlelem);//添加元素

            XmlNode oNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, oNode, "AISNAME", FileName);                                         //帐套名称
            Program.AppendXMLNode(xmldoc, oNode, "COMANYNAME", FileName);                                      //公司名称
            // STARTDATE is yyyymmdd with day 01, e.g. "2020" + "03" + "01" = "20200301".
            // STARTPERIOD uses the parsed month, so "03" is written as "3".
            Program.AppendXMLNode(xmldoc, oNode, "STARTDATE", oBaseInfo["beginYear"].ToString() + oBaseInfo["beginMonth"].ToString() + "01");                                      //帐套启用日期
            int startYear = Convert.ToInt32(oBaseInfo["beginYear"].ToString());
            int startMon = Convert.ToInt32(oBaseInfo["beginMonth"].ToString());
            Program.AppendXMLNode(xmldoc, oNode, "STARTPERIOD", startMon.ToString());              //帐套启用月份
            int endYear = Convert.ToInt32(oBaseInfo["endYear"].ToString());
            Program.AppendXMLNode(xmldoc, oNode, "CURRYEAR", endYear.ToString());                             //帐套当前年份
            int endMon = Convert.ToInt32(oBaseInfo["endMonth"].ToString());
            Program.AppendXMLNode(xmldoc, oNode, "CURRPERIOD", endMon.ToString());               //帐套当前月份
            Program.AppendXMLNode(xmldoc, oNode, "VERSIONS", Program.Versions);                               //版本
            Program.AppendXMLNode(xmldoc, oNode, "SOFTNAME", "唯易会计");                                        //软件名称   
            Program.AppendXMLNode(xmldoc, oNode, "SOFTVER", "1.0");   //版本   
            Program.AppendXMLNode(xmldoc, oNode, "ISNEW", "1");                                           //是否崭新账套
            Program.AppendXMLNode(xmldoc, oNode, "PERIODBYMONTH", "1");                                    //会计期间按月建账
            Program.AppendXMLNode(xmldoc, oNode, "CLOSED", "1");                                            //账套是否已经关闭
            // These subject codes are written as fixed values, whatever the subjects fetched later
            // contain.
            Program.AppendXMLNode(xmldoc, oNode, "CASHACCT", "1001");                                        //系统内定的现金科目代码
            Program.AppendXMLNode(xmldoc, oNode, "BANKACCT", "1002");                                        //系统内定的银行科目代码  
            Program.AppendXMLNode(xmldoc, oNode, "ASSETACCT", "1601");                                     //系统内定固定资产科目代码
            Program.AppendXMLNode(xmldoc, oNode, "DEPRACCT", "1602");                                     //系统内定累计折旧科目代码   
            Program.AppendXMLNode(xmldoc, oNode, "EARNACCT", "3103");                                         //系统内定本年利润科目代码   
            Program.AppendXMLNode(xmldoc, oNode, "EARNDIVACCT", "3104");                                      //系统内定利润分配科目代码
            string backInfo = oBaseInfo["backInfo"].ToString();
            // Maps "1", "2" and "3" to template names and sets KJType. Any other value is written
            // as DBTYPE unchanged and leaves KJType as it was.
            switch (backInfo)
            {
                case "1":   // 小企业会计准则
                    backInfo = "XQY.Normal";
                    KJType = 1;
                    break;
                case "2":   // 新会计准则
                    backInfo = "XKJ.Normal";
                    KJType = 2;
                    break;
                case "3":   // 民间
                    backInfo = "MF.Normal";
                    KJType = 3;
                    break;
                default:
                    break;
            }
            Program.AppendXMLNode(xmldoc, oNode, "DBTYPE", backInfo);         //帐套属性
            Program.AppendXMLNode(xmldoc, oNode, "PERIODCOUNT", "12"); //会计期总共12个月    
            // Gregorian leap-year rule: 2020 and 2000 are leap years, 1900 is not.
            bool isRealYear;
            //是否闰年
            if ((startYear % 400 == 0) || (startYear % 4 == 0 && startYear % 100 != 0))
            {
                isRealYear = true;
            }
            else
            {
                isRealYear = false;
            }
            // The period table is always built for the start year. For 2020, PERIOD1 is
            // "1,20200101,20200131", PERIOD4 is "4,20200401,20200430" and PERIOD2 is
            // "2,20200201,20200229".
            for (int j = 1; j <= 12; j++)
            {
                if (j == 1 || j == 3 || j == 5 || j == 7 || j == 8 || j == 10 || j == 12)
                {
                    Program.AppendXMLNode(xmldoc, oNode, "PERIOD" + j.ToString(), j.ToString() + "," + startYear.ToString() + (j > 9 ? j.ToString() : "0" + j.ToString()) + "01," + startYear.ToString() + (j > 9 ? j.ToString() : "0" + j.ToString()) + "31");
                }
                else if (j == 2)
                {
                    if (isRealYear) Program.AppendXMLNode(xmldoc, oNode, "PERIOD2", "2," + startYear.ToString() + "0201," + startYear.ToString() + "0229");
                    else Program.AppendXMLNode(xmldoc, oNode, "PERIOD2", "2," + startYear.ToString() + "0201," + startYear.ToString() + "0228");
                }
                else
                {
                    Program.AppendXMLNode(xmldoc, oNode, "PERIOD" + j.ToString(), j.ToString() + "," + startYear.ToString() + (j > 9 ? j.ToString() : "0" + j.ToString()) + "01," + startYear.ToString() + (j > 9 ? j.ToString() : "0" + j.ToString()) + "30");
                }
            }
            // Saved to disk so that the following Append methods can Load it.
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 辅助核算对象
        /// </summary>
        bool GetAssisItemFromID(string sID, ref Dictionary<string, string> dctItems, ref string sItemCode, ref string sItemName, ref string spec, ref string unit)
        {
            // On a hit, the tab-split value gives code, name, spec and unit at indices 1 to 4;
            // index 0, the class, is not returned. On a miss, the ref arguments are left untouched
            // and false is returned.
            if (dctItems.TryGetValue(sID, out string result))
            {
                result = dctItems[sID];
                string[] oArrayItem = Regex.Split(result, "\t", RegexOptions.IgnoreCase);
                sItemCode = oArrayItem[1];
                sItemName = oArrayItem[2];
                spec = oArrayItem[3];
                unit = oArrayItem[4];
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取核算项目字典
        /// </summary>
        Dictionary<string, string> GetAssistItems(JArray jA)
        {
            // Duplicate ItemIds keep the last entry. A missing ItemClass, ItemSize or ItemUnit
            // becomes empty through the ?. operator.
            Dictionary<string, string> dctItems = new Dictionary<string, string>();

            for (int i = 0; i < jA.Count; i++)
            {
                JObject jA2 = (JObject)jA[i];

                string sItemCode = jA2["ItemCode"].ToString();
                string sItemName = jA2["ItemName"].ToString();
                // With an empty ItemCode, the part before the first underscore becomes the code:
                // "A01_Steel" gives "A01". A name with no underscore becomes the code in full.
                if (sItemCode == "")
                {
                    sItemCode = jA2["ItemName"].ToString().Split('_')[0];
                }
                if (sItemName != "")
                {
                    // The name is cut after the first underscore even when a code was present, so
                    // "A01_Steel" gives "Steel"; "A_B_C" gives "B".
                    if (jA2["ItemName"].ToString().Split('_').Count() > 1)
                    {
                        sItemName = jA2["ItemName"].ToString().Split('_')[1];
                    }
                }
                dctItems[jA2["ItemId"].ToString()] = jA2["ItemClass"]?.ToString() + "\t" +
                           sItemCode + "\t" +
                           sItemName + "\t" +
                           jA2["ItemSize"]?.ToString() + "\t" +
                           jA2["ItemUnit"]?.ToString();
            }

            return dctItems;
        }

        /// <summary>
        /// 凭证导出表头到XML
        /// </summary>
        /// <param name="FileName"></param>
        void AppendVoucherHeaderToXML(string FileName)
        {
            // Creates the empty VOUCHERRECORDS element that each per-period AppendVoucherToXML
            // call then fills.
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode oFirstNode = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, oFirstNode, "VOUCHERFIELD", "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称");
            XmlElement oVocherNode = xmldoc.CreateElement("VOUCHERRECORDS");
            oFirstNode.AppendChild(oVocherNode);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 币别信息导出到XML
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ja"></param>
        void AppendCurrencyToXML(string FileName, JArray ja)
        {
            // Each currency becomes code, name, base-currency flag as received, and "*" as the
            // conversion field.
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode oFirstNode = xmldoc.SelectSingleNode("EXPDATA");
            Program.AppendXMLNode(xmldoc, oFirstNode, "CURFIELD", "货币代码,货币名称,是否本位币,折算方式");
            XmlElement oCurNode = xmldoc.CreateElement("CURRECORDS");

            for (int i = 0; i < ja.Count; i++)
            {
                JObject jCur = (JObject)ja[i];
                Program.AppendXMLNode(xmldoc, oCurNode, "CUR",
                    jCur["CurrCode"].ToString() + "\t" +
                    jCur["CurrName"].ToString() + "\t" +
                    jCur["CurrBasic"].ToString() + "\t" +
                    "*" + "\t");
            }

            oFirstNode.AppendChild(oCurNode);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 凭证信息导出到XML
        /// </summary>
        /// <param name="FileName">待导出XML文件(不加路径)</param>
        /// <param name="oAccounts">待导出凭证信息</param>
        void AppendVoucherToXML(string FileName, JArray oAccounts)
        {
            // The XPath finds the VOUCHERRECORDS node made by AppendVoucherHeaderToXML. Rows go
            // straight into it, and the file is saved once per period.
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode oParentNode = xmldoc.SelectSingleNode("//EXPDATA//VOUCHERRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject jObj = (JObject)oAccounts[i];

                string sMonth = ""; string sFCode = ""; string sHSM = ""; string spec = ""; string unit = "";
                // An empty summary gets placeholder text so that the row always has a summary.
                string sZY = jObj["VoucherSummary"].ToString() == "" ? "摘要为空（请修改）" : jObj["VoucherSummary"].ToString();       //摘要
                string sPZZ = jObj["VoucherWord"].ToString();             //凭证字
                string sPZNUM = jObj["VoucherNumber"].ToString();           //凭证号
                string sGD = jObj["VoucherCurrency"].ToString();          //货币代码
                string sHL = jObj["VoucherExchange"].ToString();          //汇率
                string sKMDM = jObj["VoucherCode"].ToString().Trim();            //科目代码
                // Empty amount fields count as 0; other values go through Convert.ToDecimal.
                decimal dbFor = Convert.ToDecimal(jObj["VoucherMoneyFor"].ToString() == "" ? "0" : jObj["VoucherMoneyFor"]);           //原币金额
                decimal dbResult = Convert.ToDecimal(jObj["VoucherDeMoney"].ToString() == "" ? "0" : jObj["VoucherDeMoney"]);        //借方金额
                decimal dbLoan = Convert.ToDecimal(jObj["VoucherCrMoney"].ToString() == "" ? "0" : jObj["VoucherCrMoney"]);          //贷方金额
                decimal dbAmount = Convert.ToDecimal(jObj["VoucherQuantity"].ToString() == "" ? "0" : jObj["VoucherQuantity"]);      //数量
                decimal dbPrice;       //单价
                dbPrice = default(decimal);
                string Price = jObj["VoucherPrice"].ToString();//数据
                //判断数据是否包含E
                if ((Price.ToString()).Contains("E"))//判断包含内容
                {
                    //把数据转换为十进制数
                    dbPrice = decimal.Parse(Price, System.Globalization.NumberStyles.Float);
                }
                else
                {
                    dbPrice = Convert.ToDecimal(jObj["VoucherPrice"].ToString() == "" ? "0" : jObj["VoucherPrice"]); //单价
                }
                string sZDR = jObj["VoucherPrepare"].ToString();          //制单人
                string sSHR = jObj["VoucherAudit"].ToString();            //审核人
                string sBRR = jObj["VoucherCarry"].ToString();            //过账人
                string sFDJS = jObj["VoucherAttached"].ToString();        //附单据数
                string sYGZ = jObj["VoucherIsCarry"].ToString();          //是否过账
                string sJSFS = jObj["VoucherClear"].ToString();           //结算方式
                string sJSH = jObj["VoucherClearNum"].ToString();         //结算号
                string sFLH = jObj["VoucherEntryNo"].ToString();          //分录号
                string sBZ = jObj["VoucherBackInfo"].ToString();          //备注
                string sFzhs = jObj["VoucherItemClass"].ToString();       //辅助核算
                string sQJ = jObj["VoucherData"].ToString();            //期间
                // Looks up the subject's auxiliary type. On a miss, the out argument sets sMonth
                // to null and the item is not resolved.
                if (dctKMFZHS.TryGetValue(sKMDM, out sMonth))
                {
                    // Resolves the voucher's item ID. An empty code then becomes "000" and an
                    // empty name becomes a placeholder.
                    GetAssisItemFromID(sFzhs, ref dctASSISTITEMS, ref sFCode, ref sHSM, ref spec, ref unit);
                    if (sFCode == "")
                        sFCode = "000";
                    if (sHSM == "")
                        sHSM = "空（请修改）";
                }

                // With an item ID, an empty code or name after a successful lookup becomes "001"
                // plus a placeholder. Without an ID, the type is cleared unless it is "存货", so
                // those subjects keep their type.
                if (sFzhs != "")
                {
                    if ((sMonth != null && sFCode == "") || (sMonth != null && sHSM == ""))
                    {
                        sFCode = "001";
                        sHSM = "空（请修改）";
                    }
                }
                else//当无辅助核算但有存货
                {
                    if (sMonth != "存货")
                        sMonth = "";
                }
                // Keeps the text after the first underscore: "01_Cash" gives "Cash". An underscore
                // at position 0 is not split, and an empty result gets the placeholder.
                if (sHSM.IndexOf("_") > 0)
                {
                    sHSM = sHSM.Split('_')[1];
                    if (sHSM == "")
                    {
                        sHSM = "空（请修改）";
                    }
                }
                if (sPZZ == "")
                {
                    sPZZ = "记";
                }
                // Reads the month from characters 5 and 6 of VoucherData, so "2020-03-15" gives 3.
                // The value needs at least 7 characters.
                int iMonth = Convert.ToInt32(sQJ.Substring(5, 2));
                if (sGD == "")
                {
                    sGD = "RMB";
                }
                // Only the exact text "0" is replaced by rate 1. An empty rate stays empty.
                if (sHL == "0")
                {
                    sHL = "1";
                }
                // A zero original-currency amount becomes debit plus credit: debit 250 and credit
                // 0 give 250.
                if (dbFor == 0)
                {
                    dbFor = dbResult + dbLoan;
                }
                if (sYGZ == "")
                {
                    sYGZ = "False";
                }
                // An empty entry number becomes the 1-based position of the row in this period's
                // reply.
                if (sFLH == "")
                {
                    sFLH = (i + 1).ToString();
                }
                // Several comma-separated codes keep only the first, so "A01,A02" gives "A01".
                if (sFCode.Split(',').Count() > 1)
                {
                    sFCode = sFCode.Split(',')[0];
                }
                // The settlement method and number are always written as empty fields, whatever
                // the reply holds.
                Program.AppendXMLNode(xmldoc, oParentNode, "VOUCHER",
                    iMonth.ToString() + "\t" +
                    sQJ + "\t" +                                    //会计期间
                    sPZZ + "\t" +                                   //凭证字
                    sPZNUM + "\t" +                                    //凭证号
                    sZY + "\t" +                                    //摘要
                    sKMDM + "\t" +                                  //科目代码
                    sGD + "\t" +                                    //货币代码
                    sHL + "\t" +                                    //汇率
                    dbFor.ToString() + "\t" +                       //原币金额
                    dbResult.ToString() + "\t" +                    //借方金额
                    dbLoan.ToString() + "\t" +                      //贷方金额
                    dbAmount.ToString() + "\t" +                    //数量
                    dbPrice.ToString() + "\t" +                     //单价
                    sZDR + "\t" +                                   //制单人
                    sSHR + "\t" +                                   //审核人
                    sBRR + "\t" +                                    //过账人
                    sFDJS + "\t" +                                  //附件数
                    sYGZ + "\t" +                                   //是否过账
                    "" + "\t" +                                 //结算方式
                    "" + "\t" +                                 //结算号
                    sFLH + "\t" +                                                      //分录号
                    sMonth + "\t" +                                 //核算类型代码
                    sFCode + "\t" +                                  //核算项目编号
                    sHSM + "\t" +                                  //核算项目名称
                    spec + "\t" +                                  //规格
                    unit + "\t"                                  //单位
                    );
            }
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        /// <summary>
        /// 期初余额信息导出到XML
        /// </summary>
        /// <param name="FileName">待导出XML文件(不加路径)</param>
        /// <param name="oAccounts">待导出余额信息</param>
        void AppendInitBalanceToXML(string FileName, JArray oAccounts, int StartPeriod)
        {
            // Writes the BALFIELD header, then all rows under a BALRECORDS element that is
            // attached after the loop.
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode oParentNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, oParentNode, "BALFIELD",
                "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称");

            // The start period is split into year and month: 202003 gives 2020 and 3.
            int iYear = Convert.ToInt32(StartPeriod.ToString().Substring(0, 4));
            int iMonth = Convert.ToInt32(StartPeriod.ToString().Substring(4, 2));

            XmlElement oBalNode = xmldoc.CreateElement("BALRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject jObj = (JObject)oAccounts[i];

                string sKMDM = jObj["BalanceCode"].ToString();            //科目代码
                string sHB = jObj["BalanceCurrency"].ToString();          //货币代码
                decimal dbBJSFSFor = jObj["BalanceDeCurrFor"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceDeCurrFor"]);    //'原币本期借方发生额
                decimal dbBJSF = jObj["BalanceDeCurr"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceDeCurr"]);       //'本位币本期借方发生额
                decimal dbBJSNum = jObj["BalanceDeCurrNum"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceDeCurrNum"]);   //'本期借方数量
                decimal dbBDDSFFor = jObj["BalanceCrCurrFor"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceCrCurrFor"]);   //'原币本期贷方发生额
                decimal dbBDDSF = jObj["BalanceCrCurr"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceCrCurr"]);      //'本位币本期贷方发生额
                decimal dbBDDSNum = jObj["BalanceCrCurrNum"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceCrCurrNum"]);  //'本期贷方数量
                decimal dbMJFYFor = jObj["BalanceDeEndFor"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceDeEndFor"]);    //'原币期末借方余额
                decimal dbMJFY = jObj["BalanceDeEnd"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceDeEnd"]);       //'本位币期末借方余额
                decimal dbMJFYNum = jObj["BalanceDeEndNum"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceDeEndNum"]);   //'期末借方数量
                decimal dbMDFYFor = jObj["BalanceCrEndFor"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceCrEndFor"]);   //'原币期末贷方余额
                decimal dbMDFY = jObj["BalanceCrEnd"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceCrEnd"]);      //'本位币期末贷方余额
                decimal dbMDFYNum = jObj["BalanceCrEndNum"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceCrEndNum"]);  //'期末贷方数量
                decimal dbQCJFFor = jObj["BalanceDeBeginFor"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceDeBeginFor"]); //'原币期初借方余额
                decimal dbQCJF = jObj["BalanceDeBegin"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceDeBegin"]);    //'本位币期初借方余额
                decimal dbQCJFNum = jObj["BalanceDeBeginNum"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceDeBeginNum"]);//'期初借方数量
                decimal dbQCDFFor = jObj["BalanceCrBeginFor"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceCrBeginFor"]); //'原币期初贷方余额
                decimal dbQCDF = jObj["BalanceCrBegin"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceCrBegin"]);    //'本位币期初贷方余额
                decimal dbQCDFNum = jObj["BalanceCrBeginNum"].ToString() == "" ? 0 : Convert.ToDecimal(jObj["BalanceCrBeginNum"]);//'期初贷方数量

                string sFzhs = jObj["BalanceItemClass"].ToString();       //辅助核算
                string FCode = "";
                string sFCode = "";
                string sHSM = "";
                string spec = "";
                string unit = "";

                // Rows without a subject code are skipped entirely.
                if (sKMDM == "" || sKMDM == null) { continue; }

                if (sHB == "")
                {
                    sHB = "RMB";
                }

                // Resolved as for vouchers, except the type lands in FCode. An ID with an empty
                // code or name gives "001" plus a placeholder. With no ID the type is always
                // cleared, with no exception for any type.
                if (dctKMFZHS.TryGetValue(sKMDM, out FCode))
                {
                    GetAssisItemFromID(sFzhs, ref dctASSISTITEMS, ref sFCode, ref sHSM, ref spec, ref unit);
                }
                if (sFzhs != "")
                {
                    if ((FCode != null && sFCode == "") || (FCode != null && sHSM == ""))
                    {
                        sFCode = "001";
                        sHSM = "空（请修改）";
                    }
                }
                else
                {
                    FCode = "";
                }
                // Cuts after the first underscore as for vouchers, but leaves an empty result
                // empty.
                if (sHSM.IndexOf("_") > 0)
                {
                    sHSM = sHSM.Split('_')[1];
                }
                // Each source row yields two BAL records that differ only in the currency field,
                // which is "*" in the second one. The opening credit amounts are sign-flipped in
                // both: -500 is written as 500, and 500 as -500.
                Program.AppendXMLNode(xmldoc, oBalNode, "BAL",
                    iYear + "\t" +                                                  //会计年度
                    iMonth + "\t" +                                                 //会计期间
                    sKMDM + "\t" +                                                  //科目代码
                    sHB + "\t" +                                                    //货币代码
                    dbBJSFSFor.ToString() + "\t" +                                       //原币本期借方发生额
                    dbBJSF.ToString() + "\t" +                                      //本位币本期借方发生额
                    dbBJSNum.ToString() + "\t" +                                    //本期借方数量
                    dbBDDSFFor.ToString() + "\t" +                                       //原币本期贷方发生额
                    dbBDDSF.ToString() + "\t" +                                     //本位币本期贷方发生额
                    dbBDDSNum.ToString() + "\t" +                                   //本期贷方数量
                    dbMJFYFor.ToString() + "\t" +                                        //原币期末借方余额
                    dbMJFY.ToString() + "\t" +                                      //本位币期末借方余额
                    dbMJFYNum.ToString() + "\t" +                                   //期末借方数量
                    dbMDFYFor.ToString() + "\t" +                                        //原币期末贷方余额
                    dbMDFY.ToString() + "\t" +                                      //本位币期末贷方余额
                    dbMDFYNum.ToString() + "\t" +                                   //期末贷方数量
                    dbQCJFFor.ToString() + "\t" +                                      //原币期初借方余额
                    dbQCJF.ToString() + "\t" +                                      //本位币期初借方余额
                    dbQCJFNum.ToString() + "\t" +                                   //期初借方数量
                    (dbQCDFFor * -1).ToString() + "\t" +                                      //原币期初贷方余额
                    (dbQCDF * -1).ToString() + "\t" +                                      //本位币期初贷方余额
                    dbQCDFNum.ToString() + "\t" +                                    //期初贷方数量
                    FCode + "\t" +                                                  //核算类型代码
                    sFCode + "\t" +                                                 //核算项目编号
                    sHSM + "\t" +                                                    //核算项目名称
                    spec + "\t" +                                                    //规格
                    unit + "\t"                                                   //单位
                    );
                //综合本位币记录
                Program.AppendXMLNode(xmldoc, oBalNode, "BAL",
                    iYear + "\t" + iMonth + "\t" + sKMDM + "\t" + "*" + "\t" +
                    dbBJSFSFor.ToString() + "\t" + dbBJSF.ToString() + "\t" + dbBJSNum.ToString() + "\t" +
                    dbBDDSFFor.ToString() + "\t" + dbBDDSF.ToString() + "\t" + dbBDDSNum.ToString() + "\t" +
                    dbMJFYFor.ToString() + "\t" + dbMJFY.ToString() + "\t" + dbMJFYNum.ToString() + "\t" +
                    dbMDFYFor.ToString() + "\t" + dbMDFY.ToString() + "\t" + dbMDFYNum.ToString() + "\t" +
                    dbQCJFFor.ToString() + "\t" + dbQCJF.ToString() + "\t" + dbQCJFNum.ToString() + "\t" +
                    (dbQCDFFor * -1).ToString() + "\t" + (dbQCDF * -1).ToString() + "\t" + dbQCDFNum.ToString() + "\t" +
                    FCode + "\t" + sFCode + "\t" + sHSM + "\t" + spec + "\t" + unit + "\t"
                    );
            }
            oParentNode.AppendChild(oBalNode);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        void AppendFixedAssetTypesToXML(string FileName, JArray oAccounts)
        {
            // Each fixed-asset type is written as code, name, method and ratio exactly as
            // received. Unlike other sections, an empty reply is not skipped before parsing.
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode oParentNode = xmldoc.SelectSingleNode("EXPDATA");

            // The header element and each row share the name FIXEDASSETSGROUP; the rows sit inside
            // FIXEDASSETSGROUPRECORDS.
            Program.AppendXMLNode(xmldoc, oParentNode, "FIXEDASSETSGROUP", "类别代码,类别名称,主要折旧方法,预计残值率");

            XmlElement oNode = xmldoc.CreateElement("FIXEDASSETSGROUPRECORDS");

            for (int i = 0; i < oAccounts.Count; i++)
            {
                JObject jObj = (JObject)oAccounts[i];

                Program.AppendXMLNode(xmldoc, oNode, "FIXEDASSETSGROUP",
                    jObj["FCode"].ToString() + "\t" +
                    jObj["FName"].ToString() + "\t" +
                    jObj["FMethod"].ToString() + "\t" +
                    jObj["FRatio"].ToString() + "\t");
            }
            oParentNode.AppendChild(oNode);
            xmldoc.Save(FilePath + FileName + ".xml");
        }

        void AppendFixedAssetsToXML(string FileName, JArray array)
        {
            // Writes the FIXEDASSETSRFIELD header from Program and one FIXEDASSETS row per card
            // under FIXEDASSETSRECORDS.
            xmldoc.Load(FilePath + FileName + ".xml");

            XmlNode oParentNode = xmldoc.SelectSingleNode("EXPDATA");

            Program.AppendXMLNode(xmldoc, oParentNode, "FIXEDASSETSRFIELD", Program.FIXEDASSETSRFIELD);

            XmlElement oNode = xmldoc.CreateElement("FIXEDASSETSRECORDS");
            Dictionary<string, Dictionary<string, string>> dctAssetType = new Dictionary<string, Dictionary<string, string>>();
            foreach (JObject jObj in array)
            {
                Dictionary<string, string> temp = new Dictionary<string, string>();

                // A rate above 1 is taken as a percentage: 5 becomes 0.05. Values of 1 or less,
                // such as 0.05, are kept as they are.
                double dbDepreciationRate = Convert.ToDouble(jObj["FixedRatio"].ToString());
                if (dbDepreciationRate > 1)
                    dbDepreciationRate = dbDepreciationRate / 100;

                string strDepreciationRate = dbDepreciationRate.ToString();

                string strFixedCode = jObj["FixedNumber"].ToString();                 //固定资产编号
                string strFixedName = Program.TrimTabKey(jObj["FixedName"].ToString());                 //固定资产名称
                string strFixedType = jObj["FixedType"].ToString();                  //固定资产类别编号
                string strFixedDepartment = jObj["FixedDepartment"].ToString();                  //固定资产部门
                string strFixedAddtime = jObj["FixedBeginData"].ToString().Substring(0, 4);     //建账时间年
                string strFixedAddtimeMon = jObj["FixedBeginData"].ToString().Substring(4, 2);     //建账时间月
                string fixedBeginData = jObj["FixedBeginData"].ToString();
                string strFixedState = jObj["FixedState"].ToString();                //固定资产状态
                // Only the exact text "True" maps to normal; every other value, including empty,
                // maps to not normal.
                if (strFixedState == "True") strFixedState = "正常";
                else strFixedState = "不正常";
                // int.Parse means a non-integer or empty deadline throws, and the export returns
                // the card-data label.
                double dbFixedDeadline = int.Parse(jObj["FixedDeadline"].ToString());                 //固定资产折旧期限
                string beizhu = "1601";                //固定资产对应科目
                // Only the first space-separated token of each subject field is kept, so "1602
                // Name" gives "1602".
                string sKmdm = jObj["FixedSubjectD"].ToString().Split(' ')[0];              //折旧科目代码
                string sKmdmF = jObj["FixedSubjectDF"].ToString().Split(' ')[0];               //折旧对应科目
                decimal dbMoneyOriginal = Convert.ToDecimal(jObj["FixedOriginal"]);               //固定资产原值
                string fixedBeginDepraciation = jObj["FixedBeginDepraciation"].ToString();           //累计折旧
                string strWBZJ = jObj["FixedPeriods"].ToString();                     //剩余折旧月份
                string eYjz = jObj["FixedMonthDepraciation"].ToString();                   //每月折旧数额

                // An empty type or department becomes "空", and an empty number of remaining months
                // becomes "0".
                if (strFixedType == "") { strFixedType = "空"; }
                if (strFixedDepartment == "") { strFixedDepartment = "空"; }
                if (strWBZJ == "") { strWBZJ = "0"; }

                // Every card gets the same fixed depreciation method and asset subject 1601.
                // FixedBeginData is written unchanged as the start date.
                Program.AppendXMLNode(xmldoc, oNode, "FIXEDASSETS",
                    strFixedCode + "\t" +                              //固定资产编号
                    strFixedName + "\t" +                               //固定资产名称
                    strFixedType + "\t" +                              //固定资产类型
                    strFixedDepartment + "\t" +                              //固定资产所属部门
                    fixedBeginData + "\t" +                          //固定资产启用日期
                    "" + "\t" +                                 //FCardCode 固定资产修改日期
                    strFixedState + "\t" +                             //固定资产状态
                    "平均年限法" + "\t" +                                //FMethodCode折旧方法
                    dbFixedDeadline.ToString() + "\t" +                //FDeadline预计使用期间
                    strDepreciationRate + "\t" +                       //FHandsel预计残值率
                    beizhu + "\t" +                                    //FItemCode固定资产对应科目
                    sKmdm + "\t" +                                     //FProCode折旧科目代码
                    sKmdmF + "\t" +                                    //FProItemCode折旧对应科目
                    dbMoneyOriginal + "\t" +                           //FMonad固定资产原值
                    strWBZJ + "\t" +                                   //FPrime剩余折旧月份
                    fixedBeginDepraciation + "\t" +                 //累计折旧
                    eYjz + "\t"                               //FPerProcessed每月折旧额
                    );
            }
            oParentNode.AppendChild(oNode);
            xmldoc.Save(FilePath + FileName + ".xml");
        }


        #endregion
    }
}
