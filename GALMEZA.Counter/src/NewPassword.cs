/*
 * Reports whether the meter accepted a new password, checking only write replies; every request
 * queues the default packet, and each write path adds one command.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    /// <summary>
    /// Класс для описания изменения пароля счетчика
    /// </summary>
    public class NewPassword : Field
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
                        // Clearing first leaves one status word per reply instead of a growing
                        // list.
                        ClearValueFromRead();
                        // "Y" at offset 5 means the new password was accepted.
                        string s = Answer.Substring(5, 1);
                        // The comparison is exact and case-sensitive, so any other character gives
                        // Не записано.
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
                // A reply of five characters or fewer throws in Substring; the error is logged and
                // the list stays cleared with no status.
                Log.Message(LogLevel.Error, "NewPassword::Computing() error: " + ex.Message);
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
