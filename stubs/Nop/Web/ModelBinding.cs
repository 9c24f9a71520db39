// Stand-in for nopCommerce (Nop.Web.Framework.Mvc.ModelBinding): localized display names, no-trim marker.
using System.ComponentModel;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Web.Framework.Mvc.ModelBinding;

/// <summary>Display name read from the locale resource with that key</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public class NopResourceDisplayNameAttribute(string resourceKey) : DisplayNameAttribute(resourceKey)
{
    public string ResourceKey { get; } = resourceKey;

    public override string DisplayName =>
        EngineContext.Current?.Resolve<ILocalizationService>()?.GetResourceAsync(ResourceKey).GetAwaiter().GetResult() ?? ResourceKey;
}

[AttributeUsage(AttributeTargets.Property)]
public class NoTrimAttribute : Attribute { }
