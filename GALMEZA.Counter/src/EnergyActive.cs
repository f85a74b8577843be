namespace GALMEZA.Counter
{
    public class EnergyActive : Field
    {
        public string format;
        public double scale = 1;
        /// <summary>
        /// Each command code here is sent once for every Data value that Read builds, so adding a
        /// code adds eight more packets per read.
        /// </summary>
        readonly string[] com_energy = new string[] { "33" };

        /// <summary>
        /// Running totals of the active and reactive values from every answer parsed since the last
        /// SetZeroSumm. Read resets them first, so they cover a single read cycle.
        /// </summary>
        private double summaA;
        private double summaR;
        private int index;
        private int selectDay;

        private System.Collections.Generic.List<EM> listE = new System.Collections.Generic.List<EM>();

        public void SetZeroSumm()
        {
            index = 0;
            summaA = 0;
            summaR = 0;
        }
        
        public double GetSummaA
        {
            get { return summaA; }
        }

        public double GetSummaR
        {
            get { return summaR; }
        }

        public int SelectDay
        {
            get { return selectDay; }
            set { selectDay = value; }
        }

        public override void Computing()
        {
            base.Computing();

            try
            {
                double a = 0;
                double r = 0;
                if (Result == NetKernel.StatesResult.Правильный)
                {
                    index++;

                    string ansTmp;
                    // count is the number of digits in each value. A 28-byte reply gives 8 digits
                    // and a 32-byte reply gives 10; any other length keeps the default of 10.
                    int count = 10;
                    if (DefaultPack.Length_R == 28)
                        count = 8;
                    if (DefaultPack.Length_R == 32)
                        count = 10;

                    // The character at position 8 is a flag. Only "Y" means the two values follow,
                    // starting at position 9.
                    if (Answer.Substring(8, 1) == "Y")
                    {
                        // Example: with count 8 and "0000123400005678" starting at position 9,
                        // Astr is "00001234" and Rstr is "00005678", so with scale 1 this gives a
                        // = 1234 and r = 5678.
                        ansTmp = Answer.Substring(9, count * 2);
                        string Astr = ansTmp.Substring(0, count);
                        string Rstr = ansTmp.Substring(count, count);
                        long ener = 0;
                        if (long.TryParse(Astr, out ener))
                            a = ener * scale;
                        else
                        {
                            Result = NetKernel.StatesResult.Неправильный;
                            a = 0;
                        }

                        ener = 0;
                        if (long.TryParse(Rstr, out ener))
                            r = ener * scale;
                        else
                        {
                            Result = NetKernel.StatesResult.Неправильный;
                            r = 0;
                        }

                        // Both totals are updated even after a failed parse. The failing value
                        // adds zero, while Result has already been set to incorrect.
                        summaA = summaA + a;
                        summaR = summaR + r;
                    }
                    else
                        Result = NetKernel.StatesResult.Неправильный;
                 
                    // Every path adds exactly two values, active then reactive, so the read values
                    // stay paired per answer.
                    if (Result == NetKernel.StatesResult.Правильный)
                    {
                        AddValueToRead(a.ToString(format));
                        AddValueToRead(r.ToString(format));
                    }
                    else
                    {
                        AddValueToRead(NetKernel.ResultToString(Result));
                        AddValueToRead(NetKernel.ResultToString(Result));
                    }
                }
                else if (Answer != null && Answer.Length > 0 && Answer.Contains("N"))
                {
                    Result = NetKernel.StatesResult.Правильный;
                    AddValueToRead("не зафиксировано");
                    AddValueToRead("не зафиксировано");
                }
                else
                {
                    AddValueToRead(NetKernel.ResultToString(Result));
                    AddValueToRead(NetKernel.ResultToString(Result));
                }
            }
            catch(System.Exception ex)
            {
                // Exceptions are logged and swallowed, including Substring on an answer that is
                // too short. Any values added before the failure stay in place.
                NetKernel.Log.Message(NetKernel.LogLevel.Error, "EnergyActive::Computing() error: " + ex.Message);
            }
        }

        public override void Read()
        {
            // The totals are cleared before any packet is queued, so values from the previous
            // cycle are not added to the new one.
            SetZeroSumm();

            base.Read();
            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < com_energy.Length; i++)
                {
                    for (int kt = 0; kt < 4; kt++)
                    {
                        // Each packet starts as a copy of DefaultPack's settings and then
                        // overrides only the read flag, command and data.
                        NetKernel.Packet pac = new NetKernel.Packet(DefaultPack);
                        pac.EnableRead = true;
                        pac.Com_R = com_energy[i];
                        // Data is two digits, j followed by kt, so the loops produce "00" to "03"
                        // and "10" to "13": eight packets for each command.
                        pac.Data = j.ToString("0") + kt.ToString("0");
                        pac.PreparationTransfer();
                        AddPacs(pac);
                    }
                }
            }
        }
    }
}
