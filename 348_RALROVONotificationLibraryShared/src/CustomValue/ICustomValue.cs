using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using System;

namespace RALROVO.NotificationLibrary.Shared.CustomValue
{
    /// <summary>
    /// Реализация { get; set;} JSON-сериализации типа
    /// </summary>
    public interface ICustomValue : IJsonType, IDataWithId
    {
        string Name { get; set; }
        object ValueAsObject { get; }
    }

    /// <summary>
    /// Не JSON-сериализуем
    /// </summary>
    public interface ICustomValueComparator<T> : IJsonType
    {
        /// <summary>
        /// Returns true when value relates to param by the comparator's rule.
        /// </summary>
        bool Compare(ICustomValue<T> value, T param);
    }

    /// <summary>
    /// Не JSON-сериализуем
    /// </summary>
    public interface ICustomValueOperator<T> : IJsonType
    {
        /// <summary>
        /// result is passed by ref, so the operator may replace the instance as well as change its
        /// value.
        /// </summary>
        void Compute(ref ICustomValue<T> result, T param);
    }

    public interface ICustomValue<T> : ICustomValue
    {
        /// <summary>
        /// Тип T выбран из числа ниже. Его просто реализовать { get; set;} для JSON-сериализации
        /// string, decimal, char, int, bool, Guid, DateTime
        /// </summary>
        T Value { get; set; }
    }

    public enum CustomValueComparatorNumberType
    {
        /// <summary>
        /// Greater-than, greater-or-equal, less-than, less-or-equal, equal.
        /// </summary>
        GT, GTE, LT, LTE, EQ
    }

    public enum CustomValueOperatorNumberType
    {
        /// <summary>
        /// Replace overwrites the value with the parameter rather than computing from it.
        /// </summary>
        Add, Subtract, Divide, Multiply, Replace
    }
}
