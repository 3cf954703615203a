/*
 * Base class for parameter objects that can be cloned, serialized and watched for changes. The
 * explicit IRalrovoSerializable members forward to the protected ReadFrom and WriteTo hooks, which
 * subclasses override. Setters use DoPropertyChange, which assigns the value and raises
 * PropertyChanged followed by the OnPropertyChanged hook. Clone makes a memberwise copy, drops the
 * copied subscribers, and then passes the original and the copy to Factory.DeepInto.
 */
using System;
using System.ComponentModel;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public abstract class Parameters : ICloneable, IExposedChangedNotificationMethod, IRalrovoSerializable, IPropertyGridChildTarget, INotifyPropertyChanged
    {
        private PropertyChangedEventHandler m_Handler;

        private static Factory m_Factory = Factory.Current;


        #region ICloneable


        public virtual object Clone()
        {
            var x = (Parameters)MemberwiseClone();
            // Without this, the copy would notify the original's listeners, since MemberwiseClone
            // copies the delegate field.
            x.m_Handler = null;
            m_Factory.DeepInto(this, x);
            return x;
        }

        #endregion


        #region serialization logic


        string IRalrovoSerializable.DefaultName
        {
            get
            {
                return "parameters";
            }
        }

        void IRalrovoSerializable.ReadFrom(IReader reader)
        {
            this.ReadFrom(reader);
        }

        System.Guid IRalrovoSerializable.TypeId
        {
            get
            {
                // Taken from the SerializationGuidAttribute of the runtime type, so each subclass
                // gets its own id.
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        void IRalrovoSerializable.WriteTo(IWriter writer)
        {
            this.WriteTo(writer);
        }

        #endregion


        #region intialization


        /// <summary>
        /// Slúži na inicializáciu/reinicializáciu private/internal poľov do draftového stavu (serialized detached item).
        /// To aby serialization deserializačne nemusel volať defaultný konštruktor.
        /// </summary>
        /// <param name="reader"></param>
        protected virtual void ReadFrom(IReader reader)
        {
        }

        /// <summary>
        /// Serializácia (zápis) stavu do daného prúdu
        /// </summary>
        /// <param name="writer"></param>
        protected virtual void WriteTo(IWriter writer)
        {
        }

        #endregion


        protected virtual void OnPropertyChanged(string propertyName)
        {
        }

        protected void DoPropertyChange<T>(ref T valHolder, string propertyName, T newvalue)
        {
            // Raises when the holder is null or does not Equal the new value. A null holder always
            // raises, even when the new value is also null; for example, an int going from 3 to 3
            // does not raise.
            if ((typeof(T).IsPrimitive && !valHolder.Equals(newvalue)) || valHolder == null || !(valHolder.Equals(newvalue)))
            {
                valHolder = newvalue;
                this.RaisePropertyChanged(propertyName);
            }
        }

        public void RaisePropertyChanged(string propertyName)
        {
            // The handler is copied to a local, so an unsubscribe on another thread cannot null it
            // between the check and the call.
            var h = m_Handler;
            if (h != null)
            {
                h(this, new PropertyChangedEventArgs(propertyName));
            }

            OnPropertyChanged(propertyName);
        }


        #region INotifyPropertyChanged


        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                m_Handler += value;
            }

            remove
            {
                m_Handler -= value;
            }
        }


        #endregion
    }
}
