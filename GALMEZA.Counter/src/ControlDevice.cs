/*
 * Keeps the meter list, a map from packet key to field object shared with a background receive
 * loop, and two template devices that hold reference values. Callers fill the list by an
 * address-range search, a single connection test or a semicolon-separated file. SetDeviceField
 * then rebuilds the map from the version field and every device's fields. Reads and writes go out
 * per field through that map. Each reply is matched by FindAndComputing, computed, copied into the
 * owning Device, compared with the template and reported through OnDevicePropertyChange, all on
 * the receive thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using static GALMEZA.NetKernel;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace GALMEZA.Counter
{

    /// <summary>
    /// Событие - изменение списка приборов.
    /// </summary>
    public delegate void DelegateDeviceChange(Device device,DeviceState state);

    /// <summary>
    /// Событие - изменение прибора.
    /// </summary>
    public delegate void DelegatDevicePropertyChange(Device device, int index);


    /// <summary>
    /// Управление счетчиками.
    /// </summary>
    public class ControlDevice 
    {

        #region Частные поля , константы, команды.

        /// <summary>
        /// ТипСчетчика;тип;версия;заводской номер;пароль на чтение;адрес;пароль на запись;групповой пароль
        /// </summary>
        private const string fileCaption = "Счетчик;тип;версия;заводской номер;пароль на чтение;адрес;пароль на запись;групповой пароль";

        /// <summary>
        /// Поиск по версии.
        /// </summary>
        private const string searchByVersionName = "поиск_по_версии";

        /// <summary>
        /// Идентификатор пакета поиска по версии.
        /// </summary>
        private const int versionSearchId = 1001;

        /// <summary>
        /// Счетчики.
        /// </summary>
        private List<Device> listOfDevice = new List<Device>();

        /// <summary>
        /// Настройка активна.
        /// </summary>
        private bool enableSearchDevice = false;


        /// <summary>
        /// Ткст подключения активен.
        /// </summary>
        private bool enableTestConnectDevice = false;
        
        /// <summary>
        /// Подключение существует.
        /// </summary>
        private bool isConnectDevice = false;

        /// <summary>
        /// Лист всех полей.
        /// </summary>
        private Dictionary<string, Field> listOfField = new Dictionary<string, Field>(1000);

        /// <summary>
        /// Команда Any.
        /// </summary>
        private Any anycommand = new Any();


        /// <summary>
        /// Текущее состояние чтения/записи.
        /// </summary>
        private NameData stateData;

        /// <summary>
        /// Выбранный счетчик.
        /// </summary>
        private int selectDeviceIndex = 0;

        /// <summary>
        /// Правильный счетчик для поиска.
        /// </summary>
        private Version version = new Version();

        /// <summary>
        /// Стандартный прибор ЭЭ.
        /// </summary>
        private Device stdARTDevice = new Device(DeviceClass.Art, "0", "0", "0", "0", "0", "0");

        /// <summary>
        /// Стандартный прибор ЭЭ.
        /// </summary>
        private Device stdSebDevice = new Device(DeviceClass.Seb, "1", "0", "0", "0", "0", "0");

        /// <summary>
        /// Список стандартных приборов ЭЭ.
        /// </summary>
        private List<Device> listStdDevices = new List<Device>(2);

        /// <summary>
        /// Коллекция пользовательских счетчиков.
        /// </summary>
        private List<int> customDevice = new List<int>();

        #endregion

        #region Констуркторы

        /// <summary>
        /// Конструктор.
        /// </summary>
        public ControlDevice()
        {
            // The ART template goes first and the Seb template second; SetStdData walks this list
            // in that order.
            listStdDevices.Add(stdARTDevice); 
            listStdDevices.Add(stdSebDevice);

            // The receive loop runs on its own thread from construction and stops only when
            // IsProgramRunning turns false. Every handler below therefore runs off the UI thread
            // and shares listOfField and listOfDevice with callers; the map of fields is looked
            // up and rebuilt under a lock on listOfField.
            Thread execCounterThread = new Thread(DoExecute);
            // A thread created this way is a foreground thread, so the process stays alive until
            // IsProgramRunning is set to false and the loop in DoExecute ends.
            execCounterThread.Start();

        }

        #endregion 

        #region Переменные и свойства
        /// <summary>
        /// Custom-списки приборов. 
        /// </summary>
        public List<int> CustomDevice
        {
            // Holds device indexes, not devices. SetWritingFieldCustom passes each entry as the
            // counterIndex of SetWritingField, so an entry at or past CountDevice has no effect.
            get { return customDevice; }
            set { customDevice = value; }
        }

        /// <summary>
        /// While true, each processed reply goes through RemoveCustomPacks, which turns this flag
        /// off again once the send queue is empty.
        /// </summary>
        private bool enableCustomReading = false;

        public bool EnableCustomReading
        {
            get { return enableCustomReading; }
            set { enableCustomReading = value; }
        }


        /// <summary>
        /// Признак завершения программы.
        /// </summary>
        private bool isRunning = true;
        /// <summary>
        /// Признак завершения программы.
        /// </summary>
        public bool IsProgramRunning
        {
            get { return isRunning; }
            set { isRunning = value; }
        }

        /// <summary>
        /// Свойство Подключение существует.
        /// </summary>
        public bool IsConnectDevice
        {
            // Set only by TestConnectingDevice on the receive thread. SearchDevice,
            // BeginTestConnectDevice and AddDeviceFromFind clear it, and AddDeviceFromFind adds
            // nothing while it is false.
            get { return isConnectDevice; }
        }
      
        /// <summary>
        /// Свойство: Активность Поиска счетчика.
        /// </summary>
        public bool EnableSearchDevice
        {
            // PushDevice adds devices from search replies only while this is true; SearchDevice
            // sets it and ReadIdAndSerialNamber clears it.
            get { return enableSearchDevice; }
            set { enableSearchDevice = value; }
        }
        /// <summary>
        /// Свойство Лист полей.
        /// </summary>
        public Dictionary<string, Field> ListOfField
        {
            // Returns the live map that the receive thread reads under lock(listOfField); the
            // setter swaps in another dictionary, and later locks are taken on whichever object is
            // current.
            get { return listOfField; }
            set { listOfField = value; }
        }

        /// <summary>
        /// Свойство Счетчики.
        /// </summary>
        public List<Device> Devices
        {
            // Returns the live list itself, whose entries ApplyFieldToDevice updates from the
            // receive thread.
            get { return listOfDevice; }
            set { listOfDevice = value; }
        }

        /// <summary>
        /// Свойство Были ли изменения в новых счетчиках.
        /// </summary>
        public bool IsFindChange
        {
            // Reports the change flag of the shared version field, the one used both by device
            // search and by the connection test.
            get { return version.IsChange; }
        }

        /// <summary>
        /// Свойство Количество счетчиков.
        /// </summary>
        public int CountDevice
        {
            get { return listOfDevice.Count; }
        }

       /// <summary>
        /// Индекс выбранного счетчика.
        /// </summary>
        public int SelectDeviceIndex
        {
            get
            {
                return selectDeviceIndex;
            }
            set 
            {
                // Negative input is clamped to 0, so -2 becomes 0. Values at or past CountDevice
                // are stored as given, and SelectDevice then returns null.
                if (value >= 0)
                {
                    selectDeviceIndex = value;
                }
                else
                {
                    selectDeviceIndex = 0;
                }
            }
        }

        /// <summary>
        /// Свойство Стандартный прибор ЭЭ.
        /// </summary>
        public Device StdDevice
        {
            // Returns the ART template device whose field write values serve as the reference in
            // Testing and as the source in SetDataToDeviceForWrite.
            get { return stdARTDevice; }
        }

        /// <summary>
        /// Cтандартный прибор ЭЭ.
        /// </summary>
        public Device StdSebDevice
        {
            // Seb counterpart of StdDevice, chosen by GetDeviceOfField for fields whose IsART() is
            // false.
            get { return stdSebDevice; }
        }

        /// <summary>
        /// Свойство Список стандартных приборов ЭЭ.
        /// </summary>
        public List<Device> ListStdDevices
        {
            // The two template devices in the order the constructor added them; SetStdData applies
            // StdData to each.
            get { return listStdDevices; }
        }

		
        /// <summary>
        /// Событие - изменение свойства.
        /// </summary>
        public event DelegatDevicePropertyChange OnDevicePropertyChange;

        /// <summary>
        /// Текущее состояние чтения/записи.
        /// </summary>
        public NameData StateData
        {
            get { return stateData; }
            set { stateData = value; }
        }

        /// <summary>
        /// Обработчик - получение пакетов.
        /// </summary>
        private OnEvent onEvent = null;

        /// <summary>
        /// Обработчик - получение пакетов.
        /// </summary>
        public OnEvent OnEvent
        {
            set { onEvent = value; }
        }

		#endregion

        /// <summary>
        /// Выбранный прибор.
        /// </summary>
        public Device SelectDevice
        {
            get
            {
                // Returns null for an empty list or for an index outside 0..Count-1; for example,
                // index 3 with two devices gives null.
                Device device = null;
                if (listOfDevice.Count > 0)
                {
                   if ((0 <= selectDeviceIndex) && (selectDeviceIndex < listOfDevice.Count))
                   {
                       device = listOfDevice[selectDeviceIndex];
                   }
                }
                return device;
            }
        }

        #region Методы чтения записи списка счетчиков полей.

        /// <summary>
        /// Starts a read of the named field on every device in list order; each device's own key
        /// decides which map entry is read.
        /// </summary>
        public void SetReadingField(FieldsName Name)
        {
            for (int i = 0; i < listOfDevice.Count; i++)
            {
                SetReadingField(Name, i);
            }
        }


        public void SetReadingField(FieldsName Name, int counterIndex)
        {
            // FieldsName.no_name is ignored, as are an empty device list and an index at or past
            // the end of the list.
            if (Name != FieldsName.no_name)
            {
                if (listOfDevice.Count > 0)
                {
                    if (counterIndex < listOfDevice.Count)
                    {
                        // The key comes from the device, so the same FieldsName maps to a
                        // different field object for each device. A key with no entry in
                        // listOfField is skipped without logging.
                        string key = listOfDevice[counterIndex].Key(Name);

                        // The device's meter time is copied onto the field before Read() is
                        // called, so the field already holds it when the read starts.
                        DateTime time = listOfDevice[counterIndex].Time.TimeCounter;

                        Field param = null;
                        if (listOfField.TryGetValue(key, out param))
                        {
                            if (param != null)
                            {
                                param.DateTime = time;
                                param.Read();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes data to one device's field, and only while that device has IsOpenWrite;
        /// OneOrGroup true calls Write and false calls WriteGroup.
        /// </summary>
        public void SetWritingField(FieldsName Name, int counterIndex, string data, bool OneOrGroup)
        {
            if (Name != FieldsName.no_name)
            {
                if (listOfDevice.Count > 0)
                {
                    if (counterIndex < listOfDevice.Count)
                    {
                        // IsOpenWrite is set by AddDevice from the password argument and later
                        // updated by ApplyFieldToDevice from the openChannel reply. While it is
                        // false the call does nothing and logs nothing.
                        if (listOfDevice[counterIndex].IsOpenWrite)
                        {
                            string key = listOfDevice[counterIndex].Key(Name);
                            Field field = null;
                            if (listOfField.TryGetValue(key, out field))
                            {
                                if (field != null)
                                {
                                    // SetDataToDeviceForWrite must run before Write or WriteGroup.
                                    // It copies the template device's write values into this field
                                    // and, for tariff and limit fields, the KK value as well.
                                    SetDataToDeviceForWrite(field);

                                    if (OneOrGroup)
                                    {
                                        field.Write(data);
                                    }
                                    else
                                    {
                                        field.WriteGroup(data);
                                    }

                                }
                            }
                            else
	                        {
                                // A FieldsName for which the device's key has no map entry is only
                                // logged at Info level; no exception reaches the caller.
                                NetKernel.Log.Message(LogLevel.Info,"Данный параметр \"{0}\" не поддерживается этим типом счетчика", Name.ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every device with IsOpenWrite gets the template write values through
        /// SetDataToDeviceForWrite and then Write(null). Devices without the key, or with writing
        /// closed, are skipped silently.
        /// </summary>
        public void SetWritingField(FieldsName Name)
        {
            if (Name != FieldsName.no_name)
            {
                if (listOfDevice.Count > 0)
                {
                    for (int i = 0; i < listOfDevice.Count; i++)
                    {
                        if (listOfDevice[i].IsOpenWrite)
                        {
                            string key = listOfDevice[i].Key(Name);
                            Field field = null;
                            if (listOfField.ContainsKey(key))
                            {
                                if (listOfField.TryGetValue(key, out field))
                                {
                                    if (field != null)
                                    {
                                        SetDataToDeviceForWrite(field);
                                        field.Write(null);
                                    }
                                }
                            }
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Applies SetWritingField to each device index held in CustomDevice, in list order. An
        /// empty list does nothing, and SetWritingField skips indexes at or past CountDevice.
        /// </summary>
        public void SetWritingFieldCustom(FieldsName Name, string data, bool OneOrGroup)
        {
            int index = 0;
            if (customDevice.Count > 0)
            {
                for (index = 0; index < customDevice.Count; index++)
                {
                    SetWritingField(Name, customDevice[index], data, OneOrGroup);
                }
            }
        }
       

        #endregion

        #region Другие методы
        /// <summary>
        /// Вызывается с отдельтного потока для обработки получаемой запросы.
        /// </summary>
        private void DoExecute()
        {
            // Polls the receive queue until IsProgramRunning turns false. Each non-null packet is
            // handled by FindAndComputing before the next fetch, so replies are processed one at a
            // time in the order fetched.
            while (IsProgramRunning)
            {
                Packet newPack = null;
                // Fetch reports whether a packet was taken; when it returns false, the loop simply
                // tries again.
                if (NetKernel.ReceiveQueuePacks.Fetch(out newPack))
                {
                    if (newPack != null)
                    {
                        FindAndComputing(newPack);
                    }
                }
            }
        }

        /// <summary>
        /// Добавить новый счетчик.
        /// </summary>
        private void PushDevice()
        {
            // Runs after each search reply is computed. A device is added only while search is
            // enabled, the version field's result is correct and exactly five values were read.
            if (enableSearchDevice)
            {
                if (version.Result == StatesResult.Правильный)
                {
                    if (version.ListValueRead.Count == 5)
                    {
                        // The five read values go to AddDevice with the second one passed twice:
                        // for values A, B, C, D, E the call is AddDevice(A, B, B, C, D, E).
                        string typeCounter = version.ListValueRead[0];
                        string data = version.ListValueRead[1];
                        string version1 = version.ListValueRead[2];
                        string serial = version.ListValueRead[3];
                        string mW_pass = version.ListValueRead[4];

                        // The values are copied into locals before ClearValueFromRead is called on
                        // the shared field.
                        version.ClearValueFromRead();

                        AddDevice(typeCounter, data, data, version1, serial, mW_pass);
                    }
                }
            }
        }

        /// <summary>
        /// Нахождение нужного счетчика в списке очереди полей и запуск обработки.
        /// </summary>
        public bool FindAndComputing(Packet pack)
        {
            // Returns true only when the packet reached a field that was then computed. A null
            // key, an unknown key or a search reply with no version field in the map gives false.
            bool ret = false;
            Field field = null;

            string key = pack.Key;
            if (key != null)
            {
                // Every search packet shares one id and one field, the version field registered
                // by SearchDevice, so its reply is routed by id and not by the packet key.
                if (pack.Id == versionSearchId)
                {
                    // Search replies are accepted only while the map holds the current version
                    // object. After ClearDevice the map is empty, so search replies are dropped
                    // with false; ContainsValue scans every value in the map.
                    if (listOfField.Count > 0)
                    {
                        bool isFind;
                        lock (listOfField)
                        {
                            isFind = listOfField.ContainsValue(version);
                        }
                        if (isFind)
                        {
                            // Each search reply overwrites DefaultPack on the one shared version
                            // field, and then Computing and PushDevice run for it before the next
                            // packet is fetched.
                            version.DefaultPack = pack;
                            version.Computing();
                            PushDevice();
                            ret = true;
                        }
                    }
                }
                else
                {
                    bool isFind;
                    // Only the lookup is locked. Computing, ApplyFieldToDevice and the event run
                    // outside the lock, so a map rebuild during that time does not affect the
                    // field already taken.
                    lock (listOfField)
                    {
                        isFind = listOfField.TryGetValue(key, out field);
                    }
                    if (isFind)
                    {
                        if (field != null)
                        {
                            // The reply is attached and computed first; ApplyFieldToDevice then
                            // copies the results held by the owning device's fields into its
                            // properties.
                            field.DefaultPack = pack;
                            field.Computing();

                            ApplyFieldToDevice(key, field);
                            
                            // A connection-test reply also goes through TestConnectingDevice,
                            // which may set isConnectDevice.
                            if (field.Name == FieldsName.тест_подключения)
                            {
                                TestConnectingDevice(pack);
                            }

                            ret = true;
                        }
                    }
                    else
                    {
                        // Replies whose key is not registered, for example after ClearDevice or
                        // before SetDeviceField, are logged as errors and dropped.
                        NetKernel.Log.Message(LogLevel.Error, "ControlDevice::FindAndComputing() key: \"{0}\" is not faund", key);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Применение значения поля к прибору.
        /// </summary>
        private void ApplyFieldToDevice(string key, Field field)
        {
            // Keys of three characters or fewer are ignored. The first three characters are
            // compared with each device's Address, and only the first matching device is updated;
            // for example, a key starting with "007" updates the first device whose Address is
            // "007".
            if (key != null)
            {
                if (key.Length > 3)
                {
                    string key1 = key.Substring(0, 3);// Адрес прибора.

                    int i = 0;
                    bool find = false;
                    while ((i < listOfDevice.Count) && (!find))
                    {
                        if (listOfDevice[i].Address == key1)
                        {
                            find = true;

                            // Each block below checks one field of the matched device and applies
                            // its value whenever its result is correct, whatever field this reply
                            // was for. Values already read are therefore re-applied on every
                            // reply.
                            if (listOfDevice[i].identity.Result == StatesResult.Правильный)
                            {
                                listOfDevice[i].DeviceName = listOfDevice[i].identity.GetValueFromRead(0);
                            }

                            if (listOfDevice[i].fieldSerialNumber.Result == StatesResult.Правильный)
                            {
                                listOfDevice[i].SerialNumber = listOfDevice[i].fieldSerialNumber.GetValueFromRead(0);
                            }

                            // For non-ART devices this runs after the serial-number block, so a
                            // correct identity result replaces the serial taken from
                            // fieldSerialNumber.
                            if (listOfDevice[i].IsART() == false)
                            {
                                if (listOfDevice[i].identity.Result == StatesResult.Правильный)
                                {
                                    listOfDevice[i].SerialNumber = listOfDevice[i].identity.SerialNumber;
                                }
                            }

                            // The tariff plan is copied into the device and then into its shedule
                            // field as well.
                            if (listOfDevice[i].tarifAreaPlan.Result == StatesResult.Правильный)
                            {
                                listOfDevice[i].Tarifplan = listOfDevice[i].tarifAreaPlan.Tarifplan;

                                listOfDevice[i].shedule.Tarifplan = listOfDevice[i].Tarifplan;
                            }

                            // A correct tarifChange result also turns EnableTarifAssignment on;
                            // nothing in this method turns it off again.
                            if (listOfDevice[i].tarifChange.Result == StatesResult.Правильный)
                            {
                                listOfDevice[i].EnableTarifAssignment = true;
                                listOfDevice[i].TarifAssignment = listOfDevice[i].tarifChange.TarifAssignment;

                                listOfDevice[i].shedule.TarifAssignment = listOfDevice[i].TarifAssignment;

                            }

                            if (listOfDevice[i].oneTarif_1.Result == StatesResult.Правильный)
                            {
                                // "F" sets EnableMultiTarif, "O" clears it, and any other value
                                // leaves it as it was. In each case the current value is then
                                // pushed to shedule and Weekend.
                                if (listOfDevice[i].oneTarif_1.EnableOneTarif == "F")
                                {
                                    listOfDevice[i].EnableMultiTarif = true;
                                }
                                if (listOfDevice[i].oneTarif_1.EnableOneTarif == "O")
                                {
                                    listOfDevice[i].EnableMultiTarif = false;
                                }

                                listOfDevice[i].shedule.EnableMultiTarif = listOfDevice[i].EnableMultiTarif;
                                listOfDevice[i].Weekend.EnableMultiTarif = listOfDevice[i].EnableMultiTarif;
                            }

                            // Runs after the oneTarif_1 block, so when both fields hold correct
                            // results, the value from oneTarif_4 is the one kept.
                            if (listOfDevice[i].oneTarif_4.Result == StatesResult.Правильный)
                            {
                                if (listOfDevice[i].oneTarif_4.EnableOneTarif == "F")
                                {
                                    listOfDevice[i].EnableMultiTarif = true;
                                }
                                if (listOfDevice[i].oneTarif_4.EnableOneTarif == "O")
                                {
                                    listOfDevice[i].EnableMultiTarif = false;
                                }

                                listOfDevice[i].shedule.EnableMultiTarif = listOfDevice[i].EnableMultiTarif;
                                listOfDevice[i].Weekend.EnableMultiTarif = listOfDevice[i].EnableMultiTarif;
                            }

                            // IsOpenWrite follows the openChannel result only while that field has
                            // reading enabled. A result other than correct closes writing, which
                            // makes SetWritingField skip this device.
                            if (listOfDevice[i].openChannel.EnableRead)
                            {
                                if (listOfDevice[i].openChannel.Result == StatesResult.Правильный)
                                {
                                    listOfDevice[i].IsOpenWrite = true;
                                }
                                else
                                {
                                    listOfDevice[i].IsOpenWrite = false;
                                }
                            }

                            //Сброс пароля на чтение.
                            if (listOfDevice[i].newPassword.EnableWrite)
                            {
                                // EnableWrite is cleared before the result is checked, so the
                                // password change is acted on once per write, whether or not it
                                // succeeded.
                                listOfDevice[i].newPassword.EnableWrite = false;

                                if (listOfDevice[i].newPassword.Result == StatesResult.Правильный)
                                {
                                    if (listOfDevice[i].newPassword.CountWrite > 0)
                                    {
                                        string newPassword = listOfDevice[i].newPassword.ListValueWrite[0];
                                        // A null or empty first write value leaves the device
                                        // unchanged; ChangeDevicePassword further requires exactly
                                        // five characters.
                                        if (newPassword != null && newPassword.Length > 0)
                                        {
                                            ChangeDevicePassword(i, newPassword);
                                        }
                                    }
                                }
                            }

                            //Смена адреса счетчика
                            if (listOfDevice[i].newAddress.EnableWrite)
                            {
                                // Same one-shot pattern as the password: the flag is cleared
                                // first, and then a correct result applies the new address.
                                listOfDevice[i].newAddress.EnableWrite = false;

                                if (listOfDevice[i].newAddress.Result == StatesResult.Правильный)
                                {
                                    if (listOfDevice[i].newAddress.CountWrite > 0)
                                    {
                                        string NewAddress = listOfDevice[i].newAddress.ListValueRead[0];

                                        int nn = 0;
                                        // The new value must parse as an integer before
                                        // ChangeDeviceAddress is called; that method also requires
                                        // exactly three characters.
                                        if (int.TryParse(NewAddress, out nn))
                                        {
                                            ChangeDeviceAddress(i, NewAddress);
                                        }

                                        //Сбросить пароль на чтение в новое значение
                                        SetWritingField(FieldsName.новый_пароль_на_чтение, i, null, true);
                                        // Logs the newPassword packet and the send queue size
                                        // right after the read-password write was requested for
                                        // this device.
                                        NetKernel.Log.Message(LogLevel.Info, "Добавление новой посылки: {0}  в очередь, колво: {1}", listOfDevice[i].newPassword.DefaultPack, NetKernel.SendQueuePacks.Count);                                        
                                    }
                                }
                            }

                            //Изменение пароля на запись одного счетчика
                            if (listOfDevice[i].changePasswordWrite.EnableWrite)
                            {
                                 // Also cleared before the result is checked. On a correct write
                                 // the new password becomes both PasswordOpenChannel and the
                                 // field's OldPassword; otherwise NewPassword is discarded.
                                 listOfDevice[i].changePasswordWrite.EnableWrite = false;

                                if (listOfDevice[i].changePasswordWrite.Result == StatesResult.Правильный && listOfDevice[i].changePasswordWrite.CountWrite > 0)
                                {
                                    listOfDevice[i].PasswordOpenChannel = listOfDevice[i].changePasswordWrite.NewPassword;
                                    listOfDevice[i].changePasswordWrite.OldPassword=listOfDevice[i].changePasswordWrite.NewPassword;
                                }
                                else
                                {
                                    listOfDevice[i].changePasswordWrite.NewPassword = null;
                                }
                            }

                            //Изменение пароля на запись в группу счетчиков
                            if (listOfDevice[i].changePasswordGroup.EnableWrite)
                            {
                                listOfDevice[i].changePasswordGroup.EnableWrite = false;

                                // On a correct group-password write, the device and the field take
                                // the new value and ChangeDeviceGroupPassword rebuilds the
                                // device's fields; otherwise NewPassword is discarded.
                                if (listOfDevice[i].changePasswordGroup.Result == StatesResult.Правильный && listOfDevice[i].changePasswordGroup.CountWrite > 0)
                                {
                                    listOfDevice[i].PasswordWriteGroup = listOfDevice[i].changePasswordGroup.NewPassword;
                                    listOfDevice[i].changePasswordGroup.OldPassword = listOfDevice[i].changePasswordGroup.NewPassword;
                                    ChangeDeviceGroupPassword(i, listOfDevice[i].PasswordWriteGroup);
                                }
                                else
                                {
                                    listOfDevice[i].changePasswordGroup.NewPassword = null;
                                }
                            }

                            //Обсчет суммар.
                            if (listOfDevice[i].energy.IsChange || listOfDevice[i].energyBeginDay.IsChange || listOfDevice[i].energyForMonth.IsChange)
                            {
                                // Totals are recalculated only when one of the three energy fields
                                // reports a change.
                                listOfDevice[i].CalculateUsingEnergy();
                            }

                            // Marks the processed field as matching or not matching the template
                            // device's write values.
                            ExecuteTesting(field);

                            // Custom packet pruning runs only while EnableCustomReading is set.
                            if (enableCustomReading)
	                        {
                                RemoveCustomPacks(field);
	                        }

                            // The event is raised on the receive thread with the device and its
                            // index, once per reply that reaches a device; handlers that touch
                            // WinForms controls have to marshal to the UI thread.
                            if (OnDevicePropertyChange != null)
                            {
                                OnDevicePropertyChange(listOfDevice[i], i);
                            }
                        }
                        i++;
                    }
                }
            }
        }

        private void ExecuteTesting(Field field)
        {
            int i = 0;
            bool find = false;
            // Compares the field with the same-named field of the ART or Seb template, picked by
            // field.IsART(). Only the first template field with that name is used, and if none
            // exists, IsTest is left unchanged.
            Device device = GetDeviceOfField(field);

            while ((i < device.GetListField.Count) && (!find))
            {
                if (device.GetListField[i].Name == field.Name)
                {
                    field.IsTest = Testing(device.GetListField[i], field);
                    find = true;
                }
                i++;
            }
        }

        public Device GetDeviceOfField(Field field)
        {
            // Returns stdARTDevice when field.IsART() is true and stdSebDevice otherwise, so the
            // result is always one of the two templates.
            Device retDevice = stdARTDevice;
            if (field.IsART())
            {
                retDevice = stdARTDevice;   //Это параметры ART
            }
            else
            {
                retDevice = stdSebDevice;
            }
            return retDevice;
        }


        /// <summary>
        /// Удалить пакеты из очереди, если задача их прочитать выполнена.
        /// </summary>
        private void RemoveCustomPacks(Field field)
        {
            // Only a reply whose result is not correct causes packets matching field.DefaultPack
            // to be removed from the send queue; the number removed is logged at Debug level.
            if (field.Result != StatesResult.Правильный)
            {
                if (NetKernel.SendQueuePacks.Count > 0)
                {
                    int removed = NetKernel.SendQueuePacks.RemoveItems(field.DefaultPack);
                    if (removed > 0)
                    {
                        NetKernel.Log.Message(LogLevel.Debug, "{0} delete {1}", field.Name, removed);
                    }
                }
            }

            // This check runs for every reply, whatever its result. Once the send queue is empty,
            // custom reading ends and later replies skip this method.
            if (NetKernel.SendQueuePacks.Count == 0)
            {
                enableCustomReading = false;
            }
        }

        /// <summary>
        /// Сравнение прочитанных значений поля с образцом.
        /// </summary>
        private bool Testing(Field obrazec, Field testing)
        {
            // Gives true only when both fields exist, CountIsReading equals CountRead, and
            // CompareReadAndWrite accepts the template's write values. Counts of 2 and 3, for
            // example, give false without any comparison.
            bool ret = false;

            if ((testing != null) && (obrazec != null))
            {
                if (testing.CountIsReading == testing.CountRead)
                {
                    ret = testing.CompareReadAndWrite(obrazec.ListValueWrite);
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Добавление поля в коллекцию.
        /// </summary>
        private void AddField(Field param)
        {
            // Dictionary.Add throws on a duplicate key; SetDeviceField calls this only right after
            // clearing the map, so the version field is the first entry.
            if (param != null)
            {
                listOfField.Add(param.Key, param);
            }
        }

        /// <summary>
        /// Очистка листа полей.
        /// </summary>
        private void ClearAllField()
        {
            // Locked because the receive thread looks keys up under the same lock.
            lock (listOfField)
            {
                listOfField.Clear();
            }
        }

        /// <summary>
        /// Свойство Выбранный счетчик.
        /// </summary>
        public Device GetSelectDevice
        {
            get
            {
                if (listOfDevice.Count > 0)
                {
                    // Returns null only for an empty list; otherwise it indexes with
                    // selectDeviceIndex as stored.
                    return listOfDevice[selectDeviceIndex];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Очистить лист приборов.
        /// </summary>
        public void ClearDevice()
        {
            // Both the device list and the field map are emptied, so replies still arriving
            // afterwards are logged as unknown keys and dropped.
            listOfDevice.Clear();
            ClearAllField();

            NetKernel.Log.Message(LogLevel.Info, "Список счетчиков очищен");
        }

        /// <summary>
        /// Добавить список поелей в основной.
        /// </summary>
        private void AddFields(List<Field> l)
        {
            for (int i = 0; i < l.Count; i++)
            {
                // Keys already present are skipped, so when two devices yield the same key, the
                // field of the earlier device stays in the map.
                if (!listOfField.ContainsKey(l[i].Key))
                {
                    listOfField.Add(l[i].Key, l[i]);
                }
            }
        }

        public void SetDeviceField()
        {
            // The whole rebuild happens under the lock, so lookups in FindAndComputing see either
            // the old contents or the full new set, never a half-filled map.
            lock (listOfField)
            {
                listOfField.Clear();//Очистить список полей.

                // The version field is registered first even when there are no devices, so search
                // and connection-test replies can still be routed.
                AddField(version);

                if (listOfDevice != null)
                {
                    if (listOfDevice.Count > 0)
                    {
                        for (int i = 0; i < listOfDevice.Count; i++)
                        {
                            AddFields(listOfDevice[i].GetListField);
                        }

                        // Logged only when at least one device contributed fields.
                        NetKernel.Log.Message(LogLevel.Info, "Инициализация счетчиков");
                    }
                }
            }
       }


        /// <summary>
        /// Сменить адрес в счетчике.
        /// </summary>
        private void ChangeDeviceAddress(int index, string NewAddres)
        {
            // Accepts only an in-range index and an address of exactly three characters that
            // parses as an integer; anything else leaves the device untouched.
            if (listOfDevice.Count > 0)
            {
                if ((0 <= index) && (index < listOfDevice.Count))
                {
                    int nn = 0;
                    if (NewAddres != null)
                    {
                        if (NewAddres.Length == 3)
                        {
                            if (int.TryParse(NewAddres, out nn))
                            {
                                string Temp = listOfDevice[index].PasswordAndAddress;

                                // ClearFields, Set_Adress and SetParametrs run in that order, and
                                // then SetDeviceField rebuilds the whole map, which also
                                // re-registers the version field.
                                listOfDevice[index].ClearFields();

                                // PasswordAndAddress holds a five-character password followed by a
                                // three-character address, so the first five characters are kept
                                // and the address is replaced; "12345007" with "015" becomes
                                // "12345015".
                                string addr = Temp.Substring(0, 5) + NewAddres;
                                listOfDevice[index].Set_Adress(addr, listOfDevice[index].PasswordOpenChannel, listOfDevice[index].PasswordWriteGroup);

                                listOfDevice[index].SetParametrs();
                                SetDeviceField();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Сменить пароль в счетчике.
        /// </summary>
        private void ChangeDevicePassword(int index, string NewPassword)
        {
            if (listOfDevice.Count > 0)
            {
                if ((0 <= index) && (index < listOfDevice.Count))
                {
                    if (NewPassword != null)
                    {
                        // Only a five-character password is accepted. The address part, characters
                        // 5 to 7 of PasswordAndAddress, is kept, so "12345007" with "54321"
                        // becomes "54321007".
                        if (NewPassword.Length == 5)
                        {

                            string Temp = listOfDevice[index].PasswordAndAddress;

                            listOfDevice[index].ClearFields();

                            string passW = NewPassword + Temp.Substring(5, 3);
                            listOfDevice[index].Set_Adress(passW, listOfDevice[index].PasswordOpenChannel, listOfDevice[index].PasswordWriteGroup);

                            listOfDevice[index].SetParametrs();
                            SetDeviceField();

                            // Cleared again after SetParametrs and SetDeviceField, so the flag is
                            // off whatever state they leave it in.
                            listOfDevice[index].newPassword.EnableWrite = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Сменить пароль для группы в счетчике.
        /// </summary>
        private void ChangeDeviceGroupPassword(int index, string NewPassword)
        {
            // Stores the new value as the group password; the read password and address stay.
            if (listOfDevice.Count > 0)
            {
                if ((0 <= index) && (index < listOfDevice.Count))
                {
                    if (NewPassword != null)
                    {
                        // A new value of any other length leaves the fields as they were, although
                        // ApplyFieldToDevice has already stored it in PasswordWriteGroup.
                        if (NewPassword.Length == 5)
                        {

                            string Temp = listOfDevice[index].PasswordAndAddress;
                            
                            listOfDevice[index].ClearFields();

                            // PasswordAndAddress is passed back unchanged; only the third argument
                            // differs from the current settings.
                            listOfDevice[index].Set_Adress(Temp, listOfDevice[index].PasswordOpenChannel, NewPassword);

                            listOfDevice[index].SetParametrs();
                            SetDeviceField();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Тестирование наличия подключения с прибором.
        /// </summary>
        private void TestConnectingDevice(Packet pack)
        {
            // Assigns the packet to the shared version field. isConnectDevice is then set only
            // while a test is active and version holds a correct result with exactly five read
            // values; otherwise the flag keeps its value.
            version.DefaultPack = pack;
            if (enableTestConnectDevice)
            {
                if (version.Result == StatesResult.Правильный)
                {
                    if (version.ListValueRead.Count == 5)
                    {
                        isConnectDevice = true;
                    }
                }
            }
        }

        /// <summary>
        /// Добавить счетчика из поиска.
        /// </summary>
        public bool AddDeviceFromFind()
        {
            bool ret = false;
            // Requires a connection confirmed by TestConnectingDevice and five read values; the
            // values reach AddDevice in the same order as in PushDevice, with the second one
            // passed twice.
            if (isConnectDevice)
            {
                if (version.ListValueRead.Count == 5)
                {
                    string typeCounter = version.ListValueRead[0];
                    string data = version.ListValueRead[1];
                    string version1 = version.ListValueRead[2];
                    string serial = version.ListValueRead[3];
                    string mW_pass = version.ListValueRead[4];

                    version.ClearValueFromRead();

                    ret =  AddDevice(typeCounter, data, data, version1, serial, mW_pass);

                    // Both flags are reset only on this path, after AddDevice, whether or not the
                    // device was new; with fewer than five values they stay set.
                    isConnectDevice = false;
                    enableTestConnectDevice = false;
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Добавить новый счетчик.
        /// </summary>
        public bool AddDevice(string SerialNamber, string PasswordOpenChannel, string PasswordOpenChannelOpto, string PasswordWriteGroup, string Type, string Version)
        {
            // Each new device starts as connected, and all six arguments go to the Device
            // constructor in the order given.
            Device NewDevice = new Device(SerialNamber, PasswordOpenChannel, PasswordOpenChannelOpto, PasswordWriteGroup, Type, Version);
            NewDevice.IsConnected = true;
            // Write access starts open only when the second argument is exactly "000000"; any
            // other value starts closed until an openChannel reply opens it.
            if (PasswordOpenChannel == "000000")
            {
                NewDevice.IsOpenWrite = true;
            }
            else
            {
                NewDevice.IsOpenWrite = false;
            }

            int i = 0;
            bool ret = false;
            int count = listOfDevice.Count;
            // Linear scan for a device with the same PasswordAndAddress; the loop stops at the
            // first match, which leaves i below count.
            while (i < count)
            {
                if (listOfDevice[i].PasswordAndAddress != NewDevice.PasswordAndAddress)
                {
                    i++;
                }
                else
                {
                    break;
                }
            }

            // A duplicate is logged, not added, and gives false. Otherwise the device is appended
            // and the log shows the new count, for example "# 3" after adding to a list of two.
            if (i < count)
            {
                NetKernel.Log.Message(LogLevel.Info, "Этот счетчик уже добавлен: " + NewDevice.Address);
                ret = false;
            }
            else
            {
                listOfDevice.Add(NewDevice);
                NetKernel.Log.Message(LogLevel.Info, "Добавлен новый счетчик: # " + listOfDevice.Count + "; " + NewDevice.Address);
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Найти счетчик.
        /// </summary>
        public void SearchDevice(string Small_Password, string W_password, string G_Password, int n1, int n2)
        {
            NetKernel.Log.Message(LogLevel.Info, "Поиск счетчиков");
            // Search mode is turned on and the device list is emptied before any packet is sent,
            // so PushDevice fills the list from scratch.
            this.enableSearchDevice = true;
            this.listOfDevice.Clear();

            string sNumber = null;//Адрес в сети.
            string sGroup1 = G_Password;//Групловой пароль

            // Addresses are formatted as three digits with leading zeros, so 7 becomes "007", and
            // the read password is appended to form pFull.
            sNumber = n1.ToString("000");
            string pFull = sNumber + Small_Password;//Полный пароль на чтение.

            this.version = null;
            // A fresh Version object replaces the old one, so a version field registered earlier
            // is no longer the one FindAndComputing looks for.
            this.version = new Version();
            isConnectDevice = false;

            version.ClearValueFromRead();
            version.EnableRead = true;
            // The search field is registered under address n1; FindAndComputing routes every
            // search reply to it by id.
            version.SetParameters(pFull, W_password, sGroup1, FieldsName.поиск_по_версии, "#", "R", true, 10, null, null, false, 0, null, null);
            // With the device list now empty, the rebuilt map holds only the new version field.
            SetDeviceField();

            string key = FieldsName.поиск_по_версии.ToString();
            int id = versionSearchId;


            // Queues one read packet per address from n1 up to but not including n2; n1 = 1 and n2
            // = 4 send packets for "001", "002" and "003". When n2 is not above n1, nothing is
            // sent.
            for (int ii = n1; ii < n2; ii++)
            {
                sNumber = ii.ToString("000");
                pFull = sNumber + Small_Password;
                Packet pack = new Packet();

                pack.EnableRead = true;//Пакет на чтение
                // Packets differ only in pFull; key, flags and the shared versionSearchId are the
                // same for every address.
                pack.SetParams(pFull, W_password, sGroup1, key, "#", "R", true, 10, null, null, false, 0, null, null, id);
                pack.PreparationTransfer();

                NetKernel.SendQueuePacks.Deposit(pack);
             }
        }

        public void BeginTestConnectDevice(string Small_Password, string W_password, string G_Password, int n1)
        {

            // Starts a single-address connection test: the flags are reset, the version field is
            // reconfigured for тест_подключения and registered, and a read is started on it.
            enableTestConnectDevice = true;

            isConnectDevice = false;

            string sNumber = null;//Адрес в сети.
            string sGroup1 = G_Password;//Групловой пароль

            sNumber = Utilites.AddZeroToStr(n1, 3);
            string pFull = sNumber + Small_Password;//Полный пароль на чтение.

            // Version is registered under its new key inside the lock and before Read(), so a
            // reply that arrives right away can be found.
            lock (listOfField)
            {
                listOfField.Clear();

                version.ClearValueFromRead();
                version.EnableRead = true;
                version.SetParameters(pFull, W_password, sGroup1, FieldsName.тест_подключения, "#", "R", true, 10, null, null, false, 0, null, null);//Один параметр

                listOfField.Add(version.Key, version);
            }

            version.Read();
            // The rebuild clears the map and adds version first again, followed by every device's
            // fields, so existing devices stay reachable during the test.
            SetDeviceField();
        }

        /// <summary>
        /// Читает поля - идентификатор и заводской номер.
        /// </summary>
        public void ReadIdAndSerialNamber()
        {
            // Search is turned off first, so PushDevice ignores any search replies still arriving;
            // then the map is rebuilt and identity and serial reads are started for every device.
            EnableSearchDevice = false;
            SetDeviceField();
            SetReadingField(FieldsName.идентификатор);
            SetReadingField(FieldsName.заводской_номер);
        }

        /// <summary>
        /// Установка стандартных параметров.
        /// </summary>
        public void SetStdData(NameData name)
        {
            for (int i = 0; i < listStdDevices.Count; i++)
            {
                // StdData.SetData fills each template device for the given NameData; those values
                // later feed Testing and SetDataToDeviceForWrite.
                StdData.SetData(name, listStdDevices[i]);
            }
        }

        /// <summary>
        /// Установка данных для записи и передача другому объекту.
        /// </summary>
        private void SetDataToDeviceForWrite(Field DstField)
        {
            if (DstField != null)
            {
                int i = 0;
                bool find = false;

                // The template device is chosen by field.IsART(), and the first template field
                // with the same Name supplies the write data; if there is no such field, nothing
                // is copied.
                Device device = GetDeviceOfField( DstField);

                while (i < device.GetListField.Count && !find)
                {
                    if (DstField.Name == device.GetListField[i].Name)
                    {
                        Field srcField = device.GetListField[i];
                        DstField.CopyWriteData(srcField);
                        find = true;
                    }
                    i++;
                }

                if (DstField.Name == FieldsName.тарифы)
                {
                    // For тарифы, лимит_мощности and лимит_энергии fields, the template's first
                    // category write value is also set as KK. The cast yields the same object, so
                    // the passed field itself changes; a field of another type under that name
                    // throws InvalidCastException.
                    Shedule shedule = (Shedule)DstField;
                    shedule.KK = device.category.ListValueWrite[0];
                    DstField = shedule;
                }
                if (DstField.Name == FieldsName.лимит_мощности)
                {
                    LimitPowerOne shedule = (LimitPowerOne)DstField;
                    shedule.KK = device.category.ListValueWrite[0];
                    DstField = shedule;
                }
                if (DstField.Name == FieldsName.лимит_энергии)
                {
                    LimitEnergy shedule = (LimitEnergy)DstField;
                    shedule.KK = device.category.ListValueWrite[0];
                    DstField = shedule;
                }
            }
        }
        #endregion

        #region Сохранение и загруза списка счетчиков
        /// <summary>
        /// Сохранить список счетчиков в файл.
        /// </summary>
        public bool SaveDevicesToFile(string filename)
        {
            NetKernel.Log.Message(LogLevel.Info, "Сохранение списка счетчиков в файл: " + filename);
            bool ret = false;

            // An empty device list writes no file and returns false.
            if (Devices.Count > 0)
            {
                try
                {
                    // Code page 1251 is used for both saving and loading, so the Cyrillic header
                    // and device names match on the round trip.
                    System.Text.Encoding w1251 = System.Text.Encoding.GetEncoding(1251);
                    // The target file is overwritten, not appended to.
                    using (StreamWriter SW = new StreamWriter(@filename, false, w1251))
                    {
                        if (SW != null)
                        {
                            SW.WriteLine(fileCaption);
                            for (int i = 0; i < Devices.Count; i++)
                            {
                                // Eight fields per line in header order: name, type, version,
                                // serial, the five-character password and the three-character
                                // address split out of PasswordAndAddress, then
                                // PasswordOpenChannel and PasswordWriteGroup. ReadDevicesFromFile
                                // expects exactly these eight.
                                string writeString = Devices[i].DeviceName + ";" +
                                                        Devices[i].CounterType + ";" +
                                                        Devices[i].CounterVersionToStr + ";" +
                                                        Devices[i].SerialNumber + ";" +
                                                        Devices[i].PasswordAndAddress.Substring(0, 5) + ";" +
                                                        Devices[i].PasswordAndAddress.Substring(5, 3) + ";" +
                                                        Devices[i].PasswordOpenChannel + ";" +
                                                        Devices[i].PasswordWriteGroup;

                                SW.WriteLine(writeString);
                            }
                        }
                    }

                    ret = true;
                }
                catch (Exception ex)
                {
                    // Any exception, such as an unwritable path, is logged and turned into false.
                    NetKernel.Log.Message(LogLevel.Error, "Ошибка: {0} сохранения списка счетчиков в файл", ex.Message);

                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Загружает файл счетчиков.
        /// </summary>
        public bool ReadDevicesFromFile(string filename)
        {
            NetKernel.Log.Message(LogLevel.Info, "Загрузка списка счетчиков из файла: " + filename);

            bool ret = false;
            // The device list is emptied before the file is checked, so a missing or unreadable
            // file leaves no devices.
            listOfDevice.Clear();
            if (File.Exists(filename))
            {
                try
                {
                    System.Text.Encoding w1251 = System.Text.Encoding.GetEncoding(1251);
                    using (StreamReader SR = new StreamReader(@filename, w1251))
                    {
                        if (SR != null)
                        {

                            string s1 = SR.ReadLine();// Заголовок

                            // The first line must equal fileCaption exactly; otherwise no device
                            // is read and false is returned.
                            if (s1 == fileCaption)
                            {
                                while (!SR.EndOfStream)
                                {
                                    s1 = SR.ReadLine();
                                    if (s1 != null)
                                    {
                                        if (s1.Length > 0)
                                        {
                                            string[] values = s1.Split(';');

                                            if (values != null)
                                            {
                                                // Lines that do not split into exactly eight values
                                                // are skipped silently, as are empty lines.
                                                if (values.Length == 8)
                                                {

                                                    string dname = values[0],
                                                               ctype = values[1],
                                                               cvers = values[2],
                                                           cserialn = values[3],
                                                           cpassword = values[4],
                                                           caddress = values[5],
                                                           cpasswrite = values[6],
                                                           cpasswritegr = values[7];

                                                    // Password and address are joined back into one
                                                    // string for the first argument, and the write
                                                    // password is passed twice; password "12345" and
                                                    // address "007" give "12345007".
                                                    if (AddDevice(cpassword + caddress, cpasswrite, cpasswrite, cpasswritegr, ctype, cvers))
                                                    {
                                                        // A device that was just added is the last in the
                                                        // list, so name and serial are set on it. ret
                                                        // becomes true once any device is added, even if
                                                        // later lines are skipped as duplicates.
                                                        listOfDevice[listOfDevice.Count - 1].DeviceName = dname;
                                                        listOfDevice[listOfDevice.Count - 1].SerialNumber = cserialn;
                                                        ret = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {

                                NetKernel.Log.Message(LogLevel.Error, "Ошибка загрузки списка счетчиков из файла.  Файл имеет другую структуру данных");
                                ret = false;
                            }
                        }
                    }
                    // Runs whenever no exception was thrown, also after a header mismatch, so the
                    // map always matches the list just loaded.
                    SetDeviceField();
                }
                catch (Exception ex)
                {
                    NetKernel.Log.Message(LogLevel.Error, "Ошибка загрузки списка счетчиков из файла. " + ex.Message);
                    ret = false;
                }
            }
            else
            {
                NetKernel.Log.Message(LogLevel.Error, "Ошибка загрузки списка счетчиков из файла.  Файл: \"{0}\" не найден", filename);
                ret = false;
            }
            return ret;
        }

        #endregion
    }
}
