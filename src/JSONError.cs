/*
 * A dialog that shows editable text and closes only once that text parses as a non-empty JSON
 * array or object. Until then, pressing the confirm button shows an error message box. The window
 * title appends Program.ACCTNAME.
 */
using System;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ObvaLor
{
    public class JSONError : Form
    {
        public RichTextBox richTextBox;
        private Button check_button;
        private IContainer components = null;

        public JSONError()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Preloads the text box with the given string so it can be corrected before it is checked.
        /// </summary>
        public JSONError(string s)
        {
            InitializeComponent();
            richTextBox.Text = s;
        }

        /// <summary>
        /// Each parse is tried separately because an object's text fails as an array and an array's
        /// text fails as an object. Only JsonReaderException is caught.
        /// </summary>
        private void check_Click(object sender, EventArgs e)
        {
            //判断是否为Object类型
            JArray jArrayO1 = new JArray();
            JObject jObjectO1 = new JObject();
            try
            {
                jArrayO1 = JArray.Parse(richTextBox.Text);
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                Console.Write("array is not ok!");
            }


            try
            {
                jObjectO1 = JObject.Parse(richTextBox.Text);
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                Console.Write("object is not ok!");
            }
            // Both values stay empty when neither parse succeeds, so "{}" or "[]" is rejected the
            // same as malformed text.
            if (jObjectO1.Count==0&& jArrayO1.LongCount()==0)
            {
                MessageBox.Show("用转换JSON报错", "错误提示");
            }
            else
            {
                this.Close();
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

        private void InitializeComponent()
        {
            this.richTextBox = new RichTextBox();
            this.check_button = new Button();
            this.SuspendLayout();
            // 
            // richTextBox
            // 
            this.richTextBox.Location = new Point(12, 3);
            this.richTextBox.Name = "richTextBox";
            this.richTextBox.Size = new Size(702, 294);
            this.richTextBox.TabIndex = 0;
            this.richTextBox.Text = "";
            // 
            // check_button
            // 
            this.check_button.Location = new Point(641, 303);
            this.check_button.Name = "check_button";
            this.check_button.Size = new Size(75, 23);
            this.check_button.TabIndex = 1;
            this.check_button.Text = "确认";
            this.check_button.UseVisualStyleBackColor = true;
            this.check_button.Click += new EventHandler(this.check_Click);
            // 
            // JSONError
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(726, 332);
            this.Controls.Add(this.check_button);
            this.Controls.Add(this.richTextBox);
            this.Name = "JSONError";
            this.Text = "转换账套字符存在问题（存在特殊字符）问题账套：" + Program.ACCTNAME;
            this.ResumeLayout(false);
        }
    }
}
