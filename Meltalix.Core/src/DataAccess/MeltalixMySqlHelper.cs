/*
 * Static helpers that run one MySQL command per call. GetConnection only wraps a connection string
 * in a MeltalixMySqlConnection. Each execute method then builds a new MySqlConnection from that
 * string, gets a command from CreateCommand, runs it, and disposes both before returning. No
 * connection object is kept between calls, so a caller needs no setup or teardown beyond holding
 * the MeltalixMySqlConnection.
 */
using System.Data;
using MySql.Data.MySqlClient;

namespace Meltalix.Core.DataAccess
{
    /// <summary>
    /// Runs one command on its own connection, opened and closed within the call.
    /// </summary>
    public class MeltalixMySqlHelper
    {
        public static MeltalixMySqlConnection GetConnection(string connectionString)
        {
            return new MeltalixMySqlConnection(connectionString, DbTypeEnum.MySql);
        }

        public static int ExecuteNonQuery(MeltalixMySqlConnection conn, CommandType commandType, string commandText, params MySqlParameter[] parameters)
        {
            // The nested using blocks dispose the command and then the connection, even when
            // execution throws, so every call closes what it opened.
            using (var connection = new MySqlConnection(conn.ConnectionString))
            using (var command = CreateCommand(connection, commandType, commandText, parameters))
            {
                // CreateCommand binds the command to a closed connection, so it must be opened
                // here before the command can run.
                connection.Open();
                // Returns the count of rows the driver reports as affected.
                return command.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(MeltalixMySqlConnection conn, CommandType commandType, string commandText, params MySqlParameter[] parameters)
        {
            using (var connection = new MySqlConnection(conn.ConnectionString))
            using (var command = CreateCommand(connection, commandType, commandText, parameters))
            {
                connection.Open();
                // Returns the first column of the first row, or null when the command yields no
                // rows.
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Every result set of the command becomes one table of the data set.
        /// </summary>
        public static DataSet GetDataSet(MeltalixMySqlConnection conn, CommandType commandType, string commandText, params MySqlParameter[] parameters)
        {
            using (var connection = new MySqlConnection(conn.ConnectionString))
            using (var command = CreateCommand(connection, commandType, commandText, parameters))
            using (var adapter = new MySqlDataAdapter(command))
            {
                var ds = new DataSet();
                // Fill opens the closed connection itself and closes it again afterwards, which is
                // why this method has no Open call.
                adapter.Fill(ds);
                return ds;
            }
        }

        private static MySqlCommand CreateCommand(MySqlConnection connection, CommandType commandType, string commandText, MySqlParameter[] parameters)
        {
            var command = new MySqlCommand(commandText, connection);
            command.CommandType = commandType;
            // The params array is null only when a caller passes null explicitly; with no
            // arguments it is empty and AddRange adds nothing.
            if (parameters != null)
            {
                command.Parameters.AddRange(parameters);
            }
            return command;
        }
    }
}
