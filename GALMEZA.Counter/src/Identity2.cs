/*
 * Field subclass that queues the default packet on read, write and group write, counting each
 * write. After base computing, it records either a 12-character slice of the answer, when the
 * result is StatesResult.Правильный, or the result's name.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    public class Identity2 : Field
    {

        public override void Computing()
        {
            base.Computing();
            try
            {
                if (EnableRead)
                {
                    if (Result == StatesResult.Правильный)
                    {
                        // Takes 12 characters from offset 5; an answer shorter than 17 characters
                        // throws, and the catch below logs it as an error.
                        String s = Answer.Substring(5, 12);
                        AddValueToRead(s);
                    }
                    else
                    {
                        AddValueToRead(Result.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "Identity2.Computing() error: " + ex.Message);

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
            CountWriteCommands++;
        }


        public override void WriteGroup(string data)
        {
            base.WriteGroup(data);
            AddPacs(DefaultPack);
            CountWriteCommands++;
        }
    }
}
