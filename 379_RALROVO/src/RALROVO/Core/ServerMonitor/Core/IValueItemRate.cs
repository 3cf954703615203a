using System;

namespace RALROVO.Core.ServerMonitor.Core
{
    /// <summary>
    /// Interface pro pocitani rate hodnoty
    /// </summary>
    interface IValueItemRate
    {
        /// <summary>
        /// Ziska sample
        /// </summary>
        /// <param name="sender">Tady to je zbytecny ale typicky noty to z signatury zrusit nejde.</param>
        /// <param name="elapsedUtcTime">Time UTC to hlidani se provadi v ramci utc</param>
        void SampleMaker(object sender, DateTime elapsedUtcTime);
        /// <summary>
        /// Prekalkuluje sample rate
        /// </summary>
        /// <param name="sender">Tady to je zbytecny ale typicky noty to z signatury zrusit nejde.</param>
        /// <param name="elapsedUtcTime">Time UTC to hlidani se provadi v ramci utc</param>
        void RecountSamplesRateMinute(object sender, DateTime elapsedUtcTime);
    }
}
