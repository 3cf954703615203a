/*
 * Declares an item-parameters type registered under the key config.param.certificateparameters,
 * along with four boolean properties that switch the default CA, the user CA, the server
 * certificate and the webserver certificate. Each property is created through
 * PropertyDefinitions.DefineSimple with a default of false and a predicate that returns true for
 * every value. Each is flagged visible, public, editable and persistable. The Definition attribute
 * on each property uses the same key that the constructor passes to the base, so the two must stay
 * identical.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public sealed class CertificateParameters : ItemParameters
    {
        public const string CertificateParametersKey = "config.param.certificateparameters";

        /// <summary>
        /// Passes the shared key to the base, so that instances line up with the property
        /// definitions registered under that key.
        /// </summary>
        public CertificateParameters()
            : base(CertificateParametersKey)
        {
        }

#pragma warning disable 169 // disable unused warnings

        /* Enable /Disable -Properties */

        [ItemDefinition, Definition(CertificateParametersKey)]
        public static readonly PropertyDefinitionBase<bool> EnableDefaultCAProperty =
            PropertyDefinitions.DefineSimple<bool>("RuntimePart.Certificate.EnableDefaultCA", false, x => true, PropertyFlags.Visible | PropertyFlags.Public | PropertyFlags.Editable | PropertyFlags.Persistable);

        /// <summary>
        /// Follows the same pattern as the property above: it defaults to false and the x =&gt;
        /// true predicate never rejects a value.
        /// </summary>
        [ItemDefinition, Definition(CertificateParametersKey)]
        public static readonly PropertyDefinitionBase<bool> EnableUserCAProperty =
            PropertyDefinitions.DefineSimple<bool>("RuntimePart.Certificate.EnableUserCA", false, x => true, PropertyFlags.Visible | PropertyFlags.Public | PropertyFlags.Editable | PropertyFlags.Persistable);

        [ItemDefinition, Definition(CertificateParametersKey)]
        public static readonly PropertyDefinitionBase<bool> EnableServerCertificateProperty =
            PropertyDefinitions.DefineSimple<bool>("RuntimePart.Certificate.EnableServerCertificate", false, x => true, PropertyFlags.Visible | PropertyFlags.Public | PropertyFlags.Editable | PropertyFlags.Persistable);


        [ItemDefinition, Definition(CertificateParametersKey)]
        public static readonly PropertyDefinitionBase<bool> EnableWebserverCertificateProperty =
            PropertyDefinitions.DefineSimple<bool>("RuntimePart.Certificate.EnableWebserverCertificate", false, x => true, PropertyFlags.Visible | PropertyFlags.Public | PropertyFlags.Editable | PropertyFlags.Persistable);

#pragma warning restore 169
    }
}
