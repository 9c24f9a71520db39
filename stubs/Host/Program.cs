// Part of the stand-in host: the start. It does nopCommerce's part for the FnacDarty plugin and no more:
// stand-in services, the plugin's NopStartup, consumers, validators, controllers, views, routes, seed data,
// plugin descriptor and install, schedule tasks, and the licence-service stand-in.
using FnacDarty.Host.Infrastructure;
using FnacDarty.Stubs.Licensing;
using MelveVo.Plugin.Marketplace.FnacDarty;
using MelveVo.Plugin.Marketplace.FnacDarty.Infrastructure;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using Nop.Web.Framework.Infrastructure.Extensions;
using Nop.Web.Framework.Mvc.Routing;

var builder = WebApplication.CreateBuilder(args);
var pluginAssembly = typeof(TestDataPlugin).Assembly;

//nopCommerce's services, then the plugin's own
builder.Services.AddNopStandIn();
new NopStartup().ConfigureServices(builder.Services, builder.Configuration);

//event consumers of the plugin and of the host, one registration per IConsumer<T> they implement
foreach (var type in new[] { pluginAssembly, typeof(Program).Assembly }.SelectMany(assembly => assembly.GetTypes())
    .Where(type => type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition))
{
    foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
        builder.Services.AddScoped(consumer, type);
}

//MVC: validation before the action, controllers and view components (and compiled views) of the plugin
builder.Services.AddControllersWithViews(options =>
    {
        options.Filters.Add<ValidationFilter>();
        //nopCommerce's models are not nullable-annotated: no implicit [Required] on reference types
        options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
    })
    .ConfigureApplicationPartManager(manager =>
    {
        if (manager.ApplicationParts.All(part => part.Name != pluginAssembly.GetName().Name))
        {
            foreach (var part in Microsoft.AspNetCore.Mvc.ApplicationParts.ApplicationPartFactory
                .GetApplicationPartFactory(pluginAssembly).GetApplicationParts(pluginAssembly))
                manager.ApplicationParts.Add(part);
        }
    });

builder.Services.AddSingleton<PluginHost>();
builder.Services.AddScoped<AdminMenuBuilder>();
builder.Services.AddHostedService<ScheduleTaskRunner>();

var app = builder.Build();
EngineContext.Create(app.Services);

//store data, plugin descriptor, install on first start
var pluginHost = app.Services.GetRequiredService<PluginHost>();
using (var scope = app.Services.CreateScope())
{
    var seedPath = new[] { Path.Combine(app.Environment.ContentRootPath, "seed.json"), Path.Combine(AppContext.BaseDirectory, "seed.json") }
        .First(File.Exists);
    await SeedLoader.LoadAsync(scope.ServiceProvider, seedPath);
    pluginHost.RegisterDescriptor(scope.ServiceProvider);
}
if (!pluginHost.Descriptor.Installed)
    await pluginHost.InstallAsync();

app.UseRouting();

//routes of the plugin, then the admin area and the default route
foreach (var routeProvider in pluginAssembly.GetTypes()
    .Where(type => typeof(IRouteProvider).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
    .Select(type => (IRouteProvider)Activator.CreateInstance(type))
    .OrderByDescending(provider => provider.Priority))
{
    routeProvider.RegisterRoutes(app);
}
app.MapControllerRoute("areaRoute", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}", new { area = "Admin" });
app.MapLicenceServiceStandIn();

app.Run();

/// <summary>
/// The host program (public for WebApplicationFactory)
/// </summary>
public partial class Program { }
