/*
 * Contract for one kind of alarm channel: it creates and recognises its parameter objects,
 * supplies their editing view and builds the image section for a channel definition.
 */
using System;
using System.ComponentModel.Composition;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Views.ControllerEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
  /// <summary>
  /// InheritedExport makes every implementing class a composition export of this interface.
  /// </summary>
  [InheritedExport]
  public interface IAlarmChannelType
  {
    string DefinitionName { get; }
    AlarmChannelParameters CreateParameters();
    bool MatchWithParametersType(AlarmChannelParameters parameters);
    AlarmChannelParametersView GetView(AlarmChannelParameters parameters);
    AlarmChannelV4p CreateImageSection(
      AlarmsSectionV4p parent, AlarmChannelDefinition definition, Object deployTaskParameters
    );
  }
}
