/*
 * Wraps a name element as a typed party name. With a null element, Value stays null but Type is
 * still set.
 */
using System;
using System.Xml.Linq;

namespace TorleLix.Xml.Documents.XPath.UblInvoice
{
	public class UblPartyName : IBusinessDocumentPartyName
	{
		public UblPartyName(XElement element, BusinessDocumentPartyNameType type)
		{
			Type = type;
			if (element == null) return;
			Value = element.Value ?? "";
		}

		public string                      Value { get; }
		public BusinessDocumentPartyNameType Type  { get; }
	}
}
