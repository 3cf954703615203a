/*
 * View logic for the dialog that lists found UniPi modules. It takes its Result from the shared
 * detection result and exposes the modules, a selection, a hint and an error message as properties
 * that raise change notifications.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel.Messaging;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Defintions.Tasks.UniPi;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
  public class DetectUniPiFoundDialog : DialogLogicBase<DriverCommandCommissioningResult>
  {
    /// <summary>
    /// Each entry is cast with "as", so a detected module that is not a UniPiModule appears as
    /// null.
    /// </summary>
    public IEnumerable<UniPiModule> DetectedModules
    {
      get
      {
        return ( Result as DetectUniPiModulesResult ).DetectedModules.Select( x => x as UniPiModule );
      }
    }

    private UniPiModule m_SelectedModule;

    public UniPiModule SelectedModule
    {
      get
      {
        return m_SelectedModule;
      }

      set
      {
        DoPropertyChange( ref m_SelectedModule, nameof( SelectedModule ), value );
      }
    }

    /// <summary>
    /// HasResult is set at once, so the dialog counts as complete without any further input.
    /// </summary>
    public DetectUniPiFoundDialog( DetectUniPiModulesResult result )
    {
      Result = result;

      UpdateResult();
    }

    private void UpdateResult()
    {
      HasResult = true;
    }

    private string m_Hint;

    public string Hint
    {
      get
      {
        return m_Hint;
      }

      set
      {
        DoPropertyChange( ref m_Hint, nameof( Hint ), value );
      }
    }

    private string m_ErrorMessage;

    public string ErrorMessage
    {
      get
      {
        return m_ErrorMessage;
      }

      set
      {
        DoPropertyChange( ref m_ErrorMessage, nameof( ErrorMessage ), value );
      }
    }

  }
}
