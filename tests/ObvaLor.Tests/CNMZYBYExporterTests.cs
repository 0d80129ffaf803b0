using System;
using System.Linq;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// CNMZYBYExporter (etype 888) through the stand-in: data in stubs/ConvService/data/888.
    /// </summary>
    [Collection("ConvService")]
    public class CNMZYBYExporterTests
    {
        private const string User = "nmzyby_user";
        private const string Password = "nmzyby_pass";
        private readonly ConvServiceFixture fixture;

        public CNMZYBYExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Export_WritesTheWholeBook()
        {
            XmlDocument doc = fixture.Export(new CNMZYBYExporter(), User, Password, "民非协会");
            string[] heads = { ConvServiceFixture.Field(doc, "SOFTNAME"), ConvServiceFixture.Field(doc, "STARTDATE"), ConvServiceFixture.Field(doc, "CURRPERIOD"), ConvServiceFixture.Field(doc, "DBTYPE"), ConvServiceFixture.Field(doc, "ACCTLEVEL"), ConvServiceFixture.Field(doc, "ACCTACL") };
            Assert.Equal(new[] { "柠檬云", "20210101", "2", "MF.Normal", "2", "4,2" }, heads);
            Assert.Equal(Program.VOUCHERFIELD, ConvServiceFixture.Field(doc, "VOUCHERFIELD"));

            string[] accts = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(12, accts.Length);
            Assert.Equal("1001\t1\t现金\t101\tD\t\tRMB\tFalse\tFalse\t\t", accts[0]);
            Assert.Contains("100202\t2\t中国银行美元户\t101\tD\t\tUSD\tFalse\tFalse\t\t", accts);
            Assert.Contains("1201\t1\t存货\t101\tD\t本\tRMB\tTrue\tFalse\t10006\t", accts);
            Assert.Contains("1501\t1\t固定资产\t102\tD\t\tRMB\tFalse\tFalse\t\t", accts);
            Assert.Contains("3101\t1\t非限定性净资产\t301\tC\t\tRMB\tFalse\tFalse\t\t", accts);
            Assert.Contains("4101\t1\t捐赠收入\t501\tC\t\tRMB\tFalse\tFalse\t\t", accts);
            Assert.Contains("510101\t2\t人员费用\t505\tD\t\tRMB\tFalse\tFalse\t\t", accts);

            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t", "USD\t美元\t0\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));

            string[] vouchers = ConvServiceFixture.Records(doc, "VOUCHER");
            Assert.Equal(8, vouchers.Length);
            Assert.Equal("1\t2021-01-06\t记\t1\t应收会费\t1121\tRMB\t1\t0\t5000\t0\t0\t0\t刘出纳\t陈会计\t\t1\tFalse\t\t\t1\t10004\tC001\t会员单位甲\t\t\t", vouchers[0]);
            Assert.Equal("1\t2021-01-06\t记\t1\t应收会费\t4101\tRMB\t1\t0\t0\t5000\t0\t0\t刘出纳\t陈会计\t\t1\tFalse\t\t\t2\t\t\t\t\t\t", vouchers[1]);
            Assert.Equal("1\t2021-01-22\t记\t2\t印制宣传册\t1201\tRMB\t1\t0\t600\t0\t20\t30\t刘出纳\t陈会计\t\t2\tFalse\t\t\t1\t10006\tG001\t宣传册",
                string.Join("\t", vouchers[2].Split('\t').Take(24)));
            Assert.Equal("1\t2021-01-22\t记\t2\t印制宣传册\t2202\tRMB\t1\t0\t0\t600\t0\t0\t刘出纳\t陈会计\t\t2\tFalse\t\t\t2\t10007\tS001\t印刷厂\t\t\t", vouchers[3]);
            Assert.Equal("2\t2021-02-02\t记\t1\t收美元捐赠\t100202\tUSD\t6.5\t2000\t13000\t0\t0\t0\t刘出纳\t陈会计\t\t1\tFalse\t\t\t1\t\t\t\t\t\t", vouchers[4]);
            Assert.Equal("2\t2021-02-08\t记\t2\t空\t510101\tRMB\t1\t0\t300\t0\t0\t0\t刘出纳\t陈会计\t\t0\tFalse\t\t\t1\t\t\t\t\t\t", vouchers[6]);
            Assert.Equal("2\t2021-02-08\t记\t2\t付劳务费\t1001\tRMB\t1\t0\t0\t300\t0\t0\t刘出纳\t陈会计\t\t0\tFalse\t\t\t2\t\t\t\t\t\t", vouchers[7]);

            string[] bals = ConvServiceFixture.Records(doc, "BAL");
            Assert.Equal(14, bals.Length);
            Assert.Equal("2021\t1\t1001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t2000\t2000\t0\t0\t0\t0\t\t\t\t", bals[0]);
            Assert.Equal("2021\t1\t1001\t*\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t2000\t2000\t0\t0\t0\t0\t\t\t\t", bals[1]);
            // "1121_C001": the item code after "_" is looked up by AA_NUM
            Assert.Equal("2021\t1\t1121\tRMB\t5000\t5000\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1500\t1500\t0\t0\t0\t0\t10004\tC001\t会员单位甲\t", bals[4]);
            Assert.Equal("2021\t1\t1201\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t600\t600\t20\t0\t0\t0\t10006\tG001\t宣传册\t", bals[6]);
            // credit side: Initial -600 is written as 600 in the credit opening columns
            Assert.Equal("2021\t1\t2202\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t600\t600\t0\t10007\tS001\t印刷厂\t", bals[8]);
            // foreign-currency openings only for accounts flagged FC (1001 of that reply is left out)
            Assert.Equal("2021\t1\t100202\tUSD\t2000\t13000\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1000\t6500\t0\t0\t0\t0\t\t\t\t", bals[12]);
            Assert.Equal("2021\t1\t100202\t*\t2000\t13000\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1000\t6500\t0\t0\t0\t0\t\t\t\t", bals[13]);

            Assert.Equal(new[] { "01\t房屋建筑物\t平均年限法\t5\t", "04\t办公设备\t平均年限法\t2\t" },
                ConvServiceFixture.Records(doc, "FIXEDASSETSGROUP").Skip(1).ToArray());
            Assert.Equal(new[]
            {
                "D01-1\t会议室\t01\t空\t2019-07-01\t\t正常\t平均年限法\t240\t0.05\t1601\t1602\t1602\t120000\t18\t8550\t475.00\t",
                "D02-1\t投影仪\t04\t秘书处\t2020-09-01\t\t正常\t平均年限法\t60\t0.02\t1601\t1602\t1602\t6000\t4\t392\t98.00\t",
            }, ConvServiceFixture.Records(doc, "FIXEDASSETS"));
        }
    }
}
