/*
 * Passes read replies through as a value and, for every request, queues the default packet; writes
 * and group writes also count one command each.
 */
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    /// <summary>
    /// The read reply is passed through whole, with no parsing.
    /// </summary>
    public class ResetZero : Field
    {
        public override void Computing()  
        {
            base.Computing();
            // Unlike the parsing fields, no substring is taken, so the reply length does not
            // matter.
            if (EnableRead)
            {
                // A failed read adds nothing, not even the failure text.
                if (Result == StatesResult.Правильный)
                {
                    //<STX>............CRC<ETX>
                    AddValueToRead(Answer);
                }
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
