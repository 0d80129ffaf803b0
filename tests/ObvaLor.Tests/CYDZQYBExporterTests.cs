using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 云代账企业版 (etype 998): login with the code of the shared picture service (folder 4),
    /// export of book 企业版测试.
    /// </summary>
    [Collection("ConvService")]
    public class CYDZQYBExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public CYDZQYBExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Export_WritesCurrenciesAccountsVouchersBalancesAndAssets()
        {
            CYDZQYBExporter exporter = new CYDZQYBExporter();
            // the book is found by getacct only with the CustomerID of the list's fifth column
            XmlDocument doc = fixture.Export(exporter, "qyb_user", "qyb_pass", "企业版测试", "", fixture.ShowVerifyCode(exporter, "4"));
            XmlNode root = doc.SelectSingleNode("/EXPDATA");

            Assert.Equal("云代账企业版", root["SOFTNAME"].InnerText);
            Assert.Equal("20221101", root["STARTDATE"].InnerText);
            Assert.Equal("2023", root["CURRYEAR"].InnerText);
            Assert.Equal("1", root["CURRPERIOD"].InnerText);
            Assert.Equal("XQY.Normal", root["DBTYPE"].InnerText);
            Assert.Equal("3", root["ACCTLEVEL"].InnerText);
            // widths come from the segment numbers (_fnumber)
            Assert.Equal("4,2,2", root["ACCTACL"].InnerText);
            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t", "USD\t美元\t0\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));

            string[] accts = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(10, accts.Length);
            Assert.DoesNotContain(accts, a => a.StartsWith("1000\t"));
            Assert.Contains("1122\t1\t应收账款\t101\tD\t\tRMB\tFalse\tFalse\t客户\t", accts);
            // the currency name of the account is looked up among the currencies
            Assert.Contains("100201\t2\t工商银行\t101\tD\t\tUSD\tFalse\tFalse\t\t", accts);
            Assert.Contains("1405\t1\t库存商品\t101\tD\t件\tRMB\tTrue\tFalse\t\t", accts);
            // "22021" is short for level 2 (cumulative width 6): its own part is padded with 'A'
            Assert.Contains("2202A1\t2\t货款\t201\tC\t\tRMB\tFalse\tFalse\t\t", accts);

            // periods 202211, 202212 (no vouchers), then 202301 after the roll-over; the padded
            // code replaces 22021; the currency is the one whose fixed rate equals the entry's rate
            Assert.Equal(new[]
            {
                "11\t2022-11-05\t记\t1\t赊销商品\t1122\tRMB\t1\t2000.00000000\t2000.00\t0\t0\t0.0\t孙制单\t周审核\t周审核\t2\tFalse\t\t\t1\t客户\tK01\t甲公司\t\t\t",
                "11\t2022-11-05\t记\t1\t结转成本\t1405\tRMB\t1\t300.00000000\t0\t300.00\t15\t20\t孙制单\t周审核\t周审核\t2\tFalse\t\t\t2\t\t\t\t\t\t",
                "11\t2022-11-05\t记\t1\t结转成本\t2202A1\tRMB\t1\t300.00000000\t300.00\t0\t0\t0.0\t孙制单\t周审核\t周审核\t2\tFalse\t\t\t3\t\t\t\t\t\t",
                "11\t2022-11-05\t记\t1\t赊销商品\t6001\tRMB\t1\t2000.00000000\t0\t2000.00\t0\t0.0\t孙制单\t周审核\t周审核\t2\tFalse\t\t\t4\t\t\t\t\t\t",
                "1\t2023-01-09\t记\t4\t收汇\t10020101\tUSD\t6.9\t100.00000000\t690.00\t0\t0\t0.0\t孙制单\t\t\t0\tFalse\t\t\t1\t\t\t\t\t\t",
                "1\t2023-01-09\t记\t4\t\t1122\tRMB\t1\t690.00000000\t0\t690.00\t0\t0.0\t孙制单\t\t\t0\tFalse\t\t\t2\t客户\tK02\t乙公司\t\t\t",
            }, ConvServiceFixture.Records(doc, "VOUCHER"));

            string[] bals = ConvServiceFixture.Records(doc, "BAL");
            Assert.Equal(8, bals.Length);
            Assert.Contains("2022\t11\t1001\tRMB\t1200\t1200\t0\t700\t700\t0\t0\t0\t0\t0\t0\t0\t5000\t5000\t0\t0\t0\t0\t\t\t\t", bals);
            Assert.Contains("2022\t11\t1001\t*\t1200\t1200\t0\t700\t700\t0\t0\t0\t0\t0\t0\t0\t5000\t5000\t0\t0\t0\t0\t\t\t\t", bals);
            Assert.Contains("2022\t11\t1122\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t2000\t2000\t0\t0\t0\t0\t客户\tK01\t甲公司\t", bals);
            // a credit balance comes negative and is written positive on the credit side
            Assert.Contains("2022\t11\t2202A1\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1200\t1200\t0\t\t\t\t", bals);
            Assert.Contains("2022\t11\t4001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t5800\t5800\t0\t\t\t\t", bals);

            Assert.Equal(new[] { "03\t电子设备\t平均年限法\t0.05" }, ConvServiceFixture.Rows(doc, "//FIXEDASSETSGROUPRECORDS/FIXEDASSETSGROUP"));
            Assert.Equal(new[] { "QF01\t打印机\t电子设备\t管理\t2022-03-01\t\t正常\t平均年限法\t36\t0.05\t1601\t1602\t1601\t3600.00\t8\t800.00\t95.00\t" },
                ConvServiceFixture.Records(doc, "FIXEDASSETS"));
        }

        [Fact]
        public void Login_SkipsStepZero_UserFromFirstZtUser_CustomerIdAsExtraColumn()
        {
            CYDZQYBExporter exporter = new CYDZQYBExporter();
            ListView lv = new ListView();
            Assert.Equal("", exporter.Login("qyb_user", "qyb_pass", ref lv, "", fixture.ShowVerifyCode(exporter, "4")));

            string[][] rows = lv.Items.Cast<ListViewItem>()
                .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
            Assert.Equal(new[]
            {
                new[] { "Q1", "1", "企业版测试", "qu1", "C100" },
                new[] { "Q2", "3", "企业版二号", "qu2", "C102" },
            }, rows);
        }
    }
}
