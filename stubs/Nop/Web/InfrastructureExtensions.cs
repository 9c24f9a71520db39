// Stand-in for nopCommerce (Nop.Web.Framework.Infrastructure.Extensions): service registration of the stand-in.
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Tax;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Services.Tax;

namespace Nop.Web.Framework.Infrastructure.Extensions;

public static class HttpClientBuilderExtensions
{
    /// <summary>No proxy is configured in the stand-in: the builder is returned unchanged</summary>
    public static IHttpClientBuilder WithProxy(this IHttpClientBuilder httpClientBuilder) => httpClientBuilder;
}

public static class NopStandInServiceCollectionExtensions
{
    /// <summary>
    /// Registers every stand-in service: one in-memory data store, repositories, store services, settings
    /// </summary>
    public static IServiceCollection AddNopStandIn(this IServiceCollection services)
    {
        services.AddHttpContextAccessor();

        //data: one store for the whole application; plugins management is granted to administrators from the start
        var store = new MemoryDataStore();
        store.Seed(new PermissionGrant
        {
            PermissionSystemName = StandardPermission.Configuration.MANAGE_PLUGINS,
            CustomerRoleSystemName = NopCustomerDefaults.AdministratorsRoleName
        });
        services.TryAddSingleton(store);
        services.TryAddSingleton(typeof(IRepository<>), typeof(EntityRepository<>));

        //application-wide state
        services.TryAddSingleton<PluginService>();
        services.TryAddSingleton<IPluginService>(sp => sp.GetRequiredService<PluginService>());
        services.TryAddSingleton<INotificationService, NotificationService>();
        services.TryAddSingleton<INopFileProvider>(sp =>
            new NopFileProvider(sp.GetService<IWebHostEnvironment>()?.ContentRootPath ?? AppContext.BaseDirectory));

        //services
        services.TryAddScoped<IEventPublisher, EventPublisher>();
        services.TryAddScoped<IWorkContext, WorkContext>();
        services.TryAddScoped<ISettingService, SettingService>();
        services.TryAddScoped<ILocalizationService, LocalizationService>();
        services.TryAddScoped<ILanguageService, LanguageService>();
        services.TryAddScoped<ILogger, DefaultLogger>();
        services.TryAddScoped<IDateTimeHelper, DateTimeHelper>();
        services.TryAddScoped<IGenericAttributeService, GenericAttributeService>();
        services.TryAddScoped<IAddressService, AddressService>();
        services.TryAddScoped<ICustomerService, CustomerService>();
        services.TryAddScoped<ICurrencyService, CurrencyService>();
        services.TryAddScoped<ICountryService, CountryService>();
        services.TryAddScoped<IStateProvinceService, StateProvinceService>();
        services.TryAddScoped<IProductService, ProductService>();
        services.TryAddScoped<IProductAttributeService, ProductAttributeService>();
        services.TryAddScoped<IProductAttributeParser, ProductAttributeParser>();
        services.TryAddScoped<IProductAttributeFormatter, ProductAttributeFormatter>();
        services.TryAddScoped<ICategoryService, CategoryService>();
        services.TryAddScoped<IOrderService, OrderService>();
        services.TryAddScoped<IOrderProcessingService, OrderProcessingService>();
        services.TryAddScoped<ICustomNumberFormatter, CustomNumberFormatter>();
        services.TryAddScoped<IShipmentService, ShipmentService>();
        services.TryAddScoped<IStoreService, StoreService>();
        services.TryAddScoped<IStoreMappingService, StoreMappingService>();
        services.TryAddScoped<ITaxService, TaxService>();
        services.TryAddScoped<IEncryptionService, EncryptionService>();
        services.TryAddScoped<IPermissionService, PermissionService>();
        services.TryAddScoped<IScheduleTaskService, ScheduleTaskService>();

        //settings, read from the setting service at each scope
        services.AddSettings<AddressSettings>();
        services.AddSettings<CurrencySettings>();
        services.AddSettings<CustomerSettings>();
        services.AddSettings<TaxSettings>();

        return services;
    }

    /// <summary>Registers a settings class loaded through ISettingService in each scope</summary>
    public static IServiceCollection AddSettings<TSettings>(this IServiceCollection services) where TSettings : class, Nop.Core.Configuration.ISettings, new()
    {
        // Settings load here without a store id, whereas nopCommerce loads them for the current
        // store.
        services.TryAddScoped(sp => sp.GetRequiredService<ISettingService>().LoadSettingAsync<TSettings>().GetAwaiter().GetResult());
        return services;
    }
}
