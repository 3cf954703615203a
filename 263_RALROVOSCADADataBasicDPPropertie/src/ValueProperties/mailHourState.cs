/*
 * Stores a date, a numeric value, a title and a drawing color, all set together by its
 * constructor.
 */
using System;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    struct mailHourState
    {
        public DateTime Date;
        public double Value;
        public string Title;
        public System.Drawing.Color Color;

        public mailHourState(DateTime date, double value, string title, System.Drawing.Color color)
        {
            Date = date;
            Value = value;
            Title = title;
            Color = color;
        }
    }
}
