/*
 * Reads one numeric energy limit from a meter and writes it back as a prefixed value. Read queues
 * the default packet and expects one value. Computing parses four decimal digits from the answer,
 * scales and formats them, and keeps the raw digits for CompareReadAndWrite.
 */
using System;
using System.Collections.Generic;

using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
/// <summary>
/// Суммарная энергия
/// </summary>
public class LimitEnergy : Field
{
	#region Свойства
	public string format ;
	public double scale = 1.0 ;
    private string kk = "00";
    public string KK
    {
        set { kk = value; }
    }
    #endregion

	#region Обработка ответа счетчика
    string answStr = "";

    public override void Computing()
	{
		base.Computing();
			try{
					if(this.EnableRead == true)
					{
						if(this.Result == StatesResult.Правильный )
						{
							// The value is the four characters from index 5, read as decimal:
							// "0125" with scale 0.1 gives 12.5. Non-digits add 0 and mark the
							// result wrong. An answer that is too short throws, and the error is
							// only logged.
							string b = Answer.Substring(5, 4);
							answStr = b;
							int itemp = 0;
							double d = 0.0;
							if(Int32.TryParse(b, out itemp))
							{
								d = itemp *scale ;
							}
							else
							{
								d = 0.0;
								Result = StatesResult.Неправильный;
							}
							AddValueToRead(d.ToString(format));
						}
					}
				}catch(Exception ex)
				{
					Log.Message(LogLevel.Error, "LimitEnergy::Computing() error: " + ex.Message) ;
				}
	}

    #endregion

    #region Чтение и запись данных

    public override void Read()
    {
        CountIsReading = 1;
        base.Read();

        AddPacs(DefaultPack);
    }

    /// <param name="data">Передаваемые данные в методе записи</param>
    public override void Write(string data)
    {
        base.Write(data);

        if (kk == null) kk = "00";
        // Data is kk followed by the first write value, so kk "01" and "0250" give "010250". A
        // null kk falls back to "00".
        DefaultPack.Data =  kk + ListValueWrite[0];
        AddPacs(DefaultPack);

        CountWriteCommands++;
    }

    /// <param name="data">Передаваемые данные в методе записи</param>
    public override void WriteGroup(string data)
    {
        base.WriteGroup(data);

        if (kk == null) kk = "00";
        DefaultPack.Data = kk + ListValueWrite[0];

        AddPacs(DefaultPack);

        CountWriteCommands++;
    }

    /// <summary>
    /// Метод сравнения считанной величины с образцом
    /// </summary>
    public override bool CompareReadAndWrite(List<string> obrazec)
    {
        // Until the read count reaches CountIsReading the test counts as running and false is
        // returned. After that the raw digits are compared as text with obrazec[0], which must
        // exist.
        if (CountIsReading == ListValueRead.Count)
        {
            IsProgressTest = false;
            if (answStr == obrazec[0])
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        else
        {
            IsProgressTest = true;
            return false;
        }
    }
    #endregion


}
}
