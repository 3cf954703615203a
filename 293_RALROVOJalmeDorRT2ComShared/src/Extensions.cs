/*
 * Holds the RT2Com XML namespace string, which the serialization code and RT2ComNamespaces reuse,
 * and an array-append helper.
 */
using RALROVO.Core.License;
using System;
using RALROVO.Core.Nt;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
	public static class Extensions
	{
		readonly static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();
		public const string Rt2ComsXmlNamespace = "http://dev.jalmedor.eu/rt2com";
		/// <summary>
		/// Grows the array by one slot, starting a one-element array when it is null, and puts elem
		/// last; every call reallocates and copies.
		/// </summary>
		internal static void Add<T>(ref T[] array, T elem)
		{
			int last = 1;
			if (array != null)
				last = array.Length + 1;
			Array.Resize(ref array, last);
			array[last - 1] = elem;
		}
	}

	/// <summary>The XML namespace of the RT2Com serialization (Device, BasicTpgValue, special events).</summary>
	public static class RT2ComNamespaces
	{
		public const string Rt2ComNamespace = Extensions.Rt2ComsXmlNamespace;
	}
}
