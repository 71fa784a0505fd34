using QuasaRix.Auto;
using QuasaRix.Model;
using Xunit;

namespace QuasaRix.Tests
{
    public class AutoDocTests
    {
        private class RecordingDoc(ILogable logable) : AutoDoc(new QLVBAccount(), logable)
        {
            public List<int> Rows { get; } = new List<int>();

            protected override Task Run(string excelPath, int row, GOVDoc doc)
            {
                this.Rows.Add(row);
                if (doc.Order == "lỗi")
                {
                    throw new Exception("Lỗi dòng " + row);
                }
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task Start_NumbersRowsFromFromRowAndGoesOnAfterAFailure()
        {
            var log = new TestLog();
            var job = new RecordingDoc(log);

            await job.Start("sheet.xlsx", [new GOVDoc { Order = "lỗi" }, new GOVDoc()], 4);

            Assert.Equal(new[] { 5, 6 }, job.Rows);
            Assert.Contains("Lỗi dòng 5", log.Lines);
            Assert.Contains("Kết thúc thao tác dòng 6", log.Lines);
        }

        [Fact]
        public async Task Start_WaitsWhilePaused()
        {
            var job = new RecordingDoc(new TestLog());
            var states = new List<bool>();
            job.OnPauseStateChanged += (o, paused) => states.Add(paused);

            job.SetPause(true);
            var run = job.Start("sheet.xlsx", [new GOVDoc()]);
            await Task.Delay(2000);
            Assert.Empty(job.Rows);

            job.SetPause(false);
            await run;
            Assert.Equal(new[] { 2 }, job.Rows);
            Assert.Equal(new[] { true, false }, states);
        }
    }
}
