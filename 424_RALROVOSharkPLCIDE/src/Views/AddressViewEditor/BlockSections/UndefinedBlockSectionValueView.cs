/*
 * A single shared instance, created lazily with thread-safe initialisation. Its Value and
 * ValueToWrite are empty strings and its ValueEditor is the instance itself.
 */
namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor.BlockSections
{
    using System;

    using RALROVO.ApplicationModel;

    public class UndefinedBlockSectionValueView : ViewModelBase
    {
        private static readonly Lazy<UndefinedBlockSectionValueView> m_Instance =
            new Lazy<UndefinedBlockSectionValueView>(() => new UndefinedBlockSectionValueView(), true);

        public static UndefinedBlockSectionValueView Instance => m_Instance.Value;

        public object Value => "";

        public object ValueToWrite => "";

        public IViewModel ValueEditor => this;
    }
}
