using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests.SSHClient
{
  [CollectionDefinition( "sshd" )]
  public class SshdCollection : ICollectionFixture<SshdFixture>
  {
  }

  /// <summary>
  /// Debian's OpenSSH server on a free 127.0.0.1 port, with host keys, user keys and a config of its own
  /// that enables the older algorithms the client offers; stopped and removed at the end.
  /// </summary>
  public class SshdFixture : IDisposable
  {
    // The local test user made by .ci/run (see the README's one-time setup).
    public const string User = "sshtest";
    public const string Password = "Sftp-Test-7";

    public readonly string Dir;
    public readonly int Port;
    private readonly Process m_sshd;

    public SshdFixture()
    {
      Dir = Path.Combine( Path.GetTempPath(), "sshd-e2e-" + Guid.NewGuid().ToString( "N" ) );
      Directory.CreateDirectory( Dir );
      Run( "ssh-keygen", "-q -t rsa -b 2048 -N \"\" -f " + Key( "host_rsa" ) );
      Run( "ssh-keygen", "-q -t dsa -b 1024 -N \"\" -f " + Key( "host_dss" ) );
      Run( "ssh-keygen", "-q -t rsa -b 2048 -m PEM -N \"\" -f " + Key( "user_rsa" ) );
      Run( "ssh-keygen", "-q -t dsa -b 1024 -m PEM -N \"\" -f " + Key( "user_dss" ) );
      File.WriteAllText( Key( "authorized_keys" ), File.ReadAllText( Key( "user_rsa.pub" ) ) + File.ReadAllText( Key( "user_dss.pub" ) ) );
      File.WriteAllText( Key( "banner" ), "sshd e2e banner\n" );
      Directory.CreateDirectory( "/run/sshd" );
      m_sshd = StartSshd( true, out Port );
    }

    public string Key( string name )
    {
      return Path.Combine( Dir, name );
    }

    /// <summary>Starts an sshd; <paramref name="legacy"/> adds the algorithms the client has, else the stock set.</summary>
    public Process StartSshd( bool legacy, out int port )
    {
      var listener = new TcpListener( IPAddress.Loopback, 0 );
      listener.Start();
      port = ( ( IPEndPoint )listener.LocalEndpoint ).Port;
      listener.Stop();

      string config = Key( "sshd_config_" + port );
      string text =
        "Port " + port + "\nListenAddress 127.0.0.1\nPidFile none\n" +
        "HostKey " + Key( "host_rsa" ) + "\nHostKey " + Key( "host_dss" ) + "\n" +
        "UsePAM yes\nPasswordAuthentication yes\nKbdInteractiveAuthentication yes\nPubkeyAuthentication yes\n" +
        "AuthorizedKeysFile " + Key( "authorized_keys" ) + "\nStrictModes no\nMaxAuthTries 2\n" +
        "Banner " + Key( "banner" ) + "\n" +
        "Subsystem sftp /usr/lib/openssh/sftp-server\n";
      if( legacy )
        text +=
          "KexAlgorithms +diffie-hellman-group14-sha1,diffie-hellman-group1-sha1\n" +
          "HostKeyAlgorithms +ssh-rsa,ssh-dss\n" +
          "PubkeyAcceptedAlgorithms +ssh-rsa,ssh-dss\n" +
          "Ciphers +aes128-cbc,aes256-cbc,3des-cbc\n" +
          "MACs +hmac-sha1,hmac-sha1-96,hmac-md5,hmac-md5-96\n";
      File.WriteAllText( config, text );

      var psi = new ProcessStartInfo( "/usr/sbin/sshd", "-D -e -f " + config )
      {
        UseShellExecute = false,
        RedirectStandardError = true,
        RedirectStandardOutput = true,
      };
      var sshd = Process.Start( psi );
      sshd.ErrorDataReceived += ( s, e ) => { };
      sshd.OutputDataReceived += ( s, e ) => { };
      sshd.BeginErrorReadLine();
      sshd.BeginOutputReadLine();

      DateTime end = DateTime.UtcNow.AddSeconds( 15 );
      while( true )
      {
        try
        {
          using( var client = new TcpClient() )
          {
            client.Connect( IPAddress.Loopback, port );
            return sshd;
          }
        }
        catch( SocketException )
        {
          if( sshd.HasExited || DateTime.UtcNow > end )
            throw new InvalidOperationException( "sshd did not start listening on port " + port );
          Thread.Sleep( 100 );
        }
      }
    }

    public static void Stop( Process sshd )
    {
      try
      {
        if( !sshd.HasExited )
        {
          sshd.Kill();
          sshd.WaitForExit( 5000 );
        }
      }
      catch( InvalidOperationException )
      {
      }
      sshd.Dispose();
    }

    /// <summary>Runs a tool, returns its standard output; throws when it fails.</summary>
    public static string Run( string file, string args )
    {
      var psi = new ProcessStartInfo( file, args )
      {
        UseShellExecute = false,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
      };
      using( var p = Process.Start( psi ) )
      {
        string output = p.StandardOutput.ReadToEnd();
        string error = p.StandardError.ReadToEnd();
        if( !p.WaitForExit( 30000 ) || p.ExitCode != 0 )
          throw new InvalidOperationException( file + " " + args + " failed: " + error );
        return output;
      }
    }

    public void Dispose()
    {
      Stop( m_sshd );
      try
      {
        Directory.Delete( Dir, true );
      }
      catch( IOException )
      {
      }
    }
  }
}
