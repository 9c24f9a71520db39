// Stand-in for nopCommerce (Nop.Core.Infrastructure): startup contract, engine context, file provider.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Core.Infrastructure;

public interface INopStartup
{
    void ConfigureServices(IServiceCollection services, IConfiguration configuration);
    void Configure(IApplicationBuilder application);
}

public interface IEngine
{
    T Resolve<T>() where T : class;
}

/// <summary>Engine resolving from the host's service provider (inside the current request when there is one)</summary>
public class ServiceProviderEngine(IServiceProvider serviceProvider) : IEngine
{
    public IServiceProvider ServiceProvider { get; } = serviceProvider;

    private IServiceScope _backgroundScope;

    /// <summary>The current request's services, else one long-lived scope (background work)</summary>
    protected IServiceProvider Current =>
        ServiceProvider.GetService<Microsoft.AspNetCore.Http.IHttpContextAccessor>()?.HttpContext?.RequestServices
        ?? LazyInitializer.EnsureInitialized(ref _backgroundScope, ServiceProvider.CreateScope).ServiceProvider;

    public T Resolve<T>() where T : class => (T)Resolve(typeof(T));
    public object Resolve(Type type) => Current.GetService(type);
}

public static class EngineContext
{
    public static IEngine Current { get; private set; }

    public static IEngine Create(IServiceProvider serviceProvider) => Current = new ServiceProviderEngine(serviceProvider);
}

public interface INopFileProvider
{
    string MapPath(string path);
}

/// <summary>Maps "~/x" paths under the content root</summary>
public class NopFileProvider(string rootPath) : INopFileProvider
{
    public string MapPath(string path)
    {
        path = (path ?? string.Empty).Replace("~/", string.Empty).TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar);
        return Path.Combine(rootPath ?? string.Empty, path);
    }
}
