/*
 * Holds a loaded XDocument and runs XPath over it with a namespace manager built from the
 * prefixes that GetNamespaces gives. The caller's document is kept, not copied, so edits made
 * through the elements found here change it in place.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace TorleLix.Xml.Documents.XPath
{
	public abstract class XPathDocumentBase
	{
		private XDocument Document;

		protected XmlNamespaceManager Manager { get; private set; }

		protected abstract Dictionary<string, string> GetNamespaces();

		public void Load(XDocument document)
		{
			Document = document;
			Manager = new XmlNamespaceManager(new NameTable());
			foreach (var pair in GetNamespaces())
				Manager.AddNamespace(pair.Key, pair.Value);
		}

		/// <summary>
		/// Makes the element the root of its own document in place of that document's root, so
		/// that absolute paths start at it, and loads that document.
		/// </summary>
		public void Load(XElement element)
		{
			var document = element.Document;
			element.Remove();
			document.Root.ReplaceWith(element);
			Load(document);
		}

		protected string Evaluate(string expression)
		{
			return Evaluate<string>(expression);
		}

		protected T Evaluate<T>(string expression)
		{
			return (T)Document.XPathEvaluate(expression, Manager);
		}

		protected XElement GetElement(string expression)
		{
			return Document.XPathSelectElement(expression, Manager);
		}

		protected IEnumerable<XElement> GetElements(string expression)
		{
			return Document.XPathSelectElements(expression, Manager);
		}

		protected string GetElementValue(XElement element, string expression)
		{
			return element.XPathSelectElement(expression, Manager)?.Value;
		}
	}
}
