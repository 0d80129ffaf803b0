using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// CJZCSExporter (etype 12) through the stand-in: data/12, user jz_user / jz_pass.
    /// </summary>
    [Collection("ConvService")]
    public class CJZCSExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public CJZCSExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        private static readonly string Zeros12 = string.Concat(Enumerable.Repeat("0\t", 12));
        private const string NoYear = "0.0\t0.0\t0.0\t0.0\t0.0\t0.0\t0\t0\t0\t0\t0\t0\t";
        private const string People = "甲\t乙\t乙\t2\tFalse\t\t\t";

        /// <summary>Each base-currency balance comes twice, under its currency and under "*".</summary>
        private static string[] Twice(params string[] rows)
        {
            return rows.SelectMany(r => new[] { r, r.Replace("\tCNY\t", "\t*\t") }).ToArray();
        }

        [Fact]
        public void ExportOneAcct_WritesAccountsVouchersBalancesAndAssets()
        {
            XmlDocument doc = fixture.Export(new CJZCSExporter(), "jz_user", "jz_pass", "桔子文化");

            Assert.Equal("橘子财税", ConvServiceFixture.Field(doc, "SOFTNAME"));
            Assert.Equal("20211201", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("12", ConvServiceFixture.Field(doc, "STARTPERIOD"));
            Assert.Equal("2022", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("1", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            Assert.Equal("XQY.Normal", ConvServiceFixture.Field(doc, "DBTYPE"));
            Assert.Equal("3", ConvServiceFixture.Field(doc, "ACCTLEVEL"));
            Assert.Equal("4,2,2", ConvServiceFixture.Field(doc, "ACCTACL"));

            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(13, acct.Length);
            Assert.Contains("1122\t1\t应收账款\t101\tD\t\tCNY\tFalse\tFalse\t客户\t", acct);
            Assert.Contains("1405\t1\t库存商品\t101\tD\t箱\tCNY\tTrue\tFalse\t存货\t", acct);
            // customId names a custom category of the assist list
            Assert.Contains("2241\t1\t其他应付款\t201\tC\t\tCNY\tFalse\tFalse\t合同\t", acct);
            Assert.Contains("100201\t2\t美元户\t101\tD\t\tUSD\tFalse\tFalse\t\t", acct);

            // the currency without an id is left out
            Assert.Equal(new[] { "CNY\t人民币\t1\t*\t", "USD\t美元\t0\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));

            // periods 202112 and 202201: the month counter rolls over to January
            Assert.Equal(new[]
            {
                "12\t2021-12-10\t记\t1\t销售\t1122\tCNY\t1\t2000.00\t2000.00\t0\t0\t0.0\t" + People + "1\t客户\tKH01\t庚公司\t\t\t",
                "12\t2021-12-10\t记\t1\t销售\t5001\tCNY\t1\t2000.00\t0\t2000.00\t0\t0.0\t" + People + "2\t\t\t\t\t\t",
                "1\t2022-01-15\t记\t1\t购纸\t1405\tCNY\t1\t500.00\t500.00\t0\t10\t50\t" + People + "1\t存货\tCH01\t纸张\tA4\t箱\t",
                "1\t2022-01-15\t记\t1\t空摘要\t2241\tCNY\t1\t500.00\t0\t500.00\t0\t0.0\t" + People + "2\t合同\tHT01\t一号合同\t\t\t",
                "1\t2022-01-20\t记\t2\t收美元\t100201\tUSD\t6.5\t100\t650.00\t0\t0\t0.0\t" + People + "1\t\t\t\t\t\t",
                "1\t2022-01-20\t记\t2\t付现\t1001\tCNY\t1\t650.00\t0\t650.00\t0\t0.0\t" + People + "2\t\t\t\t\t\t",
            }, ConvServiceFixture.Records(doc, "VOUCHER"));

            // one request per currency; a credit account's signed balance goes, negated, into the
            // credit columns; an item missing from the list is cut from assitCode/assitName
            string[] expected = Twice(
                "2021\t12\t1001\tCNY\t" + NoYear + "3000\t3000\t0\t0\t0\t0\t\t\t\t\t\t",
                "2021\t12\t1122\tCNY\t2500\t2500\t0.0\t1000\t1000\t0.0\t0\t0\t0\t0\t0\t0\t1500\t1500\t0\t0\t0\t0\t客户\tKH01\t庚公司\t\t\t",
                "2021\t12\t1405\tCNY\t" + NoYear + "800\t800\t16\t0\t0\t0\t存货\tCH01\t纸张\tA4\t箱\t",
                "2021\t12\t2241\tCNY\t" + NoYear + "0\t0\t0\t300\t300\t0\t合同\tHT01\t一号合同\t\t\t",
                "2021\t12\t3001\tCNY\t" + NoYear + "0\t0\t0\t5000\t5000\t0\t\t\t\t\t\t").Concat(new[]
            {
                // a foreign balance of a book not starting in period 1: the start period and
                // period 1, both with the original amount
                "2021\t12\t100201\tUSD\t" + Zeros12 + "100\t650\t0\t0\t0\t0\t\t\t\t\t\t",
                "2021\t1\t100201\tUSD\t" + Zeros12 + "100\t650\t0\t0\t0\t0\t\t\t\t\t\t",
            }).ToArray();
            Assert.Equal(expected, ConvServiceFixture.Records(doc, "BAL"));

            Assert.Equal(new[] { "类别代码,类别名称,主要折旧方法,预计残值率", "01\t办公设备\t平均年限法\t0\t0.05", "02\t运输工具\t平均年限法\t0\t0.05" },
                ConvServiceFixture.Records(doc, "FIXEDASSETSGROUP"));
            // no category: the first one; rate in percent; opening depreciation less one month;
            // status 3 is disposed in cleanAcctPeriod; the card without id is skipped
            Assert.Equal(new[]
            {
                "GD01\t电脑\t办公设备\t总部\t2021-06-15\t\t使用中\t平均年限法\t36\t0.05\t1601\t1602\t56020101\t3800\t6\t600\t100\t\t",
                "GD02\t货车\t运输工具\t总部\t2020-01-10\t\t清理\t平均年限法\t0\t0\t \t \t \t0\t0\t1520\t80\t2022-01-01\t",
            }, ConvServiceFixture.Records(doc, "FIXEDASSETS"));
        }

        [Fact]
        public void Login_ListsBooksWithSupervisor()
        {
            ListView lv = new ListView();
            Assert.Equal("", new CJZCSExporter().Login("jz_user", "jz_pass", ref lv));
            ListViewItem[] items = lv.Items.Cast<ListViewItem>().ToArray();
            Assert.Equal(new[] { "J1", "J2" }, items.Select(i => i.Text).ToArray());
            Assert.Equal(new[] { "桔子文化", "桔子二号" }, items.Select(i => i.SubItems[2].Text).ToArray());
            Assert.Equal(new[] { "管理员", "会计甲" }, items.Select(i => i.SubItems[3].Text).ToArray());
        }
    }
}
