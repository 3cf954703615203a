/*
 * Editor-side state for a bit-flags type: it exposes FixedSize and IsFixedSize as temporary
 * property definitions whose getters read a BitFlagsContext target. The setters assign through the
 * context and publish PropertyChangedEvent. The two values are coupled: switching IsFixedSize on
 * or off also moves FixedSize to or from the -1 "no fixed size" value.
 */
using System.Collections.Generic;

using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
	public class BitFlagsContext : TypeParametersContext
	{
		// Virtuals
		public static readonly TemporaryPropertyDefinition<int, object> FixedSizeProperty =
			new TemporaryPropertyDefinition<int, object>(
				"Temporary.BitFlags.FixedSize",
				target => target is BitFlagsContext context
					? context.FixedSize
					: -1,
				(target, value) =>
				{
					if (target is BitFlagsContext context)
					{
						context.FixedSize = value;
						ApplicationEvents.PropertyChangedEvent.Publish(context, FixedSizeProperty);
					}
				});
		
		public static readonly TemporaryPropertyDefinition<bool, object> IsFixedSizeProperty =
			new TemporaryPropertyDefinition<bool, object>(
				"Temporary.BitFlags.IsFixedSize",
				target => target is BitFlagsContext context && context.IsFixedSize,
				(target, value) =>
				{
					if (target is BitFlagsContext context)
					{
						context.IsFixedSize = value;
						ApplicationEvents.PropertyChangedEvent.Publish(context, IsFixedSizeProperty);
					}
				});
		
		private static readonly PropertyDefinitionBase[] s_Properties =
		{
			IsFixedSizeProperty,
			FixedSizeProperty
		};
		
		int m_FixedSize;
		bool m_IsFixedSize;

		public int FixedSize
		{
			get => m_FixedSize;
			set => DoPropertyChange(ref m_FixedSize, FixedSizeChange, value);
		}
		
		public bool IsFixedSize
		{
			get => m_IsFixedSize;
			set
			{
				// The change must be captured before ChangeProperty runs, because afterwards the
				// field already equals value.
				bool isUpdate = m_IsFixedSize != value; 
				ChangeProperty(ref m_IsFixedSize, value);

				if (isUpdate)
				{
					// Turning the flag on with no size gives 1 byte, and an existing size is kept.
					// Turning it off resets the size to -1. Setting FixedSize directly does not
					// update IsFixedSize.
					if (m_IsFixedSize && m_FixedSize == -1)
						FixedSize = 1;
					else if (!m_IsFixedSize && m_FixedSize != -1)
						FixedSize = -1;
				}
			}
		}

		public override IEnumerable<PropertyDefinitionBase> VirtualProperties => s_Properties;
		
		private const string FixedSizeChange = nameof(FixedSize);
	}
}
