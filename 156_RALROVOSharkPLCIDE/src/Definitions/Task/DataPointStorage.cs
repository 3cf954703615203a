/*
 * Collects data-point gadgets keyed first by the HMI link they reference and then by gadget type
 * id. Repeated gadgets for the same link and type collapse into one stored gadget whose settings
 * widen to cover them all. RegisterGadgets seeds the storage from an existing table, recursing
 * into groups, without flagging anything as new. The public AddUpdate merges incoming gadgets and
 * records first-time ones in a set that GetNewGadgets returns. AddUpdate and the Snapshot methods
 * lock the dictionary or set they touch, and Snapshot returns copies.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Task
{
	public class DataPointStorage
	{
		/// <summary>
		/// Holds at most one gadget per type id for one link; the first gadget seen for a type
		/// stays the stored instance and later ones are merged into it.
		/// </summary>
		public class GadgetCollection
		{
			private Dictionary<string, DpTableGadget> m_GadgetsForType;

			public GadgetCollection()
			{
				m_GadgetsForType = new Dictionary<string, DpTableGadget>();
			}

			/// <summary>
			/// Returns the stored gadget for newGadget's type id. That is newGadget itself, with
			/// isNew true, when the type is unseen; otherwise it is the existing gadget after
			/// merging. resetTTL clears the temporary TTL mark on the returned gadget.
			/// </summary>
			public DpTableGadget AddUpdate(DpTableGadget newGadget, out bool isNew, bool resetTTL = true)
			{
				isNew = false;

				var typeId = newGadget.TypeId;
				DpTableGadget currentGadget;

				lock (m_GadgetsForType)
				{
					if (!m_GadgetsForType.TryGetValue(typeId, out currentGadget))
					{
						m_GadgetsForType.Add(typeId, newGadget);
						currentGadget = newGadget;

						isNew = true;
					}
					else
					{
						// A unit is copied only while the stored gadget still has the default one,
						// so the first non-default unit seen is kept.
						if (DpTableGadgetProperties.Unit.HasDefaultValue(currentGadget) &&
						    !DpTableGadgetProperties.Unit.HasDefaultValue(newGadget))
						{
							DpTableGadgetProperties.Unit.Set(currentGadget, DpTableGadgetProperties.Unit.Get(newGadget));
						}

						switch (typeId)
						{
							case "dp_analogInput":
								MergeMinMax(currentGadget, newGadget);
								break;
							case "dp_analogOutput":
								MergeMinMax(currentGadget, newGadget);

								// Alarm checks are OR-ed: once any merged gadget enables one, it
								// stays enabled.
								if (!DpTableGadgetProperties.CheckAlarmMin.Get(currentGadget) &&
								    DpTableGadgetProperties.CheckAlarmMin.Get(newGadget))
								{
									DpTableGadgetProperties.CheckAlarmMin.Set(currentGadget, true);
								}

								if (!DpTableGadgetProperties.CheckAlarmMax.Get(currentGadget) &&
								    DpTableGadgetProperties.CheckAlarmMax.Get(newGadget))
								{
									DpTableGadgetProperties.CheckAlarmMax.Set(currentGadget, true);
								}

								var currentAnalogOutputType = DpTableGadgetProperties.AnalogOutputType.Get(currentGadget);
								var newAnalogOutputType = DpTableGadgetProperties.AnalogOutputType.Get(newGadget);

								// If either side uses discrete values, the result is discrete.
								// Buttons are united when both are discrete and taken from the new
								// gadget when only it is discrete; the current buttons stay when
								// only the current one is. Low and high limit checks are then
								// switched off.
								if (currentAnalogOutputType == AnalogOutputType.DiscreteValues ||
								    newAnalogOutputType == AnalogOutputType.DiscreteValues)
								{
									var currentButtons = DpTableGadgetProperties.AnalogButtons.Get(currentGadget);
									var newButtons = DpTableGadgetProperties.AnalogButtons.Get(newGadget);

									if (currentAnalogOutputType == AnalogOutputType.DiscreteValues &&
									    newAnalogOutputType == AnalogOutputType.DiscreteValues)
									{
										// Null button arrays count as empty, and buttons with a
										// repeated Value are removed; for example current values
										// {1,2} and new {2,3} give one button each for 1, 2 and 3.
										var mergeButtons = (currentButtons.Buttons ?? Enumerable.Empty<AnalogButton>())
										                                  .Concat(
											                                  newButtons.Buttons ??
											                                  Enumerable.Empty<AnalogButton>())
										                                  .DistinctBy(b => b.Value)
										                                  .ToArray();

										DpTableGadgetProperties.AnalogButtons.Set(currentGadget,
										                                          new AnalogButtons { Buttons = mergeButtons });
									}
									else if (newAnalogOutputType == AnalogOutputType.DiscreteValues)
									{
										DpTableGadgetProperties.AnalogButtons.Set(currentGadget, newButtons);
									}

									DpTableGadgetProperties.AnalogOutputType.Set(currentGadget, AnalogOutputType.DiscreteValues);

									DpTableGadgetProperties.CheckLowLimit.Set(currentGadget, false);
									DpTableGadgetProperties.CheckHighLimit.Set(currentGadget, false);
								}
								else
								{
									// For continuous outputs, limit checks are OR-ed like the
									// alarm checks.
									if (!DpTableGadgetProperties.CheckLowLimit.Get(currentGadget) &&
									    DpTableGadgetProperties.CheckLowLimit.Get(newGadget))
									{
										DpTableGadgetProperties.CheckLowLimit.Set(currentGadget, true);
									}

									if (!DpTableGadgetProperties.CheckHighLimit.Get(currentGadget) &&
									    DpTableGadgetProperties.CheckHighLimit.Get(newGadget))
									{
										DpTableGadgetProperties.CheckHighLimit.Set(currentGadget, true);
									}

									var currentDecrement = DpTableGadgetProperties.Decrement.Get(currentGadget);
									var newDecrement = DpTableGadgetProperties.Decrement.Get(newGadget);

									// A negative decrement is preferred over a non-negative one.
									// Between two negatives the one nearer zero is kept, e.g. -5
									// and -2 give -2. Between two non-negatives the larger is
									// kept, e.g. 0 and 3 give 3.
									if (currentDecrement != newDecrement)
									{
										if (currentDecrement < 0 || newDecrement < 0)
										{
											if (currentDecrement < 0 && newDecrement < 0)
											{
												if (newDecrement > currentDecrement)
												{
													DpTableGadgetProperties.Decrement.Set(currentGadget, newDecrement);
												}
											}
											else if (newDecrement < 0)
											{
												DpTableGadgetProperties.Decrement.Set(currentGadget, newDecrement);
											}
										}
										else if (currentDecrement < newDecrement)
										{
											DpTableGadgetProperties.Decrement.Set(currentGadget, newDecrement);
										}
									}

									var currentIncrement = DpTableGadgetProperties.Increment.Get(currentGadget);
									var newIncrement = DpTableGadgetProperties.Increment.Get(newGadget);

									// Mirrors the decrement rule: a positive increment is
									// preferred. Between two positives the smaller is kept, e.g. 5
									// and 2 give 2; between two non-positives the smaller is also
									// kept, e.g. 0 and -1 give -1.
									if (currentIncrement != newIncrement)
									{
										if (currentIncrement > 0 || newIncrement > 0)
										{
											if (currentIncrement > 0 && newIncrement > 0)
											{
												if (newIncrement < currentIncrement)
													DpTableGadgetProperties.Increment.Set(currentGadget, newIncrement);
											}
											else if (newIncrement > 0)
											{
												DpTableGadgetProperties.Increment.Set(currentGadget, newIncrement);
											}
										}
										else if (currentIncrement > newIncrement)
										{
											DpTableGadgetProperties.Increment.Set(currentGadget, newIncrement);
										}
									}
								}

								break;
							case "dp_digitalInput":
							case "dp_digitalOutput":
								// An empty or null current list takes the new list whole.
								// Otherwise new mappings are added only when their mask pair is
								// not already present, and an empty new list changes nothing.
								var currentMappings = DpTableGadgetProperties.StateMappings.Get(currentGadget);
								var newMappings = DpTableGadgetProperties.StateMappings.Get(newGadget);

								var nullNewMappings = newMappings.Mappings == null || newMappings.Mappings.Length == 0;
								if (currentMappings.Mappings == null || currentMappings.Mappings.Length == 0)
								{
									if (!nullNewMappings)
									{
										DpTableGadgetProperties.StateMappings.Set(currentGadget, newMappings);
									}
								}
								else if (!nullNewMappings)
								{
									// The comparer treats mappings with equal AND and NOP masks as
									// equal. Current mappings are added first, so an incoming
									// mapping with a known mask pair is dropped even if its text
									// or alarm flag differs.
									var mergeStateMappings = new HashSet<ScadaStateMapping>(MappingMaskComparer.Instance);

									var mergeModified = false;

									foreach (var csm in currentMappings.Mappings)
									{
										mergeStateMappings.Add(csm);
									}

									foreach (var nsm in newMappings.Mappings)
									{
										if (mergeStateMappings.Add(nsm))
										{
											mergeModified = true;
										}
									}

									// The property is replaced only when a new mask pair was
									// added, keeping the current mapping type.
									if (mergeModified)
									{
										DpTableGadgetProperties.StateMappings.Set(currentGadget,
										                                          new StateMappings<ScadaStateMapping>(currentMappings.MappingType, mergeStateMappings.ToArray()));
									}
								}
								break;
						}
					}
				}

				if (resetTTL)
				{
					// Runs after the collection lock is released and applies to both new and
					// merged gadgets.
					DpTableGadgetProperties.TemporaryTTLProperty.Set(currentGadget, PropertyDefinitionBase.UnsetValue);
				}

				return currentGadget;
			}

			/// <summary>
			/// Widens the stored gadget: the larger decimal places, the lower Min and the higher
			/// Max are kept; e.g. ranges 0..10 and -5..8 merge to -5..10.
			/// </summary>
			private void MergeMinMax(DpTableGadget oldGadget, DpTableGadget newGadget)
			{
				var currentDecimalPlaces = DpTableGadgetProperties.DecimalPlaces.Get(oldGadget);
				var newDecimalPlaces = DpTableGadgetProperties.DecimalPlaces.Get(newGadget);

				if (newDecimalPlaces > currentDecimalPlaces)
				{
					DpTableGadgetProperties.DecimalPlaces.Set(oldGadget, newDecimalPlaces);
				}

				var currentMin = DpTableGadgetProperties.Min.Get(oldGadget);
				var newMin = DpTableGadgetProperties.Min.Get(newGadget);

				if (newMin < currentMin)
				{
					DpTableGadgetProperties.Min.Set(oldGadget, newMin);
				}

				var currentMax = DpTableGadgetProperties.Max.Get(oldGadget);
				var newMax = DpTableGadgetProperties.Max.Get(newGadget);

				if (newMax > currentMax)
				{
					DpTableGadgetProperties.Max.Set(oldGadget, newMax);
				}
			}

			/// <summary>
			/// The copy is taken under the lock so callers can enumerate it while other threads
			/// keep adding.
			/// </summary>
			public ICollection<KeyValuePair<string, DpTableGadget>> Snapshot()
			{
				lock (m_GadgetsForType)
				{
					return m_GadgetsForType.ToList();
				}
			}
		}

		/// <summary>
		/// Per-link collections of gadgets, keyed by the link object.
		/// </summary>
		private Dictionary<HmiLinkBase, GadgetCollection> m_Existing;
		/// <summary>
		/// Gadgets first created through the public AddUpdate; a HashSet ignores repeats.
		/// </summary>
		private HashSet<DpTableGadget> m_NewGadgets;

		public DataPointStorage()
		{
			m_Existing = new Dictionary<HmiLinkBase, GadgetCollection>();
			m_NewGadgets = new HashSet<DpTableGadget>();
		}

		/// <summary>
		/// Seeds from table items. Each data-point item whose gadget has a variable link that is an
		/// HmiLinkBase is stored, and group items are walked recursively. All other items are
		/// skipped.
		/// </summary>
		public void RegisterGadgets(ICollection<DpTableItem> items)
		{
			foreach (var item in items)
			{
				if (item.IsItem("dpt_data_point"))
				{
					var gadget = DpTableTemplateModel.DpTableItemProperties.GadgetProperty.Get(item);

					if (gadget != null &&
					    DpTableGadgetProperties.VariableLinkProperty.IsDefinedFor(gadget))
					{
						var link = DpTableGadgetProperties.VariableLinkProperty.Get(gadget) as HmiLinkBase;

						if (link != null)
						{
							// isNew is discarded and the TTL left untouched, so seeded gadgets
							// never reach m_NewGadgets.
							m_Existing.GetCreate(
								link,
								() => new GadgetCollection()).AddUpdate(gadget, out var isNew, false);
						}
					}
				}

				if (item.IsItem("dpt_group"))
				{
					RegisterGadgets(item.Children);
				}
			}
		}

		/// <summary>
		/// A null link returns null and stores nothing. The outer lock covers only finding or
		/// creating the link's collection; the merge itself runs under that collection's own lock.
		/// </summary>
		public DpTableGadget AddUpdate(HmiLinkBase link, DpTableGadget newGadget)
		{
			if (link == null)
			{
				return null;
			}

			GadgetCollection c;
			lock (m_Existing)
			{
				c = m_Existing.GetCreate(
					link,
					() => new GadgetCollection());
			}

			var ret = c.AddUpdate(newGadget, out var isNew);

			// Only the first gadget for a given link and type is recorded as new.
			if (isNew)
			{
				lock (m_NewGadgets)
				{
					m_NewGadgets.Add(ret);
				}
			}

			return ret;
		}

		public DpTableGadget[] GetNewGadgets()
		{
			lock (m_NewGadgets)
			{
				return m_NewGadgets.ToArray();
			}
		}

		public ICollection<KeyValuePair<HmiLinkBase, GadgetCollection>> Snapshot()
		{
			lock (m_Existing)
			{
				return m_Existing.ToArray();
			}
		}
	}
}
