/*
 * Builds a login request and a message request, serializes each into its own MemoryStream from
 * offset 0, then reads just the header back to learn the command word. By that word it
 * deserializes the bytes into a new object of the matching type and prints what came back.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace Solredex.CC.Protocol.Example
{
    /// <summary>
    /// 构建登录包与消息包，序列化后按包头的命令字解析回来
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // The three constructor arguments end up in the header as protocol version, sequence
            // and packet flag, as the header test shows for 3, 77 and 5; here that is version 1,
            // sequence 100, flag 0.
            LoginRequest login = new LoginRequest(1, 100, 0);
            login.UserIdentity = "alice";
            login.Password = "secret";
            login.ActiveStatus = 1;

            IMRequest message = new IMRequest(1, 101, 0);
            message.SendUserIdentity = "alice";
            message.ReceiveUserIdentity = "bob";
            message.Message = Encoding.UTF8.GetBytes("Hello, bob!");
            message.FontStyle = new Font("DejaVu Sans", 12, FontStyle.Bold);
            // Alpha 200 with pure blue, so a lost alpha channel would show in the printed colour.
            message.FontColor = Color.FromArgb(200, 0, 0, 255);

            foreach (BasicFamily packet in new BasicFamily[] { login, message })
            {
                MemoryStream ms = new MemoryStream();
                long length = packet.Serialize(ms, 0);

                PacketHeader header = new PacketHeader();
                // Only the 12 header bytes are read here; ParseHeader leaves Position at 0, and
                // Deserialize is given its own explicit start anyway.
                header.ParseHeader(ms, 0);
                Console.WriteLine("command {0}, sequence {1}, {2} bytes", header.Command, header.Sequence, length);

                if (header.Command == ProtocolCommand.Login)
                {
                    LoginRequest got = new LoginRequest(0, 0, 0);
                    got.Deserialize(ms, 0);
                    Console.WriteLine("  user {0}, password {1}, status {2}", got.UserIdentity, got.Password, got.ActiveStatus);
                }
                else if (header.Command == ProtocolCommand.Message)
                {
                    IMRequest got = new IMRequest(0, 0, 0);
                    got.Deserialize(ms, 0);
                    Console.WriteLine("  from {0} (version {1}) to {2} at {3:yyyy-MM-dd HH:mm:ss}, fragment {4}/{5}, packet {6}",
                        got.SendUserIdentity, got.SendClientVersion, got.ReceiveUserIdentity, got.SendDateTime, got.FragmentID, got.TotalFragments, got.PacketID);
                    // Message holds raw bytes, so it is decoded with the Encoding carried back in
                    // the packet rather than a fixed one.
                    Console.WriteLine("  message \"{0}\" in {1}", got.Encode.GetString(got.Message), got.Encode.WebName);
                    Console.WriteLine("  font {0} {1}{2} {3}, colour {4}",
                        got.FontStyle.FontFamily.Name, got.FontStyle.Size, got.FontStyle.Unit, got.FontStyle.Style, got.FontColor);
                }
            }
        }
    }
}
