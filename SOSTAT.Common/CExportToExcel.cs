using Concevis.Data.Common;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System;
using System.Data.Common;
using System.IO;

namespace SOSTAT.Office
{
	/// <summary>Writes the result of a query as an Excel 97-2003 workbook (.xls).</summary>
	public static class CExportToExcel
	{
		/// <summary>
		/// Runs sSql and writes its rows to one sheet named after sTitle in sExcelFile. bHeader puts
		/// the column names in the first row; bOverwrite replaces an existing file, otherwise it throws.
		/// </summary>
		public static void DoReportSelect(CDbObjectFactory dbObjectFactory, string sSql, string sTitle, bool bHeader, string sExcelFile, bool bOverwrite)
		{
			HSSFWorkbook workbook = new HSSFWorkbook();
			ISheet sheet = workbook.CreateSheet(WorkbookUtil.CreateSafeSheetName(sTitle));
			ICellStyle dateStyle = workbook.CreateCellStyle();
			dateStyle.DataFormat = workbook.CreateDataFormat().GetFormat("dd.mm.yyyy hh:mm");

			DbCommand cmd = dbObjectFactory.CreateCommand(sSql);
			cmd.Connection.Open();
			try
			{
				using (DbDataReader reader = cmd.ExecuteReader())
				{
					int nRow = 0;
					if (bHeader)
					{
						IRow header = sheet.CreateRow(nRow++);
						for (int i = 0; i < reader.FieldCount; i++)
						{
							header.CreateCell(i).SetCellValue(reader.GetName(i));
						}
					}
					while (reader.Read())
					{
						IRow row = sheet.CreateRow(nRow++);
						for (int i = 0; i < reader.FieldCount; i++)
						{
							object value = reader.GetValue(i);
							TypeCode typeCode = Convert.GetTypeCode(value);
							if (typeCode == TypeCode.DBNull)
							{
								continue;
							}
							ICell cell = row.CreateCell(i);
							if (typeCode == TypeCode.DateTime)
							{
								cell.SetCellValue((DateTime)value);
								cell.CellStyle = dateStyle;
							}
							else if (typeCode == TypeCode.Boolean)
							{
								cell.SetCellValue((bool)value);
							}
							else if (typeCode >= TypeCode.SByte && typeCode <= TypeCode.Decimal)
							{
								cell.SetCellValue(Convert.ToDouble(value));
							}
							else
							{
								cell.SetCellValue(Convert.ToString(value));
							}
						}
					}
				}
			}
			finally
			{
				cmd.Connection.Close();
			}

			using (FileStream stream = new FileStream(sExcelFile, bOverwrite ? FileMode.Create : FileMode.CreateNew))
			{
				workbook.Write(stream);
			}
		}
	}
}
