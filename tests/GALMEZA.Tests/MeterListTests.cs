/*
 * Drives search, the connection test and the device list through the fixture's Manager and its TCP
 * Meter. f.Table sets replies by request prefix, and Stub.Addresses limits which three-digit
 * addresses answer. Each test clears Addresses in a finally block, because the whole meter
 * collection shares the fixture and an empty list lets every address answer.
 */
using System.Linq;
using GALMEZA.Counter;
using Xunit;
using static GALMEZA.NetKernel;

namespace GALMEZA.Tests
{
    // поиск, проверка связи и список счетчиков
    [Collection("meter")]
    public class MeterListTests
    {
        readonly MeterFixture f;
        public MeterListTests(MeterFixture f) { this.f = f; }

        [Fact]
        public void SearchFindsAnsweringMetersThenReadsTheirIdentity()
        {
            // R answers type T version A, 23 the device name and 21 the serial number; these
            // replies do not depend on the address.
            f.Table("R\tRTA", "23\t23Счетчик тестовый 001", "21\t2112345678");
            f.Stub.Addresses.AddRange(new[] { "004", "006" });
            try
            {
                f.Control.SearchDevice("12345", "111111", "22222", 3, 7);
                // Address 005 lies inside the searched range but stays silent, and the test
                // expects its R request four times; only 004 and 006 are added.
                Assert.Equal(4, f.Run().Count(r => r.StartsWith("#00512345R")));
                Assert.Equal(new[] { "12345004", "12345006" }, f.Control.Devices.Select(d => d.PasswordAndAddress));
                Assert.Equal(CounterTypeV.T, f.Control.Devices[1].CounterType);
                Assert.Equal(CounterVersion._A, f.Control.Devices[1].CounterVersion);

                f.Control.ReadIdAndSerialNamber();
                f.Run();
            }
            finally { f.Stub.Addresses.Clear(); }
            // Both found meters get the same name and serial, because the table has one line per
            // request.
            foreach (Device d in f.Control.Devices)
            {
                Assert.Equal("Счетчик тестовый 001", d.DeviceName);
                Assert.Equal("12345678", d.SerialNumber);
            }
        }

        [Fact]
        public void ConnectionTestAddsTheMeterFound()
        {
            f.Table("R\tRTA");
            f.Control.ClearDevice();
            f.Stub.Addresses.Add("005");
            try
            {
                // Address 004 is not in Addresses, so no reply comes back: IsConnectDevice stays
                // false and AddDeviceFromFind adds nothing.
                f.Control.BeginTestConnectDevice("12345", "111111", "22222", 4);
                f.Run();
                Assert.False(f.Control.IsConnectDevice);
                Assert.False(f.Control.AddDeviceFromFind());

                f.Control.BeginTestConnectDevice("12345", "111111", "22222", 5);
                f.Run();
            }
            finally { f.Stub.Addresses.Clear(); }
            Assert.True(f.Control.IsConnectDevice);
            Assert.True(f.Control.AddDeviceFromFind());
            // AddDeviceFromFind clears IsConnectDevice once it has added the meter.
            Assert.False(f.Control.IsConnectDevice);
            Assert.Equal("12345005", f.Control.Devices.Single().PasswordAndAddress);
            Assert.Equal(CounterTypeV.T, f.Control.Devices[0].CounterType);
        }

        [Fact]
        public void MeterListAddSelectSaveAndLoad()
        {
            Device first = f.Meters("T", "A", "12345001", "12345002");
            // A second meter with the same password and address is refused.
            Assert.False(f.Control.AddDevice("12345001", "111111", "111111", "22222", "T", "A"));
            Assert.True(f.Control.AddDevice("54321001", "000000", "000000", "22222", "H", "7"));
            Assert.True(f.Control.Devices[2].IsOpenWrite);
            f.Control.SetDeviceField();
            Assert.True(f.Control.ListOfField.ContainsKey(first.Key(FieldsName.энергия)));
            f.Control.SelectDeviceIndex = 1;
            Assert.Equal("002", f.Control.SelectDevice.Address);
            // A negative index selects the first meter, and an index past the end of the three
            // gives null.
            f.Control.SelectDeviceIndex = -3;
            Assert.Same(first, f.Control.SelectDevice);
            f.Control.SelectDeviceIndex = 5;
            Assert.Null(f.Control.SelectDevice);
            f.Control.SelectDeviceIndex = 0;
            first.DeviceName = "Ввод 1";
            first.SerialNumber = "00000042";

            string file = System.IO.Path.GetFullPath("devices-test.csv");
            Assert.True(f.Control.SaveDevicesToFile(file));
            f.Control.ClearDevice();
            // ClearDevice also empties ListOfField, and an empty list is not saved.
            Assert.Empty(f.Control.ListOfField);
            Assert.False(f.Control.SaveDevicesToFile(file + ".empty"));

            // A trailing line with too few fields is skipped: the read still succeeds, and the
            // fields are registered again.
            System.IO.File.AppendAllText(file, "лишняя;строка\r\n", System.Text.Encoding.GetEncoding(1251));
            Assert.True(f.Control.ReadDevicesFromFile(file));
            Assert.Equal(new[] { "12345001", "12345002", "54321001" }, f.Control.Devices.Select(d => d.PasswordAndAddress));
            Assert.Equal("Ввод 1", f.Control.Devices[0].DeviceName);
            Assert.Equal("00000042", f.Control.Devices[0].SerialNumber);
            Assert.Equal(CounterVersion._7, f.Control.Devices[2].CounterVersion);
            Assert.True(f.Control.ListOfField.ContainsKey(first.Key(FieldsName.энергия)));

            System.IO.File.WriteAllLines(file, new[] { "Счетчик;тип", "a;T;A;1;12345;001;111111;22222" });
            // A file whose only data line is rejected makes the read fail and leaves the list
            // empty, although three meters were loaded before.
            Assert.False(f.Control.ReadDevicesFromFile(file));
            Assert.Empty(f.Control.Devices);
        }
    }
}
