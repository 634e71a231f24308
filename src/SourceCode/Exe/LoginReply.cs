/*
 * Login reply packet with command LoginReply. Its body holds the user identity, local IP, local
 * port, last login IP and last login time. PutBody writes these fields in that order and ParseBody
 * reads them back in the same order. Strings carry a 2-byte UTF-8 length prefix, the port is 2
 * bytes and the time is 8 bytes of ticks.
 */
using System;
using System.Text;

namespace Solredex.CC.Protocol
{
    public class LoginReply : BasicFamily
    {
        /// <summary>
        /// The constructor leaves all three strings null; they must be assigned before Serialize,
        /// because Encoding.GetByteCount throws on null.
        /// </summary>
        private string m_UserIdentity;
        private string m_LocalIP;
        private ushort m_LocalPort;
        private string m_LastLoginIP;
        private DateTime m_LastLoginTime;
        
        /// <summary>
        /// Only the header is filled here; every body field stays at its default until set or
        /// parsed.
        /// </summary>
        public LoginReply(ushort protocolVersion, uint sequence, byte packetFlag)
            : base(protocolVersion, ProtocolCommand.LoginReply, sequence, packetFlag)
        {
        }

        /// <summary>
        /// 用户身份
        /// </summary>
        public string UserIdentity
        {
            get { return m_UserIdentity; }
            set { m_UserIdentity = value; }
        }
        /// <summary>
        /// 本地IP
        /// </summary>
        public string LocalIP
        {
            get { return m_LocalIP; }
            set { m_LocalIP = value; }
        }
        /// <summary>
        /// 本地端口（本地监听可控端口）
        /// </summary>
        public ushort LocalPort
        {
            get { return m_LocalPort; }
            set { m_LocalPort = value; }
        }
        /// <summary>
        /// 最后一次登录IP
        /// </summary>
        public string LastLoginIP
        {
            get { return m_LastLoginIP; }
            set { m_LastLoginIP = value; }
        }
        /// <summary>
        /// 最后一次登录时间
        /// </summary>
        public DateTime LastLoginTime
        {
            get { return m_LastLoginTime; }
            set { m_LastLoginTime = value; }
        }

        protected override long PutBody(System.IO.MemoryStream ms, uint start)
        {
            if (ms == null)
            {
                throw new System.ArgumentNullException();
            }
            ms.Seek(start, System.IO.SeekOrigin.Begin);
            // Each string is written as a ushort byte count followed by its UTF-8 bytes, so a
            // string over 65535 bytes gets a wrong prefix.
            byte[] bytes = BitConverter.GetBytes((ushort)System.Text.Encoding.UTF8.GetByteCount(m_UserIdentity));
            ms.Write(bytes, 0, bytes.Length);
            bytes = System.Text.Encoding.UTF8.GetBytes(m_UserIdentity);
            ms.Write(bytes, 0, bytes.Length);

            bytes = BitConverter.GetBytes((ushort)System.Text.Encoding.UTF8.GetByteCount(m_LocalIP));
            ms.Write(bytes, 0, bytes.Length);
            bytes = System.Text.Encoding.UTF8.GetBytes(m_LocalIP);
            ms.Write(bytes, 0, bytes.Length);

            // Port goes out as 2 bytes in machine byte order, between the two IP strings.
            bytes = BitConverter.GetBytes(m_LocalPort);
            ms.Write(bytes, 0, bytes.Length);

            bytes = BitConverter.GetBytes((ushort)System.Text.Encoding.UTF8.GetByteCount(m_LastLoginIP));
            ms.Write(bytes, 0, bytes.Length);
            bytes = System.Text.Encoding.UTF8.GetBytes(m_LastLoginIP);
            ms.Write(bytes, 0, bytes.Length);

            // Only Ticks is written, so the Kind of LastLoginTime is lost.
            bytes = BitConverter.GetBytes(m_LastLoginTime.Ticks);
            ms.Write(bytes, 0, bytes.Length);

            ms.Flush();
            ms.Position = 0;

            // Measured from start to the end of the stream, like the other PutBody overrides.
            return ms.Length - start;
        }

        protected override long ParseBody(System.IO.MemoryStream ms, uint start)
        {
            if (ms == null)
            {
                throw new System.ArgumentNullException();
            }
            ms.Seek(start, System.IO.SeekOrigin.Begin);
            // Tracks an absolute offset; each Read adds the count it actually returned.
            long len = start;

            ushort slen = 0;
            byte[] bytes = BitConverter.GetBytes(slen);
            len += ms.Read(bytes, 0, bytes.Length);
            slen = BitConverter.ToUInt16(bytes, 0);
            bytes = new byte[slen];
            len += ms.Read(bytes, 0, bytes.Length);
            m_UserIdentity = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

            slen = 0;
            bytes = BitConverter.GetBytes(slen);
            len += ms.Read(bytes, 0, bytes.Length);
            slen = BitConverter.ToUInt16(bytes, 0);
            bytes = new byte[slen];
            len += ms.Read(bytes, 0, bytes.Length);
            m_LocalIP = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

            // The current port only sizes the 2-byte buffer.
            bytes = BitConverter.GetBytes(m_LocalPort);
            len += ms.Read(bytes, 0, bytes.Length);
            m_LocalPort = BitConverter.ToUInt16(bytes, 0);

            slen = 0;
            bytes = BitConverter.GetBytes(slen);
            len += ms.Read(bytes, 0, bytes.Length);
            slen = BitConverter.ToUInt16(bytes, 0);
            bytes = new byte[slen];
            len += ms.Read(bytes, 0, bytes.Length);
            m_LastLoginIP = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

            // DateTime.Now only sizes the 8-byte buffer.
            bytes = BitConverter.GetBytes(DateTime.Now.Ticks);
            len += ms.Read(bytes, 0, bytes.Length);
            long ticksLong = BitConverter.ToInt64(bytes, 0);
            // Ticks from PutBody have the top two bits clear, so FromBinary gives an
            // Unspecified-kind time with the same ticks.
            m_LastLoginTime = DateTime.FromBinary(ticksLong);

            ms.Flush();
            ms.Position = 0;

            // A short buffer makes this smaller than the bytes PutBody wrote, and the tail is then
            // read early.
            return len - start;
        }
    }
}
