/*
 * Models a date whose day, month and year parts are each an integer with a recurring flag, where a
 * recurring part stands for any value. DateItemValue keeps the number in Value and the flag as the
 * "IsReccurent" option of its base class, and defines equality, hashing and a text form over both.
 * DateValue groups three such parts, builds them from plain integers or from existing parts,
 * deep-copies them and prints them as day.month.year.
 */
using System;

namespace RALROVO.Controls.Wpf
{
    public class DateItemValue : ValueWithOptions<int>, IEquatable<DateItemValue>
    {
        public DateItemValue() : this(0, false) { }

        public DateItemValue(bool isReccurent) : this(0, isReccurent) { }

        public DateItemValue(int value) : this(value, false) { }

        public DateItemValue(int value, bool isReccurent) : base(value, "IsReccurent", isReccurent) { }

        /// <summary>
        /// Builds a new item from the current number and flag, so changing the copy leaves this
        /// item unchanged.
        /// </summary>
        public DateItemValue Copy()
        {
            return new DateItemValue(this.Value, (bool)this["IsReccurent"]);
        }

        /// <summary>
        /// Two items are equal only when both the flag and the number match; a null argument gives
        /// false.
        /// </summary>
        public bool Equals(DateItemValue other)
        {
            if (other == null)
                return false;

            if (!object.Equals(this["IsReccurent"], other["IsReccurent"]))
                return false;
            if (this.Value == other.Value)
                return true;

            return false;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as DateItemValue);
        }

        /// <summary>
        /// Uses the same two fields that Equals compares, so equal items get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Value.GetHashCode() ^ this["IsReccurent"].GetHashCode();
        }

        /// <summary>
        /// A recurring part prints as "*" whatever its number, so day 5, recurring month and year
        /// 2024 print as 5.*.2024.
        /// </summary>
        public override string ToString()
        {
            return ((bool)this["IsReccurent"]) ? "*" : this.Value.ToString();
        }
    }

    public class DateValue
    {
        private DateItemValue m_Day = null;
        private DateItemValue m_Month = null;
        private DateItemValue m_Year = null;

        public DateItemValue Day { get => m_Day; set => m_Day = value; }
        public DateItemValue Month { get => m_Month; set => m_Month = value; }
        public DateItemValue Year { get => m_Year; set => m_Year = value; }

        /// <summary>
        /// Fills each part from DateTime.Now, with no part marked recurring.
        /// </summary>
        public DateValue() : this(DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year) { }

        public DateValue(int day, int month, int year)
        {
            this.Day = new DateItemValue(day);
            this.Month = new DateItemValue(month);
            this.Year = new DateItemValue(year);
        }

        public DateValue(DateItemValue day, DateItemValue month, DateItemValue year)
        {
            this.Day = day;
            this.Month = month;
            this.Year = year;
        }

        /// <summary>
        /// Each part is copied on its own, and a null part stays null instead of keeping the
        /// current date set by the default constructor.
        /// </summary>
        public DateValue Copy()
        {
            DateValue value = new DateValue();
            value.Day = this.Day == null ? null : this.Day.Copy();
            value.Month = this.Month == null ? null : this.Month.Copy();
            value.Year = this.Year == null ? null : this.Year.Copy();

            return value;
        }

        public override string ToString()
        {
            return RALROVO.Core.Gettext.SH.Format("{0}.{1}.{2}", this.Day, this.Month, this.Year);
        }
    }
}
