using System.Data;

namespace INTEX.DataBase
{
    /// <summary>
    /// The screen's data set: it holds the two tables that the order and colour sheets fill.
    /// </summary>
    public class SETINTEXDB : DataSet
    {
        public SETINTEXDB()
        {
            DataSetName = "SETINTEXDB";
            AddTable("VAFARBEN_EXT", "VAFKOLL,VAFART,VAFFARBE");
            AddTable("ABPOS_EXT", "ABPMANDANT,ABPAUFKRS,ABPAUFLFD,ABPAUFPOS,ABPART,ABPVAR,ABPFARBE,ABKKDAUFTNR,SKRS,SLFD,SPOS,GS08,VAFKOLL,VAFART,VAFFARBE");
        }

        private void AddTable(string name, string columns)
        {
            DataTable table = Tables.Add(name);
            foreach (string column in columns.Split(','))
            {
                table.Columns.Add(column);
            }
        }
    }
}
