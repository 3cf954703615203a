/*
 * Adapts a ReadElement.UpdateCallBack delegate to IDataPointSink: Update passes each read element
 * and its error flag straight to the delegate, CommunicationAllowed always answers true, and
 * WrittenToDevice does nothing.
 */
using System;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
	[Obsolete("Je to tu kvuli zpetne kompatibilite s UpdateCallback")]
	internal class DefaultUpdateCallbackWrapper : IDataPointSink
	{
		readonly ReadElement.UpdateCallBack m_CallBack;
		public DefaultUpdateCallbackWrapper(ReadElement.UpdateCallBack callback)
		{
			m_CallBack = callback ?? throw new ArgumentNullException("callback");
		}
		public bool CommunicationAllowed() { return true; }
		public void Update(ReadElement readElement, bool commError)
		{
			m_CallBack(readElement, commError);
		}
		public void WrittenToDevice() { }
	}
}
