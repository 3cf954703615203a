/*
 * Wraps a BACnet notification class of a device, or only a bare class id when the device defines
 * no class with that id. Equality and hashing use the device reference and the effective ClassId.
 * ToString shows the id with the class name, or a translated Unknown text with the id.
 * CreateWrappersFromDevice lazily yields one wrapper per notification class in a resolved device's
 * parameters.
 */
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public class NotificationClassWrapper : IEquatable<NotificationClassWrapper>
    {
        byte m_ClassId;
        ItemReference m_AssignedDevice;
        BacnetNotificationClass m_NotificationClass;

        public NotificationClassWrapper(ItemReference assignedDevice, byte classId)
        {
            m_AssignedDevice = assignedDevice;
            // The lookup runs only for a resolved device with a non-empty class list; otherwise
            // m_NotificationClass stays null and the stored id is used.
            if (m_AssignedDevice is not null && m_AssignedDevice.IsResolved)
            {
                var deviceParameters = DeviceProperties.DeviceParameters.Get(m_AssignedDevice.Element);
                var notificationClasses = BacnetDeviceParameters.NotificationClassesProperty.Get(deviceParameters);
                if (notificationClasses is not null && notificationClasses.Length > 0)
                {
                    // FirstOrDefault gives null when no class carries this id; for example, id 7
                    // on a device defining only 1 and 2 leaves the wrapper unresolved, and
                    // ToString then gives Unknown (7) before translation.
                    m_NotificationClass = notificationClasses.FirstOrDefault(nc => BacnetNotificationClassProperties.ClassIdProperty.Get(nc) == classId);
                }
            }

            m_ClassId = classId;
        }

        /// <summary>
        /// m_ClassId stays 0 here, so ClassId comes from the passed class; a null class makes
        /// ClassId report 0.
        /// </summary>
        public NotificationClassWrapper(ItemReference assignedDevice, BacnetNotificationClass notificationClass)
        {
            m_AssignedDevice = assignedDevice;
            m_NotificationClass = notificationClass;
        }

        /// <summary>
        /// A found class always wins over the stored id, and its id is read from the class object
        /// on each access.
        /// </summary>
        public byte ClassId => m_NotificationClass is null ? m_ClassId : BacnetNotificationClassProperties.ClassIdProperty.Get(m_NotificationClass);
        
        public string ClassName => m_NotificationClass is null ? null : BacnetNotificationClassProperties.ObjectNameProperty.Get(m_NotificationClass);

        public override string ToString()
        {
            if (m_NotificationClass is not null)
            {
                return SH.Format("{0} - {1}", ClassId, ClassName);
            }
            else
            {
                return SH.Format(GT._("Unknown ({0})"), ClassId);
            }
        }

        /// <summary>
        /// Equal wrappers always share a ClassId, so hashing on the id stays consistent with
        /// Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return ClassId;
        }

        public override bool Equals(object obj)
        {
            return obj is NotificationClassWrapper && Equals((NotificationClassWrapper)obj);
        }

        public bool Equals(NotificationClassWrapper other)
        {
            if (other is null)
            {
                return false;
            }

            // Class Ids are the same if the ClassIds are equal
            // and the device references belong to the same element
            if (!object.Equals(other.m_AssignedDevice, m_AssignedDevice))
            {
                // object.Equals compares the device references, so two null references count as
                // the same device.
                return false;
            }

            return other.ClassId == ClassId;
        }

        /// <summary>
        /// Yields nothing for a null or unresolved reference, a null element or a null class list;
        /// the work is deferred until the caller iterates.
        /// </summary>
        public static IEnumerable<NotificationClassWrapper> CreateWrappersFromDevice(ItemReference deviceRef)
        {
            if (deviceRef is null || !deviceRef.IsResolved)
            {
                yield break;
            }

            var element = deviceRef.Element;
            if (element is null)
            {
                yield break;
            }

            var deviceParameters = DeviceProperties.DeviceParameters.Get(element);
            var notificationClasses = BacnetDeviceParameters.NotificationClassesProperty.Get(deviceParameters);
            if (notificationClasses is null)
            {
                yield break;
            }

            foreach (var nc in notificationClasses)
            {
                yield return new NotificationClassWrapper(deviceRef, nc);
            }

        }
    }
}
