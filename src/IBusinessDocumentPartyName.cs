/*
 * One name of a party and the kind of name it is.
 */
namespace TorleLix.Xml.Documents
{
	public interface IBusinessDocumentPartyName
	{
		string Value { get; }

		BusinessDocumentPartyNameType Type { get; }
	}
}
