/*
 * A settings and self-test panel: it keeps an export folder in config.xml and replays a regression
 * run described in object.xml. For each product it picks an exporter by name, logs in, exports
 * each listed account, then compares each exported XML file under FILE_PATH\<user name>\ with a
 * reference copy under SourceFile\<product name>\. GetConfigInfo runs at construction, creating or
 * reading config.xml and setting the static FILE_PATH that Button1_Click later updates and the
 * test reads. Results go to rhText through LogAppend: red entries give the position and content of
 * a difference, and green entries mark an account that matched.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Runtime.CompilerServices;
using System.IO;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Web;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;

namespace ObvaLor
{
    public class MainConfig : UserControl
    {
        /// <summary>
        /// Replaced for each product in GetAcctList_Click; set to null when the product name
        /// matches no case.
        /// </summary>
        private IAcctExporter m_acctExporter;
        private Button button1;
        private Button button3;
        private TextBox textBox1;
        private Label label1;
        /// <summary>
        /// Log box for test results; written only through LogAppend.
        /// </summary>
        private RichTextBox rhText;
        private FolderBrowserDialog folderBrowserDialog1;
        private RichTextBox richTextBox1;
        private Label label4;
        private Button button4;
        private IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first because GetConfigInfo writes to textBox1.
        /// </summary>
        public MainConfig()
        {
            InitializeComponent();
            GetConfigInfo();
        }

        /// <summary>
        /// Relies on config.xml holding a FILE_SAVE_PATH element under its root, which
        /// GetConfigInfo creates at construction. The chosen folder is written to the file and also
        /// to FILE_PATH, so the next test run looks there without reloading.
        /// </summary>
        private void Button1_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                textBox1.Text = folderBrowserDialog1.SelectedPath;
                XDocument xd = XDocument.Load(CONFIG_FILE_PATH);
                XElement XD_root = xd.Root;
                XElement XD_save = XD_root.Element(SAVE_NODE);
                XD_save.SetValue(textBox1.Text);
                XD_root.Save(CONFIG_FILE_PATH);
                FILE_PATH = XD_save.Value;
            }
        }

        /// <summary>
        /// Text typed by hand into textBox1 is not saved to config.xml or FILE_PATH, so this opens
        /// whatever the box currently shows.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            Process.Start("explorer.exe", textBox1.Text);
        }

        /// <summary>
        /// All these paths are fixed from the process's current directory at the moment the control
        /// is constructed.
        /// </summary>
        public string CONFIG_FILE_PATH = Environment.CurrentDirectory + @"\config.xml";
        public string ROOT_NODE = "ROOT";
        public string SAVE_NODE = "FILE_SAVE_PATH";
        public string SAVE_DEBUG = "DEBUG_NODE";

        /// <summary>
        /// An existing file must contain FILE_SAVE_PATH under its root, or reading .Value throws. A
        /// missing file is created with the current directory as the save path and the debug flag
        /// set to false.
        /// </summary>
        public void GetConfigInfo()
        {
            if (File.Exists(CONFIG_FILE_PATH))
            {
                XDocument xd = XDocument.Load(CONFIG_FILE_PATH);
                XElement XD_root = xd.Root;
                XElement XD_save = XD_root.Element(SAVE_NODE);
                XElement XD_debug = XD_root.Element(SAVE_DEBUG);
                FILE_PATH = XD_save.Value;
                textBox1.Text = XD_save.Value;
            }
            else
            {
                XDocument xd = new XDocument();
                XElement xe_root = new XElement(ROOT_NODE);
                XElement xe_save = new XElement(SAVE_NODE);
                XElement xe_debug = new XElement(SAVE_DEBUG);
                xe_save.SetValue(Environment.CurrentDirectory);
                xe_debug.SetValue(false);
                xe_root.Add(xe_save);
                xe_root.Add(xe_debug);
                // Saving the root element writes it as the whole document, so the file holds ROOT
                // with its two children.
                xe_root.Save(CONFIG_FILE_PATH);
                textBox1.Text = xe_save.Value;
                FILE_PATH = xe_save.Value;
            }
        }

        /// <summary>
        /// Used with rhText.Invoke so LogAppend runs on the thread that owns the log box.
        /// </summary>
        public delegate void LogAppendDelegate(Color color, string text);
        
        /// <summary>
        /// The newline is appended before the colour is set, so each entry starts on a new line.
        /// Only the text appended after setting SelectionColor takes that colour.
        /// </summary>
        public void LogAppend(Color color, string text)
        {
            rhText.AppendText("\n");
            rhText.SelectionColor = color;
            rhText.AppendText(text);
        }

        /// <summary>
        /// Passed by ref to each exporter's Login and cleared at the start of every run.
        /// </summary>
        ListView lvAcct = new ListView();

        /// <summary>
        /// object.xml needs a root whose children each hold PRODUCTNAME, USERNAME, PASSWORD and
        /// ACCTS. ACCTS holds entries with ACCTID, ACCTNAME, USERID and EXTINFO. Any missing
        /// element makes the .Value read throw a NullReferenceException.
        /// </summary>
        public string TEST_FILE_PATH = Environment.CurrentDirectory + @"\object.xml";
        public string PRODUCTS_TEST = "PRODUCTS";
        public string PRODUCT_TEST = "PRODUCT";
        public string PRODUCTNAME_TEST = "PRODUCTNAME";
        public string USERNAME_TEST = "USERNAME";
        public string PASSWORD_TEST = "PASSWORD";
        public string ACCTS_ACCT = "ACCTS";
        public string ACCT_ACCT = "ACCT";
        public string ACCTID_ACCT = "ACCTID";
        public string ACCTNAME_ACCT = "ACCTNAME";
        public string USERID_ACCT = "USERID";
        public string EXTINFO_ACCT = "EXTINFO";
        public string SAVE_TEST = "PRODUCTNAME";
        public string UserName = "";
        public string PWD = "";
        /// <summary>
        /// Nothing here assigns entno or verifycode, so Login receives their initial values.
        /// </summary>
        public string entno = "";
        public string verifycode = "";
        public string userId = "";
        public string extInfo = "";
        public string bookId = "";
        public string AcctName = "";
        public string AcctNameTest = "";
        /// <summary>
        /// Static, so it is shared by every instance. It starts as the current directory and is
        /// overwritten by GetConfigInfo and Button1_Click.
        /// </summary>
        public static string FILE_PATH = Directory.GetCurrentDirectory();
        public int count = 0;
        
        /// <summary>
        /// Runs the whole regression: one login per product, one export per account, and one
        /// comparison per EXTINFO part. Missing export or reference files throw from
        /// XmlDocument.Load, and nothing here catches that.
        /// </summary>
        public void GetAcctList_Click(object sender, EventArgs e)
        {
            if (File.Exists(TEST_FILE_PATH))
            {
                lvAcct.Items.Clear();
                XDocument xd = XDocument.Load(TEST_FILE_PATH);
                XElement XD_root = xd.Root;

                IEnumerable<XElement> prs = XD_root.Elements();
                foreach (XElement pr in prs)
                {
                    XElement productname = pr.Element(PRODUCTNAME_TEST);
                    XElement username = pr.Element(USERNAME_TEST);
                    XElement pwd = pr.Element(PASSWORD_TEST);
                    // These fields keep only the latest product's credentials once the loop moves
                    // on.
                    UserName = username.Value;
                    PWD = pwd.Value;
                    // A name not listed here leaves no exporter, and the product is skipped.
                    switch (productname.Value)
                    {
                        case "账益达":
                            AcctNameTest = "账益达";
                            m_acctExporter = new CZYDExporter();
                            break;
                        case "亿企赢":
                            AcctNameTest = "亿企赢";
                            m_acctExporter = new CYQYExporter();
                            break;
                        case "柠檬云":
                            AcctNameTest = "柠檬云";
                            m_acctExporter = new CNMYExporter();
                            break;
                        case "账立得":
                            AcctNameTest = "账立得";
                            m_acctExporter = new CZLDExporter();
                            break;
                        case "芸豆":
                            AcctNameTest = "芸豆";
                            m_acctExporter = new CYDExporter();
                            break;
                        case "微宝(老版)":
                            AcctNameTest = "微宝(老版)";
                            m_acctExporter = new CWBExporter();
                            break;
                        case "橘子财税":
                            AcctNameTest = "橘子财税";
                            m_acctExporter = new CJZCSExporter();
                            break;
                        case "金财代账":
                            AcctNameTest = "金财代账";
                            m_acctExporter = new CYCSExporter();
                            break;
                        case "金财代账web":
                            AcctNameTest = "金财代账web";
                            m_acctExporter = new CJCDZExporter();
                            break;
                        case "解放君v4":
                            AcctNameTest = "解放君v4";
                            m_acctExporter = new CJFJExporter();
                            break;
                        case "解放君v5":
                            AcctNameTest = "解放君v5";
                            m_acctExporter = new CJFJV5Exporter();
                            break;
                        case "诺诺云代账":
                            AcctNameTest = "诺诺云代账";
                            m_acctExporter = new CNNYDZExporter();
                            break;
                        case "云账房(多年)":
                            AcctNameTest = "云账房(多年)";
                            m_acctExporter = new SCYZFExporter();
                            break;
                        case "云账房(分年)":
                            AcctNameTest = "云账房(分年)";
                            m_acctExporter = new CYZFExporter();
                            break;
                        case "云账房新版(多年)":
                            AcctNameTest = "云账房新版(多年)";
                            m_acctExporter = new PYZFExporter();
                            break;
                        // Creates the same exporter type as the previous case; only the label
                        // stored in AcctNameTest differs.
                        case "云账房新版(分年)":
                            AcctNameTest = "云账房新版(分年)";
                            m_acctExporter = new PYZFExporter();
                            break;
                        case "小蝶云":
                            AcctNameTest = "小蝶云";
                            m_acctExporter = new CXDYExporter();
                            break;
                        case "启明星":
                            AcctNameTest = "启明星";
                            m_acctExporter = new CQMXExporter();
                            break;
                        case "一诺代账":
                            AcctNameTest = "一诺代账";
                            m_acctExporter = new CYNExporter();
                            break;
                        case "云算盘":
                            AcctNameTest = "云算盘";
                            m_acctExporter = new PYSPExporter();
                            break;
                        case "快合财务":
                            AcctNameTest = "快合财务";
                            m_acctExporter = new CKHExporter();
                            break;
                        case "好会计":
                            AcctNameTest = "好会计";
                            m_acctExporter = new CHKJExporter();
                            break;
                        case "噼里啪会计":
                            AcctNameTest = "噼里啪会计";
                            m_acctExporter = new CPLPExporter();
                            break;
                        case "快账":
                            AcctNameTest = "快账";
                            m_acctExporter = new CKZExporter();
                            break;
                        case "财务管家":
                            AcctNameTest = "财务管家";
                            m_acctExporter = new CCWGJExporter();
                            break;
                        case "唯易":
                            AcctNameTest = "唯易";
                            m_acctExporter = new CWYExporter();
                            break;
                        default:
                            m_acctExporter = null;
                            break;
                    }
                    if (m_acctExporter == null)
                        continue;
                    // Logs in once per product; every account under its ACCTS then exports through
                    // this same exporter instance.
                    string result = m_acctExporter.Login(UserName, PWD, ref lvAcct, entno, verifycode);

                    XElement acct = pr.Element(ACCTS_ACCT);
                    IEnumerable<XElement> accts = acct.Elements();
                    // These flags are reset only per product, not per account. After one mismatch,
                    // no later account of the same product logs a pass.
                    string ReStr = "False";
                    bool B_AllEqual = true;
                    bool F_EqualityResult = true;
                    foreach (XElement acc in accts)
                    {
                        XElement acctid = acc.Element(ACCTID_ACCT);
                        XElement acctname = acc.Element(ACCTNAME_ACCT);
                        XElement userid = acc.Element(USERID_ACCT);
                        XElement extinfo = acc.Element(EXTINFO_ACCT);

                        AcctName = acctname.Value; 
                        bookId = acctid.Value;
                        userId = userid.Value;
                        extInfo = extinfo.Value;

                        //写每个公司下载的账套
                        Program.CreateDirectoryIfNotExistsInCurrentFolder(UserName);


                        // Only the exact string "True" counts as a successful export and leads to
                        // a comparison.
                        ReStr = m_acctExporter.ExportOneAcct(userId, bookId, AcctName, extInfo);
                        string AcctPath="";
                        string SourcePath="";
                        // An EXTINFO value with '*' gives one comparison per part. For example,
                        // "2021*2022" gives es = {"2021","2022"}, so AcctName-2021.xml and
                        // AcctName-2022.xml are compared. Without '*', es stays {"1"}, so the loop
                        // runs once with the plain AcctName.xml name.
                        string[] es = new string[] { "1" };
                        if (extInfo.Contains("*"))
                            es = extInfo.ToString().Split('*');
                        for(int g = 0; g < es.Length; g++)
                        {
                            LogAppendDelegate d = LogAppend;
                            if (ReStr == "True")
                            {
                                // The exported copy is read from FILE_PATH\<user name>\ and the
                                // reference from SourceFile\<product name>\ under the current
                                // directory.
                                AcctPath = FILE_PATH + @"\" + UserName + @"\";
                                SourcePath = System.Environment.CurrentDirectory + @"\SourceFile\" + productname.Value + @"\";
                                if (extInfo.Contains("*"))
                                {
                                    //单个账套
                                    AcctPath = AcctPath  + AcctName + "-" + es[g] + ".xml";
                                    SourcePath = SourcePath + AcctName + "-" + es[g] + ".xml";
                                }
                                else
                                {
                                    AcctPath = AcctPath + AcctName + ".xml";
                                    SourcePath = SourcePath + AcctName + ".xml";
                                }
                                
                                XmlDocument xmlTemp = new XmlDocument();
                                xmlTemp.Load(SourcePath);
                                // InnerXml is captured before the same XmlDocument is reloaded
                                // with the exported file.
                                string strTemp = xmlTemp.InnerXml;
                                xmlTemp.Load(AcctPath);
                                string strTemp1 = xmlTemp.InnerXml;
                                // Splitting at every closing-tag start cuts both documents into
                                // matching pieces. For example, "<A><B>x</B></A>" becomes
                                // "<A><B>x", "B>" and "A>". Pieces are compared by index.
                                string[] strArray = Regex.Split(strTemp, "</", RegexOptions.IgnoreCase);
                                string[] strArray1 = Regex.Split(strTemp1, "</", RegexOptions.IgnoreCase);
                                int PositioningLine = 3;
                                //判断账套是否存在不同
                                for (int count = 0; count < strArray.Count(); count++)
                                {
                                    // When the export has fewer pieces, the missing ones count as
                                    // mismatches. Extra trailing pieces in the export are never
                                    // visited because the loop is bounded by the reference.
                                    F_EqualityResult = count < strArray1.Length && strArray[count].Equals(strArray1[count]);
                                    if (strArray[count].Contains("<ACCTRECORDS>") == true
                                        || strArray[count].Contains("<CURRECORDS>") == true
                                        || strArray[count].Contains("<VOUCHERRECORDS>") == true
                                        || strArray[count].Contains("<BALRECORDS>") == true
                                        || strArray[count].Contains("<FIXEDASSETSRECORDS>") == true
                                        || strArray[count].Contains("<FIXEDASSETSGROUPRECORDS>") == true)
                                        PositioningLine = PositioningLine + 1;
                                    // The piece holding <VERSIONS> always counts as equal, so
                                    // version content never fails a test.
                                    if (strArray[count].Contains("<VERSIONS>") == true)
                                        F_EqualityResult = true;

                                    if (F_EqualityResult == false)
                                    {
                                        if (extInfo.Contains("*"))
                                        {
                                            // The reported content is the exported piece, or empty
                                            // when the export ran out of pieces.
                                            rhText.Invoke(d, Color.Red,
                                            AcctNameTest + "："+ AcctName + es[g] + "（发现异常）"
                                            + "\n【测试异常位置】：第" + (count + PositioningLine).ToString() + "行"
                                            + "\n【测试异常内容】：" +  (count < strArray1.Length ? strArray1[count] : "")
                                            + "\n");
                                        }
                                        else
                                        {
                                            rhText.Invoke(d, Color.Red,
                                            AcctNameTest + "：" + AcctName + "（发现异常）"
                                            + "\n【测试异常位置】：第" + (count + PositioningLine).ToString() + "行"
                                            + "\n【测试异常内容】：" + (count < strArray1.Length ? strArray1[count] : "")
                                            + "\n");
                                        }
                                        B_AllEqual = false;
                                    }
                                }
                                // F_EqualityResult holds only the last piece's result, while
                                // B_AllEqual records any earlier mismatch. A green pass needs both
                                // to be true.
                                if (F_EqualityResult == true && B_AllEqual == true)
                                {
                                    if (extInfo.Contains("*"))
                                    {
                                        rhText.Invoke(d, Color.Green,AcctNameTest + "：" + AcctName + es[g] + "（测试通过）" + "\n");
                                    }
                                    else
                                    {
                                        rhText.Invoke(d, Color.Green, AcctNameTest + "：" + AcctName + "（测试通过）" + "\n");
                                    }
                                }
                            }
                        }
                        
                        
                    }
                }
            }
            else
            {
                // Without object.xml, nothing runs and only this red notice is logged.
                LogAppendDelegate d = LogAppend;
                rhText.Invoke(d, Color.Red, "【请检查是否存在object.xml文件】" + " \n");
            }
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {

        }

        private void label4_Click(object sender, EventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The large button3 starts the test run, and richTextBox1 shows
        /// Program.Versions followed by a change note.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new Button();
            this.button3 = new Button();
            this.textBox1 = new TextBox();
            this.label1 = new Label();
            this.rhText = new RichTextBox();
            this.folderBrowserDialog1 = new FolderBrowserDialog();
            this.richTextBox1 = new RichTextBox();
            this.label4 = new Label();
            this.button4 = new Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new Point(441, 51);
            this.button1.Name = "button1";
            this.button1.Size = new Size(99, 23);
            this.button1.TabIndex = 8;
            this.button1.Text = "选择导出位置";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.Button1_Click);
            // 
            // button3
            // 
            this.button3.Location = new Point(25, 503);
            this.button3.Name = "button3";
            this.button3.Size = new Size(473, 38);
            this.button3.TabIndex = 11;
            this.button3.Text = "自动测试导出账套";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new EventHandler(this.GetAcctList_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new Point(24, 51);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new Size(392, 21);
            this.textBox1.TabIndex = 6;
            this.textBox1.TextChanged += new EventHandler(this.textBox1_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new Point(20, 16);
            this.label1.Name = "label1";
            this.label1.Size = new Size(154, 21);
            this.label1.TabIndex = 5;
            this.label1.Text = "设置文件保存位置：";
            // 
            // rhText
            // 
            this.rhText.Location = new Point(23, 338);
            this.rhText.Name = "rhText";
            this.rhText.Size = new Size(473, 159);
            this.rhText.TabIndex = 30;
            this.rhText.Text = "";
            // 
            // richTextBox1
            // 
            this.richTextBox1.Location = new Point(23, 116);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new Size(472, 203);
            this.richTextBox1.TabIndex = 40;
            this.richTextBox1.Text = Program.Versions + "\n\n版本更新日志：\n1、【R20220906-041】v转换器加多一个企账房版本 \n\n\n";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font("微软雅黑", 11F);
            this.label4.ForeColor = SystemColors.ControlText;
            this.label4.Location = new Point(19, 92);
            this.label4.Name = "label4";
            this.label4.Size = new Size(73, 20);
            this.label4.TabIndex = 41;
            this.label4.Text = "更新日志:";
            this.label4.Click += new EventHandler(this.label4_Click);
            // 
            // button4
            // 
            this.button4.Location = new Point(561, 51);
            this.button4.Name = "button4";
            this.button4.Size = new Size(110, 23);
            this.button4.TabIndex = 42;
            this.button4.Text = "打开所在文件夹";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new EventHandler(this.button4_Click);
            // 
            // MainConfig
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.button4);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.rhText);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label1);
            this.Name = "MainConfig";
            this.Size = new Size(992, 544);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
