// Stand-in of the report service client. The report service is a server that can't be had
// here: this client runs each command that it is handed on a local SQLite database file
// (Mono.Data.Sqlite), made from schema.sql when the file is new. Bound text loses its
// trailing blanks, as the service's fixed-width CHAR columns compare and store it.
using System;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using Mono.Data.Sqlite;

namespace INTEX.DataBase
{
    public class IntexReptServBLClient
    {
        private string dataFile;

        public IntexReptServBLClient(string dataFile = null)
        {
            this.dataFile = dataFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IntexReptServ.db");
        }

        public DataSet Run(OracleCommand command)
        {
            DataSet result = new DataSet();
            bool isNew = !File.Exists(dataFile);
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + dataFile))
            {
                connection.Open();
                SqliteCommand cmd = connection.CreateCommand();
                if (isNew)
                {
                    using (StreamReader schema = new StreamReader(GetType().Assembly.GetManifestResourceStream("schema.sql")))
                    {
                        cmd.CommandText = schema.ReadToEnd();
                    }
                    cmd.ExecuteNonQuery();
                }
                cmd.CommandText = command.CommandText;
                foreach (OracleParameter parameter in command.Parameters)
                {
                    string text = parameter.Value as string;
                    cmd.Parameters.AddWithValue(":" + parameter.ParameterName, text == null ? parameter.Value : text.TrimEnd());
                }
                new SqliteDataAdapter(cmd).Fill(result);
            }
            return result;
        }
    }
}
