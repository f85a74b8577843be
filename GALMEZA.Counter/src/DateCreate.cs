/*
 * Turns the meter's date-and-time reply into the text "HH:mm:ss <weekday> yyyy.MM.dd". Computing
 * relies on base.Computing to set Result and Answer, and it stores a date only when every field
 * passes its check. Read, write and group write each queue the default packet once.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
	/// <summary>
	/// Класс для описания начала / создания учета электроэнергии
	/// </summary>
	public class DateCreate : Field
	{
		/// <summary>
		/// Holds the last date parsed by Computing; it is overwritten only when every field passed
		/// its check.
		/// </summary>
		private DateTime timeCounter;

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
					if (Result == StatesResult.Правильный)
					{
						//<STX>3092200091649275180103102CRC<ETX>
						string s = Answer.Substring(6, 13);
						// Время
						int ei = 0; int mi = 0; int hi = 0; //Час_Минута_Секунда
						int di = 1; int moi = 1; int yi = 0; //Год_Месяц_Число
						//912: 09 12 28
						//70170106112019...g49275550911
						int v;
						// The 13-character slice holds a weekday digit, hour, minute, second, day,
						// month and two-digit year; for example "2143005150324" gives 14:30:05 on
						// 15.03.2024. The weekday digit is only range-checked and never used.
						if (!((int.TryParse(s.Substring(0, 1), out v)) && (0 <= v && v < 8))) { Result = StatesResult.Неправильный; } //Число_Недели от 0 до 7
						if ((int.TryParse(s.Substring(1, 2), out v)) && (0 <= v && v < 24)) { hi = v; } else { Result = StatesResult.Неправильный; }
						if ((int.TryParse(s.Substring(3, 2), out v)) && (0 <= v && v < 60)) { ei = v; } else { Result = StatesResult.Неправильный; }
						if ((int.TryParse(s.Substring(5, 2), out v)) && (0 <= v && v < 60)) { mi = v; } else { Result = StatesResult.Неправильный; }
						if ((int.TryParse(s.Substring(7, 2), out v)) && (0 < v && v < 32)) { di = v; } else { Result = StatesResult.Неправильный; }
						if ((int.TryParse(s.Substring(9, 2), out v)) && (0 < v && v < 13)) { moi = v; } else { Result = StatesResult.Неправильный; }
						if ((int.TryParse(s.Substring(11, 2), out v))) { yi = (2000 + v); } else { Result = StatesResult.Неправильный; }
						// A day past the end of its month (30 February) is a wrong reply too.
						if (Result == StatesResult.Правильный && di > DateTime.DaysInMonth(yi, moi)) { Result = StatesResult.Неправильный; }
						if (Result == StatesResult.Правильный)
						{
							// Here ei is the minute and mi the second, matching their offsets 3
							// and 5 in the slice.
							timeCounter = new DateTime(yi, moi, di, hi, ei, mi, 0);
							int dayOfWeek = (int)timeCounter.DayOfWeek;
							string weekDay = null;
							if ((0 <= dayOfWeek) && (dayOfWeek < 8)) // день недели
							{
								// The weekday name comes from the built DateTime, indexed by
								// DayOfWeek with Sunday as 0.
								weekDay = Utilites.WeekdayShort[dayOfWeek];
							}
							string dateTimeText = timeCounter.ToString("HH:mm:ss") + " " + weekDay + " " + timeCounter.ToString("yyyy.MM.dd");

							AddValueToRead(dateTimeText);
						}
						else
						{
							// When a field check fails, the result text is shown instead of a
							// partial date.
							AddValueToRead(ResultToString(Result));
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A reply shorter than 19 characters makes Substring throw; the error is only
				// logged and nothing is added to the read values.
				Log.Message(LogLevel.Error, "DateCreate::Computing() error: " + ex.Message);
			}
		}

		public override void Read()
		{
			base.Read();
			AddPacs(DefaultPack);
		}

		public override void Write(string data)
		{
			base.Write(data);
			AddPacs(DefaultPack);
			CountWriteCommands += 1;
		}

		public override void WriteGroup(string data)
		{
			base.WriteGroup(data);
			AddPacs(DefaultPack);
			CountWriteCommands += 1;
		}

	}
}
