/*
 * Holds one immutable sample: the variable identity, the timestamp given at construction and the
 * value; [Serializable] lets BinaryFormatter store it inside the batches FileDataBuffer writes.
 */
namespace RALROVO.AlvoTix.Engine.TorsaRixAccess
{
  using System;

  [Serializable]
  public class ValueItem
  {    
    public ValueID Id
    {
      get { return mId; }
    }

    public DateTime TimeStamp
    {
      get { return mUtcTimeStamp; }
    }

    public object Value
    { 
      get { return mValue; }
    }

    public ValueItem(ValueID id, DateTime utcTimeStamp, object val)
    {
      mId = id;
      mUtcTimeStamp = utcTimeStamp;
      mValue = val;
    }

    // members
    private ValueID mId;
    private object mValue;
    private DateTime mUtcTimeStamp;    
  }
}
