using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DataPoints;

namespace RALROVO.SCADA.Data.BasicDPCores
{
  /// <summary>
  /// <see cref="DPCoreDescription"/> for the <see cref="DiscreteOutput"/>.
  /// </summary>
  /// <seealso cref="RALROVO.SCADA.Shared.Plugins.DataPoints.DPCoreDescription" />
  public class DiscreteOutputDescription : DPCoreDescription
  {
    /// <summary>
    /// Creates a discrete output description.
    /// </summary>
    public DiscreteOutputDescription() : base("Discrete output")
    {
    }

    /// <summary>
    /// Creates an instance of a data point core implementation.
    /// </summary>
    /// <param name="creationParameters">Additional parameters supplied to create a data point core.</param>
    public override DPCore CreateInstance(params Object[] creationParameters)
    {
      // The first creation parameter is expected to be the parent data point. If it is some other
      // type, the core is built with a null parent.
      return new DiscreteOutput(creationParameters[0] as DataPoint);
    }
  }
}
