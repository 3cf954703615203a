/*
 * Keeps two running totals, AppHeap and OsHeap, for one menu entry and reports every change to the
 * parent validator as a key with the old and new value. Watched property updates adjust a total by
 * the difference between the new and old values, and a gadget change sets both totals back to
 * zero.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.ApplicationModel.Infrastructure.Document;
using Bindable.Linq;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.ApplicationModel.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public class HT101EntryMemoryRegistration : EntryMemoryRegistrationBase
    {
        public HT101EntryMemoryRegistration(
            HmiTextMenuEntry target, 
            IValueChangingValidator<int> parentValidator,
            int depth)
            : base(target, parentValidator, depth)
        {
        }

        /// <summary>
        /// Also runs during the base constructor; the fields are still 0 then and m_ParentValidator
        /// is already set, so the setters report 0 to 0.
        /// </summary>
        protected override void ResetValuesOnGadgetChange(IHmiTextGadget m_Gadget, HmiTextMenuEntry target)
        {
            AppHeap = 0;
            OsHeap = 0;
        }

        public override void UpdateValue(PropertyMemoryWatchRegistration propReg, string key, object newValue, object oldValue)
        {
            base.UpdateValue(propReg, key, newValue, oldValue);
            IDisposable trans;
            if (TryRunTransaction(out trans))
            {
                using (trans)
                {
                    // Applies the delta: with AppHeap at 100, old 40 and new 64, the total becomes
                    // 124 and the parent sees AppHeap go from 100 to 124. Both values must be
                    // boxed int for the casts to succeed.
                    if (key == "AppHeap")
                    {
                        AppHeap += (((int)newValue) - ((int)oldValue));
                    }
                    if (key == "OsHeap")
                    {
                        OsHeap += (((int)newValue) - ((int)oldValue));
                    }
                }
            }
        }

        /// <summary>
        /// Null when the parent validator does not implement IValueChangingValidator&lt;int&gt;.
        /// </summary>
        protected IValueChangingValidator<int> ParentValidator
        {
            get
            {
                return m_ParentValidator as IValueChangingValidator<int>;
            }
        }

        public int AppHeap
        {
            get
            {
                return m_AppHeap;
            }
            set
            {
                // The parent is told before the field changes, so it receives both the old total
                // and the new one.
                ParentValidator.UpdateValue("AppHeap", m_AppHeap, value);
                m_AppHeap = value;
            }
        }
        public int OsHeap
        {
            get
            {
                return m_OsHeap;
            }
            set
            {
                ParentValidator.UpdateValue("OsHeap", m_OsHeap, value);
                m_OsHeap = value;
            }
        }

        private int m_AppHeap;
        private int m_OsHeap;
    }
}
