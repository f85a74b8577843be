/*
 * Reads a tariff composition byte from a meter and splits it into three tariff numbers.
 * TarifAssignment returns the raw two hex characters, which stay "E4" until a correct answer
 * replaces them.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
/// <summary>
/// Изменение состава действующих тарифов
/// </summary>
public class TarifChange : Field
{
	private string tarifCorrection = "E4" ;
	#region Свойства
	public string TarifAssignment
	{
		get { return this.tarifCorrection ; }
	}

	private int полупиковая ;
	public int Полупиковая {
		get { return полупиковая;}
		set { полупиковая = value;}
	}
	private int ночная ;
	public int Ночная {
		get { return ночная;}
		set { ночная = value;}
	}
	private int пиковая ;
	public int Пиковая {
		get { return пиковая;}
		set { пиковая = value;}
	}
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
				string b = Answer.Substring(6, 2) ;

				this.tarifCorrection = b;
				if(this.tarifCorrection != null)
				{
					// The two characters at index 6 are read as hex, written as 8 binary digits
					// and cut into 2-bit groups. Each group value plus one gives a number from 1
					// to 4. With bIn "11100100", the groups 10, 01 and 00 give Пиковая 3, Ночная 2
					// and Полупиковая 1.
					int t = Utilites.HexToInt(this.tarifCorrection) ;
					string bIn = Utilites.IntToBin(t, 8) ;

					int ta = Utilites.BinToInt(bIn.Substring(0,2)) + 1 ;
					ta = Utilites.BinToInt(bIn.Substring(2,2)) + 1 ;
					int tnd = ta;
					ta = Utilites.BinToInt(bIn.Substring(4,2)) + 1 ;
					int tn = ta;
					ta = Utilites.BinToInt(bIn.Substring(6,2)) + 1 ;
					int tp = ta;

					полупиковая = tp;
					ночная = tn;
					пиковая = tnd;
					AddValueToRead(tarifCorrection);
				}
			}else{
				// A failed read adds the result text and leaves the three numbers and the code as
				// they were.
				AddValueToRead( NetKernel.ResultToString(Result) );
			}
		}
		}catch(Exception ex)
		{
			Log.Message(LogLevel.Error, "TarifChange::Computing() error: " + ex.Message) ;
		}
	}

	#endregion

	#region Чтение и запись данных
	public override void Read()
	{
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
