/*
 * Reads a voltage value: six hex digits at offset 10 of the reply are divided by scale and stored
 * as text in the given format. Read and both write methods queue only the default packet.
 */
using System;
using System.Globalization;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    public class Voltage : Field
    {
        /// <summary>
        /// Divisor for the raw hex count; e.g. hex "04B000" is 307200, and 307200 / 5120 = 60.
        /// </summary>
        public double scale = 5120;                          //коэффициент умножения
        public String format;

        public override void Computing()     //расчет
        {
            base.Computing();

            try
            {
                if (Result == StatesResult.Правильный)
                {
                    String A = this.Answer;
                    String A1 = A.Substring(10, 6);

                    Double val = 0;
                    Int32 val_int = 0;
                    // Unparsable hex shows as 0 and leaves Result as it was.
                    if (!(Int32.TryParse(A1, NumberStyles.HexNumber, null, out val_int)))
                    {
                        val_int = 0;
                    }
                    // The integer is divided by a double, so the fraction is kept, e.g. 2560 /
                    // 5120 = 0.5.
                    val = (val_int / scale);

                    AddValueToRead(val.ToString(format));
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "Voltage::Computing() error: " + ex.Message);
            }
        }

        public override void Read()   //чтение
        {
            base.Read();
            AddPacs(DefaultPack);
        }                            //чтение    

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
