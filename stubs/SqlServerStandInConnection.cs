/*
 * Stand-in for SQL Server, which cannot be had on these machines: a SQLite connection on a
 * database file whose commands rewrite the T-SQL that Entity Framework's SQL Server provider sends
 * for the event log into SQLite SQL before SQLite runs it. A schema-qualified table [x].[t] becomes
 * the table "x.t" in the one file. Only the connection string "Data Source=<file>" is understood
 * by both providers.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public class SqlServerStandInConnection : SqliteConnection
    {
        public SqlServerStandInConnection(string databaseFile) : base("Data Source=" + databaseFile)
        {
        }

        public override SqliteCommand CreateCommand() =>
            new TranslatingCommand { Connection = this, CommandTimeout = DefaultTimeout, Transaction = Transaction };

        private class TranslatingCommand : SqliteCommand
        {
            private static readonly (Regex Pattern, string Replacement)[] Rewrites =
            {
                (new Regex(@"^DECLARE @result int;.*sp_(get|release)applock.*$", RegexOptions.Singleline), "SELECT 0"),
                (new Regex(@"IF SCHEMA_ID\(N'[^']*'\) IS NULL EXEC\(N'CREATE SCHEMA [^']*'\);"), ""),
                (new Regex(@"SET (IMPLICIT_TRANSACTIONS OFF|NOCOUNT ON);"), ""),
                (new Regex(@"\b(FROM|INTO|UPDATE|TABLE) \[([^\]]+)\]\.\[([^\]]+)\]"), "$1 \"$2.$3\""),
                (new Regex(@"IF OBJECT_ID\(N'[^']*'\) IS NULL\s*BEGIN\s*CREATE TABLE(.*)END;", RegexOptions.Singleline), "CREATE TABLE IF NOT EXISTS$1"),
                (new Regex(@"OBJECT_ID\(N'\[([^\]]+)\]\.\[([^\]]+)\]'\)"), "(SELECT 1 FROM sqlite_master WHERE name = '$1.$2')"),
                (new Regex(@"^\s*SELECT TOP\(([^)]+)\) (.*?);?\s*$", RegexOptions.Singleline), "SELECT $2 LIMIT $1"),
                (new Regex(@"OUTPUT 1\s+(WHERE [^;]*)"), "$1 RETURNING 1"),
                (new Regex(@"SAVE TRANSACTION"), "SAVEPOINT"),
                (new Regex(@"ROLLBACK TRANSACTION"), "ROLLBACK TO SAVEPOINT"),
                (new Regex(@"\[([^\]]+)\]"), "\"$1\""),
                (new Regex(@"\(max\)"), ""),
                (new Regex(@"\bN'"), "'"),
            };

            // The migration lock's result is read as an int; SQLite answers with a long.
            private bool _readsInt32;

            public override string CommandText
            {
                get => base.CommandText;
                set
                {
                    _readsInt32 = value.Contains("applock");
                    foreach (var (pattern, replacement) in Rewrites)
                        value = pattern.Replace(value, replacement);
                    base.CommandText = string.IsNullOrWhiteSpace(value) ? "SELECT 0 WHERE 0" : value;
                }
            }

            public override object ExecuteScalar()
            {
                var value = base.ExecuteScalar();
                return _readsInt32 ? Convert.ToInt32(value) : value;
            }
        }
    }
}
