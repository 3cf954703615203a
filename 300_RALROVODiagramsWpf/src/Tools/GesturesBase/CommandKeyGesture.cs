using System;
using System.Windows;
using System.Windows.Input;

namespace RALROVO.Diagrams.Wpf.Tools.GesturesBase
{
	/// <summary>
	/// Gesture class that watches for the specified key gesture and then executes specified command 
	/// </summary>
	public class CommandKeyGesture : GestureToolBase
	{
		private KeyGesture m_KeyGesture;
		///<summary>Key gesture that is watched by this gesture</summary>
		public KeyGesture KeyGesture
		{
			get
			{
				return m_KeyGesture;
			}
		}

		private RoutedCommand m_Command;
		///<summary>Command that is executed when the <see cref="KeyGesture"/> occurs</summary>
		public RoutedCommand RoutedCommand
		{
			get
			{
				return m_Command;
			}
		}

		private object m_Parameter;
		///<summary>Command parameter</summary>
		public object Parameter
		{
			get
			{
				// A fixed parameter takes precedence over the getter, and the getter runs on every
				// read, so it may run twice: once for CanExecute and once for Execute.
				if (m_Parameter != null)
				{
					return m_Parameter;
				}
				if (m_ParameterGetter != null)
				{
					return m_ParameterGetter();
				}
				return null;
			}
		}

		private Func<object> m_ParameterGetter;
		/// <summary>
		/// Constructor
		/// </summary>
        /// <param name="keyGesture">Key gesture watched by this gesture</param>
        /// <param name="command">Command that will be executed</param>
		public CommandKeyGesture(KeyGesture keyGesture, RoutedCommand command)
		{
			this.m_Command = command;
			this.m_KeyGesture = keyGesture;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="keyGesture">Key gesture watched by this gesture</param>
		/// <param name="command"><see cref="RoutedCommand"/> that will be executed</param>
		/// <param name="parameter">Comand's parameter</param>
		public CommandKeyGesture(KeyGesture keyGesture, RoutedCommand command, object parameter)
			: this(keyGesture, command)
		{
			this.m_Parameter = parameter;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="keyGesture">Key gesture watched by this gesture</param>
		/// <param name="command"><see cref="RoutedCommand"/> that will be executed</param>
		/// <param name="parameterGetter">Function that produces the command's parameter</param>
		public CommandKeyGesture(KeyGesture keyGesture, RoutedCommand command, Func<object> parameterGetter)
			: this(keyGesture, command)
		{
			this.m_ParameterGetter = parameterGetter;
		}

		#region IGestureTool Members

        ///<inheritdoc/>
		public override void OnGeneralInput(RoutedEventArgs e)
		{
			base.OnGeneralInput(e);
			if (this.TestingPhase)
			{
				// because of MouseMove
				if (e is KeyEventArgs)
				{
					KeyEventArgs keyE = (KeyEventArgs)e;
					// Starts only if the keys match and the command can currently run on the
					// diagram component.
					this.CanStart = this.m_KeyGesture.Matches(null, keyE) && this.RoutedCommand.CanExecute(this.Parameter, Environment.DiagramComponent);
				}
			}
			else
			{
				if (this.StartingPhase)
				{
					// Runs once on the first input after the start phase begins, then stops.
					this.RoutedCommand.Execute(this.Parameter, Environment.DiagramComponent);
					this.HasStopped = true;
				}
			}
		}
		#endregion
	}
}
