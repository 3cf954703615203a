/*
 * Declares the ZalratorDbNet settings kept on a data point as static property definitions. Each is
 * built with PropertyDefinitions.DefineSimple from a key string, a default value, a null argument
 * and flags marking it browsable, editable and serializable. The first three use
 * "Device.Zalrator.DbNet." keys and the offset fields use "DataPoint.Zalrator.DbNet." keys.
 * ZalratorDbnetMetadata gives these definitions their labels, grid order and, for one of them,
 * hiding. PropertyGridRulesProfibus shows the function, WID and variable type only when the parent
 * group is a fake group.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.ZalratorDbNet;


namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// Per-data-point settings for the ZalraTor DB-Net protocol; each field below is a static property
    /// definition found through its ItemDefinition attributes.
    /// </summary>
    public class ZalratorDbNetDataPointParameters : DataPointParameters
    {
        /// <summary>
        /// Ties these parameters to their protocol by returning ZalratorDbNetProtocol.Key.
        /// </summary>
        public override Protocol DefiningProtocol
        {
            get { return (ZalratorDbNetProtocol.Key); }
            
        }

        /// <summary>
        /// Adds nothing beyond the base constructor.
        /// </summary>
        public ZalratorDbNetDataPointParameters()
        {
        }

        //--------------------------------------- ZalratorDbNet specific properties ------------------------------------------
        #region Specific properties

        // Function: function to use
        [ItemDefinition]
        [Definition(typeof(ZalratorDbNetDataPointParameters))]
        public static readonly PropertyDefinitionBase<ZalratorDbNetFunction>
            FunctionProperty = PropertyDefinitions.DefineSimple<ZalratorDbNetFunction>(
            "Device.Zalrator.DbNet.Function",
            ZalratorDbNetFunction.Variable,
            null,
            PropertyFlags.IsBrowsable | PropertyFlags.IsEditable | PropertyFlags.IsSerializable);

        // WID: destination address at Master side
        [ItemDefinition]
        [Definition(typeof(ZalratorDbNetDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort>
            WIDProperty = PropertyDefinitions.DefineSimple<ushort>(
            "Device.Zalrator.DbNet.WID",
            (ushort)0,
            null,
            PropertyFlags.IsBrowsable | PropertyFlags.IsEditable | PropertyFlags.IsSerializable);

        /// <summary>
        /// Data point variable type, defaulting to Integer. It is visible in the grid only under a
        /// fake group, as is Function, which defaults to Variable, and WID, which defaults to 0.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(ZalratorDbNetDataPointParameters))]
        public static readonly PropertyDefinitionBase<ZalratorDbnetVariableType>
            VariableTypeProperty = PropertyDefinitions.DefineSimple<ZalratorDbnetVariableType>(
            "Device.Zalrator.DbNet.VariableType",
            ZalratorDbnetVariableType.Integer,
            null,
            PropertyFlags.IsBrowsable | PropertyFlags.IsEditable | PropertyFlags.IsSerializable);

        #endregion

        #region DataPoint

        // data point start Index
        [ItemDefinition]
        [Definition(typeof(ZalratorDbNetDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort>
            DataOffsetProperty = PropertyDefinitions.DefineSimple<ushort>(
            "DataPoint.Zalrator.DbNet.DataOffset",
            (ushort)0,
            null,
            PropertyFlags.IsBrowsable | PropertyFlags.IsEditable | PropertyFlags.IsSerializable);

        // bit offset, byte number
        [ItemDefinition]
        [Definition(typeof(ZalratorDbNetDataPointParameters))]
        public static readonly PropertyDefinitionBase<byte>
            BitOffsetProperty = PropertyDefinitions.DefineSimple<byte>(
            "DataPoint.Zalrator.DbNet.BitOffset",
            (byte)0,
            null,
            PropertyFlags.IsBrowsable | PropertyFlags.IsEditable | PropertyFlags.IsSerializable);

        /// <summary>
        /// Shown as "MultiByte Length (Parser)". Like the other numeric data point fields it
        /// defaults to 0, so a new data point starts with zero offsets and length.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(ZalratorDbNetDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort>
            ByteCountProperty = PropertyDefinitions.DefineSimple<ushort>(
            "DataPoint.Zalrator.DbNet.ByteCount",
            (ushort)0,
            null,
            PropertyFlags.IsBrowsable | PropertyFlags.IsEditable | PropertyFlags.IsSerializable);

        /// <summary>
        /// The default is UInt16.MinValue, which is 0. Its metadata sets HideInPropertyGrid, so it
        /// stays out of the grid even though its flags include IsBrowsable and IsEditable.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(ZalratorDbNetDataPointParameters))]
        public static readonly PropertyDefinitionBase<UInt16>
            WriteOffsetGapProperty = PropertyDefinitions.DefineSimple<UInt16>(
            "DataPoint.Zalrator.DbNet.WriteOffsetGap",
            UInt16.MinValue,
            null,
            PropertyFlags.IsBrowsable | PropertyFlags.IsEditable | PropertyFlags.IsSerializable);

        #endregion

    }
}
