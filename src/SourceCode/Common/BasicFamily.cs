/*
 * Base for packets of the Basic protocol family: each packet owns a header set to family Basic
 * with the given version, command, sequence and flag, and a tail set to 0xAA. Serialize writes
 * header, then the subclass body via PutBody, then tail; Deserialize reads them back in the same
 * order via ParseHeader, ParseBody and ParseTail. Each part is handed the absolute offset where
 * the previous part ended and returns its size, and both methods return the total size. Both
 * rewind the stream to position 0 when done.
 */
using System;

namespace Solredex.CC.Protocol
{
    public abstract class BasicFamily
    {
        /// <summary>
        /// Header and tail belong to this packet alone; the constructor fills the header, and
        /// Deserialize overwrites both from the buffer.
        /// </summary>
        private PacketHeader m_Header;
        private PacketTail m_Tail;

        /// <summary>
        /// Subclasses pass a byte flag, which widens to this ushort parameter.
        /// </summary>
        public BasicFamily(ushort protocolVersion, ushort command, uint sequence,  ushort packetFlag)
        {           
            m_Header = new PacketHeader();
            m_Tail = new PacketTail();
            m_Header.ProtocolFamily = ProtocolFamily.Basic;
            m_Header.ProtocolVersion = protocolVersion;
            m_Header.Command = command;
            m_Header.Sequence = sequence;
            m_Header.PacketFlag = packetFlag;
            m_Tail.Tail = 0xAA;
        }

        /// <summary>
        /// 解析数据包
        /// </summary>
        /// <param name="ms">工作缓冲区</param>
        /// <param name="start">读偏移</param>
        /// <returns>返回协议族实际占用的缓冲区大小</returns>
        public long Deserialize(System.IO.MemoryStream ms, uint start)
        {
            if (ms == null)
            {
                throw new System.ArgumentNullException();
            }
            ms.Seek(start, System.IO.SeekOrigin.Begin);
            // leng is an absolute offset, not a running size, so each part is told where to start.
            // Example: start 10 and a 12-byte header give a body offset of 22.
            long leng = start;
            //header
            {
                long hLeng = m_Header.ParseHeader(ms, (uint)leng);
                leng += hLeng;
            }
            //body
            {
                // Body parsers reset Position to 0 before returning, so the next part cannot rely
                // on the stream position and needs the explicit offset in leng.
                long bLeng = ParseBody(ms, (uint)leng);
                leng += bLeng;
            }
            //tail
            {
                long tLeng = m_Tail.ParseTail(ms, (uint)leng);
                leng += tLeng;
            }
            ms.Flush();
            ms.Position = 0;
            // leng minus start is the packet size. Example: start 10, header 12, body 2 and tail 1
            // give leng 25 and a result of 15.
            return leng - start;
        }

        // 一般啊，必须是经典基本类型
        protected abstract long PutBody(System.IO.MemoryStream ms, uint start);

        /// <summary>
        /// 构建数据包
        /// </summary>
        /// <param name="ms">工作缓冲区</param>
        /// <param name="start">写偏移</param>
        /// <returns>返回协议族实际占用的缓冲区大小</returns>
        public long Serialize(System.IO.MemoryStream ms, uint start)
        {
            if (ms == null)
            {
                throw new System.ArgumentNullException();
            }
            ms.Seek(start, System.IO.SeekOrigin.Begin);
            // Same offset bookkeeping as Deserialize; the tail is placed after however many bytes
            // PutBody reports.
            long leng = start;
            //header
            {
                long hLeng = m_Header.PutHeader(ms, (uint)leng);
                leng += hLeng;
            }
            //body
            {
                long bLeng = PutBody(ms, (uint)leng);
                leng += bLeng;
            }
            //tail
            {
                long tLeng = m_Tail.PutTail(ms, (uint)leng);
                leng += tLeng;
            }
            ms.Flush();
            ms.Position = 0;
            return leng - start;
        }

        // 一般啊，必须是经典基本类型
        protected abstract long ParseBody(System.IO.MemoryStream ms, uint start);
    }
}
