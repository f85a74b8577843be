using System.Linq;
using GALMEZA.Counter;
using Xunit;
using static GALMEZA.NetKernel;

namespace GALMEZA.Tests
{
    // C2-C4: поиск, проверка связи и список счетчиков
    [Collection("meter")]
    public class MeterListTests
    {
        readonly MeterFixture f;
        public MeterListTests(MeterFixture f) { this.f = f; }

        [Fact]
        public void SearchFindsAnsweringMetersThenReadsTheirIdentity()
        {
            f.Table("R\tRTA", "23\t23Счетчик тестовый 001", "21\t2112345678");
            f.Stub.Addresses.AddRange(new[] { "001", "002" });
            try
            {
                f.Control.SearchDevice("12345", "111111", "22222", 1, 4);
                Assert.Equal(4, f.Run().Count(r => r.StartsWith("#00312345R")));
                Assert.Equal(new[] { "12345001", "12345002" }, f.Control.Devices.Select(d => d.PasswordAndAddress));
                Assert.Equal(CounterTypeV.T, f.Control.Devices[1].CounterType);
                Assert.Equal(CounterVersion._A, f.Control.Devices[1].CounterVersion);

                f.Control.ReadIdAndSerialNamber();
                f.Run();
            }
            finally { f.Stub.Addresses.Clear(); }
            foreach (Device d in f.Control.Devices)
            {
                Assert.Equal("Счетчик тестовый 001", d.DeviceName);
                Assert.Equal("12345678", d.SerialNumber);
            }
        }
    }
}
