using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 云会计 (etype 30): book 301 of yunkj_user, periods 202105 to 202106.
    /// </summary>
    [Collection("ConvService")]
    public class CYUNKJExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public CYUNKJExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The fixture asserts that the exporter answered "True" before the file is loaded, so a
        /// failed export stops the test there, not at a later field check.
        /// </summary>
        private XmlDocument ExportBook()
        {
            return fixture.Export(new CYUNKJExporter(), "yunkj_user", "yunkj_pass", "云会计一号");
        }

        [Fact]
        public void Export_WritesEverySectionOfTheBook()
        {
            XmlDocument doc = ExportBook();

            Assert.Equal("云会计", ConvServiceFixture.Field(doc, "SOFTNAME"));
            // a one-digit start month is padded
            Assert.Equal("20210501", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("5", ConvServiceFixture.Field(doc, "STARTPERIOD"));
            Assert.Equal("2021", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("6", ConvServiceFixture.Field(doc, "CURRPERIOD"));

            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            // The ten accounts are in file order, so the index-based checks in Export_AccountRules
            // depend on that order.
            Assert.Equal(10, acct.Length);
            Assert.Equal("1001\t1\t库存现金\t101\tD\t\tRMB\tFalse\tFalse\t\t", acct[0]);
            // Codes such as 1001 (width 4) and 100201 (4 + 2) give two levels and the widths
            // "4,2".
            Assert.Equal("2", ConvServiceFixture.Field(doc, "ACCTLEVEL"));
            Assert.Equal("4,2", ConvServiceFixture.Field(doc, "ACCTACL"));

            // no currency request: three fixed currencies
            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t", "USD\t美元\t0\t*\t", "JPY\t日元\t0\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));

            string[] vouchers = ConvServiceFixture.Records(doc, "VOUCHER");
            // Four lines in each of periods 5 and 6: index 0 is the first line of period 5 and
            // index 4 the first of period 6.
            Assert.Equal(8, vouchers.Length);
            Assert.Equal("5\t2021-05-20\t记\t1\t销售\t1122\tRMB\t1\t900.00\t900.00\t0\t0\t0\t周一\t吴二\t郑三\t3\tTrue\t\t\t1\t客户\tKH01\t甲客户\t\t\t", vouchers[0]);
            Assert.Equal("6\t2021-06-03\t记\t1\t付办公费\t6602\tRMB\t1\t120.00\t120.00\t0\t0\t0\t周一\t吴二\t郑三\t3\tTrue\t\t\t1\t\t\t\t\t\t", vouchers[4]);

            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            Assert.Equal(6, bal.Length);
            Assert.Equal("2021\t5\t1001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1500.00\t1500.00\t0\t0\t0\t0\t\t\t\t\t\t", bal[0]);

            // The export of this book has no FIXEDASSETSRFIELD element under EXPDATA.
            Assert.Null(doc.SelectSingleNode("EXPDATA/FIXEDASSETSRFIELD"));
        }

        [Fact]
        public void Login_SkipsBooksWithAStateAndDefaultsTheCurrentPeriod()
        {
            ListView lv = new ListView();
            // An empty answer means the login succeeded; this service takes no enterprise number
            // and no verify code.
            Assert.Equal("", new CYUNKJExporter().Login("yunkj_user", "yunkj_pass", ref lv, "", ""));
            ListViewItem[] items = lv.Items.Cast<ListViewItem>().ToArray();
            // Only books 301 and 303 are listed, and column 1 holds their numbers 1 and 3.
            Assert.Equal(new[] { "301", "303" }, items.Select(i => i.Text));
            Assert.Equal(new[] { "1", "3" }, items.Select(i => i.SubItems[1].Text));
            // Column 4 joins the start and current periods with a tab; the fixture passes it to
            // ExportOneAcct as extInfo, which bounds the export to 202105 to 202106. Book 303
            // shows 202201 twice.
            Assert.Equal("202105\t202106", items[0].SubItems[4].Text);
            Assert.Equal("202201\t202201", items[1].SubItems[4].Text);
        }

        [Fact]
        public void Export_AccountRules()
        {
            string[] acct = ConvServiceFixture.Records(ExportBook(), "ACCT");
            // own currency kept, blank currency is RMB; Y marks quantity; only 其他往来 marks the flag
            Assert.Equal("100201\t2\t建设银行\t101\tD\t\tUSD\tFalse\tFalse\t\t", acct[2]);
            Assert.Equal("1122\t1\t应收账款\t101\tD\t\tRMB\tFalse\tFalse\t客户\t", acct[3]);
            Assert.Equal("1221\t1\t其他应收款\t101\tD\t\tRMB\tFalse\tTrue\t其他往来\t", acct[4]);
            Assert.Equal("1403\t1\t原材料\t101\tD\t千克\tRMB\tTrue\tFalse\t\t", acct[5]);
            Assert.Equal("2202\t1\t应付账款\t201\tC\t\tRMB\tFalse\tFalse\t供应商\t", acct[6]);
            Assert.Equal("4001\t1\t实收资本\t301\tC\t\tRMB\tFalse\tFalse\t\t", acct[7]);
        }

        [Fact]
        public void Export_VoucherRules()
        {
            string[] vouchers = ConvServiceFixture.Records(ExportBook(), "VOUCHER");
            // Field 0 is the period, so the vouchers come ordered by period.
            Assert.Equal(new[] { "5", "5", "5", "5", "6", "6", "6", "6" }, vouchers.Select(v => v.Split('\t')[0]).ToArray());
            // quantity and price; blank entry number takes the position
            Assert.Equal("5\t2021-05-26\t记\t2\t购料\t1403\tRMB\t1\t400.00\t400.00\t0\t20\t20.00\t周一\t吴二\t郑三\t3\tTrue\t\t\t3\t\t\t\t\t\t", vouchers[2]);
            // item looked up by class*name
            Assert.Equal("4\t供应商\tGY01\t乙供应商\t\t\t", string.Join("\t", vouchers[3].Split('\t').Skip(20)));
            // a foreign line keeps its currency, rate and amount
            Assert.Equal("6\t2021-06-03\t记\t1\t付办公费\t100201\tUSD\t6.4\t18.75\t0\t120.00\t0\t0\t周一\t吴二\t郑三\t3\tTrue\t\t\t2\t\t\t\t\t\t", vouchers[5]);
            // an unknown item of an assisted account gets the placeholder 001
            Assert.Equal("客户\t001\t空（请修改）\t\t\t", string.Join("\t", vouchers[7].Split('\t').Skip(21)));
        }

        [Fact]
        public void Export_BalanceRules()
        {
            // Field 2 of a balance row is the account code, and field 3 is the currency.
            string[] bal = ConvServiceFixture.Records(ExportBook(), "BAL");
            // every row twice, the second with currency *; the row without a code is skipped
            Assert.Equal(new[] { "1001", "1001", "1122", "1122", "4001", "4001" }, bal.Select(b => b.Split('\t')[2]).ToArray());
            Assert.Equal(new[] { "RMB", "*", "RMB", "*", "RMB", "*" }, bal.Select(b => b.Split('\t')[3]).ToArray());
            // After the 22 leading columns (year, period, code, currency and the amounts), fields
            // 22 to 24 hold the item class, code and name of the assisted account.
            Assert.Equal("2021\t5\t1122\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t600.00\t600.00\t0\t0\t0\t0\t客户\tKH01\t甲客户\t\t\t", bal[2]);
            // an opening credit balance is written negative
            Assert.Equal(new[] { "-2100.00", "-2100.00" }, bal[4].Split('\t').Skip(19).Take(2));
        }
    }
}
