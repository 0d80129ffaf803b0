/*
 * Starts the desktop tool and holds the state and helpers the rest of the program shares. Main
 * shows the Form2 dialog, and only if that dialog returns OK does it run the Main form as the
 * message loop. The static fields hold the comma-separated column lists for exported records,
 * login and service settings, and flags. The helpers build XML export nodes, strip characters from
 * text, convert Unix timestamps and scan JSON account arrays for particular codes or names. They
 * also map an account code plus its name to a three-digit category code: a switch on the first
 * digit is followed by name-keyword rules that overwrite it.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace ObvaLor
{
    static class Program
    {
        /// <summary>
        /// Column lists are comma-separated, while the values of a record are joined with tabKey in
        /// the same order; AppendCurrencyToXML writes CURFIELD as a header whose four columns match
        /// the four tab-separated values of each CUR record.
        /// </summary>
        public static string ACCTFIELD = "科目代码,科目级次,科目名称,科目类别,借贷方向,数量单位,币别,是否数量金额辅助核算,是否往来核算,核算项目类别";
        public static string VOUCHERFIELD = "期间,凭证日期,凭证字,凭证号,摘要,科目代码,货币代码,汇率,原币金额,借方金额,贷方金额,数量,单价,制单人,审核人,过账人,附单据数,是否已过账,结算方式,结算号,分录号,核算项目类别,核算项目编码,核算项目名称,存货规格,存货单位";
        public static string BALFIELD = "会计年度,会计期间,科目代码,货币代码,原币本期借方发生额,本位币本期借方发生额,本期借方数量,原币本期贷方发生额,本位币本期贷方发生额,本期贷方数量,原币期末借方余额,本位币期末借方余额,期末借方数量,原币期末贷方余额,本位币期末贷方余额,期末贷方数量,原币期初借方余额,本位币期初借方余额,期初借方数量,原币期初贷方余额,本位币期初贷方余额,期初贷方数量,核算项目类别,核算项目编码,核算项目名称,存货规格,存货单位";
        public static string FIXEDASSETSRFIELD = "资产编号,资产名称,固定资产类别,使用部门,开始使用日期,备注,状态,折旧方法,预计使用期限,预计残值率,固定资产科目,累计折旧科目,折旧费用分摊科目,资产原值,已折旧期间数,期初累计折旧,月折旧额";
        public static string FIXEDASSETSGROUP = "类别代码,类别名称,主要折旧方法,预计残值率";
        public static string CURFIELD = "货币代码,货币名称,是否本位币,折算方式";
        /// <summary>
        /// 一条记录内各字段值之间的分隔符
        /// </summary>
        public static string tabKey = "\t";
        /// <summary>
        /// The setters are internal, so only code in this assembly can assign the credentials.
        /// </summary>
        public static string USERNAME { get; internal set; }
        public static string PASSWORD { get; internal set; }
        public static string ACCTNAME = "";
        /// <summary>
        /// Read once from the executing assembly's metadata when the class is first used.
        /// </summary>
        public static string Versions = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// Default service base address; Main replaces it when the OBVALOR_IP environment variable
        /// is set.
        /// </summary>
        public static string IP = "https://open.ledgerhost.example/accountconvert/";
        public static string PORT = "8000";
        public static string IsHeBing = "";
        public static string IsHisData = "";
        public static string VerifyId = "";
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both calls must run before any form is created; SetCompatibleTextRenderingDefault
            // throws once a window exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // 转换服务地址可由环境变量 OBVALOR_IP 指定，未指定时用默认地址
            IP = Environment.GetEnvironmentVariable("OBVALOR_IP") ?? IP;
            // If the dialog closes with any result other than OK, Main returns without starting a
            // message loop and the process exits.
            Form2 form2 = new Form2();
            form2.StartPosition = FormStartPosition.CenterScreen;
            if (form2.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Main fm = new Main();
                fm.StartPosition = FormStartPosition.CenterScreen;
                Application.Run(fm);
            }
        }

        /// <summary>
        /// 添加XML节点
        /// </summary>
        /// <param name="xmldoc">XML对象</param>
        /// <param name="Node">节点对象</param>
        /// <param name="sName">XML节点标识</param>
        /// <param name="sValue">XMl节点内容</param>
        public static void AppendXMLNode(XmlDocument xmldoc, XmlNode Node, string sName, string sValue)
        {
            // The element is created by xmldoc, so Node must belong to the same document or
            // AppendChild throws; InnerText escapes characters such as < and & rather than parsing
            // them as markup.
            XmlElement ele = xmldoc.CreateElement(sName);
            ele.InnerText = sValue;
            Node.AppendChild(ele);
        }

        /// <summary>
        /// 将timestamp格式时间转换成datetime
        /// </summary>
        /// <param name="d">16858908时间戳</param>
        /// <returns></returns>
        public static string ConvertIntDateTime(double d)
        {
            DateTime time = System.DateTime.MinValue;
            // The epoch is converted to local time first, so the result is a local date: at UTC+8,
            // d = 86400 gives 1970-01-02 08:00 and returns "1970-01-02". d is in seconds, and the
            // time of day is dropped.
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            time = startTime.AddSeconds(d);
            return string.Format("{0:yyyy-MM-dd}", time);
        }

        /// <summary>
        /// 若为空返回默认数据
        /// </summary>
        /// <param name="sFieldValue">字段值</param>
        /// <param name="sDefault">默认值</param>
        /// <returns></returns>
        public static string CNulls(string sFieldValue, string sDefault)
        {
            // Only the exact empty string takes the default: CNulls("", "0") returns "0", but a
            // null value or " " is returned unchanged.
            return sFieldValue == "" ? sDefault : sFieldValue;
        }

        /// <summary>
        /// 判断是不是报表科目 6000  6001 6002 6701 6901
        /// </summary>
        /// <param name="iA">Jarry数组</param>
        /// <param name="FieldName">字段名</param>
        /// <returns></returns>
        public static bool CheckIsNewACCT(JArray iA, string FieldName)
        {
            // Returns true at the first account whose code starts with 6 and is not excluded; an
            // empty array returns false.
            bool flag = false;
            for (int i = 0; i < iA.Count; i++)
            {
                JObject oAccount = (JObject)iA[i];
                string subj_code = oAccount[FieldName].ToString();
                // The substring of four characters is only taken when the first character is 6,
                // because && stops early. Codes beginning with 6000 are excluded by prefix, but
                // 6001, 6002, 6701 and 6901 only by exact match, so "600001" and "6001" are
                // skipped while "600101" returns true.
                if (subj_code.Trim().Substring(0, 1).Trim().Equals("6") && !(subj_code.Trim().Substring(0, 4).Equals("6000")
                    || subj_code.Equals("6001") || subj_code.Equals("6002") || subj_code.Equals("6701") || subj_code.Equals("6901")))
                {
                    flag = true;
                    break;
                }
                else
                {
                    flag = false;
                }
            }
            return flag;
        }
        /// <summary>
        /// 创建一个新的目录
        /// </summary>
        /// <param name="FolderName">目录名</param>
        /// <returns></returns>
        public static string CreateDirectoryIfNotExistsInCurrentFolder(string FolderName)
        {
            // The folder is placed under MainConfig.FILE_PATH and joined with a backslash; the
            // combined path is returned whether or not a directory was created.
            string FilePath = MainConfig.FILE_PATH;
            if (!System.IO.File.Exists(FilePath + "\\" + FolderName))
            {
                System.IO.Directory.CreateDirectory(FilePath + "\\" + FolderName);
            }
            return FilePath + "\\" + FolderName;
        }
        /// <summary>
        /// 去掉Tab换行符等  替换之后的  正常
        /// </summary>
        /// <param name="sRrc">原文本</param>
        /// <returns></returns>
        public static string TrimTabKey(string sRrc)
        {
            // Removes every tab, line feed, space and carriage return, and also the two-character
            // text backslash-n, so "A B\t" becomes "AB"; null gives "".
            if (sRrc != null)
                return sRrc.Replace("\t", "").Replace("\n", "").Replace(" ", "").Replace("\r", "").Replace("\\n", "");
            else return "";
        }
        /// <summary>
        /// 替换命名规则
        /// </summary>
        /// <param name="sRrc"></param>
        /// <returns></returns>
        public static string TrimNameRule(string sRrc)
        {
            // Strips the nine characters that Windows forbids in file names, so "a/b:c" becomes
            // "abc"; null gives "".
            if (sRrc != null)
                return sRrc.Replace("\\", "").Replace("/", "").Replace(":", "").Replace("*", "").Replace("?", "").Replace("\"", "").Replace("|", "").Replace("<", "").Replace(">", "");
            else return "";
        }
        /// <summary>
        /// Makes stray double quotes inside JSON string values harmless by turning them into the
        /// full-width ” character, so a JSON parser afterwards sees only the closing quote of each
        /// value.
        /// </summary>
        public static string jsonString(string s)
        {
            char[] sa = s.ToCharArray();
            int sal = sa.Length;
            for (int i = 0; i < sal; i++)
            {
                // A value start is a colon followed by a quote, or by one space and then a quote,
                // where the value does not at once close with a comma; the second form also skips
                // an empty "".
                if (sa[i] == ':' && ((sa[i + 1] == '"' && sa[i + 2] != ',') || (sa[i + 1] == ' ' && sa[i + 2] == '"' && sa[i + 3] != ',' && sa[i + 3] != '"')))
                {
                    int x = i + 2;
                    if (sa[i + 1] == ' ') x = i + 3;
                    for (int j = x; j < sal; j++)
                    {
                        if (sa[j] == '"')
                        {
                            // Inside the value, any quote not followed by a comma, closing brace
                            // or newline is treated as interior. For {"a":"say "hi" ok"} both
                            // quotes around hi are replaced, and the quote before } ends the scan.
                            if (sa[j + 1] != ',' && sa[j + 1] != '}' && sa[j + 1] != '\n')
                            {
                                sa[j] = '”';
                            }
                            else if ((sa[j + 1] == ',' || sa[j + 1] == '}') || sa[j + 1] == '\n')
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return new string(sa);
        }

        /// <summary>
        /// 通过科目代码获取科目类别
        /// </summary>
        /// <param name="sKMDM"></param>
        /// <returns></returns>
        public static string GetMFByKMDM(string sKMDM, string sKMMC)
        {
            // Result comes from three stages, and each later stage overwrites the earlier one: the
            // first-digit switch, then one keyword chain on the name, then a second keyword chain.
            string sSubCode = string.Empty;
            string sSubCode4 = string.Empty;
            // The code must have at least two characters, or Substring throws
            // ArgumentOutOfRangeException.
            sSubCode = sKMDM.Substring(0, 2);
            if (sKMDM.Length > 3) sSubCode4 = sKMDM.Substring(0, 4);

            string tmpKmDm1 = sKMDM.Substring(0, 1);
            switch (tmpKmDm1)
            {
                case "1":
                    {
                        // Asset codes whose second digit is 5 to 9 map to "102" and other 1 codes
                        // map to "101"; for example "1501" gives "102".
                        tmpKmDm1 = (sSubCode == "15" || sSubCode == "16" || sSubCode == "17" || sSubCode == "18" || sSubCode == "19")
                                  ? "102"
                                  : "101";
                        break;
                    }
                case "2":
                    {
                        tmpKmDm1 = (sSubCode == "25" || sSubCode == "27")
                                  ? "202"
                                  : "201";
                        break;
                    }
                // Every code starting with 5 gets "505" here, before any name rule can change it.
                case "5":
                    tmpKmDm1 = "505";
                    break;
                case "3":
                case "4":
                    {
                        // Here tmpKmDm1 still holds the single digit, so 4 maps to "501" and 3
                        // maps to "301".
                        tmpKmDm1 = (tmpKmDm1 == "4")
                                    ? "501"
                                    : tmpKmDm1 + "01";
                        break;
                    }
                case "6":
                    {
                        if (sKMMC.IndexOf("公允价值变动损益") >= 0 || sKMMC.IndexOf("投资收益") >= 0 || sKMMC.IndexOf("资产处置损益") >= 0 || sKMMC.IndexOf("其他收益") >= 0 || sKMMC.IndexOf("营业外收入") >= 0)
                            tmpKmDm1 = "502";
                        else if (sKMMC.IndexOf("主营业务收入") >= 0 || sKMMC.IndexOf("其他业务收入") >= 0)
                            tmpKmDm1 = "501"; //收入
                        else if (sKMMC.IndexOf("主营业务成本") >= 0 || sKMMC.IndexOf("其他业务成本") >= 0 || sKMMC.IndexOf("税金及附加") >= 0)
                            tmpKmDm1 = "505"; //成本
                        else if (sKMMC.IndexOf("资产减值损失") >= 0 || sKMMC.IndexOf("营业外支出") >= 0)
                            tmpKmDm1 = "504"; //支出
                        else if (sKMMC.IndexOf("所得税") >= 0 || sKMMC.IndexOf("当期所得税费用") >= 0 || sKMMC.IndexOf("递延所得税费用") >= 0)
                            tmpKmDm1 = "507"; //所得税费用
                        else if (sKMMC.IndexOf("以前年度损益调整") >= 0)
                            tmpKmDm1 = "506"; //以前年度损益调整
                        else
                            tmpKmDm1 = "503"; //费用
                        break;
                    }
                default:
                    // Any other first digit has "01" appended, so "7001" gives "701".
                    tmpKmDm1 = tmpKmDm1 + "01";
                    break;
            }
            #region 特殊处理
            // A first match on the name overrides the code result. Tracing "6051" named 其他业务收入:
            // the switch gives "501", this chain gives "502", and the second chain below sets
            // "501" again.
            if (sKMMC.IndexOf("长期应付款") >= 0 || sKMMC.IndexOf("长期借款") >= 0 || sKMMC.IndexOf("应付债券") >= 0 ||
                sKMMC.IndexOf("长期应付款") >= 0 || sKMMC.IndexOf("未确认融资费用") >= 0 || sKMMC.IndexOf("专项应付款") >= 0 || sKMMC.IndexOf("预计负债") >= 0 || sKMMC.IndexOf("递延所得税负债") >= 0)
                tmpKmDm1 = "202"; //负债
            else if (sKMMC.IndexOf("主营业务收入") >= 0)
                tmpKmDm1 = "501"; //收入
            else if (sKMMC.IndexOf("其他业务收入") >= 0 || sKMMC.IndexOf("投资收益") >= 0 || sKMMC.IndexOf("营业外收入") >= 0)
                tmpKmDm1 = "502"; //收益
            else if (sKMMC.IndexOf("销售费用") >= 0 || sKMMC.IndexOf("管理费用") >= 0 || sKMMC.IndexOf("财务费用") >= 0 || sKMMC.IndexOf("营业费用") >= 0)
                tmpKmDm1 = "503"; //费用
            else if (sKMMC.IndexOf("营业外支出") >= 0 || sKMMC.IndexOf("其他业务支出") >= 0)
                tmpKmDm1 = "504"; //支出
            else if (sKMMC.IndexOf("主营业务成本") >= 0 || sKMMC.IndexOf("其他业务成本") >= 0 || sKMMC.IndexOf("税金及附加") >= 0)
                tmpKmDm1 = "505"; //成本
            else if (sKMMC.IndexOf("以前年度损益调整") >= 0)
                tmpKmDm1 = "506"; //以前年度损益调整
            else if (sKMMC.IndexOf("所得税") >= 0)
                tmpKmDm1 = "507"; //所得税费用(损失以“-”号填列 )----实际为损失时取负值

            // This chain runs after the one above and wins over it: "递延所得税资产" first matches 所得税
            // and gets "507", and is then set to "102" here.
            if (sKMMC.IndexOf("其他业务收入") >= 0)
                tmpKmDm1 = "501"; //其他业务收入
            else if (sKMMC.IndexOf("长期股权投资") >= 0 || sKMMC.IndexOf("长期债券投资") >= 0 || sKMMC.IndexOf("长期投资减值准备") >= 0 || sKMMC.IndexOf("委托贷款") >= 0 || sKMMC.IndexOf("递延所得税资产") >= 0)
                tmpKmDm1 = "102"; //长期投资
            else if (sKMMC.IndexOf("其他业务支出") >= 0)
                tmpKmDm1 = "505";
            else if (sKMMC.IndexOf("递延税款") >= 0)
                tmpKmDm1 = "202"; //负债
            #endregion
            return tmpKmDm1;
        }
        /// <summary>
        /// 通过科目代码和科目名称获取科目类别
        /// </summary>
        /// <param name="sKMDM">科目代码</param>
        /// <param name="sKMMC">科目名称</param>
        /// <param name="bIsNewKM">是否新会计科目(2007准则)</param>
        /// <returns></returns>
        public static string GetKMLBByKMDM(string sKMDM, string sKMMC, bool bIsNewKM = false)
        {
            // Works like GetMFByKMDM except in the 3, 4 and 5 branches, which depend on bIsNewKM;
            // the two name-keyword chains are the same, so any name they match gets the same final
            // code from both methods.
            string tmpKmDm1 = "";
            string sSubCode = string.Empty;
            string sSubCode4 = string.Empty;
            sSubCode = sKMDM.Substring(0, 2);
            if (sKMDM.Length > 3) sSubCode4 = sKMDM.Substring(0, 4);

            tmpKmDm1 = sKMDM.Substring(0, 1);
            switch (tmpKmDm1)
            {
                case "1":
                    {
                        tmpKmDm1 = (sSubCode == "15" || sSubCode == "16" || sSubCode == "17" || sSubCode == "18" || sSubCode == "19")
                                  ? "102"
                                  : "101";
                        break;
                    }
                case "2":
                    {
                        tmpKmDm1 = (sSubCode == "25" || sSubCode == "27")
                                  ? "202"
                                  : "201";
                        break;
                    }
                case "5":
                    if (!bIsNewKM)
                    {
                        // Four-digit prefixes are tested before two-digit ones, so "5401" gives
                        // "505" even though it also starts with 54. "5601" gives "503", "5101"
                        // gives "502", and an unlisted prefix such as "5201" falls back to "501".
                        if (sSubCode4 == "5001")
                            tmpKmDm1 = "501";
                        else if (sSubCode4 == "5051")
                            tmpKmDm1 = "502";
                        else if (sSubCode4 == "5401")
                            tmpKmDm1 = "505";
                        else if (sSubCode4 == "5402")
                            tmpKmDm1 = "504";
                        else if (sSubCode4 == "5403")
                            tmpKmDm1 = "505";
                        else if (sSubCode4 == "5801")
                            tmpKmDm1 = "507";
                        else if (sSubCode == "51" || sSubCode == "53")
                            tmpKmDm1 = "502";
                        else if (sSubCode == "56")
                            tmpKmDm1 = "503";
                        else if (sSubCode == "57")
                            tmpKmDm1 = "504";
                        else
                            tmpKmDm1 = "501";
                    }
                    else
                    {
                        // Under bIsNewKM every 5 code gets "401" unless a name rule below changes
                        // it.
                        tmpKmDm1 = "401";
                    }
                    break;
                case "3":
                case "4":
                    if (bIsNewKM)
                    {
                        // tmpKmDm1 still holds the first digit here: with new accounts 3 gives
                        // "701" and 4 gives "301"; otherwise "01" is appended, giving "301" or
                        // "401".
                        tmpKmDm1 = (tmpKmDm1 == "3") ? "701" : "301";
                    }
                    else
                    {
                        tmpKmDm1 = tmpKmDm1 + "01";
                    }
                    break;
                case "6":
                    if (sKMMC.IndexOf("公允价值变动损益") >= 0 || sKMMC.IndexOf("投资收益") >= 0 || sKMMC.IndexOf("资产处置损益") >= 0 || sKMMC.IndexOf("其他收益") >= 0 || sKMMC.IndexOf("营业外收入") >= 0)
                        tmpKmDm1 = "502";
                    else if (sKMMC.IndexOf("主营业务收入") >= 0 || sKMMC.IndexOf("其他业务收入") >= 0)
                        tmpKmDm1 = "501"; //收入
                    else if (sKMMC.IndexOf("主营业务成本") >= 0 || sKMMC.IndexOf("其他业务成本") >= 0 || sKMMC.IndexOf("税金及附加") >= 0)
                        tmpKmDm1 = "505"; //成本
                    else if (sKMMC.IndexOf("资产减值损失") >= 0 || sKMMC.IndexOf("营业外支出") >= 0)
                        tmpKmDm1 = "504"; //支出
                    else if (sKMMC.IndexOf("所得税") >= 0 || sKMMC.IndexOf("当期所得税费用") >= 0 || sKMMC.IndexOf("递延所得税费用") >= 0)
                        tmpKmDm1 = "507"; //所得税费用
                    else if (sKMMC.IndexOf("以前年度损益调整") >= 0)
                        tmpKmDm1 = "506"; //以前年度损益调整
                    else
                        tmpKmDm1 = "503"; //费用
                    break;
                default:
                    tmpKmDm1 = tmpKmDm1 + "01";
                    break;
            }
            #region 特殊处理
            if (sKMMC.IndexOf("长期应付款") >= 0 || sKMMC.IndexOf("长期借款") >= 0 || sKMMC.IndexOf("应付债券") >= 0 ||
                sKMMC.IndexOf("长期应付款") >= 0 || sKMMC.IndexOf("未确认融资费用") >= 0 || sKMMC.IndexOf("专项应付款") >= 0 || sKMMC.IndexOf("预计负债") >= 0 || sKMMC.IndexOf("递延所得税负债") >= 0)
                tmpKmDm1 = "202"; //负债
            else if (sKMMC.IndexOf("主营业务收入") >= 0)
                tmpKmDm1 = "501"; //收入
            else if (sKMMC.IndexOf("其他业务收入") >= 0 || sKMMC.IndexOf("投资收益") >= 0 || sKMMC.IndexOf("营业外收入") >= 0)
                tmpKmDm1 = "502"; //收益
            else if (sKMMC.IndexOf("销售费用") >= 0 || sKMMC.IndexOf("管理费用") >= 0 || sKMMC.IndexOf("财务费用") >= 0 || sKMMC.IndexOf("营业费用") >= 0)
                tmpKmDm1 = "503"; //费用
            else if (sKMMC.IndexOf("营业外支出") >= 0 || sKMMC.IndexOf("其他业务支出") >= 0)
                tmpKmDm1 = "504"; //支出
            else if (sKMMC.IndexOf("主营业务成本") >= 0 || sKMMC.IndexOf("其他业务成本") >= 0 || sKMMC.IndexOf("税金及附加") >= 0)
                tmpKmDm1 = "505"; //成本
            else if (sKMMC.IndexOf("以前年度损益调整") >= 0)
                tmpKmDm1 = "506"; //以前年度损益调整
            else if (sKMMC.IndexOf("所得税") >= 0)
                tmpKmDm1 = "507"; //所得税费用(损失以“-”号填列 )----实际为损失时取负值

            if (sKMMC.IndexOf("其他业务收入") >= 0)
                tmpKmDm1 = "501"; //其他业务收入
            else if (sKMMC.IndexOf("长期股权投资") >= 0 || sKMMC.IndexOf("长期债券投资") >= 0 || sKMMC.IndexOf("长期投资减值准备") >= 0 || sKMMC.IndexOf("委托贷款") >= 0 || sKMMC.IndexOf("递延所得税资产") >= 0)
                tmpKmDm1 = "102"; //长期投资
            else if (sKMMC.IndexOf("其他业务支出") >= 0)
                tmpKmDm1 = "505";
            else if (sKMMC.IndexOf("递延税款") >= 0)
                tmpKmDm1 = "202"; //负债
            #endregion
            return tmpKmDm1;
        }

        /// <summary>
        /// Unlike the two methods above, this one starts from an empty string and has only one
        /// keyword chain, chosen by bIsNewKM. Codes starting with 6 or higher, and 5 codes without
        /// bIsNewKM, return "" unless the name matches a keyword. For example, "6711" named 其他
        /// returns "".
        /// </summary>
        public static string NewGetKMLBByKMDM(string sKMDM, string sKMMC, bool bIsNewKM = false)
        {
            string kmlb = "";

            string sSubCode = string.Empty;
            string sSubCode4 = string.Empty;
            // The code must have at least two characters, and int.Parse below needs both to be
            // digits for codes starting with 1 or 2, or it throws FormatException.
            sSubCode = sKMDM.Substring(0, 2);
            if (sKMDM.Length > 3) sSubCode4 = sKMDM.Substring(0, 4);
            string kmlx = sKMDM.Substring(0, 1);
            switch (kmlx)
            {
                case "1"://资产类
                    // Comparing numbers gives the same split as the list in the other methods,
                    // because a prefix starting with 1 falls in 10 to 19.
                    if (int.Parse(sSubCode) >= 15)
                        kmlb = "102";
                    else
                        kmlb = "101";
                    break;
                case "2"://负债类
                    // Any prefix from 25 to 29 gives "202", so "2601" gives "202" here but "201"
                    // from GetKMLBByKMDM when no name rule applies.
                    if (int.Parse(sSubCode) >= 25)
                        kmlb = "202";
                    else
                        kmlb = "201";
                    break;
                case "3"://权益类
                    if (bIsNewKM)
                        kmlb = "701";
                    else
                        kmlb = "301";
                    break;
                case "4"://成本类
                    if (bIsNewKM)
                        kmlb = "301";
                    else
                        kmlb = "401";
                    break;
                case "5"://损益类
                    if (bIsNewKM)
                        kmlb = "401";
                    break;
            }

            if (bIsNewKM)
            {
                //收入
                if (sKMMC.IndexOf("主营业务收入") >= 0 || sKMMC.IndexOf("其他业务收入") >= 0)
                    kmlb = "501";
                //收益
                else if (sKMMC.IndexOf("公允价值变动损益") >= 0 || sKMMC.IndexOf("投资收益") >= 0 || sKMMC.IndexOf("资产处置损益") >= 0 || sKMMC.IndexOf("其他收益") >= 0 || sKMMC.IndexOf("营业外收入") >= 0)
                    kmlb = "502";
                //费用
                else if (sKMMC.IndexOf("销售费用") >= 0 || sKMMC.IndexOf("管理费用") >= 0 || sKMMC.IndexOf("财务费用") >= 0 || sKMMC.IndexOf("营业费用") >= 0)
                    kmlb = "503";
                //支出
                else if (sKMMC.IndexOf("营业外支出") >= 0 || sKMMC.IndexOf("资产减值损失") >= 0)
                    kmlb = "504";
                //成本
                else if (sKMMC.IndexOf("主营业务成本") >= 0 || sKMMC.IndexOf("其他业务成本") >= 0 || sKMMC.IndexOf("税金及附加") >= 0 || sKMMC.IndexOf("其他业务支出") >= 0)
                    kmlb = "505";
                //以前年度损益调整
                else if (sKMMC.IndexOf("以前年度损益调整") >= 0)
                    kmlb = "506";
                //所得税费用(损失以“-”号填列 )----实际为损失时取负值
                else if (sKMMC.IndexOf("所得税") >= 0 || sKMMC.IndexOf("所得税费用") >= 0 || sKMMC.IndexOf("当期所得税费用") >= 0 || sKMMC.IndexOf("递延所得税费用") >= 0)
                    kmlb = "507";
            }
            else
            {
                //收入
                if (sKMMC.IndexOf("主营业务收入") >= 0)
                    kmlb = "501";
                //收益
                else if (sKMMC.IndexOf("其他业务收入") >= 0 || sKMMC.IndexOf("投资收益") >= 0 || sKMMC.IndexOf("营业外收入") >= 0)
                    kmlb = "502";
                //费用
                else if (sKMMC.IndexOf("销售费用") >= 0 || sKMMC.IndexOf("管理费用") >= 0 || sKMMC.IndexOf("财务费用") >= 0 || sKMMC.IndexOf("营业费用") >= 0)
                    kmlb = "503";
                //支出
                else if (sKMMC.IndexOf("营业外支出") >= 0 || sKMMC.IndexOf("其他业务支出") >= 0)
                    kmlb = "504";
                //成本
                else if (sKMMC.IndexOf("主营业务成本") >= 0 || sKMMC.IndexOf("其他业务成本") >= 0 || sKMMC.IndexOf("税金及附加") >= 0 || sKMMC.IndexOf("其他业务支出") >= 0)
                    kmlb = "505";
                //以前年度损益调整
                else if (sKMMC.IndexOf("以前年度损益调整") >= 0)
                    kmlb = "506";
                //所得税费用(损失以“-”号填列 )----实际为损失时取负值
                else if (sKMMC.IndexOf("所得税") >= 0 || sKMMC.IndexOf("所得税费用") >= 0 || sKMMC.IndexOf("当期所得税费用") >= 0 || sKMMC.IndexOf("递延所得税费用") >= 0)
                    kmlb = "507";
            }
            return kmlb;
        }
        /// <summary>
        /// 判断是否包含衍生工具、套期工具、被套期项目科目
        /// </summary>
        /// <param name="iA"></param>
        /// <param name="FieldCode">科目代码</param>
        /// <param name="FieldName">科目名称</param>
        /// <returns></returns>
        public static bool SubjectOfVerification(JArray iA, string FieldCode, string FieldName)
        {
            // Returns true at the first account whose code starts with 3 and whose name equals one
            // of the three names exactly; "衍生工具-期货" does not count. An empty array gives false.
            bool flag = false;
            for (int i = 0; i < iA.Count; i++)
            {
                // Every element must be a JObject that has both fields, and its code must not be
                // empty, or the cast, the ToString call or Substring throws.
                JObject oAccount = (JObject)iA[i];
                string subj_code = oAccount[FieldCode].ToString();
                if (subj_code.Trim().Substring(0, 1).Trim().Equals("3"))
                {
                    string subj_name = oAccount[FieldName].ToString();
                    if (subj_name == "衍生工具" || subj_name == "套期工具" || subj_name == "被套期项目")
                    {
                        flag = true;
                        break;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// 向XML文件添加币别记录
        /// </summary>
        /// <param name="xmldoc">XML对象</param>
        /// <param name="FilePath">文件路径</param>
        /// <param name="FileName">文件名</param>
        /// <param name="oAccounts">科目列表Json数组</param>
        public static void AppendCurrencyToXML(XmlDocument xmldoc, string FilePath, string FileName, JArray oAccounts)
        {
            // The path is joined by plain concatenation, so FilePath must end with a separator.
            // The file must already exist with an EXPDATA root, or root is null and the append
            // fails.
            xmldoc.Load(FilePath + FileName + ".xml");
            XmlNode root = xmldoc.SelectSingleNode("EXPDATA");//找到EXPDATA
            // Each call adds another CURFIELD node and CURRECORDS block to the saved file, so
            // calling it twice on the same file duplicates them.
            AppendXMLNode(xmldoc, root, "CURFIELD", CURFIELD);

            XmlElement ele = xmldoc.CreateElement("CURRECORDS");
            // Each record follows the CURFIELD order: code, name, 1 or 0 in the base-currency
            // column, then the conversion method, with a trailing tab. The same three records are
            // written whatever oAccounts holds.
            AppendXMLNode(xmldoc, ele, "CUR", "RMB\t人民币\t1\t*\t");
            AppendXMLNode(xmldoc, ele, "CUR", "USD\t美元\t0\t*\t");
            AppendXMLNode(xmldoc, ele, "CUR", "HKD\t港币\t0\t*\t");
            // The records element is filled while detached and then attached to the root, and the
            // save writes the result back over the file it was loaded from.
            root.AppendChild(ele);
            xmldoc.Save(FilePath + FileName + ".xml");
        }
    }
}
