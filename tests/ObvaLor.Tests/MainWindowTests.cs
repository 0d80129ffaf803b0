using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    [Collection("ConvService")]
    public class MainWindowTests : IDisposable
    {
        private readonly ConvServiceFixture fixture;
        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly string work;

        public MainWindowTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
            // The settings tab reads config.xml of the working directory: it names the export folder.
            work = Path.Combine(fixture.ExportDir, "work-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            File.WriteAllText(Path.Combine(work, "config.xml"), "<ROOT><FILE_SAVE_PATH>" + work + "</FILE_SAVE_PATH><DEBUG_NODE>false</DEBUG_NODE></ROOT>");
            Environment.CurrentDirectory = work;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDirectory;
            MainConfig.FILE_PATH = fixture.ExportDir;
        }

        /// <summary>
        /// Choose a service, log in with what the login dialog took, check a book and export: the
        /// file lands in the export folder with the data's records and the answer is logged.
        /// </summary>
        [Fact]
        public void LogsInListsBooksAndExportsTheCheckedOne()
        {
            Program.USERNAME = "common_user";
            Program.PASSWORD = "common_pass";
            using (Main main = new Main())
            {
                main.Show();
                Assert.Contains("CZYDExporter", FormDriver.Find<ComboBox>(main, "cbSoft").Items.Cast<object>());
                Assert.Contains("CYDZERPExporter", FormDriver.Find<ComboBox>(main, "cbSoft").Items.Cast<object>());
                FormDriver.Find<ComboBox>(main, "cbSoft").SelectedItem = "CZYDExporter";
                Assert.False(FormDriver.Find<PictureBox>(main, "pbVerify").Visible);
                FormDriver.Find<Button>(main, "btnLogin").PerformClick();

                ListView lvAcct = FormDriver.Find<ListView>(main, "lvAcct");
                Assert.Equal(new[] { "CM101", "CM102" }, lvAcct.Items.Cast<ListViewItem>().Select(i => i.Text));
                lvAcct.Items[0].Checked = true;
                FormDriver.Find<Button>(main, "btnExport").PerformClick();

                Assert.Contains("通用商贸公司：True", FormDriver.Find<RichTextBox>(main, "rhLog").Text);
                Assert.False(File.Exists(Path.Combine(work, "common_user", "通用服务公司.xml")));
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(work, "common_user", "通用商贸公司.xml"));
                Assert.Equal("账益达", doc.SelectSingleNode("/EXPDATA/SOFTNAME").InnerText);
                Assert.Equal(8, ConvServiceFixture.Records(doc, "VOUCHER").Length);
                Assert.Equal(11, ConvServiceFixture.Records(doc, "ACCT").Length);
            }
        }

        /// <summary>
        /// An exporter that asks for a verify code shows its picture; one that answers false or
        /// throws for it (some do) shows none.
        /// </summary>
        [Fact]
        public void ShowsTheVerifyPictureOnlyWhereTheExporterAsks()
        {
            using (Main main = new Main())
            {
                main.Show();
                ComboBox cbSoft = FormDriver.Find<ComboBox>(main, "cbSoft");
                PictureBox pbVerify = FormDriver.Find<PictureBox>(main, "pbVerify");
                cbSoft.SelectedItem = "CRYSExporter";
                Assert.True(pbVerify.Visible);
                Assert.NotNull(pbVerify.Image);
                cbSoft.SelectedItem = "CNMYExporter";
                Assert.False(pbVerify.Visible);
            }
        }
    }
}
