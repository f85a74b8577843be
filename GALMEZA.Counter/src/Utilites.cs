/*
 * Static helpers for formatting and converting small values: padding strings with zeros or spaces,
 * turning minutes into hh:mm text and back, testing for the last day of a month, parsing hex and
 * binary digits, and mapping a date to a weekday index. The name tables are indexed from zero, and
 * the weekday tables start with Sunday, so GetDayofWeek results index them directly.
 */
using System;

namespace GALMEZA.Counter
{
    public class Utilites
    {

        /// <summary>
        /// Index 0 is January, so a 1-based month m reads Month[m - 1].
        /// </summary>
        public static readonly string[] Month = { "Январь", "Февраль", "Март", "Апрель", "Май", "Июнь", "Июль", "Август", "Сентябрь", "Октябрь", "Ноябрь", "Декабрь" };
        public static readonly string[] MonthShort = { "Янв", "Фев", "Мар", "Апр", "Май", "Июн", "Июл", "Авг", "Сен", "Окт", "Ноя", "Дек" };
        /// <summary>
        /// Eight entries: Sunday at 0 through Saturday at 6, plus a holiday name at 7 that
        /// GetDayofWeek never returns.
        /// </summary>
        public static readonly string[] Weekday = {"Воскресенье", "Понедельник", "Вторник", "Среда", "Четверг", "Пятница", "Суббота", "Праздник"};
        public static readonly string[] WeekdayShort = {"Вос.", "Пн.", "Вт.", "Ср.", "Чет.", "Пят.", "Суб.", "Празд."};
        public static readonly string[] WeekdaySmall = {"Вс", "Пн", "Вт", "Ср", "Чт", "Пт", "Сб", "Пр"};
        /// <summary>
        /// Дополнение числа до нужного числа цифр слева 0
        /// </summary>
        /// <param name="s"> строковое значение числа</param>
        /// <param name="digit"> количество цифр в числе</param>
        /// <returns></returns>
        public static String AddZeroToStr(String s,int digit)
        {
            // Starts as null, and concatenating null adds nothing, so a string of digit or more
            // characters comes back unchanged and is never cut: ("7", 3) gives "007" and ("1234",
            // 2) gives "1234". A null s throws at s.Length.
            String zero = null;
            if(s.Length < digit)
            {
                for (int x = s.Length; x < digit; x++)
                {
                    zero += "0";
                }    
            }
            return zero+s;
        
        }

        /// <summary>
        /// Pads s on the right with spaces to exactly digit characters, or cuts it to digit: ("ab",
        /// 4) gives "ab  " and ("abcdef", 3) gives "abc". A null s gives digit spaces, or null when
        /// digit is 0.
        /// </summary>
        public static String AddSpaceToStr(String s, int digit)
        {
            String space = null;
            if (s != null)
            {
                if (s.Length < digit)
                {
                    space = s;
                    for (int x = s.Length; x < digit; x++)
                    {
                        space += " ";
                    }
                }
                else
                    space = s.Substring(0, digit);
            }
            else
                for (int x = 0; x < digit; x++)
                {
                    space += " ";
                }
            return space;

        }
        /// <summary>
        /// Дополнение числа до нужного числа цифр слева 0
        /// </summary>
        /// <param name="x"> значение числа</param>
        /// <param name="digit"> количество цифр в числе</param>
        /// <returns></returns>
        public static String AddZeroToStr(int x, int digit)
        {
            // Same left padding applied to the int's decimal text: (5, 2) gives "05".
            String Value = x.ToString();
            String zero = null;
            if (Value.Length < digit)
            {
                for (int c = Value.Length; c < digit; c++)
                {
                    zero += "0";
                }
            }
            return zero + Value;

        }
        /// <summary>
        /// Преабразует количество минут в числовое значение времени
        /// </summary>
        /// <param name="min"> количество минут</param>
        /// <returns></returns>
        public static String MinutesToHour(int min)
        {
            // Splits into whole hours and leftover minutes, so 90 gives 01:30. Hours above 23
            // become 0 while the minutes stay, so 1530 gives 00:30.
            int H = min / 60;
            int M = min - H * 60;
            if (H > 23) 
                H = 0;
            String hour = H.ToString("00")+":"+M.ToString("00");
           
            return hour;
        }
        /// <summary>
        /// Преобразует часовую строку в значение минут
        /// </summary>
        /// <param name="s"> часовая строка</param>
        /// <returns></returns>
        public static int HourTimeToMin(String s)
        {
            int h  =0;
            int m = 0;
            // Expects hh at positions 0-1 and mm at 3-4, as MinutesToHour writes them: "01:30"
            // gives 90. A part that fails to parse counts as 0, and a string shorter than five
            // characters throws.
            Int32.TryParse(s.Substring(0,2), out h);
            Int32.TryParse(s.Substring(3,2), out m);
            return h*60+m;
        }

        /// <summary>
        /// True when Day is the last day of Month. February ends on 29 when Year divides by 4 and
        /// on 28 otherwise. January to June end on 31 for odd months and 30 for even ones. July and
        /// August end on 31, and September to December alternate 30 and 31. So (30, 4, y) and (31,
        /// 12, y) are true, and (30, 1, y) is false.
        /// </summary>
        public static Boolean IsEndMonth(int Day, int Month, int Year)
        {
            if (Month == 2 && (Year % 4) == 0 && Day == 29)
                return true;
            if (Month == 2 && (Year % 4) != 0 && Day == 28)
                return true;
            if (Month == 7 && Day == 31)
                return true;
            if (Month == 8 && Day == 31)
                return true;
            if (Month != 2 && Month < 7)
            {
                if (Month % 2 != 0 && Day == 31)
                    return true;
                if (Month % 2 == 0 && Day == 30)
                    return true;
            }
            if (Month != 2 && Month > 8)
            {
                if (Month % 2 != 0 && Day == 30)
                    return true;
                if (Month % 2 == 0 && Day == 31)
                    return true;
            }
            return false;
        }


        public static int HexToInt(String strHex)
        { 
            int i =0; 
           // Takes hex digits only, with no 0x prefix: "1F" gives 31 and "FFFFFFFF" gives -1.
           // Invalid text throws FormatException.
           i = Int32.Parse(strHex, System.Globalization.NumberStyles.HexNumber); 
 
         return i; 
        }

        /// <summary>
        /// Maps Sunday to 0 through Saturday to 6, matching the order of the weekday tables.
        /// </summary>
        public static int GetDayofWeek(DateTime d)
        {
            int DayOfWeek = 0;
            if(d.DayOfWeek == 0)
                DayOfWeek = 0;
            if(d.DayOfWeek == System.DayOfWeek.Monday)
                DayOfWeek = 1;
            if(d.DayOfWeek == System.DayOfWeek.Tuesday)
                DayOfWeek = 2;
            if(d.DayOfWeek == System.DayOfWeek.Wednesday)
                DayOfWeek =3;
            if(d.DayOfWeek == System.DayOfWeek.Thursday)
                DayOfWeek = 4;
            if(d.DayOfWeek == System.DayOfWeek.Friday)
                DayOfWeek = 5;
            if(d.DayOfWeek == System.DayOfWeek.Saturday)
                DayOfWeek = 6;
            return DayOfWeek;
        }

        /// <summary>
        /// The last character is bit 0, and any character other than '1' counts as 0: "101" gives
        /// 5, and an empty string gives 0.
        /// </summary>
        public static int BinToInt(String s)
        { 
            int i = 0; 
            int len = s.Length-1; 
            for(int a = 0 ; a<= len ; a++) 
            { 
                if(s[len-a] == '1') 
                    i = i + (1<<a); 
            } 
            return i; 
        }

        /// <summary>
        /// Двоичная запись числа, старший разряд первым, дополненная слева 0 до digits цифр:
        /// 0xE4 с digits 8 даёт "11100100".
        /// </summary>
        public static String IntToBin(int value, int digits)
        {
            // Convert.ToString(value, 2) gives the shortest binary form, which padding never
            // shortens; a negative value comes out as all 32 bits.
            return AddZeroToStr(Convert.ToString(value, 2), digits);
        }

        /// <summary>
        /// Here the first argument is the lowest bit, the reverse of the string overload: ('1',
        /// '0') gives 1 and ('0', '1') gives 2.
        /// </summary>
        public static int BinToInt(Char c0, Char c1)
        { 
            int i = 0; 
            if(c0 == '1') 
                i = i+1; 
            if(c1 == '1') 
                i = i + 2; 
            return i; 
        }

        /// <summary>
        /// c0 weighs 1, c1 weighs 2 and c2 weighs 4, so ('1', '0', '1') gives 5.
        /// </summary>
        public static int BinToInt(Char c0, Char c1,Char c2)
        {
            int i = 0;
            if (c0 == '1') i = i + 1;
            if (c1 == '1') i = i + 2;
            if (c2 == '1') i = i + 4;

            return i;

        }

        /// <summary>
        /// Four bits with c3 the highest: ('0', '0', '0', '1') gives 8.
        /// </summary>
        public static int BinToInt(Char c0, Char c1, Char c2,Char c3)
        {
            int i = 0;
            if (c0 == '1') i = i + 1;
            if (c1 == '1') i = i + 2;
            if (c2 == '1') i = i + 4;
            if (c3 == '1') i = i + 8;

            return i;

        }

        /// <summary>
        /// Определяет какую часть значения составляет значение индексов данного получасовго среза
        /// </summary>
        /// <param name="index">значение индекса от 1 до 48</param>
        /// <returns></returns>
        public static float IndexHalf(int index)
        {
            // Integer division counts the whole 48s to remove before dividing by 48: index 12
            // gives 0.25 and 47 gives 47/48, while 48 and 96 both wrap to 0.
            float value = 0;
            int half = index / 48;
            value =(float)((index - half * 48)/(float)48);
            return value;
        }


    }
}
