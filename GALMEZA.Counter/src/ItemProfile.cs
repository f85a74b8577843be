/*
 * Holds one profile record: its end time, a start time 30 minutes earlier, impulse and power
 * values for active and reactive energy, and the read result. The Result_ properties give display
 * text, formatting a value with the stored format only when the result is correct and returning
 * "-" otherwise. All values are set in the constructor; only Index has no setter.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{ 
public sealed class ItemProfile
{
    private DateTime time = DateTime.MinValue;
    /// <summary>
    /// Start of the interval; the constructor sets it 30 minutes before time.
    /// </summary>
    private DateTime lasttime = DateTime.MinValue;
    private Int32 index;
    private double impulseA;
    private double powerA;
    private double impulseR;
    private double powerR;
    private StatesResult result;
    private string fi;
    private string fp;

    #region свойства
    public DateTime Time
    {
        get { return time; }
        set { time = value; }
    }

    public DateTime Lasttime
    {
        get { return lasttime; }
        set { lasttime = value; }
    }

    public Double ImpulseA
    {
        get { return impulseA; }
        set { impulseA = value; }
    }

    public Double PowerA
    {
        get { return powerA; }
        set { powerA = value; }
    }

    public Double ImpulseR
    {
        get { return impulseR; }
        set { impulseR = value; }
    }

    public Double PowerR
    {
        get { return powerR; }
        set { powerR = value; }
    }

    /// <summary>
    /// Uses the impulse format; any result other than correct shows "-".
    /// </summary>
    public String Result_ImpulseA
    {
        get
        {
            if (result == StatesResult.Правильный)
            {
                return impulseA.ToString(fi);
            }
            return "-";
        }
    }

    /// <summary>
    /// Uses the power format given to the constructor.
    /// </summary>
    public String Result_PowerA
    {
        get
        {
            if (result == StatesResult.Правильный)
            {
                return powerA.ToString(fp);
            }

            return "-";
        }
    }

    public String Result_ImpulseR
    {
        get
        {
            if (result == StatesResult.Правильный)
            {
                return impulseR.ToString(fi);
            }
            return "-";
        }
    }

    public String Result_PowerR
    {
        get
        {
            if (result == StatesResult.Правильный)
            {
                return powerR.ToString(fp);
            }

            return "-";
        }
    }

    /// <summary>
    /// Read-only; only the constructor sets it.
    /// </summary>
    public Int32 Index
    {
        get
        {
            return index;
        }
    }

    public StatesResult Result
    {
        get
        {
            return result;
        }
        set
        {
            result = value;
        }
    }

    #endregion

    /// <summary>
    /// Invalid date parts make the DateTime constructor throw. Example: hour 12, minutes 30 gives
    /// time 12:30 and lasttime 12:00; seconds are always 0.
    /// </summary>
    public ItemProfile(Int32 year, Int32 month, Int32 day, Int32 hour, Int32 minutes,
    Int32 index, Double impulseA, Double powerA, Double impulseR, Double powerR, StatesResult result, string formatI, string formatP)
    {
        time = new DateTime(year, month, day, hour, minutes, 0);
        lasttime = time;
        lasttime = lasttime.AddMinutes(-30);
        this.result = result;
        this.index = index;
        this.impulseA = impulseA;
        this.powerA = powerA;
        this.impulseR = impulseR;
        this.powerR = powerR;
        this.result = result;
        this.fi = formatI;
        this.fp = formatP;
    }
}
}
