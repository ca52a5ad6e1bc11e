/*
 * Defines the exception types an SSH core library throws, fixed tables of algorithm names offered
 * by default during negotiation, a utility manager that supplies a random number generator, and a
 * connection manager that tracks the lifecycle of one connection. SSHConnectionManager creates and
 * owns the IO, protocol and packet IO managers and drives them as the state moves between phases.
 * Callers are expected to call OnConnecting from NotConnected, then OnConnected, optionally
 * OnAuthenticateStarting and OnAuthenticateEnded while Connected, and finally OnDisconnecting
 * followed by OnDisconnected. A private lock object guards most state changes.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Root of the SSH exception hierarchy, serializable, and host of static helpers that join a
  /// sequence into a comma-separated string for building messages.
  /// </summary>
  [Serializable]
  public class SSHException : Exception
  {
    /// <summary>
    /// Passes a null formatter, so each element is rendered with its own ToString.
    /// </summary>
    public static string ToString<T>(IEnumerable<T> list)
    {
      return ToString<T>(list, null);
    }
    /// <summary>
    /// Joins the elements with ", " between them; a null list and an empty list both yield an empty
    /// string. Example: the list {1, 2, 3} with no formatter gives "1, 2, 3", while a formatter
    /// returning x*10 gives "10, 20, 30".
    /// </summary>
    public static string ToString<T>(IEnumerable<T> list, SSHException.ToStringFormatter<T> formatter)
    {
      if (list == null)
      {
        return string.Empty;
      }
      System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
      foreach (T arg in list)
      {
        // The separator is decided by the builder's current length, so an element at the start
        // that formats to an empty string leaves the length at zero and the next element is
        // appended without a leading ", ".
        if (stringBuilder.Length > 0)
        {
          stringBuilder.Append(", ");
        }
        string value;
        if (formatter != null)
        {
          value = formatter(arg);
        }
        else
        {
          value = arg.ToString();
        }
        stringBuilder.Append(value);
      }
      return stringBuilder.ToString();
    }
    public SSHException()
    {
    }
    public SSHException(string message) : base(message)
    {
    }
    public SSHException(string message, Exception innerException) : base(message, innerException)
    {
    }
    /// <summary>
    /// The message is built with string.Format at construction time, so a format string whose
    /// placeholders exceed the supplied args throws FormatException instead of creating the
    /// exception.
    /// </summary>
    public SSHException(string format, params object[] args) : base(string.Format(format, args))
    {
    }
    public SSHException(Exception innerException, string format, params object[] args) : base(string.Format(format, args), innerException)
    {
    }
        /// <summary>
        /// Deserialization constructor required for the [Serializable] contract; it restores only
        /// the state held by Exception.
        /// </summary>
        protected SSHException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        /// <summary>
        /// Adds no fields of its own; it rejects a null info and lets Exception write the standard
        /// message and inner exception data.
        /// </summary>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            if (info == null)
            {
                throw new System.ArgumentNullException("info");
            }

            base.GetObjectData(info, context);
        }
    /// <summary>
    /// Signature of the per-element formatter accepted by ToString; it receives one element and
    /// returns its text.
    /// </summary>
    public delegate string ToStringFormatter<T>(T obj);
    }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Wire names for compression; both directions default to offering only "none".
  /// </summary>
  public static class SSHCompressionMethods
  {
    public const string NoCompression = "none";
    public const string ZLibCompression = "zlib";
    public static readonly string[] DefaultCompressionMethodsClientToServer = new string[]
    {
      NoCompression
    };
    public static readonly string[] DefaultCompressionMethodsServerToClient = new string[]
    {
      NoCompression
    };
  }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Wire names for message authentication codes; both directions default to offering only
  /// hmac-sha1.
  /// </summary>
  public static class SSHDataIntegrityMethods
  {
    public const string HmacSHA1DataIntegrity = "hmac-sha1";
    public const string HmacSHA196DataIntegrity = "hmac-sha1-96";
    public const string HmacMD5DataIntegrity = "hmac-md5";
    public const string HmacMD596DataIntegrity = "hmac-md5-96";
    public const string NoDataIntegrity = "none";
    public static readonly string[] DefaultDataIntegrityMethodsClientToServer = new string[]
    {
      HmacSHA1DataIntegrity
    };
    public static readonly string[] DefaultDataIntegrityMethodsServerToClient = new string[]
    {
      HmacSHA1DataIntegrity
    };
  }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Wire names for ciphers; both directions default to the same three CBC ciphers, in the order
  /// listed here.
  /// </summary>
  public static class SSHEncryptionMethods
  {
    public const string TripleDesCbcEncryption = "3des-cbc";
    public const string AES256CbcEncryption = "aes256-cbc";
    public const string AES128CbcEncryption = "aes128-cbc";
    public const string NoEncryption = "none";
    public static readonly string[] DefaultEncryptionMethodsClientToServer = new string[]
    {
      AES128CbcEncryption,
      AES256CbcEncryption,
      TripleDesCbcEncryption
    };
    public static readonly string[] DefaultEncryptionMethodsServerToClient = new string[]
    {
      AES128CbcEncryption,
      AES256CbcEncryption,
      TripleDesCbcEncryption
    };
  }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Raised for a character that is not allowed in a string; the character and the full string are
  /// both placed in the message and kept for callers to inspect.
  /// </summary>
  public class InvalidCharacterException : SSHException
  {
    protected const string DefaultMessageFormat = "Invalid character. The character '{0}' cannot be used in the string \"{1}\".";
    private char m_invalidChar;
    private string m_hostString;
    public InvalidCharacterException(char invalidChar, string hostString) : base(DefaultMessageFormat, new object[]
    {
      invalidChar,
      hostString
    })
    {
      this.Initialize(invalidChar, hostString);
    }
    /// <summary>
    /// The caller's message is prepended with a space and the result is used as the format string,
    /// so any braces in the message are read as placeholders. Example: message "Bad host." with 'x'
    /// and "a x b" gives "Bad host. Invalid character. The character 'x' cannot be used in the
    /// string \"a x b\".".
    /// </summary>
    public InvalidCharacterException(string message, char invalidChar, string hostString) : base(message + " " + DefaultMessageFormat, new object[]
    {
      invalidChar,
      hostString
    })
    {
      this.Initialize(invalidChar, hostString);
    }
    private void Initialize(char invalidChar, string hostString)
    {
      this.m_invalidChar = invalidChar;
      this.m_hostString = hostString;
    }
    public char InvalidChar
    {
      get
      {
        return this.m_invalidChar;
      }
    }
    public string HostString
    {
      get
      {
        return this.m_hostString;
      }
    }
  }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Reports a length above an allowed maximum; both values are stored as uint and converted back
  /// to int by the properties.
  /// </summary>
  public class InvalidLengthException : SSHException
  {
    protected const string DefaultMessageFormat = "Invalid length. The length should have a maximum value of {0}, but the actual value is {1}.";
    private uint m_maximumExpectedSize;
    private uint m_actualSize;
    /// <summary>
    /// The values are boxed as uint for the message, so a negative int appears as a large unsigned
    /// number. Example: actualSize -1 prints as 4294967295, while ActualSize still returns -1
    /// because the cast back to int restores it.
    /// </summary>
    public InvalidLengthException(int maximumExpectedSize, int actualSize) : base(DefaultMessageFormat, new object[]
    {
      (uint)maximumExpectedSize,
      (uint)actualSize
    })
    {
      this.Initialize(maximumExpectedSize, actualSize);
    }
    public InvalidLengthException(string message, int maximumExpectedSize, int actualSize) : base(message + " " + DefaultMessageFormat, new object[]
    {
      (uint)maximumExpectedSize,
      (uint)actualSize
    })
    {
      this.Initialize(maximumExpectedSize, actualSize);
    }
    private void Initialize(int maximumExpectedSize, int actualSize)
    {
      this.m_maximumExpectedSize = (uint)maximumExpectedSize;
      this.m_actualSize = (uint)actualSize;
    }
    public int MaximumExpectedSize
    {
      get
      {
        return (int)this.m_maximumExpectedSize;
      }
    }
    public int ActualSize
    {
      get
      {
        return (int)this.m_actualSize;
      }
    }
  }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Reports a packet whose ID differs from the one the protocol step expected; the message lists
  /// the actual ID first, then the expected ID.
  /// </summary>
  public class InvalidPacketIDException : SSHException
  {
    protected const string DefaultMessageFormat = "Invalid packet ID. An attempt to process the ID '{0}' when ID '{1}' was expected.";
    private byte m_actualPacketID;
    private byte m_expectedPacketID;
    public InvalidPacketIDException(byte actualPacketID, byte expectedPacketID) : base(DefaultMessageFormat, new object[]
    {
      actualPacketID,
      expectedPacketID
    })
    {
      this.Initialize(actualPacketID, expectedPacketID);
    }
    public InvalidPacketIDException(string message, byte actualPacketID, byte expectedPacketID) : base(message + " " + DefaultMessageFormat, new object[]
    {
      actualPacketID,
      expectedPacketID
    })
    {
      this.Initialize(actualPacketID, expectedPacketID);
    }
    private void Initialize(byte actualPacketID, byte expectedPacketID)
    {
      this.m_actualPacketID = actualPacketID;
      this.m_expectedPacketID = expectedPacketID;
    }
    public byte ActualPacketID
    {
      get
      {
        return this.m_actualPacketID;
      }
    }
    public byte ExpectedPacketID
    {
      get
      {
        return this.m_expectedPacketID;
      }
    }
  }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Raised when an algorithm factory cannot produce an object for a named algorithm; the fields
  /// are protected so derived classes can fill or read them.
  /// </summary>
  public class SSHAlgorithmFactoryException : SSHException
  {
    public const string DefaultMessage = "The algorithm factory '{0}' could not create an object for '{1}'";
    protected Type AlgorithmFactoryInternal;
    protected string AlgorithmNameInternal;
    /// <summary>
    /// Default message shows the factory's Type as text followed by the algorithm name.
    /// </summary>
    public SSHAlgorithmFactoryException(Type factory, string algorithmName) : this(factory, algorithmName, null, DefaultMessage, new object[]
    {
      factory,
      algorithmName
    })
    {
    }
    public SSHAlgorithmFactoryException(Type factory, string algorithmName, Exception innerException) : this(factory, algorithmName, innerException, DefaultMessage, new object[]
    {
      factory,
      algorithmName
    })
    {
    }
    /// <summary>
    /// The stored factory and name are independent of the message arguments; the two shorter
    /// constructors pass the same pair to both, but a caller of this overload may format a
    /// different message.
    /// </summary>
    public SSHAlgorithmFactoryException(Type factory, string algorithmName, Exception innerException, string format, params object[] args) : base(innerException, format, args)
    {
      this.AlgorithmFactoryInternal = factory;
      this.AlgorithmNameInternal = algorithmName;
    }
    public Type AlgorithmFactory
    {
      get
      {
        return this.AlgorithmFactoryInternal;
      }
    }
    public string AlgorithmName
    {
      get
      {
        return this.AlgorithmNameInternal;
      }
    }
  }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Marks a failure in the authentication phase; every constructor forwards unchanged to
  /// SSHException.
  /// </summary>
  public class SSHAuthenticationProtocolException : SSHException
  {
    public SSHAuthenticationProtocolException()
    {
    }
    public SSHAuthenticationProtocolException(string message) : base(message)
    {
    }
    public SSHAuthenticationProtocolException(string message, Exception innerException) : base(message, innerException)
    {
    }
    public SSHAuthenticationProtocolException(string format, params object[] args) : base(format, args)
    {
    }
    public SSHAuthenticationProtocolException(Exception innerException, string format, params object[] args) : base(innerException, format, args)
    {
    }
  }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Marks a failure in the connection-protocol phase; every constructor forwards unchanged to
  /// SSHException.
  /// </summary>
  public class SSHConnectionProtocolException : SSHException
  {
    public SSHConnectionProtocolException()
    {
    }
    public SSHConnectionProtocolException(string message) : base(message)
    {
    }
    public SSHConnectionProtocolException(string message, Exception innerException) : base(message, innerException)
    {
    }
    public SSHConnectionProtocolException(string format, params object[] args) : base(format, args)
    {
    }
    public SSHConnectionProtocolException(Exception innerException, string format, params object[] args) : base(innerException, format, args)
    {
    }
  }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Signals that the connection was closed; unlike the base class it offers no parameterless
  /// constructor, so a message is always supplied.
  /// </summary>
  [Serializable]
  public class SSHDisconnectedException : SSHException
  {
    public const string DefaultMessage = "";
    public SSHDisconnectedException(string message) : base(message)
    {
    }
    public SSHDisconnectedException(string message, Exception innerException) : base(message, innerException)
    {
    }
    /// <summary>
    /// Formats the message itself and passes the finished text to the base, which gives the same
    /// result as the base class's format overload.
    /// </summary>
    public SSHDisconnectedException(string format, params object[] args) : base(string.Format(format, args))
    {
    }
    public SSHDisconnectedException(Exception innerException, string format, params object[] args) : base(string.Format(format, args), innerException)
    {
    }
    private void Initialize()
    {
    }
  }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Wire names for Diffie-Hellman key exchange; the default list offers group14 before group1.
  /// </summary>
  public static class SSHKeyExchangeMethods
  {
    public const string DiffieHellmanGroup1SHA1 = "diffie-hellman-group1-sha1";
    public const string DiffieHellmanGroup14SHA1 = "diffie-hellman-group14-sha1";
    public static readonly string[] DefaultKeyExchangeMethods = new string[]
    {
      DiffieHellmanGroup14SHA1,
      DiffieHellmanGroup1SHA1
    };
  }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Wire names for host key algorithms; the default list offers RSA before DSS.
  /// </summary>
  public static class SSHPublicKeyMethods
  {
    public const string SshDssPublicKeyAlgorithm = "ssh-dss";
    public const string SshRsaPublicKeyAlgorithm = "ssh-rsa";
    public static readonly string[] DefaultPublicKeyAlgorithms = new string[]
    {
      SshRsaPublicKeyAlgorithm,
      SshDssPublicKeyAlgorithm
    };
  }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Raised when a wait exceeds its limit; the timeout in milliseconds is kept separately so
  /// callers need not parse the message.
  /// </summary>
  [Serializable]
  public class SSHTimeoutException : SSHException
  {
    /// <summary>
    /// Placeholders run topic, timeout, target, which differs from the constructor's parameter
    /// order. Example: timeout 30000, topic "Receive", target "payload" gives "Receive has timed
    /// out after 30000ms waiting for payload".
    /// </summary>
    public const string DefaultMessage = "{0} has timed out after {1}ms waiting for {2}";
    protected int TimeoutInternal;
    public SSHTimeoutException(int timeout, string topic, string waitTarget) : base(DefaultMessage, new object[]
    {
      topic,
      timeout,
      waitTarget
    })
    {
      this.Initialize(timeout);
    }
    public SSHTimeoutException(int timeout, string topic, string waitTarget, Exception innerException) : base(innerException, DefaultMessage, new object[]
    {
      topic,
      timeout,
      waitTarget
    })
    {
      this.Initialize(timeout);
    }
    /// <summary>
    /// With a caller-supplied format the timeout is stored but appears in the message only if it is
    /// also among the args.
    /// </summary>
    public SSHTimeoutException(int timeout, string format, params object[] args) : base(format, args)
    {
      this.Initialize(timeout);
    }
    public SSHTimeoutException(int timeout, Exception innerException, string format, params object[] args) : base(innerException, format, args)
    {
      this.Initialize(timeout);
    }
    private void Initialize(int timeout)
    {
      this.TimeoutInternal = timeout;
    }
    public int Timeout
    {
      get
      {
        return this.TimeoutInternal;
      }
    }
  }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Marks a failure in the transport layer (packet framing, encryption, integrity); every
  /// constructor forwards unchanged to SSHException.
  /// </summary>
  public class SSHTransportLayerException : SSHException
  {
    public SSHTransportLayerException()
    {
    }
    public SSHTransportLayerException(string message) : base(message)
    {
    }
    public SSHTransportLayerException(string message, Exception innerException) : base(message, innerException)
    {
    }
    public SSHTransportLayerException(string format, params object[] args) : base(format, args)
    {
    }
    public SSHTransportLayerException(Exception innerException, string format, params object[] args) : base(innerException, format, args)
    {
    }
  }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Reports a packet ID that no handler recognizes; the ID is kept for inspection.
  /// </summary>
  public class UnknownPacketIDException : SSHException
  {
    protected const string DefaultMessageFormat = "Unknown packet ID. An attempt to process the ID '{0}' was made.";
    private byte m_actualPacketID;
    public UnknownPacketIDException(byte actualPacketID) : base(DefaultMessageFormat, new object[]
    {
      actualPacketID
    })
    {
      this.Initialize(actualPacketID);
    }
    public UnknownPacketIDException(string message, byte actualPacketID) : base(message + " " + DefaultMessageFormat, new object[]
    {
      actualPacketID
    })
    {
      this.Initialize(actualPacketID);
    }
    private void Initialize(byte actualPacketID)
    {
      this.m_actualPacketID = actualPacketID;
    }
    public byte ActualPacketID
    {
      get
      {
        return this.m_actualPacketID;
      }
    }
  }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Default ISSHUtilityManager; a null generator passed to the constructor is replaced with a new
  /// RNGCryptoServiceProvider, so the property is never null when created through this constructor.
  /// </summary>
  public class DefaultSSHUtilityManager : ISSHUtilityManager
  {
    protected RandomNumberGenerator RandomNumberGeneratorInternal;
    public DefaultSSHUtilityManager(RandomNumberGenerator randomNumberGenerator)
    {
      if (randomNumberGenerator == null)
      {
        randomNumberGenerator = new RNGCryptoServiceProvider();
      }
      this.RandomNumberGeneratorInternal = randomNumberGenerator;
    }
    public RandomNumberGenerator RandomNumberGenerator
    {
      get
      {
        return this.RandomNumberGeneratorInternal;
      }
    }
  }
}
namespace Xceed.SSH.Core
{
  /// <summary>
  /// Central state holder for one SSH connection: it tracks the lifecycle state and authentication
  /// flag, owns the IO, protocol and packet IO managers, holds the session identifier and sequence
  /// number generators, and stores the algorithm lists offered in each direction.
  /// </summary>
  public class SSHConnectionManager
  {
    /// <summary>
    /// Lifecycle phases in connection order. This class assigns NotConnected, Connecting,
    /// Authenticating, Connected and Disconnecting itself; Identifying and KeyExchanging are never
    /// assigned here, but CanDisconnect still treats them as live.
    /// </summary>
    public enum States
    {
      NotConnected,
      Connecting,
      Identifying,
      KeyExchanging,
      Authenticating,
      Connected,
      Disconnecting
    }
    /// <summary>
    /// Milliseconds, so the default receive wait is 30 seconds.
    /// </summary>
    public const int DefaultReceivePayloadTimeout = 30000;
    /// <summary>
    /// Guards state transitions and the packet IO manager's connect and disconnect; exposed to
    /// subclasses through SynchronizingLock.
    /// </summary>
    private object m_lock;
    /// <summary>
    /// Starts as NotConnected because that member has the enum's default value of zero.
    /// </summary>
    protected SSHConnectionManager.States StateInternal;
    protected bool AuthenticatedInternal;
    protected SSHIOManager IOManagerInternal;
    protected SSHPacketIOManager PacketIOManagerInternal;
    protected SSHProtocolManager ProtocolManagerInternal;
    protected ISSHUtilityManager UtilityManagerInternal;
    protected ISSHSequenceNumberGenerator SendSequenceNumberGeneratorInternal;
    protected ISSHSequenceNumberGenerator ReceiveSequenceNumberGeneratorInternal;
    protected ISSHKeyExchangeProvider KeyExchangeProviderInternal;
    protected ISSHTraceWriter TraceWriterInternal;
    /// <summary>
    /// Set externally after key exchange and cleared to null when disconnecting begins.
    /// </summary>
    protected byte[] SessionIdentifierInternal;
    /// <summary>
    /// Always a positive number of milliseconds or -1, because the setter maps any value of zero or
    /// below to -1.
    /// </summary>
    protected int ReceivePayloadTimeoutInternal;
    protected SSHAlgorithmList KeyExchangeAlgorithmListInternal;
    protected SSHAlgorithmList PublicKeyAlgorithmListInternal;
    protected SSHAlgorithmList EncryptionAlgorithmListClientToServerInternal;
    protected SSHAlgorithmList EncryptionAlgorithmListServerToClientInternal;
    protected SSHAlgorithmList DataIntegrityAlgorithmListClientToServerInternal;
    protected SSHAlgorithmList DataIntegrityAlgorithmListServerToClientInternal;
    protected SSHAlgorithmList CompressionAlgorithmListClientToServerInternal;
    protected SSHAlgorithmList CompressionAlgorithmListServerToClientInternal;
    protected SSHAlgorithmList LanguagesListClientToServerInternal;
    protected SSHAlgorithmList LanguagesListServerToClientInternal;
    /// <summary>
    /// A null utility manager is replaced with a default one that creates its own random generator.
    /// The IO manager receives this instance as its owner, the trace writer starts with no external
    /// writer, and the language lists start empty while every other list is seeded from the default
    /// tables.
    /// </summary>
    public SSHConnectionManager(ISSHIOProvider ioProvider, ISSHProtocolProvider protocolProvider, ISSHUtilityManager utilityManager)
    {
      this.m_lock = new object();
      if (utilityManager == null)
      {
        utilityManager = new DefaultSSHUtilityManager(null);
      }
      this.UtilityManagerInternal = utilityManager;
      this.IOManagerInternal = new SSHIOManager(this, ioProvider);
      this.ProtocolManagerInternal = new SSHProtocolManager(protocolProvider);
      this.PacketIOManagerInternal = new SSHPacketIOManager();
      this.TraceWriterInternal = new DefaultSSHTraceWriter(null);
      this.ReceivePayloadTimeoutInternal = DefaultReceivePayloadTimeout;
      this.KeyExchangeAlgorithmListInternal = new SSHAlgorithmList(SSHKeyExchangeMethods.DefaultKeyExchangeMethods);
      this.PublicKeyAlgorithmListInternal = new SSHAlgorithmList(SSHPublicKeyMethods.DefaultPublicKeyAlgorithms);
      this.EncryptionAlgorithmListClientToServerInternal = new SSHAlgorithmList(SSHEncryptionMethods.DefaultEncryptionMethodsClientToServer);
      this.EncryptionAlgorithmListServerToClientInternal = new SSHAlgorithmList(SSHEncryptionMethods.DefaultEncryptionMethodsServerToClient);
      this.DataIntegrityAlgorithmListClientToServerInternal = new SSHAlgorithmList(SSHDataIntegrityMethods.DefaultDataIntegrityMethodsClientToServer);
      this.DataIntegrityAlgorithmListServerToClientInternal = new SSHAlgorithmList(SSHDataIntegrityMethods.DefaultDataIntegrityMethodsServerToClient);
      this.CompressionAlgorithmListClientToServerInternal = new SSHAlgorithmList(SSHCompressionMethods.DefaultCompressionMethodsClientToServer);
      this.CompressionAlgorithmListServerToClientInternal = new SSHAlgorithmList(SSHCompressionMethods.DefaultCompressionMethodsServerToClient);
      this.LanguagesListClientToServerInternal = new SSHAlgorithmList();
      this.LanguagesListServerToClientInternal = new SSHAlgorithmList();
    }

    /// <summary>
    /// Lets derived classes take the same lock the base uses, so their changes cannot interleave
    /// with its state transitions.
    /// </summary>
    protected object SynchronizingLock
    {
      get
      {
        return this.m_lock;
      }
    }

    public SSHConnectionManager.States State
    {
      get
      {
        return this.StateInternal;
      }
    }
    /// <summary>
    /// True for any state from Connecting through Connected, not only the Connected state, because
    /// it reuses CanDisconnect.
    /// </summary>
    public bool Connected
    {
      get
      {
        return this.CanDisconnect();
      }
    }
    /// <summary>
    /// The setter performs no state checks; the checked path is OnAuthenticateStarting followed by
    /// OnAuthenticateEnded.
    /// </summary>
    public bool Authenticated
    {
      get
      {
        return this.AuthenticatedInternal;
      }
      set
      {
        this.AuthenticatedInternal = value;
      }
    }
    public SSHPacketIOManager PacketIOManager
    {
      get
      {
        return this.PacketIOManagerInternal;
      }
    }
    public SSHIOManager IOManager
    {
      get
      {
        return this.IOManagerInternal;
      }
    }
    public SSHProtocolManager ProtocolManager
    {
      get
      {
        return this.ProtocolManagerInternal;
      }
    }
    public ISSHUtilityManager UtilityManager
    {
      get
      {
        return this.UtilityManagerInternal;
      }
    }
    public ISSHSequenceNumberGenerator SendSequenceNumberGenerator
    {
      get
      {
        return this.SendSequenceNumberGeneratorInternal;
      }
      set
      {
        this.SendSequenceNumberGeneratorInternal = value;
      }
    }
    public ISSHSequenceNumberGenerator ReceiveSequenceNumberGenerator
    {
      get
      {
        return this.ReceiveSequenceNumberGeneratorInternal;
      }
      set
      {
        this.ReceiveSequenceNumberGeneratorInternal = value;
      }
    }
    public ISSHTraceWriter TraceWriter
    {
      get
      {
        return this.TraceWriterInternal;
      }
    }
    /// <summary>
    /// Forwards to the trace writer created in the constructor, so assigning it redirects trace
    /// output without replacing that writer.
    /// </summary>
    public System.IO.TextWriter ExternalTraceWriter
    {
      get
      {
        return this.TraceWriterInternal.ExternalTextWriter;
      }
      set
      {
        this.TraceWriterInternal.ExternalTextWriter = value;
      }
    }
    public ISSHKeyExchangeProvider KeyExchangeProvider
    {
      get
      {
        return this.KeyExchangeProviderInternal;
      }
      set
      {
        this.KeyExchangeProviderInternal = value;
      }
    }
    public byte[] SessionIdentifier
    {
      get
      {
        return this.SessionIdentifierInternal;
      }
      set
      {
        this.SessionIdentifierInternal = value;
      }
    }
    public int ReceivePayloadTimeout
    {
      get
      {
        return this.ReceivePayloadTimeoutInternal;
      }
      // Example: setting 0 or -500 stores -1, while 5000 is stored unchanged.
      set
      {
        if (value <= 0)
        {
          value = -1;
        }
        this.ReceivePayloadTimeoutInternal = value;
      }
    }
    public SSHAlgorithmList KeyExchangeAlgorithmList
    {
      get
      {
        return this.KeyExchangeAlgorithmListInternal;
      }
      set
      {
        this.KeyExchangeAlgorithmListInternal = value;
      }
    }
    public SSHAlgorithmList PublicKeyAlgorithmList
    {
      get
      {
        return this.PublicKeyAlgorithmListInternal;
      }
      set
      {
        this.PublicKeyAlgorithmListInternal = value;
      }
    }
    public SSHAlgorithmList EncryptionAlgorithmListClientToServer
    {
      get
      {
        return this.EncryptionAlgorithmListClientToServerInternal;
      }
      set
      {
        this.EncryptionAlgorithmListClientToServerInternal = value;
      }
    }
    public SSHAlgorithmList EncryptionAlgorithmListServerToClient
    {
      get
      {
        return this.EncryptionAlgorithmListServerToClientInternal;
      }
      set
      {
        this.EncryptionAlgorithmListServerToClientInternal = value;
      }
    }
    public SSHAlgorithmList DataIntegrityAlgorithmListClientToServer
    {
      get
      {
        return this.DataIntegrityAlgorithmListClientToServerInternal;
      }
      set
      {
        this.DataIntegrityAlgorithmListClientToServerInternal = value;
      }
    }
    public SSHAlgorithmList DataIntegrityAlgorithmListServerToClient
    {
      get
      {
        return this.DataIntegrityAlgorithmListServerToClientInternal;
      }
      set
      {
        this.DataIntegrityAlgorithmListServerToClientInternal = value;
      }
    }
    public SSHAlgorithmList CompressionAlgorithmListClientToServer
    {
      get
      {
        return this.CompressionAlgorithmListClientToServerInternal;
      }
      set
      {
        this.CompressionAlgorithmListClientToServerInternal = value;
      }
    }
    public SSHAlgorithmList CompressionAlgorithmListServerToClient
    {
      get
      {
        return this.CompressionAlgorithmListServerToClientInternal;
      }
      set
      {
        this.CompressionAlgorithmListServerToClientInternal = value;
      }
    }
    public SSHAlgorithmList LanguagesListClientToServer
    {
      get
      {
        return this.LanguagesListClientToServerInternal;
      }
      set
      {
        this.LanguagesListClientToServerInternal = value;
      }
    }
    public SSHAlgorithmList LanguagesListServerToClient
    {
      get
      {
        return this.LanguagesListServerToClientInternal;
      }
      set
      {
        this.LanguagesListServerToClientInternal = value;
      }
    }
    /// <summary>
    /// Allowed only from NotConnected; the state becomes Connecting before either manager connects,
    /// so CanDisconnect already reports true while they are connecting. The IO manager connects
    /// before the protocol manager.
    /// </summary>
    public void OnConnecting()
    {
      if (this.StateInternal != SSHConnectionManager.States.NotConnected)
      {
        throw new System.InvalidOperationException("An attempt to connect was made while the connection manager's state is not in the 'NotConnected' state.");
      }
      lock (this.m_lock)
      {
        this.StateInternal = SSHConnectionManager.States.Connecting;
      }
      this.IOManagerInternal.DoConnect(this);
      this.ProtocolManagerInternal.DoConnect(this);
    }
    /// <summary>
    /// On success the state becomes Connected. On failure both managers are torn down under the
    /// lock, protocol manager first and IO manager second (the reverse of the connect order), and
    /// the state returns to NotConnected so OnConnecting may be called again.
    /// </summary>
    public void OnConnected(bool success)
    {
      lock (this.m_lock)
      {
        if (success)
        {
          this.StateInternal = SSHConnectionManager.States.Connected;
        }
        else
        {
          this.ProtocolManagerInternal.DoDisconnect();
          this.IOManagerInternal.DoDisconnect();
          this.StateInternal = SSHConnectionManager.States.NotConnected;
        }
      }
    }
    /// <summary>
    /// True only for the live states; NotConnected and Disconnecting return false, so a second
    /// disconnect request during teardown does nothing.
    /// </summary>
    public bool CanDisconnect()
    {
      lock (this.m_lock)
      {
        switch (this.StateInternal)
        {
          case SSHConnectionManager.States.Connecting:
          case SSHConnectionManager.States.Identifying:
          case SSHConnectionManager.States.KeyExchanging:
          case SSHConnectionManager.States.Authenticating:
          case SSHConnectionManager.States.Connected:
            return true;
        }
        return false;
      }
    }
    /// <summary>
    /// Decides from the current state whether teardown should run; returns whether it did.
    /// </summary>
    public bool OnDisconnecting()
    {
      return this.OnDisconnecting(this.CanDisconnect());
    }
    /// <summary>
    /// A false argument leaves everything untouched and returns false. Otherwise the state moves to
    /// Disconnecting, the session identifier, authentication flag and both sequence generators are
    /// cleared, and the IO manager is disconnected before the protocol manager. The state remains
    /// Disconnecting until OnDisconnected is called.
    /// </summary>
    protected bool OnDisconnecting(bool canDisconnect)
    {
      if (canDisconnect)
      {
        lock (this.m_lock)
        {
          this.StateInternal = SSHConnectionManager.States.Disconnecting;
        }
        this.SessionIdentifierInternal = null;
        this.AuthenticatedInternal = false;
        this.SendSequenceNumberGeneratorInternal = null;
        this.ReceiveSequenceNumberGeneratorInternal = null;
        this.IOManagerInternal.DoDisconnect();
        // Yields the rest of this thread's time slice, giving other threads a chance to run
        // between the IO teardown and the protocol teardown.
        System.Threading.Thread.Sleep(0);
        this.ProtocolManagerInternal.DoDisconnect();
      }
      return canDisconnect;
    }
    /// <summary>
    /// Ends the lifecycle: the state returns to NotConnected and the authentication flag is cleared
    /// whatever the success value is.
    /// </summary>
    public void OnDisconnected(bool success)
    {
      lock (this.m_lock)
      {
        this.StateInternal = SSHConnectionManager.States.NotConnected;
        this.AuthenticatedInternal = false;
      }
    }
    /// <summary>
    /// Wires the packet IO manager to this instance's IO and protocol managers under the lock and
    /// returns the same object exposed by PacketIOManager.
    /// </summary>
    public SSHPacketIOManager ConnectPacketIOManager()
    {
      lock (this.m_lock)
      {
        this.PacketIOManagerInternal.DoConnect(this, this.IOManagerInternal, this.ProtocolManagerInternal);
      }
      return this.PacketIOManagerInternal;
    }
    /// <summary>
    /// Detaches the packet IO manager under the lock; the instance is kept and can be connected
    /// again through ConnectPacketIOManager.
    /// </summary>
    public void DisconnectPacketIOManager()
    {
      lock (this.m_lock)
      {
        this.PacketIOManagerInternal.DoDisconnect();
      }
    }
    /// <summary>
    /// Requires an unauthenticated connection in the Connected state and moves it to
    /// Authenticating. The already-authenticated check runs first, so a second attempt reports that
    /// reason rather than the state.
    /// </summary>
    public void OnAuthenticateStarting()
    {
      if (this.AuthenticatedInternal)
      {
        throw new System.InvalidOperationException("The SSH connection is already authenticated.");
      }
      if (this.StateInternal != SSHConnectionManager.States.Connected)
      {
        throw new System.InvalidOperationException(string.Format("The SSH connection needs to be in a 'connected' state in order to authenticate. It is currently in the {0} state", this.StateInternal));
      }
      this.StateInternal = SSHConnectionManager.States.Authenticating;
    }
    /// <summary>
    /// A failed attempt leaves the flag unchanged. The state returns to Connected only if it is
    /// still Authenticating, so a disconnect that began during authentication is not overwritten.
    /// </summary>
    public void OnAuthenticateEnded(bool success)
    {
      if (success)
      {
        this.AuthenticatedInternal = true;
      }
      if (this.StateInternal == SSHConnectionManager.States.Authenticating)
      {
        this.StateInternal = SSHConnectionManager.States.Connected;
      }
    }
  }
}
