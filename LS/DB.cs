/*
 * Wraps MySqlConnector so that each public call opens its own connection from the "LS" connection
 * string and builds a command with the given parameters. Each call then runs that command and
 * disposes both before returning. Nothing is shared between calls, so no transaction spans two of
 * them. Results come back as a detached DataTable, an affected-row count or a new id.
 */
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace LS
{
    /// <summary>
    /// Database access: the connection string "LS" of web.config.
    /// </summary>
    public static class DB
    {
        private static MySqlConnection Open()
        {
            MySqlConnection connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["LS"].ConnectionString);
            connection.Open();
            return connection;
        }

        private static MySqlCommand Command(MySqlConnection connection, string sql, IDbDataParameter[] parameters)
        {
            MySqlCommand command = new MySqlCommand(sql, connection);
            foreach (IDbDataParameter parameter in parameters)
                command.Parameters.Add(parameter);
            return command;
        }

        public static IDbDataParameter NewDBParameter(string name, object value)
        {
            // A null value becomes DBNull.Value and is sent as SQL NULL.
            return new MySqlParameter(name, value ?? System.DBNull.Value);
        }

        /// <summary>
        /// The rows of the query.
        /// </summary>
        public static DataTable ExecuteDataset(string sql, params IDbDataParameter[] parameters)
        {
            using (MySqlConnection connection = Open())
            using (MySqlCommand command = Command(connection, sql, parameters))
            {
                // Fill loads every row into the DataTable before the using blocks close the
                // connection, so the table stays usable afterwards.
                return Fill(command);
            }
        }

        public static int ExecuteNonQuery(string sql, params IDbDataParameter[] parameters)
        {
            using (MySqlConnection connection = Open())
            using (MySqlCommand command = Command(connection, sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the insert; id is the new row's auto-increment id.
        /// </summary>
        public static int ExecuteInsert(string sql, out int id, params IDbDataParameter[] parameters)
        {
            using (MySqlConnection connection = Open())
            using (MySqlCommand command = Command(connection, sql, parameters))
            {
                int rows = command.ExecuteNonQuery();
                // LastInsertedId is read from the same command right after the insert, so the id
                // belongs to this insert.
                id = (int)command.LastInsertedId;
                return rows;
            }
        }

        /// <summary>
        /// The rows of the stored procedure.
        /// </summary>
        public static DataTable ExecuteObject(string procedure, bool isProcedure, params IDbDataParameter[] parameters)
        {
            using (MySqlConnection connection = Open())
            using (MySqlCommand command = Command(connection, procedure, parameters))
            {
                // With isProcedure set, the text is taken as a procedure name and the parameters
                // as its arguments. Otherwise it runs as plain SQL, like ExecuteDataset.
                command.CommandType = isProcedure ? CommandType.StoredProcedure : CommandType.Text;
                return Fill(command);
            }
        }

        private static DataTable Fill(MySqlCommand command)
        {
            DataTable table = new DataTable();
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
            {
                adapter.Fill(table);
            }
            return table;
        }
    }
}
