/*
 * Reads the plant number, eight characters from the reply, unchanged; Read, Write and WriteGroup
 * all queue the default packet, and the write paths count one command each.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    public class PlantNumber :Field
    {
        public override void Computing() 
        {
            base.Computing();
            try
            {
                if (EnableRead)
                {
                    // A failed read adds no value here, not even the failure text.
                    if (Result == StatesResult.Правильный)
                    {
                        // Eight characters at offset 6.
                        string s = Answer.Substring(6,8);
                        AddValueToRead(s);
                    }
                }
            }
            catch (Exception ex)
            {
                // The reply must be at least 14 characters long for the substring; a shorter one
                // ends here with only a log entry.
                Log.Message(LogLevel.Error, "PlantNamber::Computing() error: " + ex.Message);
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
