/*
 * Runs the 快合财务 exporter against the shared ConvService fixture and checks two things: the book
 * list that Login puts into a ListView, and the tab-separated records that an export writes into
 * the EXPDATA document. Login returns an empty string on success and adds one row per book. An
 * export goes through fixture.Export with user, password and book name, and the resulting
 * XmlDocument is read back with Field and Records. Most expected values are whole records joined
 * by tabs, so a changed column order, a lost trailing tab or a reformatted number fails the test.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 快合财务 (etype 23). The book "JSON问题账套" (KH99) is never exported here: its assist-item
    /// reply is broken on purpose and would open the modal JSONError dialog.
    /// </summary>
    [Collection("ConvService")]
    public class CKHExporterTests
    {
        /// <summary>
        /// xunit supplies this through the constructor; test classes in the ConvService collection
        /// do not run in parallel with each other.
        /// </summary>
        private readonly ConvServiceFixture fixture;

        public CKHExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Login_ListsEveryBookWithItsPeriodRange()
        {
            ListView lv = new ListView();
            // The ListView is passed by ref and filled by Login; the empty return string is the
            // success case this test relies on.
            Assert.Equal("", new CKHExporter().Login("kh_user", "kh_pass", ref lv, "", ""));
            ListViewItem[] items = lv.Items.Cast<ListViewItem>().ToArray();
            Assert.Equal(new[] { "KH01", "KH02", "KH99" }, items.Select(i => i.Text));
            // SubItems[2] is the book name, in the order the books are listed; KH99 is still
            // listed here even though it is never exported.
            Assert.Equal(new[] { "快合测试账套", "快合跨年账套", "JSON问题账套" }, items.Select(i => i.SubItems[2].Text));
            Assert.Equal("U23", items[0].SubItems[3].Text);
            // SubItems[4] packs the first and last period as yyyyMM joined by a tab; the
            // cross-year book spans 202312 to 202401.
            Assert.Equal("202312\t202401", items[1].SubItems[4].Text);
        }

        [Fact]
        public void Export_WritesTheWholeBook()
        {
            XmlDocument doc = fixture.Export(new CKHExporter(), "kh_user", "kh_pass", "快合测试账套");
            Assert.Equal("快合财务", ConvServiceFixture.Field(doc, "SOFTNAME"));
            Assert.Equal("20230101", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("2", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            Assert.Equal("2,20230201,20230228", ConvServiceFixture.Field(doc, "PERIOD2"));
            // ACCTACL gives the digits per level, 4,2,2, so there are three levels and an 8-digit
            // code such as 10020101 (4+2+2) is level 3, as acct[3] shows.
            Assert.Equal("3", ConvServiceFixture.Field(doc, "ACCTLEVEL"));
            Assert.Equal("4,2,2", ConvServiceFixture.Field(doc, "ACCTACL"));

            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(10, acct.Length);
            // ACCT columns are code, level, name, a numeric class, direction D or C, unit,
            // currency, the quantity flag, a second True/False flag, the assist class and an empty
            // trailing column.
            Assert.Equal("1001\t1\t库存现金\t101\tD\t\tRMB\tFalse\tFalse\t\t", acct[0]);
            Assert.Equal("10020101\t3\t基本户\t101\tD\t\tRMB\tFalse\tFalse\t\t", acct[3]);
            // Only the first auxiliary type counts; a unit makes the account quantity-tracked.
            Assert.Equal("1403\t1\t原材料\t101\tD\t千克\tRMB\tTrue\tFalse\t存货\t", acct[5]);
            Assert.Equal("2202\t1\t应付账款\t201\tC\t\tRMB\tFalse\tFalse\t供应商\t", acct[6]);
            Assert.Equal("660201\t2\t办公费\t503\tD\t\tRMB\tFalse\tFalse\t部门\t", acct[9]);

            // The base currency comes first with 1 in its third column; the other currency carries
            // 0.
            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t", "USD\t美元\t0\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));

            string[] vouchers = ConvServiceFixture.Records(doc, "VOUCHER");
            Assert.Equal(6, vouchers.Length);
            // Zero-based, VOUCHER columns 0 to 12 are period, date, word, number, summary,
            // account, currency, rate, amount, debit, credit, quantity and price; column 20 is the
            // entry number and columns 21 to 25 hold item class, code, name, specification and
            // unit.
            Assert.Equal("1\t2023-01-05\t记\t1\t收回货款\t1001\tRMB\t1\t1000\t1000\t0\t0\t0\t张三\t李四\t\t2\tFalse\t\t\t1\t\t\t\t\t\t", vouchers[0]);
            Assert.Equal("1\t2023-01-05\t记\t1\t收回货款\t1122\tRMB\t1\t1000\t0\t1000\t0\t0\t张三\t李四\t\t2\tFalse\t\t\t2\t客户\tC01\t客户甲\t\t\t", vouchers[1]);
            // Quantity is debitNum + creditNum; the item brings its specification and unit.
            Assert.Equal("2\t2023-02-10\t记\t2\t购入钢材\t1403\tRMB\t1\t500\t500\t0\t50\t10\t张三\t\t\t1\tFalse\t\t\t1\t存货\tM01\t钢材\tQ235\t千克\t", vouchers[2]);
            Assert.Equal("2\t2023-02-10\t记\t2\t购入钢材\t2202\tRMB\t1\t500\t0\t500\t0\t0\t张三\t\t\t1\tFalse\t\t\t2\t供应商\tS01\t供应商乙\t\t\t", vouchers[3]);
            // An empty summary becomes "空"; a foreign-currency line keeps its rate.
            Assert.Equal("2\t2023-02-20\t记\t3\t空\t660201\tRMB\t1\t68\t68\t0\t0\t0\t张三\t李四\t\t\tFalse\t\t\t1\t部门\tD01\t行政部\t\t\t", vouchers[4]);
            Assert.Equal("2\t2023-02-20\t记\t3\t付办公费\t10020101\tUSD\t6.8\t68\t0\t68\t0\t0\t张三\t李四\t\t\tFalse\t\t\t2\t\t\t\t\t\t", vouchers[5]);

            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            // Four lines, each written as RMB and as "*"; the line without a code is skipped.
            Assert.Equal(8, bal.Length);
            // BAL columns are year, period, account and currency, then eighteen numbers (columns 4
            // to 21), then item class, code and name in 22 to 24; 5000 here sits in the debit
            // opening columns 16 and 17.
            Assert.Equal("2023\t1\t1001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t5000\t5000\t0\t0\t0\t0\t\t\t\t\t\t", bal[0]);
            Assert.Equal("2023\t1\t1001\t*\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t5000\t5000\t0\t0\t0\t0\t\t\t\t\t\t", bal[1]);
            Assert.Equal("2023\t1\t1122\tRMB\t300\t300\t0\t100\t100\t0\t0\t0\t0\t0\t0\t0\t1200\t1200\t0\t0\t0\t0\t客户\tC01\t客户甲\t\t\t", bal[2]);
            // A credit-side account's negative opening balance is written positive on the credit side.
            Assert.Equal("2023\t1\t2202\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t800\t800\t0\t供应商\tS01\t供应商乙\t\t\t", bal[4]);
            // bal[7] is the '*' copy of the fourth line, 4001, whose 5400 lands in the credit
            // opening columns 19 and 20.
            Assert.Equal("2023\t1\t4001\t*\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t5400\t5400\t0\t\t\t\t\t\t", bal[7]);

            // The depreciation column matches value × (1 − residual rate) ÷ life: 6000 × 0.95 ÷ 36
            // = 158.33; FA002 shows 0 with its whole 300 in the column before.
            Assert.Equal(new[]
            {
                "FA001\t笔记本电脑\t电子设备\t公司\t2022-05-01\t\t正常\t平均年限法\t36\t0.05\t1601\t1602\t660201\t6000\t0\t1500\t158.33\t",
                "FA002\t工具箱\t其他\t公司\t2023-01-01\t\t正常\t一次性折旧\t12\t0\t1601\t1602\t6602\t300\t0\t300\t0\t",
            }, ConvServiceFixture.Records(doc, "FIXEDASSETS"));
            // Skip(1) leaves the first group record out of the comparison, so only the records
            // after it are checked.
            Assert.Equal(new[] { "04\t电子设备\t平均年限法\t0.05", "07\t其他\t一次性折旧\t0" },
                ConvServiceFixture.Records(doc, "FIXEDASSETSGROUP").Skip(1));
        }

        [Fact]
        public void Export_RollsFromDecemberToJanuaryOfTheNextYear()
        {
            // Periods 202312 and 202401 are asked for; a request for 202313 would find no reply.
            XmlDocument doc = fixture.Export(new CKHExporter(), "kh_user", "kh_pass", "快合跨年账套");
            // STARTPERIOD comes from the first period of the range, 202312, while CURRYEAR and
            // CURRPERIOD come from the last, 202401.
            Assert.Equal("12", ConvServiceFixture.Field(doc, "STARTPERIOD"));
            Assert.Equal("2024", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("1", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            // Only the first two columns, period and date, are compared: two lines in period 12 of
            // 2023 and two in period 1 of 2024.
            Assert.Equal(new[] { "12\t2023-12-28", "12\t2023-12-28", "1\t2024-01-08", "1\t2024-01-08" },
                ConvServiceFixture.Records(doc, "VOUCHER").Select(v => string.Join("\t", v.Split('\t').Take(2))));
            // Opening balances are dated at the first period of the range.
            Assert.StartsWith("2023\t12\t1001\tRMB\t", ConvServiceFixture.Records(doc, "BAL")[0]);
        }
    }
}
