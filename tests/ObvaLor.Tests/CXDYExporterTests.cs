using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 小蝶云 (etype 19): login lists the enabled books, the export of one writes the whole file
    /// (stub data in stubs/ConvService/data/19).
    /// </summary>
    [Collection("ConvService")]
    public class CXDYExporterTests
    {
        private const string User = "xd_user";
        private const string Password = "xd_pass";
        private readonly ConvServiceFixture fixture;

        public CXDYExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        private XmlDocument Export(string bookName)
        {
            return fixture.Export(new CXDYExporter(), User, Password, bookName);
        }

        [Fact]
        public void Login_SkipsDisabledBooks()
        {
            ListView lv = new ListView();
            Assert.Equal("", new CXDYExporter().Login(User, Password, ref lv, "", ""));

            // X302 is missing from the list, and the numbers 1 and 3 show that the disabled book
            // in between was skipped.
            Assert.Equal(new[] { "X301", "X303" }, lv.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
            Assert.Equal(new[] { "1", "3" }, lv.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray());
            Assert.Equal(new[] { "AC301", "AC303" }, lv.Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text).ToArray());
        }

        [Fact]
        public void Export_WritesHeaderAccountsAndCurrencies()
        {
            XmlDocument doc = Export("小蝶测试公司");

            Assert.Equal("小蝶云代帐", ConvServiceFixture.Field(doc, "SOFTNAME"));
            Assert.Equal("20210101", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("1", ConvServiceFixture.Field(doc, "STARTPERIOD"));
            Assert.Equal("2021", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("2", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            // ACCTLEVEL has to match the number of widths in ACCTACL, which here is two.
            Assert.Equal("2", ConvServiceFixture.Field(doc, "ACCTLEVEL"));
            Assert.Equal("4,2", ConvServiceFixture.Field(doc, "ACCTACL"));
            Assert.Equal(new[]
            {
                "1001\t1\t库存现金\t101\tD\t\tRMB\tFalse\tFalse\t\t",
                "1002\t1\t银行存款\t101\tD\t\tRMB\tFalse\tFalse\t\t",
                "100201\t2\t工商银行\t101\tD\t\tRMB\tFalse\tFalse\t\t",
                "1122\t1\t应收账款\t101\tD\t\tRMB\tFalse\tTrue\t往来单位\t",
                "1405\t1\t库存商品\t101\tD\t\tRMB\tTrue\tTrue\t存货\t",
                "1601\t1\t固定资产\t102\tD\t\tRMB\tFalse\tFalse\t\t",
                "1602\t1\t累计折旧\t102\tC\t\tRMB\tFalse\tFalse\t\t",
                "2202\t1\t应付账款\t201\tC\t\tRMB\tFalse\tTrue\t往来单位\t",
                "6602\t1\t管理费用\t503\tD\t\tRMB\tFalse\tFalse\t\t",
                "660201\t2\t折旧费\t503\tD\t\tRMB\tFalse\tFalse\t\t",
                "660202\t2\t办公费\t503\tD\t\tRMB\tFalse\tTrue\t部门\t",
            }, ConvServiceFixture.Records(doc, "ACCT"));
            // This exporter marks the currency with 1 or 0, where CWYExporter writes True.
            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t", "USD\t美元\t0\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));
        }

        [Fact]
        public void Export_WritesVouchers_SortedByAccount_DatedEightHoursLater()
        {
            XmlDocument doc = Export("小蝶测试公司");

            // 100201 comes before 1122, so the lines are sorted by the text of the code and not by
            // its value. The time is shifted by eight hours, so 16:00 UTC becomes 00:00 on the
            // next day, while 15:59:59 becomes 23:59:59 on the same day.
            Assert.Equal(new[]
            {
                // entries sorted by account code; 16:00 UTC is the next day
                "1\t2021-01-15\t记\t1\t收回货款\t100201\tRMB\t1\t1000.00\t1000.00\t0\t0\t0\t陈会计\t陈会计\t陈会计\t2\tFalse\t\t\t1\t\t\t\t\t\t",
                // item found by its code among the assist items
                "1\t2021-01-15\t记\t1\t收回货款\t1122\tRMB\t1\t1000.00\t0\t1000.00\t0\t0\t陈会计\t陈会计\t陈会计\t2\tFalse\t\t\t2\t往来单位\tKH01\t甲公司\t\t\t",
                "2\t2021-02-10\t记\t1\t计提折旧\t1602\tRMB\t1\t500.00\t0\t500.00\t0\t0\t王出纳\t王出纳\t王出纳\t0\tFalse\t\t\t1\t\t\t\t\t\t",
                "2\t2021-02-10\t记\t1\t计提折旧\t660201\tRMB\t1\t500.00\t500.00\t0\t0\t0\t王出纳\t王出纳\t王出纳\t0\tFalse\t\t\t2\t\t\t\t\t\t",
                // 15:59:59 UTC stays on its day; inventory account without item gets placeholders
                "2\t2021-02-19\t转\t2\t空\t1405\tRMB\t1\t800.00\t800.00\t0\t20\t40\t王出纳\t王出纳\t王出纳\t0\tFalse\t\t\t1\t存货\t000\t名称暂无（请修改）\t\t\t",
                "2\t2021-02-19\t转\t2\t购入商品\t2202\tRMB\t1\t800.00\t0\t800.00\t0\t0\t王出纳\t王出纳\t王出纳\t0\tFalse\t\t\t2\t往来单位\tGY01\t乙供应商\t\t\t",
            }, ConvServiceFixture.Records(doc, "VOUCHER"));
        }

        [Fact]
        public void Export_WritesBalancesPerItem_AndFixedAssetsWithTheirAccounts()
        {
            XmlDocument doc = Export("小蝶测试公司");
            string[] bal = ConvServiceFixture.Records(doc, "BAL");

            // 8 rows twice, and two more for the inventory account's empty item
            Assert.Equal(18, bal.Length);
            // Every balance is written twice, first in its currency and then as "*", with the same
            // figures.
            Assert.Equal("2021\t1\t1001\tRMB\t300.00\t300.00\t0\t100.00\t100.00\t0\t0\t0\t0\t0\t0\t0\t1000.00\t1000.00\t0\t0\t0\t0\t\t\t\t", bal[0]);
            Assert.Equal("2021\t1\t1001\t*\t300.00\t300.00\t0\t100.00\t100.00\t0\t0\t0\t0\t0\t0\t0\t1000.00\t1000.00\t0\t0\t0\t0\t\t\t\t", bal[1]);
            // the two customers of 1122 stay apart
            Assert.EndsWith("\t1200.00\t1200.00\t0\t0\t0\t0\t往来单位\tKH01\t甲公司\t", bal[4]);
            Assert.EndsWith("\t800.00\t800.00\t0\t0\t0\t0\t往来单位\tKH02\t丙公司\t", bal[6]);
            // Here the empty item becomes 0 and 空, while a voucher line with no item gets 000 and
            // 名称暂无（请修改）.
            Assert.Equal("2021\t1\t1405\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t800.00\t800.00\t0\t0\t0\t0\t存货\t0\t空\t", bal[10]);
            Assert.Equal("2021\t1\t1405\t*\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t800.00\t800.00\t0\t0\t0\t0\t存货\t0\t空\t", bal[11]);
            // credit account: the end balance on the opening credit side
            Assert.Equal("2021\t1\t2202\tRMB\t0\t0\t0\t500.00\t500.00\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1500.00\t1500.00\t0\t往来单位\tGY01\t乙供应商\t", bal[16]);

            // GD001 depreciates 7200 × 0.95 / 36 = 190.00 a month, and 6 months give 1140.00.
            // GD002 depreciates 3000 × 0.96 / 60 = 48.00 a month, and 24 months give 1152.00.
            Assert.Equal(new[]
            {
                "GD001\t电脑\t电子设备\t公司\t2020-06-15\t\t正常使用\t平均年限法\t36\t0.05\t1601\t1602\t660201\t7200.00\t6\t1140.00\t190.00\t",
                "GD002\t仓库货架\t仓储设备\t公司\t2019-03-01\t\t正常使用\t平均年限法\t60\t0.04\t1601\t1602\t660201\t3000.00\t24\t1152.00\t48.00\t",
            }, ConvServiceFixture.Records(doc, "FIXEDASSETS"));
            // unknown class: "0" and its row number
            Assert.Equal(new[] { "05\t电子设备\t平均年限法\t0.05", "02\t仓储设备\t平均年限法\t0.04" },
                doc.SelectNodes("EXPDATA/FIXEDASSETSGROUPRECORDS/FIXEDASSETSGROUP").Cast<XmlNode>().Select(n => n.InnerText).ToArray());
        }

        [Fact]
        public void Export_OfABookAcrossTheYearEnd_RollsOverAndSkipsAnEmptyMonth()
        {
            XmlDocument doc = Export("小蝶跨年公司");

            Assert.Equal("20201201", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("12", ConvServiceFixture.Field(doc, "STARTPERIOD"));
            // The book starts in 2020-12, and the current period 1 falls in 2021, after the
            // roll-over.
            Assert.Equal("1", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            // 2020-12 has one voucher, 2021-01 (after 2020-13) an empty reply
            Assert.Equal(new[]
            {
                "12\t2020-12-31\t记\t9\t报销办公费\t1001\tRMB\t1\t300.00\t0\t300.00\t0\t0\t陈会计\t陈会计\t陈会计\t1\tFalse\t\t\t1\t\t\t\t\t\t",
                "12\t2020-12-31\t记\t9\t报销办公费\t660202\tRMB\t1\t300.00\t300.00\t0\t0\t0\t陈会计\t陈会计\t陈会计\t1\tFalse\t\t\t2\t部门\tBM01\t行政部\t\t\t",
            }, ConvServiceFixture.Records(doc, "VOUCHER"));
            // Balances are dated at the start period and not at the current one.
            Assert.StartsWith("2020\t12\t1001\tRMB\t", ConvServiceFixture.Records(doc, "BAL")[0]);
        }
    }
}
