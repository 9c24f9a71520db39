// Stand-in for nopCommerce (Nop.Core.Domain.Media): imported by the plugin, nothing used.
namespace Nop.Core.Domain.Media;

public class Picture : BaseEntity { }
