using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using RENBEMEX.OMS.Common;
using Xunit;

namespace Tests.OmsCommon
{
    public class Row
    {
        [ColumnUsage(ColumnIndex = 0)] public string Name { get; set; }
        [ColumnUsage(ColumnIndex = 2)] public int Qty { get; set; }
        [ColumnUsage(ColumnIndex = 1, OptionalProperty = "yes")] public decimal Price { get; set; }
    }

    public class RuntimeTests
    {
        internal static void WaitFor(Func<bool> done, int ms = 10000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < ms)
                Thread.Sleep(10);
            Assert.True(done(), "timed out");
        }

        internal static string TempDir()
        {
            string d = Path.Combine(Path.GetTempPath(), "omscommon-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        internal static string ReadShared(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(fs).ReadToEnd();
        }

        internal static bool OtherThreadEnters(object monitor)
        {
            bool entered = false;
            Thread t = new Thread(() => { entered = Monitor.TryEnter(monitor); if (entered) Monitor.Exit(monitor); });
            t.Start(); t.Join();
            return entered;
        }

        [Theory]
        [InlineData(false)] [InlineData(true)]
        public void AutoQueueDeliversInOrderOnItsThread(bool withCounters)
        {
            AutoQueueFactory.EnablePerformance = withCounters;
            AutoQueue q = AutoQueueFactory.GetNewAutoQueue("test");
            AutoQueueFactory.EnablePerformance = false;
            Assert.Equal(withCounters, q is AutoQueuewithPerformanceC);
            List<object> got = new List<object>();
            int thread = 0;
            q.Enqueued += (s, d) => { thread = Thread.CurrentThread.ManagedThreadId; lock (got) got.Add(d); };
            q.Enqueue(0);                           // waits for Start
            q.Start();
            for (int i = 1; i < 200; i++)
                q.Enqueue(i);
            WaitFor(() => { lock (got) return got.Count == 200; });
            for (int i = 0; i < 200; i++)
                Assert.Equal(i, got[i]);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, thread);
        }

        [Fact]
        public void AutoQueueHandlerFailureLosesOnlyItsItem()
        {
            List<Exception> published = new List<Exception>();
            ExceptionMgr.ErrorOccuredHandler h = e => { lock (published) published.Add(e); };
            ExceptionMgr.RegisterErrorHandler(h);
            try
            {
                AutoQueue q = AutoQueueFactory.GetNewAutoQueue("failing");
                List<object> got = new List<object>();
                q.Enqueued += (s, d) => { if ((int)d == 1) throw new InvalidOperationException("bad item"); lock (got) got.Add(d); };
                q.Start();
                q.Enqueue(1); q.Enqueue(2);
                WaitFor(() => { lock (got) return got.Count == 1; });
                Assert.Equal(2, got[0]);
                WaitFor(() => { lock (published) return published.Exists(e => e.Message == "bad item"); });
            }
            finally { ExceptionMgr.UnRegisterErrorHandler(h); }
        }

        [Fact]
        public void TraceLogWritesItsFile()
        {
            string dir = TempDir();
            try
            {
                string file = Path.Combine(dir, "sub", "trace.log");
                TraceLog log = new TraceLog();
                log.LogFileName = file;                 // creates the folder
                log.WriteLog("first");
                log.WriteLog(new DateTime(2020, 1, 2, 3, 4, 5, 6), "second");
                log.BufferLog("third");
                log.FlushLog();
                log.Dispose();
                log.WriteLog("after dispose");
                Assert.Equal("first\n03:04:05.6 : second\nthird\n", ReadShared(file).Replace("\r", ""));

                TraceLog bad = new TraceLog();
                bad.LogFileName = dir;                  // a folder can't be opened: the name is dropped
                Assert.Equal("", bad.LogFileName);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void LazyWriterWritesItsFile()
        {
            string dir = TempDir();
            try
            {
                string name = Path.Combine(dir, "lazy");
                LazyWriter w = new LazyWriter(name, "log", false);
                w.Write("one");
                w.Write(new LogHolder("two"));
                WaitFor(() => ReadShared(name + ".log").Replace("\r", "") == "----------\none\ntwo\n");
                string all = "----------\none\ntwo\n";
                for (int i = 0; i < 2000; i++) { w.Write("line " + i); all += "line " + i + "\n"; }
                w.Dispose();                            // the lines still queued are written first
                Assert.Equal(all, ReadShared(name + ".log").Replace("\r", ""));
                Assert.Throws<Exception>(() => new LazyWriter(Path.Combine(name + ".log", "x"), "log", false));   // its folder is a file
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void NotifierRaisesItsEventAndExceptionMgrPublishes()
        {
            List<string> notes = new List<string>();
            List<Exception> errors = new List<Exception>();
            Exception ex = new Exception("boom", new Exception("inner"));
            NotificationEventHandler n = (s, e) => { if (e.Message.Contains("hello") || e.Message.Contains("boom")) lock (notes) notes.Add(e.Message); };
            ExceptionMgr.ErrorOccuredHandler h = e => { if (e == ex || e.Message == "unheard") lock (errors) errors.Add(e); };
            Notifier.Notification += n;
            ExceptionMgr.RegisterErrorHandler(h);
            try
            {
                Notifier.Notify("hello");
                Assert.EndsWith(" hello" + Environment.NewLine, notes[0]);
                ExceptionMgr.Publish("src", ex);
                ExceptionMgr.Publish(GetType(), ex);
                ExceptionMgr.Publish(ex);
                Assert.Equal(new[] { ex, ex, ex }, errors);
                Assert.Contains(notes, m => m.Contains("src:boom"));
                Assert.Contains("Inner Exception " + Environment.NewLine + "inner", ExceptionMgr.GetExceptionMessage(ex));
                ExceptionMgr.UnRegisterErrorHandler(h);
                ExceptionMgr.Publish("unheard");
                Assert.Equal(3, errors.Count);
            }
            finally
            {
                Notifier.Notification -= n;
                ExceptionMgr.UnRegisterErrorHandler(h);
            }
        }

        [Fact]
        public void ThreadFactoryCreatesAndFreesThreads()
        {
            ManualResetEvent stop = new ManualResetEvent(false);
            Thread t = ThreadFactory.Instance.GetNewThread(() => stop.WaitOne(), "worker");
            Assert.True(t.IsBackground);
            Assert.StartsWith("worker_", t.Name);
            t.Start();
            Assert.Contains(ThreadFactory.Instance.GetThreadDetails(), d => d.Contains(t.Name));
            ThreadFactory.Instance.FreeThread(t);
            Assert.True(t.Join(5000));
            Assert.DoesNotContain(ThreadFactory.Instance.GetThreadDetails(), d => d.Contains(t.Name));
            Assert.Null(ThreadFactory.Instance.GetNewThread(null, "x"));
        }

        [Fact]
        public void TextSerializerReadsColumnsIntoObjects()
        {
            var rows = (System.Collections.ArrayList)new TextSerializer().Deserialize(
                new StringReader("apple|1.5|3\n\npear||7\n"), typeof(Row), "|");
            Assert.Equal(2, rows.Count);
            Row a = (Row)rows[0], p = (Row)rows[1];
            Assert.Equal("apple", a.Name); Assert.Equal(1.5m, a.Price); Assert.Equal(3, a.Qty);
            Assert.Equal("pear", p.Name); Assert.Equal(0m, p.Price); Assert.Equal(7, p.Qty);
            Assert.Null(new TextSerializer().Deserialize(null, typeof(Row), "|"));
        }

        [Fact]
        public void NameValuePairsParseAndFormat()
        {
            NameValuePairs p = new NameValuePairs('=', ';');
            p.Parse("a=1;b=2;;");
            p.Parse(new[] { "c=3" });
            Assert.Equal("1", p["a"]);
            Assert.Equal("a=1;b=2;c=3;", p.ToString());
            NameValuePairs q = new NameValuePairs('=', ';');
            q.Parse("x=1;broken;y=2");          // a piece without a value ends the parse
            Assert.Equal("x=1;", q.ToString());
        }

        [Fact]
        public void MultiBooleanIsAllTrueOnlyWhenEverySlotIs()
        {
            MultiBoolean m = new MultiBoolean(3);
            Assert.Equal(0, m.SetItemName("ready"));
            Assert.Equal(1, m.SetItemName("connected"));
            m.Set("ready", true);
            m.Set(1, true);
            Assert.False(m.IsAllTrue);
            m.Set(2, true);
            Assert.True(m.IsAllTrue);
            m.Set(false);                        // the sequential setter starts at slot 0
            Assert.False(m.Get(0));
            Assert.Throws<NullReferenceException>(() => m.Set("unknown", true));
        }

        [Fact]
        public void LocksExcludeOtherThreads()
        {
            CustomLock l = new CustomLock();
            using (l.Lock())
                Assert.False(OtherThreadEnters(l));

            CustomRWLock rw = new CustomRWLock();
            rw.AcquireReaderLock();
            Exception writer = null; bool reader = false;
            Thread w = new Thread(() =>
            {
                try { rw.AcquireReaderLock(100); reader = rw.IsReaderLockHeld; rw.ReleaseReaderLock(); rw.AcquireWriterLock(100); }
                catch (Exception e) { writer = e; }
            });
            w.Start(); w.Join();
            Assert.True(reader);
            Assert.IsType<ApplicationException>(writer);   // the writer times out while a reader holds the lock
            rw.ReleaseReaderLock();
            rw.AcquireWriterLock(100);
            Assert.True(rw.IsWriterLockHeld);
            rw.ReleaseWriterLock();
        }

        [Fact]
        public void AppPerformanceCountsSingleCounters()
        {
            AppPerformance perf = new AppPerformance("OmsCommonTest", new[] { "Hits" });
            perf.Update("Hits", "one", 5);
            perf.Increment("Hits", "one");
            perf.Update("Hits", "one");
            IAppPerformanceCounter c = perf.GetAppPerformanceCounter("Hits", "one");
            Assert.Equal(7, c.DataValue);
            c.DataValue = 2;
            AppPerformance.Enabled = false;
            try { perf.Update("Hits", "one", 50); }
            finally { AppPerformance.Enabled = true; }
            Assert.Equal(2, c.DataValue);
        }

        [Fact]
        public void ConsoleDataReceiverForwardsConsoleOutput()
        {
            TextWriter original = Console.Out;
            List<ConsoleDataArgs> got = new List<ConsoleDataArgs>();
            EventHandler h = (s, e) => { lock (got) got.Add((ConsoleDataArgs)e); };
            ConsoleDataReceiver.Instance.DataOut += h;
            try
            {
                Console.Write("part");
                Console.WriteLine("line");
                WaitFor(() => { lock (got) return got.Exists(a => a.Data == "line"); });
                ConsoleDataArgs part = got.Find(a => a.Data == "part"), line = got.Find(a => a.Data == "line");
                Assert.False(part.NewLine);
                Assert.True(line.NewLine);
            }
            finally
            {
                ConsoleDataReceiver.Instance.DataOut -= h;
                Console.SetOut(original);
            }
        }
    }
}
