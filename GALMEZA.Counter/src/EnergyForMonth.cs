/*
 * Reads energy totals per month and tariff from a meter, going back month by month from the month
 * of the DateTime member, and files each parsed reply as an EM record under its month slot. Read
 * clears earlier results, picks the command set from the device kind and version, creates one
 * MonthEnergy slot per month, and queues one packet per month and per command, with Data holding
 * MMYY and HelpData holding the 1-based slot number. Computing handles one reply: it turns the
 * reply's command into a tariff 1–4, finds the slot from HelpData, parses the scaled values and
 * stores the EM there. The summed totals and the negative-value flag build up over Computing calls
 * until the next Read resets them.
 */
using System;
using System.Collections.Generic;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    public class EnergyForMonth : Field
    {
        /// <summary>
        /// Command set A, one command per tariff 1–4; used for version _A and as the default for
        /// any other case.
        /// </summary>
        private String[] com_energymonthA = { "0B", "0C", "0D", "0E" };
        /// <summary>
        /// Command set B, chosen only for ART devices of version _B or _D; it maps to the same
        /// tariffs 1–4 as set A.
        /// </summary>
        private String[] com_energymonthB = { "2B", "2C", "2D", "2E" };
        /// <summary>
        /// Working command set; Read replaces it before it queues packets, so this starting value
        /// is overwritten.
        /// </summary>
        private String[] com_energymonth = { "0B", "0C", "0D", "0E" };                        /* команда */

        public String format;
        /// <summary>
        /// Raw integer readings are multiplied by this; e.g. raw "0001234567" gives 1234567 ×
        /// 0.00001 = 12.34567.
        /// </summary>
        public double scale = 0.00001;          ///масштаб
        /// <summary>
        /// Slot i−1 holds month slot i, where slot 1 is the starting month and each next slot is
        /// one month earlier. Read replaces the whole array, so an array taken from MonthEnergies
        /// before a Read keeps the old results.
        /// </summary>
        private MonthEnergy[] monthEnergy = new MonthEnergy[24];

        private double summaA;
        private double summaR;
        private List<EM> currentEnergy = new List<EM>();
        public Int32 ViewIndex
        {
            get { return viewIndex; }
            set { viewIndex = value; }
        }
        /// <summary>
        /// Number of month slots Read fills; Read sets it back to 24 when it finishes, so a smaller
        /// value applies to one Read only.
        /// </summary>
        private Int32 countMonthForRead = 24;
        private Int32 viewIndex;
        /// <summary>
        /// Set by Computing when any parsed active or reactive value is below zero; Read clears it.
        /// </summary>
        private Boolean isNegativeValue;

        #region свойства
        public List<EM> CurrentEnergy
        {
            get { return currentEnergy; }
            set { currentEnergy = value; }
        }

        public MonthEnergy[] MonthEnergies
        {
            get { return this.monthEnergy; }
        }

        /// <summary>
        /// Clears the running sums and this object's view index, but leaves the slots' own view
        /// indexes alone (ViewIndexToZero handles those).
        /// </summary>
        public void SetZeroSumm()
        {
            viewIndex = 0;
            this.summaA = 0;
            this.summaR = 0;
        }

        /// <summary>
        /// Slots past the months last read are null and are skipped.
        /// </summary>
        public void ViewIndexToZero()
        {
            viewIndex = 0;

            for (int i = 0; i < monthEnergy.Length; i++)
            {
                if (monthEnergy[i] != null)
                {
                    monthEnergy[i].ViewIndex = 0;
                }
            }
        }
               
        public double GetSummaA
        {
            get
            {
                return this.summaA;
            }
        }
        public double GetSummaR
        {
            get
            {
                return this.summaR;
            }
        }
        public Boolean IsNegativeValue
        {
            get
            {
                return this.isNegativeValue;
            }
            set
            {
                this.isNegativeValue = value;
            }
        }
        #endregion

        /// <summary>
        /// Turns one meter reply into an EM for one month and tariff; any exception, including a
        /// bad slot number or a reply too short for Substring, is logged and nothing is stored for
        /// that reply.
        /// </summary>
        public override void Computing()     //расчет
        {
            base.Computing();

            try
            {
                Int32 ratein = 0;
                Int32 monthin = 0;
                double active = 0;
                double reactive = 0;
                
                // Each command from either set maps to the same tariff, e.g. "0C" and "2C" both
                // give tariff 2; any other command leaves the tariff at 0.
                string com = DefaultPack.Com_R;

                    if (com == "0B")
                    {
                        ratein = 1;
                    }
                    if (com == "0C")
                    {
                        ratein = 2;
                    }
                    if (com == "0D")
                    {
                        ratein = 3;
                    }
                    if (com == "0E")
                    {
                        ratein = 4;
                    }

                    
                
                    if (com == "2B")
                    {
                        ratein = 1;
                    }
                    if (com == "2C")
                    {
                        ratein = 2;
                    }
                    if (com == "2D")
                    {
                        ratein = 3;
                    }
                    if (com == "2E")
                    {
                        ratein = 4;
                    }


                // The slot number Read put in HelpData; if it is missing or cannot be parsed it
                // stays 0, the slot lookup below throws, and the catch logs it.
                Int32 month = 0;
                if (DefaultPack.HelpData != null)
                {
                    Int32.TryParse(DefaultPack.HelpData, out month);
                }

                if (DefaultPack.Data != null)
                {
                    Int32.TryParse(DefaultPack.Data.Substring(0, 2), out monthin);
                    Int32.TryParse(DefaultPack.Data.Substring(2, 2), out monthin);
                }

                // The EM takes its date from the slot and starts with zero values; the parsed
                // values are filled in below.
                EM em = new EM(monthEnergy[month - 1].Date, ratein, active, reactive, this.format, this.Result);
                em.Index = month;

                if (Result == StatesResult.Правильный)
                {
                    // Each value field is 10 digits wide when Enable10Digits is on and 8 wide when
                    // it is off.
                    Int32 widthNume = 10;
                    if (Enable10Digits)
                    {
                        widthNume = 10;
                    }
                    else
                    {
                        widthNume = 8;
                    }

                    // ART replies carry active then reactive after 6 leading characters; with
                    // width 8, active is characters 6–13 and reactive 14–21. Other devices carry
                    // only the active field at offset 6.
                    if (IsART())
                    {
                        String anwer = Answer.Substring(6, widthNume * 2);
                        String strActive = anwer.Substring(0, widthNume);
                        String strReactive = anwer.Substring(widthNume, widthNume);
                        Int64 value = 0;

                        if (Int64.TryParse(strActive, out value))
                        {
                            active = (value * scale);
                        }
                        else
                        {
                            // A field that cannot be parsed marks the whole reply as incorrect and
                            // counts as 0; em.Result below takes this updated state.
                            Result = StatesResult.Неправильный;
                            active = 0;
                        }

                        value = 0;

                        if (Int64.TryParse(strReactive, out value))
                        {
                            reactive = (value * scale);
                        }
                        else
                        {
                            Result = StatesResult.Неправильный;
                            reactive = 0;
                        }
                    }
                    else
                    {
                        String str = Answer.Substring(6, widthNume);
                        reactive = 0;
                        Int64 value = 0;

                        if (Int64.TryParse(str, out value))
                        {
                            active = (value * scale);
                        }
                        else
                        {
                            Result = StatesResult.Неправильный;
                            active = 0;
                        }
                    }
                    // Totals across all months and tariffs since the last Read.
                    summaA += active;
                    summaR += reactive;

                    if (active < 0 || reactive < 0)
                    {
                        this.isNegativeValue = true;
                    }

                    em.Active = active;
                    em.Reactive = reactive;
                    em.Result = this.Result;
                }
                else
                {
                    // A failed reply still produces an entry with zero values, so the slot keeps a
                    // record for that tariff.
                    em.Active = 0;
                    em.Reactive = 0;
                }

                Int32 index = month - 1;
                // MonthEnergy.Add rejects the entry if its month and year differ from the slot's;
                // the return value is not checked here.
                monthEnergy[index].Add(em);
                // The raw answer string, not the parsed value, goes into the read list.
                AddValueToRead(Answer);
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "EnergyForMonth::Computing() error: " + ex.Message);
            }
        }

        public Int32 CountMonthForRead
        {
            get { return countMonthForRead; }
            set { countMonthForRead = value; }
        }

        /// <summary>
        /// Builds the packet queue for a fresh read; earlier month data, sums, view indexes and the
        /// negative flag are all reset first.
        /// </summary>
        public override void Read()   //чтение
        {
            this.ViewIndexToZero();
            this.ViewIndex = 0;

            base.Read();

            isNegativeValue = false;

            // A new array drops every slot from the previous read.
            monthEnergy = null;
            monthEnergy = new MonthEnergy[24];
            try
            {
                SetZeroSumm();
                this.CountIsReading = 0;

                // Default to set A; only ART devices of version _B or _D switch to set B, and
                // every other case keeps A.
                com_energymonth = com_energymonthA;                                    //команда

                if (IsART())
                {
                    if (this.Ver == CounterVersion._A)
                    {
                        com_energymonth = com_energymonthA;
                    }
                    if (this.Ver == CounterVersion._B)
                    {
                        com_energymonth = com_energymonthB;
                    }
                    if (this.Ver == CounterVersion._D)
                    {
                        com_energymonth = com_energymonthB;
                    }
                }
                else
                {
                    if (this.Ver == CounterVersion._A)
                    {
                        com_energymonth = com_energymonthA;
                    }
                }

                // Start from the first day of the month of the DateTime member; each loop pass
                // steps one month back.
                DateTime dt = new DateTime(DateTime.Year, DateTime.Month, 1, 0, 0, 0);
                for (Int32 i = 1; i <= countMonthForRead; i++)
                {
                    // The slot is created before its packets, so Computing can find it by the slot
                    // number in HelpData.
                    monthEnergy[i - 1] = new MonthEnergy(i, dt); 

                    for (Int32 j = 0; j < com_energymonth.Length; j++)
                    {
                        Packet pac = new Packet(DefaultPack);
                        pac.EnableRead = true;

                        // Year minus 2000 as two digits, e.g. month 3 with year offset 7 gives
                        // Data "0307".
                        Int32 year = dt.Year - 2000;
                        Int32 month = dt.Month;

                        pac.Data = month.ToString("00") + year.ToString("00");
                        pac.HelpData = i.ToString();
                        pac.Com_R = com_energymonth[j];

                        AddPacs(pac);
                        // Total packets = months × commands, e.g. 24 × 4 = 96.
                        CountIsReading = CountIsReading + 1;
                    }
                    dt = dt.AddMonths(-1);
                }

                // Restores the default month count for the next Read.
                countMonthForRead = 24;
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "EnergyForMonth::Read() error: " + ex.Message);
            }
        }                            //чтение 

        /// <summary>
        /// One month's slot: its number, its first-day date and the EM entries for its tariffs.
        /// </summary>
        public class MonthEnergy
        {
            private Int32 index;
            private Int32 viewIndex;

            public Int32 ViewIndex
            {
                get { return viewIndex; }
                set { viewIndex = value; }
            }

            private DateTime date = DateTime.MinValue;
            public DateTime Date
            {
                get
                {
                    return date;
                }
                set
                {
                    date = value;
                }
            }

            public Int32 Index
            {
                get
                {
                    return index;
                }
                set
                {
                    index = value;
                }
            }

            private List<EM> energyM = new List<EM>();
            public List<EM> EnergyM {
                get
                {
                    return energyM;
                }
            }

            /// <summary>
            /// Accepts an entry only when its month and year match the slot's date; otherwise it
            /// returns false and the list is unchanged.
            /// </summary>
            public bool Add(EM em)
            {
                Boolean result = false;
                DateTime date1 = em.Date;
                if (date1.Month == date.Month)
                {
                    if (em.Date.Year == date.Year)
                    {
                        energyM.Add(em);
                        result = true;
                    }
                }

                return result;
            }



            public MonthEnergy(Int32 Index, DateTime Date)
            {
                this.index = Index;
                this.date = Date;
                this.viewIndex = 0;
            }
        }
    }
}
