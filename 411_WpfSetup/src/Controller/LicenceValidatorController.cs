using System;
using RALROVO.Core.License;

namespace WpfSetup.Controller
{
    public class LicenceValidatorController
    {
        private RALROVO.Core.License.ProductLicense _ProductLicense;
        private bool _Success;

        public bool Success
        {
            get { return _Success; }
        }

        /// <summary>
        /// Načíta konfiguračný súbor licencie
        /// </summary>
        /// <param name="licencePath"></param>
        public LicenceValidatorController(string licencePath)
        {
            _Success = false;
            try
            {
                // The licence must verify against this embedded DSA public key; LoadSigned throws
                // when it does not, and the catch reports that through _Success.
                _ProductLicense = ProductLicense.LoadSigned(licencePath, @"<DSAKeyValue><P>lJFfuC+3Vst3++fy3IrK/HQdL3m8zbH92xlvNwQ2huWHxJ1ThaclVFAhl48IWhgSEtwZUW2tFEhPLTSQVcyHl2E2VTfZhdayz0qmgGf4xSEHVryCGUns9KXgd8/SEcSJrkGzZum3s5nrnxTSyd2nNeya0fVG6pX5ux/Og04SSEc=</P><Q>71N+HTmEAhNI+sLVnHaEdsO4TWk=</Q><G>Lfe52FHiNt/sW90yaYb2DHFY3CknEXcYtmBYU0oqNVs48N1g2SieRR2BoTJj+t1t4Ix6bqjK972H9DSkQk48uD0lDgwQ6vQCREkMREf+irrvSV0CVl/it+vf8M58/J8zGMde63VtAF3scqTGcadNM9rsHk9IpdQKLQ5PcGyRn0U=</G><Y>hMwdUpix17SM90QTHQNmRsq4L3Cly9vTWYhkKpq00OozACYyzzKdk4nA+h0+ZfFl92iMuuEhpWCKZw54eXogrqfk5pxNBu9Hsjo2el67acmTJ0HnM2fJ3yqf/Tk3rfH/gHqQ5o95cMbHvTxqrVDmzcsTP7CrH7P9Z1qCWe1DFS4=</Y><Seed>cHpVAsRbZhoYRlFD+0ZOL4r2AkY=</Seed><PgenCounter>Rg==</PgenCounter></DSAKeyValue>");
                _Success = true;
            }
            catch (Exception)
            {
                _ProductLicense = null;
                // A load exception is reported the same way as a failed signature, by Success
                // being false.
                _Success = false;
            }
        }


        /// <summary>
        /// Vráti dátum exspirácie licencie
        /// </summary>
        /// <returns></returns>
        public DateTime GetUpdateLimit()
        {
            if (_Success && _ProductLicense != null)
                return _ProductLicense.UpdateLimit;

            // An invalid licence returns default(DateTime), year 1, which must not be read as a
            // real date.
            return new DateTime();
        }

        /// <summary>
        /// Vráti názov produktu k licencií
        /// </summary>
        /// <returns></returns>
        public string GetProductName()
        {
            // Returns the licence ProductId, which GetLicenceByKey can map to a display Licence.
            if (_Success && _ProductLicense != null)
                return _ProductLicense.ProductId;

            return string.Empty;
        }       
    }
}
