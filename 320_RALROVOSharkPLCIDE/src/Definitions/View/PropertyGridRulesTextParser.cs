/*
 * Builds the property-grid rules for text-parser devices, groups and data points. The rules decide
 * which properties are shown, when that choice is checked again, and which editor or dialog each
 * property opens. Three generators are registered as item definitions for "group", "datapoint" and
 * "device", and two hide parts add per-target hiding on data points. Visibility depends on the
 * group's evaluator type, web group type and HTTP method, and on the link protocol of the
 * enclosing channel. Each sensitivity delegate subscribes to changes of exactly those inputs so
 * the grid can refresh. The dialog callbacks write their results back into the group, its sibling
 * data points or the owning devices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt.Collections;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.JPath;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.XPath;
using RALROVO.SharkPLC.IDE.Definitions.Base;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Processors;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.Dialog.TextParserPreview;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using static RALROVO.ApplicationModel.View.SimplePropertyGrid.SimplePropertyGrid;


namespace RALROVO.SharkPLC.IDE.Definitions.View
{
	/// <summary>
	/// Holds only static members: the three generators, the registered parts and the helpers they
	/// share for property-change subscriptions and target lookup.
	/// </summary>
	static class PropertyGridRulesTextParser
	{
		/// <summary>
		/// Returns a rule set for each group-parameter property it knows; any other property falls
		/// through to EmptyRules at the end.
		/// </summary>
		public class TextParserGroupRulesGenerator : SimplePropertyGridRulesGenerator
		{
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				// The payload template is shown only when the evaluator type is ProcessorTemplate,
				// and its visibility is checked again whenever EvaluatorType changes. Its view
				// layers reset, open-dialog and inline editing around the plain view.
				if (prop.Equals(TextParserGroupParameters.PayloadTemplateProperty))
				{
					return new SimplePropertyGridRules<IProcessorTemplate>
					{
						Getter = TextParserGroupParameters.PayloadTemplateProperty.Get,
						Setter = TextParserGroupParameters.PayloadTemplateProperty.Set,
						VisibilityPredicate = (x) => TextParserGroupParameters.EvaluatorTypeProperty.Get(x) == TextEvaluatorType.ProcessorTemplate,
						Sensitivity = (x, action) => CreateSensitivity(x, action, TextParserGroupParameters.EvaluatorTypeProperty),
						View = new ResetPropertyViewWrapper<IProcessorTemplate>(
							new OpenDialogPropertyViewWrapper<IProcessorTemplate, ProcessorTemplateEditorResult>(
								new EditablePropertyViewWrapper<IProcessorTemplate>(
									new SimplePropertyView<IProcessorTemplate>(target, prop),
									null, null),
								false,
								(x, rules) =>
								{
									// Gives no dialog unless the target resolves to exactly one
									// group's parameters whose parent is a group item.
									if (!TryResolveGroup(x, out GroupParameters parameters, out Item group))
										return null;

									// The template editor is offered the data points of the owning
									// device that belong to this group.
									var device = group.ParentsFirstOrDefault(SolutionItemKeys.Device);

									var groupName = ItemProperties.NameProperty.Get(group);

									// Membership is matched by comparing each data point's group
									// name with this group's name, and only data points with the
									// Data role qualify.
									var datapoints = device.Children.WhereIsItem(SolutionItemKeys.DataPoint)
										.Where(dp => DataPointProperties.GroupProperty.Get(dp) == groupName && DataPointProperties.RoleProperty.Get(dp) == DataPointRole.Data).OfType<Item>().ToArray();

									return new ProcessorTemplateEditorDialog(
										TextParserGroupParameters.PayloadTemplateProperty.Get(parameters), group, datapoints);
								},
								(x, rules, result) =>
								{
									// The group is resolved again when the result is applied, and
									// nothing is written if it no longer resolves to a single
									// group.
									if (!TryResolveGroup(x, out GroupParameters parameters, out Item group))
										return;

									// The template change and any new data points share one change
									// context, named after the property plus "_DialogEdit".
									using (var changedScope = new ChangeContext(TextParserGroupParameters.PayloadTemplateProperty.Name + "_DialogEdit"))
									{
										TextParserGroupParameters.PayloadTemplateProperty.Set(parameters, result.Template);

										// An empty NewDataPoints array leaves the children
										// untouched.
										if (result.NewDataPoints.Length > 0)
										{
											foreach (var newDP in result.NewDataPoints)
											{
												// Each new data point is instantiated and added to
												// the children of the group's parent, next to the
												// group rather than under it.
												var datapoint = newDP.Instantiate<Item>();
												group.Parent.Children.Add(datapoint);
											}
										}
									}
								},
								(x, rules) =>
								{
								},
								GT.@_("Text parser template"), null, null,
								canOpen: (x, rules) =>
								{
									// Uses the same resolution as the dialog factory, so the
									// dialog can be opened only when exactly one group is
									// resolved.
									return TryResolveGroup(x, out GroupParameters _, out Item group);
								})
							)
					};
				}

				// The XPath, JPath and Regex expression properties share one rule shape. Only the
				// evaluator type differs, and the lambdas below capture it.
				if (prop.Equals(TextParserGroupParameters.XPathProperty) || prop.Equals(TextParserGroupParameters.JPathProperty) || prop.Equals(TextParserGroupParameters.RegexProperty))
				{
					TextEvaluatorType evaluatorType;
					// Casts through object because T is generic; these three properties hold
					// strings, so the cast to a string property definition succeeds.
					var stringProp = (PropertyDefinitionBase<string>)(object)prop;
					// The property that matched picks the evaluator, so the visibility check and
					// the preview constructor both follow it.
					if (prop.Equals(TextParserGroupParameters.XPathProperty))
						evaluatorType = TextEvaluatorType.XPath;
					else if (prop.Equals(TextParserGroupParameters.JPathProperty))
						evaluatorType = TextEvaluatorType.JPath;
					else if (prop.Equals(TextParserGroupParameters.RegexProperty))
						evaluatorType = TextEvaluatorType.Regex;
					else
						throw new NotSupportedException();


					return new SimplePropertyGridRules<string>
					{
						Getter = stringProp.Get,
						Setter = stringProp.Set,
						VisibilityPredicate = (x) => TextParserGroupParameters.EvaluatorTypeProperty.Get(x) == evaluatorType,
						Sensitivity = (x, action) => CreateSensitivity(x, action, TextParserGroupParameters.EvaluatorTypeProperty),
						View = new ResetPropertyViewWrapper<string>(
							new OpenDialogPropertyViewWrapper<string, TextParserDialogResult>(
								new EditablePropertyViewWrapper<string>(
									new SimplePropertyView<string>(target, prop),
									null, null),
								true,
								(x, rules) =>
								{
									// Uses the first selected item that has a device as itself or
									// as an ancestor; items with no such device are skipped.
									var device = (UnwrapTarget(targetSource)
												  .OfType<Item>()
												  .Select(item => item.ParentsAndSelfFirstOrDefault(SolutionItemKeys.Device))
												  .FirstOrDefault(val => val != null));

									// Falls back to the property's default limit when no device is
									// found; otherwise the device's configured maximum response
									// size is used.
									ushort byteLimit = TextParserDeviceParameters.MaxResponseSizeProperty.DefaultValue;
									
									if (device != null)
									{
										var deviceParameters = DeviceProperties.DeviceParameters.Get(device);
										byteLimit = TextParserDeviceParameters.MaxResponseSizeProperty.Get(deviceParameters);
									}

									// Switches on the captured evaluator type, not on the group's
									// current EvaluatorType value, so the default branch returns
									// null only for a type outside these three.
									switch (evaluatorType)
									{
									case TextEvaluatorType.XPath:
										return TextParserPreviewDialog.CreateFromXPathGroup(TextParserGroupParameters.XPathProperty.Get(x), byteLimit, m_AvailableEvaluators);
									case TextEvaluatorType.JPath:
										return TextParserPreviewDialog.CreateFromJPathGroup(TextParserGroupParameters.JPathProperty.Get(x), byteLimit, m_AvailableEvaluators);
									case TextEvaluatorType.Regex:
										// The regex preview also needs the group's regex flags,
										// which the XPath and JPath previews do not.
										return TextParserPreviewDialog.CreateFromRegexGroup(TextParserGroupParameters.RegexProperty.Get(x), TextParserGroupParameters.RegexFlagsProperty.Get(x), byteLimit, m_AvailableEvaluators);
									default:
										return null;
									}
								},
								(obj, rules, result) =>
								{
									// A null result writes nothing to the group or to any device.
									if (result != null)
									{
										// Each group setter returned by the preview is written to
										// the edited object, whatever property it names.
										foreach (var setter in result.GroupSetters)
										{
											setter.Property.Set(obj, setter.Value);
										}

										// Distinct makes sure that several selected items under
										// one device update that device only once.
										var devices = (UnwrapTarget(targetSource)
													  .OfType<Item>()
													  .Select(item => item.ParentsAndSelfFirstOrDefault(SolutionItemKeys.Device))
													  .Distinct());

										foreach (var device in devices)
										{
											var deviceParameters = DeviceProperties.DeviceParameters.Get(device);
											// The byte limit chosen in the preview becomes the
											// maximum response size of each device found.
											TextParserDeviceParameters.MaxResponseSizeProperty.Set(deviceParameters, result.ByteLimit);
										}
									}
								},
								(obj, rules) =>
								{

								},
								GT._("Text Parser Preview")
							))
					};
				}
				// Regex flags get visibility rules only, with no custom getter, setter or view.
				// They are shown only while the evaluator type is Regex.
				if (prop.Equals(TextParserGroupParameters.RegexFlagsProperty))
				{
					return new SimplePropertyGridRules<RegexFlags>
					{
						VisibilityPredicate = (x) => TextParserGroupParameters.EvaluatorTypeProperty.Get(x) == TextEvaluatorType.Regex,
						Sensitivity = (x, action) => CreateSensitivity(x, action, TextParserGroupParameters.EvaluatorTypeProperty)
					};
				}

				// The expected status code applies to a ResponseBase group on a TCP channel. It
				// listens both to the channel's link protocol and to the group's web group type.
				if (prop.Equals(TextParserGroupParameters.ExpectedStatusCodeProperty))
				{
					return new SimplePropertyGridRules<ushort>
					{
						VisibilityPredicate = (x) =>
										GetLinkProtocol(x) == TcpLinkProtocol.Key &&
										TextParserGroupParameters.WebGroupTypeProperty.Get(x) == WebGroupType.ResponseBase,
						Sensitivity = delegate (object x, Action action)
						{
							// Combines two subscriptions into one disposable; either of them may
							// be null when its target raises no change events.
							return CompoundDisposable.Create(
								CreateLinkProtocolSensitivity(x, action),
								CreateSensitivity(x, action, TextParserGroupParameters.WebGroupTypeProperty));
						}
					};
				}


				// The web group type is shown for any TCP channel, and its options are the
				// constants of the WebGroupType enum.
				if (prop.Equals(TextParserGroupParameters.WebGroupTypeProperty))
				{
					return new SimplePropertyGridRules<WebGroupType>
					{
						VisibilityPredicate = (x) =>
										GetLinkProtocol(x) == TcpLinkProtocol.Key,
						Sensitivity = delegate (object x, Action action) {
							return CreateLinkProtocolSensitivity(x, action);
						},
						OptionGenerator = EnumCache.GetConstantResolver<object, WebGroupType>()
					};
				}

				// Processing mode is the counterpart of the status code: it is shown on TCP
				// channels for every web group type except ResponseBase.
				if (prop.Equals(TextParserGroupParameters.ProcessingModeProperty))
				{
					return new SimplePropertyGridRules<WebGroupProcessingMode>
					{
						VisibilityPredicate = (x) =>
										GetLinkProtocol(x) == TcpLinkProtocol.Key &&
										TextParserGroupParameters.WebGroupTypeProperty.Get(x) != WebGroupType.ResponseBase,
						Sensitivity = delegate (object x, Action action)
						{
							return CompoundDisposable.Create(
								CreateLinkProtocolSensitivity(x, action),
								CreateSensitivity(x, action, TextParserGroupParameters.WebGroupTypeProperty));
						},
						OptionGenerator = EnumCache.GetConstantResolver<object, WebGroupProcessingMode>()
					};
				}

				// The header name is shown only for Header groups on a TCP channel.
				if (prop.Equals(TextParserGroupParameters.HeaderNameProperty))
				{
					return new SimplePropertyGridRules<string>
					{
						VisibilityPredicate = (x) =>
										TextParserGroupParameters.WebGroupTypeProperty.Get(x) == WebGroupType.Header &&
										GetLinkProtocol(x) == TcpLinkProtocol.Key,
						Sensitivity = delegate (object x, Action action)
						{
							return CompoundDisposable.Create(
								CreateLinkProtocolSensitivity(x, action),
								CreateSensitivity(x, action, TextParserGroupParameters.WebGroupTypeProperty));
						}
					};
				}

				// The URL argument name is shown only for ArgumentField groups on a TCP channel.
				if (prop.Equals(TextParserGroupParameters.UrlArgumentNameProperty))
				{
					return new SimplePropertyGridRules<string>
					{
						VisibilityPredicate = (x) =>
										TextParserGroupParameters.WebGroupTypeProperty.Get(x) == WebGroupType.ArgumentField &&
										GetLinkProtocol(x) == TcpLinkProtocol.Key,
						Sensitivity = delegate (object x, Action action)
						{
							return CompoundDisposable.Create(
								CreateLinkProtocolSensitivity(x, action),
								CreateSensitivity(x, action, TextParserGroupParameters.WebGroupTypeProperty));
						}
					};
				}

				// The master group is stored as an item reference but edited as an ItemView. The
				// getter wraps the reference, and the setter unwraps it, writing null for a null
				// view.
				if (prop.Equals(TextParserGroupParameters.MasterGroupProperty))
				{
					return new SimplePropertyGridRules<ItemView>
					{
						Getter = (x) =>
						{
							var itemReference = TextParserGroupParameters.MasterGroupProperty.Get(x);
							// A null reference gives a null view, so an unset master group shows
							// as empty instead of an invalid item.
							if (itemReference == null)
								return null;

							return new ItemView(itemReference);
						},
						Setter = (x, value) => TextParserGroupParameters.MasterGroupProperty.Set(x, value?.WrappedItem),
						OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.ConcatDistinct,
						OptionGenerator = (object x) => {
							// Walks up from the edited object to the group item; targetIndex is
							// negative when no level matches.
							var targets = FindTargetsUpwards(x, x, UpwardsLookupGroupPredicate, out var targetIndex);
							
							if (targets != null && targetIndex >= 0)
							{
								if (targets[targetIndex] is Item groupItem)
								{
									var device = groupItem.ParentsFirstOrDefault(SolutionItemKeys.Device);
									if (device != null)
									{
										var results = new List<ItemView>();
										foreach (Item item in device.Children.WhereIsItem(SolutionItemKeys.Group))
										{
											// Excludes the edited group itself, so a group cannot
											// be picked as its own master.
											if (item == groupItem)
												continue;

											// Reads each candidate group's parameters and keeps
											// only ResponseBase groups.
											var groupParameters = DataPointProperties.GroupParameters.Get(item);
											if (TextParserGroupParameters.WebGroupTypeProperty.Get(groupParameters) == WebGroupType.ResponseBase)
											{
												results.Add(new ItemView(item.GetRef()));
											}
										}

										return results;
									}
								}
							}

							// Returns no options when the group or its device cannot be found.
							return Enumerable.Empty<ItemView>();
						},
						View = new EditablePropertyViewWrapper<ItemView>(
							new EnumeratedPropertyViewWrapper<ItemView>(
								new SimplePropertyView<ItemView>(target, prop)),
							null, null),
						VisibilityPredicate = (x) =>
										TextParserGroupParameters.WebGroupTypeProperty.Get(x) != WebGroupType.ResponseBase &&
										GetLinkProtocol(x) == TcpLinkProtocol.Key,
						Sensitivity = delegate (object x, Action action)
						{
							return CompoundDisposable.Create(
								CreateLinkProtocolSensitivity(x, action),
								CreateSensitivity(x, action, TextParserGroupParameters.WebGroupTypeProperty));
						}
					};
				}


				// The HTTP method belongs to ResponseBase groups on a TCP channel, and its options
				// come from the HttpMethodType enum.
				if (prop.Equals(TextParserGroupParameters.HttpMethodProperty))
				{
					return new SimplePropertyGridRules<HttpMethodType>
					{
						VisibilityPredicate = (x) =>
										GetLinkProtocol(x) == TcpLinkProtocol.Key &&
										TextParserGroupParameters.WebGroupTypeProperty.Get(x) == WebGroupType.ResponseBase,
						Sensitivity = delegate (object x, Action action)
						{
							return CompoundDisposable.Create(
								CreateLinkProtocolSensitivity(x, action),
								CreateSensitivity(x, action, TextParserGroupParameters.WebGroupTypeProperty));
						},
						OptionGenerator = EnumCache.GetConstantResolver<object, HttpMethodType>()
					};
				}

				// The custom method text is shown only when the method is CUSTOM, so it also
				// listens to HttpMethod through the two-property overload.
				if (prop.Equals(TextParserGroupParameters.CustomHttpMethodProperty))
				{
					return new SimplePropertyGridRules<string>
					{
						VisibilityPredicate = (x) =>
										GetLinkProtocol(x) == TcpLinkProtocol.Key &&
										TextParserGroupParameters.WebGroupTypeProperty.Get(x) == WebGroupType.ResponseBase &&
										TextParserGroupParameters.HttpMethodProperty.Get(x) == HttpMethodType.CUSTOM,
						Sensitivity = delegate (object x, Action action)
						{
							return CompoundDisposable.Create(
								CreateLinkProtocolSensitivity(x, action),
								CreateSensitivity(x, action, TextParserGroupParameters.WebGroupTypeProperty, TextParserGroupParameters.HttpMethodProperty));
						}
					};
				}
				// Properties not listed above get EmptyRules, which leaves them to other parts.
				return SimplePropertyGridRulesGenerator.EmptyRules<T>();
			}

			/// <summary>
			/// Stops the upward lookup at the Self level whose first target is a Group item.
			/// </summary>
			bool UpwardsLookupGroupPredicate(object[] targets, PropertyDefinitionBase property)
			{
				return (property == BaseProperties.SelfProperty) &&
					   (targets.Length > 0) &&
					   (targets[0] as Item).IsItem(SolutionItemKeys.Group);
			}
		}

		/// <summary>
		/// Returns rules for the state-mapping properties of text-parser data points; all others
		/// get EmptyRules.
		/// </summary>
		public class TextParserDataPointRulesGenerator : SimplePropertyGridRulesGenerator
		{
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				// Has a getter but no setter; the mappings are written only through the dialog's
				// apply callback.
				if (prop.Equals(TextParserDataPointParameters.StateMappingsProperty))
				{
					return new SimplePropertyGridRules<StateMappings>()
					{
						Getter = TextParserDataPointParameters.StateMappingsProperty.Get,
						VisibilityPredicate = x => TextParserDataPointParameters.VariableTypeProperty.Get(x) == TextParserUserVariableType.ParserValue_Mappings,
						Sensitivity = (x, action) => CreateSensitivity(x, action, TextParserDataPointParameters.VariableTypeProperty),
						View = new ResetPropertyViewWrapper<StateMappings>(
							new OpenDialogPropertyViewWrapper<StateMappings>(
								new SimplePropertyView<StateMappings>(target, prop),
								(x, rules) =>
								{
									var targets = UnwrapTarget(x);

									// With several data points selected, the dialog starts from
									// the first non-null mappings among them.
									var mappings = targets
												  .Select(ut => TextParserDataPointParameters.StateMappingsProperty.Get(ut))
												  .FirstOrDefault(val => val != null);

									var range = new TypeNumberRangeInfo();

									// Mapped values are bounded by the Uint number range; the bool
									// result is ignored, so the default range from 398 stays if
									// the lookup fails.
									TypeExtensions.TryGetNumberRangeInfo(ElementaryType.Uint, out range);
									// Validation covers every selected target, using the default
									// validator group. When no validation is built, the dialog's
									// check returns null and reports nothing.
									var validation = ValidationManager.Current.BuildMultiValidation<StateMappings>(targets, TextParserDataPointParameters.StateMappingsProperty, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup");
									// Allows only plain value mappings in one range, with the
									// default and unknown fields hidden. The unknown value is
									// edited through its own property below.
									var dlg = new StateMappingsDialog(mappings, new[] { range }, new[] { StateMappingType.Value },
											  m =>
											  {
												  if (validation == null)
													  return null;

												  return validation(m).PickHighestPriorityResult();
											  }, isDefaultValueVisible: false, isUnknownValueVisible: false);
									return dlg;
								},
								(obj, rules, result) =>
								{
									// Writes the dialog result to the object the grid passes in.
									TextParserDataPointParameters.StateMappingsProperty.Set(obj, result);
								},
								(obj, rules) =>
								{
								},
								GT._("States mapping")))
					};
				}

				// The unknown-state value is a nullable ushort with the same visibility rule as
				// the mappings, edited inline with reset support.
				if (prop.Equals(TextParserDataPointParameters.UnknownStateValueProperty))
				{
					return new SimplePropertyGridRules<ushort?>
					{
						Getter = TextParserDataPointParameters.UnknownStateValueProperty.Get,
						VisibilityPredicate = x => TextParserDataPointParameters.VariableTypeProperty.Get(x) == TextParserUserVariableType.ParserValue_Mappings,
						Sensitivity = (x, action) => CreateSensitivity(x, action, TextParserDataPointParameters.VariableTypeProperty),
						View = new ResetPropertyViewWrapper<ushort?>(
								new EditablePropertyViewWrapper<ushort?>(
									new SimplePropertyView<ushort?>(target, prop),
									null, null)
						)
					};
				}

				return SimplePropertyGridRulesGenerator.EmptyRules<T>();
			}
		}

		/// <summary>
		/// Only the communication timeout gets a rule: it is shown while the enclosing channel uses
		/// the TCP link protocol.
		/// </summary>
		public class TextParserDeviceRulesGenerator : SimplePropertyGridRulesGenerator
		{
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				if (prop.Equals(TextParserDeviceParameters.CommunicationTimeoutProperty))
				{
					return new SimplePropertyGridRules<TimeSpan>
					{
						VisibilityPredicate = (x) =>
										GetLinkProtocol(x) == TcpLinkProtocol.Key,
						Sensitivity = delegate (object x, Action action)
						{
							return CreateLinkProtocolSensitivity(x, action);
						}
					};
				}

				return SimplePropertyGridRulesGenerator.EmptyRules<T>();
			}
		}

		// the evaluators the preview dialog makes views for (CreateEvaluatorOptions); nothing else sets them
		static TextEvaluatorType[] m_AvailableEvaluators = { TextEvaluatorType.Regex, TextEvaluatorType.XPath, TextEvaluatorType.JPath };

		/// <summary>
		/// Registers the data point generator as a property-grid part for "datapoint" items; the
		/// two below do the same for "group" and "device".
		/// </summary>
		[ItemDefinition]
		[Definition("datapoint")]
		static SimplePropertyGridPart m_TextParserDatapointRules = new PropertyGridRulesTextParser.TextParserDataPointRulesGenerator();


		[ItemDefinition]
		[Definition("group")]
		static SimplePropertyGridPart m_TextParserGroupRules = new PropertyGridRulesTextParser.TextParserGroupRulesGenerator();

		[ItemDefinition]
		[Definition("device")]
		static SimplePropertyGridPart m_TextParserDeviceRules = new PropertyGridRulesTextParser.TextParserDeviceRulesGenerator();

		/// <summary>
		/// Index and Subindex keep the empty rules the data point generator gives them, so the hide
		/// parts below decide their visibility per target.
		/// </summary>
		[ItemDefinition]
		[Definition("datapoint")]
		static SimplePropertyGridPart m_textParserDataPointIndexingHide = SimplePropertyGridPart.CreateHide(
					(Func<object, object, PropertyDefinitionBase, bool>)((target, compound, property) =>
					{
						// A true result hides the property. Targets that are not text-parser data
						// point parameters are never hidden by this part.
						if (target as TextParserDataPointParameters == null)
							return false;
						
						// Only the generic-parser property is considered; every other property
						// passes through.
						if (!property.Equals(DataPointParametersGenericParser.GenericParserProperty))
							return false;

						// The generic parser stays visible only when the variable type is
						// GenericParser and is hidden for every other type.
						if (TextParserDataPointParameters.VariableTypeProperty.Get((TextParserDataPointParameters)target) == TextParserUserVariableType.GenericParser)
							return false;
						
						return true;
					})
					);

		[ItemDefinition]
		[Definition("datapoint")]
		static SimplePropertyGridPart m_textParserDataPointIndexingHideIndex = SimplePropertyGridPart.CreateHide(
					(Func<object, object, PropertyDefinitionBase, bool>)((target, compound, property) =>
					{
						// Hides Index and Subindex when the data point's group uses the
						// ProcessorTemplate evaluator; otherwise they stay visible.
						if (property == TextParserDataPointParameters.IndexProperty || property == TextParserDataPointParameters.SubindexProperty)
						{
							var targets = FindTargetsUpwards(target, compound,
								(lookupTargets, lookupProperty) => lookupProperty == BaseProperties.SelfProperty &&
																   (lookupTargets[0] as Item).IsItem(SolutionItemKeys.DataPoint),
								out var index);
							// A failed lookup gives a negative index, and 0 is used in its place;
							// targets may still be null, which the next line handles.
							index = index >= 0 ? index : 0;
							var dpTarget = (targets == null ? null : targets[index]) as Item;
							if (dpTarget != null)
							{
								// Finds the group through the data point's group reference rather
								// than its position in the tree.
								var groupTarget = (DataPointProperties.GroupReferenceProperty.Get(dpTarget).Target as Item);
								if (groupTarget != null)
								{
									var groupParameters = DataPointProperties.GroupParameters.Get(groupTarget);
									if (TextParserGroupParameters.EvaluatorTypeProperty.Get(groupParameters) == TextEvaluatorType.ProcessorTemplate)
									{
										return true;
									}
								}
							}
						}

						return false;
					})
					);

		/// <summary>
		/// Subscribes the callback to changes of one property by name. Returns the handle from
		/// AddPropertyChangedHandler, or null when the target does not implement
		/// INotifyPropertyChanged, in which case no refresh happens.
		/// </summary>
		static IDisposable CreateSensitivity(object target, Action sensitivityCallback, PropertyDefinitionBase property)
		{
			var notifier = target as INotifyPropertyChanged;
			if (notifier != null)
				return notifier.AddPropertyChangedHandler(_ => sensitivityCallback(), new[] { property.Name });

			return null;
		}

		/// <summary>
		/// Same as the one-property version, but a change to either named property triggers the
		/// callback.
		/// </summary>
		static IDisposable CreateSensitivity(object target, Action sensitivityCallback, PropertyDefinitionBase property1, PropertyDefinitionBase property2)
		{
			var notifier = target as INotifyPropertyChanged;
			if (notifier != null)
				return notifier.AddPropertyChangedHandler(_ => sensitivityCallback(), new[] { property1.Name, property2.Name });

			return null;
		}

		/// <summary>
		/// Matches the first lookup level at the Self property whose first target is an Item.
		/// </summary>
		static bool RootItemPropertyGridLookupPredicate(object[] targets, PropertyDefinitionBase property)
		{
			return (BaseProperties.SelfProperty == property) &&
				   (targets.Length > 0) &&
				   (targets[0] is Item);
		}

		/// <summary>
		/// Subscribes to the LinkProtocol of the channel that encloses the edited item, so
		/// switching the channel's protocol refreshes the TCP-only properties.
		/// </summary>
		static IDisposable CreateLinkProtocolSensitivity(object x, Action action)
		{
			var targets = FindTargetsUpwards(x, x, RootItemPropertyGridLookupPredicate, out var targetIndex);
			if (targets != null)
			{
				// Finds the channel by its "channel" key as the item itself or as an ancestor;
				// null is returned when there is none.
				var channel = ((Item)targets[targetIndex]).ParentsAndSelfFirstOrDefault("channel");
				if (channel != null)
					return CreateSensitivity(channel, action, ChannelProperties.LinkProtocol);
			}

			return null;
		}

		/// <summary>
		/// Returns the link protocol of the enclosing channel, or null when there is none. Null
		/// never equals TcpLinkProtocol.Key, so TCP-only properties stay hidden outside a channel.
		/// </summary>
		static Protocol GetLinkProtocol(object x)
		{
			var targets = FindTargetsUpwards(x, x, RootItemPropertyGridLookupPredicate, out var targetIndex);
			if (targets != null)
			{
				var channel = ((Item)targets[targetIndex]).ParentsAndSelfFirstOrDefault("channel");
				if (channel != null)
					return ChannelProperties.LinkProtocol.Get(channel);
			}

			return null;
		}

		/// <summary>
		/// Succeeds only for a single selection. Exactly one target must be of type T, and its
		/// parent target must wrap exactly one Group item. For example, two selected groups give
		/// two targets and return false with both outputs at their defaults.
		/// </summary>
		static bool TryResolveGroup<T>(object wrappedTarget, out T parameters, out Item group) where T : GroupParameters
		{
			parameters = default(T);
			group = null;

			var targets = UnwrapTarget(wrappedTarget);
			if (targets.Length == 1)
			{
				var groupParameters = targets[0] as T;
				if (groupParameters != null)
				{
					parameters = groupParameters;

					// Item2 of the parent-target tuple is unwrapped when a parent exists;
					// otherwise null is passed and the null check below rejects the result.
					var parentTargets = UnwrapTarget(TryGetParentTarget(wrappedTarget) is { } parentTarget ? parentTarget.Item2 : null);
					if (parentTargets != null && parentTargets.Length == 1)
					{
						group = parentTargets[0] as Item;
						// The parent must be a Group item; any other item leaves group set but
						// returns false.
						if (group != null && group.IsItem(SolutionItemKeys.Group))
							return true;
					}
				}
			}

			return false;
		}
	}
}
