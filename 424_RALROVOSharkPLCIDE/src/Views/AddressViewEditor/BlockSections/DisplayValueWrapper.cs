/*
 * Holds one editable string value together with a ByteFormat, and raises change notification when
 * the string changes. Clone makes a shallow memberwise copy, and ToString returns the string
 * itself. The typed Equals and GetHashCode look only at ValueProperty, so two wrappers with the
 * same text but different Format count as equal there.
 */
namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor.BlockSections
{
    using System;

    using RALROVO.Controls.Wpf.TextBoxBinaryEditor;
    using RALROVO.Core.Utility;

    public class DisplayValueWrapper : PropertyChangedNotifierBase, ICloneable, IEquatable<DisplayValueWrapper>
    {
        private string m_ValueProperty;

        public string ValueProperty
        {
            get { return m_ValueProperty; }
            set => this.ChangeProperty(ref this.m_ValueProperty, value);
        }

        public ByteFormat Format { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj as DisplayValueWrapper);
        }

        public override string ToString()
        {
            return this.ValueProperty;
        }

        #region Implementation of IEquatable<DisplayValueWrapper>

        public bool Equals(DisplayValueWrapper other)
        {
            return string.Equals(ValueProperty, other.ValueProperty);
        }

        public override int GetHashCode()
        {
            return ValueProperty.GetHashCode();
        }

        #endregion
    }
}
