using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    /// <summary>
    /// Hands out data point Ids that are unique within this generator. For device links the Id is
    /// derived from the link, so the same link and set of known Ids give the same Id.
    /// </summary>
    public class DpIdGenerator : IDisposable
    {
        #region Properties.

        private MD5 m_MD5;
        private HashSet<Guid> m_Guids;
        private object m_Guids_Lock = new object();

        #endregion

        private DpIdGenerator()
        {
            m_Guids = new HashSet<Guid>();
            m_MD5 = MD5.Create();
        }

        /// <summary>
        /// Create <see cref="DpIdGenerator"/>.
        /// </summary>
        /// <returns>Generator.</returns>
        public static DpIdGenerator GetGenerator() => new DpIdGenerator();

        /// <summary>
        /// Create <see cref="DpIdGenerator"/> for specific <see cref="DpTableTemplate"/>.
        /// </summary>
        /// <param name="dpTableTemplate"><see cref="DpTableTemplate"/> to be foundation of generator. If null, the generator starts without known Ids.</param>
        /// <returns>Generator.</returns>
        public static DpIdGenerator GetGenerator(DpTableTemplate dpTableTemplate)
        {
            var dpIdGenerator = new DpIdGenerator();
            if (dpTableTemplate != null)
            {
                // Seeds the set with the Ids already in the template, so new Ids skip over them.
                var ids = DpTableTemplateHelpers.GetDescendantDataPoints(dpTableTemplate.Items)
                    .Select(dpTableItem => DpTableItemProperties.GadgetProperty.Get(dpTableItem))
                    .Where(gadget => gadget != null)
                    .Select(gadget => ItemProperties.IdProperty.Get(gadget));
                dpIdGenerator.m_Guids.AddRange(ids);
            }
            return dpIdGenerator;
        }

        /// <summary>
        /// Add a certain Id to the generator.
        /// </summary>
        /// <param name="guid">Guid to add.</param>
        public void AddGuid(Guid guid)
        {
            lock (m_Guids_Lock)
            {
                m_Guids.Add(guid);
            }
        }

        /// <summary>
        /// Get Id for <paramref name="hmiLink"/>.
        /// </summary>
        /// <param name="hmiLink">Data point item to get update Id.</param>
        /// <returns>Data point item Id.</returns>
        public Guid GetDpId(IHmiLinkBase hmiLink)
        {
            // Any link that is not a DeviceLink keeps this random Guid.
            var guid = Guid.NewGuid();
            var deviceLink = hmiLink as DeviceLink;

            lock (m_Guids_Lock)
            {
                if (deviceLink != null)
                {
                    int index = 0;
                    // Hashes "index:DeviceName_PathPreview" with MD5, whose 16 bytes fill a Guid.
                    // It tries "0:Dev_a.b" first, then "1:Dev_a.b" and so on, until the result is
                    // not yet taken.
                    do
                    {
                        var hashInput = SH.Format("{0}:{1}_{2}", index, deviceLink.DeviceName, deviceLink.PathPreview);
                        guid = new Guid(m_MD5.ComputeHash(Encoding.UTF8.GetBytes(hashInput)));
                        index++;
                    } while (m_Guids.Contains(guid));
                }
                // The Id is recorded so that a later call for the same link moves on to the next
                // index.
                m_Guids.Add(guid);
            }

            return guid;
        }

        /// <summary>
        /// Updates Id of <paramref name="dpTableItem"/>.
        /// </summary>
        /// <param name="dpTableItem">Data point item to get Id for.</param>
        public void UpdateDpId(DpTableItem dpTableItem)
        {
            var gadget = DpTableItemProperties.GadgetProperty.Get(dpTableItem);
            if (gadget == null)
            {
                return;
            }
            // Only device variable links get a new Id; any other link leaves the gadget's Id
            // unchanged.
            var hmiLink = DpTableGadgetProperties.VariableLinkProperty.Get(gadget) as IHmiDeviceVariableLink;
            if (hmiLink == null)
            {
                return;
            }
            ItemProperties.IdProperty.Set(gadget, GetDpId(hmiLink));
        }

        #region IDisposable implementation.

        public void Dispose()
        {
            m_Guids?.Clear();
            m_MD5?.Dispose();
        }

        #endregion

    }
}
