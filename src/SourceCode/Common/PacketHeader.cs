/*
 * Writes and reads a fixed 12-byte header at a caller-given offset of a MemoryStream: family,
 * version and command as 2-byte values, the sequence as 4 bytes, then the flag as 2 bytes, each in
 * BitConverter's machine byte order. PutHeader and ParseHeader walk the fields in the same order,
 * so changing the order or any width on one side breaks the other. Both seek to the offset
 * themselves and reset Position to 0 before returning, so callers must track offsets from the
 * returned lengths, not from the stream position.
 */
using System;

namespace Solredex.CC.Protocol
{
    /// <summary>
    /// 包头字节流构成：
    /// | 协议族 | 协议版本 | 命令字 | 序列号 | 包标志 |
    /// | 2      | 2        | 2      | 4      | 2      |
    /// </summary>
    public class PacketHeader
    {
        /// <summary>
        /// Kept as the enum but written as its ushort value, so the casts on both sides keep this
        /// field at 2 bytes.
        /// </summary>
        private ProtocolFamily m_ProtocolFamily;
        private ushort m_ProtocolVersion;
        private ushort m_Command;
        private uint m_Sequence;
        private ushort m_PacketFlag;

        /// <summary>
        /// 协议族
        /// </summary>
        public ProtocolFamily ProtocolFamily
        {
            get { return m_ProtocolFamily; }
            set { m_ProtocolFamily = value; }
        }
        /// <summary>
        /// 协议版本
        /// </summary>
        public ushort ProtocolVersion
        {
            get { return m_ProtocolVersion; }
            set { m_ProtocolVersion = value; }
        }
        /// <summary>
        /// 命令字
        /// </summary>
        public ushort Command
        {
            get { return m_Command; }
            set { m_Command = value; }
        }
        /// <summary>
        /// 序列号
        /// </summary>
        public uint Sequence
        {
            get { return m_Sequence; }
            set { m_Sequence = value; }
        }
        /// <summary>
        /// 包标志
        /// </summary>
        public ushort PacketFlag
        {
            get { return m_PacketFlag; }
            set { m_PacketFlag = value; }
        }

        /// <summary>
        /// 构建包头
        /// </summary>
        /// <param name="ms">工作缓冲区</param>
        /// <param name="start">写偏移</param>
        /// <returns>返回包头实际占用的缓冲区大小</returns>
        public long PutHeader(System.IO.MemoryStream ms, uint start)
        {
            if (ms == null)
            {
                throw new System.ArgumentNullException();
            }
            // Seeking past the end is allowed for a MemoryStream; the write then extends the
            // stream and the gap before start is filled with zeros.
            ms.Seek(start, System.IO.SeekOrigin.Begin);
            byte[] bytes = BitConverter.GetBytes((ushort)m_ProtocolFamily);
            ms.Write(bytes, 0, bytes.Length);

            bytes = BitConverter.GetBytes(m_ProtocolVersion);
            ms.Write(bytes, 0, bytes.Length);

            bytes = BitConverter.GetBytes(m_Command);
            ms.Write(bytes, 0, bytes.Length);

            bytes = BitConverter.GetBytes(m_Sequence);
            ms.Write(bytes, 0, bytes.Length);

            bytes = BitConverter.GetBytes(m_PacketFlag);
            ms.Write(bytes, 0, bytes.Length);
            // Measured from the position after writing, giving 12 for the header (2+2+2+4+2).
            long len = ms.Position - start;

            ms.Flush();
            // The stream is left at 0, not after the header, so the next call must be given its
            // own start.
            ms.Position = 0;

            return len;
        }

        /// <summary>
        /// 解析包头
        /// </summary>
        /// <param name="ms">工作缓冲区</param>
        /// <param name="start">读偏移</param>
        /// <returns>返回包头实际占用的缓冲区大小</returns>
        public long ParseHeader(System.IO.MemoryStream ms, uint start)
        {
            if (ms == null)
            {
                throw new System.ArgumentNullException();
            }
            ms.Seek(start, System.IO.SeekOrigin.Begin);
            // len starts at start and grows by what each Read actually returns, so the result is
            // 12 only when every field was present and smaller if the stream ends early.
            long len = start;

            byte[] bytes = new byte[2];
            len += ms.Read(bytes, 0, bytes.Length);
            m_ProtocolFamily = (ProtocolFamily)BitConverter.ToUInt16(bytes, 0);

            len += ms.Read(bytes, 0, bytes.Length);
            m_ProtocolVersion = BitConverter.ToUInt16(bytes, 0);

            len += ms.Read(bytes, 0, bytes.Length);
            m_Command = BitConverter.ToUInt16(bytes, 0);

            // Arrays are sized to each field; the 2-byte array is shared by the first three fields
            // because each is decoded before the next read.
            bytes = new byte[4];
            len += ms.Read(bytes, 0, bytes.Length);
            m_Sequence = BitConverter.ToUInt32(bytes, 0);

            bytes = new byte[2];
            len += ms.Read(bytes, 0, bytes.Length);
            m_PacketFlag = BitConverter.ToUInt16(bytes, 0);

            ms.Flush();
            ms.Position = 0;

            return len - start;
        }
    }
}
