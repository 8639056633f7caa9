/*
 * Puts a shared route prefix in front of the routes of every controller chosen by a
 * caller-supplied predicate. Selectors that already carry an attribute route get the prefix
 * combined with their template, so "api" and "orders" give "api/orders". Selectors without a route
 * take the prefix as their whole route.
 */
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Routing;

using System;
using System.Linq;

namespace Core.Api.Mvc
{
    public class RoutePrefixConvention : IApplicationModelConvention
    {
        private readonly Func<ControllerModel, bool> _matchingClause;
        private readonly AttributeRouteModel _centralPrefix;

        public RoutePrefixConvention(IRouteTemplateProvider routeTemplateProvider, Func<ControllerModel, bool> matchingClause)
        {
            if (routeTemplateProvider == null)
            {
                throw new ArgumentNullException(nameof(routeTemplateProvider));
            }
            if (matchingClause == null)
            {
                throw new ArgumentNullException(nameof(matchingClause));
            }

            // Built once from the template provider, and the same instance is given to every
            // selector that has no route of its own.
            _centralPrefix = new AttributeRouteModel(routeTemplateProvider);
            _matchingClause = matchingClause;
        }

        public void Apply(ApplicationModel application)
        {
            foreach (ControllerModel controller in application.Controllers.Where(_matchingClause))
            {
                // This pass runs before the one below, so selectors that receive only the bare
                // prefix are not combined with it a second time.
                foreach (SelectorModel selector in controller.Selectors.Where(x => x.AttributeRouteModel != null).ToList())
                {
                    selector.AttributeRouteModel = AttributeRouteModel.CombineAttributeRouteModel(_centralPrefix, selector.AttributeRouteModel);
                }

                foreach (SelectorModel selector in controller.Selectors.Where(x => x.AttributeRouteModel == null).ToList())
                {
                    selector.AttributeRouteModel = _centralPrefix;
                }
            }
        }
    }
}
