namespace RENBEMEX.OMS.DeliveryAgent.Formatter
{
    /// <summary>
    /// Interface for TCPHandler
    /// </summary>
    public interface ITCPHandler
    {
        /// <summary>
        /// Called After message Receives
        /// </summary>
        void OnReceive(object[] messages);

        /// <summary>
        /// Called when any error occurs
        /// </summary>
        void ErrorOccured(System.Exception e);

        /// <summary>
        /// Called when socket connection closes
        /// </summary>
        void Close();
    }
}
