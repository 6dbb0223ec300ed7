/*
 * One test for each job that the library offers its callers, run through UblInvoiceV2Builder on a
 * small UBL 2 invoice, as a caller would.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using TorleLix.Xml.Documents;
using TorleLix.Xml.Documents.XPath.UblInvoice;
using Xunit;

namespace TorleLix.Xml.Documents.Tests
{
	/// <summary>
	/// Every test here goes through the static Load helpers, so each invoice comes from the builder
	/// exactly as a caller would get it. The out parameter hands back the same XDocument the
	/// builder was given, so the tests can check that edits made through the invoice show up in
	/// that tree.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// The supplier has only a legal entity and a tax scheme, with no EndpointID or
		/// PartyIdentification. The customer has all four identifier kinds, a PartyName and a
		/// contact. The customer's legal CompanyID has no schemeID. J08 deletes the
		/// PartyIdentification fragment by exact text, so that substring must stay identical here.
		/// </summary>
		private const string Parties =
			"<cac:AccountingSupplierParty><cac:Party>" +
			"<cac:PartyLegalEntity><cbc:RegistrationName>Supplier Limited</cbc:RegistrationName>" +
			"<cbc:CompanyID schemeID='AB'>5560</cbc:CompanyID></cac:PartyLegalEntity>" +
			"<cac:PartyTaxScheme><cbc:CompanyID schemeID='VAT'>SE5560</cbc:CompanyID></cac:PartyTaxScheme>" +
			"</cac:Party></cac:AccountingSupplierParty>" +
			"<cac:AccountingCustomerParty><cac:Party>" +
			"<cbc:EndpointID schemeID='0088'>123</cbc:EndpointID>" +
			"<cac:PartyIdentification><cbc:ID schemeID='0192'>987</cbc:ID></cac:PartyIdentification>" +
			"<cac:PartyName><cbc:Name>Customer AB</cbc:Name></cac:PartyName>" +
			"<cac:PartyTaxScheme><cbc:CompanyID schemeID='VAT'>NO987</cbc:CompanyID></cac:PartyTaxScheme>" +
			"<cac:PartyLegalEntity><cbc:CompanyID>XC77</cbc:CompanyID></cac:PartyLegalEntity>" +
			"<cac:Contact><cbc:ElectronicMail>ap@customer.test</cbc:ElectronicMail></cac:Contact>" +
			"</cac:Party></cac:AccountingCustomerParty>";

		/// <summary>
		/// The first reference carries an embedded attachment and the second has none, so the tests
		/// see both a filled and a null Attachment. Read back, they are numbered 1 and 2.
		/// </summary>
		private const string References =
			"<cac:AdditionalDocumentReference><cbc:ID>R1</cbc:ID><cbc:DocumentType>PrimaryImage</cbc:DocumentType>" +
			"<cac:Attachment><cbc:EmbeddedDocumentBinaryObject mimeCode='text/plain' filename='a.txt'>SGVsbG8=</cbc:EmbeddedDocumentBinaryObject></cac:Attachment>" +
			"</cac:AdditionalDocumentReference>" +
			"<cac:AdditionalDocumentReference><cbc:ID>R2</cbc:ID><cbc:DocumentType>Other</cbc:DocumentType></cac:AdditionalDocumentReference>";

		/// <summary>
		/// The root gets the default namespace Invoice-2 and declares the cac and cbc prefixes, so
		/// a body can be a bare fragment using them. The body is joined as text, so it must be
		/// well-formed XML on its own.
		/// </summary>
		internal static string Wrap(string body)
		{
			return "<Invoice xmlns='urn:oasis:names:specification:ubl:schema:xsd:Invoice-2'" +
				" xmlns:cac='urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2'" +
				" xmlns:cbc='urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2'>" + body + "</Invoice>";
		}

		internal static UblInvoiceV2 Load(string body, out XDocument xml)
		{
			xml = XDocument.Parse(Wrap(body));
			// A builder result that is not a UblInvoiceV2 makes this cast throw. A null result
			// casts to null and only fails later, in the test that uses it.
			return (UblInvoiceV2)new UblInvoiceV2Builder().CreateBusinessDocumentOrNull(xml);
		}

		internal static UblInvoiceV2 Load(string body)
		{
			// Used when a test only reads values and never inspects the tree.
			return Load(body, out _);
		}

		/// <summary>
		/// Recognition needs both the local name and the namespace. A CreditNote root in the
		/// invoice namespace is rejected, and so is an Invoice root in another namespace. An empty
		/// invoice body is still accepted.
		/// </summary>
		[Fact]
		public void J01RecognisesOnlyUblInvoices()
		{
			var builder = new UblInvoiceV2Builder();
			Assert.IsType<UblInvoiceV2>(builder.CreateBusinessDocumentOrNull(XDocument.Parse(Wrap(""))));
			Assert.Null(builder.CreateBusinessDocumentOrNull(XDocument.Parse("<Invoice xmlns='urn:other'/>")));
			Assert.Null(builder.CreateBusinessDocumentOrNull(XDocument.Parse(
				"<CreditNote xmlns='urn:oasis:names:specification:ubl:schema:xsd:Invoice-2'/>")));
		}

		[Fact]
		public void J02ReadsTheHeader()
		{
			var invoice = Load("<cbc:UBLVersionID>2.1</cbc:UBLVersionID><cbc:CustomizationID>urn:c</cbc:CustomizationID>" +
				"<cbc:ProfileID>urn:p</cbc:ProfileID><cbc:ID>INV-1</cbc:ID><cbc:IssueDate>2026-12-01</cbc:IssueDate>" +
				"<cac:LegalMonetaryTotal><cbc:TaxExclusiveAmount>100.00</cbc:TaxExclusiveAmount>" +
				"<cbc:TaxInclusiveAmount>125.00</cbc:TaxInclusiveAmount></cac:LegalMonetaryTotal>");

			Assert.Equal("INV-1", invoice.GetInvoiceId());
			Assert.Equal("urn:p", invoice.GetProfileId());
			Assert.Equal("2026-12-01", invoice.GetIssueDate());
			Assert.Equal("100.00", invoice.GetTaxExclusiveAmount());
			Assert.Equal("125.00", invoice.GetTaxInclusiveAmount());
			Assert.Equal("urn:c", invoice.GetCustomizationId());
			Assert.Equal("2.1", invoice.GetDocumentVersion());
#pragma warning disable CS0618
			Assert.Equal("2.1", invoice.GetUblVersionId());
#pragma warning restore CS0618
			Assert.Equal("urn:oasis:names:specification:ubl:schema:xsd:Invoice-2", invoice.GetDocumentRootNamespace());
			Assert.Equal("Invoice", invoice.GetDocumentLocalName());
			// An invoice with no ID reads as an empty string, not null.
			Assert.Equal("", Load("").GetInvoiceId());
		}

		[Fact]
		public void J03ReadsCustomerIds()
		{
			var invoice = Load(Parties);

			// Ids that have a scheme read as "scheme:value". The legal CompanyID has no schemeID,
			// so it reads as its bare value.
			Assert.Equal("0088:123", invoice.GetCustomerCompanyEndpointId());
			Assert.Equal("XC77", invoice.GetCustomerLegalCompanyId());
			Assert.Equal("VAT:NO987", invoice.GetCustomerTaxCompanyId());
			Assert.Equal("0192:987", invoice.GetCustomerPartyIdentification());
			Assert.True(invoice.ExistsCustomerPartyPartyIdentification());
			// The order is endpoint, legal, party identification, tax, which is the order of
			// BusinessDocumentPartyIdType, not the order of the XML.
			Assert.Equal(new[] { "0088:123", "XC77", "0192:987", "VAT:NO987" }, invoice.GetCustomerIds());
			// The endpoint wins because it is first in that priority order.
			Assert.Equal("0088:123", invoice.GetCustomerParty());
			Assert.Equal("0088:123", invoice.GetParty(PartyType.Customer));
			Assert.Equal("Customer", PartyType.Customer.GetUblValue());
		}

		[Fact]
		public void J04ReadsSupplierIds()
		{
			var invoice = Load(Parties);

			// The supplier has no endpoint, so it reads as an empty string. Its legal id also
			// reads empty, because scheme "AB" and a value not starting with XC give no party id
			// (see RuleTests).
			Assert.Equal("", invoice.GetSupplierCompanyEndpointId());
			Assert.Equal("", invoice.GetSupplierLegalCompanyId());
			// GetSupplierCompanyId returns the raw CompanyID text, unlike the filtered legal id
			// above.
			Assert.Equal("5560", invoice.GetSupplierCompanyId());
			Assert.Equal("VAT:SE5560", invoice.GetSupplierTaxCompanyId());
			// A missing PartyIdentification gives null here, where the other getters give an empty
			// string.
			Assert.Null(invoice.GetSupplierPartyIdentification());
			// Blank ids are left out of the list, so only the tax id remains, and GetSupplierParty
			// falls back to it.
			Assert.Equal(new[] { "VAT:SE5560" }, invoice.GetSupplierIds());
			Assert.Equal("VAT:SE5560", invoice.GetSupplierParty());
		}

		[Fact]
		public void J05ReadsNames()
		{
			var invoice = Load(Parties);

			Assert.Equal("Customer AB", invoice.GetCustomerName());
			// The supplier has no PartyName, so its name comes from RegistrationName.
			Assert.Equal("Supplier Limited", invoice.GetSupplierName());
		}

		[Fact]
		public void J06ReadsTheCustomerContact()
		{
			Assert.Equal("ap@customer.test", Load(Parties).GetCustomerContact());
		}

		[Fact]
		public void J07SetsEndpoints()
		{
			var invoice = Load(Parties, out var xml);

			invoice.SetCustomerCompanyEndpointId("0007", "456");
			invoice.SetSupplierCompanyEndpointId("0088", "789");

			Assert.Equal("0007:456", invoice.GetCustomerCompanyEndpointId());
			Assert.Equal("0088:789", invoice.GetSupplierCompanyEndpointId());
			var endpoints = xml.Descendants().Where(e => e.Name.LocalName == "EndpointID").ToList();
			Assert.Equal(2, endpoints.Count);
			// Both endpoints get schemeAgencyID 9, whether they were created or updated.
			Assert.All(endpoints, e => Assert.Equal("9", e.Attribute("schemeAgencyID").Value));
			// Each EndpointID must be the first child of its Party.
			Assert.All(endpoints, e => Assert.Null(e.ElementsBeforeSelf().FirstOrDefault()));
		}

		[Fact]
		public void J08AddsTheCustomerPartyIdentification()
		{
			// The customer's PartyIdentification is removed first, so the call below has to create
			// one.
			var invoice = Load(Parties.Replace("<cac:PartyIdentification><cbc:ID schemeID='0192'>987</cbc:ID></cac:PartyIdentification>", ""), out var xml);

			invoice.AddCustomerPartyPartyIdentification();

			// The new identification copies the customer's top-priority id, its endpoint.
			Assert.Equal("0088:123", invoice.GetCustomerPartyIdentification());
			var name = xml.Descendants().Single(e => e.Name.LocalName == "PartyName");
			// The new element is inserted directly before PartyName.
			Assert.Equal("PartyIdentification", ((XElement)name.PreviousNode).Name.LocalName);
		}

		[Fact]
		public void J09ReadsInvoiceLines()
		{
			var lines = Load("<cac:InvoiceLine><cbc:ID>1</cbc:ID><cbc:InvoicedQuantity>12</cbc:InvoicedQuantity>" +
				"<cbc:AccountingCostCode>K1</cbc:AccountingCostCode><cac:Item><cbc:Name>Consulting</cbc:Name></cac:Item></cac:InvoiceLine>" +
				"<cac:InvoiceLine><cbc:ID>2</cbc:ID><cbc:InvoicedQuantity>3</cbc:InvoicedQuantity>" +
				"<cac:Item><cbc:Name>Travel</cbc:Name></cac:Item></cac:InvoiceLine>").GetInvoiceLines().ToList();

			Assert.Equal(new[] { "1", "2" }, lines.Select(line => line.Id));
			Assert.Equal(new[] { "Consulting", "Travel" }, lines.Select(line => line.Name));
			Assert.Equal(new[] { "12", "3" }, lines.Select(line => line.InvoicedQuantity));
			// A missing AccountingCostCode on a line gives null, not an empty string.
			Assert.Equal(new[] { "K1", null }, lines.Select(line => line.AccountingCostCode));
		}

		[Fact]
		public void J10ReadsReceiverAndSender()
		{
			// This reads through the interface, where the receiver is the customer and the sender
			// is the supplier.
			IBusinessDocument document = Load(Parties);

			var receiver = document.GetReceiver();
			// The legal id has no scheme, hence the double space in its entry.
			Assert.Equal(
				new[] { "CompanyEndpointId 0088 123", "LegalCompanyId  XC77", "PartyId 0192 987", "TaxCompanyId VAT NO987" },
				receiver.GetIds().Select(id => $"{id.Type} {id.SchemeId} {id.Value}"));
			// The customer's legal entity has no RegistrationName, yet an empty LegalName entry is
			// still listed.
			Assert.Equal(new[] { "PartyName Customer AB", "LegalName " },
				receiver.GetNames().Select(name => $"{name.Type} {name.Value}"));
			Assert.Equal(new[] { "LegalName Supplier Limited" },
				document.GetSender().GetNames().Select(name => $"{name.Type} {name.Value}"));
		}

		[Fact]
		public void J11ReadsReferencesAndAttachments()
		{
			var invoice = Load(References + Parties);

			var references = invoice.GetAdditionalDocumentReferences().ToList();
			// Index counts from 1, as GetAdditionalDocumentReference and GetAttachment do below.
			Assert.Equal(new[] { "1 R1 PrimaryImage", "2 R2 Other" }, references.Select(r => $"{r.Index} {r.Id} {r.DocumentType}"));
			Assert.Equal("a.txt", references[0].Attachment.FileName);
			Assert.Null(references[1].Attachment);
			Assert.Equal("R2", invoice.GetAdditionalDocumentReference(2).Id);
			Assert.Equal("text/plain", invoice.GetAttachment(1).MimeCode);
			// The base64 content is read back both as a string and as its UTF-8 bytes.
			Assert.Equal("Hello", invoice.GetAttachment(1).ContentsString);
			Assert.Equal(Encoding.UTF8.GetBytes("Hello"), invoice.GetAttachment(1).ContentsBytes);
		}

		[Fact]
		public void J12AddsAttachments()
		{
			var invoice = Load(References + Parties, out var xml);
			var attachment = new UblInvoiceV2.Attachment { FileName = "b.pdf", MimeCode = "application/pdf", ContentsBase64 = "QUJD" };

			// With no id or type given, the file name becomes the Id and the type is PrimaryImage.
			invoice.AddAdditionalDocumentReferences(attachment);
			invoice.AddAdditionalDocumentReferences(attachment, "B2", "Invoice");

			// Each new reference goes ahead of all existing ones, so the one added last comes
			// first.
			Assert.Equal(new[] { "B2 Invoice", "b.pdf PrimaryImage", "R1 PrimaryImage", "R2 Other" },
				invoice.GetAdditionalDocumentReferences().Select(r => $"{r.Id} {r.DocumentType}"));
			// Index 2 is now the b.pdf reference, because B2 went in ahead of it.
			Assert.Equal("ABC", invoice.GetAttachment(2).ContentsString);
			// In this body B2 ends up as the root's first child, and its first child is the ID
			// element.
			Assert.Equal("B2", xml.Root.Elements().First().Elements().First().Value);
		}

		[Fact]
		public void J13RemovesReferences()
		{
			var invoice = Load(References + Parties, out var xml);

			// The index is 1-based, so this removes R1.
			invoice.RemoveAdditionalDocumentReference(1);
			Assert.Equal(new[] { "R2" }, invoice.GetAdditionalDocumentReferences().Select(r => r.Id));

			// Empty base64 contents are accepted.
			invoice.AddAdditionalDocumentReferences(new UblInvoiceV2.Attachment { FileName = "c", MimeCode = "text/plain", ContentsBase64 = "" });
			invoice.RemoveAdditionalDocumentReferences();
			Assert.Empty(invoice.GetAdditionalDocumentReferences());
			// Removing all references also deletes their elements from the tree.
			Assert.DoesNotContain(xml.Descendants(), e => e.Name.LocalName == "AdditionalDocumentReference");
		}

		[Fact]
		public void J14RemovesTheEnvelope()
		{
			var xml = XDocument.Parse(
				"<sbd:StandardBusinessDocument xmlns:sbd='http://www.unece.org/cefact/namespaces/StandardBusinessDocumentHeader'>" +
				"<sbd:StandardBusinessDocumentHeader/>" + Wrap("<cbc:ID>INV-9</cbc:ID>" + Parties) + "</sbd:StandardBusinessDocument>");
			// Loaded directly rather than through the builder, so the envelope root stays and the
			// absolute invoice paths find nothing.
			var invoice = new UblInvoiceV2();
			invoice.Load(xml);
			Assert.Equal("", invoice.GetInvoiceId());

			// After unwrapping, the same XDocument has the Invoice element as its root, and later
			// reads and writes work on it.
			invoice.RemoveStandardBusinessDocumentEnvelope();
			invoice.SetCustomerCompanyEndpointId("0007", "456");

			Assert.Equal("INV-9", invoice.GetInvoiceId());
			Assert.Equal("0007:456", invoice.GetCustomerCompanyEndpointId());
			Assert.Equal("Invoice", xml.Root.Name.LocalName);
			Assert.Contains(xml.Descendants(), e => e.Name.LocalName == "EndpointID" && e.Value == "456");

			var plain = Load("<cbc:ID>INV-1</cbc:ID>", out var plainXml);
			var root = plainXml.Root;
			// On an invoice with no envelope this changes nothing, and the root stays the same
			// object.
			plain.RemoveStandardBusinessDocumentEnvelope();
			Assert.Equal("INV-1", plain.GetInvoiceId());
			Assert.Same(root, plainXml.Root);
		}
	}
}
