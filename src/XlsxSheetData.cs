/*
 * A sheet data type whose Dispose releases nothing.
 */
using System;

namespace JalvoRia.Xlsx
{
	//! シート情報（このモジュールは破棄のみ行う）
	internal class XlsxSheetData : IDisposable
	{
		public void Dispose()
		{
		}
	}
}
