using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 金财代账web (etype 18): login lists the initialised books, the export of one writes the
    /// whole file (stub data in stubs/ConvService/data/18; every reply parses, so the JSONError
    /// dialog never opens).
    /// </summary>
    [Collection("ConvService")]
    public class CJCDZExporterTests
    {
        private const string User = "jcw_user";
        private const string Password = "jcw_pass";
        private readonly ConvServiceFixture fixture;

        public CJCDZExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        private XmlDocument Export(string bookName)
        {
            return fixture.Export(new CJCDZExporter(), User, Password, bookName);
        }

        [Fact]
        public void Login_ListsOnlyInitialisedBooks_NumberedByServerPosition()
        {
            ListView lv = new ListView();
            Assert.Equal("", new CJCDZExporter().Login(User, Password, ref lv, "", ""));

            Assert.Equal(new[] { "O201", "O203" }, lv.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
            Assert.Equal(new[] { "1", "3" }, lv.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray());
            Assert.Equal(new[] { "金财网络公司", "金财民非单位" }, lv.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).ToArray());
        }

        [Fact]
        public void Export_WritesHeaderAccountsAndCurrencies()
        {
            XmlDocument doc = Export("金财网络公司");

            Assert.Equal("金财代账", ConvServiceFixture.Field(doc, "SOFTNAME"));
            Assert.Equal("20210101", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("1", ConvServiceFixture.Field(doc, "STARTPERIOD"));
            Assert.Equal("2021", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("2", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            Assert.Equal("XKJ.Normal", ConvServiceFixture.Field(doc, "DBTYPE"));
            Assert.Equal("2", ConvServiceFixture.Field(doc, "ACCTLEVEL"));
            Assert.Equal("4,2", ConvServiceFixture.Field(doc, "ACCTACL"));
            Assert.Equal(new[]
            {
                "1001\t1\t库存现金\t101\tD\t\tRMB\tFalse\tFalse\t\t",
                "1002\t1\t银行存款\t101\tD\t\tRMB\tFalse\tFalse\t\t",
                "100201\t2\t工商银行\t101\tD\t\tRMB\tFalse\tFalse\t\t",
                "100202\t2\t美元户\t101\tD\t\tUSD\tFalse\tFalse\t\t",
                "1122\t1\t应收账款\t101\tD\t\tRMB\tFalse\tFalse\t客户\t",
                "1405\t1\t库存商品\t101\tD\t件\tRMB\tTrue\tFalse\t\t",
                "2202\t1\t应付账款\t201\tC\t\tRMB\tFalse\tFalse\t供应商\t",
                // new-standard classes (XKJ)
                "4101\t1\t捐赠收入\t301\tC\t\tRMB\tFalse\tFalse\t\t",
                "5101\t1\t业务活动成本\t401\tD\t\tRMB\tFalse\tFalse\t\t",
                "6602\t1\t管理费用\t503\tD\t\tRMB\tFalse\tFalse\t\t",
                "660201\t2\t办公费\t503\tD\t\tRMB\tFalse\tFalse\t\t",
            }, ConvServiceFixture.Records(doc, "ACCT"));
            // RMB comes first once, the server's own RMB row is skipped
            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t", "USD\t美元\t0\t*\t", "HKD\t港币\t0\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));
        }

        [Fact]
        public void Export_WritesVouchers_WithForeignAmountsAndAssistPlaceholders()
        {
            XmlDocument doc = Export("金财网络公司");

            Assert.Equal(new[]
            {
                // foreign account: its currency, the rate and the original amount
                "1\t2021/01/20\t记\t1\t收美元货款\t100202\tUSD\t6.500000\t100.00\t650.00\t0\t0\t0\t王会计\t赵主管\t赵主管\t1\tFalse\t\t\t1\t\t\t\t\t\t",
                // assist account with an item id: class, code and name of the item
                "1\t2021/01/20\t记\t1\t收美元货款\t1122\tRMB\t1\t650.00\t0\t650.00\t0\t0\t王会计\t赵主管\t赵主管\t1\tFalse\t\t\t2\t客户\tC01\t甲公司\t\t\t",
                // empty summary of the first line gets a placeholder, quantity and price kept
                "2\t2021/02/05\t记\t2\t空摘要\t1405\tRMB\t1\t800.00\t800.00\t0\t20\t40\t王会计\t\t\t0\tFalse\t\t\t1\t\t\t\t\t\t",
                // later lines keep it empty; an assist account without item gets 000 / 空<class>
                "2\t2021/02/05\t记\t2\t\t2202\tRMB\t1\t800.00\t0\t800.00\t0\t0\t王会计\t\t\t0\tFalse\t\t\t2\t供应商\t000\t空供应商\t\t\t",
            }, ConvServiceFixture.Records(doc, "VOUCHER"));
        }

        [Fact]
        public void Export_WritesOpeningBalances_TwiceEach_CreditSidePositive()
        {
            string[] bal = ConvServiceFixture.Records(Export("金财网络公司"), "BAL");

            // five accounts, the total row skipped
            Assert.Equal(10, bal.Length);
            Assert.Equal("2021\t1\t1001\tRMB\t300.00\t300.00\t0\t100.00\t100.00\t0\t0\t0\t0\t0\t0\t0\t1000.00\t1000.00\t0\t0\t0\t0\t\t\t\t\t\t", bal[0]);
            Assert.Equal("2021\t1\t1001\t*\t300.00\t300.00\t0\t100.00\t100.00\t0\t0\t0\t0\t0\t0\t0\t1000.00\t1000.00\t0\t0\t0\t0\t\t\t\t\t\t", bal[1]);
            // foreign account: original and local opening amounts apart
            Assert.Equal("2021\t1\t100202\tUSD\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t100.00\t650.00\t0\t0\t0\t0\t\t\t\t\t\t", bal[2]);
            Assert.Equal("2021\t1\t1122\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t2000.00\t2000.00\t0\t0\t0\t0\t客户\tC01\t甲公司\t\t\t", bal[4]);
            Assert.Equal("2021\t1\t1405\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t800.00\t800.00\t20\t0\t0\t0\t\t\t\t\t\t", bal[6]);
            // credit account with an unknown supplier id
            Assert.Equal("2021\t1\t2202\tRMB\t200.00\t200.00\t0\t700.00\t700.00\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1500.00\t1500.00\t0\t供应商\t000\t空供应商\t\t\t", bal[8]);
        }

        [Fact]
        public void Export_WritesFixedAssets_SkippingDraftsAndStoppingAtTheTotal()
        {
            XmlDocument doc = Export("金财网络公司");

            Assert.Equal(new[]
            {
                // monthly depreciation (7200 / 36) * 0.95; accumulated less this month
                "1\t笔记本电脑\t电子设备\t公司\t2020/06/15\t\t正常使用\t平均年限法\t36\t0.05\t1601\t1602\t660201\t7200.00\t6\t950\t190\t",
                // earlier depreciation: (120000 * 0.95 - 28500) / (48 - 12); empty accounts become 1601
                "3\t货车\t运输工具\t运输部\t2019/01/10\t\t正常使用\t平均年限法\t48\t0.05\t1601\t1601\t1601\t120000.00\t14\t30875\t2375\t",
            }, ConvServiceFixture.Records(doc, "FIXEDASSETS"));
            Assert.Equal(new[] { "39\t电子设备\t平均年限法\t0.05", "38\t运输工具\t平均年限法\t0.05" },
                doc.SelectNodes("EXPDATA/FIXEDASSETSGROUPRECORDS/FIXEDASSETSGROUP").Cast<XmlNode>().Select(n => n.InnerText).ToArray());
        }

        [Fact]
        public void Export_OfANonProfitBookAcrossTheYearEnd_UsesItsClassesAndRollsOver()
        {
            XmlDocument doc = Export("金财民非单位");

            Assert.Equal("MF.Normal", ConvServiceFixture.Field(doc, "DBTYPE"));
            Assert.Equal("20201201", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("12", ConvServiceFixture.Field(doc, "STARTPERIOD"));
            Assert.Equal("2021", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("1", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            // non-profit classes: 4xxx income, 5xxx cost
            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal("4101\t1\t捐赠收入\t501\tC\t\tRMB\tFalse\tFalse\t\t", acct[7]);
            Assert.Equal("5101\t1\t业务活动成本\t505\tD\t\tRMB\tFalse\tFalse\t\t", acct[8]);
            // December 2020 has a voucher, January 2021 (after 202013) answers an empty list
            Assert.Equal(new[] { "12", "12" }, ConvServiceFixture.Records(doc, "VOUCHER").Select(v => v.Split('\t')[0]).ToArray());
            Assert.StartsWith("2020\t12\t1001\tRMB\t", ConvServiceFixture.Records(doc, "BAL")[0]);
        }
    }
}
