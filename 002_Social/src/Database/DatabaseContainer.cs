/*
 * Keeps one open connection to social.db in the working folder, creates the accounts table on
 * first run, and answers logins by session id. The constructor sets the static Instance, so the
 * most recently built container is the one reached through it.
 */
using System;
using Database.Models;
using Microsoft.Data.Sqlite;

namespace Database
{
    public class DatabaseContainer
    {
        public static DatabaseContainer Instance;
        private SqliteConnection connection;

        public DatabaseContainer()
        {
            Instance = this;

            connection = new SqliteConnection("Data Source=social.db");
            connection.Open();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "CREATE TABLE IF NOT EXISTS accounts (id INTEGER PRIMARY KEY, username TEXT NOT NULL, session_id INTEGER)";
                command.ExecuteNonQuery();
            }
        }

        public void LoginSocial(int sessionId, Action<DbAccount> callback)
        {
            DbAccount account = null;
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT username FROM accounts WHERE session_id = $sessionId";
                command.Parameters.AddWithValue("$sessionId", sessionId);
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        account = new DbAccount { username = reader.GetString(0) };
                    }
                }
            }
            // The lookup runs synchronously, so the callback fires before LoginSocial returns, and
            // it gets null when no row has the session id.
            callback(account);
        }
    }
}
