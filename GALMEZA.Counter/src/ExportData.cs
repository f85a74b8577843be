/*
 * Builds and exports a metering device's data: containers for per-tariff and per-phase energy
 * values, a routine that fills a Device's fields with a fixed default setup and queues it for
 * writing, export of device readings into DataTables, and export of DataTables to a
 * semicolon-separated file. StdData.SetData clears every field's pending writes, queues fixed
 * values, indication and holiday lists, and calls SetShedule to queue the tariff plan and daily
 * zones. GetEnergyParameters builds a nine-column table, and three helpers then append rows to it
 * in turn, so their call order fixes the row layout. ExportToCsv places the tables in pairs on a
 * string grid and then writes the grid line by line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.IO;

namespace GALMEZA.Counter
{
    public class EMT
    {
        public int tarif;

        public List<EM> usingEnergy = new List<EM>();

        public EMT(int tarif, string valueFormat)
        {
            this.tarif = tarif;

            // The list gets 3 × 9 = 27 entries, and each one starts at zero with state Правильный
            // and with the tariff and format given to the constructor.
            int countEM = 3;
            countEM *= 9;

            for (int i = 0; i < countEM; i++)
            {
                EM em = new EM(this.tarif, 0, 0, valueFormat,
                    NetKernel.StatesResult.Правильный);

                usingEnergy.Add(em);
            }
        }
    }
    /// <summary>
    /// Groups three EM values for phases A, B and C that share one tariff and one sign; the
    /// constructor fills each with zeros, format "N0" and state Правильный, and ListPhase always
    /// has three entries.
    /// </summary>
    public class EPhaseItem
    {
        public int Tarif;
        private EM[] listPhase = new EM[3];

        public EM[] ListPhase
        {
            get { return listPhase; }
        }
        public EPhaseItem(int tarif, PhaseSign sign)
        {
            this.Tarif = tarif;

            listPhase[0] = new EM(this.Tarif, 0, 0, PhaseType.A, sign, "N0",
                NetKernel.StatesResult.Правильный);

            listPhase[1] = new EM(this.Tarif, 0, 0, PhaseType.B, sign, "N0",
                NetKernel.StatesResult.Правильный);

            listPhase[2] = new EM(this.Tarif, 0, 0, PhaseType.C, sign, "N0",
                NetKernel.StatesResult.Правильный);
        }
        /// <summary>
        /// Replaces all three phases at once; a call with null or with any count other than three
        /// is ignored. The params array itself is stored, so an array passed in directly stays
        /// shared with the caller.
        /// </summary>
        public void Add(params EM[] e)
        {
            if (e != null && e.Length == 3)
            {
                listPhase = e;
            }
        }
    }
    /// <summary>
    /// Pairs two EPhaseItem groups for one index and date: SignList[0] holds the positive-sign
    /// phases and SignList[1] the negative-sign ones, both built with the tariff passed to the
    /// constructor.
    /// </summary>
    public class KvantEnergy
    {
        public int Tarif;
        private EPhaseItem[] signList = new EPhaseItem[2];
        public int index;
        public DateTime date;

        public EPhaseItem[] SignList
        {
            get { return signList; }
        }
        public KvantEnergy(int index, int Tarif, DateTime date)
        {
            this.index = index;
            this.date = date;

            signList[0] = new EPhaseItem(Tarif, PhaseSign.Positive);
            signList[1] = new EPhaseItem(Tarif, PhaseSign.Negative);
        }
    }

    public class StdData
    {
        /// <summary>
        /// Resets a device to a fixed setup. Every field's pending write values are cleared first,
        /// then each field gets one new value queued, the indication list and holidays are rebuilt
        /// for the device class, and SetShedule queues the tariff plan. Any exception is logged
        /// with its message and ends the routine, so the steps after the failing one are not
        /// queued.
        /// </summary>
        public static void SetData(NameData Name, Device device)
        {
            try
            {
                for (int i = 0; i < device.GetListField.Count; i++)
                {
                    device.GetListField[i].ClearValueFromWrite();
                }

                device.limitEnergy.AddValueToWrite("0000");                 // Лимит энергии
                device.limitPowerOne.AddValueToWrite("0000");               // Лимит мощности по фазе

                device.category.AddValueToWrite("00");                      // Категория сложности
                device.sezon.AddValueToWrite("Y");                          // Признак еез

                device.oneTarif_1.AddValueToWrite("F");                     // Один тариф т1 (AUTO или FIRST)
                device.oneTarif_4.AddValueToWrite("F");                     // Один тариф т4 (AUTO или FIRST)

                device.Loading.AddValueToWrite("T");
                device.locationDevice.AddValueToWrite("");                  // местоположение

                device.indicationTime.AddValueToWrite("06");                // время индикации на экране

                #region индикация
                // ListResult is rebuilt alongside the write queue, so the listed indication values
                // and the queued ones match. A device class other than Art or Seb ends with an
                // empty list and nothing queued.
                device.Indication.ListResult.Clear();

                if (device.DeviceClass == DeviceClass.Art)
                {
                    //10L C1-C4      'инициализируем экран прибора 0FC452064A9400FFF
                    device.Indication.ListResult.Add(new ItemIndication("00FFF", NetKernel.StatesResult.Правильный));

                    //10L C5-C8      '1743433A7400000 9-индикация ПКЭ
                    device.Indication.ListResult.Add(new ItemIndication("17FFF", NetKernel.StatesResult.Правильный));

                    //10L C9-C12     '2043434 7400000 C-баланс мощностей, превышение, индукция
                    device.Indication.ListResult.Add(new ItemIndication("20000", NetKernel.StatesResult.Правильный));

                    //10L D1-D4      '3043434 1400003 8-вывод на экран индикатора
                    device.Indication.ListResult.Add(new ItemIndication("30003", NetKernel.StatesResult.Правильный));

                    //10L D5-D8      '4043434 A418080 A-установка сбоев и времени
                    device.Indication.ListResult.Add(new ItemIndication("4000F", NetKernel.StatesResult.Правильный));

                    // These five values match, in order, the five ItemIndication entries added
                    // above; changing one list means changing the other.
                    device.Indication.AddValueToWrite("00FFF");
                    device.Indication.AddValueToWrite("17FFF");
                    device.Indication.AddValueToWrite("20000");
                    device.Indication.AddValueToWrite("30003");
                    device.Indication.AddValueToWrite("4000F");
                }
                else
                    if (device.DeviceClass == DeviceClass.Seb)
                    {
                        string res = "YNNNYNNNYYY";

                        device.Indication.ListResult.Add(new ItemIndication(res, NetKernel.StatesResult.Правильный));

                        device.Indication.AddValueToWrite(res);
                    }
                #endregion

                // Runs between the indication and holiday steps; an exception inside it reaches
                // this method's handler, so the holiday steps below do not run.
                SetShedule(device);

                #region Праздничные дни недели
                // Art devices get 32 holiday entries and Seb devices 15, each a two-digit index
                // followed by a fixed suffix: i = 5 gives "05010107" for Art and "050101" for Seb.
                // FillWriteData is then told the device class through IsART().
                device.Weekend.Holidays.Clear();

                if (device.DeviceClass == DeviceClass.Art)
                {
                    for (int i = 1; i < 33; i++)
                    {
                        string numb = i.ToString("00");

                        device.Weekend.Holidays.Add(new Weeekend.WeekDay(numb + "010107"));
                    }
                }
                else
                    if (device.DeviceClass == DeviceClass.Seb)
                    {
                        for (int i = 1; i < 16; i++)
                        {
                            string numb = i.ToString("00");

                            device.Weekend.Holidays.Add(new Weeekend.WeekDay(numb + "0101"));
                        }
                    }

                device.Weekend.FillWriteData(device.IsART());
                #endregion
            }
            catch (Exception ex)
            {
                NetKernel.Log.Message(NetKernel.LogLevel.Error, "StdData::SetData() error " + ex.Message);
            }
        }
        private static void SetShedule(Device device)
        {
            device.Tarifplan = TarifPlan.Full;

            device.TarifAssignment = "E4";
            device.EnableTarifAssignment = true;

            #region Выбор тарифного плана
            // Tarifplan was set to Full just above, so of these three checks only the first
            // matches and "00" is queued.
            if (device.Tarifplan == TarifPlan.Full)
            { device.tarifAreaPlan.AddValueToWrite("00"); }

            if (device.Tarifplan == TarifPlan.DayOfWeek)
            { device.tarifAreaPlan.AddValueToWrite("01"); }

            if (device.Tarifplan == TarifPlan.OneDay)
            { device.tarifAreaPlan.AddValueToWrite("02"); }

            // ApplyTarifsChange receives the values set just above, and tarifChange then queues
            // the same assignment string, so the two stay equal.
            device.ApplyTarifsChange(device.EnableTarifAssignment, device.TarifAssignment, device.Tarifplan);
            device.tarifChange.AddValueToWrite(device.TarifAssignment);

            // The schedule is rebuilt from empty. For each i from 1 to 12, eight DailyTarifs are
            // added with day numbers 0, 1–5, 6 and 7, giving 12 × 8 = 96 entries. The zones are
            // the same in every entry except the first argument of the second zone: 7 for days 0
            // and 7, 22 for days 1–5 and 15 for day 6.
            device.shedule.Tarifs.Clear();
            for (int i = 1; i < 13; i++)
            {
                #region праздничные и выходные дни
                device.shedule.Tarifs.Add(
                    new Shedule.DailyTarifs(i, 0,
                     new Shedule.Zone(7, 0, 0, 1, 0),
                     new Shedule.Zone(7, 0, 0, 2, 1),
                     new Shedule.Zone(0, 0, 0, 1, 2),
                     new Shedule.Zone(0, 0, 0, 1, 3),
                     new Shedule.Zone(0, 0, 0, 1, 4)));
                #endregion

                #region рабочие дни
                for (int j = 1; j < 6; j++)
                {
                    device.shedule.Tarifs.Add(
                     new Shedule.DailyTarifs(i, j,

                     new Shedule.Zone(7, 0, 0, 1, 0),
                     new Shedule.Zone(22, 0, 0, 2, 1),
                     new Shedule.Zone(0, 0, 0, 1, 2),
                     new Shedule.Zone(0, 0, 0, 1, 3),
                     new Shedule.Zone(0, 0, 0, 1, 4)));
                }

                #region суббота
                device.shedule.Tarifs.Add(
                        new Shedule.DailyTarifs(i, 6,

                     new Shedule.Zone(7, 0, 0, 1, 0),
                     new Shedule.Zone(15, 0, 0, 2, 1),
                     new Shedule.Zone(0, 0, 0, 1, 2),
                     new Shedule.Zone(0, 0, 0, 1, 3),
                     new Shedule.Zone(0, 0, 0, 1, 4)));
                #endregion

                #region воскресенье
                device.shedule.Tarifs.Add(
                        new Shedule.DailyTarifs(i, 7,

                     new Shedule.Zone(7, 0, 0, 1, 0),
                     new Shedule.Zone(7, 0, 0, 2, 1),
                     new Shedule.Zone(0, 0, 0, 1, 2),
                     new Shedule.Zone(0, 0, 0, 1, 3),
                     new Shedule.Zone(0, 0, 0, 1, 4)));
                #endregion
                #endregion
            }

            // CalculateRevisedTarif runs only after all 96 entries are in place, and FillWriteData
            // runs last.
            device.shedule.CalculateRevisedTarif();
            device.shedule.FillWriteData();
            #endregion
        }
    }
    public class ExportData
    {
        /// <summary>
        /// Copies one table into the string grid with its top-left corner at (col, row); the first
        /// index of temp is the column. Captions go in row `row`, and data row i goes in row row +
        /// i + 1. A cell holding DBNull passes the null check and becomes an empty string. A
        /// position outside the grid throws, so the caller must size the grid first.
        /// </summary>
        private static void ExportTable(DataTable table, int col, int row, ref string[,] temp)
        {
            int colLenght = temp.GetLength(0);
            int rowLenght = temp.GetLength(1);

            for (int i = 0; i < table.Columns.Count; i++)
            {
                temp[col + i, row] = table.Columns[i].Caption;
            }
            for (int i = 0; i < table.Rows.Count; i++)
            {
                for (int j = 0; j < table.Columns.Count; j++)
                {
                    string value = null;
                    if (table.Rows[i][j] != null)
                    {
                        value = table.Rows[i][j].ToString();
                    }
                    temp[col + j, row + i + 1] = value;
                }
            }

        }
        /// <summary>
        /// Writes the tables side by side in pairs. Even-indexed tables start at row 0, each
        /// odd-indexed table sits below its even partner, and the next pair starts one column past
        /// the wider of the two. The file is overwritten in code page 1251 (Windows Cyrillic), one
        /// grid row per line. A null or empty tables array writes nothing and creates no file.
        /// </summary>
        public static void ExportToCsv(string fileName, params DataTable[] tables)
        {
            if (tables != null && tables.Length > 0)
            {
                int colLength = 0, rowLength = 0;
                #region Вычисляем максимиальные размеры результирующей таблицы
                int countColumnLeftTables = 0;
                int countRowLeftTables = 0;
                int countColumnRightTables = 0;
                int countRowRightTables = 0;

                // Sizing example with A (3 columns, 2 rows), B (4, 1) and C (2, 5). After A,
                // colLength = 3 and rowLength = 3. B is wider, so colLength = 3 − 3 + 4 = 4 and
                // rowLength = 3 + 2 = 5. C adds 2, giving colLength = 6, and 6 + 2 = 8 raises
                // rowLength to 8. The grid is then 6 + 2 = 8 columns by 10 rows.
                for (int i = 0; i < tables.Length; i++)
                {
                    if (i % 2 == 0)
                    {
                        countRowRightTables = tables[i].Rows.Count + 1;
                        countColumnRightTables = tables[i].Columns.Count;

                        colLength += countColumnRightTables;
                    }
                    else
                    {
                        countRowLeftTables = tables[i].Rows.Count + 1;
                        countColumnLeftTables = tables[i].Columns.Count;

                        // An odd table can only widen its pair: if it is wider than its partner,
                        // the partner's width is swapped for its own; otherwise colLength keeps
                        // the partner's width.
                        if (countColumnRightTables < countColumnLeftTables)
                        {
                            colLength -= countColumnRightTables;
                            colLength += countColumnLeftTables;
                        }
                    }

                    if (countRowRightTables + countRowLeftTables > rowLength)
                    {
                        rowLength = countRowRightTables + countRowLeftTables;
                    }
                }
                #endregion

                // One column per pair (the gaps between pairs and one spare) and two spare rows are
                // added to the array.
                string[,] temp = new string[colLength + (tables.Length + 1) / 2, rowLength + 2];

                System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(1251);

                int col = 0;
                int row = 0;

                #region переписываем таблицы в строковый двухмерный массив
                // Continuing the example: A is copied at (0, 0). Row becomes 2 + 2 = 4, so B is
                // copied at (0, 4). Col then moves by max(3, 4) + 1 = 5, so C is copied at (5, 0),
                // leaving columns 4 and 7 empty.
                for (int i = 0; i < tables.Length; i++)
                {
                    if (tables[i] != null)
                    {
                        ExportTable(tables[i], col, row, ref temp);
                    }

                    if (i % 2 == 0)
                    {
                        // After an even table, the next table starts two rows below its data.
                        // After an odd table, the position goes back to row 0, at one column past
                        // the wider table of the pair.
                        row = tables[i].Rows.Count + 2;
                    }
                    else
                    {
                        row = 0;
                        col += Math.Max(tables[i - 1].Columns.Count, tables[i].Columns.Count) + 1;
                    }
                }
                #endregion

                #region Производим экспорт в файл
                // The lengths are re-read from the grid so the loops also cover the spare column
                // and rows.
                colLength = temp.GetLength(0);
                rowLength = temp.GetLength(1);

                using (StreamWriter sw = new StreamWriter(fileName, false, encoding))
                {
                    // Each line joins every column of one grid row with ";". A null cell adds
                    // nothing between separators, so a fully empty row of the 8-column example is
                    // written as seven semicolons.
                    for (int j = 0; j < rowLength; j++)
                    {
                        string res = null;
                        for (int i = 0; i < colLength; i++)
                        {
                            if (i == 0)
                            {
                                res = temp[i, j];
                            }
                            else
                            {
                                res += ";" + temp[i, j];
                            }
                        }

                        sw.WriteLine(res);
                    }
                }
                #endregion
            }
        }
        #region Классовые функции
        /// <summary>
        /// Builds a one-row table with name, serial number, type joined to version, device time and
        /// location. The location is the first read value, replaced by an empty string when the
        /// field's Result is NULL.
        /// </summary>
        public static DataTable GetDeviceInfo(Device device)
        {
            DataTable resutTable = new DataTable();

            resutTable.Columns.Add("Счетчик");
            resutTable.Columns.Add("Заводской номер");
            resutTable.Columns.Add("Версия");
            resutTable.Columns.Add("Текущая дата");
            resutTable.Columns.Add("Местоположение");

            string res = device.locationDevice.GetValueFromRead(0);
            if (device.locationDevice.Result == NetKernel.StatesResult.NULL)
            {
                res = "";
            }

            resutTable.Rows.Add(new object[]
            {
                device.DeviceName,
                device.SerialNumber,
                device.CounterType + device.CounterVersionToStr,
                device.Time.TimeCounter.ToString("dd.MM.yyyy HH:mm:ss"),

                res               
            });

            return resutTable;
        }
        /// <summary>
        /// The table has nine columns: the date, active energy for tariffs 1–4, and four more
        /// columns whose captions depend on IsART(). Each helper appends its rows after those
        /// already present, and each adds rows only when its source has data. In this order the
        /// current row comes first, then two daily rows, then 25 monthly rows.
        /// </summary>
        public static DataTable GetEnergyParameters(Device device)
        {
            DataTable resutTable = new DataTable();

            resutTable.Columns.Add("Дата");
            resutTable.Columns.Add("актив энергия T.1 кВт*ч");
            resutTable.Columns.Add("актив энергия T.2 кВт*ч");
            resutTable.Columns.Add("актив энергия T.3 кВт*ч");
            resutTable.Columns.Add("актив энергия T.4 кВт*ч");

            if (device.IsART() == true)
            {
                resutTable.Columns.Add("реактив энергия T.1 кВар*ч");
                resutTable.Columns.Add("реактив энергия T.2 кВар*ч");
                resutTable.Columns.Add("реактив энергия T.3 кВар*ч");
                resutTable.Columns.Add("реактив энергия T.4 кВар*ч");
            }
            else
            {
                resutTable.Columns.Add("энергия с превышением лимита T.1 кВар*ч");
                resutTable.Columns.Add("энергия с превышением лимита T.2 кВар*ч");
                resutTable.Columns.Add("энергия с превышением лимита T.3 кВар*ч");
                resutTable.Columns.Add("энергия с превышением лимита T.4 кВар*ч");
            }

            #region Экспортируем текущую НАКОПЛЕННУЮ НА НАКОПИТЕЛЯХ энергию (от интеграторов)
            ExportCurrentEnergy(device, resutTable);
            #endregion

            #region Экспортируем дневные значения
            ExportEnergyBeginDay(device, resutTable);
            #endregion

            #region Экспортируем за месяц
            ExportMonthEnergy(device, resutTable);
            #endregion

            return resutTable;
        }
        /// <summary>
        /// Экспорт текущих накопленных на накопителях показаний энергий
        /// </summary>
        /// <param name="device"></param>
        /// <param name="table"></param>
        private static void ExportCurrentEnergy(Device device, DataTable table)
        {
            try
            {
                // Adds one row when there is any data. Column 0 gets the reading's date, and each
                // of the first four entries puts Active in column Tarif, so Tarif runs from 1 to 4
                // here. On ART devices Reactive goes four columns further right. Entries from the
                // fifth on are used only on non-ART devices, whose Reactive fills those right-hand
                // columns instead; for example, Tarif 2 lands in column 6.
                if (device.energy.ListEnergy.Count > 0)
                { 
                    #region "Текущая НАКОПЛ НА НАКОПИТ-Х" => "Показания энергии"
                    table.Rows.Add();
                    int row = table.Rows.Count - 1;

                    if (row > -1)
                    {
                        int col = 0;

                        table.Rows[row][col] = device.energy.DateTime.ToString("dd.MM.yyyy HH:mm:ss");

                        for (int i = 0; i < device.energy.ListEnergy.Count; i++)
                        {
                            if (i < 4)
                            {
                                int tarif = device.energy.ListEnergy[i].Tarif;

                                table.Rows[row][col + tarif] = device.energy.ListEnergy[i].Active;

                                if (device.IsART() == true)
                                {
                                    table.Rows[row][col + 4 + tarif] = device.energy.ListEnergy[i].Reactive;
                                }
                            }
                            else
                            {
                                int tarif = device.energy.ListEnergy[i].Tarif;

                                if (device.IsART() == false)
                                {
                                    table.Rows[row][col + 4 + tarif] = device.energy.ListEnergy[i].Reactive;
                                }
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Failures are shown in a message box rather than thrown, and any row already
                // added stays in the table.
                MessageBox.Show("ExportCurrentEnergy: " + ex.Message);
            }
        }
        /// <summary>
        /// Экспорт дневных показаний
        /// </summary>
        /// <param name="device"></param>
        /// <param name="table"></param>
        private static void ExportEnergyBeginDay(Device device, DataTable table)
        {
            try
            {
                // Adds two rows and places each entry by its Index, so only Index 0 or 1 fits; a
                // larger Index throws and ends in the message box. Col is 1 here, so Tarif is
                // zero-based. For example, Index 1 with Tarif 2 fills column 3 of the second row,
                // and on ART devices its Reactive fills column 7. Non-ART rows leave the last four
                // columns empty.
                if (device.energyBeginDay.ListEnergy.Count > 0)
                {
                    table.Rows.Add();
                    int row = table.Rows.Count - 1;

                    table.Rows.Add();
                    int col = 0;

                    col++;

                    for (int i = 0; i < device.energyBeginDay.ListEnergy.Count; i++)
                    {
                        int index = device.energyBeginDay.ListEnergy[i].Index;
                        int tarif = device.energyBeginDay.ListEnergy[i].Tarif;

                        table.Rows[row + index][col - 1] = device.energyBeginDay.ListEnergy[i].Date.ToString("dd.MM.yyyy HH:mm:ss");
                        table.Rows[row + index][col + tarif] = device.energyBeginDay.ListEnergy[i].Active;

                        if (device.IsART() == true)
                        {
                            table.Rows[row + index][col + 4 + tarif] = device.energyBeginDay.ListEnergy[i].Reactive;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("ExportEnergyBeginDay: " + ex.Message);
            }
        }
        /// <summary>
        /// Экспорт показаний за месяц
        /// </summary>
        /// <param name="device"></param>
        /// <param name="table"></param>
        private static void ExportMonthEnergy(Device device, DataTable table)
        {
            try
            {
                // Reserves 25 rows (the first plus 24 more) and places each month by Index − 1, so
                // Index runs from 1 to 25. Tarif is one-based here, so with col = 1, Tarif 1 lands
                // in column 1. For example, Index 3 with Tarif 2 fills column 2 of the third
                // reserved row, and column 6 with Reactive on ART devices. Null months are
                // skipped, and their rows keep no date.
                if (device.energyForMonth.MonthEnergies != null && device.energyForMonth.MonthEnergies.Length > 0)
                {
                    table.Rows.Add();
                    int row = table.Rows.Count - 1;

                    for (int i = 1; i < 25; i++)
                    {
                        table.Rows.Add();
                    }

                    int col = 0;
                    col++;

                    for (int j = 0; j < device.energyForMonth.MonthEnergies.Length; j++)
                    {
                        if (device.energyForMonth.MonthEnergies[j] != null)
                        {
                            int index = device.energyForMonth.MonthEnergies[j].Index - 1;
                            table.Rows[row + index][col - 1] = device.energyForMonth.MonthEnergies[j].Date.ToString("dd.MM.yyyy HH:mm:ss");

                            if (device.energyForMonth.MonthEnergies[j].EnergyM != null)
                            {
                                for (int i = 0; i < device.energyForMonth.MonthEnergies[j].EnergyM.Count; i++)
                                {
                                    int tarif = device.energyForMonth.MonthEnergies[j].EnergyM[i].Tarif - 1;
                                    EM em = device.energyForMonth.MonthEnergies[j].EnergyM[i];

                                    if (em != null)
                                    {
                                        table.Rows[row + index][col + tarif] = em.Active;

                                        if (device.IsART() == true)
                                        {
                                            table.Rows[row + index][col + 4 + tarif] = em.Reactive;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("ExportMonthEnergy: " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Преобразует DataGridView в DataTable
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        public static DataTable ConvertTable(DataGridView grid)
        {
            // Returns null for a null grid. Otherwise the table gets one leading column for row
            // header values, then one column per grid column, named by its header text or given a
            // default name when the header is null; two identical header texts make Columns.Add
            // throw. Rows are added with only the header value first, and each cell value is then
            // copied one column to the right of its grid position.
            DataTable resultTable = null;

            if (grid != null)
            {
                resultTable = new DataTable();

                resultTable.Columns.Add();

                int colTable = grid.Columns.Count;
                int rowTable = grid.Rows.Count;

                for (int i = 0; i < colTable; i++)
                {
                    if (grid.Columns[i].HeaderCell.Value != null)
                    {
                        resultTable.Columns.Add(grid.Columns[i].HeaderCell.Value.ToString());
                    }
                    else
                    {
                        resultTable.Columns.Add();
                    }
                }

                for (int i = 0; i < rowTable; i++)
                {
                    resultTable.Rows.Add(
                        new object[]
                        { 
                            grid.Rows[i].HeaderCell.Value
                        });
                }

                for (int j = 0; j < rowTable; j++)
                {
                    for (int i = 0; i < colTable; i++)
                    {
                        resultTable.Rows[j][i + 1] = grid.Rows[j].Cells[i].Value;
                    }
                }

            }
            return resultTable;
        }
    }
}
