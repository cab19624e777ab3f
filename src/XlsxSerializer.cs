/*
 * Turns a workbook's zip entries into records in the base Serializer table, and turns such a table
 * back into a workbook. On backup, the table is cleared and a Book_PrimeRecord is written. Then
 * each XmlsEntry is written as a group: an XmlsEntry_Record holding 84 bytes of zip file info,
 * then optional FullName and FileName records as UTF-16 text, then an XmlsEntry_Data record read
 * from the entry's temporary file or its in-memory bytes. Restore walks the table in order and
 * opens a new XmlsEntry at each XmlsEntry_Record; the name and data records that follow are
 * attached to that entry, so the record order inside a group must be kept. After restoring an
 * entry's data, an XmlReader is optionally built over it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Drawing;
using System.Text;
using System.Xml;
using System.Data;
using System.Xml.Serialization;
using JalvoRia.ExcelReport.Rpt;
using JalvoRia.Common;


namespace JalvoRia.Xlsx
{
	//***************************************************
	//	スプレッドシート用　XML書庫記録レコード
	//***************************************************
	internal class XmlsEntryRecord
	{
		internal uint fileSize;
		internal JalvoRia.Compression.Libs.zlib.unz_file_info fileInfo = new JalvoRia.Compression.Libs.zlib.unz_file_info();

		public XmlsEntryRecord()
		{
		}

		public XmlsEntryRecord(byte[] bytes)
		{
			this.SetBytes(bytes, 0);
		}

		internal bool SetBytes(byte[] bytes, int index)
		{
			return true;
		}
	}

	//***************************************************
	//	スプレッドシート用　シリアライズクラス
	//***************************************************
	internal class XlsxSerializer : Serializer
	{
		//! XMLS記録レコードの一レコード当たりのサイズ(byte）
		internal const byte XMLSENTRY_RECORDSIZE = 84;

		/// <summary>
		/// When false, Restore_XmlsEntryRecord stops after copying the data bytes, so no XmlReader
		/// is created and no entry's bytes are dropped.
		/// </summary>
		private bool isLoadReader = true;

		#region [Constructor]

		#region [XlsxSerializer]
		//
		//	@brief XlsxSerializer()      コンストラクタ
		//
		public XlsxSerializer() : base()
		{
		}

		//
		//	@brief XlsxSerializer()      コンストラクタ
		//
		//	@param isLoadReader 復元時にXMLリーダーを作成するか
		//
		public XlsxSerializer(bool isLoadReader) : base()
		{
			this.isLoadReader = isLoadReader;
		}
		#endregion	//XlsxSerializer

		#endregion	//Constructor

		#region [BackupBookData]

		//
		//  @brief BackupBookData								指定ブック情報を退避するメソッド
		//
		//	@param bookData
		//
		//  @return 処理結果
		//  @retval  ０：成功
		//  @retval -1：引数エラー
		//
		internal int BackupBookData(XlsxBookData bookData)
		{
			// Passes true, so worksheet entries are backed up along with all other entries.
			return this.BackupBookData(bookData, true);
		}//

		//
		//  @brief BackupBookData								指定ブック情報を退避するメソッド
		//
		//	@param bookData
		//	@param isBackupSheet シートデータも退避するか
		//
		//  @return 処理結果
		//  @retval  ０：成功
		//  @retval -1：引数エラー
		//
		internal int BackupBookData(XlsxBookData bookData, bool isBackupSheet)
		{
			//--テーブルの領域を開放
			this.Release();

			// Release has already run, so even a null bookData leaves the table empty.
			if (bookData == null)
			{
				return -1;
			}

			// ブック情報識別単位呼び出し
			bookData.SetElementData();

			// The book record goes in first; the restore switch handles it wherever it appears,
			// but keeping it ahead of the zip entries matches the layout described in
			// RestoreBookData.
			if (this.Backup_BookDataRecord(bookData) != 0)
			{
				return -1;
			}

			// With no baseXlsxZip only the book record is stored, and the call still returns 0.
			if (bookData.baseXlsxZip != null)
			{
				// isBackupSheet false leaves out worksheet XML entries; the same test is used in
				// Backup_ZipRecord.
				if (this.Backup_ZipRecord(bookData.baseXlsxZip, isBackupSheet) != 0)
				{
					return -1;
				}
			}
			return 0;
		}//
		#endregion	//BackupBookData

		#region [BackupSheetData]

		//
		//  @brief BackupSheetData                     指定シート情報を退避するメソッド
		//
		//  @param xmlsEntry [in] 退避するXmlsEntry
		//
		//  @return 処理結果
		//  @retval ０：成功
		//  @retval -1：引数エラー
		//
		internal int BackupSheetData(XmlsEntry xmlsEntry)
		{
			//--テーブルの領域を開放
			this.Release();

			if (xmlsEntry == null)
			{
				return -1;
			}

			// The table ends up holding a single entry's record group, the shape RestoreSheetData
			// expects; it has no book or zip records.
			if (this.Backup_XmlsEntryRecord(xmlsEntry) != 0)
			{
				return -1;
			}

			return 0;
		}//
		#endregion	//BackupSheetData


		#region [RestoreBookData]

		//
		//  @brief RestoreBookData                     指定ブック情報をシリアライズデータより復元するメソッド
		//
		//  @param bookData [out] 読み込んだブック情報を格納するXlsxBookData
		//  @param xlsxZip  [out] XlsxZip
		//
		//  @return 処理結果
		//  @retval ０：成功
		//
		internal int RestoreBookData(ref XlsxBookData bookData, ref XlsxZip xlsxZip)
		{
			// Defaults: variable names are cleared and sheet elements are loaded after the entries
			// are restored.
			return this.RestoreBookData(ref bookData, ref xlsxZip, true, true);
		}//

		//
		//  @brief RestoreBookData                     指定ブック情報をシリアライズデータより復元するメソッド
		//
		//  @param bookData [out] 読み込んだブック情報を格納するXlsxBookData
		//  @param xlsxZip  [out] XlsxZip (内部使用用）
		//
		//  @return 処理結果
		//  @retval ０：成功
		//
		internal int RestoreBookData(ref XlsxBookData bookData, ref XlsxZip xlsxZip, bool clearVarnameFlg, bool isLoadSheet)
		{
			// BookDataの新規作成
			if (bookData == null)
			{
				bookData = new XlsxBookData();
			}

			// XlsxBookDataがディゼストオブジェクトとStreamWriterを保持するためこれにインスタンスを割り当てる
			bookData.baseXlsxZip = new XlsxZip();
			// A new XlsxZip always replaces any baseXlsxZip that a passed-in bookData already had,
			// and it inherits this serializer's temporary path.
			bookData.baseXlsxZip.temporaryPath = this.temporaryPath;

			// The out parameter refers to the same object as bookData.baseXlsxZip, and that object
			// is the one passed to Restore_XmlsEntryRecord below.
			xlsxZip = bookData.baseXlsxZip;

			//	復元配列の構成は必ず、[BOOK_PrimeRecord ->] Zip_PrimeRecord -> XMLS_Record(->XMLS_FullName)(->XMLS_FileName)(->Data) -> [XMLS_Record(->XMLS_FullName)(->XMLS_FileName)(->Data) ... 2以上] -> Region(...) ... となる
			XmlsEntry tmpEntry = null;
			// tmpEntry is null until the first XmlsEntry_Record, so FullName, FileName and Data
			// records must each come after the XmlsEntry_Record of their group.
			for (int i = 0; i < this.serializeTable.Count; i++)
			{
				SerializeRecord rec = this.serializeTable[i];

				switch ((SerializeRecordId)rec.hdr.id)
				{
					case SerializeRecordId.Book_PrimeRecord: // ブックオブジェクト
						Restore_BookDataRecord(ref bookData, rec);
						break;

					case SerializeRecordId.Zip_PrimeRecord:
						Restore_ZipRecord(ref bookData.baseXlsxZip, rec);
						break;

					case SerializeRecordId.XmlsEntry_Record: // XML書庫情報
						tmpEntry = new XmlsEntry();
						SetXmlsEntry(rec.data, ref tmpEntry);
						bookData.baseXlsxZip.xmlsEntry.Add(tmpEntry);
						// An empty or null serializer path leaves the entry's own temporaryPath
						// unchanged.
						if (!string.IsNullOrEmpty(this.temporaryPath))
						{
							tmpEntry.temporaryPath = this.temporaryPath;
						}
						break;

					case SerializeRecordId.XmlsEntry_FullName:  // フルパス名
						// Decoded as UTF-16, matching the Encoding.Unicode used by the string
						// overload of Backup.
						tmpEntry.fullName = System.Text.Encoding.Unicode.GetString(rec.data);
						//テーブルに検索用フルパス名結合をおこない登録を行う
						bookData.baseXlsxZip.searchTable.Add(tmpEntry.fullName, tmpEntry);
						break;

					case SerializeRecordId.XmlsEntry_FileName:
						// ファイル名（フルパスなし）
						tmpEntry.fileName = System.Text.Encoding.Unicode.GetString(rec.data);
						break;

					// Data must come after FullName in the group, because Restore_XmlsEntryRecord
					// reads fullName to choose the reader; Backup_XmlsEntryRecord writes the
					// records in that order.
					case SerializeRecordId.XmlsEntry_Data:
						// 書庫情報
						Restore_XmlsEntryRecord(ref tmpEntry, xlsxZip, rec);
						break;
				}
			}

			//データの格納が終了したらセルデータの格納を行は割り振りを行う
			if (isLoadSheet)
			{
				// With isLoadSheet false, bookData holds only the restored zip entries, and no
				// element data is built from them.
				bookData.GetElementData(bookData.baseXlsxZip, clearVarnameFlg); //シリアライズ情報からエレメントへの格納
			}

			return 0;
		}//	

		//
		//  @brief RestoreSheetData                     シート情報をシリアライズデータより復元するメソッド
		//
		//  @param bookData [in,out] 復元先のXlsxBookData
		//
		//  @return 処理結果
		//  @retval ０：成功
		//
		internal int RestoreSheetData(ref XlsxBookData bookData)
		{
			//	BookDataの新規作成
			if (bookData == null)
			{
				bookData = new XlsxBookData();
			}

			// Entries are appended to the existing zip's xmlsEntry list and searchTable rather
			// than to a new zip, and any book or zip records in the table are ignored.
			XlsxZip xlsxZip = bookData.baseXlsxZip;

			XmlsEntry tmpEntry = null;
			for (int i = 0; i < this.serializeTable.Count; i++)
			{
				SerializeRecord rec = this.serializeTable[i];

				switch ((SerializeRecordId)rec.hdr.id)
				{
					case SerializeRecordId.XmlsEntry_Record: // XML書庫情報
						tmpEntry = new XmlsEntry();
						SetXmlsEntry(rec.data, ref tmpEntry);
						bookData.baseXlsxZip.xmlsEntry.Add(tmpEntry);
						if (!string.IsNullOrEmpty(this.temporaryPath))
						{
							tmpEntry.temporaryPath = this.temporaryPath;
						}
						break;

					case SerializeRecordId.XmlsEntry_FullName:  // フルパス名
						tmpEntry.fullName = System.Text.Encoding.Unicode.GetString(rec.data);
						//テーブルに検索用フルパス名結合をおこない登録を行う
						bookData.baseXlsxZip.searchTable.Add(tmpEntry.fullName, tmpEntry);
						break;

					case SerializeRecordId.XmlsEntry_FileName:
						// ファイル名（フルパスなし）
						tmpEntry.fileName = System.Text.Encoding.Unicode.GetString(rec.data);
						break;

					case SerializeRecordId.XmlsEntry_Data:
						// 書庫情報
						Restore_XmlsEntryRecord(ref tmpEntry, xlsxZip, rec);
						break;
				}
			}
			return 0;
		}//


		//
		// @brief SetXmlsEntry		byteの配列をXmlsEntryに設定する
		//
		// @param bytes     [in] XML書庫記録レコードのデータ
		// @param xmlsEntry [in,out] 設定先
		//
		private void SetXmlsEntry(byte[] bytes, ref XmlsEntry xmlsEntry)
		{
			// A null array or entry leaves the entry as it was.
			if ((bytes == null) || (xmlsEntry == null))
			{
				return;
			}

			// Reads 21 four-byte values at offsets 0, 4, …, 80, which is 84 bytes in total
			// (XMLSENTRY_RECORDSIZE), in the same order GetXmlsEntry writes them; fileDataSize
			// comes from offset 80. Both sides use BitConverter's machine byte order.
			int index = 0;
			xmlsEntry.fileInfo.version				= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.version_needed		= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.flag					= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.compression_method	= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.dosDate				= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.crc					= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.compressed_size		= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.uncompressed_size	= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.size_filename		= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.size_file_extra		= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.size_file_comment	= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.disk_num_start		= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.internal_fa			= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.external_fa			= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.tmu_date.tm_sec		= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.tmu_date.tm_min		= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.tmu_date.tm_hour		= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.tmu_date.tm_mday		= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.tmu_date.tm_mon		= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileInfo.tmu_date.tm_year		= BitConverter.ToUInt32(bytes, index);				index += 4;
			xmlsEntry.fileDataSize					= BitConverter.ToUInt32(bytes, index);				index += 4;
		}

		#endregion	//RestoreBookData


		#region [DestroyBookData]

		//
		//  @brief DestroyBookData                     ブック情報を破棄するメソッド
		//
		//  @return 処理結果
		//  @retval ０：成功
		//
		internal int DestroyBookData(ref XlsxBookData bookData, ref XlsxZip xlsxZip)
		{
			// ブック情報を削除する
			if (bookData != null)
			{
				bookData.Dispose();
			}

			if (xlsxZip != null)
			{
				xlsxZip.Dispose();
			}

			// Both references are set to null, so the caller's variables no longer point at
			// disposed objects.
			bookData = null;
			xlsxZip = null;

			return 0;
		}//




		//
		//  @brief DestroySheetData                    シート情報を破棄するメソッド
		//
		//  @return 処理結果
		//  @retval ０：成功
		//
		internal int DestroySheetData(ref XlsxSheetData sheetData)
		{
			if (sheetData != null)
			{
				sheetData.Dispose();
			}

			sheetData = null;

			return 0;
		}

		#endregion	//DestroyBookData


		//*****************************************************************
		//	指定ブック情報をシリアライズテーブルへ登録するメソッド
		//*****************************************************************

		//! ファイルをシリアライズテーブルへ登録する。
		/*!
		 *  @brief BackupFile                            ファイルをシリアライズテーブルへ登録する。
		 *  @param id ［in］シリアライズレコード ID 
		 *  @param ext ［in］シリアライズレコード 補助 ID
		 *  @param fileName ［in］ファイル名
		 *  @param type ［in］シリアライズレコードの種別
		 *  @return 処理結果
		 *  @retval ０：成功
		 *  @retval -3：ファイルの読み込みに失敗
		 */
		internal int BackupFile(short id, int ext, string fileName, short type)
		{
			// Reads the whole file into one record; its length is cast to int, and type -1 or
			// below becomes 65, as in Backup.
			SerializeRecord rec = new SerializeRecord();

			using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				int fileLength = (int)fileStream.Length;

				rec.data = new byte[fileLength];
				rec.hdr.id = id;
				rec.hdr.ext = ext;
				rec.hdr.len = fileLength;

				if (type < 0)
				{
					type = 65;
				}

				rec.hdr.type = type;		// 65：圧縮レコード　66：非圧縮レコード

				// A short read returns -3 and adds no record, so the table and dataSize stay
				// unchanged.
				if (fileStream.Read(rec.data, 0, fileLength) != fileLength)
				{
					fileStream.Close();
					rec.data = null;
					return -3;
				}

				fileStream.Close();
			}
			return this.AddRecord(rec);
		}



		#region [Method]

		private int Backup_BookDataRecord(XlsxBookData bookData)
		{
			if (bookData == null)
			{
				return -1;
			}

			// BitConverter.GetBytes(bool) gives one byte, hence len 1; ext -1 and type -1 make a
			// compressed-type (65) record.
			return Backup(
						(short)SerializeRecordId.Book_PrimeRecord,
						-1,
						1,
						BitConverter.GetBytes(bookData.imageFileNonDeleteMode),
						-1
						);
		}

		private int Restore_BookDataRecord(ref XlsxBookData bookData, SerializeRecord rec)
		{
			if (bookData == null)
			{
				return -1;
			}

			byte[] db = null;
			// With rec given, Restore copies min(1, hdr.len) bytes into a new array; ToBoolean
			// then reads byte 0, and any non-zero value means true.
			Restore(rec, (short)SerializeRecordId.Book_PrimeRecord, 1, ref db);

			bookData.imageFileNonDeleteMode = BitConverter.ToBoolean(db, 0);
			return 0;
		}


		//
		//	書庫データを復元し、必要に応じてXMLリーダーを作成する。
		//
		private int Restore_XmlsEntryRecord(ref XmlsEntry xmlsEntry, XlsxZip xlsxZip, SerializeRecord rec)
		{
			if (xmlsEntry == null)
			{
				return -1;
			}

			// A zero-length record leaves fileData untouched; fileDataSize then keeps the value
			// that SetXmlsEntry decoded.
			if (rec.hdr.len > 0)
			{
				xmlsEntry.fileData = new byte[rec.hdr.len];
				xmlsEntry.fileDataSize = (uint)rec.hdr.len;

				Array.Copy(rec.data, xmlsEntry.fileData, rec.hdr.len);
			}

			//Readerが要らない場合は、以降の処理は省略します
			if (!this.isLoadReader)
			{
				return 0;
			}

			int length = xmlsEntry.fullName.Length;
			// Takes the last five characters. For example, "xl/workbook.xml" gives "k.xml", and
			// the compares below check from index 1 for ".xml" and ".vml" but all five characters
			// for ".rels". Names shorter than five characters get no reader.
			string ext = length >= 5 ? xmlsEntry.fullName.Substring(length - 5) : null;
			if (ext != null)
			{
				if (string.Compare(ext, 1, ".xml", 0, 4) == 0 ||
					string.Compare(ext, 0, ".rels", 0, 5) == 0 ||
					string.Compare(ext, 1, ".vml", 0, 4) == 0)
				{
					// For vmlDrawing files under xl/drawings/, the bytes are decoded as UTF-8. A
					// utf-16 declaration is removed only if it sits at the very start, because the
					// Replace range covers just the declaration's length from index 0. Each <br>
					// is escaped so the reader does not see a tag. The bytes and size are then
					// rebuilt.
					if ((string.Compare(xmlsEntry.fileName, 0, "vmlDrawing", 0, 10) == 0) &&
						(xmlsEntry.fileName.EndsWith(".vml")) &&
						(xmlsEntry.fullName.StartsWith("xl/drawings/")))
					{
						StringBuilder sb = new StringBuilder(Encoding.UTF8.GetString(xmlsEntry.fileData));
						sb = sb.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "", 0, "<?xml version=\"1.0\" encoding=\"utf-16\"?>".Length);
						sb = sb.Replace("<br>", "&lt;br&gt;");
						xmlsEntry.fileData = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
						xmlsEntry.fileDataSize = (uint)xmlsEntry.fileData.Length;
					}

					// The MemoryStream wraps fileData without copying it and is not disposed here;
					// it stays alive with the reader.
					MemoryStream ms = new MemoryStream(xmlsEntry.fileData);
					xmlsEntry.xlsxXml.reader = XmlReader.Create(ms);

					// namespaceURI is read after Attach, so it reflects wherever Attach leaves the
					// reader.
					xmlsEntry.xlsxXml.Attach();
					// ここで名前空間URIを記録しておく
					xmlsEntry.xlsxXml.namespaceURI = xmlsEntry.xlsxXml.reader.NamespaceURI;

					// For worksheets, sharedStrings.xml and calcChain.xml, the entry drops its
					// reference to the raw bytes; the reader's stream still holds the array, so
					// parsing can go on.
					if ((string.Compare(xmlsEntry.fileName, 0, "sheet", 0, 5) == 0) &&
						(xmlsEntry.fileName.EndsWith(".xml")) &&
						(xmlsEntry.fullName.StartsWith("xl/worksheets/")))
					{
						xmlsEntry.fileData = null;
						xmlsEntry.fileDataSize = 0;
					}

					if (string.Compare(xmlsEntry.fileName, "sharedStrings.xml") == 0 || string.Compare(xmlsEntry.fileName, "calcChain.xml") == 0)
					{
						xmlsEntry.fileData = null;
						xmlsEntry.fileDataSize = 0;
					}
				}
			}

			return 0;
		}




		private int Backup_ZipRecord(XlsxZip xlsxZip, bool isBackupSheet)
		{
			int cntXmlsEntry;
			int retValue;

			if (xlsxZip == null)
			{
				return -1;
			}

			cntXmlsEntry = xlsxZip.xmlsEntry.Count; // ＸＭＬＳ記録レコード数

			// XmlsEntry_Recordレコードをバックアップする
			for (int i = 0; i < cntXmlsEntry; i++)
			{
				XmlsEntry tmpEntry = xlsxZip.xmlsEntry[i];
				// Uses the same worksheet test as the restore side: fileName starts with "sheet"
				// and ends with ".xml", and fullName is under "xl/worksheets/". Only those entries
				// are skipped when isBackupSheet is false.
				if (isBackupSheet || !((string.Compare(tmpEntry.fileName, 0, "sheet", 0, 5) == 0) && (tmpEntry.fileName.EndsWith(".xml")) && (tmpEntry.fullName.StartsWith("xl/worksheets/"))))
				{
					retValue = Backup_XmlsEntryRecord(tmpEntry);
					// The first failure stops the loop, and the records already added stay in the
					// table.
					if (retValue < 0) return retValue;
				}
			}

			return 0;
		}


		internal int Backup_XmlsEntryRecord(XmlsEntry xmlsEntry)
		{
			// Each step has its own return code (-2 record, -3 full name, -4 file name, -5 memory
			// data, -6 file data), so the caller can tell which record was not added.
			if (Backup(
				(short)SerializeRecordId.XmlsEntry_Record,
				-1,
				XMLSENTRY_RECORDSIZE,
				GetXmlsEntry(xmlsEntry),
				-1
				) < 0)
			{
				return -2;
			}

			//フルパスが記録があれば記録する
			if (!string.IsNullOrEmpty(xmlsEntry.fullName))
			{
				if (Backup(
					(short)SerializeRecordId.XmlsEntry_FullName,
					-1,
					xmlsEntry.fullName,
					-1
					) < 0)
				{
					return -3;
				}
			}

			if (!string.IsNullOrEmpty(xmlsEntry.fileName))
			{
				if (Backup(
					(short)SerializeRecordId.XmlsEntry_FileName,
					-1,
					xmlsEntry.fileName,
					-1
					) < 0)
				{
					return -4;
				}
			}

			// A temporary file takes precedence over in-memory data. With neither a temporary file
			// nor a positive fileDataSize, no Data record is written, and the restored entry gets
			// no data bytes.
			if (xmlsEntry.xlsxXml.temporaryFile != null)
			{
				if (BackupFile((short)SerializeRecordId.XmlsEntry_Data, -1, xmlsEntry.xlsxXml.temporaryFile.GetFileName(), -1) < 0)
				{
					return -6;
				}
			}
			else
			{
				if (xmlsEntry.fileDataSize > 0)
				{
					if (
						Backup(
						(short)SerializeRecordId.XmlsEntry_Data,
						-1,
						(int)xmlsEntry.fileDataSize,
						xmlsEntry.fileData,
						-1
						) < 0
					)
					{
						return -5;
					}
				}
			}

			return 0;
		}


		private byte[] GetXmlsEntry(XmlsEntry xmlsEntry)
		{
			// The capacity is exactly 84 and 21 writes of 4 bytes fill it, so GetBuffer returns an
			// array of exactly XMLSENTRY_RECORDSIZE bytes.
			MemoryStream ms = new MemoryStream(XMLSENTRY_RECORDSIZE);
			try
			{
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.version), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.version_needed), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.flag), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.compression_method), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.dosDate), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.crc), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.compressed_size), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.uncompressed_size), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.size_filename), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.size_file_extra), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.size_file_comment), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.disk_num_start), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.internal_fa), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.external_fa), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.tmu_date.tm_sec), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.tmu_date.tm_min), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.tmu_date.tm_hour), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.tmu_date.tm_mday), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.tmu_date.tm_mon), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileInfo.tmu_date.tm_year), 0, 4);
				ms.Write(BitConverter.GetBytes(xmlsEntry.fileDataSize), 0, 4);
			}
			catch
			{
				return null;
			}

			return ms.GetBuffer();
		}


		private int Restore_ZipRecord(ref XlsxZip xlsxZip, SerializeRecord rec)
		{
			if (xlsxZip == null)
			{
				return -1;
			}

			byte[] bt = null;
			Restore(rec, rec.hdr.id, 4, ref bt);

			return 0;
		}
		#endregion	//Method
	}
}
