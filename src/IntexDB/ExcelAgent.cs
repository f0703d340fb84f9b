using System;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;

namespace ExcelX.ExcelLib
{
    /// <summary>
    /// Reads and writes workbooks through NPOI; the file is closed after each read and write.
    /// </summary>
    public class ExcelAgent : IDisposable
    {
        private string file;
        private IWorkbook workbook;
        private ISheet sheet;

        public ExcelAgent(string file)
        {
            this.file = file;
        }

        /// <summary>
        /// Opens the file as the current workbook and returns a table per sheet ("" = every sheet):
        /// field names from row 1, captions from row 2, data from row 3 to the first empty row,
        /// at most maxColumns columns, every value a string.
        /// </summary>
        public DataSet LoadDataTableDef(string file, string sheetName, int maxColumns)
        {
            DataSet result = new DataSet();
            DataFormatter formatter = new DataFormatter();
            this.file = file;
            using (FileStream stream = File.OpenRead(file))
            {
                workbook = WorkbookFactory.Create(stream);
            }
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                ISheet sheetX = workbook.GetSheetAt(i);
                if (sheetName != "" && sheetX.SheetName != sheetName)
                {
                    continue;
                }
                DataTable table = result.Tables.Add(sheetX.SheetName);
                IRow fields = sheetX.GetRow(0);
                IRow captions = sheetX.GetRow(1);
                for (int col = 0; fields != null && col < maxColumns && formatter.FormatCellValue(fields.GetCell(col)) != ""; col++)
                {
                    table.Columns.Add(formatter.FormatCellValue(fields.GetCell(col))).Caption = formatter.FormatCellValue(captions?.GetCell(col));
                }
                for (int row = 2; ; row++)
                {
                    IRow rowX = sheetX.GetRow(row);
                    string[] values = table.Columns.Cast<DataColumn>().Select(c => formatter.FormatCellValue(rowX?.GetCell(c.Ordinal))).ToArray();
                    if (values.All(v => v == ""))
                    {
                        break;
                    }
                    table.Rows.Add(values);
                }
            }
            return result;
        }

        public void SetCurrentSheet(string name)
        {
            sheet = workbook.GetSheet(name);
        }

        /// <summary>
        /// Row and column count from 1.
        /// </summary>
        public void SetCellValue(int row, int col, string text)
        {
            IRow rowX = sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1);
            (rowX.GetCell(col - 1) ?? rowX.CreateCell(col - 1)).SetCellValue(text);
        }

        /// <summary>
        /// Writes the current workbook to its own file, or to the file named.
        /// </summary>
        public void Save(string name)
        {
            using (FileStream stream = File.Create(name == "" ? file : name))
            {
                workbook.Write(stream);
            }
        }

        public void Close()
        {
            workbook = null;
            sheet = null;
        }

        /// <summary>
        /// No Excel process stands behind this agent: letting go of the workbook is all.
        /// </summary>
        public void KillExcelProcess()
        {
            Close();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
