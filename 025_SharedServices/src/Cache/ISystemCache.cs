using Microsoft.Extensions.Caching.Memory;

namespace Shared.Services.Cache;

/// <summary>
/// The shared services' memory cache (the time of the last system synchronisation, …).
/// </summary>
public interface ISystemCache : IMemoryCache
{
}

/// <summary>
/// A memory cache of its own, sized by the "Cache" settings.
/// </summary>
public class SystemCache(Microsoft.Extensions.Options.IOptions<MemoryCacheOptions> options) : MemoryCache(options), ISystemCache
{
}
