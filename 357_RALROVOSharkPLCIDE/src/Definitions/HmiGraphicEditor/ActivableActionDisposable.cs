using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	/// <summary>
	/// Runs the callback at most once, when Dispose calls have balanced the initial holder plus
	/// every Capture, e.g. two Captures need three Dispose calls.
	/// </summary>
	public class ActivableActionDisposable : IDisposable
	{
		Action m_DisposeCallback;
		int m_CaptureCount = 0;

		public ActivableActionDisposable(Action disposeCallback) 
		{
			m_DisposeCallback = disposeCallback;
		}

		public void Capture()
        {
			m_CaptureCount++;
        }

		public void Dispose()
		{//if it was captured multiple times we need to release all captures before we really
		 //dispose the object
			m_CaptureCount--;
			if (m_CaptureCount <= 0 && m_DisposeCallback != null)
			{
				m_DisposeCallback();
				m_DisposeCallback = null;
			}
		}
	}
}
