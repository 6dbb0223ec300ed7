/*
 * Recognises one kind of business document in an XDocument and loads it, or returns null for a
 * document of any other kind.
 */
using System.Xml.Linq;

namespace TorleLix.Xml.Documents
{
	public interface IBusinessDocumentBuilder
	{
		IBusinessDocument CreateBusinessDocumentOrNull(XDocument xml);
	}
}
