/*
 * Registers display metadata for a controller's settings. Each static readonly field builds a
 * MetadataDefinition from a key followed by alternating property/value pairs. Each field carries
 * ItemDefinition plus a Definition attribute stating whether its key is a property definition
 * (PropertyDefinitionBase) or a CLR Type. The fields are private and never referenced in the
 * class, so they are reached through those attributes, not by name. Property-level entries supply
 * a display name, a hint and a grid order, while type-level entries name the grid group a nested
 * parameter type shows under. User-facing strings pass through GT._ for translation, and entries
 * are arranged as top-level controller properties, connection parameters, variable backup and
 * retain configuration.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Metadata definitions for controller properties
    /// </summary>
    static class ControllerPropertiesMetadata
    {
        /// <summary>
        /// Visible entry for the application version at order 20, with the five user texts numbered
        /// 21 to 25 right after it and Stop on Exception further down at 90.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MetaApplicationVersionMetadata =
            MetadataDefinition.Create(ControllerProperties.MetaApplicationVersion,
                MetadataProperties.DisplayName, GT._("Application version"),
                MetadataProperties.Hint, GT._("User selected application version of uploaded image"),
                MetadataProperties.PropertyGridOrder, 20
            );
        
        /// <summary>
        /// First of five user texts that share one hint; all are hidden from the grid, yet each
        /// still keeps a display name and a consecutive order alongside the hide flag.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MetaUserText1Metadata =
            MetadataDefinition.Create(ControllerProperties.MetaUserText1,
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.DisplayName, GT._("User Text 1"),
                MetadataProperties.Hint, GT._("User text for general notes"),
                MetadataProperties.PropertyGridOrder, 21
            );

        /// <summary>
        /// Same pattern as User Text 1, at order 22.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MetaUserText2Metadata =
            MetadataDefinition.Create(ControllerProperties.MetaUserText2,
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.DisplayName, GT._("User Text 2"),
                MetadataProperties.Hint, GT._("User text for general notes"),
                MetadataProperties.PropertyGridOrder, 22
            );

        /// <summary>
        /// Same pattern as User Text 1, at order 23.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MetaUserText3Metadata =
            MetadataDefinition.Create(ControllerProperties.MetaUserText3,
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.DisplayName, GT._("User Text 3"),
                MetadataProperties.Hint, GT._("User text for general notes"),
                MetadataProperties.PropertyGridOrder, 23
            );

        /// <summary>
        /// Same pattern as User Text 1, at order 24.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MetaUserText4Metadata =
            MetadataDefinition.Create(ControllerProperties.MetaUserText4,
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.DisplayName, GT._("User Text 4"),
                MetadataProperties.Hint, GT._("User text for general notes"),
                MetadataProperties.PropertyGridOrder, 24
            );

        /// <summary>
        /// Same pattern as User Text 1, at order 25, the last of the five.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MetaUserText5Metadata =
            MetadataDefinition.Create(ControllerProperties.MetaUserText5,
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.DisplayName, GT._("User Text 5"),
                MetadataProperties.Hint, GT._("User text for general notes"),
                MetadataProperties.PropertyGridOrder, 25
            );


        /// <summary>
        /// Project name carries only the hide flag: no display name, hint or order is set for it.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MetaProjectNameMetadata =
            MetadataDefinition.Create(ControllerProperties.MetaProjectName,
                MetadataProperties.HideInPropertyGrid, true
            );

        /// <summary>
        /// Shown at order 90 under the label Stop on Exception, which is the text the grid gets for
        /// the EnableExecExceptions property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_EnableExecExceptionsMetadata =
            MetadataDefinition.Create(ControllerProperties.EnableExecExceptions,
                MetadataProperties.DisplayName, GT._("Stop on Exception"),
                MetadataProperties.Hint, GT._("Stop program execution when exception occurs (div by 0, invalid array index, etc.)"),
                MetadataProperties.PropertyGridOrder, 90
            );

        /// <summary>
        /// Byte order is hidden and, like project name, gets no label, hint or order.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ByteOrderMetadata =
            MetadataDefinition.Create(ControllerProperties.ByteOrder,
                MetadataProperties.HideInPropertyGrid, true
            );

        /// <summary>
        /// Hardware capabilities is the only entry here that sets both SkipInPropertyGrid and
        /// HideInPropertyGrid; these are two separate metadata properties, each given true.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_HwCapabilitiesMetadata =
            MetadataDefinition.Create(ControllerProperties.HwCapabilities,
                MetadataProperties.SkipInPropertyGrid, true,
                MetadataProperties.HideInPropertyGrid, true
            );
        /// <summary>
        /// Keyed by the ControllerHwCapabilities type rather than by a property, so it gives that
        /// type a grid group name and also marks the type hidden.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_ControllerHwCapabilitiesMetadata =
            MetadataDefinition.Create(typeof(ControllerHwCapabilities),
                MetadataProperties.PropertyGridGroupName, GT._("HW Capabilites"),
                MetadataProperties.HideInPropertyGrid, true
            );

        /// <summary>
        /// The debug flag is hidden and gets no label, hint or order.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_EnableInDebugPropertyMetadata =
            MetadataDefinition.Create(ControllerProperties.EnabledInDebug,
                MetadataProperties.HideInPropertyGrid, true
            );


        #region Connection Properties

        /// <summary>
        /// Type-level entry naming the grid group for ConnectionParametersGroup; the property
        /// entries below, keyed on that class's properties, supply the labels inside it.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_ConnectionParametersGroupTypeMetadata =
            MetadataDefinition.Create(typeof(ConnectionParametersGroup),
                MetadataProperties.PropertyGridGroupName, GT._("PLC Connection Parameters"));

        /// <summary>
        /// The controller property holding the connection group is itself hidden and has group
        /// order -1, the same group order used for the variable backup and retain configuration
        /// properties.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ConnectionParametersGroupMetadata =
           MetadataDefinition.Create(ControllerProperties.ConnectionParamsGroup,
               MetadataProperties.HideInPropertyGrid, true,
               MetadataProperties.PropertyGridGroupOrder, -1
           );

        /// <summary>
        /// Connection type has order 100, the highest in the connection group, so with ascending
        /// order it comes after username (11), password (12) and SSCP address (13).
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ConnectionTypePropertyMetadata =
            MetadataDefinition.Create(ConnectionParametersGroup.ConnectionTypeProperty,
                MetadataProperties.DisplayName, GT._("Connection Type"),
                MetadataProperties.Hint, GT._("Determines mechanism to be used for upload of image during deploy and for debugging"),
                MetadataProperties.PropertyGridOrder, 100
            );
        /// <summary>
        /// Username is the first of the three credential and address entries, numbered 11 to 13.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_UserMetadata =
            MetadataDefinition.Create(ConnectionParametersGroup.User,
                MetadataProperties.DisplayName, GT._("Username"),
                MetadataProperties.Hint, GT._("Username is part of credentials used for logging in a device while performing the device maintenance task (deploy, configuration change etc.)\nSee \"User Definitions\" properties."),
                MetadataProperties.PropertyGridOrder, 11
            );
        /// <summary>
        /// Password at order 12, between username and SSCP address; this entry sets only a label, a
        /// hint and an order, nothing about how the value is shown or stored.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_PasswordMetadata =
            MetadataDefinition.Create(ConnectionParametersGroup.Password,
                MetadataProperties.DisplayName, GT._("Password"),
                MetadataProperties.Hint, GT._("Password is part of credentials used for logging in a device while performing the device maintenance task (deploy, configuration change etc.)\nSee \"User Definitions\" properties."),
                MetadataProperties.PropertyGridOrder, 12
            );
        /// <summary>
        /// SSCP address at order 13; the range of 1 to 250 and the default of 1 appear only in the
        /// hint text, since this entry sets no limit.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_SlaveAddressMetadata =
            MetadataDefinition.Create(ConnectionParametersGroup.SlaveAddress,
                MetadataProperties.DisplayName, GT._("SSCP Address"),
                MetadataProperties.Hint, GT._("SSCP link address of the PLC (1 to 250, default is 1)"),
                MetadataProperties.PropertyGridOrder, 13
            );


        /// <summary>
        /// Type-level entry for ConnectionParameters; besides the group name it also sets
        /// PropertyGridOrder 10.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_ConnectionParametersTypeMetadata
            = MetadataDefinition.Create(typeof(ConnectionParameters),
                MetadataProperties.PropertyGridGroupName, GT._("Connection Parameters"),
                MetadataProperties.PropertyGridOrder, 10
            );
        /// <summary>
        /// Hides the ConnectionParameters member of the connection group and sets nothing else for
        /// it.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_ConnectionParametersMetadata
            = MetadataDefinition.Create(ConnectionParametersGroup.ConnectionParameters,
                MetadataProperties.HideInPropertyGrid, true
            );
        #endregion
        #region Variable Backup
        /// <summary>
        /// Variable backup property: hidden, group initially collapsed, order 12 and group order
        /// -1, the same order values as the retain configuration property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_VariableSavingMetadata =
            MetadataDefinition.Create(ControllerProperties.VariablesBackup,
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.PropertyGridGroupInitiallyCollapsed, true,
                MetadataProperties.PropertyGridOrder, 12,
                MetadataProperties.PropertyGridGroupOrder, -1
            );
        /// <summary>
        /// Names the Variable Backup grid group for VariablesBackupParameters, hides the type and
        /// repeats order 12 from the property entry above.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_VariableSavingParametersTypeMetadata =
            MetadataDefinition.Create(typeof(VariablesBackupParameters),
                MetadataProperties.PropertyGridGroupName, GT._("Variable Backup"),
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.PropertyGridOrder, 12
            );

        /// <summary>
        /// Backup switch at order 1, ahead of the other backup settings, which run from 10 to 40.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_EnabledPropertyMetadata =
            MetadataDefinition.Create(VariablesBackupParameters.EnabledProperty,
                MetadataProperties.DisplayName, GT._("Enabled"),
                MetadataProperties.Hint, GT._(""),
                MetadataProperties.PropertyGridOrder, 1
            );

        /// <summary>
        /// Periodic save flag at order 10, followed by the Period entry at 20.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_PeriodicSaveEnablePropertyMetadata =
            MetadataDefinition.Create(VariablesBackupParameters.PeriodicSaveEnableProperty,
                MetadataProperties.DisplayName, GT._("Periodic Save Enable"),
                MetadataProperties.Hint, GT._(""),
                MetadataProperties.PropertyGridOrder, 10
            );
        /// <summary>
        /// Period at order 20, between the periodic save flag and the trigger variable.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_PeriodPropertyMetadata =
            MetadataDefinition.Create(VariablesBackupParameters.PeriodProperty,
                MetadataProperties.DisplayName, GT._("Period"),
                MetadataProperties.Hint, GT._(""),
                MetadataProperties.PropertyGridOrder, 20
            );

        /// <summary>
        /// Trigger variable at order 30, the last of the visible backup entries in order.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_TriggerVariablePropertyMetadata =
            MetadataDefinition.Create(VariablesBackupParameters.TriggerVariableProperty,
                MetadataProperties.DisplayName, GT._("Trigger Variable"),
                MetadataProperties.Hint, GT._(""),
                MetadataProperties.PropertyGridOrder, 30
            );

        /// <summary>
        /// Hidden; its order of 35 sits between trigger variable (30) and Disable NVRAM (40).
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_LastSaveTimeVariablePropertyMetadata =
            MetadataDefinition.Create(VariablesBackupParameters.LastSaveTimeVariableProperty,
                MetadataProperties.DisplayName, GT._("Last Save Time Variable"),
                MetadataProperties.Hint, GT._(""),
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.PropertyGridOrder, 35
            );

        /// <summary>
        /// Hidden like Last Save Time Variable, despite having a label and order 40; here the hide
        /// pair follows the order pair.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DisableNvramPropertyMetadata =
            MetadataDefinition.Create(VariablesBackupParameters.DisableNvramProperty,
                MetadataProperties.DisplayName, GT._("Disable NVRAM"),
                MetadataProperties.Hint, GT._(""),
                MetadataProperties.PropertyGridOrder, 40,
                MetadataProperties.HideInPropertyGrid, true
            );
        #endregion Variable Backup

        #region RetainConfigurationParameters
        /// <summary>
        /// Retain configuration property mirrors the variable backup one: hidden, order 12, group
        /// order -1, but it does not set PropertyGridGroupInitiallyCollapsed.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_RetainConfigurationMetadata =
            MetadataDefinition.Create(ControllerProperties.RetainConfiguration,
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.PropertyGridOrder, 12,
                MetadataProperties.PropertyGridGroupOrder, -1
            );
        /// <summary>
        /// Names the Retain Configuration group for RetainConfigurationParameters and hides the
        /// type; unlike the variable backup type entry, it sets no order.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_RetainConfigurationParametersTypeMetadata =
            MetadataDefinition.Create(typeof(RetainConfigurationParameters),
                MetadataProperties.PropertyGridGroupName, GT._("Retain Configuration"),
                MetadataProperties.HideInPropertyGrid, true
            );

        /// <summary>
        /// Enable switch at order 1; the two save modes below each pair a Use flag (10 and 30) with
        /// its limit (20 and 40).
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_RC_EnabledPropertyMetadata =
            MetadataDefinition.Create(RetainConfigurationParameters.EnableProperty,
                MetadataProperties.DisplayName, GT._("Enabled"),
                MetadataProperties.Hint, GT._(""),
                MetadataProperties.PropertyGridOrder, 1
            );

        /// <summary>
        /// Cyclic save flag at order 10, directly before its cycle count at 20.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_RC_UseCycleLimitPropertyMetadata =
            MetadataDefinition.Create(RetainConfigurationParameters.UseCycleLimitProperty,
                MetadataProperties.DisplayName, GT._("Enable cyclic saving"),
                MetadataProperties.Hint, GT._("Retain variables are saved after specified number of executed task cycles"),
                MetadataProperties.PropertyGridOrder, 10
            );
        /// <summary>
        /// Number of task cycles between saves, order 20.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_RC_CycleLimitPropertyMetadata =
            MetadataDefinition.Create(RetainConfigurationParameters.CycleLimitForSaveProperty,
                MetadataProperties.DisplayName, GT._("Cycles interval"),
                MetadataProperties.Hint, GT._("Number of cycles to save variables"),
                MetadataProperties.PropertyGridOrder, 20
            );

        /// <summary>
        /// Periodic save flag at order 30, directly before its time interval at 40.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_RC_UseTimeLimitPropertyMetadata =
            MetadataDefinition.Create(RetainConfigurationParameters.UseTimeLimitProperty,
                MetadataProperties.DisplayName, GT._("Enable periodical saving"),
                MetadataProperties.Hint, GT._("Retain variables are saved after specified time interval"),
                MetadataProperties.PropertyGridOrder, 30
            );
        /// <summary>
        /// Time interval between saves at order 40, the last retain configuration entry.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_RC_TimeLimitPropertyMetadata =
            MetadataDefinition.Create(RetainConfigurationParameters.TimeLimitForSaveProperty,
                MetadataProperties.DisplayName, GT._("Time interval"),
                MetadataProperties.Hint, GT._("Time interval to save variables"),
                MetadataProperties.PropertyGridOrder, 40
            );
        #endregion
    }
}
