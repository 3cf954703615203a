/*
 * Defines the set of language codes as an enum whose members are lowercase two-letter names.
 */
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Platforms.MiniPLC
{
    enum AvailableLanguages { en, cs, de, hu, si, sk, fr, nl }
}
