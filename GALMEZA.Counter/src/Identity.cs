using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
	/// <summary>
	/// Модель СЭБ и ПСЧ
	/// </summary>
	public class Identity : Field
	{
		/// <summary>
		/// Серийный номер счетчика
		/// </summary>
		private string serialNumber;
		/// <summary>
		/// Тип счетчика
		/// </summary>
		private string counterType;

		/// <summary>
		/// Серийный номер счетчика
		/// </summary>
		public string SerialNumber
		{
			get { return serialNumber; }
			set { serialNumber = value; }
		}
		/// <summary>
		/// Тип счетчика
		/// </summary>
		public string CounterType
		{
			get { return counterType; }
			set { counterType = value; }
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
					if (Result == StatesResult.Правильный)
					{
						//STD = 20байт
						string counterModelName = "Не определен";
						// Length_R of 29 means the model name is 20 characters at offset 6; a
						// length of 20 means the ART layout, where the model is decoded from a
						// 12-character block.
						if (DefaultPack.Length_R == 29)
						{
							string val = Answer.Substring(6, 20);
							counterModelName = val;
						}
						//ART = 12байт
						if (DefaultPack.Length_R == 20)
						{
							string s1 = Answer.Substring(5, 12);
							// The last 8 characters of the block are the serial number, and the
							// first 4 choose the model in the Counter_ methods.
							serialNumber = s1.Substring(4, 8);

							switch (DType) {
								// H СЭБ-2А.07.111 (Q 11 17 nn)-(Q 112 17 nn) 
								// СЭБ-2А.07.211.1 (Q 211 17 nn)-(Q 212 17 nn) 
								// СЭБ-2А.07.221.1 (Q 221 17 nn)-(Q 222 17 nn) 
								// 1 фаза:
								// СЭБ-2А.07D.212.1 (D212 1 1 39 nn)-(D222 1 1 39 nn) 
								// 3 фазы:
								// СЭБ-2А.07D.222.1 (D222 1 1 69 nn)-(D232 1 1 69 nn) 
								// СЭБ-2А.07.611.1 (Q 611 27 nn)-(Q 612 27 nn) 
								// Запросы для ПЦЧ: 

								case CounterTypeV.H:
									//СЭБ-2А.07.111.2 (Q 111 29 nn)-(Q 121 29 nn) 
									//СЭБ-2А.07.121.2 (Q 112 29 nn)-(Q 122 29 nn) 
									//СЭБ-2А.07.221.2 (Q 221 29 nn)-(Q 222 29 nn) 
									//1 фаза:
									//СЭБ-2А.07D.212.2 (D212 1 1 49 nn) 
									//3 фазы :
									//СЭБ-2А.07D.232.2 (D232 1 1 89 nn) 
									//СЭБ-2А.07.611.2 A0 (Q 611 29 nn) 
									//СЭБ-2А.07.612.2 A0 (Q 612 29 nn) 
									//СЭБ-2А.08.211 1,2 или 3 фазы(Q211 1D nn) 
									//СЭБ-2А.08.212.1 1,2 или 3 фазы(Q212 1D nn) 
									counterModelName = Counter_H(counterModelName, s1);
									break;
								case CounterTypeV.K:
									//ПСЧ-3ТА.07.122/0.2  1 фаза (Q 122 LO nn) 
									//ПСЧ-3ТА.07.121/5.  1 фаза (Q 121 LO nn) 
									//ПСЧ-3ТА.07.122/5. 3 фазы (Q122 LO nn) 
									//ПСЧ-3ТА.07.121/5Вт  1 фаза (Q 212 LO nn) 
									//ПСЧ-3ТА.07.122/5Вт 3 фазы (Q122 LO nn) 
									counterModelName = Counter_K(counterModelName, s1);
									break;
								case CounterTypeV.L:
									//ПСЧ-3ТА.07.111/0.25 1 фаза (Q 112 LO nn) 
									//ПСЧ-3ТА.07.112/0.25 3 фазы (Q 122 LO nn) 
									//ПСЧ-3ТА.07.612/5 1 фаза (Q 112 LO nn) 
									//ПСЧ-3ТА.07.611/5 3 фазы (Q 122 LO nn) 
									counterModelName = Counter_L(counterModelName, s1);
									break;
								case CounterTypeV.M:
									//ПСЧ-3ТА.07.111.1 (Q 11 17 LO nn)-(Q 112 17 LO nn) 
									//ПСЧ-3ТА.07.112.1 (Q 12 17 LO nn)-(Q 122 17 LO nn) 
									//ПСЧ-3ТА.07.611.1 (Q 11 27 LO nn)-(Q 112 27 LO nn) 
									//ПСЧ-3ТА.07.612.1 (Q 12 27 LO nn)-(Q 122 27 LO nn) 
									counterModelName = Counter_M(counterModelName, s1);
									break;
								case CounterTypeV.N:
									//ПСЧ-3ТА.07.312 (Q 1 11 17 LO nn)-(Q 1 12 17 nn) 
									//ПСЧ-3ТА.07.512 (Q 5 11 17 LO nn)-(Q 5 12 17 nn) 
									//ПСЧ-3ТА.07.312.2 (Q 111 37 nn)-(Q 121 37 nn) 
									//ПСЧ-3ТА.07.312.1 (Q 11 37 LO nn)-(Q 12 37 LO nn) 
									//ПСЧ-3ТА.07.512.2 (Q 511 37 nn)-(Q 521 37 nn) 
									//ПСЧ-3ТА.07.512.1 (Q 51 37 LO nn)-(Q 52 37 LO nn) 
									counterModelName = Counter_N(counterModelName, s1);
									break;
								case CounterTypeV.O:
									//ПСЧ-3ТА.07.312.2 (Q 311 47 nn)-(Q 312 47 nn) 
									//ПСЧ-3ТА.07.312.1 (Q 31 47 LO nn)-(Q 32 47 LO nn) 
									//ПСЧ-3ТА.07.512.2 (Q 511 47 nn)-(Q 512 47 nn) 
									//ПСЧ-3ТА.07.512.1 (Q 51 47 LO nn)-(Q 52 47 LO nn) 
									counterModelName = Counter_O(counterModelName, s1);
									break;
								case CounterTypeV.P:
									counterModelName = Counter_P(counterModelName, s1);
									break;
								case CounterTypeV.Q:
									counterModelName = Counter_Q(counterModelName, s1);
									break;
								case CounterTypeV.S:
									//ПСЧ-3ТА.07.111.2 (Q 111 29 nn)-(Q 121 29 nn)
									//ПСЧ-3ТА.07.112.2 (Q 112 29 nn)-(Q 122 29 nn) 
									//ПСЧ-3ТА07.211.2 (Q 211 29 nn)-(Q 221 29 nn) 
									//ПСЧ-3ТА07.212.2 (Q 212 29 nn)-(Q 222 29 nn) 
									//ПСЧ-3ТА.07.611.2 A0  (Q 611 29 nn) 
									//ПСЧ-3ТА.07.612.2 A0 (Q 612 29 nn) 
									//ПСЧ-3ТА.07.121.2 (Q 112 29 nn)-(Q 122 29 nn) 
									//ПСЧ-3ТА.07.122..2 (Q 122 29 nn)-(Q 222 29 nn) 
									//ПСЧ-3ТА.07.221.2 (Q 221 29 nn)-(Q 222 29 nn) 
									//ПСЧ-3ТА.07.222.2 (Q 222 29 nn)-(Q 222 29 nn) 
									counterModelName = Counter_S(counterModelName, s1);
									break;
								// Other types keep "Не определен".
								default:
									break;

							}
						}
						AddValueToRead(counterModelName);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Message(LogLevel.Error, "Identity::Computing() error: " + ex.Message);
			}
		}

		/// <summary>
		/// Each Counter_ method maps the first four characters to a model name; a code it does not
		/// list returns the name passed in.
		/// </summary>
		private static string Counter_O(string name, string s)
		{
			switch (s.Substring(0, 4))
			{
				case "7312":
					name = "ПСЧ-3ТА.07.312.1";
					break;
				case "7512":
					name = "ПСЧ-3ТА.07.512.1";
					break;
			}

			return name;
		}

		private static string Counter_S(string name, string s)
		{
			switch (s.Substring(0, 4))
			{
				case "7111":
					name = "ПСЧ-3ТА.07.111.2";
					break;
				case "7112":
					name = "ПСЧ-3ТА.07.112.2";
					break;
			}

			return name;
		}

		private static string Counter_M(string name, string s)
		{
			switch (s.Substring(0, 4))
			{
				case "7111":
					name = "ПСЧ-3ТА.07.111.1";
					break;
				case "7112":
					name = "ПСЧ-3ТА.07.112.1";
					break;
				case "7611":
					name = "ПСЧ-3ТА.07.611.1";
					break;
				case "7612":
					name = "ПСЧ-3ТА.07.612.1";
					break;
			}

			return name;
		}

		private static string Counter_N(string name, string s)
		{
			switch (s.Substring(0, 4))
			{
				case "7312":
					name = "ПСЧ-3ТА.07.312";
					break;
				case "7512":
					name = "ПСЧ-3ТА.07.512";
					break;
			}

			return name;
		}

		private static string Counter_L(string name, string s)
		{
			switch (s.Substring(0, 4))
			{
				case "7111":
					name = "ПСЧ-3ТА.07.111";
					break;
				case "7112":
					name = "ПСЧ-3ТА.07.112";
					break;
				case "7612":
					name = "ПСЧ-3ТА.07.612";
					break;
			}

			return name;
		}

		private static string Counter_K(string name, string s)
		{
			switch (s.Substring(0, 4))
			{
				case "7121":
					name = "ПСЧ-3ТА.07.121";
					break;
				case "7122":
					name = "ПСЧ-3ТА.07.122";
					break;
			}

			return name;
		}

		private static string Counter_P(string name, string s)
		{
			switch (s.Substring(0, 4))
			{
				case "8211":
					name = "СЭБ-2А.08.211";
					break;
				case "8212":
					name = "СЭБ-2А.08.212.1";
					break;
			}

			return name;
		}

		private string Counter_Q(string name, string s)
		{
			switch (s.Substring(0, 4))
			{
				case "7611":
					name = "СЭБ-2А.07.611.1";
					break;
				case "7612":
					name = "СЭБ-2А.07.612.1";
					break;
				case "7111":
					name = "СЭБ-2А.07.111.1";
					break;
				case "7112":
					name = "СЭБ-2А.07.112.1";
					break;
				case "7211":
					name = "СЭБ-2А.07.211.1";
					break;
				case "7212":
					name = "СЭБ-2А.07.212.1";
					break;
			}

			// "D" codes are only recognized when Ver is _D.
			if (Ver == CounterVersion._D)
			{
				switch (s.Substring(0, 4))
				{
					case "D212":
						name = "СЭБ-2А.07D.212.1";
						break;
					case "D222":
						name = "СЭБ-2А.07D.222.1";
						break;
					case "D232":
						name = "СЭБ-2А.07D.232.1";
						break;
				}
			}

			return name;
		}

		private string Counter_H(string name, string s)
		{
			string substr = s.Substring(0, 4);
			switch (substr)
			{
				case "7111":
					name = "СЭБ-2А.07.111";
					break;
				case "7112":
					name = "СЭБ-2А.07.112";
					break;
				case "7211":
					name = "СЭБ-2А.07.211";
					break;
				case "7212":
					name = "СЭБ-2А.07.212";
					break;
				case "7611":
					name = "СЭБ-2А.07.611";
					break;
				case "7612":
					name = "СЭБ-2А.07.612";
					break;
				case "7121":
					name = "СЭБ-2А.07.121";
					break;
				case "7122":
					name = "СЭБ-2А.07.122";
					break;
				case "7221":
					name = "СЭБ-2А.07.221";
					break;
				case "7222":
					name = "СЭБ-2А.07.222";
					break;
			}

			if (Ver == CounterVersion._D)
			{
				switch (substr)
				{
					case "D212":
						name = "СЭБ-2А.07D.212";
						break;
					case "D222":
						name = "СЭБ-2А.07D.222";
						break;
					case "D232":
						name = "СЭБ-2А.07D.232";
						break;
				}
			}

			return name;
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
