/*
 * Implements the add-unit command for a group item. It opens the import dialog configured from the
 * group's own type and direction, asks the enclosing device to add one data point per imported
 * row, then configures the data points that the device reports as created. Each one gets the
 * dialog's address, the group's name as its group and the built-in value type. By position, each
 * also gets the matching row's type, property kind and status kind. The command is enabled only in
 * the default editing mode, and only when no routed command activity is running unless an internal
 * activity is active.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog.CreateDaikinUnit;
using System.Linq;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
    internal static class CommandImplDaikinITc
    {
        [ItemDefinition]
        [Definition("group")]
        private static readonly IDefinitionChunk m_CreateDaikinUnitCommandImplementation = ItemCommandDefinition.Create<Item, object>(
            DaikinITcCommands.AddDaikinUnit,
            async (Item x, object par) =>
            {
                // A null item makes the command do nothing.
                if (x != null)
                {
                    var device = x.ParentsAndSelfFirstOrDefault("device");

                    var groupParameters = DataPointProperties.GroupParameters.Get(x);
                    var groupType = DaikinItcGroupParameters.GroupType.Get(groupParameters);
                    var groupTypeEnum = DataPointProperties.GroupTypeProperty.Get(x);

                    // The second argument is true only for a WriteOnly group, so the dialog knows
                    // the group's direction.
                    var result = await new CreateDaikinUnitDialog(groupType, groupTypeEnum == GroupTypeEnum.WriteOnly).ShowAsync(GT._("Import Variables"));
                    // A dialog closed without a result leaves the solution unchanged.
                    if (result.HasValue)
                    {
                        var newDataPointResult = result.Value;

                        // Add datapoints on device
                        var selectedDataPoints = newDataPointResult.Imported.Select(row => row.DataPointName).ToArray();
                        await device.Invoke(SolutionItemCommands.AddDataPoint, (object)selectedDataPoints);

                        // The items created by the AddDataPoint call are read back through
                        // AddCommandContract; when none are reported, the null default skips all
                        // configuration.
                        var all_items = AddCommandContract.TryGetResult(device, (Item[])null);
                        IExposedChangedNotificationMethod lastid = null;
                        if (all_items != null)
                        {
                            for (int i = 0; i < all_items.Length; i++)
                            {
                                var dataPoint = all_items[i];

                                var parameters = DataPointProperties.DataPointParameters.Get(dataPoint);
                                DaikinItcDataPointParameters.Address.Set(parameters, newDataPointResult.Address);
                                DataPointProperties.GroupProperty.Set(dataPoint, x.GetName());
                                // choose the built-in (integer based) variable type by default
                                DataPointProperties.CommValueTypeProperty.Set(dataPoint, IOBinaryParsingBaseParameters.VariableType.BuiltIn);

                                // Rows and created items are paired by position. An item beyond
                                // the last row keeps only the address, group and value type set
                                // above, and a row with no selected type leaves the item's type as
                                // it was.
                                if (i < newDataPointResult.Imported.Length)
                                {
                                    if (newDataPointResult.Imported[i].SelectedType != null)
                                    {
                                        DataPointProperties.TypeProperty.Set(dataPoint, newDataPointResult.Imported[i].SelectedType);
                                    }

                                    DaikinItcDataPointParameters.PropertyKind.Set(parameters, newDataPointResult.Imported[i].PropertyKind);
                                    DaikinItcDataPointParameters.StatusKind.Set(parameters, newDataPointResult.Imported[i].StatusKind);
                                }
                                lastid = dataPoint;
                            }
                            // Only the last configured item raises the SortOrder change, once for
                            // the whole batch rather than once per item.
                            lastid?.RaisePropertyChanged(DataPointProperties.SortOrderProperty.Name);
                        }
                    }
                }
            },
            (x, par) => (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent());
    }
}
