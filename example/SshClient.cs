using System;
using Xceed.SSH.Client;
using Xceed.SSH.SFtp;

namespace Example
{
    public static partial class Program
    {
        // 007 Xceed.SSH.Client: connect to the host and port given on the command line, authenticate by
        // password and list a folder through SFtpClient.
        // Example.exe <host> <port> <user> <password> [folder]
        static void SshClient( string[] args )
        {
            var client = new Xceed.SSH.Client.SSHClient();
            client.HostKeyReceived += ( s, e ) => Console.WriteLine( "Host key {0} {1}", e.HostKeyType, e.HostKeyMD5FingerprintString );
            client.Connect( args[ 0 ], int.Parse( args[ 1 ] ) );
            try
            {
                client.Authenticate( args[ 2 ], args[ 3 ] );

                var sftp = new SFtpClient();
                sftp.Connect( client );
                string folder = args.Length > 4 ? args[ 4 ] : ".";
                foreach( NameResponsePayload names in sftp.ReadDirectory( folder ) )
                    foreach( FilenameAttributesPair item in names.FilenameAttributesPairs )
                        Console.WriteLine( "{0,-10} {1,12} {2}", item.Attributes.Type, item.Attributes.Size, item.Filename );
                sftp.Disconnect();
            }
            finally
            {
                client.Disconnect();
            }
        }
    }
}
