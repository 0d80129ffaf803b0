/*
 * Main window that drives one exporter at a time. Choosing a software creates a fresh exporter and
 * shows its verification picture if it has one. Login fills the account list, and Export passes
 * each checked row to the same exporter instance. Row columns are read by index, so the column
 * order set in InitializeComponent is part of the contract with each exporter's Login.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ObvaLor
{
    /// <summary>
    /// 主界面：选择软件、登录取得账套列表、勾选账套导出；第二页为设置与自动测试
    /// </summary>
    public class Main : Form
    {
        /// <summary>
        /// Stays null until a software is picked, and both buttons do nothing while it is null.
        /// </summary>
        private IAcctExporter m_acctExporter;
        /// <summary>
        /// 程序中所有的导出类，按名称排序，与软件列表一一对应
        /// </summary>
        private readonly Type[] exporterTypes = typeof(IAcctExporter).Assembly.GetTypes()
            .Where(t => typeof(IAcctExporter).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
            .OrderBy(t => t.Name).ToArray();
        private TabControl tabControl1;
        private TabPage tabExport;
        private TabPage tabConfig;
        private MainConfig mainConfig1;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private ComboBox cbSoft;
        private TextBox txtUserName;
        private TextBox txtPassword;
        private TextBox txtEntNo;
        private TextBox txtVerifyCode;
        private PictureBox pbVerify;
        private ComboBox cbHisData;
        private Button btnLogin;
        private Button btnExport;
        private ListView lvAcct;
        private RichTextBox rhLog;
        private IContainer components = null;

        public Main()
        {
            InitializeComponent();
            // Names are added in exporterTypes order, so SelectedIndex in cbSoft directly indexes
            // exporterTypes.
            cbSoft.Items.AddRange(exporterTypes.Select(t => t.Name).ToArray());
            txtUserName.Text = Program.USERNAME;
            txtPassword.Text = Program.PASSWORD;
        }

        private void cbSoft_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each selection creates a new instance, which drops any login state the previous
            // exporter held. The account list is cleared because its rows belonged to the old
            // exporter.
            m_acctExporter = (IAcctExporter)Activator.CreateInstance(exporterTypes[cbSoft.SelectedIndex]);
            lvAcct.Items.Clear();
            ShowVerifyPic();
        }

        /// <summary>
        /// 需要验证码的软件显示验证码图片，其余不显示
        /// </summary>
        private void ShowVerifyPic()
        {
            bool bShow;
            try
            {
                // The exporter may load an image into the box. NotSupportedException and
                // NotImplementedException mean there is no picture, but any other exception
                // propagates.
                bShow = m_acctExporter.DisplayVerifyPic(ref pbVerify);
            }
            catch (NotSupportedException)
            {
                bShow = false;
            }
            catch (NotImplementedException)
            {
                bShow = false;
            }
            pbVerify.Visible = bShow;
        }

        private void pbVerify_Click(object sender, EventArgs e)
        {
            // Clicking the picture asks the exporter for a new one.
            ShowVerifyPic();
        }

        private void cbHisData_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Stores the chosen text, either 是 or 否, and nothing else. Until the user picks an
            // item, the combo box has no selection and Program.IsHisData is not changed.
            Program.IsHisData = cbHisData.Text;
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            if (m_acctExporter == null) return;
            lvAcct.Items.Clear();
            // Login is expected to fill lvAcct itself. An empty result means there is nothing to
            // log.
            string result = m_acctExporter.Login(txtUserName.Text, txtPassword.Text, ref lvAcct, txtEntNo.Text, txtVerifyCode.Text);
            // The log prefix is the exporter class name shown in cbSoft, not its SoftName.
            if (result != "") rhLog.AppendText(cbSoft.Text + "：" + result + "\n");
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            if (m_acctExporter == null) return;
            //写每个公司下载的账套
            Program.CreateDirectoryIfNotExistsInCurrentFolder(txtUserName.Text);
            foreach (ListViewItem item in lvAcct.CheckedItems)
            {
                // Column 4 is optional, and rows with four or fewer subitems pass "" as the extra
                // info.
                string extInfo = item.SubItems.Count > 4 ? item.SubItems[4].Text : "";
                // Arguments go in this order: user ID (column 3), account ID (column 0), account
                // name (column 2), then extra info. For a row "A1 | 1 | Demo | U9", the call is
                // ExportOneAcct("U9", "A1", "Demo", ""). An exception here leaves the remaining
                // checked rows unexported.
                string result = m_acctExporter.ExportOneAcct(item.SubItems[3].Text, item.Text, item.SubItems[2].Text, extInfo);
                rhLog.AppendText(item.SubItems[2].Text + "：" + result + "\n");
            }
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
        /// Column order in lvAcct fixes the SubItems indices that btnExport_Click reads. The window
        /// title appends Program.Versions.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new TabControl();
            this.tabExport = new TabPage();
            this.tabConfig = new TabPage();
            this.mainConfig1 = new MainConfig();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.cbSoft = new ComboBox();
            this.txtUserName = new TextBox();
            this.txtPassword = new TextBox();
            this.txtEntNo = new TextBox();
            this.txtVerifyCode = new TextBox();
            this.pbVerify = new PictureBox();
            this.cbHisData = new ComboBox();
            this.btnLogin = new Button();
            this.btnExport = new Button();
            this.lvAcct = new ListView();
            this.rhLog = new RichTextBox();
            this.SuspendLayout();
            // 
            // labels
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(20, 20);
            this.label1.Text = "软件：";
            this.label2.AutoSize = true;
            this.label2.Location = new Point(20, 55);
            this.label2.Text = "用户名：";
            this.label3.AutoSize = true;
            this.label3.Location = new Point(290, 55);
            this.label3.Text = "密码：";
            this.label4.AutoSize = true;
            this.label4.Location = new Point(20, 90);
            this.label4.Text = "企业编号：";
            this.label5.AutoSize = true;
            this.label5.Location = new Point(290, 90);
            this.label5.Text = "验证码：";
            this.label6.AutoSize = true;
            this.label6.Location = new Point(560, 20);
            this.label6.Text = "历史数据：";
            // 
            // cbSoft
            // 
            this.cbSoft.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbSoft.Location = new Point(95, 17);
            this.cbSoft.Name = "cbSoft";
            this.cbSoft.Size = new Size(180, 20);
            this.cbSoft.SelectedIndexChanged += new EventHandler(this.cbSoft_SelectedIndexChanged);
            // 
            // txtUserName / txtPassword / txtEntNo / txtVerifyCode
            // 
            this.txtUserName.Location = new Point(95, 52);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new Size(180, 21);
            this.txtPassword.Location = new Point(360, 52);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new Size(180, 21);
            this.txtEntNo.Location = new Point(95, 87);
            this.txtEntNo.Name = "txtEntNo";
            this.txtEntNo.Size = new Size(180, 21);
            this.txtVerifyCode.Location = new Point(360, 87);
            this.txtVerifyCode.Name = "txtVerifyCode";
            this.txtVerifyCode.Size = new Size(180, 21);
            // 
            // pbVerify
            // 
            this.pbVerify.Location = new Point(560, 80);
            this.pbVerify.Name = "pbVerify";
            this.pbVerify.Size = new Size(120, 36);
            this.pbVerify.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pbVerify.Visible = false;
            this.pbVerify.Click += new EventHandler(this.pbVerify_Click);
            // 
            // cbHisData
            // 
            this.cbHisData.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbHisData.Items.AddRange(new object[] { "是", "否" });
            this.cbHisData.Location = new Point(640, 17);
            this.cbHisData.Name = "cbHisData";
            this.cbHisData.Size = new Size(60, 20);
            this.cbHisData.SelectedIndexChanged += new EventHandler(this.cbHisData_SelectedIndexChanged);
            // 
            // btnLogin
            // 
            this.btnLogin.Location = new Point(720, 50);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new Size(90, 25);
            this.btnLogin.Text = "登录";
            this.btnLogin.UseVisualStyleBackColor = true;
            this.btnLogin.Click += new EventHandler(this.btnLogin_Click);
            // 
            // btnExport
            // 
            this.btnExport.Location = new Point(830, 50);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new Size(90, 25);
            this.btnExport.Text = "导出";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new EventHandler(this.btnExport_Click);
            // 
            // lvAcct
            // 
            this.lvAcct.CheckBoxes = true;
            this.lvAcct.Columns.Add("账套ID", 120);
            this.lvAcct.Columns.Add("序号", 50);
            this.lvAcct.Columns.Add("账套名称", 300);
            this.lvAcct.Columns.Add("用户ID", 120);
            this.lvAcct.Columns.Add("附加信息", 200);
            this.lvAcct.FullRowSelect = true;
            this.lvAcct.Location = new Point(20, 125);
            this.lvAcct.Name = "lvAcct";
            this.lvAcct.Size = new Size(940, 300);
            this.lvAcct.View = View.Details;
            // 
            // rhLog
            // 
            this.rhLog.Location = new Point(20, 435);
            this.rhLog.Name = "rhLog";
            this.rhLog.ReadOnly = true;
            this.rhLog.Size = new Size(940, 100);
            // 
            // tabExport
            // 
            this.tabExport.Controls.AddRange(new Control[] { this.label1, this.label2, this.label3, this.label4, this.label5, this.label6,
                this.cbSoft, this.txtUserName, this.txtPassword, this.txtEntNo, this.txtVerifyCode, this.pbVerify, this.cbHisData,
                this.btnLogin, this.btnExport, this.lvAcct, this.rhLog });
            this.tabExport.Name = "tabExport";
            this.tabExport.Text = "导出账套";
            // 
            // tabConfig
            // 
            this.mainConfig1.Location = new Point(0, 0);
            this.mainConfig1.Name = "mainConfig1";
            this.tabConfig.Controls.Add(this.mainConfig1);
            this.tabConfig.Name = "tabConfig";
            this.tabConfig.Text = "设置";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabExport);
            this.tabControl1.Controls.Add(this.tabConfig);
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Name = "tabControl1";
            // 
            // Main
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1000, 580);
            this.Controls.Add(this.tabControl1);
            this.Name = "Main";
            this.Text = "账套转换 " + Program.Versions;
            this.ResumeLayout(false);
        }
    }
}
