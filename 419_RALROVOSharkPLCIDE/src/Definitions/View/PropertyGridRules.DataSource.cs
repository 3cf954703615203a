/*
 * Supplies property-grid rules for data-source items. The connection type becomes a drop-down of
 * dataSource protocols, and its setter resets the connection parameters when the protocol changes.
 * The executable image path gets a file dialog plus a reset option, three Protocol properties are
 * hidden, and the proxy id is validated. GenerateRulesFor tests the property in order, returns the
 * first matching rule set and falls back to EmptyRules.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.View
{
	using System;
	using System.Linq;
	using RALROVO.Core.Extensions;
	using RALROVO.Core.Gettext;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
	using Microsoft.Win32;
	using ApplicationModel.Definitions.CompositionAttributes;
	using ApplicationModel.Infrastructure;
	using ApplicationModel.View.SimplePropertyGrid;
	using ApplicationModel.Infrastructure.Document;

	internal static class PropertyGridRulesDataSource
	{
		/// <summary>
		/// The attributes register this generator under the "dataSource" definition key.
		/// </summary>
		[ItemDefinition]
		[Definition("dataSource")]
		private static SimplePropertyGridPart m_DataSourceRules = new DataSourcePropertyGridRulesGenerator();

		public class DataSourcePropertyGridRulesGenerator : SimplePropertyGridRulesGenerator
		{
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				if (prop.Equals(DataSourceConnectionParameters.ConnectionTypeProperty))
				{
					return
						new SimplePropertyGridRules<string>()
						{
							OptionGenerator = x => DevicePrototypeFactory.Current.Protocols.Where(y => y.Kind == "dataSource").Select(y => y.Name),
							View = new EnumeratedPropertyView<string>(target, prop),
							Setter = (WrappedItem, value) =>
							{
								// A null selection is ignored, so both the protocol and its
								// connection parameters stay as they are.
								if (value == null)
									return;

								var items = DevicePrototypeFactory.Current.Protocols;

								var item = items.FirstOrDefault(y => y.Name == (string)value);
								// An unknown name falls back to the first entry of the whole
								// protocol list, which, unlike the options, is not filtered by
								// kind.
								if (item == null)
									item = items.First();

								// Fresh default connection parameters are created only when the
								// protocol name actually changes, so reselecting the current
								// protocol keeps the existing parameters. In both cases
								// item.Clone() is stored rather than the factory's instance.
								if ((prop.Get(WrappedItem) as Protocol).Name != item.Name)
								{
									var deviceParameters = DevicePrototypeFactory.Current.GetNewDeviceParams(item);
									DataSourceConnectionParameters.ConnectionParametersDefinition.Set(WrappedItem, deviceParameters);
								}

								((PropertyDefinitionBase)prop).Set(WrappedItem, item.Clone());
							},
							Getter = WrappedItem => (prop.Get(WrappedItem) as Protocol).Name
						};
				}
				else if (prop.Equals(DataSourceProperties.ExecutableImagePath))
				{
					return
						new SimplePropertyGridRules<string>()
						{
							View = new ResetPropertyViewWrapper<string>(
								new OpenDialogPropertyViewWrapper<string>(
									new SimplePropertyView<string>(target, prop),
									new OpenFileDialog() { Filter = GT._("Shark Executable Image|*.exs|All Files|*.*"), Title = GT._("Select Shark Executable Image Path") },
									(dialog, wrappedItem) =>
									{
										// The chosen file name is canonicalized against the
										// directory of the nearest definition stream before it is
										// stored.
										string directory = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(wrappedItem);
										DataSourceProperties.ExecutableImagePath.Set(wrappedItem, Core.Utility.FilePathHelpers.CanonicalizePath(directory, ((OpenFileDialog)dialog).FileName));
									}))
						};
				}
				else if (target is Protocol)
				{
					// For Protocol targets these three properties get a predicate that always
					// returns false, which hides them. Other Protocol properties fall through to
					// the checks below.
					if (prop.Equals(Protocol.IntegrationDriverModeProperty) || prop.Equals(Protocol.SyncModeProperty) || prop.Equals(ItemProperties.NoteProperty))
						return new SimplePropertyGridRules<bool>()
						{
							VisibilityPredicate = (WrappedItem) => false,
						};
				}

				if (prop.Equals(DataSource.SscpTcpDataSourceParameters.ProxyId))
				{
					return
						new SimplePropertyGridRules<string>()
						{
							Validation = (x, val) =>
							{
								// Any character that is not a letter or digit is rejected, and an
								// empty string passes this check.
								if(!val.All(c => char.IsLetterOrDigit(c)))
									return new ApplicationModel.View.ValidationException(GT._("Invalid characters, only letters and digits are allowed"));

								// Only lengths 0, 10 or 16 pass. For example "AB12" (length 4)
								// fails, while an empty id is accepted.
								if (val.Length != 0 && val.Length != 10 && val.Length != 16)
									return new ApplicationModel.View.ValidationException(GT._("Invalid length"));

								return null;
							}
						};
				}
				return EmptyRules<T>();
			}
		}
	}
}
