/*
 * Chooses the customer or supplier accounting party for invoice queries.
 */
namespace TorleLix.Xml.Documents.XPath.UblInvoice
{
	public enum PartyType
	{
		Customer,
		Supplier
	}
}
