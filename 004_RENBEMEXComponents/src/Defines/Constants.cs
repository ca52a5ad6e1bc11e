/*
 * Numeric codes shared by the driver components: driver role, protocol, sync or async method,
 * notifier and download codes, compressor choice and fixed sizes. ConnectionInfo uses several of
 * them as defaults, namely TCP, server, async and compressor 2.
 */
namespace RENBEMEX.Components.Defines
{
    public class Constants
    {
        public const byte CONST_DRIVERTYPE_SERVER = 1;
        public const byte CONST_DRIVERTYPE_CLIENT = 2;

        public const byte CONST_PROTOCOLTYPE_TCP = 1;
        public const byte CONST_PROTOCOLTYPE_UDP = 2;

        public const byte CONST_METHOD_SYNC = 1; // SYNC
        public const byte CONST_METHOD_ASYNC = 2; // async
        
        public const short CONST_STOPDRIVER_CODE = 1;
        public const short CONST_LOGGEDIN_NOTIFIERCODE = 100;
        public const short CONST_CLOSE_NOTIFIERCODE = 101;
        public const short CONST_DISCONNECTION_NOTIFIERCODE = 102;

        public const short COMPRESSOR_LZO = 1;
        public const short COMPRESSOR_XCEED = 2;
        public const short CONST_DOWNLOADSTART_CODE = 1001;
        public const short CONST_DOWNLOADING_CODE = 1002;
        public const short CONST_DOWNLOADEND_CODE = 1003;

        public const short CONST_BROADCASTING_HASHCODE = -100;
        public const int CONST_SERVER_BACKLOG = 1000;
        public const short CONST_DISCONNECTWAIT_TIME = 100;
        /// <summary>
        /// ConnectionInfo.MaxBufferSize returns this value, so changing it changes that property
        /// for every instance.
        /// </summary>
        public const int MAX_BUFFER_SIZE = 4096;

        public const short THRESHOLD_PER_SEC_DISCONNECTION = 101;
        public const short THRESHOLD_PER_INTERVAL_DISCONNECTION = 102;
    }
}
