/*
 * Reads four numeric power limits from one meter answer, and writes by sending the default packet
 * as the base class prepared it. Read expects four values, matching the four groups Computing
 * adds.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
public class LimitPower : Field
{
	#region Свойства
	public string format ;
	public double scale = 1.0 ;
	
	#endregion

	#region Чтение и запись данных
	public override void Read()
	{
		base.Read();

		this.CountIsReading = 4 ;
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

	#region Обработка ответа счетчика
	public override void Computing()
	{
		base.Computing();
		try{
				// Only an answer of exactly 24 characters is decoded; any other length adds no
				// values.
				if(this.EnableRead == true && this.Result == StatesResult.Правильный && Answer.Length == 24)
				{
					// The 16 characters from index 5 are four 4-digit decimal groups, each scaled
					// on its own: "0010002000300040" with scale 1 gives 10, 20, 30 and 40. A group
					// with non-digits adds 0 and marks the result wrong, but the groups after it
					// are still read.
					string b = Answer.Substring(5, 16);
					int itemp = 0;
					double d = 0.0;
					if(Int32.TryParse(b.Substring(0, 4), out itemp))
					{
						d = itemp * this.scale ;

					}else{
						d = 0.0;
						Result = StatesResult.Неправильный ;
					}
					AddValueToRead(d.ToString(format) );

					itemp = 0;
					d = 0.0;
					if(Int32.TryParse(b.Substring(4, 4), out itemp))
					{
						d = itemp * this.scale ;

					}else{
						d = 0.0;
						Result = StatesResult.Неправильный ;
					}
					AddValueToRead(d.ToString(format));

					itemp = 0;
					d = 0.0;
					if(Int32.TryParse(b.Substring(8, 4), out itemp))
					{
						d = itemp * this.scale ;

					}else{
						d = 0.0;
						Result = StatesResult.Неправильный ;
					}
					AddValueToRead(d.ToString(format));

					itemp = 0;
					d = 0.0;
					if(Int32.TryParse(b.Substring(12, 4), out itemp))
					{
						d = itemp * this.scale ;

					}else{
						d = 0.0;
						Result = StatesResult.Неправильный ;
					}
					AddValueToRead(d.ToString(format));
				}
			}catch(Exception ex)
			{
				Log.Message(LogLevel.Error, "LimitPower::Computing() error: " + ex.Message) ;
			}
	}
	#endregion
}
}
