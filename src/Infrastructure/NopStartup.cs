using FluentValidation;
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Validators;
using MelveVo.Plugin.Marketplace.FnacDarty.Logger;
using MelveVo.Plugin.Marketplace.FnacDarty.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Infrastructure;

/// <summary>
/// Represents object for the configuring services on application startup
/// </summary>
public class NopStartup : INopStartup
{
    /// <summary>
    /// Add and configure any of the middleware
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        //add fnac/darty http client
        services.AddHttpClient<FnacDartyHttpClient>().WithProxy();

        services.AddScoped<FnacDartyManager>();
        services.AddScoped<FnacDartyAccountService>();
        services.AddScoped<FnacDartyOfferService>();
        services.AddScoped<FnacDartyOrderService>();
        services.AddScoped<FnacDartyLogService>();
        services.AddScoped<FnacDartyOfferBuilder>();

        //factories
        services.AddScoped<FnacDartyModelFactory>();

        services.AddTransient<IValidator<AccountModel>, AccountValidator>();

        //configuration
        services.AddTransient<IValidator<ConfigurationModel>, ConfigurationValidator>();

        services.AddScoped<TestDataPlugin>();

        services.AddScoped(_ => new ZENDATRALogger(true));
    }

    /// <summary>
    /// Configure the using of added middleware
    /// </summary>
    /// <param name="application">Builder for configuring an application's request pipeline</param>
    public void Configure(IApplicationBuilder application)
    {
    }

    /// <summary>
    /// Gets order of this startup configuration implementation
    /// </summary>
    public int Order => 3000;
}
