/*
 * Each test seeds the database with a template order position T6/005116/010, its two ABFOLGE steps
 * and one GASTGA row for Y1/1/RED. It also fills a job with two colours and three order positions.
 * Save runs the screen's path: the map file, the job merged into SetExt, ConvertToIntex, and
 * FLT2INTEX.Execute of the converted tables. The assertions count the rows that land in the
 * database.
 */
using System.Data;
using System.IO;
using INTEX.DataBase;
using INTEX.DataBase.Tools;
using ReflectionStudio.Core.Helpers;
using Xunit;

namespace FLTVAGSAB.Tests
{
    /// <summary>
    /// The save job as the screen joins it: map file, job, ConvertToIntex, FLT2INTEX.
    /// </summary>
    public class SaveToIntexTest : DatabaseTest
    {
        private SETINTEXDB job = new SETINTEXDB();

        public SaveToIntexTest()
        {
            // Each job row refers to this position as T6, 5116 and 10, and the assertions expect
            // the new T1 positions to carry its ABPZLO "TX" and ABPZLB "01". The conversion
            // therefore has to find it from those unpadded values.
            m_Data.Run("INSERT INTO ABPOS (ABPMANDANT, ABPAUFKRS, ABPAUFLFD, ABPAUFPOS, ABPART, ABPZLO, ABPZLB, ABPZUGKG) VALUES ('00', 'T6', '005116', '010', 'SAMPLE', 'TX', '01', '0')");
            // Two steps, WEB and FIN, which the assertions expect on every new position.
            m_Data.Run("INSERT INTO ABFOLGE (ABFMANDANT, ABFAUFKRS, ABFAUFLFD, ABFAUFPOS, ABFSTEP, ABFAG) VALUES ('00', 'T6', '005116', '010', '01', 'WEB'), ('00', 'T6', '005116', '010', '02', 'FIN')");
            // Maps Y1/1/RED to RAW1/RAWCOL. Position 001 uses Y1/1/RED. Position 002's Y9/1/BLACK
            // has no row here.
            m_Data.Run("INSERT INTO GASTGA (GAGART, GAGVAR, GAGFARBE, GAGGART, GAGGVAR, GAGGFARBE, GAGKGBRUT) VALUES ('Y1', '1', 'RED', 'RAW1', '1', 'RAWCOL', '0000500000')");
            job.Tables["VAFARBEN_EXT"].Rows.Add("K1", "Y2", "BLUE");
            job.Tables["VAFARBEN_EXT"].Rows.Add("K1", "Y3", "GREEN");
            job.Tables["ABPOS_EXT"].Rows.Add("00", "T1", "000100", "001", "Y1", "1", "RED", "PO-7", "T6", "5116", "10", "Y", "K1", "Y2", "BLUE");
            job.Tables["ABPOS_EXT"].Rows.Add("00", "T1", "000100", "002", "Y9", "1", "BLACK", "PO-7", "T6", "5116", "10", "N", "K1", "Y3", "GREEN");
            // This position has an empty article, and the assertions expect no ABPOS row and no
            // second ABKOPF for order 000200.
            job.Tables["ABPOS_EXT"].Rows.Add("00", "T1", "000200", "001", "", "", "", "PO-8", "T6", "5116", "10", "N", "", "", "");
        }

        /// <summary>
        /// ResetSetInterface, btnSaveWork_Click, Convert2Intex and Upload2Intex of the screen.
        /// </summary>
        private DataSet Save()
        {
            DataSet SetMap = new SETINTEXDB();
            DataSet dstmp = new DataSet();
            // The map tables come from VAGSABMAPINTEX.XML under Report\Interface of the
            // application path.
            dstmp.ReadXml(Path.Combine(PathHelper.ApplicationPath, @"Report\Interface\VAGSABMAPINTEX.XML"));
            SetMap.Merge(dstmp);
            // Clears any _EXT rows that the map file brought, so that only the job's rows reach
            // the conversion.
            SetMap.Tables["VAFARBEN_EXT"].Clear();
            SetMap.Tables["ABPOS_EXT"].Clear();
            DataSet jobdata = new DataSet();
            jobdata.Merge(job);

            bool success = true;
            string failreason = "";
            m_Data.SetExt = jobdata;
            m_Data.SetExt.Merge(SetMap);
            DataSet setMAP = m_Data.ConvertToIntex(ref success, ref failreason);
            Assert.True(success);
            // Clearing and then merging leaves in jobdata only the converted tables, and FLT2INTEX
            // writes those.
            jobdata.Clear();
            jobdata.Merge(setMAP);
            FLT2INTEX m_wintex = new FLT2INTEX(OracleDB, proxy, "        ");
            m_wintex.ReSet(jobdata, null);
            Assert.True(m_wintex.Execute(null));
            return jobdata;
        }

        private string Value(string sql, params object[] values)
        {
            // Gives the first column of the first row as text. It throws when the query returns no
            // row.
            return m_Data.Run(sql, values).Tables[0].Rows[0][0].ToString();
        }

        [Fact]
        public void SaveWritesColoursAndOrders()
        {
            Save();
            Assert.Equal(2, Count("SELECT * FROM ABPOS WHERE ABPAUFKRS = 'T1' AND ABPAUFLFD = '000100' AND ABPZLO = 'TX' AND ABPZLB = '01'"));
            Assert.Equal(0, Count("SELECT * FROM ABPOS WHERE ABPAUFLFD = '000200'"));
            Assert.Equal("PO-7", Value("SELECT ABKKDAUFTNR FROM ABKOPF WHERE ABKMANDANT = '00' AND ABKAUFKRS = 'T1' AND ABKAUFLFD = '000100'"));
            Assert.Equal(1, Count("SELECT * FROM ABKOPF"));
            Assert.Equal(2, Count("SELECT * FROM ABPR"));
            Assert.Equal(2, Count("SELECT * FROM ABAUFM"));
            Assert.Equal(2, Count("SELECT * FROM GAAUF WHERE GAAAUFPOS = '001' AND GAAGART = 'RAW1' AND GAAGFARBE = 'RAWCOL'"));
            // Y9 has no GASTGA row, so both GAAUF rows of position 002 are expected to use the
            // article itself with colour 000000.
            Assert.Equal(2, Count("SELECT * FROM GAAUF WHERE GAAAUFPOS = '002' AND GAAGART = 'Y9' AND GAAGFARBE = '000000'"));
            // Of position 002's two GAAUF rows, exactly one has type 310.
            Assert.Equal(1, Count("SELECT * FROM GAAUF WHERE GAAAUFPOS = '002' AND GAATYP = '310'"));
            Assert.Equal(2, Count("SELECT * FROM ABFOLGE WHERE ABFAUFKRS = 'T1' AND ABFAUFPOS = '001' AND ABFAG IN ('WEB', 'FIN')"));
            Assert.Equal(2, Count("SELECT * FROM ABFOLGE WHERE ABFAUFKRS = 'T1' AND ABFAUFPOS = '002'"));
            Assert.Equal(2, Count("SELECT * FROM GSCOLOR WHERE GSCMANDANT = '00'"));
            // One GASTGA row for each job colour, Y2 and Y3, with colour 000000.
            Assert.Equal(2, Count("SELECT * FROM GASTGA WHERE GAGGFARBE = '000000' AND GAGART IN ('Y2', 'Y3')"));
            Assert.Equal(2, Count("SELECT * FROM GZKON"));
            // Of the job's two colours, only Y3/GREEN is expected in VAFARBEN.
            Assert.Equal(1, Count("SELECT * FROM VAFARBEN WHERE VAFKOLL = 'K1' AND VAFART = 'Y3' AND VAFFARBE = 'GREEN'"));
        }

        [Fact]
        public void SaveAgainReplacesSkipsDrawnPositionsAndDeleteRemoves()
        {
            Save();
            // Gives position 002 a drawn quantity and a changed article. The second save is then
            // expected to leave it as it is, while the other rows are replaced rather than
            // doubled.
            m_Data.Run("UPDATE ABPOS SET ABPZUGKG = '5', ABPART = 'OLD' WHERE ABPAUFKRS = 'T1' AND ABPAUFPOS = '002'");
            DataSet written = Save();
            Assert.Equal(1, Count("SELECT * FROM ABPOS WHERE ABPAUFKRS = 'T1' AND ABPART = 'OLD'"));
            Assert.Equal(2, Count("SELECT * FROM ABPOS WHERE ABPAUFKRS = 'T1'"));
            Assert.Equal(4, Count("SELECT * FROM ABFOLGE WHERE ABFAUFKRS = 'T1'"));
            Assert.Equal(4, Count("SELECT * FROM GAAUF"));
            // The seeded row plus the two colour rows, with none doubled by the second save.
            Assert.Equal(3, Count("SELECT * FROM GASTGA"));
            Assert.Equal(2, Count("SELECT * FROM VAFARBEN"));

            // With every T1 position drawn and VAFARBEN emptied, a third save is expected to write
            // the colours again but still not touch the OLD position.
            m_Data.Run("UPDATE ABPOS SET ABPZUGKG = '5' WHERE ABPAUFKRS = 'T1'");
            m_Data.Run("DELETE FROM VAFARBEN");
            Save();
            Assert.Equal(2, Count("SELECT * FROM VAFARBEN"));
            Assert.Equal(1, Count("SELECT * FROM ABPOS WHERE ABPAUFKRS = 'T1' AND ABPART = 'OLD'"));

            // Deletes by the keys of the set from the second save. That set held no ABPOS row for
            // the skipped position 002, so the OLD row and the seeded GASTGA row remain.
            FLT2INTEX m_wintex = new FLT2INTEX(OracleDB, proxy, "        ");
            m_wintex.ReSet(written, null);
            m_wintex.Delete();
            Assert.Equal(0, Count("SELECT * FROM ABPOS WHERE ABPAUFKRS = 'T1' AND ABPAUFPOS = '001'"));
            Assert.Equal(0, Count("SELECT * FROM ABKOPF"));
            Assert.Equal(0, Count("SELECT * FROM ABFOLGE WHERE ABFAUFKRS = 'T1' AND ABFAUFPOS = '001'"));
            Assert.Equal(1, Count("SELECT * FROM ABPOS WHERE ABPAUFKRS = 'T1' AND ABPART = 'OLD'"));
            Assert.Equal(1, Count("SELECT * FROM GASTGA"));
            Assert.Equal(0, Count("SELECT * FROM VAFARBEN"));

            // A column that ABPOS lacks makes the INSERT fail, so Execute returns false.
            written.Tables["ABPOS"].Columns.Add("NOSUCHFIELD");
            Assert.False(m_wintex.Execute(null));
        }
    }
}
