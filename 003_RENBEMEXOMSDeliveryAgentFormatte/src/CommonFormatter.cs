namespace RENBEMEX.OMS.DeliveryAgent.Formatter
{
    /// <summary>
    /// Compression Types supported
    /// </summary>
    public enum CompressionType
    {
        None,
        LZO,
        XCEED
    }

    /// <summary>
    /// Pack message in TCPCommunication
    /// </summary>
    public enum PackingType : short
    {
        /// <summary>
        /// Multiple messages will be encapsulated in single message
        /// </summary>
        MULTIPACKING,

        /// <summary>
        /// One message will be encapsulated in one send at TCPSocket
        /// </summary>
        SINGLEPACKING,

        /// <summary>
        /// Max items will be packed according to maxpacket size.
        /// </summary>
        CONCAT,

        /// <summary>
        /// only unpacking will be done, no new pack will be sent
        /// </summary>
        NOHEADER,

        /// <summary>
        /// Packet will be unpacked using exact header length
        /// </summary>
        ONLYHEADER
    }
}
