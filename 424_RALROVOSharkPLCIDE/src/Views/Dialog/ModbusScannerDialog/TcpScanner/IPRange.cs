/*
 * Parses and holds IPv4 addresses or start-end ranges typed by the user, and wraps that text as a
 * bindable value that reports validation errors. IPRange.TryParseIPv4 accepts a single address or
 * a "start-end" form. The end may give only the trailing octets, and the rest are filled from the
 * start. The method returns an error, a warning or OK, and slash input is rejected. IPRangeValue
 * holds the raw text in EditProperty and the last text that parsed without error in ValueProperty.
 * Setting EditProperty reparses, and setting a non-blank ValueProperty copies it into EditProperty
 * and reparses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ModbusScannerDialog.TcpScanner
{
    public sealed class IPRange
    {
        /// <summary>
        /// Sentinel whose start and end are both IPAddress.None.
        /// </summary>
        public static readonly IPRange None = new IPRange
                                              {
                                                  Start = IPAddress.None,
                                                  End = IPAddress.None
                                              };

        public IPAddress Start { get; private set; }
        public IPAddress End { get; private set; }
        /// <summary>
        /// IPAddress does not overload ==, so this is a reference test. It is true when End is the
        /// IPAddress.None instance that the single-address constructors assign.
        /// </summary>
        public bool IsSingleAddress => End == IPAddress.None;

        public IPRange()
        {
            // The default is the single address 192.168.1.1.
            Start = new IPAddress(new byte[] {192, 168, 1, 1});
            End = IPAddress.None;
        }

        private IPRange(IPAddress start)
        {
            Start = start;
            End = IPAddress.None;
        }

        private IPRange(IPAddress start, IPAddress end)
        {
            Start = start;
            End = end;
        }

        public override bool Equals(object obj)
        {
            return obj is IPRange range &&
                   EqualityComparer<IPAddress>.Default.Equals(Start, range.Start) &&
                   EqualityComparer<IPAddress>.Default.Equals(End, range.End);
        }

        public override int GetHashCode()
        {
            var hashCode = -1676728671;
            hashCode = hashCode * -1521134295 + EqualityComparer<IPAddress>.Default.GetHashCode(Start);
            hashCode = hashCode * -1521134295 + EqualityComparer<IPAddress>.Default.GetHashCode(End);
            return hashCode;
        }

        public static ValidationResult TryParseIPv4(string input, out IPRange ipRange)
        {
            // Every error return leaves ipRange null; the warning and OK paths set it.
            ipRange = null;

            input = input?.Trim();
            if (string.IsNullOrEmpty(input)) return ValidationResult.CreateError(GT._("Invalid IP address / range format"));

            // '-' is tested first, so input containing both '-' and '/' is split on '-'.
            char? separatorString = null;
            if (input.Contains("-")) separatorString = '-';
            else if (input.Contains("/")) separatorString = '/';

            if (separatorString != null)
            {
                var splitedInput = input.Split((char)separatorString);
                if (splitedInput.Length != 2) return ValidationResult.CreateError(GT._("Invalid IP range format"));

                if (!IPAddress.TryParse(splitedInput[0].Trim(), out var iPStart) ||
                    iPStart.AddressFamily != AddressFamily.InterNetwork) return ValidationResult.CreateError(GT._("Invalid IP range format"));
                var range = separatorString == '-';

                if (range)
                {
                    // The end text may be partial; TryConstructEndAddressIPv4 fills in the missing
                    // leading octets from the start.
                    if (!TryConstructEndAddressIPv4(iPStart, splitedInput[1], out var iPEnd) || iPEnd.AddressFamily != AddressFamily.InterNetwork)
                        return ValidationResult.CreateError(GT._("Invalid IP range format"));
                    // An equal start and end still produces a range, only with a warning instead
                    // of OK.
                    if (iPStart.Equals(iPEnd))
                    {
                        ipRange = new IPRange(iPStart, iPEnd);
                        return ValidationResult.CreateWarning(GT._("Starting address is the same as end address"));
                    }

                    var srtBytes = iPStart.GetAddressBytes();
                    var endBytes = iPEnd.GetAddressBytes();
                    var prevUpper = false;
                    for (var i = 0; i < srtBytes.Length; i++)
                    {
                        if (!prevUpper && srtBytes[i] > endBytes[i])
                        {
                            return ValidationResult.CreateError("Starting address cannot be higher than end address");
                        }

                        prevUpper |= endBytes[i] > srtBytes[i];
                    }

                    ipRange = new IPRange(iPStart, iPEnd);
                    return ValidationResult.OK;
                }

                // Only '/' input reaches here.
                return ValidationResult.CreateError(GT._("CIDR format not supported."));
            }
            else
            {
                if (IPAddress.TryParse(input, out var ip) && ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipRange = new IPRange(ip);
                    return ValidationResult.OK;
                }

                return ValidationResult.CreateError(GT._("Invalid IP address / range format"));
            }
        }

        private static bool TryConstructEndAddressIPv4(IPAddress startIp, string endIpRangeInput, out IPAddress endAddress)
        {
            endAddress = null;
            var startIpSplit = startIp?.ToString().Split('.');
            var endIpSplit = endIpRangeInput?.Trim().Split('.');
            if (endIpSplit.Length > 4) return false;
            var countDiff = startIpSplit.Length - endIpSplit.Length;
            var buildEndIp = startIpSplit.Take(countDiff).Concat(endIpSplit);
            return IPAddress.TryParse(string.Join(".", buildEndIp), out endAddress);
        }
    }

    public sealed class IPRangeValue : PropertyChangedNotifierBase, ICloneable, IEquatable<IPRangeValue>, System.ComponentModel.INotifyDataErrorInfo
    {
        private IPRange m_RangeValue;

        private string m_ValueProperty;
        private string m_EditProperty;

        public IPRange RangeValue
        {
            get { return m_RangeValue; }
            private set { m_RangeValue = value; }
        }

        public string ValueProperty
        {
            get { return m_ValueProperty; }
            set
            {
                ChangeProperty(ref m_ValueProperty, value);
                UpdateEditProperty();
            }
        }

        public string EditProperty
        {
            get { return m_EditProperty; }
            set
            {
                ChangeProperty(ref m_EditProperty, value);
                UpdateValueProperty();
            }
        }

        private void UpdateEditProperty()
        {
            if (!string.IsNullOrWhiteSpace(ValueProperty))
            {
                // Writes the backing field directly so the EditProperty setter does not run, then
                // raises the notification by hand and reparses.
                m_EditProperty = ValueProperty;
                RaisePropertyChanged(nameof(EditProperty));
                UpdateValueProperty();
            }
        }

        private void UpdateValueProperty()
        {
            // Writes straight into the backing field, so RangeValue becomes null on any parse
            // error and no change event is raised for it.
            var validationResult = IPRange.TryParseIPv4(EditProperty, out m_RangeValue);
            ValidationException = validationResult.ToException();
            if (validationResult.Level == ValidationResult.Levels.Error)
            {
                // An invalid edit clears the value without raising PropertyChanged for
                // ValueProperty.
                m_ValueProperty = null;
            }
            else
            {
                m_ValueProperty = EditProperty;
                RaisePropertyChanged(nameof(ValueProperty));
            }
            // Raised on every parse so bindings query GetErrors for EditProperty again.
            ErrorsChanged?.Invoke(this, new System.ComponentModel.DataErrorsChangedEventArgs(nameof(EditProperty)));
        }

        public IPRangeValue() : this("192.168.1.1")
        {
        }

        public IPRangeValue(string ipRange)
        {
            // Going through the setter parses at once, so RangeValue, ValueProperty and
            // ValidationException are set when construction returns.
            EditProperty = ipRange;
        }

        public override string ToString()
        {
            return EditProperty;
        }

        public object Clone()
        {
            // Shallow copy: the clone shares the same IPRange, strings and exception references.
            return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            return obj is IPRangeValue other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes only ValueProperty, matching Equals; every invalid value hashes to 0.
            return ValueProperty?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Compares only ValueProperty. Two values that both failed to parse count as equal, and a
        /// null argument equals this only when this has no valid value.
        /// </summary>
        public bool Equals(IPRangeValue other)
        {
            if (other == null)
            {
                if (ValueProperty == null)
                    return true;
                return false;
            }

            if (other.ValueProperty == null)
            {
                if (ValueProperty == null)
                    return true;
                return false;
            }
            else
                return string.Equals(ValueProperty, other.ValueProperty);
        }

        #region INotifyDataErrorInfo

        public event System.EventHandler<System.ComponentModel.DataErrorsChangedEventArgs> ErrorsChanged;
        private System.Exception m_ValidationException;

        public System.Exception ValidationException
        {
            get { return m_ValidationException; }
            set { ChangeProperty(ref m_ValidationException, value); }
        }

        /// <summary>
        /// Reports the stored exception as the single error, and only for EditProperty.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == nameof(EditProperty))
            {
                if (HasErrors)
                {
                    return new[] {ValidationException};
                }
            }
            return null;
        }

        public bool HasErrors => ValidationException != null;

        #endregion
    }
}
