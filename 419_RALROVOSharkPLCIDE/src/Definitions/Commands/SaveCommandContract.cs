/*
 * Holds per-command-context state for saving: the solution item, the items to save, and overridden
 * definition stream paths keyed by item, all in one dictionary in the context workspace. During a
 * SaveAs command, GetDefinitionStreamPath computes new paths for the items to save from their
 * parents' directories and caches them. Outside SaveAs, it returns the path stored on the item.
 * With no current context, reads return defaults and writes are dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using static RALROVO.ApplicationModel.Infrastructure.RC;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;

using BaseCommands = RALROVO.ApplicationModel.Definitions.Commands.BaseCommands;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	public static class SaveCommandContract
	{
		#region WorkspaceKey
		private const string WorkspaceKey = "SaveCommandContract.Targets";

		private static readonly object DefaultKey = new object();


		#endregion WorkspaceKey

		#region Solution

		public static Item Solution
		{
			get { return TryGetResult<Item>( CommandContext.Current, "solution" ); }
			set { TrySetResult( CommandContext.Current, "solution", value ); }
		}

		#endregion Solution

		#region ItemsToSave

		public static Item[] ItemsToSave
		{
			get { return TryGetResult<Item[]>( CommandContext.Current, "itemsToSave" ); }
			set { TrySetResult( CommandContext.Current, "itemsToSave", value ); }
		}

		#endregion ItemsToSave

		#region DefinitionStreamPath

		public static string GetDefinitionStreamPath( Item item )
		{
			// The innermost running command must be SaveAs; any other command, or no context at
			// all, gets the path stored on the item.
			if( CommandContext.Current == null || CommandContext.CurrentInnermost.Command != BaseCommands.SaveAs )
			{ return ItemProperties.DefinitionStreamPathProperty.Get( item ); }

			if( Array.IndexOf( ItemsToSave, item ) < 0 )
			{ return ItemProperties.DefinitionStreamPathProperty.Get( item ); }

			if( !ItemProperties.DefinitionStreamPathProperty.IsDefinedFor( item ) )
			{ throw new ArgumentException(); }

			// A root item keeps its stored path unless one was set for it in this context.
			if( item.Parent == null )
			{ return TryGetResult( CommandContext.Current, item, ItemProperties.DefinitionStreamPathProperty.Get( item ) ); }

			string result = TryGetResult<string>( CommandContext.Current, item );

			// The path is computed once and then cached. The parent's directory comes from its
			// nearest definition item, whose path is itself resolved through this method, so paths
			// build from the root down. For example, a parent directory "Sol", the item name
			// "Motor" and a rule result "Motor.def" combine to "Sol\Motor\Motor.def".
			if( result == null )
			{
				result = Path.Combine( GetNearestDefinitionStreamDirectory( item.Parent ), item.GetName(), SolutionRules.DetermineDefinitionPath( item ) );
				SetDefinitionStreamPath( item, result );
			}

			return result;
		}

		public static string GetDefinitionStreamDirectory( Item item )
		{ return Path.GetDirectoryName( GetDefinitionStreamPath( item ) ); }

		public static string GetNearestDefinitionStreamDirectory( object o )
		{ return GetDefinitionStreamDirectory( ItemProperties.NearestDefinitionProperty.Get( o ) ); }

		public static void SetDefinitionStreamPath( object o, string newvalue )
		{ TrySetResult( CommandContext.Current, o, newvalue ); }

		public static void ResetDefinitionStreamPaths()
		{
			if( CommandContext.Current == null )
			{ return; }

			// Solution and ItemsToSave are read before Clear and written back after it, so only
			// the cached paths are dropped.
			Dictionary<object, object> dict = GetDictionary( CommandContext.Current );
			Item[] itemsToSave = ItemsToSave;
			Item solution = Solution;
			dict.Clear();
			Solution = solution;
			ItemsToSave = itemsToSave;
		}
		#endregion DefinitionStreamPath

		#region Generic

		private static T TryGetResult<T>( CommandContext cc, object key, T defaultResult = default(T))
		{
			if( cc == null )
			{ return defaultResult; }

			object result;

			if( GetDictionary( cc ).TryGetValue( key, out result ) )
			{ return (T)result; }

			return defaultResult;
		}

		/// <summary>
		/// Overwrites any existing value for the key.
		/// </summary>
		private static void TrySetResult<T>( CommandContext cc, object key, T result )
		{
			if( cc == null )
			{ return; }

			GetDictionary( cc )[key] = result;
		}

		private static Dictionary<object, object> GetDictionary( CommandContext cc )
		{ return (Dictionary<object, object>)cc.Workspace.GetCreate( WorkspaceKey, () => new Dictionary<object, object>() ); }

		#endregion Generic

		#region Rendezvous

		public static readonly Rendezvous MainDialogUserInput = RC.Get( "MainDialogUserInput" );

		public static readonly Rendezvous UserInputFinished = RC.Get( "UserInputFinished" );

		public static readonly Rendezvous NewDefinitionPathsComputed = RC.Get( "NewDefinitionPathsComputed" );

		#endregion Rendezvous
	}
}
