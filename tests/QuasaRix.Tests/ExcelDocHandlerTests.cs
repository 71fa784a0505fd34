using ClosedXML.Excel;
using QuasaRix.Datastore;
using Xunit;

namespace QuasaRix.Tests
{
    public class ExcelDocHandlerTests
    {
        /// <summary>
        /// Writes a sheet with a header and the given rows, and returns its path.
        /// </summary>
        internal static string WriteSheet(params string[][] rows)
        {
            var path = Path.Combine(Path.GetTempPath(), $"quasarix-{Guid.NewGuid():N}.xlsx");
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Sheet1");
                sheet.Cell(1, 1).InsertData(new[] { new[] { "STT", "Loại VB", "Trích yếu", "Người ký", "File", "Đã nhập", "ID", "Đã chuyển", "Nơi nhận" } });
                sheet.Cell(2, 1).InsertData(rows);
                workbook.SaveAs(path);
            }
            return path;
        }

        internal static string Attachment(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllText(path, "Nội dung " + name);
            return path;
        }

        [Fact]
        public async Task LoadExcels_ReadsNineColumnsOfEachRow()
        {
            var a = Attachment("qx-a.txt");
            var b = Attachment("qx-b.txt");
            var sheet = WriteSheet(
                ["1", "Công văn", "Báo cáo tháng", "Trần Văn An", a + ", " + b, "", "", "", "Sở Nội vụ, Sở Y tế"],
                ["2", "Tờ trình", "Xin kinh phí", "Lê Thị Bình", a, "yes", "000042", "", "Sở Tài chính"]);

            var docs = await ExcelDocHandler.LoadExcels(new TestLog(), sheet, 1, 100);

            Assert.Equal(2, docs.Count);
            Assert.Equal("Công văn", docs[0].DocType);
            Assert.Equal("Báo cáo tháng", docs[0].Description);
            Assert.Equal("Trần Văn An", docs[0].Signer);
            Assert.Equal(new[] { a, b }, docs[0].SelectedFiles);
            Assert.False(docs[0].IsImported);
            Assert.Equal("", docs[0].DocId);
            Assert.Equal(new[] { "Sở Nội vụ", "Sở Y tế" }, docs[0].Places);
            Assert.True(docs[1].IsImported);
            Assert.Equal("000042", docs[1].DocId);
            Assert.False(docs[1].IsForwarded);

            var second = await ExcelDocHandler.LoadExcels(new TestLog(), sheet, 2, 2);
            Assert.Equal("Tờ trình", Assert.Single(second).DocType);
        }

        [Fact]
        public async Task LoadExcels_RejectsWrongPathAndMissingSummary()
        {
            var a = Attachment("qx-a.txt");
            var wrongPath = WriteSheet(["1", "Công văn", "Báo cáo", "Trần Văn An", "/khong/co/file.pdf", "", "", "", "Sở Nội vụ"]);
            var noSummary = WriteSheet(["1", "Công văn", "", "Trần Văn An", a, "", "", "", "Sở Nội vụ"]);

            var ex = await Assert.ThrowsAsync<Exception>(() => ExcelDocHandler.LoadExcels(new TestLog(), wrongPath, 1, 100));
            Assert.Contains("không chính xác", ex.Message);
            ex = await Assert.ThrowsAsync<Exception>(() => ExcelDocHandler.LoadExcels(new TestLog(), noSummary, 1, 100));
            Assert.Contains("không đầy đủ", ex.Message);
        }

        [Fact]
        public async Task UpdateCell_WritesTheGivenCell()
        {
            var sheet = WriteSheet(["1", "Công văn", "Báo cáo", "Trần Văn An", "x", "", "", "", ""]);

            await ExcelDocHandler.UpdateCell(new TestLog(), sheet, 2, 7, "000007");

            using (var workbook = new XLWorkbook(sheet))
            {
                Assert.Equal("000007", workbook.Worksheet(1).Cell(2, 7).GetString());
                Assert.Equal("", workbook.Worksheet(1).Cell(2, 6).GetString());
            }
        }
    }
}
