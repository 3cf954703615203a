/*
 * Shows one child view at a time, chosen by a string state id; each state change builds a fresh
 * view through that state's factory and publishes it as View.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Elements
{
  public sealed class LiveSwitchView : HmiElementView<Switch>
  {
    public struct SwitchState
    {
      public string                                      StateId     { get; set; }
      public Func<IHmiElementView>     ViewFactory { get; set; }
    }

    private readonly Dictionary<string, SwitchState>    m_States;
    private readonly string                             m_UnknownValueState;

    private string                 m_State;
    private IHmiElementView m_View;


    public LiveSwitchView(IEnumerable<SwitchState> states, string unknownValueState, string defaultState)
      : base(new Switch())
    {
      // Without a default, the first state's id is used, and the unknown-value state then falls
      // back to that default.
      if(defaultState == null)
        defaultState = states.FirstOrDefault().StateId;
      m_States = states.ToDictionary(s => s.StateId);
      m_UnknownValueState = unknownValueState ?? defaultState;

      // Execute first state manually
      UpdateState(defaultState);
    }

    public IHmiElementView View
    {
      get { return m_View; }
      set { ChangeProperty(ref m_View, value); }
    }

    public string State
    {
      get { return m_State; }
      set
      {
        if (ChangeProperty(ref m_State, value))
        {
            UpdateState(value);
        }
      }
    }


    /// <summary>
    /// An id with no entry uses the unknown-value state's factory but keeps the requested id in
    /// State; if that fallback has no entry either, View becomes null.
    /// </summary>
    private void UpdateState(string value)
    {
      if (value == null || !m_States.TryGetValue(value, out SwitchState stateSelected))
      {
        if (m_UnknownValueState != null)
          m_States.TryGetValue(m_UnknownValueState, out stateSelected);
        else
          stateSelected = new SwitchState();
      }
      // Written directly, so the constructor's first call raises no change for State.
      m_State = value;
      View = stateSelected.ViewFactory?.Invoke();
    }
  }
}
