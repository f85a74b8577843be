/*
 * Reads a meter's modem operating mode and reports it as text. Read queues the default packet and
 * expects one answer. Computing then takes the character right after the 6-character header and
 * adds the matching description as the read value. When the result is not the expected state, it
 * adds the text from ResultToString instead. Any exception raised while computing is logged as an
 * error and not rethrown, and Write and WriteGroup hand their data to the base class and queue the
 * same default packet.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    /// <summary>
    /// Maps the single mode character after the header to a text description.
    /// </summary>
    public class ModemStatus : Field
    {
        public double scale = 1;
        public string format;
        public override void Computing()
        {
            base.Computing();
            try
            {
                if (EnableRead)
                {

                    if (Result == StatesResult.Правильный)
                    {
                        // An answer shorter than 7 characters makes Substring throw, and the error
                        // is handled by the catch below.
                        string ModemState = Answer.Substring(6, 1);
                        // Codes other than 0, 1 and 2 add no value at all, so a read can succeed
                        // and still report nothing.
                        switch (ModemState)
                        {
                            case "0":
                                {
                                    AddValueToRead("ВКЛЮЧЕН ПОСТОЯННО");
                                }
                                break;
                            case "1":
                                {
                                    AddValueToRead("ПЕРЕЗАПУСКАЕТСЯ ПО КОМАНДЕ В ТЕЧЕНИИ 60 СЕК ОТКЛЮЧЕН НА 60 СЕК");
                                }
                                break;
                            case "2":
                                {
                                    AddValueToRead("ВКЛЮЧЕН С ПЕРЕЗАПУСКОМ РАЗ В СУТКИ В 4:00");
                                }
                                break;
                        }
                    }
                    else
                    {
                        AddValueToRead((ResultToString(Result)));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "ModemStatus.Computing() error: " + ex.Message);

            }
        }

        public override void Read()
        {
            // Set before base.Read, so base.Read may still change it.
            CountIsReading = 1;
            base.Read();
            AddPacs(DefaultPack);
        }

        public override void Write(string data)
        {
            base.Write(data);
            AddPacs(DefaultPack);
            // Write adds one to the running write count on each call, whereas WriteGroup below
            // sets it to exactly one.
            CountWriteCommands++;
        }


        public override void WriteGroup(string data)
        {
            base.WriteGroup(data);
            AddPacs(DefaultPack);
            CountWriteCommands = 1;
        }
    }
}
