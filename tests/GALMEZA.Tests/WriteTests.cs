using System.Linq;
using GALMEZA.Counter;
using Xunit;
using static GALMEZA.NetKernel;

namespace GALMEZA.Tests
{
    // C11: открытие канала записи и запись значений шаблона
    [Collection("meter")]
    public class WriteTests
    {
        readonly MeterFixture f;
        public WriteTests(MeterFixture f) { this.f = f; }

        Device Opened(string type, string version, params string[] table)
        {
            f.Table(new[] { "08\t08Y" }.Concat(table).ToArray());
            Device meter = f.Meters(type, version, "12345001");
            meter.openChannel.Password = "111111";
            f.Control.SetReadingField(FieldsName.открыть_закрыть_канал, 0);
            Assert.Equal("#001123450811111141 -> ~00108YD0", f.Run().Single());
            Assert.True(meter.IsOpenWrite);
            return meter;
        }

        [Fact]
        public void SebExceptionalDaysAreWrittenFromTemplate()
        {
            Device meter = Opened("H", "1", "]W\t]Y");
            f.Control.SetWritingField(FieldsName.исключительные_дни, 0, null, true);
            var requests = f.Run();
            Assert.Equal(15, requests.Count);
            Assert.StartsWith("#00112345]W010101", requests[0]);
            Assert.StartsWith("#00112345]W150101", requests[14]);
            Assert.Equal("записано", meter.Weekend.AnswerWrite);
        }
    }
}
