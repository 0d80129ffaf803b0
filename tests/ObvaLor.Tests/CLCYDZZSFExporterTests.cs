/*
 * Drives the 浪潮云代账 exporter, which needs a verify code. The code is the one returned by the
 * fixture's ShowVerifyCode for the exporter and folder 4, and it is passed as the last argument to
 * both Export and Login. The export test reads the EXPDATA root's child elements directly.
 * Accounts and balances are checked mostly by membership with Contains, while vouchers are
 * compared whole and in order. The login test checks the code, position, name and user of the two
 * listed books.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 浪潮云代账 (etype 401): login with the code of the shared picture service (folder 4),
    /// export of book 浪潮测试公司.
    /// </summary>
    [Collection("ConvService")]
    public class CLCYDZZSFExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public CLCYDZZSFExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Export_WritesAccountsVouchersBalancesAndAssets()
        {
            // The same instance gets the verify code and runs the export; C# evaluates the
            // ShowVerifyCode argument before Export is called.
            CLCYDZZSFExporter exporter = new CLCYDZZSFExporter();
            XmlDocument doc = fixture.Export(exporter, "lcy_user", "lcy_pass", "浪潮测试公司", "", fixture.ShowVerifyCode(exporter, "4"));
            // root[name] returns the first child element with that name, or null; a missing
            // element would throw NullReferenceException on InnerText rather than fail an
            // assertion.
            XmlNode root = doc.SelectSingleNode("/EXPDATA");

            Assert.Equal("浪潮云代账", root["SOFTNAME"].InnerText);
            Assert.Equal("20220101", root["STARTDATE"].InnerText);
            Assert.Equal("2022", root["CURRYEAR"].InnerText);
            Assert.Equal("2", root["CURRPERIOD"].InnerText);
            Assert.Equal("XQY.Normal", root["DBTYPE"].InnerText);
            Assert.Equal("3", root["ACCTLEVEL"].InnerText);
            Assert.Equal("4,2,2", root["ACCTACL"].InnerText);
            Assert.Equal(3, ConvServiceFixture.Records(doc, "CUR").Length);

            // the group row 1000 (groupID 0) is left out
            string[] accts = ConvServiceFixture.Records(doc, "ACCT");
            // Fourteen accounts remain once the group row is left out.
            Assert.Equal(14, accts.Length);
            Assert.DoesNotContain(accts, a => a.StartsWith("1000\t"));
            Assert.Contains("1122\t1\t应收账款\t101\tD\t\tRMB\tFalse\tFalse\t客户\t", accts);
            Assert.Contains("100201\t2\t工商银行\t101\tD\t\tUSD\tFalse\tFalse\t\t", accts);
            Assert.Contains("1221\t1\t其他应收款\t101\tD\t\tRMB\tFalse\tFalse\t项目组\t", accts);
            // A unit such as 件 sets the quantity flag to True; the assist class column stays empty
            // here.
            Assert.Contains("1405\t1\t库存商品\t101\tD\t件\tRMB\tTrue\tFalse\t\t", accts);
            Assert.Contains("2202\t1\t应付账款\t201\tC\t\tRMB\tFalse\tFalse\t供应商\t", accts);

            // an entry with debit and credit 0 (1001) is left out; only a voucher's first entry
            // gets 空摘要 for an empty summary; an empty maker takes the book's userName; a custom
            // assist class reads itemId, and so does a supplier whose supplierId is the empty GUID
            Assert.Equal(new[]
            {
                "1\t2022-01-10\t记\t1\t销售商品\t1122\tRMB\t1\t1000.00\t1000.00\t0\t0\t0.0\t王会计\t赵审核\t赵审核\t1\tFalse\t\t\t1\t客户\tC01\t甲客户\t\t\t",
                "1\t2022-01-10\t记\t1\t销售商品\t100201\tUSD\t1\t170.00\t170.00\t0\t0\t0.0\t王会计\t赵审核\t赵审核\t1\tFalse\t\t\t2\t\t\t\t\t\t",
                "1\t2022-01-10\t记\t1\t\t6001\tRMB\t1\t1170.00\t0\t1170.00\t0\t0.0\t王会计\t赵审核\t赵审核\t1\tFalse\t\t\t3\t\t\t\t\t\t",
                "2\t2022-02-20\t转\t2\t空摘要\t660201\tRMB\t1\t300.00\t300.00\t0\t0\t0.0\t钱出纳\t赵审核\t赵审核\t0\tFalse\t\t\t1\t部门\tD01\t行政部\t\t\t",
                "2\t2022-02-20\t转\t2\t项目借款\t1221\tRMB\t1\t200.00\t200.00\t0\t0\t0.0\t钱出纳\t赵审核\t赵审核\t0\tFalse\t\t\t2\t项目组\tP01\t一号项目\t\t\t",
                "2\t2022-02-20\t转\t2\t应付费用\t2202\tRMB\t1\t500.00\t0\t500.00\t0\t0.0\t钱出纳\t赵审核\t赵审核\t0\tFalse\t\t\t3\t供应商\tS01\t乙供应商\t\t\t",
            }, ConvServiceFixture.Records(doc, "VOUCHER"));

            string[] bals = ConvServiceFixture.Records(doc, "BAL");
            // Each balance record ends with item class, code and name in columns 22 to 24 and one
            // empty trailing column.
            Assert.Equal(10, bals.Length);
            // 1001 carries figures in columns 4 to 8 as well as the 8000.00 debit opening; its RMB
            // and '*' rows hold the same numbers.
            Assert.Contains("2022\t1\t1001\tRMB\t1200.00\t1200.00\t0\t700.00\t700.00\t0\t0\t0\t0\t0\t0\t0\t8000.00\t8000.00\t0\t0\t0\t0\t\t\t\t", bals);
            Assert.Contains("2022\t1\t1001\t*\t1200.00\t1200.00\t0\t700.00\t700.00\t0\t0\t0\t0\t0\t0\t0\t8000.00\t8000.00\t0\t0\t0\t0\t\t\t\t", bals);
            Assert.Contains("2022\t1\t1122\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t3000.00\t3000.00\t0\t0\t0\t0\t客户\tC01\t甲客户\t", bals);
            // 2202's 1500.00 lands in the credit opening columns 19 and 20, with its supplier
            // after them.
            Assert.Contains("2022\t1\t2202\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1500.00\t1500.00\t0\t供应商\tS01\t乙供应商\t", bals);
            // an item code the assist items lack clears all three item columns
            Assert.Contains("2022\t1\t1122\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t400.00\t400.00\t0\t0\t0\t0\t\t\t\t", bals);
            // 4001's 9900.00 is also written in the credit opening columns, unsigned.
            Assert.Contains("2022\t1\t4001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t9900.00\t9900.00\t0\t\t\t\t", bals);

            // Rows takes an XPath expression, here every FIXEDASSETSGROUP under any
            // FIXEDASSETSGROUPRECORDS. For the card below, 12000 × 0.95 ÷ 60 = 190.00 matches its
            // depreciation column.
            Assert.Equal(new[] { "t1\t电子设备\t平均年限法\t0.05", "t2\t运输设备\t平均年限法\t0.03" },
                ConvServiceFixture.Rows(doc, "//FIXEDASSETSGROUPRECORDS/FIXEDASSETSGROUP"));
            // the expense account is the level-1 account named in depreciationDebitAccount
            Assert.Equal(new[] { "FA01\t服务器\t电子设备\t行政部\t2021-06-15\t\t正常\t平均年限法\t60\t0.05\t1601\t1601\t6602\t12000.00\t10\t2000.00\t190.00\t" },
                ConvServiceFixture.Records(doc, "FIXEDASSETS"));
        }

        [Fact]
        public void Login_SkipsStepZero_SuffixesRepeatedNames()
        {
            // A new exporter is used, so the verify code is fetched for this instance before Login
            // runs.
            CLCYDZZSFExporter exporter = new CLCYDZZSFExporter();
            ListView lv = new ListView();
            Assert.Equal("", exporter.Login("lcy_user", "lcy_pass", ref lv, "", fixture.ShowVerifyCode(exporter, "4")));

            // Only the first four columns are kept (code, position, name, user id); the period
            // column is not checked.
            string[][] rows = lv.Items.Cast<ListViewItem>()
                .Select(i => new[] { i.Text, i.SubItems[1].Text, i.SubItems[2].Text, i.SubItems[3].Text }).ToArray();
            // The second book's name repeats the first, so it is listed as 浪潮测试公司2, and its
            // position column reads 3.
            Assert.Equal(new[]
            {
                new[] { "L1", "1", "浪潮测试公司", "U1" },
                new[] { "L2", "3", "浪潮测试公司2", "U2" },
            }, rows);
        }
    }
}
