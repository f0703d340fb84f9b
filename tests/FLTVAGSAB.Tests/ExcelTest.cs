/*
 * The tests build .xls workbooks with NPOI under Report/Interface of the application path. They
 * check FLTVAGSABData's parameter-sheet round trip and the cell write-back through ExcelAgent.
 * xUnit makes a new instance for each test and calls Dispose after it, which removes every file
 * the tests may have made.
 */
using System;
using System.Data;
using System.IO;
using ExcelX.ExcelLib;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using ReflectionStudio.Core.Helpers;
using WPFExcelReport;
using Xunit;

namespace FLTVAGSAB.Tests
{
    /// <summary>
    /// The parameter sheet through FLTVAGSABData and the write-back that CheckGS08 makes.
    /// </summary>
    public class ExcelTest : IDisposable
    {
        private static string Interface = Path.Combine(PathHelper.ApplicationPath, "Report", "Interface");
        private string ExcelFile = Path.Combine(Interface, "PRODSETUP.xls");
        private FLTVAGSABData m_Data = new FLTVAGSABData();

        // Each sheet: the field row, the caption row, the data rows, then a blank row and a row after it.
        private void MakeWorkbook(string file, params string[] sheets)
        {
            IWorkbook workbook = new HSSFWorkbook();
            foreach (string name in sheets)
            {
                ISheet sheet = workbook.CreateSheet(name);
                // Row 1 holds the field names, row 2 the captions, rows 3 and 4 the data, row 5 is
                // empty and row 6 holds "LATE". LoadDataTableDef stops at the empty row, so each
                // sheet gives two rows and LATE is never read.
                string[][] rows = { new[] { "KEY", "VALUE" }, new[] { "Key", "Value" }, new[] { "A", "" }, new[] { "B", "2" }, new string[0], new[] { "LATE", "9" } };
                for (int r = 0; r < rows.Length; r++)
                {
                    IRow row = sheet.CreateRow(r);
                    for (int c = 0; c < rows[r].Length; c++)
                    {
                        // B's VALUE is stored as the number 2.0. DataFormatter renders it as "2",
                        // which the first test checks as a string.
                        if (r == 3 && c == 1)
                            row.CreateCell(c).SetCellValue(2.0);
                        else
                            row.CreateCell(c).SetCellValue(rows[r][c]);
                    }
                }
            }
            using (FileStream stream = File.Create(file))
            {
                workbook.Write(stream);
            }
        }

        public void Dispose()
        {
            // File.Delete does nothing for a file that is not there, so a test may leave any of
            // these behind or none.
            foreach (string name in new[] { "PRODSETUP.xls", "PRODSETUP.XML", "DATADISPO.XML", "VAGSAB1.xls" })
            {
                File.Delete(Path.Combine(Interface, name));
            }
        }

        [Fact]
        public void ResetSetDispoReadsTheSheetsAndLoadSetDispoReadsThemBack()
        {
            // Before PRODSETUP.xls exists, ResetSetDispo gives a set with no tables.
            Assert.Empty(m_Data.ResetSetDispo().Tables);

            MakeWorkbook(ExcelFile, "PARAM", "MACHINE");
            DataSet result = m_Data.ResetSetDispo();
            // After reading, ResetSetDispo no longer holds an agent.
            Assert.Null(m_Data.exAgent);
            Assert.Equal(2, result.Tables.Count);
            DataTable table = result.Tables["MACHINE"];
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("2", table.Rows[1]["VALUE"]);
            // Besides returning the sheets, ResetSetDispo writes PRODSETUP.XML, and the next
            // assertion expects LoadSetDispo to give the same rows back.
            Assert.True(File.Exists(Path.Combine(Interface, "PRODSETUP.XML")));
            Assert.Equal("B", m_Data.LoadSetDispo().Tables["PARAM"].Rows[1]["KEY"]);

            // SaveSetDispo writes the MACHINE table to DATADISPO.XML, which is read back here with
            // its values as strings.
            m_Data.SaveSetDispo(table);
            DataSet saved = new DataSet();
            saved.ReadXml(Path.Combine(Interface, "DATADISPO.XML"));
            Assert.Equal("2", saved.Tables["MACHINE"].Rows[1]["VALUE"]);
        }

        [Fact]
        public void WriteBackAsCheckGS08LandsInTheSheet()
        {
            string file = Path.Combine(Interface, "VAGSAB1.xls");
            MakeWorkbook(file, "VAFARBEN_EXT", "ABPOS_EXT");
            ExcelAgent exAgent = new ExcelAgent(file);
            DataTable table = exAgent.LoadDataTableDef(file, "", 50).Tables["ABPOS_EXT"];
            exAgent.SetCurrentSheet("ABPOS_EXT");
            // Rows and columns count from 1 and include the two header rows. Cell (3, 2) is the
            // VALUE of the first data row, and (4, 1) is the KEY of the second, which changes from
            // "B" to "C".
            exAgent.SetCellValue(3, 2, "Y");
            exAgent.SetCellValue(4, 1, "C");
            // An empty name writes back to the file loaded last. Close then drops the workbook, so
            // the reload below reads the saved file.
            exAgent.Save("");
            exAgent.Close();

            table = exAgent.LoadDataTableDef(file, "ABPOS_EXT", 50).Tables[0];
            Assert.Equal("Y", table.Rows[0]["VALUE"]);
            Assert.Equal("C", table.Rows[1]["KEY"]);
            // A cell that was not written keeps its value.
            Assert.Equal("A", table.Rows[0]["KEY"]);
            exAgent.Dispose();
            // The copy and delete would throw if the agent still held the file open.
            File.Copy(file, file + ".copy", true);
            File.Delete(file + ".copy");
        }
    }
}
