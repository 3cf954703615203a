/*
 * Holds a controller XML element and two link-parsing delegates so that code running under this
 * activity context can find it through Current. That code can then turn an XML element or a string
 * id into an HmiLinkBase resolved against the same controller.
 */
using System;
using System.Xml.Linq;

using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class OverrideHmiLinkImportContext : ActivityContextBase
    {
        public OverrideHmiLinkImportContext(XElement controllerElement, Func<XElement, XElement, HmiLinkBase> parseLinkFromXml,
            Func<XElement, string, HmiLinkBase> parseLinkFromString)
        {
            m_ParseLinkFromXml = parseLinkFromXml;
            m_ParseLinkFromString = parseLinkFromString;
            m_ControllerElement = controllerElement;
        }

        public override bool ExtendsLifetime => false;

        /// <summary>
        /// Nothing to release: the context only keeps references to the delegates and the element.
        /// </summary>
        protected override void DisposeCore() { }

        public static OverrideHmiLinkImportContext Current => ActivityContext.GetCurrent<OverrideHmiLinkImportContext>();

        public HmiLinkBase ParseLink(XElement element)
        {
            // Both overloads pass the stored controller element as the first argument, so callers
            // supply only the link's own element or id.
            return m_ParseLinkFromXml(m_ControllerElement, element);
        }

        public HmiLinkBase ParseLink(string sId)
        {
            return m_ParseLinkFromString(m_ControllerElement, sId);
        }

        private readonly Func<XElement, XElement, HmiLinkBase> m_ParseLinkFromXml;
        private readonly Func<XElement, string, HmiLinkBase> m_ParseLinkFromString;
        private readonly XElement m_ControllerElement;
    }
}
