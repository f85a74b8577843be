/*
 * Field that queues its default packet on every read and write and, in write mode, turns the
 * meter's answer into a status text. Computing downgrades a correct Result to Неправильный when
 * the confirmation character is wrong, so the write value reports the final Result.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    /// <summary>
    /// Only write answers are checked: the character after the header must be "Y", otherwise the
    /// write is reported as an error.
    /// </summary>
    public class RegimInteraface : Field
    {
        public double scale = 1;
        public string format;
        public override void Computing()
        {
            base.Computing();
            try
            {
                if (EnableWrite)
                {
                    if (Result == StatesResult.Правильный)
                    {
                        // The confirmation is the single character at position 6, so an Answer
                        // shorter than seven characters throws and is only logged below, adding no
                        // write value.
                        string sw = Answer.Substring(6, 1);
                        if (sw != "Y")
                        {
                            Result = StatesResult.Неправильный;
                        }

                        AddValueToWrite(ResultToString(Result));
                    }
                    else
                    {
                        AddValueToWrite(ResultToString(Result));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "RegimInteraface.Computing() error: " + ex.Message);

            }
        }

        public override void Read()
        {
            // Each Read sets exactly one read pass before the packet is queued.
            CountIsReading = 1;
            base.Read();
            AddPacs(DefaultPack);
        }

        public override void Write(string data)
        {
            base.Write(data);
            AddPacs(DefaultPack);
            // Write accumulates CountWriteCommands, while WriteGroup resets it to 1.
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
