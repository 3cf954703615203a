/*
 * Builds a pre-upload checklist for a controller reached through a proxy and holds the dialog's
 * confirmation for a countdown. The constructor runs Check once, synchronously, which fills the
 * CheckResults rows with section labels and per-parameter outcomes and yields one overall pass
 * flag. A background task then rewrites HintMessage (pass) or ErrorMessage (fail) every second for
 * ten seconds. Only after that does it set HasResult, so the dialog's result cannot be taken
 * before the countdown ends, whichever way the check came out.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Dialog model whose Result is the controller operation it was given; the dialog only decides
    /// when that result becomes available.
    /// </summary>
    public class ConfigurationUploadOverProxyCheck : DialogLogicBase<ControllerOperationResultBase>
    {
        #region Fields

        private string m_Header;
        private string m_HintMessage;
        private string m_ErrorMessage;
        private string m_WarningMessage;

        #endregion

        #region Properties

        public string Header
        {
            get => m_Header;
            set => DoPropertyChange(ref m_Header, "Header", value);
        }

        public IEnumerable<CheckItem> CheckResults => m_CheckResults;

        public string HintMessage
        {
            get => m_HintMessage;
            set => DoPropertyChange(ref m_HintMessage, "HintMessage", value);
        }

        public string ErrorMessage
        {
            get => m_ErrorMessage;
            set => DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
        }

        public string WarningMessage
        {
            get => m_WarningMessage;
            set => DoPropertyChange(ref m_WarningMessage, "WarningMessage", value);
        }

        #endregion
        #region Constructor

        /// <summary>
        /// Filled only by Check during construction and exposed read-only through CheckResults;
        /// label rows and value rows share this one ordered list.
        /// </summary>
        private readonly ObservableCollectionEx<CheckItem> m_CheckResults = new ObservableCollectionEx<CheckItem>();
        public ConfigurationUploadOverProxyCheck(ControllerOperationResultBase result)
        {
            Result = result;
            // Kept false until the countdown task finishes, so confirmation is blocked for about
            // ten seconds after the dialog opens.
            HasResult = false;
            Header = GT._("This PLC is connected via Proxy. Make sure that parameters are correct as this action may result in disconnecting the PLC from the Proxy server.");
            // The checklist is built before the timer starts, so every row already exists when the
            // countdown messages appear.
            bool checkResult = Check(result.Controller);
            System.Threading.Tasks.Task.Run(async () =>
            {
                // Counts i from 10 down to 1 with a one-second delay per step, for example "You
                // can continue in 10s." then "9s." down to "1s.", about ten seconds in all.
                for (int i = 10; i > 0; --i)
                {
                    if (checkResult)
                    {
                        HintMessage = SH.Format(GT._("Basic parameters check OK. You can continue in {0}s."), i);
                    }
                    else
                    {
                        ErrorMessage = SH.Format(GT._("Basic parameters check FAILED. You can continue in {0}s."), i);
                    }
                    await System.Threading.Tasks.Task.Delay(1000);
                }

                // Replaces the countdown text with a message that has no seconds left in it, just
                // before the result is released.
                if (checkResult)
                {
                    HintMessage = GT._("Basic parameters check OK.");
                }
                else
                {
                    ErrorMessage = GT._("Basic parameters check FAILED.");
                }
                HasResult = true;
            });
        }
        #endregion

        /// <summary>
        /// Reads the controller's configuration, then its runtime part, then that part's proxy
        /// parameters, and adds one row per checked value. A failure marks the result false but
        /// does not stop the checking, so the user always sees the full list. Returns true only if
        /// no row carried a warning.
        /// </summary>
        private bool Check(ApplicationModel.Infrastructure.Document.Item controller)
        {
            bool result = true;
            ControllerConfigurationParameters controllerConfiguration = ControllerProperties_Configuration.Configuration.Get(controller);
            RuntimePartParameters runtime = ControllerConfigurationProperties.RuntimeProperty.Get(controllerConfiguration);
            ProxyParameters proxy = RuntimePartParameters.ProxyProperty.Get(runtime);

            // Label rows built with the one-argument CheckItem constructor act as section headers
            // and carry no value or status.
            m_CheckResults.Add(new CheckItem(GT._("Networking")));
            // With DHCP on, the static address, mask, gateway and DNS are not checked at all,
            // because the controller does not use them.
            if (runtime.UseDhcp)
            {
                m_CheckResults.Add(new CheckItem(GT._("Use DHCP"), runtime.UseDhcp.ToString(), GT._("OK")));
            }
            else
            {
                // Each static field must parse as an IP address on its own. Nothing here checks
                // that they agree, for example that the gateway lies inside the mask.
                if (ApplicationModel.Infrastructure.HelperStructures.IPAddressValue.TryParseIPAddress(runtime.IpAddress, false, out _))
                {
                    m_CheckResults.Add(new CheckItem(GT._("IP Address"), runtime.IpAddress, GT._("OK")));
                }
                else
                {
                    m_CheckResults.Add(new CheckItem(GT._("IP Address"), runtime.IpAddress, GT._("Warning - Invalid IP Address")));
                    result = false;
                }

                if (ApplicationModel.Infrastructure.HelperStructures.IPAddressValue.TryParseIPAddress(runtime.NetMask, false, out _))
                {
                    m_CheckResults.Add(new CheckItem(GT._("Network Mask"), runtime.NetMask, GT._("OK")));
                }
                else
                {
                    m_CheckResults.Add(new CheckItem(GT._("Network Mask"), runtime.NetMask, GT._("Warning - Invalid Network Mask")));
                    result = false;
                }

                if (ApplicationModel.Infrastructure.HelperStructures.IPAddressValue.TryParseIPAddress(runtime.Gateway, false, out _))
                {
                    m_CheckResults.Add(new CheckItem(GT._("Gateway"), runtime.Gateway, GT._("OK")));
                }
                else
                {
                    m_CheckResults.Add(new CheckItem(GT._("Gateway"), runtime.Gateway, GT._("Warning - Invalid Gateway")));
                    result = false;
                }

                if (ApplicationModel.Infrastructure.HelperStructures.IPAddressValue.TryParseIPAddress(runtime.Dns, false, out _))
                {
                    m_CheckResults.Add(new CheckItem(GT._("DNS"), runtime.Dns, GT._("OK")));
                }
                else
                {
                    m_CheckResults.Add(new CheckItem(GT._("DNS"), runtime.Dns, GT._("Warning - Invalid DNS")));
                    result = false;
                }
            }

            m_CheckResults.Add(new CheckItem(GT._("Proxy Parameters")));
            if (proxy.Enable)
            {
                m_CheckResults.Add(new CheckItem(GT._("Enabled"), proxy.Enable.ToString(), GT._("OK")));
            }
            else
            {
                m_CheckResults.Add(new CheckItem(GT._("Enabled"), proxy.Enable.ToString(), GT._("Warning - Proxy should be Enabled")));
                result = false;
            }

            // Whitespace is trimmed only for the length test. The row still shows the untrimmed
            // ID. Lengths 10 and 16 pass, so "  ABCDEFGHIJ " counts as 10 and is OK.
            string checkProxyId = proxy.ProxyId.Trim();
            if (checkProxyId.Length == 0)
            {
                m_CheckResults.Add(new CheckItem(GT._("Proxy ID"), proxy.ProxyId, GT._("Warning - Empty Proxy ID")));
                result = false;
            }
            else if (checkProxyId.Length != 10 && checkProxyId.Length != 16)
            {
                m_CheckResults.Add(new CheckItem(GT._("Proxy ID"), proxy.ProxyId, GT._("Warning - Invalid Proxy ID length")));
                result = false;
            }
            else
            {
                m_CheckResults.Add(new CheckItem(GT._("Proxy ID"), proxy.ProxyId, GT._("OK")));
            }

            // The Host setting may list several entries separated by commas. Each entry gets its
            // own URL row and is validated on its own.
            string[] hosts = proxy.Host.Split(',');
            for (int i = 0; i < hosts.Length; i++)
            {
                string host = hosts[i].StartsWith("http") ? hosts[i] : ("http://" + hosts[i]);
                if (System.Uri.TryCreate(host, System.UriKind.Absolute, out _))
                {
                    m_CheckResults.Add(new CheckItem(GT._("URL"), host, GT._("OK")));
                }
                else
                {
                    m_CheckResults.Add(new CheckItem(GT._("URL"), host, GT._("Warning - Not valid IP address or URI")));
                    result = false;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// One row of the proxy checklist. It is either a label (IsLabel true, only Name set) or a
    /// named value with its validation text.
    /// </summary>
    public struct CheckItem
    {
        public bool IsLabel { get; private set; }
        public string Name { get; private set; }
        public string Value { get; private set; }
        public string ValidationResult { get; private set; }

        public CheckItem(string name, string value, string validationResult)
        {
            IsLabel = false;
            Name = name;
            Value = value;
            ValidationResult = validationResult;
        }

        public CheckItem(string label)
        {
            IsLabel = true;
            Name = label;
            Value = null;
            ValidationResult = null;
        }
    }
}
