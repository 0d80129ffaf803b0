using System;
using System.Linq;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 金财代账 (etype 9): login lists the books, the export of one writes the whole file
    /// (stub data in stubs/ConvService/data/9).
    /// </summary>
    [Collection("ConvService")]
    public class CYCSExporterTests
    {
        private const string User = "jc_user";
        private const string Password = "jc_pass";
        private readonly ConvServiceFixture fixture;

        public CYCSExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        private XmlDocument Export(string bookName)
        {
            return fixture.Export(new CYCSExporter(), User, Password, bookName);
        }

        [Fact]
        public void Export_WritesHeaderAccountsAndCurrencies()
        {
            XmlDocument doc = Export("金财测试公司");

            Assert.Equal("金财代账", ConvServiceFixture.Field(doc, "SOFTNAME"));
            Assert.Equal("20210101", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("1", ConvServiceFixture.Field(doc, "STARTPERIOD"));
            Assert.Equal("2021", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("2", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            Assert.Equal("2", ConvServiceFixture.Field(doc, "ACCTLEVEL"));
            Assert.Equal("4,2", ConvServiceFixture.Field(doc, "ACCTACL"));
            Assert.Equal(new[]
            {
                "1001\t1\t库存现金\t101\tD\t\tRMB\tFalse\tFalse\t\t",
                "1002\t1\t银行存款\t101\tD\t\tRMB\tFalse\tFalse\t\t",
                "100201\t2\t工行\t101\tD\t\tRMB\tFalse\tFalse\t\t",
                "100202\t2\t中行美元户\t101\tD\t\tUSD\tFalse\tFalse\t\t",
                "1122\t1\t应收账款\t101\tD\t\tRMB\tFalse\tFalse\t客户\t",
                "1405\t1\t库存商品\t101\tD\t件\tRMB\tTrue\tFalse\t\t",
                "2202\t1\t应付账款\t201\tC\t\tRMB\tFalse\tFalse\t\t",
                "6602\t1\t管理费用\t503\tD\t\tRMB\tFalse\tFalse\t\t",
                "660201\t2\t办公费\t503\tD\t\tRMB\tFalse\tFalse\t部门\t",
            }, ConvServiceFixture.Records(doc, "ACCT"));
            string[] cur = ConvServiceFixture.Records(doc, "CUR");
            Assert.Equal(7, cur.Length);
            Assert.Equal("RMB\t人民币\t1\t*\t", cur[0]);
            Assert.Equal("USD\t美元\t0\t*\t", cur[1]);
        }

        [Fact]
        public void Export_WritesVouchersOfEveryPeriod_WithRateAndAssistColumns()
        {
            XmlDocument doc = Export("金财测试公司");

            Assert.Equal(new[]
            {
                // foreign line: original amount = amount / rate
                "1\t2021/01/15\t记\t1\t收美元货款\t100202\tUSD\t6.5\t100.0\t650.00\t0\t0\t0\t张会计\t李主管\t李主管\t2\tFalse\t\t\t1\t\t\t\t",
                // short assist value: class from getassistitem, value as code, text after "/" as name
                "1\t2021/01/15\t记\t1\t收美元货款\t1122\tRMB\t1.00\t650.00\t0\t650.00\t0\t0\t张会计\t李主管\t李主管\t2\tFalse\t\t\t2\t客户\tC001\t甲公司\t",
                // "code,name" assist value keeps the part after the comma; rate 0 becomes 1.00
                "2\t2021/02/10\t记\t1\t购办公用品\t660201\tRMB\t1.00\t300.00\t300.00\t0\t0\t0\t张会计\t李主管\t李主管\t0\tFalse\t\t\t1\t部门\t行政部\t行政部\t",
                "2\t2021/02/10\t记\t1\t空摘要\t1001\tRMB\t1.00\t300.00\t0\t300.00\t0\t0\t张会计\t李主管\t李主管\t0\tFalse\t\t\t2\t\t\t\t",
            }, ConvServiceFixture.Records(doc, "VOUCHER"));
        }

        [Fact]
        public void Export_WritesOpeningBalances_DebitAndCreditSides()
        {
            string[] bal = ConvServiceFixture.Records(Export("金财测试公司"), "BAL");

            Assert.Equal(18, bal.Length);
            // debit account: LJ_JF in the debit columns, LJ_DF in the credit ones, balance on the debit side
            Assert.Equal("2021\t1\t1001\tRMB\t300.00\t300.00\t0\t100.00\t100.00\t0\t0\t0\t0\t0\t0\t0\t1000.00\t1000.00\t0\t0\t0\t0\t\t\t\t", bal[0]);
            Assert.Equal("2021\t1\t1001\t*\t300.00\t300.00\t0\t100.00\t100.00\t0\t0\t0\t0\t0\t0\t0\t1000.00\t1000.00\t0\t0\t0\t0\t\t\t\t", bal[1]);
            // foreign account keeps its currency in the first row
            Assert.StartsWith("2021\t1\t100202\tUSD\t", bal[6]);
            Assert.StartsWith("2021\t1\t100202\t*\t", bal[7]);
            // quantity goes with the debit balance
            Assert.Equal("2021\t1\t1405\tRMB\t0.0\t0.0\t0\t0.0\t0.0\t0\t0\t0\t0\t0\t0\t0\t800.00\t800.00\t20\t0\t0\t0\t\t\t\t", bal[10]);
            // credit account: the negative balance is written positive on the credit side
            Assert.Equal("2021\t1\t2202\tRMB\t200.00\t200.00\t0\t700.00\t700.00\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1500.00\t1500.00\t0\t\t\t\t", bal[12]);
        }

        [Fact]
        public void Export_OfABookAcrossTheYearEnd_RollsMonth13OverToJanuary()
        {
            // the book's current date comes with its day, and one voucher line has no price
            XmlDocument doc = Export("金财跨年公司");

            Assert.Equal("20201201", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("12", ConvServiceFixture.Field(doc, "STARTPERIOD"));
            Assert.Equal("2021", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("1", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            // periods are dated in the start year, 2020 being a leap year
            Assert.Equal("2,20200201,20200229", ConvServiceFixture.Field(doc, "PERIOD2"));
            string[] vouchers = ConvServiceFixture.Records(doc, "VOUCHER");
            Assert.Equal(new[] { "12", "12", "1", "1" }, vouchers.Select(v => v.Split('\t')[0]).ToArray());
            Assert.Equal(new[] { "2020/12/31", "2021/01/05" }, vouchers.Select(v => v.Split('\t')[1]).Distinct().ToArray());
            Assert.StartsWith("2020\t12\t1001\tRMB\t", ConvServiceFixture.Records(doc, "BAL")[0]);
        }
    }
}
