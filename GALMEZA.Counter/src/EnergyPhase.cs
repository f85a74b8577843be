/*
 * Reads per-phase active and reactive energy for one tariff or all four. Read clears earlier
 * results and queues two packets per tariff, whose Data is the tariff digit followed by a
 * direction digit 0 or 1. Computing parses one reply into six values (active A, B, C, then
 * reactive A, B, C), gives them a negative sign for direction 1, adds them to running sums and
 * appends three EM entries, one per phase. The list and sums build up over Computing calls until
 * the next Read.
 */
using System;
using System.Collections.Generic;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    public class EnergyPhase : Field
    {
        public String format;
        /// <summary>
        /// Raw readings are used unscaled unless a caller changes this.
        /// </summary>
        public double scale = 1;          ///масштаб
        private double summaA;
        private double summaR;

        private List<EM> listEnergy = new List<EM>();
        /// <summary>
        /// When true, Read queues all tariffs 1–4; when false, only the tariff in tarif.
        /// </summary>
        private Boolean enableAllTarifs = false;
        private Int32 tarif = 1;

        #region свойства
        /// <summary>
        /// Read calls this first, so each read starts with an empty list and zero sums.
        /// </summary>
        public void SetZeroSumm()
        {
            this.listEnergy.Clear();
            this.summaA = 0;
            this.summaR = 0;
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

        public List<EM> ListEnergy
        {
            get
            {
                return this.listEnergy;
            }
        }
        #endregion

        /// <summary>
        /// Handles one reply; any exception, such as a too-short Data or Answer, is logged and
        /// nothing is added for that reply.
        /// </summary>
        public override void Computing()     //расчет
        {
            base.Computing();

            try
            {
                Int32 num = 1;
                // The tariff digit Read put in Data; the second character is the direction.
                Int32.TryParse(DefaultPack.Data.Substring(0, 1), out num);
                String category = DefaultPack.Data.Substring(1, 1);
                PhaseSign ps = PhaseSign.Positive;
                // Direction "1" negates every value; "0" or any other character keeps them
                // positive.
                Int32 sign = 1;

                if (category == "0")
                {
                    sign = 1;
                    ps = PhaseSign.Positive;
                }
                if (category == "1")
                {
                    sign = -1;
                    ps = PhaseSign.Negative;
                }

                double activeA = 0;
                double activeB = 0;
                double activeC = 0;
                double reactiveA = 0;
                double reactiveB = 0;
                double reactiveC = 0;

                if (Result == StatesResult.Правильный)
                {
                    Int32 widthNume = 10;
                    if (Enable10Digits)
                    {
                        widthNume = 10;
                    }
                    else
                    {
                        widthNume = 8;
                    }

                    // Six fields of widthNume digits start after 8 leading characters; with width
                    // 10 they span characters 8–67, active A, B, C first, then reactive A, B, C.
                    String anwer = Answer.Substring(8, widthNume * 6);
                    String strActive = anwer.Substring(0, widthNume);
                    String strActive1 = anwer.Substring(widthNume, widthNume);
                    String strActive2 = anwer.Substring(2 * widthNume, widthNume);
                    String strReactive = anwer.Substring(3 * widthNume, widthNume);
                    String strReactive1 = anwer.Substring(4 * widthNume, widthNume);
                    String strReactive2 = anwer.Substring(5 * widthNume, widthNume);
                    Int64 value = 0;

                    // A field that fails to parse stays 0 and marks the whole reply incorrect, but
                    // the remaining fields are still parsed.
                    if (Int64.TryParse(strActive, out value))
                    {
                        activeA = sign * (value * scale);
                    }
                    else
                    {
                        Result = StatesResult.Неправильный;
                    }

                    if (Int64.TryParse(strActive1, out value))
                    {
                        activeB = sign * (value * scale);
                    }
                    else
                    {
                        Result = StatesResult.Неправильный;
                    }

                    if (Int64.TryParse(strActive2, out value))
                    {
                        activeC = sign * (value * scale);
                    }
                    else
                    {
                        Result = StatesResult.Неправильный;
                    }

                    if (Int64.TryParse(strReactive, out value))
                    {
                        reactiveA = sign * (value * scale);
                    }
                    else
                    {
                        Result = StatesResult.Неправильный;
                    }

                    if (Int64.TryParse(strReactive1, out value))
                    {
                        reactiveB = sign * (value * scale);
                    }
                    else
                    {
                        Result = StatesResult.Неправильный;
                    }

                    if (Int64.TryParse(strReactive2, out value))
                    {
                        reactiveC = sign * (value * scale);
                    }
                    else
                    {
                        Result = StatesResult.Неправильный;
                    }
                }
                else
                {
                    activeA = 0;
                    activeB = 0;
                    activeC = 0;
                    reactiveA = 0;
                    reactiveB = 0;
                    reactiveC = 0;
                }

                // Sums are signed, so direction-1 replies lower the totals.
                summaA += activeA + activeB + activeC;
                summaR += reactiveA + reactiveB + reactiveC;

                // Three entries are added even for an incorrect reply, with zero or partly parsed
                // values and the reply's Result.
                listEnergy.Add(new EM(num, activeA, reactiveA, PhaseType.A, ps, format, Result));
                listEnergy.Add(new EM(num, activeB, reactiveB, PhaseType.B, ps, format, Result));
                listEnergy.Add(new EM(num, activeC, reactiveC, PhaseType.C, ps, format, Result));
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "EnergyPhase::Computing() error: " + ex.Message);
            }
        }

        public Boolean EnableAllTarifs
        {
            get { return enableAllTarifs; }
            set { enableAllTarifs = value; }
        }

        public Int32 Tarif
        {
            get { return tarif; }
            set { tarif = value; }
        }

        public override void Read()   //чтение
        {
            SetZeroSumm();
            base.Read();

            this.CountIsReading = 0;

            if (enableAllTarifs)
            {
                // Eight packets with Data "10", "11", "20" … "41".
                for (Int32 i = 1; i <= 4; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        Packet pac = new Packet(DefaultPack);
                        pac.EnableRead = true;
                        pac.Data = i.ToString("0") + j;
                        AddPacs(pac);
                        CountIsReading = CountIsReading + 1;
                    }
                }
            }
            else
            {
                // A tariff outside 1–4 queues nothing, leaving CountIsReading at 0.
                if (tarif > 0 && tarif < 5)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        Packet pac = new Packet(DefaultPack);
                        pac.EnableRead = true;
                        pac.Data = tarif.ToString("0") + j;
                        AddPacs(pac);
                        CountIsReading = CountIsReading + 1;
                    }
                }
            }
        }                            //чтение 
    }
}
