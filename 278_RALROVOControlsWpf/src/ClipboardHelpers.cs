/*
 * Wraps each WPF Clipboard call so that a COMException, which is raised when the clipboard cannot
 * be opened, is retried once after yielding the thread. A second COMException is swallowed: the
 * setters then do nothing and the getters return null. Exceptions of other types reach the caller.
 */
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace RALROVO.Controls.Wpf
{
	/// <summary>
	/// https://stackoverflow.com/questions/68666/clipbrd-e-cant-open-error-when-setting-the-clipboard-from-net/372969#372969
	/// </summary>
	public class ClipboardHelpers
	{
		public static void SetData(string format, object data)
		{
			try
			{
				Clipboard.SetData(format, data);
			}
			catch (COMException)
			{
				// Sleep(0) only yields the rest of the time slice to other ready threads; there is
				// no fixed delay before the retry.
				Thread.Sleep(0);
				try
				{
					Clipboard.SetData(format, data);
				}
				catch (COMException) { }
			}
		}

		public static void SetDataObject(object data, bool copy = false)
		{
			try
			{
				Clipboard.SetDataObject(data, copy);
			}
			catch (COMException)
			{
				Thread.Sleep(0);
				try
				{
					Clipboard.SetDataObject(data, copy);
				}
				catch (COMException) { }
			}
		}

		public static void SetText(string text, TextDataFormat format = TextDataFormat.UnicodeText)
		{
			try
			{
				Clipboard.SetText(text, format);
			}
			catch (COMException)
			{
				Thread.Sleep(0);
				try
				{
					Clipboard.SetText(text, format);
				}
				catch (COMException) { }
			}
		}

		public static object GetData(string format)
		{
			object result = null;
			try
			{
				result = Clipboard.GetData(format);
			}
			catch (COMException)
			{
				Thread.Sleep(0);
				try
				{
					result = Clipboard.GetData(format);
				}
				catch (COMException) { }
			}
			// Null here can mean the format is absent or that both attempts failed; callers cannot
			// tell which.
			return result;
		}

		public static IDataObject GetDataObject()
		{
			IDataObject result = null;
			try
			{
				result = Clipboard.GetDataObject();
			}
			catch (COMException)
			{
				Thread.Sleep(0);
				try
				{
					result = Clipboard.GetDataObject();
				}
				catch (COMException) { }
			}
			return result;
		}

		public static string GetText(TextDataFormat format = TextDataFormat.UnicodeText)
		{
			string result = null;
			try
			{
				result = Clipboard.GetText(format);
			}
			catch (COMException)
			{
				Thread.Sleep(0);
				try
				{
					result = Clipboard.GetText(format);
				}
				catch (COMException) { }
			}
			// Null comes back only when both attempts failed; WPF returns an empty string when
			// there is simply no text in the format.
			return result;
		}

		public static void Clear()
		{
			try
			{
				Clipboard.Clear();
			}
			catch (COMException)
			{
				Thread.Sleep(0);
				try
				{
					Clipboard.Clear();
				}
				catch (COMException) { }
			}
		}
	}
}
