/*
 * The kinds of party name: a trading name, or the registered legal name.
 */
namespace TorleLix.Xml.Documents
{
	public enum BusinessDocumentPartyNameType
	{
		PartyName,
		LegalName
	}
}
