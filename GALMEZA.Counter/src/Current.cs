/*
 * Turns one meter answer into three phase currents and three phase voltages, keeps their two sums,
 * and adds six formatted strings to the read list. Read, Write and WriteGroup each queue the
 * default packet once. Computing checks Result and the version, then picks the hexadecimal or the
 * decimal parser. Both parsers take a fixed 36-character block from an offset that depends on the
 * version, and they share the scale factors, the format string and the two sum fields.
 */
using System;
using System.Globalization;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    /// <summary>
    /// Phase currents and phase voltages (six values), together with their sums.
    /// </summary>
    public class Current : Field
    {
        /// <summary>
        /// Each parsed current count is multiplied by this factor; at 0.1 a raw 1000 becomes 100.
        /// </summary>
        public double scale_I = 1.0;
        /// <summary>
        /// Multiplies only the three voltage counts, so voltages scale independently of currents.
        /// </summary>
        public double scale_V = 1.0;                          //коэффициент умножения
        /// <summary>
        /// Passed to double.ToString for all six values; null or empty gives the general format.
        /// </summary>
        public String format;

        /// <summary>
        /// Holds the sums from the last Computing call only; they are not accumulated across
        /// answers.
        /// </summary>
        private double summaI;
        private double summaV;

        #region свойства
        
        /// <summary>
        /// The setter lets other code overwrite the sum, but the next Computing call resets it to 0
        /// before parsing.
        /// </summary>
        public double SummaI
        {
            get { return summaI; }
            set { summaI = value; }
        }

        public double SummaV
        {
            get { return summaV; }
            set { summaV = value; }
        }
        #endregion

        /// <summary>
        /// A correct result on version _A, _B or _D yields six parsed values. Any other version
        /// adds nothing and leaves both sums at 0.
        /// </summary>
        public override void Computing()     //расчет
        {
            base.Computing();

            try
            {
                // The sums are reset first, so a failed read leaves 0 rather than the previous
                // values.
                summaI = 0;
                summaV = 0;

                if (Result == StatesResult.Правильный)
                {
                    if (this.Ver == CounterVersion._A)
                    {
                        ComputingVersionA();
                    }

                    if (this.Ver == CounterVersion._B)
                    {
                        ComputingVersionB();
                    }

                    // Version _D shares the decimal layout of _B, so both route to
                    // ComputingVersionB.
                    if (this.Ver == CounterVersion._D)
                    {
                        ComputingVersionB();
                    }
                }
                else
                {
                    // Six copies keep one value per display column.
                    AddValueToRead(ResultToString(Result));
                    AddValueToRead(ResultToString(Result));
                    AddValueToRead(ResultToString(Result));
                    AddValueToRead(ResultToString(Result));
                    AddValueToRead(ResultToString(Result));
                    AddValueToRead(ResultToString(Result));
                }
            }
            catch (Exception ex)
            {
                // A short answer makes Substring throw before any value is added, so the read list
                // gets nothing for this answer and both sums stay 0.
                Log.Message(LogLevel.Error, "Current::Computing() error: " + ex.Message);
            }
        }

        /// <summary>
        /// Version _A: six 6-character hexadecimal fields after the first 5 answer characters. The
        /// first three are currents (scale_I) and the next three voltages (scale_V). They are
        /// unsigned: 0003E8 gives 1000 times the scale.
        /// </summary>
        private void ComputingVersionA()
        {
            String A = Answer;
            // Answer must be at least 41 characters long (5 skipped plus 36), or Substring throws
            // into the caller's catch.
            String A1 = A.Substring(5, 36);

            double IndA = 0;
            double IndB = 0;
            double IndC = 0;
            double IndAn = 0;
            double IndBn = 0;
            double IndCn = 0;

            Int32 val_int = 0;
            // A field that is not valid hexadecimal counts as 0 on its own, and the remaining
            // fields are still parsed. Six hex digits give at most 16777215, which fits in Int32.
            if (!(Int32.TryParse(A1.Substring(0, 6), NumberStyles.HexNumber, null, out val_int)))
            {
                val_int = 0;
            }
            IndA = (val_int * scale_I);

            if (!(Int32.TryParse(A1.Substring(6, 6), NumberStyles.HexNumber, null, out val_int)))
            {
                val_int = 0;
            }
            IndB = (val_int * scale_I);

            if (!(Int32.TryParse(A1.Substring(12, 6), NumberStyles.HexNumber, null, out val_int)))
            {
                val_int = 0;
            }
            IndC = (val_int * scale_I);

            if (!(Int32.TryParse(A1.Substring(18, 6), NumberStyles.HexNumber, null, out val_int)))
            {
                val_int = 0;
            }
            IndAn = (val_int * scale_V);

            if (!(Int32.TryParse(A1.Substring(24, 6), NumberStyles.HexNumber, null, out val_int)))
            {
                val_int = 0;
            }
            IndBn = (val_int * scale_V);

            if (!(Int32.TryParse(A1.Substring(30, 6), NumberStyles.HexNumber, null, out val_int)))
            {
                val_int = 0;
            }
            IndCn = (val_int * scale_V);

            // summaV is the sum of the three phase voltages, not their average.
            summaI = IndA + IndB + IndC;
            summaV = IndAn + IndBn + IndCn;

            // Output order is the three currents, then the three voltages, matching the field
            // order in the answer.
            AddValueToRead(IndA.ToString(format));             
            AddValueToRead(IndB.ToString(format));
            AddValueToRead(IndC.ToString(format));
            AddValueToRead(IndAn.ToString(format));
            AddValueToRead(IndBn.ToString(format));
            AddValueToRead(IndCn.ToString(format));
        }

        /// <summary>
        /// Versions _B and _D: six 6-digit decimal fields after the first 6 answer characters.
        /// 001000 gives 1000 times the scale.
        /// </summary>
        private void ComputingVersionB()
        {
            String A = Answer;
            // The block starts one character later than in version _A, so Answer needs at least 42
            // characters.
            String A1 = A.Substring(6, 36);

            double IndA = 0;
            double IndB = 0;
            double IndC = 0;
            double IndAn = 0;
            double IndBn = 0;
            double IndCn = 0;

            Int32 val_int = 0;
            // Default integer parsing also accepts surrounding spaces and a leading sign, so a
            // field of "-00010" gives -10 times the scale.
            if (!(Int32.TryParse(A1.Substring(0, 6), out val_int)))
            {
                val_int = 0;
            }
            IndA = (val_int * scale_I);

            if (!(Int32.TryParse(A1.Substring(6, 6), out val_int)))
            {
                val_int = 0;
            }
            IndB = (val_int * scale_I);

            if (!(Int32.TryParse(A1.Substring(12, 6), out val_int)))
            {
                val_int = 0;
            }
            IndC = (val_int * scale_I);

            if (!(Int32.TryParse(A1.Substring(18, 6), out val_int)))
            {
                val_int = 0;
            }
            IndAn = (val_int * scale_V);

            if (!(Int32.TryParse(A1.Substring(24, 6), out val_int)))
            {
                val_int = 0;
            }
            IndBn = (val_int * scale_V);

            if (!(Int32.TryParse(A1.Substring(30, 6), out val_int)))
            {
                val_int = 0;
            }
            IndCn = (val_int * scale_V);

            // With scale_I 1 and current fields 000010, 000020 and 000030, summaI is 60.
            summaI = IndA + IndB + IndC;
            summaV = IndAn + IndBn + IndCn;

            AddValueToRead(IndA.ToString(format));             
            AddValueToRead(IndB.ToString(format));
            AddValueToRead(IndC.ToString(format));
            AddValueToRead(IndAn.ToString(format));
            AddValueToRead(IndBn.ToString(format));
            AddValueToRead(IndCn.ToString(format));
        }

        /// <summary>
        /// Queues only the default packet, after the base read step.
        /// </summary>
        public override void Read()   //чтение
        {
            base.Read();
            AddPacs(DefaultPack);
        }                            //чтение       

        /// <summary>
        /// Write and WriteGroup, like Read, run the base step first and then queue the same default
        /// packet once.
        /// </summary>
        public override void Write(string data)  //запись
        {
            base.Write(data);
            AddPacs(DefaultPack);
        }

        public override void WriteGroup(string data)  //запись в группу устройств
        {
            base.WriteGroup(data);
            AddPacs(DefaultPack);

        }
    }
}
