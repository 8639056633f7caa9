/*
 * Builds HAL view models for LDAP settings from LdapServerOptions and parses API input back into
 * domain values. Each Create maps through AutoMapper, then attaches "self" links generated from
 * named routes through the injected IUrlHelper. That helper must therefore resolve the routes
 * AuthenticationServer.GetLdapServer, GetLdapServers and GetLdapSettings. The Parse methods handle
 * create and edit requests, turn an ordered list of server IDs into LdapServerOrder entries, and
 * switch the Ldap flag on the authentication mode.
 */
namespace AuthenticationServer.ViewModels.Api.Ldap;

using AutoMapper;
using Hal;
using Hal.Extensions;
using Identity.Configuration;
using Identity.Models.Ldap;
using Microsoft.AspNetCore.Mvc;

public class LdapModelFactory : ILdapModelFactory
{
    private readonly IUrlHelper _urlHelper;
    private readonly IMapper _mapper;

    public LdapModelFactory(IUrlHelper urlHelper, IMapper mapper)
    {
        _urlHelper = urlHelper ?? throw new ArgumentNullException(nameof(urlHelper));
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public LdapServerSettingsViewModel Create(LdapServerOptions model)
    {
        if (model is null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        var result = _mapper.Map<LdapServerSettingsViewModel>(model);
        // The profile ignores Links, so they are assigned here. The route values carry Ldap =
        // "Ldap" and the server's Id.
        result.Links = new List<Link>()
        {
            new(_urlHelper.Link("AuthenticationServer.GetLdapServer", new { Ldap = "Ldap", id = model.Id }), "self")
        };
        return result;
    }

    public ResourceCollection<LdapServerSettingsViewModel> Create(IList<LdapServerOptions> servers)
    {
        if (servers is null)
        {
            throw new ArgumentNullException(nameof(servers));
        }

        // Reuses the single-server Create so that each item gets its own self link, then adds a
        // self link for the collection, which is named "Servers".
        var collection = servers.Select(Create).ToResourceCollection("Servers");
        collection.Links.Add(
            new Link(_urlHelper.Link("AuthenticationServer.GetLdapServers", new { Ldap = "Ldap" }),
                "self"));
        return collection;
    }

    public LdapSettingsViewModel Create(IList<LdapServerOptions> servers, AuthenticationMode authMode, bool displayErrors, string defaultAccess)
    {
        if (servers is null)
        {
            throw new ArgumentNullException(nameof(servers));
        }

        var result = new LdapSettingsViewModel
        {
            Enabled = authMode.HasFlag(AuthenticationMode.Ldap),
            DisplayLdapErrors = displayErrors,
            DefaultAccess = defaultAccess,
            Servers = servers.Select((x, i) =>
            {
                var viewModel = _mapper.Map<LdapServerOverviewViewModel>(x);
                // Order is 1-based list position: the first server in servers gets 1 and the third
                // gets 3.
                viewModel.Order = i + 1;
                viewModel.Links = new List<Link>
                {
                    new(_urlHelper.Link("AuthenticationServer.GetLdapServer", new { Ldap = "Ldap", id = x.Id }),
                        "self")
                };
                return viewModel;
            }).ToList()
        };
        // The settings resource gets its self link added to its Links collection, while each
        // server summary gets a new list.
        result.Links.Add(new Link(_urlHelper.Link("AuthenticationServer.GetLdapSettings", new { Ldap = "Ldap" }), "self"));
        return result;
    }

    public LdapServerOptions Parse(CreateLdapServerSettingsViewModel viewModel)
    {
        if (viewModel is null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }

        return _mapper.Map<LdapServerOptions>(viewModel);
    }

    public LdapServerOptions Parse(EditLdapServerSettingsViewModel viewModel, LdapServerOptions existing)
    {
        if (viewModel is null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }
        if (existing is null)
        {
            throw new ArgumentNullException(nameof(existing));
        }

        // The two-argument Map writes the mapped members onto existing and returns it. Because the
        // profile ignores Id and Attributes, the edited server keeps its identity and attributes.
        return _mapper.Map<EditLdapServerSettingsViewModel, LdapServerOptions>(viewModel, existing);
    }

    public IList<LdapServerOrder> Parse(LdapSettingsInputViewModel viewModel, IList<LdapServerOptions> existing)
    {
        if (viewModel is null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }
        if (existing is null)
        {
            throw new ArgumentNullException(nameof(existing));
        }

        // Position in ServerOrder becomes Order; for example, ["b","a"] gives b Order 1 and a
        // Order 2. IDs are matched with case-sensitive string equality. An ID that matches no
        // existing server makes First throw InvalidOperationException, and a repeated ID produces
        // repeated entries.
        return viewModel.ServerOrder.Select((x, i) => new LdapServerOrder
        {
            Order = i + 1,
            Server = existing.First(e => e.Id == x)
        }).ToList();
    }

    public AuthenticationMode Parse(LdapSettingsInputViewModel viewModel, AuthenticationMode existingMode)
    {
        if (viewModel is null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }

        // Only the Ldap bit changes and every other bit of existingMode is kept. For example, if
        // existingMode holds Ldap plus another flag and Enabled is false, the result keeps just
        // that other flag.
        if (viewModel.Enabled)
        {
            return existingMode | AuthenticationMode.Ldap;
        }
        else
        {
            return existingMode & ~AuthenticationMode.Ldap;
        }
    }
}
