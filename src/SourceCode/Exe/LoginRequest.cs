/*
 * Login packet with command Login. Its body is the user identity and the password, each as a
 * 2-byte UTF-8 byte count followed by the bytes, then one status byte. ParseBody reads the fields
 * back in the same order.
 */
using System;
using System.Text;

namespace Solredex.CC.Protocol
{
    public class LoginRequest: BasicFamily
    {
        private string m_UserIdentity;
        /// <summary>
        /// Like the identity, this stays null until assigned and must be set before Serialize.
        /// </summary>
        private string m_Password;
        private byte m_ActiveStatus;

        /// <summary>
        /// Body fields are left at their defaults: null strings and status 0.
        /// </summary>
        public LoginRequest(ushort protocolVersion, uint sequence, byte packetFlag)
            : base(protocolVersion, ProtocolCommand.Login, sequence, packetFlag)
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
        /// 用户密码
        /// </summary>
        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }
        /// <summary>
        /// 客户本地在线状态
        /// </summary>
        public byte ActiveStatus
        {
            get { return m_ActiveStatus; }
            set { m_ActiveStatus = value; }
        }

        protected override long PutBody(System.IO.MemoryStream ms, uint start)
        {
            if (ms == null)
            {
                throw new System.ArgumentNullException();
            }
            ms.Seek(start, System.IO.SeekOrigin.Begin);
            // The prefix is the UTF-8 byte count cast to ushort; for example, "abc" gives prefix 3
            // and 3 bytes, 5 in all.
            byte[] bytes = BitConverter.GetBytes((ushort)System.Text.Encoding.UTF8.GetByteCount(m_UserIdentity));
            ms.Write(bytes, 0, bytes.Length);
            bytes = System.Text.Encoding.UTF8.GetBytes(m_UserIdentity);
            ms.Write(bytes, 0, bytes.Length);

            bytes = BitConverter.GetBytes((ushort)System.Text.Encoding.UTF8.GetByteCount(m_Password));
            ms.Write(bytes, 0, bytes.Length);
            bytes = System.Text.Encoding.UTF8.GetBytes(m_Password);
            ms.Write(bytes, 0, bytes.Length);

            // The status is the final byte of the body.
            bytes = new byte[1]; 
            bytes[0] = m_ActiveStatus;
            ms.Write(bytes, 0, bytes.Length);

            ms.Flush();
            ms.Position = 0;

            // Measured from start to the end of the stream, not from the bytes just written.
            return ms.Length - start;
        }

        /// <summary>
        /// Reads the two prefixed strings and the status byte in write order, starting at the
        /// offset given by BasicFamily.
        /// </summary>
        protected override long ParseBody(System.IO.MemoryStream ms, uint start)
        {
            if (ms == null)
            {
                throw new System.ArgumentNullException();
            }
            ms.Seek(start, System.IO.SeekOrigin.Begin);
            long len = start;

            ushort slen = 0;
            byte[] bytes = BitConverter.GetBytes(slen);
            len += ms.Read(bytes, 0, bytes.Length);
            slen = BitConverter.ToUInt16(bytes, 0);
            // A prefix of 0 gives an empty array, which decodes to an empty string.
            bytes = new byte[slen];
            len += ms.Read(bytes, 0, bytes.Length);
            m_UserIdentity = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

            slen = 0;
            bytes = BitConverter.GetBytes(slen);
            len += ms.Read(bytes, 0, bytes.Length);
            slen = BitConverter.ToUInt16(bytes, 0);
            bytes = new byte[slen];
            len += ms.Read(bytes, 0, bytes.Length);
            m_Password = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

            bytes = new byte[1];
            len += ms.Read(bytes, 0, bytes.Length);
            m_ActiveStatus = bytes[0];

            ms.Flush();
            ms.Position = 0;

            // Example: identity "abc", password "xy" and one status byte give 2+3+2+2+1 = 10.
            return len - start;
        }
    }
}
