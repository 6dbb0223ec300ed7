/*
 * One party of a business document, read as its typed identifiers and names.
 */
using System.Collections.Generic;

namespace TorleLix.Xml.Documents
{
	public interface IBusinessDocumentParty
	{
		List<IBusinessDocumentPartyId> GetIds();

		List<IBusinessDocumentPartyName> GetNames();
	}
}
