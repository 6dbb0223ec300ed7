/*
 * Turns an XDocument into a loaded UblInvoiceV2 only when its root is Invoice in the UBL 2 invoice
 * namespace. Any other root yields null.
 */
using System.Xml.Linq;

namespace TorleLix.Xml.Documents.XPath.UblInvoice
{
	public class UblInvoiceV2Builder : IBusinessDocumentBuilder
	{
		public IBusinessDocument CreateBusinessDocumentOrNull(XDocument xml)
		{
			var name = xml.Root.Name;

			if (name.LocalName == "Invoice" && name.NamespaceName == "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2")
			{
				var invoice = new UblInvoiceV2();
				invoice.Load(xml);
				return invoice;
			}

			return null;
		}
	}
}
