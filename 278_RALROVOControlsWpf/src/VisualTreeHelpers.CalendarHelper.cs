/*
 * Returns the number of days in a month numbered 1 to 12, with the caller saying whether the year
 * is a leap year instead of passing the year.
 */
namespace RALROVO.Controls.Wpf
{
    public static class DateHelpers
    {
        public static int DaysInMonth(int month, bool leapYear)
        {
            int result;

            // Any month other than 4, 6, 9 and 11 falls to 31, including out-of-range values such
            // as 0 or 13.
            switch (month)
            {
                case 4:
                case 6:
                case 9:
                case 11:
                    {
                        result = 30;
                        break;
                    }
                default:
                    {
                        result = 31;
                        break;
                    }
            }

            // February overrides the default of 31: 29 in a leap year, otherwise 28.
            if (month == 2)
            {
                if (leapYear)
                {
                    result = 29;
                }
                else
                {
                    result = 28;
                }
            }

            return result;
        }
    }
}
