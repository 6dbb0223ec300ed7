/*
 * A loaded business document: its root element's name and namespace, its customization and
 * version, and the parties that receive and send it.
 */
namespace TorleLix.Xml.Documents
{
	public interface IBusinessDocument
	{
		string GetDocumentRootNamespace();

		string GetDocumentLocalName();

		string GetCustomizationId();

		string GetDocumentVersion();

		void RemoveStandardBusinessDocumentEnvelope();

		IBusinessDocumentParty GetReceiver();

		IBusinessDocumentParty GetSender();
	}
}
