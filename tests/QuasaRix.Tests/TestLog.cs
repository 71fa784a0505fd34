using QuasaRix.Model;
using System.Collections.Concurrent;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace QuasaRix.Tests
{
    /// <summary>
    /// Records what a job logs and how many page frames it streams.
    /// </summary>
    internal class TestLog : ILogable
    {
        public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();
        public int Frames;

        public void AppendLog(string msg)
        {
            this.Lines.Enqueue(msg);
        }

        public void StreamBrowserPageScr(Stream img)
        {
            Interlocked.Increment(ref this.Frames);
        }
    }
}
