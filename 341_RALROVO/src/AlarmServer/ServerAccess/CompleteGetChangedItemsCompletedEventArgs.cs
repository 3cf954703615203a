using System;
using System.ComponentModel;

namespace RALROVO.AlarmServer.ServerAccess
{
    #region Generic completed event handlers

    /// <summary>
    /// Base class for access result full download
    /// </summary>
    public class CompleteGetChangedItemsCompletedEventArgs<T> : AsyncCompletedEventArgs
    {

        /// <summary>
        /// The array is stored as given, not copied, so it may be null or shared with the caller
        /// that created these arguments.
        /// </summary>
        private T[] m_Result;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="result"></param>
        /// <param name="exception"></param>
        /// <param name="cancelled"></param>
        /// <param name="userState"></param>
        public CompleteGetChangedItemsCompletedEventArgs(T[] result, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.m_Result = result;
        }

        /// <summary>
        /// Retrieve the result of the asynchronous request
        /// </summary>
        public T[] Result { get { return this.m_Result; } }

    }

    #endregion
}
