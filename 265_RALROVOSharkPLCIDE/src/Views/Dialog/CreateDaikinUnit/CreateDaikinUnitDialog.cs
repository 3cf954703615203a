/*
 * Dialog logic for creating a Daikin network exchange unit. A DaikinUnitResult exists while the
 * typed address parses and at least one data point is ticked. The points are per-dialog clones of
 * a static prototype list, filtered by group and access mode, so ticks and chosen types carry into
 * the next dialog through the prototypes. OnPropertyChanged chains the address text, its validity
 * and the address byte, while each point's Import change recomputes the selection and the checkbox
 * state.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.Core;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.CreateDaikinUnit
{
  /// <summary>
  /// The parsed address and an array snapshot of the ticked points.
  /// </summary>
  public class DaikinUnitResult
  {
    public byte Address { get; set; }

    public DaikinDataPointView[] Imported { get; set; }
  }

  // Диалог создания единицы обмена по Daikin Network
  public class CreateDaikinUnitDialog : DialogLogicBase<DaikinUnitResult>
  {
    #region Members

    /// <summary>
    /// Static and shared by all dialogs, so each new dialog opens with the last address text that
    /// parsed.
    /// </summary>
    private static string m_LastValidAddress      = ItcVariableAddress.StringFromAddress(0);
    /// <summary>
    /// Never shown directly: matching ones are cloned per dialog, and the clones write Import and
    /// SelectedType back here.
    /// </summary>
    private static DaikinDataPointView[] m_Prototypes = new DaikinDataPointView[]
    {
      DaikinDataPointView.Create(ItcPropertyKind.MinSetPoint),
      DaikinDataPointView.Create(ItcPropertyKind.MaxSetPoint),
      DaikinDataPointView.Create(ItcStatusKind.OnOffControl),
      DaikinDataPointView.Create(ItcStatusKind.OperationMode),
      DaikinDataPointView.Create(ItcStatusKind.TemperatureSetpoint),
      DaikinDataPointView.Create(ItcStatusKind.FanSpeed),
      DaikinDataPointView.Create(ItcStatusKind.FanDirection),
      DaikinDataPointView.Create(ItcStatusKind.RoomTemperature),
      DaikinDataPointView.Create(ItcStatusKind.FilterSign),
      DaikinDataPointView.Create(ItcStatusKind.ThermoOn),
      DaikinDataPointView.Create(ItcStatusKind.Defrost),
      DaikinDataPointView.Create(ItcStatusKind.Error),
      DaikinDataPointView.Create(ItcStatusKind.MalfunctionCode),
      DaikinDataPointView.Create(ItcStatusKind.RemoteControlProhibition)
    };

    private IDisposable                  m_ImportSubscription = null;
    private ItcGroupType                 m_GroupType;
    private bool                         m_Writeable;

    private string        m_AddressString;
    private byte          m_Address          = 0;
    private bool          m_IsAddressValid   = false;
    
    private string        m_ErrorMessage;
    private string        m_HintMessage;

    /// <summary>
    /// Null is the indeterminate state, set when some but not all points are ticked.
    /// </summary>
    private bool?         m_ImportAll;
    private bool          m_PartialImport    = false;

    private List<DaikinDataPointView>    m_Selected         = new  List<DaikinDataPointView>();

    #endregion

    #region Properties

    // Отображаемый адрес Daikin сети
    public string AddressString
    {
      get { return m_AddressString; }
      set { DoPropertyChange(ref m_AddressString, nameof(AddressString), value); }
    }

    // Адрес Daikin Сети
    public byte Address
    {
      get { return m_Address; }
      set { DoPropertyChange(ref m_Address, nameof(Address), value); }
    }

    // принадлежность адреса допустимому диапазону адресов Daikin сети
    public bool IsAddressValid
    {
      get { return m_IsAddressValid; }
      set { DoPropertyChange(ref m_IsAddressValid, nameof(IsAddressValid), value); }
    }

    // текст ошибки
    public string ErrorMessage
    {
      get { return m_ErrorMessage; }
      set { DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value); }
    }

    // текст подсказок
    public string HintMessage
    {
      get { return m_HintMessage; }
      set { DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value); }
    }

    // состояние чек-бокса "Выбрать всё"
    public bool? ImportAll
    {
      get { return m_ImportAll; }
      set 
      {
        DoPropertyChange(ref m_ImportAll, nameof(ImportAll), value);

        // A null from cycling the tri-state box becomes true through a recursive set, which ticks
        // every point.
        if (value == null)
        {
          ImportAll = true;
          return;          
        }

        // Each change runs UpdateImportState, which writes m_ImportAll directly, so this setter is
        // not re-entered.
        foreach (var dp in ItcDataPoints)
          dp.Import = value.Value;
        
      }
    }

    // состояние "исключение в ограниченном наборе переменных"
    public bool PartialImport
    {
      get { return m_PartialImport; }
      set { DoPropertyChange(ref m_PartialImport, nameof(PartialImport), value); }
    }

    // исходный набор кандидатов, фильтруется
    public IObservableList<DaikinDataPointView> ItcDataPoints { get; set; }

    #endregion

    #region Ctor

    public CreateDaikinUnitDialog(ItcGroupType groupType, bool writeable)
    {
      // Created before AddressString is set below, since that assignment can reach UpdateNames,
      // which iterates this list.
      ItcDataPoints = new ObservableCollectionEx<DaikinDataPointView>();

      m_GroupType   = groupType;
      m_Writeable   = writeable;
      AddressString = m_LastValidAddress;

      InitViews();
      UpdateErrorMessage();
      // Run again because the clones made by InitViews did not exist when the address was first
      // applied.
      UpdateNames();
    }

    #endregion

    #region Overrides

    protected override void OnPropertyChanged(string propertyName)
    {
      base.OnPropertyChanged(propertyName);

      if (propertyName == nameof(AddressString))
      {
        byte address;

        // Validity is set before Address so the Address branch below already sees whether the new
        // text parsed.
        IsAddressValid = ItcVariableAddress.TryGetAddress(AddressString, out address);

        Address        = address;
      }
      
      if (propertyName == nameof(Address))
      {
        if (IsAddressValid)
        {
          // Normalizes the text to the StringFromAddress form and renames the points with the new
          // prefix.
          AddressString = ItcVariableAddress.StringFromAddress(Address);
          UpdateNames();
        }

        UpdateResult();
      }

      if (propertyName == nameof(IsAddressValid))
      {
        if (IsAddressValid)
        {
          m_LastValidAddress = AddressString;
        }

        UpdateErrorMessage();
        UpdateResult();
      }

      // When neither flag is set no point is ticked, so the error text must be rebuilt.
      if (propertyName == nameof(PartialImport) ||
          propertyName == nameof(ImportAll))
      {
        UpdateErrorMessage();
      }
    }

    /// <summary>
    /// Rebuilds the error text with one line per failed rule. An empty point list makes ImportAll
    /// true, so no selection error is shown even though no result is produced.
    /// </summary>
    private void UpdateErrorMessage()
    {
      var errorMessageBuffer = new StringBuilder();

      void appendError(StringBuilder buffer, String message)
      {
        if (buffer.Length > 0)
          buffer.AppendLine();

        errorMessageBuffer.Append(message);
      }

      if (!IsAddressValid)
      {
        appendError(errorMessageBuffer, SH.Format(GT._("Address must be in format: [1-2]:[1-4]-[00-15]")));
      }
      if (!PartialImport && !(ImportAll == true))
      {
        appendError(errorMessageBuffer, SH.Format(GT._("No values are selected")));
      }

      ErrorMessage = errorMessageBuffer.ToString();
    }

    #endregion

    #region Private and internal

    /// <summary>
    /// Drops the old handlers and clones each fitting prototype. It then subscribes to each clone's
    /// Import and syncs the checkbox state from the ticks the clones inherited.
    /// </summary>
    public void InitViews()
    {
      if (m_ImportSubscription != null)
      {
        m_ImportSubscription.Dispose();
        m_ImportSubscription = null;
      }

      ItcDataPoints.Clear();

      foreach (var prototype in m_Prototypes)
      {
        if (CanImportPrototype(prototype))
          ItcDataPoints.Add(prototype.Clone());
      }

      m_ImportSubscription = ItcDataPoints.Select(dp => dp.AddPropertyChangedHandler(_ => UpdateImportState(), nameof(dp.Import))).ToDisposable();
      
      UpdateImportState();
    }

    /// <summary>
    /// In write mode the Property group offers nothing and Status points must be writeable kinds;
    /// read mode takes the whole group.
    /// </summary>
    private bool CanImportPrototype(DaikinDataPointView prototype)
    {
      if (prototype.GroupType != m_GroupType)
        return false;

      if (m_Writeable)
      {
        switch (prototype.GroupType)
        {
          case ItcGroupType.Property:
            return false; /* нет прототипов для записи в группе Properties */
          case ItcGroupType.Status:
            return ItcHelpers.IsWriteable(prototype.StatusKind);
          default:
            throw new NotImplementedException($"Unknown group type {m_GroupType}");
        }
      }

      return true;
    }

    /// <summary>
    /// Keeps letters and digits, turns each whitespace after the first kept character into an
    /// underscore and drops the rest, so "Room temp." gives "Room_temp".
    /// </summary>
    private String GetDefaultName(DaikinDataPointView view)
    {
      string statusName;

      switch(m_GroupType)
      {
        case ItcGroupType.Property:
          statusName = view.PropertyKind.GetLocalized();
          break;
        case ItcGroupType.Status:
          statusName = view.StatusKind.GetLocalized();
          break;
        default:
          throw new NotImplementedException($"Unknown group type {m_GroupType}");
      }

      var builder = new StringBuilder();

      for (int i = 0; i < statusName.Length; i++)
      {
        if (char.IsLetterOrDigit(statusName[i]))
        {
          builder.Append(statusName[i]);
        }
        else if (builder.Length > 0 && char.IsWhiteSpace(statusName[i]))
        {
          builder.Append('_');
        }
      }

      return builder.ToString();
    }

    public void UpdateNames()
    {
      var  address = Address;
      // Bit 0x40 picks network 2 or 1, bits 0x30 give module 1 to 4, and the low nibble gives
      // point 0 to 15; 0x53 in a read-only dialog gives prefix R2_2_03.
      int  network = ((address & 0x40) == 0x40) ? 2 : 1; 
      int  module  = ((address & 0x30) >>   4) + 1;
      int  point   = ((address & 0x0F) >>   0);

      var  prefix  = String.Format("{0}{1}_{2}_{3:00}", (m_Writeable) ? ("W") : ("R"), network, module, point);

      foreach (var dataPoint in ItcDataPoints)
      {
        dataPoint.DataPointName = prefix + "_" + GetDefaultName(dataPoint);
      }
    }

    public void UpdateResult()
    {
      // Cleared unless the address parses and a point is ticked, so HasResult tracks both rules.
      if (IsAddressValid && m_Selected.Count > 0)
      {
        Result    = new DaikinUnitResult() {Address = Address, Imported = m_Selected.ToArray() };
        HasResult = true;
      }
      else
      {
        Result    = null;
        HasResult = false;
      }
    }

    private void UpdateImportState()
    {
      m_Selected.Clear();

      for (int i = 0; i < ItcDataPoints.Count; i++)
        if (ItcDataPoints[i].Import)
          m_Selected.Add(ItcDataPoints[i]);

      // With no points both flags are true and all wins, giving ImportAll true and PartialImport
      // false.
      var all    = m_Selected.Count == ItcDataPoints.Count;
      var single = m_Selected.Count == 0;

      // Written through DoPropertyChange, not the setters, so the ImportAll setter does not push
      // values back onto the points.
      DoPropertyChange(ref m_PartialImport, nameof(PartialImport), !single && !all);
      DoPropertyChange(ref m_ImportAll,     nameof(ImportAll),      all ? true : (single ? (bool?) false : null));

      UpdateResult();
    }

    protected override void OnDisposing()
    {
      // Releases the per-clone handlers that call back into this dialog.
      if (m_ImportSubscription != null)
      {
        m_ImportSubscription.Dispose();
        m_ImportSubscription = null;
      }

      base.OnDisposing();
    }

    #endregion
  }
}
