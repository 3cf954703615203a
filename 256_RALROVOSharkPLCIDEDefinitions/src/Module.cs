/*
 * On module start, fills the XML serializer's table of abstract object identifications and
 * registers a Hauser driver section creator with the executable image's section factory.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.Hauser;

namespace RALROVO.SharkPLC.IDE.Definitions
{
  internal class Module : IModule
  {
    #region Implementation of IModule

    public void Initialize()
    {
      RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
      SharkExecutableImage.SectionFactory.RegisterCreator(new HauserDriverSectionCreator(null));
    }

    #endregion
  }
}
