/*
 * Supplies property-grid behaviour for terminal-related items and SSCP connection settings. Two
 * rules generators are stored under the "terminal" and "terminalAssignedDevice" definition keys.
 * Each one compares the requested property definition against known SSCP properties and returns
 * validation, visibility, option lists and views for it, or empty rules for any other property. A
 * separate exported validator checks host names on SSCP TCP parameters. Both generators validate a
 * proxy ID by the same rule: letters and digits only, with a length of 0, 10 or 16.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Terminal;
using RALROVO.SharkPLC.IDE.Definitions.Terminal.Base.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
	public static class PropertyGridRules
	{
		
		[ItemDefinition, Definition("terminal")]
		static SimplePropertyGridPart m_TerminalRules = new TerminalParametersPropertyGridRulesGenerator();
		
		
		[ItemDefinition, Definition("terminalAssignedDevice")]
		static SimplePropertyGridPart m_TerminalAssignedDeviceRules = new TerminalAssignedDeviceRulesGenerator();
		
		class TerminalAssignedDeviceRulesGenerator : SimplePropertyGridRulesGenerator
		{
			/// <summary>
			/// Checks the property against ProxyId first, then EndPoint; each branch returns
			/// immediately, so at most one rule set applies.
			/// </summary>
			protected override SimplePropertyGridRules GenerateRulesFor<T> ( PropertyDefinitionBase<T> prop, object targetSource, object target )
			{
				if ( prop.Equals ( SscpTerminalAssignedDeviceParameters.ProxyIdProperty ) )
				{
					return new SimplePropertyGridRules<string> ( ) {
						VisibilityPredicate = ( x ) => x != null ? SscpTerminalAssignedDeviceParameters.EndPointProperty.Get ( x ) == SscpDeviceEndPoint.Proxy : false,
						Validation = ( x, val ) => {
							// All() on an empty string is true, and length 0 is then allowed, so
							// an empty ID passes. "ABC123" fails with "Invalid length" (6);
							// "AB-1234567" fails the character test first. val must be non-null,
							// since Enumerable.All throws on null.
							if ( !val.All ( c => char.IsLetterOrDigit ( c ) ) )
								return new ValidationException ( GT._ ( "Invalid characters, only letters and digits are allowed" ) );
							if ( val.Length != 0 && val.Length != 10 && val.Length != 16 )
								return new ValidationException ( GT._ ( "Invalid length" ) );
							return null;
						},
						Sensitivity = ( WrappedItem, action ) => {
							return EventWeakBinding.Create ( (INotifyPropertyChanged) WrappedItem, x => action(), 
						                            new[] { SscpTerminalAssignedDeviceParameters.EndPointProperty.Name } );
						}
						};
				}
				
				if ( prop.Equals ( SscpTerminalAssignedDeviceParameters.EndPointProperty ) )
				{
					return new SimplePropertyGridRules<SscpDeviceEndPoint> {
						OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.AppendToExisting,
						OptionGenerator = obj => {
							// Finds the first solution item tagged "terminalAssignedDevice" whose
							// communication protocol parameters are the object being edited.
							var d = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("terminalAssignedDevice").
								OfType<Item>().FirstOrDefault( ass =>
									TerminalAssignedDeviceProperties.CommunicationProtocolParameters.Get( ass ) == obj );

							if ( d != null )
							{
								var i = TerminalAssignedDeviceProperties.DeviceReference.Get( d );
								// When that device's reference resolves to a "dataSource" item,
								// only Direct and Proxy are offered; in every other case (no
								// device, unresolved reference, other element) all enum values are
								// returned. AppendToExisting adds these to options already
								// present.
								if ( i != null && i.IsResolved && i.Element.IsItem("dataSource"))
									return new[] { SscpDeviceEndPoint.Direct, SscpDeviceEndPoint.Proxy };
							}
							return Enum.GetValues( typeof ( SscpDeviceEndPoint ) ).OfType<SscpDeviceEndPoint>();
						},
						View = new EnumeratedPropertyViewWrapper<SscpDeviceEndPoint> (
							new SimplePropertyView<SscpDeviceEndPoint> ( target, prop ) )
						
						};
				}
				// Every other property receives empty rules, leaving the default grid behaviour.
				return
					SimplePropertyGridRulesGenerator.EmptyRules <T> ( );
			}	
		}
	}

    public class TerminalParametersPropertyGridRulesGenerator : SimplePropertyGridRulesGenerator
    {
        protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
        {
			if ( prop.Equals ( SscpTcpProxyTerminalParameters.Host ) )
			{
				
				return new SimplePropertyGridRules <string> {
					Validation = ( c, value ) => {
						Uri uri;
						if ( value.IndexOf ( "://" ) < 0 || !Uri.TryCreate ( value, UriKind.Absolute, out uri ) || uri.Port != -1 )
						{
							return new ValidationException ( GT._ ( "Invalid Host specification (tcp://host or tcps://host)" ) );
						}
						return null;
					},
					View = new EditablePropertyViewWrapper <string> (
						new SimplePropertyView<string> (target, prop), null, null)
					};
			}
			else if( prop.Equals ( SscpTcpProxyTerminalParameters.ProxyId ) )
			{
				// Same proxy-ID rule as for assigned devices, but with no visibility predicate, so
				// the field is always shown and editable.
				return new SimplePropertyGridRules <string>
                {
					Validation = ( x, val ) => {
						if ( !val.All ( c => char.IsLetterOrDigit ( c ) ) )
							return new ValidationException ( GT._ ( "Invalid characters, only letters and digits are allowed" ) );
						if ( val.Length != 0 && val.Length != 10 && val.Length != 16 )
							return new ValidationException ( GT._ ( "Invalid length" ) );
						return null;
					},
                    View = new EditablePropertyViewWrapper<string> (
                        new SimplePropertyView<string> (target, prop), null, null)
                };
			}
            return SimplePropertyGridRulesGenerator.EmptyRules <T> ( );
        }
	}
	
	/// <summary>
	/// Exports a host-name validator for SscpTcpTerminalParameters.Host in the default validator
	/// group.
	/// </summary>
	static class PropertyGridRulesValidationConnectionParameters
	{
		///////////////////////// Proxy TCP IP
		
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(SscpTcpTerminalParameters), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		static readonly PropertyValueValidatorBase<string> m_TerminalHostValidation = new ValidatorImplementation<string>(SscpTcpTerminalParameters.Host,
		                                                                                                                  (target, value)=>
		                                                                                                                      System.Uri.CheckHostName(value) != UriHostNameType.Basic &&
		                                                                                                                      Uri.CheckHostName(value) != UriHostNameType.Unknown
		                                                                                                                      ? ValidationResult.OK
		                                                                                                                      : ValidationResult.CreateError(GT._("Invalid Hostname.")),
		                                                                                                                  false);
		
	}
}
