/*
 * Reads a load profile of half-hour records from a counter over a chosen time range and keeps
 * running totals. SetDateTime fixes the range and Read queues one packet per half-hour slot in it.
 * Computing runs for each reply, parses the counts and powers, stores one ItemProfile per slot
 * index and updates the A and R sums and the power maxima. SetSummaToZero resets those totals and
 * empties the list before a new pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
	public class Profile : Field
	{
		/// <summary>
		/// Multipliers applied to the raw hex counts (scale_I) and powers (scale_P); at 1 the raw
		/// values pass through unchanged. Both printed sums use format_I.
		/// </summary>
		public double scale_I = 1;
		public double scale_P = 1;
		public string format_I;
		public string format_P;

		#region Свойства

		private List<ItemProfile> list = new List<ItemProfile>();

		int lastViewIndex = 0;

		public int LastViewIndex
		{
			get { return lastViewIndex; }
			set { lastViewIndex = value; }
		}
		private double summaA = 0;
		private double summaR = 0;

		private double maxPowerA = 0;
		public double MaxPowerA
		{
			get { return maxPowerA; }
			set { maxPowerA = value; }
		}
		private double maxPowerR = 0;
		public double MaxPowerR
		{
			get { return maxPowerR; }
			set { maxPowerR = value; }
		}

		/// <summary>
		/// Обнуляет значения итогов
		/// </summary>
		public void SetSummaToZero()
		{
			// The time range set by SetDateTime is left as is, so a new Read covers the same
			// slots.
			summaA = 0;
			summaR = 0;
			lastViewIndex = 0;
			maxPowerA = 0;
			maxPowerR = 0;
			list.Clear();
		}
		
		public double SummaA
		{
			get 
			{
				return summaA;
			}
		}
		public double SummaR
		{
			get 
			{
				return summaR;
			}
		}

		public string rSummaA
		{
			get
			{
				return summaA.ToString(format_I);
			}
		}
		public string rSummaR
		{
			get 
			{
				return summaR.ToString(format_I);		 
			}
		}

		private DateTime time_Start;
		public DateTime Time_Start
		{
			get { return time_Start; }
		}
		private DateTime time_End;
		public DateTime Time_End
		{
			get { return time_End; }
		}
		public bool SetDateTime(DateTime Time_Start, DateTime Time_End)
		{
			TimeSpan ts = new TimeSpan();

			// TimeSpan.Days counts whole days only, so a span of 60 days and 23 hours still passes
			// the check.
			ts = Time_End - Time_Start;
			// An end before the start is refused, as is a span of more than 60 days.
			if ((ts >= TimeSpan.Zero) && (ts.Days <= 60))
			{
				this.time_Start = Time_Start;
				this.time_End = Time_End;
				return true; 
			}
			else
			{
				return false;
			}
		}

		#endregion


		public List<ItemProfile> List
		{
			get { return list; }
			set { list = value; }
		}

		public override void Computing()
		{
			base.Computing();
			try
			{
				int index=0;
				int archiveA_data = 0;
				int archiveA = 0, minute = 0, hour = 0, day = 0, month = 0, year = 0;

				#region Парсим входные данные
				if (!int.TryParse(DefaultPack.Data, out index))
				{
					index = 0;
				}

				// The fields come from fixed offsets of HelpData, and any field that is not a
				// number becomes 0. A HelpData shorter than 16 characters throws, so the catch
				// logs it and no record is added for that reply.
				if (!int.TryParse(DefaultPack.HelpData.Substring(0,4), out year))
				{
					year = 0;
				}
				if (!int.TryParse(DefaultPack.HelpData.Substring(4, 2), out month))
				{
					month = 0;
				}
				if (!int.TryParse(DefaultPack.HelpData.Substring(6, 2), out day))
				{
					day = 0;
				}
				if (!int.TryParse(DefaultPack.HelpData.Substring(8, 2), out hour))
				{
					hour = 0;
				}
				if (!int.TryParse(DefaultPack.HelpData.Substring(10, 2), out minute))
				{
					minute = 0;
				}
				if (!int.TryParse(DefaultPack.HelpData.Substring(12, 4), out archiveA))
				{
					archiveA = 0;
				}


				#endregion
				
				double countAIndicated = 0;
				double countRIndicated = 0;

				double powerA = 0;
				double powerR = 0;

				ItemProfile item = new ItemProfile(archiveA, minute, hour, month,
					day, index, countAIndicated, powerA, countRIndicated, powerR,
					Result,format_I,format_P);

				#region Парсим ответ для инициализации
				if (Result == StatesResult.Правильный)
				{
					//характерные смещения
					// версия профиля
					//РД 34.09.110-93 ДСЛУ.411151.000РЭ 4.ЭКСПЛУАТАЦИЯ
					//411131.002.4.РЭ стр. 41 

					if (IsART() == true)
					{
						// With IsART the 21 hex characters hold one check digit, 6 digits of A
						// count, 4 of A power, 6 of R count and 4 of R power. For example, a count
						// field "000A00" gives 2560 × scale_I.
						string content = Answer.Substring(6, 21);

						#region СЧИТЫВАЕМ итоговые приращения А и R и мощность А и R
						if (!int.TryParse(content.Substring(0, 1), System.Globalization.NumberStyles.HexNumber,
							null, out archiveA_data))
						{
							archiveA_data = 0;
						}

						int count = 0;
						if (!int.TryParse(content.Substring(1, 6), System.Globalization.NumberStyles.HexNumber,
						null, out count))
						{
							count = 0;
						}
						countAIndicated = count * scale_I;

						count = 0;
						if (!int.TryParse(content.Substring(7, 4), System.Globalization.NumberStyles.HexNumber,
						null, out count))
						{
							count = 0;
						}
						powerA = count * scale_P;

						count = 0;
						if (!int.TryParse(content.Substring(11, 6), System.Globalization.NumberStyles.HexNumber,
						null, out count))
						{
							count = 0;
						}
						countRIndicated = count * scale_I;

						count = 0;
						if (!int.TryParse(content.Substring(17, 4), System.Globalization.NumberStyles.HexNumber,
						null, out count))
						{
							count = 0;
						}
						powerR = count * scale_P;
						#endregion
					}
					else
					{
						// Otherwise the data starts one character earlier and holds only the check
						// digit, the A count and the A power, so the R values stay 0.
						string content = Answer.Substring(5, 11);

						#region СЧИТЫВАЕМ итоговые приращения А и мощность А
						if (!int.TryParse(content.Substring(0, 1),
							System.Globalization.NumberStyles.HexNumber,
							null, out archiveA_data))
						{
							archiveA_data = 0;
						}

						int count = 0;
						if (!int.TryParse(content.Substring(1, 6),
							System.Globalization.NumberStyles.HexNumber,
							null, out count))
						{
							count = 0;
						}
						countAIndicated = count * scale_I;


						count = 0;
						if (!int.TryParse(content.Substring(7, 4),
							System.Globalization.NumberStyles.HexNumber,
							null, out count))
						{
							count = 0;
						}
						powerA = count * scale_P;

						countRIndicated = 0;
						powerR = 0;
						#endregion
					}

					item.ImpulseA = countAIndicated;
					item.ImpulseR = countRIndicated;

					item.PowerA = powerA;
					item.PowerR = powerR;

					//Проверяем нет ли сбоев в данных (пакет 31_1)
					if (minute != archiveA_data)
					{
						// A check digit that differs from the value parsed at HelpData offset 10
						// marks the record as bad and zeroes it, so it neither raises the maxima
						// nor enters the sums.
						item.Result = StatesResult.Неправильный;
						item.ImpulseA = 0;
						item.ImpulseR = 0;
						item.PowerA = 0;
						item.PowerR = 0;											

					}

					//нужно определить максимум мощности
					if (maxPowerA < item.PowerA)
					{
						maxPowerA = item.PowerA;
					}
					if (maxPowerR < item.PowerR)
					{
						maxPowerR = item.PowerR;
					}

				}
				#endregion
				int i = 0;
				bool isExist = false;
				// The loop stops at the first record with the same index and overwrites it, so a
				// re-read slot never gains a second entry; the totals drop the old record and take
				// the new one.
				for (; (i < list.Count) && (isExist != true); i++)
				{
					if (list[i].Index == index)
					{
						isExist = true;
						if (list[i].Result == StatesResult.Правильный)
						{
							summaA -= list[i].ImpulseA;
							summaR -= list[i].ImpulseR;
						}
						list[i] = item;
					}
				}
				//если не нашли ранее такой же записи, то нужно добавить в список
				if (isExist != true)
				{
					list.Add(item);
				}
				// The sums take countAIndicated only while the record is still marked correct; a
				// record that failed the check above stays in the list but is not counted.
				if (item.Result == StatesResult.Правильный)
				{
					summaA += countAIndicated;
					summaR += countRIndicated;
				}
			}
			catch (Exception ex)
			{
				Log.Message(LogLevel.Error, "Profile::Computing() error: " 
					+ ex.Message);
			}
		}

		/// <summary>
		/// Получить номер получаса, записанный в профиль.
		/// Вычисляется по формуле: (день месяца - 1) * 48 + часы * 2 + минуты / 30,
		/// для четных месяцев добавляется 31 * 48
		/// </summary>
		public int GetHalh(DateTime Time)
		{
			// For the 2nd day of the month at 13:45 this gives 1*48 + 26 + 1 = 75 in an odd month
			// and 75 + 1488 = 1563 in an even month.
			int halh = ((Time.Day-1) * 48) +
				(Time.Hour * 2) +
				(Time.Minute / 30);
			if ((Time.Month % 2) == 0)
			{
				halh += (31 * 48);
			}
			return halh;
		}

		public override void Read()
		{
			base.Read();
			// CountIsReading ends as the number of queued slots; an end before the start queues
			// nothing.
			CountIsReading = 0;
			DateTime prof = Time_Start;
			int index = 0;
			if (Time_End >= Time_Start)
			{
				while (prof <= Time_End)
				{
					// Each slot copies the default packet and puts its half-hour address as four
					// digits in Data, with a running index plus the slot time as HHmmddMMyyyy in
					// HelpData. For example, a start of 00:00 and an end of 01:00 give three
					// packets with indexes 0000, 0001 and 0002, since the end is inclusive.
					Packet pack = new Packet(DefaultPack);
					pack.EnableRead = true;
					
					int address = GetHalh(prof);
					pack.Data = address.ToString("0000");

					pack.HelpData = index.ToString("0000") + prof.ToString("HHmmddMMyyyy");
					AddPacs(pack);
					prof = prof.AddMinutes(30);
					CountIsReading += 1;
					index++;
				}
			}
		}
	}


}
