/*
 * Writes and reads a single tail byte at a caller-given offset of a MemoryStream, following the
 * same pattern as the header. It seeks to the offset, transfers the field, reports the bytes used
 * and leaves Position at 0.
 */
using System;

namespace Solredex.CC.Protocol
{
    public class PacketTail
    {
        /// <summary>
        /// 包尾标志
        /// </summary>
        private byte m_Tail;

        /// <summary>
        /// 包尾标志
        /// </summary>
        public byte Tail
        {
            get { return m_Tail; }
            set { m_Tail = value; }
        }

        /// <summary>
        /// 构建包尾
        /// </summary>
        /// <param name="ms">工作缓冲区</param>
        /// <param name="start">写偏移</param>
        /// <returns>返回包尾实际占用的缓冲区大小</returns>
        public long PutTail(System.IO.MemoryStream ms, uint start)
        {
            if (ms == null)
            {
                throw new System.ArgumentNullException();
            }
            ms.Seek(start, System.IO.SeekOrigin.Begin);
            ms.WriteByte(m_Tail);
            // One byte is written, so this is 1; if start is past the end, the gap before it is
            // zero-filled.
            long len = ms.Position - start;

            ms.Flush();
            ms.Position = 0;

            return len;
        }

        /// <summary>
        /// 解析包尾
        /// </summary>
        /// <param name="ms">工作缓冲区</param>
        /// <param name="start">读偏移</param>
        /// <returns>返回包尾实际占用的缓冲区大小</returns>
        public long ParseTail(System.IO.MemoryStream ms, uint start)
        {
            if (ms == null)
            {
                throw new System.ArgumentNullException();
            }
            ms.Seek(start, System.IO.SeekOrigin.Begin);
            long len = start;

            byte[] bytes = new byte[1];
            // Read returns 0 at the end of the stream, in which case the result is 0 and m_Tail
            // takes the array's default 0.
            len += ms.Read(bytes, 0, bytes.Length);
            m_Tail = bytes[0];

            ms.Flush();
            ms.Position = 0;

            return len - start;
        }
    }
}
