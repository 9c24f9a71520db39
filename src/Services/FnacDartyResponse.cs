/*
 * Holds one HTTP exchange with the FnacDarty API and turns its XML body into a success flag and
 * error text. Read needs StatusCode, Body and Service set first; it parses Body into Root, reads
 * the Status attribute and error list through FnacXml, then decides IsSuccess. FormatDetails later
 * builds log text from the request, the response and Error.
 */
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using System.Text;
using System.Xml.Linq;
namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;
public class FnacDartyResponse
{
    public bool IsSuccess { get; set; }
    public int StatusCode { get; set; }
    public string Status { get; set; }
    public IList<ApiError> Errors { get; set; } = new List<ApiError>();
    public XElement Root { get; set; }
    public string Error { get; set; }
    public string ErrorCode { get; set; }
    public string Service { get; set; }
    public string Method { get; set; }
    public string Url { get; set; }
    public string RequestBody { get; set; }
    public string Body { get; set; }
    public int DurationMs { get; set; }

    public void Read(string[] acceptedStatuses)
    {
        var httpSuccess = StatusCode >= 200 && StatusCode < 300;
        var httpCode = httpSuccess ? string.Empty : $"HTTP {StatusCode}";
        try
        {
            // A blank or unparsable body leaves Root null, which the next branch reports as
            // failure.
            Root = string.IsNullOrWhiteSpace(Body) ? null : XDocument.Parse(Body).Root;
        }
        catch (Exception)
        {
            Root = null;
        }
        if (Root == null)
        {
            IsSuccess = false;
            var body = Body ?? string.Empty;
            // Error becomes the HTTP code followed by at most the first 500 body characters.
            Error = $"HTTP {StatusCode}{(body.Length > 500 ? body.Substring(0, 500) : body)}".TrimEnd();
            return;
        }
        // Status is upper-cased, so acceptedStatuses entries must be upper-case to match.
        Status = FnacXml.Attr(Root, "Status")?.ToUpperInvariant();
        Errors = FnacXml.Errors(Root);
        ErrorCode = Errors.FirstOrDefault(error => !string.IsNullOrEmpty(error.Code))?.Code;
        // Any error not flagged as a warning fails the call, except for batch-status responses.
        var businessError = Service != FnacDartyDefaults.ServiceBatchStatus && Errors.Any(error => !error.IsWarning);
        var authenticationError = string.Equals(ErrorCode, FnacDartyDefaults.ErrorAuthentication, StringComparison.InvariantCultureIgnoreCase);
        // Example: HTTP 200 with an accepted Status and only warnings succeeds; the same with one
        // non-warning error fails.
        IsSuccess = httpSuccess && Status != null && acceptedStatuses.Contains(Status) && !businessError && !authenticationError;
        if (!IsSuccess)
        {
            var details = FnacXml.FormatErrors(Errors);
            Error = httpCode + (Status ?? "RESPONSE") + (string.IsNullOrEmpty(details) ? string.Empty : " | " + details);
        }
    }

    public string FormatDetails()
    {
        var builder = new StringBuilder();
        builder.AppendLine($"{Method} {Url}");
        if (!string.IsNullOrEmpty(RequestBody)) builder.AppendLine(PrettyXml(RequestBody));
        builder.AppendLine();
        // A StatusCode of 0 means no HTTP response was recorded.
        builder.AppendLine(StatusCode > 0 ? $"HTTP {StatusCode} - {DurationMs} ms" : "No HTTP response");
        if (!string.IsNullOrEmpty(Body)) builder.AppendLine(PrettyXml(Body));
        if (!string.IsNullOrEmpty(Error)) { builder.AppendLine(); builder.AppendLine($"ERROR: {Error}"); }
        return FnacDartyLogService.Truncate(builder.ToString().TrimEnd(), FnacDartyDefaults.MaxLoggedBodyLength);
    }

    private static string PrettyXml(string xml)
    {
        // Text that does not parse as XML is returned unchanged.
        try { return XDocument.Parse(xml).ToString(); } catch { return xml; }
    }
}
