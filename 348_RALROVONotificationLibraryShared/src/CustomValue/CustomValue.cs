/*
 * Typed custom values that are changed by arithmetic and tested by comparison, plus operator and
 * comparator objects that apply one chosen operation to such a value. An operator or comparator
 * holds only its operation type; its Compute or Compare checks that the value is a
 * CustomValueNumber<T> and forwards to the value's own Compute or Compare, where the arithmetic
 * lives. CustomValueNumberInt supplies that arithmetic for int.
 */
using System;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using Newtonsoft.Json;

namespace RALROVO.NotificationLibrary.Shared.CustomValue {

    public abstract class CustomValue<T, TOperatorType, TComparatorType> : ICustomValue<T>, ICustomValue, IJsonType, IDataWithId {
        #region public properties
        public String Name { get; set; }
        public Guid Id { get; set; }
        #endregion

        public CustomValue() {
        }

        /// <summary>
        /// Leaves Id as Guid.Empty; the Guid constructor below leaves Name null instead.
        /// </summary>
        public CustomValue(String name, T initialValue) {
            Name = name;
            Value = initialValue;
        }

        public CustomValue(Guid id, T initialValue) {
            Id = id;
            Value = initialValue;
        }

        #region Value

        public abstract void Compute(TOperatorType operatorType, T param);
        public abstract bool Compare(TComparatorType comparatorType, T param);
        public T Value { get; set; }
        /// <summary>
        /// Returns Value boxed as object, letting callers read it without knowing T.
        /// </summary>
        public object ValueAsObject { get { return Value; } }

        #endregion
    }

    public abstract class CustomValueOperator<T, TOperatorType> : ICustomValueOperator<T>, IJsonType {
        #region public properties
        public TOperatorType OperatorType { get; private set; }
        #endregion

        public CustomValueOperator(TOperatorType operatorType) {
            OperatorType = operatorType;
        }

        /// <summary>
        /// The number implementation below changes the value object in place and does not reassign
        /// result.
        /// </summary>
        public abstract void Compute(ref ICustomValue<T> result, T param);
    }

    public abstract class CustomValueComparator<T, TComparatorType> : ICustomValueComparator<T>, IJsonType {
        #region public properties
        public TComparatorType ComparatorType { get; private set; }
        #endregion

        public CustomValueComparator(TComparatorType comparatorType) {
            ComparatorType = comparatorType;
        }

        public abstract bool Compare(ICustomValue<T> value, T param);
    }

    /// <summary>
    /// Fixes the operator and comparator enum types for numeric values; subclasses choose T and
    /// implement the arithmetic.
    /// </summary>
    public abstract class CustomValueNumber<T> : CustomValue<T, CustomValueOperatorNumberType, CustomValueComparatorNumberType> {
        #region Constructors

        public CustomValueNumber()
            : base() {
        }

        public CustomValueNumber(String name, T initialValue) : base(name, initialValue) { }

        public CustomValueNumber(Guid id, T initialValue) : base(id, initialValue) { }

        #endregion
    }


    public class CustomValueOperatorNumber<T> : CustomValueOperator<T, CustomValueOperatorNumberType> {
        #region Constructors

        public CustomValueOperatorNumber(CustomValueOperatorNumberType operatorType)
            : base(operatorType) {
        }

        #endregion

        /// <summary>
        /// Only a CustomValueNumber&lt;T&gt; is accepted; any other ICustomValue&lt;T&gt; makes it
        /// throw with the actual type in the message. A match forwards OperatorType and param to
        /// the value.
        /// </summary>
        public override void Compute(ref ICustomValue<T> result, T param) {
            var customValueNumber = result as CustomValueNumber<T>;
            if (customValueNumber != null)
                customValueNumber.Compute(OperatorType, param);
            else
                throw new Exception("Bad CustomValueType passed to CustomValueOperatorNumber. Expected CustomValueNumber, current: " + (result.GetType()?.ToString() ?? "NULL"));
        }
    }

    public class CustomValueComparatorNumber<T> : CustomValueComparator<T, CustomValueComparatorNumberType> {
        #region Constructors

        public CustomValueComparatorNumber(CustomValueComparatorNumberType comparatorType)
            : base(comparatorType) {
        }

        #endregion


        /// <summary>
        /// Same type check as the number operator; returns the value's own Compare result for
        /// ComparatorType and param.
        /// </summary>
        public override bool Compare(ICustomValue<T> value, T param) {
            if (value is CustomValueNumber<T>)
                return ((CustomValueNumber<T>)value).Compare(ComparatorType, param);
            else
                throw new Exception("Bad CustomValueType passed to CustomValueComparatorNumber. Expected CustomValueNumber, current: " + (value.GetType()?.ToString() ?? "NULL"));
        }
    }

    //Default implementations of CustomValue for implemented NumberTypes
    public class CustomValueNumberInt : CustomValueNumber<int> {
        #region Constructors

        public CustomValueNumberInt()
            : base() {
        }

        public CustomValueNumberInt(String name, int initialValue) : base(name, initialValue) { }

        public CustomValueNumberInt(Guid id, int initialValue) : base(id, initialValue) { }

        #endregion

        /// <summary>
        /// Updates Value in place using param. Division is integer division truncating toward zero:
        /// Value 7 Divide 2 gives 3, and -7 gives -3; param 0 throws DivideByZeroException. In an
        /// unchecked context overflow wraps, so int.MaxValue Add 1 gives int.MinValue. An operator
        /// type not listed leaves Value unchanged.
        /// </summary>
        public override void Compute(CustomValueOperatorNumberType operatorType, int param) {
            switch (operatorType) {
                case CustomValueOperatorNumberType.Add:
                    this.Value += param;
                    return;
                case CustomValueOperatorNumberType.Divide:
                    this.Value /= param;
                    return;
                case CustomValueOperatorNumberType.Multiply:
                    this.Value *= param;
                    return;
                case CustomValueOperatorNumberType.Replace:
                    this.Value = param;
                    return;
                case CustomValueOperatorNumberType.Subtract:
                    this.Value -= param;
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Value is the left operand: Value 5 with GTE 5 is true, with LT 5 false. An unlisted
        /// comparator throws rather than returning false.
        /// </summary>
        public override bool Compare(CustomValueComparatorNumberType comparatorType, int param) {
            switch (comparatorType) {
                case CustomValueComparatorNumberType.EQ:
                    return this.Value == param;
                case CustomValueComparatorNumberType.GT:
                    return this.Value > param;
                case CustomValueComparatorNumberType.GTE:
                    return this.Value >= param;
                case CustomValueComparatorNumberType.LT:
                    return this.Value < param;
                case CustomValueComparatorNumberType.LTE:
                    return this.Value <= param;
                default:
                    throw new Exception("CustomValueNumberInt: unsupported comapartor: " + comparatorType.ToString());
            }
        }
    }
}
