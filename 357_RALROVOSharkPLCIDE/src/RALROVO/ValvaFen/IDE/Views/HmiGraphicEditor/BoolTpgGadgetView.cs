/*
 * Edits and exports a Boolean "tpgbool" HMI gadget whose state mappings, name, value visibility
 * and one linked variable are stored as properties of the wrapped gadget item. InitializeView
 * builds a set-value action, attaches it to the layout panel's item, and then derives the helper
 * variable links and state definitions from those properties. OnWrappedItemPropertyChanged keeps
 * the action title, the state definitions and the derived links in step with later property edits.
 * GetHmiData writes the URI of the first usable variable of each kind into the state evaluator and
 * the action, then returns the panel item that carries them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    public class BoolTpgGadgetView : StateMappedGadgetViewBase<StateEvaluatorBase>, ILinkedVariables
    {
        #region Protected Fields
        /// <summary>
        /// Stays null until InitializeView runs, and GetHmiData, UpdateStateDefinitions and the
        /// property-change handler all dereference it, so none of them may run before
        /// initialization.
        /// </summary>
        protected TpgSetValueActionBase m_Part_SetValueAction = null;
        protected LinkedVariable m_ExceptionsVariable;
        protected LinkedVariable m_TpgVariable;
        /// <summary>
        /// Each of these arrays is rebuilt by UpdateVariables from the single linked variable, and
        /// is null while no variable is linked.
        /// </summary>
        protected LinkedVariable[] m_OutVariable;
        protected LinkedVariable[] m_TpgValueVariable;
        protected LinkedVariable[] m_DefaultValueVariable;

        #endregion

        #region Properties

        public HmiGraphicBoolTPGStateMappings StateMappings
        {
            get { return GadgetProperties.BoolTpgStatesMappingProperty.Get(WrappedItem); }
            private set { GadgetProperties.BoolTpgStatesMappingProperty.Set(WrappedItem, value); }
        }

        protected override bool ValueVisible
        {
            get
            {
                return GadgetProperties.ValueVisibleProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.ValueVisibleProperty.Set(WrappedItem, value);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a fresh gadget item under the name "tpgbool", the same name InitializeView gives
        /// the layout panel.
        /// </summary>
        public BoolTpgGadgetView(object parent)
            : this(new GadgetBase("tpgbool"), parent)
        {
        }

        public BoolTpgGadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Without local mappings, the default state is the id of a value mapping of zero, typed as
        /// Bool; otherwise it is the id of the local mappings' own default mapping.
        /// </summary>
        protected override StateEvaluatorBase CreateStateEvaluator()
        {
            if (m_LocalStateMappings == null)
            {
                return new BoolStateEvaluator
                {
                    DefaultState = Definitions.LibraryModel.StateMappingHelper.GetStateId(new HmiGraphicStateMapping
                    {
                        MappingType = Definitions.LibraryModel.StateMappingType.Value,
                        Value = decimal.Zero,
                    }, Compiler.STLib.ElementaryType.Bool),
                };
            }

            return new BoolStateEvaluator
            {
                DefaultState = Definitions.LibraryModel.StateMappingHelper.GetStateId(m_LocalStateMappings.GetDefaultStateMapping(), Compiler.STLib.ElementaryType.Bool)
            };
        }

        protected override void InitializeView()
        {
            // The action is created before anything else because UpdateStateDefinitions below
            // casts and assigns into it.
            m_Part_SetValueAction = CreateTpgSetValueAction();
            m_Part_SetValueAction.Title = Name;

            base.InitializeView();   
            
            UpdateVariables();
            UpdateLocalStateMappings();
            // Falls back to the image-less defaults when the local mappings are null or are not
            // Boolean TPG mappings.
            UpdateStateDefinitions((LocalStateMappings as HmiGraphicBoolTPGStateMappings) ?? HmiGraphicBoolTPGStateMappings.DefaultWithoutImages);

            m_Part_LayoutPanel.GadgetName = "tpgbool";
            // The panel's wrapped item is what GetHmiData returns, so adding the action here makes
            // it part of the exported element.
            m_Part_LayoutPanel.WrappedItem.Actions.Add(m_Part_SetValueAction);

            View = m_Part_LayoutPanel;
        }

        protected virtual TpgSetValueActionBase CreateTpgSetValueAction()
        {
            return new TpgBoolSetValueAction();
        }

        /// <summary>
        /// Casts the action to TpgBoolSetValueAction, so a subclass that overrides
        /// CreateTpgSetValueAction to return another type must override this method too.
        /// </summary>
        protected virtual void UpdateStateDefinitions(HmiGraphicBoolTPGStateMappings stateMappings)
        {
            var part_StateDefinitions = stateMappings.GetHmiData();
            ((TpgBoolSetValueAction)m_Part_SetValueAction).StateDefinitions = part_StateDefinitions;
        }

        protected override void UpdateLocalStateMappings()
        {
            var stateMappings = StateMappings;

            // A null stored property leaves LocalStateMappings null, which makes
            // CreateStateEvaluator fall back to its zero-value default state.
            LocalStateMappings = stateMappings != null ? new HmiGraphicBoolTPGStateMappings(HmiGraphicStateMappings.CloneContent(stateMappings)) : null;
        }

        protected override string GetStateId(Definitions.LibraryModel.IStateMapping stateMapping)
        {
            return Definitions.LibraryModel.StateMappingHelper.GetStateId(stateMapping, Compiler.STLib.ElementaryType.Bool);
        }

        /// <summary>
        /// Each reference is cleared before the search so that a reference found in an earlier call
        /// does not survive when no variable qualifies now. For example, if the first out variable
        /// has null OffsetData and the second has correct offset data, the second one's Uri becomes
        /// the evaluator's reference.
        /// </summary>
        public override HmiElement GetHmiData()
        {
            m_Part_StateEvaluator.VariableReference = null;
            if (m_OutVariable != null)
            {
                foreach (var variable in m_OutVariable)
                {
                    if (variable.OffsetData != null && (variable.OffsetData.IsCorrect))
                    {
                        m_Part_StateEvaluator.VariableReference = variable.Uri;
                        break;
                    }
                }
            }

            m_Part_SetValueAction.SchedulesVarRef = null;
            if (m_TpgValueVariable != null)
            {
                foreach (var variable in m_TpgValueVariable)
                {
                    if (variable.OffsetData != null && (variable.OffsetData.IsCorrect))
                    {
                        m_Part_SetValueAction.SchedulesVarRef = variable.Uri;
                        break;
                    }
                }
            }

            // The exceptions link is a single variable rather than an array, but it passes the
            // same test: offset data must be present and correct.
            if (m_ExceptionsVariable != null && m_ExceptionsVariable.OffsetData != null && (m_ExceptionsVariable.OffsetData.IsCorrect))
            {
                m_Part_SetValueAction.ExceptionsVarRef = m_ExceptionsVariable.Uri;
            }
            else
            {
                m_Part_SetValueAction.ExceptionsVarRef = null;
            }

            m_Part_SetValueAction.DefaultVarRef = null;
            if (m_DefaultValueVariable != null)
            {
                foreach (var variable in m_DefaultValueVariable)
                {
                    if (variable.OffsetData != null && (variable.OffsetData.IsCorrect))
                    {
                        m_Part_SetValueAction.DefaultVarRef = variable.Uri;
                        break;
                    }
                }
            }

            // Returns the layout panel's item rather than the gadget's own wrapped item.
            return m_Part_LayoutPanel.WrappedItem;
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            if (propertyName.Equals(GadgetProperties.NameProperty.Name))
            {
                m_Part_SetValueAction.Title = Name;
            }

            // The state definitions are rebuilt from the stored property, not from the local copy,
            // and use the image-less defaults when the property is null.
            if (propertyName.Equals(GadgetProperties.BoolTpgStatesMappingProperty.Name))
            {
                UpdateLocalStateMappings();
                UpdateStateDefinitions(StateMappings ?? HmiGraphicBoolTPGStateMappings.DefaultWithoutImages);
            }

            if (propertyName.Equals(GadgetProperties.VariableProperty.Name))
            {
                UpdateVariables();
            }

            // ValueVisible is stored on the wrapped item, so views bound to this class's property
            // are only told of the change through this extra notification.
            if (propertyName.Equals(GadgetProperties.ValueVisibleProperty.Name))
            {
                RaisePropertyChanged("ValueVisible");
            }
        }

        /// <summary>
        /// Every field is reset first, so removing the linked variable leaves no derived links
        /// behind. Each derived link gets a display name that is its path preview with a prefix, so
        /// a preview of "X" in the out group becomes "out_X". The main link is built with false as
        /// its last argument, and every derived link with true.
        /// </summary>
        protected virtual void UpdateVariables()
        {
            m_TpgValueVariable = null;
            m_OutVariable = null;
            m_ExceptionsVariable = null;
            m_DefaultValueVariable = null;
            m_TpgVariable = null;

            var link = GadgetProperties.VariableProperty.Get(WrappedItem);
            if (link != null)
            {
                m_TpgVariable = new LinkedVariable(GadgetProperties.VariableProperty, link, false);
                
                m_TpgValueVariable = Definitions.Hmi.Base.HmiExportConstants.CreateTpgValueVariableLinks(link)
                    .Select(l => new LinkedVariable(GadgetProperties.TpgValueLinkProperty, string.Format("tpgValue_{0}", l.PathPreview), l, true))
                    .ToArray();

                var exceptionsLink = Definitions.Hmi.Base.HmiExportConstants.CreateTpgExceptionsVariablePath(link);
                // The exceptions path can be null, and in that case the gadget has no exceptions
                // variable.
                if (exceptionsLink != null)
                {
                    m_ExceptionsVariable = new LinkedVariable(GadgetProperties.TpgExceptionsLinkProperty, string.Format("exceptions_{0}", exceptionsLink.PathPreview), exceptionsLink, true);
                }

                m_OutVariable = Definitions.Hmi.Base.HmiExportConstants.CreateTpgOutVariableLinks(link)
                    .Select(l => new LinkedVariable(GadgetProperties.TpgOutputLinkProperty, string.Format("out_{0}", l.PathPreview), l, true))
                    .ToArray();

                m_DefaultValueVariable = Definitions.Hmi.Base.HmiExportConstants.CreateTpgDefaultValueVariableLinks(link)
                    .Select(l => new LinkedVariable(GadgetProperties.TpgDefaultValueLinkProperty, string.Format("defaultValue_{0}", l.PathPreview), l, true))
                    .ToArray();
            }
        }

        /// <summary>
        /// Yields the base class's files first and then the image source of each stored state
        /// mapping, so nothing is added for mappings while the property is null.
        /// </summary>
        public override IEnumerable<RelatedFileInfo> RelatedFiles
        {
            get
            {
                foreach (var info in base.RelatedFiles)
                {
                    yield return info;
                }
                var stateMappings = StateMappings;
                if (stateMappings != null)
                {
                    foreach (var info in stateMappings.Select(mapping => RelatedFileInfo.Create(mapping.ImageSource, GadgetProperties.BoolTpgStatesMappingProperty)).OfType<RelatedFileInfo>()) //OfType to filter out the null values
                    {
                        yield return info;
                    }
                }
            }
        }

        /// <summary>
        /// Yields the main variable, the value links, the exceptions link, the out links and then
        /// the default-value links, skipping any that are null, so the sequence is empty while no
        /// variable is linked.
        /// </summary>
        public virtual IEnumerable<LinkedVariable> LinkedVariables
        {
            get
            {
                if (m_TpgVariable != null)
                {
                    yield return m_TpgVariable;
                }
                if (m_TpgValueVariable != null)
                {
                    foreach (var variable in m_TpgValueVariable)
                    {
                        yield return variable;
                    }
                }

                if (m_ExceptionsVariable != null)
                {
                    yield return m_ExceptionsVariable;
                }

                if (m_OutVariable != null)
                {
                    foreach (var variable in m_OutVariable)
                    {
                        yield return variable;
                    }
                }

                if (m_DefaultValueVariable != null)
                {
                    foreach (var variable in m_DefaultValueVariable)
                    {
                        yield return variable;
                    }
                }
            }
        }
        #endregion
    }
}
