/*
 * Reader state for one XML entry: the reader, its namespace and an optional temporary file.
 */
using System.Xml;
using JalvoRia.Common;

namespace JalvoRia.Xlsx
{
	//! 書庫内 XML の読み込み情報
	internal class XlsxXml
	{
		internal XmlReader reader;
		internal string namespaceURI;
		internal TemporaryFile temporaryFile;

		/*!
		 *  @brief Attach                   リーダーをルート要素に位置付ける
		 */
		internal void Attach()
		{
			reader.MoveToContent();
		}
	}
}
