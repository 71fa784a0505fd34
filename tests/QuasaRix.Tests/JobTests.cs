using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using QuasaRix.Auto;
using QuasaRix.Datastore;
using QuasaRix.Model;
using System.Net.Http;
using Xunit;

namespace QuasaRix.Tests
{
    /// <summary>
    /// Runs the jobs as the main window does, against the QLVB stand-in that QLVB_URL names.
    /// </summary>
    public class JobTests
    {
        private static readonly QLVBAccount Account = new QLVBAccount { Username = "vanthu", Password = "matkhau123" };

        private static async Task Run(AutoDoc job, ILogable log, string sheet, int fromRow, int toRow)
        {
            var docs = await ExcelDocHandler.LoadExcels(log, sheet, fromRow, toRow);
            await job.SetupBrowser();
            await job.Start(sheet, docs, fromRow);
        }

        private static async Task<JArray> Drafts()
        {
            using (var client = new HttpClient())
            {
                return JArray.Parse(await client.GetStringAsync(Environment.GetEnvironmentVariable("QLVB_URL") + "/api/drafts"));
            }
        }

        private static string Cell(string sheet, int row, int column)
        {
            using (var workbook = new XLWorkbook(sheet))
            {
                return workbook.Worksheet(1).Cell(row, column).GetString();
            }
        }

        [Fact]
        public async Task Import_FilesEachRowAndWritesItsId()
        {
            var a = ExcelDocHandlerTests.Attachment("qx-congvan.txt");
            var b = ExcelDocHandlerTests.Attachment("qx-phuluc.txt");
            var sheet = ExcelDocHandlerTests.WriteSheet(
                ["1", "Công văn", "Báo cáo tình hình quý IV", "Trần Văn An", a + "," + b, "", "", "", "Sở Nội vụ, Sở Y tế"],
                ["2", "Quyết định", "Khen thưởng tập thể", "Lê Thị Bình", a, "", "", "", "Đơn vị không có, Sở Tài chính"]);
            var log = new TestLog();

            await Run(new AutoImportDoc(log, Account), log, sheet, 1, 100);

            var drafts = await Drafts();
            var first = drafts.Single(d => (string)d["Id"] == Cell(sheet, 2, 7));
            var second = drafts.Single(d => (string)d["Id"] == Cell(sheet, 3, 7));
            Assert.Equal("Yes", Cell(sheet, 2, 6));
            Assert.Equal("Yes", Cell(sheet, 3, 6));
            Assert.Equal("Công văn", (string)first["DocType"]);
            Assert.Equal("Báo cáo tình hình quý IV", (string)first["Summary"]);
            Assert.Equal("Trần Văn An", (string)first["Signer"]);
            Assert.Equal(new[] { "Sở Nội vụ", "Sở Y tế" }, first["Places"].Values<string>());
            Assert.Equal(new[] { "qx-congvan.txt", "qx-phuluc.txt" }, first["Files"].Select(f => (string)f["Name"]));
            Assert.Equal("Quyết định", (string)second["DocType"]);
            Assert.Equal("Khen thưởng tập thể", (string)second["Summary"]);
            Assert.Equal("Lê Thị Bình", (string)second["Signer"]);
            Assert.Equal(new[] { "Sở Tài chính" }, second["Places"].Values<string>());
            Assert.Equal(new[] { "qx-congvan.txt" }, second["Files"].Select(f => (string)f["Name"]));
            Assert.True(log.Frames > 0);
        }

        [Fact]
        public async Task Forward_ForwardsAKnownIdAndSkipsAnUnknownOrUnconfirmedOne()
        {
            var a = ExcelDocHandlerTests.Attachment("qx-totrinh.txt");
            var sheet = ExcelDocHandlerTests.WriteSheet(
                ["1", "Tờ trình", "Xin chủ trương", "Hoàng Minh Châu", a, "", "", "", "Văn phòng UBND tỉnh"],
                ["2", "Thông báo", "Lịch họp", "Trần Văn An", a, "Yes", "999999", "", "Sở Y tế"],
                ["3", "Tờ trình", "Xin chủ trương", "Hoàng Minh Châu", a, "Yes", "", "", "Văn phòng UBND tỉnh"]);
            var importLog = new TestLog();
            await Run(new AutoImportDoc(importLog, Account), importLog, sheet, 1, 1);
            var id = Cell(sheet, 2, 7);
            // The same draft again: the server refuses a second forward, so no success message appears.
            await ExcelDocHandler.UpdateCell(importLog, sheet, 4, 7, id);
            var log = new TestLog();

            await Run(new AutoForwardDoc(log, Account), log, sheet, 1, 100);

            Assert.Equal("Yes", Cell(sheet, 2, 8));
            Assert.Equal("", Cell(sheet, 3, 8));
            Assert.Equal("", Cell(sheet, 4, 8));
            Assert.True((bool)(await Drafts()).Single(d => (string)d["Id"] == id)["Forwarded"]);
            Assert.Contains("ID 999999 không tồn tại", log.Lines);
            Assert.Contains("Chuyển tiếp ID " + id + " không thành công", log.Lines);
        }
    }
}
