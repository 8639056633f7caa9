using Core.Api.Controllers.Query;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Core.Filter.Configuration.DependencyInjection
{
    public static class FilterServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the filter text parsers; the mapper they use comes from AddAutoMapper.
        /// </summary>
        public static IServiceCollection AddFiltering(this IServiceCollection services)
        {
            services.TryAddSingleton<IFilterExpressionParser, FilterExpressionParser>();
            services.TryAddScoped<IFilterParser, FilterParser>();
            return services;
        }
    }
}
