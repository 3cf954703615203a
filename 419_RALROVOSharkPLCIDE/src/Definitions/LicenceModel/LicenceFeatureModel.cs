/*
 * Keeps the licence features known to the application. LicenceFeatureManager is one shared
 * instance that, when created, fills its feature array from every LicenceFeature export in the
 * global composition container. Keys are lower-cased when a feature is built and when a key is
 * looked up, so lookups ignore case.
 */
using RALROVO.ApplicationModel.Infrastructure;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.LicenceModel
{
	public class LicenceFeature
	{
		public LicenceFeature(string key, string displayName)
		{
			Key = key.ToLowerInvariant();
			DisplayName = displayName;
		}

		public string Key { get; private set; }
		public string DisplayName { get; private set; }
	}

	public class LicenceFeatureManager
	{
        private static readonly LicenceFeatureManager m_Current = new LicenceFeatureManager();

        [ImportMany]
        private LicenceFeature[] m_Features;

        /// <summary>
        /// Composition runs in the private constructor, so the feature array is filled once, when
        /// the static instance is created, and is not refreshed later.
        /// </summary>
        private LicenceFeatureManager() => AttributedModelServices.ComposeParts(GlobalContext.Container, this);

        public static LicenceFeatureManager Current => m_Current;

        public IEnumerable<LicenceFeature> Features => m_Features;

        public LicenceFeature GetKnownFeature(string key)
        {
            key = key.ToLowerInvariant();
            return m_Features.FirstOrDefault(f => key == f.Key);
        }

        /// <summary>
        /// Uses the same case-insensitive match as GetKnownFeature, but signals absence through the
        /// return value instead of a null result.
        /// </summary>
        public bool TryGetKnownFeature(string featureKey, out LicenceFeature knownFeature)
        {
            featureKey = featureKey.ToLowerInvariant();
            foreach (var feature in Features)
            {
                if (featureKey == feature.Key)
                {
                    knownFeature = feature;
                    return true;
                }
            }
            knownFeature = null;
            return false;
        }
    }
}
