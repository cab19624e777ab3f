/*
 * Creates an empty, randomly named file in a folder on construction and deletes it on Dispose;
 * GetFileName returns its full path.
 */
using System;
using System.IO;

namespace JalvoRia.Common
{
	//! 一意な名前の一時ファイル（Dispose で削除する）
	internal class TemporaryFile : IDisposable
	{
		private string fileName;

		/*!
		 *  @brief TemporaryFile                   指定フォルダに一時ファイルを作成する
		 *  @param folder ［in］作成先フォルダ（null または空はシステムの一時フォルダ）
		 */
		internal TemporaryFile(string folder)
		{
			if (string.IsNullOrEmpty(folder))
			{
				folder = Path.GetTempPath();
			}
			fileName = Path.Combine(folder, Path.GetRandomFileName());
			// CreateNew throws if the name already exists, so no file is overwritten, and the
			// stream closes at once.
			new FileStream(fileName, FileMode.CreateNew).Dispose();
		}

		/*!
		 *  @brief GetFileName                   一時ファイルのフルパスを取得する
		 */
		internal string GetFileName()
		{
			return fileName;
		}

		public void Dispose()
		{
			File.Delete(fileName);
		}
	}
}
