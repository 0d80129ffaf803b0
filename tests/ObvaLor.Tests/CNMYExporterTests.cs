using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// CNMYExporter (etype 8) through the stand-in: data in stubs/ConvService/data/8.
    /// </summary>
    [Collection("ConvService")]
    public class CNMYExporterTests
    {
        private const string User = "nmy_user";
        private const string Password = "nmy_pass";
        private readonly ConvServiceFixture fixture;

        public CNMYExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Export_WritesTheWholeBook()
        {
            XmlDocument doc = fixture.Export(new CNMYExporter(), User, Password, "柠檬商贸");
            string[] heads = { ConvServiceFixture.Field(doc, "SOFTNAME"), ConvServiceFixture.Field(doc, "STARTDATE"), ConvServiceFixture.Field(doc, "STARTPERIOD"), ConvServiceFixture.Field(doc, "CURRYEAR"), ConvServiceFixture.Field(doc, "CURRPERIOD"), ConvServiceFixture.Field(doc, "DBTYPE"), ConvServiceFixture.Field(doc, "ACCTLEVEL"), ConvServiceFixture.Field(doc, "ACCTACL") };
            Assert.Equal(new[] { "柠檬云", "20210101", "1", "2021", "2", "XQY.Normal", "3", "4,2,2" }, heads);

            string[] accts = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(14, accts.Length);
            Assert.Equal("1001\t1\t库存现金\t101\tD\t\tRMB\tFalse\tFalse\t\t", accts[0]);
            Assert.Contains("100202\t2\t中国银行美元户\t101\tD\t\tUSD\tFalse\tFalse\t\t", accts);
            Assert.Contains("1405\t1\t库存商品\t101\tD\t件\tRMB\tTrue\tFalse\t10006\t", accts);
            // ASN "10007,10008": only the first type is kept
            Assert.Contains("2202\t1\t应付账款\t201\tC\t\tRMB\tFalse\tFalse\t10007\t", accts);
            Assert.Contains("5001\t1\t生产成本\t401\tD\t\tRMB\tFalse\tFalse\t\t", accts);
            Assert.Contains("66020101\t3\t文具\t503\tD\t\tRMB\tFalse\tFalse\t\t", accts);

            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t", "USD\t美元\t0\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));

            Assert.Equal(new[]
            {
                "1\t2021-01-05\t记\t1\t销售商品\t1122\tRMB\t1\t0\t1000\t0\t0\t0\t张三\t李四\t\t1\tFalse\t\t\t1\t10004\tC001\t华东客户\t\t\t",
                "1\t2021-01-05\t记\t1\t销售商品\t6001\tRMB\t1\t0\t0\t1000\t0\t0\t张三\t李四\t\t1\tFalse\t\t\t2\t\t\t\t\t\t",
                "1\t2021-01-18\t记\t2\t采购甲商品\t1405\tRMB\t1\t0\t500\t0\t10\t50\t张三\t李四\t\t3\tFalse\t\t\t1\t10006\tG001\t甲商品\t\t件\t",
                "1\t2021-01-18\t记\t2\t采购甲商品\t2202\tRMB\t1\t0\t0\t500\t0\t0\t张三\t李四\t\t3\tFalse\t\t\t2\t10007\tS001\t远大供应商\t\t\t",
                "2\t2021-02-03\t记\t1\t收美元货款\t100202\tUSD\t6.5\t1000\t6500\t0\t0\t0\t张三\t李四\t\t1\tFalse\t\t\t1\t\t\t\t\t\t",
                "2\t2021-02-03\t记\t1\t退美元货款\t100202\tUSD\t6.5\t-100\t0\t650\t0\t0\t张三\t李四\t\t1\tFalse\t\t\t2\t\t\t\t\t\t",
                "2\t2021-02-03\t记\t1\t收美元货款\t1122\tRMB\t1\t0\t0\t5850\t0\t0\t张三\t李四\t\t1\tFalse\t\t\t3\t10004\tC001\t华东客户\t\t\t",
                "2\t2021-02-26\t记\t2\t空\t66020101\tRMB\t1\t0\t200\t0\t0\t0\t张三\t李四\t\t0\tFalse\t\t\t1\t\t\t\t\t\t",
                "2\t2021-02-26\t记\t2\t买文具\t1001\tRMB\t1\t0\t0\t200\t0\t0\t张三\t李四\t\t0\tFalse\t\t\t2\t\t\t\t\t\t",
            }, ConvServiceFixture.Records(doc, "VOUCHER"));

            string[] bals = ConvServiceFixture.Records(doc, "BAL");
            Assert.Equal(14, bals.Length);
            Assert.Equal("2021\t1\t1001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t5000\t5000\t0\t0\t0\t0\t\t\t\t", bals[0]);
            Assert.Equal("2021\t1\t1001\t*\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t5000\t5000\t0\t0\t0\t0\t\t\t\t", bals[1]);
            Assert.Equal("2021\t1\t1122\tRMB\t1000\t1000\t0\t5850\t5850\t0\t0\t0\t0\t0\t0\t0\t3000\t3000\t0\t0\t0\t0\t10004\tC001\t华东客户\t", bals[4]);
            Assert.Equal("2021\t1\t1405\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t500\t500\t10\t0\t0\t0\t10006\tG001\t甲商品\t", bals[6]);
            // credit-side opening: Initial -2000 goes to the credit columns as 2000
            Assert.Equal("2021\t1\t2202\tRMB\t0\t0\t0\t500\t500\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t2000\t2000\t0\t10007\tS001\t远大供应商\t", bals[8]);
            Assert.Equal("2021\t1\t100202\tUSD\t1000\t6500\t0\t100\t650\t0\t0\t0\t0\t0\t0\t0\t1000\t6500\t0\t0\t0\t0\t\t\t\t", bals[12]);
            Assert.Equal("2021\t1\t100202\t*\t1000\t6500\t0\t100\t650\t0\t0\t0\t0\t0\t0\t0\t1000\t6500\t0\t0\t0\t0\t\t\t\t", bals[13]);

            Assert.Equal(new[] { "01\t房屋建筑物\t平均年限法\t5\t", "02\t电子设备\t平均年限法\t3\t" },
                ConvServiceFixture.Records(doc, "FIXEDASSETSGROUP").Skip(1).ToArray());
            Assert.Equal(new[]
            {
                "A01-1\t办公楼\t01\t空\t2019-01-01\t\t正常\t平均年限法\t240\t0.05\t1601\t1602\t1602\t480000\t24\t45600\t1900.00\t",
                "A01-2\t办公楼附属\t01\t行政部\t2019-01-01\t\t不正常\t平均年限法\t120\t0.05\t1601\t1602\t1602\t12000\t0\t2280\t95.00\t",
                "A02-1\t笔记本电脑\t02\t财务部\t2020-06-01\t\t正常\t平均年限法\t36\t0.03\t1601\t1602\t1602\t7200\t6\t1164\t194.00\t",
            }, ConvServiceFixture.Records(doc, "FIXEDASSETS"));
        }

        [Fact]
        public void Login_ListsEveryBookAndNumbersARepeatedName()
        {
            ListView lv = new ListView();
            Assert.Equal("", new CNMYExporter().Login(User, Password, ref lv, "", ""));
            string[][] rows = lv.Items.Cast<ListViewItem>()
                .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
            Assert.Equal(new[] { "101", "1", "柠檬商贸", "1", "A101" }, rows[0]);
            Assert.Equal(new[] { "102", "2", "柠檬商贸1", "1", "A102" }, rows[1]);
            Assert.Equal(new[] { "103", "3", "柠檬民非", "3", "A103" }, rows[2]);
        }

        [Fact]
        public void Export_OfAStandardThreeBookOverTheYearEnd()
        {
            CNMYExporter exporter = new CNMYExporter();
            XmlDocument doc = fixture.Export(exporter, User, Password, "柠檬民非");
            Assert.Equal("MF.Normal", ConvServiceFixture.Field(doc, "DBTYPE"));
            Assert.Equal("20201201", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("2,20200201,20200229", ConvServiceFixture.Field(doc, "PERIOD2"));
            string[] accts = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Contains("5001\t1\t生产成本\t505\tD\t\tRMB\tFalse\tFalse\t\t", accts);
            Assert.Contains("4001\t1\t实收资本\t501\tC\t\tRMB\tFalse\tFalse\t\t", accts);
            // period 12 of 2020 asks period=12, January 2021 asks period=13 and is written as 1
            string[] vouchers = ConvServiceFixture.Records(doc, "VOUCHER");
            Assert.Equal(new[] { "12", "12", "1", "1" }, vouchers.Select(v => v.Split('\t')[0]).ToArray());
            Assert.Equal("2021-01-12", vouchers[2].Split('\t')[1]);
            Assert.Equal("领料\t1405\tRMB\t1\t0\t0\t300\t6\t50", string.Join("\t", vouchers[1].Split('\t').Skip(4).Take(9)));
            Assert.All(ConvServiceFixture.Records(doc, "BAL"), b => Assert.StartsWith("2020\t12\t", b));
            // an empty card reply writes no card records
            Assert.Empty(ConvServiceFixture.Records(doc, "FIXEDASSETS"));
            // the next book of the same login is back on the ordinary account classes
            Assert.Equal("True", exporter.ExportOneAcct("1", "101", "柠檬商贸", "A101"));
            doc.Load(System.IO.Path.Combine(fixture.ExportDir, User, "柠檬商贸.xml"));
            Assert.Contains("5001\t1\t生产成本\t401\tD\t\tRMB\tFalse\tFalse\t\t", ConvServiceFixture.Records(doc, "ACCT"));
        }
    }
}
