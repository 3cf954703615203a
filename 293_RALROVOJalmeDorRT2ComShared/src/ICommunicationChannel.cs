using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
  /// <summary>
  /// Interface pro vsechny druhy komunikačních kanálů.
  /// </summary>
  public interface ICommunicationChannel : IRalrovoSerializable
  {
    /// <summary>
    /// Vrací informaci o daném kanálu. 
    /// Možnost klíčů:
    /// ReferencedAddress - [string] - Cesta k souboru/zařízení vědomého... Typické pro Modbus RTU.
    /// </summary>
    /// <param name="key">Název požadovane informace.</param>
    object GetSpecificInfo(string key);

    /// <summary>
    /// Inicializuje kanál.
    /// </summary>
    void Init();

    /// <summary>
    /// Destruuje kanál.
    /// </summary>
    void Destroy();
  }
}
