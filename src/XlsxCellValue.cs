/*
 * Plain data holder for one cell value: a type tag plus separate fields for each kind of value.
 */
using JalvoRia.VBReport;

namespace JalvoRia.Xlsx
{
	class XlsxCellValue
	{
		
		internal XlsxCellValueType valueType = XlsxCellValueType.XFNO;

		internal string s;
		internal string strVal;
		/// <summary>
		/// Numeric fields and xfno start at -1 rather than zero.
		/// </summary>
		internal double dblVal = -1;
		internal int lVal = -1;
		internal bool bVal = false;
		internal long i64Val = -1;
		internal int xfno = -1;
		internal bool isNonValueTag = false;
		internal DoubleCellValueMode doubleCellValueMode;
	}
}
