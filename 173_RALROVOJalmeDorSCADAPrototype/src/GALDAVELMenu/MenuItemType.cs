/*
 * Kinds of menu item: static text, login, date-time, indicators, setters, alarm status and Tpg
 * values.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu
{
    public enum MenuItemType
    {
        StaticText,
        Login,
        DateTime,
        AnalogIndicator,
        DigitalIndicator,
        AnalogSetter,
        DigitalSetter,
        AlarmStatus,
        TpgBool,
        TpgInt,
        TpgDouble
    }
}
