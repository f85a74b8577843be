/*
 * Defines Field subclasses whose Read, Write and WriteGroup call the base method first and then
 * queue DefaultPack with AddPacs, and whose Computing decodes the device's reply. Every class
 * except Any calls base.Computing first, acts only when EnableRead is set (TestPribor also checks
 * EnableWrite), and logs any exception instead of throwing. Most read fixed offsets of Answer,
 * often the single character at index 6. Some write paths add to CountWriteCommands, RP2Test sets
 * it to 1, and the rest leave it alone.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    public class OpenChannel : Field
    {
        private string password;
        private int countRetry;

        public int CountRetry
        {
            get { return countRetry; }
            set { countRetry = value; }
        }
        /// <summary>
        /// On success, the character at index 6 of Answer is added to both the read and the write
        /// lists. On failure, the result text goes to the read list and to AnswerWrite.
        /// </summary>
        public override void Computing()
        {
            base.Computing();
            try
            {
                if (EnableRead == true)
                {
                    if (Result == StatesResult.Правильный)
                    {
                        string result = Answer.Substring(6, 1);

                        AddValueToRead(result);
                        AddValueToWrite(result);
                    }
                    else
                    {
                        AddValueToRead(ResultToString(Result));
                        AnswerWrite = ResultToString(Result);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "OpenChannel::Computing() error: " + ex.Message);
            }
        }
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        /// <summary>
        /// Sends nothing once countRetry exceeds 3 or while no password is set; this class never
        /// changes countRetry itself, so it comes only through CountRetry. After base.Read, the
        /// write list is cleared and the password becomes the packet data.
        /// </summary>
        public override void Read()
        {
            if (countRetry <= 3)
            {
                if (password != null)
                {
                    base.Read();
                    ListValueWrite.Clear();
                    DefaultPack.Data = password;
                    AddPacs(DefaultPack);
                }
            }
        }
        /// <summary>
        /// The data argument goes to base.Write, but the packet carries the password, and each call
        /// adds one to CountWriteCommands.
        /// </summary>
        public override void Write(string data)
        {
            base.Write(data);

            DefaultPack.Data = password;
            AddPacs(DefaultPack);
            CountWriteCommands++;
        }
    }
    public class ChangePassword : Field
    {
        private string oldPassword;
        private string newPassword;

        public string NewPassword
        {
            get { return newPassword; }
            set { newPassword = value; }
        }
        public string OldPassword
        {
            get { return oldPassword; }
            set { oldPassword = value; }
        }

        /// <summary>
        /// Only a successful reply records anything, namely its character at index 6; failures
        /// leave the read list unchanged.
        /// </summary>
        public override void Computing()
        {
            base.Computing();
            try
            {
                if (EnableRead == true)
                {
                    if (Result == StatesResult.Правильный)
                    {
                        string result = Answer.Substring(6, 1);

                        AddValueToRead(result);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "ChangePassword::Computing() error: " + ex.Message);
            }
        }
        public override void Read()
        {
            base.Read();
            AddPacs(DefaultPack);
        }
        /// <summary>
        /// The new password comes from the first write value, not from data, and the packet data is
        /// the old password followed by the new one: "1234" and "5678" send "12345678". If either
        /// is null or empty, nothing is queued and the count stays. An empty write list makes
        /// ListValueWrite[0] throw, which is not caught here.
        /// </summary>
        public override void Write(string data)
        {
            newPassword = ListValueWrite[0];
            if (string.IsNullOrEmpty(oldPassword) == false &&
                string.IsNullOrEmpty(newPassword) == false)
            {
                base.Write(oldPassword + newPassword);

                AddPacs(DefaultPack);
                CountWriteCommands++;
            }
        }
        /// <summary>
        /// After base.WriteGroup, the first write value becomes the old password, which a later
        /// Write sends as the first half of its data.
        /// </summary>
        public override void WriteGroup(string data)
        {
            base.WriteGroup(data);
            
            oldPassword = ListValueWrite[0];
            
            AddPacs(DefaultPack);
            CountWriteCommands++;
        }
    }
    public class Speed : Field
    {
        /// <summary>
        /// Decodes the character at index 6 the same way as ChangePassword; below, Write and
        /// WriteGroup each count one command.
        /// </summary>
        public override void Computing()
        {
            base.Computing();
            try
            {
                if (EnableRead == true)
                {
                    if (Result == StatesResult.Правильный)
                    {
                        string result = Answer.Substring(6, 1);

                        AddValueToRead(result);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "Speed::Computing() error: " + ex.Message);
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
    public class TestPribor : Field
    {
        /// <summary>
        /// On success, character 5 of Answer must be Y or N, and the four characters from index 6
        /// are appended after "КС:". Any other character at index 5 records nothing. The text goes
        /// to the read list in read mode and to AnswerWrite in write mode; both are set when both
        /// flags are on.
        /// </summary>
        public override void Computing()
        {
            base.Computing();
            try
            {
                #region Если в моде чтения
                if (EnableRead == true)
                {
                    if (Result == StatesResult.Правильный)
                    {
                        string res = Answer.Substring(5, 1);

                        if (res == "Y")
                        {
                            AddValueToRead("Тест пройден КС: " + Answer.Substring(6, 4));
                        }
                        if (res == "N")
                        {
                            AddValueToRead("Тест не пройден КС: " + Answer.Substring(6, 4));
                        }
                    }
                }
                #endregion

                #region В моде записи
                if (EnableWrite == true)
                {
                    if (this.Result == StatesResult.Правильный)
                    {
                        string res = Answer.Substring(5, 1);

                        if (res == "Y")
                        {
                            AnswerWrite = "Тест пройден КС: " + Answer.Substring(6, 4);
                        }
                        if (res == "N")
                        {
                            AnswerWrite = "Тест не пройден КС: " + Answer.Substring(6, 4);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "TestPribor::Computing() error: " + ex.Message);
            }
        }
        public override void Read()
        {
            base.Read();
            AddPacs(DefaultPack);
        }
        /// <summary>
        /// Unlike most fields here, writes of this class do not change CountWriteCommands.
        /// </summary>
        public override void Write(string data)
        {
            base.Write(data);
            AddPacs(DefaultPack);
        }
        public override void WriteGroup(string data)
        {
            base.WriteGroup(data);
            AddPacs(DefaultPack);
        }
    }
    public class TimeToWait : Field
    {
        public override void Computing()
        {
            base.Computing();
            try
            {
                if (EnableRead == true)
                {
                    if (Result == StatesResult.Правильный)
                    {
                        // Index 6 holds one hexadecimal digit, printed as three decimal digits:
                        // "C" gives 12 and then "012". A character that does not parse leaves num
                        // at 0, so "000" is recorded rather than an error.
                        string sec = Answer.Substring(6, 1);
                        int num = 0;

                        int.TryParse(sec, System.Globalization.NumberStyles.HexNumber, null, out num);

                        AddValueToRead(num.ToString("000"));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "TimeToWait::Computing() error: " + ex.Message);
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
    public class Frequency : Field
    {
        public double scale = 1;
        public string format;

        public override void Computing()
        {
            base.Computing();
            try
            {
                if (EnableRead == true)
                {
                    string value;
                    int res;
                    double freq;

                    if (Result == StatesResult.Правильный)
                    {
                        // Four characters from index 6 are parsed as a decimal integer and
                        // multiplied by scale, which defaults to 1. For example, "5000" with scale
                        // 0.01 gives 50, printed with format, or with general formatting while
                        // format is null.
                        value = Answer.Substring(6, 4);
                        

                        // проверяем преобразуются ли данные к инту, если нет то значит какая-то ошибка
                        if (int.TryParse(value, out res) == true)
                        {
                            // If the digits are not numeric, the field is marked as Неправильный and
                            // the error text is shown instead.
                            freq = res * this.scale;
                            
                            // если все ок то записываем еще и в строку записи данные
                            AddValueToRead(freq.ToString(format));

                        }
                        else
                        {
                            // какая-то ошибка
                            freq = 0;

                            // The field marks itself as failed, so the recorded text reads as an
                            // error even though Result was Правильный on entry.
                            this.Result = StatesResult.Неправильный;
                            AddValueToRead(ResultToString(Result));
                        }
                    }
                    else
                    {
                        AddValueToRead(ResultToString(this.Result));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "Frequency::Computing() error: " + ex.Message);
            }
        }
        public override void Read()
        {
            // CountIsReading is reset to 1 before base.Read on every call.
            CountIsReading = 1;
            base.Read();
            AddPacs(DefaultPack);
        }
        public override void Write(string data)
        {
            base.Write(data);
            AddPacs(DefaultPack);
        }
        public override void WriteGroup(string data)
        {
            base.WriteGroup(data);
            AddPacs(DefaultPack);
        }
    }
    public class RP2Test : Field
    {
        public double scale = 1;
        public string format;

        public override void Computing()
        {
            base.Computing();
            try
            {
                if (EnableRead == true)
                {
                    // A successful answer records nothing; only the failure text is added to the
                    // read list.
                    if (Result != StatesResult.Правильный)
                    {
                        AddValueToRead(ResultToString(Result));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "RP2Test::Computing() error: " + ex.Message);
            }
        }
        public override void Read()
        {
            CountIsReading = 1;

            base.Read();
            AddPacs(DefaultPack);
        }
        public override void Write(string data)
        {
            base.Write(data);

            AddPacs(DefaultPack);

            // CountWriteCommands is set to 1 rather than increased, so repeated writes still count
            // as one command.
            CountWriteCommands = 1;
        }
        public override void WriteGroup(string data)
        {
            base.WriteGroup(data);

            AddPacs(DefaultPack);
            
            CountWriteCommands = 1;
        }
    }
    public class Any : Field
    {
        public override void Computing()
        {
            // Skips base.Computing, marks the field changed on every call and stores the whole
            // answer unparsed.
            this.IsChange = true;

            AddValueToRead(Answer);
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
        }
        public override void WriteGroup(string data)
        {
            base.WriteGroup(data);
            AddPacs(DefaultPack);
        }
    }
}
