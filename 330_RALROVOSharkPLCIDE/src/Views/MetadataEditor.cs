/*
 * Provides view models for editing the probe metadata lists of one or more selected objects at
 * once. MetadataEditor lines up the metadata entries of all targets by position and wraps each
 * position in a MetadataItemEditor, whose Key, IsKey and Value views read and write that field on
 * every entry at that position. The add and delete commands assign each target a modified copy of
 * its metadata array, then rebuild the whole editor list so the items shown match the arrays just
 * written.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Document.Extensions;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class MetadataEditor : ViewModelBase, ILocallyCommandable
    {
        /// <summary>
        /// One editor per metadata position; replaced wholesale after every add or delete rather
        /// than patched.
        /// </summary>
        private MetadataItemEditor[] m_AssignedMetadata;
        public MetadataItemEditor[] AssignedMetadata { get => m_AssignedMetadata; private set => DoPropertyChange(ref m_AssignedMetadata, nameof(AssignedMetadata), value); }

        private PropertyDefinitionBase m_SelectedProperty;
        public PropertyDefinitionBase SelectedProperty { get => m_SelectedProperty; set => DoPropertyChange(ref m_SelectedProperty, nameof(SelectedProperty), value); }

        private string m_HintMessage;
        public string HintMessage { get => m_HintMessage; set => DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value); }

        /// <summary>
        /// Both command closures capture targets, so the commands act on the same objects the
        /// editor list was built from.
        /// </summary>
        private MetadataEditor(Object[] targets)
        {
            this.AssignedMetadata = MetadataItemEditor.CreateEditors(targets);
            this.CommandList.AddRange(new[]
            {
                new RoutedCommandModel<object>(HistoryCommands.AddMetadata, x =>
                {
                    foreach (object target in targets)
                    {
                        // The stored array is not changed in place; a copy with one extra entry is
                        // assigned back through the property.
                        VariableProbeMetadata[] tmpMetadata = VariableProbeProperties.MetadataProperty.Get(target);
                        List<VariableProbeMetadata> newMetadata = new List<VariableProbeMetadata>();
                        newMetadata.AddRange(tmpMetadata);
                        // Each target gets a blank entry at its end, so if all targets had equal
                        // counts the new entries share one index and show as a single editor.
                        newMetadata.Add(new VariableProbeMetadata() {Key="",IsKey=false,Value="" });

                        VariableProbeProperties.MetadataProperty.Set(target, newMetadata.ToArray());
                    }

                    // Rebuilding regroups by index so the new blank entries get their own editor.
                    this.AssignedMetadata = MetadataItemEditor.CreateEditors(targets);
                },x=>true),
                new RoutedCommandModel<object>(HistoryCommands.DelMetadata, x =>
                {
                    // The command is enabled only when the parameter is a MetadataItemEditor; its
                    // Targets are the entries at one position across the targets.
                    IEnumerable<VariableProbeMetadata> selected = (x as MetadataItemEditor).Targets.Select(t => t);

                    foreach (object target in targets)
                    {
                        VariableProbeMetadata[] tmpMetadata = VariableProbeProperties.MetadataProperty.Get(target);
                        List<VariableProbeMetadata> newMetadata = new List<VariableProbeMetadata>();
                        newMetadata.AddRange(tmpMetadata);

                        // Each selected entry is removed from whichever target list contains it;
                        // Remove drops only the first equal entry in that list.
                        foreach (VariableProbeMetadata sel in selected)
                        {
                            if (newMetadata.Contains(sel))
                            {
                                newMetadata.Remove(sel);
                            }
                        }

                        VariableProbeProperties.MetadataProperty.Set(target, newMetadata.ToArray());
                    }

                    // Deleting shifts later entries down one index, so the old editors would pair
                    // the wrong entries; rebuilding regroups them.
                    this.AssignedMetadata = MetadataItemEditor.CreateEditors(targets);
                },x=>x is MetadataItemEditor)
            });
        }

        /// <summary>
        /// The unwrapped target is cast to an object array; the cast throws InvalidCastException if
        /// it is some other type.
        /// </summary>
        public static MetadataEditor BuildEditor(Object possibleMultiTarget) => new MetadataEditor((Object[])SimplePropertyGrid.UnwrapTarget(possibleMultiTarget));

    }

    public class MetadataItemEditor : ModelViewModel<VariableProbeMetadata>
    {
        /// <summary>
        /// Entries at one index, one per target that has at least that many entries; assigned by
        /// CreateEditors right after construction.
        /// </summary>
        public VariableProbeMetadata[] Targets { get; set; }


        Lazy<IViewModel> m_Key;
        public IViewModel Key { get => this.m_Key.Value; }

        Lazy<IViewModel> m_IsKey;
        public IViewModel IsKey { get => this.m_IsKey.Value; }

        Lazy<IViewModel> m_Value;
        public IViewModel Value { get => this.m_Value.Value; }

        /// <summary>
        /// The views are built lazily because Targets is still null while the constructor runs and
        /// is only set by the object initializer afterwards.
        /// </summary>
        private MetadataItemEditor() : base(String.Empty, default(VariableProbeMetadata))
        {
            // The getter and setter lambdas read and write Key on the entries in Targets;
            // string.Empty is passed as the default value.
            this.m_Key = new Lazy<IViewModel>(() => SimplePropertyGrid.GenerateSingle<object, VariableProbeMetadata, string>(
               null,
               this.Targets,
               "value",
               x => x.Key,
               (x, value) => x.Key = value,
               string.Empty,
               PropertyFlags.Required | PropertyFlags.IsObjectProxy | PropertyFlags.AllowMultiSelect | PropertyFlags.EditAllowed,
               new CommonWrappingRules<object>(),
               new SimplePropertyGridRules<string>() { View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(null, null)) }
            ));


            this.m_IsKey = new Lazy<IViewModel>(() => SimplePropertyGrid.GenerateSingle<object, VariableProbeMetadata, bool>(
               null,
               this.Targets,
               "value",
               x => x.IsKey,
               (x, value) => x.IsKey = value,
               false,
               PropertyFlags.Required | PropertyFlags.IsObjectProxy | PropertyFlags.AllowMultiSelect | PropertyFlags.EditAllowed,
               new CommonWrappingRules<object>(),
               new SimplePropertyGridRules<bool>() { View = new EditablePropertyViewWrapper<bool>(new SimplePropertyView<bool>(null, null)) }
            ));


            this.m_Value = new Lazy<IViewModel>(() => SimplePropertyGrid.GenerateSingle<object, VariableProbeMetadata, string>(
              null,
              this.Targets,
              "value",
              x => x.Value,
              (x, value) => x.Value = value,
              string.Empty,
              PropertyFlags.Required | PropertyFlags.IsObjectProxy | PropertyFlags.AllowMultiSelect | PropertyFlags.EditAllowed,
              new CommonWrappingRules<object>(),
              new SimplePropertyGridRules<string>() { View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(null, null)) }
            ));
        }

        /// <summary>
        /// Forwards the wrapped item's change notification under the same property name.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(String propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }

        public static MetadataItemEditor[] CreateEditors(Object[] targets)
        {
            // Entries are grouped by their index in each target's array: with target A holding
            // [a0, a1] and target B holding [b0], index 0 yields an editor over [a0, b0] and index
            // 1 one over [a1] alone.
            return targets
                .SelectMany(t => VariableProbeProperties.MetadataProperty.Get(t).Select((prop, i) => new { prop, i }), (t, k) => new { t, k })
                .GroupBy(a => a.k.i, a => a.k.prop)
                .Select(s => s.ToArray())
                .Select(props => new MetadataItemEditor() { Targets = props })
                .ToArray();
        }

    }


}
