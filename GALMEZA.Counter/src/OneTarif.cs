/*
 * Reads and sets the single-tariff mode of a meter, coded as "O" (on) or "F" (off). Computing
 * decodes the mode on read and classifies the meter's reply on write. Write and WriteGroup
 * remember the value being sent, so the reply can be checked against it.
 */
using System;
using System.Collections.Generic;

using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
/// <summary>
/// Работа в едином тарифе
/// </summary>
public class OneTarif : Field
{
	#region Члены класса
	public double scale = 1.0 ;

	private string enableOneTarif = "F" ;

	private string senddata ;
	
	public string format ;
	#endregion

	#region Свойства
	public string EnableOneTarif
	{
		get { return this.enableOneTarif ; }
		set { this.enableOneTarif = value ; }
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
						// The mode is the character at index 5. Any other character resets the
						// mode to "F" and marks the result wrong, so the result text is added
						// instead of "Вкл" or "Откл".
						string b = Answer.Substring(5, 1);
						if(b == "O")
						{
							enableOneTarif = b ;
						}else if(b == "F")
						{
							enableOneTarif = b ;
						}else{
							enableOneTarif = "F" ;
							Result = StatesResult.Неправильный ;
						}
						
						if(this.Result == StatesResult.Правильный)
						{
							if(enableOneTarif == "O")
							{
								AddValueToRead("Вкл");
							}
							if(enableOneTarif == "F")
							{
								AddValueToRead("Откл");
							}
						}else{
							AddValueToRead( NetKernel.ResultToString(Result) );
						}
					}else{
						AddValueToRead( NetKernel.ResultToString(Result) );
					}
				}
				if(this.EnableWrite == true)
					{
						// Cleared on each pass, so a reply that matches no rule below carries no
						// text over from an earlier write.
						AnswerWrite = null ;
			
						if(this.Result == StatesResult.Правильный)
						{
							string b = Answer ;
							if(b.Length > 2 )
							{
								// The rules are checked in order. A 'Y' anywhere means written,
								// even if an 'N' is also present. Next, an echo of the sent value
								// means written. Then an 'N' means not written and downgrades the
								// result. Otherwise the text after index 4 is shown: "ABCDEFG"
								// gives "EFG", and a 3- or 4-character reply leaves null.
								if( b.Contains("Y"))
								{
									AnswerWrite = "записано" ;
									Result = StatesResult.Правильный;
								}else if(senddata != null && b.Contains(senddata))
								{
									AnswerWrite = "записано" ;
									Result = StatesResult.Правильный;
								}else if( b.Contains("N"))
								{
									AnswerWrite = "не записано" ;
									if(Result == StatesResult.Правильный)
									{
										Result = StatesResult.Неправильный ;
									}
								}else{
									int k = 4 ;
									// st is the whole tail after index 4.
									int st = b.Length - k;
									if(k < b.Length && st > 0)
									{
										AnswerWrite = b.Substring(k, st) ;
									}
								}
							}
						}else{
							AnswerWrite = "не записано \""+ Answer + "\" " + NetKernel.ResultToString(Result) ;
						}
					}
				}catch(Exception exc)
				{
					Log.Message(LogLevel.Error, "OneTarif::Computing() error: " + exc.Message) ;
				}
	}

    /// <summary>
    /// Метод сравнения считанной величины с образцом
    /// </summary>
    public override bool CompareReadAndWrite(List<string> obrazec)
    {
        if (CountIsReading == ListValueRead.Count)
        {
            IsProgressTest = false;
            // Compares the mode code, "O" or "F", not the displayed text.
            if (enableOneTarif == obrazec[0])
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
		base.Read();

		this.CountIsReading = 1 ;
		AddPacs(DefaultPack);
	}

	/// <param name="data">Передаваемые данные в методе записи</param>
	public override void Write(string data)
	{
		// senddata is taken from ListValueWrite before base.Write runs. With an empty list it is
		// null, and Computing skips the echo rule.
		if(ListValueWrite.Count > 0)
		{
			senddata = ListValueWrite[0] ;
		}else{
			senddata = null ;
		}
		base.Write(data);
		AddPacs(DefaultPack);

		CountWriteCommands++ ;
	}


	public override void WriteGroup(string data)
	{
		if(ListValueWrite.Count > 0)
		{
			senddata = ListValueWrite[0] ;
		}else{
			senddata = null ;
		}
		base.WriteGroup(data);
		AddPacs(DefaultPack);
		
		CountWriteCommands++ ;
	}
	#endregion
}
}
