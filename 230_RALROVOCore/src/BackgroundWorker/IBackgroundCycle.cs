using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.BackgroundWorker
{
  /// <summary>
  /// Service periodicky spousti cyklus.
  /// </summary>
  public interface IBackgroundCycle
  {
    /// <summary>
    /// Funkce je vyvolana v cyklu. Implementace provadi jednu iteraci.
    /// </summary>
    /// <param name="cancellationToken">
    /// Implementace MUSI reagovat na zruseni v cancellationToken (napr. pokud v ni je nejaky cyklus, ocekava se, ze se zrusi )
    /// </param>
    Task ProcessCycleAsync(CancellationToken cancellationToken);
  }
}
