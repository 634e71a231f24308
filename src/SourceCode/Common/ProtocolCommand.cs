/*
 * Command words for the header's Command field; each reply's value is its request's plus one.
 */
namespace Solredex.CC.Protocol
{
    /// <summary>
    /// 协议命令字
    /// </summary>
    public static class ProtocolCommand
    {
        public const ushort Login = 0x0001;
        public const ushort LoginReply = 0x0002;
        public const ushort Message = 0x0003;
        public const ushort MessageReply = 0x0004;
    }
}
