using RALROVO.Core.Extensions;
using System;
using System.Threading;

namespace RALROVO.SCADA.Shared.Runtime
{
    /// <summary>
    /// Pomocná třída pro ruční hlídání uplynutí zadané doby timeout.
    /// </summary>
    public class ManualTimeout
    {
        /// <summary>
        /// The absolute UTC deadline is fixed at construction, so later calls measure against the
        /// same end time.
        /// </summary>
        private DateTime m_FinalTime;

        /// <summary>
        /// Konstruktor třídy.
        /// </summary>
        /// <param name="timeout"></param>
        public ManualTimeout(TimeSpan timeout)
        {
            // UtcNow is used so that local clock changes such as daylight saving cannot shift the
            // deadline.
            m_FinalTime = DateTime.UtcNow + timeout.OrDebug();
        }

        /// <summary>
        /// Vrací true, pokud uplynula daná timeout doba.
        /// </summary>
        public bool Exceeded
        {
            get { return DateTime.UtcNow > m_FinalTime; }
        }

        /// <summary>
        /// Vyhodí  OperationCancelException, pokud již uplynula doba.
        /// </summary>
        public void ThrowIfExceeded()
        {
            var currentValue = CurrentValue;
        }

        /// <summary>
        /// Vrací zbývající dobu, dokud neuplyne timeout. Pokud již timeout uplynulo, vyhodí OperationCancelException.
        /// </summary>
        public TimeSpan CurrentValue
        {
            get
            {
                var currentValue = m_FinalTime - DateTime.UtcNow;
                // Exactly zero remaining still counts as valid; only a negative value throws.
                if (currentValue.Ticks < 0)
                {
                    throw new OperationCanceledException("timeout");
                }
                return currentValue;
            }
        }

        /// <summary>
        /// Vrací CancellationToken, který se aktivuje po uplynutí timeoutu.
        /// </summary>
        /// <returns></returns>
        public CancellationToken CurrentCancellationToken()
        {
            // Reading CurrentValue throws if the time is already over, so no token is created for
            // an expired deadline.
            return new CancellationTokenSource(CurrentValue).Token;
        }
    }
}
