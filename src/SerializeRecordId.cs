/*
 * Record ids for the book, its zip, and each entry's parts.
 */
namespace JalvoRia.ExcelReport.Rpt
{
	//! シリアライズレコードの ID
	internal enum SerializeRecordId : short
	{
		Book_PrimeRecord = 1,
		Zip_PrimeRecord = 2,
		XmlsEntry_Record = 3,
		XmlsEntry_FullName = 4,
		XmlsEntry_FileName = 5,
		XmlsEntry_Data = 6,
	}
}
