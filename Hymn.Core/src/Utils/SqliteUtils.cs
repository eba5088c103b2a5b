/*
 * Opens SQLite database files through a shared, per-path connection and runs schema checks,
 * statements and existence queries against them. Each overload taking a file path gets a
 * connection with GetConnection, delegates to its twin that takes a connection, and then calls
 * Close. GetConnection reuses a SharedConnection found by path, and Close releases it, so the two
 * calls must stay paired. A path whose file does not exist yields null, and every helper answers
 * false for a null connection. CreateDB is the one path that makes a new file, and its connection
 * bypasses the sharing.
 */
namespace Hymn.Utils {
    using System.IO;
    using System;
    using System.Runtime.CompilerServices;
    using SQLite;
    using Hymn.Data;



    public class SqliteUtils{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SQLiteConnection GetConnection(string dbName)
        {
            // No file is created here; a missing file returns null, and callers treat that as
            // failure.
            if (File.Exists(dbName))
            {
                // A SharedConnection found by path is reused, otherwise a new one is made; each
                // AcquireConnection here needs a matching ReleaseConnection through Close.
                var single = SharedConnection.FindByPath(dbName);
                if (single == null)
                    single = new SharedConnection(dbName);

                return single.AcquireConnection();
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Close(string dbName)
        {
            // Close does nothing when the file is gone or no SharedConnection is registered for
            // the path.
            if (File.Exists(dbName))
            {
                var single = SharedConnection.FindByPath(dbName);
                if (single != null)
                    single.ReleaseConnection();
            }
        }

        /// <summary>
        /// This maps the columns of SQLite's sqlite_master catalogue; the existence checks use only
        /// the number of rows returned.
        /// </summary>
        internal class SqliteMasterRow {
            private string type;
            private string name;
            private string tableName;
            private int rootPage;
            private string sql;
            [Column("type")]
            public string Type { [MethodImpl(MethodImplOptions.NoInlining)] get { return type; } [MethodImpl(MethodImplOptions.NoInlining)] set { type = value; } }
            [Column("name")]
            public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get { return name; } [MethodImpl(MethodImplOptions.NoInlining)] set { name = value; } }
            [Column("tbl_name")]
            public string TableName { [MethodImpl(MethodImplOptions.NoInlining)] get { return tableName; } [MethodImpl(MethodImplOptions.NoInlining)] set { tableName = value; } }
            [Column("rootpage")]
            public int RootPage { [MethodImpl(MethodImplOptions.NoInlining)] get { return rootPage; } [MethodImpl(MethodImplOptions.NoInlining)] set { rootPage = value; } }
            [Column("sql")]
            public string Sql { [MethodImpl(MethodImplOptions.NoInlining)] get { return sql; } [MethodImpl(MethodImplOptions.NoInlining)] set { sql = value; } }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsTableExists(SQLiteConnection conn, string tableName)
        {
            if (conn == null)
                return false;

            // The table name is lowercased and each ' is doubled before formatting into the query
            // text. Doubling is SQL's escape for a quote inside a string literal.
            string sql = string.Format(HiddenStrings.Get(17830), tableName.ToLower().Replace("'", "''"));
            return conn.Query<SqliteMasterRow>(sql).Count != 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsTableExists(string dbName, string tableName)
        {
            // Close runs only when the inner call returns normally; Check below instead uses
            // finally, so it releases even on an exception.
            var conn = GetConnection(dbName);
            if (conn == null)
                return false;
            var result = IsTableExists(conn, tableName);
            Close(dbName);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsColumnExists(string dbName, string tableName, string columnName)
        {
            var conn = GetConnection(dbName);
            if (conn == null)
                return false;
            var result = IsColumnExists(conn, tableName, columnName);
            Close(dbName);
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsColumnExists(SQLiteConnection conn, string tableName, string columnName)
        {
            if (conn == null)
                return false;
            // Both names are lowercased and quote-escaped the same way as in IsTableExists, and
            // any returned row means the column exists.
            string sql = string.Format(HiddenStrings.Get(17970), tableName.ToLower().Replace("'", "''"), columnName.ToLower().Replace("'", "''"));
            return conn.Query<SqliteMasterRow>(sql).Count != 0;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Execute(string dbName, string sql)
        {
            var conn = GetConnection(dbName);
            if (conn == null)
                return false;
            var result = Execute(conn, sql);
            Close(dbName);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Execute(SQLiteConnection conn, string sql)
        {
            if (conn != null)
            {
                // False covers both a statement that throws, which is logged, and one reporting
                // zero affected rows, so callers cannot tell the two apart.
                bool changed = false;
                try
                {
                    changed = conn.Execute(sql) > 0;
                }
                catch (Exception ex)
                {
                    // The log message includes the failing SQL text.
                    LogUtils.Error(string.Format(HiddenStrings.Get(18132), sql), ex);
                }
                return changed;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Execute(string dbName, string sql, params object[] args)
        {
            var conn = GetConnection(dbName);
            if (conn == null)
                return false;
            var result = Execute(conn, sql, args);
            Close(dbName);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Execute(SQLiteConnection conn, string sql, params object[] args)
        {
            if (conn != null)
            {
                bool changed = false;
                try
                {
                    changed = conn.Execute(sql, args) > 0;
                }
                catch (Exception ex)
                {
                    LogUtils.Error(string.Format(HiddenStrings.Get(18132), sql), ex);
                }
                return changed;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Check(string dbName, string sql)
        {
            var conn = GetConnection(dbName);
            if (conn == null)
                return false;
            try
            {
                // The finally block makes sure the shared connection is released even if the query
                // throws.
                return Check(conn, sql);
            }
            finally
            {
                Close(dbName);
            }
        }
        /// <summary>
        /// Only the _id column is mapped, so a query passed to Check should return a column of that
        /// name.
        /// </summary>
        internal class IdRow {
            private int id;
            [Column("_id")]
            public int Id { [MethodImpl(MethodImplOptions.NoInlining)] get { return id; } [MethodImpl(MethodImplOptions.NoInlining)] set { id = value; } }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Check(SQLiteConnection conn, string sql)
        {
            if (conn == null)
                return false;
            // Any returned row makes the check true.
            return conn.Query<IdRow>(sql).Count > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SQLiteConnection CreateDB(string dbName)
        {
            // Missing parent directories are created first, so opening the database file in a new
            // folder succeeds.
            DirectoryInfo di = new FileInfo(dbName).Directory;

            if (!di.Exists)
                di.Create();


            // This connection is not registered with SharedConnection, so Close(dbName) does not
            // release it; the caller owns and must dispose it.
            return new SQLiteConnection(dbName, true);
        }
    }
}
