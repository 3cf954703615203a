/*
 * Turns the element range, Modbus read function and output format entered in a dialog stage into a
 * ready parameters object for a value list download. A change to any of those four inputs re-runs
 * one validation routine. That routine either publishes an error message with no result, or writes
 * the range, function and format into the shared parameters object and offers it as the result.
 * The range is entered one-based and stored as a zero-based start address plus an element count.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Status;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.DownloadValueListDialog
{
    public sealed class ParametersStage : DialogLogicBase<DriverCommandCommissioningResult>
    {
        /// <summary>
        /// Upper bound for LastElement; any larger value is rejected as out of bounds.
        /// </summary>
        private const uint MaxLastElement = 65536u;
        private readonly DownloadValueListTask.Parameters m_Parameters;

        /// <summary>
        /// All values of the format enum, in declaration order, for the dialog to offer.
        /// </summary>
        public static DownloadValueListTask.ValueListFormat[] Formats { get; } = Enum.GetValues(typeof(DownloadValueListTask.ValueListFormat)).OfType<DownloadValueListTask.ValueListFormat>().ToArray();

        private ushort m_StartingElement;
        public ushort StartingElement { get => m_StartingElement; set => ChangeProperty(ref m_StartingElement, value); }

        private uint m_LastElement;
        public uint LastElement { get => m_LastElement; set => ChangeProperty(ref m_LastElement, value); }

        private DownloadValueListTask.ValueListFormat m_Format;
        public DownloadValueListTask.ValueListFormat Format { get => m_Format; set => ChangeProperty(ref m_Format, value); }

        private ModbusFunctionCodeEnum m_Function;
        public ModbusFunctionCodeEnum Function { get => m_Function; set => ChangeProperty(ref m_Function, value); }

        /// <summary>
        /// Only read function codes are offered, so this stage can only configure reads.
        /// </summary>
        private static readonly ModbusFunctionCodeEnum[] s_ReadFunctions = new[]
        {
            ModbusFunctionCodeEnum.ReadCoils,
            ModbusFunctionCodeEnum.ReadDiscreteInputs,
            ModbusFunctionCodeEnum.ReadHoldingRegisters,
            ModbusFunctionCodeEnum.ReadInputRegister
        };

        public ModbusFunctionCodeEnum[] Functions => s_ReadFunctions;

        private string m_ErrorMessage;
        public string ErrorMessage { get => m_ErrorMessage; set => ChangeProperty(ref m_ErrorMessage, value); }

        public ParametersStage(DownloadValueListTask.Parameters parameters)
        {
            m_Parameters = parameters;
            m_StartingElement = 1;
            m_LastElement = 10;
            m_Function = ModbusFunctionCodeEnum.ReadHoldingRegisters;
            m_Format = DownloadValueListTask.ValueListFormat.Hexadecimal;
            // The fields above are set directly, which raises no change notification, so
            // validation runs once here to give the stage an initial result: the defaults, start 1
            // and last 10, give start address 0 and a count of 10.
            ProcessResult();
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(StartingElement):
                case nameof(LastElement):
                case nameof(Function):
                case nameof(Format):
                    ProcessResult();
                    break;
                // Changes to the error text are ignored, so the assignments inside ProcessResult
                // do not start it again.
                case nameof(ErrorMessage):
                    break;
            }
        }

        private void ProcessResult()
        {
            // StartingElement is unsigned, so this only catches zero.
            if (StartingElement < 1)
            {
                ErrorMessage = GT._("Starting element cannot be less than 1.");
                HasResult = false;
                Result = null;
                return;
            }
            if (LastElement > MaxLastElement)
            {
                ErrorMessage = GT._("Last element is out of bounds,");
                HasResult = false;
                Result = null;
                return;
            }
            if (StartingElement > LastElement)
            {
                Result = null;
                HasResult = false;
                ErrorMessage = GT._("Starting element cannot be larger than ending element.");
            }
            else
            {
                ErrorMessage = null;
                HasResult = true;
                // Start is at least 1 here, so the address cannot go below zero. The count
                // includes both ends: start 5 and last 5 give count 1, and start 1 with last 65536
                // gives address 0 and count 65536.
                m_Parameters.StartingAddress = (ushort)(StartingElement - 1);
                m_Parameters.ElementCount = (int)LastElement - StartingElement + 1;
                m_Parameters.Function = Function;
                m_Parameters.Format = Format;
                // The same parameters instance is updated and offered again on every valid pass.
                Result = m_Parameters;
            }
        }
    }
}
