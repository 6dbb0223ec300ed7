/*
 * One identifier of a party: its scheme, its text and the kind of identifier it is.
 */
namespace TorleLix.Xml.Documents
{
	public interface IBusinessDocumentPartyId
	{
		string SchemeId { get; }

		string Value { get; }

		BusinessDocumentPartyIdType Type { get; }
	}
}
