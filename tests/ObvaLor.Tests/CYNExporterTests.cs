using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 一诺代账 (etype 21): login lists the books, the export of one writes the whole file
    /// (stub data in stubs/ConvService/data/21).
    /// </summary>
    [Collection("ConvService")]
    public class CYNExporterTests
    {
        /// <summary>
        /// Besides logging in, the fixture uses this name as the subfolder of the export directory
        /// that the XML is read from.
        /// </summary>
        private const string User = "yn_user";
        private const string Password = "yn_pass";
        private readonly ConvServiceFixture fixture;

        public CYNExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Entry number and verify code are left at their empty defaults; the fixture first asserts
        /// that the exporter answered "True", so a failed export fails here before any file is
        /// read.
        /// </summary>
        private XmlDocument Export(string bookName)
        {
            return fixture.Export(new CYNExporter(), User, Password, bookName);
        }

        [Fact]
        public void Login_BlanksOddCharactersOfNames_AndKeepsTheBookDate()
        {
            ListView lv = new ListView();
            // An empty answer from Login is what the test takes as success.
            Assert.Equal("", new CYNExporter().Login(User, Password, ref lv, "", ""));

            ListViewItem[] items = lv.Items.Cast<ListViewItem>().ToArray();
            Assert.Equal(new[] { "Y401", "Y402" }, items.Select(i => i.Text).ToArray());
            // The space expected in the second name is what the blanking named in the test leaves
            // behind.
            Assert.Equal(new[] { "一诺测试公司", "一诺二号 公司" }, items.Select(i => i.SubItems[2].Text).ToArray());
            Assert.Equal(new[] { "YA401", "YA402" }, items.Select(i => i.SubItems[3].Text).ToArray());
            // The fixture hands this fifth column to ExportOneAcct as extra information, which is
            // how the book's start date reaches the export.
            Assert.Equal(new[] { "20210101", "20201201" }, items.Select(i => i.SubItems[4].Text).ToArray());
        }

        [Fact]
        public void Export_WritesHeaderAndAccountsOverThreeLevels()
        {
            XmlDocument doc = Export("一诺测试公司");

            Assert.Equal("小蝶云代帐", ConvServiceFixture.Field(doc, "SOFTNAME"));
            Assert.Equal("20210101", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("1", ConvServiceFixture.Field(doc, "STARTPERIOD"));
            Assert.Equal("2021", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("2", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            Assert.Equal("3", ConvServiceFixture.Field(doc, "ACCTLEVEL"));
            // One width per level: 4, 4+2=6 and 6+2=8 characters, matching 1001, 100201 and
            // 66020101 below.
            Assert.Equal("4,2,2", ConvServiceFixture.Field(doc, "ACCTACL"));
            Assert.Equal(new[]
            {
                "1001\t1\t库存现金\t101\tD\t\tRMB\tFalse\tFalse\t\t",
                "1002\t1\t银行存款\t101\tD\t\tRMB\tFalse\tFalse\t\t",
                "100201\t2\t工商银行\t101\tD\t\tRMB\tFalse\tFalse\t\t",
                "1122\t1\t应收账款\t101\tD\t\tRMB\tFalse\tFalse\t客户\t",
                "1405\t1\t库存商品\t101\tD\t件\tRMB\tTrue\tFalse\t\t",
                "2202\t1\t应付账款\t201\tC\t\tRMB\tFalse\tFalse\t供应商\t",
                "6602\t1\t管理费用\t503\tD\t\tRMB\tFalse\tFalse\t\t",
                "660201\t2\t办公费\t503\tD\t\tRMB\tFalse\tFalse\t\t",
                "66020101\t3\t文具\t503\tD\t\tRMB\tFalse\tFalse\t\t",
            }, ConvServiceFixture.Records(doc, "ACCT"));
            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));
        }

        [Fact]
        public void Export_WritesVoucherLines_NumberedPerVoucher_WithAssistFromTheAccountText()
        {
            XmlDocument doc = Export("一诺测试公司");

            Assert.Equal(new[]
            {
                "1\t2021-01-15\t记\t1\t收回货款\t100201\tRMB\t1\t1000.00\t1000.00\t0\t0\t0\t周会计\t吴主管\t吴主管\t1\tFalse\t\t\t1\t\t\t\t",
                // "code name_itemcode itemname" on an assist account
                "1\t2021-01-15\t记\t1\t收回货款\t1122\tRMB\t1\t1000.00\t0\t1000.00\t0\t0\t周会计\t吴主管\t吴主管\t1\tFalse\t\t\t2\t客户\tC001\t甲公司\t",
                // a credit quantity of 0 keeps the debit quantity
                "2\t2021-02-10\t记\t1\t购入商品\t1405\tRMB\t1\t800.00\t800.00\t0\t20\t40\t周会计\t吴主管\t吴主管\t2\tFalse\t\t\t1\t\t\t\t",
                "2\t2021-02-10\t记\t1\t空\t2202\tRMB\t1\t800.00\t0\t800.00\t0\t0\t周会计\t吴主管\t吴主管\t2\tFalse\t\t\t2\t供应商\tS001\t乙公司\t",
                // a new voucher number restarts the line numbers
                "2\t2021-02-20\t记\t2\t买文具\t66020101\tRMB\t1\t50.00\t50.00\t0\t0\t0\t周会计\t\t\t1\tFalse\t\t\t1\t\t\t\t",
                "2\t2021-02-20\t记\t2\t买文具\t1001\tRMB\t1\t50.00\t0\t50.00\t0\t0\t周会计\t\t\t1\tFalse\t\t\t2\t\t\t\t",
            }, ConvServiceFixture.Records(doc, "VOUCHER"));
        }

        [Fact]
        public void Export_WritesOpeningBalances_CreditTypeNegated()
        {
            // Records come in pairs per account, first with the currency code and then with "*",
            // so bal[4] and bal[6] are the first records of the third and fourth accounts.
            string[] bal = ConvServiceFixture.Records(Export("一诺测试公司"), "BAL");

            // four accounts twice, the row without code skipped
            Assert.Equal(8, bal.Length);
            Assert.Equal("2021\t1\t1001\tRMB\t300.00\t300.00\t0\t100.00\t100.00\t0\t0\t0\t0\t0\t0\t0\t1000.00\t1000.00\t0\t0\t0\t0\t\t\t\t", bal[0]);
            Assert.Equal("2021\t1\t1001\t*\t300.00\t300.00\t0\t100.00\t100.00\t0\t0\t0\t0\t0\t0\t0\t1000.00\t1000.00\t0\t0\t0\t0\t\t\t\t", bal[1]);
            // The 20 here, beside 800.00, is the opening quantity, carried only by the inventory
            // account 1405.
            Assert.Equal("2021\t1\t1405\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t800.00\t800.00\t20\t0\t0\t0\t\t\t\t", bal[4]);
            // ccodetype 0: the negative balance goes positive to the credit side
            Assert.Equal("2021\t1\t2202\tRMB\t200.00\t200.00\t0\t700.00\t700.00\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1500.00\t1500.00\t0\t\t\t\t", bal[6]);
        }

        [Fact]
        public void Export_OfABookAcrossTheYearEnd_RollsMonth13OverToJanuary()
        {
            // This book starts in December 2020, so its vouchers run across the year end.
            XmlDocument doc = Export("一诺二号 公司");

            Assert.Equal("20201201", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("12", ConvServiceFixture.Field(doc, "STARTPERIOD"));
            Assert.Equal("2021", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("1", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            string[] vouchers = ConvServiceFixture.Records(doc, "VOUCHER");
            // The first column is the period: December vouchers keep 12, and the following month,
            // reported as 13, is written as period 1 of 2021.
            Assert.Equal(new[] { "12", "12", "1", "1" }, vouchers.Select(v => v.Split('\t')[0]).ToArray());
            Assert.Equal(new[] { "2020-12-31", "2021-01-05" }, vouchers.Select(v => v.Split('\t')[1]).Distinct().ToArray());
            // the opening balances are those of this book
            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            Assert.StartsWith("2020\t12\t1001\tRMB\t", bal[0]);
            // Column 17 holds the debit-side balance, 1000.00 for the first book's 1001, so
            // 2600.00 shows the balances were read for this book and not reused from the other
            // one.
            Assert.Equal("2600.00", bal[0].Split('\t')[17]);
        }
    }
}
