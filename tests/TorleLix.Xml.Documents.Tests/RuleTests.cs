/*
 * The rules that the jobs rest on: how party IDs are formed and chosen, how a customer
 * identification is split, the contact fallbacks, where new references go, and the errors.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using TorleLix.Xml.Documents.XPath.UblInvoice;
using Xunit;

namespace TorleLix.Xml.Documents.Tests
{
	/// <summary>
	/// Each rule is checked on a small customer party or a bare invoice built with JobTests.Load.
	/// </summary>
	public class RuleTests
	{
		/// <summary>
		/// The party fragment goes inside cac:Party. The outside fragment becomes a sibling after
		/// cac:Party, which is where the contact fallbacks are placed.
		/// </summary>
		private static string Customer(string party, string outside = "")
		{
			return "<cac:AccountingCustomerParty><cac:Party>" + party + "</cac:Party>" + outside + "</cac:AccountingCustomerParty>";
		}

		/// <summary>
		/// In these rows a three-letter scheme is joined to the id. With a two-letter or blank
		/// scheme, only an id starting with "xc" in either case survives. A blank id gives an empty
		/// string.
		/// </summary>
		[Theory]
		[InlineData("ABC", "1", "ABC:1")]
		[InlineData("AB", "xc5", "xc5")]
		[InlineData(" ", "123", "")]
		[InlineData("", " ", "")]
		public void CreatePartyIdJoinsLongSchemesAndElseKeepsOnlyXcIds(string schemeId, string id, string expected)
		{
			var invoice = JobTests.Load("");
			Assert.Equal(expected, invoice.CreatePartyId(schemeId, id));
			// For these rows, ValidCompanySchemeId is true exactly when the id came out joined
			// with a colon.
			Assert.Equal(expected.Contains(':'), invoice.ValidCompanySchemeId(schemeId));
		}

		[Fact]
		public void GetPartyTakesTheFirstNonBlankIdInPriorityOrderElseNull()
		{
			var legal = "<cac:PartyLegalEntity><cbc:CompanyID schemeID='0007'>55</cbc:CompanyID></cac:PartyLegalEntity>";
			var tax = "<cac:PartyTaxScheme><cbc:CompanyID schemeID='VAT'>SE55</cbc:CompanyID></cac:PartyTaxScheme>";

			// The EndpointID has no schemeID and is not an XC id, so it yields no id and is
			// skipped. The legal id then beats the tax id, even though the tax scheme comes first
			// in the XML.
			Assert.Equal("0007:55", JobTests.Load(Customer("<cbc:EndpointID>9</cbc:EndpointID>" + tax + legal)).GetCustomerParty());
			Assert.Equal("VAT:SE55", JobTests.Load(Customer(tax)).GetCustomerParty());
			// When no identifier gives a usable id, the result is null.
			Assert.Null(JobTests.Load(Customer("<cbc:EndpointID>9</cbc:EndpointID><cac:PartyName/>")).GetCustomerParty());
		}

		/// <summary>
		/// The schemeID attribute is written even when empty. A scheme that itself contains a colon
		/// is kept whole.
		/// </summary>
		[Theory]
		[InlineData("<cac:PartyLegalEntity><cbc:CompanyID>XC5</cbc:CompanyID></cac:PartyLegalEntity>", "", "XC5")]
		[InlineData("<cbc:EndpointID schemeID='iso:6523'>77</cbc:EndpointID>", "iso:6523", "77")]
		public void AddCustomerPartyIdentificationSplitsTheTopId(string ids, string schemeId, string id)
		{
			var invoice = JobTests.Load(Customer(ids + "<cac:PartyName><cbc:Name>C</cbc:Name></cac:PartyName>"), out var xml);

			invoice.AddCustomerPartyPartyIdentification();

			var element = xml.Descendants().Single(e => e.Name.LocalName == "PartyIdentification").Elements().Single();
			Assert.Equal(schemeId, element.Attribute("schemeID").Value);
			Assert.Equal(id, element.Value);
		}

		/// <summary>
		/// An existing PartyIdentification is left as it is, not replaced by the endpoint.
		/// </summary>
		[Fact]
		public void AddCustomerPartyIdentificationKeepsAnExistingOne()
		{
			var invoice = JobTests.Load(Customer("<cbc:EndpointID schemeID='0088'>1</cbc:EndpointID>" +
				"<cac:PartyIdentification><cbc:ID>XC2</cbc:ID></cac:PartyIdentification><cac:PartyName/>"), out var xml);

			invoice.AddCustomerPartyPartyIdentification();

			Assert.Equal("XC2", xml.Descendants().Single(e => e.Name.LocalName == "PartyIdentification").Value);
		}

		[Fact]
		public void GetCustomerContactFallsBackFromMailToAccountingThenBuyerContact()
		{
			var buyer = "<cac:BuyerContact>Buyer</cac:BuyerContact>";
			var accounting = "<cac:AccountingContact>Accounts</cac:AccountingContact>";

			// A blank ElectronicMail counts as missing, so AccountingContact is used before
			// BuyerContact.
			Assert.Equal("Accounts", JobTests.Load(Customer("<cac:Contact><cbc:ElectronicMail> </cbc:ElectronicMail></cac:Contact>", accounting + buyer)).GetCustomerContact());
			Assert.Equal("Buyer", JobTests.Load(Customer("", buyer)).GetCustomerContact());
			Assert.Null(JobTests.Load(Customer("")).GetCustomerContact());
		}

		/// <summary>
		/// The rows drop anchors one at a time to show that ProjectReference is tried first, then
		/// Signature, then AccountingSupplierParty.
		/// </summary>
		[Theory]
		[InlineData("<cac:ProjectReference/><cac:Signature/><cac:AccountingSupplierParty/>", "ProjectReference")]
		[InlineData("<cac:Signature/><cac:AccountingSupplierParty/>", "Signature")]
		[InlineData("<cac:AccountingSupplierParty/>", "AccountingSupplierParty")]
		public void NewReferencesGoBeforeTheFirstAnchorFound(string body, string anchor)
		{
			var invoice = JobTests.Load("<cbc:ID>1</cbc:ID>" + body, out var xml);

			// A null attachment is accepted when an id and a type are given.
			invoice.AddAdditionalDocumentReferences(null, "R", "T");

			var reference = xml.Root.Elements().Single(e => e.Name.LocalName == "AdditionalDocumentReference");
			Assert.Equal(anchor, ((XElement)reference.NextNode).Name.LocalName);
			Assert.Equal("R", invoice.GetAdditionalDocumentReference(1).Id);
		}

		[Fact]
		public void AddingReferencesFailsWithoutAnAnchorOrAttachment()
		{
			var invoice = JobTests.Load("<cbc:ID>1</cbc:ID>");

			// Without any anchor the plain Exception is thrown. Assert.Throws matches that exact
			// type, not a subclass.
			Assert.Throws<Exception>(() => invoice.AddAdditionalDocumentReferences(null, "R", "T"));
			// A null attachment with no id or type is rejected as an argument error.
			Assert.Throws<ArgumentException>(() => invoice.AddAdditionalDocumentReferences(null));
		}

		[Fact]
		public void GetUblValueRejectsAnUndefinedPartyType()
		{
			// Casting 7 gives a PartyType value that has no UBL name.
			Assert.Throws<ArgumentOutOfRangeException>(() => ((PartyType)7).GetUblValue());
		}
	}
}
