/*
 * Checks how an orders query response is read into a PagedResult of OrderInfo. The paging counters
 * come from the root's child elements, and each element found at the relative path becomes an
 * order with its OrderLine children.
 */
using System.Xml.Linq;
using MelveVo.Plugin.Marketplace.FnacDarty.Api;

namespace FnacDarty.Tests;

/// <summary>
/// The marketplace responses the order jobs read
/// </summary>
public class ApiTests
{
    [Fact]
    public void Query_response_pages_are_read_with_their_orders_and_lines()
    {
        var root = XElement.Parse("""
            <orders_query_response status="OK">
              <Page>2</Page><TotalPaging>3</TotalPaging><NbTotalPerPage>1</NbTotalPerPage><NbTotalResult>3</NbTotalResult>
              <Orders>
                <Order>
                  <OrderId>ABC123</OrderId><LatestState>ToAccept</LatestState>
                  <OrderLine><OrderDetailId>2</OrderDetailId><SellerSku>HP-100</SellerSku><Quantity>3</Quantity><Price>79.90</Price></OrderLine>
                  <OrderLine><OrderDetailId>5</OrderDetailId><SellerSku>CB-010</SellerSku></OrderLine>
                </Order>
              </Orders>
            </orders_query_response>
            """);

        // The path is relative to the root element, and OrderInfo.FromXml maps each matched Order
        // element.
        var page = PagedResult<OrderInfo>.FromXml(root, "Orders/Order", OrderInfo.FromXml);

        Assert.Equal((2, 3, 3), (page.Page, page.TotalPaging, page.NbTotalResult));
        var order = Assert.Single(page.Items);
        Assert.Equal(("ABC123", "ToAccept"), (order.OrderId, order.State));
        // The second line has no Quantity or Price element, and both read as 0.
        Assert.Equal([(2, "HP-100", 3, 79.90m), (5, "CB-010", 0, 0m)],
            order.Lines.Select(line => (line.OrderDetailId, line.SellerSku, line.Quantity, line.Price)));

        // A null root gives an empty page with zero counters instead of throwing.
        var empty = PagedResult<OrderInfo>.FromXml(null, "Orders/Order", OrderInfo.FromXml);
        Assert.Equal((0, 0), (empty.Items.Count, empty.TotalPaging));
    }
}
