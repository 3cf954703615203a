using System;

namespace RALROVO.Core.Access.Authentication
{
  /// <summary>
  /// Essential principal interface.
  /// </summary>
  public interface IRalrovoPrincipal
  {
    /// <summary>
    /// Principal identity.
    /// </summary>
    IRalrovoIdentity Identity { get; }


    #region Role

    /// <summary>
    /// Přijme jméno role a určí, zda je role povolena pro identitu.
    /// </summary>
    /// <param name="role">
    /// Jmeno role. Pokud zadame remote\NutnyPatch, tak bude v domene remote, pokud ale zadame jen NutnyPatch a identita je z remote, tak se najde i remote.
    /// </param>
    /// <returns>
    /// <c>true</c> - identita je součástí role.
    /// </returns>
    bool IsInRole(string role);
    /// <summary>
    /// A null domain is treated as DefaultDomain in PrincipalBase.
    /// </summary>
    bool IsInRole(string domain, string role);

    /// <summary>
    /// Přijme ID role a určí zda je povolena pro identitu.
    /// </summary>
    /// <param name="role">
    /// ID role.
    /// </param>
    /// <returns>
    /// <c>true</c> - identita je pro tuto roli povolena.
    /// </returns>
    bool IsInRole(Guid role);
    /// <summary>
    /// The id is matched within the given domain. A null domain stands for DefaultDomain.
    /// </summary>
    bool IsInRole(string domain, Guid role);
    /// <summary>
    /// Uses the role's Id when it is non-empty, otherwise its name.
    /// </summary>
    bool IsInRole(Group role);

    #endregion

    #region External Permission

    /// <summary>
    /// Metoda dotaze, zda ma principal dany externi opravneni v dane domene.
    /// </summary>
    /// <remarks>
    /// Metoda pracuje se jmenem externiho opravneni, protoze to misto ID v tomto pripade nevyzaduje
    /// nadrazeny komponent. Jmeno nevyzaduje, protoze tato web service metoda je navazana na access managera,
    /// ktery drzi jmeno.
    /// </remarks>
    bool? HasExternalDomainPermission(string permissionName, string domain);
    /// <summary>
    /// In PrincipalBase a null result means no such permission is held. true or false is the
    /// permission's Enabled flag.
    /// </summary>
    bool? HasExternalDomainPermission(Guid permissionId, string domain);

    /// <summary>
    /// System permissions are matched without any domain.
    /// </summary>
    bool? HasExternalSystemPermission(string permissionName);
    bool? HasExternalSystemPermission(Guid permissionId);

    #endregion
  }
}
