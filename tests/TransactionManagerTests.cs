/*
 * Runs XA two-phase transactions across two MySQL-compatible databases through TransactionManager.
 * It checks that both branches commit together, roll back together, and can still be rolled back
 * after the commit fails on one branch. Each test gets two fresh databases from the constructor
 * and drops them in Dispose. Rows are counted across both databases, and XA RECOVER confirms that
 * no prepared branch is left behind.
 */
using System;
using Garlavex.Framework.DataAccess;
using MySql.Data.MySqlClient;
using Xunit;

namespace Garlavex.Tests
{
    public class TransactionManagerTests : IDisposable
    {
        /// <summary>The MariaDB that .ci/mariadb starts.</summary>
        public static readonly string Server = Environment.GetEnvironmentVariable("GARLAVEX_MYSQL")
            ?? "server=127.0.0.1;port=3307;uid=garlavex;pwd=garlavex";

        /// <summary>
        /// A random 8-hex-digit suffix gives each test instance its own database names, so runs
        /// that share a server do not collide.
        /// </summary>
        readonly string _a = "xa_a_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly string _b = "xa_b_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// xUnit creates a new instance for each test, so these databases are created and dropped
        /// once per test.
        /// </summary>
        public TransactionManagerTests()
        {
            foreach (var db in new[] { _a, _b })
            {
                MySqlHelper.ExecuteNonQuery(Server, "create database " + db + "; create table " + db + ".t (id int primary key)");
            }
        }

        public void Dispose()
        {
            MySqlHelper.ExecuteNonQuery(Server, "drop database " + _a + "; drop database " + _b);
        }

        static long Scalar(string sql) => Convert.ToInt64(MySqlHelper.ExecuteScalar(Server, sql));

        long Rows() => Scalar("select (select count(*) from " + _a + ".t) + (select count(*) from " + _b + ".t)");

        static int Prepared()
        {
            // XA RECOVER lists prepared but undecided XA transactions on the server. A count above
            // zero means a branch was left hanging.
            using (var reader = MySqlHelper.ExecuteReader(Server, "XA RECOVER"))
            {
                int count = 0;
                while (reader.Read()) count++;
                return count;
            }
        }

        TransactionManager StartWithInserts()
        {
            var a = new DataManager(Server + ";database=" + _a);
            var b = new DataManager(Server + ";database=" + _b);
            var tm = new TransactionManager();
            tm.AddDataManager(a);
            tm.AddDataManager(b);
            // The XA start comes before the inserts so that both statements fall inside the
            // branches. Each DataManager inserts into its own database.
            tm.XAStart();
            a.IData.ExecuteNonQuery("insert into t values (1)");
            b.IData.ExecuteNonQuery("insert into t values (2)");
            return tm;
        }

        [Fact]
        public void CommitMakesBothRowsVisible()
        {
            var tm = StartWithInserts();
            // Other sessions cannot see uncommitted rows, so the count is still 0 before the
            // commit.
            Assert.Equal(0, Rows());
            tm.XACommit();
            Assert.Equal(2, Rows());
            Assert.Equal(0, Prepared());
        }

        [Fact]
        public void RollbackLeavesNoRow()
        {
            var tm = StartWithInserts();
            tm.XARollback();
            Assert.Equal(0, Rows());
            Assert.Equal(0, Prepared());
        }

        [Fact]
        public void RollbackAfterFailedCommitUndoesTheOtherBranch()
        {
            var tm = StartWithInserts();
            // Finds b's session by the database it is using, which only works if that session is
            // still open after the insert. Killing it makes the commit fail on that branch.
            long session = Scalar("select id from information_schema.processlist where db = '" + _b + "'");
            MySqlHelper.ExecuteNonQuery(Server, "kill " + session);

            Assert.ThrowsAny<Exception>(() => tm.XACommit());
            // The rollback must still undo a's branch, whichever phase it reached, leaving no rows
            // and nothing prepared.
            tm.XARollback();

            Assert.Equal(0, Rows());
            Assert.Equal(0, Prepared());
        }
    }
}
