/*
 * Turns an indication string read from a meter into a list of display names. A 5-character string
 * carries a row digit and a 4-digit hex mask, and each set bit picks a name from the 5×16 table
 * built in the constructors. An 11-character string carries 'Y' flags at fixed positions, which
 * become seven tariff, sum, date and time entries. Convert clears and refills ListNameIndication
 * on each call. IndexCircle, ResultHex and ResultBin keep the intermediate values of the last
 * 5-character decode.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
	/// <summary>
	/// Класс для получения данных индикации счетчика.
	/// </summary>
	public class ItemIndication
	{
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public ItemIndication(StatesResult resultAnswer)
        {
            // Rows are the five indication groups chosen by the leading digit of a 5-character
            // string. Columns are bit positions 0 to 15 of its mask. Convert only reads this
            // table.
            nameART = new string[5, 16];
            nameART[0, 0] = "Актив энергия 1 тариф";
            nameART[0, 1] = "Актив энергия 2 тариф";
            nameART[0, 2] = "Актив энергия 3 тариф";
            nameART[0, 3] = "Актив энергия 4 тариф";
            nameART[0, 4] = "Сумма актив энергии";
            nameART[0, 5] = "Реакт энергия 1 тариф";
            nameART[0, 6] = "Реакт энергия 2 тариф";
            nameART[0, 7] = "Реакт энергия 3 тариф";
            nameART[0, 8] = "Реакт энергия 4 тариф";
            nameART[0, 9] = "Сумма реактив энергии";
            nameART[0, 10] = "Дата";
            nameART[0, 11] = "Время";
            nameART[0, 12] = "резерв 1";
            nameART[0, 13] = "резерв 2";
            nameART[0, 14] = "резерв 3";
            nameART[0, 15] = "резерв 4";

            nameART[1, 0] = "P A актив";
            nameART[1, 1] = "P B актив";
            nameART[1, 2] = "P C актив";
            nameART[1, 3] = "P Сумма актив";
            nameART[1, 4] = "P A реактив";
            nameART[1, 5] = "P B реактив";
            nameART[1, 6] = "P C реактив";
            nameART[1, 7] = "P Сумма реактив";
            nameART[1, 8] = "U A";
            nameART[1, 9] = "U B";
            nameART[1, 10] = "U C";
            nameART[1, 11] = "J A";
            nameART[1, 12] = "J B";
            nameART[1, 13] = "J C";
            nameART[1, 14] = "F сети (Hz)";
            nameART[1, 15] = "Резерв 2";

            nameART[2, 0] = "Резерв 1";
            nameART[2, 1] = "Резерв 2";
            nameART[2, 2] = "Резерв 3";
            nameART[2, 3] = "Резерв 4";
            nameART[2, 4] = "Резерв 5";
            nameART[2, 5] = "Резерв 6";
            nameART[2, 6] = "Резерв 7";
            nameART[2, 7] = "Резерв 8";
            nameART[2, 8] = "Резерв 9";
            nameART[2, 9] = "Резерв 10";
            nameART[2, 10] = "Резерв 11";
            nameART[2, 11] = "Резерв 12";
            nameART[2, 12] = "Резерв 13";
            nameART[2, 13] = "Резерв 14";
            nameART[2, 14] = "Резерв 15";
            nameART[2, 15] = "Резерв 16";

            nameART[3, 0] = "тек. месяц";
            nameART[3, 1] = "пред. месяц";
            nameART[3, 2] = "Резерв 1";
            nameART[3, 3] = "Резерв 2";
            nameART[3, 4] = "Резерв 3";
            nameART[3, 5] = "Резерв 4";
            nameART[3, 6] = "Резерв 5";
            nameART[3, 7] = "Резерв 6";
            nameART[3, 8] = "Резерв 7";
            nameART[3, 9] = "Резерв 8";
            nameART[3, 10] = "Резерв 9";
            nameART[3, 11] = "Резерв 10";
            nameART[3, 12] = "Резерв 11";
            nameART[3, 13] = "Резерв 12";
            nameART[3, 14] = "Резерв 13";
            nameART[3, 15] = "Резерв 14";

            nameART[4, 0] = "Энергия по профилю актив";
            nameART[4, 1] = "Макс. мощность актив";
            nameART[4, 2] = "Энергия по профилю реактив";
            nameART[4, 3] = "Макс. мощность реактив";
            nameART[4, 4] = "Резерв 1";
            nameART[4, 5] = "Резерв 2";
            nameART[4, 6] = "Резерв 3";
            nameART[4, 7] = "Резерв 4";
            nameART[4, 8] = "Резерв 5";
            nameART[4, 9] = "Резерв 6";
            nameART[4, 10] = "Резерв 7";
            nameART[4, 11] = "Резерв 8";
            nameART[4, 12] = "Резерв 9";
            nameART[4, 13] = "Резерв 10";
            nameART[4, 14] = "Резерв 11";
            nameART[4, 15] = "Резерв 12";
            //----------------------------

            listNameIndication = new System.Collections.Generic.List<string>();
            
            // Stored as given; this constructor decodes nothing, whatever the state is.
            this.resultAnswer = resultAnswer;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="value">Дата в неформализованном виде</param>
        /// <param name="resultAnswer">результат 1 ответ, 0 нет ответа, -1 испорчены данные</param>
        public ItemIndication(string value, StatesResult resultAnswer)
        {
            // Builds the same 5×16 name table as the other constructor. A name changed in one
            // constructor must be changed in the other, or the two paths give different labels.
            nameART = new string[5, 16];
            nameART[0, 0] = "Актив энергия 1 тариф";
            nameART[0, 1] = "Актив энергия 2 тариф";
            nameART[0, 2] = "Актив энергия 3 тариф";
            nameART[0, 3] = "Актив энергия 4 тариф";
            nameART[0, 4] = "Сумма актив энергии";
            nameART[0, 5] = "Реакт энергия 1 тариф";
            nameART[0, 6] = "Реакт энергия 2 тариф";
            nameART[0, 7] = "Реакт энергия 3 тариф";
            nameART[0, 8] = "Реакт энергия 4 тариф";
            nameART[0, 9] = "Сумма реактив энергии";
            nameART[0, 10] = "Дата";
            nameART[0, 11] = "Время";
            nameART[0, 12] = "резерв 1";
            nameART[0, 13] = "резерв 2";
            nameART[0, 14] = "резерв 3";
            nameART[0, 15] = "резерв 4";

             nameART[1, 0] = "P A актив";
            nameART[1, 1] = "P B актив";
            nameART[1, 2] = "P C актив";
            nameART[1, 3] = "P Сумма актив";
            nameART[1, 4] = "P A реактив";
            nameART[1, 5] = "P B реактив";
            nameART[1, 6] = "P C реактив";
            nameART[1, 7] = "P Сумма реактив";
            nameART[1, 8] = "U A";
            nameART[1, 9] = "U B";
            nameART[1, 10] = "U C";
            nameART[1, 11] = "J A";
            nameART[1, 12] = "J B";
            nameART[1, 13] = "J C";
            nameART[1, 14] = "F сети (Hz)";
            nameART[1, 15] = "Резерв 2";

            nameART[2, 0] = "Резерв 1";
            nameART[2, 1] = "Резерв 2";
            nameART[2, 2] = "Резерв 3";
            nameART[2, 3] = "Резерв 4";
            nameART[2, 4] = "Резерв 5";
            nameART[2, 5] = "Резерв 6";
            nameART[2, 6] = "Резерв 7";
            nameART[2, 7] = "Резерв 8";
            nameART[2, 8] = "Резерв 9";
            nameART[2, 9] = "Резерв 10";
            nameART[2, 10] = "Резерв 11";
            nameART[2, 11] = "Резерв 12";
            nameART[2, 12] = "Резерв 13";
            nameART[2, 13] = "Резерв 14";
            nameART[2, 14] = "Резерв 15";
            nameART[2, 15] = "Резерв 16";

            nameART[3, 0] = "тек. месяц";
            nameART[3, 1] = "пред. месяц";
            nameART[3, 2] = "Резерв 1";
            nameART[3, 3] = "Резерв 2";
            nameART[3, 4] = "Резерв 3";
            nameART[3, 5] = "Резерв 4";
            nameART[3, 6] = "Резерв 5";
            nameART[3, 7] = "Резерв 6";
            nameART[3, 8] = "Резерв 7";
            nameART[3, 9] = "Резерв 8";
            nameART[3, 10] = "Резерв 9";
            nameART[3, 11] = "Резерв 10";
            nameART[3, 12] = "Резерв 11";
            nameART[3, 13] = "Резерв 12";
            nameART[3, 14] = "Резерв 13";
            nameART[3, 15] = "Резерв 14";

            nameART[4, 0] = "Энергия по профилю актив";
            nameART[4, 1] = "Макс. мощность актив";
            nameART[4, 2] = "Энергия по профилю реактив";
            nameART[4, 3] = "Макс. мощность реактив";
            nameART[4, 4] = "Резерв 1";
            nameART[4, 5] = "Резерв 2";
            nameART[4, 6] = "Резерв 3";
            nameART[4, 7] = "Резерв 4";
            nameART[4, 8] = "Резерв 5";
            nameART[4, 9] = "Резерв 6";
            nameART[4, 10] = "Резерв 7";
            nameART[4, 11] = "Резерв 8";
            nameART[4, 12] = "Резерв 9";
            nameART[4, 13] = "Резерв 10";
            nameART[4, 14] = "Резерв 11";
            nameART[4, 15] = "Резерв 12";
            //----------------------------

            listNameIndication = new System.Collections.Generic.List<string>();
            this.resultAnswer = resultAnswer;
            // Only a correctly received answer is decoded. For any other state the list stays
            // empty and value is ignored.
            if (this.resultAnswer ==  StatesResult.Правильный )
                Convert(value);
        }

		/// <param name="sd">Строка индикации, полученная от счетчика</param>
		public void Convert(string sd)
		{
			// Clearing first means that an empty string, a string of another length or a failed
			// parse leaves no names from an earlier call.
			this.listNameIndication.Clear() ;
			try{
			if(!string.IsNullOrEmpty(sd))
			{
				// 5-character form: one decimal row digit, then four hex digits. Example: "12001"
				// gives row 1 and ResultHex "2001", which is 8193, so bits 0 and 13 are set.
				if(sd.Length == 5)
				{
					// Int32.Parse throws on a non-digit, and the catch below logs it with the list
					// still empty. A digit above 4 passes here but makes the nameART lookup throw
					// at the first set bit.
					this.indexCircle = Int32.Parse(sd.Substring(0, 1)) ;
					
					int i = 0;
					int j = 0;
					
					this.resultHex = sd.Substring(1, 4) ;
					// A mask that is not valid hex counts as 0, so no names are added, while
					// ResultHex still holds the raw text.
					if(Int32.TryParse(this.resultHex, System.Globalization.NumberStyles.HexNumber, null, out i) == true)
					{
						j = i;
					}else{
						j = 0 ;
					}
					// ResultBin keeps the 16-digit binary text of the mask, or of 0 when the hex
					// parse failed.
					this.resultBin = Utilites.IntToBin(j, 16);

					if(!string.IsNullOrEmpty(resultBin))
					{
						// With a 16-character string, character 15-k is read for column k, so the
						// last character selects column 0 and the first selects column 15. Each
						// '1' adds the name from the row chosen by indexCircle.
						for(int k=0; k<resultBin.Length; ++k)
						{
							if( resultBin[15-k] == '1' )
							{
								this.listNameIndication.Add(nameART[indexCircle, k]) ;
							}
						}
					}
				}else if(sd.Length == 11)
				{
					// 11-character form: each 'Y' turns on one label and any other character adds
					// an empty string. The list therefore always holds seven entries in a fixed
					// order: tariff 1 to 4, sum, date, time. Example: "NNYNYNNNYNY" gives "Тариф
					// 1", "", "Тариф 3", "", "Сумма", "", "Время".
					this.listNameIndication.Clear();
					// Tariff 1 is read from position 4, tariff 2 from 0, tariff 3 from 2 and
					// tariff 4 from 6. Positions 1, 3, 5 and 7 are not read.
					if(sd[4] == 'Y')
					{
						this.listNameIndication.Add("Тариф 1" ) ;
					}else{
						this.listNameIndication.Add("" ) ;
					}
					if(sd[0] == 'Y')
					{
						this.listNameIndication.Add("Тариф 2" ) ;
					}else{
						this.listNameIndication.Add("" ) ;
					}
					if(sd[2] == 'Y')
					{
						this.listNameIndication.Add("Тариф 3" ) ;
					}else{
						this.listNameIndication.Add("" ) ;
					}
					if(sd[6] == 'Y')
					{
						this.listNameIndication.Add("Тариф 4" ) ;
					}else{
						this.listNameIndication.Add("" ) ;
					}
					
					if(sd[8] == 'Y')
					{
						this.listNameIndication.Add("Сумма" ) ;
					}else{
						this.listNameIndication.Add("" ) ;
					}
					if(sd[9] == 'Y')
					{
						this.listNameIndication.Add("Дата" ) ;
					}else{
						this.listNameIndication.Add("" ) ;
					}
					if(sd[10] == 'Y')
					{
						this.listNameIndication.Add("Время" ) ;
					}else{
						this.listNameIndication.Add("" ) ;
					}
				}
			}
			}catch(Exception ex)
			{
				// Errors are only logged. The method returns normally, keeping any names added
				// before the exception.
				Log.Message(LogLevel.Error, "Indication::Convert() error: " + ex.Message) ;
			}
		}
		
		/// <summary>
		/// Индекс круга 5-и стрек индикации
		/// </summary>
		public int IndexCircle
		{
			get { return this.indexCircle ; }
			set { this.indexCircle = value ; }
		}
		
		/// <summary>
		/// Результат обработки входящих данных в 16-ричном представлении
		/// </summary>
		public string ResultHex
		{
			get { return this.resultHex ; }
			set { this.resultHex = value ; }
		}
		
		/// <summary>
		/// Результат обработки входящих данных в 2-ичном представлении
		/// </summary>
		public string ResultBin
		{
			get { return this.resultBin ; }
			set { this.resultBin = value ; }
		}
		
		/// <summary>
		/// Результат полчения ответа от счетчика
		/// </summary>
		public StatesResult ResultAnswer
		{
			get { return this.resultAnswer ; }
			set { this.resultAnswer = value ; }
		}
		
		/// <summary>
		/// Информация об индикации
		/// </summary>
		public System.Collections.Generic.List<string> ListNameIndication
		{
			// Returns the live list, not a copy. Convert clears and refills this same instance, so
			// a caller holding it sees each new decode.
			get { return this.listNameIndication ; }
		}

		#region Члены класса
		private string[,] nameART;
		
		/// <summary>
		/// Row digit of the last 5-character decode. An 11-character string leaves this field,
		/// resultHex and resultBin unchanged.
		/// </summary>
		private int indexCircle ;
		private string resultHex ;
		private string resultBin ;
		
		private StatesResult resultAnswer ;
        
		private System.Collections.Generic.List<string> listNameIndication ;
		#endregion
	}
}
