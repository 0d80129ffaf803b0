/*
 * Drives the MainConfig settings control inside a shown host form and checks what it writes to
 * disk and logs. The constructor moves the process's current directory to a fresh folder, so the
 * config.xml, object.xml and SourceFile paths the control uses resolve there. Dispose moves it
 * back and resets the static MainConfig.FILE_PATH to the fixture's export folder for the next test
 * of the collection. Show must come before any click, and LogShows checks both the text and the
 * colour of the control's log.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// The settings tab: export folder in config.xml, 打开所在文件夹 and the self-test against
    /// reference files, each run in a working directory of its own.
    /// </summary>
    [Collection("ConvService")]
    public class MainConfigTests : IDisposable
    {
        private readonly ConvServiceFixture fixture;
        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly string work;
        /// <summary>
        /// MainConfig is a control, not a form, so it needs this host to be shown; Dispose disposes
        /// it.
        /// </summary>
        private readonly Form host = new Form();

        public MainConfigTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
            // The "N" format gives 32 hex digits without dashes, so every test instance starts
            // from an empty folder of its own.
            work = Path.Combine(fixture.ExportDir, "work-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            Environment.CurrentDirectory = work;
        }

        public void Dispose()
        {
            host.Dispose();
            Environment.CurrentDirectory = oldDirectory;
            MainConfig.FILE_PATH = fixture.ExportDir;
        }

        /// <summary>
        /// Showing the host creates the window handles and makes the buttons visible, and
        /// PerformClick does nothing on a button that cannot be selected.
        /// </summary>
        private MainConfig Show()
        {
            MainConfig config = new MainConfig();
            host.Controls.Add(config);
            host.Show();
            return config;
        }

        /// <summary>
        /// Only the first occurrence is checked, and it moves the log's selection; colours are
        /// compared as ARGB because Color equality also compares names.
        /// </summary>
        private static bool LogShows(RichTextBox log, string text, Color color)
        {
            int at = log.Text.IndexOf(text);
            if (at < 0) return false;
            log.Select(at, text.Length);
            return log.SelectionColor.ToArgb() == color.ToArgb();
        }

        [Fact]
        public void ChosenExportFolder_IsKeptInConfigAndTheNextExportGoesThere()
        {
            string chosen = Path.Combine(work, "chosen");
            Directory.CreateDirectory(chosen);
            MainConfig config = Show();
            Assert.True(File.Exists(Path.Combine(work, "config.xml")));
            ((FolderBrowserDialog)typeof(MainConfig).GetField("folderBrowserDialog1", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(config)).SelectedPath = chosen;
            // SelectedPath of the private dialog is preset above, so accepting the dialog that
            // button1 opens returns chosen.
            using (new FormDriver().On(f => f.Text == "Browse For Folder", f => ((Button)f.AcceptButton).PerformClick()))
                FormDriver.Find<Button>(config, "button1").PerformClick();

            // The next start reads it back.
            MainConfig.FILE_PATH = "";
            // With FILE_PATH cleared, the folder can only come from the config.xml written by the
            // click above.
            MainConfig next = new MainConfig();
            Assert.Equal(chosen, FormDriver.Find<TextBox>(next, "textBox1").Text);
            Assert.Equal(chosen, MainConfig.FILE_PATH);

            IAcctExporter exporter = new CZYDExporter();
            ListView lvAcct = new ListView();
            // Login fills lvAcct; item 1 is CM102, and its fourth sub-item, start and end period
            // joined by a tab, is ExportOneAcct's last argument.
            exporter.Login("common_user", "common_pass", ref lvAcct);
            Program.CreateDirectoryIfNotExistsInCurrentFolder("common_user");
            Assert.Equal("True", exporter.ExportOneAcct("CU9001", "CM102", "通用服务公司", lvAcct.Items[1].SubItems[4].Text));
            Assert.True(File.Exists(Path.Combine(chosen, "common_user", "通用服务公司.xml")));
        }

        [Fact]
        public void OpenFolder_StartsExplorerOnTheExportFolder()
        {
            // A wrapper before the explorer.exe stand-in on PATH records what it was given.
            string bin = Path.Combine(work, "bin");
            string record = Path.Combine(work, "explorer-arg.txt");
            Directory.CreateDirectory(bin);
            // The script writes its first argument to the record file, then hands it to the
            // repository's stubs/explorer program.
            File.WriteAllText(Path.Combine(bin, "explorer.exe"), "#!/bin/sh\necho \"$1\" > '" + record + "'\nexec '"
                + Path.Combine(ConvServiceFixture.RepoRoot(), "stubs", "explorer", "explorer.exe") + "' \"$1\"\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "explorer.exe")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // The ':' separator is the Unix form; bin goes first so this explorer.exe is found
            // before any other.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                MainConfig config = Show();
                FormDriver.Find<Button>(config, "button4").PerformClick();
                // The process starts asynchronously, so this waits up to 100 × 100 ms = 10 s for
                // the record.
                for (int i = 0; i < 100 && !File.Exists(record); i++) Thread.Sleep(100);
                // With a config.xml freshly written in this folder, the export folder is the
                // working directory, and button4 opens it.
                Assert.Equal(work, File.ReadAllText(record).Trim());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void SelfTest_PassesOnAMatchingReferenceAndPlacesAChange()
        {
            MainConfig config = Show();
            RichTextBox log = FormDriver.Find<RichTextBox>(config, "rhText");
            FormDriver.Find<Button>(config, "button3").PerformClick();
            // button3 runs the self-test; without object.xml in the working directory it only logs
            // this notice in red.
            Assert.True(LogShows(log, "【请检查是否存在object.xml文件】", Color.Red));

            // EXTINFO has the same tab-joined periods as the account list's fourth sub-item.
            File.WriteAllText(Path.Combine(work, "object.xml"), "<PRODUCTS><PRODUCT><PRODUCTNAME>账益达</PRODUCTNAME>"
                + "<USERNAME>common_user</USERNAME><PASSWORD>common_pass</PASSWORD><ACCTS><ACCT><ACCTID>CM101</ACCTID>"
                + "<ACCTNAME>通用商贸公司</ACCTNAME><USERID>CU9001</USERID><EXTINFO>2021-01\t2021-02</EXTINFO></ACCT></ACCTS>"
                + "</PRODUCT></PRODUCTS>");
            string reference = Path.Combine(work, "SourceFile", "账益达", "通用商贸公司.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(reference));
            // The reference is a fresh export of the same book, so the first comparison has to
            // match.
            fixture.Export(new CZYDExporter(), "common_user", "common_pass", "通用商贸公司").Save(reference);

            FormDriver.Find<Button>(config, "button3").PerformClick();
            Assert.True(LogShows(log, "账益达：通用商贸公司（测试通过）", Color.Green));
            Assert.DoesNotContain("发现异常", log.Text);

            File.WriteAllText(reference, File.ReadAllText(reference).Replace("通用商贸公司</COMANYNAME>", "别的公司</COMANYNAME>"));
            FormDriver.Find<Button>(config, "button3").PerformClick();
            Assert.True(LogShows(log, "账益达：通用商贸公司（发现异常）", Color.Red));
            Assert.Contains("【测试异常位置】：第4行\n【测试异常内容】：AISNAME><COMANYNAME>通用商贸公司\n", log.Text);

            // a reference longer than the export is a difference too
            log.Clear();
            // The element is added just before the closing tag, so every earlier line stays equal.
            File.WriteAllText(reference, File.ReadAllText(reference).Replace("</EXPDATA>", "<EXTRA>x</EXTRA></EXPDATA>"));
            FormDriver.Find<Button>(config, "button3").PerformClick();
            Assert.True(LogShows(log, "账益达：通用商贸公司（发现异常）", Color.Red));
        }
    }
}
