using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Class HmiStatesPropertyMemoryWatchRegistration_HT102.
    /// </summary>
    public class HmiStatesPropertyMemoryWatchRegistration_HT102 : HmiStatesPropertyMemoryWatchRegistration
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="HmiStatesPropertyMemoryWatchRegistration_HT102" /> class.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="valueSourceProperty">The value source property.</param>
        /// <param name="propertyName">Name of the property.</param>
        public HmiStatesPropertyMemoryWatchRegistration_HT102(IHmiTextGadget target, EntryMemoryRegistrationBase parent, PropertyDefinitionBase<HmiStateMappings> valueSourceProperty, string propertyName)
            : base(target, parent, valueSourceProperty, propertyName)
        {
        }

        /// <summary>
        /// Calculates the size of the app heap.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>System.Int32.</returns>
        protected override int CalculateAppHeap(HmiStateMappings data)
        {
            // For HT102, each state mapping costs an extra 23 bytes on top of the text lengths.
            // Three mappings with 10 characters of text in total give 10 + 69 = 79.
            var ret = base.CalculateAppHeap(data);

            if (data != null && data.Count > 0)
            {
                ret += data.Count * 23;
            }
            return ret;
        }
       
    }

    /// <summary>
    /// Class HmiStatesPropertyMemoryWatchRegistration.
    /// </summary>
    public class HmiStatesPropertyMemoryWatchRegistration : PropertyMemoryWatchRegistration
    {
        /// <summary>
        /// The m_ value source property
        /// </summary>
        private PropertyDefinitionBase<HmiStateMappings> m_ValueSourceProperty;
        /// <summary>
        /// The m_ old length
        /// </summary>
        private int m_OldLength;

        /// <summary>
        /// Initializes a new instance of the <see cref="HmiStatesPropertyMemoryWatchRegistration" /> class.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="valueSourceProperty">The value source property.</param>
        /// <param name="propertyName">Name of the property.</param>
        public HmiStatesPropertyMemoryWatchRegistration(IHmiTextGadget target, EntryMemoryRegistrationBase parent, PropertyDefinitionBase<HmiStateMappings> valueSourceProperty, string propertyName) : base(target, parent, propertyName)
        {
            m_ValueSourceProperty = valueSourceProperty;
        }

        /// <summary>
        /// Ons the property changed.
        /// </summary>
        /// <param name="target">The target.</param>
        internal override void OnPropertyChanged(IHmiTextGadget target)
        {
            // The watch keeps the last value it reported and sends only the change to its parent.
            // Skipped transactions mean m_OldLength is not updated.
            IDisposable transaction;
            if (TryRunTransaction(out transaction))
            {
                using (transaction)
                {
                    var val = m_ValueSourceProperty.Get(target);
                    var len = CalculateAppHeap(val);

                    if (m_OldLength != len)
                    {
                        // The new value and the old value are passed so the parent can apply the
                        // difference. m_OldLength is updated only after that report is made.
                        m_Parent.UpdateValue(this, "AppHeap", len, m_OldLength);
                        m_OldLength = len;
                    }

                }

            }
        }

        /// <summary>
        /// Calculates the size of the app heap.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>System.Int32.</returns>
        protected virtual int CalculateAppHeap(HmiStateMappings data)
        {
            // Null or empty mappings count as 0. Each mapping's Text is expected to be non-null.
            var ret = 0;

            if (data != null && data.Any())
            {
                // The cost is one unit per character of each mapping's text. No terminator or
                // per-entry overhead is counted here.
                ret = data.Sum(mapping => mapping.Text.Length);
            }

            return ret;
        }
       
    }
}
