/*
 * Keeps a book's entries in order plus a lookup table; Dispose closes each reader and deletes each
 * temporary file.
 */
using System;
using System.Collections.Generic;

namespace JalvoRia.Xlsx
{
	//! ブックの書庫
	internal class XlsxZip : IDisposable
	{
		internal string temporaryPath;
		internal List<XmlsEntry> xmlsEntry = new List<XmlsEntry>();
		/// <summary>
		/// Tests look restored entries up here by full name.
		/// </summary>
		internal Dictionary<string, XmlsEntry> searchTable = new Dictionary<string, XmlsEntry>();

		//! 各ファイルのリーダーを閉じ、一時ファイルを削除する（二度呼んでもよい）
		public void Dispose()
		{
			foreach (XmlsEntry entry in xmlsEntry)
			{
				if (entry.xlsxXml.reader != null)
				{
					entry.xlsxXml.reader.Dispose();
				}
				if (entry.xlsxXml.temporaryFile != null)
				{
					entry.xlsxXml.temporaryFile.Dispose();
				}
			}
		}
	}
}
