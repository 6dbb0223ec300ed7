/*
 * Maps a PartyType to the word placed in element names such as AccountingCustomerParty. Undefined
 * values throw ArgumentOutOfRangeException.
 */
using System;

namespace TorleLix.Xml.Documents.XPath.UblInvoice
{
	public static class PartyTypeExtensions
	{
		public static string GetUblValue(this PartyType partyType)
		{
			switch (partyType)
			{
			case PartyType.Customer:
				return "Customer";
			case PartyType.Supplier:
				return "Supplier";
			default:
				throw new ArgumentOutOfRangeException (nameof (partyType), partyType, message: null);
			}
		}
	}
}
