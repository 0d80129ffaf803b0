/*
 * Exercises the 柠檬云 exporter with one user and password shared by both tests. The export test
 * gathers six header fields into one array. It then compares accounts, the single RMB currency,
 * all eight voucher lines, selected balance rows, asset groups and asset cards. The login test
 * checks that exactly two books are listed, each with code, position, name, an id and its period
 * range. In this book an assist class is written as a numeric id (10004, 10007), and voucher and
 * balance records end right after the item name.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// CNMYDZExporter (etype 108) through the stand-in: data in stubs/ConvService/data/108.
    /// </summary>
    [Collection("ConvService")]
    public class CNMYDZExporterTests
    {
        /// <summary>
        /// Both tests log in with these, so the book list and the exported book come from the same
        /// account.
        /// </summary>
        private const string User = "nmydz_user";
        private const string Password = "nmydz_pass";
        private readonly ConvServiceFixture fixture;

        public CNMYDZExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Export_WritesTheWholeBook()
        {
            XmlDocument doc = fixture.Export(new CNMYDZExporter(), User, Password, "代账客户甲");
            // The array order must match the expected array below: soft name, start date, current
            // period, database type, level count and level widths.
            string[] heads = { ConvServiceFixture.Field(doc, "SOFTNAME"), ConvServiceFixture.Field(doc, "STARTDATE"), ConvServiceFixture.Field(doc, "CURRPERIOD"), ConvServiceFixture.Field(doc, "DBTYPE"), ConvServiceFixture.Field(doc, "ACCTLEVEL"), ConvServiceFixture.Field(doc, "ACCTACL") };
            // ACCTACL 4,2 gives two levels, so the six-digit 100201 is level 2.
            Assert.Equal(new[] { "柠檬云", "20210101", "2", "XQY.Normal", "2", "4,2" }, heads);

            string[] accts = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(10, accts.Length);
            Assert.Equal("1001\t1\t库存现金\t101\tD\t\tRMB\tFalse\tFalse\t\t", accts[0]);
            Assert.Contains("100201\t2\t工商银行\t101\tD\t\tRMB\tFalse\tFalse\t\t", accts);
            // The assist class column holds 10004, the same id the voucher and balance records
            // carry before the item code.
            Assert.Contains("1122\t1\t应收账款\t101\tD\t\tRMB\tFalse\tFalse\t10004\t", accts);
            // A unit (件) makes the account quantity-tracked, shown by the True flag.
            Assert.Contains("1405\t1\t库存商品\t101\tD\t件\tRMB\tTrue\tFalse\t\t", accts);
            Assert.Contains("4001\t1\t实收资本\t301\tC\t\tRMB\tFalse\tFalse\t\t", accts);

            // Only the base currency is written. In the vouchers below, the 1405 line's quantity
            // 16 at price 50 gives its 800 debit, and the empty summary of the last voucher's
            // first line becomes 空.
            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));

            // the line's ASSISTSETTING is the item id: 32 is C002 华南客户
            Assert.Equal(new[]
            {
                "1\t2021-01-08\t记\t1\t销售收入\t1122\tRMB\t1\t2000\t2000\t0\t0\t0\t王会计\t赵主管\t\t1\tFalse\t\t\t1\t10004\tC002\t华南客户\t",
                "1\t2021-01-08\t记\t1\t销售收入\t6001\tRMB\t1\t2000\t0\t2000\t0\t0\t王会计\t赵主管\t\t1\tFalse\t\t\t2\t\t\t\t",
                "1\t2021-01-20\t记\t2\t购进商品\t1405\tRMB\t1\t800\t800\t0\t16\t50\t王会计\t赵主管\t\t2\tFalse\t\t\t1\t\t\t\t",
                "1\t2021-01-20\t记\t2\t购进商品\t2202\tRMB\t1\t800\t0\t800\t0\t0\t王会计\t赵主管\t\t2\tFalse\t\t\t2\t10007\tS001\t远大供应商\t",
                "2\t2021-02-05\t记\t1\t收回货款\t100201\tRMB\t1\t2000\t2000\t0\t0\t0\t王会计\t赵主管\t\t1\tFalse\t\t\t1\t\t\t\t",
                "2\t2021-02-05\t记\t1\t收回货款\t1122\tRMB\t1\t2000\t0\t2000\t0\t0\t王会计\t赵主管\t\t1\tFalse\t\t\t2\t10004\tC002\t华南客户\t",
                "2\t2021-02-25\t记\t2\t空\t660201\tRMB\t1\t150.5\t150.5\t0\t0\t0\t王会计\t\t\t0\tFalse\t\t\t1\t\t\t\t",
                "2\t2021-02-25\t记\t2\t付办公费\t1001\tRMB\t1\t150.5\t0\t150.5\t0\t0\t王会计\t\t\t0\tFalse\t\t\t2\t\t\t\t",
            }, ConvServiceFixture.Records(doc, "VOUCHER"));

            string[] bals = ConvServiceFixture.Records(doc, "BAL");
            // RMB rows sit at positions 0, 2, 4 and 6 here, with bals[1] the '*' copy of 1001.
            Assert.Equal(10, bals.Length);
            Assert.Equal("2021\t1\t1001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t3000\t3000\t0\t0\t0\t0\t\t\t\t", bals[0]);
            Assert.Equal("2021\t1\t1001\t*\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t3000\t3000\t0\t0\t0\t0\t\t\t\t", bals[1]);
            // "1122_C001": the item is found by the account's assist class and the code
            Assert.Equal("2021\t1\t1122\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1200\t1200\t0\t0\t0\t0\t10004\tC001\t华东客户\t", bals[2]);
            // 1405 carries an opening quantity of 20 in column 18 beside the 1000 debit opening,
            // that is 50 per unit.
            Assert.Equal("2021\t1\t1405\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1000\t1000\t20\t0\t0\t0\t\t\t\t", bals[4]);
            // credit side: Initial -1200 is written as 1200 in the credit opening columns
            Assert.Equal("2021\t1\t2202\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1200\t1200\t0\t10007\tS001\t远大供应商\t", bals[6]);

            // Skip(1) drops the first group record; the group ratios read 5 and 4, while the cards
            // below carry 0.05 and 0.04.
            Assert.Equal(new[] { "01\t房屋建筑物\t平均年限法\t5\t", "03\t运输设备\t平均年限法\t4\t" },
                ConvServiceFixture.Records(doc, "FIXEDASSETSGROUP").Skip(1).ToArray());
            // The depreciation column matches value × (1 − rate) ÷ life: 240000 × 0.95 ÷ 240 =
            // 950.00 and 96000 × 0.96 ÷ 48 = 1920.00; column 2 holds the group code (01, 03), not
            // the group name.
            Assert.Equal(new[]
            {
                "C01-1\t仓库\t01\t仓储部\t2018-01-01\t\t正常\t平均年限法\t240\t0.05\t1601\t1602\t1602\t240000\t36\t34200\t950.00\t",
                "C02-1\t货车\t03\t销售部\t2020-03-01\t\t正常\t平均年限法\t48\t0.04\t1601\t1602\t1602\t96000\t9\t18000\t1920.00\t",
            }, ConvServiceFixture.Records(doc, "FIXEDASSETS"));
        }

        [Fact]
        public void Login_SkipsBooksWithoutAnAccountingId()
        {
            ListView lv = new ListView();
            // Login fills the ListView passed by ref and must return an empty string.
            Assert.Equal("", new CNMYDZExporter().Login(User, Password, ref lv, "", ""));
            // Every sub-item of each row is taken, so the expected arrays also pin each row to
            // exactly five columns.
            string[][] rows = lv.Items.Cast<ListViewItem>()
                .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
            Assert.Equal(2, rows.Length);
            // Positions 1 and 4 are kept as listed, not renumbered to 1 and 2.
            Assert.Equal(new[] { "88001", "1", "代账客户甲", "2001", "202101\t202102" }, rows[0]);
            // The period column joins start and end yyyyMM with a tab: 202007 to 202103.
            Assert.Equal(new[] { "88002", "4", "代账客户乙", "2002", "202007\t202103" }, rows[1]);
        }
    }
}
