/*
 * Holds the settings of one cloud access channel as an editable view model. The constructor copies
 * values in from a CloudAccessChannelParameters object, and GetCloudAccessChannel copies them back
 * out into a new one. Every property setter goes through DoPropertyChange so that bound views see
 * each edit. Port is kept as text so that any input can be typed; it is parsed to ushort only when
 * writing back or validating. Validate reports a bad port or address as readable messages and
 * changes no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Presentation.DataManagement;
using RALROVO.Core.Extensions;
using RALROVO.Core.Validation;

using RALROVO.SharkPLC.IDE.Documents;

using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class CloudAccessChannelView : ViewModelBase, ISelectable, IOrderIndex, ILocallyCommandable
    {
        private bool m_Enable = false;
        private string m_Name = default;
        private string m_ChannelId = default;
        private string m_User = default;
        private string m_Password = default;
        private string m_Address = default;
        private string m_Port = default;
        private TimeSpan m_Timeout = default;
        private int m_OrderIndex = default;

        public bool Enable
        {
            get => m_Enable;
            set => DoPropertyChange(ref m_Enable, nameof(Enable), value);
        }
        public string Name
        {
            get => m_Name;
            set => DoPropertyChange(ref m_Name, nameof(Name), value);
        }
        public string ChannelId
        {
            get => m_ChannelId;
            set => DoPropertyChange(ref m_ChannelId, nameof(ChannelId), value);
        }

        public string User
        {
            get => m_User;
            set => DoPropertyChange(ref m_User, nameof(User), value);
        }

        public string Password
        {
            get => m_Password;
            set => DoPropertyChange(ref m_Password, nameof(Password), value);
        }

        public string Address
        {
            get => m_Address;
            set => DoPropertyChange(ref m_Address, nameof(Address), value);
        }

        public string Port
        {
            get => m_Port;
            set => DoPropertyChange(ref m_Port, nameof(Port), value);
        }

        public TimeSpan Timeout
        {
            get => m_Timeout;
            set => DoPropertyChange(ref m_Timeout, nameof(Timeout), value);
        }

        public int OrderIndex
        {
            get => m_OrderIndex;
            set => DoPropertyChange(ref m_OrderIndex, nameof(OrderIndex), value);
        }

        public CloudAccessChannelView(CloudAccessChannelParameters cloudAccessChannel)
        {
            // The constructor only calls Update, so passing null leaves every field at its
            // default: Enable false, strings null and Timeout zero.
            Update(cloudAccessChannel);
        }

        private void Update(CloudAccessChannelParameters cloudAccessChannel)
        {
            // A null source returns early, keeping the current values instead of throwing.
            if (cloudAccessChannel == null)
                return;

            Enable = CloudAccessChannelParameters.Enable.Get(cloudAccessChannel);
            Name = CloudAccessChannelParameters.Name.Get(cloudAccessChannel);
            ChannelId = CloudAccessChannelParameters.ChannelId.Get(cloudAccessChannel);
            User = CloudAccessChannelParameters.User.Get(cloudAccessChannel);
            Password = CloudAccessChannelParameters.Password.Get(cloudAccessChannel);
            Address = CloudAccessChannelParameters.Address.Get(cloudAccessChannel);
            // The numeric port becomes text, for example 502 becomes "502", so the edit box can
            // hold input that is later rejected.
            Port = CloudAccessChannelParameters.Port.Get(cloudAccessChannel).ToString();
            Timeout = CloudAccessChannelParameters.Timeout.Get(cloudAccessChannel);
        }

        /// <summary>
        /// Each call builds a new parameters object instead of editing the one given to the
        /// constructor; OrderIndex is not copied into it.
        /// </summary>
        public CloudAccessChannelParameters GetCloudAccessChannel()
        {
            var cloudAccessChannel = new CloudAccessChannelParameters();

            CloudAccessChannelParameters.Enable.Set(cloudAccessChannel, Enable);
            CloudAccessChannelParameters.Name.Set(cloudAccessChannel, Name);
            CloudAccessChannelParameters.ChannelId.Set(cloudAccessChannel, ChannelId);
            CloudAccessChannelParameters.User.Set(cloudAccessChannel, User);
            CloudAccessChannelParameters.Password.Set(cloudAccessChannel, Password);
            CloudAccessChannelParameters.Address.Set(cloudAccessChannel, Address);

            // "502" parses and is stored. "70000" is above the ushort maximum of 65535, and "" or
            // null do not parse, so in those cases Port is set to the base class's UnsetValue
            // marker.
            if(ushort.TryParse(Port, out var p))
                CloudAccessChannelParameters.Port.Set(cloudAccessChannel, p);
            else
                ((PropertyDefinitionBase)CloudAccessChannelParameters.Port).Set(cloudAccessChannel, PropertyDefinitionBase.UnsetValue);
            
            CloudAccessChannelParameters.Timeout.Set(cloudAccessChannel, Timeout);

           return cloudAccessChannel;
        }

        /// <summary>
        /// Returns Valid true with Errors null when both checks pass; otherwise Valid is false with
        /// one message per failed check. Callers must test Valid before enumerating Errors, since
        /// Errors is null on success.
        /// </summary>
        public (bool Valid, IEnumerable<string> Errors) Validate()
        {
            var Errors = new List<string>(); 
            if(!ushort.TryParse(Port, out ushort p))
            {
                Errors.Add(SH.Format(GT._("Invalid Port value '{0}' at Channel id = '{1}', Name = '{2}'"), Port, ChannelId, Name));
            }
            // IPAddress.TryParse accepts only IPv4 or IPv6 literals and returns false for null or
            // for a host name, so a name-based address is reported here.
            if (!IPAddress.TryParse(Address, out var a))
            {
                Errors.Add(SH.Format(GT._("Invalid Address value '{0}' at Channel id = '{1}', Name = '{2}'"), Address, ChannelId, Name));
            }
            // Collects the messages into an array, so up to two entries are returned: one for the
            // port and one for the address.
            var _errors = Errors.Count > 0 ? (false, Errors.ToArray()) : (true, null);
            return (_errors);
        }

    }
}
