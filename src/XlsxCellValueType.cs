/*
 * Declares a one-member cell value kind and an empty value mode.
 */
namespace JalvoRia.VBReport
{
	//! セル値の種別
	internal enum XlsxCellValueType
	{
		XFNO,
	}

	//! 実数セル値の扱い
	internal enum DoubleCellValueMode
	{
	}
}
