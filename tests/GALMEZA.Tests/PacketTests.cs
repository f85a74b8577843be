/*
 * Checks Packet on its own: the request frame it builds, its checksum, and how Cheak and Deductive
 * judge a reply set with SetReceiveBytes.
 */
using GALMEZA;
using Xunit;
using static GALMEZA.NetKernel;

namespace GALMEZA.Tests
{
    // кадр запроса, контрольная сумма и разбор ответа (meter 001, password 12345)
    public class PacketTests
    {
        static Packet ReadPacket(string com, int length)
        {
            Packet p = new Packet();
            // Address 001 then password 12345 form the frame head; the length 10 matches the ten
            // characters of ~001RTAF6 with its CR, and an eleven-character reply fails on length.
            p.SetParams("00112345", "00112345", "", "версия", "#", com, true, length, "#", com, true, length, "@", com, 0);
            p.EnableRead = true;
            return p;
        }

        static Packet Answered(string reply)
        {
            Packet p = ReadPacket("R", 10);
            p.PreparationTransfer();
            p.SetReceiveBytes(Packet.encoding.GetBytes(reply), 0, reply.Length);
            p.Cheak();
            return p;
        }

        [Fact]
        public void ReadRequestFrameHasChecksumAndCR()
        {
            Packet p = ReadPacket("R", 10);
            p.PreparationTransfer();
            Assert.Equal("#00112345R05\r", p.TransferString);
            Assert.Equal(StatesResult.Нет_ответа, p.Result);
            // 05 is the byte sum of #00112345R, 517, taken mod 256 and written as two hex digits.
            Assert.Equal("05", new Packet().GenerateCS("#00112345R"));
        }

        /// <summary>
        /// ~001RTA sums to 502, which is F6 mod 256, so F7 is a checksum error; ~002RTA sums to
        /// 503, so F7 is right there and only the address fails; ~001RTAA sums to 567, which is 37,
        /// so only the length fails.
        /// </summary>
        [Theory]
        [InlineData("~001RTAF6\r", StatesResult.Правильный, "Правильный")]
        [InlineData("~001RTAF7\r", StatesResult.Ошибка_КС, "Ошибка КС")]
        [InlineData("~001RTAA37\r", StatesResult.Ошибка_Длины, "Ошибка длины")]
        [InlineData("~002RTAF7\r", StatesResult.Ошибка_Адреса, "Ошибка_Адреса")]
        public void CheakJudgesReply(string reply, StatesResult expected, string text)
        {
            Packet p = Answered(reply);
            Assert.Equal(expected, p.Result);
            Assert.Equal(text, ResultToString(p.Result));
        }

        [Fact]
        public void DeductiveChecksOnlyTheChecksum()
        {
            Packet p = Answered("~001RTAA37\r");
            p.Deductive();
            Assert.Equal(StatesResult.Правильный, p.Result);
            p = Answered("~001RTAA38\r");
            p.Deductive();
            Assert.Equal(StatesResult.Ошибка_КС, p.Result);
        }
    }
}
