/*
 * Alarm state mappings for HMI gadgets: five fixed state values, each paired with a label, font
 * settings and a default SVG image. GetDefaultStateMappings builds one mapping set per resources
 * folder, with images resolved through HmiResourcesManager, and caches it under a lock; with no
 * folder it hands out a shared set without images. ReadFrom falls back to that image-less set when
 * loaded data lacks any of the five states. GetDefaultImage looks up a state's image in the
 * folder's defaults, and HasValuesMappedSafe lets callers test a mapping that may be null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.ApplicationModel.Infrastructure.Document;
using Def = RALROVO.SharkPLC.IDE.Definitions;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	public static class HmiGraphicStateMappingsExtensions
	{
		public static bool HasValuesMappedSafe(this HmiGraphicStateMappings mapping, IEnumerable<decimal> values)
		{
			// A null value list is treated as empty, so a null mapping reports true only when
			// there is nothing to look for.
			values = values ?? Enumerable.Empty<decimal>();
			if (mapping == null) return !values.Any();
			return mapping.HasValuesMapped(values);
		}
	}

	/// <summary>
	/// The constant Guid identifies this type in serialized data.
	/// </summary>
	[SerializationGuid("D35D9568-6268-441C-B565-113F1ADD83AD")] 
	public class HmiGraphicAlarmStateMappings : HmiGraphicStateMappings
	{
		/// <summary>
		/// These five values are the states the class requires; ReadFrom and GetDefaultImage match
		/// mappings against them by Value.
		/// </summary>
		public const int NormalState = 0;
		public const int ActiveState = 0x500;
		public const int ActiveAcknowledgedState = 0x700;
		public const int MemoryState = 0x400;
		public const int MemoryAcknowledgedState = 0x600;

		public HmiGraphicAlarmStateMappings() : base(Enumerable.Empty<HmiGraphicStateMapping>())
		{
		}
		public HmiGraphicAlarmStateMappings(IEnumerable<HmiGraphicStateMapping> mappings) : base(mappings)
		{
			// Alarm values are fixed, so every mapping passed to this constructor, including those
			// copied by Clone, is made non-editable.
			foreach (HmiGraphicStateMapping mapping in m_Mappings)
			{
				if (mapping.IsValueEditable) mapping.IsValueEditable = false;
			}
		}

		/// <summary>
		/// After loading, the mappings fall back to a copy of the five default alarm states when there are
		/// fewer than five or when any of the five alarm values is missing. Extra mappings are
		/// kept.
		/// </summary>
		public override void ReadFrom(IReader reader)
		{
			// The base reader fills m_Mappings first; the checks below then judge what was loaded.
			base.ReadFrom(reader);
			if(m_Mappings == null || m_Mappings.Length < DefaultWithoutImages.m_Mappings.Length)
			{
				m_Mappings = ((HmiGraphicAlarmStateMappings)DefaultWithoutImages.Clone()).m_Mappings;
			}
			else if (!DefaultWithoutImages.All(mapping => m_Mappings.Any(otherMapping => otherMapping.Value == mapping.Value)))
			{
				m_Mappings = ((HmiGraphicAlarmStateMappings)DefaultWithoutImages.Clone()).m_Mappings;
			}
		}

		/// <summary>
		/// Shared image-less defaults: the ReadFrom fallback clones it, while
		/// GetDefaultStateMappings returns this very instance when no folder is given, so all such
		/// callers share one object.
		/// </summary>
		private static readonly HmiGraphicAlarmStateMappings DefaultWithoutImages = new HmiGraphicAlarmStateMappings(new HmiGraphicStateMapping[] { new HmiGraphicStateMapping(GT._("Normal"), NormalState, null, "Open Sans", 12, false, false, false, true), new HmiGraphicStateMapping(GT._("Active"), ActiveState, null, "Open Sans", 12, false, false, false, true), new HmiGraphicStateMapping(GT._("Active Acknowledged"), ActiveAcknowledgedState, null, "Open Sans", 12, false, false, false, true), new HmiGraphicStateMapping(GT._("Memory_ALARM"), MemoryState, null, "Open Sans", 12, false, false, false, true), new HmiGraphicStateMapping(GT._("Memory Acknowledged"), MemoryAcknowledgedState, null, "Open Sans", 12, false, false, false, true), });

		[Export]
		public static readonly HmiDefaultImageResource NormalStateImage = new HmiDefaultImageResource("Alarm-Normal.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/gadget_alarm_none.svg"), new Guid("9576F1DB-2F7F-423E-8F99-20804252EFE2") );
		[Export]
		public static readonly HmiDefaultImageResource ActiveStateImage = new HmiDefaultImageResource("Alarm-Active.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/gadget_alarm_new.svg"), new Guid("9237CBA3-10B7-4F20-AA46-EBF43D28AE92"));
		[Export]
		public static readonly HmiDefaultImageResource ActiveAcknowledgedStateImage = new HmiDefaultImageResource("Alarm-Active Acknowledged.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/gadget_alarm_ack.svg"), new Guid("58023B36-45E5-4FA2-9FB5-899215B334FC"));
		[Export]
		public static readonly HmiDefaultImageResource MemoryStateImage = new HmiDefaultImageResource("Alarm-Memory.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/gadget_alarm_reset.svg"), new Guid("63A36204-204B-4862-AF67-98BFBEAC79FF"));
		[Export]
		public static readonly HmiDefaultImageResource MemoryAcknowledgedStateImage = new HmiDefaultImageResource("Alarm-Memory Acknowledged.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/gadget_alarm_ack_reset.svg"), new Guid("4D08CA4B-4038-48A3-B8F0-823D9FF11E85"));
		/// <summary>
		/// Cache of built default sets keyed by the resources folder's reference; locker guards
		/// every access, and nothing in this class removes entries.
		/// </summary>
		private static readonly Dictionary<SolutionModel.ItemReference, HmiGraphicAlarmStateMappings> m_DefaultAlarmMappings = new Dictionary<SolutionModel.ItemReference, HmiGraphicAlarmStateMappings>();
		private static readonly object locker = new object();

		public static HmiGraphicAlarmStateMappings GetDefaultStateMappings(Item resourcesFolder)
		{
			if(resourcesFolder == null)
			{
				return DefaultWithoutImages;
			}
			var key = resourcesFolder.GetRef();

			// Holding the lock across the lookup and the build means two threads asking for the
			// same folder cannot both create and store a set; later calls return the cached one.
			lock (locker)
			{
				if (m_DefaultAlarmMappings.ContainsKey(key))
					return m_DefaultAlarmMappings[key];

				// Each mapping's image is whatever GetCreateDefaultImageItem returns for the
				// matching exported image and this folder.
				var alarmMappings = new HmiGraphicAlarmStateMappings(new HmiGraphicStateMapping[]
				{
					new HmiGraphicStateMapping(GT._("Normal"), HmiGraphicAlarmStateMappings.NormalState, HmiResourcesManager.Current.GetCreateDefaultImageItem(NormalStateImage, resourcesFolder), "Open Sans", 12, false, false, false, true),
					new HmiGraphicStateMapping(GT._("Active"), HmiGraphicAlarmStateMappings.ActiveState, HmiResourcesManager.Current.GetCreateDefaultImageItem(ActiveStateImage, resourcesFolder), "Open Sans", 12, false, false, false, true),
					new HmiGraphicStateMapping(GT._("Active Acknowledged"), HmiGraphicAlarmStateMappings.ActiveAcknowledgedState, HmiResourcesManager.Current.GetCreateDefaultImageItem(ActiveAcknowledgedStateImage, resourcesFolder), "Open Sans", 12, false, false, false, true),
					new HmiGraphicStateMapping(GT._("Memory_ALARM"), HmiGraphicAlarmStateMappings.MemoryState, HmiResourcesManager.Current.GetCreateDefaultImageItem(MemoryStateImage, resourcesFolder), "Open Sans", 12, false, false, false, true),
					new HmiGraphicStateMapping(GT._("Memory Acknowledged"), HmiGraphicAlarmStateMappings.MemoryAcknowledgedState, HmiResourcesManager.Current.GetCreateDefaultImageItem(MemoryAcknowledgedStateImage, resourcesFolder), "Open Sans", 12, false, false, false, true),
				});

				m_DefaultAlarmMappings[key] = alarmMappings;
				return alarmMappings;
			}
		}
		public static Def.SolutionModel.ItemReference GetDefaultImage(Item resourcesFolder, decimal state)
		{
			// With a null folder this gets the image-less defaults, so the result is null; a state
			// not among the five, such as 1, also yields null.
			var mappings = GetDefaultStateMappings(resourcesFolder);
			if (mappings != null)
			{
				var mapping = mappings.FirstOrDefault(m => m.Value == state);
				if (mapping != null) return mapping.ImageSource;
			}
			return null;
		}

		/// <summary>
		/// Returns the derived type rather than the base one, which ReadFrom's cast of
		/// DefaultWithoutImages.Clone() relies on.
		/// </summary>
		public override object Clone()
		{
			// The constructor clears IsValueEditable again on the copied mappings.
			return new HmiGraphicAlarmStateMappings(CloneContent(this));
		}

	}
}
