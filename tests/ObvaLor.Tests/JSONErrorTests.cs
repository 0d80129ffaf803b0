using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    [Collection("ConvService")]
    public class JSONErrorTests
    {
        private readonly ConvServiceFixture fixture;

        public JSONErrorTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// 快合财务's book "JSON问题账套" has an assist-item reply with a stray quote: the exporter
        /// opens JSONError with it. 确认 on the still-broken text shows the error and keeps the
        /// dialog open; on the mended text it closes and the export goes on with that text.
        /// </summary>
        [Fact]
        public void BrokenReply_IsMendedInTheDialogAndTheExportGoesOn()
        {
            bool errorShown = false, openAfterError = false;
            XmlDocument doc;
            using (new FormDriver()
                .On(f => f.Text == "错误提示", f => { errorShown = true; f.Close(); })
                .On(f => f is JSONError, f =>
                {
                    Button check = FormDriver.Find<Button>(f, "check_button");
                    check.PerformClick();
                    openAfterError = f.Visible;
                    RichTextBox text = ((JSONError)f).richTextBox;
                    text.Text = text.Text.Replace("\"供应商乙\"\"", "\"供应商乙\"");
                    check.PerformClick();
                }))
            {
                doc = fixture.Export(new CKHExporter(), "kh_user", "kh_pass", "JSON问题账套");
            }
            Assert.True(errorShown);
            Assert.True(openAfterError);
            Assert.Contains(ConvServiceFixture.Records(doc, "VOUCHER"), v => v.Contains("\tS01\t供应商乙\t"));
        }
    }
}
