/*
 * Opens the write channel on a stub meter and writes values to it, either from the template or
 * given explicitly. The tests check the request bodies sent and each field's AnswerWrite and
 * result. Opened is the common prelude: it answers the open request with 08Y and asserts that
 * writing is allowed. The cases cover Seb exceptional days, a full template write, group and
 * custom-list writes, and address and password changes that the device record then follows. Tests
 * that change the template restore NiNo2T with SetStdData in finally, because the fixture is
 * shared.
 */
using System.Collections.Generic;
using System.Linq;
using GALMEZA.Counter;
using Xunit;
using static GALMEZA.NetKernel;

namespace GALMEZA.Tests
{
    // открытие канала записи и запись значений шаблона
    [Collection("meter")]
    public class WriteTests
    {
        readonly MeterFixture f;
        public WriteTests(MeterFixture f) { this.f = f; }

        Device Opened(string type, string version, params string[] table)
        {
            // The open-channel answer is put in front of the caller's table lines, so each test
            // gets it without listing it.
            f.Table(new[] { "08\t08Y" }.Concat(table).ToArray());
            Device meter = f.Meters(type, version, "12345001");
            meter.openChannel.Password = "111111";
            f.Control.SetReadingField(FieldsName.открыть_закрыть_канал, 0);
            // The open request carries the address 001, the meter's 12345 and the password 111111.
            Assert.Equal("#001123450811111141 -> ~00108YD0", f.Run().Single());
            Assert.True(meter.IsOpenWrite);
            return meter;
        }

        [Fact]
        public void SebExceptionalDaysAreWrittenFromTemplate()
        {
            Device meter = Opened("H", "1", "]W\t]Y");
            // A null value with the last argument true writes from the template. That gives 15
            // requests, one per exceptional day from 010101 to 150101.
            f.Control.SetWritingField(FieldsName.исключительные_дни, 0, null, true);
            var requests = f.Run();
            Assert.Equal(15, requests.Count);
            Assert.StartsWith("#00112345]W010101", requests[0]);
            Assert.StartsWith("#00112345]W150101", requests[14]);
            Assert.Equal("записано", meter.Weekend.AnswerWrite);
        }

        [Fact]
        public void TemplateSettingsWrittenToOneMeter()
        {
            Device m = Opened("T", "A", "K\tKN", "J\tJY", "04\t04Y", "05\t05Y", "G\tGY", "11\t11Y", "00\t00YY", "=K\t=KY000",
                              "0F\t0FY", "06\t064", "01\t01Y", "03\t03Y", "14\t14Y");
            Device template = f.Control.StdDevice;
            // The template schedule is replaced by two entries, so the tariff requests below can
            // be predicted.
            template.shedule.ClearValueFromWrite();
            template.shedule.AddValueToWrite("01070001");
            template.shedule.AddValueToWrite("2110800060L01");
            try
            {
                foreach (FieldsName name in new[] { FieldsName.категория_потребителя, FieldsName.лимит_энергии, FieldsName.лимит_мощности,
                    FieldsName.переход_на_летнее_время, FieldsName.нагрузка, FieldsName.индикация, FieldsName.фиксация_энергии,
                    FieldsName.тарифы, FieldsName.исключительные_дни })
                    f.Control.SetWritingField(name, 0, null, true);
                f.Control.SetWritingField(FieldsName.коррекция_времени, 0, "10", true);
                f.Control.SetWritingField(FieldsName.калибровка_часов, 0, "+05", true);
                f.Control.SetWritingField(FieldsName.скорость_обмена, 0, "4", true);
                // This drops the leading # with the 3-digit address and 5-digit password (9
                // characters) and the 2 characters before " ->". For example, #00112345K0361 has "
                // ->" at index 14, giving Substring(9, 3) = K03.
                var sent = f.Run().Select(r => r.Substring(9, r.IndexOf(" ->") - 11)).ToList();
                Assert.Equal(new[] { "K00", "J000000", "04000000", "05Y", "GT", "1100FFF", "1117FFF" }, sent.Take(7));
                Assert.Equal(24, sent.Count(r => r.StartsWith("0F")));
                // Index 34 is reached after the first 7, the other 3 indication values and the 24
                // fixation requests. Next come the two schedule entries and the first holiday.
                Assert.Equal(new[] { "01001070001", "0300110800060L01", "1401010107" }, sent.Skip(34).Take(3));
                // All 32 holiday entries of the Art template are sent.
                Assert.Equal(32, sent.Count(r => r.StartsWith("14")));
                // The explicit values 10, +05 and 4 for time correction, clock calibration and
                // speed are sent last, in the order they were set.
                Assert.Equal(new[] { "0010", "=K+05", "064" }, sent.Skip(sent.Count - 3));
            }
            finally { f.Control.SetStdData(NameData.NiNo2T); }
            // The category reply KN gives не записано and the result Неправильный.
            Assert.Equal("не записано", m.category.AnswerWrite);
            Assert.Equal(StatesResult.Неправильный, m.category.Result);
            Assert.False(m.category.WriteComplite);
            foreach (Field written in new Field[] { m.limitEnergy, m.limitPowerOne, m.sezon, m.Loading, m.Indication, m.fixingEnergy,
                                                    m.shedule, m.Weekend, m.timeCorrecture, m.calibrationClock })
                Assert.Equal("записано", written.AnswerWrite);
            // ответ без Y и N показывается текстом
            Assert.Equal("064", m.speed.AnswerWrite);
        }

        [Fact]
        public void GroupAndCustomListWrites()
        {
            Opened("T", "A");
            // A second meter sharing the group password 22222 is added, and SetDeviceField is run
            // again.
            f.Control.AddDevice("12345002", "111111", "111111", "22222", "T", "A");
            f.Control.SetDeviceField();
            f.Table("K\tKY");
            // With the last argument false, these writes go out under the group password and
            // expect no answer.
            f.Control.SetWritingField(FieldsName.переход_на_летнее_время, 0, null, false);
            f.Control.SetWritingField(FieldsName.сброс_энергии_в_ноль, 0, null, false);
            f.Control.CustomDevice = new List<int> { 0, 1 };
            f.Control.SetWritingFieldCustom(FieldsName.категория_потребителя, "03", true);
            // The group requests come first, then the custom write of 03, which appears as one
            // addressed request in this run.
            Assert.Equal(new[] { "@22222ZYED -> (no answer)", "@22222@7A -> (no answer)", "#00112345K0361 -> ~001KYB3" }, f.Run());
        }

        // адрес, пароль на чтение, на запись и групповой; запись о счетчике следует за ними
        [Fact]
        public void AddressAndPasswordsFollowTheMeter()
        {
            Device m = Opened("T", "A", "P\tPY", "09\t09Y", "07\t07Y");
            Device template = f.Control.StdDevice;
            template.newAddress.AddValueToWrite("007");
            template.newPassword.AddValueToWrite("54321");
            template.changePasswordWrite.AddValueToWrite("222222");
            template.changePasswordGroup.AddValueToWrite("33333");
            try
            {
                f.Control.SetWritingField(FieldsName.новый_адрес, 0, null, true);
                // The new-address request still goes to 001; only the reply from 007 moves the
                // device record to address 007.
                Assert.Equal("#00112345A0078B\r", f.Answer("~007AY").TransferString);
                Assert.Equal("12345007", m.PasswordAndAddress);

                // The password request then uses the new address, and the record becomes 54321007.
                Assert.Equal("#00712345P5432108 -> ~007PYBE", f.Run().Single());
                Assert.Equal("54321007", m.PasswordAndAddress);

                f.Control.SetWritingField(FieldsName.новый_пароль_на_запись, 0, null, true);
                // The write-password change carries the old 111111 followed by the new 222222.
                Assert.StartsWith("#0075432109111111222222", f.Run().Single());
                f.Control.SetWritingField(FieldsName.новый_групповой_пароль_на_запись, 0, null, true);
                // The group change carries 22222 followed by the new 33333.
                Assert.StartsWith("#00754321072222233333", f.Run().Single());
            }
            finally { f.Control.SetStdData(NameData.NiNo2T); }
            Assert.Equal("222222", m.PasswordOpenChannel);
            Assert.Equal("33333", m.PasswordWriteGroup);
            Assert.Equal("54321007", m.PasswordAndAddress);
            // The schedule's default packet also takes the new group password.
            Assert.Equal("33333", m.shedule.DefaultPack.Address_G);
        }
    }
}
