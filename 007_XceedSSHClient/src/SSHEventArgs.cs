using System;
using Xceed.SSH.Core;
using Xceed.SSH.Protocols;

namespace Xceed.SSH.Client
{
  /// <summary>
  /// Provides data for the SFtpSession events.
  /// </summary>
  /// <seealso cref="System.EventArgs"/>
  /// <seealso cref="Xceed.SSH.Client.SFtpSession"/>
  public class SSHEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the SSHEventArgs class.
    /// </summary>
    public SSHEventArgs()
    { }
  }

  /// <summary>
  /// Provides data for the AuthenticationBannerReceived event.
  /// </summary>
  /// <seealso cref="Xceed.SSH.Client.SSHEventArgs"/>
  /// <seealso cref="Xceed.SSH.Client.AuthenticationBannerReceivedEventHandler"/>
  public class AuthenticationBannerReceivedEventArgs : SSHEventArgs
  {
    private string m_bannerMessage;
    private string m_languageTag;

    /// <summary>
    /// Initializes a new instance of the AuthenticationBannerReceivedEventArgs class.
    /// </summary>
    /// <param name="bannerMessage">
    /// The message contained in this event's banner. <see langword="null"/> or
    /// <see cref="System.String.Empty"/> will be converted to a valid message. Thus, a 
    /// banner always has a valid banner message.
    /// </param>
    /// <param name="languageTag">
    /// The language tag, if any, for the source language of the banner's message.
    /// <see langword="null"/> or <see cref="System.String.Empty"/> will be converted to
    /// a valid message. Thus, a banner always has a valid banner message.
    /// </param>
    /// <seealso cref="Xceed.SSH.Client.SSHClient.AuthenticationBannerReceived"/>
    public AuthenticationBannerReceivedEventArgs(
      string bannerMessage,
      string languageTag)
    {
      if (bannerMessage == null)
        bannerMessage = String.Empty;

      if (languageTag == null)
        languageTag = String.Empty;

      this.BannerMessage = bannerMessage;
      this.LanguageTag = languageTag;
    }

    /// <summary>
    /// Gets or sets the banner received from the server as specified in the authentication
    /// protocol RFC ([RFC4252], Section 5.4).
    /// </summary>
    public string BannerMessage
    {
      get
      {
        return m_bannerMessage;
      }
      set
      {
        m_bannerMessage = value;
      }
    }


    /// <summary>
    /// Gets or sets the language tag of the of the banner message as specified in the authentication
    /// protocol RFC ([RFC4252], Section 5.4).
    /// </summary>
    /// <seealso cref="System.Globalization.CultureInfo"/>
    public string LanguageTag
    {
      get
      {
        return m_languageTag;
      }
      set
      {
        m_languageTag = value;
      }
    }
  }

  /// <summary>
  /// Provides data for the Disconnected event.
  /// </summary>
  /// <seealso cref="Xceed.SSH.Client.SSHEventArgs"/>
  /// <seealso cref="Xceed.SSH.Client.DisconnectedEventHandler"/>
  public class DisconnectedEventArgs : SSHEventArgs
  {
    private bool m_remote;
    private SSHDisconnectReason m_reason;
    private string m_description;
    private string m_languageTag;

    /// <summary>
    /// Initializes a new instance of the DisconnectedEventArgs class.
    /// </summary>
    /// <param name="remote">
    /// <see langword="true"/> if the remote (server host) side requested the disconnection;
    /// otherwise, <see langword="false"/>.
    /// </param>
    /// <param name="reason">
    /// The reason why the requestor requested the disconnection.
    /// </param>
    /// <param name="description">
    /// A description of the disconnection for diagnostic purposes.
    /// </param>
    /// <param name="languageTag">
    /// The language tag, if any, that indicates the source language of the disconnection's description.
    /// </param>
    /// <seealso cref="Xceed.SSH.Client.SSHClient.Disconnected"/>
    public DisconnectedEventArgs(
      bool remote,
      SSHDisconnectReason reason,
      string description,
      string languageTag)
    {
      if (description == null)
        description = String.Empty;

      if (languageTag == null)
        languageTag = String.Empty;

      m_remote = remote;
      m_reason = reason;
      m_description = description;
      m_languageTag = languageTag;
    }

    /// <summary>
    /// Gets or sets a value indicating whether the remote (server host) side
    /// disconnected from the client.
    /// </summary>
    public bool RemoteDisconnection
    {
      get
      {
        return m_remote;
      }
      set
      {
        m_remote = value;
      }
    }

    /// <summary>
    /// Gets or sets the reason for the disconnection as specified in the transport
    /// layer protocol RFC ( [RFC4253], Section 11.1 )
    /// </summary>
    public SSHDisconnectReason DisconnectReason
    {
      get
      {
        return m_reason;
      }
      set
      {
        m_reason = value;
      }
    }

    /// <summary>
    /// Gets or sets a description of the reason for the disconnection as specified in the transport
    /// layer protocol RFC ( [RFC4253], Section 11.1 )
    /// </summary>
    public string Description
    {
      get
      {
        return m_description;
      }
      set
      {
        m_description = value;
      }
    }

    /// <summary>
    /// Gets or sets the language tag for the language for which the disconnect reason description
    /// was translated.
    /// </summary>
    /// <seealso cref="System.Globalization.CultureInfo"/>
    public string LanguageTag
    {
      get
      {
        return m_languageTag;
      }
      set
      {
        m_languageTag = value;
      }
    }
  }

  /// <summary>
  /// Provides data for the HostKeyReceived event.
  /// </summary>
  /// <seealso cref="Xceed.SSH.Client.SSHEventArgs"/>
  /// <seealso cref="Xceed.SSH.Client.HostKeyReceivedEventHandler"/>
  public class HostKeyReceivedEventArgs : SSHEventArgs
  {
    private ISSHPublicKeyAlgorithm m_publicKeyAlgorithm;
    private byte[] m_hostKey;
    private int? m_publicKeyLength;
    private byte[] m_md5Fingerprint = null;
    private string m_md5FingerprintString = null;
    private bool m_acceptHostKey = false;

    /// <summary>
    /// Initializes a new instance of the HostKeyReceivedEventArgs class.
    /// </summary>
    /// <param name="publicKeyAlgorithm">
    /// The <see cref="Xceed.SSH.Protocols.ISSHPublicKeyAlgorithm"/> instance that 
    /// was used to transmit the received host key.
    /// </param>
    /// <param name="hostKey">
    /// The host key that was received from the host and must be verified by the
    /// event handler.
    /// </param>
    /// <exception cref="System.ArgumentNullException">
    /// publicKeyAlgorithm is null.
    /// </exception>
    /// <seealso cref="Xceed.SSH.Protocols.ISSHPublicKeyAlgorithm"/>
    /// <seealso cref="Xceed.SSH.Client.SSHClient.HostKeyReceived"/>
    public HostKeyReceivedEventArgs(
      ISSHPublicKeyAlgorithm publicKeyAlgorithm,
      byte[] hostKey)
    {
      if (publicKeyAlgorithm == null)
        throw new ArgumentNullException("publicKeyAlgorithm");

      if (hostKey == null)
        throw new ArgumentNullException("hostKey");

      m_publicKeyAlgorithm = publicKeyAlgorithm;
      m_hostKey = hostKey;
      m_acceptHostKey = true;
    }

    /// <summary>
    /// Gets the <see cref="Xceed.SSH.Protocols.ISSHPublicKeyAlgorithm"/> instance that 
    /// was used to transmit the received host key.
    /// </summary>
    /// <seealso cref="Xceed.SSH.Protocols.ISSHPublicKeyAlgorithm"/>
    public ISSHPublicKeyAlgorithm PublicKeyAlgorithm
    {
      get
      {
        return m_publicKeyAlgorithm;
      }
    }

    /// <summary>
    /// Gets the host key that was received from the host.
    /// </summary>
    public byte[] HostKey
    {
      get
      {
        return m_hostKey;
      }
    }

    /// <summary>
    /// Gets or sets the value that indicates whether the HostKeyReceived event should 
    /// verify the host key based only on the key provided to the event.
    /// </summary>
    public bool AcceptHostKey
    {
      get { return m_acceptHostKey; }
      set { m_acceptHostKey = value; }
    }

    /// <summary>
    /// Gets the host key type as a string.
    /// </summary>
    public string HostKeyType
    {
      get
      {
        return SSHHostKeyUtils.GetHostKeyType( m_publicKeyAlgorithm );
      }
    }

    /// <summary>
    /// Gets the host key length in bits.
    /// </summary>
    public int HostKeyLength
    {
      get
      {
        if( !m_publicKeyLength.HasValue )
        {
          m_publicKeyLength = SSHHostKeyUtils.GetHostKeyLength( m_publicKeyAlgorithm, m_hostKey );
        }

        return m_publicKeyLength.Value;
      }
    }

    /// <summary>
    /// Computes and returns the MD5 fingerprint of the host key.
    /// </summary>
    /// <returns>
    /// The MD5 fingerprint of the host key.
    /// </returns>
    public byte[] HostKeyMD5Fingerprint
    {
      get
      {
        if( m_md5Fingerprint == null )
        {
          m_md5Fingerprint = SSHHostKeyUtils.GetHostKeyMD5Fingerprint( m_hostKey );
        }

        return m_md5Fingerprint;
      }
    }

    /// <summary>
    /// Computes and returns the MD5 fingerprint of the host key as a string.
    /// </summary>
    /// <returns>
    /// The MD5 fingerprint of the hostKey.
    /// </returns>
    public string HostKeyMD5FingerprintString
    {
      get
      {
        if( m_md5FingerprintString == null )
        {
          m_md5FingerprintString = SSHHostKeyUtils.GetHostKeyMD5FingerprintString( m_hostKey );
        }

        return m_md5FingerprintString;
      }
    }
  }
}
