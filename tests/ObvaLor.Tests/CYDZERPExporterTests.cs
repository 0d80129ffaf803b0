using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using rensavio;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 云代帐ERP版 (etype 999): login with the enterprise number, export of book ERP测试甲.
    /// </summary>
    [Collection("ConvService")]
    public class CYDZERPExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public CYDZERPExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Export_WritesAccountsVouchersBalancesAndAssets()
        {
            CYDZERPExporter exporter = new CYDZERPExporter();
            PictureBox pb = new PictureBox();
            Assert.False(exporter.DisplayVerifyPic(ref pb));
            XmlDocument doc = fixture.Export(exporter, "erp_user", "erp_pass", "ERP测试甲", "E999");
            XmlNode root = doc.SelectSingleNode("/EXPDATA");

            Assert.Equal("云代帐ERP版", root["SOFTNAME"].InnerText);
            Assert.Equal("20230301", root["STARTDATE"].InnerText);
            Assert.Equal("2023", root["CURRYEAR"].InnerText);
            Assert.Equal("3", root["CURRPERIOD"].InnerText);
            Assert.Equal("XQY.Normal", root["DBTYPE"].InnerText);
            Assert.Equal("3", root["ACCTLEVEL"].InnerText);
            Assert.Equal("4,2,2", root["ACCTACL"].InnerText);
            Assert.Equal(3, ConvServiceFixture.Records(doc, "CUR").Length);

            string[] accts = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(11, accts.Length);
            Assert.DoesNotContain(accts, a => a.StartsWith("1000\t"));
            Assert.Contains("1122\t1\t应收账款\t101\tD\t\tRMB\tFalse\tFalse\t客户\t", accts);
            Assert.Contains("10020101\t3\t基本户\t101\tD\t\tRMB\tFalse\tFalse\t\t", accts);
            Assert.Contains("4001\t1\t实收资本\t401\tC\t\tRMB\tFalse\tFalse\t\t", accts);
            // "66021" is short for level 2 (width 6): its own part is left-padded with 'a'
            Assert.Contains("6602a1\t2\t办公费\t503\tD\t\tRMB\tFalse\tFalse\t部门\t", accts);

            // the start period is the current one, so vouchers are asked through 2023-12; an
            // empty maker takes the book's userName, an empty first summary becomes 空摘要
            Assert.Equal(new[]
            {
                "3\t2023-03-06\t记\t1\t销售\t1122\tRMB\t1\t5000.00\t5000.00\t0\t0\t0.0\t吴会计\t郑审核\t郑审核\t1\tFalse\t\t\t1\t客户\tK1\t丙客户\t\t\t",
                "3\t2023-03-06\t记\t1\t销售\t6001\tRMB\t1\t5000.00\t0\t5000.00\t0\t0.0\t吴会计\t郑审核\t郑审核\t1\tFalse\t\t\t2\t\t\t\t\t\t",
                "12\t2023-12-28\t付\t7\t空摘要\t6602a1\tRMB\t1\t800.00\t800.00\t0\t0\t0.0\t冯出纳\t郑审核\t郑审核\t3\tFalse\t\t\t1\t部门\tD1\t财务部\t\t\t",
                "12\t2023-12-28\t付\t7\t付办公费\t10020101\tRMB\t1\t800.00\t0\t800.00\t0\t0.0\t冯出纳\t郑审核\t郑审核\t3\tFalse\t\t\t2\t\t\t\t\t\t",
            }, ConvServiceFixture.Records(doc, "VOUCHER"));

            string[] bals = ConvServiceFixture.Records(doc, "BAL");
            Assert.Equal(10, bals.Length);
            Assert.Contains("2023\t3\t1001\tRMB\t500.00\t500.00\t0\t100.00\t100.00\t0\t0\t0\t0\t0\t0\t0\t2000.00\t2000.00\t0\t0\t0\t0\t\t\t\t", bals);
            Assert.Contains("2023\t3\t1001\t*\t500.00\t500.00\t0\t100.00\t100.00\t0\t0\t0\t0\t0\t0\t0\t2000.00\t2000.00\t0\t0\t0\t0\t\t\t\t", bals);
            // "1122_K1": account, then the item number
            Assert.Contains("2023\t3\t1122\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t4000.00\t4000.00\t0\t0\t0\t0\t客户\tK1\t丙客户\t", bals);
            // a credit balance comes negative and is written positive on the credit side
            Assert.Contains("2023\t3\t4001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t36000.00\t36000.00\t0\t\t\t\t", bals);
            // the padded code replaces 66021; without an item number the item columns stay empty
            Assert.Contains("2023\t3\t6602a1\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t\t\t\t", bals);

            Assert.Equal(new[] { "02\t办公设备\t平均年限法\t0.04" }, ConvServiceFixture.Rows(doc, "//FIXEDASSETSGROUPRECORDS/FIXEDASSETSGROUP"));
            // cards are asked for the widened end period 202312; the expense account is the
            // level-1 account named in depreciationDebitAccount
            Assert.Equal(new[] { "EF01\t办公桌\t办公设备\t财务部\t2022-08-20\t\t正常\t平均年限法\t60\t0.04\t1601\t1601\t6602\t2400.00\t5\t380.00\t38.40\t" },
                ConvServiceFixture.Records(doc, "FIXEDASSETS"));
        }

        [Fact]
        public void Login_SkipsStepZero_ShowsBookNumberAndCompany()
        {
            CYDZERPExporter exporter = new CYDZERPExporter();
            ListView lv = new ListView();
            Assert.Equal("", exporter.Login("erp_user", "erp_pass", ref lv, "E999", ""));

            string[][] rows = lv.Items.Cast<ListViewItem>()
                .Select(i => new[] { i.Text, i.SubItems[1].Text, i.SubItems[2].Text, i.SubItems[3].Text }).ToArray();
            Assert.Equal(new[]
            {
                new[] { "E1", "001", "ERP测试甲", "co1" },
                new[] { "E2", "003", "ERP测试乙", "co2" },
            }, rows);
        }
    }
}
