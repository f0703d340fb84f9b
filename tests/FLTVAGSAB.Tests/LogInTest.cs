using System;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Security;
using INTEX.DataBase;
using WPFExcelReport;
using Xunit;

namespace FLTVAGSAB.Tests
{
    /// <summary>
    /// A data class as the screen makes it, on a stand-in database file of the test's own.
    /// </summary>
    public class DatabaseTest : IDisposable
    {
        /// <summary>
        /// A GUID name keeps the files of different tests apart. The client creates the schema on
        /// the first Run, since the file is new.
        /// </summary>
        private string dataFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        /// <summary>
        /// The connection is never opened. With a proxy present, Run doesn't use it.
        /// </summary>
        protected OracleConnection OracleDB = new OracleConnection();
        protected IntexReptServBLClient proxy;
        protected FLTVAGSABData m_Data;

        public DatabaseTest()
        {
            proxy = new IntexReptServBLClient(dataFile);
            m_Data = new FLTVAGSABData(OracleDB, proxy, "        ");
        }

        protected int Count(string sql, params object[] values)
        {
            // Counts the rows of the first table that the query returns.
            return m_Data.Run(sql, values).Tables[0].Rows.Count;
        }

        public void Dispose()
        {
            File.Delete(dataFile);
        }
    }

    public class LogInTest : DatabaseTest
    {
        private SecureString Password(string text)
        {
            SecureString password = new SecureString();
            foreach (char c in text)
            {
                password.AppendChar(c);
            }
            return password;
        }

        [Fact]
        public void LogInGivesTheUsersRowOnlyForTheRightPassword()
        {
            m_Data.Run("INSERT INTO HRSTAMM (HRMANDANT, HRBENID, HRPASSWD, HRSPRKZ) VALUES (:P0, :P1, :P2, :P3)", "00", "ABC", "secret", "E");
            // Left pads "ABC" to at least 8 characters and cuts it at 8, giving "ABC" and five
            // blanks. The client trims the trailing blanks when binding, so the value matches the
            // stored "ABC".
            string UserID = m_Data.Left("abc".ToUpper() + "        ", 8);

            DataSet dsUser = m_Data.LogIn("00", UserID, Password("secret"));
            Assert.Equal("E", ((DataTable)Assert.Single(dsUser.Tables)).Rows[0]["HRSPRKZ"].ToString());

            // A wrong password finds no row, so LogIn returns a new set with no tables.
            Assert.Empty(m_Data.LogIn("00", UserID, Password("wrong")).Tables);
            // An empty user gives eight blanks, which bind as an empty string and match no user.
            Assert.Empty(m_Data.LogIn("00", m_Data.Left("" + "        ", 8), Password("secret")).Tables);
        }
    }
}
