using System.Windows.Forms;
using Xunit;

namespace ObvaLor.Tests
{
    public class JSONErrorTests
    {
        /// <summary>
        /// 确认 on text that is still not JSON shows the error and keeps the dialog open; on mended
        /// text the dialog closes and hands the mended text on.
        /// </summary>
        [Fact]
        public void Confirm_KeepsBrokenTextOpenAndClosesOnMendedText()
        {
            bool errorShown = false, openAfterError = false;
            using (JSONError dialog = new JSONError("[{\"a\":1},]x"))
            using (new FormDriver()
                .On(f => f.Text == "错误提示", f => { errorShown = true; f.Close(); })
                .On(f => f is JSONError, f =>
                {
                    Button check = FormDriver.Find<Button>(f, "check_button");
                    check.PerformClick();
                    openAfterError = f.Visible;
                    ((JSONError)f).richTextBox.Text = "[{\"a\":1}]";
                    check.PerformClick();
                }))
            {
                dialog.ShowDialog();
                Assert.True(errorShown);
                Assert.True(openAfterError);
                Assert.Equal("[{\"a\":1}]", dialog.richTextBox.Text);
            }
        }
    }
}
