/*
 * Receives context menu pop-up notifications and the chosen commands as strings.
 */
using System;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	public interface IJanusContextMenuHandler
	{
		void OnMenuPopUp(object sender, EventArgs e);
		void OnMenuCommand(object sender, string e);
	}
}
