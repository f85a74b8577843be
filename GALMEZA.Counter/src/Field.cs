/*
 * Base for a meter field exchanged through NetKernel packets. It owns a default packet and exposes
 * its Answer, Result, Data and enable flags, along with two string lists: values read and values
 * to write. Read, Write and WriteGroup reset the counters and set the packet's mode and data;
 * subclasses then queue copies of the packet through AddPacs. Computing, which the Energy classes
 * call first, counts failed exchanges, marks the field as processed and turns a write reply into
 * answerWrite text. CompareReadAndWrite checks the read values against a sample once all expected
 * values have arrived.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.Xml.Serialization; // Пространство имен для работы с XML.


using GALMEZA;

namespace GALMEZA.Counter
{
    /// <summary> Базовый объект класса Field </summary>
    public class Field
    {
        #region - - - - - - - - - - Предопределенные константы
        /// <summary>
        /// Texts placed in CompareResult for each matching and each non-matching position.
        /// </summary>
        public const string verno = "Верно";
        public const string lozhno = "Ложно";
        #endregion

        #region Constructor
        public Field()
        {
            isChange = false;
        }

        /// <summary>
        /// Prepares the packet for sending and deposits it in the shared send queue; a null packet
        /// is ignored. countPack rises only when Deposit accepts the packet, so CountPacks is the
        /// number actually queued since the last Read, Write or WriteGroup.
        /// </summary>
        public void AddPacs(NetKernel.Packet pack)
        {
            if (pack != null)
            {
                pack.PreparationTransfer();

                if (NetKernel.SendQueuePacks.Deposit(pack))
                {
                    countPack++;
                }
            }
        }
        #endregion

        #region GetHashCode
        /// <summary>
        /// The hash comes from the default packet alone.
        /// </summary>
        public override int GetHashCode()
        {
            return defaultPack.GetHashCode();
        }
        #endregion

        #region ModifValue
        /// <summary>
        /// Replaces a read value in place; an index outside the list is ignored without error.
        /// </summary>
        public void ModifValue(int index, string element)
        {
            if (0 <= index && index < listFromRead.Count)
            {
                listFromRead[index] = element;
            }
        }
        #endregion

        #region SetParameters
        /// <summary>
        /// Enable10Digits is computed from the Ver and DType already set, so set those first when
        /// using this overload.
        /// </summary>
        public void SetParameters(string R_address, string W_address, string G_address, FieldsName Name,
                string R_start, string R_com_symbol, bool R_enableAnswer, int R_length,
                string W_start, string W_com_symbol, bool W_enableAnswer, int W_length,
                string G_start, string G_com_symbol)
        {
            name = Name;

            enable10Digits = IsTenDigital(version, DType);

            // The field name is passed both as text and as its integer value.
            defaultPack.SetParams(R_address, W_address, G_address, name.ToString(), R_start, R_com_symbol, R_enableAnswer, R_length,
                W_start, W_com_symbol, W_enableAnswer, W_length, G_start, G_com_symbol, (int)name);
        }
        /// <summary>
        /// Stores version and device type before computing Enable10Digits, so the digit width
        /// matches the given meter.
        /// </summary>
        public void SetParameters(string R_address, string W_address, string G_address, FieldsName Name,
                string R_start, string R_com_symbol, bool R_enableAnswer, int R_length,
                string W_start, string W_com_symbol, bool W_enableAnswer, int W_length,
                string G_start, string G_com_symbol, CounterVersion Version, CounterTypeV DeviceType)
        {
            name = Name;

            version = Version;

            deviceType = DeviceType;

            enable10Digits = IsTenDigital(version, DType);

            defaultPack.SetParams(R_address, W_address, G_address,name.ToString(), R_start, R_com_symbol, R_enableAnswer, R_length,
                W_start, W_com_symbol, W_enableAnswer, W_length, G_start, G_com_symbol, (int)name);
        }
        #endregion



        #region Значения в виде массива строк
        // Задаёт значение объекту 
        // __в режиме чтения
        public void AddValueToRead(string o)
        {
            listFromRead.Add(o);
        }

        public void ClearValueFromRead()
        {
            listFromRead.Clear();
        }


        // Задаёт значение объекту 
        // __в режиме записи
        public void AddValueToWrite(string o)
        {
            listFromWrite.Add(o);
        }

        public void ClearValueFromWrite()
        {
            listFromWrite.Clear();
        }

        // Возвращает прочитанное значение по индексу
        public string GetValueFromRead(int index)
        {
            // Returns the value only when the last exchange succeeded; a failed exchange gives the
            // result text, and an index out of range or a null entry gives the Нет_События text, so
            // callers always get a string.
            try
            {
                if (defaultPack.Result == NetKernel.StatesResult.Правильный)
                {
                    if (0 <= index && index < listFromRead.Count)
                    {
                        if (listFromRead[index] != null)
                        {
                            return listFromRead[index];
                        }
                        return NetKernel.ResultToString(NetKernel.StatesResult.Нет_События);
                    }
                    return NetKernel.ResultToString(NetKernel.StatesResult.Нет_События);
                }
                return NetKernel.ResultToString(defaultPack.Result);
            }
            catch (Exception ex)
            {
                NetKernel.Log.Message(NetKernel.LogLevel.Error, "Field::GetValueFromRead() error " + ex.Message);
                return NetKernel.ResultToString(NetKernel.StatesResult.Критическая_Ошибка);
            }
        }

        // Первое значение (записи, если задано, иначе чтения)
        public string Data
        {
            // The first write value takes precedence over the first read value; with both lists
            // empty the result is null.
            get
            {
                string data = null;
                if (listFromRead != null)
                {
                    if (listFromRead.Count > 0)
                    {
                        data = listFromRead[0];
                    }
                    if (listFromWrite.Count > 0)
                    {
                        data = listFromWrite[0];
                    }
                }
                return data;
            }
        }
        #endregion

        /// <summary>
        /// Timestamp the Energy classes copy into each EM; EnergyBeginDay takes midnight of it.
        /// </summary>
        private DateTime date = DateTime.MinValue;
        public DateTime DateTime
        {
            get { return date; }
            set { date = value; }
        }


        /// <summary>
        /// Template packet. Its Answer and Result drive Computing, and subclasses copy it for each
        /// queued request.
        /// </summary>
        private NetKernel.Packet defaultPack = new NetKernel.Packet();
        private List<string> listFromRead = new List<string>();
        private List<string> listFromWrite = new List<string>();

        /// <summary>
        /// Stays true unless a write reply contains N; Write and WriteGroup reset it.
        /// </summary>
        private bool writeComplite = true;
        public bool WriteComplite { get { return writeComplite; } }

        /// <summary>
        /// Failed exchanges counted by Computing since the last Read, Write or WriteGroup.
        /// </summary>
        private int countErrorSend = 0;
        public int CountErrorSend { get { return countErrorSend; } }
        private string answerWrite = null;

        private bool isChange = false;
        private bool isTest = false;
        /// <summary>
        /// Number of values expected before CompareReadAndWrite compares; set from outside this
        /// class.
        /// </summary>
        private int countIsReading = 0;
        private int countPack = 0;
        /// <summary>
        /// One Верно or Ложно per compared position. Only Read clears it, so repeated comparisons
        /// append.
        /// </summary>
        private List<string> listCompareResult = new List<string>();



        /// <summary>
        /// Whether values are ten digits wide instead of eight; only SetParameters sets it.
        /// </summary>
        private bool enable10Digits = false;
        public bool Enable10Digits { get { return enable10Digits; } }



        /// <summary>
        /// Write replies handled by Computing since the last Write or WriteGroup.
        /// </summary>
        private int countCurrentWrite = 0;
        public int CountCurrentWrite { get { return countCurrentWrite; } }

        private int countWriteCommands = 0;
        public int CountWriteCommands { get { return countWriteCommands; } set { countWriteCommands = value; } }


        public CounterTypeV DType { get { return deviceType; } set { deviceType = value; } }
        private CounterVersion version;
        public CounterVersion Ver { get { return version; } set { version = value; } }
        private CounterTypeV deviceType;


        #region - - - - - - - - - - Прочие иструменты
        // Сравнение двух списков
        public List<string> CompareResult { get { return listCompareResult; } }
        /// <summary>
        /// Compares only when CountIsReading equals the number of values read; until then it flags
        /// the test as in progress and returns false. With equal lengths, each position appends
        /// Верно or Ложно: read 1,2 against sample 1,3 adds Верно, Ложно and returns false. A
        /// sample of another length returns whether the read and write lists have equal counts. A
        /// null sample is logged and gives false.
        /// </summary>
        public virtual bool CompareReadAndWrite(List<string> obrazec)
        {
            try
            {
                if (countIsReading == listFromRead.Count)
                {
                    isProgressTest = false;

                    if (listFromRead.Count == obrazec.Count)
                    {
                        int index = 0;

                        bool isVerno = true;

                        for (index = 0; index < this.ListValueRead.Count; index++)
                        {
                            if (obrazec[index] != listFromRead[index])
                            {
                                isVerno = false;
                                listCompareResult.Add(Field.lozhno);
                            }
                            else
                            {
                                listCompareResult.Add(Field.verno);
                            }
                        }
                        return isVerno;
                    }
                    else
                    {
                        return listFromRead.Count == listFromWrite.Count;
                    }
                }
                else
                {
                    isProgressTest = true;
                    return false;
                }
            }
            catch (Exception ex)
            {
                NetKernel.Log.Message(NetKernel.LogLevel.Error, "Field::CompareReadAndWrite() error: " + ex.Message);
            }

            return false;
        }


        // Кол-во прочитанных параметров
        public int CountIsReading { get { return countIsReading; } set { countIsReading = value; } }

        // Кол-во пакетов, прошедших через счетчик
        public int CountPacks { get { return countPack; } }

        public string Key { get { return defaultPack.Key; } }

        // Признак обработанных данных (чтобы не обрабаытвать один и тот же параметр дважды).
        public bool IsChange { get { return isChange; } set { isChange = value; } }

        // Массив, полученный из счетчика
        public List<string> ListValueRead { get { return listFromRead; } }

        // Массив, задаваемый на запись в счетчик
        public List<string> ListValueWrite { get { return listFromWrite; } }

        // Строка запроса (исходящая в счетчик)
        public NetKernel.Packet DefaultPack { get { return defaultPack; } set { defaultPack = value; } }

        // Исходная строка запроса (входящая в счетчик)
        public string Answer { get { return defaultPack.Answer; } }

        // Результат обработки исходной строки запроса
        public NetKernel.StatesResult Result { get { return defaultPack.Result; } set { defaultPack.Result = value; } }

        public string AnswerWrite { get { return answerWrite; } set { answerWrite = value; } }

        // Признак теста
        public bool IsTest { get { return isTest; } set { isTest = value; } }
        /// <summary>
        /// True until a comparison runs with all values present; Read sets it back to true.
        /// </summary>
        private bool isProgressTest = true;
        public bool IsProgressTest { get { return isProgressTest; } set { isProgressTest = value; } }

        // Group Recording And Reading Settings
        private FieldsName name = FieldsName.no_name;
        public FieldsName Name { get { return name; } }

        /// <summary>
        /// These flags live on the default packet, so packets copied from it after Read, Write or
        /// WriteGroup inherit the mode.
        /// </summary>
        public bool EnableRead { get { return defaultPack.EnableRead; } set { defaultPack.EnableRead = value; } }
        public bool EnableWrite { get { return defaultPack.EnableWrite; } set { defaultPack.EnableWrite = value; } }
        public bool EnableWriteGroup { get { return defaultPack.EnableWriteGroup; } set { defaultPack.EnableWriteGroup = value; } }

        public int CountRead { get { return listFromRead.Count; } }
        public int CountWrite { get { return listFromWrite.Count; } }
        #endregion
        #region - - - - - - - - - - Расчетные алгоритмы
        public virtual void Computing()
        {
            try
            {
                // Counts every answer that did not arrive as correct.
                if (Result != NetKernel.StatesResult.Правильный)
                {
                    countErrorSend++;
                }


                // Marks the field as processed so the same answer is not handled twice; Read,
                // Write and WriteGroup clear the mark.
                IsChange = true;

                IsTest = false;

                
                // Applies to write replies only. A Y anywhere counts as written even if N also
                // appears, because Y is tested first. Replies of two characters or fewer leave
                // answerWrite null. A null Answer with a correct result throws, and the error is
                // logged.
                if (this.EnableWrite)
                {
                    countCurrentWrite++;
                    answerWrite = null;
                    if (Result == NetKernel.StatesResult.Правильный)
                    {
                        string answer = this.Answer;
                        if (answer.Length > 2)
                        {
                            if (answer.Contains("Y"))
                            {
                                answerWrite = "записано";
                                Result = NetKernel.StatesResult.Правильный;
                            }
                            else if (answer.Contains("N"))
                            {
                                answerWrite = "не записано";
                                if (Result == NetKernel.StatesResult.Правильный)
                                {
                                    Result = NetKernel.StatesResult.Неправильный;
                                }
                                writeComplite = false;
                            }
                            else
                            {
                                // For any other reply the text from index 4 is kept, dropping
                                // three characters at the end (checksum and CR). For example, a
                                // 10-character reply yields 3 characters, from index 4 to index 6.
                                // The bounds check stops Substring from throwing on short replies.
                                int start = 4;
                                int length = answer.Length - start - 2 - 1;
                                if (start < answer.Length && length > 0 && start + length < answer.Length)
                                {
                                    answerWrite = answer.Substring(start, length);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A failed exchange leaves writeComplite unchanged and reports the result
                        // text.
                        answerWrite = "не записано " + NetKernel.ResultToString(Result);
                    }
                }
            }
            catch (Exception ex)
            {
                NetKernel.Log.Message(NetKernel.LogLevel.Error, "Field::Computing() error: " + ex.Message);
            }
        }
        #endregion
        #region - - - - - - - - - - Команды на получение и передачу данных в счетчик
        /// <summary>Составляет комплект команд для считывания данных из полей объекта.</summary>
        public virtual void Read()
        {
            // Resets the counters and test state and clears the read values so a new read starts
            // empty. Data is nulled so that packets copied afterwards carry only the data the
            // subclass sets.
            countErrorSend = 0;
            listCompareResult.Clear();
            countPack = 0;
            isProgressTest = true;
            
            this.EnableRead = true;
            
            listFromRead.Clear();
            
            this.IsChange = false;

            defaultPack.Data = null;
        }
        /// <summary>Составляет комплект команд для записи данных в поля объекта.</summary>
        /// <param name="data">полезная информация</param>
        public virtual void Write(string data)
        {
            countErrorSend = 0;
            countWriteCommands = 0;
            countCurrentWrite = 0;
            writeComplite = true;
            countPack = 0;

            // Switches the default packet to write mode. A null data argument falls back to the
            // first value in ListValueWrite; if that list is also empty, Data stays null.
            this.EnableWrite = true;
            
            this.IsChange = false;

            defaultPack.Data = data;

            if (data != null)
            {
                defaultPack.Data = data;
            }
            else
            {
                if (listFromWrite.Count > 0)
                {
                    defaultPack.Data = listFromWrite[0];
                }
            }
        }
        /// <summary> Составляет комплект команд для групповой записи данных в поля объекта </summary>
        /// <param name="data">полезная информация пакета данных</param>
        public virtual void WriteGroup(string data)
        {
            countErrorSend = 0;
            writeComplite = true;
            countWriteCommands = 0;
            countCurrentWrite = 0;
            countPack = 0;

            // Same as Write but sets the group-write flag; the write list still supplies the data
            // when none is given.
            this.EnableWriteGroup = true;
            this.IsChange = false;

            defaultPack.Data = data;

            if (data != null)
            {
                defaultPack.Data = data;
            }
            else
            {
                if (listFromWrite.Count > 0)
                {
                    defaultPack.Data = listFromWrite[0];
                }
            }
        }
        #endregion        

        /// <summary>
        /// Replaces this field's write values with the other field's entries; a null field changes
        /// nothing.
        /// </summary>
        public void CopyWriteData(Field field)
        {
            if (field != null)
            {
                listFromWrite.Clear();
                listFromWrite.AddRange(field.listFromWrite);
            }
        }


        #region Двузначность


        /// <summary>
        /// Ten-digit widths apply only to the version and type pairs listed: version 6 with O, M or
        /// S; versions 7 and 9 with M or S; version A with M, S, U, V or W; versions B and D with
        /// S, U, V or W. Any other pair returns false, for example type T with any version.
        /// </summary>
        public static bool IsTenDigital(CounterVersion version, CounterTypeV DType)
        {
            #region 06 - Mercury 231  ART  ARQ
            if (version == CounterVersion._6 && DType == CounterTypeV.O)
            {
                return true;
            }
            #endregion
            #region 06 - Меркурий 231  ART
            if (version == CounterVersion._6 && DType == CounterTypeV.M)
            {
                return true;
            }
            #endregion
            #region 07 - Меркурий 230  ART
            if (version == CounterVersion._7 && DType == CounterTypeV.M)
            {
                return true;
            }
            #endregion
            #region 09 - Меркурий 231В ART
            if (version == CounterVersion._9 && DType == CounterTypeV.M)
            {
                return true;
            }
            #endregion
            #region 0A - Меркурий 234  ART
            if (version == CounterVersion._A && DType == CounterTypeV.M)
            {
                return true;
            }
            #endregion

            #region 06 - Mercury 238  ARQ
            if (version == CounterVersion._6 && DType == CounterTypeV.S)
            {
                return true;
            }
            #endregion
            #region 07 - Меркурий 236  ART/ARQ
            if (version == CounterVersion._7 && DType == CounterTypeV.S)
            {
                return true;
            }
            #endregion
            #region 09 - Mercury 236 ART/ARQ/ARS 1.X
            if (version == CounterVersion._9 && DType == CounterTypeV.S)
            {
                return true;
            }
            #endregion
            #region 0A - Mercury 236 ART/ARQ/ARS  2.0 
            if (version == CounterVersion._A && DType == CounterTypeV.S)
            {
                return true;
            }
            #endregion
            #region 0B - Mercury 236 ART/ARQ/ARS  2.1 
            if (version == CounterVersion._B && DType == CounterTypeV.S)
            {
                return true;
            }
            #endregion
            #region 0D - Mercury 236 ART2/ART2-03/ARQ2/ART2-03PQRSIDN(L/M/Y/F)
            if (version == CounterVersion._D && DType == CounterTypeV.S)
            {
                return true;
            }
            #endregion

            #region 0A - Меркурий 230  ART
            if (version == CounterVersion._A && DType == CounterTypeV.U)
            {
                return true;
            }
            #endregion
            #region 0B - Mercury 230 ART/ARQ/ARS  2.1 
            if (version == CounterVersion._B && DType == CounterTypeV.U)
            {
                return true;
            }
            #endregion
            #region 0D - Mercury 230 ART/ARQ/ARS/APARTM SP AQRSX 2.2
            if (version == CounterVersion._D && DType == CounterTypeV.U)
            {
                return true;
            }
            #endregion

            #region 0A - Меркурий 231  ART
            if (version == CounterVersion._A && DType == CounterTypeV.V)
            {
                return true;
            }
            #endregion
            #region 0B - Mercury 231 ART/ARQ/ARS  2.1 
            if (version == CounterVersion._B && DType == CounterTypeV.V)
            {
                return true;
            }
            #endregion
            #region 0D - Mercury 231 ART/ARQ/APART 2.2
            if (version == CounterVersion._D && DType == CounterTypeV.V)
            {
                return true;
            }
            #endregion

            #region 0A - Меркурий 231.01  ART
            if (version == CounterVersion._A && DType == CounterTypeV.W)
            {
                return true;
            }
            #endregion
            #region 0B - Меркурий 231.01  ARQ
            if (version == CounterVersion._B && DType == CounterTypeV.W)
            {
                return true;
            }
            #endregion
            #region 0D - Меркурий 231.01  ARQ
            if (version == CounterVersion._D && DType == CounterTypeV.W)
            {
                return true;
            }
            #endregion
            return false;
        }

        
        #endregion

        #region ART

        /// <summary>
        /// True for device types T, U, V and W. The Energy classes then expect the active and
        /// reactive digit runs side by side in one reply.
        /// </summary>
        public bool IsART()
        {
            bool isART = false;
            if (DType == CounterTypeV.T || DType == CounterTypeV.U || DType == CounterTypeV.V || DType == CounterTypeV.W)
            {
                isART = true;
            }
            return isART;
        }

        #endregion
    }
}
