/*
 * Reads a counter's identity and version data in one request. Read queues the default packet, and
 * Computing turns the reply into five read values, while the write methods queue the same packet
 * and count the commands.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    public class Version : Field
    {
        public override void Computing()
        {
            base.Computing();
            try
            {
                if (Result == StatesResult.Правильный)
                {
                    string g = Answer.Substring(5, 1);
                    string v = Answer.Substring(6, 1);
                    string a = Answer.Substring(1, 3);

                    // Values are added in a fixed order: characters 3 to 7 of the read address
                    // joined with reply characters 1 to 3, then the write address, the group
                    // address, and the single characters at reply offsets 5 and 6.
                    AddValueToRead(DefaultPack.Address_R.Substring(3, 5) + a);
                    AddValueToRead(DefaultPack.Address_W);
                    AddValueToRead(DefaultPack.Address_G);
                    AddValueToRead(g);
                    AddValueToRead(v);
                }
                else
                {
                    Result = StatesResult.Неправильный;
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "Version::Computing() error: "
                    + ex.Message);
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
