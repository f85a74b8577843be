/*
 * Reads and writes the meter's table of holidays and special days, one cell per packet. Read
 * queues one packet per cell, 32 for ART and 16 otherwise, and Computing turns each answer into a
 * WeekDay appended to Holidays. Write and WriteGroup send one packet per entry of ListValueWrite.
 * FillWriteData builds those entries from Holidays, and FillData rebuilds Holidays from them. The
 * entry format holds two decimal digits each for cell, day and month, plus the type on ART.
 */
using System;
using System.Collections.Generic;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
/// <summary>
/// Выходные и праздничные дни
/// </summary>
public class Weeekend : Field
{
	#region Члены класса
	public double scale = 1.0 ;
	/// <summary>
	/// When false, Read clears Holidays and queues nothing.
	/// </summary>
	private bool enableMultiTarif = true ;
	
	/// <summary>
	/// Filled by Computing, FillData or AddHoliday; cleared at the start of each Read.
	/// </summary>
	private List<WeekDay> holidays = new List<WeekDay>() ;
	
	public string format ;
	#endregion

	#region Свойства
	public bool EnableMultiTarif
	{
		get { return this.enableMultiTarif ; }
		set { this.enableMultiTarif = value ; }
	}
	
	/// <summary>
	/// Выходные и празнечные дни
	/// </summary>
	public List<WeekDay> Holidays
	{
		get { return this.holidays ; }
		set { this.holidays = value ; }
	}
	#endregion

	#region Методы
	public void AddHoliday(WeekDay week)
	{
		this.holidays.Add(week ) ;
	}

    /// <summary>
    /// One cell of the table: cell index, day, month and day type. Month and TypeDay hold display
    /// names taken from the Utilites tables.
    /// </summary>
    public class WeekDay
    {
        #region Конструкторы
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="day"></param>
        /// <param name="month"></param>
        /// <param name="typ"></param>
        public WeekDay(int Index, int day, int month, int typ)
        {
            index = Index;
            this.day = day;
            this.month = month;
            typy_ = typ;
            // The month name is looked up at month-1 and the day type at typ. A value outside
            // either table shows "--" or "-" instead of throwing.
            if (0 <= this.month - 1 && this.month - 1 < Utilites.Month.Length)
                month_s = Utilites.Month[this.month - 1];
            else
                month_s = "--";

            if (0 <= typy_ && typy_ < Utilites.Weekday.Length)
                type_s = Utilites.Weekday[typy_];
            else
                type_s = "-";
        }

        /// <summary>
        /// данные с монитора
        /// </summary>
        /// <param name="s"></param>
        public WeekDay(string s)
        {
            // Expects 8 decimal digits (ART): cell, day, month, type, two digits each; "03250107"
            // is cell 3, day 25, month 1, type 7. The 6-digit form (Seb) has no type, which is 7
            // as Computing sets for Seb. Any other length leaves all fields at their defaults,
            // and the names stay null.
            if (s != null && (s.Length == 8 || s.Length == 6))
            {
                try
                {
                    index = Int32.Parse(s.Substring(0, 2));
                    day = Int32.Parse(s.Substring(2, 2));
                    month = Int32.Parse(s.Substring(4, 2));
                    typy_ = s.Length == 8 ? Int32.Parse(s.Substring(6, 2)) : 7;
                    if (0 <= month - 1 && month - 1 < Utilites.Month.Length)
                        month_s = Utilites.Month[month - 1];
                    else
                        month_s = "--";

                    if (0 <= typy_ && typy_ < Utilites.Weekday.Length)
                        type_s = Utilites.Weekday[typy_];
                    else
                        type_s = "-";
                }
                catch
                {
                    // A non-numeric field gives 1 January and type 0; the index keeps any value
                    // parsed before the failure.
                    day = 1;
                    month = 1;
                    typy_ = 0;
                    month_s = "--";
                    type_s = "-";
                }
            }
        }
        #endregion

        #region Члень класса
        /// <summary>
        /// День
        /// </summary>
        public int Day
         {
            get { return day; }
            set { day = value; }
         }

        /// <summary>
        /// Месяц
        /// </summary>
        public string Month
         {
            get { return this.month_s; }
            set { this.month_s = value; }
         }

        /// <summary>
        /// Тип дня
        /// </summary>
        public string TypeDay
        {
            get { return this.type_s; }
            set { this.type_s = value; }
        }

        /// <summary>
        /// Ячейка
        /// </summary>
        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        public StatesResult Result
        {
            get { return result; }
            set { result = value; }
        }
        #endregion
        #region Методы
        /// <summary>
        /// Данные для посылки в счетчик
        /// </summary>
        /// <returns></returns>
        public string ToWriteString(bool isArt)
        {
            // Decimal, two digits per field: cell 3, 25 January, type 7 gives "03250107" for ART
            // and "032501" otherwise. The string constructor reads the same layout back.
            if (isArt)
                return index.ToString("00") + day.ToString("00") + month.ToString("00") + typy_.ToString("00");
            else
                return index.ToString("00") + day.ToString("00") + month.ToString("00");
        }
        #endregion
        #region Члены класса
        private int index;

        private int day;

        private int month;

        private int typy_;

        private string month_s;

        private string type_s;
        private StatesResult result = StatesResult.Правильный;
        #endregion
    }
	#endregion

	#region Обработка ответа счетчика
	public override void Computing()
	{
		base.Computing();	
			try{
					if(EnableRead == true)
					{
                        int index = 0;
                        // The cell index comes from DefaultPack.Data, and is 0 when that is not
                        // numeric.
                        if(Int32.TryParse(DefaultPack.Data, out index) == false)
                            index = 0;
						if(this.Result == StatesResult.Правильный)
						{
							string b = null ;

                            int day = 1;
                            int month = 1;
                            int typ = 1;
                            if(IsART())
                            {
                                // ART answers hold day and month as hex and the type as decimal,
                                // starting at index 6. Other meters hold only day and month,
                                // starting at index 5, and their type is fixed at 7. For example,
                                // "19" and "01" give day 25, month 1. A failed TryParse sets its
                                // output to 0, replacing the default of 1.
                                b = Answer.Substring(6, 6) ;

                                Int32.TryParse(b.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, null, out day);
                                Int32.TryParse(b.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, null, out month);
                                Int32.TryParse(b.Substring(4, 2), out typ);
                            }
                            else
                            {
                                b = Answer.Substring(5, 4);
                                Int32.TryParse(b.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, null, out day);
                                Int32.TryParse(b.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, null, out month);
                                typ = 7;
                            }

                            WeekDay hol = new WeekDay(index, day, month, typ);
							hol.Result = this.Result ;
							AddHoliday(hol);
							// The value added to the read list uses the decimal write form, the
							// same layout as ListValueWrite entries.
							this.AddValueToRead(hol.ToWriteString(IsART()));
                        }
                        else
                        {
                            // A failed answer still adds a holiday with 1 January and type 0, so
                            // the failed cell keeps a place in Holidays.
                            WeekDay hol = new WeekDay(index, 1, 1, 0);
                            hol.Result = this.Result;
							AddHoliday(hol);
							AddValueToRead( NetKernel.ResultToString(Result) );
						}
				}
				}catch(Exception ex)
				{
					Log.Message(LogLevel.Error, "Weeekend::Computing() error: " + ex.Message) ;
				}
	}

	public void FillData()
	{
		// Replaces Holidays with one WeekDay per write entry. An entry of the wrong length gives a
		// WeekDay with default fields.
		this.holidays.Clear() ;
		for(int i = 0, cnt = this.ListValueWrite.Count; i < cnt; ++i)
		{
			string s = this.ListValueWrite[i] ;
			WeekDay wd = new WeekDay(s) ;
			this.holidays.Add(wd) ;
		}
	}
	
	public void FillWriteData(bool art)
	{
		// Rebuilds the write list from Holidays in the same order. Pass true for ART to include
		// the type digits.
		this.ListValueWrite.Clear();
		for(int i = 0, cnt = this.holidays.Count; i < cnt; ++i)
		{
			ListValueWrite.Add(holidays[i].ToWriteString(art)) ;
		}
	}
	
	public void SetStd()
	{
	}
	#endregion

	#region Чтение и запись данных
	public override void Read()
	{
		this.holidays.Clear() ;
		if(this.enableMultiTarif == false)
		{
			return ;
		}
		base.Read();
		
		try{
		// Counts each queued packet, so it ends equal to the number of cells requested.
		this.CountIsReading = 0;
		
		int cellCount = 32;
            if (IsART())
                cellCount = 32;
            else
                cellCount = 16;

        for (int i = 0; i < cellCount; ++i)
		{
			Packet dp = new Packet(this.DefaultPack);
			dp.EnableRead = true ;
			// Each packet is a copy of the default packet whose data is the 1-based cell number as
			// two digits: "01" up to "32" or "16".
			dp.Data = Utilites.AddZeroToStr((i + 1), 2);
			AddPacs(dp);
			this.CountIsReading++ ;
            }
		}catch(Exception ex)
		{
			Log.Message(LogLevel.Error, "Weeekend::Read() error: " + ex.Message) ;
		}
	}

	/// <param name="data">Передаваемые данные в методе записи</param>
	public override void Write(string data)
	{
		base.Write(data);
		for(int i = 1, cnt = this.ListValueWrite.Count; i <= cnt; ++i)
		{
			Packet dp = new Packet(this.DefaultPack);
			dp.EnableWrite = true ;
			int day = 0 ;
			// Each entry needs at least 6 characters, or 8 for ART. Day and month are read as
			// decimal and re-sent as two hex digits, while cell and type are copied, so "03250107"
			// is sent as "03190107".
			Int32.TryParse(this.ListValueWrite[i-1].Substring(2, 2), out day);
			int month = 0;
			Int32.TryParse(this.ListValueWrite[i-1].Substring(4, 2), out month);
            string sd = null;
            if(IsART())
            {
                string dayType = this.ListValueWrite[i - 1].Substring(6, 2);
                sd = this.ListValueWrite[i-1].Substring(0, 2) + day.ToString("X2") + month.ToString("X2") + dayType;
            }
            else
            {
                sd = this.ListValueWrite[i-1].Substring(0, 2) + day.ToString("X2") + month.ToString("X2");
            }
			dp.Data = sd;
			this.AddPacs(dp);
			
			this.CountWriteCommands++ ;
		}
	}


	public override void WriteGroup(string data)
	{
		base.WriteGroup(data);
		// Builds the same packets as Write, but flagged for group writing.
		for(int i = 1, cnt = this.ListValueWrite.Count; i <= cnt; ++i)
		{
			Packet dp = new Packet(this.DefaultPack);
			dp.EnableWriteGroup = true ;
			int day = 0 ;
			Int32.TryParse(this.ListValueWrite[i-1].Substring(2, 2), out day);
			int month = 0;
			Int32.TryParse(this.ListValueWrite[i-1].Substring(4, 2), out month);
            string sd = null;
            if (IsART())
            {
                string dayType = this.ListValueWrite[i - 1].Substring(6, 2);
                sd = this.ListValueWrite[i - 1].Substring(0, 2) + day.ToString("X2") + month.ToString("X2") + dayType;
            }
            else
            {
                sd = this.ListValueWrite[i - 1].Substring(0, 2) + day.ToString("X2") + month.ToString("X2");
            }
			dp.Data = sd;
			this.AddPacs(dp);
			
			this.CountWriteCommands++ ;
		}
	}
	#endregion
}
}
