/*
 * Runs a callback on a SQLite connection that is opened first and always closed and disposed
 * afterward, even if the callback throws. Statement execution nests inside this, preparing a
 * command on that connection before passing it on.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace NorvoTix.MapKit.Layers
{
    internal static class SqliteHelper
    {
        public static void WithConnection(string connectionString, Action<SQLiteConnection> connectedAction)
        {
            SQLiteConnection connection = null;
            try
            {
                connection = new SQLiteConnection(connectionString);
                connection.Open();
                connectedAction?.Invoke(connection);
            }
            finally
            {
                // The type check is false while connection is still null, so a failed constructor
                // skips cleanup.
                if (connection is IDbConnection)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        public static void ExecuteStatement(string statement, string connectionString, int commandTimeout, Action<SQLiteCommand> executeAction)
        {
            WithConnection(connectionString, connection =>
            {
                using (SQLiteCommand command = new SQLiteCommand(statement, connection))
                {
                    // Zero or a negative value leaves the command's default timeout in place.
                    if (commandTimeout > 0)
                    {
                        command.CommandTimeout = commandTimeout;
                    }
                    command.Prepare();
                    executeAction?.Invoke(command);
                }
            });
        }

        public static string BuildIndexName(string indexName, string tableName, string columnName)
        {
            // A supplied name wins; otherwise table "roads" and column "geom" give
            // "idx_roads_geom".
            return indexName ?? $"idx_{tableName}_{columnName}";
        }
    }
}
