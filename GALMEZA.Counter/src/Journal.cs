using System;
using System.Collections.Generic;
using static GALMEZA.NetKernel;
using System.Drawing;

namespace GALMEZA.Counter
{
	/// <summary>
	/// Класс События
	/// </summary>
	public sealed class Journal : Field
	{
		public string JName;
		/// <summary>
		/// One journal record; state 0 is normal, -1 is a bad date, 1 is an overlap and 2 is a gap,
		/// and color mirrors the state.
		/// </summary>
		public class JEvent {
			public int indexEvent = 0;						//Индекс события
			public DateTime timeStart = new DateTime(2000, 1, 1, 0, 0, 0);	//Время начала
			public DateTime timeEnd = new DateTime(2000, 1, 1, 0, 0, 0);		//Время завершения
			public StatesResult result;	//Результат
			public int state = 0;						//Состояние - 0 - норма, 
														// -1 - ошибка в дате
														//  1 - накладывается
														//  2 - разрыв
			public Color color = Color.White;				//Цвет в зависимости от состояния
		};
		//Список событий
		private List<JEvent> jevents = new List<JEvent>();
		//Индекс журнала
		private int indexJournal;
		/// <summary>
		/// Индекс журнала
		/// </summary>
		public int IndexJournal
		{
			get { return indexJournal; }
			set { indexJournal = value; }
		}

		/// <summary>
		/// Добавление события в журнал
		/// </summary>
		/// <param name="jev"></param>
		private void AddEvents(JEvent jev)
		{
			// Only successful records are classified; all others are stored with the color set by
			// Computing.
			if(jev.result == StatesResult.Правильный)
			{
				// проверка и определяем состояние события
				if (jev.timeStart < jev.timeEnd)
				{
					jev.state = 0;
					jev.color = Color.White;
				}
				else if(jev.timeStart == jev.timeEnd)
				{
					jev.state = 1;
					jev.color = Color.Yellow;
				}
				else if(jev.timeStart > jev.timeEnd)
				{
					jev.state = 2;
					jev.color = Color.Tomato;
				}
				// проверка состояния, предыдущего события
				int i;
				bool brk = false;
				// Walks back from the record just before this one and stops at the first whose end
				// is before or equal to this start; that match overrides the start-versus-end result.
				for (i = jevents.Count - 1; i >= 0 && !brk; i--)
				{
					if(jevents[i].timeEnd < jev.timeStart)//проверяем разрыв
					{
						jev.state = 2;
						jev.color = Color.Tomato;
						brk = true;
					}
					else if (jevents[i].timeEnd == jev.timeStart)//проверяем накладывается
					{
						jev.state = 1;
						jev.color = Color.Yellow;
						brk = true;
					}
				}
			}
			// Добавляем событие
			jevents.Add(jev);
		}
		/// <summary>
		/// Список событий
		/// </summary>
		public List<JEvent> Jevents
		{
			get { return jevents; }
			set 
			{ 
				jevents = value; 
			}
		}
		
		/// <summary>
		/// Полученное значения из датчика
		/// </summary>
		public override void Computing()
		{
			base.Computing();
			try
			{
				if (EnableRead)
				{
					// Время
					int si = 0; int mi = 0; int hi = 0; //Секунды_Минуты_Часы
					int di = 1; int moi = 1; int yi = 0; //Год_Месяц_Число

					JEvent j_ev = new JEvent();

					if (Result == StatesResult.Правильный)
					{
						// <STX>0123456789012345678901234567890CRC<ETX>
						// 0123456789012 Y 1612201147055211161220 115715
						string l_bit = Answer.Substring(6, 1);
						// "Y" at offset 6 marks a present event; the start time is 14 characters
						// at offset 7 and the end time is 14 characters at offset 21.
						if (l_bit == "Y")
						{
							//Начало события
							string s2 = Answer.Substring(7, 14);
							//S,00,05,04,3,25,06,17
							int v;
							// The layout is seconds, minutes, hours, weekday, day, month and
							// two-digit year. Any field out of range sets Неправильный, but parsing
							// goes on.
							if ((int.TryParse(s2.Substring(0, 2), out v)) && (0 <= v && v < 60)) { si = v; } else { Result = StatesResult.Неправильный; }
							if ((int.TryParse(s2.Substring(2, 2), out v)) && (0 <= v && v < 60)) { mi = v; } else { Result = StatesResult.Неправильный; }
							if ((int.TryParse(s2.Substring(4, 2), out v)) && (0 <= v && v < 24)) { hi = v; } else { Result = StatesResult.Неправильный; }
							//Число_Недели от 0 до 7 ?
							if (!((int.TryParse(s2.Substring(6, 2), out v)) && (0 <= v && v < 8))) { Result = StatesResult.Неправильный; } //Число_Недели от 0 до 7 ?
							if ((int.TryParse(s2.Substring(8, 2), out v)) && (0 < v && v < 32)) { di = v; } else { Result = StatesResult.Неправильный; }
							if ((int.TryParse(s2.Substring(10, 2), out v)) && (0 < v && v < 13)) { moi = v; } else { Result = StatesResult.Неправильный; }
							if ((int.TryParse(s2.Substring(12, 2), out v))) { yi = (2000 + v); } else { Result = StatesResult.Неправильный; }
							
							try
							{
								// Range checks don't stop impossible dates such as 31 February, so
								// the constructor can still throw; the catch marks the start as
								// state -1 and the record as Неправильный.
								j_ev.timeStart = new DateTime(yi, moi, di, hi, mi, si);
								j_ev.state = 0;
							}
							catch
							{
								Result = StatesResult.Неправильный;
								j_ev.state = -1; //ошибка в дате начала
								j_ev.timeStart = new DateTime(2000, 1, 1, 0, 0, 0);
								j_ev.color = Color.Red;
							}
							//Конец события
							s2 = Answer.Substring(21, 14);
							// Reset so that values from the start date do not leak into a bad end
							// date.
							si = 0; mi = 0; hi = 0;
							di = 1; moi = 1; yi = 0; //Год_Месяц_Число
							//S,00,05,04,3,25,06,17
							if ((int.TryParse(s2.Substring(0, 2), out v)) && (0 <= v && v < 60)) { si = v; } else { Result = StatesResult.Неправильный; }
							if ((int.TryParse(s2.Substring(2, 2), out v)) && (0 <= v && v < 60)) { mi = v; } else { Result = StatesResult.Неправильный; }
							if ((int.TryParse(s2.Substring(4, 2), out v)) && (0 <= v && v < 24)) { hi = v; } else { Result = StatesResult.Неправильный; }
							//Число_Недели от 0 до 7 ?
							if (!((int.TryParse(s2.Substring(6, 2), out v)) && (0 <= v && v < 8))) { Result = StatesResult.Неправильный; } //Число_Недели от 0 до 7 ?
							if ((int.TryParse(s2.Substring(8, 2), out v)) && (0 < v && v < 32)) { di = v; } else { Result = StatesResult.Неправильный; }
							if ((int.TryParse(s2.Substring(10, 2), out v)) && (0 < v && v < 13)) { moi = v; } else { Result = StatesResult.Неправильный; }
							if ((int.TryParse(s2.Substring(12, 2), out v))) { yi = (2000 + v); } else { Result = StatesResult.Неправильный; }

							try
							{
								j_ev.timeEnd = new DateTime(yi, moi, di, hi, mi, si);
								// The state stays as the start date left it (0, or -1 for a bad one).
							}
							catch
							{
								Result = StatesResult.Неправильный;
								j_ev.state = -1;
								j_ev.timeEnd = new DateTime(2000, 1, 1, 0, 0, 0);
								j_ev.color = Color.Red;

							}
							// Result may be Неправильный here while the event is still stored with
							// both times.
							j_ev.result = Result;
							AddValueToRead(Answer);
						}
						else
						{
							Result = StatesResult.Неправильный;
							j_ev.result = Result;
						}
					}
					else if (Answer != null && Answer.Length == 10)
					{
						// <STX>1612201224121117.CRC<ETX>
						AddValueToRead("Нет события");
						// A 10-character reply means the slot is empty; it is stored as
						// Нет_События and colored sky blue.
						Result = StatesResult.Нет_События;
						j_ev.result = Result;
						j_ev.color = Color.SkyBlue;
					}
					else
					{
						AddValueToRead(ResultToString(Result));
						j_ev.result = Result;
						j_ev.color = Color.Silver;
					}
					//Добавляем событие
					AddEvents(j_ev);
				}
			}
			catch (Exception ex)
			{
				Log.Message(LogLevel.Error, "Journal::Computing() error: " + ex.Message);
			}
		}

		public override void Read()
		{
			base.Read();
			jevents.Clear();
			// 32 slots are read; Data is the journal index in hex followed by a two-digit slot,
			// for example journal 10, slot 5 gives "A05".
			for (int i=0; i<32; i++ )
			{
				Packet pack = new Packet(DefaultPack);
				pack.EnableRead = true;
				pack.Data = indexJournal.ToString("X") + i.ToString("00");
				AddPacs(pack);
			}
		}

		public override void Write(string data)
		{
			base.Write(data);
			AddPacs(DefaultPack);
		}

		public override void WriteGroup(string data)
		{
			base.WriteGroup(data);
			AddPacs(DefaultPack);
		}

	}
}
