/*
 * Attaches display metadata to ZalratorDbNet protocol, device, group and data point property
 * definitions and to their parameter classes. Each private static field calls
 * MetadataDefinition.Create with a target and then alternating key/value pairs: a translated
 * display name, an optional translated hint, a property-grid order number and, for one field, a
 * hide flag. Fields tagged Definition(typeof(PropertyDefinitionBase)) describe single properties,
 * while those tagged Definition(typeof(Type)) give each parameter class its grid group heading.
 * The fields are private and never read in this class; their composition attributes are their only
 * link outward. GT._ runs once here, when the static fields initialize, unlike the per-read
 * lookups in Strings.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    internal static class ZalratorDbnetMetadata
    {
        /// <summary>
        /// Protocol-level entries, where master address (order 10) sorts before master password
        /// (order 20).
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition MasterAddressMetadata =
            MetadataDefinition.Create(ZalratorDbNetProtocol.MasterAddressProperty,
            MetadataProperties.DisplayName, GT._("Master Address"),
            MetadataProperties.PropertyGridOrder, 10);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition MasterPasswordMetadata =
            MetadataDefinition.Create(ZalratorDbNetProtocol.PasswordProperty,
            MetadataProperties.DisplayName, GT._("Master Station Password"),
            MetadataProperties.PropertyGridOrder, 20);

        /// <summary>
        /// Device-level entries reuse orders 10 and 20. The device class gets its own group heading
        /// further down, separate from the protocol one.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition DeviceAddressMetadata =
            MetadataDefinition.Create(ZalratorDbNetDeviceParameters.DeviceAddressProperty,
            MetadataProperties.DisplayName, GT._("Device Address"),
            MetadataProperties.PropertyGridOrder, 10);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition DevicePasswordMetadata =
            MetadataDefinition.Create(ZalratorDbNetDeviceParameters.PasswordProperty,
            MetadataProperties.DisplayName, GT._("Device Password"),
            MetadataProperties.PropertyGridOrder, 20);

        /// <summary>
        /// Group-level entries start at 9 so that Function sorts above WID at 10.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition FunctionMetadata =
            MetadataDefinition.Create(ZalratorDbNetGroupParameters.FunctionProperty,
            MetadataProperties.DisplayName, GT._("Function"),
            MetadataProperties.PropertyGridOrder, 9);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition WidMetadata =
            MetadataDefinition.Create(ZalratorDbNetGroupParameters.WIDProperty,
            MetadataProperties.DisplayName, GT._("WID"),
            MetadataProperties.PropertyGridOrder, 10);

        /// <summary>
        /// The hint describes a layout in which columns vary fastest, so an element's index is row
        /// times column count plus column. With 3 columns, [col1,row1] sits at 1*3+1 = 4, after
        /// [col0,row0], [col1,row0], [col2,row0] and [col0,row1].
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition VariableTypeMetadata =
            MetadataDefinition.Create(ZalratorDbNetGroupParameters.VariableTypeProperty,
            MetadataProperties.DisplayName, GT._("Variable Type"),
            MetadataProperties.Hint, GT._("Matrix data is arranged as columns first then rows, ie. [col0,row0][col1,row0]...[col0,row1]..."),
            MetadataProperties.PropertyGridOrder, 20);

        /// <summary>
        /// Orders 30 to 60 keep the four matrix fields together below Variable Type (20). The rules
        /// generator shows these fields only for matrix variable types.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition MatrixColumnMetadata =
            MetadataDefinition.Create(ZalratorDbNetGroupParameters.MatrixColumnProperty,
            MetadataProperties.DisplayName, GT._("Matrix First Column"),
            MetadataProperties.Hint, GT._("First column has number zero"),
            MetadataProperties.PropertyGridOrder, 30);

        /// <summary>
        /// Like the column, the first row is numbered from zero, as its hint states.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition MatrixRowMetadata =
            MetadataDefinition.Create(ZalratorDbNetGroupParameters.MatrixRowProperty,
            MetadataProperties.DisplayName, GT._("Matrix First Row"),
            MetadataProperties.Hint, GT._("First row has number zero"),
            MetadataProperties.PropertyGridOrder, 40);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition MatrixColumnCountMetadata =
            MetadataDefinition.Create(ZalratorDbNetGroupParameters.MatrixColumnCountProperty,
            MetadataProperties.DisplayName, GT._("Matrix Columns Count"),
            MetadataProperties.PropertyGridOrder, 50);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition MatrixRowCountMetadata =
            MetadataDefinition.Create(ZalratorDbNetGroupParameters.MatrixRowCountProperty,
            MetadataProperties.DisplayName, GT._("Matrix Rows Count"),
            MetadataProperties.PropertyGridOrder, 60);

        /// <summary>
        /// Fake Group is last at 70. Its value controls whether the data point function, WID and
        /// variable type are visible.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition FakeGroupMetadata =
            MetadataDefinition.Create(ZalratorDbNetGroupParameters.FakeGroupProperty,
            MetadataProperties.DisplayName, GT._("Fake Group"),
            MetadataProperties.PropertyGridOrder, 70);

        /// <summary>
        /// Data point entries mirror the group labels and orders 9, 10 and 20. At this level the
        /// matrix layout hint is attached to Function, not to Variable Type.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition FunctionDPMetadata =
            MetadataDefinition.Create(ZalratorDbNetDataPointParameters.FunctionProperty,
            MetadataProperties.DisplayName, GT._("Function"),
            MetadataProperties.Hint, GT._("Matrix data is arranged as columns first then rows, ie. [col0,row0][col1,row0]...[col0,row1]..."),
            MetadataProperties.PropertyGridOrder, 9);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition WidDPMetadata =
            MetadataDefinition.Create(ZalratorDbNetDataPointParameters.WIDProperty,
            MetadataProperties.DisplayName, GT._("WID"),
            MetadataProperties.PropertyGridOrder, 10);

        /// <summary>
        /// Shares the label "Variable Type" and order 20 with the group entry, but targets the data
        /// point definition.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition VariableTypeDPMetadata =
            MetadataDefinition.Create(ZalratorDbNetDataPointParameters.VariableTypeProperty,
            MetadataProperties.DisplayName, GT._("Variable Type"),
            MetadataProperties.PropertyGridOrder, 20);

        /// <summary>
        /// Also uses order 20, matching Variable Type. This is the only entry here with
        /// HideInPropertyGrid set to true.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition WriteOffsetGapMetadata =
            MetadataDefinition.Create(ZalratorDbNetDataPointParameters.WriteOffsetGapProperty,
            MetadataProperties.DisplayName, GT._("Write Offset Gap"),
            MetadataProperties.PropertyGridOrder, 20,
            MetadataProperties.HideInPropertyGrid, true);

        /// <summary>
        /// Parser offsets take orders 21, 22 and 23, placing them right after the data point
        /// variable type.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition OffsetMetadata =
            MetadataDefinition.Create(ZalratorDbNetDataPointParameters.DataOffsetProperty,
            MetadataProperties.DisplayName, GT._("Data Offset (Parser)"),
            MetadataProperties.PropertyGridOrder, 21);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition BitOffsetMetadata =
            MetadataDefinition.Create(ZalratorDbNetDataPointParameters.BitOffsetProperty,
            MetadataProperties.DisplayName, GT._("Bit Offset (Parser)"),
            MetadataProperties.PropertyGridOrder, 22);

        /// <summary>
        /// Displayed as "MultiByte Length (Parser)", the last of the three parser fields at order
        /// 23.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition ByteCountMetadata =
            MetadataDefinition.Create(ZalratorDbNetDataPointParameters.ByteCountProperty,
            MetadataProperties.DisplayName, GT._("MultiByte Length (Parser)"),
            MetadataProperties.PropertyGridOrder, 23);

        /// <summary>
        /// Group heading for the device parameter class, covering the device address and password
        /// entries above.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition
            DeviceParametersMetadata = MetadataDefinition.Create(
                typeof(ZalratorDbNetDeviceParameters),
                MetadataProperties.PropertyGridGroupName, GT._("ZalraTor DB-Net device parameters"));

        /// <summary>
        /// Group heading for the data point parameter class.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition
            DataPointMetadata = MetadataDefinition.Create(
                typeof(ZalratorDbNetDataPointParameters),
                MetadataProperties.PropertyGridGroupName, GT._("ZalraTor DB-Net datapoint parameters"));

        /// <summary>
        /// Group heading for the group parameter class, covering the function, matrix and fake
        /// group entries.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition
            GroupParametersMetadata = MetadataDefinition.Create(
                typeof(ZalratorDbNetGroupParameters),
                MetadataProperties.PropertyGridGroupName, GT._("ZalraTor DB-Net group parameters"));

        /// <summary>
        /// Group heading for the protocol class, covering the master address and master password
        /// entries.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition
            ProtocolMetadata = MetadataDefinition.Create(
                typeof(ZalratorDbNetProtocol),
                MetadataProperties.PropertyGridGroupName, GT._("ZalraTor DB-Net protocol parameters"));

    }
}
