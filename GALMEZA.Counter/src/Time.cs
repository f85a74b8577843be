/*
 * Reads the meter clock and turns it into a display string and a signed offset from the PC clock,
 * and queues packets that read or set the meter time. Read and Write queue the field's default
 * packet once, while WriteGroup splits its data by length into copies of that packet under group
 * commands "D" and "C". Computing runs for each answered packet after Field.Computing. It checks
 * every digit group of a read answer and adds one read value: the formatted time on success, or
 * the result text on failure. TimeCounter and Difference change only on a successful parse, but
 * TimeComputer changes on every call.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

using System.Xml.Serialization; // Пространство имен для работы с XML.


using GALMEZA;

namespace GALMEZA.Counter
{
    /// <summary> Объект,предназначенный для работы с полем Время. </summary>
    public class Time : Field
    {
        /// <summary>
        /// Set to DateTime.Now on each Computing call, including write replies and failed
        /// exchanges.
        /// </summary>
        private DateTime timeComputer = new DateTime();
        /// <summary>
        /// Replaced only when a read answer passes every check; otherwise it keeps the value from
        /// the last good read.
        /// </summary>
        private DateTime timeCounter = new DateTime();
        private double totalSeconds = 0;
        /// <summary>
        /// Rebuilt only after a successful parse, so after a failed read it still shows the
        /// previous offset.
        /// </summary>
        private string difference = null;

        public DateTime TimeComputer { get { return timeComputer; } }
        public DateTime TimeCounter { get { return timeCounter; } }
        public double TotalSeconds { get { return totalSeconds; } set { totalSeconds = value; } }
        public string Difference { get { return difference; } set { difference = value; } }
        #region - - - - - - - - - - Расчетные алгоритмы
        /// <summary>
        /// The base runs first so that failures are counted and the write reply is handled before
        /// the time is parsed.
        /// </summary>
        public override void Computing()
        {
            base.Computing();
            try
            {
                // The offset below is taken from its own DateTime.Now call, not from this value.
                timeComputer = DateTime.Now;


                // In write mode the reply was already handled by Field.Computing, so nothing is
                // parsed and no read value is added here.
                if (this.EnableRead && Result == NetKernel.StatesResult.Правильный)
                {
                    // Takes 13 characters from index 5: weekday (1), hour, minute, second, day,
                    // month and two-digit year (2 each). A shorter answer throws, and the catch
                    // below logs it.
                    string hand_data_Read = Answer.Substring(5, 13);

                    int hour = 0;
                    int minute = 0;
                    int second = 0;
                    int date = 1;
                    int month = 1;
                    int year = 0;

                    #region Week
                    int write_week = 0;
                    // The weekday is the first character of the slice, which is index 5 of the
                    // whole answer.
                    if (!int.TryParse(hand_data_Read.Substring(0, 1), out write_week))
                    {
                        Result = NetKernel.StatesResult.Неправильный;
                    }
                    else
                    {
                        // The weekday is only range-checked, never used; the displayed day comes
                        // from the date itself.
                        if ((0 <= write_week && write_week < 8))
                        {
                        }
                        else
                        {
                            Result = NetKernel.StatesResult.Неправильный;
                        }
                    }
                    #endregion


                    #region Hour
                    int write_hour = 0;
                    // Each group sets the error both when it fails to parse and when it is out of
                    // range. Checking goes on after an error, so every group is still examined.
                    if (int.TryParse(hand_data_Read.Substring(1, 2), out write_hour))
                    {
                        if (0 <= write_hour && write_hour < 24)
                        {
                            hour = write_hour;
                        }
                        else
                        {
                            Result = NetKernel.StatesResult.Неправильный;
                        }
                    }
                    else
                    {
                        Result = NetKernel.StatesResult.Неправильный;
                    }
                    #endregion

                    #region Minute
                    int write_mint = 0;
                    if (int.TryParse(hand_data_Read.Substring(3, 2), out write_mint))
                    {
                        if (0 <= write_mint && write_mint < 60)
                        {
                            minute = write_mint;
                        }
                        else
                        {
                            Result = NetKernel.StatesResult.Неправильный;
                        }
                    }
                    else
                    {
                        Result = NetKernel.StatesResult.Неправильный;
                    }
                    #endregion

                    #region Second
                    int write_second = 0;
                    if (int.TryParse(hand_data_Read.Substring(5, 2), out write_second))
                    {
                        if (0 <= write_second && write_second < 60)
                        {
                            second = write_second;
                        }
                        else
                        {
                            Result = NetKernel.StatesResult.Неправильный;
                        }
                    }
                    else
                    {
                        Result = NetKernel.StatesResult.Неправильный;
                    }
                    #endregion

                    #region Date
                    int write_date = 0;
                    if (int.TryParse(hand_data_Read.Substring(7, 2), out write_date))
                    {
                        // The day is only checked to be between 1 and 31. It is not checked
                        // against the month; the DateTime constructor catches that case.
                        if (0 < write_date && write_date < 32)
                        {
                            date = write_date;
                        }
                        else
                        {
                            Result = NetKernel.StatesResult.Неправильный;
                        }
                    }
                    else
                    {
                        Result = NetKernel.StatesResult.Неправильный;
                    }
                    #endregion

                    #region Month
                    int write_month = 0;
                    if (int.TryParse(hand_data_Read.Substring(9, 2), out write_month))
                    {
                        if (0 < write_month && write_month < 13)
                        {
                            month = write_month;
                        }
                        else
                        {
                            Result = NetKernel.StatesResult.Неправильный;
                        }
                    }
                    else
                    {
                        Result = NetKernel.StatesResult.Неправильный;
                    }
                    #endregion

                    #region Year
                    int write_year = 0;
                    // There is no range check on the year. Any two digits that parse are accepted,
                    // for example "99" gives 2099.
                    if (int.TryParse(hand_data_Read.Substring(11, 2), out write_year))
                    {
                        // A two-digit year is read as 20xx, so "24" gives 2024.
                        year = 2000 + write_year;
                    }
                    else
                    {
                        Result = NetKernel.StatesResult.Неправильный;
                    }
                    #endregion
                    #region Result OK
                    // Each field falls back to a default when invalid, but any error skips
                    // building the date, so the defaults are never shown.
                    if (Result == NetKernel.StatesResult.Правильный)
                    {
                        // The ranges checked above do not stop dates such as 31.02; DateTime
                        // throws and the catch logs it without adding a read value.
                        this.timeCounter = new DateTime(year, month, date, hour, minute, second, 0);
                        // A positive delta means the meter clock is ahead. For example, the meter
                        // at 12:00:30 and the PC at 12:00:00 gives "+ 30 с.".
                        TimeSpan deltatime = this.timeCounter - DateTime.Now;
                        // Cleared first so the sign prefix below starts a fresh string instead of
                        // adding to the old one.
                        difference = null;
                        if (deltatime.TotalSeconds >= 0)
                        {
                            this.difference = "+ ";
                        }
                        else
                        {
                            this.difference = "- ";
                        }

                        // TimeSpan components share the sign of the whole span, so Math.Abs strips
                        // it and only the prefix shows direction. Zero components are skipped. For
                        // example, a meter 1 h 0 m 5 s behind gives "- 1 ч. 5 с.".
                        if (Math.Abs(deltatime.Days) > 0)
                        {
                            this.difference += Math.Abs(deltatime.Days).ToString() + " д. ";
                        }
                        if (Math.Abs(deltatime.Hours) > 0)
                        {
                            this.difference += Math.Abs(deltatime.Hours).ToString() + " ч. ";
                        }
                        if (Math.Abs(deltatime.Minutes) > 0)
                        {
                            this.difference += Math.Abs(deltatime.Minutes).ToString() + " м. ";
                        }
                        // Always true, so seconds are always appended, even when zero (for example
                        // "+ 0 с.").
                        if (Math.Abs(deltatime.Seconds) >= 0)
                        {
                            this.difference += Math.Abs(deltatime.Seconds).ToString() + " с.";
                        }

                        int indexDOW = (int)this.timeCounter.DayOfWeek;
                        string WeekdayS = null;
                        // DayOfWeek runs from 0 (Sunday) to 6, so WeekdayShort is indexed from
                        // Sunday.
                        if (0 <= indexDOW && indexDOW < 8)
                        {
                            WeekdayS = Utilites.WeekdayShort[indexDOW];
                        }



                        // The value is the time as HH:mm:ss, then the weekday, then the date as
                        // yyyy.MM.dd, joined by spaces. If WeekdayS stayed null, two spaces are
                        // left in its place.
                        string timeForm = this.timeCounter.ToString("HH:mm:ss") + " " + WeekdayS + " " + this.timeCounter.ToString("yyyy.MM.dd");
                        AddValueToRead(timeForm);
                    }
                    else
                    {
                        // A failed parse still adds an entry, so GetValueFromRead(0) returns text
                        // rather than going out of range.
                        AddValueToRead(NetKernel.ResultToString(Result));
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // For an exception such as an impossible date, Result can stay OK with no read
                // value. GetValueFromRead(0) then returns the Нет_События text.
                NetKernel.Log.Message(NetKernel.LogLevel.Error, "Time::Computing() error: " + ex.Message);
            }
        }
        #endregion
        #region - - - - - - - - - - Команды
        /// <summary>Составляет комплект команд для считывания параметров времени из счетчика.</summary>
        public override void Read()
        {
            // Field.Read resets the counters, clears the read list, turns on EnableRead and sets
            // the packet Data to null, so the read request carries no payload.
            base.Read();


            // The time read needs just this one packet; CountPacks becomes 1 only if the send
            // queue accepts it.
            AddPacs(DefaultPack);
        }


        /// <summary>Составляет комплект команд для записи параметров времени в счетчик.</summary>
        ///<param name="data">полезная информация</param>
        public override void Write(string data)
        {
            // Field.Write fills DefaultPack.Data from data, or from the first write value when
            // data is null.
            base.Write(data);
            
            AddPacs(DefaultPack);

            // This counter goes up even when the queue refuses the packet, so it can differ from
            // CountPacks.
            CountWriteCommands += 1;
        }


        /// <summary>Составляет комплект команд для групповой записи параметров времени в счетчик.</summary>
        ///<param name="data">полезная информация</param>
        public override void WriteGroup(string data)
        {
            base.WriteGroup(data);


            // Null or empty data queues nothing. So does any length other than 6, 7 or 13, and
            // then CountWriteCommands stays at 0 after the reset in Field.WriteGroup.
            if (!string.IsNullOrEmpty(data))
            {
                if (data.Length == 13)
                {
                    // Each command goes in a copy of DefaultPack, so setting Data and Com_G here
                    // leaves the default packet as it was.
                    NetKernel.Packet pack = new NetKernel.Packet(DefaultPack);
                    // For a 13-character string, characters 0 to 6 go under "D" and characters 7
                    // to 12 under "C", matching the 7- and 6-character cases below.
                    pack.Data = data.Substring(0, 7);
                    pack.EnableWriteGroup = true;
                    pack.Com_G = "D";

                    NetKernel.Packet pack2 = new NetKernel.Packet(DefaultPack);
                    pack2.Data = data.Substring(7, 6);
                    pack2.EnableWriteGroup = true;
                    pack2.Com_G = "C";


                    // The "D" packet is queued before the "C" packet.
                    AddPacs(pack);
                    CountWriteCommands += 1;


                    AddPacs(pack2);
                    CountWriteCommands += 1;
                }

                // These are separate ifs, but the lengths 13, 6 and 7 rule each other out, so at
                // most one branch runs.
                if (data.Length == 6)
                {
                    NetKernel.Packet pack = new NetKernel.Packet(DefaultPack);
                    pack.Data = data;
                    pack.EnableWriteGroup = true;
                    pack.Com_G = "C";

                    AddPacs(pack);

                    CountWriteCommands += 1;
                }
                // A 7-character string alone goes under "D", just like the first part of a
                // 13-character string.
                if (data.Length == 7)
                {
                    NetKernel.Packet pack = new NetKernel.Packet(DefaultPack);
                    pack.Data = data;
                    pack.EnableWriteGroup = true;
                    pack.Com_G = "D";

                    AddPacs(pack);

                    CountWriteCommands += 1;
                }
            }
        }
        #endregion
    }

}
