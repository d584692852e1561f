using Microsoft.Extensions.Logging;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using System.Data;
using System.Globalization;
using System.Reflection;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ServiceLayer.Helpers.Excel;

namespace ServiceLayer.Exporters
{
    /// <summary>
    /// Exports host findings to a single-sheet .xlsx built with the OpenXML SDK; each public
    /// property of HostVulnerabilityDto becomes one column.
    /// </summary>
    public class ExcelExporter : IExcelExporter
    {
        private readonly ILogger<ExcelExporter> _logger;
        public string Name => ExporterHelpers.Excel;

		public ExcelExporter(ILogger<ExcelExporter> logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// The include flag is checked first, so when both flags are true only the include branch
		/// runs. Column ordering by selectedColumns is applied after either filter, and also when
		/// neither flag is set.
		/// </summary>
		public Task<byte[]> ExportAsync(List<HostVulnerabilityDto> items, bool includeAllColumnsExcept, bool excludeAllColumnsExcept, List<string> selectedColumns)
		{
			_logger.LogInformation("Exporting to Excel");

			DataSet ds = new DataSet();
			ds.Tables.Add(ListToDataTable(items));

			if (includeAllColumnsExcept)
			{
				ds = IncludeAllColumnsExcept(ds, selectedColumns);
			}
			else if (excludeAllColumnsExcept)
			{
                ds = ExcludeAllColumnsExcept(ds, selectedColumns);
            }

			if (selectedColumns != null && selectedColumns.Count > 0)
			{
                ds = OrderColumns(ds, selectedColumns);
            }

			using MemoryStream stream = new MemoryStream();
			// The document must be disposed before the stream is read, because closing it is what
			// writes the package parts into the stream.
			using (var document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
			{
				writeExcelFile(ds, document);
			}

			stream.Position = 0;

			return Task.FromResult(stream.ToArray());
		}

        /// <summary>
        /// The name is inverted against its effect: every column whose name is in the list is
        /// removed and the rest are kept. A null or empty list leaves the table untouched.
        /// </summary>
        public static DataSet IncludeAllColumnsExcept(DataSet ds, List<string> includeAllColumnsExcept)
        {
            if (includeAllColumnsExcept != null && includeAllColumnsExcept.Count > 0)
			{
				foreach (DataTable dt in ds.Tables)
				{
					// The columns are copied to an array first, because removing from the
					// collection while enumerating it would throw.
					foreach (DataColumn col in dt.Columns.Cast<DataColumn>().ToArray())
					{
						if (includeAllColumnsExcept.Contains(col.ColumnName))
						{
							dt.Columns.Remove(col);
						}
					}
				}
			}

			return ds;
        }

		/// <summary>
		/// Only columns whose names are in the list are kept. A non-null empty list passes the
		/// check, so every column is removed. Names that match no column are ignored.
		/// </summary>
		public static DataSet ExcludeAllColumnsExcept(DataSet ds, List<string> excludeAllColumnsExcept)
		{
			if ((excludeAllColumnsExcept != null) && (excludeAllColumnsExcept.Count >= 0))
			{
				foreach (DataTable dt in ds.Tables)
				{
					foreach (DataColumn col in dt.Columns.Cast<DataColumn>().ToArray())
					{
						if (!excludeAllColumnsExcept.Contains(col.ColumnName))
						{
							dt.Columns.Remove(col);
						}
					}
				}
			}

			return ds;
		}

		/// <summary>
		/// Listed columns are moved to the front in list order, and unlisted ones follow in their
		/// prior relative order. For example, with columns A,B,C,D and list [C,A], the result is
		/// C,A,B,D. Names that match no column are skipped and do not use up a position.
		/// </summary>
		public static DataSet OrderColumns(DataSet ds, List<string> columnsOrder)
		{
			foreach (DataTable dt in ds.Tables)
			{
				int index = 0;
				foreach (var columnName in columnsOrder)
				{
					if (dt.Columns.Contains(columnName) && index < dt.Columns.Count)
					{
						dt.Columns[columnName].SetOrdinal(index);
						index++;
					}
				}
			}
			return ds;
		}

		/// <summary>
		/// One worksheet is written per DataTable. The Sheets element is created only on the first
		/// pass, so later tables append to that same element.
		/// </summary>
		private static void writeExcelFile(DataSet ds, SpreadsheetDocument spreadsheet)
		{
			//  Create the Excel file contents.  This function is used when creating an Excel file either writing 
			//  to a file, or writing to a MemoryStream.
			spreadsheet.AddWorkbookPart();
			spreadsheet.WorkbookPart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();

			//  Prevents crashes in Excel 2010
			spreadsheet.WorkbookPart.Workbook.Append(new BookViews(new WorkbookView()));

			//  If we don't add a "WorkbookStylesPart", OLEDB will refuse to connect to this .xlsx file !
			WorkbookStylesPart workbookStylesPart = spreadsheet.WorkbookPart.AddNewPart<WorkbookStylesPart>("rIdStyles");
			Stylesheet stylesheet1 = new Stylesheet();
			workbookStylesPart.Stylesheet = stylesheet1;

			//  Loop through each of the DataTables in our DataSet, and create a new Excel Worksheet for each.
			uint worksheetNumber = 1;
			foreach (DataTable dt in ds.Tables)
			{
				//  Create worksheet part, and add it to the sheets collection in workbook
				WorksheetPart newWorksheetPart = spreadsheet.WorkbookPart.AddNewPart<WorksheetPart>();
				newWorksheetPart.Worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet();
				newWorksheetPart.Worksheet.AppendChild(new SheetData());

				// create sheet data
				WriteDataTableToExcelWorksheet(dt, newWorksheetPart);
				newWorksheetPart.Worksheet.Save();

				// The Sheets element is added after the worksheet part has been saved, so it
				// follows BookViews in the workbook XML.
				if (worksheetNumber == 1)
				{
					spreadsheet.WorkbookPart.Workbook.AppendChild(new Sheets());
				}

				// save worksheet
				spreadsheet.WorkbookPart.Workbook.GetFirstChild<Sheets>().AppendChild(new Sheet()
				{
					Id = spreadsheet.WorkbookPart.GetIdOfPart(newWorksheetPart),
					SheetId = worksheetNumber,
					Name = dt.TableName
				});

				worksheetNumber++;
			}

			spreadsheet.WorkbookPart.Workbook.Save();
		}

		/// <summary>
		/// Write data from a .NET DataTable into an OpenXML Excel WorkSheet
		/// </summary>
		/// <param name="dt"></param>
		/// <param name="worksheetPart"></param>
		/// <returns></returns>
		private static void WriteDataTableToExcelWorksheet(DataTable dt, WorksheetPart worksheetPart)
		{
			var worksheet = worksheetPart.Worksheet;
			var sheetData = worksheet.GetFirstChild<SheetData>();

			string cellValue = " ";
			double cellNumericValue = 0;
			int numberOfColumns = dt.Columns.Count;
			// Only Decimal and Int32 columns are written as numbers. Doubles, longs, dates and the
			// bool columns that were turned into "TRUE"/"FALSE" strings are all written as text.
			bool[] IsNumericColumn = new bool[numberOfColumns];
			string[] excelColumnNames = new string[numberOfColumns];
			for (int n = 0; n < numberOfColumns; n++)
			{
				excelColumnNames[n] = GetExcelColumnName(n);
			}

			//
			// Create the Header row in our Excel Worksheet
			//
			uint rowIndex = 1;
			var headerRow = new Row { RowIndex = rowIndex };  // add a row at the top of spreadsheet
			sheetData.Append(headerRow);

			for (int colInx = 0; colInx < numberOfColumns; colInx++)
			{
				DataColumn col = dt.Columns[colInx];
				AppendTextCell(excelColumnNames[colInx] + "1", col.ColumnName, headerRow);
				IsNumericColumn[colInx] = ((col.DataType.FullName == "System.Decimal") || (col.DataType.FullName == "System.Int32"));
			}

			//
			// Now, step through each row of data in our DataTable...
			//
			foreach (DataRow dr in dt.Rows)
			{
				// ...create a new row, and append a set of this row's data to it.
				++rowIndex;
				var newExcelRow = new Row { RowIndex = rowIndex };
				sheetData.Append(newExcelRow);

				for (int colInx = 0; colInx < numberOfColumns; colInx++)
				{
					// A DBNull value becomes an empty string here. In a numeric column that fails
					// to parse, so no cell is written and the cell is left blank.
					cellValue = dr.ItemArray[colInx].ToString();

					// Create cell with data
					if (IsNumericColumn[colInx])
					{
						//  For numeric cells, make sure our input data IS a number, then write it out to the Excel file.
						//  If this numeric value is NULL, then don't write anything to the Excel file.
						cellNumericValue = 0;
						// This parse uses the current culture but re-emits the number invariantly,
						// so a decimal comma in a local culture ends up as a dot in the file.
						if (double.TryParse(cellValue, out cellNumericValue))
						{
							cellValue = cellNumericValue.ToString(CultureInfo.InvariantCulture);
							AppendNumericCell(excelColumnNames[colInx] + rowIndex.ToString(), cellValue, newExcelRow);
						}
					}
					else
					{
						//  For text cells, just write the input data straight out to the Excel file.
						if (cellValue == null || cellValue == string.Empty)
						{
							// An empty text cell gets a single space, so every text column still
							// produces an inline-string cell.
							cellValue = " ";
						}

						AppendTextCell(excelColumnNames[colInx] + rowIndex.ToString(), cellValue, newExcelRow);
					}
				}
			}
		}

		/// <summary>
		/// Create a Cell in the selected Excel row, to a text value.
		/// </summary>
		/// <param name="cellReference">Name of cell to change, for example "A1", or "C7"</param>
		/// <param name="cellStringValue">String value we want to add to this cell</param>
		/// <param name="excelRow">Excel row we want to change, for example 9</param>
		/// <returns></returns>
		private static void AppendTextCell(string cellReference, string cellStringValue, Row excelRow)
		{
			//  Add a new Excel Cell to our Row 
			Cell cell = new Cell() { CellReference = cellReference, DataType = CellValues.InlineString };
			CellValue cellValue = new CellValue();
			InlineString inlineString = new InlineString();
			DocumentFormat.OpenXml.Spreadsheet.Text t = new DocumentFormat.OpenXml.Spreadsheet.Text();

			// Text goes through SanitizeExcel with a notice string, which suggests over-long
			// values are cut to fit the cell length limit.
			t.Text = cellStringValue.SanitizeExcel("RESULT TRUNCATED SINCE MAXIMUM LENGTH OF EXCEL CELL EXCEEDED");
			inlineString.Append(t);
			cell.Append(inlineString);
			excelRow.Append(cell);
		}

		/// <summary>
		/// Create a Cell in the selected Excel row, to a numeric value.
		/// </summary>
		/// <param name="cellReference">Name of cell to change, for example "A1", or "C7"</param>
		/// <param name="cellStringValue">String value we want to add to this cell</param>
		/// <param name="excelRow">Excel row we want to change, for example 9</param>
		/// <returns></returns>
		private static void AppendNumericCell(string cellReference, string cellStringValue, Row excelRow)
		{
			//  Add a new Excel Cell to our Row 
			Cell cell = new Cell() { CellReference = cellReference };
			cell.DataType = CellValues.Number;
			CellValue cellValue = new CellValue();
			double number = 0;
			// If the value fails to parse after sanitising, a 0 is written rather than dropping
			// the cell.
			if (double.TryParse(cellStringValue.SanitizeExcel("RESULT TRUNCATED SINCE MAXIMUM LENGTH OF EXCEL CELL EXCEEDED"), NumberStyles.Any, CultureInfo.InvariantCulture, out number))
			{
				cellValue.Text = number.ToString(CultureInfo.InvariantCulture);	
			}	
			else
			{
				cellValue.Text = "0";
			}

			cell.Append(cellValue);
			excelRow.Append(cell);
		}

		/// <summary>
		/// Given a zero-based column index, return the Excel column name for this column.  
		/// For example: index=0 returns "A", index=26 returns "AA", etc.
		/// </summary>
		/// <param name="columnIndex">Zero-based integer column number</param>
		/// <returns>Name of given column in Excel terms (A, AZ, BC, etc)</returns>
		private static string GetExcelColumnName(int columnIndex)
		{
			if (columnIndex < 26)
			{
				return ((char)('A' + columnIndex)).ToString();
			}

			char firstChar = (char)('A' + (columnIndex / 26) - 1);
			char secondChar = (char)('A' + (columnIndex % 26));

			return string.Format("{0}{1}", firstChar, secondChar);
		}

		/// <summary>
		/// Nullable properties are stored in the column as their underlying type, and null values
		/// become DBNull. Bool values are stored as text, so the column typed bool holds
		/// "TRUE"/"FALSE" strings.
		/// </summary>
		public static DataTable ListToDataTable(List<HostVulnerabilityDto> items)
        {
            //create data table
            DataTable dt = new DataTable();

            //get type
            PropertyInfo[] properties = typeof(HostVulnerabilityDto).GetProperties();

            //create columns native of type
            foreach (PropertyInfo prop in properties)
            {
                dt.Columns.Add(new DataColumn(prop.Name, GetNullableType(prop.PropertyType)));
            }

            //create rows
            foreach (HostVulnerabilityDto item in items)
            {
                DataRow row = dt.NewRow();
                foreach (PropertyInfo prop in properties)
                {
                    object value = prop.GetValue(item, null);
                    if (value == null)
                    {
                        row[prop.Name] = DBNull.Value;
                    }
                    else if (prop.PropertyType == typeof(bool) || prop.PropertyType == typeof(bool?))
                    {
                        row[prop.Name] = ((bool)value ? "TRUE" : "FALSE");
                    }
                    else
                    {
                        row[prop.Name] = value;
                    }
                }
                dt.Rows.Add(row);
            }

            return dt;
        }

        private static Type GetNullableType(Type t)
        {
            Type returnType = t;
            if (t.IsGenericType && t.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
                returnType = Nullable.GetUnderlyingType(t);
            }

            return returnType;
        }
    }
}
