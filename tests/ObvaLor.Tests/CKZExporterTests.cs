/*
 * Checks the 快账 exporter in two ways. Login must list only books marked 正常, each row giving code,
 * position, name, user and start period, and it must accept a password full of URL-query signs. An
 * export of 快账测试公司 must produce the expected header fields, accounts, vouchers, balances,
 * currencies, asset groups and asset cards in the EXPDATA document. Vouchers, currencies and asset
 * cards are compared whole and in order. Entry numbers run on across vouchers, so voucher 2's
 * lines are numbered 4 and 5 rather than 1 and 2.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 快账 (etype 27): books K1 (2021-01 to 2021-02) and K2 (2021-02); K3 is not "正常".
    /// </summary>
    [Collection("ConvService")]
    public class CKZExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public CKZExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Login_ListsOnlyNormalBooks_WithTheirStartPeriod()
        {
            ListView lv = new ListView();
            Assert.Equal("", new CKZExporter().Login("kz_user", "kz_pass", ref lv, "", ""));
            // Each row is its sub-items joined by '|': code, position, name, user id and start
            // period as yyyyMM; K3 does not appear.
            Assert.Equal(new[] { "K1|1|快账测试公司|KU1|202101", "K2|2|快账二号公司|KU1|202102" },
                lv.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))));
            // a password with the signs of a query arrives whole (a refusal's message box is closed)
            using (new FormDriver().On(f => true, f => f.Close()))
                Assert.Equal("", new CKZExporter().Login("kz_sign", "k&z#+ %1", ref lv, "", ""));
        }

        [Fact]
        public void ExportOneAcct_WritesTheWholeBook()
        {
            XmlDocument doc = fixture.Export(new CKZExporter(), "kz_user", "kz_pass", "快账测试公司");
            Assert.Equal("快账", doc.SelectSingleNode("EXPDATA/SOFTNAME").InnerText);
            Assert.Equal("20210101", doc.SelectSingleNode("EXPDATA/STARTDATE").InnerText);
            Assert.Equal("2", doc.SelectSingleNode("EXPDATA/CURRPERIOD").InnerText);
            // ACCTACL 4,2,2 gives three levels, so the 8-digit 10020101 in acct[3] is level 3.
            Assert.Equal("3", doc.SelectSingleNode("EXPDATA/ACCTLEVEL").InnerText);
            Assert.Equal("4,2,2", doc.SelectSingleNode("EXPDATA/ACCTACL").InnerText);

            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(10, acct.Length);
            Assert.Equal("10020101\t3\t基本户\t101\tD\t\tRMB\tFalse\tFalse\t\t", acct[3]);
            // 1602 is a credit-side account (C); its balance row below keeps a minus sign rather
            // than being turned positive.
            Assert.Equal("1602\t1\t累计折旧\t102\tC\t\tRMB\tFalse\tFalse\t\t", acct[6]);
            Assert.Equal("6602\t1\t管理费用\t503\tD\t\tRMB\tFalse\tFalse\t部门\t", acct[9]);

            // The all-zero line of voucher 1 is dropped; missing entry numbers count the reply's lines.
            Assert.Equal(new[]
            {
                "1\t2021-01-12\t记\t1\t销售商品\t1122\tRMB\t1\t6000.00\t6000.00\t0\t0\t0\t郑一\t冯二\t陈三\t2\tTrue\t\t\t1\t客户\tKH01\t东方贸易\t\t\t",
                "1\t2021-01-12\t记\t1\t销售商品\t6001\tRMB\t1\t6000.00\t0\t6000.00\t0\t0\t郑一\t冯二\t陈三\t2\tTrue\t\t\t2\t\t\t\t\t\t",
                "1\t2021-01-20\t记\t2\t提现\t1001\tRMB\t1\t500.00\t500.00\t0\t0\t0\t郑一\t冯二\t陈三\t0\tTrue\t\t\t4\t\t\t\t\t\t",
                "1\t2021-01-20\t记\t2\t提现\t10020101\tRMB\t1\t500.00\t0\t500.00\t0\t0\t郑一\t冯二\t陈三\t0\tTrue\t\t\t5\t\t\t\t\t\t",
                "2\t2021-02-09\t记\t1\t财务部办公费\t6602\tRMB\t1\t450.00\t450.00\t0\t0\t0\t郑一\t\t\t1\tFalse\t\t\t1\t部门\tBM02\t财务部\t\t\t",
                "2\t2021-02-09\t记\t1\t财务部办公费\t1001\tRMB\t1\t450.00\t0\t450.00\t0\t0\t郑一\t\t\t1\tFalse\t\t\t2\t\t\t\t\t\t",
            }, ConvServiceFixture.Records(doc, "VOUCHER"));

            // Balance rows put an RMB row and a '*' row per line; bal[4] is an RMB row and bal[9]
            // a '*' row.
            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            Assert.Equal(12, bal.Length);
            // The 2200.00 customer balance sits in the debit opening columns 16 and 17, followed
            // by class 客户, code KH01 and name 东方贸易.
            Assert.Equal("2021\t1\t1122\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t2200.00\t2200.00\t0\t0\t0\t0\t客户\tKH01\t东方贸易\t\t\t", bal[4]);
            // The credit-side 1602 is written as -4000.00 in the credit opening columns 19 and 20.
            Assert.Equal("2021\t1\t1602\t*\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t-4000.00\t-4000.00\t0\t\t\t\t\t\t", bal[9]);

            // The base currency row comes first, before the service's currencies.
            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t", "USD\t美元\t0\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));
            // Group records are read straight from FIXEDASSETSGROUPRECORDS with XPath, and no
            // record is skipped before comparing.
            Assert.Equal(new[] { "03\t机器设备\t平均年限法\t5\t", "04\t办公家具\t平均年限法\t0.03\t" },
                doc.SelectNodes("EXPDATA/FIXEDASSETSGROUPRECORDS/FIXEDASSETSGROUP").Cast<XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public void ExportOneAcct_AssetCards_TakeCategoryValuesAndMonthEnd()
        {
            // A fresh export of the same book; only its asset cards are asserted. The depreciation
            // column matches value × (1 − rate) ÷ life, for example 18000 × 0.95 ÷ 120 = 142.50
            // and 900 × 0.95 ÷ 36 = 23.75, and a blank department or category becomes 空.
            XmlDocument doc = fixture.Export(new CKZExporter(), "kz_user", "kz_pass", "快账测试公司");
            // Method, life, rate and accounts come from the category's FBackInfo; "yyyy年m月" becomes the month's last day.
            Assert.Equal(new[]
            {
                "JQ01\t包装机\t机器设备\t生产部\t2020-06-30\t\t正常\t平均年限法\t120\t0.05\t1601\t1602\t1602\t18000.00\t7\t3000.00\t142.50\t",
                "JJ01\t会议桌\t办公家具\t空\t2019-11-30\t\t正常\t平均年限法\t60\t0.03\t1601\t1602\t1602\t4000.00\t0\t800.00\t0\t",
                "JJ02\t文件柜\t办公家具\t财务部\t2020-02-28\t\t报废\t平均年限法\t60\t0.03\t1601\t1602\t1602\t2000.00\t10\t200.00\t32.33\t",
                // without a category the card keeps its own life, rate and accounts
                "QT01\t饮水机\t空\t行政部\t2020-10-31\t\t正常\t\t36\t0.05\t1601\t1602\t1602\t900.00\t4\t100.00\t23.75\t",
            }, ConvServiceFixture.Records(doc, "FIXEDASSETS"));
        }
    }
}
