/*
 * Converts the image's serial settings to System.IO.Ports values and applies mode and flow control
 * to a SerialPort. For RS-485 modes it reaches the port's private native handle through reflection
 * on SerialStream and issues an ioctl with an RS485Conf. That works only on Linux and only after
 * the port has been opened, because the handle is read from BaseStream.
 */
using RALROVO.SharkPLC.ExecutableImage;
using System;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.InteropServices;

namespace RALROVO.SharkPLC.NetDriver.BasicChannels {

	public static class SerialPortHelpers {
		private const int TIOCSRS485 = 0x542F;
		private const int TIOCGRS485 = 0x542E;

		/// <summary>
		/// Bit flags stored in RS485Conf.Flags. Mode485 combines all three set bits, so Flags
		/// becomes 1 | 2 | 4 = 0x07.
		/// </summary>
		[Flags]
		private enum RS485FeatureFlag : UInt32 {
			None = 0x00,
			Enabled = 0x01,
			RtsOnSend = (1 << 1),
			RtsAfterSend = (1 << 2),
		}

		private struct RS485Conf {
			public RS485FeatureFlag Flags;
			public UInt32 DelayRtsBeforeSend;
			public UInt32 DelayRtsAfterSend;

			/// <summary>
			/// These fields pad the struct and are never set by name; default initialisation zeroes
			/// them before the ioctl.
			/// </summary>
			public UInt32 padding0, padding1, padding2, padding3, padding4;
		}

		[DllImport("libc", EntryPoint = "ioctl", SetLastError = true)]
		private static extern int Ioctl_RS485Conf(SafeHandle fd, int request, ref RS485Conf payload);

		public static void SetPortMode(SerialPort port, SerialPortMode mode) {
			if (port == null || !port.IsOpen) throw new ArgumentException("Argument must be SerialPort that is open", "port");
			// Mode232 is a no-op on every platform, so only RS-485 modes need Linux.
			if (mode == SerialPortMode.Mode232) return;

			if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
				SetPortModeImpl_Unix(port, mode);
			else
				throw new NotImplementedException($"Unsupported type of {nameof(SerialPortMode)} '{mode}'");
		}

		/// <summary>
		/// Maps one-to-one by name, and any value outside the five cases throws
		/// NotImplementedException.
		/// </summary>
		public static System.IO.Ports.Parity GetParity(ExecutableImage.Parity parity) {
			switch (parity) {
				case ExecutableImage.Parity.None: return System.IO.Ports.Parity.None;
				case ExecutableImage.Parity.Mark: return System.IO.Ports.Parity.Mark;
				case ExecutableImage.Parity.Odd: return System.IO.Ports.Parity.Odd;
				case ExecutableImage.Parity.Even: return System.IO.Ports.Parity.Even;
				case ExecutableImage.Parity.Space: return System.IO.Ports.Parity.Space;
				default: throw new NotImplementedException($"Unknown type of {nameof(ExecutableImage.Parity)} '{parity}'");
			}
		}

		/// <summary>
		/// Cts_Rts and Xon_Xoff only raise the RTS and DTR lines and leave Handshake unchanged;
		/// AutoRts_AutoCts sets Handshake to RequestToSend.
		/// </summary>
		public static void SetFlowControl(SerialPort port, SerialPortFlowControl flowControl) {
			switch (flowControl) {
				case SerialPortFlowControl.RtsCts:
					port.RtsEnable = true;
					port.DtrEnable = true;
					break;

				case SerialPortFlowControl.XonXoff:
					port.RtsEnable = true;
					port.DtrEnable = true;
					break;

				case SerialPortFlowControl.RtsCtsX:
					port.Handshake = System.IO.Ports.Handshake.RequestToSend;
					break;

				// None leaves the port's existing RTS, DTR and Handshake settings untouched.
				case SerialPortFlowControl.None: return;
				default: throw new NotImplementedException($"Unknown type of {nameof(SerialPortFlowControl)} '{flowControl}'");
			}
		}

		public static System.IO.Ports.StopBits GetStopBits(ExecutableImage.StopBits stopBits) {
			switch (stopBits) {
				case ExecutableImage.StopBits.None: return System.IO.Ports.StopBits.None;
				case ExecutableImage.StopBits.One: return System.IO.Ports.StopBits.One;
				case ExecutableImage.StopBits.OnePointFive: return System.IO.Ports.StopBits.OnePointFive;
				case ExecutableImage.StopBits.Two: return System.IO.Ports.StopBits.Two;
				default: throw new NotImplementedException($"Unknown type of {nameof(ExecutableImage.StopBits)} '{stopBits}'");
			}
		}
		private static void SetPortModeImpl_Unix(SerialPort port, SerialPortMode mode) {

			var asm = typeof(SerialPort).Assembly;
			// throwOnError is true, so a missing SerialStream type throws TypeLoadException
			// instead of returning null.
			var serialHandleType = asm.GetType("System.IO.Ports.SerialStream", true);
			var handleField = serialHandleType.GetField("_handle", BindingFlags.NonPublic | BindingFlags.Instance);
			if (handleField == null)
				throw new PlatformNotSupportedException("Unexpected structure of " + serialHandleType.FullName);

			// BaseStream is expected to be a SerialStream, and a null or invalid handle stops the
			// call before any ioctl is issued.
			var fileDesc = handleField.GetValue(port.BaseStream) as SafeHandle;
			if (fileDesc == null || fileDesc.IsInvalid) throw new InvalidOperationException("Serial port handle is invalid");

			// default zeroes the delays and padding, so Mode485_4w sends a configuration with
			// every flag cleared, which turns the RS-485 features off.
			RS485Conf config = default;
			switch (mode) {
				case SerialPortMode.Mode485_4w:
					config.Flags = RS485FeatureFlag.None;
					break;

				case SerialPortMode.Mode485:
					config.Flags = RS485FeatureFlag.Enabled | RS485FeatureFlag.RtsOnSend | RS485FeatureFlag.RtsAfterSend;
					config.DelayRtsAfterSend = config.DelayRtsBeforeSend = 0;
					break;

				default:
					throw new NotImplementedException($"Unsupported type of {nameof(SerialPortMode)} '{mode}'");
			}

			// A negative return from ioctl is reported as a generic Exception that carries the
			// descriptor and the flags that were sent.
			var result = Ioctl_RS485Conf(fileDesc, TIOCSRS485, ref config);
			if (result < 0) {
				throw new Exception($"Failed to change port mode, fd: {fileDesc.DangerousGetHandle()}, flags: {config.Flags} => {result}");
			}
		}

	}
}
