namespace DatabaseHandler.Example
{
    using System;
    using System.Data.SQLite;
    using System.IO;

    /// <summary>
    /// Creates the database files from the shipped schema scripts and adds rows to them, as a
    /// deployment does; the tests build their files with it too.
    /// </summary>
    internal static class DatabaseFiles
    {
        /// <summary>
        /// The folder beside the library that holds the scripts and the database files.
        /// </summary>
        public static readonly string Tables = Path.Combine(AppContext.BaseDirectory, "DbTables");

        /// <summary>
        /// The device database's script; its file is encrypted with the handler's password.
        /// </summary>
        public static readonly string Devices = Path.Combine(Tables, "database", "database.sql");

        /// <summary>
        /// The memory bank database's script; its file is plain.
        /// </summary>
        public static readonly string MemoryBanks = Path.Combine(Tables, "database.sql");

        /// <summary>
        /// Creates the database file named after its schema script, anew, and runs the script on it.
        /// </summary>
        public static SQLiteConnection Create(string script)
        {
            string file = Path.ChangeExtension(script, ".db3");
            File.Delete(file);
            var connection = new SQLiteConnection("Data Source=" + file + (script == Devices ? ";Password=MWSharpTest!" : string.Empty));
            connection.Open();
            new SQLiteCommand(File.ReadAllText(script), connection).ExecuteNonQuery();
            return connection;
        }

        /// <summary>
        /// Adds one row, its values bound as parameters.
        /// </summary>
        public static void Insert(SQLiteConnection connection, string table, params object[] values)
        {
            var command = new SQLiteCommand(connection);
            string[] names = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                names[i] = "@p" + i;
                command.Parameters.AddWithValue(names[i], values[i] ?? DBNull.Value);
            }

            command.CommandText = string.Format("INSERT INTO {0} VALUES ({1});", table, string.Join(", ", names));
            command.ExecuteNonQuery();
        }
    }
}
