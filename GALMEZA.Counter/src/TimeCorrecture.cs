/*
 * Reads a two-character time correction value from reply offset 6 and keeps it as the only read
 * value. Write and group write queue the default packet and count one command each.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    public class TimeCorrecture :Field
    {
        public override void Computing() 
        {
            base.Computing();
            try
            {
                // Clearing first keeps only the latest result. Unlike the other fields here, this
                // step runs without checking EnableRead, so it fills the read list whenever
                // Computing runs, not only after a read.
                ListValueRead.Clear();
                if (Result == StatesResult.Правильный)
                {
                    //<STX>CiYCrrccC CRC<ETX>
                    string s = Answer;
                    AddValueToRead(s.Substring(6,2));
                }
                else
                {
                    AddValueToRead(ResultToString(Result));
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "TimeCorrecture::Computing() error: " + ex.Message);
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
