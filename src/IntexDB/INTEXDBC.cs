/*
 * Each query builds a SELECT with :P0, :P1 ... placeholders and hands it to BaseFunction.Run,
 * which binds the arguments in the order they are given. The rows are in the first table of the
 * returned set. Only the one-argument GASTGA query gives that table a name of its own.
 */
using System.Data;
using System.Data.OracleClient;
using Intex.Tools;

namespace INTEX.DataBase.Tools
{
    /// <summary>
    /// The queries of the conversion; each returns one table, empty or not.
    /// </summary>
    public class INTEXDBC : BaseFunction
    {
        public INTEXDBC(OracleConnection _OracleDB, IntexReptServBLClient _proxy)
            : base(_OracleDB, _proxy)
        {
        }

        /// <summary>
        /// The four arguments bind in order to the collection, article and colour key columns, so
        /// swapping two of them still runs but matches other rows.
        /// </summary>
        public DataSet QueryVAFARBEN(string mandant, string koll, string art, string farbe)
        {
            return Run("SELECT * FROM VAFARBEN WHERE VAFMANDANT = :P0 AND VAFKOLL = :P1 AND VAFART = :P2 AND VAFFARBE = :P3", mandant, koll, art, farbe);
        }

        public DataSet QueryGASTGA(string art)
        {
            DataSet result = Run("SELECT * FROM GASTGA WHERE GAGART = :P0", art);
            // Renamed so that callers find the rows under Tables["GASTGA"].
            result.Tables[0].TableName = "GASTGA";
            return result;
        }

        public DataSet QueryGASTGA(string art, string var, string farbe)
        {
            return Run("SELECT * FROM GASTGA WHERE GAGART = :P0 AND GAGVAR = :P1 AND GAGFARBE = :P2", art, var, farbe);
        }

        /// <summary>
        /// The option argument is ignored. The four key values are read from the row's ABP columns
        /// as strings and passed to the string overload.
        /// </summary>
        public DataSet QueryABPOS(DataRow dwData, int option)
        {
            return QueryABPOS(dwData["ABPMANDANT"].ToString(), dwData["ABPAUFKRS"].ToString(), dwData["ABPAUFLFD"].ToString(), dwData["ABPAUFPOS"].ToString());
        }

        public DataSet QueryABPOS(string mandant, string krs, string lfd, string pos)
        {
            return Run("SELECT * FROM ABPOS WHERE ABPMANDANT = :P0 AND ABPAUFKRS = :P1 AND ABPAUFLFD = :P2 AND ABPAUFPOS = :P3", mandant, krs, lfd, pos);
        }

        public DataSet QueryABFOLGE(string mandant, string krs, string lfd, string pos)
        {
            // Ordered by ABFSTEP so that the steps of a position come back in their sequence.
            return Run("SELECT * FROM ABFOLGE WHERE ABFMANDANT = :P0 AND ABFAUFKRS = :P1 AND ABFAUFLFD = :P2 AND ABFAUFPOS = :P3 ORDER BY ABFSTEP", mandant, krs, lfd, pos);
        }
    }
}
