/*
 * xUnit round-trip checks: each packet type is filled, serialized into a MemoryStream and read
 * into a fresh object built with zero arguments, then its fields are compared. Further tests check
 * that the header sits at the given start offset with the tail byte last, and that both directions
 * refuse a null stream.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;

namespace Solredex.CC.Protocol.Tests
{
    public class PacketTests
    {
        /// <summary>
        /// A new object per call, with non-zero version 3, sequence 77 and flag 5, so header checks
        /// can tell written values from defaults.
        /// </summary>
        private static LoginRequest NewLoginRequest()
        {
            LoginRequest request = new LoginRequest(3, 77, 5);
            request.UserIdentity = "alice";
            request.Password = "secret";
            request.ActiveStatus = 2;
            return request;
        }

        [Fact]
        public void LoginRequestComesBack()
        {
            MemoryStream ms = new MemoryStream();
            long length = NewLoginRequest().Serialize(ms, 0);

            LoginRequest got = new LoginRequest(0, 0, 0);
            // Deserialize must report the same byte count Serialize returned, so both sides cover
            // the whole packet.
            Assert.Equal(length, got.Deserialize(ms, 0));
            Assert.Equal("alice", got.UserIdentity);
            Assert.Equal("secret", got.Password);
            Assert.Equal(2, got.ActiveStatus);
        }

        [Fact]
        public void LoginReplyComesBack()
        {
            LoginReply reply = new LoginReply(3, 78, 0);
            reply.UserIdentity = "alice";
            reply.LocalIP = "127.0.0.1";
            reply.LocalPort = 8001;
            reply.LastLoginIP = "127.0.0.2";
            // Milliseconds are included so the check fails if the time is kept only to whole
            // seconds.
            reply.LastLoginTime = new DateTime(2026, 12, 1, 8, 30, 15, 123);
            MemoryStream ms = new MemoryStream();
            reply.Serialize(ms, 0);

            LoginReply got = new LoginReply(0, 0, 0);
            got.Deserialize(ms, 0);
            Assert.Equal("alice", got.UserIdentity);
            Assert.Equal("127.0.0.1", got.LocalIP);
            Assert.Equal(8001, got.LocalPort);
            Assert.Equal("127.0.0.2", got.LastLoginIP);
            Assert.Equal(reply.LastLoginTime, got.LastLoginTime);
        }

        [Fact]
        public void IMRequestComesBack()
        {
            IMRequest request = new IMRequest(3, 79, 0);
            request.SendUserIdentity = "alice";
            request.ReceiveUserIdentity = "bob";
            request.SendClientVersion = 260;
            request.SendDateTime = new DateTime(2026, 12, 11, 9, 0, 0, 456);
            request.TotalFragments = 3;
            request.FragmentID = 2;
            request.PacketID = 9;
            // UTF-16 bytes of non-ASCII text, matched by Encode below, so the bytes only read
            // correctly if the encoding travels with them.
            request.Message = Encoding.Unicode.GetBytes("你好, bob");
            // A combined style and a pixel unit exercise every part of the font that is checked
            // after the round trip.
            request.FontStyle = new Font("DejaVu Sans", 14, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Pixel);
            request.FontColor = Color.FromArgb(128, 10, 20, 30);
            request.Encode = Encoding.Unicode;
            MemoryStream ms = new MemoryStream();
            request.Serialize(ms, 0);

            IMRequest got = new IMRequest(0, 0, 0);
            got.Deserialize(ms, 0);
            Assert.Equal("alice", got.SendUserIdentity);
            Assert.Equal("bob", got.ReceiveUserIdentity);
            Assert.Equal(260, got.SendClientVersion);
            Assert.Equal(request.SendDateTime, got.SendDateTime);
            Assert.Equal(3, got.TotalFragments);
            Assert.Equal(2, got.FragmentID);
            Assert.Equal(9, got.PacketID);
            Assert.Equal(request.Message, got.Message);
            Assert.Equal("DejaVu Sans", got.FontStyle.FontFamily.Name);
            Assert.Equal(14f, got.FontStyle.Size);
            Assert.Equal(FontStyle.Bold | FontStyle.Italic, got.FontStyle.Style);
            Assert.Equal(GraphicsUnit.Pixel, got.FontStyle.Unit);
            // Packed ARGB values are compared, so how each Color instance was built does not
            // matter.
            Assert.Equal(Color.FromArgb(128, 10, 20, 30).ToArgb(), got.FontColor.ToArgb());
            // Code pages are compared rather than the Encoding instances themselves.
            Assert.Equal(Encoding.Unicode.CodePage, got.Encode.CodePage);
        }

        [Fact]
        public void IMReplyComesBackWithReplyCode()
        {
            IMReply reply = new IMReply(3, 80, 0);
            reply.ReplyCode = 7;
            MemoryStream ms = new MemoryStream();
            reply.Serialize(ms, 0);

            IMReply got = new IMReply(0, 0, 0);
            got.Deserialize(ms, 0);
            Assert.Equal(7, got.ReplyCode);
        }

        [Fact]
        public void HeaderAndTailFrameTheBodyAtAnyStart()
        {
            // The length at offset 0 is the reference; the same packet written at offset 4 must
            // report the same length, so the offset is not counted.
            long own = NewLoginRequest().Serialize(new MemoryStream(), 0);
            MemoryStream ms = new MemoryStream();
            Assert.Equal(own, NewLoginRequest().Serialize(ms, 4));

            PacketHeader header = new PacketHeader();
            header.ParseHeader(ms, 4);
            Assert.Equal(ProtocolFamily.Basic, header.ProtocolFamily);
            Assert.Equal(3, header.ProtocolVersion);
            Assert.Equal(ProtocolCommand.Login, header.Command);
            Assert.Equal(77u, header.Sequence);
            Assert.Equal(5, header.PacketFlag);
            // The byte at 4 + own - 1 is the last one written, the tail, which a login request is
            // expected to set to 0xAA.
            Assert.Equal(0xAA, ms.ToArray()[4 + own - 1]);

            Assert.Equal(own, new LoginRequest(0, 0, 0).Deserialize(ms, 4));
        }

        [Fact]
        public void NullStreamIsRefused()
        {
            // Both directions must throw ArgumentNullException for a null stream.
            Assert.Throws<ArgumentNullException>(() => NewLoginRequest().Serialize(null, 0));
            Assert.Throws<ArgumentNullException>(() => NewLoginRequest().Deserialize(null, 0));
        }
    }
}
