/*
 * Adds MoveInto to SynchronizationContext. MoveInto builds a SynchronizationActivityContext and
 * returns it after the using block has disposed it once.
 */
using RALROVO.ApplicationModel.Infrastructure;
using System.Threading;

namespace RALROVO.Core.Extensions
{
  public static class SynchronizationContextAsyncExtensions
  {
    public static SynchronizationActivityContext MoveInto( this SynchronizationContext syncContext )
    {
      using ( var context = new SynchronizationActivityContext() )
      {
        return context;
      }
    }
  }
}
