namespace Meltalix.Core.DataAccess
{
    public enum DbTypeEnum
    {
        MySql = 0
    }

    /// <summary>
    /// A connection string and the kind of database it points at; MeltalixMySqlHelper opens a new
    /// connection from it for each call.
    /// </summary>
    public class MeltalixMySqlConnection
    {
        public MeltalixMySqlConnection(string connectionString, DbTypeEnum dbType)
        {
            ConnectionString = connectionString;
            DbType = dbType;
        }

        public string ConnectionString { get; private set; }

        public DbTypeEnum DbType { get; private set; }
    }
}
