/*
 * Registers property-grid metadata for the alarm channel parameter classes. Each static readonly
 * MetadataDefinition is built by MetadataDefinition.Create from a target and a flat object array
 * that alternates a MetadataProperties key with its value. The owner property is hidden. The SMTP
 * and GSM parameter types are marked editable and each is given its own named group. Each SMTP and
 * GSM property gets a display name, a hint and a position number. Nothing in the class reads these
 * fields; each one carries ItemDefinition plus a Definition attribute whose type argument matches
 * the kind of target it describes. User-visible text goes through GT._, the gettext-style marker
 * for translatable strings.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel {
    /// <summary>
    /// Alarm channel parameters metadata
    /// </summary>
    static class AlarmChannelParametersMetadata {
        /// <summary>
        /// Metadata for AlarmChannelParameters.OwnerProperty sets only a display name and
        /// HideInPropertyGrid set to true. Unlike the SMTP and GSM entries below, it sets no Hint
        /// and no PropertyGridOrder. Definition(typeof(PropertyDefinitionBase)) marks the target as
        /// a property definition rather than a type; the two type-level entries that follow use
        /// System.Type instead.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_OwnerPropertyMetadata = MetadataDefinition.Create(AlarmChannelParameters.OwnerProperty
                                                                                            , new object[] {
                                                                                                MetadataProperties.DisplayName
                                                                                                , GT._("Owner Controller")
                                                                                                , MetadataProperties.HideInPropertyGrid
                                                                                                , true
                                                                                            });

        /// <summary>
        /// This entry targets the Type of AlarmChannelSmtpParameters itself rather than one of its
        /// properties, which is why its Definition attribute names System.Type.
        /// EditableInPropertyGrid and the group name "SMTP Channel Properties" attach to the whole
        /// parameter object. The seven SMTP property entries below carry PropertyGridOrder values 1
        /// through 7.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(System.Type))]
        static readonly MetadataDefinition m_AlarmChannelSmtpParametersMetadata = MetadataDefinition.Create(typeof(AlarmChannelSmtpParameters)
                                                                                                    , new object[] {
                                                                                                        MetadataProperties.EditableInPropertyGrid
                                                                                                        , true
                                                                                                        , MetadataProperties.PropertyGridGroupName
                                                                                                        , GT._("SMTP Channel Properties")
                                                                                                    });

        /// <summary>
        /// This is the GSM counterpart of the SMTP type entry: same keys, same
        /// Definition(typeof(System.Type)) attribute, but the group name is "GSM Channel
        /// Properties". The nine GSM property entries below restart their PropertyGridOrder at 1
        /// instead of continuing after the SMTP sequence's 7. A new GSM property therefore has to
        /// be numbered against the GSM entries only.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(System.Type))]
        static readonly MetadataDefinition m_AlarmChannelGsmParametersMetadata = MetadataDefinition.Create(typeof(AlarmChannelGsmParameters)
                                                                                                    , new object[] {
                                                                                                        MetadataProperties.EditableInPropertyGrid
                                                                                                        , true
                                                                                                        , MetadataProperties.PropertyGridGroupName
                                                                                                        , GT._("GSM Channel Properties")
                                                                                                    });

        /// <summary>
        /// This is the first SMTP entry, with order 1. The array holds keys at indexes 0, 2 and 4
        /// and their values at 1, 3 and 5. Dropping or adding a single element would shift every
        /// later value onto the wrong key, for example putting the hint text where the order number
        /// belongs. Keep the array length even.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_HostPropertyMetadata = MetadataDefinition.Create(AlarmChannelSmtpParameters.HostProperty
                                                                                            , new object[] {
                                                                                                MetadataProperties.DisplayName
                                                                                                , GT._("Server")
                                                                                                , MetadataProperties.Hint
                                                                                                , GT._("SMTP Server Host Address")
                                                                                                , MetadataProperties.PropertyGridOrder
                                                                                                , 1
                                                                                            });

        /// <summary>
        /// SMTP Port has order 2. Like every order here, the value is a plain int boxed into the
        /// object array. Because the array is object[], the compiler checks neither the value's
        /// type nor its pairing with the key. Writing "2" as a string would still compile.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_PortPropertyMetadata = MetadataDefinition.Create(AlarmChannelSmtpParameters.PortProperty
                                                                                                , new object[] {
                                                                                                    MetadataProperties.DisplayName
                                                                                                    , GT._("Port")
                                                                                                    , MetadataProperties.Hint
                                                                                                    , GT._("SMTP Server Port Number")
                                                                                                    , MetadataProperties.PropertyGridOrder
                                                                                                    , 2
                                                                                                });

        /// <summary>
        /// Use Authentication has order 3. This places it ahead of Username at 4 and Password at 5,
        /// the two credential entries its hint says authentication is about. Inserting a property
        /// between them means renumbering the later SMTP entries to keep the sequence unique.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_UseAuthenticationPropertyMetadata = MetadataDefinition.Create(AlarmChannelSmtpParameters.UseAuthenticationProperty
                                                                                                        , new object[] {
                                                                                                            MetadataProperties.DisplayName
                                                                                                            , GT._("Use Authentication")
                                                                                                            , MetadataProperties.Hint
                                                                                                            , GT._("Enable Authentication for SMTP Server")
                                                                                                            , MetadataProperties.PropertyGridOrder
                                                                                                            , 3
                                                                                                        });
                                                                                  
        /// <summary>
        /// Username has order 4. The hint adds context the short display name leaves out. Both
        /// strings go through GT._, and with gettext the English text itself is the lookup key.
        /// Rewording either string therefore changes which translation is found, and an existing
        /// translation stops matching until the catalog is updated.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_UsernamePropertyMetadata = MetadataDefinition.Create(AlarmChannelSmtpParameters.UsernameProperty
                                                                                                , new object[] {
                                                                                                    MetadataProperties.DisplayName
                                                                                                    , GT._("Username")
                                                                                                    , MetadataProperties.Hint
                                                                                                    , GT._("Username for SMTP Server Authentication")
                                                                                                    , MetadataProperties.PropertyGridOrder
                                                                                                    , 4
                                                                                                });

        /// <summary>
        /// Password has order 5 and follows Username at 4, completing the credential pair after Use
        /// Authentication. As with its neighbours, this entry supplies only a label, a hint and a
        /// position. The stored value belongs to AlarmChannelSmtpParameters.PasswordProperty, which
        /// this class only references.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_PasswordPropertyMetadata = MetadataDefinition.Create(AlarmChannelSmtpParameters.PasswordProperty
                                                                                                , new object[] {
                                                                                                    MetadataProperties.DisplayName
                                                                                                    , GT._("Password")
                                                                                                    , MetadataProperties.Hint
                                                                                                    , GT._("Password for SMTP Server Authentication")
                                                                                                    , MetadataProperties.PropertyGridOrder
                                                                                                    , 5
                                                                                                });

        /// <summary>
        /// UseSslProperty has order 6 and the display label "Enable SSL", which differs from the
        /// member name. The grid shows the label, while code refers to the property definition
        /// object. Renaming the label therefore does not affect code that uses UseSslProperty, and
        /// renaming the property does not change the label.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_UseSslPropertyMetadata = MetadataDefinition.Create(AlarmChannelSmtpParameters.UseSslProperty
                                                                                                , new object[] {
                                                                                                    MetadataProperties.DisplayName
                                                                                                    , GT._("Enable SSL")
                                                                                                    , MetadataProperties.Hint
                                                                                                    , GT._("Connect through secured connection.")
                                                                                                    , MetadataProperties.PropertyGridOrder
                                                                                                    , 6
                                                                                                });

        /// <summary>
        /// Certificate validation has order 7 and is the last SMTP entry. Any SMTP property added
        /// after it would take order 8 to appear at the end; placing it earlier means shifting the
        /// numbers of the entries that follow.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_CertificateValidationPropertyMetadata = MetadataDefinition.Create(AlarmChannelSmtpParameters.CertificateValidationProperty
                                                                                                , new object[] {
                                                                                                    MetadataProperties.DisplayName
                                                                                                    , GT._("Certificate validation")
                                                                                                    , MetadataProperties.Hint
                                                                                                    , GT._("Enables remote certificate validation if connected over HTTPS(SSL)")
                                                                                                    , MetadataProperties.PropertyGridOrder
                                                                                                    , 7
                                                                                                });

        /// <summary>
        /// This is the first GSM entry, with order 1. It targets
        /// AlarmChannelGsmParameters.PortNumberProperty, a different property definition from the
        /// SMTP PortProperty even though both labels mention a port. The hint "COM Port Number" is
        /// what tells them apart, along with the separate group each parameter type is placed in.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_PortNumberPropertyMetadata = MetadataDefinition.Create(AlarmChannelGsmParameters.PortNumberProperty
                                                                                                , new object[] {
                                                                                                    MetadataProperties.DisplayName
                                                                                                    , GT._("Port Number")
                                                                                                    , MetadataProperties.Hint
                                                                                                    , GT._("COM Port Number")
                                                                                                    , MetadataProperties.PropertyGridOrder
                                                                                                    , 1
                                                                                                });

        /// <summary>
        /// Baud Rate has order 2. Its hint repeats the display name word for word, so both GT._
        /// calls use the same text and resolve to the same translation entry. Giving the hint its
        /// own wording would add a new string to translate.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_BaudRatePropertyMetadata = MetadataDefinition.Create(AlarmChannelGsmParameters.BaudRateProperty
                                                                                                , new object[] {
                                                                                                    MetadataProperties.DisplayName
                                                                                                    , GT._("Baud Rate")
                                                                                                    , MetadataProperties.Hint
                                                                                                    , GT._("Baud Rate")
                                                                                                    , MetadataProperties.PropertyGridOrder
                                                                                                    , 2
                                                                                                });

        /// <summary>
        /// Data Bits has order 3. Together with Parity at 4 and Stop Bits at 5 it follows Baud
        /// Rate, so the serial framing settings appear as a contiguous run after the port and
        /// speed. Like Baud Rate, its hint is identical to its display name.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DataBitsPropertyMetadata = MetadataDefinition.Create(AlarmChannelGsmParameters.DataBitsProperty
                                                                                                , new object[] {
                                                                                                    MetadataProperties.DisplayName
                                                                                                    , GT._("Data Bits")
                                                                                                    , MetadataProperties.Hint
                                                                                                    , GT._("Data Bits")
                                                                                                    , MetadataProperties.PropertyGridOrder
                                                                                                    , 3
                                                                                                });

        /// <summary>
        /// Parity has order 4, placed between Data Bits and Stop Bits. Its hint repeats the display
        /// name, so only one translatable string is involved. This entry describes how the property
        /// is shown; the property's value type comes from AlarmChannelGsmParameters.ParityProperty.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_ParityPropertyMetadata = MetadataDefinition.Create(AlarmChannelGsmParameters.ParityProperty
                                                                                                , new object[] {
                                                                                                    MetadataProperties.DisplayName
                                                                                                    , GT._("Parity")
                                                                                                    , MetadataProperties.Hint
                                                                                                    , GT._("Parity")
                                                                                                    , MetadataProperties.PropertyGridOrder
                                                                                                    , 4
                                                                                                });

        /// <summary>
        /// Stop Bits has order 5 and closes the framing run of Data Bits, Parity and Stop Bits.
        /// Note that this entry sits directly against the next one with no blank line between them;
        /// both are still separate fields with their own attributes.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_StopBitsPropertyMetadata = MetadataDefinition.Create(AlarmChannelGsmParameters.StopBitsProperty
                                                                                                , new object[] {
                                                                                                    MetadataProperties.DisplayName
                                                                                                    , GT._("Stop Bits")
                                                                                                    , MetadataProperties.Hint
                                                                                                    , GT._("Stop Bits")
                                                                                                    , MetadataProperties.PropertyGridOrder
                                                                                                    , 5
                                                                                                });
        /// <summary>
        /// Mode has order 6. Its hint tells the user that the serial port mode applies only if the
        /// hardware supports it. The value itself is held by
        /// AlarmChannelGsmParameters.ModeProperty.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_ModePropertyMetadata = MetadataDefinition.Create(AlarmChannelGsmParameters.ModeProperty
                                                                                                , new object[] {
                                                                                                    MetadataProperties.DisplayName
                                                                                                    , GT._("Mode")
                                                                                                    , MetadataProperties.Hint
                                                                                                    , GT._("Serial port Mode (if supported by HW)")
                                                                                                    , MetadataProperties.PropertyGridOrder
                                                                                                    , 6
                                                                                                });

        /// <summary>
        /// Flow Control has order 7. Its hint names the three choices the user is expected to pick
        /// from: hardware, software or none. The values are defined by the property itself, not by
        /// this metadata entry.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_FlowControlPropertyMetadata = MetadataDefinition.Create(AlarmChannelGsmParameters.FlowControlProperty
                                                                                                , new object[] {
                                                                                                    MetadataProperties.DisplayName
                                                                                                    , GT._("Flow Control")
                                                                                                    , MetadataProperties.Hint
                                                                                                    , GT._("Flow control (HW or SW or None)")
                                                                                                    , MetadataProperties.PropertyGridOrder
                                                                                                    , 7
                                                                                                });

        /// <summary>
        /// PIN Code has order 8. As with several GSM entries, the hint simply repeats the display
        /// name, so the hint adds no extra text in the grid beyond the label.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_PinCodePropertyMetadata = MetadataDefinition.Create(AlarmChannelGsmParameters.PinCodeProperty
                                                                                                , new object[] {
                                                                                                    MetadataProperties.DisplayName
                                                                                                    , GT._("PIN Code")
                                                                                                    , MetadataProperties.Hint
                                                                                                    , GT._("PIN Code")
                                                                                                    , MetadataProperties.PropertyGridOrder
                                                                                                    , 8
                                                                                                });

        /// <summary>
        /// AT Commands Definitions has order 9 and is the last GSM entry. It targets
        /// CommandsProperty, which its hint describes as the set of AT commands for the modem. A
        /// new GSM property meant to appear after it would take order 10.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_CommandsPropertyMetadata = MetadataDefinition.Create(AlarmChannelGsmParameters.CommandsProperty
                                                                                                , new object[] {
                                                                                                    MetadataProperties.DisplayName
                                                                                                    , GT._("AT Commands Definitions")
                                                                                                    , MetadataProperties.Hint
                                                                                                    , GT._("The set of AT Commands defined for the modem")
                                                                                                    , MetadataProperties.PropertyGridOrder
                                                                                                    , 9
                                                                                                });
    }
}
