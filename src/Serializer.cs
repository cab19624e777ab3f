using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Text;
using System.Data;

namespace JalvoRia.Xlsx
{
	//! 指定ファイルをシリアライズしてレコード単位で保存・復元するモジュール
	internal class Serializer : IDisposable
	{
		//! シリアライズテーブル
		internal List<SerializeRecord> serializeTable = new List<SerializeRecord>();

		//! データサイズ
		internal int dataSize;

		//! 一時ファイル格納パス
		internal string temporaryPath;
		protected bool disposed = false;

		public Serializer()
		{
		}


		#region IDisposableの実装

		public void Dispose()
		{
			Dispose(true);

			// ファイナライザ の処理を省略する
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (this.serializeTable != null)
					{
						// After Dispose the table is null, so methods that use it must not be
						// called afterwards.
						this.serializeTable.Clear();
						this.serializeTable = null;
					}
				}
				disposed = true;
			}
		}

		#endregion


		/*!
		 *  @brief TemporaryPath                   一時ファイル格納パスを設定する
		 */
		internal string TemporaryPath
		{
			set
			{
				temporaryPath = value;
			}
		}


		/*!
		 *  @brief Init                   初期化
		 *  @return なし
		 */
		internal void Init()
		{
			dataSize = 0;
		}


		/*!
		 *  @brief Release                   シリアライズに必要となる全メモリ領域を解放する
		 *  @return なし
		 */
		internal void Release()
		{
			// Clears the records and resets dataSize; temporaryPath is kept.
			serializeTable.Clear();
			Init();
		}


		//! シリアライズテーブルに指定レコードを新規追加する
		//注意:newしたrecordをこのメソッドにて引き数に渡すこと。Releaseメソッドにて、recordも解放になります。引数rec:解放対象のレコード
		//注意:膨大なサイズのレコードしか存在しない場合は、分割してください。
		/*!
		 *  @brief AddRecord                   シリアライズテーブルに指定レコードを新規追加する
		 *  @return 処理結果
		 *  @retval  0：成功
		 */
		internal int AddRecord(SerializeRecord rec)
		{
			// The 12 added per record is the header size, so the total matches what
			// SaveFile(string) writes. For example, a 100-byte record adds 112.
			dataSize += (rec.hdr.len + SerializeHeader.RECORD_SIZE);			//保護上、LENとSerializeRecordのサイズ(12)は足しておく
			serializeTable.Add(rec);
			return 0;
		}

		/*!
		 *  @brief GetSize                   データサイズの取得
		 *  @return サイズ（byte単位）
		 */
		internal int GetSize()
		{
			return dataSize;
		}


		/*!
		 *  @brief Backup                   情報の退避を行うメソッド
		 *  @param id ［in］region，sheet（ファイル中でのID）
		 *  @param ext ［in］ X*sheet時（ファイル中での一つのファイル中の数）
		 *  @param len ［in］データの長さ
		 *  @param data ［in］データそのもの
		 *  @param type ［in］SerializeRecordのhdr.typeへの設定値(65：圧縮レコード 66：非圧縮レコード -1は65になる。）
		 *  @return 処理結果
		 *  @retval  0：成功
		 */
		internal int Backup(short id, short ext, int len, byte[] data, short type)
		{
			SerializeRecord rec = new SerializeRecord();

			rec.data = new byte[len];

			rec.hdr.id = id;
			rec.hdr.ext = ext;
			rec.hdr.len = len;

			// Any negative type is stored as 65, the compressed record type.
			if (type < 0)
			{				//一応、補完記述をしておく
				type = 65;
			}
			rec.hdr.type = type;		//65：圧縮レコード　66：非圧縮レコード

			if (len > 0)
			{
				Array.Copy(data, rec.data, len);
			}
			return AddRecord(rec);
		}


		/*!
		 *  @brief Backup                   文字列情報の退避を行うメソッド
		 *  @param id ［in］region，sheet（ファイル中でのID）
		 *  @param ext ［in］ X*sheet時（ファイル中での一つのファイル中の数）
		 *  @param s ［in］退避する文字列
		 *  @param type ［in］SerializeRecordのhdr.typeへの設定値(65：圧縮レコード 66：非圧縮レコード -1は65になる。）
		 *  @return 処理結果
		 *  @retval  0：成功
		 */
		internal int Backup(short id, short ext, string s, short type)
		{
			//文字列をUnicodeでbyte配列に
			byte[] dt = Encoding.Unicode.GetBytes(s);		//これで、Byteになる Convert.ToByte(s)だと、1byteにしてしまう

			// Unicode here is UTF-16 little-endian, two bytes per char, so "abc" is stored as 6
			// bytes.
			return Backup(id, ext, dt.Length, dt, type);
		}


		/*!
		 *  @brief SearchRecord                   指定レコードを探すメソッド
		 *  @param id ［in］region，sheet（ファイル中でのID）
		 *  @param type ［in］SerializeRecordのhdr.type(65：圧縮レコード 66：非圧縮レコード）
		 *  @return 見つかったレコード（無い場合はnull）
		 */
		internal SerializeRecord SearchRecord(short id, short type)
		{
			int count = serializeTable.Count;

			for (int i = 0; i < count; i++)
			{
				SerializeRecord rec = serializeTable[i];
				if (rec.hdr.id == id)
				{
					if (rec.hdr.type == type)
					{
						// The first match in table order wins.
						return rec;
					}
				}
			}
			return null;
		}



		/*!
		 *  @brief Restore                   シリアライズテーブルのデータを復元するメソッド
		 *  @param rec ［in］対象レコード（nullの場合はidで検索する）
		 *  @param id ［in］region，sheet（ファイル中でのID）
		 *  @param len ［in］データの長さ
		 *  @param bytes [in,out] 情報の復元先
		 *  @return 処理結果
		 *  @retval  0：成功
		 *  @retval  -1：RECORD が存在しない
		 */
		internal int Restore(SerializeRecord rec, short id, int len, ref byte[] bytes)
		{
			// With no record given, only the first record with this id and type 65 is looked up.
			// Type 66 records are never found this way.
			if (rec == null)
			{
				rec = SearchRecord(id, 65);
				if (rec == null)
				{
					return -1;
				}
			}
			// The copy is clipped to the stored length. A buffer passed in is used as is and must
			// hold at least len bytes; only null gets a new one.
			if (len > rec.hdr.len)
			{
				len = rec.hdr.len;
			}
			if (bytes == null)
			{
				bytes = new byte[len];
			}
			Array.Copy(rec.data, bytes, len);
			return 0;
		}

		/*!
		 *  @brief LoadFile                   指定ストリームから圧縮データを読み出し、レコードに分けるメソッド
		 *  @param fileStream ［in］読み込むファイルストリーム
		 *  @param size ［in］データエリアサイズ
		 *  @return 処理結果
		 *  @retval  0：成功
		 *  @retval  0未満：エラー
		 */
		internal int LoadFile(FileStream fileStream, int size)
		{
			if (fileStream == null)
			{
				return -1;
			}

			//--必須
			Release();


			// Release has already cleared the table, so a load replaces the previous records. A
			// failed load leaves only what was read before the failure.
			int ret = 0;
			int rd_size = 0;
			byte[] buf = new byte[size];							//圧縮データ

			fileStream.Read(buf, 0, size);

			using (MemoryStream ms = new MemoryStream(buf))
			{
				using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Decompress))
				{
					byte[] hdr_buf = new byte[SerializeHeader.RECORD_SIZE];                           //レコード情報

					// Each record is a 12-byte header followed by hdr.len data bytes, in the order
					// SaveFile(FileStream) wrote them. A header read returning 0 ends the loop at
					// the end of the decompressed data; a short header or data read is an error.
					while ((rd_size = ds.ReadAtLeast(hdr_buf, SerializeHeader.RECORD_SIZE, false)) != 0)		//*bufからそのまま読み込む
					{
						SerializeRecord rec = new SerializeRecord();

						rec.hdr.SetBytes(hdr_buf);

						// Check Record Size and Type
						if (rd_size < SerializeHeader.RECORD_SIZE || rec.hdr.type < 65 || rec.hdr.type > 66)
						{
							ret = -1;
							break;
						}

						rec.data = null;

						//アンロード途中Sheet終り分
						if (rec.hdr.len > 0)
						{
							rec.data = new byte[rec.hdr.len];
							if (ds.ReadAtLeast(rec.data, rec.hdr.len, false) != rec.hdr.len)		//次のパケットをテーブルへ格納
							{
								ret = -2;
								break;
							}
						}

						// Backup copies the data into a new record, so the record built here is
						// not itself stored. A header with len 0 is stored with an empty data array.
						Backup(rec.hdr.id, (short)rec.hdr.ext, rec.hdr.len, rec.data, rec.hdr.type);
					}
				}
			}

			buf = null;

			return ret;
		}


		/// <summary>
		/// 指定したファイルのシリアライズ情報を読み込む
		/// </summary>
		/// <param name="fileName">ファイル名</param>
		/// <returns></returns>
		internal int LoadFile(string fileName)
		{
			//--必須
			Release();


			int ret = 0;
			int rd_size = 0;
			byte[] buf;							//データ

			// This variant reads the plain, uncompressed layout written by SaveFile(string). The
			// compressed layout must be read by LoadFile(FileStream, int).
			using (FileStream fs = new FileStream(fileName, FileMode.Open))
			{
				int size = (int)fs.Length;

				buf = new byte[size];
				fs.Read(buf, 0, size);

				using (MemoryStream ms = new MemoryStream(buf))
				{
					byte[] hdr_buf = new byte[SerializeHeader.RECORD_SIZE];						//レコード情報

					while ((rd_size = ms.Read(hdr_buf, 0, SerializeHeader.RECORD_SIZE)) != 0)		//*bufからそのまま読み込む
					{

						SerializeRecord rec = new SerializeRecord();

						rec.hdr.SetBytes(hdr_buf);

						// Check Record Size and Type
						if (rd_size < SerializeHeader.RECORD_SIZE || rec.hdr.type < 65 || rec.hdr.type > 66)
						{
							ret = -1;
							break;
						}

						rec.data = null;

						//アンロード途中Sheet終り分
						if (rec.hdr.len > 0)
						{
							rec.data = new byte[rec.hdr.len];
							if (ms.Read(rec.data, 0, rec.hdr.len) != rec.hdr.len)       //次のパケットをテーブルへ格納
							{
								ret = -2;
								break;
							}
						}

						Backup(rec.hdr.id, (short)rec.hdr.ext, rec.hdr.len, rec.data, rec.hdr.type);
					}
				}
				buf = null;

				fs.Close();
			}
			return ret;
		}



		/*!
		 *  @brief SaveFile                   シリアライズテーブルのデータをすべて圧縮して指定ストリームへ書き込むメソッド
		 *  @param fileStream ［in］書き込むファイルストリーム
		 *  @return 処理結果
		 *  @retval  0：成功
		 *  @retval  0未満：エラー
		 */
		internal int SaveFile(System.IO.FileStream fileStream)
		{
			if (fileStream == null)
			{
				return -1;
			}

			int count = this.serializeTable.Count;
			int ret = 0;

			// メモリ上でストリームバッファ処理を行う
			using (MemoryStream mos = new MemoryStream())
			{
				// 圧縮ストリームにして出力
				using (DeflateStream ds = new DeflateStream(mos, CompressionMode.Compress, true))
				{
					try
					{
						for (int i = 0; i < count; i++)
						{
							SerializeRecord rec = this.serializeTable[i];

							// Write Record HEADER
							ds.Write(rec.hdr.GetBytes(), 0, SerializeHeader.RECORD_SIZE);

							// Write Record DATA
							if (rec.hdr.len != 0)
							{
								ds.Write(rec.data, 0, rec.hdr.len);
							}
						}
					}
					catch
					{
						// On a write error the method returns -1, but whatever was compressed
						// before the error is still written to fileStream.
						ret = -1;
					}
				}

				// Written only after the DeflateStream is disposed, since disposing flushes its
				// final block into mos. leaveOpen keeps mos usable here. GetBuffer can be longer
				// than the data, so Length bounds the write.
				fileStream.Write(mos.GetBuffer(), 0, (int)mos.Length);
			}

			return ret;
		}



		/// <summary>
		/// 指定したファイル名でセーブする
		/// </summary>
		/// <param name="fileName">ファイル名</param>
		/// <returns></returns>
		internal int SaveFile(string fileName)
		{
			int ret = 0;

			try
			{
				// メモリ上でストリームバッファ処理を行う
				using (MemoryStream mos = new MemoryStream())
				{
					using (FileStream fout = new FileStream(fileName, FileMode.Create))
					{
						int count = this.serializeTable.Count;

						for (int i = 0; i < count; i++)
						{
							SerializeRecord rec = this.serializeTable[i];

							// Write Record HEADER
							mos.Write(rec.hdr.GetBytes(), 0, SerializeHeader.RECORD_SIZE);

							// Write Record DATA
							if (rec.hdr.len != 0)
							{
								mos.Write(rec.data, 0, rec.hdr.len);
							}
						}

						fout.Write(mos.GetBuffer(), 0, (int)mos.Length);
						fout.Close();
					}
				}
			}
			catch
			{
				ret = -1;
			}

			return ret;
		}
	}
}
