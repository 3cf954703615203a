using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Views.ModbusServerEditor
{
    /// <summary>
    /// The Modbus server device's editor (registered as the "editor" view of a Modbus server device), which
    /// never came; written from its callers (its coils and registers lists, the module's registration, the menu
    /// predicates) as its sibling, 332's IEC 104 server editor: the device's own lookup scope, the coils and the
    /// registers lists of its data points (the device is their root node, this editor their parent), and the
    /// lists' Add Variable, which maps chosen controller variables to new data points.
    /// </summary>
    public class ModbusServerEditor : ModelViewModel<Item>, IFocusable, IGuiContextProvider, IActivable, IDisposable
    {
        private readonly LookupBase m_Lookup;

        public ModbusServerEditor(Item wrappedItem)
            : base("editor", wrappedItem)
        {
            m_Lookup = GlobalContext.LookupManager.GetNewLookup(this, x => new CompositeLookup());
            m_Lookup.SetValue("ActiveDocument", wrappedItem.ParentsFirstOrDefault("solution"));
            ContextsList.Add(this);

            Coils = new CoilsView(wrappedItem);
            Coils.ParentInfo.ParentSetter = this;
            Registers = new RegistersView(wrappedItem);
            Registers.ParentInfo.ParentSetter = this;
        }

        public string Name => ItemProperties.NameProperty.Get(WrappedItem);

        /// <summary>The server device, whose children are the data points the lists show.</summary>
        public Item RootNode => WrappedItem;

        public CoilsView Coils { get; }

        public RegistersView Registers { get; }

        /// <summary>
        /// Lets the user pick variables of the controller (those the filter takes) and adds one data point of the
        /// given kind per variable under the server device, mapped to it, each named "Element" made unique and
        /// numbered after the last point of its kind (coils and discrete inputs, or registers); configure, when
        /// given, finishes each new point.
        /// </summary>
        public static async Task AddVariableImplementation(Item rootNode, Item controllerNode, bool boolOnly,
            Func<IDialogItemWrapper, bool> filter, ModbusVariableType variableType, Action<Item> configure)
        {
            var selected = await AddDataPointDialog.Create(controllerNode, null, DataGridSelectionMode.Extended, filter, filter, rootNode.GetRefSafe())
                .ShowAsync(_("Select Variables"), null, null, false);
            if (!selected.HasValue)
                return;

            var variables = selected.Value.Select(x => x.Item1).Where(x => x != null).ToArray();
            if (variables.Length == 0)
                return;

            var digital = boolOnly || variableType == ModbusVariableType.Coil || variableType == ModbusVariableType.DiscreteInput;
            var next = rootNode.Children.OfType<Item>()
                .Select(x => DataPointProperties.DataPointParameters.Get(x) as ModbusDataPointParameters)
                .Where(x => x != null && IsDigital(ModbusDataPointParameters.ModbusFunctionProperty.Get(x)) == digital)
                .Select(x => ModbusDataPointParameters.RegisterProperty.Get(x) + 1)
                .DefaultIfEmpty(0)
                .Max();

            var items = variables.Select(_ => (Item)Factory.Current.Create("hw.server.datapoint", ItemProperties.NameProperty, "Element")).ToArray();
            var names = SolutionRules.DetermineNonCollidingNewNames(items, rootNode, items.Select(_ => "Element").ToArray());
            using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
            {
                for (int i = 0; i < items.Length; i++)
                {
                    items[i].SetName(names[i]);
                    rootNode.Children.Add(items[i]);
                    if (DataPointProperties.DataPointParameters.Get(items[i]) is ModbusDataPointParameters parameters)
                    {
                        ModbusDataPointParameters.MappedVariableProperty.Set(parameters, variables[i]);
                        ModbusDataPointParameters.ModbusFunctionProperty.Set(parameters, variableType);
                        ModbusDataPointParameters.RegisterProperty.Set(parameters, (ushort)next++);
                    }
                    configure?.Invoke(items[i]);
                }
            }
        }

        private static bool IsDigital(ModbusVariableType type)
        {
            return type == ModbusVariableType.Coil || type == ModbusVariableType.DiscreteInput;
        }

        protected override void OnFocused()
        {
            var scope = m_Lookup;
            if (scope != null)
                GlobalContext.LookupManager.UIContextLookup.AddChild(scope);
        }

        public void Dispose()
        {
            Coils.Dispose();
            Registers.Dispose();
        }
    }
}
