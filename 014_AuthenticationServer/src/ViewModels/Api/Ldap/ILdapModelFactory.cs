/*
 * Declares how LDAP server options map to and from view models, including a combined settings view
 * that carries authentication mode, error display and default access.
 */
using Identity.Configuration;
using Identity.Models.Ldap;
using System.Collections.Generic;

namespace AuthenticationServer.ViewModels.Api.Ldap
{
    public interface ILdapModelFactory
    {
        LdapServerSettingsViewModel Create(LdapServerOptions model);

        Hal.ResourceCollection<LdapServerSettingsViewModel> Create(IList<LdapServerOptions> servers);

        LdapSettingsViewModel Create(IList<LdapServerOptions> servers, AuthenticationMode authMode, bool displayErrors, string defaultAccess);

        LdapServerOptions Parse(CreateLdapServerSettingsViewModel viewModel);

        LdapServerOptions Parse(EditLdapServerSettingsViewModel viewModel, LdapServerOptions existing);

        /// <summary>
        /// Shares its input model with the next overload, so the second argument's type decides
        /// whether a server order list or an authentication mode comes back.
        /// </summary>
        IList<LdapServerOrder> Parse(LdapSettingsInputViewModel viewModel, IList<LdapServerOptions> existing);

        AuthenticationMode Parse(LdapSettingsInputViewModel viewModel, AuthenticationMode existingMode);
    }
}
