/*
 * Checks the exporters built on CPLPExporter's code against one common data set. A full export of
 * 通用商贸公司 through CZYDExporter is checked against its book listing and exact records. Then one
 * theory row per subclass confirms its private iType and that 通用服务公司 exports with that exporter's
 * own SOFTNAME and the same record counts.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// The nine exporters that read the conversion service's shared reply shape (CPLPExporter's
    /// code with their own etype and name): all read stubs/ConvService/data/common.
    /// </summary>
    [Collection("ConvService")]
    public class SharedShapeExportersTests
    {
        private readonly ConvServiceFixture fixture;

        public SharedShapeExportersTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ExportsCommonBookThroughZhangYiDa()
        {
            // Only books in state "Doing" are listed (CM103 is "Done").
            ListView lv = new ListView();
            Assert.Equal("", new CZYDExporter().Login("common_user", "common_pass", ref lv, "", ""));
            // Each row joins the id, name, user id and fourth sub-item, which already holds start
            // and end period tab-joined, like EXTINFO in an object.xml.
            Assert.Equal(new[] { "CM101\t通用商贸公司\tCU9001\t2021-01\t2021-02", "CM102\t通用服务公司\tCU9001\t2021-01\t2021-02" },
                lv.Items.Cast<ListViewItem>().Select(i => i.Text + "\t" + i.SubItems[2].Text + "\t" + i.SubItems[3].Text + "\t" + i.SubItems[4].Text));

            XmlDocument doc = fixture.Export(new CZYDExporter(), "common_user", "common_pass", "通用商贸公司");
            Assert.Equal("账益达", doc.SelectSingleNode("EXPDATA/SOFTNAME").InnerText);
            // STARTDATE 20210101 matches the first listed period 2021-01.
            Assert.Equal("20210101", doc.SelectSingleNode("EXPDATA/STARTDATE").InnerText);
            Assert.Equal("2", doc.SelectSingleNode("EXPDATA/CURRPERIOD").InnerText);
            Assert.Equal("4,2", doc.SelectSingleNode("EXPDATA/ACCTACL").InnerText);

            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(11, acct.Length);
            // Records are compared by position here, so the order of the accounts matters; this
            // data writes CNY as the account currency.
            Assert.Equal("1002\t1\t银行存款\t101\tD\t\tCNY\tFalse\tFalse\t\t", acct[1]);
            Assert.Equal("1122\t1\t应收账款\t101\tD\t\tCNY\tFalse\tFalse\t客户\t", acct[3]);
            // 库存商品 carries the unit 台 and True in its eighth column.
            Assert.Equal("1405\t1\t库存商品\t101\tD\t台\tCNY\tTrue\tFalse\t\t", acct[4]);
            Assert.Equal("1602\t1\t累计折旧\t102\tC\t\tCNY\tFalse\tFalse\t\t", acct[6]);

            string[] vouchers = ConvServiceFixture.Records(doc, "VOUCHER");
            Assert.Equal(8, vouchers.Length);
            // Period 1 lines carry all three names, 1 and True, where period 2 lines carry only 张三
            // and False.
            Assert.Equal("1\t2021-01-31\t记\t1\t收到投资款\t100201\tCNY\t1\t50000.00\t50000.00\t0\t0\t0\t张三\t李四\t王五\t1\tTrue\t\t\t1\t\t\t\t\t\t", vouchers[0]);
            Assert.Equal("1\t2021-01-31\t记\t2\t销售商品\t1122\tCNY\t1\t8000.00\t8000.00\t0\t0\t0\t张三\t李四\t王五\t2\tTrue\t\t\t1\t客户\tKH01\t华北商贸\t\t\t", vouchers[2]);
            Assert.Equal("2\t2021-02-28\t记\t1\t购买办公用品\t1001\tCNY\t1\t300.00\t0\t300.00\t0\t0\t张三\t\t\t0\tFalse\t\t\t2\t\t\t\t\t\t", vouchers[5]);
            // An item id the assist list lacks gets the placeholder item.
            Assert.Equal("2\t2021-02-28\t记\t2\t收回货款\t1122\tCNY\t1\t8000.00\t0\t8000.00\t0\t0\t张三\t\t\t1\tFalse\t\t\t4\t客户\t001\t空（请修改）\t\t\t", vouchers[7]);

            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            Assert.Equal(12, bal.Length);
            // Assist items appear on balance rows too: the 1122 row for KH02 carries 5000.00 in
            // two column pairs.
            Assert.Equal("2021\t1\t1122\tRMB\t0\t0\t0\t0\t0\t0\t5000.00\t5000.00\t0\t0\t0\t0\t5000.00\t5000.00\t0\t0\t0\t0\t客户\tKH02\t江南百货\t\t\t", bal[4]);
            // The "*" row of 4001 shows 46783.31 in an earlier pair and -46783.31 in the later
            // one, where the debit row of 1122 stays positive.
            Assert.Equal("2021\t1\t4001\t*\t0\t0\t0\t0\t0\t0\t0\t0\t0\t46783.31\t46783.31\t0\t0\t0\t0\t-46783.31\t-46783.31\t0\t\t\t\t\t\t", bal[11]);

            // This shape marks currencies True and False rather than 1 and 0.
            Assert.Equal(new[] { "CNY\t人民币\tTrue\t*\t", "USD\t美元\tFalse\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));
            // A single FIXEDASSETSGROUP record is expected, so its InnerText is the whole row.
            Assert.Equal("01\t办公设备\t平均年限法\t5\t", doc.SelectSingleNode("EXPDATA/FIXEDASSETSGROUPRECORDS/FIXEDASSETSGROUP").InnerText);
            Assert.Equal(new[] { "ZC001\t笔记本电脑\t01\t行政部\t2020-06-15\t\t正常\t平均年限法\t36\t0.05\t1601\t1602\t1601\t12000.00\t7\t2216.69\t316.67\t" },
                ConvServiceFixture.Records(doc, "FIXEDASSETS"));
        }

        [Theory]
        [InlineData(typeof(CZYDExporter), 41, "账益达")]
        [InlineData(typeof(CYQYExporter), 42, "亿企赢")]
        [InlineData(typeof(CZLDExporter), 43, "账立得")]
        [InlineData(typeof(CJFJExporter), 44, "解放君v4")]
        [InlineData(typeof(CJFJV5Exporter), 45, "解放君v5")]
        [InlineData(typeof(SCYZFExporter), 46, "云账房(多年)")]
        [InlineData(typeof(CYZFExporter), 47, "云账房(分年)")]
        [InlineData(typeof(PYZFExporter), 48, "云账房新版")]
        [InlineData(typeof(CQMXExporter), 49, "启明星")]
        public void EachLogsInAndExportsThroughItsOwnEtype(Type exporterType, int etype, string softName)
        {
            // Activator needs each exporter's public parameterless constructor; iType is private
            // to CPLPExporter, so the field is looked up on that type and read from the subclass
            // instance.
            IAcctExporter exporter = (IAcctExporter)Activator.CreateInstance(exporterType);
            // Checked first: another etype's folder would refuse common_user (a MessageBox).
            Assert.Equal(etype, typeof(CPLPExporter).GetField("iType", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(exporter));
            // Every etype exports the same 通用服务公司 data, so 8 vouchers and 12 balance rows hold for
            // all nine.
            XmlDocument doc = fixture.Export(exporter, "common_user", "common_pass", "通用服务公司");
            Assert.Equal(softName, doc.SelectSingleNode("EXPDATA/SOFTNAME").InnerText);
            Assert.Equal(8, ConvServiceFixture.Records(doc, "VOUCHER").Length);
            Assert.Equal(12, ConvServiceFixture.Records(doc, "BAL").Length);
        }
    }
}
