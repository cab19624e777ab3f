using JalvoRia.Common;

namespace JalvoRia.Xlsx
{
	//< グラフ描画用情報クラス
	public class CHARTDATA
	{
		#region [CHARTDATA]
		///<コンストラクタ
		///
		public CHARTDATA()
		{
		}
		#endregion //CHARTDATA
	}//CHARTDATA
}
