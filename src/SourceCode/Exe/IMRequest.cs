/*
 * Chat message packet with command Message. PutBody writes the sender and receiver ids as
 * length-prefixed UTF-8, the client version, the send time as ticks, three single bytes for the
 * fragment count, fragment id and packet id, then the length-prefixed message bytes and a
 * length-prefixed font block. ParseBody reads the same fields in the same order. The private
 * FontStyleFlag property packs the font, color and encoding into that block on write and rebuilds
 * them from it on read.
 */
using System;
using System.Text;

namespace Solredex.CC.Protocol
{
    public class IMRequest: BasicFamily
    {
        /// <summary>
        /// Font, color and encoding are never written on their own; they go out only through
        /// FontStyleFlag.
        /// </summary>
        System.Drawing.Font m_FontStyle;
        System.Drawing.Color m_FontColor;
        /// <summary>
        /// Only this encoding's code page is sent; Message is sent as the raw bytes the caller
        /// supplies.
        /// </summary>
        System.Text.Encoding m_Encode;

        /// <summary>
        /// 本地发送者用户Id
        /// </summary>
        private string m_SendUserIdentity;
        /// <summary>
        /// 网络接受者用户Id
        /// </summary>
        private string m_ReceiveUserIdentity;
        /// <summary>
        /// 本地版本号
        /// </summary>
        private ushort m_SendClientVersion;
        /// <summary>
        /// 分包总数
        /// </summary>
        private byte m_TotalFragments;
        /// <summary>
        /// 分包ID
        /// </summary>
        private byte m_FragmentID;
        /// <summary>
        /// 包ID
        /// </summary>
        private byte m_PacketID;
        /// <summary>
        /// 发送时间
        /// </summary>
        private DateTime m_SendDateTime;
        /// <summary>
        /// 消息内容
        /// </summary>
        private byte[] m_Message;


        /// <summary>
        /// Defaults are version equal to the protocol version, one fragment, ids 0, the current
        /// local time, a 12-point serif black font and UTF-8. Message starts null and must be set
        /// before Serialize, because PutBody reads its Length.
        /// </summary>
        public IMRequest(ushort protocolVersion, uint sequence, byte packetFlag)
            : base(protocolVersion, ProtocolCommand.Message, sequence, packetFlag)
        {
            m_SendUserIdentity = string.Empty;
            m_ReceiveUserIdentity = string.Empty;
            m_SendClientVersion = protocolVersion;
            m_TotalFragments = 1;
            m_FragmentID = 0;
            m_PacketID = 0;
            m_SendDateTime = DateTime.Now;
            m_Message = null;
            m_FontStyle = new System.Drawing.Font(System.Drawing.FontFamily.GenericSerif, 12);
            m_FontColor = System.Drawing.Color.Black;
            m_Encode = System.Text.Encoding.UTF8;
        }

        /// <summary>
        /// 本地发送者用户Id
        /// </summary>
        public string SendUserIdentity
        {
            get { return m_SendUserIdentity; }
            set { m_SendUserIdentity = value; }
        }
        /// <summary>
        /// 网络接受者用户Id
        /// </summary>
        public string ReceiveUserIdentity
        {
            get { return m_ReceiveUserIdentity; }
            set { m_ReceiveUserIdentity = value; }
        }
        /// <summary>
        /// 本地版本号
        /// </summary>
        public ushort SendClientVersion
        {
            get { return m_SendClientVersion; }
            set { m_SendClientVersion = value; }
        }
        /// <summary>
        /// 分包总数
        /// </summary>
        public byte TotalFragments
        {
            get { return m_TotalFragments; }
            set { m_TotalFragments = value; }
        }
        /// <summary>
        /// 分包ID
        /// </summary>
        public byte FragmentID
        {
            get { return m_FragmentID; }
            set { m_FragmentID = value; }
        }
        /// <summary>
        /// 包ID
        /// </summary>
        public byte PacketID
        {
            get { return m_PacketID; }
            set { m_PacketID = value; }
        }
        /// <summary>
        /// 发送时间
        /// </summary>
        public DateTime SendDateTime
        {
            get { return m_SendDateTime; }
            set { m_SendDateTime = value; }
        }
        /// <summary>
        /// 消息内容
        /// </summary>
        public byte[] Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }

        public System.Drawing.Font FontStyle
        {
            get { return m_FontStyle; }
            set { m_FontStyle = value; }
        }

        public System.Drawing.Color FontColor
        {
            get { return m_FontColor; }
            set { m_FontColor = value; }
        }

        public System.Text.Encoding Encode
        {
            get { return m_Encode; }
            set { m_Encode = value; }
        }


        #region FontStyleFlag
        /// <summary>
        /// Style	4(bit)
        /// Size	8(bit)
        /// Unit	4(bit)
        /// BGR		3*8(bit)
        /// Alpha	8(bit)
        /// 字符编码	16(bit)
        /// name	...
        /// </summary>
        private byte[] FontStyleFlag
        {
            // Returns a new array on every read. Example: Bold (1), size 12 and GraphicsUnit.Point
            // (3) pack as 1, then 12 shifted left 4 bits gives 0xC1, then 3 shifted left 12 bits
            // gives 0x30C1. Size is cast to an integer and kept mod 256, so 12.5 travels as 12.
            get
            {
                System.IO.MemoryStream mems = new System.IO.MemoryStream();

                uint tmp = 0;
                tmp |= (uint)m_FontStyle.Style & 0x0fu;
                tmp |= ((uint)m_FontStyle.Size & 0xffu) << 4;
                tmp |= ((uint)m_FontStyle.Unit & 0x0fu) << 12;
                byte[] bytes = BitConverter.GetBytes((ushort)tmp);
                mems.Write(bytes, 0, bytes.Length);

                tmp = 0;
                // Color goes into one 32-bit word with blue in the low byte and alpha in the high
                // byte.
                tmp |= (m_FontColor.B&0xffu);
                tmp |= (m_FontColor.G&0xffu) << 8;
                tmp |= (m_FontColor.R&0xffu) << 16;
                tmp |= (m_FontColor.A&0xffu) << 24;
                bytes = BitConverter.GetBytes(tmp);
                mems.Write(bytes, 0, bytes.Length);

                // The code page is cut to 16 bits; UTF-8's 65001 fits.
                bytes = BitConverter.GetBytes((ushort)m_Encode.CodePage);
                mems.Write(bytes, 0, bytes.Length);

                // The family name has no length prefix and runs to the end of the block, so it
                // must stay the last field.
                bytes = System.Text.Encoding.UTF8.GetBytes(m_FontStyle.FontFamily.Name);
                mems.Write(bytes, 0, bytes.Length);

                return mems.ToArray();
            }
            // Reverses the getter. Example: 0x30C1 gives style 0x1, size (0x30C1 >> 4) & 0xFF = 12
            // and unit 3. A size of 0 becomes 8, since the Font constructor needs a positive size.
            set
            {
                System.IO.MemoryStream mems = new System.IO.MemoryStream(value);
                mems.Position = 0;
                
                uint tmp = 0;
                byte[] bytes = BitConverter.GetBytes((ushort)tmp);
                mems.Read(bytes, 0, bytes.Length);
                tmp = BitConverter.ToUInt16(bytes, 0);
                uint style = (tmp & 0x0fu);
                float size = (tmp >> 4) & 0xffu;
                uint unit = (tmp >> 12) & 0x0fu;

                tmp = 0;
                bytes = BitConverter.GetBytes(tmp);
                mems.Read(bytes, 0, bytes.Length);
                tmp = BitConverter.ToUInt32(bytes, 0);
                byte blue = Convert.ToByte(tmp & 0xff);
                byte green = Convert.ToByte((tmp >> 8) & 0xff);
                byte red = Convert.ToByte((tmp >> 16) & 0xff);
                byte alpha = Convert.ToByte((tmp >> 24) & 0xff);
                m_FontColor = System.Drawing.Color.FromArgb(alpha, red, green, blue);

                // Reuses a 2-byte buffer built from the low half of the color word; the read
                // overwrites its contents.
                bytes = BitConverter.GetBytes((ushort)tmp);
                mems.Read(bytes, 0, bytes.Length);
                tmp = BitConverter.ToUInt16(bytes, 0);
                m_Encode = System.Text.Encoding.GetEncoding((int)tmp);

                // Everything after the 8 fixed bytes is taken as the family name.
                bytes = new byte[mems.Length - mems.Position];
                mems.Read(bytes, 0, bytes.Length);
                m_FontStyle = new System.Drawing.Font(System.Text.Encoding.UTF8.GetString(bytes), size <= 0 ? 8.0f : size, (System.Drawing.FontStyle)style, (System.Drawing.GraphicsUnit)unit);
            }
        }
        #endregion

        /// <summary>
        /// Message字节流构成：
        /// |-------------------------------------------------------------------|
        /// | 发送用户ID	| 接收用户ID	| 发送端版本号	| 消息发送时间		| 分包总数 | 分包ID | 包ID |  消息长度	| 消息内容 | 消息格式描述 |
        /// | variableCount	| variableCount	| 	2			| 	8		| 	1    | 	1   | 1   | 	 2		| ...	   | ...          |
        /// |-------------------------------------------------------------------|
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        protected override long PutBody(System.IO.MemoryStream ms, uint start)
        {
            if (ms == null)
            {
                throw new System.ArgumentNullException();
            }
            ms.Seek(start, System.IO.SeekOrigin.Begin);
            // Each string is prefixed with its UTF-8 byte count cast to ushort, so the prefix is
            // correct only up to 65535 bytes.
            byte[] bytes = BitConverter.GetBytes((ushort)System.Text.Encoding.UTF8.GetByteCount(m_SendUserIdentity));
            ms.Write(bytes, 0, bytes.Length);
            bytes = System.Text.Encoding.UTF8.GetBytes(m_SendUserIdentity);
            ms.Write(bytes, 0, bytes.Length);

            bytes = BitConverter.GetBytes((ushort)System.Text.Encoding.UTF8.GetByteCount(m_ReceiveUserIdentity));
            ms.Write(bytes, 0, bytes.Length);
            bytes = System.Text.Encoding.UTF8.GetBytes(m_ReceiveUserIdentity);
            ms.Write(bytes, 0, bytes.Length);

            bytes = BitConverter.GetBytes(m_SendClientVersion);
            ms.Write(bytes, 0, bytes.Length);

            // Only Ticks is written, so the DateTimeKind is not carried.
            bytes = BitConverter.GetBytes(m_SendDateTime.Ticks);
            ms.Write(bytes, 0, bytes.Length);

            bytes = new byte[1]; 
            bytes[0] = m_TotalFragments;
            ms.Write(bytes, 0, bytes.Length);

            bytes = new byte[1]; 
            bytes[0] = m_FragmentID;
            ms.Write(bytes, 0, bytes.Length);

            bytes = new byte[1]; 
            bytes[0] = m_PacketID;
            ms.Write(bytes, 0, bytes.Length);

            // Message length has the same 16-bit prefix limit as the id strings.
            bytes = BitConverter.GetBytes((ushort)m_Message.Length);
            ms.Write(bytes, 0, bytes.Length);
            ms.Write(m_Message, 0, m_Message.Length);

            // FontStyleFlag is rebuilt on each access, here once for the length and twice more for
            // the write.
            bytes = BitConverter.GetBytes((ushort)FontStyleFlag.Length);
            ms.Write(bytes, 0, bytes.Length);
            ms.Write(FontStyleFlag, 0, FontStyleFlag.Length);

            ms.Flush();
            ms.Position = 0;
            
            // Returns the stream's length minus start, not a count of the bytes just written.
            return ms.Length - start;
        }

        protected override long ParseBody(System.IO.MemoryStream ms, uint start)
        {
            if (ms == null)
            {
                throw new System.ArgumentNullException();
            }
            ms.Seek(start, System.IO.SeekOrigin.Begin);
            // len starts at the absolute offset and adds each Read's actual count; the difference
            // from start is returned.
            long len = start;

            ushort slen = 0;
            byte[] bytes = BitConverter.GetBytes(slen);
            len += ms.Read(bytes, 0, bytes.Length);
            slen = BitConverter.ToUInt16(bytes, 0);
            bytes = new byte[slen];
            len += ms.Read(bytes, 0, bytes.Length);
            m_SendUserIdentity = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

            slen = 0;
            bytes = BitConverter.GetBytes(slen);
            len += ms.Read(bytes, 0, bytes.Length);
            slen = BitConverter.ToUInt16(bytes, 0);
            bytes = new byte[slen];
            len += ms.Read(bytes, 0, bytes.Length);
            m_ReceiveUserIdentity = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

            bytes = BitConverter.GetBytes(m_SendClientVersion);
            len += ms.Read(bytes, 0, bytes.Length);
            m_SendClientVersion = BitConverter.ToUInt16(bytes, 0);

            // DateTime.Now only sizes an 8-byte buffer, and the read overwrites it.
            bytes = BitConverter.GetBytes(DateTime.Now.Ticks);
            len += ms.Read(bytes, 0, bytes.Length);
            long ticksLong = BitConverter.ToInt64(bytes, 0);
            // Real tick values never set the top two bits, so FromBinary gives the same ticks with
            // Unspecified kind.
            m_SendDateTime = DateTime.FromBinary(ticksLong);

            bytes = new byte[1];
            len += ms.Read(bytes, 0, bytes.Length);
            m_TotalFragments = bytes[0];

            bytes = new byte[1];
            len += ms.Read(bytes, 0, bytes.Length);
            m_FragmentID = bytes[0];

            bytes = new byte[1];
            len += ms.Read(bytes, 0, bytes.Length);
            m_PacketID = bytes[0];

            slen = 0;
            bytes = BitConverter.GetBytes(slen);
            len += ms.Read(bytes, 0, bytes.Length);
            slen = BitConverter.ToUInt16(bytes, 0);
            m_Message = new byte[slen];
            len += ms.Read(m_Message, 0, m_Message.Length);

            slen = 0;
            bytes = BitConverter.GetBytes(slen);
            len += ms.Read(bytes, 0, bytes.Length);
            slen = BitConverter.ToUInt16(bytes, 0);
            bytes = new byte[slen];
            len += ms.Read(bytes, 0, bytes.Length);
            // Assigning through the setter rebuilds m_FontStyle, m_FontColor and m_Encode from the
            // received block.
            FontStyleFlag = bytes;

            ms.Flush();
            ms.Position = 0;

            return len - start;
        }
    }
}
