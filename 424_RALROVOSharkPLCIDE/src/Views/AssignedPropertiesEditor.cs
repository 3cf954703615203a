/*
 * Lets the user add and remove assignable hardware properties on a group of target objects at
 * once. The constructor builds one item editor per property name from the targets' assigned lists.
 * It then reads the communication protocol of the first target's enclosing channel and registers
 * add and delete commands. Both commands rewrite the assigned list of every target and then
 * rebuild the editors. PropertiesAvailable is computed lazily from the definition manager,
 * filtered by that protocol and by the first target.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Views
{
	public class AssignedPropertiesEditor<T> :
		ViewModelBase,
		ILocallyCommandable
		where T : class, IAssignedPropertiesItemEditor, new()
	{
		public IEnumerable<PropertyDefinitionBase> PropertiesAvailable
		{
			get
			{
				// The result is cached on first read and never reset, so it reflects the protocol
				// and targets as they were at that moment.
				if (m_PropertiesAvailable == null)
				{
					// A property passes the protocol filter when it has no protocol restriction,
					// names the defining protocol, or appears in that protocol's own list. It must
					// also be defined for the first target, and it is sorted by display name,
					// falling back to Name when that is empty.
					m_PropertiesAvailable =
						(from s in DefinitionManager.Current.Properties
						 where AssignableMetaProperties.IsAssignable.Get(s) == true
						 let protocols = AssignableMetaProperties.AssignableForProtocols.Get(s)
						 where protocols == null
							|| protocols.Any(x => x == m_DefiningProtocol)
							|| (m_DefiningProtocol != null && m_DefiningProtocol.AvailableAssignableProperties.Any(x => x.Equals(s)))
						 where m_Targets != null && m_Targets.Length != 0 && m_Targets[0] != null && s.IsDefinedFor(m_Targets[0])
						 let displayName = Definitions.MetadataProperties.DisplayName.Get(s)
						 orderby string.IsNullOrEmpty(displayName) ? s.Name : displayName
						 select s).ToArray();
				}

				return m_PropertiesAvailable;
			}
		}

		public T[] AssignedProperties
		{
			get { return m_AssignedProperties; }
			// Callers replace the whole array rather than editing it, so the property-change
			// notification fires.
			private set { DoPropertyChange(ref m_AssignedProperties, nameof(AssignedProperties), value); }
		}

		public PropertyDefinitionBase SelectedProperty
		{
			get { return m_SelectedProperty; }
			set { DoPropertyChange(ref m_SelectedProperty, nameof(SelectedProperty), value); }
		}

		public string HintMessage
		{
			get { return m_HintMessage; }
			set { DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value); }
		}

		public AssignedPropertiesEditor(object[] targets)
		{
			AssignedProperties = CreateEditors(targets);

			if (targets != null && (targets.Length > 0) && (targets[0] is Item item))
			{
				// Only the first target is used to find the protocol; if it is not an Item,
				// m_DefiningProtocol stays null.
				Item channel = item.ParentsFirstOrDefault("channel");
				m_DefiningProtocol = ChannelProperties.CommunicationProtocol.Get(channel);
			}

			CommandList.AddRange(new ICommand[]
			{ 
				new RoutedCommandModel<object>(ModbusCommands.CaldelioAddProperty,
					x =>
					{
						// Each target receives its own new property instance, with parameters
						// produced by a fresh T, so the editor type decides the defaults.
						foreach (object t in targets)
						{
							IEnumerable<PrototypeAssignableProperty> p = AssignableProperties.AssignedHwProperties.Get(t);
							List<PrototypeAssignableProperty> lp = new List<PrototypeAssignableProperty>();
							// The existing entries are copied into a new list, and that new list
							// is stored back on the target.
							lp.AddRange(p);
							Parameters ps = new T().CreateNewParameters();
							PrototypeAssignableProperty np = new PrototypeAssignableProperty();
							PrototypeAssignableProperty.AssignedParameters.Set(np, ps);
							PrototypeAssignableProperty.Property.Set(np, SelectedProperty);
							lp.Add(np);
							AssignableProperties.AssignedHwProperties.Set(t, lp);
						}

						AssignedProperties = CreateEditors(targets);
					},
					x =>
					{
						// enable when selected property that is not contained in AssignedProperties
						IEnumerable<PropertyDefinitionBase> ap = AssignedProperties
							.SelectMany(a => a.Targets)
							.Select(t => PrototypeAssignableProperty.Property.Get(t));

						// The command is enabled only while the selected property is not already
						// assigned to any target shown in the editors.
						return (SelectedProperty != null) && !ap.Contains(SelectedProperty);
					}),

				new RoutedCommandModel<object>(ModbusCommands.CaldelioDelProperty,
					x =>
					{
						// The command parameter is the editor being removed, and its property
						// instances are removed from every target's list.
						IEnumerable<PrototypeAssignableProperty> np = (x as T).Targets
							.Select(t => t);

						foreach (object t in targets)
						{
							IEnumerable<PrototypeAssignableProperty> p = AssignableProperties.AssignedHwProperties.Get(t);
							List<PrototypeAssignableProperty> lp = new List<PrototypeAssignableProperty>();
							lp.AddRange(p);

							foreach (PrototypeAssignableProperty a in np)
								if (lp.Contains(a)) lp.Remove(a);

							AssignableProperties.AssignedHwProperties.Set(t, lp);
						}

						AssignedProperties = CreateEditors(targets);
					},
					x => x as T != null),
			});

			// Assigned last; PropertiesAvailable depends on this field.
			m_Targets = targets;
		}
		public static T[] CreateEditors(object[] targets)
		{
			// Builds flattened (property, target) pairs and groups them by property name, so each
			// name yields one editor. For example, two targets that both carry "Gain" produce one
			// editor holding two property instances, with TargetSource listing the two targets in
			// the same order.
			return (from props in
					(from t in targets
					 from o in AssignableProperties.AssignedHwProperties.Get(t)
					 select new { Property = o, Target = t })
					.GroupBy(
						k => PrototypeAssignableProperty.PropertyName.Get(k.Property), 
						a => a
					)
					select new
					{
						Properties = props.Select(a => a.Property).ToArray(),
						Targets = props.Select(a => a.Target).ToArray()
					}
					into prop
					select new T
					{
						Targets = prop.Properties,
						TargetSource = prop.Targets
					}).ToArray();
		}

		object[] m_Targets;
		Protocol m_DefiningProtocol;
		IEnumerable<PropertyDefinitionBase> m_PropertiesAvailable;
		T[] m_AssignedProperties;
		PropertyDefinitionBase m_SelectedProperty;
		string m_HintMessage;
		object m_TargetSource;
	}
}
