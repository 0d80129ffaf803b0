/*
 * Checks CYDExporter end to end: each test logs in as one user, exports a book by name through the
 * shared ConvServiceFixture, and compares the sections the export writes (header fields, ACCT,
 * CUR, VOUCHER, BAL, FIXEDASSETS, FIXEDASSETSGROUP) as tab-separated records. The Collection
 * attribute puts the class with the other ConvService test classes, so xUnit runs them one after
 * another against a single fixture instance. The last test reuses one exporter for several books
 * to show that per-book settings are not carried from one export into the next.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// CYDExporter (etype 5) through the stand-in: data/5, user yd_user / yd_pass.
    /// </summary>
    [Collection("ConvService")]
    public class CYDExporterTests
    {
        /// <summary>
        /// xUnit injects this fixture and shares it across the collection; the tests only call
        /// Export on it and its static helpers Field and Records.
        /// </summary>
        private readonly ConvServiceFixture fixture;

        public CYDExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ExportOneAcct_V4Book_WritesAccountsVouchersBalancesAndAssets()
        {
            // Export logs in, selects the named book and returns the written XML; every assertion
            // in this test reads from this one document.
            XmlDocument doc = fixture.Export(new CYDExporter(), "yd_user", "yd_pass", "芸豆影视");

            Assert.Equal("芸豆会计", ConvServiceFixture.Field(doc, "SOFTNAME"));
            Assert.Equal("20211201", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("2022", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("1", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            // Three levels of widths 4,2,2 match the deepest account: 66020101 splits as 6602 + 01
            // + 01.
            Assert.Equal("3", ConvServiceFixture.Field(doc, "ACCTLEVEL"));
            Assert.Equal("4,2,2", ConvServiceFixture.Field(doc, "ACCTACL"));

            // the "1122_7" row of the account list is an assist row and writes no ACCT
            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            // Only 14 records, because the assist row keyed "1122_7" is not counted as an account.
            Assert.Equal(14, acct.Length);
            Assert.Contains("100202\t2\t美元户\t101\tD\t\tUSD\tFalse\tFalse\t\t", acct);
            Assert.Contains("1122\t1\t应收账款\t101\tD\t\tRMB\tFalse\tFalse\t客户\t", acct);
            Assert.Contains("1405\t1\t库存商品\t101\tD\t\tRMB\tTrue\tFalse\t存货\t", acct);
            Assert.Contains("4001\t1\t实收资本\t301\tC\t\tRMB\tFalse\tFalse\t\t", acct);
            Assert.Contains("66020101\t3\t设备折旧\t503\tD\t\tRMB\tFalse\tFalse\t\t", acct);

            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t", "USD\t美元\t0\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));

            // periods 202112 and 202201: the month counter rolls over to January
            string[] vou = ConvServiceFixture.Records(doc, "VOUCHER");
            // Four lines per period; after December the period column goes to 1, not 13.
            Assert.Equal(new[] { "12", "12", "12", "12", "1", "1", "1", "1" }, vou.Select(v => v.Split('\t')[0]).ToArray());
            Assert.Equal("12\t2021-12-05\t记\t1\t应收甲公司\t1122\tRMB\t1\t1200.00\t1200.00\t0\t0\t0\t张三\t张三\t张三\t2\tFalse\t\t\t1\t客户\tK01\t甲公司\t\t\t", vou[0]);
            Assert.Equal("12\t2021-12-05\t记\t1\t确认收入\t6001\tRMB\t1\t1200.00\t0\t1200.00\t0\t0\t张三\t张三\t张三\t2\tFalse\t\t\t2\t\t\t\t\t\t", vou[1]);
            // quantity and price taken from the summary of an inventory line
            Assert.Equal("12\t2021-12-20\t记\t2\t购入胶片(数量:2,单价:350)\t1405\tRMB\t1\t700.00\t700.00\t0\t2\t350\t李四\t李四\t李四\t1\tFalse\t\t\t1\t存货\tC01\t胶片\t35mm\t卷\t", vou[2]);
            // Foreign line: an original amount of 100 at rate 6.5 gives 650.00 in local currency.
            Assert.Equal("1\t2022-01-10\t记\t1\t收美元\t100202\tUSD\t6.5\t100\t650.00\t0\t0\t0\t张三\t张三\t张三\t0\tFalse\t\t\t1\t\t\t\t\t\t", vou[4]);
            Assert.Equal("1\t2022-01-31\t记\t2\t空摘要\t66020101\tRMB\t1\t190.00\t190.00\t0\t0\t0\t李四\t李四\t李四\t0\tFalse\t\t\t1\t\t\t\t\t\t", vou[6]);

            // the USD account is left out of the RMB balances and comes from getbalanceinitusd
            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            // Ten rows means five accounts, each written twice: once with its own currency, once
            // with "*".
            Assert.Equal(10, bal.Length);
            Assert.Equal("2021\t12\t1001\tRMB\t0.0\t0.0\t0\t0.0\t0.0\t0\t0\t0\t0\t0\t0\t0\t5000\t5000\t0\t0\t0\t0\t\t\t\t\t\t", bal[0]);
            Assert.Equal("2021\t12\t1001\t*\t0.0\t0.0\t0\t0.0\t0.0\t0\t0\t0\t0\t0\t0\t0\t5000\t5000\t0\t0\t0\t0\t\t\t\t\t\t", bal[1]);
            Assert.Contains("2021\t12\t1122\tRMB\t300\t300\t0\t100\t100\t0\t0\t0\t0\t0\t0\t0\t800\t800\t0\t0\t0\t0\t客户\tK01\t甲公司\t\t\t", bal);
            Assert.Contains("2021\t12\t1405\tRMB\t0.0\t0.0\t0\t0.0\t0.0\t0\t0\t0\t0\t0\t0\t0\t1050\t1050\t3\t0\t0\t0\t存货\tC01\t胶片\t35mm\t卷\t", bal);
            // a credit account's signed balance goes, negated, into the credit columns
            Assert.Contains("2021\t12\t4001\tRMB\t0.0\t0.0\t0\t0.0\t0.0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t13350\t13350\t0\t\t\t\t\t\t", bal);
            Assert.Equal(new[] { "USD", "*" }, bal.Where(b => b.Split('\t')[2] == "100202").Select(b => b.Split('\t')[3]).ToArray());
            // The USD row holds the original 1000 next to the local 6500, which is 1000 × 6.5.
            Assert.Contains("2021\t12\t100202\tUSD\t0.0\t0.0\t0\t0.0\t0.0\t0\t0\t0\t0\t0\t0\t0\t1000\t6500\t0\t0\t0\t0\t\t\t\t\t\t", bal);

            // an entry date before the start period moves to its first day; months in use up to 202201
            Assert.Equal(new[]
            {
                "ZC01\t摄像机\t设备\t台\t2021-12-01\t\t正常\t平均年限法\t60\t0.05\t1601\t1602\t660201\t12000\t20\t3800\t190\t",
                "ZC02\t灯光架\t空\t公司\t2022-01-10\t\t正常\t平均年限法\t36\t0.05\t1601\t1602\t660201\t3600\t0\t0\t95\t",
            }, ConvServiceFixture.Records(doc, "FIXEDASSETS"));
            // The first group record is the comma-separated header line; the classes after it
            // carry a residual rate of 5, while the asset records above carry 0.05.
            Assert.Equal(new[] { "类别代码,类别名称,主要折旧方法,预计残值率", "1\t设备\t平均年限法\t5\t", "2\t车辆\t平均年限法\t5\t" },
                ConvServiceFixture.Records(doc, "FIXEDASSETSGROUP"));
        }

        [Fact]
        public void Login_NamesDuplicateBooksByEarlierRowAndBlanksDotAndQuestionMark()
        {
            ListView lv = new ListView();
            // Login returns an empty string on success and fills the ListView with one row per
            // book.
            Assert.Equal("", new CYDExporter().Login("yd_user", "yd_pass", ref lv));
            ListViewItem[] items = lv.Items.Cast<ListViewItem>().ToArray();
            Assert.Equal(new[] { "Y1", "Y2", "Y3", "Y4" }, items.Select(i => i.Text).ToArray());
            // SubItems[2] is the shown name and SubItems[4] the name as received: the third book
            // repeats the first book's name and gets the suffix 0, and "." and "?" become spaces.
            Assert.Equal(new[] { "芸豆影视", "芸豆旧版", "芸豆影视0", "星 光 传媒" }, items.Select(i => i.SubItems[2].Text).ToArray());
            Assert.Equal(new[] { "芸豆影视", "芸豆旧版", "芸豆影视", "星.光?传媒" }, items.Select(i => i.SubItems[4].Text).ToArray());
        }

        [Fact]
        public void ExportOneAcct_OldBook_TakesBalancesFromTheAccountPageAndForeignOnesOnlyFromUsd()
        {
            XmlDocument doc = fixture.Export(new CYDExporter(), "yd_user", "yd_pass", "芸豆旧版");

            // The old-version book has only two levels, 4 and 2 wide.
            Assert.Equal("4,2", ConvServiceFixture.Field(doc, "ACCTACL"));
            Assert.Equal(6, ConvServiceFixture.Records(doc, "ACCT").Length);
            Assert.Equal(new[] { "3\t2021-03-08\t记\t1\t收现\t1001\tRMB\t1\t300.00\t300.00\t0\t0\t0\t王五\t王五\t王五\t1\tFalse\t\t\t1\t\t\t\t\t\t" },
                ConvServiceFixture.Records(doc, "VOUCHER").Take(1).ToArray());

            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            // Balances taken from the account page keep their accumulated debit 500 and credit 200
            // beside the opening 1000.
            Assert.Contains("2021\t3\t1001\tRMB\t500\t500\t0\t200\t200\t0\t0\t0\t0\t0\t0\t0\t1000\t1000\t0\t0\t0\t0\t\t\t\t\t\t", bal);
            Assert.Contains("2021\t3\t4001\tRMB\t0.0\t0.0\t0\t0.0\t0.0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1650\t1650\t0\t\t\t\t\t\t", bal);
            // the foreign-currency account (account_key "1002.01") is written by the USD step only
            Assert.Equal(new[] { "USD", "*" }, bal.Where(b => b.Split('\t')[2] == "100201").Select(b => b.Split('\t')[3]).ToArray());
            // The old-version book writes no fixed-asset records.
            Assert.Empty(ConvServiceFixture.Records(doc, "FIXEDASSETS"));
        }

        [Fact]
        public void ExportOneAcct_EachBookStartsWithoutTheCurrencyAndStandardOfTheOneBefore()
        {
            // One exporter serves all three exports, so each export runs after another book has
            // already set its currency and accounting standard.
            CYDExporter exporter = new CYDExporter();
            fixture.Export(exporter, "yd_user", "yd_pass", "芸豆影视");
            // a non-profit book without foreign currency: its assist row is deeper than any
            // account, and its entries have an empty currency
            XmlDocument doc = fixture.Export(exporter, "yd_user", "yd_pass", "星 光 传媒");
            Assert.Equal("MF.Normal", ConvServiceFixture.Field(doc, "DBTYPE"));
            // One level, 4 wide, even though this book's assist row is deeper than any of its
            // accounts.
            Assert.Equal("1", ConvServiceFixture.Field(doc, "ACCTLEVEL"));
            Assert.Equal("4", ConvServiceFixture.Field(doc, "ACCTACL"));
            Assert.Contains("4101\t1\t捐赠收入\t501\tC\t\tRMB\tFalse\tFalse\t\t", ConvServiceFixture.Records(doc, "ACCT"));
            // The entry came with an empty currency and is written as RMB at rate 1.
            Assert.Equal("3\t2021-03-10\t记\t1\t收捐赠\t1001\tRMB\t1\t500.00\t500.00\t0\t0\t0\t赵六\t赵六\t赵六\t1\tFalse\t\t\t1\t\t\t\t\t\t",
                ConvServiceFixture.Records(doc, "VOUCHER")[0]);
            // Four rows: two accounts, each with its currency row and its "*" row.
            Assert.Equal(4, ConvServiceFixture.Records(doc, "BAL").Length);
            // a standard book after it has the standard classes again
            doc = fixture.Export(exporter, "yd_user", "yd_pass", "芸豆旧版");
            // This re-export comes right after the non-profit book, so the class column of 4001
            // would show any standard left over from that book.
            Assert.Contains("4001\t1\t实收资本\t401\tC\t\tRMB\tFalse\tFalse\t\t", ConvServiceFixture.Records(doc, "ACCT"));
        }
    }
}
