// Stand-in for Microsoft.ApplicationBlocks.Data (not served by any registry here): the SqlHelper
// members that the parts call, as plain ADO.NET over System.Data.SqlClient.
namespace Microsoft.ApplicationBlocks.Data
{
    using System.Data;
    using System.Data.SqlClient;

    public sealed class SqlHelper
    {
        private SqlHelper()
        {
        }

        /// <summary>
        /// Opens a connection, runs the command with its parameters (null ones are left out) and
        /// returns the reader; closing the reader closes the connection.
        /// </summary>
        public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            SqlConnection connection = new SqlConnection(connectionString);
            try
            {
                SqlCommand command = new SqlCommand(commandText, connection);
                command.CommandType = commandType;
                if (commandParameters != null)
                {
                    foreach (SqlParameter parameter in commandParameters)
                    {
                        if (parameter != null)
                        {
                            command.Parameters.Add(parameter);
                        }
                    }
                }
                connection.Open();
                SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                command.Parameters.Clear();
                return reader;
            }
            catch
            {
                connection.Close();
                throw;
            }
        }
    }
}
