using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 浪潮云会计 (etype 31): book 401 of lcykj_user, periods 202012 to 202101; its replies are
    /// only found under the website (site31) that getacct names.
    /// </summary>
    [Collection("ConvService")]
    public class CLCYKJExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public CLCYKJExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        private XmlDocument ExportBook()
        {
            return fixture.Export(new CLCYKJExporter(), "lcykj_user", "lcykj_pass", "浪潮一号");
        }

        [Fact]
        public void Export_WritesEverySectionOfTheBook()
        {
            XmlDocument doc = ExportBook();

            Assert.Equal("浪潮云会计", ConvServiceFixture.Field(doc, "SOFTNAME"));
            Assert.Equal("20201201", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("12", ConvServiceFixture.Field(doc, "STARTPERIOD"));
            Assert.Equal("2021", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("1", ConvServiceFixture.Field(doc, "CURRPERIOD"));

            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(10, acct.Length);
            Assert.Equal("1001\t1\t库存现金\t101\tD\t\tRMB\tFalse\tFalse\t\t", acct[0]);
            Assert.Equal("2", ConvServiceFixture.Field(doc, "ACCTLEVEL"));
            Assert.Equal("4,2", ConvServiceFixture.Field(doc, "ACCTACL"));

            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t", "EUR\t欧元\t0\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));

            string[] vouchers = ConvServiceFixture.Records(doc, "VOUCHER");
            Assert.Equal(8, vouchers.Length);
            Assert.Equal("12\t2020-12-10\t记\t1\t销售商品\t1122\tRMB\t1\t2500\t2500\t0\t0\t0\t刘一\t陈二\t张三\t1\tTrue\t\t\t1\t客户\tC01\t东方公司\t\t\t", vouchers[0]);
            Assert.Equal("1\t2021-01-15\t记\t1\t出差报销\t660201\tRMB\t1\t380\t380\t0\t0\t0\t刘一\t陈二\t张三\t1\tTrue\t\t\t1\t\t\t\t\t\t", vouchers[4]);

            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            Assert.Equal(6, bal.Length);
            Assert.Equal("2020\t12\t1001\tRMB\t0\t0\t0\t0\t0\t0\t1620.00\t1620.00\t0\t0\t0\t0\t2000\t2000\t0\t0\t0\t0\t\t\t\t\t\t", bal[0]);
        }

        [Fact]
        public void Login_SkipsBooksWithAState()
        {
            ListView lv = new ListView();
            Assert.Equal("", new CLCYKJExporter().Login("lcykj_user", "lcykj_pass", ref lv, "", ""));
            ListViewItem[] items = lv.Items.Cast<ListViewItem>().ToArray();
            Assert.Equal(new[] { "401", "402", "404" }, items.Select(i => i.Text));
            Assert.Equal(new[] { "202012\t202101", "202101\t202101", "202101\t202101" }, items.Select(i => i.SubItems[4].Text));
        }

        [Fact]
        public void Export_WithACurrencyReplyThatIsNotJson_AnswersTheCurrencyStage()
        {
            // the currency reply of 浪潮三号 ends an object with a bare None
            Assert.Equal("币别data", fixture.Answer(new CLCYKJExporter(), "lcykj_user", "lcykj_pass", "浪潮三号"));
        }

        [Fact]
        public void Export_OfABookWithEmptyRepliesLeavesTheirSectionsOut()
        {
            XmlDocument doc = fixture.Export(new CLCYKJExporter(), "lcykj_user", "lcykj_pass", "浪潮二号");
            // a one-digit start month is padded
            Assert.Equal("20210101", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Single(ConvServiceFixture.Records(doc, "ACCT"));
            Assert.NotNull(doc.SelectSingleNode("EXPDATA/VOUCHERFIELD"));
            Assert.Empty(ConvServiceFixture.Records(doc, "VOUCHER"));
            Assert.Null(doc.SelectSingleNode("EXPDATA/CURFIELD"));
            Assert.Null(doc.SelectSingleNode("EXPDATA/BALFIELD"));
        }

        [Fact]
        public void Export_VoucherRules()
        {
            string[] vouchers = ConvServiceFixture.Records(ExportBook(), "VOUCHER");
            // the period rolls over from 12 to 1
            Assert.Equal(new[] { "12", "12", "12", "12", "1", "1", "1", "1" }, vouchers.Select(v => v.Split('\t')[0]).ToArray());
            // amounts and price come in hundredths, the quantity does not; blank entry number takes the position
            Assert.Equal("12\t2020-12-22\t记\t2\t购入商品\t1405\tRMB\t1\t1200.5\t1200.5\t0\t2\t600.25\t刘一\t陈二\t张三\t1\tTrue\t\t\t3\t\t\t\t\t\t", vouchers[2]);
            // a foreign line keeps its currency and rate
            Assert.Equal("1\t2021-01-28\t记\t2\t收欧元货款\t100201\tEUR\t7.9\t100\t790\t0\t0\t0\t刘一\t陈二\t张三\t1\tTrue\t\t\t1\t\t\t\t\t\t", vouchers[6]);
            // an unknown item (class*code) of an assisted account gets the placeholder 000
            Assert.Equal("客户\t000\t空（请修改）\t\t\t", string.Join("\t", vouchers[7].Split('\t').Skip(21)));
        }

        [Fact]
        public void Export_BalanceRules()
        {
            string[] bal = ConvServiceFixture.Records(ExportBook(), "BAL");
            // every row twice, the second with currency *; the row without a code is skipped
            Assert.Equal(new[] { "1001", "1001", "1122", "1122", "4001", "4001" }, bal.Select(b => b.Split('\t')[2]).ToArray());
            Assert.Equal(new[] { "RMB", "*", "RMB", "*", "RMB", "*" }, bal.Select(b => b.Split('\t')[3]).ToArray());
            // currency False is RMB; item looked up by class*code
            Assert.Equal("2020\t12\t1122\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t500\t500\t0\t0\t0\t0\t客户\tC02\t西方公司\t\t\t", bal[2]);
            // an opening credit balance comes in hundredths and is written negative
            Assert.Equal(new[] { "-2500", "-2500" }, bal[4].Split('\t').Skip(19).Take(2));
        }
    }
}
