/*
 * Holds a book's zip and a flag, and disposes the zip along with the book. It swaps in a restored
 * zip and writes entries held only by a reader out to temporary files.
 */
using System;
using System.Xml;
using JalvoRia.Common;

namespace JalvoRia.Xlsx
{
	//! ブック情報
	internal class XlsxBookData : IDisposable
	{
		internal XlsxZip baseXlsxZip = new XlsxZip();
		internal bool imageFileNonDeleteMode;

		public void Dispose()
		{
			if (baseXlsxZip != null)
			{
				baseXlsxZip.Dispose();
			}
		}

		/*!
		 *  @brief GetElementData                   復元した書庫をブックに格納する
		 *  @param xlsxZip ［in］復元した書庫
		 *  @param clearVarnameFlg ［in］未使用
		 */
		internal void GetElementData(XlsxZip xlsxZip, bool clearVarnameFlg)
		{
			// The previous zip is replaced without being disposed.
			baseXlsxZip = xlsxZip;
		}

		/*!
		 *  @brief SetElementData                   リーダーのみで保持するファイルを一時ファイルへ書き出す
		 */
		internal void SetElementData()
		{
			if (baseXlsxZip == null)
			{
				return;
			}
			foreach (XmlsEntry entry in baseXlsxZip.xmlsEntry)
			{
				XlsxXml xml = entry.xlsxXml;
				// Only entries with no bytes, a reader and no temporary file yet qualify, so
				// repeated calls write each entry once.
				if (entry.fileDataSize == 0 && xml.reader != null && xml.temporaryFile == null)
				{
					xml.temporaryFile = new TemporaryFile(entry.temporaryPath);
					using (XmlWriter writer = XmlWriter.Create(xml.temporaryFile.GetFileName()))
					{
						writer.WriteNode(xml.reader, true);
					}
				}
			}
		}
	}
}
