using System.Data;
using System.Data.OracleClient;
using Intex.Tools;
using INTEX.DataBase;

namespace INTEX.MAP
{
    /// <summary>
    /// Fills the fields of a target row as the rows of a map table say.
    /// </summary>
    public class Convert2Intex : BaseFunction
    {
        public DataSet SetExt;
        public DataRow dwIntexStd;

        public Convert2Intex(DataSet SetExt, DataRow dwIntexStd, OracleConnection _OracleDB, IntexReptServBLClient _proxy)
            : base(_OracleDB, _proxy)
        {
            this.SetExt = SetExt;
            if (dwIntexStd == null)
            {
                // The standard row: the values that the map reads by their ITX names.
                DataTable tableStd = new DataTable("INTEXSTD");
                tableStd.Columns.Add("ITXMANDANT");
                tableStd.Columns.Add("ITXAB50KRS");
                dwIntexStd = tableStd.Rows.Add("00", "  ");
            }
            this.dwIntexStd = dwIntexStd;
        }

        /// <summary>
        /// Sets target[FIELD] from the map row's SOURCE: empty gives DEFAULT, TABLE.COLUMN the
        /// column of the first row of that table of SetExt, a standard-row name its value, any
        /// other name the source row's column.
        /// </summary>
        public void GetCovnertValue(ref DataRow dwTarget, DataRow dwMap, DataRow dwSource)
        {
            string FIELD = dwMap["FIELD"].ToString();
            string SOURCE = dwMap["SOURCE"].ToString().Trim();
            object value;
            if (SOURCE == "")
            {
                value = dwMap["DEFAULT"];
            }
            else if (SOURCE.Contains("."))
            {
                string[] part = SOURCE.Split('.');
                value = SetExt.Tables[part[0]].Rows[0][part[1]];
            }
            else if (dwIntexStd.Table.Columns.Contains(SOURCE))
            {
                value = dwIntexStd[SOURCE];
            }
            else
            {
                value = dwSource[SOURCE];
            }
            if (!dwTarget.Table.Columns.Contains(FIELD))
            {
                dwTarget.Table.Columns.Add(FIELD);
            }
            dwTarget[FIELD] = value;
        }
    }
}
