using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 噼里啪会计 (etype 26): books P1 (2020-12 to 2021-01) and P2 (empty currency and 2020-12 voucher replies).
    /// </summary>
    [Collection("ConvService")]
    public class CPLPExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public CPLPExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Login_ListsOnlyDoingBooks_WithStartAndCurrentPeriod()
        {
            ListView lv = new ListView();
            Assert.Equal("", new CPLPExporter().Login("plp_user", "plp_pass", ref lv, "", ""));
            // P3 is "NotStart"; P2 has no current period, so it takes the start period.
            Assert.Equal(new[] { "P1|1|噼里啪测试公司|PU1|2020-12\t2021-01", "P2|2|噼里啪空白公司|PU1|2020-12\t2020-12" },
                lv.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))));
        }

        [Fact]
        public void ExportOneAcct_WritesTheWholeBook_AcrossTheYearEnd()
        {
            XmlDocument doc = fixture.Export(new CPLPExporter(), "plp_user", "plp_pass", "噼里啪测试公司");
            Assert.Equal("噼里啪会计", doc.SelectSingleNode("EXPDATA/SOFTNAME").InnerText);
            Assert.Equal("20201201", doc.SelectSingleNode("EXPDATA/STARTDATE").InnerText);
            Assert.Equal("2021", doc.SelectSingleNode("EXPDATA/CURRYEAR").InnerText);
            Assert.Equal("1", doc.SelectSingleNode("EXPDATA/CURRPERIOD").InnerText);
            Assert.Equal("4,2", doc.SelectSingleNode("EXPDATA/ACCTACL").InnerText);

            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(9, acct.Length);
            Assert.Equal("100202\t2\t中国银行美元户\t101\tD\t\tUSD\tFalse\tFalse\t\t", acct[2]);
            // Only the class "其他往来" marks a current-account subject.
            Assert.Equal("1221\t1\t其他应收款\t101\tD\t\tCNY\tFalse\tTrue\t其他往来\t", acct[3]);
            Assert.Equal("66020101\t2\t差旅费\t503\tD\t\tCNY\tFalse\tFalse\t\t", acct[8]);

            // 2020-12 rolls over to 2021-01; each line is dated on its period's last day.
            Assert.Equal(new[]
            {
                "12\t2020-12-31\t收\t1\t收到美元投资\t100202\tUSD\t6.5\t1000.00\t6500.00\t0\t0\t0\t赵六\t\t\t1\tTrue\t\t\t1\t\t\t\t\t\t",
                "12\t2020-12-31\t收\t1\t收到美元投资\t4001\tCNY\t1\t6500.00\t0\t6500.00\t0\t0\t赵六\t\t\t1\tTrue\t\t\t2\t\t\t\t\t\t",
                "1\t2021-01-31\t付\t1\t报销差旅费\t66020101\tCNY\t1\t800.00\t800.00\t0\t0\t0\t赵六\t钱七\t\t3\tFalse\t\t\t1\t\t\t\t\t\t",
                "1\t2021-01-31\t付\t1\t报销差旅费\t1221\tCNY\t1\t800.00\t0\t800.00\t0\t0\t赵六\t钱七\t\t3\tFalse\t\t\t2\t其他往来\tWL01\t员工王五\t\t\t",
            }, ConvServiceFixture.Records(doc, "VOUCHER"));

            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            Assert.Equal(12, bal.Length);
            Assert.Equal("2020\t12\t100202\tUSD\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t500.00\t3250.00\t0\t0\t0\t0\t\t\t\t\t\t", bal[2]);
            Assert.Equal("2020\t12\t1221\t*\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1250.00\t1250.00\t0\t0\t0\t0\t其他往来\tWL01\t员工王五\t\t\t", bal[5]);
            // A credit opening balance is written negated.
            Assert.Equal("2020\t12\t4001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t-11000.00\t-11000.00\t0\t\t\t\t\t\t", bal[10]);

            Assert.Equal(new[] { "CNY\t人民币\tTrue\t*\t", "USD\t美元\tFalse\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));
            Assert.Equal("02\t运输设备\t平均年限法\t0.04\t", doc.SelectSingleNode("EXPDATA/FIXEDASSETSGROUPRECORDS/FIXEDASSETSGROUP").InnerText);
            // Empty class and department become "空", an empty period count "0", a state other than Normal "不正常".
            Assert.Equal(new[] { "CL-01\t送货车\t空\t空\t2019-12-01\t\t不正常\t平均年限法\t48\t0.04\t1601\t1602\t1601\t6000.00\t0\t1000.00\t120.00\t" },
                ConvServiceFixture.Records(doc, "FIXEDASSETS"));
        }

        [Fact]
        public void ExportOneAcct_EmptyRepliesLeaveTheirSectionsOut()
        {
            XmlDocument doc = fixture.Export(new CPLPExporter(), "plp_user", "plp_pass", "噼里啪空白公司");
            Assert.Null(doc.SelectSingleNode("EXPDATA/CURRECORDS"));
            Assert.Equal(new[] { "1", "1" }, ConvServiceFixture.Records(doc, "VOUCHER").Select(v => v.Split('\t')[0]));
            Assert.Equal(12, ConvServiceFixture.Records(doc, "BAL").Length);
        }
    }
}
