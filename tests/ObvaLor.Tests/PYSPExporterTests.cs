using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 云算盘代帐 (etype 104): companies listed by Login, export of one company through the stand-in.
    /// </summary>
    [Collection("ConvService")]
    public class PYSPExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public PYSPExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Login_LeavesOutCompaniesOfStatus1()
        {
            ListView lv = new ListView();
            Assert.Equal("", new PYSPExporter().Login("ysp_user", "ysp_pass", ref lv, "", ""));
            ListViewItem[] items = lv.Items.Cast<ListViewItem>().ToArray();
            Assert.Equal(new[] { "E1", "E3" }, items.Select(i => i.Text));
            Assert.Equal(new[] { "云算盘测试公司", "云算盘民非单位" }, items.Select(i => i.SubItems[2].Text));
            // The number column keeps the server position, so the skipped company leaves a gap.
            Assert.Equal(new[] { "1", "3" }, items.Select(i => i.SubItems[1].Text));
            Assert.Equal("AU1", items[1].SubItems[3].Text);
        }

        [Fact]
        public void Export_WritesTheWholeBook()
        {
            XmlDocument doc = fixture.Export(new PYSPExporter(), "ysp_user", "ysp_pass", "云算盘测试公司");
            Assert.Equal("云算盘代帐", ConvServiceFixture.Field(doc, "SOFTNAME"));
            Assert.Equal("XQY.Normal", ConvServiceFixture.Field(doc, "DBTYPE"));
            Assert.Equal("20230101", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("2", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            Assert.Equal("2", ConvServiceFixture.Field(doc, "ACCTLEVEL"));
            Assert.Equal("4,2", ConvServiceFixture.Field(doc, "ACCTACL"));

            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(10, acct.Length);
            Assert.Equal("1001\t1\t库存现金\t101\tD\t\tRMB\tFalse\tFalse\t\t", acct[0]);
            Assert.Equal("1122\t1\t应收账款\t101\tD\t\tRMB\tFalse\tFalse\t客户\t", acct[1]);
            // 原材料 is an inventory account whatever its auxiliary says.
            Assert.Equal("1403\t1\t原材料\t101\tD\t\tRMB\tTrue\tFalse\t存货\t", acct[2]);
            Assert.Equal("2202\t1\t应付账款\t201\tC\t\tRMB\tFalse\tFalse\t供应商\t", acct[5]);
            // Dashed codes are joined and each segment padded to its level's width.
            Assert.Equal("560201\t2\t折旧费\t503\tD\t\tRMB\tFalse\tFalse\t部门\t", acct[8]);
            Assert.Equal("560202\t2\t办公费\t503\tD\t\tRMB\tFalse\tFalse\t\t", acct[9]);

            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t", "USD\t美元\t0\t*\t", "HKD\t港币\t0\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));

            string[] v = ConvServiceFixture.Records(doc, "VOUCHER");
            Assert.Equal(9, v.Length);
            // Money arrives in cents.
            Assert.Equal("1\t2023-01-10\t记\t1\t收回货款\t1001\tRMB\t1\t1200\t1200\t0\t0\t0\t王会计\t赵主管\t\t2\tFalse\t\t\t1\t\t\t\t\t\t", v[0]);
            Assert.Equal("1\t2023-01-10\t记\t1\t收回货款\t1122\tRMB\t1\t1200\t0\t1200\t0\t0\t王会计\t赵主管\t\t2\tFalse\t\t\t2\t客户\tC001\t客户甲\t\t\t", v[1]);
            // A detail with voucher items is written once per item, priced money / quantity.
            Assert.Equal("2\t2023-02-15\t记\t2\t购入材料\t1403\tRMB\t1\t500\t500\t0\t10\t50\t王会计\t\t\t\tFalse\t\t\t1\t存货\tM001\t钢材\tQ235\t千克\t", v[2]);
            Assert.Equal("2\t2023-02-15\t记\t2\t购入材料\t1403\tRMB\t1\t200\t200\t0\t4\t50\t王会计\t\t\t\tFalse\t\t\t2\t存货\tM002\t铜材\tT2\t千克\t", v[3]);
            // Without a value list the item code is the part after the dash.
            Assert.Equal("2\t2023-02-15\t记\t2\t购入材料\t2202\tRMB\t1\t700\t0\t700\t0\t0\t王会计\t\t\t\tFalse\t\t\t3\t供应商\tS01\t供应商乙\t\t\t", v[4]);
            // A later detail with voucher items goes on numbering after the lines before it.
            Assert.Equal(new[] { "4", "5" }, v.Skip(5).Take(2).Select(r => r.Split('\t')[20]));
            // An assisted account without auxiliary gets the placeholder item; an empty summary "空".
            Assert.Equal("2\t2023-02-28\t转\t1\t计提折旧\t560201\tRMB\t1\t190\t190\t0\t0\t0\t王会计\t赵主管\t钱出纳\t\tFalse\t\t\t1\t部门\t000\t空\t\t\t", v[7]);
            Assert.Equal("2\t2023-02-28\t转\t1\t空\t1602\tRMB\t1\t190\t0\t190\t0\t0\t王会计\t赵主管\t钱出纳\t\tFalse\t\t\t2\t\t\t\t\t\t", v[8]);

            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            Assert.Equal(6, bal.Length);
            Assert.Equal("2023\t1\t1001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t8000\t8000\t0\t0\t0\t0\t\t\t\t\t\t", bal[0]);
            Assert.Equal("2023\t1\t1001\t*\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t8000\t8000\t0\t0\t0\t0\t\t\t\t\t\t", bal[1]);
            // Currency "False" is RMB; the quantity is the balance item's number of that code.
            Assert.Equal("2023\t1\t1403\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t2000\t2000\t40\t0\t0\t0\t存货\tM001\t存货\tQ235\t千克\t", bal[2]);
            // Opening credit amounts are negated.
            Assert.Equal("2023\t1\t3001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t10000\t10000\t0\t\t\t\t\t\t", bal[4]);

            Assert.Equal(new[]
            {
                // Booked before the start period: dated at its first day; 8 months used to 2023-02.
                "GD001\t服务器\t电子设备\t管理部\t2023-01-01\t\t正常\t平均年限法\t60\t0.05\t1601\t1602\t560201\t12000\t8\t1500\t190\t",
                "GD002\t仓库\t房屋、建筑物\t销售部\t2023-02-01\t\t正常\t平均年限法\t240\t0\t1601\t1602\t1601\t48000\t0\t0\t200\t",
            }, ConvServiceFixture.Records(doc, "FIXEDASSETS"));
            Assert.Equal(new[] { "5\t电子设备\t平均年限法\t5", "1\t房屋、建筑物\t平均年限法\t0" },
                ConvServiceFixture.Records(doc, "FIXEDASSETSGROUP").Skip(1));
        }

        [Fact]
        public void Export_NonProfitStandardUsesTheNonProfitClasses()
        {
            XmlDocument doc = fixture.Export(new PYSPExporter(), "ysp_user", "ysp_pass", "云算盘民非单位");
            Assert.Equal("MF.Normal", ConvServiceFixture.Field(doc, "DBTYPE"));
            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal("560201\t2\t折旧费\t505\tD\t\tRMB\tFalse\tFalse\t部门\t", acct[8]);
        }
    }
}
