/*
 * Base for a detected device in a driver command's commissioning result. Subclasses fill
 * m_CompatiblePrototypes in FillCompatiblePrototypes; a null list reads as empty, and the item can
 * be imported only when at least one compatible prototype exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public abstract class DriverCommandDetectedItem : DriverCommandCommissioningResult
    {
        public bool CanBeImported
        {
            get { return CompatiblePrototypes.Any(); }
        }

        public bool Import { get; set; }

        protected IEnumerable<Item> m_CompatiblePrototypes = null;

        public IEnumerable<Item> CompatiblePrototypes
        {
            get { return m_CompatiblePrototypes ?? Array.Empty<Item>(); }
        }

        protected Item m_SelectedPrototype = null;
        public Item SelectedPrototype
        {
            // With no explicit choice, the last compatible prototype is selected and cached. If
            // the list is empty, the field stays null and the default is looked up again on the
            // next read.
            get { return m_SelectedPrototype ?? (m_SelectedPrototype = CompatiblePrototypes.LastOrDefault()); }
            set { m_SelectedPrototype = value; }
        }

        public abstract void FillCompatiblePrototypes(bool useOnlyReleaseStatus);
    }
}
