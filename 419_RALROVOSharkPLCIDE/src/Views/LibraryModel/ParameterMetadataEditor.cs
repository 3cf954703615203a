/*
 * Builds one row view model for each parameter metadata entry of a single selected metadata node.
 * Each row holds the parameter's name, its resolved type, its element reference and a lazily
 * created property grid editor. Generate asks the supplied getter for the node's metadata holders
 * and maps each holder to a row; for zero nodes or several nodes it returns an empty array. Update
 * copies another row's state into this one, including its editor, and raises change notifications
 * so that bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.View;

#nullable enable

namespace RALROVO.SharkPLC.IDE.Views.LibraryModel
{
    public class ParameterMetadataEditor : ViewModelBase, ICloneable, IUpdatable<ParameterMetadataEditor>
    {
        /// <summary>
        /// Inverts the HideByDefault metadata flag. Reading returns true when the flag is false,
        /// and writing true clears the flag.
        /// </summary>
        private static readonly PropertyDefinitionBase<bool> m_ShowByDefault =
            new TemporaryPropertyDefinition<bool, Metadata>("ParameterMetadataEditor.ShowByDefault", 
                m => !MetadataProperties.HideByDefault.Get(m), (m, value) => MetadataProperties.HideByDefault.Set(m, !value), null);

        private Lazy<IViewModel> m_VisibleEditor;

        public RALROVO.SharkPLC.Compiler.STLib.Type? Type { get; private set; }
        public string Name { get; private set; }
        public DeferredReference Variable { get; private set; }

        public Metadata[] Metadata { get; private set; }

        #region Properties

        public string VariableKind {
            // Any element that is not a Variable, or is a variable of a kind other than Out, is
            // grouped as "Inputs"; only Out variables land in "Outputs".
            get { return ((Variable.Element is Variable variable) && variable.VarKind != RALROVO.SharkPLC.Compiler.STLib.Variable.Kind.Out) ? "Inputs" : "Outputs"; }
        }

        public IViewModel VisibleEditor { get { return m_VisibleEditor.Value; } }

        #endregion

        public static ParameterMetadataEditor[] Generate(
            Metadata[] nodes,
            Func<object, IEnumerable<Metadata>?> getter)
        {
            // Only a single-node selection produces rows. The casts expect every holder's target
            // to be a LibraryElementReference and, when it is resolved, its element to be a
            // Variable.
            if (nodes.Length ==1)
                return nodes
                    .SelectMany(n => getter.Invoke(n))
                    .Select(metaHolder => new ParameterMetadataEditor
                        {
                            Name = ((LibraryElementReference)metaHolder.Target).GetUserDefinedName(),
                            Metadata = new[] { metaHolder },
                            Type = (metaHolder.Target.IsResolved) ?
                                ((Variable)metaHolder.Target.Element).Type :
                                null,
                            Variable = (LibraryElementReference)metaHolder.Target,
                        }).ToArray();

            return Array.Empty<ParameterMetadataEditor>();
        }

        private ParameterMetadataEditor()
        {
            // The editor is built on first access from whatever Metadata holds at that moment,
            // with thread-safe initialization. Metadata must therefore be assigned before
            // VisibleEditor is read.
            m_VisibleEditor = new Lazy<IViewModel>(
                () => SimplePropertyGrid.GenerateSingle(Metadata, m_ShowByDefault, PropertyGridRules.CommonWrappingRulesGen,
                    PropertyGridRules.RemoteDebugWritableRulesGen), true);
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public bool Update(ParameterMetadataEditor source)
        {
            Name = source.Name;
            Metadata = source.Metadata;
            Type = source.Type;
            Variable = source.Variable;
            m_VisibleEditor = source.m_VisibleEditor;
            RaisePropertyChanged(nameof(Name));
            RaisePropertyChanged(nameof(Metadata));
            RaisePropertyChanged(nameof(Type));
            RaisePropertyChanged(nameof(Variable));
            RaisePropertyChanged(nameof(VisibleEditor));
            RaisePropertyChanged(nameof(VariableKind));
            return true;
        }
    }
}
