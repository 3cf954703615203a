/*
 * Runs when the module is initialized. It fills the XML serializer's identification table for
 * abstract objects, then registers a DaikinITc driver section creator with the executable image's
 * section factory.
 */
using RALROVO.Core;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc;

namespace RALROVO.SharkPLC.IDE.Definitions
{
      class Module : ApplicationModel.Infrastructure.IModule
      {
        #region IModule members

        public void Initialize()
        {
          // заполняем таблицу идентификации абстрактных объектов для сериализации
          RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

          // регистрируем создатель секции драйвера DaikinITc
          SharkExecutableImage.SectionFactory.RegisterCreator(new DaikinItcDriverSectionCreator(null));
        }

        #endregion
      }
}
