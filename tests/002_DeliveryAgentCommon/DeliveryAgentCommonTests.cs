using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using RENBEMEX.OMS.DeliveryAgent.Common;
using RENBEMEX.OMS.Distributor.Common;
using Xunit;
using static Tests.OmsCommon.RuntimeTests;
using TraceLevel = RENBEMEX.OMS.DeliveryAgent.Common.TraceLevel;

namespace Tests.DeliveryAgentCommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Header
    {
        public short Code;
        public int Length;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] Tag;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class Pooled : IPoolee
    {
        public static ObjectPoolList Pool = ObjectPoolList.GetPoolList<Pooled>(2);
        public int Value;
        public void Clean() { Value = 0; }
        public Type GetLocalType() { return typeof(Pooled); }
        public void Dispose() { Pool.Destroy(this); }
    }

    public class DeliveryAgentCommonTests
    {
        [Fact]
        public void NotifierWritesItsLogsAndRaisesItsEvent()
        {
            List<string> notes = new List<string>();
            string mark = Guid.NewGuid().ToString("N");
            NotificationEventHandler n = (s, e) => { if (e.Message.Contains(mark)) lock (notes) notes.Add(e.Message); };
            Notifier.Notification += n;
            OMSElementID id = OMSElementID.GetID();
            string elementLog = Environment.CurrentDirectory + "\\logs\\" + mark + "_Logs_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            try
            {
                Notifier.Notify("note " + mark);
                Notifier.NotifyError("error " + mark);
                Notifier.Register(mark, id);
                Notifier.Notify("element " + mark, id);
                Assert.Equal(3, notes.Count);
                Assert.EndsWith(" note " + mark + Environment.NewLine, notes[0]);
                string logs = ReadShared(Environment.CurrentDirectory + "\\logs\\Logs.txt");
                Assert.Contains("|note " + mark, logs);
                Assert.Contains("|error " + mark, logs);
                Assert.Contains("|element " + mark, ReadShared(elementLog));
                Assert.Throws<ArgumentException>(() => Notifier.Register(mark, id));   // an element registers once
                Assert.Throws<KeyNotFoundException>(() => Notifier.Notify("x", new OMSElementID(-1)));
            }
            finally
            {
                Notifier.Notification -= n;
                File.Delete(elementLog);
            }
        }

        [Fact]
        public void ExceptionMgrPublishesToItsHandler()
        {
            // There is no way to unregister: the handler only listens while the test runs.
            List<Exception> errors = new List<Exception>();
            bool listening = true;
            ExceptionMgr.RegisterErrorHandler(e => { if (listening) lock (errors) errors.Add(e); });
            Exception ex = new Exception("outer", new InvalidOperationException("inner"));
            ExceptionMgr.Publish("source", ex);
            ExceptionMgr.Publish(GetType(), ex);
            ExceptionMgr.Publish(ex);
            ExceptionMgr.Publish("text only");
            listening = false;
            errors.RemoveAll(e => e != ex && e.Message != "text only");
            Assert.Equal(4, errors.Count);
            Assert.Same(ex, errors[2]);
            Assert.Equal("text only", errors[3].Message);
            string text = ExceptionMgr.GetPublishString(ex);
            Assert.Contains("inner", text);
            Assert.EndsWith("No inner Exceptions", text);
        }

        [Fact]
        public void AutoQueueDeliversInOrder()
        {
            AutoQueue q = new AutoQueue("da-test", true);
            q.Enqueue("dropped");                 // no subscriber yet: nothing is queued
            Assert.Equal(0, q.Count);
            List<object> got = new List<object>();
            q.Enqueued += (s, d) => { lock (got) got.Add(d); };
            q.Start();
            for (int i = 0; i < 200; i++)
                q.Enqueue(i);
            WaitFor(() => { lock (got) return got.Count == 200; });
            for (int i = 0; i < 200; i++)
                Assert.Equal(i, got[i]);
        }

        [Fact]
        public void AutoQueueHoldsProducersPastItsThreshold()
        {
            AutoQueue q = new AutoQueue("da-threshold", true);
            q.Threashold = 2;
            ManualResetEvent gate = new ManualResetEvent(false);
            List<object> got = new List<object>();
            q.Enqueued += (s, d) => { gate.WaitOne(); lock (got) got.Add(d); };
            q.Start();
            Thread producer = new Thread(() => { for (int i = 0; i < 6; i++) q.Enqueue(i); });
            producer.Start();
            Assert.False(producer.Join(300));      // the backlog passed the threshold while the handler is stuck
            gate.Set();
            Assert.True(producer.Join(10000));
            WaitFor(() => { lock (got) return got.Count == 6; });
            gate.Reset();                          // drained once: a second backlog holds producers again
            producer = new Thread(() => { for (int i = 0; i < 6; i++) q.Enqueue(i); });
            producer.Start();
            Assert.False(producer.Join(300));
            gate.Set();
            Assert.True(producer.Join(10000));
        }

        [Fact]
        public void AppTraceWritesUpToItsLevel()
        {
            string dir = TempDir();
            string file = Path.Combine(dir, "t", "trace.log");
            AppTrace trace = new AppTrace(file, TraceLevel.LOW);
            try
            {
                trace.WriteLine(TraceLevel.HIGH, "too detailed");
                trace.WriteLine(TraceLevel.LOW, "kept", new DateTime(2021, 2, 3, 4, 5, 6));
                trace.Write("written");
                WaitFor(() => ReadShared(file).Contains("|written"));
                string text = ReadShared(file);
                Assert.StartsWith("03-02-2021 04:05:06.0000|kept" + Environment.NewLine, text);
                Assert.DoesNotContain("too detailed", text);
                AppTrace none = new AppTrace("no-folder.log", TraceLevel.NONE);   // NONE opens nothing and drops writes
                none.Write("x");
                none.WriteLine(TraceLevel.NONE, "x");
                none.WriteOMSBcastLine("x");
            }
            finally
            {
                trace.Dispose();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void LargeMemoryPoolHandsOutAndTakesBackItems()
        {
            LargeMemoryPool pool = new LargeMemoryPool(1024, 4);
            ILargeMemoryItem item = pool.GetMemory(100);
            Assert.Equal(1024, item.Capacity);
            byte[] src = new byte[14];
            BitConverter.GetBytes(0x01020304).CopyTo(src, 2);
            BitConverter.GetBytes(-7L).CopyTo(src, 6);
            item.CopyMemory(src, 2, 12);
            Assert.Equal(0x01020304, item.ToInt32(0));
            Assert.Equal(-7L, item.ToInt64(4));
            Assert.Throws<IndexOutOfRangeException>(() => item.ToInt64(5));    // past Length
            Assert.Throws<IndexOutOfRangeException>(() => item.CopyMemory(new byte[2000], 0, 2000));
            byte[] dest = new byte[12];
            Assert.Equal(12, item.CopyData(dest, 0));
            ILargeMemoryItem copy = pool.GetMemory(10);
            Assert.Equal(12, copy.CopyTCPData(item));
            Assert.Equal(-7L, copy.ToInt64(4));
            ILargeMemoryItem big = pool.GetMemory(5000);                       // larger than an item: its own array
            Assert.Equal(5000, big.Capacity);
            big.CopyMemory(new byte[2000], 0, 2000);
            Assert.Throws<IndexOutOfRangeException>(() => item.CopyTCPData(big));    // copy holds the next slice
            Header h = new Header { Code = 3, Length = 70000, Tag = new byte[4] };
            Assert.Throws<IndexOutOfRangeException>(() => Methods.StructToBytes(h, item, 1020));
            Assert.Equal(0x01020304, copy.ToInt32(0));
            Assert.Equal(-7L, copy.ToInt64(4));
            item.Dispose(); copy.FreeMemory(); big.FreeMemory();
            Assert.Equal(0, item.Length);
            Assert.Contains("Item Size 1024, Pool count 2, Used count 4, Freed count 4", LargeMemoryPool.ToString());
        }

        [Fact]
        public void ObjectPoolReusesObjects()
        {
            ObjectPool.RegisterType<Pooled>(Pooled.Pool);
            Assert.Throws<Exception>(() => ObjectPool.RegisterType<Pooled>(Pooled.Pool));
            Pooled a = (Pooled)Pooled.Pool.Resurrect();
            a.Value = 5;
            a.Dispose();
            Assert.Equal(0, a.Value);                       // cleaned on the way back
            Pooled b = (Pooled)Pooled.Pool.Resurrect(), c = (Pooled)Pooled.Pool.Resurrect(), d = (Pooled)Pooled.Pool.Resurrect();
            Assert.Contains(a, new[] { b, c });
            Assert.NotSame(b, d); Assert.NotSame(c, d);    // the pool grows when empty
            Assert.Contains("C count- 5 | D count- 2 |Q Count- 1 |L count- 4", Pooled.Pool.ToString());
        }

        [Fact]
        public void MethodsConvertBytesAndLengths()
        {
            Assert.Equal("AB", Methods.ConvertToString(new byte[] { 65, 66, 0, 67 }));
            byte[] buf = new byte[] { 9, 9, 9, 9, 9, 9 };
            Methods.ConvertToByteArray(ref buf, 1, "xy", 4);
            Assert.Equal(new byte[] { 9, (byte)'x', (byte)'y', 0, 0, 9 }, buf);
            Methods.PadLeft(42, buf, 0);
            Assert.Equal("00042", Methods.ConvertToString(buf, 0, 5));
            Assert.Equal(42, Methods.ToInt32Fixed(buf, 0));
            Assert.Equal(42, Methods.isLength(buf, 0, 5));
            Assert.Equal(-1, Methods.isLength(new byte[] { (byte)'1', (byte)'2' }, 0, 2));   // must start with '0'
            Assert.Equal(-1, Methods.isLength(new byte[] { (byte)'0', (byte)'x' }, 0, 2));
            Assert.Equal("00007", Methods.PadLeftex(7));
            MemoryStream ms = new MemoryStream();
            Methods.PadlMemoryStream(123, ms);
            Assert.Equal("00123", System.Text.Encoding.ASCII.GetString(ms.ToArray()));

            Header h = new Header { Code = 3, Length = 70000, Tag = new byte[] { 1, 2, 3, 4 } };
            byte[] bytes = Methods.StructToBytes(h);
            Assert.Equal(10, bytes.Length);
            Header back = (Header)Methods.BytesToStruct(bytes, typeof(Header));
            Assert.Equal(70000, back.Length);
            Assert.Equal(h.Tag, back.Tag);
            byte[] shifted = new byte[12];
            Assert.Equal(10, Methods.StructToBytes(h, shifted, 2));
            Assert.Equal(3, ((Header)Methods.BytesToStruct(shifted, typeof(Header), 2)).Code);
            Methods.StructToBytes(h, out shifted, 12);                         // padded with zeros
            Assert.Equal(new byte[] { 3, 0, 0x70, 0x11, 1, 0, 1, 2, 3, 4, 0, 0 }, shifted);
            back = (Header)Methods.BytesToStruct(new byte[] { 5, 0 }, typeof(Header));   // the rest reads as zeros
            Assert.Equal(5, back.Code);
            Assert.Equal(0, back.Length);
            Assert.Equal(new byte[4], back.Tag);

            DateTime t = new DateTime(2020, 5, 6, 7, 8, 9);
            int secs = Methods.GetTimeInSeconds(t);
            Assert.Equal((int)(t - new DateTime(1970, 1, 1)).TotalSeconds, secs);
            Assert.Equal(t, Methods.GetDateTime(secs));
            Assert.Equal("1.50", Methods.FormatPrice(1.5, 2));
            Assert.Equal("12.000", Methods.FormatPrice((object)12, 3));
            Assert.Equal("", Methods.FormatPrice("x", 2));
            Assert.Equal("2020-05-06", Methods.FormatDate("yyyy-MM-dd", secs, false));
        }

        [Fact]
        public void DateTimeExFollowsTheClock()
        {
            DateTime a = DateTimeEx.Now;
            Thread.Sleep(20);
            long ticks = DateTimeEx.Ticks;
            Assert.True(ticks > a.Ticks);
            Assert.True(Math.Abs((DateTimeEx.Now - DateTime.Now).TotalSeconds) < 5);
        }

        [Fact]
        public void CustomLockExcludesOtherThreads()
        {
            CustomLock l = new CustomLock();
            using (l.Lock())
                Assert.False(OtherThreadEnters(l));
            Assert.True(OtherThreadEnters(l));
        }

        [Fact]
        public void AutoStatisticsSetsItsCounter()
        {
            string name = "stat" + Guid.NewGuid().ToString("N").Substring(0, 8);
            AutoStatistics stat = new AutoStatistics(name, 0, false);
            PerformanceCounter reader = new PerformanceCounter("AutoStatistics", "Value", name, true);
            stat.SetValue(9);                      // not Enabled: the counter stays
            Assert.Equal(0, reader.RawValue);
            stat.Enabled = true;
            stat.SetValue(11);
            Assert.Equal(11, stat.Value);
            Assert.Equal(11, reader.RawValue);

            AppPerformance perf = new AppPerformance("DACommonTest", PerformanceCategoryType.BUSINESS, new[] { "Orders" });
            perf.Update("Orders", "x", 3);
            perf.Increment("Orders", "x");
            Assert.Equal(4, perf.GetAppPerformanceCounter("Orders", "x").DataValue);
        }

        [Fact]
        public void ProcessDumpGeneratorWritesADump()
        {
            string file = Path.GetTempFileName();
            try
            {
                ProcessDumpGenerator.GenerateDumpFile(file);
                Assert.True(new FileInfo(file).Length > 1000000);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void PingLoggerLogsRepliesFromLocalhost()
        {
            string dir = TempDir();
            string file = Path.Combine(dir, "ping.log");
            PingLogger ping = new PingLogger(file, 1000, 50);
            try
            {
                ping.Start();
                long header = new FileInfo(file).Length;
                ping.Add(2, "255.255.255.255");     // the send fails: the other host is still pinged
                ping.Add(1, "127.0.0.1");
                WaitFor(() => new FileInfo(file).Length > header);
                ping.Stop();
                // Under Mono the log is open unshared until the ping thread closes it.
                string text = null;
                WaitFor(() => { try { text = File.ReadAllText(file); return true; } catch (IOException) { return false; } });
                Assert.Contains(" Ping Log ", text);
                Assert.Contains("Reply From 127.0.0.1(1), bytes=", text);
            }
            finally
            {
                ping.Stop();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void InputBoxReturnsTheEditedTextOrCancels()
        {
            string input = "old";
            Thread closer = FormCloser.Start<InputBox>(f => FormCloser.Find<TextBox>(f).Text = "new", DialogResult.OK);
            Assert.Equal(DialogResult.OK, InputBox.ShowInputBox("Value?", "Title", ref input));
            Assert.True(closer.Join(20000));
            Assert.Equal("new", input);

            DialogResult clicked = DialogResult.None;
            closer = FormCloser.Start<InputBox>(f => { ((Button)f.Controls["buttonCancel"]).PerformClick(); clicked = f.DialogResult; }, DialogResult.Cancel);
            Assert.Equal(DialogResult.Cancel, InputBox.ShowInputBox("Value?", "Title", ref input));
            Assert.True(closer.Join(20000));
            Assert.Equal(DialogResult.Cancel, clicked);
        }
    }
}
