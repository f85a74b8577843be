/*
 * Enumerations that describe meters: type and version codes, the data source, the device class and
 * the kind of change made to the device list.
 */
namespace GALMEZA.Counter
{
    /// <summary>
    /// Тип счетчика.
    /// </summary>
    public enum CounterTypeV
    {
        /// <summary>
        /// Zero stands for an undefined type; NULL is the last value, 16.
        /// </summary>
        _Неопр = 0,
        H = 1,
        G = 2,
        J = 3,
        K = 4,
        L = 5,
        M = 6,
        N = 7,
        O = 8,
        P = 9,
        Q = 10,
        S = 11,
        T = 12,
        W = 13,
        U = 14,
        V = 15,
        NULL = 16,
    }

    /// <summary>
    /// Версия счетчика.
    /// </summary>
    public enum CounterVersion
    {
        /// <summary>
        /// Zero stands for an undefined version.
        /// </summary>
        _Неопр = 0,
        _A = 1,
        _B = 2,
        _D = 3,
        _0 = 4,
        _1 = 5,
        _2 = 6,
        _3 = 7,
        _4 = 8,
        _5 = 9,
        _6 = 10,
        _7 = 11,
        _8 = 12,
        _9 = 13,
    }

    /// <summary>
    /// Источник данных.
    /// </summary>
    public enum DataSource
    {
        Template = 0,
        File = 1,
        User = 2,
    }

    /// <summary>
    /// Класс прибора.
    /// </summary>
    public enum DeviceClass
    {
        notSet = 0,
        /// <summary>
        /// Art and Seb are the classes of the two template devices built in ControlDevice.
        /// </summary>
        Art = 1,
        Seb = 2,
    }

    /// <summary>
    /// Изменение прибора в списке.
    /// </summary>
    public enum DeviceState
    {
        /// <summary>
        /// Passed with the device to DelegateDeviceChange handlers.
        /// </summary>
        Add = 0,
        Delete = 1,
        NewAdress = 2,
        Modif = 3,
    }
}
