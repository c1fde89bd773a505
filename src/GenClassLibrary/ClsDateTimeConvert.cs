/*
 * Converts day-first date strings into month-first strings or DateTime values. Each method splits
 * the input on one separator and reads the parts as day, month and year, so "dd-MM-yyyy" becomes
 * MM-dd-yyyy. An input with fewer than three parts, non-numeric parts or an impossible day throws.
 * ConvertDate3 and ConvertDate1 format the date month-first and parse it back with the invariant
 * culture, which reads month first.
 */
using System;

namespace GenClassLibrary
{
    public class DateTimeConvert
    {

        public string ConvertDate(string dt)
        {
            string[] sp = dt.Split(new char[] { '-' });
            DateTime t = new DateTime(Convert.ToInt32(sp[2]), Convert.ToInt32(sp[1]), Convert.ToInt32(sp[0]));
            return string.Format("{0:MM-dd-yyyy}", t);

        }

        public DateTime ConvertDate3(string dt)
        {
            string[] sp = dt.Split(new char[] { '-' });
            DateTime t = new DateTime(Convert.ToInt32(sp[2]), Convert.ToInt32(sp[1]), Convert.ToInt32(sp[0]));
            return Convert.ToDateTime(string.Format("{0:MM-dd-yyyy}", t), System.Globalization.CultureInfo.InvariantCulture);

        }

        public DateTime ConvertDate1(string dt)
        {
            // This overload splits on '/' rather than '-'.
            string[] sp = dt.Split(new char[] { '/' });
            DateTime t = new DateTime(Convert.ToInt32(sp[2]), Convert.ToInt32(sp[1]), Convert.ToInt32(sp[0]));
            return Convert.ToDateTime(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", t), System.Globalization.CultureInfo.InvariantCulture);
        }

        public DateTime ConvertDate2(string dt)
        {
            string[] sp = dt.Split(new char[] { '-' });
            DateTime t = new DateTime(Convert.ToInt32(sp[2]), Convert.ToInt32(sp[1]), Convert.ToInt32(sp[0]));
            return t;
        }

    }
}
