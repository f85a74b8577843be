/*
 * Feeds replies straight to ControlDevice without the TCP line. Reply empties the send queue and
 * queues one field read for device 0. MeterFixture.Answer then takes that packet, adds the
 * checksum and CR to the given body and passes it to FindAndComputing, after which the test reads
 * the decoded field.
 */
using GALMEZA.Counter;
using Xunit;
using static GALMEZA.NetKernel;

namespace GALMEZA.Tests
{
    // Разбор ответа полем прибора (версия, часы), как его передает трансивер
    [Collection("meter")]
    public class ControlDeviceTests
    {
        readonly MeterFixture f;
        public ControlDeviceTests(MeterFixture f) { this.f = f; }

        void Reply(FieldsName name, string body)
        {
            // Emptying the queue first makes Answer fetch the packet queued here, not one left by
            // an earlier test.
            SendQueuePacks.Clear();
            f.Control.SetReadingField(name, 0);
            f.Answer("~001" + body);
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

            // Hour 25 is out of range, so the whole clock reading is judged wrong.
            Reply(FieldsName.дата_время, "D5252530150324");
            Assert.Equal(StatesResult.Неправильный, meter.Time.Result);
            Assert.Equal("Неправильный", meter.Time.GetValueFromRead(0));
        }
    }
}
