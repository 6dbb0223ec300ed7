/*
 * The kinds of party identifier, in the order in which a party lists them.
 */
namespace TorleLix.Xml.Documents
{
	public enum BusinessDocumentPartyIdType
	{
		CompanyEndpointId,
		LegalCompanyId,
		PartyId,
		TaxCompanyId
	}
}
