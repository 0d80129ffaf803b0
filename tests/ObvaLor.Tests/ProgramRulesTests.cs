/*
 * Calls Program's static helpers directly with fixed inputs, outside any collection and without a
 * fixture, so no service is involved. Three theories map an account code, its name and, for two of
 * them, an isNew flag to a class string. The facts cover account-list detection, hedge detection,
 * quote mending and text trimming.
 */
using System.Xml;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObvaLor.Tests
{
    /// <summary>
    /// Program's account-class rules, the text helpers and the currency records every exporter
    /// writes through.
    /// </summary>
    public class ProgramRulesTests
    {
        /// <summary>
        /// 4001 with isNew and 3001 without it both give 301, while 3101 named 衍生工具 with isNew
        /// gives 701.
        /// </summary>
        [Theory]
        [InlineData("1001", "库存现金", false, "101")]
        [InlineData("1601", "固定资产", false, "102")]
        [InlineData("2202", "应付账款", false, "201")]
        [InlineData("2501", "长期借款", false, "202")]
        [InlineData("4001", "实收资本", true, "301")]
        [InlineData("3001", "实收资本", false, "301")]
        [InlineData("3101", "衍生工具", true, "701")]
        [InlineData("5001", "生产成本", true, "401")]
        [InlineData("5801", "所得税", false, "507")]
        [InlineData("5601", "销售费用", false, "503")]
        [InlineData("6001", "主营业务收入", true, "501")]
        [InlineData("6051", "其他业务收入", true, "501")]
        [InlineData("6111", "投资收益", true, "502")]
        [InlineData("6401", "主营业务成本", true, "505")]
        [InlineData("6711", "营业外支出", true, "504")]
        [InlineData("6801", "所得税费用", true, "507")]
        [InlineData("6602", "管理费用", true, "503")]
        [InlineData("1511", "长期股权投资", false, "102")]
        [InlineData("2801", "预计负债", true, "202")]
        public void GetKMLBByKMDM_GivesTheClassOfCodeAndName(string code, string name, bool isNew, string expected)
        {
            Assert.Equal(expected, Program.GetKMLBByKMDM(code, name, isNew));
        }

        /// <summary>
        /// Takes no isNew flag; 5001 生产成本 gives 505 here, where GetKMLBByKMDM gives 401.
        /// </summary>
        [Theory]
        [InlineData("5001", "生产成本", "505")]
        [InlineData("1122", "应收账款", "101")]
        [InlineData("6602", "管理费用", "503")]
        [InlineData("6301", "营业外收入", "502")]
        public void GetMFByKMDM_GivesTheClassOfCodeAndName(string code, string name, string expected)
        {
            Assert.Equal(expected, Program.GetMFByKMDM(code, name));
        }

        /// <summary>
        /// A code the method does not place, such as 5101, gives an empty string.
        /// </summary>
        [Theory]
        [InlineData("1501", "持有至到期投资", false, "102")]
        [InlineData("2241", "其他应付款", false, "201")]
        [InlineData("4001", "实收资本", true, "301")]
        [InlineData("5101", "制造费用", false, "")]
        [InlineData("6603", "财务费用", false, "503")]
        [InlineData("6702", "资产减值损失", true, "504")]
        public void NewGetKMLBByKMDM_GivesTheClassOfCodeAndName(string code, string name, bool isNew, string expected)
        {
            Assert.Equal(expected, Program.NewGetKMLBByKMDM(code, name, isNew));
        }

        [Fact]
        public void CheckIsNewACCT_SeesAClassSixCodeOutsideTheOldList()
        {
            // 1001, 6001 and the five-digit 60001 leave it false; a single class-six code like
            // 6602 makes it true.
            Assert.False(Program.CheckIsNewACCT(JArray.Parse("[{\"c\":\"1001\"},{\"c\":\"6001\"},{\"c\":\"60001\"}]"), "c"));
            Assert.True(Program.CheckIsNewACCT(JArray.Parse("[{\"c\":\"1001\"},{\"c\":\"6602\"}]"), "c"));
        }

        [Fact]
        public void SubjectOfVerification_FindsHedgeSubjectsOfClassThree()
        {
            // The name alone is not enough: the same name on a class-one code gives false.
            Assert.True(Program.SubjectOfVerification(JArray.Parse("[{\"c\":\"3101\",\"n\":\"衍生工具\"}]"), "c", "n"));
            Assert.False(Program.SubjectOfVerification(JArray.Parse("[{\"c\":\"1101\",\"n\":\"衍生工具\"}]"), "c", "n"));
        }

        [Fact]
        public void JsonString_TurnsInnerQuotesOfValuesIntoFullWidth()
        {
            // The inner quote of "x"y" becomes ”, while the empty value "" and the quote after ":
            // " stay as they are, so the result parses.
            string mended = Program.jsonString("{\"a\":\"x\"y\",\"b\":\"\",\"c\": \"z\"}");
            Assert.Equal("{\"a\":\"x”y\",\"b\":\"\",\"c\": \"z\"}", mended);
            Assert.Equal("x”y", JObject.Parse(mended)["a"].ToString());
        }

        [Fact]
        public void TextHelpers_DropLayoutAndFileNameCharacters()
        {
            // TrimTabKey drops tab, space, newline and carriage return, giving "abc"; the Insert
            // puts a space back at index 2.
            Assert.Equal("ab c", Program.TrimTabKey("a\tb \n c\r").Insert(2, " "));
            Assert.Equal("", Program.TrimTabKey(null));
            // TrimNameRule removes each of / \ : * ? " | < >, the characters Windows bars from
            // file names.
            Assert.Equal("ab", Program.TrimNameRule("a/\\:*?\"|<>b"));
            // CNulls gives its second argument when the first is empty, otherwise the first.
            Assert.Equal("x", Program.CNulls("", "x"));
            Assert.Equal("y", Program.CNulls("y", "x"));
        }
    }
}
