/*
 * Reads meter values end to end. Each test writes the reply table, queues field reads and lets
 * MeterFixture.Run send them over TCP to the fixture's Meter, then checks the decoded values on
 * the Device. Meter.Answer takes the first table line whose prefix starts the request, so specific
 * prefixes come before shorter catch-all lines. The tests share one fixture, so each starts with
 * f.Meters to reset the device list.
 */
using System;
using System.Linq;
using GALMEZA.Counter;
using Xunit;
using static GALMEZA.NetKernel;

namespace GALMEZA.Tests
{
    // чтение параметров счетчика через заглушку
    [Collection("meter")]
    public class ReadTests
    {
        readonly MeterFixture f;
        public ReadTests(MeterFixture f) { this.f = f; }

        /// <summary>
        /// The clock reply is one digit, then hour, minute, second, day, month and two-digit year:
        /// D5142530150324 is 14:25:30 on 2024-03-15, shown as a Friday.
        /// </summary>
        const string Clock = "D\tD5142530150324";

        Device Read(string[] table, params FieldsName[] names)
        {
            f.Table(table);
            // The device is taken before the reads are queued, and it is null when the list is
            // empty.
            Device meter = f.Control.Devices.Count > 0 ? f.Control.Devices[0] : null;
            // The second argument 0 queues the read for Devices[0]; the energy test passes 1 to
            // read the second meter.
            foreach (FieldsName name in names)
                f.Control.SetReadingField(name, 0);
            f.Run();
            return meter;
        }

        /// <summary>
        /// Formats with the current culture, so the expected text follows the test machine's number
        /// format.
        /// </summary>
        static string N(double v, string format) { return v.ToString(format); }

        [Fact]
        public void ClockDstAndTimeJournals()
        {
            f.Meters("T", "A", "12345001");
            // The journal replies use the clock layout after their letter: T1101000010124 is
            // 10:10:00 on 2024-01-01.
            Device m = Read(new[] { Clock, "Z\tZYW", @"\T" + "\tT1101000010124", @"\P" + "\tP2111500020124",
                                    @"\F" + "\tF3120000030124", @"\C" + "\tC4130000040124" },
                FieldsName.дата_время, FieldsName.переход_на_летнее_время, FieldsName.журнал_вскрытия_крышки,
                FieldsName.журнал_включения_питания, FieldsName.журнал_выключения_питания, FieldsName.журнал_коррекции_времени);
            Assert.Equal("14:25:30 Пят. 2024.03.15", m.Time.GetValueFromRead(0));
            Assert.Equal("Вкл. Зима", m.sezon.GetValueFromRead(0));
            Assert.Equal(new DateTime(2024, 1, 1, 10, 10, 0), m.TimeOpen.TimeCounter);
            Assert.Equal(new DateTime(2024, 1, 2, 11, 15, 0), m.TimeON.TimeCounter);
            Assert.Equal(new DateTime(2024, 1, 3, 12, 0, 0), m.timeOFF.TimeCounter);
            Assert.Equal("13:00:00 Чет. 2024.01.04", m.timeCorrect.GetValueFromRead(0));
        }

        [Fact]
        public void EnergyNowDayMonthPhaseAndUsage()
        {
            f.Meters("T", "A", "12345001");
            // A second meter of type 0 is added so that its E reply, read last, fills energyCEO.
            f.Control.AddDevice("12345002", "111111", "111111", "22222", "0", "A");
            f.Control.SetDeviceField();
            Device m = Read(new[] { Clock }, FieldsName.дата_время);
            // For tariff t the table gives current energy t×100000 and reactive t×10000, a 330
            // group of t×90000 and a 331 group of t×80000, and month starts of t×50000 for March
            // and t×40000 for February 2024.
            var table = new[] { "3313\t3313Y0000X00000000000" }.Concat(Enumerable.Range(1, 4).SelectMany(t => new[] {
                string.Format("1{0}\t1{0}{1:00000000}{2:00000000}", "89AB"[t - 1], t * 100000, t * 10000),
                string.Format("330{0}\t330{0}Y{1:00000000}{2:00000000}", t - 1, t * 90000, t * 9000),
                string.Format("331{0}\t331{0}Y{1:00000000}{2:00000000}", t - 1, t * 80000, t * 8000),
                string.Format("0{0}0324\t0{0}{1:00000000}{2:00000000}", "BCDE"[t - 1], t * 50000, 0),
                string.Format("0{0}0224\t0{0}{1:00000000}{2:00000000}", "BCDE"[t - 1], t * 40000, 0) })
                .Concat(new[] { "4510\t4510" + string.Concat(Enumerable.Range(1, 6).Select(i => (i * 1000).ToString("00000000"))),
                                "4511\t4511" + new string('0', 47) + "5", "E\tE00012345" })).ToArray();
            // Two months are read, so both the 0324 and 0224 requests are sent.
            m.energyForMonth.CountMonthForRead = 2;
            Read(table, FieldsName.энергия, FieldsName.энергия_на_начало_суток, FieldsName.энергия_на_начало_месяца, FieldsName.энергия_по_фазам);
            // Queues the energy read for the second meter and sends it in a separate run.
            f.Control.SetReadingField(FieldsName.энергия, 1);
            f.Run();

            // Raw 100000 becomes 100.0. For tariff 2 the usage checked below is derived as
            // follows: 200 now minus 180 today gives 20; 180 minus 160 yesterday gives 20; 160
            // minus March's 100 gives 60; 200 minus 100 gives 100; March's 100 minus February's 80
            // gives 20.
            Assert.Equal(new[] { 100.0, 200, 300, 400 }, m.energy.ListEnergy.Select(e => e.Active));
            Assert.Equal(N(10, "N3"), m.energy.ListEnergy[0].ReactiveS);
            Assert.Equal(new[] { 90.0, 180, 270, 360, 80, 160, 240, 0 }, m.energyBeginDay.ListEnergy.Select(e => e.Active));
            // The first table line wins the 3313 request over the generated line for tariff 4, so
            // the last entry of the day groups gets a malformed reply and is judged wrong with
            // value 0.
            Assert.Equal(StatesResult.Неправильный, m.energyBeginDay.ListEnergy[7].Result);
            // Entry 4 begins the 331 group and is dated the day before the meter clock's 15 March.
            Assert.Equal(new DateTime(2024, 3, 14), m.energyBeginDay.ListEnergy[4].Date);
            Assert.Equal(new[] { 50.0, 100, 150, 200 }, m.energyForMonth.MonthEnergies[0].EnergyM.Select(e => e.Active));
            Assert.Equal(new[] { 40.0, 80, 120, 160 }, m.energyForMonth.MonthEnergies[1].EnergyM.Select(e => e.Active));
            Assert.Equal(new[] { 1.0, 2, 3 }, m.EnergyPhase.ListEnergy.Take(3).Select(e => e.Active));
            Assert.Equal(-0.005, m.EnergyPhase.ListEnergy[5].Reactive, 6);
            Assert.Equal(PhaseSign.Negative, m.EnergyPhase.ListEnergy[5].Sign);
            Assert.Equal(6, m.EnergyPhase.GetSummaA, 6);
            Assert.Equal(14.995, m.EnergyPhase.GetSummaR, 6);
            // сегодня, вчера, с начала месяца до вчера, этот месяц, прошлый месяц
            Assert.Equal(new[] { 20.0, 20, 60, 100, 20 }, m.UsingEnergy[1].usingEnergy.Take(5).Select(e => Math.Round(e.Active, 6)));
            // The body 00012345 reads back without its leading zeros.
            Assert.Equal("12345", f.Control.Devices[1].energyCEO.GetValueFromRead(0));
        }

        [Fact]
        public void PowerCurrentsAndProfileSavedAsCsv()
        {
            Device m = f.Meters("T", "A", "12345001");
            Read(new[] { Clock, "1C\t1C01230010002000300045000100020003", "=L\tL0003E80007D0000BB80001F40003E80005DC" },
                FieldsName.дата_время, FieldsName.мощность, FieldsName.вольт_амперы);
            // A range within the clock's day is accepted; the test expects a range from 1 January
            // to 15 March to be refused and the earlier range kept, as the three half-hours read
            // next show.
            Assert.True(m.profile.SetDateTime(new DateTime(2024, 3, 15, 12, 0, 0), new DateTime(2024, 3, 15, 13, 0, 0)));
            Assert.False(m.profile.SetDateTime(new DateTime(2024, 1, 1), new DateTime(2024, 3, 15)));
            // получас 13:00 отвечает записью апреля
            Read(new string[] { "1E0696\t1E3000064000A000032000B", "1E0698\t1E40000C8001E0000640014", "1E\t1E30000C8001E0000640014" }, FieldsName.профиль_мощности);

            Assert.Equal(N(16 * 0.00078125, "N4"), m.power.GetValueFromRead(0));
            Assert.Equal(N(1.23, "N4"), m.power.GetValueFromRead(3));
            Assert.Equal(N(1000 * 0.00003125, "N4"), m.current.GetValueFromRead(0));
            Assert.Equal(N(1500 * 0.0001953125, "N4"), m.current.GetValueFromRead(5));
            // The 12:00 request matches 1E0696 and the 13:00 request matches 1E0698, while 12:30
            // falls through to the plain 1E line.
            Assert.Equal(new[] { "12:00", "12:30", "13:00" }, m.profile.List.Select(p => p.Time.ToString("HH:mm")));
            Assert.Equal(new[] { N(0.01, "N4"), N(0.02, "N4"), "-" }, m.profile.List.Select(p => p.Result_ImpulseA));
            // The sum leaves out the 13:00 entry, which shows "-": 0.01 + 0.02.
            Assert.Equal(0.03, m.profile.SummaA, 6);

            string file = System.IO.Path.GetFullPath("profile-test.csv");
            m.SaveProfileToCSVFile(file);
            string[] lines = System.IO.File.ReadAllLines(file, System.Text.Encoding.GetEncoding(1251));
            Assert.Equal("Профиль мощности", lines[3]);
            // The CSV, read in code page 1251, has five lines before its rows, with one row per
            // half-hour, and its fourth line is the title.
            Assert.Equal(3, lines.Length - 5);
            Assert.EndsWith(";" + (0.1).ToString(m.profile.format_P) + ";" + (0.11).ToString(m.profile.format_P), lines[5]);

            // получас 13:00 перечитан верно: итог берет его вместо прежней записи
            Read(new string[] { "1E0696\t1E3000064000A000032000B", "1E\t1E30000C8001E0000640014" }, FieldsName.профиль_мощности);
            // 13:00 is now answered by the plain 1E line, so it counts 0.02 like 12:30: 0.01 +
            // 0.02 + 0.02.
            Assert.Equal(0.05, m.profile.SummaA, 6);
        }

        [Fact]
        public void IdentityAndSettings()
        {
            f.Meters("T", "A", "12345001");
            Device m = Read(new[] { "R\tRTA", "24\t2401234567", "23\t23Счетчик тестовый 001", "21\t2112345678",
                                    "26\t26Подстанция 5        ", "28\t281080000010120", "C\tC05", "I\tI0100", "L\tL0250",
                                    "GS\tGT", "1F\t1F5000", "T\tTY1A2B", "^C\t^CA0" },
                FieldsName.версия, FieldsName.версия_микропрограммы, FieldsName.идентификатор, FieldsName.заводской_номер,
                FieldsName.местоположение, FieldsName.дата_выпуска, FieldsName.категория_потребителя, FieldsName.лимит_энергии,
                FieldsName.лимит_мощности, FieldsName.нагрузка, FieldsName.частота_сети, FieldsName.тест_прибора,
                FieldsName.время_задержки_ответа_на_запрос);
            Assert.Equal("Счетчик тестовый 001", m.DeviceName);
            Assert.Equal("12345678", m.SerialNumber);
            Assert.Equal("01.234.567", m.softVersion.GetValueFromRead(0));
            Assert.Equal("Подстанция 5        ", m.locationDevice.GetValueFromRead(0));
            Assert.Equal("08:00:00 Ср. 2020.01.01", m.dateCreate.GetValueFromRead(0));
            Assert.Equal("05", m.category.GetValueFromRead(0));
            Assert.Equal(N(100, "N0"), m.limitEnergy.GetValueFromRead(0));
            Assert.Equal(N(2.5, "N2"), m.limitPowerOne.GetValueFromRead(0));
            Assert.Equal("Телеметрия", m.Loading.GetValueFromRead(0));
            Assert.Equal(N(50, "N2"), m.frequency.GetValueFromRead(0));
            Assert.Equal("Тест пройден КС: 1A2B", m.testPribor.GetValueFromRead(0));
            Assert.Equal("010", m.timeToWait.GetValueFromRead(0));
        }

        [Fact]
        public void TariffSettingsReachTheMeterRecord()
        {
            f.Meters("T", "A", "12345001");
            // 120 comes before 12 and 1501 before 15, so the more specific request is not caught
            // by the shorter prefix.
            Device m = Read(new[] { "43\t4302", "41\t41E4", "<S\t<F", "_S\t_F", "13\t1306", "120\t1200011", "12\t1210003",
                                    "1501\t15190107", "15\t15010101" },
                FieldsName.тарифный_план, FieldsName.назначение_тарифов, FieldsName.однотарифный_режим_по_1,
                FieldsName.однотарифный_режим_по_4, FieldsName.время_индикации, FieldsName.индикация, FieldsName.исключительные_дни);
            Assert.Equal(TarifPlan.OneDay, m.Tarifplan);
            Assert.Equal(TarifPlan.OneDay, m.shedule.Tarifplan);
            Assert.True(m.EnableTarifAssignment);
            Assert.Equal("E4", m.shedule.TarifAssignment);
            Assert.Equal(new[] { 3, 2, 1 }, new[] { m.tarifChange.Пиковая, m.tarifChange.Ночная, m.tarifChange.Полупиковая });
            Assert.Equal("Откл", m.oneTarif_4.GetValueFromRead(0));
            Assert.True(m.shedule.EnableMultiTarif);
            // A DailyTarifs built from (1, 1) alone gives null from TarifsToStr.
            Assert.Null(new Shedule.DailyTarifs(1, 1).TarifsToStr());
            Assert.Equal("06", m.indicationTime.GetValueFromRead(0));
            Assert.Equal(new[] { "Актив энергия 1 тариф", "Сумма актив энергии" }, m.Indication.ListResult[0].ListNameIndication);
            Assert.Equal(new[] { "P A актив", "P B актив" }, m.Indication.ListResult[4].ListNameIndication);
            Assert.Equal(32, m.Weekend.Holidays.Count);
            Assert.Equal("01250107", m.Weekend.ListValueRead[0]);

            // The fifth entry, answered by >1301, is expected to be judged wrong.
            Read(new[] { "B101\tB0700", "F101\tF2200", ">1101\t>0800060L", ">1201\t>1700030M", ">1301\t>1900030X" }, FieldsName.тарифы);
            Assert.Equal(new[] { "01070001", "11220001", "2110800060L01", "3121700030M01" }, m.shedule.ListValueRead.Take(4));
            Assert.Equal(ResultToString(StatesResult.Неправильный), m.shedule.ListValueRead[4]);
        }

        [Fact]
        public void EventJournalMarksGapsAndEmptySlots()
        {
            Device m = f.Meters("T", "A", "12345001");
            // Slots 0 to 3 have their own lines, and every later slot falls through to 10N.
            f.Table("10200\t10Y0005040325061700100403250617", "10201\t10Y0015040325061700200403250617",
                    "10202\t10Y0020040325061700250403250617", "10203\t10Y0005250325061700100403250617", "10\t10N");
            // The field named with 3 fills journal_2.
            f.Control.SetReadingField(FieldsName.журнал_событий_3, 0);
            // ответ неверной длины (пустая ячейка) повторяется до MaxCountRetry раз
            Assert.Equal(3, f.Run().Count(r => r.StartsWith("#0011234510204")));
            var events = m.journal_2.Jevents;
            // The journal holds 32 slots. The test expects slot 3 judged wrong, slot 4 marked as
            // having no event, and the last slot shown as Нет события.
            Assert.Equal(32, events.Count);
            Assert.Equal(new DateTime(2017, 6, 25, 4, 5, 0), events[0].timeStart);
            Assert.Equal(0, events[0].state);
            Assert.Equal(2, events[1].state);
            Assert.Equal(1, events[2].state);
            Assert.Equal(StatesResult.Неправильный, events[3].result);
            Assert.Equal(StatesResult.Нет_События, events[4].result);
            Assert.Equal("Нет события", m.journal_2.ListValueRead[31]);

            // все журналы помечаются для нового показа
            Assert.False(m.journal_0.IsChange);
            // After ReLoadJournal the test expects IsChange set on journal_0 and on journal_15.
            m.ReLoadJournal();
            Assert.True(m.journal_0.IsChange && m.journal_15.IsChange);
        }
    }
}
