/*
 * Defines the abstract write element that sends values through the async driver's write queue,
 * plus an adapter that turns a legacy written-to-device delegate into an IDataPointSink. The
 * element must receive its driver through Init before QueueWriteElement is used; the queue call
 * forwards the conversion context, the element itself, the value and an optional timestamp to the
 * driver.
 */
using System;
using RALROVO.Core.License;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
  /// <summary>
  /// Reprezentuje jednotlivý komunikační prvek, který slouží k zápisu hodnoty.
  /// </summary>
  public abstract class WriteElement : CommElementBase
  {
    protected static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

    internal AsyncDriverBase m_BaseDriver;

    protected WriteElement()
    {
    }

    /// <summary>
    /// parentDevice is ignored in the base class; note the argument order differs from
    /// ReadElement.Init, which takes the driver first.
    /// </summary>
    public virtual void Init(object parentDevice, AsyncDriverBase baseDriver)
    {
      m_BaseDriver = baseDriver;
    }


    [Obsolete("Pouzivat verzi s timestamp parametrem")]
    public void QueueWriteElement(IConversionContext conversionContext, object value)
    {
      // The legacy overload queues the value with no timestamp.
      QueueWriteElement(conversionContext, value, null);
    }
    public void QueueWriteElement(IConversionContext conversionContext, object value, DateTime? timestamp)
    {
      // Throws when Init has not supplied a driver.
      if (m_BaseDriver == null)
      {
        throw new ArgumentNullException(nameof(m_BaseDriver));
      }
      
      m_BaseDriver.QueueWriteElement(conversionContext, this, value, timestamp);
    }


    /// <summary>
    /// Registers the delegate wrapped as a sink, so it is called alongside any other sinks on
    /// WrittenToDevice.
    /// </summary>
    public void AddOnWrittenToDeviceCallback(OnWrittenToDeviceCallback callback)
    {
      AddDataPointSink(new DefaultOnWrittenWrapper(callback));
    }

    [Obsolete("Use ClearDataPointSinks")]
    public void ClearUpdateCallbacks()
    {
      ClearDataPointSinks();
    }
    
    public override string DefaultName
    {
      get { return "we"; }
    }
  }

  [Obsolete("Je to tu kvuli zpetne kompatibilite s UpdateCallback")]
  internal class DefaultOnWrittenWrapper : IDataPointSink
  {
    private readonly OnWrittenToDeviceCallback m_CallBack;


    public DefaultOnWrittenWrapper(OnWrittenToDeviceCallback callback)
    {
      // A null delegate is rejected here, so WrittenToDevice can invoke it without checking.
      m_CallBack = callback ?? throw new ArgumentNullException(nameof(callback));
    }

    /// <summary>
    /// Always returns true, so the wrapper never turns down write notifications.
    /// </summary>
    public bool CommunicationAllowed()
    {
      return true;
    }

    /// <summary>
    /// Read updates are ignored; this wrapper handles only write confirmations.
    /// </summary>
    public void Update(ReadElement readElement, bool commError)
    {
      // do nothing.
    }

    public void WrittenToDevice()
    {
      m_CallBack();
    }
  }
}
