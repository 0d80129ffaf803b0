using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// CWBExporter (etype 10) through the stand-in: data/10, user wb_user / wb_pass.
    /// </summary>
    [Collection("ConvService")]
    public class CWBExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public CWBExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ExportOneAcct_WritesAccountsVouchersAndBalances()
        {
            XmlDocument doc = fixture.Export(new CWBExporter(), "wb_user", "wb_pass", "微宝商贸");

            Assert.Equal("微宝", ConvServiceFixture.Field(doc, "SOFTNAME"));
            Assert.Equal("20211201", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("12", ConvServiceFixture.Field(doc, "STARTPERIOD"));
            Assert.Equal("2022", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("1", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            Assert.Equal("3", ConvServiceFixture.Field(doc, "ACCTLEVEL"));
            Assert.Equal("4,2,2", ConvServiceFixture.Field(doc, "ACCTACL"));

            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(10, acct.Length);
            // the assist class is the part before "/"; subjectAmount is the quantity unit
            Assert.Contains("1122\t1\t应收账款\t101\tD\t\tRMB\tFalse\tFalse\t客户\t", acct);
            Assert.Contains("1405\t1\t库存商品\t101\tD\t件\tRMB\tTrue\tFalse\t\t", acct);
            Assert.Contains("4001\t1\t实收资本\t301\tC\t\tRMB\tFalse\tFalse\t\t", acct);
            Assert.Contains("10020101\t3\t基本户\t101\tD\t\tRMB\tFalse\tFalse\t\t", acct);

            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));

            // periods 2021-12 and 2022-01: the month counter rolls over to January
            Assert.Equal(new[]
            {
                "12\t2021-12-15\t记\t1\t销售\t1122\tRMB\t1\t1000.00\t1000.00\t0\t0\t0\t赵六\t钱七\t\t2\tFalse\t\t\t1\t客户\tKH01\t丙商店\t",
                "12\t2021-12-15\t记\t1\t销售\t6001\tRMB\t1\t1000.00\t0\t1000.00\t0\t0\t赵六\t钱七\t\t2\tFalse\t\t\t2\t\t\t\t",
                "1\t2022-01-20\t记\t1\t进货\t1405\tRMB\t1\t100.00\t100.00\t0\t5\t20\t赵六\t\t孙八\t0\tFalse\t\t\t1\t\t\t\t",
                // an assist id that is not in the item list gets the placeholder code and name
                "1\t2022-01-20\t记\t1\t冲减\t1122\tRMB\t1\t60.00\t0\t60.00\t0\t0\t赵六\t\t孙八\t0\tFalse\t\t\t2\t客户\t00\t空（请修改）\t",
                // a line of an assist account without assists has no class; an empty summary is "空"
                "1\t2022-01-20\t记\t1\t空\t1122\tRMB\t1\t40.00\t0\t40.00\t0\t0\t赵六\t\t孙八\t0\tFalse\t\t\t3\t\t\t\t",
            }, ConvServiceFixture.Records(doc, "VOUCHER"));

            // a credit account's signed balance goes, negated, into the credit columns
            Assert.Equal(new[]
            {
                "2021\t12\t1001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t3000\t3000\t0\t0\t0\t0\t\t\t\t",
                "2021\t12\t1001\t*\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t3000\t3000\t0\t0\t0\t0\t\t\t\t",
                "2021\t12\t1405\tRMB\t200\t200\t0\t50\t50\t0\t0\t0\t0\t0\t0\t0\t1000\t1000\t50\t0\t0\t0\t\t\t\t",
                "2021\t12\t1405\t*\t200\t200\t0\t50\t50\t0\t0\t0\t0\t0\t0\t0\t1000\t1000\t50\t0\t0\t0\t\t\t\t",
                "2021\t12\t4001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t4000\t4000\t0\t\t\t\t",
                "2021\t12\t4001\t*\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t4000\t4000\t0\t\t\t\t",
            }, ConvServiceFixture.Records(doc, "BAL"));
        }

        [Fact]
        public void Login_ListsBooksWithOrgIdAndCurrentPeriodAndBlanksDotAndQuestionMark()
        {
            ListView lv = new ListView();
            Assert.Equal("", new CWBExporter().Login("wb_user", "wb_pass", ref lv, "", ""));
            ListViewItem[] items = lv.Items.Cast<ListViewItem>().ToArray();
            Assert.Equal(new[] { "W1", "W2" }, items.Select(i => i.Text).ToArray());
            Assert.Equal(new[] { "微宝商贸", "微宝 物流 " }, items.Select(i => i.SubItems[2].Text).ToArray());
            Assert.Equal(new[] { "ORG1", "ORG2" }, items.Select(i => i.SubItems[3].Text).ToArray());
            Assert.Equal(new[] { "202201", "202106" }, items.Select(i => i.SubItems[4].Text).ToArray());
        }
    }
}
