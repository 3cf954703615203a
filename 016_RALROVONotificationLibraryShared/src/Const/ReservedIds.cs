/*
 * Holds four fixed GUIDs as static readonly fields, so each value is built once when the class is
 * first used and cannot be reassigned afterwards.
 */
using System;

namespace RALROVO.NotificationLibrary.Shared.Const
{
    public static class ReservedIds
    {
        public static readonly Guid GraphRepetitionConditionDefaultId = new Guid("458E20FA-95D9-46A0-B318-7D6F6CB1200B");
        public static readonly Guid GraphRepetitionTransitionDefaultId = new Guid("7863ABC0-FD3F-4B3A-89DA-82243AC72CC1");
        public static readonly Guid GraphRepetitionGraphItemDefaultId = new Guid("AF824681-FB87-4AD4-AD1F-76EC84BB9A64");
        public static readonly Guid GraphRepetitionActionDefaultId = new Guid("FC8407C2-1A2C-4EA3-8AD4-D5E18D55B15A");
    }
}
