/*
 * Declares delegate signatures that hand a view object or a Device, with zero to two int indices,
 * to a handler, plus small enums for speed mode, data set, tariff type and plan, phase sign and
 * phase.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter {
    /// <summary>
    /// Дополнительные структуры для работы и методы интерфейса
    /// </summary>

    public delegate void InvokeViewObjectIndex2(object f, int index, int index2);
    public delegate void InvokeViewObjectIndex(object f, int index);
    public delegate void InvokeViewDeviceIndex(Device device, int index);
    public delegate void InvokeViewDevice(Device device);
    public delegate void InvokeDelegateDraw();

    public enum ModSpeed { No_cheange, Cheange, CheangeAndReturn }
    public enum NameData { NiNo2T, Moskow3T }
    public enum TarifType { Multi, OneFor1, OneFor4 }
    public enum PhaseSign { Positive, Negative }
    public enum TarifPlan { Full, DayOfWeek, OneDay }
    /// <summary>
    /// Numbering starts at 1, so B is 2 and C is 3; casting 0 to PhaseType yields no named member.
    /// </summary>
    public enum PhaseType { A = 1, B, C }
    public delegate void OnEvent();
}
