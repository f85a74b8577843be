/*
 * Turns meter replies into energy values. EM holds one tariff reading: active and reactive values,
 * the exchange result, an optional date, phase and sign. It renders the values as text only when
 * the result is Правильный. Energy, EnergyCEO and EnergyBeginDay derive from Field. Read clears
 * their running sums and queues one copy of DefaultPack per command. Computing, run on an answered
 * packet, cuts fixed-position digit runs from Answer, multiplies them by scale and adds them to
 * the sums. Energy and EnergyBeginDay collect the results as EM entries in a list, while EnergyCEO
 * stores formatted text through AddValueToRead.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.Xml.Serialization; // Пространство имен для работы с XML.


using GALMEZA;

namespace GALMEZA.Counter
{
    /// <summary> Тариф энергии </summary>
    public class EM
    {
        #region Active, Reactive,ActiveS, ReactiveS,
        /// <summary>
        /// Active value as passed by a constructor or the Active setter; R below is the reactive
        /// counterpart. Callers in this file pass values already multiplied by scale.
        /// </summary>
        private double A = 0;
        private double R = 0;
        /// <summary>
        /// Tariff number fixed at construction, since the property has no setter. Energy stores a
        /// number from 1 to 4 derived from the command, and EnergyBeginDay stores the tariff digit
        /// from the packet data.
        /// </summary>
        private int tarif = 0;
        public double Active { get { return A; } set { A = value; } }
        public double Reactive { get { return R; } set { R = value; } }
        public int Tarif { get { return tarif; } }
        /// <summary>
        /// The number is formatted with format only when result is Правильный. Any other result
        /// gives the NetKernel.ResultToString text instead, so a failed reading never shows as
        /// zero. A null format falls back to plain ToString.
        /// </summary>
        public string ActiveS { get { if (result == NetKernel.StatesResult.Правильный) { if (format != null) { return A.ToString(format); } return A.ToString(); } return NetKernel.ResultToString(result); } }
        public string ReactiveS { get { if (result == NetKernel.StatesResult.Правильный) { if (format != null) { return R.ToString(format); } return R.ToString(); } return NetKernel.ResultToString(result); } }
        /// <summary>
        /// Free slot for the caller; EnergyBeginDay stores the day offset (0 or 1) here.
        /// </summary>
        private int index;
        public int Index { get { return index; } set { index = value; } }

        private NetKernel.StatesResult result;
        public NetKernel.StatesResult Result { get { return result; } set { result = value; } }
        #endregion
        /// <summary>
        /// Every constructor overwrites this default with its Format argument. The caller's value,
        /// including null, therefore decides the text of ActiveS and ReactiveS.
        /// </summary>
        private string format = "N5";
        public string Format { get { return format; } set { format = value; } }

        /// <summary>
        /// MinValue marks an entry without a date; the Energy classes assign Date after
        /// construction.
        /// </summary>
        private DateTime date = DateTime.MinValue;
        public DateTime Date { get { return date; } set { date = value; } }

        /// <summary>
        /// Phase defaults to A; only the seven-argument constructor sets phase and sign.
        /// </summary>
        private PhaseType phase = PhaseType.A;
        public PhaseType Phase { get { return phase; } set { phase = value; } }

        private PhaseSign sign;
        public PhaseSign Sign { get { return sign; } set { sign = value; } }



        /// <summary>
        /// Dated constructor, used by EnergyBeginDay before parsing so that the entry exists even
        /// when the reply is rejected.
        /// </summary>
        public EM(DateTime Date, int Tarif, double a, double r, string Format, NetKernel.StatesResult result)
        {
            date = Date;
            tarif = Tarif;
            A = a; R = r;
            format = Format;
            this.result = result;
        }
        /// <summary>
        /// Undated constructor; Date stays MinValue until the caller assigns it.
        /// </summary>
        public EM(int Tarif, double a, double r, string Format, NetKernel.StatesResult result)
        {
            date = DateTime.MinValue;
            tarif = Tarif;
            A = a; R = r;
            format = Format;
            this.result = result;
        }

        /// <summary>
        /// Same as the undated constructor, but also records phase and sign.
        /// </summary>
        public EM(int Tarif, double a, double r, PhaseType PhaseType, PhaseSign phaseSign, string Format, NetKernel.StatesResult result)
        {
            this.phase = PhaseType;
            this.sign = phaseSign;

            date = DateTime.MinValue;
            tarif = Tarif;
            A = a; R = r;
            format = Format;
            this.result = result;
        }


    }

    /// <summary>Объект,предназначенный для работы с полем Энергия.
    /// Под этим параметром понимается суточное потребление активной электроэнергии по тарифам.
    /// Как правило, сюда входит 4 значения за текущий день.
    /// На каждый тариф используется отдельный пакет данных.</summary>
    public class Energy : Field
    {
        #region - - - - - - - - - - Команды  +A
        /// <summary>
        /// Commands for the paired active/reactive layout (IsART). Read sends one packet per entry,
        /// and Computing maps these four commands to tariff numbers 1 to 4.
        /// </summary>
        private string[] com_energy = new string[4] { "18", "19", "1A", "1B" };
        /// <summary>
        /// Commands for the single-value layout. Read tags each command with its position 0 to 7 in
        /// HelpData; Computing reads positions 0 to 3 as active and 4 to 7 as reactive. Computing
        /// maps E, W, V, U, and separately X, Y, O, N, each to tariff numbers 1 to 4.
        /// </summary>
        private string[] com_energy2 = new string[8] { "E", "W", "V", "U", "X", "Y", "O", "N" };
        #endregion

        /// <summary>
        /// Format string handed to every EM this field creates; null leaves the values as default
        /// double text.
        /// </summary>
        public string format;

        /// <summary>
        /// Multiplier applied to every parsed integer. With 0.001, a digit run 00012345 becomes
        /// 12.345.
        /// </summary>
        public double scale = 1.0;

        /// <summary>
        /// Running totals since the last SetZeroSumm; Read resets them before queuing commands.
        /// </summary>
        private double summaA = 0;
        private double summaR = 0;
        private int index = 0;

        /// <summary>
        /// Entries added by Computing, one per answered packet, in arrival order; Read clears the
        /// list.
        /// </summary>
        private List<EM> listE = new List<EM>();
        public List<EM> ListEnergy { get { return listE; } set { listE = value; } }

        /// <summary>
        /// Resets only the counters and totals; Read clears the entry list separately.
        /// </summary>
        public void SetZeroSumm()
        {
            index = 0;
            summaA = 0;
            summaR = 0;
        }
        public double GetSummaA { get { return summaA; } }
        public double GetSummaR { get { return summaR; } }

        #region - - - - - - - - - - Расчет
        /// <summary> Метод, используемый для расчета потребленной электроэнергии. </summary>
        public override void Computing()
        {
            // The base Computing runs first, so error counts and IsChange are updated even if the
            // parsing below throws.
            base.Computing();
            try
            {
                // Фаза A, B, C
                int phase = 0;
                // The request command decides the tariff number. Each of the three command sets
                // maps its four commands to 1 to 4, and any other command leaves 0.
                if (this.DefaultPack.Com_R == "18") phase = 1;
                if (this.DefaultPack.Com_R == "19") phase = 2;
                if (this.DefaultPack.Com_R == "1A") phase = 3;
                if (this.DefaultPack.Com_R == "1B") phase = 4;
                if (this.DefaultPack.Com_R == "X") phase = 1;
                if (this.DefaultPack.Com_R == "Y") phase = 2;
                if (this.DefaultPack.Com_R == "O") phase = 3;
                if (this.DefaultPack.Com_R == "N") phase = 4;
                if (this.DefaultPack.Com_R == "E") phase = 1;
                if (this.DefaultPack.Com_R == "W") phase = 2;
                if (this.DefaultPack.Com_R == "V") phase = 3;
                if (this.DefaultPack.Com_R == "U") phase = 4;

                int plus = 0;
                // HelpData holds the packet's position as set by Read. A missing or non-numeric
                // value leaves plus at 0, which selects the active branch.
                int.TryParse(this.DefaultPack.HelpData, out plus);

                double ia = 0;
                double ir = 0;

                // Only a correct exchange is parsed. Otherwise an entry with zero values and the
                // failing result is still added, so the list keeps one entry per answer.
                if (this.Result == NetKernel.StatesResult.Правильный)
                {
                    index++;
                    // Расчет
                    string answer;
                    // Values are ten digits wide when Enable10Digits is set and eight otherwise;
                    // this is the width of each digit run cut from the reply.
                    int length = 10;
                    if (this.Enable10Digits)
                    {
                        length = 10;
                    }
                    else
                    {
                        length = 8;
                    }

                    if (IsART())
                    {
                        // Paired layout: two runs of length digits start at index 6, active first.
                        // With 8 digits this takes 16 characters, indices 6 to 21. A reply that is
                        // too short makes Substring throw; the catch logs it and no entry is
                        // added.
                        answer = this.Answer.Substring(6, length * 2);

                        string a = answer.Substring(0, length);
                        string r = answer.Substring(length, length);
                        // Active
                        long ly = 0;
                        // A run that is not an integer marks the whole field Неправильный and
                        // counts as 0. The value is still added to the sums.
                        if (long.TryParse(a, out ly))
                        {
                            ia = (1.0 * ly) * scale;
                        }
                        else
                        {
                            this.Result = NetKernel.StatesResult.Неправильный;
                            ia = 0;
                        }
                        // Reactive
                        ly = 0;
                        if (long.TryParse(r, out ly))
                        {
                            ir = (1.0 * ly) * scale;
                        }
                        else
                        {
                            this.Result = NetKernel.StatesResult.Неправильный;
                            ir = 0;
                        }
                        // Totals grow even when one run failed, by 0 for that run.
                        summaA += ia;
                        summaR += ir;
                        // Either way an entry is added carrying the current Result, so a parse
                        // failure shows as result text through ActiveS and ReactiveS.
                        if (this.Result == NetKernel.StatesResult.Правильный)
                        {
                            EM em = new EM(phase, ia, ir, this.format, this.Result);
                            em.Date = this.DateTime;
                            listE.Add(em);
                        }
                        else
                        {
                            EM em = new EM(phase, ia, ir, this.format, this.Result);
                            em.Date = this.DateTime;
                            listE.Add(em);
                        }
                    }
                    else
                    {
                        // Single-value layout: one run of length digits starting at index 5.
                        answer = this.Answer.Substring(5, length);

                        long ly = 0;
                        if (long.TryParse(answer, out ly))
                        {
                            ia = (1.0 * ly) * scale;
                        }
                        else
                        {
                            this.Result = NetKernel.StatesResult.Неправильный;
                            ia = 0;
                        }

                        // Проверка на 4 тариф
                        if (plus < 4)
                        {
                            // Active
                            summaA += ia;
                            if (this.Result == NetKernel.StatesResult.Правильный)
                            {
                                EM em = new EM(phase, ia, 0, this.format, this.Result);
                                em.Date = this.DateTime;
                                listE.Add(em);
                            }
                            else
                            {
                                EM em = new EM(phase, ia, 0, this.format, this.Result);
                                em.Date = this.DateTime;
                                listE.Add(em);
                            }
                        }
                        else
                        {
                            // Reactive
                            summaR += ia;
                            // Positions 4 to 7 reach this branch. For example, command Y sent at
                            // position 5 gives an entry with tariff 2, Active 0 and the scaled
                            // value as Reactive.
                            if (this.Result == NetKernel.StatesResult.Правильный)
                            {
                                EM em = new EM(phase, 0, ia, this.format, this.Result);
                                em.Date = this.DateTime;
                                listE.Add(em);
                            }
                            else
                            {
                                EM em = new EM(phase, 0, ia, this.format, this.Result);
                                em.Date = this.DateTime;
                                listE.Add(em);
                            }
                        }
                    }
                }
                else
                {
                    EM em = new EM(phase, 0, 0, this.format, this.Result);
                    em.Date = this.DateTime;
                    listE.Add(em);
                }


            }
            catch (Exception ex)
            {
                // Any exception, such as from a short or null Answer, is only logged. The field
                // keeps the entries added before it.
                NetKernel.Log.Message(NetKernel.LogLevel.Error, "Energy::Computing() error: " + ex.Message);
            }
        }
        #endregion
        #region - - - - - - - - - - Команды
        /// <summary>Составляет комплект команд для считывания данных.</summary>
        public override void Read()
        {
            // Оббнуление накопленных величин потребления.
            SetZeroSumm();
            // Clearing the list together with the sums keeps entries from an earlier read out of
            // the new one.
            listE.Clear();
            //очистка данных
            base.Read();

            string[] array;

            // The meter type picks the command set: four paired commands or eight single-value
            // ones.
            if (IsART())
            {
                array = com_energy;
            }
            else
            {
                array = com_energy2;
            }

            for (int i = 0; i < array.Length; i++)
            {
                // Each packet copies DefaultPack after base.Read has reset it, so only the command
                // and the position differ between packets.
                NetKernel.Packet pack = new NetKernel.Packet(DefaultPack);
                pack.EnableRead = true;
                pack.Com_R = array[i];
                // The position travels in HelpData so that Computing can tell active replies from
                // reactive ones.
                pack.HelpData = i.ToString();
                // AddPacs counts the packet only if the send queue accepts it.
                AddPacs(pack);
            }
        }
        #endregion
    }

    /// <summary>
    /// Объект, предназначенный для работы с полем накопленной энергии.
    /// Используется один пакет данных.
    /// </summary>
    public class EnergyCEO : Field
    {
        #region - - - - - - - - - - Команды
        /// <summary>
        /// A single command, so one accumulated value is read per Read.
        /// </summary>
        private string[] com_energy = new string[1] { "E" };

        #endregion

        public string format;

        public double scale = 1.0;

        /// <summary>
        /// Totals across Computing calls since the last SetZeroSumm; only summaA changes in this
        /// class.
        /// </summary>
        private double summaA = 0;
        private double summaR = 0;
        private int index = 0;

        public void SetZeroSumm()
        {
            index = 0;
            summaA = 0;
            summaR = 0;
        }
        public double GetSummaA { get { return summaA; } }
        public double GetSummaR { get { return summaR; } }

        #region - - - - - - - - - - Расчет
        /// <summary>Метод, используемый для расчета накопленной энергии в кВт/ч.</summary>
        public override void Computing()
        {
            base.Computing();

            try
            {
                double ia = 0;

                #region Result == OK
                // A correct exchange is parsed; anything else stores the result text, so
                // ListValueRead still gets one string per answer.
                if (this.Result == NetKernel.StatesResult.Правильный)
                {
                    index++;
                    // Расчет
                    string answer;
                    int length = 8;

                    // Always eight digits from index 5, whatever Enable10Digits says. For example,
                    // 00012345 with scale 0.01 gives 123.45.
                    answer = this.Answer.Substring(5, length);



                    long ly = 0;
                    if (long.TryParse(answer, out ly))
                    {
                        ia = (1.0 * ly) * scale;
                    }
                    else
                    {
                        this.Result = NetKernel.StatesResult.Неправильный;
                        ia = 0;
                    }
                    summaA += ia;
                    if (this.Result == NetKernel.StatesResult.Правильный)
                    {
                        // The text is formatted with format; a null format gives default double
                        // text.
                        AddValueToRead(ia.ToString(this.format));
                    }
                    else
                    {
                        AddValueToRead(NetKernel.ResultToString(Result));
                    }
                }
                #endregion
                #region Result != OK
                else
                {
                    AddValueToRead(NetKernel.ResultToString(Result));
                }
                #endregion
            }
            catch (Exception ex)
            {
                NetKernel.Log.Message(NetKernel.LogLevel.Error, "EnergyCEO::Computing() error: " + ex.Message);
            }
        }
        #endregion
        #region - - - - - - - - - - Команды
        /// <summary>Составляет комплект команд для считывания данных.</summary>
        public override void Read()
        {
            // There is no entry list here; base.Read clears the read values that AddValueToRead
            // fills.
            SetZeroSumm();
            //очистка данных
            base.Read();

            string[] array = com_energy;

            for (int i = 0; i < array.Length; i++)
            {
                // One copy of DefaultPack carrying the command; no HelpData is set because only
                // one packet is sent.
                NetKernel.Packet pack = new NetKernel.Packet(DefaultPack);
                pack.EnableRead = true;
                pack.Com_R = array[i];
                AddPacs(pack);
            }
        }
        #endregion
    }

    /// <summary>
    /// Reads energy per tariff for the day of DateTime and the day before. Read queues eight
    /// requests whose data carries a day digit and a tariff digit. Computing builds one dated EM
    /// per answer into ListEnergy.
    /// </summary>
    public class EnergyBeginDay : Field
    {
        public string format;

        public double scale = 1.0;

        private double summaA = 0;
        private double summaR = 0;
        private int index = 0;
        private int selectDay = 0;
        /// <summary>
        /// Also clears the result list, so Read starts with an empty ListEnergy.
        /// </summary>
        public void SetZeroSumm()
        {
            listResult.Clear();
            index = 0;
            summaA = 0;
            summaR = 0;
        }
        public double GetSummaA { get { return summaA; } }
        public double GetSummaR { get { return summaR; } }

        public int SelectDay { get { return selectDay; } set { selectDay = value; } }
        /// <summary>
        /// Capacity 16 is only an initial size; Read queues eight requests.
        /// </summary>
        private List<EM> listResult = new List<EM>(16);
        public List<EM> ListEnergy { get { return listResult; } set { listResult = value; } }

        #region - - - - - - - - - - Расчет
        /// <summary> Метод, используемый для расчета потребленной энергии с заданной даты и тарифом </summary>
        public override void Computing()
        {
            base.Computing();

            try
            {
                double ia = 0;
                double ir = 0;

                int days = 0;
                int tarif = 0;
                // The first two characters of the packet data are the day offset and the tariff
                // set by Read; Data "12" gives days 1 and tarif 2. A null or one-character Data
                // throws, and the answer is dropped after logging.
                int.TryParse(DefaultPack.Data.Substring(0, 1), out days);
                int.TryParse(DefaultPack.Data.Substring(1, 1), out tarif);


                // Midnight of the field's DateTime. An offset of 1 moves back one day, and AddDays
                // crosses month and year boundaries, so the first of a month becomes the last day
                // of the previous month.
                DateTime date = new DateTime(DateTime.Year, DateTime.Month, DateTime.Day, 0, 0, 0);
                if (days == 1)
                {
                    date = date.AddDays(-1);
                }

                // The entry is created with the exchange result and is always added at the end,
                // even when parsing fails; digits that fail to parse give it the field's error.
                EM em = new EM(date, tarif, ia, ir, format, this.Result);
                em.Index = days;

                #region Result == OK
                if (this.Result == NetKernel.StatesResult.Правильный)
                {
                    index++;
                    // Расчет
                    string answer;

                    // Проверка на ответ Y
                    if (this.Answer.Substring(8, 1) == "Y")
                    {
                        int length = 10;
                        if (this.Enable10Digits)
                        {
                            length = 10;
                        }
                        else
                        {
                            length = 8;
                        }


                        if (IsART())
                        {
                            // Paired layout starting at index 9: with 10 digits it reads 20
                            // characters, active first, then reactive.
                            answer = this.Answer.Substring(9, length * 2);

                            string a = answer.Substring(0, length);
                            string r = answer.Substring(length, length);


                            // Active
                            long ly = 0;
                            if (long.TryParse(a, out ly))
                            {
                                ia = (1.0 * ly) * scale;
                            }
                            else
                            {
                                this.Result = NetKernel.StatesResult.Неправильный;
                                ia = 0;
                            }
                            // Reactive
                            ly = 0;
                            if (long.TryParse(r, out ly))
                            {
                                ir = (1.0 * ly) * scale;
                            }
                            else
                            {
                                this.Result = NetKernel.StatesResult.Неправильный;
                                ir = 0;
                            }

                            summaA += ia;
                            summaR += ir;

                            em.Active = ia;
                            em.Reactive = ir;

                        }
                        else
                        {
                            // Single-value layout: only the active value, read from index 9;
                            // reactive stays 0.
                            answer = this.Answer.Substring(9, length);

                            // Active
                            long ly = 0;
                            if (long.TryParse(answer, out ly))
                            {
                                ia = (1.0 * ly) * scale;
                            }
                            else
                            {
                                this.Result = NetKernel.StatesResult.Неправильный;
                                ia = 0;
                            }
                            ir = 0;

                            summaA += ia;
                            summaR += ir;

                            em.Active = ia;
                            em.Reactive = 0;
                        }
                        // Copies any parse failure onto the entry.
                        em.Result = this.Result;
                    }
                    // Если нет ответа Y
                    else
                    {
                        // Without Y only the field's Result changes; the entry keeps zero values.
                        Result = NetKernel.StatesResult.Неправильный;
                    }
                }
                #endregion
                else
                {
                    // For a failed exchange, a reply containing N turns the entry into a correct
                    // zero reading. An empty or missing reply leaves zeros with the failing
                    // result.
                    if (Answer != null && Answer.Length > 0)
                    {
                        if (Answer.Contains("N"))
                        {
                            em.Result = NetKernel.StatesResult.Правильный;
                            em.Active = 0;
                            em.Reactive = 0;
                        }
                    }
                    else
                    {
                        em.Active = 0;
                        em.Reactive = 0;
                    }
                }

                // One entry per answer, added whichever branch ran.
                listResult.Add(em);
            }
            catch (Exception ex)
            {
                NetKernel.Log.Message(NetKernel.LogLevel.Error, "EnergyActive::Computing() error: " + ex.Message);
            }
        }
        #endregion
        #region - - - - - - - - - - Команды
        /// <summary>Составляет комплект команд для считывания Энергии с заданной даты</summary>
        public override void Read()
        {
            // Оббнуление накопленных величин потребления.
            SetZeroSumm();
            //очистка данных
            base.Read();

            // Two day offsets times four tariffs give eight packets with data 00 to 13, the digits
            // Computing reads back.
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    NetKernel.Packet pack = new NetKernel.Packet(DefaultPack);
                    pack.EnableRead = true;

                    pack.Data = i.ToString("0") + j.ToString("0");

                    AddPacs(pack);
                }
            }
        }
        #endregion
    }


}
