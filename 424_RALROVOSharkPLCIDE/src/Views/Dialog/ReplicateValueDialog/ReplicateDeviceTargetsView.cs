/*
 * Builds the device list for the replicate-value dialog from a channel item. Each direct child
 * that is an Item of kind "device" and has the Data device role becomes one
 * ReplicateDeviceTargetView. Other children, including devices with other roles, get no row.
 */
using System.Linq;

using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;


using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ReplicateValueDialog
{
    internal sealed class ReplicateDeviceTargetsView
        : ReplicateTargetsListViewModelBase<ReplicateDeviceTargetView>
    {

        public ReplicateDeviceTargetsView(Item channel)
            : base(channel)
        {

        }

        protected override void InitializeChildren(Item channel)
        {

            // Runs from the base constructor, before this class's own constructor body. Rows
            // appear in the channel's child order.
            foreach (var device in channel.Children.OfType<Item>()
                    .Where(e => e.IsItem("device") &&
                    SharkPLC.IDE.Definitions.SolutionModel.DeviceProperties.DeviceRoleProperty.Get(e) == SharkPLC.IDE.Definitions.SolutionModel.DeviceRole.Data))
                {
                    Children.Add(new ReplicateDeviceTargetView(device));
                }
            
            
        }
    }
}
