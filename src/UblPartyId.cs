/*
 * Wraps an identifier element as a typed party ID and copies its text and schemeID attribute. A
 * null element leaves both null but still sets Type.
 */
using System.Xml.Linq;

namespace TorleLix.Xml.Documents.XPath.UblInvoice
{
	public class UblPartyId : IBusinessDocumentPartyId
	{
		public UblPartyId(XElement element, BusinessDocumentPartyIdType type)
		{
			Type = type;
			if (element == null) return;
			SchemeId = element.Attribute("schemeID")?.Value;
			Value    = element.Value ?? "";
		}

		public string                    SchemeId { get; }
		public string                    Value    { get; }
		public BusinessDocumentPartyIdType Type     { get; }
	}
}
