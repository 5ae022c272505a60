// Stand-in for Microsoft.ApplicationBlocks.Data.SqlHelper (the Data Access Application Block),
// which no registry here serves. Only the members the updater calls; each runs a real SqlCommand
// on the connection or transaction it is given.
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.ApplicationBlocks.Data
{
    public sealed class SqlHelper
    {
        private SqlHelper() { }

        private static SqlCommand CreateCommand(SqlConnection connection, SqlTransaction transaction, CommandType commandType, string commandText)
        {
            SqlCommand command = new SqlCommand(commandText, connection, transaction);
            command.CommandType = commandType;
            return command;
        }

        public static object ExecuteScalar(SqlConnection connection, CommandType commandType, string commandText)
        {
            using (SqlCommand command = CreateCommand(connection, null, commandType, commandText))
                return command.ExecuteScalar();
        }

        public static int ExecuteNonQuery(SqlConnection connection, CommandType commandType, string commandText)
        {
            using (SqlCommand command = CreateCommand(connection, null, commandType, commandText))
                return command.ExecuteNonQuery();
        }

        public static int ExecuteNonQuery(SqlTransaction transaction, CommandType commandType, string commandText)
        {
            using (SqlCommand command = CreateCommand(transaction.Connection, transaction, commandType, commandText))
                return command.ExecuteNonQuery();
        }

        public static DataSet ExecuteDataset(SqlTransaction transaction, CommandType commandType, string commandText)
        {
            using (SqlCommand command = CreateCommand(transaction.Connection, transaction, commandType, commandText))
            {
                DataSet dataSet = new DataSet();
                new SqlDataAdapter(command).Fill(dataSet);
                return dataSet;
            }
        }
    }
}
