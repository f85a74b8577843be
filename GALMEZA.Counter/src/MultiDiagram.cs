/*
 * Reads two diagrams in one exchange. Read puts both command codes into the default packet's data
 * and expects one answer. Computing drops the 6-character header and 4 trailing characters and
 * splits the rest on spaces, and ParseAnswer turns each token starting with 36 or 37 into its own
 * packet in ReceiveQueuePacks. Computing has no try/catch, so any exception it meets reaches its
 * caller.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    /// <summary>
    /// Reads power (36) and volt-ampere (37) diagrams in one request and splits the answer into a
    /// packet for each.
    /// </summary>
    public class MultiDiagram : Field
    {

        public override void Computing()
        {
            base.Computing();
            if (EnableRead)
            {
                if (Result == StatesResult.Success)
                {
                    // This skips one more trailing character than MulitParametr does.
                    int temp = (Answer.Length - 6 - 1 - 2 - 1);
                    if (temp > 0)
                    {
                        string answerData = Answer.Substring(6, temp);
                        string[] aa = answerData.Split(new char[] { ' ' });
                        ParseAnswer(aa);
                    }
                    else
                    {
                        Result = StatesResult.ErrorLength;
                        Log.Error("MultiDiagram.Computing() error length: " + Answer.Length);
                    }
                }
                else
                {
                    AddValueToRead(Result.ToString());
                }
            }
        }
        

        void ParseAnswer(string[] temp)
        {
            if (temp != null)
            {
                for (int i = 0; i < temp.Length; i++)
                {
                    // Logs every token with its position before any of them is parsed.
                    Log.Debug(i + ": " + temp[i]);
                }
                for (int i = 0; i < temp.Length; i++)
                {
                    string line = temp[i];
                    if (!String.IsNullOrEmpty(line))
                    {
                        if (line.Length > 2)
                        {
                            // A token is dispatched on its first two characters; tokens with other
                            // codes are ignored.
                            if (line.Substring (0, 2)== "36")
                            {
                                Packet pack = new Packet(DefaultPack);
                                // The answer lengths are fixed: 55 for code 36 and 45 for code 37,
                                // whatever digit setting the meter uses.
                                pack.Length_R = 55;
                                pack.Com_R = "36";
                                pack.EnableRead = true;
                                // Data and HelpData are set to null on the new packet, whatever it
                                // took from DefaultPack.
                                pack.Data = null;
                                pack.HelpData = null;
                                pack.Name = FieldsName.мощность.ToString();
                                string data = line.Substring(2, line.Length - 2);
                                pack.EmulateAnswer(data);
                                Log.Debug("deposit pack " + pack.Name);
                                ReceiveQueuePacks.Deposit(pack);
                            }


                            // This is a separate test from the one above, so a repeated code
                            // simply yields another packet of the same kind.
                            if (line.Substring(0, 2) == "37")
                            {
                                Packet pack = new Packet(DefaultPack);
                                pack.Length_R = 45;
                                pack.Com_R = "37";
                                pack.Data = null;
                                pack.HelpData = null;
                                pack.EnableRead = true;
                                pack.Name = FieldsName.вольт_амперы.ToString();
                                string data = line.Substring(2, line.Length - 2);
                                pack.EmulateAnswer(data);
                                Log.Debug("deposit pack " + pack.Name);
                                ReceiveQueuePacks.Deposit(pack);
                            }
                            
                        }
                    }
                }

            }
        }

        public override void Read()
        {
            base.Read();
            // CountIsReading is set after base.Read here, so it is 1 whatever base.Read left.
            CountIsReading = 1;
            // The request carries both command codes back to back.
            DefaultPack.Data = "3637";
            AddPacs(DefaultPack);
        }
    }
}
