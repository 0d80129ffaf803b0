using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 财务管家 (etype 28): book 101 of cwgj_user, periods 2020-12 to 2021-01.
    /// </summary>
    [Collection("ConvService")]
    public class CCWGJExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public CCWGJExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        private XmlDocument ExportBook()
        {
            return fixture.Export(new CCWGJExporter(), "cwgj_user", "cwgj_pass", "管家一号账套");
        }

        [Fact]
        public void Export_WritesEverySectionOfTheBook()
        {
            XmlDocument doc = ExportBook();

            Assert.Equal("财务管家", ConvServiceFixture.Field(doc, "SOFTNAME"));
            Assert.Equal("20201201", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("12", ConvServiceFixture.Field(doc, "STARTPERIOD"));
            Assert.Equal("2021", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("1", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            Assert.Equal("12,20201201,20201231", ConvServiceFixture.Field(doc, "PERIOD12"));

            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(11, acct.Length);
            Assert.Equal("1001\t1\t库存现金\t101\tD\t\tRMB\tFalse\tFalse\t\t", acct[0]);
            Assert.Equal("100201\t2\t工商银行\t101\tD\t\tUSD\tFalse\tFalse\t\t", acct[2]);
            Assert.Equal("4001\t1\t实收资本\t301\tC\t\tRMB\tFalse\tFalse\t\t", acct[7]);

            Assert.Equal(new[] { "RMB\t人民币\tTrue\t*\t", "USD\t美元\tFalse\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));

            string[] vouchers = ConvServiceFixture.Records(doc, "VOUCHER");
            Assert.Equal(10, vouchers.Length);
            Assert.Equal("12\t2020-12-31\t记\t1\t收回货款\t100201\tCNY\t1\t1000.00\t1000.00\t0\t0\t0\t张三\t李四\t王五\t2\tTrue\t\t\t1\t\t\t\t\t\t", vouchers[0]);
            Assert.Equal("1\t2021-01-31\t记\t1\t销售商品\t1122\tCNY\t1\t500.00\t500.00\t0\t0\t0\t张三\t李四\t王五\t1\tTrue\t\t\t1\t客户\tC02\t乙公司\tA型\t户\t", vouchers[4]);

            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            Assert.Equal(6, bal.Length);
            Assert.Equal("2020\t12\t1001\tRMB\t0.00\t0.00\t0.00\t0.00\t0.00\t0.00\t0.00\t0.00\t0.00\t0.00\t0.00\t0.00\t5000.00\t5000.00\t0.00\t0.00\t0.00\t0.00\t\t\t\t\t\t", bal[0]);

            Assert.Equal(new[] { "类别代码,类别名称,主要折旧方法,预计残值率", "01\t房屋建筑物\t平均年限法\t5\t", "02\t办公设备\t平均年限法\t3\t" },
                ConvServiceFixture.Records(doc, "FIXEDASSETSGROUP"));
            string[] assets = ConvServiceFixture.Records(doc, "FIXEDASSETS");
            Assert.Equal(2, assets.Length);
            Assert.Equal("GZ001\t办公楼\t01\t行政部\t2019-06-01\t\t正常\t平均年限法\t240\t5\t1601\t1602\t1601\t120000.00\t18\t9000.00\t500.00\t", assets[0]);
        }

        [Fact]
        public void Login_ListsEveryBookAndDefaultsBlankPeriods()
        {
            ListView lv = new ListView();
            Assert.Equal("", new CCWGJExporter().Login("cwgj_user", "cwgj_pass", ref lv, "", ""));
            Assert.Equal(2, lv.Items.Count);
            Assert.Equal("2020-12\t2021-01", lv.Items[0].SubItems[4].Text);
            Assert.Equal("102", lv.Items[1].Text);
            Assert.Equal("199701\t199701", lv.Items[1].SubItems[4].Text);
        }

        [Fact]
        public void Export_AccountRules()
        {
            string[] acct = ConvServiceFixture.Records(ExportBook(), "ACCT");
            // 客户 class is kept, only 其他往来 marks the end-level flag; 贷 gives C
            Assert.Equal("1122\t1\t应收账款\t101\tD\t\tRMB\tFalse\tFalse\t客户\t", acct[3]);
            Assert.Equal("1221\t1\t其他应收款\t101\tD\t\tRMB\tFalse\tTrue\t其他往来\t", acct[4]);
            Assert.Equal("1602\t1\t累计折旧\t102\tC\t\tRMB\tFalse\tFalse\t\t", acct[6]);
            Assert.Equal("6602\t1\t管理费用\t503\tD\t\tRMB\tFalse\tFalse\t\t", acct[9]);
        }

        [Fact]
        public void Export_VoucherRules()
        {
            string[] vouchers = ConvServiceFixture.Records(ExportBook(), "VOUCHER");
            // period rolls over from 2020-12 to 2021-01
            Assert.Equal(new[] { "12", "12", "12", "12", "1", "1", "1", "1", "1", "1" }, vouchers.Select(v => v.Split('\t')[0]).ToArray());
            // item looked up by class + name
            Assert.Equal("12\t2020-12-31\t记\t1\t收回货款\t1122\tCNY\t1\t1000.00\t0\t1000.00\t0\t0\t张三\t李四\t王五\t2\tTrue\t\t\t2\t客户\tC01\t甲公司\t\t\t", vouchers[1]);
            // blank attachments, posting flag and entry number take defaults
            Assert.Equal("12\t2020-12-31\t记\t2\t报销办公费\t660201\tCNY\t1\t200.00\t200.00\t0\t0\t0\t张三\t\t\t0\tFalse\t\t\t3\t\t\t\t\t\t", vouchers[2]);
            // an unknown item of an assisted account gets the placeholder
            Assert.Equal("客户\t001\t空（请修改）\t\t\t", string.Join("\t", vouchers[6].Split('\t').Skip(21)));
            // a foreign line keeps its currency, rate and amount
            Assert.Equal("1\t2021-01-31\t记\t3\t收到外币\t100201\tUSD\t6.5\t100.00\t650.00\t0\t0\t0\t张三\t李四\t王五\t1\tTrue\t\t\t1\t\t\t\t\t\t", vouchers[8]);
        }

        [Fact]
        public void Export_BalanceRules()
        {
            string[] bal = ConvServiceFixture.Records(ExportBook(), "BAL");
            // every row twice, the second with currency *; the row without a code is skipped
            Assert.Equal(new[] { "1001", "1001", "1122", "1122", "4001", "4001" }, bal.Select(b => b.Split('\t')[2]).ToArray());
            Assert.Equal(new[] { "RMB", "*", "RMB", "*", "RMB", "*" }, bal.Select(b => b.Split('\t')[3]).ToArray());
            // item looked up by its id
            Assert.Equal("2020\t12\t1122\tRMB\t0.00\t0.00\t0.00\t0.00\t0.00\t0.00\t0.00\t0.00\t0.00\t0.00\t0.00\t0.00\t3000.00\t3000.00\t0.00\t0.00\t0.00\t0.00\t客户\tC01\t甲公司\t\t\t", bal[2]);
            // an opening credit balance is written negative
            string[] credit = bal[4].Split('\t');
            Assert.Equal("-8000.00", credit[19]);
            Assert.Equal("-8000.00", credit[20]);
        }

        [Fact]
        public void Export_OfABookWithEmptyRepliesLeavesTheirSectionsOut()
        {
            XmlDocument doc = fixture.Export(new CCWGJExporter(), "cwgj_user", "cwgj_pass", "管家二号账套");
            // a one-digit start month is padded
            Assert.Equal("20210301", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal(2, ConvServiceFixture.Records(doc, "ACCT").Length);
            Assert.NotNull(doc.SelectSingleNode("EXPDATA/VOUCHERFIELD"));
            // without assist items, a line of an assisted account takes the placeholder item
            Assert.Equal(new[] { "1122", "客户", "001", "空（请修改）" },
                ConvServiceFixture.Records(doc, "VOUCHER")[0].Split('\t').Where((c, i) => i == 5 || (i >= 21 && i <= 23)));
            Assert.Null(doc.SelectSingleNode("EXPDATA/CURFIELD"));
            Assert.Null(doc.SelectSingleNode("EXPDATA/BALFIELD"));
            Assert.Null(doc.SelectSingleNode("EXPDATA/FIXEDASSETSRFIELD"));
        }

        [Fact]
        public void Export_FixedAssetRules()
        {
            string[] assets = ConvServiceFixture.Records(ExportBook(), "FIXEDASSETS");
            // blank type, department and periods take placeholders; a stopped card is not normal
            Assert.Equal("GZ002\t打印机\t空\t空\t2020-11-01\t\t不正常\t平均年限法\t36\t3\t1601\t1602\t1601\t3600.00\t0\t\t97.00\t", assets[1]);
        }
    }
}
