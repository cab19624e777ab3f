/*
 * Reads each entry of the .xlsx zip given as the only argument into an in-memory book, backs the
 * book up into serializer records and saves them to a temporary file. It then loads that file into
 * a second serializer, restores the book and prints one line per restored entry. The calls run in
 * a fixed order: BackupBookData before GetSize and SaveFile, LoadFile before RestoreBookData, and
 * DestroyBookData last, while the temporary file still exists. Exit code 2 means a wrong argument
 * count, 1 a read, backup or load failure, and 0 success.
 */
using System;
using System.IO;
using System.IO.Compression;
using JalvoRia.Common;

namespace JalvoRia.Xlsx.Example
{
	//! .xlsx の各ファイルを退避・保存・読み込み・復元して一覧表示するサンプル
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: example <file.xlsx>");
				return 2;
			}

			XlsxBookData bookData = new XlsxBookData();
			try
			{
				using (ZipArchive archive = ZipFile.OpenRead(args[0]))
				{
					foreach (ZipArchiveEntry zipEntry in archive.Entries)
					{
						// Each entry is decompressed whole into memory before backup.
						bookData.baseXlsxZip.xmlsEntry.Add(ReadEntry(zipEntry));
					}
				}
			}
			catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException)
			{
				Console.Error.WriteLine("cannot read " + args[0] + ": " + e.Message);
				return 1;
			}

			XlsxZip xlsxZip = null;
			using (TemporaryFile saved = new TemporaryFile(null))
			using (XlsxSerializer backup = new XlsxSerializer())
			using (XlsxSerializer restore = new XlsxSerializer())
			{
				if (backup.BackupBookData(bookData) != 0)
				{
					Console.Error.WriteLine("backup failed");
					return 1;
				}
				int size = backup.GetSize();
				using (FileStream fs = new FileStream(saved.GetFileName(), FileMode.Create))
				{
					backup.SaveFile(fs);
				}
				// The record count and GetSize come from memory, while the last figure is the
				// length of the file written by the stream overload of SaveFile.
				Console.WriteLine(backup.serializeTable.Count + " records, " + size + " bytes, saved as " + new FileInfo(saved.GetFileName()).Length + " bytes");

				using (FileStream fs = new FileStream(saved.GetFileName(), FileMode.Open))
				{
					if (restore.LoadFile(fs, (int)fs.Length) != 0)
					{
						Console.Error.WriteLine("load failed");
						return 1;
					}
				}
				XlsxBookData restored = null;
				// Both locals start null and are set through ref; xlsxZip is the restored entry
				// list printed below.
				restore.RestoreBookData(ref restored, ref xlsxZip);

				foreach (XmlsEntry entry in xlsxZip.xmlsEntry)
				{
					string line = entry.fullName + ": " + entry.fileDataSize + " bytes";
					if (entry.xlsxXml.reader != null)
					{
						line += ", <" + entry.xlsxXml.reader.Name + "> " + entry.xlsxXml.namespaceURI;
					}
					Console.WriteLine(line);
				}
				restore.DestroyBookData(ref restored, ref xlsxZip);
			}
			return 0;
		}

		//! 書庫内の一ファイルを XmlsEntry にする
		private static XmlsEntry ReadEntry(ZipArchiveEntry zipEntry)
		{
			XmlsEntry entry = new XmlsEntry();
			entry.fullName = zipEntry.FullName;
			entry.fileName = zipEntry.Name;
			using (MemoryStream ms = new MemoryStream())
			{
				using (Stream s = zipEntry.Open())
				{
					s.CopyTo(ms);
				}
				entry.fileData = ms.ToArray();
			}
			entry.fileDataSize = (uint)entry.fileData.Length;
			entry.fileInfo.crc = zipEntry.Crc32;
			entry.fileInfo.compressed_size = (uint)zipEntry.CompressedLength;
			entry.fileInfo.uncompressed_size = (uint)zipEntry.Length;
			DateTime date = zipEntry.LastWriteTime.DateTime;
			entry.fileInfo.tmu_date.tm_sec = (uint)date.Second;
			entry.fileInfo.tmu_date.tm_min = (uint)date.Minute;
			entry.fileInfo.tmu_date.tm_hour = (uint)date.Hour;
			entry.fileInfo.tmu_date.tm_mday = (uint)date.Day;
			// tm_mon is zero-based, so March (3) stores 2, while tm_year keeps the full year.
			entry.fileInfo.tmu_date.tm_mon = (uint)date.Month - 1;
			entry.fileInfo.tmu_date.tm_year = (uint)date.Year;
			return entry;
		}
	}
}
