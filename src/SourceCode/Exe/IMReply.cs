/*
 * Reply packet with command MessageReply whose body is a single 2-byte reply code, written and
 * read at the offset BasicFamily passes.
 */
using System;

namespace Solredex.CC.Protocol
{
    public class IMReply : BasicFamily
    {
        /// <summary>
        /// Zero after construction; ParseBody overwrites it.
        /// </summary>
        private ushort m_ReplyCode;

        public IMReply(ushort protocolVersion, uint sequence, byte packetFlag)
            : base(protocolVersion, ProtocolCommand.MessageReply, sequence, packetFlag)
        {
            m_ReplyCode = 0;
        }

        public ushort ReplyCode
        {
            get { return m_ReplyCode; }
            set { m_ReplyCode = value; }
        }

        protected override long PutBody(System.IO.MemoryStream ms, uint start)
        {
            if (ms == null)
            {
                throw new System.ArgumentNullException();
            }
            ms.Seek(start, System.IO.SeekOrigin.Begin);
            // BitConverter uses the machine byte order, so both ends must share it.
            byte[] bytes = BitConverter.GetBytes(m_ReplyCode);
            ms.Write(bytes, 0, bytes.Length);

            ms.Flush();
            ms.Position = 0;

            // The size is measured from start to the end of the whole stream, not from the bytes
            // just written.
            return ms.Length-start;
        }

        protected override long ParseBody(System.IO.MemoryStream ms, uint start)
        {
            if (ms == null)
            {
                throw new System.ArgumentNullException();
            }
            ms.Seek(start, System.IO.SeekOrigin.Begin);
            long len = start;

            // The current value only sizes a 2-byte buffer, and the read overwrites it.
            byte[] bytes = BitConverter.GetBytes(m_ReplyCode);
            len += ms.Read(bytes, 0, bytes.Length);
            m_ReplyCode = BitConverter.ToUInt16(bytes, 0);

            ms.Flush();
            ms.Position = 0;

            // Counts the bytes Read actually returned, so a buffer that ends early yields less
            // than 2.
            return len - start;
        }
    }
}
