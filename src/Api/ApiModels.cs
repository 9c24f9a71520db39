/*
 * Reads Fnac Darty Partner API XML responses into typed results and builds request elements for
 * that API. Each FromXml method reads through FnacXml, which matches elements and attributes by
 * local name only, trims values and turns empty text into null, so absent data gives null
 * properties rather than exceptions. Status attributes are upper-cased on reading, so checks such
 * as IsFailed hold whatever case the response uses. Errors and warnings are collected as ApiError
 * records both for a whole batch and for each offer line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Api
{
    /// Result of the authentication: the partner token, its validity and the API version.
    public class AuthResult
    {
        public string Token { get; set; }

        public DateTime? ValidityUtc { get; set; }

        public string Version { get; set; }

        public static AuthResult FromXml(XElement root) => new()
        {
            Token = FnacXml.Text(root, "shop_partner_token"),
            ValidityUtc = FnacXml.Date(root, "token_validity_date"),
            Version = FnacXml.Text(root, "version")
        };
    }
    /// Status of a batch with the errors of the batch and the status of each offer line.
    public class BatchStatusResult
    {
        public string BatchId { get; set; }

        public string Status { get; set; }

        public IList<ApiError> Errors { get; set; } = new List<ApiError>();

        public IList<BatchOfferStatus> Offers { get; set; } = new List<BatchOfferStatus>();

        /// <summary>
        /// Status is upper-cased here so that IsFailed and callers can compare against upper-case
        /// values; a missing attribute leaves it null.
        /// </summary>
        public static BatchStatusResult FromXml(XElement root) => new()
        {
            BatchId = FnacXml.Text(root, "shop_batch_id"),
            Status = FnacXml.Attr(root, "status")?.ToUpperInvariant(),
            Errors = FnacXml.Errors(root),
            Offers = FnacXml.Children(root, "offer")
                .Select(BatchOfferStatus.FromXml).ToList()
        };
    }
    /// Status of one offer line of a batch with its own error list.
    public class BatchOfferStatus
    {
        public string SellerSku { get; set; }

        public string Status { get; set; }

        public string Action { get; set; }

        public IList<ApiError> Errors { get; set; } = new List<ApiError>();

        /// <summary>
        /// Relies on FromXml having upper-cased Status; a null status counts as not failed.
        /// </summary>
        public bool IsFailed => Status is "FAILED" or "ERROR";

        public string ProductFnacId { get; set; }

        public string OfferFnacId { get; set; }

        public static BatchOfferStatus FromXml(XElement element) => new()
        {
            SellerSku = FnacXml.Text(element, "shop_sku"),
            Status = FnacXml.Attr(element, "status")?.ToUpperInvariant(),
            Action = FnacXml.Attr(element, "action"),
            ProductFnacId = FnacXml.Text(element, "product_fnac_id"),
            OfferFnacId = FnacXml.Text(element, "offer_fnac_id"),
            Errors = FnacXml.Errors(element)
        };
    }
    /// A carrier from the carrier list. Global is set for carriers in global or international mode.
    public class CarrierInfo
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public bool Global { get; set; }

        public static CarrierInfo FromXml(XElement element)
        {
            var mode = FnacXml.Attr(element, "mode");
            return new CarrierInfo
            {
                Code = FnacXml.Attr(element, "code"),
                Name = FnacXml.Text(element, "name"),
                Global = mode == "GLOBAL" || string.Equals(mode, "INTERNATIONNAL", StringComparison.InvariantCultureIgnoreCase)
            };
        }
    }
    /// Helpers for reading and writing the Fnac Darty Partner API xml.
    /// Elements are written in the API namespace and read by their local name only. Dates are UTC in format
    /// yyyy-MM-ddTHH:mm:ssZ.
    public static class FnacXml
    {
        /// <summary>
        /// Used only when writing elements; the readers below ignore namespaces and compare local
        /// names.
        /// </summary>
        public static readonly XNamespace Ns = XNamespace.Get(FnacDartyDefaults.XmlNamespace);

        public static XElement Element(string name, params object[] value)
        {
            return new XElement(Ns + name, value);
        }

        /// Element with the value wrapped in a CDATA section.
        public static XElement CData(string name, string text, params XAttribute[] attributes)
        {
            var element = new XElement(Ns + name);
            // Attributes are added before the CDATA node so they stay on the element itself.
            foreach (var attribute in attributes)
                element.Add(attribute);
            // Null text becomes an empty CDATA section, so the element is always written with a
            // content node.
            element.Add(new XCData(text ?? string.Empty));
            return element;
        }

        /// <summary>
        /// Always two decimals with a dot, e.g. 12.5m gives "12.50" and 3.456m gives "3.46".
        /// </summary>
        public static string FormatDecimal(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);

        public static string FormatInt(int value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// SpecifyKind only relabels the value without converting it, so a local time passed in is
        /// written unchanged with the Z suffix.
        /// </summary>
        public static string FormatDate(DateTime utc) =>
            DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "Z";

        public static IEnumerable<XElement> Children(XElement parent, string name)
        {
            // A null parent yields an empty sequence instead of throwing, which lets the Child,
            // Text and Errors readers accept null parents.
            return parent?.Elements().Where(element => element.Name.LocalName == name)
                   ?? Array.Empty<XElement>();
        }

        public static XElement Child(XElement parent, string name)
        {
            return Children(parent, name).FirstOrDefault();
        }

        public static string Text(XElement parent, string name)
        {
            // Only the first matching child is read; whitespace-only content becomes null like a
            // missing element.
            var value = Child(parent, name)?.Value?.Trim();
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public static string Attr(XElement element, string name)
        {
            var value = element?.Attributes().FirstOrDefault(attribute => attribute.Name.LocalName == name)?.Value?.Trim();
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public static decimal? Dec(XElement parent, string name) =>
            decimal.TryParse(Text(parent, name), NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : null;

        public static int? Int(XElement parent, string name) => ParseInt(Text(parent, name));

        public static int? ParseInt(string text)
        {
            // Trace: "5" parses directly; "5.000000" fails here, parses as decimal 5, equals its
            // truncation and is in range, so 5; "5.5" or null text gives null.
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
                return value;

            // a decimal without fractional part (e.g. "5.000000") is accepted as a whole number
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var dec) &&
                   dec == decimal.Truncate(dec) && dec >= int.MinValue && dec <= int.MaxValue
                ? (int)dec : null;
        }

        public static DateTime? Date(XElement parent, string name) => ParseDate(Text(parent, name));

        public static DateTime? ParseDate(string text)
        {
            // AssumeUniversal makes text without an offset count as UTC; text with an offset is
            // converted to UTC by UtcDateTime.
            return string.IsNullOrWhiteSpace(text) ? null :
                DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal,
                    out var value) ? value.UtcDateTime : null;
        }

        /// Error/warning list with the TYPE and CODE attributes.
        public static IList<ApiError> Errors(XElement parent) => Children(parent, "error")
            .Select(error => new ApiError(Attr(error, "TYPE"), Attr(error, "CODE"), error.Value?.Trim()))
            .ToList();

        public static string FormatErrors(IEnumerable<ApiError> errors)
        {
            // A null list gives an empty string rather than throwing.
            return string.Join(" | ", errors?.Select(error => error.ToString()) ?? Array.Empty<string>());
        }
    }
    /// One ERROR or WARNING element.
    public record ApiError(string Severity, string Code, string Text)
    {
        /// <summary>
        /// A null Severity is not a warning.
        /// </summary>
        public bool IsWarning => string.Equals(Severity, "WARNING", StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// With a code the result is "[CODE] text", trimmed at the end so null text leaves
        /// "[CODE]"; without a code it is the text or an empty string.
        /// </summary>
        public override string ToString() => !string.IsNullOrEmpty(Code) ? $"[{Code}] {Text}".TrimEnd() : Text ?? string.Empty;
    }
}
