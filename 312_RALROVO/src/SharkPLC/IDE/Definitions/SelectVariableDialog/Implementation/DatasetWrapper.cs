/*
 * Wraps a stored item reference so that a dataset item can be listed in the variable-selection
 * dialog. Name, TypeName and Item are all read through that reference on each access. The
 * namespace, full type name, field type and module name are always empty.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Implementation
{
    public class DatasetWrapper : BaseChildWrapper, IDialogItemWrapperWithItem
    {
        private ItemReference m_DatasetReference;

        public override string Name => Item?.GetName();

        public override string TypeName
        {
            get
            {
                // The null-conditional turns a missing reference or element into a null type id,
                // which falls to the default branch and shows "Unknown".
                switch (Item?.TypeId)
                {
                    case "hmi_resources_user_dataset":
                        return GT._("User Dataset");

                    default:
                        return GT._("Unknown");
                }
            }
        }

        public override string NamespaceString => string.Empty;

        public override string FullTypename => string.Empty;

        public override string FieldType => string.Empty;

        public override string ModuleName => string.Empty;

        public ItemReference ItemReference => m_DatasetReference;

        /// <summary>
        /// Resolved from the reference on every call, so this yields null whenever the reference or
        /// its element is null.
        /// </summary>
        public ApplicationModel.Infrastructure.Document.Item Item => m_DatasetReference?.Element;

        public DatasetWrapper(ApplicationModel.Infrastructure.Document.Item item) : this(item.GetRef())
        {
        }

        public DatasetWrapper(ItemReference datasetReference)
        {
            m_DatasetReference = datasetReference;
        }
    }
}
