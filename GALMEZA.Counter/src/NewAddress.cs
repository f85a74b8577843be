/*
 * Reports whether the meter took a new address: Computing acts only on write replies, and Read,
 * Write and WriteGroup each queue the default packet, the write paths counting one command apiece.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    /// <summary>
    /// Класс для описания изменения адреса счетчика
    /// </summary>
    public class NewAddress : Field
    {
        /// <summary>
        /// Полученное значения из датчика
        /// </summary>
        public override void Computing()  
        {
            base.Computing();
            try
            {
                if (EnableWrite)
                {
                    if (Result == StatesResult.Правильный)
                    {
                        // Earlier values are cleared so the list holds just this reply's echo and
                        // status, in that order.
                        ClearValueFromRead();
                        // Echoes three characters at offset 1, then "Y" at offset 5 means the new
                        // address was accepted.
                        string s = Answer.Substring(1, 3);
                        AddValueToRead(s);
                        s = Answer.Substring(5, 1);
                        // Anything other than Y, including a lower-case y, reads as Не записано.
                        if (s == "Y")
                        {
                            AddValueToRead("Записано");
                        }
                        else
                        {
                            AddValueToRead("Не записано");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A reply shorter than six characters makes Substring throw; the error is logged
                // and the cleared list is left empty, or with only the echo when the reply has
                // four or five characters.
                Log.Message(LogLevel.Error, "NewAddress::Computing() error: " + ex.Message);
            }
        }

        public override void Read()  
        {
            base.Read();
            AddPacs(DefaultPack);
        }

        public override void Write(string data)  
        {
            base.Write(data);
            AddPacs(DefaultPack);
            CountWriteCommands += 1;
        }

        public override void WriteGroup(string data)  
        {
            base.WriteGroup(data);
            AddPacs(DefaultPack);
            CountWriteCommands += 1;
        }

    }
}
