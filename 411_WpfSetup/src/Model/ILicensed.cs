/*
 * Contract for a licensed product: licence state, product id, file path and file service.
 */
using WpfSetup.Controller;

namespace WpfSetup.Model
{
    public interface ILicensed
    {
        bool IsLicensed { get; }

        string LicenceProductId { get; }

        string LicensePath { get; set; }

        ILicenceFileService LicenceFileService { get; set; }
    }
}
