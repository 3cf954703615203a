/*
 * Ties an editor to one device and to the deploy platforms that device supports, and keeps a
 * validator attached for the chosen platform. UpdateActiveDevice reads the device's hardware
 * capabilities, checking the controller capabilities first and the terminal capabilities second.
 * It keeps only the resolved platforms allowed by the constructor list and picks an active
 * platform. Setting ActivePlatform runs OnPropertyChanged, which swaps the validator attachment
 * that fills m_ValidationDictionary. Capability changes on the device re-run that resolution and
 * keep the earlier platform choice when it is still offered.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
	public class EditorRegistration : PropertyChangedNotifierBase, IDisposable
	{
		/// <summary>
		/// Handed to each validator attachment, and emptied whenever the attachment is replaced.
		/// </summary>
		public ObservableDictionary<string, ValidationResult> m_ValidationDictionary;
		/// <summary>
		/// True when platforms came from the controller capabilities. It then picks which device
		/// property to watch after resolution.
		/// </summary>
		private bool m_Flag;
		/// <summary>
		/// Forces a validator re-attach when the device changes but the platform's validator stays
		/// the same, because the attachment is bound to the device.
		/// </summary>
		private bool m_DeviceChangedFlag;
		private IDeployPlatformSensitiveEditor m_Editor;
		private DeployPlatform[] m_Platforms;
		private IDisposable m_DeviceCapabilitiesChangedSubscription;
		private IDisposable m_CapabilitiesChangedSubscription;
		private IDeployPlatformValidator m_Validator;
		private IDisposable m_ValidatorAttachment;
		private Item m_ActiveDevice;
		private DeployPlatformRegistration m_ActivePlatform;
		private DeployPlatformRegistration[] m_DevicePlatforms;
		public IDeployPlatformSensitiveEditor Editor => m_Editor;
		public DeployPlatformRegistration[] DevicePlatforms
		{
			get
			{
				return m_DevicePlatforms;
			}
			private set
			{
				DoPropertyChange(ref m_DevicePlatforms, "DevicePlatforms", value);
			}
		}
		public Item ActiveDevice
		{
			get
			{
				return m_ActiveDevice;
			}
			private set
			{
				DoPropertyChange(ref m_ActiveDevice, "ActiveDevice", value);
			}
		}
		public DeployPlatformRegistration ActivePlatform
		{
			get
			{
				return m_ActivePlatform;
			}
			private set
			{
				DoPropertyChange(ref m_ActivePlatform, "ActivePlatform", value);
			}
		}
		public EditorRegistration(IDeployPlatformSensitiveEditor editor, DeployPlatform[] platforms, Item defaultDevice)
		{
			m_ValidationDictionary = new ObservableDictionary<string, ValidationResult>() { Wrapped = new System.Collections.Generic.Dictionary<string, ValidationResult>() };
			m_Editor = editor;
			m_Platforms = platforms;
			m_DevicePlatforms = DeployPlatformRegistration.Empty;
			// With a null default device this returns early, since m_ActiveDevice is still null,
			// which leaves the empty list and no active platform.
			UpdateActiveDevice(defaultDevice);
		}
		protected override void OnPropertyChanged(string propertyName)
		{
			if (propertyName == "ActivePlatform")
			{
				IDeployPlatformValidator validator = m_Validator;
				DeployPlatformRegistration activePlatform = ActivePlatform;
				IDeployPlatformValidator deployPlatformValidator;
				if (activePlatform == null)
				{
					deployPlatformValidator = null;
				}
				else
				{
					IDeployPlatformValidator Validator = activePlatform.Validator;
					deployPlatformValidator = Validator;
				}
				// An unchanged validator is kept unless the device changed. A null validator with
				// a changed device still has nothing to attach.
				if (deployPlatformValidator == validator)
				{
					if (!m_DeviceChangedFlag || deployPlatformValidator == null)
					{
						return;
					}
					m_DeviceChangedFlag = false;
				}
				m_ValidationDictionary.Clear();
				m_Validator = deployPlatformValidator;
				if (m_ValidatorAttachment != null)
				{
					m_ValidatorAttachment.Dispose();
					m_ValidatorAttachment = null;
				}
				if (m_Validator != null)
				{
					// activePlatform is non-null here, because a non-null validator can only come
					// from it.
					m_ValidatorAttachment = m_Validator.AttachToEditor(m_Editor, ActiveDevice, activePlatform.Platform, m_ValidationDictionary);
				}
			}
		}
		public void UpdateActiveDevice(Item device, DeployPlatformRegistration platform = null)
		{
			// Passing the current device does nothing, so callers that need a refresh must pass
			// null first.
			if (device == m_ActiveDevice)
			{
				return;
			}
			// Without an explicit preference, it tries to keep the current platform on the new
			// device.
			platform = (platform ?? m_ActivePlatform);
			if (m_DeviceCapabilitiesChangedSubscription != null)
			{
				m_DeviceCapabilitiesChangedSubscription.Dispose();
				m_DeviceCapabilitiesChangedSubscription = null;
			}
			if (m_CapabilitiesChangedSubscription != null)
			{
				m_CapabilitiesChangedSubscription.Dispose();
				m_CapabilitiesChangedSubscription = null;
			}
			m_DeviceChangedFlag = true;
			ActiveDevice = device;
			m_Flag = false;
			DeployPlatformRegistration[] array = DeployPlatformRegistration.Empty;
			if (device != null)
			{
				ControllerHwCapabilities controllerHwCapabilities = ControllerProperties.HwCapabilities.Get(device);
				if (DeployPlatformsManager.Current.IsDeployPlatformsDevice(controllerHwCapabilities))
				{
					m_Flag = true;
					array = DeployPlatformsManager.Current.ResolvePlatforms(controllerHwCapabilities).ToArray();
				}
				else
				{
					controllerHwCapabilities = TerminalProperties.HwCapabilities.Get(device);
					if (DeployPlatformsManager.Current.IsDeployPlatformsDevice(controllerHwCapabilities))
					{
						m_Flag = false;
						array = DeployPlatformsManager.Current.ResolvePlatforms(controllerHwCapabilities).ToArray();
					}
				}
			}
			if (array.Length != 0)
			{
				// Example: the device resolves to A, B and C, and the constructor allowed B and C.
				// If the preferred platform is C, the list is [B, C] and the active platform is C.
				// If the preferred platform is A, the active platform falls back to B, the first
				// in the list.
				array = (from p in array
						 where m_Platforms.Contains(p.Platform)
						 select p).ToArray();
				DeployPlatformRegistration activePlatform = null;
				if (platform != null)
				{
					activePlatform = array.FirstOrDefault((DeployPlatformRegistration p) => p.Platform.Equals(platform.Platform));
				}
				// The list is set before the active platform, so handlers reacting to
				// ActivePlatform see the matching list.
				DevicePlatforms = array;
				ActivePlatform = (activePlatform ?? array.FirstOrDefault());
			}
			else
			{
				DevicePlatforms = DeployPlatformRegistration.Empty;
				ActivePlatform = null;
			}
			if (device != null)
			{
				if (m_Flag)
				{
					m_DeviceCapabilitiesChangedSubscription = device.AddPropertyChangedHandler(OnCapabilitiesChanged, ControllerProperties.HwCapabilities.Name);
				}
				else
				{
					m_DeviceCapabilitiesChangedSubscription = device.AddPropertyChangedHandler(OnCapabilitiesChanged, TerminalProperties.HwCapabilities.Name);
				}
				// The global event is filtered to this device and delivered on the UI thread.
				m_CapabilitiesChangedSubscription = HwEvents.HWCapabilitiesChanged.Subscribe(OnCapabilitiesChangedVol2, ThreadOption.UIThread, Filter);
			}
		}

		private bool Filter(Item obj)
		{
			return obj == m_ActiveDevice;
		}
		private void OnCapabilitiesChangedVol2(Item obj)
		{
			DeployPlatformRegistration value = ActivePlatform;
			// The null pass clears platforms, subscriptions and the validator, so the following
			// call is not skipped as the same device. The saved platform is then re-selected if
			// the new capabilities still offer it.
			UpdateActiveDevice(null);
			UpdateActiveDevice(obj, value);
		}

		private void OnCapabilitiesChanged(Item device)
		{
			DeployPlatformRegistration value = ActivePlatform;
			UpdateActiveDevice(null);
			UpdateActiveDevice(device, value);
		}
		public void UpdateActivePlatform(DeployPlatformRegistration platform)
		{
			ActivePlatform = platform;
		}
		/// <summary>
		/// Releases both subscriptions and the validator attachment, and drops references to the
		/// editor, device and platform.
		/// </summary>
		public void Dispose()
		{
			m_Editor = null;
			m_ActiveDevice = null;
			m_ActivePlatform = null;
			if (m_DeviceCapabilitiesChangedSubscription != null)
			{
				m_DeviceCapabilitiesChangedSubscription.Dispose();
				m_DeviceCapabilitiesChangedSubscription = null;
			}
			if (m_CapabilitiesChangedSubscription != null)
			{
				m_CapabilitiesChangedSubscription.Dispose();
				m_CapabilitiesChangedSubscription = null;
			}
			if (m_ValidatorAttachment != null)
			{
				m_ValidatorAttachment.Dispose();
				m_ValidatorAttachment = null;
			}
		}
	}
}
