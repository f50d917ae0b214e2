// Stand-in for the DotNetNuke host: DNN's data provider, reduced to what the parts and this
// stand-in call. It reads the "data" provider of web.config's dotnetnuke section and runs SQL
// through System.Data.SqlClient against the connection string that provider names.
namespace DotNetNuke.Data
{
    using System.Collections.Specialized;
    using System.Data;
    using System.Data.SqlClient;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Framework.Providers;

    public class DataProvider
    {
        private static readonly DataProvider instance = new DataProvider();

        public static DataProvider Instance()
        {
            return instance;
        }

        private static NameValueCollection Attributes
        {
            get
            {
                ProviderConfiguration config = ProviderConfiguration.GetProviderConfiguration("data");
                return ((Provider)config.Providers[config.DefaultProvider]).Attributes;
            }
        }

        public string ConnectionString
        {
            get { return Config.GetConnectionString(); }
        }

        public string ObjectQualifier
        {
            get
            {
                string qualifier = Attributes["objectQualifier"] ?? "";
                return qualifier.Length > 0 && !qualifier.EndsWith("_") ? qualifier + "_" : qualifier;
            }
        }

        public string DatabaseOwner
        {
            get
            {
                string owner = Attributes["databaseOwner"] ?? "";
                return owner.Length > 0 && !owner.EndsWith(".") ? owner + "." : owner;
            }
        }

        /// <summary>
        /// Runs one SQL statement with named parameters ("@Name", value, ...) and returns its reader.
        /// </summary>
        internal IDataReader ExecuteSql(string sql, params object[] namesAndValues)
        {
            SqlConnection connection = new SqlConnection(ConnectionString);
            SqlCommand command = new SqlCommand(sql, connection);
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                command.Parameters.AddWithValue((string)namesAndValues[i], namesAndValues[i + 1] ?? System.DBNull.Value);
            }
            connection.Open();
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }

        internal int ExecuteNonQuerySql(string sql, params object[] namesAndValues)
        {
            using (IDataReader reader = ExecuteSql(sql, namesAndValues))
            {
                return reader.RecordsAffected;
            }
        }
    }
}
