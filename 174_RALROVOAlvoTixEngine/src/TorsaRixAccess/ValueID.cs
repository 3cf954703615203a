namespace RALROVO.AlvoTix.Engine.TorsaRixAccess {
    using System;

    [Serializable]
    public struct ValueID
    {
        private string mConnection;
        private Guid mGuid;
        private string mName;
        private string mOtherIdentification;

        public string OtherIdentification
        {
            get
            {
                return this.mOtherIdentification;
            }
            set
            {
                this.mOtherIdentification = value;
            }
        }

        public string Name
        {
            get
            {
                return this.mName;
            }
            set
            {
                this.mName = value;
            }
        }

        public string Connection
        {
            get
            {
                return this.mConnection;
            }
        }

        public Guid GUID
        {
            get
            {
                return this.mGuid;
            }
        }

        public ValueID(string connection, Guid guid, string Name, string otherIdentification)
        {
            this.mConnection = connection;
            this.mGuid = guid;
            this.mName = Name;
            this.mOtherIdentification = otherIdentification;
        }

        public string ToString()
        {
            return string.Format("svc://{0}/{1}", this.mConnection, this.mGuid.ToString());
        }

        public static ValueID GetValuID(string ID)
        {
            ID = ID.Substring(6);
            // Text after the first '/' must parse as a Guid, so a connection containing '/' fails
            // here.
            Guid guid = new Guid(ID.Substring(ID.IndexOf('/') + 1));
            ID = ID.Remove(ID.IndexOf('/'));
            // Name and OtherIdentification are not in the address, so they come back empty.
            ValueID valuID = new ValueID(ID, guid, "", "");
            return valuID;
        }
    }
}
