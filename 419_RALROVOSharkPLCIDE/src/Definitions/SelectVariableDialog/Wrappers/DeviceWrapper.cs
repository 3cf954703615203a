using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;

    /// <summary>
    ///     Представление деви... ой, то есть <see cref="Item"/> в диалоге выбора переменных (и не только).
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Device: {Name} ({TypeName})")]
    public class DeviceWrapper : BaseChildWrapper, IDialogItemWrapperWithItem
    {
        /// <summary>
        ///     Ну, собственно, вот оно, то, что завернуто...
        /// </summary>
        public ApplicationModel.Infrastructure.Document.Item Item =>
            m_ItemReference?.Element;

        /// <summary>
        ///     Ссылка на Item.
        /// </summary>
        public ItemReference ItemReference => m_ItemReference;
        private ItemReference m_ItemReference;

        /// <summary>
        ///     Название.
        /// </summary>
        public override string Name => Item?.GetName() ?? string.Empty;

        /// <summary>
        ///     Имя типа.
        /// </summary>
        public override string TypeName
        {
            get
            {
                // A missing Item gives a null TypeId, which matches no case and falls through to
                // Unknown.
                switch (Item?.TypeId) {
                    case "controller":
                        return GT._("Controller");
                    case "dataSource":
                        return GT._("DataSource");
                }

                // Any TypeId other than the two known ones is labelled Unknown rather than shown
                // raw.
                return GT._("Unknown");
            }
        }

        /// <summary>
        ///     Название родительского namespace.
        /// </summary>
        public override string NamespaceString => string.Empty;

        public override string FullTypename => string.Empty;

        /// <summary>
        ///     Значение/расположение элемента
        /// </summary>
        public override string FieldType => string.Empty;

        /// <summary>
        /// Calls GetRef on the item directly, so this overload needs a non-null item.
        /// </summary>
        public DeviceWrapper(ApplicationModel.Infrastructure.Document.Item item) :
        this(item.GetRef())
        {
            
        }
        /// <summary>
        ///     Конструктор.
        /// </summary>
        public DeviceWrapper(ItemReference item)
        {
            // Only the reference is held; Item and Name are resolved through it on each read, so
            // they follow whatever the reference points at.
            m_ItemReference = item;
        }

        /// <summary>
        ///     Имя модуля.
        /// </summary>
        public override string ModuleName => string.Empty;
    }
}
