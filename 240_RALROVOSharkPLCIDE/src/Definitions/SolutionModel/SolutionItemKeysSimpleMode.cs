/*
 * Declares one short string key, DataPointCouple, for solution items in simple mode, so that code
 * referring to this kind of item can share one constant instead of repeating the literal; its
 * value is "dpcouple".
 */
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public static class SolutionItemKeysSimpleMode
	{
		public const string DataPointCouple = "dpcouple";
	}
}
