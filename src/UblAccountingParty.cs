/*
 * Reads identifiers and names from one cac:Party element, running each relative XPath through the
 * shared namespace manager. GetIds and GetNames wrap the matches as UblPartyId and UblPartyName
 * objects, each tagged with its kind. Single-element selectors always return an object even when
 * nothing matches, so a missing value shows up as an entry with null text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace TorleLix.Xml.Documents.XPath.UblInvoice
{
	public class UblAccountingParty : IBusinessDocumentParty
	{
		protected XElement Element { get; }
		protected XmlNamespaceManager Manager { get; }

		public UblAccountingParty(XElement element, XmlNamespaceManager manager)
		{
			Element = element;
			Manager = manager;
		}

		public UblPartyId SelectPartyId(string expression, BusinessDocumentPartyIdType type)
		{
			return new UblPartyId(Element.XPathSelectElement(expression, Manager), type);
		}

		public IEnumerable<UblPartyId> SelectPartyIds(string expression, BusinessDocumentPartyIdType type)
		{
			return Element.XPathSelectElements(expression, Manager).Select(element => new UblPartyId(element, type));
		}

		/// <summary>
		/// The order is endpoint, legal company IDs, party identifications, then tax IDs. The
		/// endpoint entry is always present, and its Value may be null.
		/// </summary>
		public List<IBusinessDocumentPartyId> GetIds()
		{
			var endpointId = SelectPartyId("cbc:EndpointID", BusinessDocumentPartyIdType.CompanyEndpointId);
			var legalCompanyIds = SelectPartyIds("cac:PartyLegalEntity/cbc:CompanyID", BusinessDocumentPartyIdType.LegalCompanyId);
			var partyIds = SelectPartyIds("cac:PartyIdentification/cbc:ID", BusinessDocumentPartyIdType.PartyId);
			var taxCompanyIds = SelectPartyIds("cac:PartyTaxScheme/cbc:CompanyID", BusinessDocumentPartyIdType.TaxCompanyId);

			var list = new List<IBusinessDocumentPartyId>();

			if (endpointId != null) list.Add(endpointId);
			if (legalCompanyIds != null) list.AddRange(legalCompanyIds);
			if (partyIds != null) list.AddRange(partyIds);
			if (taxCompanyIds != null) list.AddRange(taxCompanyIds);

			return list;
		}

		public UblPartyName SelectPartyName(string expression, BusinessDocumentPartyNameType type)
		{
			return new UblPartyName(Element.XPathSelectElement(expression, Manager), type);
		}

		public IEnumerable<UblPartyName> SelectPartyNames(string expression, BusinessDocumentPartyNameType type)
		{
			return Element.XPathSelectElements(expression, Manager).Select(element => new UblPartyName(element, type));
		}

		/// <summary>
		/// All PartyName names come first, followed by exactly one legal-name entry, which is added
		/// even when RegistrationName is missing.
		/// </summary>
		public List<IBusinessDocumentPartyName> GetNames()
		{
			var partyNames = SelectPartyNames("cac:PartyName/cbc:Name", BusinessDocumentPartyNameType.PartyName);
			var legalName = SelectPartyName("cac:PartyLegalEntity/cbc:RegistrationName", BusinessDocumentPartyNameType.LegalName);
			var list  = new List<IBusinessDocumentPartyName>();
			if (partyNames != null) list.AddRange(partyNames);
			if (legalName != null) list.Add(legalName);
			return list;
		}
	}
}
