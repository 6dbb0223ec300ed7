/*
 * Example: loads the invoice file named as the first argument and prints its header, parties,
 * lines and additional document references. Exits with 1 when the file is not a UBL 2 invoice.
 */
using System;
using System.Xml.Linq;
using TorleLix.Xml.Documents.XPath.UblInvoice;

namespace ReadInvoice
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var document = XDocument.Load(args[0]);
			var invoice = new UblInvoiceV2Builder().CreateBusinessDocumentOrNull(document) as UblInvoiceV2;

			if (invoice == null)
			{
				Console.Error.WriteLine($"{args[0]} is not a UBL 2 invoice.");
				return 1;
			}

			Console.WriteLine($"Invoice {invoice.GetInvoiceId()} issued {invoice.GetIssueDate()}");
			Console.WriteLine($"Amount {invoice.GetTaxExclusiveAmount()} excluding tax, {invoice.GetTaxInclusiveAmount()} including tax");
			Console.WriteLine($"Supplier {invoice.GetSupplierName()} ({invoice.GetSupplierParty()})");
			Console.WriteLine($"Customer {invoice.GetCustomerName()} ({invoice.GetCustomerParty()})");

			foreach (var line in invoice.GetInvoiceLines())
				Console.WriteLine($"Line {line.Id}: {line.Name}, quantity {line.InvoicedQuantity}");

			foreach (var reference in invoice.GetAdditionalDocumentReferences())
				Console.WriteLine($"Reference {reference.Id} ({reference.DocumentType}): {reference.Attachment?.FileName}");

			return 0;
		}
	}
}
