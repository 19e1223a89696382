/*
 * For each Fetch call, opens a new SQLite connection, runs the given SQL text and loads every
 * result row into a DataTable. It closes the reader and the connection before returning.
 */
using System.Data;

using System.Data.SQLite;

namespace skinOrganiser {
    class Database
    {
        private string connStr;

        public Database()
        {
            // A relative path, so so.db is resolved against the current working directory.
            connStr = "Data Source=so.db";
        }

        private SQLiteConnection Connect()
        {
            return new SQLiteConnection(connStr);
        }

        public DataTable Fetch(string sql)
        {
            DataTable dTable = new DataTable();

            SQLiteConnection sqlCon = this.Connect();
            sqlCon.Open();

            SQLiteCommand sqlComm = new SQLiteCommand(sqlCon);
            sqlComm.CommandText = sql;

            SQLiteDataReader sqlReader = sqlComm.ExecuteReader();
            dTable.Load(sqlReader);

            sqlReader.Close();
            sqlCon.Close();

            return dTable;
        }
    }
}
