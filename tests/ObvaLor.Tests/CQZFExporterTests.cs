using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 企账房 (etype 32): login with the code of the verify picture, export of book Q1 through
    /// the stand-in, with the main window's 是/否 history choice.
    /// </summary>
    [Collection("ConvService")]
    public class CQZFExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public CQZFExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        private XmlDocument ExportQ1(string hisData)
        {
            Program.IsHisData = hisData;
            try
            {
                CQZFExporter exporter = new CQZFExporter();
                string code = fixture.ShowVerifyCode(exporter, "32");
                return fixture.Export(exporter, "qzf_user", "qzf_pass", "企账房测试一", "", code);
            }
            finally
            {
                Program.IsHisData = "";
            }
        }

        [Fact]
        public void ExportOneAcct_WritesTheCurrentBook()
        {
            XmlDocument doc = ExportQ1("否");
            Assert.Equal("企账房", ConvServiceFixture.Records(doc, "SOFTNAME").Single());
            Assert.Equal("20210101", ConvServiceFixture.Records(doc, "STARTDATE").Single());
            Assert.Equal("1", ConvServiceFixture.Records(doc, "STARTPERIOD").Single());
            Assert.Equal("2", ConvServiceFixture.Records(doc, "CURRPERIOD").Single());

            // Accounts: segments padded with 'a' to the widest segment of their level.
            Assert.Equal("2", ConvServiceFixture.Records(doc, "ACCTLEVEL").Single());
            Assert.Equal("4,3", ConvServiceFixture.Records(doc, "ACCTACL").Single());
            string[] acct = ConvServiceFixture.Find(doc, "ACCT", "1002a01\t");
            Assert.Equal(new[] { "1002a01", "2", "工商银行" }, acct.Take(3));
            Assert.Equal("D", acct[4]);
            Assert.Equal("美元", ConvServiceFixture.Find(doc, "ACCT", "1002a02\t")[6]);
            acct = ConvServiceFixture.Find(doc, "ACCT", "1405\t");
            Assert.Equal(new[] { "件", "RMB", "True", "False", "" }, acct.Skip(5).Take(5));
            Assert.Equal(new[] { "True", "其他往来" }, ConvServiceFixture.Find(doc, "ACCT", "1221\t").Skip(8).Take(2));
            Assert.Equal("", ConvServiceFixture.Find(doc, "ACCT", "1001\t")[9]);
            Assert.Equal("C", ConvServiceFixture.Find(doc, "ACCT", "2202001\t")[4]);

            // Vouchers of both periods; the line without a code is left out.
            string[] vouchers = ConvServiceFixture.Records(doc, "VOUCHER");
            Assert.Equal(4, vouchers.Length);
            string[] v = vouchers[0].Split('\t');
            Assert.Equal(new[] { "1", "2021-01-15", "记", "1", "收到货款", "1001", "RMB", "1", "500.00", "500.00", "0" }, v.Take(11));
            Assert.Equal(new[] { "张三", "李四", "王五", "1", "True", "", "", "1" }, v.Skip(13).Take(8));
            Assert.Equal("6001", vouchers[1].Split('\t')[5]);
            v = vouchers[3].Split('\t');
            // A minimum date becomes day one of the line's period; 100201 is written rebuilt.
            Assert.Equal(new[] { "2", "2021-02-01", "记", "2" }, v.Take(4));
            Assert.Equal(new[] { "1002a01", "RMB", "1", "200.00", "0", "200.00" }, v.Skip(5).Take(6));

            // Opening balances, each twice (currency and "*").
            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            Assert.Equal(10, bal.Length);
            string[] b = bal[0].Split('\t');
            Assert.Equal(new[] { "2021", "1", "1001", "RMB" }, b.Take(4));
            Assert.Equal(new[] { "1000.00", "1000.00", "0", "0", "0", "0" }, b.Skip(16).Take(6));
            Assert.Equal("*", bal[1].Split('\t')[3]);

            Assert.Equal(6, ConvServiceFixture.Records(doc, "CUR").Length);

            string[] fa = ConvServiceFixture.Find(doc, "FIXEDASSETS", "FA001\t");
            Assert.Equal(new[] { "FA001", "办公电脑", "电子设备", "财务部", "2020-06-01", "", "正常", "平均年限法", "36", "0.05",
                "1601", "1602", "6602", "6000.00", "6", "1000.00", "158.33", "" }, fa);
            Assert.Equal(new[] { "空", "2020-10-01", "", "不正常" }, ConvServiceFixture.Find(doc, "FIXEDASSETS", "FA002\t").Skip(3).Take(4));
            Assert.Equal(new[] { "04\t电子设备\t平均年限法\t0.05", "03\t飞机、火车、轮船以外的运输工具\t平均年限法\t0.05" },
                ConvServiceFixture.Records(doc, "FIXEDASSETSGROUP").Skip(1));
        }

        [Fact]
        public void Login_ListsBooksWithoutStartState_AndSendsTheCaptchaOfThePicture()
        {
            CQZFExporter exporter = new CQZFExporter();
            string code = fixture.ShowVerifyCode(exporter, "32");
            Assert.Equal("cap-" + code, Program.VerifyId);
            ListView lv = new ListView();
            Assert.Equal("", exporter.Login("qzf_user", "qzf_pass", ref lv, "", code));
            ListViewItem[] items = lv.Items.Cast<ListViewItem>().ToArray();
            Assert.Equal(new[] { "Q1", "Q2" }, items.Select(i => i.Text));
            Assert.Equal(new[] { "1", "企账房测试一", "U32", "202012\t202102" }, items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text));
            // A book without periods falls back to 199701 for both.
            Assert.Equal("199701\t199701", items[1].SubItems[4].Text);
        }

        [Fact]
        public void ExportOneAcct_PlacesCodesMissingFromTheChartAndBalancesOfParents()
        {
            XmlDocument doc = ExportQ1("");
            // 660201 only appears in a voucher: it is added as a level-2 account named after the
            // last part of VoucherBackInfo, and the voucher line gets its rebuilt code.
            Assert.Equal(new[] { "6602a01", "2", "办公费" }, ConvServiceFixture.Find(doc, "ACCT", "6602a01\t").Take(3));
            Assert.Equal("6602a01", ConvServiceFixture.Records(doc, "VOUCHER")[2].Split('\t')[5]);
            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            // A parent listed with its details keeps its code.
            Assert.Equal("5650.00", ConvServiceFixture.Find(doc, "BAL", "2021\t1\t1002\tRMB")[17]);
            // A foreign-currency account takes its currency from the chart.
            string[] b = ConvServiceFixture.Find(doc, "BAL", "2021\t1\t1002a02\t美元");
            Assert.Equal(new[] { "100.00", "650.00" }, b.Skip(16).Take(2));
            // A parent balance without detail rows moves to its detail; credit opening is negated.
            b = ConvServiceFixture.Find(doc, "BAL", "2021\t1\t2202001\tRMB");
            Assert.Equal(new[] { "0", "0", "0", "-3000.00", "-3000.00", "0" }, b.Skip(16).Take(6));
            Assert.DoesNotContain(bal, r => r.Split('\t')[2] == "2202");
        }

        [Fact]
        public void ExportOneAcct_WithHistoryData_StartsAtTheFirstDataPeriod()
        {
            XmlDocument doc = ExportQ1("是");
            Assert.Equal("20201201", ConvServiceFixture.Records(doc, "STARTDATE").Single());
            Assert.Equal("12", ConvServiceFixture.Records(doc, "STARTPERIOD").Single());
            Assert.Equal("12,20201201,20201231", ConvServiceFixture.Records(doc, "PERIOD12").Single());
            // 202012 asked with hisdata=1, then 202101 and 202102 (after the year roll-over) with 2.
            string[] vouchers = ConvServiceFixture.Records(doc, "VOUCHER");
            Assert.Equal(new[] { "12", "12", "12", "12", "1", "1", "2", "2" }, vouchers.Select(r => r.Split('\t')[0]));
            string[] v = vouchers[0].Split('\t');
            Assert.Equal(new[] { "1405", "RMB", "1", "300.00", "300.00", "0", "3", "100" }, v.Skip(5).Take(8));
            // A negative foreign amount on a debit line is written positive.
            Assert.Equal(new[] { "1122", "美元", "6.5", "100.00", "650.00" }, vouchers[2].Split('\t').Skip(5).Take(5));
            // A code one level deeper than the chart adds a level 2 wide.
            Assert.Equal("3", ConvServiceFixture.Records(doc, "ACCTLEVEL").Single());
            Assert.Equal("4,3,2", ConvServiceFixture.Records(doc, "ACCTACL").Single());
            Assert.Equal("1405a0101", vouchers[3].Split('\t')[5]);
            // The opening balances are those of the history period.
            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            Assert.Equal(2, bal.Length);
            Assert.Equal(new[] { "2020", "12", "1001", "RMB" }, bal[0].Split('\t').Take(4));
            Assert.Equal("700.00", bal[0].Split('\t')[17]);
        }
    }
}
