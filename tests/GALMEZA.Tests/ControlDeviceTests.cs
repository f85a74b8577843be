using GALMEZA.Counter;
using Xunit;
using static GALMEZA.NetKernel;

namespace GALMEZA.Tests
{
    // Разбор ответа полем прибора, как это делает трансивер (issue 3)
    [Collection("meter")]
    public class ControlDeviceTests
    {
        readonly MeterFixture f;
        public ControlDeviceTests(MeterFixture f) { this.f = f; }

        Packet Reply(FieldsName name, string body)
        {
            SendQueuePacks.Clear();
            f.Control.SetReadingField(name, 0);
            Packet p;
            Assert.True(SendQueuePacks.Fetch(out p, 100.0));
            string reply = "~001" + body;
            reply += p.GenerateCS(reply) + "\r";
            p.SetReceiveBytes(Packet.encoding.GetBytes(reply), 0, reply.Length);
            p.Cheak();
            Assert.True(f.Control.FindAndComputing(p));
            return p;
        }

        [Fact]
        public void VersionReplyGivesTypeAndVersion()
        {
            Device meter = f.Meters("T", "A", "12345001");
            Reply(FieldsName.версия, "RTA");
            Assert.Equal(StatesResult.Правильный, meter.version.Result);
            Assert.Equal("T", meter.version.GetValueFromRead(3));
            Assert.Equal("A", meter.version.GetValueFromRead(4));
        }

        [Fact]
        public void ClockReplyIsCheckedForRange()
        {
            Device meter = f.Meters("T", "A", "12345001");
            Reply(FieldsName.дата_время, "D5142530150324");
            Assert.Equal("14:25:30 Пят. 2024.03.15", meter.Time.GetValueFromRead(0));
            Assert.Equal(new System.DateTime(2024, 3, 15, 14, 25, 30), meter.Time.TimeCounter);

            Reply(FieldsName.дата_время, "D5252530150324");
            Assert.Equal(StatesResult.Неправильный, meter.Time.Result);
            Assert.Equal("Неправильный", meter.Time.GetValueFromRead(0));
        }
    }
}
