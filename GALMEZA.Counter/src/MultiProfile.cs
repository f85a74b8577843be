/*
 * Read walks from Time_Start to Time_End and queues one request per block of half-hour entries.
 * Each request's HelpData packs the block size, start slot, running index and start time.
 * Computing takes the reply's command code and its space-separated entries. ParseAnswer then
 * unpacks DefaultPack's HelpData to number and time-stamp each entry, emulates that entry as the
 * answer of a new packet, and deposits the packet in ReceiveQueuePacks.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    public class MultiProfile : Field
    {
        /// <summary>
        /// Selects block size and reply length in Read; only "1E" and "?" are handled, and any
        /// other value keeps 16 entries and the Length_R the packet was built with.
        /// </summary>
        public string Param = "1E";
        
        private DateTime time_Start;

        public DateTime Time_Start
        {
            get { return time_Start; }
            set { time_Start = value; }
        }
        private DateTime time_End;

        public DateTime Time_End
        {
            get { return time_End; }
            set { time_End = value; }
        }

        private string comAnswer;

        /// <summary>
        /// Running record number written into each request's HelpData; Read adds the block size per
        /// packet and never resets it, so it carries across Read calls.
        /// </summary>
        public int index;
        public override void Computing()
        {
            base.Computing();
            if (EnableRead)
            {
                if (Result == StatesResult.Success)
                {
                    // Leaves out 6 leading characters, 2 for the command code and the last 2; for
                    // a 30-character answer temp is 20, so comAnswer is characters 6–7 and the
                    // data is characters 8–27.
                    int temp = (Answer.Length - 6 - 1 - 2 - 1);
                    if (temp > 0)
                    {
                        comAnswer = Answer.Substring(6, 2);
                        string answerData = Answer.Substring(6+ 2, temp);                        
                        string[] aa = answerData.Split(new char[] { ' ' });
                        ParseAnswer(aa);

                    }
                    else
                    {
                        Result = StatesResult.ErrorLength;
                        Log.Error("MultiProfile.Computing() error length: " + Answer.Length);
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
                    Log.Debug(i + ": " + temp[i]);
                }

                DateTime time = DateTime.MinValue;
                int date = 0;
                int iget = 0;
                int day = 0;
                int month = 0;
                int year = 0;
                int hour = 0;
                int minute = 0;
                int ik = 0;
                // HelpData is read in the layout Read builds: 2-digit block size, 4-digit start
                // slot, 4-digit index, then HHmmddMMyyyy at offsets 10–21; a field that fails to
                // parse becomes 0.
                if (!Int32.TryParse(DefaultPack.HelpData.Substring(0, 2), out date))
                {
                    date = 0;
                }
                if (!Int32.TryParse(DefaultPack.HelpData.Substring(2, 4), out iget))
                {
                    iget = 0;
                }
                if (!Int32.TryParse(DefaultPack.HelpData.Substring(6, 4), out ik))
                {
                    ik = 0;
                }
                if (!Int32.TryParse(DefaultPack.HelpData.Substring(12, 2), out minute))
                {
                    minute = 0;
                }
                if (!Int32.TryParse(DefaultPack.HelpData.Substring(10, 2), out hour))
                {
                    hour = 0;
                }
                if (!Int32.TryParse(DefaultPack.HelpData.Substring(14, 2), out day))
                {
                    day = 0;
                }
                if (!Int32.TryParse(DefaultPack.HelpData.Substring(16, 2), out month))
                {
                    month = 0;
                }

                if (!Int32.TryParse(DefaultPack.HelpData.Substring(18, 4), out year))
                {
                    year = 0;
                }


                // A zero day, month or year from a failed parse makes this constructor throw, and
                // Computing does not catch it.
                time = new DateTime(year, month, day, hour, minute, 0);
                int g = iget;
                for (int i = 0; i < temp.Length; i++)
                {
                    string line = temp[i];
                    
                    if (!String.IsNullOrEmpty(line))
                    {
                        // Entries of 10 characters or fewer, including empty ones from repeated
                        // spaces, are skipped without advancing time or g, though k still uses the
                        // raw position i.
                        if (line.Length > 10)
                        {
                            Packet pack = new Packet(DefaultPack);
                            pack.Length_R = 30;
                            pack.Com_R = comAnswer;
                            pack.EnableRead = true;
                            pack.Name = FieldsName.профиль_мощности.ToString();
                            int k = ik + i;
                            pack.Data = g.ToString("0000");
                            // Each emitted packet repeats the HelpData layout without the block
                            // size: slot, index and entry time.
                            pack.HelpData = g.ToString("0000")+ k.ToString("0000") +  time.ToString("HHmmddMMyyyy");
                            Log.Debug("deposit pack " + "d = "+ pack.Data + " t = " + time.ToString("HH:mm dd.MM.yyyy") +" asw = "+line);
                            pack.EmulateAnswer(line);
                            ReceiveQueuePacks.Deposit(pack);
                            time = time.AddMinutes(30);
                            g++;
                            // Slot numbers wrap from 2976 to 0; starting at 2975, three entries
                            // get slots 2975, 2976 and 0.
                            if (g > 2976)
                            {
                                g = 0;
                            }

                        }
                    }
                }
            }
        }

        public override void Read()
        {
            base.Read();
            DateTime tstart = time_Start;
            int count = 16;
            if (Param == "1E")
            {
                count = 16;
            }
            if (Param == "?")
            {
                count = 24;
            }

            // Time_End is inclusive; with Time_Start 00:00, Time_End 10:00 and "1E", requests
            // start at 00:00 and 08:00, and the next start at 16:00 ends the loop.
            while (tstart <= time_End)
            {
                Packet pack = new Packet(DefaultPack);
                if (Param == "1E")
                {
                     pack.Length_R = 363;
                }
                if (Param == "?")
                {
                    pack.Length_R = 298;
                }
                pack.EnableRead = true;
                int j = Profile.GetHalh(tstart);
                // With Param "1E" and slot 5 the command data is "1E0005".
                pack.Data = Param + j.ToString("0000");
                pack.HelpData = count.ToString("00")+ j.ToString("0000") + index.ToString("0000") + tstart.ToString("HHmmddMMyyyy");
                AddPacs(pack);
                tstart = tstart.AddMinutes(30*count);
                CountIsReading++;
                index += count;
            }
        }
    }
}
