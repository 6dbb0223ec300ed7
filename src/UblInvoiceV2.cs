/*
 * Reads and edits a UBL 2 invoice held by XPathDocumentBase, resolving the ubl, cbc, cac and sbd
 * prefixes from Namespaces in every XPath query. All party getters go through private helpers
 * keyed by PartyType. These put Customer or Supplier into paths such as
 * //cac:AccountingCustomerParty and join a schemeID and its text into one string through
 * CreatePartyId. Attachments live in AdditionalDocumentReference elements addressed by a 1-based
 * position, and new ones are inserted before an anchor element. Edits change the loaded tree in
 * place, so a read after an add or remove sees the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace TorleLix.Xml.Documents.XPath.UblInvoice
{
	public class UblInvoiceV2 : XPathDocumentBase, IBusinessDocument
	{
		/// <summary>
		/// Prefix map used by every XPath expression in this class. ubl is also returned as the
		/// root namespace, and sbd is used only for the envelope check.
		/// </summary>
		protected readonly Dictionary<string, string> Namespaces = new Dictionary<string, string>
			{
				{"ubl", "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2"},
				{"cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2"},
				{"cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2"},
				{"sbd", "http://www.unece.org/cefact/namespaces/StandardBusinessDocumentHeader" }
			};

		protected override Dictionary<string, string> GetNamespaces()
		{
			return Namespaces;
		}

		/// <summary>
		/// string() yields an empty string rather than null when the element is missing, and the
		/// same holds for every Evaluate("string(...)") getter in this class.
		/// </summary>
		public string GetInvoiceId()
		{
			return Evaluate("string(/ubl:Invoice/cbc:ID/text())");
		}

		public string GetProfileId()
		{
			return Evaluate("string(/ubl:Invoice/cbc:ProfileID/text())");
		}

		public string GetIssueDate()
		{
			return Evaluate("string(/ubl:Invoice/cbc:IssueDate/text())");
		}

		/// <summary>
		/// The // axis matches the amount at any depth, and string() takes the first match in
		/// document order.
		/// </summary>
		public string GetTaxExclusiveAmount()
		{
			return Evaluate("string(//cbc:TaxExclusiveAmount/text())");
		}

		public string GetTaxInclusiveAmount()
		{
			return Evaluate("string(//cbc:TaxInclusiveAmount/text())");
		}

		/// <summary>
		/// A scheme is accepted only when it is non-blank and at least three characters long. For
		/// example, "AB" fails, so CreatePartyId falls back to its XC rule.
		/// </summary>
		public bool ValidCompanySchemeId(string id)
		{
			if (string.IsNullOrWhiteSpace(id)) return false;
			return id.Length >= 3;
		}

		#region Customer party

		public bool ExistsCustomerPartyPartyIdentification()
		{
			return ExistsPartyPartyIdentification(PartyType.Customer);
		}

		public string GetCustomerLegalCompanyId()
		{
			return GetPartyLegalCompanyId(PartyType.Customer);
		}

		public string GetCustomerCompanyEndpointId()
		{
			return GetPartyCompanyEndpointId(PartyType.Customer);
		}

		public void SetCustomerCompanyEndpointId(string schemeId, string id)
		{
			SetPartyCompanyEndpointId(PartyType.Customer, schemeId, id);
		}

		public string GetCustomerTaxCompanyId()
		{
			return GetPartyTaxCompanyId(PartyType.Customer);
		}

		public string GetCustomerName()
		{
			return GetPartyName(PartyType.Customer);
		}

		public List<string> GetCustomerIds()
		{
			return GetPartyIds(PartyType.Customer);
		}

		public string GetCustomerParty()
		{
			return GetParty(PartyType.Customer);
		}

		public string GetCustomerPartyIdentification()
		{
			return GetPartyIdentification(PartyType.Customer);
		}

		/// <summary>
		/// Tries the contact email, then the direct text of AccountingContact, then that of
		/// BuyerContact. text() ignores text inside child elements, and null means all three were
		/// blank.
		/// </summary>
		public string GetCustomerContact()
		{
			var contact = Evaluate("string(//cac:AccountingCustomerParty/cac:Party/cac:Contact/cbc:ElectronicMail/text())");

			if (!string.IsNullOrWhiteSpace(contact)) return contact;

			contact = Evaluate("string(//cac:AccountingCustomerParty/cac:AccountingContact/text())");

			if (!string.IsNullOrWhiteSpace(contact)) return contact;

			contact = Evaluate("string(//cac:AccountingCustomerParty/cac:BuyerContact/text())");

			if (!string.IsNullOrWhiteSpace(contact)) return contact;

			return null;
		}

		/// <summary>
		/// Runs only when the customer has no PartyIdentification. It copies the highest-priority
		/// ID from GetCustomerParty into a new PartyIdentification placed before the first
		/// PartyName. First throws when the customer has no PartyName.
		/// </summary>
		public void AddCustomerPartyPartyIdentification()
		{
			if (!ExistsCustomerPartyPartyIdentification())
			{
				var partyNameElement = GetElements("//cac:AccountingCustomerParty/cac:Party/cac:PartyName").First();

				var cbc = Manager.LookupNamespace("cbc");

				var cac = Manager.LookupNamespace("cac");

				var party = GetCustomerParty();

				if (party == null) return;

				// Splits the combined ID back into scheme and value. "SCH:123" gives scheme "SCH"
				// and ID "123", and "a:b:c" gives scheme "a:b" and ID "c". Four or more parts
				// match no case and leave both empty.
				var qualifierAndIds = party.Split(':');

				var schemeId = "";
				var partyId = "";

				switch (qualifierAndIds.Length)
				{
					case 1:
						partyId = qualifierAndIds[0];
						break;
					case 2:
						schemeId = qualifierAndIds[0];
						partyId = qualifierAndIds[1];
						break;
					case 3:
						schemeId = qualifierAndIds[0] + ":" + qualifierAndIds[1];
						partyId = qualifierAndIds[2];
						break;
				}

				// The schemeID attribute is written even when it is empty, as it is for a one-part
				// value.
				var schemeIdAttribute = new XAttribute("schemeID", schemeId);
				var idElement = new XElement((XNamespace)cbc + "ID", partyId, schemeIdAttribute);
				partyNameElement.AddBeforeSelf(new XElement((XNamespace)cac + "PartyIdentification", idElement));
			}
		}

		#endregion

		#region Supplier party

		public string GetSupplierLegalCompanyId()
		{
			return GetPartyLegalCompanyId(PartyType.Supplier);
		}

		public string GetSupplierCompanyEndpointId()
		{
			return GetPartyCompanyEndpointId(PartyType.Supplier);
		}

		public void SetSupplierCompanyEndpointId(string schemeId, string id)
		{
			SetPartyCompanyEndpointId(PartyType.Supplier, schemeId, id);
		}

		public string GetSupplierTaxCompanyId()
		{
			return GetPartyTaxCompanyId(PartyType.Supplier);
		}

		public string GetSupplierName()
		{
			return GetPartyName(PartyType.Supplier);
		}

		public List<string> GetSupplierIds()
		{
			return GetPartyIds(PartyType.Supplier);
		}

		public string GetSupplierParty()
		{
			return GetParty(PartyType.Supplier);
		}

		public string GetSupplierPartyIdentification()
		{
			return GetPartyIdentification(PartyType.Supplier);
		}

		/// <summary>
		/// Unlike the other supplier getters, this returns the raw legal CompanyID text with no
		/// scheme prefix and no XC filter.
		/// </summary>
		public string GetSupplierCompanyId()
		{
			return GetPartyCompanyId(PartyType.Supplier);
		}

		#endregion

		#region Invoice Lines

		/// <summary>
		/// Select is lazy, so the lines are read from the tree again on each enumeration. Each
		/// value path is relative to its own InvoiceLine element.
		/// </summary>
		public IEnumerable<InvoiceLine> GetInvoiceLines()
		{
			return GetElements("//cac:InvoiceLine")
				.Select(line => new InvoiceLine
				{
					Id = GetElementValue(line, "cbc:ID"),
					Name = GetElementValue(line, "cac:Item/cbc:Name"),
					InvoicedQuantity = GetElementValue(line, "cbc:InvoicedQuantity"),
					AccountingCostCode = GetElementValue(line, "cbc:AccountingCostCode")
				});
		}

		#endregion

		#region Party

		/// <summary>
		/// For Customer this reads /ubl:Invoice/cac:AccountingCustomerParty/cac:Party. The absolute
		/// path needs Invoice to be the root, so an enveloped document must go through
		/// RemoveStandardBusinessDocumentEnvelope first.
		/// </summary>
		protected UblAccountingParty GetAccountingParty(PartyType type)
		{
			return new UblAccountingParty(GetElement($"/ubl:Invoice/cac:Accounting{type.GetUblValue()}Party/cac:Party"), Manager);
		}

		public IBusinessDocumentParty GetReceiver()
		{
			return GetAccountingParty(PartyType.Customer);
		}

		public IBusinessDocumentParty GetSender()
		{
			return GetAccountingParty(PartyType.Supplier);
		}

		#endregion

		#region Additional document reference

		private IEnumerable<XElement> GetAdditionalDocumentReferenceElements()
		{
			return GetElements("//cac:AdditionalDocumentReference");
		}

		private XElement GetAdditionalDocumentReferenceElement(int index)
		{
			return GetElement($"//cac:AdditionalDocumentReference[{index}]");
		}

		/// <summary>
		/// Index is the 1-based position passed in, and it is reused to look up the embedded
		/// attachment through GetAttachment.
		/// </summary>
		private AdditionalDocumentReference GetAdditionalDocumentReference(XElement element, int elementIndex)
		{
			return new AdditionalDocumentReference
			{
				Id = GetElementValue(element, "cbc:ID"),
				DocumentType = GetElementValue(element, "cbc:DocumentType"),
				Attachment = GetAttachment(elementIndex),
				Index = elementIndex
			};
		}

		/// <summary>
		/// index is 1-based across all AdditionalDocumentReference elements in document order.
		/// Returns null when that reference has no EmbeddedDocumentBinaryObject.
		/// </summary>
		public Attachment GetAttachment(int index)
		{
			var element = GetAttachementElement(index);
			if (element == null) return null;
			return new Attachment
			{
				FileName = element.Attribute("filename")?.Value,
				MimeCode = element.Attribute("mimeCode")?.Value,
				ContentsBase64 = element.Value
			};
		}

		public AdditionalDocumentReference GetAdditionalDocumentReference(int index)
		{
			var element = GetAdditionalDocumentReferenceElement(index);
			if (element == null) return null;
			return GetAdditionalDocumentReference(element, index);
		}

		/// <summary>
		/// Select's zero-based counter is shifted by one so that each item's Index matches the
		/// 1-based position that GetAttachment uses.
		/// </summary>
		public IEnumerable<AdditionalDocumentReference> GetAdditionalDocumentReferences()
		{
			return GetAdditionalDocumentReferenceElements()
				.Select((element, i) => GetAdditionalDocumentReference(element, i + 1));
		}

		/// <summary>
		/// Removes every reference, together with its embedded attachment, from the tree.
		/// </summary>
		public void RemoveAdditionalDocumentReferences()
		{
			var elements = GetAdditionalDocumentReferenceElements();
			if (elements == null) return;
			elements.Remove();
		}

		public void RemoveAdditionalDocumentReference(int index)
		{
			GetAdditionalDocumentReferenceElement(index)?.Remove();
		}

		/// <summary>
		/// Uses the attachment's file name as the reference ID and PrimaryImage as the
		/// DocumentType. A null attachment throws ArgumentException.
		/// </summary>
		public void AddAdditionalDocumentReferences(Attachment attachment)
		{
			if (attachment == null)
				throw new ArgumentException("Invalid attachment");

			AddAdditionalDocumentReferences(
				attachment, attachment?.FileName, DefaultAttachmentDocumentType);
		}

		/// <summary>
		/// Picks the insertion anchor. An existing first reference keeps new references grouped
		/// ahead of it. Otherwise the first ProjectReference, Signature or AccountingSupplierParty
		/// is used, checked in that order, and null is returned when none exists.
		/// </summary>
		private XElement GetBeforeElement()
		{
			var additionalDocumentReferences = GetAdditionalDocumentReferenceElements();
			if (additionalDocumentReferences.Any())
				return additionalDocumentReferences.First();

			XElement element = null;

			foreach (var xpath in new[]
			{
				"//cac:ProjectReference",
				"//cac:Signature",
				"//cac:AccountingSupplierParty"
			})
			{
				element = GetFirstElementOrNull(xpath);
				if (element != null)
					break;
			}

			return element;
		}

		private const string DefaultAttachmentDocumentType = "PrimaryImage";

		/// <summary>
		/// Throws when no anchor is found. Otherwise the new reference is inserted as a sibling
		/// just before the anchor.
		/// </summary>
		public void AddAdditionalDocumentReferences(Attachment attachment,
			string attachmentId,
			string documentType = DefaultAttachmentDocumentType)
		{
			XElement beforeElement = GetBeforeElement();

			if (beforeElement == null)
			{
				throw new Exception("Failed to add additional document reference " +
					"because first element could not be found");
			}

			AddAdditionalDocumentReferencesBefore(beforeElement, attachment, 
				attachmentId, documentType);
		}

		private XElement GetFirstElementOrNull(string xpath)
		{
			var elements = GetElements(xpath);
			if (elements != null && elements.Any())
				return elements.First();
			return null;
		}

		/// <summary>
		/// A null attachment still produces a reference with only ID and DocumentType. With an
		/// attachment, MimeCode and FileName must be non-null because XAttribute rejects a null
		/// value.
		/// </summary>
		private void AddAdditionalDocumentReferencesBefore(XElement beforElement,
			Attachment attachment,
			string id,
			string documentType)
		{
			XNamespace cbc = Manager.LookupNamespace("cbc");

			XNamespace cac = Manager.LookupNamespace("cac");

			var documentReferenceElement = new XElement(cac + "AdditionalDocumentReference");
			documentReferenceElement.Add(new XElement(cbc + "ID", id));
			documentReferenceElement.Add(new XElement(cbc + "DocumentType", documentType));

			if (attachment != null)
			{
				var attachmentElement = new XElement(cac + "Attachment");

				attachmentElement.Add(new XElement(cbc + "EmbeddedDocumentBinaryObject",
					attachment.ContentsBase64,
					new XAttribute("mimeCode", attachment.MimeCode),
					new XAttribute("filename", attachment.FileName)));

				documentReferenceElement.Add(attachmentElement);
			}

			beforElement.AddBeforeSelf(documentReferenceElement);
		}

		/// <summary>
		/// The parentheses apply the position to the whole document-order list. So index 2 means
		/// the second reference anywhere in the document, not the second child of one parent.
		/// </summary>
		private XElement GetAttachementElement(int index)
		{
			return GetElement(
				$"(//cac:AdditionalDocumentReference)[{index}]/cac:Attachment/cbc:EmbeddedDocumentBinaryObject");
		}

		#endregion

		#region IBusinessDocument

		public string GetDocumentRootNamespace()
		{
			return Namespaces["ubl"];
		}

		public string GetDocumentLocalName()
		{
			return "Invoice";
		}

		public string GetCustomizationId()
		{
			return Evaluate("string(/ubl:Invoice/cbc:CustomizationID/text())");
		}

		public string GetDocumentVersion()
		{
			return Evaluate("string(/ubl:Invoice/cbc:UBLVersionID/text())");
		}

		[Obsolete("Use GetDocumentVersion")]
		public string GetUblVersionId()
		{
			return GetDocumentVersion();
		}

		/// <summary>
		/// When an sbd:StandardBusinessDocument wraps the invoice, this reloads from the inner
		/// Invoice element so that the absolute /ubl:Invoice paths resolve. Without an envelope
		/// nothing changes.
		/// </summary>
		public void RemoveStandardBusinessDocumentEnvelope()
		{
			if (GetElement("//sbd:StandardBusinessDocument") == null) return;
			var element = GetElements("//ubl:Invoice").FirstOrDefault();
			if (element == null) return;
			Load(element);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Joins scheme and ID as "scheme:id" when the scheme passes ValidCompanySchemeId.
		/// Otherwise a bare ID is kept only if it starts with XC in any case. For example, ("",
		/// "xc5") gives "xc5", ("", "123") gives an empty string, and ("ABC", "") gives "ABC:",
		/// which GetParty counts as non-blank.
		/// </summary>
		public string CreatePartyId(string schemeId, string id)
		{
			if (ValidCompanySchemeId(schemeId))
				return schemeId + ":" + id;

			if (String.IsNullOrWhiteSpace(id)) return String.Empty;

			if (!id.ToUpper().StartsWith("XC")) return String.Empty;

			return id;
		}

		/// <summary>
		/// boolean() is true when at least one PartyIdentification exists under the party.
		/// </summary>
		private bool ExistsPartyPartyIdentification(PartyType type)
		{
			var partyType = type.GetUblValue();
			return Evaluate<bool>($"boolean(//cac:Accounting{partyType}Party/cac:Party/cac:PartyIdentification)");
		}


		/// <summary>
		/// Collects every non-blank ID in the same priority order GetParty uses: endpoint, legal,
		/// identification, then tax.
		/// </summary>
		private List<string> GetPartyIds(PartyType type)
		{
			var ids = new List<string>();

			var id = GetPartyCompanyEndpointId(type);
			if (!String.IsNullOrWhiteSpace(id)) ids.Add(id);

			id = GetPartyLegalCompanyId(type);
			if (!String.IsNullOrWhiteSpace(id)) ids.Add(id);

			id = GetPartyIdentification(type);
			if (!String.IsNullOrWhiteSpace(id)) ids.Add(id);

			id = GetPartyTaxCompanyId(type);
			if (!String.IsNullOrWhiteSpace(id)) ids.Add(id);

			return ids;
		}

		/// <summary>
		/// Returns the first non-blank ID in priority order, starting with the endpoint, or null
		/// when all four are blank.
		/// </summary>
		public string GetParty(PartyType type)
		{
			var id = GetPartyCompanyEndpointId(type);
			if (!String.IsNullOrWhiteSpace(id)) return id;

			id = GetPartyLegalCompanyId(type);
			if (!String.IsNullOrWhiteSpace(id)) return id;

			id = GetPartyIdentification(type);
			if (!String.IsNullOrWhiteSpace(id)) return id;

			id = GetPartyTaxCompanyId(type);
			if (!String.IsNullOrWhiteSpace(id)) return id;

			return null;
		}

		private string GetPartyLegalCompanyId(PartyType type)
		{
			var partyType = type.GetUblValue();
			var schemeId = Evaluate(
				$"string(//cac:Accounting{partyType}Party/cac:Party/cac:PartyLegalEntity/cbc:CompanyID/@schemeID)");
			var id = Evaluate($"string(//cac:Accounting{partyType}Party/cac:Party/cac:PartyLegalEntity/cbc:CompanyID/text())");
			return CreatePartyId(schemeId, id);
		}

		private string GetPartyCompanyId(PartyType type)
		{
			var partyType = type.GetUblValue();
			return Evaluate($"string(//cac:Accounting{partyType}Party/cac:Party/cac:PartyLegalEntity/cbc:CompanyID/text())");
		}

		/// <summary>
		/// Falls back to the legal RegistrationName only when PartyName/Name is empty or missing.
		/// </summary>
		private string GetPartyName(PartyType type)
		{
			var partyType = type.GetUblValue();
			var name = Evaluate($"string(//cac:Accounting{partyType}Party/cac:Party/cac:PartyName/cbc:Name/text())");
			if (String.IsNullOrEmpty(name))
				name = Evaluate($"string(//cac:Accounting{partyType}Party/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName/text())");
			return name;
		}

		private string GetPartyCompanyEndpointId(PartyType type)
		{
			var partyType = type.GetUblValue();
			var schemeId = Evaluate($"string(//cac:Accounting{partyType}Party/cac:Party/cbc:EndpointID/@schemeID)");
			var id = Evaluate($"string(//cac:Accounting{partyType}Party/cac:Party/cbc:EndpointID/text())");
			return CreatePartyId(schemeId, id);
		}

		/// <summary>
		/// Reuses an existing EndpointID or inserts a new one as the party's first child, then
		/// overwrites its text, schemeID and schemeAgencyID. Expects the party element to be
		/// present.
		/// </summary>
		private void SetPartyCompanyEndpointId(PartyType type, string schemeId, string id)
		{
			var partyType = type.GetUblValue();
			var node = GetElement($"//cac:Accounting{partyType}Party/cac:Party");
			var endpoint = node.XPathSelectElement("cbc:EndpointID", Manager);
			if (endpoint == null)
			{
				XNamespace cbc = Manager.LookupNamespace("cbc");
				endpoint = new XElement(cbc + "EndpointID");
				node.AddFirst(endpoint);
			}
			endpoint.Value = id;
			endpoint.SetAttributeValue("schemeID", schemeId);
			endpoint.SetAttributeValue("schemeAgencyID", "9");
		}

		private string GetPartyTaxCompanyId(PartyType type)
		{
			var partyType = type.GetUblValue();
			var schemeId = Evaluate(
				$"string(//cac:Accounting{partyType}Party/cac:Party/cac:PartyTaxScheme/cbc:CompanyID/@schemeID)");
			var id = Evaluate($"string(//cac:Accounting{partyType}Party/cac:Party/cac:PartyTaxScheme/cbc:CompanyID/text())");
			return CreatePartyId(schemeId, id);
		}

		/// <summary>
		/// Returns null when there is no PartyIdentification, so callers can tell an absent element
		/// from an ID that CreatePartyId reduced to empty.
		/// </summary>
		private string GetPartyIdentification(PartyType type)
		{
			if (!ExistsPartyPartyIdentification(type)) return null;
			var partyType = type.GetUblValue();
			var id = Evaluate($"string(//cac:Accounting{partyType}Party/cac:Party/cac:PartyIdentification/cbc:ID/text())");
			var schemeId = Evaluate($"string(//cac:Accounting{partyType}Party/cac:Party/cac:PartyIdentification/cbc:ID/@schemeID)");
			return CreatePartyId(schemeId, id);
		}
		#endregion

		#region Inner classes

		public class InvoiceLine
		{
			public string Id { get; set; }
			public string Name { get; set; }
			public string InvoicedQuantity { get; set; }
			public string AccountingCostCode { get; set; }
		}

		public class AdditionalDocumentReference
		{
			/// <summary>
			/// Holds the 1-based position the reference was read from.
			/// </summary>
			public int Index { get; set; }

			public string Id { get; set; }

			public string DocumentType { get; set; }

			public Attachment Attachment { get; set; }
		}

		public class Attachment
		{
			public string FileName { get; set; }

			public string MimeCode { get; set; }

			public string ContentsBase64 { get; set; }

			/// <summary>
			/// Decodes again on every read. Convert.FromBase64String throws on null or malformed
			/// Base64 text.
			/// </summary>
			public byte[] ContentsBytes
			{
				get { return Convert.FromBase64String(ContentsBase64); }
			}

			public string ContentsString
			{
				// Interprets the decoded bytes as UTF-8 text.
				get { return Encoding.UTF8.GetString(ContentsBytes); }
			}
		}

		#endregion
	}
}
