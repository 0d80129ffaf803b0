using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 唯易会计 (etype 25): books W1 (新会计准则) and W2 (民间, AcctBackInfo 3), 2021-01 to 2021-02.
    /// </summary>
    [Collection("ConvService")]
    public class CWYExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public CWYExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Login_LeavesOutBooksNotStarted()
        {
            ListView lv = new ListView();
            // An empty string means the login worked. Each row is joined with "|" and lists the
            // book, its number, name and user, then the first and last period separated by a tab.
            // Only these two books are listed, so a book that has not started never shows up.
            Assert.Equal("", new CWYExporter().Login("wy_user", "wy_pass", ref lv, "", ""));
            Assert.Equal(new[] { "W1|1|唯易测试公司|WU1|202101\t202102", "W2|2|唯易民间组织|WU1|202101\t202102" },
                lv.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))));
        }

        [Fact]
        public void ExportOneAcct_WritesTheWholeBook()
        {
            XmlDocument doc = fixture.Export(new CWYExporter(), "wy_user", "wy_pass", "唯易测试公司");
            Assert.Equal("唯易会计", doc.SelectSingleNode("EXPDATA/SOFTNAME").InnerText);
            Assert.Equal("20210101", doc.SelectSingleNode("EXPDATA/STARTDATE").InnerText);
            Assert.Equal("2", doc.SelectSingleNode("EXPDATA/CURRPERIOD").InnerText);
            Assert.Equal("XKJ.Normal", doc.SelectSingleNode("EXPDATA/DBTYPE").InnerText);
            // Each level has a code width, so a level-1 code such as 1405 has 4 digits and a
            // level-2 code has 4 + 2 = 6.
            Assert.Equal("4,2", doc.SelectSingleNode("EXPDATA/ACCTACL").InnerText);

            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(10, acct.Length);
            Assert.Equal("1405\t1\t库存商品\t101\tD\t箱\tRMB\tTrue\tFalse\t存货\t", acct[4]);
            Assert.Equal("4001\t1\t实收资本\t301\tC\t\tRMB\tFalse\tFalse\t\t", acct[7]);

            string[] vouchers = ConvServiceFixture.Records(doc, "VOUCHER");
            Assert.Equal(8, vouchers.Length);
            // A price in E notation is read as a number; the item of an id is written with its size and unit.
            Assert.Equal("1\t2021-01-08\t记\t1\t购入打印纸\t1405\tRMB\t1\t1200.00\t1200.00\t0\t10\t120\t孙一\t周二\t吴三\t1\tTrue\t\t\t1\t存货\tCH01\t打印纸\tA4\t箱\t", vouchers[0]);
            // An empty ItemCode is taken from the name before "_", the name from after it.
            Assert.Equal("1\t2021-01-22\t记\t2\t销售收入\t1122\tRMB\t1\t5000.00\t5000.00\t0\t0\t0\t孙一\t周二\t吴三\t2\tTrue\t\t\t1\t客户\tKH01\t北方商行\t\t\t", vouchers[2]);
            // A line with no item leaves all six item columns empty and keeps the item count at 1.
            Assert.Equal("2\t2021-02-05\t记\t1\t支付办公费\t6602\tRMB\t1\t300.00\t300.00\t0\t0\t0\t孙一\t\t\t0\tFalse\t\t\t1\t\t\t\t\t\t", vouchers[4]);
            // No summary and a classed subject without an item: both get their markers.
            Assert.Equal("2\t2021-02-26\t记\t2\t摘要为空（请修改）\t1122\tRMB\t1\t5000.00\t0\t5000.00\t0\t0\t孙一\t\t\t1\tFalse\t\t\t4\t\t000\t空（请修改）\t\t\t", vouchers[7]);

            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            Assert.Equal(14, bal.Length);
            Assert.Equal("2021\t1\t1122\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t3000.00\t3000.00\t0\t0\t0\t0\t客户\tKH02\t南方商行\t\t\t", bal[4]);
            // The "*" row repeats the RMB row before it, so balances come in pairs and the indexes
            // step by two.
            Assert.Equal("2021\t1\t1405\t*\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1200.00\t1200.00\t10\t0\t0\t0\t存货\tCH01\t打印纸\tA4\t箱\t", bal[7]);
            // Here the credit balance stays negative in the credit columns, where the other
            // exporters write it positive.
            Assert.Equal("2021\t1\t4001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t-33200.00\t-33200.00\t0\t\t\t\t\t\t", bal[12]);

            Assert.Equal(new[] { "RMB\t人民币\tTrue\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));
            Assert.Equal("01\t电子设备\t平均年限法\t0.05\t", doc.SelectSingleNode("EXPDATA/FIXEDASSETSGROUPRECORDS/FIXEDASSETSGROUP").InnerText);
            // The monthly depreciation is 10000 × (1 − 0.05) / 60 = 158.33.
            Assert.Equal(new[] { "DZ01\t服务器\t01\t技术部\t20200301\t\t正常\t平均年限法\t60\t0.05\t1601\t1602\t6602\t10000\t0\t2000.00\t158.33\t" },
                ConvServiceFixture.Records(doc, "FIXEDASSETS"));
        }

        [Fact]
        public void ExportOneAcct_BackInfo3_WritesMFTypeAndCategories()
        {
            XmlDocument doc = fixture.Export(new CWYExporter(), "wy_user", "wy_pass", "唯易民间组织");
            // DBTYPE follows the book type, and a type-3 book gives MF instead of XKJ.
            Assert.Equal("MF.Normal", doc.SelectSingleNode("EXPDATA/DBTYPE").InnerText);
            // Categories now come from GetMFByKMDM: 4001 is 501 there, 301 in W1.
            Assert.Equal("4001\t1\t实收资本\t501\tC\t\tRMB\tFalse\tFalse\t\t", ConvServiceFixture.Records(doc, "ACCT")[7]);
        }
    }
}
