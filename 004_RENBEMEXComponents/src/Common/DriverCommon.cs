/*
 * Shared types for the socket driver: a settings bag, error and exception wrappers, a message
 * envelope, and a queued logging pipeline. Producers build LogField entries and pass them to
 * LogManager.Write, which puts them on a queue. A background thread started by
 * LogManager.Initialize drains that queue and routes each entry by its Destination, through
 * DriverMethods.Write, to the text byte log, raw binary log, error log, message-number log or
 * variance log. The writers in DriverMethods are static fields shared by the whole process: the
 * LogManager constructor opens the error and byte logs, and DriverMethods.Initialize opens the
 * variance and message-number logs. Entries passed to Write while the queue field is still null
 * are dropped.
 */
using System;
using System.Net;
using System.Collections;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Net.Sockets;
using RENBEMEX.ODINLite.MobileGateway.IMQueue;
using RENBEMEX.Components.Defines;

namespace RENBEMEX.Components.Common
{
    /// <summary>
    /// Wraps an exception for the Error delegate. ErrorCode is copied from the exception only when
    /// it is a SocketException, so for any other exception, and for the parameterless constructor,
    /// it stays at its default of 0.
    /// </summary>
    public class ErrorObject
    {
        public Exception excp;
        public int ErrorCode;
        public ErrorObject()
        {
        }
        public ErrorObject(Exception excp)
        {
            this.excp = excp;
            if (excp is SocketException)
            {
                this.ErrorCode = ((SocketException)excp).ErrorCode;
            }
        }
    }

    public delegate void Connect(object handle);
    public delegate void Disconnect(object handle);
    public delegate void Receive(object message);
    public delegate void Error(ErrorObject error);

    /// <summary>
    /// Carries a module name, a numeric error code and, optionally, the bytes being processed when
    /// the failure happened. LogField's exception constructors detect this type and prefix its
    /// ErrorCode to the log message.
    /// </summary>
    public class DriverException : Exception
    {
        private string m_moduleName = "";
        private int m_errorCode;
        private int m_hashCode;
        private byte[] m_bytes;
        /// <summary>
        /// Property Description for Module Name where exception has Occurred.
        /// </summary>
        public string ModuleName
        {
            get { return m_moduleName; }
        }
        /// <summary>
        /// Property Description for HashCode of the Client.
        /// </summary>
        public int HashCode
        {
            get { return m_hashCode; }
            set { m_hashCode = value; }
        }
        /// <summary>
        /// Property Description for ErrorCode which caused the Exception.
        /// </summary>
        public int ErrorCode
        {
            get { return m_errorCode; }
        }
        /// <summary>
        /// Property Description for BytesMessage which caused the Receive Exception.
        /// </summary>
        public byte[] BytesMessage
        {
            get { return m_bytes; }
            set { m_bytes = value; }
        }
        /// <summary>
        /// No message is passed to the base Exception, so Message keeps the framework default text.
        /// ModuleName and ErrorCode are fixed here, while HashCode and BytesMessage can still be
        /// assigned afterwards.
        /// </summary>
        public DriverException(byte[] bytes, string moduleName, int errorCode)
        {
            this.m_bytes = bytes;
            this.m_moduleName = moduleName;
            this.m_errorCode = errorCode;
        }

        /// <summary>
        /// The text is built from the module name, the error code and the stack trace only; the
        /// base Message is not part of it. StackTrace is null until the exception has been thrown,
        /// which leaves the line after the error code empty.
        /// </summary>
        public override string ToString()
        {
            return "Error in Method - " + m_moduleName + ", ErrorCode = " + this.ErrorCode + Environment.NewLine + this.StackTrace;
        }
    }


    /// <summary>
    /// It denotes an object which is sent on the 'Receive' Event. 
    /// It encapsulates the received 'message' and a 'notifierCode'. 
    /// </summary>
    public class MessageWrapper
    {
        /// <summary>
        /// The raw payload; messageData below reads and writes this same field, so the two names
        /// are interchangeable.
        /// </summary>
        public byte[] message;
        public short notifierCode;
        public object object1;
        public System.Collections.Queue Messages;

        private IPEndPoint _ipEndPoint = null;

        /// <summary>
        /// Property Description for MessageData which is the 'message' member.
        /// </summary>
        public byte[] messageData
        {
            set { message = value; }
            get { return message; }
        }
        /// <summary>
        /// Property Description for the IpEndpoint Info of the Remote Client.
        /// </summary>
		public IPEndPoint IpEndPoint
        {
            get { return _ipEndPoint; }
            set { _ipEndPoint = value; }
        }
        /// <summary>
        /// Property Description for the Handle which denotes an Object which is Connected.
        /// </summary>
        private object m_Handle;
        public object Handle
        {
            get
            {
                return m_Handle;
            }
            set
            {
                m_Handle = value;
            }
        }

        /// <summary>
        /// Until a producer assigns them, these fields read -1 and userId reads empty, so zero is a
        /// real value and not the unset state.
        /// </summary>
        public short messageType = -1;
        public int hashCode = -1;
        public string userId = "";
        public short packetType = -1;
    }

    public class ConnectionInfo
    {
        private bool m_enableFragmentation = true;
        private bool m_disconnectIdleClients = true;

        private int m_multicastTimeToLive;
        private bool m_logBytes;
        private bool m_enableBroadcasting;
        private bool throttlinglog = false;

        private byte protocolType = Constants.CONST_PROTOCOLTYPE_TCP;
        private byte driverType = Constants.CONST_DRIVERTYPE_SERVER;
        private byte sendMethod = Constants.CONST_METHOD_ASYNC;
        private byte receiveMethod = Constants.CONST_METHOD_ASYNC;
        private short throttlingType = -1;
        private short throttlingTypeAfterLogin = -1;
        private short maxNoOfMsgsAllowed = 25;
        private long maxNoOfBytesAllowed = 20000;
        private short timeDuration = 1;
        private long varianceAllowed = 3;
        private long varianceTimeValue = 30;
        private long termId = -1;
        private int port = 8765;
        private short compressionType = Constants.COMPRESSOR_XCEED;
        private string ipAddress = "127.0.0.1";
        private string inQ = "serverInQ";
        private string outQ = "serverOutQ";
        private bool m_multiPack = true;
        private string m_LogFilePath = "";
        /// <summary>
        /// This field is static, so HTUsersWithTHLimit is one table shared by every ConnectionInfo.
        /// It stays null until something assigns it.
        /// </summary>
        private static Hashtable m_hTUsersWithTHLimit;
        public bool OptimizationEnabled = false;
        private bool m_CompressionEnabled = true;
        private bool m_TCPNoDelay = true;
        /// <summary>
        /// Both flag bits are set here: TEXT (1) | BINARY (2) gives 3, so by default the text and
        /// binary byte logs are both selected.
        /// </summary>
        private short m_logFileType = (short)(RENBEMEX.Components.Common.LogFileType.TEXT | RENBEMEX.Components.Common.LogFileType.BINARY);
        private bool m_logBytesSend = false;
        private bool m_logBytesReceive = false;
        private bool m_ToDisconnectOnDefragError = false;
        public string LogFilePath
        {
            get { return m_LogFilePath; }
            set { this.m_LogFilePath = value; }
        }
        public bool TCPNoDelay
        {
            get { return m_TCPNoDelay; }
            set { this.m_TCPNoDelay = value; }
        }
        public bool EnableMultiPack
        {
            get { return m_multiPack; }
            set { this.m_multiPack = value; }
        }
        public bool ToLogBytes
        {
            get { return m_logBytes; }
            set { this.m_logBytes = value; }
        }
        public bool ToLogBytesSend
        {
            get { return m_logBytesSend; }
            set { this.m_logBytesSend = value; }
        }
        public bool ToLogBytesReceive
        {
            get { return m_logBytesReceive; }
            set { this.m_logBytesReceive = value; }
        }
        public short LogFileType
        {
            get { return m_logFileType; }
            set { this.m_logFileType = value; }
        }
        public short CompressionType
        {
            get { return compressionType; }
            set { this.compressionType = value; }
        }
        public byte ProtocolType
        {
            get { return protocolType; }
            set { this.protocolType = value; }
        }

        public int MulticastTimeToLive
        {
            get { return m_multicastTimeToLive; }
            set { m_multicastTimeToLive = value; }
        }
        public bool EnableBroadcasting
        {
            get { return m_enableBroadcasting; }
            set { m_enableBroadcasting = value; }
        }
        public string IPAddress
        {
            get { return ipAddress; }
            set { this.ipAddress = value; }
        }

        public int Port
        {
            get { return port; }
            set { this.port = value; }
        }

        public byte DriverType
        {
            get { return driverType; }
            set { this.driverType = value; }
        }

        public short ThrottlingType
        {
            get { return throttlingType; }
            set { this.throttlingType = value; }
        }

        public short ThrottlingTypeAfterLogin
        {
            get { return throttlingTypeAfterLogin; }
            set { this.throttlingTypeAfterLogin = value; }
        }

        public short MaxNoOfMsgsAllowed
        {
            get { return maxNoOfMsgsAllowed; }
            set { this.maxNoOfMsgsAllowed = value; }
        }

        public long MaxNoOfBytesAllowed
        {
            get { return maxNoOfBytesAllowed; }
            set { this.maxNoOfBytesAllowed = value; }
        }

        public short TimeDuration
        {
            get { return timeDuration; }
            set { this.timeDuration = value; }
        }
        public bool Throttlinglog
        {
            get { return throttlinglog; }
            set { throttlinglog = value; }
        }

        public long TermId
        {
            get { return termId; }
            set { this.termId = value; }
        }

        public string InQ
        {
            get { return inQ; }
            set { this.inQ = value; }
        }

        public string OutQ
        {
            get { return outQ; }
            set { this.outQ = value; }
        }

        public byte SendMethod
        {
            get { return sendMethod; }
            set { this.sendMethod = value; }
        }

        public byte ReceiveMethod
        {
            get { return receiveMethod; }
            set { this.receiveMethod = value; }
        }

        public bool EnableFragmentation
        {
            get { return m_enableFragmentation; }
            set { this.m_enableFragmentation = value; }
        }
        public bool DisconnectIdleClients
        {
            get { return m_disconnectIdleClients; }
            set { this.m_disconnectIdleClients = value; }
        }
        public static Hashtable HTUsersWithTHLimit
        {
            get { return ConnectionInfo.m_hTUsersWithTHLimit; }
            set { ConnectionInfo.m_hTUsersWithTHLimit = value; }
        }

        public long VarianceAllowed
        {
            get { return varianceAllowed; }
            set { this.varianceAllowed = value; }
        }

        public long VarianceTimeValue
        {
            get { return varianceTimeValue; }
            set { this.varianceTimeValue = value; }
        }

        public bool ToDisconnectOnDefragError
        {
            get { return m_ToDisconnectOnDefragError; }
            set { this.m_ToDisconnectOnDefragError = value; }
        }
        public bool CompressionEnabled
        {
            get { return m_CompressionEnabled; }
            set { this.m_CompressionEnabled = value; }
        }
        /// <summary>
        /// Not stored per instance: this property always returns Constants.MAX_BUFFER_SIZE, which
        /// is 4096.
        /// </summary>
        public int MaxBufferSize
        {
            get { return Constants.MAX_BUFFER_SIZE; }
        }
    }


    /// <summary>
    /// BYTES is 1 and the following members count on from it: TH_BYTES = 2, TH_MSGS = 3,
    /// TH_VARIANCE = 4, ERRORS = 5, BINARY = 6. The aliases share those values (HEX = 1,
    /// ThrottleLog = 3, VarianceLog = 4, Application = 5, Binary = 6), so DriverMethods.Write
    /// treats an alias exactly like its target.
    /// </summary>
    public enum FileType : short { BYTES = 0x01, TH_BYTES, TH_MSGS, TH_VARIANCE, ERRORS, BINARY,
        HEX = BYTES, ThrottleLog = TH_MSGS, VarianceLog = TH_VARIANCE, Application = ERRORS, Binary = BINARY };
    /// <summary>
    /// Marked as flags so TEXT and BINARY can be combined with |, as ConnectionInfo's default does.
    /// </summary>
    [Flags]
    public enum LogFileType : short
    {
        TEXT = 0x01,
        BINARY = 0x02
    }
    /// <summary>
    /// Static file writers shared by the whole process and called from the LogManager drainer
    /// thread. Each writer is a single static field, so every caller appends to the same open file.
    /// The files are opened with FileShare.ReadWrite, so other processes can open the logs while
    /// they are being written.
    /// </summary>
    public class DriverMethods
    {
        public static StreamWriter SWErrors;
        /// <summary>
        /// These names are fixed once, when the class's static fields are initialized. The date in
        /// them is therefore the day of first use, not the day of each write.
        /// </summary>
        public static string LOG_MSGNO_FILENAME = "MessageNo_" + System.DateTime.Now.ToString("ddMMyyyy") + ".txt";
        public static string LOG_MSGBYTE_FILENAME = "MessageBytes_" + System.DateTime.Now.ToString("ddMMyyyy") + ".txt";
        public static string LOG_VARIANCE_FILENAME = "VarianceInfo_" + System.DateTime.Now.ToString("ddMMyyyy") + ".txt";
        
        // This File is used to get the information of all the bytes.   
        public static TextWriter tw = null;
        public static FileStream fBinaryBytesStream = null;
        public static TextWriter twMessageNo = null;

        /// <summary>
        /// These timestamped names are also fixed at static initialization. LogManager's
        /// constructor builds its own byte-log names from the clock at its own time, so the files
        /// it opens may carry a different timestamp.
        /// </summary>
        public static string BYTE_BINARY_FILENAME = "BYTESBinary_"+DateTime.Now.ToString("yyyyMMMddHHmmss")+".bin";
        public static string BYTE_LOG_FILENAME = "BYTES_" + DateTime.Now.ToString("yyyyMMMddHHmmss") + ".Log";
        public static string TextfilePath = "";
        public static string BinaryfilePath = "";
        /// <summary>
        /// Opens the message-number and variance writers in the working directory.
        /// WriteVarianceFile needs twVariance, so this must run before any TH_VARIANCE entry is
        /// written; otherwise the failure is swallowed by Write's catch and the entry is lost.
        /// WriteNoMessagesFile instead just returns while its writer is null.
        /// </summary>
        public static void Initialize()
        {
           twMessageNo =  new StreamWriter(new FileStream(LOG_MSGNO_FILENAME, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
           twVariance = new StreamWriter(new FileStream(LOG_VARIANCE_FILENAME, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
        }
        /// <summary>
        /// Writes the hash code and a newline, then every byte as a decimal followed by a comma,
        /// all after a timestamp and an optional error prefix. Example: bytes {1, 2}, hashCode 7
        /// and errorString "x" give the line "&lt;now&gt;:::x:7" followed by the line "1,2,". Null
        /// or empty arrays write nothing, and any I/O exception is swallowed.
        /// </summary>
        public static void WriteBytes(byte[] bytes, int hashCode, string errorString)
        {
            try
            {
                if (bytes == null)
                    return;
                if (bytes.Length == 0)
                    return;

                string strMessage = hashCode.ToString() + Environment.NewLine;

                foreach (byte b in bytes)
                {
                    strMessage += b.ToString();
                    strMessage += ",";
                }
                if (errorString.Length > 0)
                    errorString += ":";
                // Opens the fixed file BYTES.Log only when no writer exists yet. If LogManager or
                // the other overload has already opened tw, this output goes into that file
                // instead.
                if (tw == null)
                {
                    tw = new StreamWriter(new FileStream("BYTES.Log", FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                }
                tw.WriteLine(DateTime.Now.ToString() + ":::" + errorString + strMessage);
                tw.Flush();
            }
            catch (Exception) { }
        }
        
        /// <summary>
        /// Works like the byte-array overload, but the header holds the hash code, the
        /// SendOrReceive tag in brackets and the driver type. Example: hashCode 7, SendOrReceive
        /// "S" and DriverType 1 give "7,[S],DriverType: 1" on the first line and the bytes on the
        /// next. The hashCode argument is what gets written; Write passes logObject.HashCode into
        /// it.
        /// </summary>
        public static void WriteBytes(LogField logObject, int hashCode)
        {
            try
            {
                if (logObject.Bytes == null)
                    return;
                if (logObject.Bytes.Length == 0)
                    return;

                string strMessage = hashCode.ToString()+",["+logObject.SendOrReceive+"],DriverType: "+logObject.DriverType.ToString() + Environment.NewLine;

                foreach (byte b in logObject.Bytes)
                {
                    strMessage += b.ToString();
                    strMessage += ",";
                }
                
                // This lazy open runs only while tw is still null. A non-empty LogFilePath is
                // created if it is missing and BYTE_LOG_FILENAME is placed inside it; otherwise
                // the file goes in the working directory. The chosen path is kept in TextfilePath.
                if (tw == null)
                {
                    if (logObject.LogFilePath != string.Empty)
                    {
                        if(!Directory.Exists(logObject.LogFilePath))
                        {
                            DirectoryInfo DLogDir = Directory.CreateDirectory(logObject.LogFilePath);
                            TextfilePath = DLogDir.FullName + "\\" + BYTE_LOG_FILENAME;
                        }
                        else
                        {
                            TextfilePath = logObject.LogFilePath + "\\" + BYTE_LOG_FILENAME;
                        }
                        tw = new StreamWriter(new FileStream(TextfilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                    }
                    else
                    {
                        tw = new StreamWriter(new FileStream(BYTE_LOG_FILENAME, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));                    
                    }
                }
                tw.WriteLine(DateTime.Now.ToString() + ":::" + strMessage);
                tw.Flush();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Appends the raw bytes with no header, separator or hash code, so record boundaries are
        /// not written to the .bin file. The stream is chosen the same way as the text writer:
        /// reused if already open, otherwise created under LogFilePath or in the working directory.
        /// </summary>
        public static void WriteBinaryBytes(LogField logObject, int hashCode)
        {
            try
            {
                if (logObject.Bytes == null)
                    return;
                if (logObject.Bytes.Length == 0)
                    return;
                
                if (fBinaryBytesStream == null)
                {
                    if (logObject.LogFilePath != string.Empty)
                    {
                        if (!Directory.Exists(logObject.LogFilePath))
                        {
                            DirectoryInfo DLogDir = Directory.CreateDirectory(logObject.LogFilePath);
                            BinaryfilePath = DLogDir.FullName + "\\" + BYTE_BINARY_FILENAME;
                        }
                        else
                        {
                            BinaryfilePath = logObject.LogFilePath + "\\" + BYTE_BINARY_FILENAME;
                        }
                        fBinaryBytesStream = new FileStream(BinaryfilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    }
                    else
                    {
                        fBinaryBytesStream = new FileStream(BYTE_BINARY_FILENAME, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);                      
                    }
                }
                fBinaryBytesStream.Write(logObject.Bytes, 0, logObject.Bytes.Length);
                fBinaryBytesStream.Flush();
                
            }
            catch (Exception) { }
        }
        public static void WriteBytes(byte[] bytes, int hashCode)
        {
            WriteBytes(bytes, hashCode, "");
        }

        /// <summary>
        /// Prefixes a timestamp plus the current milliseconds, e.g. "&lt;now&gt;:123:::text",
        /// because the default DateTime.ToString() stops at seconds. Returns silently while
        /// twMessageNo is null.
        /// </summary>
        public static void WriteNoMessagesFile(string MessageString)
        {
            if (twMessageNo == null) return;
            twMessageNo.WriteLine(DateTime.Now.ToString() + ":"+ DateTime.Now.Millisecond.ToString()+":::" + MessageString);
            twMessageNo.Flush();
        }
        /// <summary>
        /// SWErrors is opened by the LogManager constructor, so error entries can only be written
        /// after LogManager.Initialize has run. LogManager.Dispose closes it.
        /// </summary>
        public static void WriteErrors(string MessageString)
        {
            SWErrors.WriteLine(MessageString);
            SWErrors.Flush();
        }
        public static TextWriter twVariance = null;
        /// <summary>
        /// Writes comma-separated "&lt;now&gt;,text" lines to the writer opened by
        /// DriverMethods.Initialize.
        /// </summary>
        public static void WriteVarianceFile(string MessageString)
        {
            twVariance.WriteLine(DateTime.Now.ToString() + "," + MessageString);
            twVariance.Flush();
        }
        /// <summary>
        /// This method writes the LogField in to the relevant File.
        /// </summary>
        /// <param name="logObject">LogField Object which is to be written to the file.</param>
        public static void Write(LogField logObject)
        {
            try
            {
                // Routes each entry by its Destination: BYTES to the text byte log, TH_MSGS and
                // TH_VARIANCE to their own writers, ERRORS to the error log, and BINARY to the raw
                // .bin file. TH_BYTES, and any value not listed, matches no case and is ignored.
                // Every exception is caught and dropped here, so a failing writer never reaches
                // the drainer thread.
                switch (logObject.Destination)
                {
                    case FileType.BYTES:
                        {
                            WriteBytes(logObject, logObject.HashCode);
                            break;
                        }
                    case FileType.TH_MSGS:
                        {
                            WriteNoMessagesFile(logObject.MessageString);
                            break;
                        }
                    case FileType.TH_VARIANCE:
                        {
                            WriteVarianceFile(logObject.MessageString);
                            break;
                        }
                    case FileType.ERRORS:
                        {
                            WriteErrors(logObject.MessageString);
                            break;
                        }
                    case FileType.BINARY:
                        {
                            WriteBinaryBytes(logObject, logObject.HashCode);
                            break;
                        }
                }	
            }
            catch (IndexOutOfRangeException) 
            {
            }
            catch
            {
            }
            finally
            {
                
            }
        }

    }

    /// <summary>
    /// This class is created as a Utility class to increment and decrement the Counter Values.
    /// </summary>
    public class PerfCounter
    {
        private static PerformanceCounter GlobalSocketReceiveCounter;
        private static PerformanceCounter MainDriverQueueCounter;
        private static PerformanceCounter GlobalSendCounter;
        private static bool Initilized;

        /// <summary>
        /// Used to initialize the Counters.
        /// </summary>
        public static void Initilize()
        {
            try
            {
            }
            catch (Exception exp)
            {
                LogManager.Write(new LogField(exp, FileType.ERRORS, 0, "PerformanceCounterException -> Initialize()"));
            }
        }

        /// <summary>
        /// Call this method to increment the MainDriverQueueCounter Performance counter.
        /// </summary>
        public static void IncrementMainDriverCounterValue(int value)
        {
        }
        /// <summary>
        /// Call this method to increment the GlobalReceive counter.
        /// </summary>
        public static void IncrementGlobalReceiveCounter()
        {
        }
        /// <summary>
        /// Call this method to decrement the Global Receive Counter.
        /// </summary>
        public static void DecrementGlobalReceiveCounter()
        {
        }
        /// <summary>
        /// Call this method to increment the Global Send Counter.
        /// </summary>
		public static void IncrementGlobalSendCounter()
        {
        }
        /// <summary>
        /// Call this method to decrement the Global Send counter.
        /// </summary>
		public static void DecrementGlobalRSendCounter()
        {
        }
    }

    /// <summary>
    /// Plain holder of a user id and two limits. Without assignment, ThresholdPerSecond is 30,
    /// ThresholdPerInterval is 125, and UserID is empty rather than null.
    /// </summary>
    public class UserThrottlingLimits
    {
        public string UserID
        {
            get { return this.m_userId; }
            set { this.m_userId = value; }
        }
        public int ThresholdPerSecond
        {
            get { return this.m_ThresholdPerSecond; }
            set { this.m_ThresholdPerSecond = value; }
        }
        public short ThresholdPerInterval
        {
            get { return this.m_ThresholdPerInterval; }
            set { this.m_ThresholdPerInterval = value; }
        }
        private string m_userId = string.Empty;
        private int m_ThresholdPerSecond = 30;
        private short m_ThresholdPerInterval = 125;
    }


    /// <summary>
    /// One log entry as it travels through the LogManager queue, with Destination choosing the file
    /// in DriverMethods.Write. The BYTES destination reads Bytes, HashCode, SendOrReceive,
    /// DriverType and LogFilePath, BINARY reads Bytes and LogFilePath, and the text destinations
    /// read only MessageString.
    /// </summary>
    public class LogField
    {
        private string m_ErrorString = "";
        private string m_MessageString = "";
        /// <summary>
        /// Defaults to BYTES, so an entry whose Destination is never set goes to the text byte log.
        /// </summary>
        private FileType m_Destination = FileType.BYTES;
        private int m_HashCode;
        private byte[] m_Bytes;
        private Exception m_ExceptionObj;
        private byte driverType = Constants.CONST_DRIVERTYPE_SERVER;
        /// <summary>
        /// A single space by default, which prints as "[ ]" in the byte-log header.
        /// </summary>
        private string sendOrReceive = " ";

        private string m_LogFilePath = "";

        public int HashCode
        {
            set { m_HashCode = value; }
            get { return m_HashCode; }
        }
        public byte[] Bytes
        {
            set { m_Bytes = value; }
            get { return m_Bytes; }
        }
        public string MessageString
        {
            set { m_MessageString = value; }
            get { return m_MessageString; }
        }
        public string ErrorString
        {
            set { m_ErrorString = value; }
            get { return m_ErrorString; }
        }
        public Exception ExceptionObj
        {
            set { m_ExceptionObj = value; }
            get { return m_ExceptionObj; }
        }
        public FileType Destination
        {
            set { m_Destination = value; }
            get { return m_Destination; }
        }
        public string SendOrReceive
        {
            set { sendOrReceive = value; }
            get { return sendOrReceive; }
        }
        public byte DriverType
        {
            set { driverType = value; }
            get { return driverType; }
        }
        public string LogFilePath
        {
            set { m_LogFilePath = value; }
            get { return m_LogFilePath; }
        }
        public LogField()
        {
        }

        public LogField(byte[] bytes, int hashCode, string errorString, FileType destType)
        {
            Bytes = bytes;
            m_HashCode = hashCode;
            ErrorString = errorString;
            Destination = destType;
        }



        public LogField(byte[] bytes, int hashCode, FileType destType)
        {
            Bytes = bytes;
            m_HashCode = hashCode;
            Destination = destType;
        }
        public LogField(byte[] bytes, int hashCode, FileType destType, byte _driverType, string _sendOrReceive, string _logFilePath)
        {
            Bytes = bytes;
            m_HashCode = hashCode;
            Destination = destType;
            DriverType = _driverType;
            this.sendOrReceive = _sendOrReceive;
            this.LogFilePath = _logFilePath;
        }

        /// <summary>
        /// Appends the endpoint after " :: " without a timestamp or newline; for example ("login
        /// failed", ERRORS, "ep") gives "login failed :: ep".
        /// </summary>
        public LogField(string MessageString, FileType destType, string endPoint)
        {
            this.MessageString = MessageString + " :: " + endPoint;
            Destination = destType;
        }

        /// <summary>
        /// Builds the message outward from Ex.Message and the stack trace. It adds an error-code
        /// prefix for a SocketException or DriverException, then a SocketID prefix only when
        /// SocketID &gt; 0, then a timestamp, the endpoint and a newline. Example: a
        /// SocketException with code 10054, SocketID 3 and endPoint "ep" gives
        /// "&lt;hh:mm:ss:ffff&gt; : SocketID = 3 |  Socket ErrorCode = 10054 | &lt;message&gt; :
        /// &lt;stack&gt; :: ep" plus a newline.
        /// </summary>
        public LogField(Exception Ex, FileType destType, int SocketID, string endPoint)
        {
            this.MessageString = Ex.Message + " : " + Ex.StackTrace;
            this.Destination = destType;
            if (Ex is SocketException)
            {
                this.MessageString = " Socket ErrorCode = " + (Ex as SocketException).ErrorCode.ToString() + " | " + this.MessageString;
            }
            else if (Ex is DriverException)
            {
                this.MessageString = " Xceed ErrorCode = " + (Ex as DriverException).ErrorCode.ToString() + " | " + this.MessageString;
            }
            if (SocketID > 0)
            {
                this.MessageString = "SocketID = " + SocketID.ToString() + " | " + this.MessageString;
            }
            this.MessageString = System.DateTime.Now.ToString("hh:mm:ss:ffff") + " : " + this.MessageString + " :: " + endPoint + Environment.NewLine;
        }

        /// <summary>
        /// Uses the same timestamp and trailing newline as the exception constructors, with the
        /// endpoint directly after the text: "&lt;time&gt; : text :: ep" plus a newline.
        /// </summary>
        public LogField(string strMessage, FileType destType, bool var, string endPoint)
        {
            this.MessageString = strMessage + " :: " + endPoint;
            this.Destination = destType;
            this.MessageString = System.DateTime.Now.ToString("hh:mm:ss:ffff") + " : " + this.MessageString + Environment.NewLine;
        }

        /// <summary>
        /// Builds the same message as the four-argument exception constructor. Then, only if
        /// byteMessage is non-null and non-empty, it appends a line of its bytes from LogBytes; for
        /// example {5, 6} adds "&gt;&gt;5,6," and a newline.
        /// </summary>
        public LogField(Exception Ex, FileType destType, int SocketID, byte[] byteMessage, string endPoint)
        {
            this.MessageString = Ex.Message + " : " + Ex.StackTrace;
            this.Destination = destType;
            if (Ex is SocketException)
            {
                this.MessageString = " Socket ErrorCode = " + (Ex as SocketException).ErrorCode.ToString() + " | " + this.MessageString;
            }
            else if (Ex is DriverException)
            {
                this.MessageString = " Xceed ErrorCode = " + (Ex as DriverException).ErrorCode.ToString() + " | " + this.MessageString;
            }
            if (SocketID > 0)
            {
                this.MessageString = "SocketID = " + SocketID.ToString() + " | " + this.MessageString;
            }
            this.MessageString = System.DateTime.Now.ToString("hh:mm:ss:ffff") + " : " + this.MessageString + " :: " + endPoint + Environment.NewLine;
            if (byteMessage != null)
            {
                if (byteMessage.Length != 0)
                {
                    this.MessageString += LogBytes(byteMessage) + Environment.NewLine;
                }
            }
        }

        /// <summary>
        /// Renders the bytes as "&gt;&gt;" followed by each decimal value and a comma; an empty
        /// array gives just "&gt;&gt;".
        /// </summary>
        public string LogBytes(byte[] bytes)
        {
            string strMessage = ">>";
            foreach (byte b in bytes)
            {
                strMessage += b.ToString();
                strMessage += ",";
            }
            return strMessage;
        }

    }

    /// <summary>
    /// This class is a part of  Asynchronous Advanced Logging mechanism.
    /// It implements singleton. On the first instance it starts a logging thread which is the consumer thread.
    /// producer thread can access this object via the instance property and write the data to a Queue.
    /// </summary>
    public class LogManager
    {
        /// <summary>
        /// An background thread used to Log the Messages.
        /// </summary>
        private static Thread m_SocDriverToLogManagerQueueDrainer;

        /// <summary>
        /// A ManualResetEvent class object to synchronize the producer and consumer threads.
        /// </summary>
        private static ManualResetEvent m_mreSocDriverToLogManagerQueueDrainer;

        /// <summary>
        /// An IQueue variable.
        /// </summary>
        public static FTIMQueue SocDriverToLogManagerQueue;
        /// <summary>
        /// Reference pointer to class static instance.
        /// </summary>
        public static LogManager Instance;
       
        /// <summary>
        /// Constructor of LogManager class.
        /// </summary>
        public LogManager(ConnectionInfo cInfo)
        {
            // Opens the files shared through DriverMethods before starting the drainer. The dated
            // error log goes in ./DriverLogs when LogFilePath is empty, otherwise in LogFilePath,
            // which is created if it is missing. The text and binary byte logs go in LogFilePath,
            // or in the working directory when it is empty. Because these streams are opened here,
            // the lazy-open branches in DriverMethods run only if the streams are null again
            // later.
            String errorFileName = System.DateTime.Now.ToString("ddMMMyyyy") + "-DriverErrors.log";
            string filePath = "";
            string textFilePath = "";
            string binaryFilePath = "";
            string DriverlogBinaryfilename = "BYTESBinary_" + DateTime.Now.ToString("yyyyMMMddHHmmss") + ".bin";
            string DriverlogTextfilename = "BYTES_" + DateTime.Now.ToString("yyyyMMMddHHmmss") + ".Log";
            if (cInfo.LogFilePath.Length == 0)
            {
                DirectoryInfo LogDir = Directory.CreateDirectory("DriverLogs");
                filePath = LogDir.FullName + "\\" + errorFileName;
            }
            else
            {
                if (!Directory.Exists(cInfo.LogFilePath))
                {
                    DirectoryInfo LogDir = Directory.CreateDirectory(cInfo.LogFilePath);
                    filePath = LogDir.FullName + "\\" + errorFileName;
                }
                else
                {
                    filePath = cInfo.LogFilePath + "\\" + errorFileName;
                }
            }
            // FileMode.Append keeps earlier content when the same dated error file is opened again
            // on the same day.
            DriverMethods.SWErrors = new StreamWriter(new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
            if (cInfo.LogFilePath != string.Empty)
            {
                if(!Directory.Exists(cInfo.LogFilePath))
                {
                    DirectoryInfo DLogDir = Directory.CreateDirectory(cInfo.LogFilePath);
                    textFilePath = DLogDir.FullName + "\\" + DriverlogTextfilename;
                    binaryFilePath = DLogDir.FullName + "\\" + DriverlogBinaryfilename;
                }
                else
                {
                    textFilePath = cInfo.LogFilePath + "\\" + DriverlogTextfilename;
                    binaryFilePath = cInfo.LogFilePath + "\\" + DriverlogBinaryfilename;
                }
                DriverMethods.tw = new StreamWriter(new FileStream(textFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                DriverMethods.fBinaryBytesStream = new FileStream(binaryFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            }
            else
            {
                DriverMethods.tw = new StreamWriter(new FileStream(DriverlogTextfilename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                DriverMethods.fBinaryBytesStream = new FileStream(DriverlogBinaryfilename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            }
            // The queue must exist before the thread starts, because the drainer reads its Count
            // on the first pass. The handler subscribed here sets the drainer's event, which is
            // how new entries wake a waiting drainer.
            SocDriverToLogManagerQueue = FTIMQueue.CreateQueue("SocDriverToLogManagerQueue", true);
            SocDriverToLogManagerQueue.enqueueEvent += new EnqueueEvent(OnSocDriverToLogManagerQueueEnqueue);

            m_SocDriverToLogManagerQueueDrainer = new Thread(new ThreadStart(SocDriverToLogManagerQueueThread));
            m_SocDriverToLogManagerQueueDrainer.Name = "LogManager" + m_SocDriverToLogManagerQueueDrainer.ManagedThreadId.ToString();
            // A background thread does not keep the process alive, so entries still queued when
            // the process exits without Dispose may never be written.
            m_SocDriverToLogManagerQueueDrainer.IsBackground = true;
            m_SocDriverToLogManagerQueueDrainer.Start();
        }

        /// <summary>
        /// This method initializes the Logging mechanism by creating the LogManager singleton object and the LogManager background thread.
        /// </summary>
        public static void Initialize(ConnectionInfo cInfo)
        {
            // Locking on the type and checking Instance means only the first call creates a
            // LogManager, even when calls are concurrent. Later calls, including ones with a
            // different ConnectionInfo, change nothing until Dispose clears Instance.
            lock (typeof(LogManager))
            {
                if (null == Instance)
                {
                    // The event has to exist before the constructor starts the drainer thread,
                    // because that thread may call WaitOne on it immediately.
                    m_mreSocDriverToLogManagerQueueDrainer = new ManualResetEvent(false);
                    Instance = new LogManager(cInfo);
                }
            }
        }

        /// <summary>
        /// Consumer loop: it waits only when the queue is empty, drains everything present, then
        /// resets the event. Resetting after draining loses no entry. An item enqueued after the
        /// reset sets the event again, and one enqueued just before the reset is seen by the Count
        /// check at the top of the next pass, which skips the wait. Exceptions are swallowed so the
        /// thread keeps running.
        /// </summary>
        private static void SocDriverToLogManagerQueueThread()
        {
            LogField logFieldObject = null;
            // The loop ends once Dispose replaces this field with null, which is why Dispose
            // clears the field before setting the event.
            while (m_SocDriverToLogManagerQueueDrainer == Thread.CurrentThread)
            {
                try
                {
                    // If count is 0 then wait for the producer thread to receive a message is synchronized way.
                    // LogManager writer thread. Blocking on a Queue object.                    
                    if (SocDriverToLogManagerQueue.Count == 0)
                    {
                        m_mreSocDriverToLogManagerQueueDrainer.WaitOne();
                    }

                    while (SocDriverToLogManagerQueue.Count > 0)
                    {
                        logFieldObject = (LogField)SocDriverToLogManagerQueue.Dequeue();
                        if (logFieldObject != null)
                        {
                            DriverMethods.Write(logFieldObject);
                        }
                    }
                    m_mreSocDriverToLogManagerQueueDrainer.Reset();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// This method Disposes the  LogManager singleton object and the LogManager background thread.
        /// </summary>
        public static void Dispose()
        {
            // Spins until the queue reports empty, so entries already queued are taken by the
            // drainer before shutdown continues.
            while (SocDriverToLogManagerQueue.Count > 0) { }
            
            // Clearing the thread field first and then setting the event wakes a waiting drainer.
            // It then finds it is no longer the registered thread and leaves its loop.
            m_SocDriverToLogManagerQueueDrainer = null;
            m_mreSocDriverToLogManagerQueueDrainer.Set();
            m_mreSocDriverToLogManagerQueueDrainer = null;
            Instance = null;
            if (DriverMethods.SWErrors != null)
            {
                DriverMethods.SWErrors.Close();
            }
        }

        /// <summary>
        /// Delegate implementation of EnqueueEvent.
        /// </summary>
        private void OnSocDriverToLogManagerQueueEnqueue()
        {
            // The null check covers the time before Initialize creates the event and after Dispose
            // clears it.
            if (m_mreSocDriverToLogManagerQueueDrainer != null)
            {
                m_mreSocDriverToLogManagerQueueDrainer.Set();
            }
        }

        public static void Write(LogField _logField)
        {
            // Entries written before Initialize creates the queue are discarded without any error.
            if (SocDriverToLogManagerQueue != null)
            {
                SocDriverToLogManagerQueue.Enqueue(_logField);
            }
        }
    }
}
