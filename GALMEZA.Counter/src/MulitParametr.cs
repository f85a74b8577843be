/*
 * Batches tariff energy readings into one exchange with the meter. Callers queue items with
 * AddCommand, and Read appends each item's command code and data to the default packet and sizes
 * the expected answer from the queued items. Computing cuts the header and tail off the answer,
 * splits it on spaces and hands the tokens to ParseAnswer. ParseAnswer matches each token to a
 * queued item and deposits a separate packet into ReceiveQueuePacks. All of these steps share the
 * queue in listFieldsName, so the order is AddCommand, then Read, then Computing, which empties
 * the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    /// <summary>
    /// Batches several tariff energy requests into one request frame and splits the combined answer
    /// back into one packet per requested value.
    /// </summary>
    public class MulitParametr : Field
    {
        /// <summary>
        /// Holds the items queued since the last Computing; ParseAnswer marks them complete as
        /// their answers are matched.
        /// </summary>
        private List<MultiCommandItem> listFieldsName = new List<MultiCommandItem>();
        /// <summary>
        /// Returns the live list, not a copy, so anything a caller adds or removes through it
        /// changes what Read sends and what ParseAnswer can match.
        /// </summary>
        public List<MultiCommandItem> ListFieldsName
        {
            get { return listFieldsName; }
        }

        /// <summary>
        /// AddCommand has a case for each of these 20 members: four plain tariff values, then
        /// day-start and month-start values for the current and previous period.
        /// </summary>
        public enum MultiCommand
        {
            Энергия_Т1, 
            Энергия_Т2, 
            Энергия_Т3, 
            Энергия_Т4, 
            Энергия_на_начало_тек_суток_Т1, 
            Энергия_на_начало_тек_суток_Т2, 
            Энергия_на_начало_тек_суток_Т3,
            Энергия_на_начало_тек_суток_Т4, 
            Энергия_на_начало_прд_суток_Т1, 
            Энергия_на_начало_прд_суток_Т2, 
            Энергия_на_начало_прд_суток_Т3, 
            Энергия_на_начало_прд_суток_Т4, 
            Энергия_на_начало_тек_месяца_Т1, 
            Энергия_на_начало_тек_месяца_Т2, 
            Энергия_на_начало_тек_месяца_Т3, 
            Энергия_на_начало_тек_месяца_Т4, 
            Энергия_на_начало_прд_месяца_Т1, 
            Энергия_на_начало_прд_месяца_Т2, 
            Энергия_на_начало_прд_месяца_Т3, 
            Энергия_на_начало_прд_месяца_Т4  
        }
        /// <summary>
        /// One queued request: the code and data that Read sends, the answer length expected for
        /// it, and the values copied onto the packet built from its answer.
        /// </summary>
        public class MultiCommandItem
        {
            public MultiCommand name;
            public FieldsName field;

            /// <summary>
            /// Two-character code that is written into the request and compared with the first two
            /// characters of each answer token.
            /// </summary>
            public string command;
            public string param;
            /// <summary>
            /// Length of this item's answer data; Read adds it into the length expected for the
            /// whole reply.
            /// </summary>
            public int answerLength;

            /// <summary>
            /// HelpData and Data are copied onto the packet ParseAnswer builds. Data is also
            /// appended after the command code in Read, where a null Data adds nothing.
            /// </summary>
            public string HelpData;
            public string Data;
            public int additionalCount;

            public bool enableAdditional = true;
            /// <summary>
            /// False when queued; ParseAnswer sets it so that a later token with the same code goes
            /// to the next pending item.
            /// </summary>
            public bool isComplite;

            public MultiCommandItem(MultiCommand name, FieldsName field)
            {
                this.name = name;
                this.field = field;

            }
        }

        /// <summary>
        /// Queues one request item; Read sends the whole queue as one frame and Computing clears it
        /// afterwards, so items must be added before each read.
        /// </summary>
        public void AddCommand(MultiCommand name)
        {
            // The answer data length is 22 characters when Enable10Digits is set and 18 otherwise;
            // the initial 10 is always overwritten.
            int dataLength = 10;
            if (Enable10Digits)
            {
                dataLength = 22;
            }
            else
            {
                dataLength = 18;
            }

            MultiCommandItem mci = null;
            // Names not listed leave mci null, so nothing is queued for them.
            switch (name)
            {
                case MultiCommand.Энергия_Т1:
                    {
                        mci = new MultiCommandItem(name, FieldsName.энергия);
                        // The four tariff values use codes 18, 19, 1A and 1B and leave Data null,
                        // so Read sends only the code: "18" + null gives "18".
                        mci.command = "18";
                        mci.answerLength = dataLength;
                        mci.HelpData = "0";
                        mci.additionalCount = 1;
                        mci.enableAdditional = false;    

                    } break;
                case MultiCommand.Энергия_Т2:
                    {
                        mci = new MultiCommandItem(name, FieldsName.энергия);
                        mci.command = "19";
                        mci.answerLength = dataLength;
                        mci.HelpData = "1";
                        mci.additionalCount = 1;
                        mci.enableAdditional = false;
                    } break;
                case MultiCommand.Энергия_Т3:
                    {
                        mci = new MultiCommandItem(name, FieldsName.энергия);
                        mci.command = "1A";
                        mci.answerLength = dataLength;
                        mci.HelpData = "3";
                        mci.additionalCount = 1;
                        mci.enableAdditional = false;
                    } break;
                case MultiCommand.Энергия_Т4:
                    {
                        mci = new MultiCommandItem(name, FieldsName.энергия);
                        mci.command = "1B";
                        mci.answerLength = dataLength;
                        mci.HelpData = "4";
                        mci.additionalCount = 1;
                        mci.enableAdditional = false;
                    } break;
                // All day-start values share command 33; Data selects the day and tariff, and the
                // answer carries those 3 extra characters before the value.
                case MultiCommand.Энергия_на_начало_тек_суток_Т1:
                    {
                        mci = new MultiCommandItem(name, FieldsName.энергия_на_начало_суток);
                        mci.command = "33";
                        mci.answerLength = 3 + dataLength;
                        mci.Data = "00";
                        mci.HelpData = "00";
                        mci.additionalCount = 2;
                    } break;
                case MultiCommand.Энергия_на_начало_тек_суток_Т2:
                    {
                        mci = new MultiCommandItem(name, FieldsName.энергия_на_начало_суток);
                        mci.command = "33";
                        mci.answerLength = 3 + dataLength;
                        mci.Data = "01";
                        mci.HelpData = "01";
                        mci.additionalCount = 2;

                    } break;
                case MultiCommand.Энергия_на_начало_тек_суток_Т3:
                    {
                        mci = new MultiCommandItem(name, FieldsName.энергия_на_начало_суток);
                        mci.command = "33";
                        mci.answerLength = 3 + dataLength;
                        mci.Data = "02";
                        mci.HelpData = "02";
                        mci.additionalCount = 2;
                        
                    } break;
                case MultiCommand.Энергия_на_начало_тек_суток_Т4:
                    {
                        mci = new MultiCommandItem(name, FieldsName.энергия_на_начало_суток);
                        mci.command = "33";
                        mci.answerLength = 3 + dataLength;
                        mci.Data = "03";
                        mci.HelpData = "03";
                        mci.additionalCount = 2;

                    } break;
                case MultiCommand.Энергия_на_начало_прд_суток_Т1:
                    {
                        mci = new MultiCommandItem(name, FieldsName.энергия_на_начало_суток);
                        mci.command = "33";
                        mci.answerLength = 3 + dataLength;
                        mci.Data = "10";
                        mci.HelpData = "10";
                        mci.additionalCount = 2;

                    } break;
                case MultiCommand.Энергия_на_начало_прд_суток_Т2:
                    {
                        mci = new MultiCommandItem(name, FieldsName.энергия_на_начало_суток);
                        mci.command = "33";
                        mci.answerLength = 3 + dataLength;
                        mci.Data = "11";
                        mci.HelpData = "11";
                        mci.additionalCount = 2;

                    } break;
                case MultiCommand.Энергия_на_начало_прд_суток_Т3:
                    {
                        mci = new MultiCommandItem(name, FieldsName.энергия_на_начало_суток);
                        mci.command = "33";
                        mci.answerLength = 3 + dataLength;
                        mci.Data = "12";
                        mci.HelpData = "12";
                        mci.additionalCount = 2;

                    } break;
                case MultiCommand.Энергия_на_начало_прд_суток_Т4:
                    {
                        mci = new MultiCommandItem(name, FieldsName.энергия_на_начало_суток);
                        mci.command = "33";
                        mci.answerLength = 3 + dataLength;
                        mci.Data = "13";
                        mci.HelpData = "13";
                        mci.additionalCount = 2;

                    } break;
                // Month-start requests send month and two-digit year as Data, e.g. March 2024
                // gives "0324".
                case MultiCommand.Энергия_на_начало_тек_месяца_Т1:
                    {
                        // Uses the host's local clock. Year minus 2000 prints as two digits for
                        // the years 2000 to 2099.
                        DateTime time = DateTime.Now;
                        int y = time.Year - 2000;
                        int m = time.Month;
                        // i becomes the packet's HelpData: 1 for the current-month items here and
                        // 2 for the previous-month items below.
                        int i = 1;
                        mci = new MultiCommandItem(name, FieldsName.энергия_на_начало_месяца);
                        mci.command = "2B";
                        // Unlike day-start items, month-start answers are sized with no extra
                        // characters, so each one adds just dataLength to Read's total.
                        mci.answerLength = dataLength;
                        mci.Data = m.ToString("00") + y.ToString("00");
                        mci.HelpData = i.ToString();
                        mci.enableAdditional = false;
                    } break;
                case MultiCommand.Энергия_на_начало_тек_месяца_Т2:
                    {
                        DateTime time = DateTime.Now;
                        int y = time.Year - 2000;
                        int m = time.Month;
                        int i = 1;

                        mci = new MultiCommandItem(name, FieldsName.энергия_на_начало_месяца);
                        mci.command = "2C";
                        mci.answerLength = dataLength;
                        mci.Data = m.ToString("00") + y.ToString("00");
                        mci.HelpData = i.ToString();
                        mci.enableAdditional = false;

                    } break;
                case MultiCommand.Энергия_на_начало_тек_месяца_Т3:
                    {
                        DateTime time = DateTime.Now;
                        int y = time.Year - 2000;
                        int m = time.Month;
                        int i = 1; 
                        mci = new MultiCommandItem(name, FieldsName.энергия_на_начало_месяца);
                        mci.command = "2D";
                        mci.answerLength = dataLength;
                        mci.Data = m.ToString("00") + y.ToString("00");
                        mci.HelpData = i.ToString();
                        mci.enableAdditional = false;

                    } break;
                case MultiCommand.Энергия_на_начало_тек_месяца_Т4:
                    {
                        DateTime time = DateTime.Now;
                        int y = time.Year - 2000;
                        int m = time.Month;
                        int i = 1;

                        mci = new MultiCommandItem(name, FieldsName.энергия_на_начало_месяца);
                        mci.command = "2E";
                        mci.answerLength = dataLength;
                        mci.Data = m.ToString("00") + y.ToString("00");
                        mci.HelpData = i.ToString();
                        mci.enableAdditional = false;

                    } break;
                // AddMonths(-1) rolls the year back in January, so January 2024 asks for "1223".
                case MultiCommand.Энергия_на_начало_прд_месяца_Т1:
                    {
                        DateTime time = DateTime.Now;
                        // AddMonths(-1) keeps the date valid at month ends, so 31 March becomes
                        // the last day of February.
                        time = time.AddMonths(-1);
                        int i = 2;
                        int y = time.Year - 2000;
                        int m = time.Month;

                        mci = new MultiCommandItem(name, FieldsName.энергия_на_начало_месяца);
                        mci.command = "2B";
                        mci.answerLength = dataLength;
                        mci.Data = m.ToString("00") + y.ToString("00");
                        mci.HelpData = i.ToString();
                        mci.enableAdditional = false;

                    } break;
                case MultiCommand.Энергия_на_начало_прд_месяца_Т2:
                    {
                        DateTime time = DateTime.Now;
                        time = time.AddMonths(-1);
                        int i = 2;
                        int y = time.Year - 2000;
                        int m = time.Month;
                        mci = new MultiCommandItem(name, FieldsName.энергия_на_начало_месяца);
                        mci.command = "2C";
                        mci.answerLength = dataLength;
                        mci.Data = m.ToString("00") + y.ToString("00");
                        mci.HelpData = i.ToString();
                        mci.enableAdditional = false;

                    } break;
                case MultiCommand.Энергия_на_начало_прд_месяца_Т3:
                    {
                        DateTime time = DateTime.Now;
                        time = time.AddMonths(-1);
                        int i = 2;
                        int y = time.Year - 2000;
                        int m = time.Month;
                        mci = new MultiCommandItem(name, FieldsName.энергия_на_начало_месяца);
                        mci.command = "2D";
                        mci.answerLength = dataLength;
                        mci.Data = m.ToString("00") + y.ToString("00");
                        mci.HelpData = i.ToString();
                        mci.enableAdditional = false;
                    } break;
                case MultiCommand.Энергия_на_начало_прд_месяца_Т4:
                    {
                        DateTime time = DateTime.Now;
                        time = time.AddMonths(-1);
                        int i = 2;
                        int y = time.Year - 2000;
                        int m = time.Month;
                        mci = new MultiCommandItem(name, FieldsName.энергия_на_начало_месяца);
                        mci.command = "2E";
                        mci.answerLength = dataLength;
                        mci.Data = m.ToString("00") + y.ToString("00");
                        mci.HelpData = i.ToString();
                        mci.enableAdditional = false;
                    } break;
            }
            
            // Adding the same name twice queues two items, and ParseAnswer then gives them
            // successive answers that carry that code.
            if (mci != null)
            {
                listFieldsName.Add(mci);
            }
        }

        /// <summary>
        /// Each token is a two-character command code followed by its answer data. A token of 2
        /// characters or fewer is skipped.
        /// </summary>
        void ParseAnswer(string [] temp)
        {            
            // Tokens are handled in answer order, which is what pairs repeated codes with items in
            // queue order.
            for (int i = 0; i < temp.Length; i++)
            {
                string line = temp[i];
                if (line != null)
                {
                    if (line.Length > 2)
                    {
                        string com = line.Substring(0, 2);
                        // The remainder after the code is the value data; for example, the token
                        // "33001234" gives com "33" and data "001234".
                        string data = line.Substring(2, line.Length - 2);
                        int index = 0;
                        // Several queued items can share a command code (33, or 2B for current and
                        // previous month), so the first item not yet completed is taken. Answers
                        // must therefore arrive in the same order the items were queued.
                        while (index < listFieldsName.Count && (listFieldsName[index].command != com || listFieldsName[index].isComplite))
                        {
                            index++;
                        }
                        // A token whose code matches no pending item is dropped, with no packet
                        // and no log entry.
                        if (index < listFieldsName.Count)
                        {
                            MultiCommandItem fi = listFieldsName[index];
                            fi.isComplite = true;

                            // The combined answer is turned into separate packets, as if each
                            // value had been read alone, so the existing per-command parsing
                            // handles it.
                            Packet pack = new Packet(DefaultPack);        
                            // Length_R, Com_R and EnableRead come from the item, so the packet
                            // looks like an answer to that item's own single request.
                            pack.Length_R = fi.answerLength;
                            pack.Com_R = fi.command;
                            pack.EnableRead = true;
                            // Name comes from the item's field, so several items can share one
                            // name and are told apart by HelpData and Data.
                            pack.Name = fi.field.ToString();
                            pack.HelpData = listFieldsName[index].HelpData;
                            pack.Data = listFieldsName[index].Data;
                            pack.EmulateAnswer(data);


                            // Each matched token adds one packet to ReceiveQueuePacks in token
                            // order, and the debug line records its Data, HelpData and the queue
                            // count.
                            ReceiveQueuePacks.Deposit(pack);
                            Log.Debug("new pack " + pack + " h = '" + pack.Data + "' hp ='" + pack.HelpData + "' Count = " + ReceiveQueuePacks.Count);
                        }
                        
                    }
                }
            }
        }

        public override void Computing()
        {
            base.Computing();
            try
            {
                if (EnableRead)
                {

                    // Only Success leads to parsing; any other result adds its name as the value
                    // and deposits nothing.
                    if (Result == StatesResult.Success)
                    {
                        // Strips a 6-character header and 3 trailing characters from the answer;
                        // anything shorter is treated as a length error.
                        int temp = (Answer.Length - 6 - 2 - 1);
                        if (temp > 0)
                        {
                            string answerData = Answer.Substring(6, temp);
                            // Tokens are separated by single spaces; a doubled space produces an
                            // empty token, which ParseAnswer skips because of its length check.
                            string[] aa = answerData.Split(new char[] { ' ' });
                            ParseAnswer(aa);
                        }
                        else
                        {
                            Result = StatesResult.ErrorLength;
                            Log.Error("MulitParametr.Computing() error length: " + Answer.Length);
                        }
                    }
                    else
                    {
                        AddValueToRead(Result.ToString());
                    }

                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing or depositing are logged and not rethrown; packets
                // deposited before the exception stay in the receive queue.
                Log.Error("MulitParametr.Computing() error: " + ex.Message);
            }
            // The queue is emptied even when parsing fails, so the next read starts from a fresh
            // batch.
            listFieldsName.Clear();
        }



        public override void Read()
        {
            // The whole batch goes out as a single packet, so only one answer is expected.
            CountIsReading = 1;
            base.Read();
            int length = 0;
            for (int i = 0; i < listFieldsName.Count; i++)
            {
                // Appends to whatever Data base.Read left in DefaultPack, so the command codes
                // follow that prefix in queue order.
                DefaultPack.Data += listFieldsName[i].command + listFieldsName[i].Data;
                length += listFieldsName[i].answerLength;
            }
            // The expected length is the sum of the item answers plus one character per item plus
            // 9 for framing. For example, two 18-character items give 9 + 36 + 2 = 47.
            DefaultPack.Length_R = 9 + length + listFieldsName.Count;
            // One packet goes to AddPacs for the whole batch. With an empty queue it carries only
            // what base.Read left, and Length_R is 9.
            AddPacs(DefaultPack);
           
        }

        public override void Write(string data)
        {
            base.Write(data);
            AddPacs(DefaultPack);
            // Write and WriteGroup both set the write count to exactly one, whatever it was
            // before.
            CountWriteCommands = 1;
        }


        public override void WriteGroup(string data)
        {
            base.WriteGroup(data);
            AddPacs(DefaultPack);
            CountWriteCommands = 1;
        }
    }
}
