/*
 * Maps marketplace offer XML in both directions. OfferInfo is built from a returned offer element
 * by reading its named children through FnacXml. OfferUpdate turns a pending change into an Offer
 * element for sending. The two classes are independent and keep no state beyond their own
 * properties.
 */
using System.Xml.Linq;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Api
{
    public class OfferInfo
    {
        public string ProductName { get; set; }
        public string ProductFnacId { get; set; }
        public string OfferFnacId { get; set; }
        public string SellerSku { get; set; }
        public decimal? Price { get; set; }
        public int? ProductState { get; set; }
        public int? Quantity { get; set; }
        public string Description { get; set; }
        public string ProductUrl { get; set; }
        public string Image { get; set; }
        public int? TimeToShip { get; set; }
        public bool? IsFulfilled { get; set; }

        /// <summary>
        /// Each property is read from the child element of the same name, and nullable values pass
        /// through as FnacXml returns them. IsFulfilled uses bool.TryParse, which accepts "true" or
        /// "false" in any letter case, so any other text, including null, gives null rather than
        /// false.
        /// </summary>
        public static OfferInfo FromXml(XElement element) => new OfferInfo
        {
            ProductName = FnacXml.Text(element, "ProductName"),
            ProductFnacId = FnacXml.Text(element, "ProductFnacId"),
            OfferFnacId = FnacXml.Text(element, "OfferFnacId"),
            SellerSku = FnacXml.Text(element, "SellerSku"),
            Price = FnacXml.Dec(element, "Price"),
            ProductState = FnacXml.Int(element, "ProductState"),
            Quantity = FnacXml.Int(element, "Quantity"),
            Description = FnacXml.Text(element, "Description"),
            ProductUrl = FnacXml.Text(element, "ProductUrl"),
            Image = FnacXml.Text(element, "Image"),
            TimeToShip = FnacXml.Int(element, "TimeToShip"),
            IsFulfilled = bool.TryParse(FnacXml.Text(element, "IsFulfilled"), out var isFulfilled) ? isFulfilled : null
        };
    }

    /// <summary>One offer to create/update, keyed by EAN or SellerSku.</summary>
    public class OfferUpdate
    {
        public string Ean { get; set; }
        public string SellerSku { get; set; }
        public decimal? Price { get; set; }
        public int? ProductState { get; set; }
        public int? Quantity { get; set; }
        public string Description { get; set; }
        public string LogisticTypeId { get; set; }
        public int? TimeToShip { get; set; }
        public string Treatment { get; set; }

        /// <summary>
        /// Appends children in a fixed order, writing each field only when it is set. For example,
        /// Price 12.5 with Quantity null emits a Price child and no Quantity child.
        /// </summary>
        public XElement ToXml()
        {
            var offer = FnacXml.Element("Offer");
            // A null or empty Ean writes no ProductReference. Otherwise the reference carries the
            // EAN type attribute.
            if (!string.IsNullOrEmpty(Ean))
                offer.Add(FnacXml.Element("ProductReference", new XAttribute("type", FnacDartyDefaults.ProductReferenceTypeEan), Ean));
            // SellerSku is written in every case, as CData with the SellerSku reference-type
            // attribute.
            offer.Add(FnacXml.CData("SellerSku", SellerSku, new XAttribute("type", FnacDartyDefaults.OfferReferenceTypeSellerSku)));
            if (Price.HasValue) offer.Add(FnacXml.Element("Price", FnacXml.FormatDecimal(Price.Value)));
            if (ProductState.HasValue) offer.Add(FnacXml.Element("ProductState", FnacXml.FormatInt(ProductState.Value)));
            if (Quantity.HasValue) offer.Add(FnacXml.Element("Quantity", FnacXml.FormatInt(Quantity.Value)));
            // Description goes in CData, while LogisticTypeId and Treatment are plain text
            // elements.
            if (!string.IsNullOrEmpty(Description)) offer.Add(FnacXml.CData("Description", Description));
            if (!string.IsNullOrEmpty(LogisticTypeId)) offer.Add(FnacXml.Element("LogisticTypeId", LogisticTypeId));
            if (TimeToShip.HasValue) offer.Add(FnacXml.Element("TimeToShip", FnacXml.FormatInt(TimeToShip.Value)));
            if (!string.IsNullOrEmpty(Treatment)) offer.Add(FnacXml.Element("Treatment", Treatment));
            return offer;
        }
    }
}
