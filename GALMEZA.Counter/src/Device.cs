/*
 * Models one metering device as an address string, a set of passwords, decoded type and version
 * letters, and one object for each parameter that can be read, written or group-written. The
 * constructors decode the letters first. SetParametrs then builds the device address, fixes the
 * Art or Seb class once through IsART, and registers the class-specific fields before the common
 * ones into listField through SetAndAdd. It then numbers the journals, applies scale factors and
 * format strings through SetScaleOnVersion, and creates the per-tariff usage table. listField is
 * the shared list that every save and load method walks. The tariff properties and a loaded
 * parameter file reach shedule and tarifAreaPlan through ApplyTarifsChange, and
 * CalculateUsingEnergy derives per-tariff consumption from energy values already read.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

namespace GALMEZA.Counter
{
    public class Device
    {
        
        private bool enableMultiTarif = true;
        /// <summary>
        /// Public field with no initializer, so it holds the enum's default value until a caller
        /// assigns it.
        /// </summary>
        public TarifType TarifType; 

        /// <summary>
        /// Exact first line that SaveParamsToFile writes and ReadParamsFromFile requires. Any
        /// difference, even in case or spacing, makes the load fail with the format exception, so
        /// changing this text leaves files saved earlier unreadable.
        /// </summary>
        private const string FileParamsDataVersion = "[Data file for ArtSchetchik version 1]";
        /// <summary>
        /// Changed only by the constructor that takes a class and by the first IsART call; the copy
        /// constructor leaves it notSet.
        /// </summary>
        private DeviceClass deviceClass = DeviceClass.notSet; //Обозначаетмые ART Seb или notSet
        public DeviceClass DeviceClass { get { return this.deviceClass; } }
        /// <summary>
        /// Expected to be exactly 8 characters. Address takes the last three, and SetParametrs puts
        /// those three before the first five to form the read address. For "abcde123", Address
        /// gives "123" and SetParametrs builds "123abcde"; with any other length both give null.
        /// </summary>
        private string passwordAndAddress;
        /// <summary>
        /// Backs SerialNumber only. It is never filled from passwordAndAddress or from the
        /// fieldSerialNumber field object, so it stays null until a caller sets SerialNumber.
        /// </summary>
        private string plantNumber;
        private string passwordOpenChannel; //пароль на открытие открытого канала на однофазных приборах или канала 1 
        private string passwordOpenChannelOpto;//пароль на открытие открытого канала по оптопорту однофазных приборов 
        private string passwordWriteGroup;// пароль для канала 2 
        /// <summary>
        /// Set to a fixed placeholder text by SetName during construction; SaveProfileToCSVFile
        /// writes it into the device row of the CSV.
        /// </summary>
        private string deviceName;
        private bool enable10Digits; // для включения 10-ти цифр для энергии
        /// <summary>
        /// counterVersion and counterType are set only by CounterTypeAndVersion or the copy
        /// constructor, and SetAndAdd passes them to every field, so they must be settled before
        /// SetParametrs runs.
        /// </summary>
        private CounterVersion counterVersion;
        private CounterTypeV counterType;
        /// <summary>
        /// This class only stores the connection and write-channel flags; IsConnected and
        /// IsOpenWrite are the only way they change.
        /// </summary>
        private bool isConnected = false; //  Соединение состоялось
        private bool isOpenWrite = false;// Открылся канал записи   

        //Тарифный план
        private string tarifAssignment = "E4";// Присвоение тарифу фаз
        /// <summary>
        /// tarifplan, tarifAssignment and enableTarifAssignment are kept in step with shedule and
        /// tarifAreaPlan by ApplyTarifsChange. The one write that skips it is the direct assignment
        /// of enableTarifAssignment while a parameter file is read, and ApplyDownloadDataToDevice
        /// pushes that value on afterwards.
        /// </summary>
        private TarifPlan tarifplan;
        private bool enableTarifAssignment;
       
        /// <summary>
        /// Plain accessor over enableMultiTarif, which starts as true; unlike the three tariff
        /// properties below, setting it triggers nothing.
        /// </summary>
        public bool EnableMultiTarif
        {
            set
            {
                this.enableMultiTarif = value;
            }
            get
            {
                return enableMultiTarif;
            }
        }

        /// <summary>
        /// Setting any of these three properties calls ApplyTarifsChange with the new value and the
        /// other two current values, so shedule and tarifAreaPlan always receive all three
        /// together; assigning an unchanged value still pushes them again.
        /// </summary>
        public bool EnableTarifAssignment
        {
            get
            {
                return enableTarifAssignment;
            }
            set
            {
                enableTarifAssignment = value;
                ApplyTarifsChange(enableTarifAssignment, tarifAssignment, tarifplan);

            }
        }
        public string TarifAssignment
        {
            get { return tarifAssignment; }
            set
            {
                tarifAssignment = value;
                ApplyTarifsChange(enableTarifAssignment, tarifAssignment, tarifplan);
            }
        }
        public TarifPlan Tarifplan 
        { 
            get
            {
                return tarifplan;
            }
            set
            {
                tarifplan = value;
                ApplyTarifsChange(enableTarifAssignment, tarifAssignment, tarifplan);
            }
        }

        /// <summary>
        /// Wrappers over private field objects. Replacing an object through a setter after
        /// SetParametrs does not touch listField, which still holds the object registered earlier,
        /// so call ClearFields and then SetParametrs to register the replacement.
        /// </summary>
        public Time Time
        {
            get { return time; }
            set { time = value; }
        }

        public Time TimeOpen
        {
            get { return timeOpen; }
            set { timeOpen = value; }
        }

        public Time TimeON
        {
            get { return timeON; }
            set { timeON = value; }
        }

        public Loading Loading
        {
            get { return loading; }
            set { loading = value; }
        }

        public Weeekend Weekend
        {
            get { return weekend; }
            set { weekend = value; }
        }

        public Indication Indication
        {
            get { return indication; }
            set { indication = value; }
        }

        /// <summary>
        /// Its scale and format come from the energy column of the matching Coefficient row, and
        /// its registered reply length depends on enable10Digits; a replacement set here receives
        /// neither until SetParametrs runs again.
        /// </summary>
        public EnergyPhase EnergyPhase
        {
            get { return energyPhase; }
            set { energyPhase = value; }
        }

        //для автоматического чтения записи с прибора
        #region //для автоматического чтения записи с прибора
        public Version     version = new Version();

        //Время
        private Time time = new Time();
        private Time timeOpen = new Time();
        private Time timeON = new Time();
        public Time timeOFF = new Time();
        public Time timeCorrect = new Time();
        public Sezon sezon = new Sezon();
        //Время
        //Энергия
        public Energy energy = new Energy();
        /// <summary>
        /// Registered with a different command and reply length for each class and for
        /// enable10Digits. CalculateUsingEnergy subtracts its entries from the per-tariff table.
        /// </summary>
        public EnergyBeginDay energyBeginDay = new EnergyBeginDay();
        /// <summary>
        /// Registered only for an Art device whose type is NULL, in place of energy and under the
        /// same FieldsName. Coefficient gives it no scale or format.
        /// </summary>
        public EnergyCEO energyCEO = new EnergyCEO();
        //Энергия
        //Мощность
        public Power power = new Power();
        public Current current = new Current();
        /// <summary>
        /// profile and curProfile receive the same impulse and power scales and formats from
        /// Coefficient. profile's formats are also used by SaveProfileToCSVFile, and only Art
        /// devices register curProfile.
        /// </summary>
        public Profile profile =  new Profile();
        public Profile curProfile = new Profile();
        //Мощность
        //Нагрузка
        private Loading loading = new Loading();
        /// <summary>
        /// Receives energy.ListEnergy as CurrentEnergy in SetParametrs and is registered only for
        /// some type and version combinations. CalculateUsingEnergy reads its CountRead and
        /// MonthEnergies.
        /// </summary>
        public EnergyForMonth energyForMonth = new EnergyForMonth();
        public LimitEnergy limitEnergy = new LimitEnergy();
        public LimitPower limitPower = new LimitPower();
        /// <summary>
        /// oneTarif_1 and oneTarif_4 differ only in their command symbols; both read and write with
        /// reply length 9.
        /// </summary>
        public OneTarif oneTarif_1 = new OneTarif(); 
        public OneTarif oneTarif_4 = new OneTarif();
        //Тариф.
        private Weeekend weekend = new Weeekend();  
        private Indication indication = new Indication(); 
        //
        public FixingEnergy fixingEnergy = new FixingEnergy();
        public ResetZero resetZero = new ResetZero();
        //
        public Journal journal_0 = new Journal(); //Все журналы
        /// <summary>
        /// Sixteen Journal objects share identical read settings. SetParametrs gives each an
        /// IndexJournal from 0 to 15 and ReLoadJournal marks all of them changed, so adding a
        /// journal means updating the field list, the registration calls and both of those lists.
        /// </summary>
        public Journal journal_1 = new Journal();
        public Journal journal_2 = new Journal();
        public Journal journal_3 = new Journal();
        public Journal journal_4 = new Journal();
        public Journal journal_5 = new Journal();
        public Journal journal_6 = new Journal();
        public Journal journal_7 = new Journal();
        public Journal journal_8 = new Journal();
        public Journal journal_9 = new Journal();
        public Journal journal_10 = new Journal();
        public Journal journal_11 = new Journal();
        public Journal journal_12 = new Journal();
        public Journal journal_13 = new Journal();
        public Journal journal_14 = new Journal();
        public Journal journal_15 = new Journal();
        //
        public Shedule shedule = new Shedule(); // Расписания
        public TimeCorrecture timeCorrecture = new TimeCorrecture();
        public Category category = new Category();
        public Identity identity = new Identity();
        public LimitPowerOne limitPowerOne = new LimitPowerOne();
        /// <summary>
        /// fieldSerialNumber, dateCreate, locationDevice and frequency are registered only for Art
        /// devices; on a Seb device they stay outside listField.
        /// </summary>
        public PlantNumber fieldSerialNumber = new PlantNumber();
        public Location locationDevice = new Location();
        public DateCreate dateCreate = new DateCreate();
        public SoftVersion softVersion = new SoftVersion();
        public IndicationTime indicationTime = new IndicationTime();
        //
        public NewAddress newAddress = new NewAddress();
        public CalibrationClock calibrationClock = new CalibrationClock();
        /// <summary>
        /// The constructors that take passwords seed OldPassword here: changePasswordWrite from the
        /// open-channel password and changePasswordGroup from the group password.
        /// </summary>
        public ChangePassword changePasswordWrite = new ChangePassword();
        public ChangePassword changePasswordGroup = new ChangePassword();
        public OpenChannel openChannel = new OpenChannel();
        public NewPassword newPassword = new NewPassword();

        public Speed speed = new Speed();
        public TimeToWait timeToWait = new TimeToWait();

        public TestPribor testPribor = new TestPribor();
        public Frequency frequency = new Frequency();
        // Тарифный план
        public TarifAreaPlan tarifAreaPlan = new TarifAreaPlan();
        /// <summary>
        /// tarifAreaPlan and tarifChange carry the tariff plan and assignment.
        /// ApplyDownloadDataToDevice turns their first write values into tarifplan and
        /// tarifAssignment after a parameter file is loaded.
        /// </summary>
        public TarifChange tarifChange = new TarifChange();
        //тарифный план
        //энергия по отдельным фазам;
        private EnergyPhase energyPhase = new EnergyPhase(); 
       
        #endregion

      //список полей для опроса
        private List<Field> listField = new List<Field>();

        /// <summary>
        /// Skips null but does not check for duplicates, so the same object appears twice if
        /// registration runs twice without ClearFields.
        /// </summary>
        private void AddField(Field field)
        {
            if (field != null)
            {
                listField.Add(field);
            }
        }

        //очистить список опросов
        public void ClearFields()
        { 
            // Empties the registration list only. The field objects keep their data, but the save
            // and load methods see no field until SetParametrs runs again.
            listField.Clear();
        }

        //вернуть список всех полей для опроса
        public List<Field> GetListField
        {
            // Returns the live list rather than a snapshot, so a caller that adds or removes
            // entries changes what the save and load methods walk.
            get
            {
                return listField;
            }
        }
        //адрес счетчика
        public string Address
        {
            get
            {
                // Gives the last three characters of an 8-character passwordAndAddress, for
                // example "123" for "abcde123"; null or any other length gives null.
                if (passwordAndAddress != null && passwordAndAddress.Length == 8)
                {
                    return passwordAndAddress.Substring(5, 3);
                }
                return null; 
            }
        }

        //что означают соответствующие символы обозначения типа и версии прибора
        private void CounterTypeAndVersion(string Type, string Version)
        {
            // Both results start at NULL and _Неопр. A type letter that matches no case, such as
            // "R", or a null string leaves counterType as NULL, which IsART treats as Art.
            counterType = CounterTypeV.NULL;
            counterVersion = CounterVersion._Неопр;
            switch (Type)
            {
                case "0":
                    counterType = CounterTypeV.NULL;
                    break;
                case "G":
                    counterType = CounterTypeV.G;
                    break;
                case "H":
                    counterType = CounterTypeV.H;
                    break;
                case "J":
                    counterType = CounterTypeV.J;
                    break;
                case "K":
                    counterType = CounterTypeV.K;
                    break;
                case "L":
                    counterType = CounterTypeV.L;
                    break;
                case "M":
                    counterType = CounterTypeV.M;
                    break;
                case "N":
                    counterType = CounterTypeV.N;
                    break;
                case "O":
                    counterType = CounterTypeV.O;
                    break;
                case "P":
                    counterType = CounterTypeV.P;
                    break;
                case "Q":
                    counterType = CounterTypeV.Q;
                    break;
                case "S":
                    counterType = CounterTypeV.S;
                    break;

                case "T":
                    counterType = CounterTypeV.T;
                    break;
                case "W":
                    counterType = CounterTypeV.W;
                    break;
                case "V":
                    counterType = CounterTypeV.V;
                    break;
                case "U":
                    counterType = CounterTypeV.U;
                    break;
            }

            // Only the digits 0 to 9 and the letters A, B and D are recognised. "C" or any other
            // value keeps _Неопр, for which SetScaleOnVersion has no row.
            switch (Version)
            {
                case "0":
                    counterVersion = CounterVersion._0;
                    break;
                case "1":
                    counterVersion = CounterVersion._1;
                    break;
                case "2":
                    counterVersion = CounterVersion._2;
                    break;
                case "3":
                    counterVersion = CounterVersion._3;
                    break;
                case "4":
                    counterVersion = CounterVersion._4;
                    break;
                case "5":
                    counterVersion = CounterVersion._5;
                    break;
                case "6":
                    counterVersion = CounterVersion._6;
                    break;
                case "7":
                    counterVersion = CounterVersion._7;
                    break;
                case "8":
                    counterVersion = CounterVersion._8;
                    break;
                case "9":
                    counterVersion = CounterVersion._9;
                    break;
                case "A":
                    counterVersion = CounterVersion._A;
                    break;
                case "B":
                    counterVersion = CounterVersion._B;
                    break;
                case "D":
                    counterVersion = CounterVersion._D;
                    break;
            }
        }

        /// <summary>
        /// Leaves type, version, class and addresses unset and registers nothing. listField stays
        /// empty and usingEnergy holds nulls until SetParametrs is called.
        /// </summary>
        public Device()
        {
          
        }
        /// <summary>
        /// Stores the raw address and passwords, decodes the letters, then registers all fields.
        /// Decoding must come first, because SetParametrs reads counterType and counterVersion
        /// through IsART, Field.IsTenDigital and SetAndAdd. deviceClass stays notSet here, so the
        /// class follows from the type letter.
        /// </summary>
        public Device(string SerialNamber, string PasswordOpenChannel, string PasswordOpenChannelOpto, string PasswordWriteGroup, string Type, string Version)
        {
            this.passwordAndAddress = SerialNamber;
            this.passwordOpenChannel = PasswordOpenChannel;
            this.passwordWriteGroup = PasswordWriteGroup;
            this.passwordOpenChannelOpto = PasswordOpenChannelOpto;
            this.changePasswordWrite.OldPassword = this.passwordOpenChannel;
            this.changePasswordGroup.OldPassword = PasswordWriteGroup;
            this.CounterTypeAndVersion(Type, Version);
            this.SetName();
            listField.Clear();
            this.SetParametrs();
        }
        /// <summary>
        /// Same steps as the constructor above, but with a caller-chosen class. Because deviceClass
        /// is no longer notSet, IsART returns that class and ignores the type letter when choosing
        /// which fields to register.
        /// </summary>
        public Device(DeviceClass deviceClass, string SerialNamber, string PasswordOpenChannel, string PasswordOpenChannelOpto, string PasswordWriteGroup, string Type, string Version)
        {
            this.deviceClass = deviceClass;
            this.passwordAndAddress = SerialNamber;
            this.passwordOpenChannel = PasswordOpenChannel;
            this.passwordWriteGroup = PasswordWriteGroup;
            this.passwordOpenChannelOpto = PasswordOpenChannelOpto;
            this.changePasswordWrite.OldPassword = this.passwordOpenChannel;
            this.changePasswordGroup.OldPassword = PasswordWriteGroup;
            this.CounterTypeAndVersion(Type, Version);
            this.SetName();
            listField.Clear();
            this.SetParametrs();
        }

        /// <summary>
        /// Copies address, passwords, type and version, then rebuilds the fields from scratch
        /// instead of copying their values. deviceClass and the OldPassword seeds are not copied,
        /// so the class is derived again from the type letter. A null source leaves the object as
        /// the parameterless constructor would.
        /// </summary>
        public Device(Device device)
        {
            if (device != null)
            {
                this.passwordAndAddress = device.passwordAndAddress;
                this.passwordOpenChannel = device.passwordOpenChannel;
                this.passwordOpenChannelOpto = device.passwordOpenChannelOpto;
                this.passwordWriteGroup = device.passwordWriteGroup;
                this.counterType = device.counterType;
                this.counterVersion = device.counterVersion;
                this.SetName();
                listField.Clear();
                this.SetParametrs();
            }
        }
        /// <summary>
        /// IsConnected and IsOpenWrite are plain flags; nothing in this class sets them.
        /// </summary>
        public bool IsConnected
        {
            set
            {
                this.isConnected = value;
            }
            get
            {
                return this.isConnected;
            }
        }

        public bool IsOpenWrite
        {
            set
            {
                this.isOpenWrite = value;
            }
            get
            {
                return this.isOpenWrite;
            }
        }

        /// <summary>
        /// Address and Key read this value live, but the registered fields keep the address
        /// computed when SetParametrs last ran; after changing it, call ClearFields and
        /// SetParametrs.
        /// </summary>
        public string PasswordAndAddress
        {
            set{this.passwordAndAddress = value;}
            get{return this.passwordAndAddress;}
        }

        public string PasswordOpenChannel
        {
            set { this.passwordOpenChannel = value; }
            get { return this.passwordOpenChannel; }
        }
        public string PasswordWriteGroup
        {          
            get{return this.passwordWriteGroup;}
            set{this.passwordWriteGroup = value;}
        }

        public CounterTypeV CounterType { get { return this.counterType; } }
        public CounterVersion CounterVersion { 
            get { return this.counterVersion; } 
        }
        /// <summary>
        /// Sets a fixed placeholder name that does not depend on the decoded type or version.
        /// </summary>
        private void SetName()
        {
            this.deviceName = "Не определен";
        }
        public string CounterVersionToStr
        {
            get
            {
                // Drops the first character of the enum name, so _A gives "A" and _7 gives "7".
                // SaveProfileToCSVFile appends it to the type name.
                string v = counterVersion.ToString();
                return v.Substring(1,v.Length-1) ;
            }
        }
        public string  DeviceName
        {
            set
            {
                this.deviceName = value;
            }
            get
            {
                return this.deviceName;
            }
        }

        /// <summary>
        /// Separate from fieldSerialNumber, which holds the value read from an Art device; this
        /// property only returns what a caller assigned.
        /// </summary>
        public string SerialNumber
        {
            set { this.plantNumber = value; }
            get
            {
                return this.plantNumber ;
            }
        }
           
        /// <summary>
        /// Builds a key from the address reordered as in SetParametrs, followed by the field name.
        /// For example, "abcde123" with FieldsName.версия gives "123abcdeверсия". Unlike Address
        /// there is no length check, so a non-null string shorter than 8 characters makes Substring
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public string Key(FieldsName Name)
        {
            if (passwordAndAddress != null)
            {
                return passwordAndAddress.Substring(5, 3) + passwordAndAddress.Substring(0, 5) + Name.ToString();
                
            }
            return null;
        }

        /// <summary>
        /// Replaces the address and two passwords. It leaves the opto password, the OldPassword
        /// seeds and the registered fields alone, and those fields keep their old address until
        /// ClearFields and SetParametrs run again.
        /// </summary>
        public void Set_Adress(string SerialNamber, string PasswordOpenChannel, string PasswordWriteGroup)
        {
           this.passwordAndAddress = SerialNamber;
           this.passwordOpenChannel = PasswordOpenChannel;
           this.passwordWriteGroup = PasswordWriteGroup;
        }

        /// <summary>
        /// Passes the device's current type and version to the field along with the read (R_),
        /// write (W_) and group (G_) settings, then registers it. The order of these calls is the
        /// order of listField, and so the order of rows in both saved files.
        /// </summary>
        private void SetAndAdd(Field field, 
            string R_address, string W_address, string G_address, FieldsName Name,
            string R_start, string R_com_symbol, bool R_enableAnswer, int R_length,
            string W_start, string W_com_symbol, bool W_enableAnswer, int W_length,
            string G_start, string G_com_symbol
            )
        {
            field.SetParameters(R_address, W_address, G_address, Name,
          R_start, R_com_symbol, R_enableAnswer, R_length,
          W_start, W_com_symbol, W_enableAnswer, W_length,
          G_start, G_com_symbol,
          counterVersion, counterType);
            AddField(field);
        }

        /// <summary>
        /// Works out the class once and caches it. While deviceClass is notSet, types T, U, V, W and
        /// NULL count as Art and every other type counts as Seb; the result is stored. Once
        /// deviceClass is set, the type is never looked at again. A device built with an explicit
        /// DeviceClass keeps that class whatever its type.
        /// </summary>
        public bool IsART()
        {   bool art = false;
            // The first call changes state: from then on deviceClass is no longer notSet.
            if (deviceClass == DeviceClass.notSet)
            {
                // NULL here also covers an explicit "0" and every letter CounterTypeAndVersion did
                // not recognise, so such devices get the Art field set.
                if (counterType == CounterTypeV.T ||
                    counterType == CounterTypeV.U ||
                    counterType == CounterTypeV.V ||
                    counterType == CounterTypeV.W ||
                    counterType == CounterTypeV.NULL)
                {
                    art = true;
                    deviceClass = DeviceClass.Art;
                }
                else
                {
                    deviceClass = DeviceClass.Seb;
                }
            }
            else
            {
                if (deviceClass == DeviceClass.Art)
                {
                    art = true;
                }
            }
            return art;
        }

        /// <summary>
        /// Builds every registration from the current address, group password, type and version. It
        /// does not clear listField first, so a second call without ClearFields registers each
        /// field again. Any exception is logged and swallowed, and whatever was registered before
        /// the failure stays in place.
        /// </summary>
        public void SetParametrs()
        {
            try
            {
                // Computed before any registration because both class methods choose reply lengths
                // from it; on an Art device, for example, energyBeginDay gets 32 instead of 28
                // when it is true.
                enable10Digits = Field.IsTenDigital(counterVersion, counterType);

                string r_address = null;
                string g_address = null;

                // A missing or wrong-length address leaves r_address null. Registration still
                // proceeds, and every field receives a null read address.
                if(passwordAndAddress != null && passwordAndAddress.Length == 8)
                {
                    r_address = passwordAndAddress.Substring(5, 3) + passwordAndAddress.Substring(0, 5);
                }
                
                // The group write password serves as the group address, so fields given g_address
                // are tied to passwordWriteGroup rather than to the device address.
                g_address = passwordWriteGroup;
                // With deviceClass notSet, this call stores the class derived from the type
                // letter, and every later call returns that class unchanged.
                if (IsART())
                {
                    SetParametersForArtCounter(r_address, g_address);
                }
                else
                {
                    SetParametersForNotArtCounter(r_address, g_address);
                }
                // Common fields are registered after the class-specific ones, so the Art or Seb
                // entries come first in listField.
                SetParametersForAll(r_address, g_address);

                // Gives each journal object its position; the sixteen journals are otherwise
                // registered identically.
                journal_0.IndexJournal = 0;
                journal_1.IndexJournal = 1;
                journal_2.IndexJournal = 2;
                journal_3.IndexJournal = 3;
                journal_4.IndexJournal = 4;
                journal_5.IndexJournal = 5;
                journal_6.IndexJournal = 6;
                journal_7.IndexJournal = 7;
                journal_8.IndexJournal = 8;
                journal_9.IndexJournal = 9;
                journal_10.IndexJournal = 10;
                journal_11.IndexJournal = 11;
                journal_12.IndexJournal = 12;
                journal_13.IndexJournal = 13;
                journal_14.IndexJournal = 14;
                journal_15.IndexJournal = 15;

                // Must come after registration and before CreateUsingEnergy, because it sets
                // energy.format, which CreateUsingEnergy passes to each tariff entry.
                SetScaleOnVersion();

                // Hands energy.ListEnergy to energyForMonth as CurrentEnergy before the usage
                // table is created.
                energyForMonth.CurrentEnergy = energy.ListEnergy;
                CreateUsingEnergy();
            }
            catch (Exception ex)
            {
                NetKernel.Log.Message(NetKernel.LogLevel.Error, "Device::SetParametrs() error: " + ex.Message);
            }
        }

        /// <summary>
        /// Registers the fields every device has. Read-only entries pass null as W_start, and
        /// write-only ones pass null as R_start with R_enableAnswer false. Entries with a G_start
        /// pass g_address as their group address.
        /// </summary>
        private void SetParametersForAll(string r_address, string g_address)
        {
            SetAndAdd(softVersion, r_address, r_address, null,
            FieldsName.версия_микропрограммы,
            "#", "24", true, 17,
            null, null, false, 10,
            null, null);


            // version receives r_address and g_address for writing and group use, but its W_ and
            // G_ command arguments are null, so only its read settings carry a command.
            SetAndAdd(version, r_address, r_address,g_address,
            FieldsName.версия,
            "#", "R", true, 10,
            null, null, false, 0,
            null, null);


            // time has no W_ command. Its W_address and G_address are both g_address, and only the
            // G_ group, "@" with "D", carries a command.
            SetAndAdd(time, r_address, g_address,g_address,
            FieldsName.дата_время,
            "#", "D", true, 21,
            null, null, false, 0,
            "@", "D");


            // timeOpen, timeON, timeOFF and timeCorrect are read-only with reply length 21 and
            // differ only in their command symbol; the verbatim strings keep the backslash as part
            // of the symbol.
            SetAndAdd(timeOpen, r_address, null, null,
            FieldsName.журнал_вскрытия_крышки,
            "#", @"\T", true, 21,
            null, null, false, 0,
            null, null);

            SetAndAdd(timeON, r_address, null, null,
            FieldsName.журнал_включения_питания,
            "#", @"\P", true, 21,
            null, null, false, 0,
            null, null);

            SetAndAdd(timeOFF, r_address, null, null,
            FieldsName.журнал_выключения_питания,
            "#", @"\F", true, 21,
            null, null, false, 0,
            null, null);

            SetAndAdd(timeCorrect, r_address, null, null,
            FieldsName.журнал_коррекции_времени,
            "#", @"\C", true, 21,
            null, null, false, 0,
            null, null);



            // One of the few entries with read, write and group commands at once; limitPowerOne
            // and shedule here, and weekend in both class methods, are the others.
            SetAndAdd(sezon, r_address, r_address, g_address,
            FieldsName.переход_на_летнее_время,
            "#", "Z", true, 10,
            "#", "05", true, 10,
            "@", "Z"
             );




            SetAndAdd(loading, r_address, r_address, null,
            FieldsName.нагрузка,
            "#", "GS", true, 9,
            "#", "G", true, 9,
            null, null);

            SetAndAdd(limitEnergy, r_address, r_address, null,
            FieldsName.лимит_энергии,
            "#", "I", true, 12,
            "#", "J", true, 9,
            null, null);


            SetAndAdd(limitPowerOne, r_address, r_address, g_address, 
            FieldsName.лимит_мощности,
            "#", "L", true, 12,
            "#", "04", true, 10,
                "@", "L");

            
            SetAndAdd(oneTarif_1, r_address, r_address, null, 
            FieldsName.однотарифный_режим_по_1,
            "#", "<S", true, 9,
            "#", "<",  true, 9,
            null, null);

            SetAndAdd(oneTarif_4, r_address, r_address, null, 
            FieldsName.однотарифный_режим_по_4,
            "#", "_S", true, 9,
            "#", "_", true, 9,
            null, null);

            // fixingEnergy, timeCorrecture, newAddress, calibrationClock, newPassword, both
            // ChangePassword objects and speed have no read command; R_start is null for each of
            // them.
            SetAndAdd(fixingEnergy, r_address, r_address, null, 
            FieldsName.фиксация_энергии,
            null, null, false, 9,
            "#", "0F", true, 10,
            null,null);

            // Has neither a read nor a write command; it is registered only with g_address and the
            // "@" group settings.
            SetAndAdd(resetZero, r_address, null, g_address, 
            FieldsName.сброс_энергии_в_ноль,
            null, null, false, 9,
            null, null, false, 0,
            "@",  "@");
          
            // All sixteen journals use the same read command and reply length 38. Keep each object
            // paired with its FieldsName when editing one of them.
            SetAndAdd(journal_0, r_address, null, null,  
            FieldsName.журнал_событий_1,
            "#", "10", true, 38,
            null, null, false, 0,
            null,null);

            SetAndAdd(journal_1, r_address, null, null,
            FieldsName.журнал_событий_2,
            "#", "10", true, 38,
            null, null, false, 0,
            null, null);

            SetAndAdd(journal_2, r_address, null, null, 
            FieldsName.журнал_событий_3,
            "#", "10", true, 38,
            null, null, false, 0,
            null, null);

            SetAndAdd(journal_3, r_address, null, null,
            FieldsName.журнал_событий_4,
            "#", "10", true, 38,
            null, null, false, 0,
            null, null);

            SetAndAdd(journal_4, r_address, null, null,
            FieldsName.журнал_событий_5,
            "#", "10", true, 38,
            null, null, false, 0,
            null, null);

            SetAndAdd(journal_5, r_address, null, null,
            FieldsName.журнал_событий_6,
            "#", "10", true, 38,
            null, null, false, 0,
            null, null);

            SetAndAdd(journal_6, r_address, null, null,
            FieldsName.журнал_событий_7,
            "#", "10", true, 38,
            null, null, false, 0,
            null, null);

            SetAndAdd(journal_7, r_address, null, null,
            FieldsName.журнал_событий_8,
            "#", "10", true, 38,
            null, null, false, 0,
            null, null);

            SetAndAdd(journal_8, r_address, null, null,
            FieldsName.журнал_событий_9,
            "#", "10", true, 38,
            null, null, false, 0,
            null, null);

            SetAndAdd(journal_9, r_address, null, null,
            FieldsName.журнал_событий_10,
            "#", "10", true, 38,
            null, null, false, 0,
            null, null);

            SetAndAdd(journal_10, r_address, null, null,
            FieldsName.журнал_событий_11,
            "#", "10", true, 38,
            null, null, false, 0,
            null, null);

            SetAndAdd(journal_11, r_address, null, null,
            FieldsName.журнал_событий_12,
            "#", "10", true, 38,
            null, null, false, 0,
            null, null);

            SetAndAdd(journal_12, r_address, null, null,
            FieldsName.журнал_событий_13,
            "#", "10", true, 38,
            null, null, false, 0,
            null, null);

            SetAndAdd(journal_13, r_address, null, null,
            FieldsName.журнал_событий_14,
            "#", "10", true, 38,
            null, null, false, 0,
            null, null);

            SetAndAdd(journal_14, r_address, null, null,
            FieldsName.журнал_событий_15,
            "#", "10", true, 38,
            null, null, false, 0,
            null, null);

            SetAndAdd(journal_15, r_address, null, null,
            FieldsName.журнал_событий_16,
            "#", "10", true, 38,
            null, null, false, 0,
            null, null);





            SetAndAdd(timeCorrecture, r_address, r_address, null,
            FieldsName.коррекция_времени,
            null, null, false, 0,
            "#", "00", true, 11,
            null,null);

            SetAndAdd(category, r_address, r_address, null,
            FieldsName.категория_потребителя,
            "#", "C", true, 10,
            "#", "K", true, 9,
            null,null);

            SetAndAdd(newAddress, r_address, r_address, null, 
            FieldsName.новый_адрес,
            null, null, false, 9,
            "#", "A", true, 9,
            null, null);
                
            SetAndAdd(calibrationClock, r_address, r_address, null, 
            FieldsName.калибровка_часов,
            null, null, false, 9,
            "#", "=K", true, 13,
            null,null);

            // Reads and writes, unlike the password fields registered after it, which are
            // write-only.
            SetAndAdd(openChannel, r_address, r_address, null, 
            FieldsName.открыть_закрыть_канал,
            "#", "08", true, 10,
            "#", "0A", true, 10,
            null, null);        

            SetAndAdd(newPassword, r_address, r_address, null,  
            FieldsName.новый_пароль_на_чтение,
            null, null, false, 13,
            "#", "P", true, 9, 
            null,null);

            SetAndAdd(changePasswordWrite, r_address, r_address,null,
            FieldsName.новый_пароль_на_запись,
            null, null, false, 10,
            "#", "09", true, 10,
            null,null);

            SetAndAdd(changePasswordGroup, r_address, r_address, null,
            FieldsName.новый_групповой_пароль_на_запись,
            null, null, false, 10,
            "#", "07", true, 10,
            null, null);

            // The only entry with a write and a group command but no read command.
            SetAndAdd(speed, r_address, r_address, g_address,
            FieldsName.скорость_обмена,
            null, null, false, 10,
            "#", "06", true, 10,
             "@", "S");


            SetAndAdd(timeToWait, r_address, r_address, null,
            FieldsName.время_задержки_ответа_на_запрос,
            "#", @"^C", true, 11,
            "#", @"^A", true, 9,
            null,null);


            // Uses the same command symbol and reply length 13 for reading and writing.
            SetAndAdd(testPribor, r_address, r_address, null,
            FieldsName.тест_прибора,
            "#", "T", true, 13,
            "#", "T", true, 13,
            null,null);
            
            //Тарифный план  

            SetAndAdd(tarifAreaPlan, r_address, r_address, null,
             FieldsName.тарифный_план,
            "#", "43", true, 11,
            "#", "42", true, 10,
            null, null);

            SetAndAdd(tarifChange, r_address, r_address, null,
            FieldsName.назначение_тарифов,
           "#", "41", true, 11,
           "#", "40", true, 10,
            null, null);

            // Registered last, so it is the final row in listField and the last field row in both
            // saved files.
            SetAndAdd(shedule, r_address, r_address, g_address,
            FieldsName.тарифы,
            "#", "B", true, 12,
            "#", "01", true, 10,
             "@", "B");
        }

        /// <summary>
        /// Registers the Art-only fields and the ones whose command or reply length differs for
        /// Art. Which energy, power, current and monthly-energy entries appear depends on
        /// counterType and counterVersion. An Art device with version 7, for example, registers no
        /// power, current or energyForMonth entry at all.
        /// </summary>
        private void SetParametersForArtCounter(string r_address, string g_address)
        {
               //тольк для АРТ
            SetAndAdd(dateCreate, r_address, r_address, null,
            FieldsName.дата_выпуска,
            "#", "28", true, 22,
            "#", "27", true, 10,
            null, null);

            SetAndAdd(identity, r_address, r_address, null,
            FieldsName.идентификатор,
            "#", "23", true, 29,
            "#", "22", true, 10,
             null,null);

            SetAndAdd(fieldSerialNumber, r_address, r_address, null,
            FieldsName.заводской_номер,
            "#", "21", true, 17,
            "#", "20", true, 10,
            null,null);

            // Art devices read and write weekend with different commands from Seb devices, but
            // both use group settings "@" with "H".
            SetAndAdd(weekend, r_address, r_address, g_address,
             FieldsName.исключительные_дни,
            "#", "15", true, 15,
            "#", "14", true, 10,
                    "@", "H");

            SetAndAdd(indication, r_address, r_address, null,
            FieldsName.индикация,
            "#", "12", true, 14,
            "#", "11", true, 10,
             null,null);

            SetAndAdd(indicationTime, r_address, r_address, null,
            FieldsName.время_индикации,
            "#", "13", true, 11,
            "#", "^T", true, 9,
            null,null);

             // Type T gets energy with reply length 25, and type NULL gets energyCEO instead. U,
             // V, W, and any other type forced to Art by the constructor, get energy with length
             // 29.
             if (counterType == CounterTypeV.T)
             {
                 SetAndAdd(energy, r_address, null, null,
                 FieldsName.энергия,
                 "#", "18", true, 25,
                 null, null, false, 0,
                 null, null);
             }
              else
             {
                 if (counterType == CounterTypeV.NULL)
                 {
                     SetAndAdd(energyCEO, r_address, null, null,
                     FieldsName.энергия,
                     "#", "E", true, 16,
                     null, null, false, 0,
                     null,null);
                 }
                 else
                 {
                     SetAndAdd(energy, r_address, null, null,
                     FieldsName.энергия,
                     "#", "18", true, 29,
                     null, null, false, 0,
                     null, null);
                 }
              }
             // Versions A and B/D use different commands and reply lengths for power and current;
             // any other version registers neither.
             if (counterVersion == CounterVersion._A)
             {
                 SetAndAdd(power, r_address, null, null,
                 FieldsName.мощность,
                 "#", "1C", true, 41,
                 null, null, false, 0,
                 null, null);
             }
             if (counterVersion == CounterVersion._B || counterVersion == CounterVersion._D)
             {
                 SetAndAdd(power, r_address, null, null,
                 FieldsName.мощность,
                 "#", "36", true, 55,
                 null, null, false, 0,
                 null, null);
             }

             if (counterVersion == CounterVersion._A)
             {
                 SetAndAdd(current, r_address, null, null,
                 FieldsName.вольт_амперы,
                 "#", "=L", true, 44,
                 null, null, false, 0,
                     null, null);
             }
            
             if (counterVersion == CounterVersion._B || counterVersion == CounterVersion._D)
             {
                 SetAndAdd(current, r_address, null, null,
                 FieldsName.вольт_амперы,
                 "#", "37", true, 45,
                 null, null, false, 0,
                 null, null);
             }

                // profile and curProfile are registered for every Art device, whatever the
                // version.
                SetAndAdd(profile, r_address, null, null,
                 FieldsName.профиль_мощности,
                 "#", "1E", true, 30,
                 null, null, false, 0,
                 null, null);

                SetAndAdd(curProfile, r_address, null, null,
               FieldsName.текущий_профиль_мощности,
               "#", "1D", true, 30,
               null, null, false, 0,
               null, null);


                // Command "0B" is used for version A and "2B" for B or D. The reply length is 25
                // for type T and 29 otherwise, the same split as for energy above.
                if (counterType == CounterTypeV.T)
                {
                    if (counterVersion == CounterVersion._A)
                    {
                        SetAndAdd(energyForMonth, r_address, null, null, 
                        FieldsName.энергия_на_начало_месяца,
                        "#", "0B", true, 25,
                        null, null, false, 0,
                        null, null);
                    }
                    if (counterVersion == CounterVersion._B || counterVersion == CounterVersion._D)
                    {
                        SetAndAdd(energyForMonth, r_address, null, null,
                        FieldsName.энергия_на_начало_месяца,
                        "#", "2B", true, 25,
                        null, null, false, 0,
                        null, null);
                    }
                }
                else
                {
                    if (counterVersion == CounterVersion._A)
                    {
                        SetAndAdd(energyForMonth, r_address, null, null,
                        FieldsName.энергия_на_начало_месяца,
                        "#", "0B", true, 29,
                        null, null, false, 0,
                        null, null);
                    }
                    if (counterVersion == CounterVersion._B || counterVersion == CounterVersion._D)
                    {
                        SetAndAdd(energyForMonth, r_address, null, null,
                        FieldsName.энергия_на_начало_месяца,
                        "#", "2B", true, 29,
                        null, null, false, 0,
                        null, null);
                    }
                }

                SetAndAdd(locationDevice, r_address, r_address, null,
                FieldsName.местоположение,
                "#", "26", true, 29,
                "#", "25", true, 10,
                null, null);

                // Read-only; it takes its scale and format from the last column of the matching
                // Coefficient row.
                SetAndAdd(frequency, r_address, null, null,
               FieldsName.частота_сети,
               "#", "1F", true, 13,
               null, null, false, 9,
               null, null);


                // Reply lengths follow enable10Digits: 71 or 59 for energyPhase and 32 or 28 for
                // energyBeginDay, the larger value when it is true.
                if (enable10Digits)
                {
                    SetAndAdd(energyPhase, r_address, null, null,
                   FieldsName.энергия_по_фазам, "#", "45", true, 71,
                   null, null, false, 9,
                   null, null);
                }
                else
                {
                    SetAndAdd(energyPhase, r_address, null, null,
                   FieldsName.энергия_по_фазам, "#", "45", true, 59,
                   null, null, false, 9,
                   null, null);
                }
                if (!enable10Digits)
                {
                    SetAndAdd(energyBeginDay, r_address, null, null,
                     FieldsName.энергия_на_начало_суток, "#", "33", true, 28,
                     null, null, false, 10,
                     null, null);
                }
                else
                {
                    SetAndAdd(energyBeginDay, r_address, null, null,
                     FieldsName.энергия_на_начало_суток, "#", "33", true, 32,
                     null, null, false, 10,
                     null, null);
                } 
               
        }

        /// <summary>
        /// Registers the Seb-specific fields. indication and indicationTime share one read command
        /// and reply length. indication also carries a G_start of "W" with a null group address and
        /// a null G_ symbol.
        /// </summary>
        private void SetParametersForNotArtCounter(string r_address, string g_address)
        {
                //только для не АРТ
                SetAndAdd(indication, r_address, r_address, null, FieldsName.индикация,
                "#", "^S", true, 21,
                "#", "^W", true, 9,
                "W", null);

                SetAndAdd(indicationTime, r_address, r_address, null,
                FieldsName.время_индикации,
                "#", "^S", true, 21,
                "#", "^T", true, 9,
                null,null);

                // For Seb devices, enable10Digits also sets the lengths: energyBeginDay 22 or 20,
                // energy 18 or 16, energyForMonth 19 or 17, the larger value each time when it is
                // true.
                if (!enable10Digits)
                {
                    SetAndAdd(energyBeginDay, r_address, null, null,
                     FieldsName.энергия_на_начало_суток, "#", "30", true, 20,
                     null, null, false, 10,
                     null,null);
                }
                else
                {
                    SetAndAdd(energyBeginDay, r_address, null, null,
                     FieldsName.энергия_на_начало_суток, "#", "30", true, 22,
                     null, null, false, 10,
                     null,null);
                }

                // Reads with a Seb-specific command but writes with the same command as on Art
                // devices.
                SetAndAdd(identity, r_address, r_address, null,
                  FieldsName.идентификатор, "#", "S", true, 20,
                  "#", "22", true, 10,
                 null, null);
                
                if (enable10Digits)
                {
                    SetAndAdd(energy, r_address, null, null,
                    FieldsName.энергия, "#", "E", true, 18,
                    null, null, false, 0, null,null);
                }
                else
                {
                    SetAndAdd(energy, r_address, null, null,
                   FieldsName.энергия, "#", "E", true, 16,
                   null, null, false, 0, null,null);
                }

            // profile is registered for Seb devices as well, but curProfile is not.
            SetAndAdd(profile, r_address, null,null,
                  FieldsName.профиль_мощности, "#", "?", true, 19,
                  null, null, false, 0,
                  null,null);


                if (enable10Digits)
                {
                    SetAndAdd(energyForMonth, r_address, null, null,
                   FieldsName.энергия_на_начало_месяца, "#", "0B", true, 19,
                   null, null, false, 0,
                   null, null);
                }
                else
                {
                    SetAndAdd(energyForMonth, r_address, null, null,
                   FieldsName.энергия_на_начало_месяца, "#", "0B", true, 17,
                   null, null, false, 0,
                   null, null);
                }

            SetAndAdd(weekend, r_address, r_address, g_address,
                 FieldsName.исключительные_дни, 
                 "#", "]R", true, 12,
                 "#", "]W", true, 9,
                 "@", "H");
        }
        
        // залить коэффициенты для каждой версии прибора
        public void SetScaleOnVersion()
        {
            
            //энергия полная макс. print.n - количество разрядов после точки
            //мощность полная тоже
            //энергия и мощность по фазам не определены

            Coefficient(CounterTypeV.H, CounterVersion._6,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01,"N2",//Лимит мощности
                                              1.0,"N0",//Лимит энергии
                                              0.01,"N2"//Фреквенция
                                               );

     // Rows are tried in order, and each applies only when both type and version match; every
     // other row leaves the fields untouched. The H, K, L, P and Q rows are identical, with energy
     // scaled by 0.001 and formatted "N3".
     Coefficient(CounterTypeV.H, CounterVersion._7,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.H, CounterVersion._8,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );


     Coefficient(CounterTypeV.H, CounterVersion._9,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.H, CounterVersion._A,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.H, CounterVersion._D,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );


     // When no row matches, for types G, J, N and NULL or for a missing pair such as K with
     // version 8, every scale and format keeps its previous value.
     Coefficient(CounterTypeV.K, CounterVersion._6,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.K, CounterVersion._7,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );


     Coefficient(CounterTypeV.K, CounterVersion._9,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.K, CounterVersion._A, 
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.L, CounterVersion._6, 
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );                                        
                                    
     Coefficient(CounterTypeV.L, CounterVersion._7, 
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.L, CounterVersion._9, 
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.L, CounterVersion._A,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.Q, CounterVersion._7,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.Q, CounterVersion._9,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.Q, CounterVersion._A,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.Q, CounterVersion._D,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     // Types M and O differ from the rows above only in the energy column, 0.0001 with "N4".
     Coefficient(CounterTypeV.M, CounterVersion._6,
                                              0.0001, "N4",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.M, CounterVersion._7,
                                              0.0001, "N4",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

    Coefficient(CounterTypeV.M, CounterVersion._9,
                                              0.0001, "N4",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

    Coefficient(CounterTypeV.M, CounterVersion._A,
                                            0.0001, "N4",
                                            0.001, "N3",
                                            0.001, "N3",
                                            1.0, "N1",//ток одной фазы
                                            1.0, "N1",//напряжение одной фазы
                                            0.0001, "N4",//импульсы текущего профиля и 
                                            0.01, "N2",//мощность профиля
                                            0.01, "N2",//Лимит мощности
                                            1.0, "N0",//Лимит энергии
                                            0.01, "N2"//Фреквенция
                                             );

     Coefficient(CounterTypeV.O, CounterVersion._6,
                                              0.0001, "N4",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.O, CounterVersion._6,
                                              0.0001, "N4",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.P, CounterVersion._6,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.P, CounterVersion._7,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.P, CounterVersion._9,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );

     Coefficient(CounterTypeV.P, CounterVersion._A,
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.0001, "N4",//импульсы текущего профиля и 
                                              0.01, "N2",//мощность профиля
                                              0.01, "N2",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция
                                               );


     // Type S uses 0.00001 with "N5" for energy and impulses, and 0.001 with "N3" for power,
     // summed power, profile power and the power limit.
     Coefficient(CounterTypeV.S, CounterVersion._6, 0.000010, "N5",//энергия
                                              0.001, "N3",//мощность
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.000010, "N5",//импульсы текущего профиля и 
                                              0.001, "N3",//мощность профиля
                                              0.001, "N3",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция

                                               ); 

     Coefficient(CounterTypeV.S, CounterVersion._7, 0.000010, "N5",//энергия
                                              0.001, "N3",//мощность
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.000010, "N5",//импульсы текущего профиля и 
                                              0.001, "N3",//мощность профиля
                                              0.001, "N3",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция

                                               );
     Coefficient(CounterTypeV.S, CounterVersion._9, 0.000010, "N5",//энергия
                                              0.001, "N3",//мощность
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.000010, "N5",//импульсы текущего профиля и 
                                              0.001, "N3",//мощность профиля
                                              0.001, "N3",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция

                                               );

     Coefficient(CounterTypeV.S, CounterVersion._A, 0.000010, "N5",//энергия
                                              0.001, "N3",//мощность
                                              0.001, "N3",
                                              1.0, "N1",//ток одной фазы
                                              1.0, "N1",//напряжение одной фазы
                                              0.000010, "N5",//импульсы текущего профиля и 
                                              0.001, "N3",//мощность профиля
                                              0.001, "N3",//Лимит мощности
                                              1.0, "N0",//Лимит энергии
                                              0.01, "N2"//Фреквенция

                                               );


     // Types T, U, V and W have rows only for versions A, B and D, the same versions for which
     // power and current are registered. Their version A rows use different factors from the B and
     // D rows, such as 0.00078125 for power here.
     Coefficient(CounterTypeV.T, CounterVersion._A, 0.0010,"N3",
                                              0.00078125,"N4",
                                              0.01, "N5",
                                              0.00003125, "N4",
                                              0.0001953125,"N3",
                                              0.0001, "N4",
                                              0.01, "N2",
                                              0.01, "N2",
                                              1.0,"N0",
                                              0.01, "N2"
                                               );

     Coefficient(CounterTypeV.T, CounterVersion._B, 0.0010,"N3",
                                              0.0010, "N3",
                                              0.001, "N3",
                                              0.001,"N3",
                                              0.001,"N3",
                                              0.0001, "N4",
                                              0.01, "N2",
                                              0.01, "N2",
                                              1.0, "N0",
                                              0.01, "N2"
                                               );                                        

     Coefficient(CounterTypeV.T, CounterVersion._D, 0.0010,"N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.0001, "N4",
                                              0.01, "N2",
                                              0.01, "N2",
                                              1.0, "N0",
                                              0.01, "N2"
                                               );
                                        

     Coefficient(CounterTypeV.U, CounterVersion._A, 0.001, "N3",
                                              0.0005,"N5",
                                              0.0010, "N5",
                                              0.000015625, "N4",
                                              0.0001953125, "N3", 
                                              0.0001, "N4",
                                              0.001, "N2",
                                              0.01, "N2",
                                              1.0, "N0",
                                              0.01, "N2" 
                                               );


     Coefficient(CounterTypeV.U, CounterVersion._B,
                                              0.0001, "N4",
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.0001, "N4",
                                              0.01, "N2",
                                              0.01, "N2",
                                              1.0, "N0",
                                              0.01, "N2"
                                               );                                       

     Coefficient(CounterTypeV.U, CounterVersion._D,
                                              0.0001, "N4",
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.001, "N3",
                                              0.0001, "N4",
                                              0.01, "N2",
                                              0.01, "N2",
                                              1.0, "N0",
                                              0.01, "N2"
                                               );        

     // For each version the V and W rows are identical, and their energy and impulse columns match
     // type S.
     Coefficient(CounterTypeV.V, CounterVersion._A, 0.000010, "N5",
                                              0.000078125, "N4",
                                              0.01, "N5",
                                              0.000003125, "N6",
                                              0.0001953125, "N3",
                                              0.000010, "N5",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N0",
                                              0.01, "N2" 
                                               );                                        


     Coefficient(CounterTypeV.V, CounterVersion._B, 0.000010, "N5",
                                              0.0001, "N4",
                                              0.0001, "N4",
                                              0.0001, "N4",
                                              0.001, "N3",
                                              0.000010, "N5",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N0",
                                              0.01, "N2"
                                               );                                        

     Coefficient(CounterTypeV.V, CounterVersion._D, 0.000010, "N5",
                                              0.0001, "N4",
                                              0.0001, "N4",
                                              0.0001, "N4",
                                              0.001, "N3",
                                              0.000010, "N5",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N0",
                                              0.01, "N2"
                                               );                                        


     Coefficient(CounterTypeV.W, CounterVersion._A, 0.000010, "N5",
                                              0.000078125, "N4",
                                              0.01, "N5",
                                              0.000003125, "N6",
                                              0.0001953125, "N3",
                                              0.000010, "N5",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N0",
                                              0.01, "N2" 
                                               );

     Coefficient(CounterTypeV.W, CounterVersion._B, 0.000010, "N5",
                                              0.0001, "N4",
                                              0.0001, "N4",
                                              0.0001, "N4",
                                              0.001, "N3",
                                              0.000010, "N5",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N0",
                                              0.01, "N2"
                                               );
     Coefficient(CounterTypeV.W, CounterVersion._D, 0.000010, "N5",
                                              0.0001, "N4",
                                              0.0001, "N4",
                                              0.0001, "N4",
                                              0.001, "N3",
                                              0.000010, "N5",
                                              0.001, "N3",
                                              0.001, "N3",
                                              1.0, "N0",
                                              0.01, "N2"
                                               );

        }

        /// <summary>
        /// Applies one row of the table when the device's type and version equal the given pair.
        /// The ten factor and format pairs go, in order, to energy, power, summed power,
        /// current.scale_I, current.scale_V, profile impulses, profile power, power limit, energy
        /// limit and frequency. Returns whether the row applied.
        /// </summary>
        private bool Coefficient(CounterTypeV type, CounterVersion version,
                                              double kE,string fE,
                                              double kPower, string fPower,
                                              double kSumPower, string fSumPower,
                                              double kI, string fI,
                                              double kV, string fV,
                                              double kImpulse, string fImpulse,
                                              double kProfilePower, string fProfilePower,
                                              double kLimitPower, string fLimitPower,
                                              double kLimitEnergy, string fLimitEnergy,
                                              double kFrequency,string fFrequency)
        {
            if (this.counterType == type && this.counterVersion == version)
            {
                // One energy factor feeds all four energy fields, so energyPhase, energy,
                // energyBeginDay and energyForMonth always share scale and format. profile and
                // curProfile likewise share impulse and power settings.
                energyPhase.scale = kE;
                energy.scale = kE;
                energyBeginDay.scale = kE;
                energyForMonth.scale = kE;
                power.scale = kPower;
                power.scaleSum = kSumPower;//мощность суммарная и по фазам не определена(это, правда, по картинкам и руководствам, в документах нет)
                current.scale_I = kI;
                current.scale_V = kV;
                profile.scale_I = kImpulse;
                profile.scale_P = kProfilePower;
                curProfile.scale_I = kImpulse;
                curProfile.scale_P = kProfilePower;
                limitPower.scale = kLimitPower;
                limitPowerOne.scale = kLimitPower;
                limitEnergy.scale = kLimitEnergy;
                frequency.scale = kFrequency;


                // The format strings are standard .NET numeric formats. "N3" prints three decimals
                // with group separators, so 1234.5 becomes "1,234.500" under an English culture.
                energyPhase.format = fE;
                energy.format = fE;
                energyBeginDay.format = fE;
                energyForMonth.format = fE;
                power.format = fPower;
                current.format = fI;
                current.format = fI;
                profile.format_I = fImpulse;
                profile.format_P = fProfilePower;
                curProfile.format_I = fImpulse;
                curProfile.format_P = fProfilePower;
                limitPower.format = fLimitPower;
                limitPowerOne.format = fLimitPower;
                limitEnergy.format = fLimitEnergy;
                frequency.format = fFrequency;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Dumps each registered field's type name, Name and DefaultPack read, write and group
        /// settings as semicolon-separated rows under a fixed header, one row per listField entry
        /// in order. It uses StreamWriter's default UTF-8 encoding, unlike SaveParamsToFile, which
        /// writes code page 1251.
        /// </summary>
        public void SaveParametrsToFile(string FileName)
        {
            try
            {
                StreamWriter file = new StreamWriter(FileName, false);
                string Str = "Type;Name;" +
                            "R_start;R_com_symbol;R_enableAnswer;R_length;" +
                            "W_start;W_com_symbol;W_enableAnswer;W_length;" +
                            "G_start;G_com_symbol;G_enableAnswer;G_length;";

                file.WriteLine(Str);

                for (int i = 0; i < listField.Count; i++)
                {
                    // The first column is the runtime type's full name from GetType().ToString(),
                    // the same form FindType looks up in loaded assemblies. Each row ends with a
                    // semicolon, as the header does.
                    Str = listField[i].GetType().ToString() + ";" +
                    listField[i].Name + ";" +
                    listField[i].DefaultPack.Com_R + ";" +
                    listField[i].DefaultPack.Symbol_R + ";" +
                    listField[i].DefaultPack.EnableAnswer_R + ";" +
                    listField[i].DefaultPack.Length_R + ";" +

                    listField[i].DefaultPack.Com_W + ";" +
                    listField[i].DefaultPack.Symbol_W + ";" +
                    listField[i].DefaultPack.EnableAnswer_W + ";" +
                    listField[i].DefaultPack.Length_W + ";" +

                    listField[i].DefaultPack.Com_G + ";" +
                    listField[i].DefaultPack.Symbol_G + ";" +
                    listField[i].DefaultPack.EnableAnswer_G + ";" +
                    listField[i].DefaultPack.length_G + ";";
                    file.WriteLine(Str);
                }
                file.Close();
            }
            catch (Exception ex)
            {
                NetKernel.Log.Message(NetKernel.LogLevel.Error, "Device::SaveParametrsToFile() error: " + ex.Message);
            }
        }

        //читаем тип прибора
        public static Type FindType(string name)
        {
            // Looks in the shared cache first, then in each assembly loaded into the current
            // AppDomain, and caches the first hit. A name that is not found is not cached, so each
            // later lookup scans the assemblies again. A null name throws inside TryGetValue,
            // which is logged, and null is returned.
            try
            {
                Type loadedType = null;
                if (typeDisctionary.TryGetValue(name, out loadedType))
                {
                    return loadedType;
                }
                Assembly[] assemblys = AppDomain.CurrentDomain.GetAssemblies();
                foreach (Assembly assembly in assemblys)
                {
                    // throwOnError false makes GetType return null instead of throwing when this
                    // assembly lacks the type.
                    loadedType = assembly.GetType(name, false);
                    if (loadedType != null)
                    {
                        typeDisctionary[name] = loadedType;
                        return loadedType;
                    }

                }
            }
            catch (Exception ex)
            {
                NetKernel.Log.Message(NetKernel.LogLevel.Error, "Device::FindType() error: " + ex.Message);
            }
            return null;
        }
        //
        public void ReadFromFile(string FileName)
        {
            // listField is cleared before reading, so the device has no registered fields
            // afterwards until SetParametrs runs again; the first ReadLine skips the header row
            // that SaveParametrsToFile writes.
            try
            {
                listField.Clear();
                StreamReader file = new StreamReader(FileName);
                string Str = file.ReadLine(); 
                while (!file.EndOfStream)
                {
                    Str = file.ReadLine();
                    string[] Array = Str.Split(new char[] { ';' });

                    Type type = FindType(Array[0]);
                }
                file.Close();

                SaveParametrsToFile("TestFromRead.csv");
            }
            catch (Exception ex)
            {
                NetKernel.Log.Message(NetKernel.LogLevel.Error, "Device::ReadFromFile() error: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads write values from a file made by SaveParamsToFile. Each line holds a field name
        /// followed by its values, separated by semicolons, and the values are appended to the
        /// matching field's ListValueWrite. Returns false when the file is missing, when the first
        /// line differs from FileParamsDataVersion, or when any exception occurs; the loaded tariff
        /// values are applied only on success.
        /// </summary>
        public  bool ReadParamsFromFile(string filename)
        {
            bool result = false;
            try
            {
                // A missing file returns false without logging.
                if (File.Exists(filename))
                {
                    // Code page 1251 must match the encoding SaveParamsToFile uses; otherwise the
                    // Cyrillic field names no longer equal the FieldsName text and those lines add
                    // nothing.
                    Encoding enc = Encoding.GetEncoding(1251);
                    using (StreamReader file = new StreamReader(filename,enc)) 
                    {
                        string d = file.ReadLine();
                        // The null check covers an empty file, and a file with any other first
                        // line is rejected here.
                        if (d != null && d == FileParamsDataVersion)
                        {
                            //контроль на версию файла данных
                            //удалим все записанные данные
                            for (int i = 0; i < listField.Count; i++)
                            {
                                // Old write values are cleared only after the version line passes,
                                // so a rejected file leaves them intact.
                                listField[i].ClearValueFromWrite();
                            }

                            // A blank line splits into a single element and is skipped by the
                            // length check below.
                            while (!file.EndOfStream)
                            {
                                string s = file.ReadLine();
                                if (s != null)
                                {
                                    string[] Array = s.Split(new char[] { ';' });
                                    if (Array.Length > 1)
                                    {
                                        string fieldName = Array[0]; //имя записываемого поля
                                        // For example, "тарифы;01;02" gives fieldName тарифы and
                                        // the values "01" and "02". A value that itself contains a
                                        // semicolon cannot survive the round trip, because it
                                        // splits into two.
                                        string[] valuesValue = new string[Array.Length-1]; //значения
                                        System.Array.Copy(Array, 1, valuesValue, 0, valuesValue.Length);
                                        
                                        int i = 0;
                                        bool exitFromLoop = false;
                                        // Only the first registered field with that name receives
                                        // the values, and a repeated line for the same name
                                        // appends to them rather than replacing them.
                                        for (; i < listField.Count && exitFromLoop == false; i++)
                                        {
                                            if (fieldName == listField[i].Name.ToString())
                                            {
                                                listField[i].ListValueWrite.AddRange(valuesValue);
                                                exitFromLoop = true;                                                
                                            }
                                        }
                                        // The tariff-assignment flag line has no registered field.
                                        // Convert.ToBoolean accepts "True" or "False" in any case;
                                        // other text throws FormatException, which ends the load
                                        // with false after the earlier lines are already stored.
                                        if(fieldName == FieldsName.разрешить_переназначение_тарифов.ToString())
                                        {
                                            this.enableTarifAssignment = Convert.ToBoolean(valuesValue[0]);
                                        }
                                        
                                    }
                                }
                            }
                            result = true;
                        }
                        else
                        {
                            result = false;
                             // Thrown so that the catch below logs the mismatch.
                             throw new Exception("Файл данных имеет другой формат");
                        }
                    }
                }               
            }
            catch (Exception ex)
            {
                NetKernel.Log.Message(NetKernel.LogLevel.Error, "Device::ReadParamsFromFile() error: " + ex.Message);
                result =  false;
            }

            // Runs outside the try block, so an exception from ApplyDownloadDataToDevice reaches
            // the caller instead of being logged.
            if(result)
            {
                ApplyDownloadDataToDevice();
            }

            return result;
        }

        /// <summary>
        /// Turns the loaded write values into tariff state, then has shedule recompute and has
        /// shedule and weekend refill their data; missing values fall back to TarifPlan.Full and
        /// "E4".
        /// </summary>
        private void ApplyDownloadDataToDevice()
        {
            //применить загруженные данные к прибору
            TarifPlan t = TarifPlan.Full;
            string a = "E4";
            //если в файле загрузки задан тарифный план
            if (tarifAreaPlan.ListValueWrite.Count > 0)
            {
                //применим
                string d = tarifAreaPlan.ListValueWrite[0];
                // Only the first element of ListValueWrite is examined, and only "00", "01" and
                // "02" are recognised; any other value keeps TarifPlan.Full.
                if (d == "00")
                {
                    t = TarifPlan.Full;
                }
                if (d == "01")
                {
                    t = TarifPlan.DayOfWeek;
                }
                if (d == "02")
                {
                    t = TarifPlan.OneDay;
                }
            }
            if (tarifChange.ListValueWrite.Count > 0)
            {
                a = tarifChange.ListValueWrite[0];
            }
            else
            {
                // If the file holds no assignment value, reassignment is switched off even when
                // the flag line said True.
                this.enableTarifAssignment = false;
            }
            // Pushes plan, assignment and flag into shedule before CalculateRevisedTarif and
            // FillData run on it.
            ApplyTarifsChange(this.enableTarifAssignment, a, t);  
            
            //пересчитать данные
            this.shedule.CalculateRevisedTarif();

            //перезаполним данные к чтению
            this.shedule.FillData();
            this.weekend.FillData();
        }

        /// <summary>
        /// Stores all three tariff settings and copies them into shedule and tarifAreaPlan. It
        /// writes the backing fields directly, because assigning through the properties would make
        /// each setter call this method again.
        /// </summary>
        public void ApplyTarifsChange(bool isChange, string value, TarifPlan plan)
        {
            this.enableTarifAssignment = isChange;
            this.tarifAssignment = value;
            this.tarifplan = plan;            
            this.shedule.Tarifplan = this.tarifplan;
            this.shedule.EnableTarifAssignment = this.enableTarifAssignment;
            this.shedule.TarifAssignment = this.tarifAssignment;
            this.tarifAreaPlan.Tarifplan = this.tarifplan;
        }

        /// <summary>
        /// Joins the values with semicolons: ["a", "b", "c"] gives "a;b;c", ["a"] gives "a", and
        /// null or empty input gives null rather than an empty string.
        /// </summary>
        public string ConvertArrayStringToStr(string[] s)
        {
            string sValue = null;
            if (s != null && s.Length > 0)
            {
                sValue = s[0];
                for (int i = 1; i < s.Length; i++)
                {
                    sValue += ";" + s[i];
                }
            }
            return sValue;
        }

        /// <summary>
        /// Writes the version line, then one line for each registered field that has write values,
        /// then the tariff-assignment flag line, in code page 1251 for ReadParamsFromFile. Fields
        /// without write values are left out, so loading the file leaves them cleared.
        /// </summary>
        public void SaveParamsToFile(string filename)
        {
            try
            {
                //перезапишем данные для записи из различных структур
                this.shedule.FillWriteData();
                // shedule and weekend first rebuild their write values from their own data.
                // weekend is given the class from IsART, which also fixes the class if it is still
                // notSet.
                this.weekend.FillWriteData(IsART());
                //создадим файл
                Encoding enc = Encoding.GetEncoding(1251);
                StreamWriter file = new StreamWriter(filename, false, enc);
                //запишем версию файла данных
                file.WriteLine(FileParamsDataVersion);
                //
                string s = null;
                for (int i = 0; i < listField.Count; i++)
                {
                    if (this.listField[i].ListValueWrite.Count > 0)
                    {
                        s = this.listField[i].Name+";"+this.ConvertArrayStringToStr(this.listField[i].ListValueWrite.ToArray());
                        file.WriteLine(s);
                    }
                }
                // Concatenating a bool writes "True" or "False", which Convert.ToBoolean reads
                // back.
                s = FieldsName.разрешить_переназначение_тарифов + ";" + this.enableTarifAssignment;
                file.WriteLine(s);
                file.Close();
            }
            catch (Exception ex)
            {
                NetKernel.Log.Message(NetKernel.LogLevel.Error, "Device::SaveParamsToFile() error: " + ex.Message);
            }
        }
        /// <summary>
        /// Writes a code page 1251 CSV: column titles, one device row, a blank line, a section
        /// title, a column header and one row per profile entry. Any exception is logged and
        /// swallowed.
        /// </summary>
        public void SaveProfileToCSVFile(string fileName)
        {
            try
            {
                Encoding enc = Encoding.GetEncoding(1251);
                StreamWriter file = new StreamWriter(fileName, false, enc);
                string d = "Счетчик;Заводской номер;Версия";
                file.WriteLine(d);
                // The version column is the type name directly followed by CounterVersionToStr, so
                // type H with version _A gives "HA".
                d = deviceName + ";" + this.SerialNumber + ";" + this.CounterType + this.CounterVersionToStr;
                file.WriteLine(d);




                file.WriteLine();
                file.WriteLine("Профиль мощности");
                d = "Дата;Время;Нарастающий итог Актив;Нарастающий итог Реактив;Мощность Актив;Мощность Реактив";
                file.WriteLine(d);
               

                for (int i = 0; i < this.profile.List.Count; i++)
                {
                    // The "/" in the date format is the culture's date separator, so another
                    // character may appear, and times use the 24-hour "HH:mm". Impulse and power
                    // values use profile.format_I and format_P, which the matching Coefficient row
                    // sets.
                    d = this.profile.List[i].Time.ToString("yyyy/MM/dd") + ";" +
                    this.profile.List[i].Time.ToString("HH:mm") + ";" +
                    this.profile.List[i].ImpulseA.ToString(profile.format_I) + ";" +
                    this.profile.List[i].ImpulseR.ToString(profile.format_I) + ";" +
                    this.profile.List[i].PowerA.ToString(profile.format_P) + ";" +
                    this.profile.List[i].PowerR.ToString(profile.format_P);
                    file.WriteLine(d);
                }
                file.Close();
            }
           catch(Exception ex)
            {
                NetKernel.Log.Message(NetKernel.LogLevel.Error, "Device::SaveProfileToCSVFile() error " + ex.Message);
            }
        }

        /// <summary>
        /// Marks every journal as changed; keep this list in step with the sixteen journal fields
        /// and their IndexJournal numbers.
        /// </summary>
        public void ReLoadJournal()
        {
            journal_0.IsChange = true;
            journal_1.IsChange = true;
            journal_2.IsChange = true;
            journal_3.IsChange = true;
            journal_4.IsChange = true;
            journal_5.IsChange = true;
            journal_6.IsChange = true;
            journal_7.IsChange = true;
            journal_8.IsChange = true;
            journal_9.IsChange = true;
            journal_10.IsChange = true;
            journal_11.IsChange = true;
            journal_12.IsChange = true;
            journal_13.IsChange = true;
            journal_14.IsChange = true;
            journal_15.IsChange = true;
        }

        //для учета по типу тарифов
        #region Для учета по типу тарифов

        private EMT[] usingEnergy = new EMT[4];
        /// <summary>
        /// Holds one EMT per tariff 1 to 4, at indexes 0 to 3. The entries stay null until
        /// SetParametrs reaches CreateUsingEnergy, which builds them with energy.format after
        /// SetScaleOnVersion has set it; CalculateUsingEnergy needs them in place.
        /// </summary>
        public EMT[] UsingEnergy
        {
            get
            {
                return this.usingEnergy;
            }
        }
        //
        private void CreateUsingEnergy()
        {
            //
            usingEnergy[0] = new EMT(1, this.energy.format); //
            usingEnergy[1] = new EMT(2, this.energy.format);
            usingEnergy[2] = new EMT(3, this.energy.format);
            usingEnergy[3] = new EMT(4, this.energy.format);
        }

        /// <summary>
        /// Fills each tariff's usingEnergy slots from values already read. Slot 0 takes the current
        /// totals, and begin-of-day readings are subtracted and stored. When monthly data was read,
        /// slot 3 takes the current totals again and the month readings turn consecutive slots into
        /// differences. Nothing happens when energy has no entries.
        /// </summary>
        public void CalculateUsingEnergy()
        {
            if (this.energy.ListEnergy.Count > 0)
            {
                // At most the first four energy entries are used, one per tariff entry.
                int count = this.energy.ListEnergy.Count;
                //
                if (count > 4)
                    count = 4; 
                
                //
                for (int i = 0; i < count; i++)
                {
                    EM em = this.energy.ListEnergy[i];
                    // em.Tarif must be 1 to 4; any other value indexes outside usingEnergy and
                    // throws IndexOutOfRangeException.
                    int k = em.Tarif - 1; //на один меньше. Индексация с нуля
                    // Every tariff's slot 0 gets the same timestamp, energy.DateTime.
                    this.usingEnergy[k].usingEnergy[0].Date = this.energy.DateTime;//+
                    this.usingEnergy[k].usingEnergy[0].Active = em.Active;//+ 
                    this.usingEnergy[k].usingEnergy[0].Reactive = em.Reactive;//+
                    this.usingEnergy[k].usingEnergy[0].Result = em.Result;//
                }
                //

                if (this.energyBeginDay.ListEnergy.Count > 0)
                {
                    for (int i = 0; i < this.energyBeginDay.ListEnergy.Count; i++)
                    {
                        // Each begin-of-day entry is subtracted from the slot at its own Index and
                        // then stored in the next slot. With Index 0, a total of 1500 and a
                        // begin-of-day value of 1420, slot 0 becomes 80 and slot 1 holds 1420.
                        EM em = this.energyBeginDay.ListEnergy[i];
                        int k = em.Tarif;
                        double energy = this.usingEnergy[k].usingEnergy[em.Index].Active;
                        this.usingEnergy[k].usingEnergy[em.Index].Active = energy - em.Active;
                        double reactiveEnergy = this.usingEnergy[k].usingEnergy[em.Index].Reactive;
                        this.usingEnergy[k].usingEnergy[em.Index].Reactive = reactiveEnergy - em.Reactive;

                        DateTime energy_Beginday_date = em.Date;
                        // DateTime.MinValue marks a missing date. AddDays(-1) on it would throw
                        // ArgumentOutOfRangeException, so the slot's date is left as it was.
                        if (energy_Beginday_date != DateTime.MinValue)
                        { 
                         this.usingEnergy[k].usingEnergy[em.Index + 1].Date = energy_Beginday_date.AddDays(-1);
                        }

                        this.usingEnergy[k].usingEnergy[em.Index + 1].Active = em.Active;
                        this.usingEnergy[k].usingEnergy[em.Index + 1].Reactive = em.Reactive;
                        this.usingEnergy[k].usingEnergy[em.Index + 1].Result = em.Result;

                    }
                }

                // The monthly part runs only when energyForMonth reports read data, and it reuses
                // the same capped count of current entries.
                if (this.energyForMonth.CountRead > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        EM em = this.energy.ListEnergy[i];
                        int k = em.Tarif -1; //на один меньше. Индексация с нуля
                        // Slot 3 is reset to the current totals so that the first month can be
                        // subtracted from it in the loop below.
                        this.usingEnergy[k].usingEnergy[3].Date = this.energy.DateTime;//+
                        this.usingEnergy[k].usingEnergy[3].Active = em.Active;//+ 
                        this.usingEnergy[k].usingEnergy[3].Reactive = em.Reactive;//+
                        this.usingEnergy[k].usingEnergy[3].Result = em.Result;//
                    }

                    for (int i = 0; i < this.energyForMonth.MonthEnergies.Length; i++)
                    {
                        EnergyForMonth.MonthEnergy monthEnergy= this.energyForMonth.MonthEnergies[i];
                        if (monthEnergy != null)
                        {
                            for (int j = 0; j < monthEnergy.EnergyM.Count; j++)
                            {
                                EM em = monthEnergy.EnergyM[j];
                                int k = em.Tarif - 1;//вычитаем энергию на начало месяца по тарифам

                                // Month i is stored in slot i + 4 and subtracted from slot i + 3,
                                // and the loop must run in ascending order for this to work. With
                                // a total of 1500, month 0 at 1200 and month 1 at 1000, slot 3
                                // becomes 300 and slot 4 becomes 200, while slot 5 holds 1000
                                // until month 2 is subtracted.
                                int index = i + 4;
                                // The first month is also subtracted from slot 2.
                                if (i == 0)
                                {
                                    //
                                    double energy = this.usingEnergy[k].usingEnergy[2].Active;
                                    this.usingEnergy[k].usingEnergy[2].Active = energy - em.Active;
                                    double reactiveEnergy = this.usingEnergy[k].usingEnergy[2].Reactive;
                                    this.usingEnergy[k].usingEnergy[2].Reactive = reactiveEnergy - em.Reactive;
                                }

                                // Storing needs index below the slot count, while subtracting also
                                // runs when index equals it, so a month one past the last slot
                                // still reduces the last slot.
                                if (index < usingEnergy[0].usingEnergy.Count)
                                {
                                    DateTime d = em.Date;
                                    if (d != DateTime.MinValue)
                                        this.usingEnergy[k].usingEnergy[index].Date = d.AddDays(-1);
                                    this.usingEnergy[k].usingEnergy[index].Active = em.Active;
                                    this.usingEnergy[k].usingEnergy[index].Reactive = em.Reactive;
                                    this.usingEnergy[k].usingEnergy[index].Result = em.Result;
                                }

                                if (index <= usingEnergy[0].usingEnergy.Count)
                                {
                                    //
                                    double energy = this.usingEnergy[k].usingEnergy[index - 1].Active;
                                    this.usingEnergy[k].usingEnergy[index - 1].Active = energy - em.Active;
                                    double reactiveEnergy = this.usingEnergy[k].usingEnergy[index - 1].Reactive;
                                    this.usingEnergy[k].usingEnergy[index - 1].Reactive = reactiveEnergy - em.Reactive;
                                }

                              



                            }//for (int j = 0; j < monthEnergy.EnergyM.Count; j++)

                        }//if (monthEnergy != null)

                    }//for (int i = 0; i < this.energyForMonth.MonthEnergies.Length; i++)

                }//if (this.energyForMonth.CountRead > 0)
            }//if (this.energy.Count > 0)
        }

        #endregion       
        //--------------------------------------------------------------
        public static string[] NameDevices = new string[] {"PCH-3ART.07.132",
                    "PCH-3ART.07.132.1",
                    "PCH-3ART.07.132.2",
                    "PCH-3ART.07.132.3",
                    "PCH-3ART.07.132.4",

                    "PCH-3ART.07.632",
                    "PCH-3ART.07.632.1",

                    //ART-03 v.D
                    "PCH-3ART.07D.132",
                    "PCH-3ART.07D.132.1",
                    "PCH-3ART.07D.132.2",
                    "PCH-3ART.07D.132.3",
                    "PCH-3ART.07D.132.4",
                    "PCH-3ART.07D.132/B",
                    "PCH-3ART.07D.132.1/B",
                    "PCH-3ART.07D.132.2/B",
                    "PCH-3ART.07D.132.3/B",
                    "PCH-3ART.07D.132.4/B",


                    //СЕО - 1.15 В
                    "PCH-3ART.07.132/C",
                    "PCH-3ART.07.132.1/C",
                    "PCH-3ART.07.132.2/C",
                    "PCH-3ART.07.132.3/C",
                    "PCH-3ART.07.132.4/C",
                    //СЕО - 1.15D v1.3
	                "CEO-1.15D.202",
                    "CEO-1.15D.222",
                    "CEO-1.15D.202.1",
                    "CEO-1.15D.222.1",
                    "CEO-1.15D.802",
                    "CEO-1.15D.822",
                    };
        /// <summary>
        /// Static cache shared by all Device instances; only FindType fills it, and entries are
        /// never removed.
        /// </summary>
        static readonly Dictionary<string, Type> typeDisctionary = new Dictionary<string, Type>();
    }
}
