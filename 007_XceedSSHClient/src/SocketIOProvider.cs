/*
 * Provides the SSH layer with a TCP connection. DoConnect opens an IPv4 socket to ServerEndPoint,
 * bound to LocalEndPoint when one is set, and wraps it in a NetworkStream that serves as both
 * InputStream and OutputStream. DoDisconnect closes the stream and then the socket.
 * ComputeIPEndPoint turns a literal address or a host name into an endpoint.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xceed.SSH.Core;

namespace Xceed.SSH.Client
{
  public class SocketIOProvider : ISSHIOProvider
  {
    public IPEndPoint LocalEndPoint
    {
      get
      {
        return ( this.LocalEndPointInternal );
      }

      set
      {
        this.LocalEndPointInternal = value;
      }
    }

    public IPEndPoint ServerEndPoint
    {
      get
      {
        return ( this.ServerEndPointInternal );
      }

      set
      {
        this.ServerEndPointInternal = value;
      }
    }

    /// <summary>
    /// If binding or connecting fails, the socket is closed and the exception rethrown. The finally
    /// block then stores null.
    /// </summary>
    public void DoConnect()
    {
      Socket socket = null;
      try
      {
        // create, bind (if local IP endpoint specified) and connect the socket
        socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
        if( this.LocalEndPointInternal != null )
          socket.Bind( this.LocalEndPointInternal );

        socket.Connect( this.ServerEndPointInternal );

        // initialize a NetworkStream to communicate -- don't own the socket
        this.NetworkStreamInternal = new NetworkStream( socket, FileAccess.ReadWrite, false );
      }
      catch
      {
        if( socket != null )
        {
          socket.Close();
          socket = null;
        }

        throw;
      }
      finally
      {
        // This runs on both paths, so a failed connect overwrites any earlier socket reference
        // with null.
        this.SocketInternal = socket;
      }
    }

    public void DoDisconnect()
    {
      if( this.NetworkStreamInternal != null )
      {
        this.NetworkStreamInternal.Close();
        this.NetworkStreamInternal = null;
      }

      if( this.SocketInternal != null )
      {
        this.SocketInternal.Close();
        this.SocketInternal = null;
      }
    }

    public Stream InputStream
    {
      get
      {
        return ( this.NetworkStreamInternal );
      }
    }

    public Stream OutputStream
    {
      get
      {
        return ( this.NetworkStreamInternal );
      }
    }

    /// <summary>
    /// The size is always 8192; assigned values are discarded.
    /// </summary>
    public int InputStreamBufferSize
    {
      get
      {
        return ( 8192 );
      }

      set
      {
      }
    }

    public static IPEndPoint ComputeIPEndPoint( string hostName, int port )
    {
      IPEndPoint result = null;

      if( string.IsNullOrEmpty( hostName ) )
        throw new ArgumentException( "The server address cannot be null or empty.", "serverAddress" );

      if( port < 0 || port > 0xFFFF )
        throw new ArgumentOutOfRangeException( "port", "The port number is out of range." );

      try
      {
        // hostName is maybe an IP address so try it first
        IPAddress ipAddress = IPAddress.Parse( hostName );
        result = new IPEndPoint( ipAddress, port );
      }
      catch
      {
        // hostName wasn't an IP address
        IPHostEntry hostEntry = null;

        // hostName must be a host name, resolve it
        hostEntry = Dns.GetHostEntry( hostName );
        // An empty address list is reported as an ArgumentException rather than returning null.
        if( hostEntry.AddressList.Length == 0 )
          throw new ArgumentException( "Cannot find IP address for the provided host name." );

        // Use the first IPv4 address found as the target IP address
        foreach( IPAddress ipAddressFound in hostEntry.AddressList )
        {
          if( ipAddressFound.AddressFamily == AddressFamily.InterNetwork )
          {
            result = new IPEndPoint( ipAddressFound, port );
            break;
          }
        }
      }

      return ( result );
    }

    protected IPEndPoint LocalEndPointInternal;
    protected IPEndPoint ServerEndPointInternal;
    protected Socket SocketInternal;
    protected NetworkStream NetworkStreamInternal;
  }
}
