/*
 * Exports the 新微宝科技 book through PWBExporter with the collection's fixture. It compares the header
 * fields and the ACCT, CUR, VOUCHER and BAL records, each a tab-joined string, against exact
 * expected rows. A second test checks which books Login lists and which columns it fills.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// PWBExporter (etype 101) through the stand-in: data/101, user pwb_user / pwb_pass.
    /// </summary>
    [Collection("ConvService")]
    public class PWBExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public PWBExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Twelve "0\t" fields; every balance row below has them right after its currency column.
        /// </summary>
        private static readonly string Zeros12 = string.Concat(Enumerable.Repeat("0\t", 12));
        /// <summary>
        /// The columns from the three names through the trailing empty fields are the same on every
        /// voucher line of this book.
        /// </summary>
        private const string People = "周一\t吴二\t郑三\t1\tTrue\t\t\t";

        [Fact]
        public void ExportOneAcct_WritesAccountsVouchersAndBalances()
        {
            // Logs in as pwb_user and exports the book picked by its name.
            XmlDocument doc = fixture.Export(new PWBExporter(), "pwb_user", "pwb_pass", "新微宝科技");

            Assert.Equal("微宝新版", ConvServiceFixture.Field(doc, "SOFTNAME"));
            Assert.Equal("20210801", ConvServiceFixture.Field(doc, "STARTDATE"));
            // The start date 20210801 and start period 8 agree; the current period 9 is the month
            // after.
            Assert.Equal("8", ConvServiceFixture.Field(doc, "STARTPERIOD"));
            Assert.Equal("2021", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("9", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            Assert.Equal("2", ConvServiceFixture.Field(doc, "ACCTLEVEL"));
            // Two code levels of widths 4 and 2: 100201 is 1002 followed by 01, at level 2.
            Assert.Equal("4,2", ConvServiceFixture.Field(doc, "ACCTACL"));

            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(11, acct.Length);
            Assert.Contains("1001\t1\t库存现金\t101\tD\t\tRMB\tFalse\tFalse\t\t", acct);
            Assert.Contains("1122\t1\t应收账款\t101\tD\t\tRMB\tFalse\tFalse\t客户\t", acct);
            Assert.Contains("1221\t1\t其他应收款\t101\tD\t\tRMB\tFalse\tTrue\t其他往来\t", acct);
            // Only 库存商品 has a unit and True in the eighth column, and only 其他应收款 has True in the
            // ninth.
            Assert.Contains("1405\t1\t库存商品\t101\tD\t件\tRMB\tTrue\tFalse\t\t", acct);
            Assert.Contains("2202\t1\t应付账款\t201\tC\t\tRMB\tFalse\tFalse\t供应商\t", acct);
            Assert.Contains("100201\t2\t美元户\t101\tD\t\tUSD\tFalse\tFalse\t\t", acct);

            // RMB gets 1 and USD 0 in the third column; the voucher lines below use CNY while the
            // accounts use RMB.
            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t", "USD\t美元\t0\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));

            // dates are the last day of the period; assist items are found by class and name
            Assert.Equal(new[]
            {
                "8\t2021-08-31\t记\t1\t销售\t1122\tCNY\t1\t500.00\t500.00\t0\t0\t0\t" + People + "1\t客户\tKH01\t丁公司\t\t\t",
                // a missing entry number is the line's place in the period
                "8\t2021-08-31\t记\t1\t确认收入\t6001\tCNY\t1\t500.00\t0\t500.00\t0\t0\t" + People + "2\t\t\t\t\t\t",
                "8\t2021-08-31\t记\t2\t收美元\t100201\tUSD\t6.5\t100.00\t650.00\t0\t0\t0\t" + People + "1\t\t\t\t\t\t",
                "8\t2021-08-31\t记\t2\t出库\t1405\tCNY\t1\t650.00\t0\t650.00\t10\t65\t" + People + "2\t\t\t\t\t\t",
                "9\t2021-09-30\t记\t1\t办公用品\t660201\tCNY\t1\t300.00\t300.00\t0\t0\t0\t" + People + "1\t\t\t\t\t\t",
                "9\t2021-09-30\t记\t1\t欠款\t2202\tCNY\t1\t300.00\t0\t300.00\t0\t0\t" + People + "2\t供应商\tGY01\t戊工厂\t\t\t",
                "9\t2021-09-30\t记\t2\t收现\t1001\tCNY\t1\t200.00\t200.00\t0\t0\t0\t" + People + "1\t\t\t\t\t\t",
                // an item the list lacks gets the placeholder code and name
                "9\t2021-09-30\t记\t2\t收款\t1122\tCNY\t1\t200.00\t0\t200.00\t0\t0\t" + People + "2\t客户\t001\t空（请修改）\t\t\t",
            }, ConvServiceFixture.Records(doc, "VOUCHER"));

            // the row without a code is skipped; credit opening amounts are negated
            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            // Each balance comes twice, once under its currency and once under "*"; the USD rows
            // show 100 beside 650, the same 6.5 ratio as the August voucher.
            Assert.Equal(new[]
            {
                "2021\t8\t1001\tRMB\t" + Zeros12 + "2000\t2000\t0\t0\t0\t0\t\t\t\t\t\t",
                "2021\t8\t1001\t*\t" + Zeros12 + "2000\t2000\t0\t0\t0\t0\t\t\t\t\t\t",
                "2021\t8\t1122\tRMB\t" + Zeros12 + "800\t800\t0\t0\t0\t0\t客户\tKH01\t丁公司\t\t\t",
                "2021\t8\t1122\t*\t" + Zeros12 + "800\t800\t0\t0\t0\t0\t客户\tKH01\t丁公司\t\t\t",
                "2021\t8\t100201\tUSD\t" + Zeros12 + "100\t650\t0\t0\t0\t0\t\t\t\t\t\t",
                "2021\t8\t100201\t*\t" + Zeros12 + "100\t650\t0\t0\t0\t0\t\t\t\t\t\t",
                "2021\t8\t4001\tRMB\t" + Zeros12 + "0\t0\t0\t3450\t3450\t0\t\t\t\t\t\t",
                "2021\t8\t4001\t*\t" + Zeros12 + "0\t0\t0\t3450\t3450\t0\t\t\t\t\t\t",
            }, bal);
        }

        [Fact]
        public void Login_ListsOnlyBooksWhoseStartStateIsFalse()
        {
            ListView lv = new ListView();
            // An empty answer means the login worked; the last two arguments are given empty.
            Assert.Equal("", new PWBExporter().Login("pwb_user", "pwb_pass", ref lv, "", ""));
            ListViewItem[] items = lv.Items.Cast<ListViewItem>().ToArray();
            // P2 is left out, and the number column shows 1 and 3, keeping the gap it leaves; the
            // last column holds a per-book token.
            Assert.Equal(new[] { "P1", "P3" }, items.Select(i => i.Text).ToArray());
            Assert.Equal(new[] { "1", "3" }, items.Select(i => i.SubItems[1].Text).ToArray());
            Assert.Equal(new[] { "新微宝科技", "新微宝二号" }, items.Select(i => i.SubItems[2].Text).ToArray());
            Assert.Equal(new[] { "U1", "U1" }, items.Select(i => i.SubItems[3].Text).ToArray());
            Assert.Equal(new[] { "tokP1", "tokP3" }, items.Select(i => i.SubItems[4].Text).ToArray());
        }
    }
}
