using RENBEMEX.Components.Common;

namespace RENBEMEX.Components.Interfaces
{
    public interface IDriver
    {
        /// <summary>
        /// Used to Start the Driver. On Client Side - establishes connection with Server.
        /// </summary>
        /// <returns>Success - true on Successful starting o Driver whereas false denotes an Unsuccessful attempt.</returns>
        bool Start();
        /// <summary>
        /// Used to Stop the Driver. On Client Side - Disconnects from Server.
        /// </summary>
        /// <returns>Success - true on Successful stoping o Driver whereas false denotes an Unsuccessful attempt.</returns>
        bool Stop();
        /// <summary>
        /// Used to Send the message from Client to Server and vice versa.
        /// </summary>
        void Send(object message);

        event Disconnect onDisconnect;
        event Connect onConnect;
        event Receive onReceive;
        event Error onError;
        /// <summary>
        /// Used to Dispose the driver. On Client Side - Disconnects from Server.
        /// </summary>
        void Dispose();
        /// <summary>
        /// Used to get the Last Error occurred.
        /// </summary>
        ErrorObject GetLastError();
        void SetDealerId(string userId, int SocketId);
    }
}
