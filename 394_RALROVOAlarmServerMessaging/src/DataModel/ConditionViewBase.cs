/*
 * Wrapper view for a condition node that exposes the node's successors as child Items and a
 * readable Name built from the node's type and settings.
 */
using System;
using System.Collections;
using RALROVO.DataModel.WrapperViews;




namespace RALROVO.AlarmServer.Messaging.DataModel 
{
  public class ConditionViewBase : WrapperViewBase, ICollectionView
  {
    private string m_Name;


    #region Public properties

    public string Name
    {
      get { return m_Name; }
      private set
      {
        m_Name = value;
        RaisePropertyChanged("Name");
      }
    }

    #endregion


    public ConditionViewBase(ConditionModel model) : base(model)
    {
      Items = model.Successors;
      // Called once with an empty property name, so Name is set before any change notification
      // arrives.
      OnWrappedItemPropertyChanged(string.Empty);
    }


    /// <summary>
    /// Name is rebuilt whichever property changed. For example, a TimeElapsed node shows "elapsed
    /// time is " followed by its Delay. A node type not listed here keeps its previous Name.
    /// </summary>
    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      if (WrappedItem is AndConditionModel) Name = "and";
      else if (WrappedItem is OrConditionModel) Name = "or";
      else if (WrappedItem is NotConditionModel) Name = "not";
      else if (WrappedItem is SimpleDateTimeConditionModel) Name = "time is in <" + ((SimpleDateTimeConditionModel)WrappedItem).FromTime.ToString() + ", "
        + ((SimpleDateTimeConditionModel)WrappedItem).ToTime.ToString() + "> and is " + ((SimpleDateTimeConditionModel)WrappedItem).DayOfWeek.ToString();
      else if (WrappedItem is TrueConditionModel) Name = "true";
      else if (WrappedItem is SourceNotEmptyConditionModel) Name = "source [" + ((SourceNotEmptyConditionModel)WrappedItem).TreeId + ", " + ((SourceNotEmptyConditionModel)WrappedItem).Path + "] is not empty";
      else if (WrappedItem is TimeElapsedConditionModel) Name = "elapsed time is " + ((TimeElapsedConditionModel)WrappedItem).Delay.ToString();
    }


    #region ICollectionView Members

    public IEnumerable Items { get; protected set; }
    #endregion
  }
}
