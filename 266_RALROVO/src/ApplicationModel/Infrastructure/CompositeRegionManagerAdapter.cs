/*
 * Exported through MEF as the IRegionManager. It serves as its own child manager and keeps its
 * regions in a list-backed collection that creates a region whenever an unknown name is looked up.
 */
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace RALROVO.ApplicationModel.Infrastructure
{
    [Export(typeof(IRegionManager))]
    internal class RegionManagerAdapter : IRegionManager
    {
	IRegionManager IRegionManager.CreateRegionManager()
	{
	    // Returns the same instance, so every "child" manager shares one region collection.
	    return this;
	}

	IRegionCollection IRegionManager.Regions
	{
	    get { return m_Regions; }
	}

	class RegColl : List<IRegion>, IRegionCollection
	{
	    public bool ContainsRegionWithName(string regionName)
	    {
		// Reports true for any name, matching the indexer, which supplies a region for any name.
		return true;
	    }

	    public bool Remove(string regionName)
	    {
		// Only the first region with a matching name is removed; returns false when none matches.
		var target = this.FirstOrDefault(x => x.Name == regionName );
		return target != null && Remove(target);
	    }

	    public IRegion this[string regionName]
	    {
		get {
		    var target = this.FirstOrDefault(x => x.Name == regionName );
		    // A missing name adds a new Region with that name, so later lookups return that same
		    // instance.
		    if ( target == null )
		    {
			target = new Microsoft.Practices.Composite.Presentation.Regions.Region { Name = regionName };
			Add(target);
		    }
		    return target; 
		}
	    }
	}

	RegColl m_Regions = new RegColl();
    }
}
