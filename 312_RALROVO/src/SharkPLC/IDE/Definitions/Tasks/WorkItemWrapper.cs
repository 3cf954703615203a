using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Wraps an thread dependent work item object instance so it can be worked on from more than one thread synchronously.
    /// </summary>
    public abstract class WorkItemWrapper
    {
        /// <summary>
        /// Locking object for thread synchronization when modifying the wrapped value and when executing code that uses it. 
        /// </summary>
        public readonly object Lock = new object ();

        /// <summary>
        /// Gets the value type.
        /// </summary>
        public abstract Type ValueType { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public abstract object ValueUncasted { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkItemWrapper"/> class.
        /// </summary>
        protected WorkItemWrapper ()
        {
        }
    }

    /// <summary>
    /// Wraps a thread dependent work item object instance so it can be worked on from more than one thread synchronously.
    /// </summary>
    public class WorkItemWrapper<T> : WorkItemWrapper
    {
        /// <summary>
        /// The value
        /// </summary>
        private T m_Value;

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public T Value { get { return m_Value; } }

        /// <summary>
        /// Gets the value type.
        /// </summary>
        /// <value>
        /// The value type.
        /// </value>
        public override Type ValueType { get { return typeof (T); } }
 
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value uncasted.
        /// </value>
        public override object ValueUncasted
        {
            // The getter boxes value types; the setter throws InvalidCastException when the value
            // is not a T, and a null value throws when T is a non-nullable value type.
            get { return m_Value; }
            set { m_Value = (T) value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkItemWrapper{T}"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public WorkItemWrapper (T value)
        {
            // Nothing here takes Lock. Callers are expected to hold Lock themselves around any
            // access that must be synchronized.
            m_Value = value;
        }
    }
}
