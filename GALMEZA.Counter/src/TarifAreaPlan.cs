/*
 * Reads which kind of tariff plan a meter uses and exposes it both as a TarifPlan value and as
 * display text in ResultPlan. Read clears ResultPlan to null until Computing sets it.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
/// <summary>
/// Тарифный план
/// </summary>
public class TarifAreaPlan : Field
{
	private TarifPlan tarifplan ;
	private string resultPlan ;

	#region Свойства
	public string ResultPlan
	{
		get { return this.resultPlan ; }
	}

	public TarifPlan Tarifplan
	{
		get { return this.tarifplan ; }
		set { this.tarifplan = value ; }
	}
	#endregion

	#region Обработка ответа счетчика
	public override void Computing()
	{
		base.Computing();
		try{
		if(this.EnableRead == true)
		{
			// The default text is set first. A code other than "00", "01" or "02" keeps this text
			// while tarifplan keeps its earlier value. The raw two-character code from index 6 is
			// still added.
			resultPlan = "На 12 месяцев 8 дней" ;
			if(this.Result == StatesResult.Правильный)
			{
				string b = Answer.Substring(6, 2) ;
				if(b == "00")
				{
					tarifplan = TarifPlan.Full ;
					resultPlan = "На 12 месяцев 8 дней" ;
				}
				if(b == "01")
				{
					tarifplan = TarifPlan.DayOfWeek ;
					resultPlan = "Единое по дням недели" ;
				}
				if(b == "02")
				{
					tarifplan = TarifPlan.OneDay ;
					resultPlan = "Единое по одному дню" ;
				}
				AddValueToRead(b);
			}else{
				AddValueToRead( NetKernel.ResultToString(Result) );
				// A failed read falls back to the full plan, with the result text put in front of
				// its description.
				tarifplan = TarifPlan.Full ;
				resultPlan = NetKernel.ResultToString(Result) + "  На 12 месяцев 8 дней" ;
			}
		}
		}catch(Exception ex)
		{
			Log.Message(LogLevel.Error, "TarifAreaPlan::Computing() error: " + ex.Message) ;
		}
	}
	#endregion

	#region Чтение и запись данных
	public override void Read()
	{
		resultPlan = null ;
		base.Read();

		this.CountIsReading = 1 ;
		AddPacs(DefaultPack);
	}

	/// <param name="data">Передаваемые данные в методе записи</param>
	public override void Write(string data)
	{
		base.Write(data);
		AddPacs(DefaultPack);

		CountWriteCommands++ ;
	}

	public override void WriteGroup(string data)
	{
		base.WriteGroup(data);
		AddPacs(DefaultPack);

		CountWriteCommands++ ;
	}
	#endregion
}
}
