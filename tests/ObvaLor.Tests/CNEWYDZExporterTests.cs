using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 新版易代账 (etype 29): book 201 of nydz_user, periods 202103 to 202104.
    /// </summary>
    [Collection("ConvService")]
    public class CNEWYDZExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public CNEWYDZExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        private XmlDocument ExportBook()
        {
            return fixture.Export(new CNEWYDZExporter(), "nydz_user", "nydz_pass", "易代账甲");
        }

        [Fact]
        public void Export_WritesEverySectionOfTheBook()
        {
            XmlDocument doc = ExportBook();

            Assert.Equal("新版易代账", ConvServiceFixture.Field(doc, "SOFTNAME"));
            Assert.Equal("20210301", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("3", ConvServiceFixture.Field(doc, "STARTPERIOD"));
            Assert.Equal("2021", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("4", ConvServiceFixture.Field(doc, "CURRPERIOD"));

            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(11, acct.Length);
            Assert.Equal("1001\t1\t库存现金\t101\tD\t\tRMB\tFalse\tFalse\t\t", acct[0]);
            Assert.Equal("66020101\t3\t文具\t503\tD\t\tRMB\tFalse\tFalse\t\t", acct[10]);
            Assert.Equal("3", ConvServiceFixture.Field(doc, "ACCTLEVEL"));
            Assert.Equal("4,2,2", ConvServiceFixture.Field(doc, "ACCTACL"));

            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t", "HKD\t港币\t0\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));

            string[] vouchers = ConvServiceFixture.Records(doc, "VOUCHER");
            Assert.Equal(6, vouchers.Length);
            Assert.Equal("3\t2021-03-15\t记\t1\t销售收入\t1122\tRMB\t1\t800.00\t800.00\t0\t0\t0\t赵六\t钱七\t孙八\t1\tTrue\t\t\t1\t往来单位\tK001\t丙商贸\t\t\t", vouchers[0]);
            Assert.Equal("4\t2021-04-20\t记\t1\t购买文具\t66020101\tRMB\t1\t60.00\t60.00\t0\t0\t0\t赵六\t钱七\t孙八\t1\tTrue\t\t\t1\t\t\t\t\t\t", vouchers[4]);

            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            Assert.Equal(6, bal.Length);
            Assert.Equal("2021\t3\t1001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t2000.00\t2000.00\t0\t0\t0\t0\t\t\t\t\t\t", bal[0]);

            string[] assets = ConvServiceFixture.Records(doc, "FIXEDASSETS");
            Assert.Equal(2, assets.Length);
            Assert.Equal("ZC01\t笔记本电脑\t01\t财务部\t2020-06-01\t\t正常\t平均年限法\t36\t0.05\t1601\t1602\t660201\t7200.00\t10\t1900.00\t190.00\t", assets[0]);
        }

        [Fact]
        public void Login_SkipsStoppedBooksAndDefaultsBlankPeriods()
        {
            ListView lv = new ListView();
            Assert.Equal("", new CNEWYDZExporter().Login("nydz_user", "nydz_pass", ref lv, "", ""));
            ListViewItem[] items = lv.Items.Cast<ListViewItem>().ToArray();
            // 202 has state I and is left out; the numbers keep the server position
            Assert.Equal(new[] { "201", "203" }, items.Select(i => i.Text));
            Assert.Equal(new[] { "1", "3" }, items.Select(i => i.SubItems[1].Text));
            Assert.Equal("202103\t202104", items[0].SubItems[4].Text);
            Assert.Equal("199701\t199701", items[1].SubItems[4].Text);
        }

        [Fact]
        public void Export_AccountsOfTheNewChartGetItsClasses()
        {
            string[] acct = ConvServiceFixture.Records(ExportBook(), "ACCT");
            // direction 2 is credit; 往来单位 marks a current account; any quantity text marks quantity
            Assert.Equal("1122\t1\t应收账款\t101\tD\t\tRMB\tFalse\tTrue\t往来单位\t", acct[1]);
            Assert.Equal("1405\t1\t库存商品\t101\tD\t件\tRMB\tTrue\tFalse\t存货\t", acct[2]);
            Assert.Equal("4001\t1\t实收资本\t301\tC\t\tRMB\tFalse\tFalse\t\t", acct[5]);
            Assert.Equal("5001\t1\t生产成本\t401\tD\t\tRMB\tFalse\tFalse\t\t", acct[6]);
        }

        [Fact]
        public void Export_VoucherRules()
        {
            string[] vouchers = ConvServiceFixture.Records(ExportBook(), "VOUCHER");
            // the period is the month of the millisecond timestamp
            Assert.Equal(new[] { "3", "3", "3", "3", "4", "4" }, vouchers.Select(v => v.Split('\t')[0]).ToArray());
            // item id with a fraction, quantity and price, blank entry number takes the position
            Assert.Equal("3\t2021-03-28\t记\t2\t购入笔记本\t1405\tRMB\t1\t150.00\t150.00\t0\t10\t15.00\t赵六\t钱七\t孙八\t1\tTrue\t\t\t3\t存货\tH001\t笔记本\tA5\t本\t", vouchers[2]);
            Assert.Equal("4", vouchers[3].Split('\t')[20]);
            // an unknown item of an assisted account gets the placeholder 00
            Assert.Equal("4\t2021-04-20\t记\t1\t购买文具\t1122\tRMB\t1\t60.00\t0\t60.00\t0\t0\t赵六\t钱七\t孙八\t1\tTrue\t\t\t2\t往来单位\t00\t空（请修改）\t\t\t", vouchers[5]);
        }

        [Fact]
        public void Export_BalanceRules()
        {
            string[] bal = ConvServiceFixture.Records(ExportBook(), "BAL");
            // every row twice, the second with currency *; the row without a code is skipped
            Assert.Equal(new[] { "1001", "1001", "1122", "1122", "4001", "4001" }, bal.Select(b => b.Split('\t')[2]).ToArray());
            Assert.Equal(new[] { "RMB", "*", "RMB", "*", "RMB", "*" }, bal.Select(b => b.Split('\t')[3]).ToArray());
            Assert.Equal("往来单位\tK001\t丙商贸\t\t\t", string.Join("\t", bal[2].Split('\t').Skip(22)));
            // an opening credit balance is written negative
            Assert.Equal(new[] { "-2700.00", "-2700.00" }, bal[4].Split('\t').Skip(19).Take(2));
        }

        [Fact]
        public void Export_FixedAssetRules()
        {
            XmlDocument doc = ExportBook();
            // a default group comes first; ratios of groups are percents
            Assert.Equal(new[] { "类别代码,类别名称,主要折旧方法,预计残值率", "00\t空\t年限平均\t5\t", "01\t电子设备\t年限平均法\t5.00\t", "02\t运输工具\t工作量法\t3.00\t" },
                ConvServiceFixture.Records(doc, "FIXEDASSETSGROUP"));
            // a card ratio stays a fraction, the start month becomes its first day, blanks take placeholders
            Assert.Equal("ZC02\t货车\t空\t空\t2021-01-01\t\t不正常\t平均年限法\t60\t0.03\t1601\t1602\t6602\t60000.00\t0\t\t970.00\t",
                ConvServiceFixture.Records(doc, "FIXEDASSETS")[1]);
        }
    }
}
