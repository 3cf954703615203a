using System;
using c = System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net
{
  /// <summary>
  /// Interface to the converter between Net driver parameters and Net driver DLL.
  /// </summary>
  public interface INetDriverFactories
  {
    /// <summary>
    /// Creates empty communication parameters prepared for the Net driver serialization.
    /// </summary>
    /// <returns>Empty communication parameters</returns>
    RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ICommunicationParameters CreateEmptyCommParams();

    /// <summary>
    /// Creates empty driver parameters prepared for the Net driver serialization.
    /// </summary>
    /// <returns>Empty driver parameters</returns>
    IDriverParameters CreateEmptyDriverParams();

    /// <summary>
    /// Gets a new instance of the Net driver.
    /// </summary>
    /// <returns>New uninitialized instance of the Net driver</returns>
    IClientUpdatesDriver CreateDriver();
  }

  /// <summary>
  /// The pair of the creators of the Net driver parameters.
  /// </summary>
  internal class ParamsCreator : INetDriverFactories
  {
    public ParamsCreator(IClientUpdatesDriver driver)
    {
      m_Driver = driver;
    }

    /// <summary>
    /// Creates empty driver parameters prepared for the Net driver serialization.
    /// </summary>
    /// <returns>Empty driver parameters</returns>
    public IDriverParameters CreateEmptyDriverParams()
    {
      return m_Driver.CreateDriverParameters();
    }

    /// <summary>
    /// Creates empty communication parameters prepared for the Net driver serialization.
    /// </summary>
    /// <returns>Empty communication parameters</returns>
    public RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ICommunicationParameters CreateEmptyCommParams()
    {
      // The variable exists only so the driver can attach communication parameters to it. Those
      // parameters are the return value, and the variable is discarded afterwards.
      RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.DoubleCommunicationVariable strangeVariableReferrenceOnlyForConstantStructPacking = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.DoubleCommunicationVariable(String.Empty, String.Empty, RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess.ReadOnly, Double.NaN, Guid.Empty);
      m_Driver.CreateCommunicationParameters(strangeVariableReferrenceOnlyForConstantStructPacking);
      return strangeVariableReferrenceOnlyForConstantStructPacking.CommunicationParameters;
    }

    /// <summary>
    /// Gets a new instance of the Net driver.
    /// </summary>
    /// <returns>New uninitialized instance of the Net driver</returns>
    public IClientUpdatesDriver CreateDriver()
    {
      // the following way of creating the instance is silly. But this is intentedly because of the way
      // how the instances of the drivers are creater in the runtime.
      return Activator.CreateInstance(m_Driver.GetType()) as IClientUpdatesDriver;
    }


    private IDataUpdatingDriver m_Driver;
  }

  /// <summary>
  /// Holds the list of all net drivers.
  /// </summary>
  public static class NetDriverRegister
  {
    /// <summary>
    /// Adds the Net driver into the list of known drivers.
    /// </summary>
    /// <param name="driver">a Net driver</param>
    public static void RegisterNetDriver(IClientUpdatesDriver driver)
    {
      // A null driver is rejected before the lock is taken.
      if (driver == null) { throw new ArgumentNullException("driver"); }
      lock (m_Register)
      {
        // Registering the same GUID again replaces the earlier factories; the last registration is
        // kept.
        m_Register[driver.DriverGuid] = new ParamsCreator(driver);
      }
    }

    /// <summary>
    /// Gets the Net driver parameters creators of the given Net driver (given by its GUID).
    /// </summary>
    /// <param name="driverGuid">a driver GUID</param>
    /// <returns>Pair of Net driver parameters creators</returns>
    public static INetDriverFactories GetNetDriverFactories(Guid driverGuid)
    {
      INetDriverFactories result;
      // The dictionary is shared between threads, so every access happens under this lock.
      lock (m_Register)
      {
        m_Register.TryGetValue(driverGuid, out result);
      }
      // An unregistered GUID throws instead of returning null, so callers need no null check.
      if (result == null)
      {
        throw new ArgumentException("Unknown (or unregistered) driver.");
      }
      return result;
    }

    /// <summary>
    /// A dictionary of pairs of Net driver parameters creators for a given Net driver (driver guid is the key).
    /// </summary>
    static c::Dictionary<Guid, INetDriverFactories> m_Register = new c::Dictionary<Guid, INetDriverFactories>();
  }
}
