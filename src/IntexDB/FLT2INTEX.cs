/*
 * Writes the tables of a converted data set into the database. ReSet hands over the set. Execute
 * then takes each row of every table named in Keys that the set holds, deletes the database row
 * with the same key and inserts the row with all its columns. Delete only removes those keyed
 * rows. Execute stops at the first row that throws and returns false; it doesn't undo rows it has
 * already written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Linq;
using Intex.Tools;
using ReflectionStudio.Core;

namespace INTEX.DataBase.Tools
{
    /// <summary>
    /// Writes the converted tables into the database, each row replacing the row with its key.
    /// </summary>
    public class FLT2INTEX : BaseFunction
    {
        // The tables that the conversion produces, with their key columns.
        private static readonly Dictionary<string, string> Keys = new Dictionary<string, string>
        {
            { "GSCOLOR", "GSCMANDANT,GSCFARBE" },
            { "GASTGA", "GAGART,GAGVAR,GAGFARBE,GAGGART,GAGGVAR,GAGGFARBE" },
            { "GZKON", "GZKMANDANT,GZKART,GZKFARBE" },
            { "VAFARBEN", "VAFMANDANT,VAFKOLL,VAFART,VAFFARBE" },
            { "ABPOS", "ABPMANDANT,ABPAUFKRS,ABPAUFLFD,ABPAUFPOS" },
            { "ABKOPF", "ABKMANDANT,ABKAUFKRS,ABKAUFLFD" },
            { "ABPR", "ABRMANDANT,ABRAUFKRS,ABRAUFLFD,ABRAUFPOS" },
            { "ABAUFM", "ABAMANDANT,ABAAUFKRS,ABAAUFLFD,ABAAUFPOS" },
            { "GAAUF", "GAAMANDANT,GAAAUFKRS,GAAAUFLFD,GAAAUFPOS,GAATYP" },
            { "ABFOLGE", "ABFMANDANT,ABFAUFKRS,ABFAUFLFD,ABFAUFPOS,ABFSTEP" },
        };

        /// <summary>
        /// Starts empty, so Execute or Delete before ReSet finds no rows and writes nothing.
        /// </summary>
        private DataSet SetData = new DataSet();

        public FLT2INTEX(OracleConnection _OracleDB, IntexReptServBLClient _proxy, string userID)
            : base(_OracleDB, _proxy, userID)
        {
        }

        /// <summary>
        /// The second argument is not used.
        /// </summary>
        public void ReSet(DataSet SetData, object x)
        {
            this.SetData = SetData;
        }

        /// <summary>
        /// Writes every row; false when a write fails.
        /// </summary>
        public bool Execute(object y)
        {
            try
            {
                foreach (DataRow row in Rows())
                {
                    // The delete comes first so that the insert replaces a row with the same key
                    // instead of adding a second one.
                    DeleteRow(row);
                    string[] columns = row.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
                    // The column list and the :P0, :P1 ... placeholders both come from the row's
                    // own table. For example, an ABKOPF table with ABKMANDANT and ABKAUFKRS gives
                    // "INSERT INTO ABKOPF (ABKMANDANT, ABKAUFKRS) VALUES (:P0, :P1)". A column
                    // that the database table lacks makes Run throw, so Execute returns false.
                    Run("INSERT INTO " + row.Table.TableName + " (" + string.Join(", ", columns) + ") VALUES ("
                        + string.Join(", ", columns.Select((c, i) => ":P" + i)) + ")", row.ItemArray);
                }
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
                return false;
            }
        }

        public void Delete()
        {
            foreach (DataRow row in Rows())
            {
                DeleteRow(row);
            }
        }

        private IEnumerable<DataRow> Rows()
        {
            // Only tables named in Keys are taken, so other tables of the set, such as the _EXT
            // tables, are never written or deleted.
            return Keys.Keys.Where(table => SetData.Tables.Contains(table)).SelectMany(table => SetData.Tables[table].Rows.Cast<DataRow>());
        }

        private void DeleteRow(DataRow row)
        {
            // Builds the WHERE clause from the key list and binds the row's key values in the same
            // order. For example, a GZKON row gives "DELETE FROM GZKON WHERE GZKMANDANT = :P0 AND
            // GZKART = :P1 AND GZKFARBE = :P2".
            string[] keys = Keys[row.Table.TableName].Split(',');
            Run("DELETE FROM " + row.Table.TableName + " WHERE " + string.Join(" AND ", keys.Select((k, i) => k + " = :P" + i)),
                keys.Select(k => row[k]).ToArray());
        }
    }
}
