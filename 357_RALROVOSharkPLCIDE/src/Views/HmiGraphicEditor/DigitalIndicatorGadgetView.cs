/*
 * Backs the digital indicator gadget in the HMI graphic editor by wrapping a gadget item, tracking
 * the variable linked to it, and choosing a state evaluator from that variable's elementary type
 * and a local copy of the state mappings. When the wrapped item's mapping or variable property
 * changes, the local mappings or the linked variable are refreshed and the switch states are
 * recomputed. That recomputation rebuilds the evaluator only when the variable type differs from
 * the recorded one. GetHmiData recomputes the states and stamps the variable's URI onto the
 * evaluator before returning the layout panel's item.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    public class DigitalIndicatorGadgetView : StateMappedGadgetViewBase<StateEvaluatorBase>, ILinkedVariables
    {
        #region Constructors

        /// <summary>
        /// Creates a new GadgetBase named "digitalindicator" and passes it to the two-argument
        /// constructor.
        /// </summary>
        public DigitalIndicatorGadgetView(object parent)
            : this(new GadgetBase("digitalindicator"), parent)
        {
        }

        public DigitalIndicatorGadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
        }

        #endregion

        #region Properties

        public HmiGraphicStateMappings StateMappings
        {
            get => GadgetProperties.StatesMappingProperty.Get(WrappedItem);
            set => GadgetProperties.StatesMappingProperty.Set(WrappedItem, value);
        }

        #endregion

        #region Variables

        /// <summary>
        /// Compared by reference with VariableTypeSnapshot in UpdateSwitchStates to decide whether
        /// the evaluator must be rebuilt.
        /// </summary>
        protected ElementaryType m_CurrentVariableType;
        protected LinkedVariable m_ValueVariable;

        #endregion

        #region Protected Methods (overridden)

        /// <summary>
        /// Re-read on every access from the variable link, with Uint passed as the fallback type.
        /// </summary>
        protected ElementaryType VariableTypeSnapshot => GetElementaryTypeForLink(this, GadgetProperties.VariableProperty, ElementaryType.Uint);

        protected override StateEvaluatorBase CreateStateEvaluator()
        {
            var variableType = VariableTypeSnapshot;

            // With local mappings, a Bool variable gets only a default state. Other types branch
            // on the mapping type: Mask turns each mapping not flagged as the unknown value into
            // an AndMask/NopMask/state entry, and any other type yields an evaluator with just the
            // default state.
            if (m_LocalStateMappings is not null)
            {
                if (variableType.Equals(ElementaryType.Bool))
                {
                    var boolEvaluator = new BoolStateEvaluator();
                    boolEvaluator.DefaultState = StateMappingHelper.GetStateId(m_LocalStateMappings.GetDefaultStateMapping(), variableType, false);

                    return boolEvaluator;
                }
                else
                {
                    switch (m_LocalStateMappings.MappingType)
                    {
                        case StateMappingType.Mask:
                            var mappings = m_LocalStateMappings.Where(lsm => !lsm.IsUnknownValue).Select(lsm => new MaskStateMapping
                            {
                                AndMask = lsm.AndMask,
                                NopMask = lsm.NopMask,
                                State = StateMappingHelper.GetStateId(lsm, variableType, false)
                            }).ToArray();

                            return new IntMaskStateEvaluator { Mappings = mappings, DefaultState = StateMappingHelper.GetStateId(m_LocalStateMappings.GetDefaultStateMapping(), variableType, false) };
                        default:
                            return new IntStateEvaluator { DefaultState = StateMappingHelper.GetStateId(m_LocalStateMappings.GetDefaultStateMapping(), variableType, false) };
                    }
                }
            }

            // With no local mappings, the default state id comes from a synthetic Mask mapping
            // whose value is 0, so the evaluator still has a default state.
            if (variableType.Equals(ElementaryType.Bool))
                return new BoolStateEvaluator { DefaultState = StateMappingHelper.GetStateId(new HmiGraphicStateMapping { MappingType = StateMappingType.Mask, Value = 0 }, variableType, false) };
            else
                return new IntStateEvaluator { DefaultState = StateMappingHelper.GetStateId(new HmiGraphicStateMapping { MappingType = StateMappingType.Mask, Value = 0 }, variableType, false) };
        }

        protected override void InitializeView()
        {
            base.InitializeView();

            m_Part_LayoutPanel.GadgetName   = "digitalindicator";

            // The variable and mappings are loaded before View is assigned, so the panel is
            // exposed with its data already set.
            UpdateValueVariable();
            UpdateLocalStateMappings();

            View = m_Part_LayoutPanel;
        }

        protected override void UpdateLocalStateMappings()
        {
            var stateMappings = StateMappings;

            if (stateMappings is null)
                LocalStateMappings = null;
            else
                LocalStateMappings = new HmiGraphicStateMappings(stateMappings.MappingType, HmiGraphicStateMappings.CloneContent(stateMappings));
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // Each branch refreshes its local data before UpdateSwitchStates, so the recomputed
            // states see the new mappings or variable.
            if (propertyName.Equals(GadgetProperties.StatesMappingProperty.Name))
            {
                UpdateLocalStateMappings();
                UpdateSwitchStates(LocalStateMappings);
            }

            if (propertyName.Equals(GadgetProperties.VariableProperty.Name))
            {
                UpdateValueVariable();
                UpdateSwitchStates(LocalStateMappings);
            }
        }

        protected virtual void UpdateValueVariable()
        {
            // A null link clears m_ValueVariable, which leaves LinkedVariables empty and makes
            // GetHmiData write a null variable reference.
            var variableLink = GadgetProperties.VariableProperty.Get(WrappedItem);

            if (variableLink is not null)
                m_ValueVariable = new LinkedVariable(GadgetProperties.VariableProperty, variableLink, false);
            else
                m_ValueVariable = null;
        }

        protected override void UpdateSwitchStates(HmiGraphicStateMappings mappings)
        {
            // The casts force a reference comparison, so the evaluator is rebuilt only when the
            // snapshot is a different type instance.
            if ((object)VariableTypeSnapshot != (object)m_CurrentVariableType)
                UpdateStateEvaluator();
            
            base.UpdateSwitchStates(mappings);
        }

        protected override string GetStateId(IStateMapping stateMapping)
        {
            // Uses the current variable type so state ids stay consistent with the evaluator built
            // in CreateStateEvaluator.
            return StateMappingHelper.GetStateId(stateMapping, VariableTypeSnapshot, false);
        }

        public override HmiElement GetHmiData()
        {
            // Recomputing first ensures the evaluator matches the current variable type before its
            // variable reference is set.
            UpdateSwitchStates(LocalStateMappings);
            
            if (m_ValueVariable is not null)
                m_Part_StateEvaluator.VariableReference = m_ValueVariable.Uri;
            else
                m_Part_StateEvaluator.VariableReference = null;

            return m_Part_LayoutPanel.WrappedItem;
        }
        
        public override IEnumerable<RelatedFileInfo> RelatedFiles
        {
            get
            {
                foreach (var file in base.RelatedFiles)
                   yield return file;

                var stateMappings = StateMappings;
                if (stateMappings is not null)
                {
                    // Produces one entry per mapping image, and OfType drops any null results from
                    // RelatedFileInfo.Create.
                    var imageLinks = stateMappings.Select(mapping => RelatedFileInfo.Create(mapping.ImageSource, GadgetProperties.StatesMappingProperty)).OfType<RelatedFileInfo>();

                    foreach (var imageLink in imageLinks)
                        yield return imageLink;
                }
            }
        }

        #endregion

        #region ILinkedVariables Members

        public IEnumerable<LinkedVariable> LinkedVariables
        {
            get
            {
                // Yields at most one variable, and none when no link is set.
                if (m_ValueVariable is not null) yield return m_ValueVariable;
            }
        }

        #endregion
    }
}
