/*
 * Runs SQL statements against MySQL through one connection that is opened lazily. Depending on
 * AutoCommit, that connection lasts for a single statement or stays open across calls. Callers
 * reach it through the IData property, which returns the manager itself as the interface.
 */
using MySql.Data.MySqlClient;

namespace Garlavex.Framework.DataAccess
{
    /// <summary>
    /// 执行SQL语句的接口
    /// </summary>
    public interface IData
    {
        int ExecuteNonQuery(string sql);
    }

    /// <summary>
    /// MySQL 数据访问管理器。
    /// AutoCommit 为 false 时连接在两次调用之间保持打开，同一事务分支的语句都在同一会话中执行；
    /// 为 true 时，下一条语句执行后释放连接。
    /// </summary>
    public class DataManager : IData
    {
        private readonly string _connectionString;
        /// <summary>
        /// This is null whenever no session is open. ExecuteNonQuery opens a session on demand and
        /// reuses it until the AutoCommit branch clears it.
        /// </summary>
        private MySqlConnection _connection;

        public DataManager(string connectionString)
        {
            _connectionString = connectionString;
            AutoCommit = true;
        }

        /// <summary>
        /// 是否自动提交；为 true 时每条语句执行后释放连接
        /// </summary>
        public bool AutoCommit { get; set; }

        public IData IData
        {
            get { return this; }
        }

        public int ExecuteNonQuery(string sql)
        {
            if (_connection == null)
            {
                MySqlConnection connection = new MySqlConnection(_connectionString);
                // The field is set only after Open succeeds, so a failed open leaves it null and
                // the next call tries again.
                connection.Open();
                _connection = connection;
            }
            try
            {
                using (MySqlCommand command = new MySqlCommand(sql, _connection))
                {
                    return command.ExecuteNonQuery();
                }
            }
            finally
            {
                // AutoCommit is checked in finally, after the statement, so the connection is
                // released even when the statement throws.
                if (AutoCommit)
                {
                    _connection.Close();
                    _connection = null;
                }
            }
        }
    }
}
