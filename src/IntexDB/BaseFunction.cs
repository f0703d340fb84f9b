using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Net;
using System.Security;
using ExcelX.ExcelLib;
using INTEX.DataBase;

namespace Intex.Tools
{
    /// <summary>
    /// Base of the data classes: the connection, the user and the one place that runs a command.
    /// </summary>
    public class BaseFunction
    {
        public OracleConnection OracleDB;
        public IntexReptServBLClient proxy;
        public string UserID;
        public string MANDANT;
        public string SPRACHKZ;
        public string WorkingDate;
        public ExcelAgent exAgent;

        public BaseFunction()
        {
        }

        public BaseFunction(OracleConnection _OracleDB, IntexReptServBLClient _proxy, string userID = "        ")
        {
            OracleDB = _OracleDB;
            proxy = _proxy;
            UserID = userID;
        }

        public BaseFunction(Dictionary<string, object> DicGlobalPara)
            : this((OracleConnection)DicGlobalPara["OracleDB"], (IntexReptServBLClient)DicGlobalPara["proxy"])
        {
        }

        /// <summary>
        /// The first n characters, padded with blanks to n.
        /// </summary>
        public string Left(string s, int n)
        {
            return s.PadRight(n).Substring(0, n);
        }

        /// <summary>
        /// The last n characters.
        /// </summary>
        public string Right(string s, int n)
        {
            return s.Length > n ? s.Substring(s.Length - n) : s;
        }

        /// <summary>
        /// The user's row when user id and password match within the MANDANT, else a set with no table.
        /// </summary>
        public DataSet LogIn(string MANDANT, string UserID, SecureString Password)
        {
            DataSet result = Run("SELECT * FROM HRSTAMM WHERE HRMANDANT = :P0 AND HRBENID = :P1 AND HRPASSWD = :P2",
                MANDANT, UserID, new NetworkCredential("", Password).Password);
            if (result.Tables[0].Rows.Count == 0)
            {
                return new DataSet();
            }
            return result;
        }

        /// <summary>
        /// Runs the command with the values bound as :P0, :P1 ..., through the report service
        /// when there is one, else on the Oracle connection.
        /// </summary>
        public DataSet Run(string sql, params object[] values)
        {
            DataSet result = new DataSet();
            OracleCommand cmd = new OracleCommand(sql);
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.Add(new OracleParameter("P" + i, values[i]));
            }
            if (proxy != null)
            {
                return proxy.Run(cmd);
            }
            cmd.Connection = OracleDB;
            new OracleDataAdapter(cmd).Fill(result);
            return result;
        }
    }
}
