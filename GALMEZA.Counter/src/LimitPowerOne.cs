/*
 * Reads and writes a single power limit. Computing parses four decimal digits from the answer,
 * scales and formats them, and keeps the raw digits in answStr for CompareReadAndWrite. Read,
 * Write and WriteGroup clear answStr first, so a comparison never matches an earlier answer.
 */
using System;
using System.Collections.Generic;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
/// <summary>
/// Лимит мощности
/// </summary>
public class LimitPowerOne : Field
{
	#region Свойства
    public string KK
    {
        set { kk = value; }
    }
	public string format ;
	public double scale = 1.0 ;

    private string kk = "00";
    private string answStr = "";
    #endregion

	#region Обработка ответа счетчика
	public override void Computing()
		{
			base.Computing();
				try{
						if(this.EnableRead == true)
						{
							if(this.Result == StatesResult.Правильный)
							{
                                int length = 4;

								string b = Answer.Substring(5, length);
                                // The kept text depends on the meter type: ART keeps all four
                                // digits, other meters only the first three. So "1234" is kept as
                                // "1234" or "123", while the numeric value always uses all four
                                // digits.
                                if (IsART())
                                    answStr = b;
                                else
                                    answStr = b.Substring(0, 3);

								int itemp = 0;
								double d = 0.0;
								if(Int32.TryParse(b, out itemp))
								{
									d = itemp * scale ;

								}else{
									d = 0.0;
									Result = StatesResult.Неправильный ;
								}
								AddValueToRead(d.ToString(format));
							}
						}
					}catch(Exception ex)
					{
						Log.Message(LogLevel.Error, "LimitPowerOne::Computing() error: " + ex.Message) ;
					}
		}

   public override bool CompareReadAndWrite(List<string> obrazec)
    {
        // Reports the test as running and returns false until the read count reaches
        // CountIsReading. Then it compares the kept text with obrazec[0].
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

	#region Чтение и запись данных
	public override void Read()
	{
		answStr = "";

		CountIsReading = 1 ;
		base.Read();

		AddPacs(DefaultPack);
	}

	/// <param name="data">Передаваемые данные в методе записи</param>
	public override void Write(string data)
	{
        answStr = "";
		base.Write(data);
        if (kk == null) kk = "00";
        // Data is kk followed by the first write value; kk falls back to "00" if it was set to
        // null.
        DefaultPack.Data = kk + ListValueWrite[0];
        AddPacs(DefaultPack);

		CountWriteCommands++ ;
	}

	/// <param name="data">Передаваемые данные в методе записи</param>
    public override void WriteGroup(string data)
    {
        answStr = "";
        base.WriteGroup(data);
        if (kk == null) kk = "00";
        DefaultPack.Data = kk + ListValueWrite[0];

        AddPacs(DefaultPack);

        CountWriteCommands++;
    }
	#endregion
}
}
