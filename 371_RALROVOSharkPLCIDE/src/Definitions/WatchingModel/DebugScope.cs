/*
 * Describes where a debugged controller stands: controller, variable scope, code unit, line, task
 * and execution address, all optional except the controller. One factory builds a reduced scope
 * from controller and variable scope only; the other copies the first stack entry of an
 * interrupted task. Equality and hashing cover controller, scope, code unit, task and line but not
 * the execution address, and ToString renders the location for display.
 */
#pragma warning disable 659 //overrides GetHashCode but does not override Equals
#pragma warning disable 660 //defines == or != operator but does not override Equals(object o)

namespace RALROVO.SharkPLC.IDE.Definitions.WatchingModel
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using ApplicationModel.Infrastructure.Document;
	using ApplicationModel.ActivityLogging;
	using ApplicationModel.Lookup;

	using Core.Extensions;

	using ControllerStateModel;
	using CodeModel;
	using SolutionModel;

	public class DebugScope : IEquatable<DebugScope>
	{
		/// <summary>
		/// Dereferences ControllerRef with no null check, unlike Scope, which yields null when
		/// ScopeRef is null.
		/// </summary>
		public Item Controller => ControllerRef.Element;

		public VariableModel Scope => ScopeRef?.Element;

		public ItemReference ControllerRef { get; private set; }
		public VariableModelReference ScopeRef { get; private set; }
		public ItemReference CodeUnitRef { get; private set; }
		public int? Line { get; private set; }
		public uint? ExecUid { get; private set; }
		public uint? ExecOffset { get; private set; }
		public int? TaskNumber { get; private set; }

		public static DebugScope Create(ItemReference ctrl, VariableModelReference scope)
			=> new DebugScope(){ControllerRef = ctrl, ScopeRef = scope};

		public static DebugScope Create(TaskStateModel task, InterruptedStateModel interruption)
		{
			// Reads index 0, so the interruption's stack must hold at least one entry.
			var stackEntry = interruption.Stack[0];

			return new DebugScope()
			{
				ControllerRef = task.Controller.GetRef()
				,ScopeRef = stackEntry.Scope
				,Line = stackEntry.Line
				,ExecUid = stackEntry.ExecUid
				,ExecOffset = stackEntry.ExecOffset
				,CodeUnitRef = stackEntry.CodeUnit
				,TaskNumber = task.TaskNumber
			};
		}

		DebugScope() 
		{ }

		public override bool Equals(object obj)
		{
			return Equals(obj as DebugScope);
		}

		public override int GetHashCode()
		{
			// ExecUid and ExecOffset are neither hashed nor compared in Equals, so scopes that are
			// equal by Equals hash the same even if their addresses differ.
			return ControllerRef.GetHashCode()
				^ (ScopeRef == null ? 0 : ScopeRef.GetHashCode())
				^ Line.GetHashCode()
				^ (CodeUnitRef == null ? 0 : CodeUnitRef.GetHashCode())
				^ TaskNumber.GetHashCode();
		}

		public override string ToString()
		{
			// A task name can be looked up only when the controller reference resolves and a task
			// number is set. Reduced scopes have no task number, so they take the shorter form.
			if (ControllerRef.IsResolved && TaskNumber.HasValue)
			{
				// Matches the task definition whose Id equals TaskNumber; if none matches, the
				// name shows as "??".
				var task = Controller.Get(ControllerProperties.TaskDefinition).FirstOrDefault(t=>t.Id == TaskNumber.Value);
				var taskName = task != null ? task.Name : "??";
				var scopeName = Scope == null ? "??" : Scope.FullPath;
				var cuName = CodeUnitRef == null ? "??" : CodeUnitRef.ToString();
				return $"{taskName} at {cuName}:{Line}, v {scopeName}";
			}
			else
			{
				var scopeName = Scope == null ? "??" : Scope.FullPath;
				var cuName = CodeUnitRef == null ? "??" : CodeUnitRef.ToString();
				return $"at {cuName}:{Line}, v {scopeName}";
			}
		}
		
		public bool Equals(DebugScope other)
		{
			// Nullable Line and TaskNumber compare equal when both are null, so two reduced scopes
			// with the same controller and scope are equal.
			return ReferenceEquals(other, this) || !ReferenceEquals(other, null) 
				&& EqualityComparer<VariableModelReference>.Default.Equals(other.ScopeRef, ScopeRef)
				&& EqualityComparer<ItemReference>.Default.Equals(other.ControllerRef, ControllerRef)
				&& EqualityComparer<ItemReference>.Default.Equals(other.CodeUnitRef, CodeUnitRef)
				&& EqualityComparer<int?>.Default.Equals(other.TaskNumber, TaskNumber)
				&& EqualityComparer<int?>.Default.Equals(other.Line, Line);
		}
	}
}
