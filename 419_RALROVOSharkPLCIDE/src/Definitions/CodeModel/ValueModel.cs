/*
 * Holds the last value read for one variable on one controller and pushes it down into the value
 * models of that variable's children. SetValue compares the new value structurally with the stored
 * one and spreads its sub-data to child variables through WriteValueToChildren. It raises a change
 * notification only when something differed. There is one model per runtime info, reached through
 * GetCreate, which creates it on first access, or TryGetExisting, which never creates. A value
 * whose shape does not fit is replaced by the shared InvalidValue, and null stands for no value.
 */
using System.Linq;

using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ImageParser.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    public sealed class ValueModel : PropertyChangedNotifierBase, System.IEquatable<ValueModel>
    {
        public Item Controller { get; private set; }
        public VariableModel VariableModel { get; private set; }
        private Value m_Value = null;

        /// <summary>
        /// Two values are equal when they are the same reference or both null. Otherwise Type and
        /// Data must match by Equals, Offset must match, and SubData must be either both null or of
        /// equal length with each pair of elements equal under this same recursive check.
        /// </summary>
        private bool ValueEquals(Value value1, Value value2)
        {
            const bool DONTCARE = true;
            if (value1 == value2)
                return DONTCARE;
            if (value1 == null || value2 == null)
                return false;
            if (!Equals(value1.Type, value2.Type))
                return false;
            if (!Equals(value1.Data, value2.Data))
                return false;
            if (value1.Offset != value2.Offset)
                return false;
            if (value1.SubData == null && value2.SubData == null)
                return DONTCARE;
            if (value1.SubData == null || value2.SubData == null)
                return false;
            if (value1.SubData.Length != value2.SubData.Length)
                return false;
            for (int i = 0; i < value1.SubData.Length; i++)
            {
                if (!ValueEquals(value1.SubData[i], value2.SubData[i]))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Shared marker for data that does not fit the variable's shape. WriteValueToChildren
        /// tests for it by reference, so only this one instance counts as invalid there.
        /// </summary>
        public static readonly Value InvalidValue = Value.Create(null, null, null, 0);
        public static readonly Value NoValue = null;

        public Value Value
        {
            get { return m_Value; }
        }
        private Value m_ValueToWrite = null;
        public Value ValueToWrite
        {
            get { return m_ValueToWrite; }
            set { this.DoPropertyChange(ref m_ValueToWrite, "ValueToWrite", value); }
        }
        private bool m_IsWriteProcess = false; // Die Flagge wird verwendet, um eine ständige Quellenintensive Anfrage nach dem Wert einer Variable zu unterbinden, falls gerade dieser Wert geschrieben wird. Die Flagge signalisiert Write Process
        public bool IsWriteProcess { get { return m_IsWriteProcess; } set { m_IsWriteProcess = value; } }

        internal ValueModel(Item controller, VariableModel variableModel)
        {
            this.Controller = controller;
            this.VariableModel = variableModel;
        }
        /// <summary>
        /// The controller and variable passed in, not the ones stored at construction, drive the
        /// child update. The difference is measured before the children are written. Children are
        /// written on every call, even when this value is unchanged; only this model's own Value
        /// notification depends on a difference.
        /// </summary>
        public void SetValue(Item controller, VariableModel variableModel, Value value)
        {
            var anyDifferences = !ValueEquals(value, m_Value);
            WriteValueToChildren(value,variableModel,controller);
            if (anyDifferences)
            {                
                DoPropertyChange(ref m_Value, "Value", value);
            }
        }
        /// <summary>
        /// Returns false when a child ended up invalid and distribution stopped early, and true
        /// otherwise. Does nothing for variables that have no children or are not fully rebuilt.
        /// </summary>
        private static bool WriteValueToChildren(Value value,VariableModel variable,Item controller)
        {
            if (variable.Count > 0 && variable.IsFullyRebuilt)
            {
                var arrayType = variable.Type as ArrayType;
                bool isArray = arrayType != null;
                // The value becomes InvalidValue if SubData is missing, if an array variable gets
                // a type that is not an ArraySection or has a different overall element count, or
                // if a non-array gets a SubData length other than its child count. For example, a
                // structure with 3 children given 2 sub-values becomes invalid.
                if (!(value == null))
                {
                    if (value.SubData == null)
                        value = InvalidValue;
                    else
                    if (isArray && !(value.Type is ArraySection))
                        value = InvalidValue;
                    else
                    if (isArray && ((ArraySection)value.Type).GetOverallElementCount() != arrayType.OverallElementCount) // not enough data in SubData
                        value = InvalidValue;
                    else
                    if (!isArray && value.SubData.Length!=variable.Count) // not enough data in SubData
                        value = InvalidValue;
                }
                // Null or invalid is passed unchanged to every child. Children that already have a
                // model get SetValue; the others are recursed into directly, so this path creates
                // no new models.
                if ((object)value == NoValue || (object)value == InvalidValue)
                {
                    foreach (var subvariable in variable.Children)
                    {
                        ValueModel childvalue;
                        if (TryGetExisting(subvariable, controller, out childvalue))
                        {
                            childvalue.SetValue(controller, subvariable, value);
                        }
                        else
                        {
                            WriteValueToChildren(value, subvariable, controller);
                        }
                    }
                }
                else if (isArray)
                {
                    // Elements are looked up in the flattened sub-data by each child's
                    // ArrayElementRole index. Children without that role are skipped, and only
                    // existing models are updated.
                    var subdata = value.GetFlattenedSubdata();
                    foreach (var subvariable in variable.Children)
                    {
                        {
                            var role = subvariable.Role as VariableModel.ArrayElementRole;
                            if (role != null)
                            {
                                ValueModel childvalue;
                                if (TryGetExisting(subvariable, controller, out childvalue))
                                {
                                    childvalue.SetValue(controller, subvariable, subdata[role.Index]);
                                    // An element that turned invalid marks the whole array model
                                    // invalid and ends the loop. The remaining elements keep their
                                    // old values.
                                    if (childvalue.Value == InvalidValue)
                                    {
                                        GetCreate(controller, variable).SetValue(controller, variable, InvalidValue);
                                        return false;
                                    }
                                }
                                else
                                {
                                    WriteValueToChildren(subdata[role.Index], subvariable, controller);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Non-array children take SubData by position in Children order; the check
                    // above ensured one entry per child. Here child models are created when
                    // missing, and the loop stops at the first child that ends up invalid.
                    int i = 0;
                    foreach (var subvariable in variable.Children)
                    {
                        {
                            var childvalue = GetCreate(controller, subvariable);
                            if (childvalue != null)
                            {
                                childvalue.SetValue(controller, subvariable, value.SubData[i]);
                                if (childvalue.Value == InvalidValue)
                                {
                                    return false;
                                }
                            }
                            i++;
                        }
                    }
                }                
            }
            return true;
        }
        /// <summary>
        /// Resolves the runtime info for this controller and variable, then reads the lazily
        /// initialized property, which builds the ValueModel on first access.
        /// </summary>
        public static ValueModel GetCreate(Item controller, VariableModel variableModel)
        {
            var info = RuntimeInfoManager.Current.Get(controller, variableModel);
            return VariableRuntimeInfoProperties.VariableValueModel.Get(info);
        }
        public static ValueModel GetCreate(VariableRuntimeInfo info)
        {
            return VariableRuntimeInfoProperties.VariableValueModel.Get(info);
        }
        public static bool TryGetExisting(VariableModel variableModel, Item controller,out ValueModel valueModel)
        {
            valueModel = null;
            VariableRuntimeInfo info;
            if (RuntimeInfoManager.Current.TryGetExisting(variableModel, controller, out info))
                return TryGetExisting(info, out valueModel);
            return false;
        }
        public static bool TryGetExisting(VariableRuntimeInfo info,out ValueModel existing)
        {
            existing = null;
            // A property still at its default means the lazy initializer has not run yet.
            // Returning false here avoids creating a model just to check for one.
            if (VariableRuntimeInfoProperties.VariableValueModel.HasDefaultValue(info))
                return false;
            existing = VariableRuntimeInfoProperties.VariableValueModel.Get(info);
            return true;
        }


        // Reference-equals is semantically equal.
        #region Equality contract
        /// <summary>
        /// Checks if two models are equal.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            return Equals(obj as ValueModel);
        }
        public bool Equals(ValueModel other)
        {
            if (other == null)
                return false;
            return other == this;
        }
        /// <summary>
        /// XORs the controller's and the variable's hash codes. Equality is by reference, so
        /// distinct models for the same pair still hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Controller.GetHashCode() ^ VariableModel.GetHashCode();
        }
        #endregion
    }
}
