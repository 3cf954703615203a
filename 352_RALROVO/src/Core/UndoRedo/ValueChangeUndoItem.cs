namespace RALROVO.Core.UndoRedo
{
  /// <summary>
  /// Generic class based on UndoItem class.
  /// Implements common functionality for classes representing undo items for property value changes.
  /// </summary>
  /// <typeparam name="T">Type of objects, that are changed</typeparam>
  /// <typeparam name="Op">Enumeration type of operations applied to objects</typeparam>
  public abstract class ValueChangeUndoItem<T, Op> : UndoItem
    where Op : struct
  {
    private object m_NewValue;
    private object m_OldValue;
    private Op m_Operation;
    private T m_Target;

    /// <summary>
    /// Get the value after the change, that was done using Operation.
    /// </summary>
    public object NewValue
    {
      get { return m_NewValue; }
      protected set { m_NewValue = value; }
    }

    /// <summary>
    /// Get the value before the change, that was done using Operation.
    /// </summary>
    public object OldValue
    {
      get { return m_OldValue; }
      protected set { m_OldValue = value; }
    }

    /// <summary>
    /// Get the object, that was changed.
    /// </summary>
    public T Target
    {
      get { return m_Target; }
      protected set { m_Target = value; }
    }

    /// <summary>
    /// Get the operation, which made the change of a value.
    /// </summary>
    public Op Operation
    {
      get { return m_Operation; }
      protected set { m_Operation = value; }
    }

    /// <summary>
    /// Initializes a new instance of ValueChangeUndoItem class.
    /// </summary>
    public ValueChangeUndoItem(Op operation, T target, object newValue, object oldValue)
      : this(null, operation, target, newValue, oldValue)
    { }

    /// <summary>
    /// Initializes a new instance of ValueChangeUndoItem class.
    /// </summary>
    /// <param name="key">Indentifier, that is used to be associated with the change.</param>
    /// <param name="operation">Operation, causing of the change.</param>
    /// <param name="target">An object, that was changed.</param>
    /// <param name="newValue">New property value of the object.</param>
    /// <param name="oldValue">Old property value of the object.</param>
    public ValueChangeUndoItem(object key, Op operation, T target, object newValue, object oldValue)
      : base(key)
    {
      NewValue = newValue;
      OldValue = oldValue;
      Operation = operation;
      Target = target;
    }

    public override string ToString()
    {
      return string.Format("old value: {0}\nnew value: {1}", OldValue, NewValue);
    }
  }
}
