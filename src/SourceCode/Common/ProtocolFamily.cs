namespace Solredex.CC.Protocol
{
    /// <summary>
    /// 协议族
    /// </summary>
    public enum ProtocolFamily : ushort
    {
        /// <summary>
        /// Sent as a 2-byte ushort in the header. This is the only defined value.
        /// </summary>
        Basic = 1
    }
}
