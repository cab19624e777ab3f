/*
 * One zip entry: its names, header info, optional bytes with their size, a temporary folder and
 * XML reader state.
 */
using JalvoRia.Compression.Libs.zlib;

namespace JalvoRia.Xlsx
{
	//! 書庫内の一ファイル
	internal class XmlsEntry
	{
		internal unz_file_info fileInfo = new unz_file_info();
		internal string fullName;
		internal string fileName;
		internal string temporaryPath;
		internal byte[] fileData;
		internal uint fileDataSize;
		internal XlsxXml xlsxXml = new XlsxXml();
	}
}
