using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml;
using ObvaLor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObvaLor.Tests
{
    /// <summary>
    /// Starts the conversion-service stand-in on a free port of 127.0.0.1 with the data of
    /// stubs/ConvService/data, points Program.IP at it and exports into a folder of its own.
    /// </summary>
    public class ConvServiceFixture : IDisposable
    {
        public ConvService.Service Service;
        public string ExportDir;
        public string Url;

        public ConvServiceFixture()
        {
            // The exporters leave their replies open: as the program's App.config does, allow
            // more than the two connections a host gets by default.
            ServicePointManager.DefaultConnectionLimit = int.MaxValue;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            Service = new ConvService.Service(Url + "/", Path.Combine(RepoRoot(), "stubs", "ConvService", "data"));
            Service.Start();
            Program.IP = Url;
            ExportDir = Path.Combine(Path.GetTempPath(), "obvalor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ExportDir);
            MainConfig.FILE_PATH = ExportDir;
        }

        public static string RepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "ConvService")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        /// <summary>
        /// Logs in and exports one book as the main window does: the book is the row of the list
        /// whose name column is bookName. Gives the written file.
        /// </summary>
        public XmlDocument Export(IAcctExporter exporter, string user, string password, string bookName, string entno = "", string verifycode = "")
        {
            Assert.Equal("True", Answer(exporter, user, password, bookName, entno, verifycode));
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(ExportDir, user, bookName + ".xml"));
            return doc;
        }

        /// <summary>
        /// Logs in and exports one book as Export does, and gives the exporter's answer.
        /// </summary>
        public string Answer(IAcctExporter exporter, string user, string password, string bookName, string entno = "", string verifycode = "")
        {
            MainConfig.FILE_PATH = ExportDir;
            ListView lvAcct = new ListView();
            exporter.Login(user, password, ref lvAcct, entno, verifycode);
            ListViewItem item = lvAcct.Items.Cast<ListViewItem>().First(i => i.SubItems[2].Text == bookName);
            Program.CreateDirectoryIfNotExistsInCurrentFolder(user);
            string extInfo = item.SubItems.Count > 4 ? item.SubItems[4].Text : "";
            return exporter.ExportOneAcct(item.SubItems[3].Text, item.Text, bookName, extInfo);
        }

        /// <summary>
        /// The text of every element of that name, in file order.
        /// </summary>
        public static string[] Records(XmlDocument doc, string name)
        {
            return doc.GetElementsByTagName(name).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        /// <summary>
        /// The text of every element the XPath selects, in file order.
        /// </summary>
        public static string[] Rows(XmlDocument doc, string xpath)
        {
            return doc.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        /// <summary>
        /// The values of the one record of that name that starts with prefix.
        /// </summary>
        public static string[] Find(XmlDocument doc, string name, string prefix)
        {
            return Records(doc, name).Single(r => r.StartsWith(prefix)).Split('\t');
        }

        /// <summary>
        /// The text of the one element of that name, such as a header field.
        /// </summary>
        public static string Field(XmlDocument doc, string name)
        {
            return Records(doc, name).Single();
        }

        /// <summary>
        /// Shows the exporter's verify picture as the main window does and gives the code that
        /// the stand-in handed out from that pictures folder.
        /// </summary>
        public string ShowVerifyCode(IAcctExporter exporter, string folder)
        {
            PictureBox pbVerify = new PictureBox();
            Assert.True(exporter.DisplayVerifyPic(ref pbVerify));
            Assert.NotNull(pbVerify.Image);
            return Service.LastCode[folder];
        }

        public void Dispose()
        {
            Service.Stop();
        }
    }

    [CollectionDefinition("ConvService")]
    public class ConvServiceCollection : ICollectionFixture<ConvServiceFixture>
    {
    }
}
