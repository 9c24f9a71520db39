// Stand-in for nopCommerce (Nop.Core.Domain.Logging): the stored log row.
namespace Nop.Core.Domain.Logging;

public class NopLogEntry : BaseEntity
{
    public string Level { get; set; }
    public string ShortMessage { get; set; }
    public string FullMessage { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}
