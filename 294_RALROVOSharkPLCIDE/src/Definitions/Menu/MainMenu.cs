using System;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.HwEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    /// <summary>
    /// Context-menu entries for the AlvoTix Link protocol, each shown only when the current
    /// selection passes its predicate.
    /// </summary>
    internal static class MainMenu
    {
        /// <summary>
        /// True when the argument is an HwEditor whose root node is a device sitting under a
        /// channel that uses AlvoTix Link.
        /// </summary>
        private static bool IsHwEditorWithAlvoTixLinkDevice(object arg)
        {
            if (!(arg is HwEditor editor))
            {
                return false;
            }

            Item value = editor.RootNode;
            return value.IsItem("device") && IsDescendantOfAlvoTixChannel(value);
        }

        /// <summary>
        /// Walks up to the nearest "channel" ancestor; an item with no such ancestor, or a non-Item
        /// argument, gives false.
        /// </summary>
        private static bool IsDescendantOfAlvoTixChannel(object arg)
        {
            if (!(arg is Item item))
            {
                return false;
            }
            Item value = item.ParentsFirstOrDefault("channel");

            if (value == null)
            {
                return false;
            }
            return ChannelProperties.CommunicationProtocol.Get(value) == AlvoTixLinkProtocol.Key;
        }

        /// <summary>
        /// Compares by reference against the single shared Key instance, so a channel's protocol
        /// must be that exact object to match.
        /// </summary>
        private static Func<object, bool> m_AlvoTixLinkProtocol = (object x) => ChannelProperties.CommunicationProtocol.Get(x) == AlvoTixLinkProtocol.Key;

        /// <summary>
        /// NotEmpty is needed because All is vacuously true on an empty selection; without it the
        /// entry would show with nothing selected.
        /// </summary>
        private static MenuEnumerablePredicate m_AlvoTixChannelpredicate = PredicateSources.Contexts.NotEmpty() & PredicateSources.Contexts.All(IsItem.Channel) & PredicateSources.Contexts.All(m_AlvoTixLinkProtocol);

        /// <summary>
        /// Matches either one open editor rooted at a AlvoTix Link device, or a non-empty selection
        /// whose data points, groups and devices all lie under a AlvoTix Link channel.
        /// </summary>
        public static readonly MenuEnumerablePredicate m_HwEditorWithAlvoTixLinkDevicePredicate =
            HwEditorMenuPredicates.HwEditorPresent &
            (
                PredicateSources.Contexts.IsSingle() &
                PredicateSources.Contexts.All(IsHwEditorWithAlvoTixLinkDevice)
                | 
                PredicateSources.Contexts.Where(IsItem.DataPoint | IsItem.Group | IsItem.Device).NotEmpty() &
                PredicateSources.Contexts.Where(IsItem.DataPoint | IsItem.Group | IsItem.Device).All(IsDescendantOfAlvoTixChannel)
            );

        /// <summary>
        /// Shown only for channels, so the device is created under the channel that was
        /// right-clicked.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_CreateAlvoTixLinkDeviceMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "Create alvotix link device"),
                AlvoTixLinkCommands.CreateAlvoTixLinkDevice,
                GT._("Generate test variables"),
                m_AlvoTixChannelpredicate);

        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddVariableMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "AddAlvoTixLinkVariable"),
                AlvoTixLinkCommands.AddVariable,
                GT._("Add Variable"),
                m_HwEditorWithAlvoTixLinkDevicePredicate);
    }
}
