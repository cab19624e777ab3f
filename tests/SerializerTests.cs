/*
 * Exercises Serializer records in memory, through a plain file written by path, and through the
 * stream overloads. Loaded records must match the saved ones header for header and byte for byte.
 * The load tests also pin the return codes: -1 for an unknown record type or a cut header, and -2
 * for cut record data.
 */
using System;
using System.IO;
using System.Text;
using JalvoRia.Common;
using JalvoRia.Xlsx;
using Xunit;

namespace JalvoRia.Xlsx.Tests
{
	public class SerializerTests
	{
		#region [Helper]

		//! 文字列・空文字列・バイト列の三レコード
		private static Serializer ThreeRecords()
		{
			// Records of 6+12, 0+12 and 3+12 bytes, 45 in all: a UTF-16 string, an empty string
			// and a byte array.
			Serializer serializer = new Serializer();
			serializer.Backup(1, 2, "abc", 66);
			serializer.Backup(3, -1, "", -1);
			serializer.Backup(4, 0, 3, new byte[] { 7, 8, 9 }, 66);
			return serializer;
		}

		private static void AssertSameRecords(Serializer expected, Serializer actual)
		{
			Assert.Equal(expected.serializeTable.Count, actual.serializeTable.Count);
			for (int i = 0; i < expected.serializeTable.Count; i++)
			{
				SerializeRecord want = expected.serializeTable[i];
				SerializeRecord got = actual.serializeTable[i];
				// Headers are compared in their byte form, so every header field must match.
				Assert.Equal(want.hdr.GetBytes(), got.hdr.GetBytes());
				Assert.Equal(want.data, got.data);
			}
		}

		#endregion

		[Fact]
		public void RecordsInMemory()
		{
			Serializer serializer = new Serializer();
			serializer.Backup(1, 0, "ab", 66);
			serializer.Backup(1, 2, 3, new byte[] { 7, 8, 9, 10 }, -1);
			// "ab" takes 4 bytes in UTF-16, the byte record keeps only the 3 bytes its length asks
			// for, and each record adds a 12-byte header.
			Assert.Equal(4 + 12 + 3 + 12, serializer.GetSize());

			SerializeRecord text = serializer.SearchRecord(1, 66);
			Assert.Equal("ab", Encoding.Unicode.GetString(text.data));
			Assert.Null(serializer.SearchRecord(2, 66));

			byte[] bytes = null;
			// Asking for 2 bytes of the text record yields only the first UTF-16 unit, 'a' then 0.
			Assert.Equal(0, serializer.Restore(text, 0, 2, ref bytes));
			Assert.Equal(new byte[] { (byte)'a', 0 }, bytes);

			// By id only the type 65 record is found, and the copy is clipped to its length.
			bytes = null;
			Assert.Equal(0, serializer.Restore(null, 1, 10, ref bytes));
			Assert.Equal(new byte[] { 7, 8, 9 }, bytes);
			// No record has id 2, so the lookup returns -1.
			Assert.Equal(-1, serializer.Restore(null, 2, 1, ref bytes));
		}

		[Fact]
		public void RecordsRoundTripThroughPlainFile()
		{
			Serializer saved = ThreeRecords();
			Serializer loaded = new Serializer();
			using (TemporaryFile file = new TemporaryFile(null))
			{
				Assert.Equal(0, saved.SaveFile(file.GetFileName()));
				// The plain file holds the records back to back: 18 + 12 + 15 = 45.
				Assert.Equal(45, new FileInfo(file.GetFileName()).Length);
				Assert.Equal(0, loaded.LoadFile(file.GetFileName()));
			}
			AssertSameRecords(saved, loaded);
		}

		[Fact]
		public void PlainFileLoadRefusesUnknownRecordType()
		{
			Serializer saved = ThreeRecords();
			// Changing the middle record's type makes loading stop after the first record.
			saved.serializeTable[1].hdr.type = 67;
			Serializer loaded = new Serializer();
			using (TemporaryFile file = new TemporaryFile(null))
			{
				saved.SaveFile(file.GetFileName());
				Assert.Equal(-1, loaded.LoadFile(file.GetFileName()));
			}
			Assert.Single(loaded.serializeTable);
		}

		[Fact]
		public void RecordsRoundTripCompressed()
		{
			// Data that compresses poorly spans many reads of the decompressor's input buffer.
			Random random = new Random(1);
			byte[] noise = new byte[100000];
			for (int i = 0; i < noise.Length; i++)
			{
				noise[i] = (byte)random.Next(16);
			}
			Serializer saved = ThreeRecords();
			// A 100000-byte record followed by a short one checks that reading continues past the
			// large record.
			saved.Backup(5, 1, noise.Length, noise, -1);
			saved.Backup(6, 1, "end", -1);

			Serializer loaded = new Serializer();
			using (TemporaryFile file = new TemporaryFile(null))
			{
				using (FileStream fs = new FileStream(file.GetFileName(), FileMode.Create))
				{
					Assert.Equal(0, saved.SaveFile(fs));
				}
				using (FileStream fs = new FileStream(file.GetFileName(), FileMode.Open))
				{
					Assert.Equal(0, loaded.LoadFile(fs, (int)fs.Length));
				}
			}
			AssertSameRecords(saved, loaded);
		}

		[Fact]
		public void TruncatedRecordFailsToLoad()
		{
			// Random bytes do not compress, so the last compressed bytes cut hold the last record's data.
			byte[] noise = new byte[1000];
			new Random(1).NextBytes(noise);
			Serializer saved = ThreeRecords();
			saved.Backup(5, 1, noise.Length, noise, -1);
			Serializer loaded = new Serializer();
			using (TemporaryFile file = new TemporaryFile(null))
			{
				using (FileStream fs = new FileStream(file.GetFileName(), FileMode.Create))
				{
					saved.SaveFile(fs);
				}
				using (FileStream fs = new FileStream(file.GetFileName(), FileMode.Open))
				{
					// Claiming 10 fewer bytes than the stream holds cuts the compressed data, and
					// loading returns -2.
					Assert.Equal(-2, loaded.LoadFile(fs, (int)fs.Length - 10));
				}

				saved.SaveFile(file.GetFileName());
				using (FileStream fs = new FileStream(file.GetFileName(), FileMode.Open))
				{
					// Dropping the last byte of the plain file cuts the noise record's data: the
					// three earlier records load, then loading returns -2.
					fs.SetLength(fs.Length - 1);
				}
				Assert.Equal(-2, loaded.LoadFile(file.GetFileName()));
				Assert.Equal(3, loaded.serializeTable.Count);

				// The third header cut after 5 bytes, behind a record of length 0.
				using (FileStream fs = new FileStream(file.GetFileName(), FileMode.Open))
				{
					fs.SetLength(18 + 12 + 5);
				}
				Assert.Equal(-1, loaded.LoadFile(file.GetFileName()));
			}
			// Two records after a previous load of three shows that LoadFile refills the table
			// rather than appending to it.
			Assert.Equal(2, loaded.serializeTable.Count);
		}
	}
}
