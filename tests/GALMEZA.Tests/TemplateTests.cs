/*
 * Exercises the NiNo2T standard data on the Art and Seb template devices through the shared
 * "meter" fixture. The first test reads the filled write lists directly, then has a stub meter
 * answer through the fixture's reply table and checks how each reply is compared with the
 * template. The second test saves a template's parameters, reads them into a fresh device, and
 * checks that the values match and a second save gives the same text. It also checks that a bad
 * file is refused and that a single schedule spreads over every day.
 */
using System.IO;
using System.Linq;
using System.Text;
using GALMEZA.Counter;
using Xunit;
using static GALMEZA.NetKernel;

namespace GALMEZA.Tests
{
    // данные шаблона, сравнение ответа с шаблоном, файл параметров прибора
    [Collection("meter")]
    public class TemplateTests
    {
        readonly MeterFixture f;
        public TemplateTests(MeterFixture f) { this.f = f; }

        [Fact]
        public void StdDataFillsBothTemplatesAndRepliesAreCompared()
        {
            // SetStdData rewrites both templates at once, so the expected lists below hold only
            // for the NiNo2T data set.
            f.Control.SetStdData(NameData.NiNo2T);
            Device art = f.Control.StdDevice, seb = f.Control.StdSebDevice;
            Assert.Equal(new[] { "00FFF", "17FFF", "20000", "30003", "4000F" }, art.Indication.ListValueWrite);
            Assert.Equal(new[] { "YNNNYNNNYYY" }, seb.Indication.ListValueWrite);
            Assert.Equal(32, art.Weekend.ListValueWrite.Count);
            Assert.Equal("32010107", art.Weekend.ListValueWrite[31]);
            Assert.Equal(new[] { "010101", "150101" }, new[] { seb.Weekend.ListValueWrite[0], seb.Weekend.ListValueWrite[14] });
            Assert.Equal(12 * 8 * 5, art.shedule.ListValueWrite.Count);
            Assert.Equal("00", art.tarifAreaPlan.ListValueWrite.Single());

            // Each table line pairs a request code with the reply body the stub sends back,
            // separated by a tab.
            f.Table("C\tC00", "Z\tZNW", "I\tI0000", "GS\tGP");
            Device m = f.Meters("T", "A", "12345001");
            foreach (FieldsName name in new[] { FieldsName.категория_потребителя, FieldsName.переход_на_летнее_время,
                                                FieldsName.лимит_энергии, FieldsName.нагрузка })
                f.Control.SetReadingField(name, 0);
            f.Run();
            // The category reply C00 matches the template value 00, so the field is marked as
            // tested with a true result.
            Assert.True(m.category.IsTest);
            Assert.Equal(new[] { Field.verno }, m.category.CompareResult);
            // The summer-time reply ZNW gives a false comparison, and this field is not flagged as
            // tested.
            Assert.False(m.sezon.IsTest);
            Assert.Equal(new[] { Field.lozhno }, m.sezon.CompareResult);
            Assert.True(m.limitEnergy.IsTest);
            // The load reply GP is shown as the text Поверка rather than being counted as a test.
            Assert.Equal("Поверка", m.Loading.GetValueFromRead(0));
            Assert.False(m.Loading.IsTest);
        }

        [Theory]
        [InlineData(DeviceClass.Art)]
        [InlineData(DeviceClass.Seb)]
        public void ParameterFileGivesTheSameWriteValues(DeviceClass cls)
        {
            f.Control.SetStdData(NameData.NiNo2T);
            Device template = cls == DeviceClass.Art ? f.Control.StdDevice : f.Control.StdSebDevice;
            // A full path is used so the later saves and rewrites all land in the same folder.
            string file = Path.GetFullPath("params-" + cls + ".txt");
            template.SaveParamsToFile(file);

            // The fresh device gets placeholder address and password values, so only the file can
            // supply template values.
            Device loaded = new Device(cls, "1", "0", "0", "0", "0", "0");
            Assert.True(loaded.ReadParamsFromFile(file));
            foreach (Field field in template.GetListField)
                Assert.Equal(field.ListValueWrite, loaded.GetListField.First(l => l.Name == field.Name).ListValueWrite);
            Assert.Equal(1, loaded.Weekend.Holidays[0].Day);
            Assert.Equal("Январь", loaded.Weekend.Holidays[0].Month);

            string again = Path.GetFullPath("params-again.txt");
            loaded.SaveParamsToFile(again);
            // Saving what was just loaded must reproduce the first file line for line.
            Assert.Equal(File.ReadAllLines(file), File.ReadAllLines(again));

            // This two-line file is refused, and the category value loaded earlier stays 00.
            File.WriteAllLines(again, new[] { "[Data file]", "категория_потребителя;07" });
            Assert.False(loaded.ReadParamsFromFile(again));
            Assert.Equal("00", loaded.category.ListValueWrite.Single());

            // единое расписание на весь год расходится по всем дням
            File.WriteAllLines(again, new[] { File.ReadLines(file).First(), "тарифный_план;02", "тарифы;01070001;11220001" },
                               Encoding.GetEncoding(1251));
            // The header line is copied from the saved file and the text is written in code page
            // 1251; the one schedule entry then gives zones starting at hours 7 and 22 on every
            // day.
            Assert.True(loaded.ReadParamsFromFile(again));
            Assert.All(loaded.shedule.Tarifs, day => Assert.Equal(new[] { 7, 22 }, day.zones.Select(z => z.Hour)));
        }
    }
}
