// Stand-in for nopCommerce (Nop.Core.Caching): imported by the plugin, nothing used.
namespace Nop.Core.Caching;

public record CacheKey(string Key);
