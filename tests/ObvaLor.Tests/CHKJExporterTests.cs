using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// 好会计 (etype 24): books listed by Login, export of one book through the stand-in. The
    /// password holds a "+", which Login must send percent-encoded.
    /// </summary>
    [Collection("ConvService")]
    public class CHKJExporterTests
    {
        private readonly ConvServiceFixture fixture;

        public CHKJExporterTests(ConvServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Login_SkipsStartedBooksAndDefaultsMissingPeriods()
        {
            ListView lv = new ListView();
            Assert.Equal("", new CHKJExporter().Login("hkj_user", "hkj+pass", ref lv, "", ""));
            ListViewItem[] items = lv.Items.Cast<ListViewItem>().ToArray();
            // HK02 has FDBStartState "true" and is left out; the numbers keep the server position.
            Assert.Equal(new[] { "HK01", "HK03" }, items.Select(i => i.Text));
            Assert.Equal(new[] { "1", "3" }, items.Select(i => i.SubItems[1].Text));
            Assert.Equal(new[] { "好会计测试账套", "好会计空期间账套" }, items.Select(i => i.SubItems[2].Text));
            Assert.Equal("HU2", items[1].SubItems[3].Text);
            Assert.Equal("202301\t202302", items[0].SubItems[4].Text);
            Assert.Equal("199701\t199701", items[1].SubItems[4].Text);
        }

        [Fact]
        public void Export_WritesTheWholeBook()
        {
            XmlDocument doc = fixture.Export(new CHKJExporter(), "hkj_user", "hkj+pass", "好会计测试账套");
            Assert.Equal("好会计", ConvServiceFixture.Field(doc, "SOFTNAME"));
            Assert.Equal("20230101", ConvServiceFixture.Field(doc, "STARTDATE"));
            Assert.Equal("2023", ConvServiceFixture.Field(doc, "CURRYEAR"));
            Assert.Equal("2", ConvServiceFixture.Field(doc, "CURRPERIOD"));
            Assert.Equal("2", ConvServiceFixture.Field(doc, "ACCTLEVEL"));
            Assert.Equal("4,2", ConvServiceFixture.Field(doc, "ACCTACL"));

            string[] acct = ConvServiceFixture.Records(doc, "ACCT");
            Assert.Equal(9, acct.Length);
            Assert.Equal("1001\t1\t库存现金\t101\tD\t\tRMB\tFalse\tFalse\t\t", acct[0]);
            Assert.Equal("100201\t2\t美元户\t101\tD\t\tUSD\tFalse\tFalse\t\t", acct[2]);
            Assert.Equal("1122\t1\t应收账款\t101\tD\t\tRMB\tFalse\tTrue\t往来单位\t", acct[3]);
            Assert.Equal("1405\t1\t库存商品\t101\tD\t件\tRMB\tTrue\tFalse\t存货\t", acct[4]);
            Assert.Equal("2202\t1\t应付账款\t201\tC\t\tRMB\tFalse\tTrue\t往来单位\t", acct[5]);
            Assert.Equal("660201\t2\t办公费\t503\tD\t\tRMB\tFalse\tFalse\t部门\t", acct[8]);

            Assert.Equal(new[] { "RMB\t人民币\t1\t*\t", "USD\t美元\t0\t*\t" }, ConvServiceFixture.Records(doc, "CUR"));

            string[] v = ConvServiceFixture.Records(doc, "VOUCHER");
            Assert.Equal(6, v.Length);
            // Empty currency is RMB, rate "0" is 1, a zero original amount is debit + credit;
            // VoucherItemClass names the item.
            Assert.Equal("1\t2023-01-15\t记\t1\t销售商品\t1122\tRMB\t1\t1130\t1130\t0\t0\t0\t张会计\t李主管\t\t1\tFalse\t\t\t1\t往来单位\tKH001\t客户甲\t\t\t", v[0]);
            Assert.Equal("1\t2023-01-15\t记\t1\t销售商品\t1405\tRMB\t1\t1130\t0\t1130\t10\t113\t张会计\t李主管\t\t1\tFalse\t\t\t2\t存货\tSP001\t商品A\tL\t件\t", v[1]);
            // A missing entry number is the line's position in the period's reply.
            Assert.Equal("2\t2023-02-15\t记\t2\t付办公费\t660201\tRMB\t1\t200.1\t200.1\t0\t0\t0\t张会计\t李主管\t王记账\t0\tTrue\t\t\t1\t部门\tBM01\t行政部\t\t\t", v[2]);
            Assert.Equal("2\t2023-02-15\t记\t2\t付办公费\t100201\tUSD\t6.9\t29\t0\t200.1\t0\t0\t张会计\t李主管\t王记账\t0\tTrue\t\t\t2\t\t\t\t\t\t", v[3]);
            // An item id not among the items gives the placeholder item.
            Assert.Equal("2\t2023-02-20\t记\t3\t付货款\t2202\tRMB\t1\t300\t300\t0\t0\t0\t张会计\t\t\t0\tFalse\t\t\t1\t往来单位\t00\t空（请修改）\t\t\t", v[4]);
            Assert.Equal("2\t2023-02-20\t记\t3\t付货款\t1001\tRMB\t1\t300\t0\t300\t0\t0\t张会计\t\t\t0\tFalse\t\t\t2\t\t\t\t\t\t", v[5]);

            string[] bal = ConvServiceFixture.Records(doc, "BAL");
            // Four lines, each in its currency and as "*"; the line without a code is skipped.
            Assert.Equal(8, bal.Length);
            Assert.Equal("2023\t1\t1001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t5000\t5000\t0\t0\t0\t0\t\t\t\t\t\t", bal[0]);
            Assert.Equal("2023\t1\t1122\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t3000\t3000\t0\t0\t0\t0\t往来单位\tKH001\t客户甲\t\t\t", bal[2]);
            Assert.Equal("2023\t1\t100201\tUSD\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t100\t690\t0\t0\t0\t0\t\t\t\t\t\t", bal[4]);
            Assert.Equal("2023\t1\t100201\t*\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t100\t690\t0\t0\t0\t0\t\t\t\t\t\t", bal[5]);
            // Opening credit amounts are negated.
            Assert.Equal("2023\t1\t4001\tRMB\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t8690\t8690\t0\t\t\t\t\t\t", bal[6]);

            Assert.Equal(new[] { "00\t空\t年限平均\t5\t", "01\t电子设备\t年限平均\t5.00\t" },
                ConvServiceFixture.Records(doc, "FIXEDASSETSGROUP").Skip(1));
            // Cards of the last period; a ratio above 1 becomes a fraction, an empty department "空".
            Assert.Equal(new[] { "ZC001\t笔记本电脑\t电子设备\t空\t2022-03-01\t\t正常\t平均年限法\t36\t0.05\t1602\t660201\t1601\t7200\t0\t2022-04\t190\t" },
                ConvServiceFixture.Records(doc, "FIXEDASSETS"));
        }
    }
}
