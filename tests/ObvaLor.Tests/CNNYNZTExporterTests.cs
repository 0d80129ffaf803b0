using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 诺诺云诺帐通 (etype 996): login with the code of the shown picture, export of book 诺帐通一号.
    /// </summary>
    [Collection("ConvService")]
    public class CNNYNZTExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public CNNYNZTExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Export_WritesAccountsVouchersBalancesAndAssets()
        {
            CNNYNZTExporter exporter = new CNNYNZTExporter();
            XmlDocument doc = fixture.Export(exporter, "nzt_user", "nzt_pass", "诺帐通一号", "", fixture.ShowVerifyCode(exporter, "996"));
            XmlNode root = doc.SelectSingleNode("/EXPDATA");

            Assert.Equal("诺诺云诺帐通", root["SOFTNAME"].InnerText);
            Assert.Equal("20211101", root["STARTDATE"].InnerText);
            Assert.Equal("2022", root["CURRYEAR"].InnerText);
            Assert.Equal("1", root["CURRPERIOD"].InnerText);
            Assert.Equal("XQY.Normal", root["DBTYPE"].InnerText);
            Assert.Equal("3", root["ACCTLEVEL"].InnerText);
            Assert.Equal("4,2,2", root["ACCTACL"].InnerText);
            Assert.Equal(5, ConvServiceFixture.Records(doc, "CUR").Length);

            string[] accts = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(10, accts.Length);
            Assert.Contains("1122\t1\t应收账款\t101\tD\t\t\tTrue\tFalse\t客户\t", accts);
            // several currencies are joined with "/"
            Assert.Contains("100201\t2\t工商银行\t101\tD\t\tRMB/USD\tFalse\tFalse\t\t", accts);
            // a quantity account counts as auxiliary
            Assert.Contains("1405\t1\t库存商品\t101\tD\t件\t\tTrue\tFalse\t\t", accts);
            // "22021" is short for level 2 (width 6): its own part is left-padded with '0'
            Assert.Contains("220201\t2\t货款\t201\tC\t\t\tFalse\tFalse\t\t", accts);

            // periods 202111, 202112 (no vouchers) and, after the roll-over, 202201
            string[] vouchers = ConvServiceFixture.Records(doc, "VOUCHER");
            Assert.Equal(new[]
            {
                "11\t2021-11-05\t记\t1\t销售货物\t1122\tRMB\t1\t1000.00\t1000.00\t0\t0\t0.0\t张会计\t李主管\t李主管\t2\tFalse\t\t\t1\t客户\tC01\t华东客户\t\t\t",
                "11\t2021-11-05\t记\t1\t购入商品\t1405\tRMB\t1\t200.00\t200.00\t0\t10\t20\t张会计\t李主管\t李主管\t2\tFalse\t\t\t2\t\t\t\t\t\t",
                // currencyAmt empty or 0: the original amount is the debit plus the credit
                "11\t2021-11-05\t记\t1\t购入商品\t220201\tRMB\t1\t200.00\t0\t200.00\t0\t0.0\t张会计\t李主管\t李主管\t2\tFalse\t\t\t3\t\t\t\t\t\t",
                "11\t2021-11-05\t记\t1\t销售货物\t6001\tRMB\t1\t1000.00\t0\t1000.00\t0\t0.0\t张会计\t李主管\t李主管\t2\tFalse\t\t\t4\t\t\t\t\t\t",
                // the code is cut at ".", the foreign amount comes from currencyAmt
                "1\t2022-01-12\t收\t3\t收回货款\t10020101\tUSD\t6.5\t100\t650.00\t0\t0\t0.0\t张会计\t\t\t\tFalse\t\t\t1\t\t\t\t\t\t",
                "1\t2022-01-12\t收\t3\t收回货款\t1122\tRMB\t1\t650.00\t0\t650.00\t0\t0.0\t张会计\t\t\t\tFalse\t\t\t2\t客户\tC02\t华南客户\t\t\t",
            }, vouchers);

            string[] bals = ConvServiceFixture.Records(doc, "BAL");
            Assert.Equal(10, bals.Length);
            Assert.Contains("2021\t11\t1001\tRMB\t1200.00\t1200.00\t0\t700.00\t700.00\t0\t0\t0\t0\t0\t0\t0\t5000.00\t5000.00\t0\t0\t0\t0\t\t\t\t\t\t", bals);
            Assert.Contains("2021\t11\t1001\t*\t1200.00\t1200.00\t0\t700.00\t700.00\t0\t0\t0\t0\t0\t0\t0\t5000.00\t5000.00\t0\t0\t0\t0\t\t\t\t\t\t", bals);
            Assert.Contains("2021\t11\t1122\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t3000.00\t3000.00\t0\t0\t0\t0\t客户\tC01\t华东客户\t\t\t", bals);
            // a credit balance comes negative and is written positive on the credit side
            Assert.Contains("2021\t11\t220201\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t2000.00\t2000.00\t0\t\t\t\t\t\t", bals);
            // a foreign-currency account: original amount from initCurrency, local from initAmt
            Assert.Contains("2021\t11\t10020101\tUSD\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1000.00\t6500.00\t0\t0\t0\t0\t\t\t\t\t\t", bals);

            Assert.Equal(new[]
            {
                "FA001\t笔记本电脑\t电子设备\t公司\t2021-03-01\t\t0\t平均年限法\t3\t0.05\t1601\t1602\t6602\t6000.00\t0\t1000.00\t158.33\t",
                // an unknown type becomes 01 未选择; isClear 1 is 清理
                "FA002\t旧货架\t未选择\t公司\t2019-07-01\t\t清理\t平均年限法\t5\t0.04\t1601\t1602\t6602\t2000.00\t0\t1500.00\t32.00\t",
            }, ConvServiceFixture.Records(doc, "FIXEDASSETS"));
            Assert.Equal(new[] { "03\t电子设备\t平均年限法\t5", "01\t未选择\t平均年限法\t4" },
                ConvServiceFixture.Rows(doc, "//FIXEDASSETSGROUPRECORDS/FIXEDASSETSGROUP"));
        }

        [Fact]
        public void Login_SkipsNonObjectsAndEmptyIds_NumberingByArrayIndex()
        {
            CNNYNZTExporter exporter = new CNNYNZTExporter();
            ListView lv = new ListView();
            Assert.Equal("", exporter.Login("nzt_user", "nzt_pass", ref lv, "", fixture.ShowVerifyCode(exporter, "996")));

            ListViewItem[] items = lv.Items.Cast<ListViewItem>().ToArray();
            Assert.Equal(new[] { "Z1", "Z2" }, items.Select(i => i.Text).ToArray());
            Assert.Equal(new[] { "1", "诺帐通一号", "U01" }, new[] { items[0].SubItems[1].Text, items[0].SubItems[2].Text, items[0].SubItems[3].Text });
            // Z2 is the fourth array entry, after a plain string and an entry with an empty id
            Assert.Equal(new[] { "4", "诺帐通二号", "U02" }, new[] { items[1].SubItems[1].Text, items[1].SubItems[2].Text, items[1].SubItems[3].Text });
        }
    }
}
