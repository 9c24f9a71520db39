using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FnacDarty.Tests;

/// <summary>
/// Starts the stand-in host as the start command does: seed data, plugin installed on first start
/// </summary>
public class HostFactory : WebApplicationFactory<Program>
{
    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSolutionRelativeContentRoot("stubs/Host");
    }

    /// <summary>
    /// Runs an action with the services of a new scope
    /// </summary>
    public async Task<T> RunAsync<T>(Func<IServiceProvider, Task<T>> action)
    {
        using var scope = Services.CreateScope();
        return await action(scope.ServiceProvider);
    }

    /// <summary>
    /// Runs an action with the services of a new scope
    /// </summary>
    public Task RunAsync(Func<IServiceProvider, Task> action) => RunAsync(async services =>
    {
        await action(services);
        return true;
    });

    /// <summary>
    /// Posts a form without following the redirect
    /// </summary>
    public async Task<HttpResponseMessage> PostFormAsync(string url, params (string Name, string Value)[] fields)
    {
        using var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, BaseAddress = ClientOptions.BaseAddress });
        return await client.PostAsync(url, new FormUrlEncodedContent(fields.Select(field => new KeyValuePair<string, string>(field.Name, field.Value))));
    }
}
