/*
 * Reads the meter's identity and reports a name for it. Read clears id and queues the default
 * packet. Computing picks the answer layout from DefaultPack.Length_R, stores the id (and, for the
 * 20 layout, the serial number), and adds a name as the read value. For the 20 layout the name
 * comes from CounterNames.GetNameByPrefix with DType and Ver. Each private Counter_ helper maps a
 * four-character code at the start of a string to a model name and returns the name passed in when
 * no code matches.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    /// <summary>
    /// Identifies the meter. The expected answer length selects the layout: 29 gives a 20-character
    /// id, and 20 gives a 4-character type prefix followed by an 8-character serial number.
    /// </summary>
    public class TitleMessage : Field
    {
        /// <summary>
        /// Holds the latest identity: the raw id from a successful answer, the result text after a
        /// failure, or empty from Read until an answer is computed.
        /// </summary>
        public string id;
        private string counterType;

        /// <summary>
        /// Computing never assigns this; it holds whatever a caller sets.
        /// </summary>
        public string CounterType
        {
            get { return counterType; }
            set { counterType = value; }
        }
        private string serialNumber;

        /// <summary>
        /// Takes characters 4 to 11 of the 12-character id; for example, id "ABCD12345678" gives
        /// "12345678".
        /// </summary>
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }

        public override void Computing()
        {
            base.Computing();
            try
            {
                if (EnableRead)
                {
                    if (Result == StatesResult.Success)
                    {

                        // Any other Length_R keeps this default name.
                        string name = "Не определен";
                        if (DefaultPack.Length_R == 29)
                        {
                            // The local id shadows the field and is copied into it on the next
                            // line; it is characters 6 to 25 of the answer.
                            string id = Answer.Substring(6, 20);
                            this.id = id;
                            name = id; 
                        }
                        else if (DefaultPack.Length_R == 20)
                        {
                            // This layout starts one character earlier, at offset 5, and takes 12
                            // characters: a 4-character prefix followed by the serial number.
                            string id = Answer.Substring(5, 12);
                            // The serial number is only set for the 20-length layout, and a
                            // previous value remains otherwise.
                            serialNumber = id.Substring(4, 8);
                            this.id = id;
                            // Only the first four characters of the id choose the name; DType and
                            // Ver are passed along unchanged.
                            name = CounterNames.GetNameByPrefix(id.Substring(0, 4), DType , Ver);
                        }
                        // The chosen name is added even when it is the default text, so every
                        // successful read yields exactly one value.
                        AddValueToRead(name); 
                    }
                    else
                    {
                        // On failure the result text is stored as id, and no value is added.
                        id = Result.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // An answer too short for the chosen Substring ends up here; id then keeps the
                // empty value set in Read.
                Log.Error("Identity.Computing() error: " + ex.Message);

            }
        }

        #region counter names

        /// <summary>
        /// Each Counter_ helper reads s from index 0, so an s shorter than 4 characters throws; an
        /// unmatched code returns name unchanged.
        /// </summary>
        private static string Counter_O(string name, string s)
        {
            string number = s.Substring(0, 4);
            switch (number)
            {
                case "7312":
                    name = "ПСЧ-3ТА.07.312.1";
                    break;
                case "7512":
                    name = "ПСЧ-3ТА.07.512.1";
                    break;
            }
            return name;
        }
        /// <summary>
        /// The same code maps differently in different helpers: "7111" gives the .111.2 name here
        /// but the .111.1 name in Counter_M.
        /// </summary>
        private static string Counter_S(string name, string s)
        {
            string number = s.Substring(0, 4);
            switch (number)
            {
                case "7111":
                    name = "ПСЧ-3ТА.07.111.2";
                    break;
                case "7112":
                    name = "ПСЧ-3ТА.07.112.2";
                    break;
            }
            return name;
        }
        private static string Counter_M(string name, string s)
        {
            string number = s.Substring(0, 4);
            switch (number)
            {
                case "7111":
                    name = "ПСЧ-3ТА.07.111.1";
                    break;
                case "7112":
                    name = "ПСЧ-3ТА.07.112.1";
                    break;
                case "7611":
                    name = "ПСЧ-3ТА.07.611.1";
                    break;
                case "7612":
                    name = "ПСЧ-3ТА.07.612.1";
                    break;
            }
            return name;
        }
        private static string Counter_N(string name, string s)
        {
            string number = s.Substring(0, 4);
            switch (number)
            {
                case "7312":
                    name = "ПСЧ-3ТА.07.312";
                    break;
                case "7512":
                    name = "ПСЧ-3ТА.07.512";
                    break;
            }
            return name;
        }
        private static string Counter_L(string name, string s)
        {
            string number = s.Substring(0, 4);
            switch (number)
            {
                case "7111":
                    name = "ПСЧ-3ТА.07.111";
                    break;
                case "7112":
                    name = "ПСЧ-3ТА.07.112";
                    break;
                case "7612":
                    name = "ПСЧ-3ТА.07.612";
                    break;
            }
            return name;
        }
        private static string Counter_K(string name, string s)
        {
            string number = s.Substring(0, 4);
            switch (number)
            {
                case "7121":
                    name = "ПСЧ-3ТА.07.121";
                    break;
                case "7122":
                    name = "ПСЧ-3ТА.07.122";
                    break;
            }
            return name;
        }
        private static string Counter_P(string name, string s)
        {
            string number = s.Substring(0, 4);
            switch (number)
            {
                case "8211":
                    name = "СЭБ-2А.08.211";
                    break;
                case "8212":
                    name = "СЭБ-2А.08.212.1";
                    break;
            }
            return name;
        }
        /// <summary>
        /// Counter_Q and Counter_H are instance methods because they read Ver; the other helpers
        /// are static.
        /// </summary>
        private string Counter_Q(string name, string s)
        {
            string number = s.Substring(0, 4);
            switch (number)
            {
                case "7611":
                    name = "СЭБ-2А.07.611.1";
                    break;
                case "7612":
                    name = "СЭБ-2А.07.612.1";
                    break;
                case "7111":
                    name = "СЭБ-2А.07.111.1";
                    break;
                case "7112":
                    name = "СЭБ-2А.07.112.1";
                    break;
                case "7211":
                    name = "СЭБ-2А.07.211.1";
                    break;
                case "7212":
                    name = "СЭБ-2А.07.212.1";
                    break;
            }
            // The D-prefixed codes are only recognised for version _D. Any unmatched code returns
            // the name that was passed in.
            if (Ver == CounterVersion._D)
            {
                switch (number)
                {
                    case "D212":
                        name = "СЭБ-2А.07D.212.1";
                        break;
                    case "D222":
                        name = "СЭБ-2А.07D.222.1";
                        break;
                    case "D232":
                        name = "СЭБ-2А.07D.232.1";
                        break;
                }
            }
            return name;
        }
        /// <summary>
        /// Mirrors Counter_Q without the ".1" suffix and recognises ten plain codes; for example,
        /// "7612" gives "СЭБ-2А.07.612".
        /// </summary>
        private  string Counter_H(string name, string s)
        {
            string number = s.Substring(0, 4);
            switch (number)
            {
                case "7111":
                    name = "СЭБ-2А.07.111";
                    break;
                case "7112":
                    name = "СЭБ-2А.07.112";
                    break;
                case "7211":
                    name = "СЭБ-2А.07.211";
                    break;
                case "7212":
                    name = "СЭБ-2А.07.212";
                    break;
                case "7611":
                    name = "СЭБ-2А.07.611";
                    break;
                case "7612":
                    name = "СЭБ-2А.07.612";
                    break;
                case "7121":
                    name = "СЭБ-2А.07.121";
                    break;
                case "7122":
                    name = "СЭБ-2А.07.122";
                    break;
                case "7221":
                    name = "СЭБ-2А.07.221";
                    break;
                case "7222":
                    name = "СЭБ-2А.07.222";
                    break;
            }
            // This switch runs after the first one; D codes never match a plain code, so for
            // version _D each code still picks at most one name.
            if (Ver == CounterVersion._D)
            {
                switch (number)
                {
                    case "D212":
                        name = "СЭБ-2А.07D.212";
                        break;
                    case "D222":
                        name = "СЭБ-2А.07D.222";
                        break;
                    case "D232":
                        name = "СЭБ-2А.07D.232";
                        break;
                }
            }
            return name; 
        }
        #endregion
        public override void Read()
        {
            // id is cleared before each read so a stale identity does not survive a failed
            // request.
            id = "";
            base.Read();
            // Only the default packet is queued, so one answer is expected for each read.
            AddPacs(DefaultPack);
        }

        public override void Write(string data)
        {
            base.Write(data);
            AddPacs(DefaultPack);
            // Write and WriteGroup both add one to the running write count.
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
