/*
 * Holds a meter's tariff schedule as a list of DailyTarifs, one per month and day-of-week pair,
 * each holding Zone entries. Read queues request packets for the zones of the chosen TarifPlan,
 * and Computing parses each answer into a Zone, files it under its day and records it through
 * AddValueToRead. For writing, FillWriteData flattens zones into ToWrite strings in
 * ListValueWrite, and Write or WriteGroup turn those entries into packets prefixed by kk. FillData
 * rebuilds the schedule from the same strings and spreads the sample day's zones to the other
 * days, and View renders the list into a DataTable laid out per plan.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
	/// <summary>
	/// Тарифное расписание счетчика
	/// </summary>
	public class Shedule : Field
    {
        /// <summary>
        /// Write-only. The value becomes the prefix of every Data string built by Write and
        /// WriteGroup, which substitute "00" when it was never set.
        /// </summary>
        public string KK
        {
            set { kk = value; }
        }

        /// <summary>
        /// When true, zones derive RevisedTariff from TarifAssignment instead of the fixed B/F/L/M
        /// numbering. Zones that already exist pick up a change only through CalculateRevisedTarif.
        /// </summary>
        public bool EnableTarifAssignment
        {
            get { return enableTarifAssignment; }
            set { enableTarifAssignment = value; }
        }

        /// <summary>
        /// Selects which requests Read builds and which table layout View produces. A plan other
        /// than the three handled ones makes Read queue nothing and View return a table with no
        /// columns.
        /// </summary>
        public TarifPlan Tarifplan
        {
            get { return tarifplan; }
            set { tarifplan = value; }
        }

        /// <summary>
        /// Hex string decoded by Zone.NameTarif into the tariff number of each symbol. It is copied
        /// into a zone when Computing or FillData creates it, and into all zones by
        /// CalculateRevisedTarif.
        /// </summary>
        public string TarifAssignment
        {
            get { return tarifAssignment; }
            set { tarifAssignment = value; }
        }

        /// <summary>
        /// Exposes the internal list itself, so changes made through this property and the
        /// schedule's own methods act on the same collection.
        /// </summary>
        public List<DailyTarifs> Tarifs
        {
            get { return list; }
            set { list = value; }
        }

        /// <summary>
        /// When false, Read empties the schedule and queues no requests.
        /// </summary>
        public bool EnableMultiTarif
        {
            get { return enableMultiTarif; }
            set { enableMultiTarif = value; }
        }

        /// <summary>
        /// Only builds request packets. Answers become zones one at a time in Computing, which
        /// parses the request data with the same layouts used here.
        /// </summary>
        public override void Read()
        {
            // The list is cleared before the EnableMultiTarif check, so a disabled meter ends with
            // an empty schedule rather than zones from an earlier read.
            list.Clear();
            if (!enableMultiTarif) return;
            base.Read();
            try
            {
                // Each request below adds one packet and one to CountIsReading: 5 for OneDay, 8 ×
                // 5 = 40 for DayOfWeek and 12 × 8 × 5 = 480 for Full.
                CountIsReading = 0;

                // OneDay plan: a single set of five requests, all for weekday 1 of month 1, which
                // is the day FillData later spreads to the whole year.
                if (Tarifplan == TarifPlan.OneDay)
                {
                    // Worked example: both base-zone requests get Data "101" (month 1, then day
                    // padded to "01"), which Computing reads as day of week 1 and month 1.
                    int day = 1;
                    int month = 1;
                    // Indexes 0 and 1 of com_r_schedule are the two base zones. Their answers are
                    // expected to be 12 characters long.
                    for (int i = 0; i < 2; i++)
                    {
                        // Each packet starts from DefaultPack; only the read command, the expected
                        // answer length and the data are changed.
                        Packet pac = new Packet(DefaultPack);
                        pac.EnableRead = true;
                        int l = 12;


                        pac.Com_R = com_r_schedule[i];
                        pac.Length_R = l;
                        pac.Data = month.ToString() + Utilites.AddZeroToStr(day, 2);

                        AddPacs(pac);
                        CountIsReading++;
                    }
                    int k = 1;
                    // Indexes 2 to 4 are the peak zones. k numbers them 1 to 3, so Data runs
                    // "1101", "1201", "1301", and Computing turns k into zone index k + 1, giving
                    // 2 to 4.
                    for (int i = 2; i < 5; i++)
                    {
                        Packet pac = new Packet(DefaultPack);
                        pac.EnableRead = true;
                        // 16 matches the longer answer layout that Computing parses for peak
                        // zones, which adds a period and a tariff symbol to hour and minute.
                        int l = 16;

                        pac.Com_R = com_r_schedule[i];
                        pac.Length_R = l;
                        pac.Data = month.ToString() + k.ToString() + Utilites.AddZeroToStr(day, 2);
                        k++;

                        AddPacs(pac);
                        CountIsReading++;
                    }
                }
                else if (Tarifplan == TarifPlan.DayOfWeek)
                {
                    int day = 1;
                    // The loop variable month fills the first character of Data, which Computing
                    // reads as the day of week 0 to 7. The trailing "01" places every weekday in
                    // month 1.
                    for (int month = 0; month < 8; month++)
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            Packet pac = new Packet(DefaultPack);
                            pac.EnableRead = true;
                            int l = 12;

                            pac.Com_R = com_r_schedule[i];
                            pac.Length_R = l;
                            pac.Data = month.ToString() + Utilites.AddZeroToStr(day, 2);

                            AddPacs(pac);
                            CountIsReading++;
                        }
                        int k = 1;
                        for (int i = 2; i < 5; i++)
                        {
                            Packet pac = new Packet(DefaultPack);
                            pac.EnableRead = true;
                            int l = 16;

                            pac.Com_R = com_r_schedule[i];
                            pac.Length_R = l;
                            pac.Data = month.ToString() + k.ToString() + Utilites.AddZeroToStr(day, 2);
                            k++;

                            AddPacs(pac);
                            CountIsReading++;
                        }
                    }
                }
                else if (Tarifplan == TarifPlan.Full)
                {
                    // Here the loop variable day supplies the two-digit month 1 to 12, and month
                    // supplies the weekday 0 to 7. For example, month 3 and day 5 give "305" for
                    // the base zones and "3105", "3205", "3305" for the peak zones: weekday 3 of
                    // month 5.
                    for (int day = 1; day < 13; day++)
                    {
                        for (int month = 0; month < 8; month++)
                        {
                            for (int i = 0; i < 2; i++)
                            {
                                Packet pac = new Packet(DefaultPack);
                                pac.EnableRead = true;
                                int l = 12;

                                pac.Com_R = com_r_schedule[i];
                                pac.Length_R = l;
                                pac.Data = month.ToString() + Utilites.AddZeroToStr(day, 2);

                                AddPacs(pac);
                                CountIsReading++;
                            }
                            int k = 1;
                            for (int i = 2; i < 5; i++)
                            {
                                Packet pac = new Packet(DefaultPack);
                                pac.EnableRead = true;
                                int l = 16;

                                pac.Com_R = com_r_schedule[i];
                                pac.Length_R = l;
                                pac.Data = month.ToString() + k.ToString() + Utilites.AddZeroToStr(day, 2);
                                k++;

                                AddPacs(pac);
                                CountIsReading++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { Log.Message(LogLevel.Error, "Shedule::Read() error: " + ex.Message); }
        }

        public override void Write(string data)
        {
            // base.Write runs first. The loop then reads CountWrite entries of ListValueWrite and
            // builds one packet per zone string.
            base.Write(data);
            CountWriteCommands = 0;
            try
            {
                int index = 0;
				// The default is stored in the field, so it also applies to later WriteGroup calls
				// and stays until KK is set.
				if (kk == null) kk = "00";
				for (int i = 0; i < CountWrite; i++)
                {
                    Packet pac = new Packet(DefaultPack);
                    pac.EnableWrite = true;
                    // The first character of each write string is the zone index 0 to 4, as
                    // Zone.ToWrite produces it. A non-digit or empty string throws, and the catch
                    // below logs it; packets added before that stay queued and CountWriteCommands
                    // counts only those.
                    index = int.Parse(ListValueWrite[i].Substring(0, 1));

                    pac.Com_W = com_w_scheduleOne[index];

                    // HelpData labels the base zones "1" and "2" and the peak zones "пиковый 1" to
                    // "пиковый 3": index 2 gives 1 and index 4 gives 3.
                    if (index < 2) pac.HelpData = (index + 1).ToString();
                    else pac.HelpData = "пиковый " + (index - 1).ToString();

					// The zone-index character is replaced by kk. For the base string "01073001"
					// with kk unset, Data becomes "00" + "1073001".
					pac.Data = kk + ListValueWrite[i].Substring(1, ListValueWrite[i].Length - 1);

                    AddPacs(pac);
                    CountWriteCommands++;
                }
            }
            catch (Exception ex) { Log.Message(LogLevel.Error, "Shedule::Write() error: " + ex.Message); }
        }

        /// <summary>
        /// Same loop as Write, but it takes commands from com_w_schedule, marks packets for group
        /// writing and sets no HelpData.
        /// </summary>
        public override void WriteGroup(string data)
        {
            base.WriteGroup(data);
            CountWriteCommands = 0;
            try
            {
                int index = 0;
				if (kk == null) kk = "00";
				for (int i = 0; i < CountWrite; i++)
                {
                    Packet pac = new Packet(DefaultPack);
                    pac.EnableWriteGroup = true;
                    string str = ListValueWrite[i].Substring(0, 1);
                    index = int.Parse(str);

                    pac.Com_G = com_w_schedule[index];
					pac.Data = kk + ListValueWrite[i].Substring(1, ListValueWrite[i].Length - 1); ;

                    AddPacs(pac);
                    CountWriteCommands++;
                }
            }
            catch (Exception ex) { Log.Message(LogLevel.Error, "Shedule::WriteGroup() error: " + ex.Message); }
        }

        public override void Computing()
        {
            base.Computing();
            try
            {
                // Only read results are parsed; in other modes only base.Computing runs.
                if (EnableRead)
                {
                    int hour = 0;
                    int minute = 0;
                    int period = 0;
                    int tarif = 0;
                    int value = 0;
                    int indexZone = 0;
                    int day = 0;
                    // These defaults (weekday 0, month 1, zone 0, tarif 0, symbol "B") are used
                    // when the request data is null or has neither of the two recognised lengths.
                    int month = 1;
                    string tarifSimbol = "B";
                    if (DefaultPack.Data != null)
                    {
                        // Three characters mean a base-zone request: a weekday digit, then a
                        // two-digit month. The read command picks zone 0 for "B" and zone 1 for
                        // "F"; any other command leaves zone 0 with tarif 0.
                        if (DefaultPack.Data.Length == 3)
                        {
                            if (int.TryParse(DefaultPack.Data.Substring(0, 1), out value) && 0 <= value && value < 8) day = value;
                            else day = 0;

                            // The test 1 < value sends "01" to the else branch, which also yields
                            // 1, so month always ends in the range 1 to 12. Values outside it,
                            // such as "13", fall back to 1 as well.
                            if (int.TryParse(DefaultPack.Data.Substring(1, 2), out value) && 1 < value && value < 13) month = value;
                            else month = 1;

                            if (DefaultPack.Com_R == "B") { indexZone = 0; tarif = 1; tarifSimbol = "B"; }
                            if (DefaultPack.Com_R == "F") { indexZone = 1; tarif = 2; tarifSimbol = "F"; }
                        }
                        // Four characters mean a peak-zone request: the second digit k gives zone
                        // index k + 1. For example, "3205" is weekday 3, zone 3, month 5.
                        if (DefaultPack.Data.Length == 4)
                        {
                            if (int.TryParse(DefaultPack.Data.Substring(0, 1), out value) && 0 <= value && value < 8) day = value;
                            else day = 0;

                            if (int.TryParse(DefaultPack.Data.Substring(1, 1), out value)) indexZone = 1 + value;
                            else indexZone = 0;

                            if (int.TryParse(DefaultPack.Data.Substring(2, 2), out value) && 1 < value && value < 13) month = value;
                            else month = 1;
                        }
                    }

                    // The zone gets its day and index here. Hour, minute, period and symbol come
                    // from the answer through SetT below.
                    Zone zone = new Zone(0, 0, 0, tarif, month, day, indexZone, Result);
                    // The assignment settings must be in place before recalculating, because the
                    // constructor computed RevisedTariff while enableTarifAssignment was still
                    // false.
                    zone.tarifAssignment = tarifAssignment;
                    zone.enableTarifAssignment = enableTarifAssignment;
                    zone.CalculateRevisedTariff();

                    // The answer is parsed only when the exchange succeeded. Otherwise the zone
                    // keeps time 00:00 and is stored with the failure state.
                    if (Result == StatesResult.Правильный)
                    {
                        string temp = Answer;
                        // A 12-character answer carries the tariff symbol at position 4, the hour
                        // at 5–6 and the minute at 7–8. A bad field marks the result Неправильный,
                        // but the remaining fields are still parsed.
                        if (temp.Length == 12)
                        {
                            tarifSimbol = temp.Substring(4, 1);
                            if (int.TryParse(temp.Substring(5, 2), out value) && 0 <= value && value < 24) hour = value;
                            else
 {
                                hour = 0;
                                Result = StatesResult.Неправильный;
                            }

                            if (int.TryParse(temp.Substring(7, 2), out value) && 0 <= value && value < 60) minute = value;
                            else
 {
                                minute = 0;
                                Result = StatesResult.Неправильный;
                            }
                        }
                        // A 16-character answer carries the hour at 5–6, the minute at 7–8, a
                        // three-digit period 0–255 at 9–11 and the symbol at 12. Only B, L and M
                        // are accepted there; anything else marks the result Неправильный. Answers
                        // of any other length leave hour, minute and period at 0.
                        if (temp.Length == 16)
                        {
                            if (int.TryParse(temp.Substring(5, 2), out value) && 0 <= value && value < 24) hour = value;
                            else
 {
                                hour = 0;
                                Result = StatesResult.Неправильный;
                            }
                            if (int.TryParse(temp.Substring(7, 2), out value) && 0 <= value && value < 60) minute = value;
                            else
 {
                                minute = 0;
                                Result = StatesResult.Неправильный;
                            }
                            if (int.TryParse(temp.Substring(9, 3), out value) && 0 <= value && value < 256) period = value;
                            else
 {
                                period = 0;
                                Result = StatesResult.Неправильный;
                            }
                            if (temp.Substring(12, 1) == "B") { tarifSimbol = "B"; tarif = 1; }
                            else if (temp.Substring(12, 1) == "L") { tarifSimbol = "L"; tarif = 3; }
                            else if (temp.Substring(12, 1) == "M") { tarifSimbol = "M"; tarif = 4; }
                            else
 {
                                tarif = 0;
                                Result = StatesResult.Неправильный;
                            }
                        }
                    }

                    // The string overload keeps the symbol, derives the numeric type from it and
                    // recomputes RevisedTariff with the assignment settings set above.
                    zone.SetT(hour, minute, period, tarifSimbol, indexZone);
                    zone.result = Result;
                    int j = 0;

                    bool isAdd = false;
                    // The zone is added to every entry with the same weekday and month. Add
                    // accepts it because the entry's pair matches.
                    for (; j < list.Count; j++)
                    {
                        if (list[j].DayOfWeek == day && list[j].Month == month)
                        {
                            list[j].Add(zone);
                            isAdd = true;
                        }
                    }
                    // When no entry matches, a new DailyTarifs adopts the zone's weekday and month
                    // through Add, since it starts empty.
                    if (!isAdd)
                    {
                        DailyTarifs dtarifsTemp = new DailyTarifs();
                        dtarifsTemp.Add(zone);
                        list.Add(dtarifsTemp);
                    }
                    // A valid zone is reported in the ToWrite layout that FillWriteData produces
                    // and FillData parses. An invalid one is reported as the text of its result.
                    if (Result == StatesResult.Правильный) AddValueToRead(zone.ToWrite());
                    else AddValueToRead(ResultToString(Result));
                }
            }
            catch (Exception ex) { Log.Message(LogLevel.Error, "Shedule::Computing() error: " + ex.Message); }
        }

        /// <summary>
        /// Вычисляет ревизованный тарифы
        /// </summary>
        public void CalculateRevisedTarif()
        {
            // Pushes the schedule's current assignment settings into every zone and recomputes its
            // RevisedTariff. It is needed after changing EnableTarifAssignment or TarifAssignment,
            // because each zone holds its own copy of both.
            for (int i = 0; i < Tarifs.Count; i++)
            {
                for (int j = 0; j < Tarifs[i].zones.Count; j++)
                {
                    Tarifs[i].zones[j].enableTarifAssignment = EnableTarifAssignment;
                    Tarifs[i].zones[j].tarifAssignment = TarifAssignment;

                    Tarifs[i].zones[j].CalculateRevisedTariff();
                }
            }
        }

        /// <summary>
        /// Отображение таблицы тарифного расписания
        /// </summary>
        public DataTable View()
        {
            Log.Message(LogLevel.Debug, this + ". View");
            DataTable dt = new DataTable("Тарифное расписание");
            try
            {
                // Full plan: one row per list entry with the month name and the weekday, then up
                // to four tariff/range pairs in D1..T4, starting at column 2.
                if (Tarifplan == TarifPlan.Full)
                {
                    #region First case
                    dt.Columns.Clear();
                    dt.Columns.Add("Месяц");
                    dt.Columns.Add("День");
                    dt.Columns.Add("D1");
                    dt.Columns.Add("T1");
                    dt.Columns.Add("D2");
                    dt.Columns.Add("T2");
                    dt.Columns.Add("D3");
                    dt.Columns.Add("T3");
                    dt.Columns.Add("D4");
                    dt.Columns.Add("T4");

                    for (int i = 0; i < list.Count; i++)
                    {
                        // Seven values are given for ten columns; DataTable gives the trailing
                        // columns their default, and the loop below overwrites them. The month
                        // name comes from Utilites.Month at Month - 1, so Month must be at least
                        // 1.
                        dt.Rows.Add(new object[] {
                                Utilites.Month[list[i].Month - 1],
                                Utilites.WeekdayShort[list[i].DayOfWeek],
                                "", "", "", "", ""
                        });
                        // GetTarifOnDay returns tariff and range alternately. More than eight
                        // strings would index past T4 and throw, and the catch below then makes
                        // View return null.
                        string[] tarif = list[i].GetTarifOnDay();
                        if (tarif != null)
                        {
                            for (int j = 0; j < tarif.Length; j++)
                            {
                                dt.Rows[dt.Rows.Count - 1][j + 2] = tarif[j];
                            }
                        }
                    }
                    #endregion
                }

                // DayOfWeek plan: every list entry gets a row keyed only by its weekday. After
                // FillData, which prepares 96 days, each weekday therefore appears once per month.
                if (Tarifplan == TarifPlan.DayOfWeek)
                {
                    #region Second case
                    dt.Columns.Clear();
                    dt.Columns.Add("Единое тарифное расписание по дням недели");
                    dt.Columns.Add("D1");
                    dt.Columns.Add("T1");
                    dt.Columns.Add("D2");
                    dt.Columns.Add("T2");
                    dt.Columns.Add("D3");
                    dt.Columns.Add("T3");
                    dt.Columns.Add("D4");
                    dt.Columns.Add("T4");

                    for (int i = 0; i < list.Count; i++)
                    {
                        dt.Rows.Add(new object[] {
                                Utilites.WeekdayShort[list[i].DayOfWeek],
                                "", "", "", "", ""
                        });
                        string[] tarif = list[i].GetTarifOnDay();
                        if (tarif != null)
                        {
                            for (int j = 0; j < tarif.Length; j++)
                            {
                                dt.Rows[dt.Rows.Count - 1][j + 1] = tarif[j];
                            }
                        }
                    }
                    #endregion
                }

                // OneDay plan: every entry gets a row labelled "На весь год". The table is new and
                // only one plan branch runs, so no Columns.Clear is needed.
                if (Tarifplan == TarifPlan.OneDay)
                {
                    #region Thirdy case
                    dt.Columns.Add("Единое тарифное расписание");
                    dt.Columns.Add("D1");
                    dt.Columns.Add("T1");
                    dt.Columns.Add("D2");
                    dt.Columns.Add("T2");
                    dt.Columns.Add("D3");
                    dt.Columns.Add("T3");
                    dt.Columns.Add("D4");
                    dt.Columns.Add("T4");

                    for (int i = 0; i < list.Count; i++)
                    {
                        dt.Rows.Add(new object[] {
                                "На весь год","","","","",""
                        });
                        string[] tarif = list[i].GetTarifOnDay();
                        if (tarif != null)
                        {
                            for (int j = 0; j < tarif.Length; j++)
                            {
                                dt.Rows[dt.Rows.Count - 1][j + 1] = tarif[j];
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "Shedule::View() Ошибка при отображении тарифного расписания: " + ex.Message);
                // Callers receive null on any failure rather than a partly filled table.
                dt = null;
            }
            return dt;
        }
        /// <summary>
        /// Метод отображения месячного тарифного расписания
        /// </summary>
        public DataTable View(int month)
        {
            Log.Message(LogLevel.Debug, this + ".View(" + month + ")");
            DataTable dt = new DataTable("Тарифное расписание");
            try
            {
                if (Tarifplan == TarifPlan.Full)
                {
                    #region First case
                    dt.Columns.Clear();

                    dt.Columns.Add("День");
                    dt.Columns.Add("D1");
                    dt.Columns.Add("T1");
                    dt.Columns.Add("D2");
                    dt.Columns.Add("T2");
                    dt.Columns.Add("D3");
                    dt.Columns.Add("T3");
                    dt.Columns.Add("D4");
                    dt.Columns.Add("T4");
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Only days of the requested month are shown. The weekday goes in column 0
                        // and the tariffs start at column 1.
                        if (list[i].Month == month)
                        {
                            dt.Rows.Add(new object[] {
                                Utilites.WeekdayShort[list[i].DayOfWeek],
                                "", "", "", "", ""
                            });
                            string[] tarif = list[i].GetTarifOnDay();
                            if (tarif != null)
                            {
                                for (int j = 0; j < tarif.Length; j++)
                                {
                                    dt.Rows[dt.Rows.Count - 1][j + 1] = tarif[j];
                                }
                            }
                        }
                    }

                    #endregion
                }

                if (Tarifplan == TarifPlan.DayOfWeek)
                {
                    #region  Second case
                    dt.Columns.Clear();
                    dt.Columns.Add("Единое тарифное расписание по дням недели");
                    dt.Columns.Add("D1");
                    dt.Columns.Add("T1");
                    dt.Columns.Add("D2");
                    dt.Columns.Add("T2");
                    dt.Columns.Add("D3");
                    dt.Columns.Add("T3");
                    dt.Columns.Add("D4");
                    dt.Columns.Add("T4");

                    for (int i = 0; i < list.Count; i++)
                    {
                        // In this plan, rows come from month 1 whatever the argument is. Month 1
                        // is also the month FillWriteData writes for this plan.
                        if (list[i].Month == 1)
                        {
                            dt.Rows.Add(new object[] {
                                Utilites.WeekdayShort[list[i].DayOfWeek],
                                "", "", "", "", ""
                            });
                            string[] tarif = list[i].GetTarifOnDay();
                            if (tarif != null)
                            {
                                for (int j = 0; j < tarif.Length; j++)
                                {
                                    dt.Rows[dt.Rows.Count - 1][j + 1] = tarif[j];
                                }
                            }
                        }
                    }
                    #endregion
                }

                if (Tarifplan == TarifPlan.OneDay)
                {
                    #region Thirdy case
                    dt.Columns.Add("Единое тарифное расписание");
                    dt.Columns.Add("D1");
                    dt.Columns.Add("T1");
                    dt.Columns.Add("D2");
                    dt.Columns.Add("T2");
                    dt.Columns.Add("D3");
                    dt.Columns.Add("T3");
                    dt.Columns.Add("D4");
                    dt.Columns.Add("T4");

                    for (int i = 0; i < list.Count; i++)
                    {
                        // Only the entry for month 1, weekday 1 is shown. It is the one
                        // FillWriteData writes and FillData spreads to all days.
                        if ((list[i].Month == 1) && (list[i].DayOfWeek == 1))
                        {
                            dt.Rows.Add(new object[] {
                                "На весь год","","","","",""
                            });
                            string[] tarif = list[i].GetTarifOnDay();
                            if (tarif != null)
                            {
                                for (int j = 0; j < tarif.Length; j++)
                                {
                                    dt.Rows[dt.Rows.Count - 1][j + 1] = tarif[j];
                                }
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "Ошибка при отображении тарифного расписания: " + ex.Message);
                dt = null;
            }
            return dt;
        }
        /// <summary>
        /// Замена временной зоны с индексом indexZone дня oldDay
        /// в соответствии с тарифными зонами дня newday
        /// </summary>
        /// <param name="oldDay">изменяемый день</param>
        /// <param name="newday">день-образец</param>
        /// <param name="indexZone">заменить индекс временной зоны</param>
        private void ChangeZones(ref DailyTarifs oldDay, DailyTarifs newday, int indexZone)
        {
            // Пустой день (после ClearTarifs) получает зоны с индексами образца
            if (oldDay.zones.Count == 0)
            {
                // An empty day gets placeholder zones in the sample's order and with its indexes,
                // so the position-based copy below lines up. Placeholders use tariff type 1 and
                // the day's own month and weekday.
                foreach (Zone zone in newday.zones)
                {
                    oldDay.zones.Add(new Zone(0, 0, 0, 1, oldDay.Month, oldDay.DayOfWeek, zone.IndexZon, StatesResult.Правильный));
                }
            }
            // Zones are copied by list position, not by IndexZon, and only when both days hold the
            // same number of zones; otherwise the day is left as it is. An indexZone past the end
            // does nothing.
            if (indexZone < oldDay.zones.Count && oldDay.zones.Count == newday.zones.Count)
            {
                // Zone 1's displayed range ends at zone 0's time (see GetTarifOnDay), so changing
                // zone 1 copies zone 0 as well.
                if (indexZone == 1)
                {
                    oldDay.zones[0].Copy(newday.zones[0]);
                }
                // Copy leaves month, weekday and index untouched, so the target zone keeps its
                // place in the schedule.
                oldDay.zones[indexZone].Copy(newday.zones[indexZone]);
            }
        }

        /// <summary>
        /// Замена всех дней недели, всех месяцов указанной временной зоны в тарифном расписании
        /// в соответствии с тарифным зонами на review Дне и месяца
        /// </summary>
        /// <param name="month">на review месяц</param>
        /// <param name="day">на review день</param>
        /// <param name="indexZone">заменить индекс зоны в тарифном расписании</param>
        public void SetAllMonthAllDay(int month, int day, int indexZone)
        {
            // The first entry matching (day, month) is the sample. Every other entry in the list
            // gets zone indexZone copied from it, and nothing changes when no sample is found. For
            // example, FillData in the OneDay plan calls this with (1, 1) for zones 0 to 4.
            if (list != null)
            {
                int i = 0;
                bool isExist = false;
                int k = 0;
                DailyTarifs temp = null;
                while (i < list.Count && !isExist)
                {
                    if (list[i].DayOfWeek == day && list[i].Month == month)
                    {
                        isExist = true;
                        k = i;
                        temp = list[i];
                    }
                    i++;
                }
                if (isExist && temp != null)
                {
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (j != k)
                        {
                            // DailyTarifs is a reference type, so ChangeZones already edits this
                            // entry; writing tt back stores the same reference again.
                            DailyTarifs tt = list[j];
                            ChangeZones(ref tt, temp, indexZone);
                            list[j] = tt;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Замена всех дней недели указанного месяца указанной временной зоны в тарифном расписании
        /// в соответствии с тарифным зонами на review Дне и месяца
        /// </summary>
        /// <param name="month">на review месяц</param>
        /// <param name="day">на review день</param>
        /// <param name="indexZone">заменить индекс зоны в тарифном расписании</param>
        public void SetAllDay(int month, int day, int indexZone)
        {
            // Works like SetAllMonthAllDay, but only entries of the sample's month receive the
            // copy.
            if (list != null)
            {
                int i = 0;
                bool isExist = false;
                int k = 0;
                DailyTarifs temp = null;
                while (i < list.Count && !isExist)
                {
                    if (list[i].DayOfWeek == day && list[i].Month == month)
                    {
                        isExist = true;
                        k = i;
                        temp = list[i];
                    }
                    i++;
                }
                if (isExist && temp != null)
                {
                    for (int j = 0; j < list.Count; j++)
                    {
                        if ((list[j].Month == month) && (j != k))
                        {
                            DailyTarifs tt = list[j];
                            ChangeZones(ref tt, temp, indexZone);
                            list[j] = tt;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Замена всех месяцев указанного дня указанной временной зоны в тарифном расписании
        /// в соответствии с тарифным зонами на review Дне и месяца
        /// </summary>
        /// <param name="month">на review месяц</param>
        /// <param name="day">на review день</param>
        /// <param name="indexZone">заменить индекс зоны в тарифном расписании</param>
        public void SetAllMonth(int month, int day, int indexZone)
        {
            // Copies to every entry with the same weekday across all months. The sample matches
            // too and is copied onto itself, which leaves it unchanged.
            if (list != null)
            {
                int i = 0;
                bool isExist = false;
                DailyTarifs temp = null;
                while (i < list.Count && !isExist)
                {
                    if (list[i].DayOfWeek == day && list[i].Month == month)
                    {
                        isExist = true;
                        temp = list[i];
                    }
                    i++;
                }
                if (isExist && temp != null)
                {
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (list[j].DayOfWeek == day)
                        {
                            DailyTarifs tt = list[j];
                            ChangeZones(ref tt, temp, indexZone);
                            list[j] = tt;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Заполняет условия записи тарифов
        /// используется при подготовке к записи тарифов
        /// </summary>
        public void FillWriteData()
        {
            // ListValueWrite is rebuilt from scratch in list order, one ToWrite string per zone.
            // This is the input that Write, WriteGroup and FillData consume.
            ListValueWrite.Clear();
            for (int i = 0; i < Tarifs.Count; i++)
            {
                for (int j = 0; j < Tarifs[i].zones.Count; j++)
                {
                    // DayOfWeek writes only the month-1 days, OneDay only month 1 weekday 1, and
                    // Full every zone; any other plan adds nothing.
                    if ((Tarifplan == TarifPlan.DayOfWeek) && (Tarifs[i].Month == 1)) { AddValueToWrite(Tarifs[i].zones[j].ToWrite()); }
                    if ((Tarifplan == TarifPlan.OneDay) && (Tarifs[i].Month == 1) && (Tarifs[i].DayOfWeek == 1)) { AddValueToWrite(Tarifs[i].zones[j].ToWrite()); }
                    if (Tarifplan == TarifPlan.Full) { AddValueToWrite(Tarifs[i].zones[j].ToWrite()); }
                }
            }
        }
        /// <summary>
        /// Заполняет тарифное расписание из условий записи тарифного расписания в счетчик
        /// </summary>
        public void FillData()
        {
            // Starts from the 96 empty days made by ClearTarifs, so each parsed zone lands in a
            // prepared slot.
            ClearTarifs();
            for (int i = 0; i < ListValueWrite.Count; i++)
            {
                int hour = 0;
                int minute = 0;
                int period = 0;
                int nameZone = 0;
                string tarifSimbol = null;
                int tarif = 0;
                int month = 1;
                int dayOfWeek = 0;
                string tarifInput = ListValueWrite[i];

                // Eight characters mean a base zone: index digit, weekday, hh, mm, two-digit
                // month. Index 0 gives symbol "B" and 1 gives "F"; any other digit leaves the
                // symbol null. For example, "01073001" is zone 0, weekday 1, 07:30, month 1.
                if (tarifInput.Length == 8)
                {
                    // Convert.ToInt32 throws on non-digit text and nothing in this method catches
                    // it, so a malformed string ends FillData with the schedule partly filled.
                    tarif = Convert.ToInt32(tarifInput.Substring(0, 1));
                    dayOfWeek = Convert.ToInt32(tarifInput.Substring(1, 1));
                    hour = Convert.ToInt32(tarifInput.Substring(2, 2));
                    minute = Convert.ToInt32(tarifInput.Substring(4, 2));
                    month = Convert.ToInt32(tarifInput.Substring(6, 2));
                    if (tarif == 0) tarifSimbol = "B";
                    if (tarif == 1) tarifSimbol = "F";
                    nameZone = 0;
                }

                // Thirteen characters mean a peak zone, and character 2 (index minus one) is
                // skipped. For example, "2310812030L05" is zone 2, weekday 3, 08:12, period 030,
                // symbol L, month 5. Strings of any other length yield a zone 0 at 00:00 on
                // weekday 0 of month 1 with a null symbol.
                if (tarifInput.Length == 13)
                {
                    tarif = Convert.ToInt32(tarifInput.Substring(0, 1));
                    dayOfWeek = Convert.ToInt32(tarifInput.Substring(1, 1));
                    hour = Convert.ToInt32(tarifInput.Substring(3, 2));
                    minute = Convert.ToInt32(tarifInput.Substring(5, 2));
                    period = Convert.ToInt32(tarifInput.Substring(7, 3));
                    tarifSimbol = tarifInput.Substring(10, 1);
                    month = Convert.ToInt32(tarifInput.Substring(11, 2));
                }
                // The eighth argument is the zone index, so the first digit of the string becomes
                // IndexZon. SetT then derives the tariff type from the symbol; the constructor's
                // type 0 remains only for a symbol other than B, F, L or M.
                Zone z = new Zone(hour, minute, period, nameZone, tarifSimbol, month, dayOfWeek, tarif);
                z.SetT(hour, minute, period, tarifSimbol, tarif);
                z.result = StatesResult.Правильный;
                // The assignment settings are set before recalculating, because the constructor
                // ran without them.
                z.enableTarifAssignment = enableTarifAssignment;
                z.tarifAssignment = tarifAssignment;
                z.CalculateRevisedTariff();
                int j = 0;

                bool isAdd = false;
                // In the prepared list, exactly one entry matches a weekday 0–7 and month 1–12.
                // Other pairs create a new entry at the end, which later zones with the same pair
                // then join.
                for (; j < list.Count; j++)
                {
                    if (list[j].DayOfWeek == dayOfWeek && list[j].Month == month)
                    {
                        list[j].Add(z);
                        isAdd = true;
                    }
                }
                if (!isAdd)
                {
                    DailyTarifs tTemp = new DailyTarifs();
                    tTemp.Add(z);
                    list.Add(tTemp);
                }
            }
            #region Change Names Zones On Another Day

            // OneDay: the month-1, weekday-1 day is the sample, copied into all other days zone by
            // zone for indexes 0 to 4.
            if (tarifplan == TarifPlan.OneDay)
            {
                for (int temp = 0; temp < 5; temp++)
                {
                    SetAllMonthAllDay(1, 1, temp);
                }
            }
            if (tarifplan == TarifPlan.DayOfWeek)
            {
                // DayOfWeek: for each weekday 0 to 7, the month-1 day is copied to the same
                // weekday in every month. The loop variable month is passed as the day argument.
                for (int month = 0; month < 8; month++)
                {
                    for (int zone = 0; zone < 5; zone++)
                    {
                        SetAllMonth(1, month, zone);
                    }
                }
            }
            #endregion
        }

        private void ClearTarifs()
        {
            // Refills the list with 96 empty days: months 1 to 12, each with weekdays 0 to 7,
            // month by month. That order is also the row order View shows for the Full plan.
            list.Clear();
            for (int i = 1; i < 13; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    list.Add(new DailyTarifs(i, j));
                }
            }
        }

        /// <summary>
        /// All three arrays are indexed by zone index 0 to 4: read commands, group-write commands
        /// and single-write commands. The three peak zones share one command in each array and
        /// differ only in their data.
        /// </summary>
        readonly string[] com_r_schedule = new string[] { "B", "F", ">", ">", ">" };
        readonly string[] com_w_schedule = new string[] { "B", "F", "A", "A", "A" };
        readonly string[] com_w_scheduleOne = new string[] { "01", "02", "03", "03", "03" };
        /// <summary>
        /// Prefix placed before every write payload; it stays null until KK is set or a write
        /// defaults it to "00".
        /// </summary>
        string kk;
        string tarifAssignment = "E4";
        bool enableMultiTarif = true;
        bool enableTarifAssignment;
        TarifPlan tarifplan;

        /// <summary>
        /// One DailyTarifs per month and weekday pair, each holding that day's zones; Read,
        /// FillData and ClearTarifs all replace its contents.
        /// </summary>
        List<DailyTarifs> list = new List<DailyTarifs>();

        #region Classes
        /// <summary>
        /// One entry of a day's schedule: start time, a period for peak zones, the tariff symbol
        /// and its numeric type, plus the day it belongs to and its index 0–4. RevisedTariff is the
        /// number View shows, derived from the symbol by NameTarif.
        /// </summary>
        public class Zone
        {
            int hour, minute, periodMin, indexZon;
            int tarifType = 1, month = 1, dayOfWeek = 1;
            string tarifSymbol = "B";
            public int Hour
            {
                get { return hour; }
                set { hour = value; }
            }
            public int Minute
            {
                get { return minute; }
                set { minute = value; }
            }
            public int PeriodMin
            {
                get { return periodMin; }
                set { periodMin = value; }
            }
            public int TarifType
            {
                get { return tarifType; }
                set { tarifType = value; }
            }
            public int Month
            {
                get { return month; }
                set { month = value; }
            }
            public int DayOfWeek
            {
                get { return dayOfWeek; }
                set { dayOfWeek = value; }
            }
            public int IndexZon
            {
                get { return indexZon; }
                set { indexZon = value; }
            }
            public string TarifSymbol
            {
                get { return tarifSymbol; }
                set { tarifSymbol = value; }
            }
            /// <summary>
            /// Marks zones whose answer failed to parse; GetTarifOnDay shows the result text for
            /// them instead of a time range.
            /// </summary>
            public StatesResult result = StatesResult.Правильный;
            public int RevisedTariff;
            /// <summary>
            /// Each zone keeps its own copy of the assignment settings, and Shedule copies them in
            /// before calling CalculateRevisedTariff.
            /// </summary>
            public string tarifAssignment = "E4";
            public bool enableTarifAssignment;
            /// <summary>
            /// Types 1 to 4 map to B, F, L, M; any other type keeps the default "B" while tarifType
            /// keeps the given value. RevisedTariff is computed here with enableTarifAssignment
            /// still false.
            /// </summary>
            public Zone(int Hour, int Minute, int PeriodMin, int TarifType, int Month, int DayOfWeek, int IndexZon, StatesResult Result)
            {
                hour = Hour;
                minute = Minute;
                periodMin = PeriodMin;
                tarifType = TarifType;
                month = Month;
                dayOfWeek = DayOfWeek;
                indexZon = IndexZon;
                result = Result;
                if (tarifType == 1) tarifSymbol = "B";
                if (tarifType == 2) tarifSymbol = "F";
                if (tarifType == 3) tarifSymbol = "L";
                if (tarifType == 4) tarifSymbol = "M";
                CalculateRevisedTariff();
            }
            /// <summary>
            /// Uses the same type-to-symbol mapping as the constructor above; month and weekday
            /// stay at their default of 1.
            /// </summary>
            public Zone(int Hour, int Minute, int PeriodMin, int TarifType, int IndexZon)
            {
                this.hour = Hour;
                this.minute = Minute;
                this.periodMin = PeriodMin;
                this.tarifType = TarifType;
                this.result = StatesResult.Правильный;
                this.indexZon = IndexZon;
                if (tarifType == 1) this.tarifSymbol = "B";
                if (tarifType == 2) this.tarifSymbol = "F";
                if (tarifType == 3) this.tarifSymbol = "L";
                if (tarifType == 4) this.tarifSymbol = "M";
                CalculateRevisedTariff();
            }
            /// <summary>
            /// Stores the symbol as given without deriving the type from it, so callers either pass
            /// a matching type or reset it through SetT, as FillData does.
            /// </summary>
            public Zone(int Hour, int Minute, int PeriodMin, int TarifType, string TarifSymbol, int Month, int Day, int IndexZon)
            {
                this.hour = Hour;
                this.minute = Minute;
                this.periodMin = PeriodMin;
                this.tarifType = TarifType;
                this.result = StatesResult.Правильный;
                this.tarifSymbol = TarifSymbol;
                this.month = Month;
                this.dayOfWeek = Day;
                this.indexZon = IndexZon;
                CalculateRevisedTariff();
            }

            /// <summary>
            /// Converts type to symbol, then recomputes RevisedTariff; an unknown type keeps the
            /// previous symbol.
            /// </summary>
            public void SetT(int Hour, int Minute, int PeriodMin, int TarifType, int IndexZon)
            {
                hour = Hour;
                minute = Minute;
                periodMin = PeriodMin;
                tarifType = TarifType;
                indexZon = IndexZon;
                if (tarifType == 1) tarifSymbol = "B";
                if (tarifType == 2) tarifSymbol = "F";
                if (tarifType == 3) tarifSymbol = "L";
                if (tarifType == 4) tarifSymbol = "M";
                CalculateRevisedTariff();
            }
            /// <summary>
            /// Converts symbol to type. An unknown symbol is stored anyway and keeps the previous
            /// type.
            /// </summary>
            public void SetT(int Hour, int Minute, int PeriodMin, string tarifSymbol, int IndexZon)
            {
                this.hour = Hour;
                this.minute = Minute;
                this.periodMin = PeriodMin;
                this.indexZon = IndexZon;
                this.tarifSymbol = tarifSymbol;
                if (this.tarifSymbol == "B") this.tarifType = 1;
                if (this.tarifSymbol == "F") this.tarifType = 2;
                if (this.tarifSymbol == "L") this.tarifType = 3;
                if (this.tarifSymbol == "M") this.tarifType = 4;
                CalculateRevisedTariff();
            }

            /// <summary>
            /// Base zones give index, weekday, hh, mm, month: 8 characters, so index 1, weekday 2,
            /// 22:00, month 3 give "12220003". Peak zones add index − 1 after the weekday, and
            /// period plus symbol before the month: 13 characters. FillData parses exactly these
            /// two lengths.
            /// </summary>
            public string ToWrite()
            {
                string output = null;
                if (indexZon < 2) output = indexZon.ToString() + dayOfWeek.ToString("0") + hour.ToString("00") + minute.ToString("00") + month.ToString("00");
                else
                {
                    int ind = indexZon - 1;
                    output = indexZon.ToString() + dayOfWeek.ToString("0") + ind.ToString("0") + hour.ToString("00") + minute.ToString("00") + periodMin.ToString("000") + tarifSymbol + month.ToString("00");
                }
                return output;
            }
            /// <summary>
            /// Recomputes RevisedTariff from the current symbol and assignment settings; it must be
            /// called again after either changes.
            /// </summary>
            public void CalculateRevisedTariff()
            {
                RevisedTariff = NameTarif(TarifSymbol);
            }
            /// <summary>
            /// Without an assignment, B is 1, F is 2, L is 3, M is 4, and any other symbol is 0.
            /// </summary>
            int NameTarif(string t)
            {
                int temp = 0;
                if (t == "B") temp = 1;
                if (t == "F") temp = 2;
                if (t == "L") temp = 3;
                if (t == "M") temp = 4;

                // With an assignment, the hex text becomes an 8-character binary string read as
                // four two-character pairs. Each pair, passed through Utilites.BinToInt and
                // increased by one, gives the number for one symbol: the first pair for M, the
                // last for B. Symbols other than these four still get 0.
                if (enableTarifAssignment && tarifAssignment != null)
                {
                    int val = Utilites.HexToInt(tarifAssignment);
                    string str = Utilites.IntToBin(val, 8);
                    val = Utilites.BinToInt(str[1], str[0]) + 1;
                    int t1 = val;
                    val = Utilites.BinToInt(str[3], str[2]) + 1;
                    int t2 = val;
                    val = Utilites.BinToInt(str[5], str[4]) + 1;
                    int t3 = val;
                    val = Utilites.BinToInt(str[7], str[6]) + 1;
                    int t4 = val;
                    if (t == "B") temp = t4;
                    if (t == "F") temp = t3;
                    if (t == "L") temp = t2;
                    if (t == "M") temp = t1;
                }
                return temp;
            }

            /// <summary>
            /// Copies time, period, result, symbol, type and RevisedTariff, but not month, weekday,
            /// index or assignment settings, so the target keeps its place in the schedule.
            /// </summary>
            public void Copy(Zone zone)
            {
                this.hour = zone.Hour;
                this.minute = zone.Minute;
                this.periodMin = zone.PeriodMin;
                this.result = zone.result;
                this.tarifSymbol = zone.TarifSymbol;
                this.tarifType = zone.TarifType;
                this.RevisedTariff = zone.RevisedTariff;
            }
        }

        /// <summary>
        /// Тарифы дня (список тарифов)
        /// </summary>
        public class DailyTarifs
        {
            /// <summary>
            /// Zones in the order they were added; GetTarifOnDay and ChangeZones both depend on
            /// that order.
            /// </summary>
            public List<Zone> zones = new List<Zone>();
            int dayOfWeek, month;
            public int DayOfWeek
            {
                get { return dayOfWeek; }
                set { dayOfWeek = value; }
            }
            public int Month
            {
                get { return month; }
                set { month = value; }
            }
            public DailyTarifs() { }
            /// <summary>
            /// Stamps the day's month and weekday onto every given zone, so the zones agree with
            /// the checks made in Add.
            /// </summary>
            public DailyTarifs(int Month, int Day, params Zone[] zone)
            {
                this.month = Month;
                this.dayOfWeek = Day;
                zones.Clear();
                if (zone != null) zones.AddRange(zone);
                for (int i = 0; i < zones.Count; i++)
                {
                    zones[i].Month = month;
                    zones[i].DayOfWeek = dayOfWeek;
                }
            }
            public bool Contain(int DayOfWeek, int Month)
            {
                if ((month == Month) && (dayOfWeek == DayOfWeek))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// An empty day takes the first zone's month and weekday, and later zones must match or
            /// are rejected with false. Callers in Shedule ignore the return value.
            /// </summary>
            public bool Add(Zone zone)
            {
                bool output = false;
                if (zones == null) zones = new List<Zone>();
                if (zones.Count == 0)
                {
                    month = zone.Month;
                    dayOfWeek = zone.DayOfWeek;
                }

                if ((month == zone.Month) && (dayOfWeek == zone.DayOfWeek))
                {
                    zones.Add(zone);
                    output = true;
                }
                else output = false;
                return output;
            }

            /// <summary>
            /// Returns RevisedTariff and range as alternating strings. Zone 0 adds no pair; it only
            /// supplies the end time of zone 1's range "t1 - t0", so zone 0 must come earlier in
            /// the list. Example: zone 0 B at 07:00 and zone 1 F at 23:00, without an assignment,
            /// give {"2", "23:00 - 07:00"}. Peak zones show "hh:mm - ppp".
            /// </summary>
            public string[] GetTarifOnDay()
            {
                int k = zones.Count;
                string t0 = null;
                string t1 = null;

                List<string> zonesOut = new List<string>();
                for (int i = 0; i < k; i++)
                {
                    string temp = null;
                    if (zones[i].result == StatesResult.Правильный)
                    {
                        if (zones[i].IndexZon == 0) t0 = zones[i].Hour.ToString("00") + ":" + zones[i].Minute.ToString("00");
                        if (zones[i].IndexZon == 1) t1 = zones[i].Hour.ToString("00") + ":" + zones[i].Minute.ToString("00");
                        if (zones[i].IndexZon == 0) temp = null;
                        if (zones[i].IndexZon == 1) temp = t1 + " - " + t0;
                        if (zones[i].IndexZon > 1)
                        {
                            temp = zones[i].Hour.ToString("00") + ":" + zones[i].Minute.ToString("00") + " - " + zones[i].PeriodMin.ToString("000");
                        }
                    }
                    else
                    {
                        // Zones with a failed result still produce a pair, with their tariff
                        // number and the result text.
                        temp = ResultToString(zones[i].result);
                    }
                    if (temp != null)
                    {
                        zonesOut.Add(zones[i].RevisedTariff.ToString());
                        zonesOut.Add(temp);
                    }
                }
                // Returns null rather than an empty array, and View checks for that null before
                // filling cells.
                if (zonesOut.Count > 0)
                {
                    string[] arr = zonesOut.ToArray();
                    return arr;
                }
                return null;
            }

            /// <summary>
            /// Joins the pairs from GetTarifOnDay into one string with no separators; null when the
            /// day shows nothing.
            /// </summary>
            public string TarifsToStr()
            {
                string output = null;
                string[] temp = GetTarifOnDay();
                for (int i = 0; temp != null && i < temp.Length; i++)
                {
                    output += temp[i];
                }
                return output;
            }
        }

        /// <summary>
        /// Groups one DailyTarifs with lists of day and month labels. Its two ToStr methods
        /// concatenate the labels without separators and return null for an empty list.
        /// </summary>
        public class TarifOnMonth
        {
            public DailyTarifs tarifs;
            public List<string> days = new List<string>();
            public List<string> months = new List<string>();
            public string DaysToStr()
            {
                string output = null;
                for (int i = 0; i < days.Count; i++)
                {
                    output += days[i];
                }
                return output;
            }
            public string MonthsToStr()
            {
                string output = null;
                for (int i = 0; i < months.Count; i++)
                {
                    output += months[i];
                }
                return output;
            }
        }
        #endregion
    }
}
