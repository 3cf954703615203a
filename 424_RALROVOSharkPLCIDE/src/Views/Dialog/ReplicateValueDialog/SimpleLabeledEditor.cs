/*
 * Pairs a label text with an editor view model. Disposing it does not dispose the editor directly
 * but hands the editor to DisposeCallback, so whoever builds the pair decides how the editor is
 * cleaned up.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;


using RALROVO.Core.Collections;

using RALROVO.Core.Gettext;

using RALROVO.Core.Extensions;
using static RALROVO.Core.Extensions.Collections;

using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;

using System.Xml.Serialization;
using JetBrains.Annotations;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ReplicateValueDialog
{
    internal sealed class SimpleLabeledEditor : ILabeledEditor
    {
        public string Label { get; set; }

        public IViewModel Editor { get; set; }

        public Action<IViewModel> DisposeCallback { get; set; }

        /// <summary>
        /// With no callback set this does nothing. Each call invokes the callback again, so a
        /// second Dispose repeats the cleanup.
        /// </summary>
        public void Dispose()
        {
            DisposeCallback?.Invoke(Editor);
        }
    }
}
