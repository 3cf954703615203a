/*
 * Dialog logic that lets the user name each bit of a binary communication object and returns the
 * names as a string sequence. The constructor builds one entry per bit, 8, 16 or 32 depending on
 * the object type, prefilled from the given names. It then subscribes to each entry's Value
 * changes so the result is rebuilt after every edit. Disposing releases those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Solution.Resources;
using RALROVO.FenteVo.UnitConfiguration;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class BitsUserFriendlyNameDialog : DialogLogicBase<IEnumerable<string>>, IDisposable
    {
        private IDisposable m_Subscriptions;
        private IEnumerable<UserFriendlyNameView> m_Values;
        private string m_HintMessage;
        private string m_ErrorMessage;


        public IEnumerable<UserFriendlyNameView> Values
        {
            get { return m_Values; }
            set { DoPropertyChange(ref m_Values, nameof(Values), value); }
        }

        public string HintMessage
        {
            get { return m_HintMessage; }
            set { DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value); }
        }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set
            {
                DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
                // Asks WPF to re-evaluate command CanExecute states after the error text changes.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public BitsUserFriendlyNameDialog(FenteVoComObjType comObjType, IEnumerable<string> bitsUserFriendlyName)
        {
            switch (comObjType)
            {
                case FenteVoComObjType.Binary8:
                    InitValues(8, bitsUserFriendlyName);
                    break;

                case FenteVoComObjType.Binary16:
                    InitValues(16, bitsUserFriendlyName);
                    break;

                case FenteVoComObjType.Binary32:
                    InitValues(32, bitsUserFriendlyName);
                    break;

                // For any other object type the constructor returns early: Values stays null, no
                // subscriptions are made and no result is set.
                default:
                    return;
            }

            var subscriptions = Values.Select(nameView => nameView.AddPropertyChangedHandler(nv => UpdateResult(), nameof(UserFriendlyNameView.Value))).ToArray();
            m_Subscriptions = new CompoundDisposable(subscriptions);

            UpdateResult();
        }

        /// <summary>
        /// With size 8 and three current names, bits 0 to 2 get those names and bits 3 to 7 get a
        /// null value. Names beyond size are dropped, and null currentValues leaves every bit
        /// unnamed.
        /// </summary>
        private void InitValues(int size, IEnumerable<string> currentValues)
        {
            var values = currentValues?.ToArray();
            var vals = new List<UserFriendlyNameView>();
            for (int i = 0; i < size; i++)
            {
                if (values != null && values.Count() > i)
                {
                    vals.Add(new UserFriendlyNameView(i, values[i]));
                }
                else
                {
                    vals.Add(new UserFriendlyNameView(i));
                }
            }
            Values = vals;
        }

        protected virtual void UpdateResult()
        {
            // Ordering by index puts the name of bit i at position i, with null for unnamed bits.
            // HasResult is set even when every name is empty.
            Result = Values.OrderBy(v => v.Index).Select(v => v.Value).ToArray();
            HasResult = true;
        }

        protected override void OnDisposed()
        {
            // The null check covers the early-return case, where no subscriptions were created.
            m_Subscriptions?.Dispose();

            base.OnDisposed();
        }

    }
}
