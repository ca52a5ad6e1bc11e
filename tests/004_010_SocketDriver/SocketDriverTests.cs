using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using RENBEMEX.Components.Common;
using RENBEMEX.Components.Defines;
using RENBEMEX.Components.Drivers;
using RENBEMEX.Utilities;
using Xunit;

namespace Tests.Components
{
    /// <summary>
    /// Removes the log folder every driver here writes to, and the files DriverMethods opens in the working folder.
    /// </summary>
    public sealed class DriverLogs : IDisposable
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "SocketDriverTests_" + System.Diagnostics.Process.GetCurrentProcess().Id);

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
            foreach (string f in Directory.GetFiles(".", "MessageNo_*.txt").Concat(Directory.GetFiles(".", "VarianceInfo_*.txt")))
                File.Delete(f);
        }
    }

    public class SocketDriverTests : IClassFixture<DriverLogs>, IDisposable
    {
        const int Wait = 5000;
        readonly List<Peer> peers = new List<Peer>();
        readonly int port = FreePort();

        sealed class Peer
        {
            public readonly SocketDriver Driver;
            public readonly BlockingCollection<MessageWrapper> Received = new BlockingCollection<MessageWrapper>();
            public readonly BlockingCollection<int> Connected = new BlockingCollection<int>();
            public readonly BlockingCollection<ErrorObject> Errors = new BlockingCollection<ErrorObject>();

            public Peer(ConnectionInfo info)
            {
                Driver = new SocketDriver(info);
                Driver.onReceive += m => Received.Add((MessageWrapper)m);
                Driver.onConnect += h => Connected.Add((int)h);
                Driver.onError += e => Errors.Add(e);
            }

            public MessageWrapper Next()
            {
                MessageWrapper m;
                Assert.True(Received.TryTake(out m, Wait), "nothing received");
                return m;
            }

            /// <summary>The next notice (a message with a code), skipping data messages.</summary>
            public MessageWrapper NextNotice()
            {
                MessageWrapper m;
                do m = Next(); while (m.messageType == -1 && m.notifierCode == 0);
                return m;
            }

            public int NextConnection()
            {
                int h;
                Assert.True(Connected.TryTake(out h, Wait), "no connection");
                return h;
            }
        }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        static byte[] B(string s) { return Encoding.ASCII.GetBytes(s); }
        static string S(MessageWrapper m) { return Encoding.ASCII.GetString(m.message); }

        ConnectionInfo Info(byte driverType)
        {
            return new ConnectionInfo
            {
                DriverType = driverType, Port = port, CompressionType = Constants.COMPRESSOR_LZO,
                LogFilePath = DriverLogs.Dir, DisconnectIdleClients = false
            };
        }

        Peer Start(ConnectionInfo info)
        {
            Peer p = new Peer(info);
            peers.Add(p);
            Assert.True(p.Driver.Start(), "Start failed: " + p.Driver.GetLastError()?.excp);
            return p;
        }

        Peer Server(Action<ConnectionInfo> set = null)
        {
            ConnectionInfo info = Info(Constants.CONST_DRIVERTYPE_SERVER);
            if (set != null) set(info);
            return Start(info);
        }

        Peer Client(Action<ConnectionInfo> set = null)
        {
            ConnectionInfo info = Info(Constants.CONST_DRIVERTYPE_CLIENT);
            if (set != null) set(info);
            return Start(info);
        }

        public void Dispose()
        {
            foreach (Peer p in peers) p.Driver.Stop();
        }

        [Theory]
        [InlineData(true, Constants.CONST_METHOD_ASYNC, Constants.CONST_METHOD_ASYNC)]
        [InlineData(false, Constants.CONST_METHOD_ASYNC, Constants.CONST_METHOD_ASYNC)]
        [InlineData(true, Constants.CONST_METHOD_SYNC, Constants.CONST_METHOD_ASYNC)]
        [InlineData(true, Constants.CONST_METHOD_ASYNC, Constants.CONST_METHOD_SYNC)]
        public void ServerAndClientExchangeMessages(bool compression, byte receiveMethod, byte sendMethod)
        {
            Action<ConnectionInfo> set = i => { i.CompressionEnabled = compression; i.ReceiveMethod = receiveMethod; i.SendMethod = sendMethod; };
            Peer server = Server(set);
            Peer client = Client(set);
            int handle = server.NextConnection();

            client.Driver.Send(new MessageWrapper { message = B("hello server") });
            MessageWrapper got = server.Next();
            Assert.Equal("hello server", S(got));
            Assert.Equal(handle, got.hashCode);

            server.Driver.Send(new MessageWrapper { hashCode = handle, message = B("hello client") });
            Assert.Equal("hello client", S(client.Next()));
        }

        [Fact]
        public void SeveralMessagesSentTogetherArriveInOrder()
        {
            Peer server = Server();
            Peer client = Client();
            int handle = server.NextConnection();
            for (int i = 0; i < 40; i++)
            {
                client.Driver.Send(new MessageWrapper { message = B("up " + i) });
                server.Driver.Send(new MessageWrapper { hashCode = handle, message = B("down " + i) });
            }
            for (int i = 0; i < 40; i++)
            {
                Assert.Equal("up " + i, S(server.Next()));
                Assert.Equal("down " + i, S(client.Next()));
            }
        }

        [Fact]
        public void FrameSplitOverTwoReadsIsReassembled()
        {
            Peer server = Server();
            byte[] frame = new Defragmentor(Constants.COMPRESSOR_LZO, Constants.CONST_DRIVERTYPE_CLIENT).FragmentClientMessage(B("split in two"));
            using (Socket raw = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                raw.Connect(IPAddress.Loopback, port);
                raw.Send(frame, 0, 7, SocketFlags.None);
                Thread.Sleep(200);
                raw.Send(frame, 7, frame.Length - 7, SocketFlags.None);
                Assert.Equal("split in two", S(server.Next()));
            }
        }

        [Fact]
        public void UnframedBytesAreReportedAndDisconnect()
        {
            TcpListener raw = new TcpListener(IPAddress.Loopback, port);
            raw.Start();
            try
            {
                Peer client = Client();
                using (Socket peer = raw.AcceptSocket())
                {
                    peer.Send(B("not a frame"));
                    ErrorObject error;
                    Assert.True(client.Errors.TryTake(out error, Wait));
                    Assert.Contains("Invalid Message Length", error.excp.Message);
                    Assert.Equal(FlagDefine.LoggedOffEvent, client.Next().notifierCode);
                    peer.ReceiveTimeout = Wait;
                    Assert.Equal(0, peer.Receive(new byte[16]));
                }
            }
            finally
            {
                raw.Stop();
            }
        }

        [Fact]
        public void BroadcastReachesEveryClient()
        {
            Peer server = Server();
            Peer a = Client(), b = Client();
            server.NextConnection();
            server.NextConnection();
            server.Driver.Send(new MessageWrapper { hashCode = Constants.CONST_BROADCASTING_HASHCODE, message = B("all") });
            Assert.Equal("all", S(a.Next()));
            Assert.Equal("all", S(b.Next()));
        }

        [Fact]
        public void ClientDisconnectReachesServerAsNotice()
        {
            Peer server = Server();
            Peer client = Client();
            int handle = server.NextConnection();
            client.Driver.Stop();
            MessageWrapper notice = server.Next();
            Assert.Equal(FlagDefine.SocketDisconnect, notice.messageType);
            Assert.Equal(handle, notice.hashCode);
        }

        [Fact]
        public void DisconnectEventReplacesTheNoticeWhenSubscribed()
        {
            Peer server = new Peer(Info(Constants.CONST_DRIVERTYPE_SERVER));
            BlockingCollection<object> gone = new BlockingCollection<object>();
            server.Driver.onDisconnect += h => gone.Add(h);
            peers.Add(server);
            Assert.True(server.Driver.Start());
            Peer client = Client();
            int handle = server.NextConnection();
            client.Driver.Stop();
            object h2;
            Assert.True(gone.TryTake(out h2, Wait));
            Assert.Equal(handle, (int)h2);
            MessageWrapper m;
            Assert.False(server.Received.TryTake(out m, 300));
        }

        [Fact]
        public void LoginNotifierSwitchesHandlerToPerUserThrottling()
        {
            Peer server = Server(i => { i.ThrottlingTypeAfterLogin = 1; i.VarianceAllowed = 1; });
            ConnectionInfo.HTUsersWithTHLimit["dealer7"] = new UserThrottlingLimits { UserID = "dealer7", ThresholdPerSecond = 2 };
            Peer client = Client();
            int handle = server.NextConnection();
            for (int i = 0; i < 5; i++) client.Driver.Send(new MessageWrapper { message = B("before " + i) });
            for (int i = 0; i < 5; i++) Assert.Equal("before " + i, S(server.Next()));

            server.Driver.Send(new MessageWrapper { hashCode = handle, notifierCode = Constants.CONST_LOGGEDIN_NOTIFIERCODE, userId = "dealer7", message = B("welcome") });
            Assert.Equal("welcome", S(client.Next()));
            for (int i = 0; i < 5; i++) client.Driver.Send(new MessageWrapper { message = B("after " + i) });

            Assert.Equal("dealer7", server.Next().userId);
            MessageWrapper notice = server.NextNotice();
            Assert.Equal(FlagDefine.LoggedOffEvent, notice.notifierCode);
            Assert.Equal(FlagDefine.ThrottlingException, notice.messageType);
            Assert.Equal(handle, notice.hashCode);
            Assert.Equal(FlagDefine.SocketDisconnect, client.NextNotice().messageType);
        }

        [Fact]
        public void ThrottlingCutsOffClientSendingPastItsLimit()
        {
            Peer server = Server(i => { i.ThrottlingType = 1; i.MaxNoOfMsgsAllowed = 2; i.VarianceAllowed = 1; });
            Peer client = Client();
            int handle = server.NextConnection();
            for (int i = 0; i < 5; i++) client.Driver.Send(new MessageWrapper { message = B("m" + i) });

            MessageWrapper notice = server.NextNotice();
            Assert.Equal(FlagDefine.LoggedOffEvent, notice.notifierCode);
            Assert.Equal(handle, notice.hashCode);
            Assert.True(server.Errors.TryTake(out _, Wait));
            Assert.Equal(FlagDefine.SocketDisconnect, client.NextNotice().messageType);
        }

        [Fact]
        public void IdleClientThatNeverLogsInIsDisconnected()
        {
            Peer server = Server(i => i.DisconnectIdleClients = true);
            Peer idle = Client();
            int idleHandle = server.NextConnection();
            Peer loggedIn = Client();
            int loggedInHandle = server.NextConnection();
            server.Driver.Send(new MessageWrapper { hashCode = loggedInHandle, notifierCode = Constants.CONST_LOGGEDIN_NOTIFIERCODE, userId = "u", message = B("welcome") });
            Assert.Equal("welcome", S(loggedIn.Next()));

            // Both connections look 31 s old, past the handler's 30 s login allowance.
            Hashtable handlers = (Hashtable)typeof(SocketDriver).GetField("_handlers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server.Driver);
            foreach (object h in handlers.Values)
                h.GetType().GetField("_connectionTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(h, DateTime.Now.AddSeconds(-31));

            MessageWrapper notice = server.NextNotice();
            Assert.Equal(FlagDefine.LoggedOffEvent, notice.notifierCode);
            Assert.Equal(idleHandle, notice.hashCode);
            Assert.Equal(FlagDefine.SocketDisconnect, idle.NextNotice().messageType);

            loggedIn.Driver.Send(new MessageWrapper { message = B("still here") });
            Assert.Equal("still here", S(server.Next()));
        }

        [Fact]
        public void StopClosesConnectionsAndListener()
        {
            Peer server = Server();
            Peer client = Client();
            server.NextConnection();
            Assert.True(server.Driver.Stop());
            Assert.Equal(FlagDefine.SocketDisconnect, client.Next().messageType);

            Peer late = new Peer(Info(Constants.CONST_DRIVERTYPE_CLIENT));
            peers.Add(late);
            Assert.False(late.Driver.Start());
            Assert.IsType<SocketException>(late.Driver.GetLastError().excp);
        }

        [Fact]
        public void LicensedCompressionIsRefusedAndReported()
        {
            Action<ConnectionInfo> licensed = i => i.CompressionType = Constants.COMPRESSOR_XCEED;
            Peer server = Server(licensed);
            Peer client = Client(licensed);
            int handle = server.NextConnection();

            client.Driver.Send(new MessageWrapper { message = B("refused") });
            Assert.True(client.Errors.TryTake(out _, Wait));
            Assert.NotNull(client.Driver.GetLastError());
            server.Driver.Send(new MessageWrapper { hashCode = handle, message = B("refused") });
            Assert.True(server.Errors.TryTake(out _, Wait));
            MessageWrapper m;
            Assert.False(server.Received.TryTake(out m, 300));
            Assert.False(client.Received.TryTake(out m, 300));
        }

        [Fact]
        public void LogManagerWritesItsLogFiles()
        {
            Peer server = Server(i => i.ToLogBytes = true);
            Peer client = Client();
            server.NextConnection();
            client.Driver.Send(new MessageWrapper { message = B("logged") });
            server.Next();
            client.Driver.Stop();
            server.Next();

            // The writer thread must not keep a finished process alive.
            Thread writer = (Thread)typeof(LogManager).GetField("m_SocDriverToLogManagerQueueDrainer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.True(writer.IsBackground);

            string[] wanted = { "BYTES_*.Log", "[R],DriverType: 1", "BYTESBinary_*.bin", "", "*-DriverErrors.log", "0 byte received" };
            for (int i = 0; i < wanted.Length; i += 2)
            {
                string file = Directory.GetFiles(DriverLogs.Dir, wanted[i]).Single();
                Func<string> read = () => { using (var r = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) return r.ReadToEnd(); };
                string text = read();
                for (int t = 0; t < 50 && (text.Length == 0 || !text.Contains(wanted[i + 1])); t++) { Thread.Sleep(100); text = read(); }
                Assert.Contains(wanted[i + 1], text);
                Assert.NotEqual(0, text.Length);
            }

            // Dispose ends the writer thread; the next Start sets logging up again.
            LogManager.Dispose();
            Assert.True(writer.Join(Wait), "writer thread still running");
        }
    }
}
