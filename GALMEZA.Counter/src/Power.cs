/*
 * Parses an instantaneous power answer into two groups, each with a total and three phase values,
 * and adds eight formatted strings to the read list. Read, Write and WriteGroup each queue the
 * default packet once. Computing checks EnableRead, Result and the version before it chooses a
 * parser. Version _A reads fixed 4-character fields: decimal totals, and hexadecimal phases that
 * wrap to negative. Versions _B and _D read 5-digit fields with an explicit sign character. Both
 * parsers share scale, scaleSum and format and emit the values in the same order.
 */
using System;
using System.Globalization;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    /// <summary>
    /// Instantaneous power: a total and three phases for each of two groups, giving eight display
    /// values in a fixed order.
    /// </summary>
    public class Power : Field
    {
        /// <summary>
        /// Multiplies every phase value in both layouts; at scale 0.5 a raw phase of 200 becomes
        /// 100.
        /// </summary>
        public double scale = 1.0;
        public double scaleSum = 1;                          //коэффициент умножения
        /// <summary>
        /// Format string for all eight double.ToString calls; null gives the general format.
        /// </summary>
        public String format;

        /// <summary>
        /// When EnableRead is false, no parser runs and nothing is added. A correct result on a
        /// version other than _A, _B or _D also adds nothing.
        /// </summary>
        public override void Computing()     //расчет
        {
            base.Computing();

            try
            {
                // On failure the result text is added eight times, so the display still gets one
                // value per column.
                if (EnableRead)
                {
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

                        // Version _D uses the same signed decimal layout as _B.
                        if (this.Ver == CounterVersion._D)
                        {
                            ComputingVersionB();
                        }
                    }
                    else
                    {
                        AddValueToRead(ResultToString(Result));
                        AddValueToRead(ResultToString(Result));
                        AddValueToRead(ResultToString(Result));
                        AddValueToRead(ResultToString(Result));
                        AddValueToRead(ResultToString(Result));
                        AddValueToRead(ResultToString(Result));
                        AddValueToRead(ResultToString(Result));
                        AddValueToRead(ResultToString(Result));
                    }
                }
            }
            catch (Exception ex)
            {
                // Both parsers add their eight values only after every field is parsed. A short
                // answer therefore throws in Substring first, and the read list gets no values for
                // this answer.
                Log.Message(LogLevel.Error, "Power::Computing() error: " + ex.Message);
            }
        }

        /// <summary>
        /// Version _A layout: eight 4-character fields after the first 6 answer characters. Totals
        /// are decimal; phase values are hexadecimal with sign conversion.
        /// </summary>
        private void ComputingVersionA()
        {
            // The block is 32 characters from position 6. The first group's total and phases A, B
            // and C sit at offsets 0, 4, 8 and 12, and the second group repeats this from 16.
            // Answer needs at least 38 characters.
            String A = Answer.Substring(6, 8 * 4);

            double PI = 0;
            double PIndA = 0;
            double PIndB = 0;
            double PIndC = 0;

            double PGActive = 0;
            double PGActiveA = 0;
            double PGActiveB = 0;
            double PGActiveC = 0;

            Int32 val_int = 0;

            // Totals are parsed as decimal doubles in the current culture; a field such as 0123
            // gives 123, and scaleSum is applied after that. A field that fails parsing becomes 0.
            if (!(Double.TryParse(A.Substring(0, 4), out PI)))
            {
                PI = 0;
            }

            // scaleSum applies only to the totals. Phase values use scale instead.
            PI *= scaleSum; 

            // Parsing four hex characters gives 0 to 65535. Subtracting 65535 maps 8000 (32768) to
            // -32767 and FFF6 (65526) to -9; values below 32767 stay as they are.
            if (Int32.TryParse(A.Substring(4, 4), NumberStyles.HexNumber, null, out val_int))
            {
                // Values from 32767 upward are taken as negative: hex FFFE (65534) gives -1.
                if (val_int >= 32767)
                {
                    val_int -= 65535;
                }
            }
            else
            {
                val_int = 0;
            }
            PIndA = val_int * scale;

            if (Int32.TryParse(A.Substring(8, 4), NumberStyles.HexNumber, null, out val_int))
            {
                if (val_int >= 32767)
                {
                    val_int -= 65535;
                }
            }
            else
            {
                val_int = 0;
            }
            PIndB = val_int * scale;

            if (Int32.TryParse(A.Substring(12, 4), NumberStyles.HexNumber, null, out val_int))
            {
                if (val_int >= 32767)
                {
                    val_int -= 65535;
                }
            }
            else
            {
                val_int = 0;
            }
            PIndC = val_int * scale;

            // The second group's total sits at offset 16, after the first group's three phases.
            if (!(Double.TryParse(A.Substring(16, 4), out PGActive)))
            {
                PGActive = 0;
            }

            if (Int32.TryParse(A.Substring(20, 4), NumberStyles.HexNumber, null, out val_int))
            {
                if (val_int >= 32767)
                {
                    val_int -= 65535;
                }
            }
            else
            {
                val_int = 0;
            }
            PGActiveA = val_int * scale;

            if (Int32.TryParse(A.Substring(24, 4), NumberStyles.HexNumber, null, out val_int))
            {
                if (val_int >= 32767)
                {
                    val_int -= 65535;
                }
            }
            else
            {
                val_int = 0;
            }
            PGActiveB = val_int * scale;

            if (Int32.TryParse(A.Substring(28, 4), NumberStyles.HexNumber, null, out val_int))
            {
                if (val_int >= 32767)
                {
                    val_int -= 65535;
                }
            }
            else
            {
                val_int = 0;
            }
            PGActiveC = val_int * scale;



            // As with the first total, scaleSum is applied only after parsing, so a failed field
            // still yields 0.
            PGActive *= scaleSum; 

            // Output order is phases A, B, C, then the total, for each group. ComputingVersionB
            // keeps the same order, so the display does not depend on the version.
            AddValueToRead(PIndA.ToString(format));
            AddValueToRead(PIndB.ToString(format));
            AddValueToRead(PIndC.ToString(format));
            AddValueToRead(PI.ToString(format));
            AddValueToRead(PGActiveA.ToString(format));
            AddValueToRead(PGActiveB.ToString(format));
            AddValueToRead(PGActiveC.ToString(format));
            AddValueToRead(PGActive.ToString(format));
        }

        /// <summary>
        /// Versions _B and _D use 46 characters after the first 6: a 5-digit total plus three
        /// phases, each a sign and 5 digits (5 + 3×6 = 23), then the same again for the second
        /// group.
        /// </summary>
        private void ComputingVersionB()
        {
            // The block is 46 characters from position 6, so Answer needs at least 52. Totals sit
            // at offsets 0 and 23, sign characters at 5, 11, 17, 28, 34 and 40, and five phase
            // digits follow each sign.
            String A = Answer.Substring(6, 23 * 2);

            double PI = 0;
            double PIndA = 0;
            double PIndB = 0;
            double PIndC = 0;

            double PGActive = 0;
            double PGActiveA = 0;
            double PGActiveB = 0;
            double PGActiveC = 0;

            Int32 val_int = 0;

            // A sign character comes before each phase value. Only "-" negates; any other
            // character leaves the value positive.
            String sign = "+";
            Int32 offset = 0;
            
            // Totals carry no sign character here; five digits such as 01234 give 1234 before
            // scaleSum.
            if (!(Double.TryParse(A.Substring(offset, 5), out PI)))
            {
                PI = 0;
            }

            PI *= scaleSum;

            offset = offset + 5;
            sign = A.Substring(offset, 1);
            offset = offset + 1;

            // Example: sign "-" and digits 00150 with scale 2 give 150 × 2 = 300, which is then
            // negated to -300. A field that fails parsing gives 0, and negating leaves it 0.
            if (!(Int32.TryParse(A.Substring(offset, 5), out val_int)))
            {
                val_int = 0;
            }
            PIndA = (val_int * scale);
            if (sign == "-")
            {
                PIndA = -PIndA;
            }
            offset = offset + 5;
            sign = A.Substring(offset, 1);
            offset = offset + 1;

            if (!(Int32.TryParse(A.Substring(offset, 5), out val_int)))
            {
                val_int = 0;
            }
            PIndB = (val_int * scale);
            if (sign == "-")
            {
                PIndB = -PIndB;
            }
            offset = offset + 5;
            sign = A.Substring(offset, 1);
            offset = offset + 1;

            if (!(Int32.TryParse(A.Substring(offset, 5), out val_int)))
            {
                val_int = 0;
            }
            PIndC = (val_int * scale);
            if (sign == "-")
            {
                PIndC = -PIndC;
            }
            // Moves past phase C, so offset lands on the second group's total at 23.
            offset = offset + 5;

            if (!(Double.TryParse(A.Substring(offset, 5), out PGActive)))
            {
                PGActive = 0;
            }
            // offset is now 28, the sign of the second group's phase A.
            offset = offset + 5;

            sign = A.Substring(offset, 1);
            offset = offset + 1;
            if (!(Int32.TryParse(A.Substring(offset, 5), out val_int)))
            {
                val_int = 0;
            }
            PGActiveA = (val_int * scale);
            if (sign == "-")
            {
                PGActiveA = -PGActiveA;
            }
            offset = offset + 5;
            sign = A.Substring(offset, 1);
            offset = offset + 1;

            if (!(Int32.TryParse(A.Substring(offset, 5), out val_int)))
            {
                val_int = 0;
            }
            PGActiveB = (val_int * scale);
            if (sign == "-")
            {
                PGActiveB = -PGActiveB;
            }
            offset = offset + 5;
            sign = A.Substring(offset, 1);
            offset = offset + 1;

            if (!(Int32.TryParse(A.Substring(offset, 5), out val_int)))
            {
                val_int = 0;
            }
            PGActiveC = (val_int * scale);
            if (sign == "-")
            {
                PGActiveC = -PGActiveC;
            }
            offset = offset + 5;

            PGActive *= scaleSum; 
           
            AddValueToRead(PIndA.ToString(format));
            AddValueToRead(PIndB.ToString(format));
            AddValueToRead(PIndC.ToString(format));
            AddValueToRead(PI.ToString(format));
            AddValueToRead(PGActiveA.ToString(format));
            AddValueToRead(PGActiveB.ToString(format));
            AddValueToRead(PGActiveC.ToString(format));
            AddValueToRead(PGActive.ToString(format));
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
        /// Write and WriteGroup follow the same pattern: base step first, then the default packet
        /// queued once.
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
