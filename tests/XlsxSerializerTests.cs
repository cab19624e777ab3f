/*
 * Round-trips books and single sheets through XlsxSerializer: back up, save through a stream, load
 * into a second serializer and restore. The tests then check entry order, header values, the flag,
 * and the form in which each entry comes back. With readers on, the worksheet and shared strings
 * return with no bytes and are read through their readers; with isBackupSheet off, the worksheet
 * is dropped. A temporary folder shows which restored entries end up as files and that
 * DestroyBookData deletes them.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using JalvoRia.Common;
using JalvoRia.Xlsx;
using Xunit;

namespace JalvoRia.Xlsx.Tests
{
	public class XlsxSerializerTests
	{
		private const string MainNamespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
		private const string Sheet = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><worksheet xmlns=\"" + MainNamespace + "\"><sheetData><row r=\"1\"><c r=\"A1\"><v>42</v></c></row></sheetData></worksheet>";
		private const string SharedStrings = "<sst xmlns=\"" + MainNamespace + "\"><si><t>Report</t></si></sst>";

		#region [Helper]

		private static XmlsEntry Entry(string fullName, string text)
		{
			XmlsEntry entry = new XmlsEntry();
			entry.fullName = fullName;
			entry.fileName = Path.GetFileName(fullName);
			entry.fileData = Encoding.UTF8.GetBytes(text);
			entry.fileDataSize = (uint)entry.fileData.Length;
			// A marker CRC, checked after restore to show that header info survives.
			entry.fileInfo.crc = 0x12345678;
			return entry;
		}

		private static XlsxBookData Book()
		{
			XlsxBookData book = new XlsxBookData();
			// Set so the restore can be seen to carry the flag over.
			book.imageFileNonDeleteMode = true;
			book.baseXlsxZip.xmlsEntry.Add(Entry("xl/workbook.xml", "<?xml version=\"1.0\"?>\r\n<workbook xmlns=\"" + MainNamespace + "\"><sheets/></workbook>"));
			book.baseXlsxZip.xmlsEntry.Add(Entry("xl/worksheets/sheet1.xml", Sheet));
			book.baseXlsxZip.xmlsEntry.Add(Entry("xl/sharedStrings.xml", SharedStrings));
			// The declaration names utf-16 although the bytes are UTF-8, and the br tag is never
			// closed; the test expects the declaration dropped and the tag escaped as text.
			book.baseXlsxZip.xmlsEntry.Add(Entry("xl/drawings/vmlDrawing1.vml", "<?xml version=\"1.0\" encoding=\"utf-16\"?><xml xmlns:v=\"urn:schemas-microsoft-com:vml\"><div>a<br>b</div></xml>"));
			return book;
		}

		//! 退避したレコードを圧縮ファイル経由で復元側に読み込む
		private static void SaveAndLoad(XlsxSerializer backup, XlsxSerializer restore)
		{
			using (TemporaryFile file = new TemporaryFile(null))
			{
				using (FileStream fs = new FileStream(file.GetFileName(), FileMode.Create))
				{
					Assert.Equal(0, backup.SaveFile(fs));
				}
				using (FileStream fs = new FileStream(file.GetFileName(), FileMode.Open))
				{
					Assert.Equal(0, restore.LoadFile(fs, (int)fs.Length));
				}
			}
		}

		private static XlsxBookData RoundTrip(XlsxBookData source, bool isBackupSheet = true, bool isLoadReader = true, string temporaryPath = null)
		{
			XlsxSerializer backup = new XlsxSerializer();
			// isBackupSheet and isLoadReader default to true, and temporaryPath goes to the
			// restoring serializer only.
			Assert.Equal(0, backup.BackupBookData(source, isBackupSheet));
			XlsxSerializer restore = new XlsxSerializer(isLoadReader);
			restore.TemporaryPath = temporaryPath;
			SaveAndLoad(backup, restore);

			XlsxBookData book = null;
			XlsxZip xlsxZip = null;
			Assert.Equal(0, restore.RestoreBookData(ref book, ref xlsxZip));
			// The zip returned by ref must be the very one placed in the restored book.
			Assert.Same(xlsxZip, book.baseXlsxZip);
			return book;
		}

		#endregion

		[Fact]
		public void BookBackupAndRestore()
		{
			XlsxBookData book = RoundTrip(Book());
			Assert.True(book.imageFileNonDeleteMode);

			XlsxZip xlsxZip = book.baseXlsxZip;
			Assert.Equal(new[] { "xl/workbook.xml", "xl/worksheets/sheet1.xml", "xl/sharedStrings.xml", "xl/drawings/vmlDrawing1.vml" }, xlsxZip.xmlsEntry.Select(e => e.fullName));
			XmlsEntry workbook = xlsxZip.searchTable["xl/workbook.xml"];
			Assert.Equal(0x12345678u, workbook.fileInfo.crc);
			Assert.Equal("workbook", workbook.xlsxXml.reader.LocalName);
			Assert.Equal(MainNamespace, workbook.xlsxXml.namespaceURI);

			foreach (string name in new[] { "xl/worksheets/sheet1.xml", "xl/sharedStrings.xml" })
			{
				XmlsEntry entry = xlsxZip.searchTable[name];
				// With readers on, these two entries come back with no bytes and size 0, yet keep
				// their namespace.
				Assert.Null(entry.fileData);
				Assert.Equal(0u, entry.fileDataSize);
				Assert.Equal(MainNamespace, entry.xlsxXml.namespaceURI);
			}

			XmlsEntry vml = xlsxZip.searchTable["xl/drawings/vmlDrawing1.vml"];
			Assert.Equal("<xml xmlns:v=\"urn:schemas-microsoft-com:vml\"><div>a&lt;br&gt;b</div></xml>", Encoding.UTF8.GetString(vml.fileData));
			Assert.Equal("xml", vml.xlsxXml.reader.Name);
		}

		[Fact]
		public void BookWithoutSheetsOrReaders()
		{
			// Without sheets the worksheet is left out; without readers the bytes are kept.
			XlsxZip xlsxZip = RoundTrip(Book(), false, false).baseXlsxZip;
			Assert.DoesNotContain("xl/worksheets/sheet1.xml", xlsxZip.searchTable.Keys);
			XmlsEntry strings = xlsxZip.searchTable["xl/sharedStrings.xml"];
			Assert.Null(strings.xlsxXml.reader);
			Assert.Equal(SharedStrings, Encoding.UTF8.GetString(strings.fileData));
		}

		[Fact]
		public void RestoredBookBackedUpAgainKeepsWorksheets()
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			// The first restore uses the folder, and backing up that restored book again must
			// still carry the worksheet and shared strings content.
			XlsxBookData book = RoundTrip(RoundTrip(Book(), temporaryPath: folder));

			XmlReader sheet = book.baseXlsxZip.searchTable["xl/worksheets/sheet1.xml"].xlsxXml.reader;
			Assert.Equal("worksheet", sheet.LocalName);
			// The reader sits on worksheet, so ReadOuterXml returns the whole element, including
			// the cell value 42.
			Assert.Contains(">42</v>", sheet.ReadOuterXml());
			Assert.Contains(">Report</t>", book.baseXlsxZip.searchTable["xl/sharedStrings.xml"].xlsxXml.reader.ReadOuterXml());
			Directory.Delete(folder, true);
		}

		[Fact]
		public void SheetBackupAndRestore()
		{
			XlsxSerializer backup = new XlsxSerializer();
			Assert.Equal(0, backup.BackupSheetData(Entry("xl/worksheets/sheet1.xml", Sheet)));
			XlsxSerializer restore = new XlsxSerializer();
			SaveAndLoad(backup, restore);

			XlsxBookData book = null;
			// RestoreSheetData builds a new book holding only the saved sheet, both listed and
			// indexed by name.
			Assert.Equal(0, restore.RestoreSheetData(ref book));
			XmlsEntry sheet = Assert.Single(book.baseXlsxZip.xmlsEntry);
			Assert.Same(sheet, book.baseXlsxZip.searchTable["xl/worksheets/sheet1.xml"]);
			Assert.Equal("worksheet", sheet.xlsxXml.reader.LocalName);
		}

		[Fact]
		public void DestroyBookDataRemovesTemporaryFiles()
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			XlsxSerializer serializer = new XlsxSerializer();
			XlsxBookData book = RoundTrip(Book(), temporaryPath: folder);
			// Backing up a book restored with a folder leaves two files there, as many as the
			// entries restored without bytes.
			Assert.Equal(0, serializer.BackupBookData(book));
			Assert.Equal(2, Directory.GetFiles(folder).Length);

			XlsxZip xlsxZip = book.baseXlsxZip;
			// Both references come back null and the folder ends up empty.
			Assert.Equal(0, serializer.DestroyBookData(ref book, ref xlsxZip));
			Assert.Null(book);
			Assert.Null(xlsxZip);
			Assert.Empty(Directory.GetFiles(folder));
			Directory.Delete(folder);
		}
	}
}
