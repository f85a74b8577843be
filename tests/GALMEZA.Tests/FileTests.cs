using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GALMEZA.Counter;
using Xunit;
using static GALMEZA.NetKernel;

namespace GALMEZA.Tests
{
    // файл настроек, экспорт, журнал программы
    [Collection("meter")]
    public class FileTests
    {
        readonly MeterFixture f;
        public FileTests(MeterFixture f) { this.f = f; }

        [Fact]
        public void ConfigurationIsWrittenAndReadBack()
        {
            Manager manager = f.Manager;
            f.Meters("T", "A", "12345001");
            ChannelSetting tcp = manager.T.Setting_tcp;
            IChannel serial = manager.T.GetChannel(ChannelType.serial);
            manager.Server.ListenerIP = "127.0.0.1";
            manager.Server.ListenerPort = 5055;
            tcp.TimeOut = 321.5;
            manager.Save();
            try
            {
                // The configuration goes to ARTSchetchik.cfg in the working directory.
                string cfg = File.ReadAllText("ARTSchetchik.cfg");
                Assert.Contains("GALMEZA.NetKernel+TCPChannel;127.0.0.1;" + f.Port, cfg);
                // Every setting is changed after Save, so the values checked after Load can only
                // come from the file.
                tcp.TimeOut = 1;
                tcp.EnableRetry = false;
                serial.Properties = "GALMEZA.NetKernel+SerialPortChannel;COM7;19200";
                manager.Server.ListenerPort = 1;
                manager.SelectChannel = 3;
                Assert.True(manager.Load());
                Assert.Equal(321.5, tcp.TimeOut);
                Assert.True(tcp.EnableRetry);
                Assert.Equal(5055, manager.Server.ListenerPort);
                Assert.Equal("127.0.0.1", manager.Server.ListenerIP);
                Assert.Equal(1, manager.SelectChannel);
                // The serial channel comes back with the properties it had at Save, not COM7.
                Assert.Equal("GALMEZA.NetKernel+SerialPortChannel;COM1;9600", serial.Properties);
                // The meter list is saved too, in code page 1251: 12345001 splits into read
                // password 12345 and address 001, and the serial number is empty.
                Assert.Equal(new[] { "Счетчик;тип;версия;заводской номер;пароль на чтение;адрес;пароль на запись;групповой пароль",
                                     "Не определен;T;A;;12345;001;111111;22222" },
                    File.ReadAllLines("TempDevices.csv", Encoding.GetEncoding(1251)));
            }
            finally { tcp.TimeOut = 500; }
        }

        [Fact]
        public void MeterDataAndEnergyExportedToTablesAndCsv()
        {
            Device m = f.Meters("T", "A", "12345001");
            Assert.Equal("", ExportData.GetDeviceInfo(m).Rows[0][4]);
            f.Table("D\tD5142530150324", "18\t180012345600007890", "19\t190000100000000200", "1A\t1A0000000000000000", "1B\t1B0000000000000000",
                    "26\t26Подстанция 5        ");
            f.Control.SetReadingField(FieldsName.дата_время, 0);
            f.Control.SetReadingField(FieldsName.местоположение, 0);
            // Energy is read in a second run, after the clock; its row carries the meter time read
            // in the first.
            f.Run();
            f.Control.SetReadingField(FieldsName.энергия, 0);
            f.Run();

            DataTable info = ExportData.GetDeviceInfo(m);
            Assert.Equal(new object[] { "Не определен", null, "TA", "15.03.2024 14:25:30", "Подстанция 5        " },
                info.Rows[0].ItemArray.Select(o => o is DBNull ? null : o));
            DataTable energy = ExportData.GetEnergyParameters(m);
            // The date, then active energy of tariffs 1 to 4, then reactive: 00123456 from reply
            // 18 is 123.456 in column 1, and 00000200 from reply 19 is 0.2 in column 6.
            Assert.Equal(9, energy.Columns.Count);
            Assert.Equal("15.03.2024 14:25:30", energy.Rows[0][0]);
            Assert.Equal((123.456).ToString(), energy.Rows[0][1]);
            Assert.Equal((0.2).ToString(), energy.Rows[0][6]);

            string file = Path.GetFullPath("export-test.csv");
            ExportData.ExportToCsv(file, info, energy);
            string[] lines = File.ReadAllLines(file, Encoding.GetEncoding(1251));
            // Besides one line per data row the file holds four more, the two header lines among
            // them.
            Assert.Equal(info.Rows.Count + energy.Rows.Count + 4, lines.Length);
            Assert.StartsWith("Счетчик;Заводской номер;Версия", lines[0]);
            Assert.StartsWith("Дата;актив энергия T.1", lines[3]);
            Assert.StartsWith("15.03.2024 14:25:30;" + (123.456).ToString(), lines[4]);

            // пары таблиц встают одна за другой: за шириной более широкой таблицы пары
            ExportData.ExportToCsv(file, energy, info, info, info, info);
            string[] head = File.ReadAllLines(file, Encoding.GetEncoding(1251))[0].Split(';');
            // Energy is 9 columns wide and info 5; with one blank column after each, the info
            // headers start at 10 and 16.
            Assert.Equal(new[] { "Счетчик", "Счетчик" }, new[] { head[10], head[16] });
        }

        [Fact]
        public void DataExportTakesTheWholeTable()
        {
            DataTable table = new DataTable();
            table.Columns.Add("a");
            table.Columns.Add("b");
            table.Rows.Add("1", "2");
            DataExport export = new DataExport(table, 2, 3);
            Assert.Same(table, export.grid.DataSource);
            // Column and row are kept as given; maxcol and maxrow are the table's column and row
            // counts.
            Assert.Equal(new[] { 2, 3, 2, 1 }, new[] { export.col, export.row, export.maxcol, export.maxrow });
        }
    }

    // Журнал пишет в тот же файл, что и общий логгер, который запускает Manager
    [Collection("meter")]
    public class LogTests
    {
        [Fact]
        public void MessagesReachHandlerAndFile()
        {
            StdLogger log = new StdLogger();
            log.ProgramVersion = "k5";
            string seen = null;
            // The handler gets the level name and the message text joined.
            log.OnMessage += mes => seen = mes.level + mes.message;
            log.StartSave();
            log.Message(LogLevel.Info, "проверка {0}", 5);
            Assert.Equal("ИНФОРМАЦИЯпроверка 5", seen);
            // With channel logging off, Send messages reach neither the handler nor the file.
            log.EnableChannelReceive = false;
            log.Message(LogLevel.Send, "не пишется");
            Assert.Equal("ИНФОРМАЦИЯпроверка 5", seen);
            log.Close();
            // Gives the closed logger time to finish writing before the file is read.
            Thread.Sleep(200);
            string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "ArtSchetchik.log"));
            Assert.Contains("Start program: version = k5", text);
            Assert.Contains(": ИНФОРМАЦИЯ: проверка 5", text);
            Assert.DoesNotContain("не пишется", text);
            Assert.Contains("Programm close", text);
        }
    }
}
