using RENBEMEX.Components.Defines;

namespace RENBEMEX.Components.Common
{
    /// <summary>
    /// Values of ConnectionInfo.DriverType: the server (Provider) and client (Consumer) roles.
    /// </summary>
    public class DriverType
    {
        public const byte Provider = Constants.CONST_DRIVERTYPE_SERVER;
        public const byte Consumer = Constants.CONST_DRIVERTYPE_CLIENT;
    }

    /// <summary>
    /// Values of ConnectionInfo.ReceiveMethod: asynchronous BeginReceive or a receiver thread.
    /// </summary>
    public class ReceiveMethod
    {
        public const byte SyncReceiver = Constants.CONST_METHOD_SYNC;
        public const byte BeginReceive = Constants.CONST_METHOD_ASYNC;
    }

    /// <summary>
    /// Codes the driver puts in MessageWrapper.messageType and notifierCode of its notices.
    /// </summary>
    public class FlagDefine
    {
        public const short StopMessage = Constants.CONST_STOPDRIVER_CODE;
        public const short LoggedOffEvent = Constants.CONST_CLOSE_NOTIFIERCODE;
        public const short SocketDisconnect = Constants.CONST_DISCONNECTION_NOTIFIERCODE;
        public const short ThrottlingException = Constants.THRESHOLD_PER_SEC_DISCONNECTION;
        public const short DuplicateSocket = Constants.THRESHOLD_PER_INTERVAL_DISCONNECTION;
    }
}
