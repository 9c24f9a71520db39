/*
 * Models the order side of the marketplace API. OrderInfo, OrderLineInfo and AddressInfo are
 * filled from returned order XML, and OrderUpdate and OrderUpdateLine serialize a requested change
 * into an Order element. OrderUpdateResult and its order and line results parse the reply to such
 * a request. Parsing descends the tree, with each FromXml reading its own element and handing
 * child elements to the next class's FromXml. Status checks on the results compare against
 * FnacDartyDefaults.StatusOk ignoring letter case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Api
{
    public class OrderInfo
    {
        public string ShopId { get; set; }
        public string ClientId { get; set; }
        public string ClientFirstName { get; set; }
        public string ClientLastName { get; set; }
        public string ClientEmail { get; set; }
        public string AdherentNumber { get; set; }
        public string OrderId { get; set; }
        public string ClientCulture { get; set; }
        /// <summary>
        /// Filled from the LatestState element, not from an element named State.
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// The Utc dates are read from CreatedAt, UpdatedAt, MaxExpeditionDate and MaxDeliveryDate,
        /// whose element names lack the Utc suffix.
        /// </summary>
        public DateTime? CreatedAtUtc { get; set; }
        public DateTime? UpdatedAtUtc { get; set; }
        public DateTime? MaxExpeditionDateUtc { get; set; }
        public DateTime? MaxDeliveryDateUtc { get; set; }
        public decimal? Fees { get; set; }
        public string InvoiceNumberReference { get; set; }
        public decimal? VatRate { get; set; }
        public int? NbMessages { get; set; }
        public string DeliveryNote { get; set; }
        /// <summary>
        /// Starts as an empty list so a new instance can be filled without a null check. FromXml
        /// replaces it with the parsed lines.
        /// </summary>
        public IList<OrderLineInfo> Lines { get; set; } = new List<OrderLineInfo>();
        public AddressInfo ShippingAddress { get; set; }
        public AddressInfo BillingAddress { get; set; }

        /// <summary>
        /// Scalar fields come from children of the same name, except State. The Shipping and
        /// Billing children go to AddressInfo.FromXml, which returns null for a null element, so an
        /// address is null whenever FnacXml.Child gives null. Each OrderLine child becomes one
        /// OrderLineInfo in document order, so an order with no OrderLine children gets an empty
        /// Lines list.
        /// </summary>
        public static OrderInfo FromXml(XElement element) => new OrderInfo
        {
            ShopId = FnacXml.Text(element, "ShopId"),
            ClientId = FnacXml.Text(element, "ClientId"),
            ClientFirstName = FnacXml.Text(element, "ClientFirstName"),
            ClientLastName = FnacXml.Text(element, "ClientLastName"),
            ClientEmail = FnacXml.Text(element, "ClientEmail"),
            AdherentNumber = FnacXml.Text(element, "AdherentNumber"),
            OrderId = FnacXml.Text(element, "OrderId"),
            ClientCulture = FnacXml.Text(element, "ClientCulture"),
            State = FnacXml.Text(element, "LatestState"),
            CreatedAtUtc = FnacXml.Date(element, "CreatedAt"),
            UpdatedAtUtc = FnacXml.Date(element, "UpdatedAt"),
            MaxExpeditionDateUtc = FnacXml.Date(element, "MaxExpeditionDate"),
            MaxDeliveryDateUtc = FnacXml.Date(element, "MaxDeliveryDate"),
            Fees = FnacXml.Dec(element, "Fees"),
            InvoiceNumberReference = FnacXml.Text(element, "InvoiceNumberReference"),
            VatRate = FnacXml.Dec(element, "VatRate"),
            NbMessages = FnacXml.Int(element, "NbMessages"),
            DeliveryNote = FnacXml.Text(element, "DeliveryNote"),
            ShippingAddress = AddressInfo.FromXml(FnacXml.Child(element, "Shipping")),
            BillingAddress = AddressInfo.FromXml(FnacXml.Child(element, "Billing")),
            Lines = FnacXml.Children(element, "OrderLine").Select(OrderLineInfo.FromXml).ToList()
        };
    }

    public class OrderLineInfo
    {
        /// <summary>
        /// Non-nullable, so FromXml turns a null from FnacXml.Int into 0. A stored 0 cannot be told
        /// apart from a null result.
        /// </summary>
        public int OrderDetailId { get; set; }
        public string State { get; set; }
        public string ProductFnacId { get; set; }
        public string ProductName { get; set; }
        public string OfferFnacId { get; set; }
        public string SellerSku { get; set; }
        public decimal Price { get; set; }
        public decimal? Fees { get; set; }
        public int? ProductState { get; set; }
        public int Quantity { get; set; }
        public string Description { get; set; }
        public DateTime? CreatedAtUtc { get; set; }
        public DateTime? DebitedAtUtc { get; set; }
        public DateTime? ReceivedAtUtc { get; set; }
        public DateTime? RefusedAtUtc { get; set; }
        public string ProductUrl { get; set; }
        public string TrackingNumber { get; set; }
        public string TrackingClientId { get; set; }
        public string ExpeditionCountryCode { get; set; }
        public string TypeLabel { get; set; }
        public decimal? ShippingPrice { get; set; }
        public int? ShippingMethod { get; set; }

        /// <summary>
        /// Like OrderInfo, this takes State from LatestState. OrderDetailId, Price and Quantity
        /// fall back to 0 when FnacXml returns null, so a line whose Quantity yields null reads as
        /// Quantity 0. The other numeric and date fields keep null.
        /// </summary>
        public static OrderLineInfo FromXml(XElement element) => new OrderLineInfo
        {
            OrderDetailId = FnacXml.Int(element, "OrderDetailId") ?? 0,
            State = FnacXml.Text(element, "LatestState"),
            ProductFnacId = FnacXml.Text(element, "ProductFnacId"),
            ProductName = FnacXml.Text(element, "ProductName"),
            OfferFnacId = FnacXml.Text(element, "OfferFnacId"),
            SellerSku = FnacXml.Text(element, "SellerSku"),
            Price = FnacXml.Dec(element, "Price") ?? 0m,
            Fees = FnacXml.Dec(element, "Fees"),
            ProductState = FnacXml.Int(element, "ProductState"),
            Quantity = FnacXml.Int(element, "Quantity") ?? 0,
            Description = FnacXml.Text(element, "Description"),
            CreatedAtUtc = FnacXml.Date(element, "CreatedAt"),
            DebitedAtUtc = FnacXml.Date(element, "DebitedAt"),
            ReceivedAtUtc = FnacXml.Date(element, "ReceivedAt"),
            RefusedAtUtc = FnacXml.Date(element, "RefusedAt"),
            ProductUrl = FnacXml.Text(element, "ProductUrl"),
            TrackingNumber = FnacXml.Text(element, "TrackingNumber"),
            TrackingClientId = FnacXml.Text(element, "TrackingClientId"),
            ExpeditionCountryCode = FnacXml.Text(element, "ExpeditionCountryCode"),
            TypeLabel = FnacXml.Text(element, "TypeLabel"),
            ShippingPrice = FnacXml.Dec(element, "ShippingPrice"),
            ShippingMethod = FnacXml.Int(element, "ShippingMethod")
        };
    }

    public class AddressInfo
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string Mobile { get; set; }
        public int? FnacShopRef { get; set; }
        public string Nif { get; set; }

        /// <summary>
        /// Returns null for a null element so callers can pass an optional child straight in. The
        /// names Firstname, Lastname and Zipcode differ in case from their properties, so renaming
        /// a property must not change the string it reads.
        /// </summary>
        public static AddressInfo FromXml(XElement element)
        {
            if (element == null)
                return null;
            return new AddressInfo
            {
                FirstName = FnacXml.Text(element, "Firstname"),
                LastName = FnacXml.Text(element, "Lastname"),
                Company = FnacXml.Text(element, "Company"),
                Address1 = FnacXml.Text(element, "Address1"),
                Address2 = FnacXml.Text(element, "Address2"),
                Address3 = FnacXml.Text(element, "Address3"),
                ZipCode = FnacXml.Text(element, "Zipcode"),
                City = FnacXml.Text(element, "City"),
                State = FnacXml.Text(element, "State"),
                Country = FnacXml.Text(element, "Country"),
                Phone = FnacXml.Text(element, "Phone"),
                Mobile = FnacXml.Text(element, "Mobile"),
                FnacShopRef = FnacXml.Int(element, "FnacShopRef"),
                Nif = FnacXml.Text(element, "Nif")
            };
        }
    }

    public class OrderUpdate
    {
        public string OrderId { get; set; }
        public string Action { get; set; }
        public IList<OrderUpdateLine> Lines { get; set; } = new List<OrderUpdateLine>();

        /// <summary>
        /// The action and orderid attributes are always present, set to empty when the property is
        /// null, and each line's XML is then appended in list order. Lines must not be null because
        /// it is enumerated directly. An empty list gives an Order element with attributes only.
        /// </summary>
        public XElement ToXml()
        {
            var order = FnacXml.Element("Order", new XAttribute("action", Action ?? string.Empty), new XAttribute("orderid", OrderId ?? string.Empty));
            foreach (var line in Lines)
                order.Add(line.ToXml());
            return order;
        }
    }

    public class OrderUpdateLine
    {
        public int OrderDetailId { get; set; }
        public string Action { get; set; }
        public string TrackingNumber { get; set; }
        public string TrackingCompany { get; set; }
        public string TrackingClientId { get; set; }
        public string RefundReason { get; set; }
        public string ExpeditionCountryCode { get; set; }

        /// <summary>
        /// OrderDetailId and Action are always written, with Action as an empty element when null.
        /// Each optional field is added only when non-empty: tracking values as CData, and
        /// RefundReason and ExpeditionCountryCode as plain text. For OrderDetailId 42 with only
        /// TrackingNumber set, the line holds OrderDetailId, Action and TrackingNumber children in
        /// that order.
        /// </summary>
        public XElement ToXml()
        {
            var line = FnacXml.Element("OrderLine",
                FnacXml.Element("OrderDetailId", FnacXml.FormatInt(OrderDetailId)),
                FnacXml.Element("Action", Action ?? string.Empty));
            if (!string.IsNullOrEmpty(TrackingNumber))
                line.Add(FnacXml.CData("TrackingNumber", TrackingNumber));
            if (!string.IsNullOrEmpty(TrackingCompany))
                line.Add(FnacXml.CData("TrackingCompany", TrackingCompany));
            if (!string.IsNullOrEmpty(TrackingClientId))
                line.Add(FnacXml.CData("TrackingClientId", TrackingClientId));
            if (!string.IsNullOrEmpty(RefundReason))
                line.Add(FnacXml.Element("RefundReason", RefundReason));
            if (!string.IsNullOrEmpty(ExpeditionCountryCode))
                line.Add(FnacXml.Element("ExpeditionCountryCode", ExpeditionCountryCode));
            return line;
        }
    }

    public class OrderUpdateResult
    {
        public IList<OrderUpdateOrderResult> Orders { get; set; } = new List<OrderUpdateOrderResult>();

        /// <summary>
        /// Builds one OrderUpdateOrderResult per Order child of the reply root, in document order.
        /// </summary>
        public static OrderUpdateResult FromXml(XElement root) => new OrderUpdateResult
        {
            Orders = FnacXml.Children(root, "Order").Select(OrderUpdateOrderResult.FromXml).ToList()
        };
    }

    public class OrderUpdateOrderResult
    {
        public string OrderId { get; set; }
        public string Status { get; set; }
        public string State { get; set; }
        public IList<ApiError> Errors { get; set; } = new List<ApiError>();
        public IList<OrderUpdateLineResult> Lines { get; set; } = new List<OrderUpdateLineResult>();

        /// <summary>
        /// Checks only the order's own Status, so a failed line result does not make this false.
        /// Callers that need every line to succeed must also check Lines.
        /// </summary>
        public bool IsOk => string.Equals(Status, FnacDartyDefaults.StatusOk, StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// Errors come from FnacXml.Errors on this element, and nested OrderLine children are
        /// parsed into line results.
        /// </summary>
        public static OrderUpdateOrderResult FromXml(XElement element) => new OrderUpdateOrderResult
        {
            OrderId = FnacXml.Text(element, "OrderId"),
            Status = FnacXml.Text(element, "Status"),
            State = FnacXml.Text(element, "State"),
            Errors = FnacXml.Errors(element),
            Lines = FnacXml.Children(element, "OrderLine").Select(OrderUpdateLineResult.FromXml).ToList()
        };
    }

    public class OrderUpdateLineResult
    {
        /// <summary>
        /// Becomes 0 when FnacXml.Int returns null, so a line result without a readable id shows
        /// OrderDetailId 0.
        /// </summary>
        public int OrderDetailId { get; set; }
        public string Status { get; set; }
        public string State { get; set; }
        public IList<ApiError> Errors { get; set; } = new List<ApiError>();

        /// <summary>
        /// Applies the same case-insensitive comparison as the order-level IsOk, but to this line's
        /// Status alone.
        /// </summary>
        public bool IsOk => string.Equals(Status, FnacDartyDefaults.StatusOk, StringComparison.InvariantCultureIgnoreCase);

        public static OrderUpdateLineResult FromXml(XElement element) => new OrderUpdateLineResult
        {
            OrderDetailId = FnacXml.Int(element, "OrderDetailId") ?? 0,
            Status = FnacXml.Text(element, "Status"),
            State = FnacXml.Text(element, "State"),
            Errors = FnacXml.Errors(element)
        };
    }
}
