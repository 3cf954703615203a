namespace RALROVO.SharkPLC.IDE.Definitions.Validation
{
    /// <summary>
    /// The outcome of validating a property or an item (written from its callers in the
    /// solution module and the modules): a level and a message. Levels are ordered, so callers
    /// compare them (at least Warning, at least Error). <see cref="OK"/> is the plain success;
    /// <see cref="Ignored"/> a success the caller tells apart by reference (nothing was checked).
    /// </summary>
    public class ValidationResult
    {
        public enum Levels
        {
            Ok = 0,
            Success = Ok,
            Info = 1,
            Warning = 2,
            Error = 3,
        }

        public static readonly ValidationResult OK = new ValidationResult(Levels.Ok, null);
        public static readonly ValidationResult Ignored = new ValidationResult(Levels.Ok, null);

        public ValidationResult(Levels level, string message)
        {
            Level = level;
            Message = message;
        }

        public Levels Level { get; private set; }

        public string Message { get; private set; }

        public static ValidationResult CreateError(string message) => new ValidationResult(Levels.Error, message);

        public static ValidationResult CreateWarning(string message) => new ValidationResult(Levels.Warning, message);

        public static ValidationResult CreateInfo(string message) => new ValidationResult(Levels.Info, message);

        public override string ToString() => $"{Level}: {Message}";
    }

    /// <summary>
    /// A validation result of a quantity against its range (written from its callers, the
    /// memory and template validators and the progress-colour converter): the message names the
    /// quantity; <see cref="Pct"/> is how much of the range the current value takes.
    /// </summary>
    public class RangeValidationResult : ValidationResult
    {
        public RangeValidationResult(Levels level, string message, double min, double max, double current)
            : base(level, message)
        {
            Min = min;
            Max = max;
            Current = current;
        }

        public double Min { get; private set; }

        public double Max { get; private set; }

        public double Current { get; private set; }

        public double Pct => Max > Min ? 100.0 * (Current - Min) / (Max - Min) : 0.0;

        public static RangeValidationResult Create(Levels level, string message, double min, double max, double current)
            => new RangeValidationResult(level, message, min, max, current);
    }
}
