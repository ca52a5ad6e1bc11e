using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xceed.SSH.Client;
using Xceed.SSH.Core;
using Xceed.SSH.Protocols;
using Xunit;

namespace Tests.SSHClient
{
  /// <summary>End to end against Debian's sshd: connection, key exchange, authentication, disconnection.</summary>
  [Collection( "sshd" )]
  public class SSHClientTests
  {
    private readonly SshdFixture m_sshd;

    public SSHClientTests( SshdFixture sshd )
    {
      m_sshd = sshd;
    }

    internal static Xceed.SSH.Client.SSHClient Connect( int port, Action<SSHClientConnectionManager> setup = null, HostKeyReceivedEventHandler onHostKey = null )
    {
      var client = new Xceed.SSH.Client.SSHClient();
      client.Timeout = 10;
      if( setup != null )
        setup( client.ConnectionManager );
      if( onHostKey != null )
        client.HostKeyReceived += onHostKey;
      try
      {
        client.Connect( "127.0.0.1", port );
      }
      catch
      {
        Close( client );
        throw;
      }
      return client;
    }

    internal static void Close( Xceed.SSH.Client.SSHClient client )
    {
      if( client.Connected )
        client.Disconnect();
    }

    // Runs a test body with a time limit, so that a stuck exchange fails instead of hanging the run.
    internal static void Within( int seconds, Action body )
    {
      Task task = Task.Run( body );
      Assert.True( task.Wait( TimeSpan.FromSeconds( seconds ) ), "timed out" );
      task.GetAwaiter().GetResult();
    }

    private static SSHAlgorithmList List( string name )
    {
      return new SSHAlgorithmList( new[] { name } );
    }

    [Fact]
    public void KeyExchangeWithEachAlgorithmAndHostKeyFingerprint()
    {
      Within( 60, () =>
      {
        var fingerprints = new Dictionary<string, string>
        {
          { "ssh-rsa", SshKeygenMd5( m_sshd.Key( "host_rsa.pub" ) ) },
          { "ssh-dss", SshKeygenMd5( m_sshd.Key( "host_dss.pub" ) ) },
        };
        // Each key exchange with each host key, and each cipher and MAC at least once.
        var cases = new[]
        {
          new[] { "diffie-hellman-group14-sha1", "ssh-rsa", "aes128-cbc", "hmac-sha1" },
          new[] { "diffie-hellman-group14-sha1", "ssh-dss", "aes256-cbc", "hmac-sha1-96" },
          new[] { "diffie-hellman-group1-sha1", "ssh-rsa", "3des-cbc", "hmac-md5" },
          new[] { "diffie-hellman-group1-sha1", "ssh-dss", "aes128-cbc", "hmac-md5-96" },
        };
        foreach( string[] c in cases )
        {
          string seen = null;
          var client = Connect( m_sshd.Port, cm =>
          {
            cm.KeyExchangeAlgorithmList = List( c[ 0 ] );
            cm.PublicKeyAlgorithmList = List( c[ 1 ] );
            cm.EncryptionAlgorithmListClientToServer = List( c[ 2 ] );
            cm.EncryptionAlgorithmListServerToClient = List( c[ 2 ] );
            cm.DataIntegrityAlgorithmListClientToServer = List( c[ 3 ] );
            cm.DataIntegrityAlgorithmListServerToClient = List( c[ 3 ] );
          }, ( s, e ) => seen = e.HostKeyMD5FingerprintString.Replace( '-', ':' ).ToLowerInvariant() );
          try
          {
            // Connect() ends with the "ssh-userauth" service request, already under the new keys.
            Assert.True( client.Connected, string.Join( " ", c ) );
            Assert.Equal( fingerprints[ c[ 1 ] ], seen );
          }
          finally
          {
            Close( client );
          }
          Assert.False( client.Connected );
        }
      } );
    }

    private static string SshKeygenMd5( string publicKeyFile )
    {
      // "2048 MD5:a0:19:... comment (RSA)"
      string line = SshdFixture.Run( "ssh-keygen", "-l -E md5 -f " + publicKeyFile );
      return line.Split( ' ' )[ 1 ].Substring( "MD5:".Length );
    }

    [Fact]
    public void RejectedHostKeyEndsTheConnection()
    {
      Within( 20, () =>
      {
        var client = new Xceed.SSH.Client.SSHClient();
        client.Timeout = 10;
        bool asked = false;
        client.HostKeyReceived += ( s, e ) => { asked = true; e.AcceptHostKey = false; };
        Assert.Throws<RejectedSSHHostKeyException>( () => client.Connect( "127.0.0.1", m_sshd.Port ) );
        Assert.True( asked );
        Assert.False( client.Connected );
      } );
    }

    [Fact]
    public void ServerWithoutOurAlgorithmsFailsKeyExchange()
    {
      Within( 20, () =>
      {
        int port;
        var plain = m_sshd.StartSshd( false, out port );
        try
        {
          Assert.Throws<SSHKeyExchangeException>( () => Connect( port ) );
        }
        finally
        {
          SshdFixture.Stop( plain );
        }
      } );
    }

    [Fact]
    public void BadBannerGivesIdentificationError()
    {
      Within( 20, () =>
      {
        var listener = new TcpListener( IPAddress.Loopback, 0 );
        listener.Start();
        try
        {
          int port = ( ( IPEndPoint )listener.LocalEndpoint ).Port;
          Task server = Task.Run( () =>
          {
            using( TcpClient peer = listener.AcceptTcpClient() )
            {
              byte[] banner = Encoding.ASCII.GetBytes( "HTTP/1.0 400 Bad Request\r\n\r\n" );
              peer.GetStream().Write( banner, 0, banner.Length );
              Thread.Sleep( 200 );
            }
          } );
          Assert.Throws<SSHIdentificationStringException>( () => Connect( port ) );
          server.Wait( 5000 );
        }
        finally
        {
          listener.Stop();
        }
      } );
    }

    [Fact]
    public void PasswordAuthenticationAndBanner()
    {
      Within( 20, () =>
      {
        var client = Connect( m_sshd.Port );
        string banner = null;
        client.AuthenticationBannerReceived += ( s, e ) => banner = e.BannerMessage;
        try
        {
          client.Authenticate( SshdFixture.User, SshdFixture.Password );
          Assert.True( client.ConnectionManager.Authenticated );
          Assert.Contains( "e2e banner", banner );
          Assert.NotNull( client.ConnectionProtocol );
        }
        finally
        {
          Close( client );
        }
      } );
    }

    [Fact]
    public void PublicKeyAuthenticationRsaAndDss()
    {
      Within( 30, () =>
      {
        foreach( string key in new[] { "user_rsa", "user_dss" } )
        {
          var client = Connect( m_sshd.Port );
          try
          {
            client.Authenticate( SshdFixture.User, KeyPair.Load( m_sshd.Key( key ) ) );
            Assert.True( client.ConnectionManager.Authenticated, key );
          }
          finally
          {
            Close( client );
          }
        }
      } );
    }

    [Fact]
    public void KeyboardInteractiveAuthentication()
    {
      Within( 20, () =>
      {
        var client = Connect( m_sshd.Port );
        var prompts = new List<string>();
        try
        {
          client.Authenticate( SshdFixture.User, ( user, name, instruction, language, requests ) =>
          {
            foreach( KeyboardInteractiveRequest request in requests )
            {
              prompts.Add( request.Prompt );
              request.Response = SshdFixture.Password;
            }
          } );
          Assert.True( client.ConnectionManager.Authenticated );
          Assert.Contains( prompts, p => p.StartsWith( "Password", StringComparison.OrdinalIgnoreCase ) );
        }
        finally
        {
          Close( client );
        }
      } );
    }

    [Fact]
    public void NoneAuthenticationListsTheMethodsThatCanContinue()
    {
      Within( 20, () =>
      {
        var client = Connect( m_sshd.Port );
        try
        {
          var ex = Assert.Throws<SSHAuthenticationFailedException>( () => client.Authenticate( SshdFixture.User ) );
          Assert.Contains( "password", ex.AuthenticationsThatCanContinue );
          Assert.Contains( "publickey", ex.AuthenticationsThatCanContinue );
          Assert.False( client.ConnectionManager.Authenticated );
        }
        finally
        {
          Close( client );
        }
      } );
    }

    [Fact]
    public void WrongPasswordFailsThenServerDisconnects()
    {
      Within( 30, () =>
      {
        var client = Connect( m_sshd.Port );
        var disconnected = new ManualResetEvent( false );
        DisconnectedEventArgs args = null;
        client.Disconnected += ( s, e ) => { args = e; disconnected.Set(); };
        try
        {
          Assert.Throws<SSHAuthenticationFailedException>( () => client.Authenticate( SshdFixture.User, "wrong" ) );
          Assert.True( client.Connected );

          // MaxAuthTries 2: the second failure makes the server end the connection.
          Assert.ThrowsAny<SSHException>( () => client.Authenticate( SshdFixture.User, "wrong again" ) );
          Assert.True( disconnected.WaitOne( 10000 ), "no Disconnected event" );
          Assert.True( args.RemoteDisconnection );
          Assert.Equal( SSHDisconnectReason.ProtocolError, args.DisconnectReason );
          Assert.False( client.Connected );
        }
        finally
        {
          Close( client );
        }
      } );
    }
  }

  /// <summary>A key pair made by ssh-keygen (PEM private key, OpenSSH public key), for "publickey" authentication.</summary>
  internal class KeyPair : ISSHPublicKeyAuthenticationData
  {
    public string PublicKeyAlgorithmName { get; private set; }
    public byte[] PublicKey { get; private set; }
    public SshPrivateKeyPayload PrivateKey { get; private set; }

    public static KeyPair Load( string file )
    {
      string[] pub = File.ReadAllText( file + ".pub" ).Split( ' ' );
      string pem = string.Concat( File.ReadAllLines( file ).Where( l => !l.StartsWith( "-----" ) ) );
      List<byte[]> ints = DerIntegers( Convert.FromBase64String( pem ) );
      var pair = new KeyPair { PublicKeyAlgorithmName = pub[ 0 ], PublicKey = Convert.FromBase64String( pub[ 1 ] ) };
      if( pub[ 0 ] == "ssh-rsa" )
      {
        // RSAPrivateKey: version, n, e, d, p, q, dp, dq, qinv
        var rsa = new SshRsaPrivateKeyPayload();
        rsa.PrivateExponent = ints[ 3 ];
        rsa.P = ints[ 4 ];
        rsa.Q = ints[ 5 ];
        rsa.InverseQModP = ints[ 8 ];
        pair.PrivateKey = rsa;
      }
      else
      {
        // DSAPrivateKey: version, p, q, g, y, x
        var dss = new SshDssPrivateKeyPayload();
        dss.DssPrivateKey = ints[ 5 ];
        pair.PrivateKey = dss;
      }
      return pair;
    }

    private static List<byte[]> DerIntegers( byte[] der )
    {
      var result = new List<byte[]>();
      int pos = 0;
      ReadHeader( der, ref pos ); // SEQUENCE
      while( pos < der.Length )
      {
        int length = ReadHeader( der, ref pos );
        byte[] value = new byte[ length ];
        Buffer.BlockCopy( der, pos, value, 0, length );
        result.Add( value );
        pos += length;
      }
      return result;
    }

    private static int ReadHeader( byte[] der, ref int pos )
    {
      pos++; // tag
      int length = der[ pos++ ];
      if( length >= 0x80 )
      {
        int bytes = length & 0x7f;
        length = 0;
        while( bytes-- > 0 )
          length = ( length << 8 ) | der[ pos++ ];
      }
      return length;
    }
  }
}
