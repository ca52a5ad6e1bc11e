/*
 * Builds the SSH identification line from four parts: protocol ID, protocol version, software
 * version and comments. Each part is kept as raw bytes in its own 255-byte buffer with a used
 * length, the first two ending in a '-' separator and the comments starting with a space, so
 * joining them in order gives the wire form. The getters strip these added bytes again.
 * RawIDString, GetRawIDString and WriteTo join the parts, optionally append CR LF, and throw when
 * the total would exceed 255 bytes.
 */
using System;
using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    /// <summary>
    /// Used to write an SSH identification string
    /// </summary>
    public class SSHIdentificationString
    {
        #region Constants

        public const string DefaultProtocolIDString = @"SSH";
        public const string DefaultProtocolIDStringFull = DefaultProtocolIDString + @"-";
        public const string DefaultProtocolVersionString = @"2.0";
        public const string DefaultProtocolVersionStringFull = DefaultProtocolVersionString + @"-";
        public const string DefaultSoftwareVersionString = "Xceed.SSH.NET_5.3.13163.00000";
        public const string DefaultCommentsString = "";
        public const string EOLString = "\x0D\x0A";
        /// <summary>
        /// Must match the length of EOLStringRaw.
        /// </summary>
        public const int EOLStringRawLength = 2;
        public const string DefaultIdentificationString = DefaultProtocolIDStringFull + DefaultProtocolVersionStringFull + DefaultSoftwareVersionString + EOLString;
        public const string SeparatorString = "-";
        public const char SeparatorChar = '-';
        public const char CommentPrefixChar = ' ';
        public const byte SeparatorByte = (byte)SeparatorChar;
        public const byte CommentPrefixByte = (byte)CommentPrefixChar;
        public const char ShortEOL = '\x0A';
        /// <summary>
        /// Both the cap on the whole line, CR LF included, and the size of each part buffer.
        /// </summary>
        public const int MaxIDStringLength = 255;

        #endregion

        #region Enums

        public enum ReaderState : int
        {
            HuntProtocolID,
            ExtractProtocolVersion,
            ExtractSoftwareVersion,
            ExtractComments,
            Ended
        };

        #endregion

        #region Static Members

        /// <summary>
        /// The same CR LF as EOLString, as bytes for copying into the output.
        /// </summary>
        public static readonly byte[] EOLStringRaw = new byte[] { 0x0D, 0x0A };
        public static readonly string EOL = SSHIdentificationString.EOLString;
        public static readonly string LongEOL = SSHIdentificationString.EOLString;

        #endregion

        #region Fields

        /// <summary>
        /// Holds the protocol ID followed by its '-' separator; only the first
        /// m_protocolIDRawLength bytes are meaningful.
        /// </summary>
        private byte[] m_protocolIDRaw;
        private int m_protocolIDRawLength;
        private byte[] m_protocolVersionRaw;
        private int m_protocolVersionRawLength;
        private byte[] m_softwareVersionRaw;
        private int m_softwareVersionRawLength;
        /// <summary>
        /// Byte 0 is the space prefix when comments are present; the text starts at index 1.
        /// </summary>
        private byte[] m_commentsRaw;
        private int m_commentsRawLength;

        #endregion

        #region Constructors

        /// <summary>
        /// Setting each property to null makes every setter fall back to its default, so a new
        /// instance already describes the default line.
        /// </summary>
        public SSHIdentificationString()
        {
            m_protocolIDRaw = new byte[ MaxIDStringLength ];
            m_protocolVersionRaw = new byte[ MaxIDStringLength ];
            m_softwareVersionRaw = new byte[ MaxIDStringLength ];
            m_commentsRaw = new byte[ MaxIDStringLength ];

            ProtocolID = null;
            ProtocolVersion = null;
            SoftwareVersion = null;
            Comments = null;
        }

        #endregion

        #region Raw ID string

        /// <summary>
        /// Returns the entire raw identification string
        /// </summary>
        public string IDString
        {
            get
            {
                byte[] idStringRaw = this.RawIDString;
                string idString = Encoding.UTF8.GetString( idStringRaw );
                return idString;
            }
        }

        /// <summary>
        /// Same bytes as GetRawIDString(true): the four parts in order plus CR LF, with the length
        /// check throwing when over 255. Example: parts "SSH-" (4), "2.0-" (4), "abc" (3) and " x"
        /// (2) plus CR LF give 15 bytes.
        /// </summary>
        public byte[] RawIDString
        {
            get
            {
                int len = ValidateIDStringLength( true );
                byte[] all = new byte[ len ];

                // Offset
                int offset = 0;

                // Copy first element
                Buffer.BlockCopy( m_protocolIDRaw, 0, all, offset, m_protocolIDRawLength );
                offset += m_protocolIDRawLength;

                // Copy second element
                Buffer.BlockCopy( m_protocolVersionRaw, 0, all, offset, m_protocolVersionRawLength );
                offset += m_protocolVersionRawLength;

                // Copy third element
                Buffer.BlockCopy( m_softwareVersionRaw, 0, all, offset, m_softwareVersionRawLength );
                offset += m_softwareVersionRawLength;

                // Copy fourth element
                Buffer.BlockCopy( m_commentsRaw, 0, all, offset, m_commentsRawLength );
                offset += m_commentsRawLength;

                // Copy end of line
                Buffer.BlockCopy( EOLStringRaw, 0, all, offset, SSHIdentificationString.EOLStringRawLength );
                offset += SSHIdentificationString.EOLStringRawLength;

                return all;
            }
        }

        #endregion

        #region Protocol ID

        public string ProtocolID
        {
            get
            {
                // Drops the last stored byte, the separator written by the setter.
                return Encoding.ASCII.GetString( m_protocolIDRaw, 0, m_protocolIDRawLength - 1 );
            }
            set
            {
                // Removes the trailing '-' from the full constant to get the default ID.
                string defaultProtocolID = DefaultProtocolIDStringFull.Substring( 0, DefaultProtocolIDStringFull.Length - 1 );
                m_protocolIDRawLength = SetASCIIRawData( value, defaultProtocolID, m_protocolIDRaw, 0, SSHIdentificationString.SeparatorByte );
            }
        }

        public byte[] RawProtocolID
        {
            get
            {
                byte[] val = new byte[ m_protocolIDRawLength ];
                Buffer.BlockCopy( m_protocolIDRaw, 0, val, 0, val.Length );
                return val;
            }
        }

        #endregion

        #region Protocol Version

        public string ProtocolVersion
        {
            get
            {
                return Encoding.ASCII.GetString( m_protocolVersionRaw, 0, m_protocolVersionRawLength - 1 );
            }
            set
            {
                string defaultProtocolVersion = DefaultProtocolVersionStringFull.Substring( 0, DefaultProtocolVersionStringFull.Length - 1 );
                m_protocolVersionRawLength = SetASCIIRawData( value, defaultProtocolVersion, m_protocolVersionRaw, 0, SSHIdentificationString.SeparatorByte );
            }
        }

        public byte[] RawProtocolVersion
        {
            get
            {
                byte[] val = new byte[ m_protocolVersionRawLength ];
                Buffer.BlockCopy( m_protocolVersionRaw, 0, val, 0, val.Length );
                return val;
            }
        }

        #endregion

        #region Software Version

        public string SoftwareVersion
        {
            get
            {
                // No separator was stored for this part, so the full length is decoded.
                return Encoding.ASCII.GetString( m_softwareVersionRaw, 0, m_softwareVersionRawLength );
            }
            set
            {
                string defaultSoftwareVersion = SSHIdentificationString.DefaultSoftwareVersionString;
                // A separator of -1 means none is appended.
                m_softwareVersionRawLength = SetASCIIRawData( value, defaultSoftwareVersion, m_softwareVersionRaw, 0, -1 );
            }
        }

        public byte[] RawSoftwareVersion
        {
            get
            {
                byte[] val = new byte[ m_softwareVersionRawLength ];
                Buffer.BlockCopy( m_softwareVersionRaw, 0, val, 0, val.Length );
                return val;
            }
        }

        #endregion

        #region Comments String

        public string Comments
        {
            get
            {
                string val;
                if( m_commentsRawLength > 0 )
                {
                    // Skip first character -- ASCII header. The user sees only comments.
                    val = Encoding.ASCII.GetString( m_commentsRaw, 1, m_commentsRawLength - 1 );
                }
                else
                {
                    val = string.Empty;
                }
                return val;
            }
            // The text is UTF-8 encoded after the prefix byte, and the length grows by one to
            // include the prefix; when encoding yields no bytes the length stays 0, so no lone
            // space is emitted. More than 254 encoded bytes makes GetBytes throw, because the
            // buffer holds 255.
            set
            {
                string defaultComments = SSHIdentificationString.DefaultCommentsString;

                // Always write the comment prefix
                m_commentsRaw[ 0x00 ] = SSHIdentificationString.CommentPrefixByte;
                m_commentsRawLength = SetUTF8RawData( value, defaultComments, m_commentsRaw, 1, -1 );

                if( m_commentsRawLength > 0 )
                {
                    m_commentsRawLength += 1;
                }
            }
        }

        public byte[] RawComments
        {
            get
            {
                // Math.Max keeps the length at 0 when no comments are stored.
                int len = Math.Max( 0, m_commentsRawLength - 1 );
                byte[] val = new byte[ len ];
                Buffer.BlockCopy( m_commentsRaw, 0, val, 0, val.Length );
                return val;
            }
        }

        #endregion

        public string EndOfLine
        {
            get
            {
                return SSHIdentificationString.LongEOL;
            }
        }

        #region PUBLIC METHODS

        /// <summary>
        /// Joins the stored parts in wire order, optionally followed by CR LF; the length check
        /// throws before anything is copied if the result would exceed 255 bytes.
        /// </summary>
        public byte[] GetRawIDString( bool includeEol )
        {
            int len = ValidateIDStringLength( includeEol, true );
            byte[] allData = new byte[ len ];

            // Offset
            int offset = 0;

            // Copy first element
            Buffer.BlockCopy( m_protocolIDRaw, 0, allData, offset, m_protocolIDRawLength );
            offset += m_protocolIDRawLength;

            // Copy second element
            Buffer.BlockCopy( m_protocolVersionRaw, 0, allData, offset, m_protocolVersionRawLength );
            offset += m_protocolVersionRawLength;

            // Copy third element
            Buffer.BlockCopy( m_softwareVersionRaw, 0, allData, offset, m_softwareVersionRawLength );
            offset += m_softwareVersionRawLength;

            // Copy fourth element
            Buffer.BlockCopy( m_commentsRaw, 0, allData, offset, m_commentsRawLength );
            offset += m_commentsRawLength;

            if( includeEol )
            {
                // Copy end of line
                Buffer.BlockCopy( EOLStringRaw, 0, allData, offset, SSHIdentificationString.EOLStringRawLength );
                offset += SSHIdentificationString.EOLStringRawLength;
            }

            return allData;
        }

        public void WriteTo( Stream stream )
        {
            WriteTo( stream, true );
        }

        /// <summary>
        /// Writes the whole line in one Stream.Write call.
        /// </summary>
        public void WriteTo( Stream stream, bool includeEol )
        {
            // Just to be sure. Tests first.
            ValidateIDStringLength( includeEol, true );
            byte[] rawIDString = GetRawIDString( includeEol );
            stream.Write( rawIDString, 0, rawIDString.Length );
        }

        #endregion

        #region PROTECTED/PRIVATE METHODS

        public int ValidateIDStringLength( bool throwException )
        {
            return ValidateIDStringLength( true, throwException );
        }

        /// <summary>
        /// Sums the stored part lengths, separators and prefix included, plus 2 for CR LF when
        /// asked. Over 255 bytes it throws only if throwException is true; otherwise the oversized
        /// length is still returned.
        /// </summary>
        public int ValidateIDStringLength( bool includeEol, bool throwException )
        {
            int len = m_protocolIDRawLength + m_protocolVersionRawLength + m_softwareVersionRawLength + m_commentsRawLength;
            if( includeEol )
            {
                len += EOLStringRawLength;
            }

            if( len > SSHIdentificationString.MaxIDStringLength )
            {
                if( throwException )
                {
                    throw new SSHTransportLayerException( "Attempt to generate a SSH identification string larger than {0} bytes. The length would have been {1} bytes.", MaxIDStringLength, len );
                }
            }

            return len;
        }

        /// <summary>
        /// Copies value, or defaultValue when value is null or empty, into raw from offset and
        /// returns the bytes used, separator included. The count is capped at 254 so the separator
        /// still fits in a 255-byte buffer. Example: "2.0" with separator '-' writes "2.0-" and
        /// returns 4.
        /// </summary>
        protected int SetASCIIRawData( string value, string defaultValue, byte[] raw, int offset, int separator )
        {
            if( string.IsNullOrEmpty( value ) )
            {
                value = defaultValue;
            }

            int desiredLength = Math.Min( value.Length, SSHIdentificationString.MaxIDStringLength - 1 );

            // Copy only valid ASCII chars
            int i;
            for( i = 0; i < desiredLength; ++i )
            {
                char c = value[ i ];
                if( IsASCIIPrintable( c ) )
                {
                    // The mask keeps the byte within 7 bits; for printable characters the value is
                    // unchanged.
                    raw[ offset + i ] = (byte)( c & 0x7f );
                }
            }

            // Write the separator
            if( separator >= 0 )
            {
                // i equals desiredLength here, so the separator lands right after the copied text.
                raw[ offset + i ] = (byte)separator;

                // Must increment desiredLength to comprise separator
                desiredLength += 1;
            }

            return desiredLength;
        }

        /// <summary>
        /// Encodes value, or defaultValue when value is null or empty, as UTF-8 into raw at offset;
        /// a separator is appended only when at least one byte was written, and the returned count
        /// includes it.
        /// </summary>
        protected int SetUTF8RawData( string value, string defaultValue, byte[] raw, int offset, int separator )
        {
            if( string.IsNullOrEmpty( value ) )
                value = defaultValue;

            int writtenLength = Encoding.UTF8.GetBytes( value, 0, value.Length, raw, offset );
            if( ( writtenLength > 0 ) && ( separator >= 0 ) )
            {
                raw[ offset + writtenLength ] = (byte)separator;
                writtenLength += 1;
            }

            return writtenLength;
        }

        /// <summary>
        /// Printable ASCII runs from space (0x20) to tilde (0x7E); control characters and DEL are
        /// excluded.
        /// </summary>
        public static bool IsASCIIPrintable( char c )
        {
            return ( ( c >= 0x20 ) && ( c <= 0x7e ) );
        }

        public static bool IsASCIIPrintable( byte c )
        {
            return ( ( c >= 0x20 ) && ( c <= 0x7e ) );
        }

        /// <summary>
        /// Unlike IDString, the returned text leaves out CR LF.
        /// </summary>
        public override string ToString()
        {
            byte[] rawIDString = GetRawIDString( false );
            string idString = Encoding.UTF8.GetString( rawIDString );
            return idString;
        }

        #endregion
    }
}
