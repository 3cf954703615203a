using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    public class DigitalSetterComboGadgetView : StateMappedGadgetViewBase<StateEvaluatorBase>, ILinkedVariables
    {
        protected LinkedVariable m_ValueVariable;
        protected Compiler.STLib.ElementaryType m_CurrentVariableType;
        protected List<IOnEventVariableAction> m_StateChangeActions;
        private Canvas m_Part_StateChangeCanvas;
        private ShowPopupAction m_Part_ShowPopupAction;

        public HmiGraphicStateMappings StateMappings
        {
            get { return GadgetProperties.StatesMappingProperty.Get(WrappedItem); }
            set { GadgetProperties.StatesMappingProperty.Set(WrappedItem, value); }
        }

        public System.Windows.Media.Color OptionsBackground
        {
            get { return GadgetProperties.OptionsBackgroundColorProperty.Get(WrappedItem); }
            set { GadgetProperties.OptionsBackgroundColorProperty.Set(WrappedItem, value); }
        }

        protected Compiler.STLib.ElementaryType VariableTypeSnapshot
        {
            // The type falls back to Uint when the link gives no elementary type.
            get { return GetElementaryTypeForLink(this, GadgetProperties.VariableProperty, Compiler.STLib.ElementaryType.Uint); }
        }

        public DigitalSetterComboGadgetView(object parent)
            : this(new GadgetBase("digitalsettercombobox"), parent)
        {
        }

        public DigitalSetterComboGadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
        }

        /// <summary>
        /// This method generates the HMI-Data.
        /// </summary>
        /// <returns>The generated HMI-Data.</returns>
        public override HmiElement GetHmiData()
        {
            // The variable URI is resolved only at export time, so the evaluator and every option
            // action target the currently linked variable, or none.
            if (m_ValueVariable != null)
                m_Part_StateEvaluator.VariableReference = m_ValueVariable.Uri;
            else
                m_Part_StateEvaluator.VariableReference = null;
            foreach (var action in m_StateChangeActions)
            {
                if (m_ValueVariable != null)
                    action.VariableReference = m_ValueVariable.Uri;
                else
                    action.VariableReference = null;
            }
            return m_Part_LayoutPanel.WrappedItem;
        }

        protected override StateEvaluatorBase CreateStateEvaluator()
        {
            var variableType = VariableTypeSnapshot;
            // Without local mappings, the default state comes from a synthetic value-0 mapping.
            // Bool variables still get a BoolStateEvaluator in that case.
            if (m_LocalStateMappings != null)
            {
                // A bool variable always uses the bool evaluator, whatever the mapping type, so
                // bitmask mappings are ignored for bools.
                if (variableType.Equals(Compiler.STLib.ElementaryType.Bool))
                    return new BoolStateEvaluator
                    {
                        DefaultState = StateMappingHelper.GetStateId(m_LocalStateMappings.GetDefaultStateMapping(), variableType)
                    };

                switch (m_LocalStateMappings.MappingType)
                {
                    case StateMappingType.BitmaskAndNop:
                        // The unknown-value mapping is left out of the mask table because it is
                        // covered by DefaultState instead.
                        var maskmappings = m_LocalStateMappings.Where(lsm => !lsm.IsUnknownValue).Select(lsm => new MaskStateMapping
                        {
                            AndMask = lsm.AndMask,
                            NopMask = lsm.NopMask,
                            State = StateMappingHelper.GetStateId(lsm, variableType)
                        }).ToArray();
                        return new IntMaskStateEvaluator
                        {
                            Mappings = maskmappings,
                            DefaultState = StateMappingHelper.GetStateId(m_LocalStateMappings.GetDefaultStateMapping(), variableType)
                        };
                    default:
                        return new IntStateEvaluator
                        {
                            DefaultState = StateMappingHelper.GetStateId(m_LocalStateMappings.GetDefaultStateMapping(), variableType)
                        };
                }
            }

            if (variableType.Equals(Compiler.STLib.ElementaryType.Bool))
                return new BoolStateEvaluator
                {
                    DefaultState = StateMappingHelper.GetStateId(new HmiGraphicStateMapping
                    {
                        MappingType = StateMappingType.Value,
                        Value = 0
                    }, variableType)
                };
            return new IntStateEvaluator
            {
                DefaultState = StateMappingHelper.GetStateId(new HmiGraphicStateMapping
                {
                    MappingType = StateMappingType.Value,
                    Value = 0
                }, variableType)
            };
        }

        /// <summary>
        /// This method initializes the view.
        /// </summary>
        protected override void InitializeView()
        {
            // The list, canvas and popup action must exist before base.InitializeView, which can
            // call UpdateSwitchStates and fill them.
            m_StateChangeActions = new List<IOnEventVariableAction>();

            m_Part_StateChangeCanvas = new Canvas { Height = this.Height, Width = this.Width, HorizontalAlignment = HmiData.HorizontalAlignment.Left, VerticalAlignment = HmiData.VerticalAlignment.Top };

            m_Part_ShowPopupAction = new ShowPopupAction { Event = "onLeftDown", Content = m_Part_StateChangeCanvas };

            base.InitializeView();

            m_Part_LayoutPanel.GadgetName = "digitalsettercombobox";
            m_Part_LayoutPanel.WrappedItem.Actions.Add(m_Part_ShowPopupAction);

            // The variable is resolved before the mappings, so later switch-state updates see the
            // linked variable.
            UpdateValueVariable();
            UpdateLocalStateMappings();

            View = m_Part_LayoutPanel;
        }

        protected override string GetStateId(IStateMapping stateMapping)
        {
            return StateMappingHelper.GetStateId(stateMapping, VariableTypeSnapshot);
        }

        protected override void UpdateLocalStateMappings()
        {
            var currentMappings = StateMappings;
            if (currentMappings == null)
            {
                LocalStateMappings = null;
                return;
            }

            // The mappings are worked on as a copy, so edits to the local set do not write through
            // to the stored property.
            LocalStateMappings = new HmiGraphicStateMappings(currentMappings.MappingType, HmiGraphicStateMappings.CloneContent(currentMappings));
        }

        protected override void UpdateSwitchStates(HmiGraphicStateMappings mappings)
        {
            // The actions are rebuilt from scratch on every update. GetHmiData writes the variable
            // reference into each one, so stale entries would keep receiving it.
            m_StateChangeActions.Clear();

            var variableType = VariableTypeSnapshot;
            // The evaluator is rebuilt only when the linked variable's type changes.
            // CreateStateChangeAction reads m_CurrentVariableType and the evaluator's ValueType,
            // so both must match before the base update and the action loop run.
            if (variableType != m_CurrentVariableType)
            {
                m_CurrentVariableType = variableType;
                UpdateStateEvaluator();
            }

            // This must run before GetSwitchState is used below, since it produces the per-mapping
            // switch states whose content is read here.
            base.UpdateSwitchStates(mappings);

            // Removes the background rectangle and the option panels from the previous build
            // before they are added again.
            m_Part_StateChangeCanvas.Children.Clear();

            var states = Enumerable.Empty<Tuple<HmiGraphicStateMapping, LayoutPanel>>();

            if (mappings != null)
            {
                // Each mapping's switch-state content is assumed to be a LayoutPanel. A different
                // type yields null, and the height, width and action code further on would then
                // fail.
                states = mappings
                    .Select(m => Tuple.Create(m, (GetSwitchState(m).Content as LayoutPanel)))
                    .ToArray();
            }

            if (states.Any())
            {
                const int spacing = 2;
                const int stateSpacing = 5;
                // Each option is stacked with a 2-unit gap, so the gap after the last one is taken
                // back off. Three options of height 20 give 20+2+20+2+20+2-2 = 64.
                var totalHeight = states.Sum(state => state.Item2.Height.GetValueOrDefault() + spacing) - spacing;
                var maxWidth = states.Max(state => state.Item2.Width).GetValueOrDefault();

                // Placement needs an enclosing graphic page to read its height. Without one, the
                // canvas stays empty and no state-change actions are created, so the popup has
                // nothing to choose.
                if (ParentInfo != null && ParentInfo.Parent != null)
                {
                    var gipv = this.GetPredecessor<IGraphicEditorGraphicPageView>();
                    if (gipv != null)
                    {
                        var distanceToTop = GetAbsoluteTop(WrappedItem);
                        var distanceToLeft = GetAbsoluteLeft(WrappedItem);
                        var distanceToBottom = distanceToTop + Height;
                        var upperDistance = distanceToTop - stateSpacing;
                        // The room below is counted from the element's bottom edge plus the 5-unit
                        // gap up to the page height. It can be negative when the element reaches
                        // past the page.
                        var lowerDistance = gipv.Height - (distanceToBottom + stateSpacing);

                        // The popup opens on the side with more free room. On a tie it opens
                        // below, because only a strictly larger upper distance picks the top.
                        if (upperDistance > lowerDistance)
                        {
                            // The popup height is capped at the room left on the chosen side,
                            // while the canvas keeps the full totalHeight. With 40 units above the
                            // element and 64 needed, the popup is 40 high and sits at
                            // distanceToTop - 40 - 5.
                            var adjustedHeight = Math.Min(upperDistance, totalHeight);
                            m_Part_ShowPopupAction.Y = distanceToTop - adjustedHeight - stateSpacing;
                            m_Part_ShowPopupAction.Height = adjustedHeight;
                        }
                        else
                        {
                            var adjustedHeight = Math.Min(lowerDistance, totalHeight);
                            m_Part_ShowPopupAction.Height = adjustedHeight;
                            m_Part_ShowPopupAction.Y = distanceToBottom + stateSpacing;
                        }
                        m_Part_ShowPopupAction.X = distanceToLeft + CappedBorderThickness;

                        m_Part_StateChangeCanvas.Height = totalHeight;
                        m_Part_StateChangeCanvas.Width = maxWidth;

                        m_Part_ShowPopupAction.Width = maxWidth;

                        m_Part_StateChangeCanvas.Children.Add(new Rectangle
                        {
                            Fill = OptionsBackground.ToString(),
                            Width = maxWidth,
                            Height = m_Part_StateChangeCanvas.Height,
                            CornerRadius = CappedCornerRadius,
                        });

                        var totalTop = 0;
                        foreach (var state in states)
                        {
                            state.Item2.AddMetadata("canvas.x", 0);
                            state.Item2.AddMetadata("canvas.y", totalTop);
                            var action = CreateStateChangeAction(state);
                            action.Event = "onLeftDown";
                            state.Item2.Actions.Add(action);
                            m_StateChangeActions.Add(action);
                            // The background is inserted at index 0 so it is drawn beneath the
                            // option's own content.
                            state.Item2.Children.Insert(0, new Rectangle
                            {
                                Fill = Background.ToString(),
                                Width = maxWidth,
                                Height = state.Item2.Height,
                                CornerRadius = CappedCornerRadius,
                            });
                            m_Part_StateChangeCanvas.Children.Add(state.Item2);
                            totalTop += state.Item2.Height.GetValueOrDefault() + spacing;
                        }
                    }
                }
            }
        }

        protected virtual IOnEventVariableAction CreateStateChangeAction(Tuple<HmiGraphicStateMapping, LayoutPanel> state)
        {
            // Plain value mappings on a bool variable set true only for the value 1. Any other
            // value sets false.
            if (state.Item1.MappingType == StateMappingType.Value)
            {
                if (m_Part_StateEvaluator.ValueType.Equals(typeof(bool)))
                    return CreateBoolSetValueAction(state.Item1.Value == 1);

                return CreateNumericalSetValueActionOrDefault(m_CurrentVariableType, (double)state.Item1.Value);
            }

            if (state.Item1.MappingType == StateMappingType.BitmaskAndNop)
            {
                var action = new SetMaskAction
                {
                    AndMask = state.Item1.AndMask,
                    NopMask = state.Item1.NopMask,
                    VariableType = m_CurrentVariableType.ToCDString(),
                    Event = "onLeftDown"
                };
                return action;
            }

            // Mapping types other than Value and BitmaskAndNop produce a null action, and the
            // caller then uses it without a check.
            return null;
        }
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            if (propertyName.Equals(GadgetProperties.StatesMappingProperty.Name))
            {
                UpdateLocalStateMappings();
                // Either a mapping change or a variable change rebuilds the options, because both
                // the state ids and the action kinds depend on the variable type.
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
            var variableLink = GadgetProperties.VariableProperty.Get(WrappedItem);
            if (variableLink != null)
                m_ValueVariable = new LinkedVariable(GadgetProperties.VariableProperty, variableLink);
            else
                m_ValueVariable = null;
        }

        public override IEnumerable<RelatedFileInfo> RelatedFiles
        {
            get
            {
                foreach (var baseFile in base.RelatedFiles)
                    yield return baseFile;

                var states = StateMappings;
                if (states != null)
                    foreach (var file in states.Select(mapping => RelatedFileInfo.Create(mapping.ImageSource, GadgetProperties.StatesMappingProperty)).OfType<RelatedFileInfo>())
                        yield return file;
            }
        }

        public IEnumerable<LinkedVariable> LinkedVariables
        {
            get
            {
                if (m_ValueVariable != null)
                    yield return m_ValueVariable;
            }
        }
    }
}
