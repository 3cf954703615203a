/*
 * Turns a flat subitem list into property setters without creating any object: setters are kept as
 * they are, and a property definition is paired with the element after it. Any other subitem
 * throws NotSupportedException.
 */
#pragma warning disable 1591 // "missing documentation"
using System;
using System.Collections.Generic;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
	/// <summary>
	/// <para>Collects property setters that are used to initialize objects.</para>
	/// </summary>
	public class FactoryInitializer
	{
		internal IList<FactoryPrototypeSetter> Setters;

		protected FactoryInitializer()
		{ }


		public static FactoryInitializer Create(params object[]  subitems)
		{
			var result = new FactoryInitializer();
			result.ProcessSubitems(subitems);
			return result;
		}

		protected void ProcessSubitems(object[] subitems)
		{
			// Each call replaces the setter list rather than adding to it.
			Setters = new List<FactoryPrototypeSetter>();

			for(int i = 0; i < subitems.Length; ++i)
			{
				var subitem = subitems[i];

				if (subitem is FactoryPrototypeSetter) // {Id=Name, Value=Property Value}
				{
					Setters.Add(subitem as FactoryPrototypeSetter);
					continue;
				}

				if (subitem is PropertyDefinitionBase) // foo, {bar, baz}
				{
					var val = subitems[i + 1];
					// Unlike Factory, a delegate value is stored as it is and not invoked.
					var setter = new FactoryPrototypeSetter((PropertyDefinitionBase) subitem, val);
					++i;
					Setters.Add(setter);
					continue;
				}

				throw new NotSupportedException();
			}
		}
	}
}
