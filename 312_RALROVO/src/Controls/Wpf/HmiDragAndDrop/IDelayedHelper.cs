/*
 * Shared shape of delayed drag helpers: StartTimer arms a delay at a point, and ResetTimer reacts
 * to later moves.
 */
using System.Windows;

namespace RALROVO.Controls.Wpf.HmiDragAndDrop
{
	public interface IDelayedHelper
	{
		void StartTimer(Point point);
		void ResetTimer(Point point);
	}
}
