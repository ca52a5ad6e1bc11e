using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RENBEMEX.Components.Common;
using RENBEMEX.Components.Defines;
using RENBEMEX.Components.Drivers;

namespace Example
{
    public static partial class Program
    {
        // 004 RENBEMEX.Components + 010 RENBEMEX.Components.Handlers: a server and a client SocketDriver
        // on 127.0.0.1 exchanging one LZO-compressed message.
        static void ComponentsSocketDriver()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string logs = Path.Combine(Path.GetTempPath(), "DriverLogs");

            SocketDriver server = new SocketDriver(new ConnectionInfo { Port = port, CompressionType = Constants.COMPRESSOR_LZO, LogFilePath = logs });
            SocketDriver client = new SocketDriver(new ConnectionInfo { Port = port, CompressionType = Constants.COMPRESSOR_LZO, LogFilePath = logs,
                DriverType = Constants.CONST_DRIVERTYPE_CLIENT });
            ManualResetEvent answered = new ManualResetEvent(false);
            server.onReceive += m =>
            {
                MessageWrapper request = (MessageWrapper)m;
                Console.WriteLine("SocketDriver: server got " + Encoding.ASCII.GetString(request.message));
                server.Send(new MessageWrapper { hashCode = request.hashCode, message = Encoding.ASCII.GetBytes("pong") });
            };
            client.onReceive += m =>
            {
                Console.WriteLine("SocketDriver: client got " + Encoding.ASCII.GetString(((MessageWrapper)m).message));
                answered.Set();
            };
            server.Start();
            client.Start();
            client.Send(new MessageWrapper { message = Encoding.ASCII.GetBytes("ping") });
            answered.WaitOne(5000);
            client.Stop();
            server.Stop();
        }
    }
}
