using System;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace iutility
{
    /// <summary>
    /// The project database (the *.sqlite beside a project's drawings) and the user-level file of
    /// named plot settings. Every method has the shape of the wizard's GblVal.Pointer* field of the
    /// same name; UpdateDrawingData is GblVal.updateDrawingData. Tables are created when missing.
    /// </summary>
    public class ProjectDatabase
    {
        /// <summary>
        /// Named plot settings, shared by all projects.
        /// </summary>
        public static string PlotSettingsFile = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IxdeRo"), "plotsettings.sqlite");

        /// <summary>
        /// A project's drawings, per-drawing values, last-used plot settings (savename '') and
        /// named drawing selections (name = dwg_lkey, value = 1 or 0).
        /// </summary>
        private const string ProjectTables =
            "CREATE TABLE IF NOT EXISTS tdrawing (dwg_lkey INTEGER PRIMARY KEY, FileName TEXT NOT NULL, SearchPath TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS tdrawingdata (dwg_lkey INTEGER NOT NULL, name TEXT NOT NULL, value TEXT, PRIMARY KEY (dwg_lkey, name));" +
            "CREATE TABLE IF NOT EXISTS tplotsettings (savename TEXT NOT NULL, name TEXT NOT NULL, value TEXT, PRIMARY KEY (savename, name));" +
            "CREATE TABLE IF NOT EXISTS tplotselectionsettings (savename TEXT NOT NULL, name TEXT NOT NULL, value TEXT, PRIMARY KEY (savename, name));";

        private const string UserTables =
            "CREATE TABLE IF NOT EXISTS tplotsettings (savename TEXT NOT NULL, name TEXT NOT NULL, value TEXT, PRIMARY KEY (savename, name));";

        /// <summary>
        /// All drawing rows of the project: dwg_lkey, FileName, SearchPath.
        /// </summary>
        public static DataTable GetDrawingList(string projectfile)
        {
            return Select(projectfile, ProjectTables, "SELECT dwg_lkey, FileName, SearchPath FROM tdrawing ORDER BY dwg_lkey");
        }

        /// <summary>
        /// The stored values of one drawing (BLANKETTYPListSelectedValue and the title-block tags);
        /// empty when it has none.
        /// </summary>
        public static DataMap GetBlankettypeSelectedValue(string projectfile, int dwg_lkey)
        {
            return new DataMap(Select(projectfile, ProjectTables, "SELECT name, value FROM tdrawingdata WHERE dwg_lkey = ?", dwg_lkey));
        }

        /// <summary>
        /// A project is a TeleReg project when one of its drawings was imported from TeleReg.
        /// </summary>
        public static bool IsTeleRegProject(string projectfile)
        {
            return Select(projectfile, ProjectTables, "SELECT dwg_lkey FROM tdrawingdata WHERE name = ? AND value = ?", "DWG_FROM_TELEREG", "YES").Rows.Count != 0;
        }

        /// <summary>
        /// The settings of the project's last run, or null when none are stored.
        /// </summary>
        public static DataMap GetPlotSettings(FileInfo project)
        {
            DataMap settings = OpenSet(project.FullName, ProjectTables, "tplotsettings", "");
            return settings.Count == 0 ? null : settings;
        }

        public static void BulkInsertPlotSettings(FileInfo project, DataMap settings)
        {
            SaveSet(project.FullName, ProjectTables, "tplotsettings", settings, "");
        }

        public static string[] ReadColumnSaveNames(string table)
        {
            return SetNames(SettingsDatabase(), UserTables, table);
        }

        public static void SavePlotSettings(DataMap settings, string name)
        {
            SaveSet(SettingsDatabase(), UserTables, "tplotsettings", settings, name);
        }

        /// <summary>
        /// The named settings, or null when there is no set of that name.
        /// </summary>
        public static DataMap OpenPlotSettings(string name)
        {
            DataMap settings = OpenSet(SettingsDatabase(), UserTables, "tplotsettings", name);
            return settings.Count == 0 ? null : settings;
        }

        public static void DeletePlotSettings(string table, string name)
        {
            DeleteSet(SettingsDatabase(), UserTables, table, name);
        }

        public static string[] PlotSelectionReadColumnSaveNames(string table, string projectfile)
        {
            return SetNames(projectfile, ProjectTables, table);
        }

        public static void SavePlotSelectionSettings(DataMap selection, string name, string projectfile)
        {
            SaveSet(projectfile, ProjectTables, "tplotselectionsettings", selection, name);
        }

        /// <summary>
        /// dwg_lkey to 1 or 0; empty when there is no selection of that name.
        /// </summary>
        public static DataMap OpenPlotSelectionSettings(string name, string projectfile)
        {
            return OpenSet(projectfile, ProjectTables, "tplotselectionsettings", name);
        }

        public static void DeletePlotSelectionSettings(string table, string name, string projectfile)
        {
            DeleteSet(projectfile, ProjectTables, table, name);
        }

        /// <summary>
        /// Stores the title-block values read from a drawing in the project database of the
        /// drawing's folder (a new one named after the folder when there is none), adding the
        /// drawing's row when missing. BLANKETTYP is also stored as the drawing's
        /// BLANKETTYPListSelectedValue.
        /// </summary>
        public static void UpdateDrawingData(DataMap data, string filename)
        {
            FileInfo drawing = new FileInfo(filename);
            string[] databases = Directory.GetFiles(drawing.DirectoryName, "*.sqlite");
            string projectfile = databases.Length != 0 ? databases[0] : Path.Combine(drawing.DirectoryName, drawing.Directory.Name + ".sqlite");
            using (SqliteConnection connection = Open(projectfile, ProjectTables))
            using (SqliteTransaction transaction = connection.BeginTransaction())
            {
                object dwg_lkey = Scalar(connection, "SELECT dwg_lkey FROM tdrawing WHERE FileName = ? COLLATE NOCASE AND SearchPath = ? COLLATE NOCASE", drawing.Name, drawing.DirectoryName);
                if (dwg_lkey == null)
                {
                    Execute(connection, "INSERT INTO tdrawing (FileName, SearchPath) VALUES (?, ?)", drawing.Name, drawing.DirectoryName);
                    dwg_lkey = Scalar(connection, "SELECT last_insert_rowid()");
                }
                foreach (string key in data.Keys)
                {
                    Execute(connection, "INSERT OR REPLACE INTO tdrawingdata (dwg_lkey, name, value) VALUES (?, ?, ?)", dwg_lkey, key, Value(data[key]));
                }
                Execute(connection, "INSERT OR REPLACE INTO tdrawingdata (dwg_lkey, name, value) VALUES (?, ?, ?)", dwg_lkey, "BLANKETTYPListSelectedValue", data.GetStrParam("BLANKETTYP"));
                transaction.Commit();
            }
        }

        private static string[] SetNames(string database, string tables, string table)
        {
            DataTable names = Select(database, tables, "SELECT DISTINCT savename FROM " + Table(table) + " ORDER BY savename");
            string[] result = new string[names.Rows.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = Convert.ToString(names.Rows[i][0]);
            }
            return result;
        }

        private static DataMap OpenSet(string database, string tables, string table, string name)
        {
            return new DataMap(Select(database, tables, "SELECT name, value FROM " + Table(table) + " WHERE savename = ?", name));
        }

        /// <summary>
        /// Replaces the set of that name with the map's keys and values.
        /// </summary>
        private static void SaveSet(string database, string tables, string table, DataMap values, string name)
        {
            using (SqliteConnection connection = Open(database, tables))
            using (SqliteTransaction transaction = connection.BeginTransaction())
            {
                Execute(connection, "DELETE FROM " + Table(table) + " WHERE savename = ?", name);
                foreach (string key in values.Keys)
                {
                    Execute(connection, "INSERT INTO " + table + " (savename, name, value) VALUES (?, ?, ?)", name, key, Value(values[key]));
                }
                transaction.Commit();
            }
        }

        private static void DeleteSet(string database, string tables, string table, string name)
        {
            using (SqliteConnection connection = Open(database, tables))
            {
                Execute(connection, "DELETE FROM " + Table(table) + " WHERE savename = ?", name);
            }
        }

        /// <summary>
        /// Only the two known tables may be named by a caller.
        /// </summary>
        private static string Table(string table)
        {
            if (table != "tplotsettings" && table != "tplotselectionsettings")
            {
                throw new ArgumentException("Okänd tabell: " + table);
            }
            return table;
        }

        /// <summary>
        /// Values are stored as text, so booleans come back as "True"/"False".
        /// </summary>
        private static object Value(object value)
        {
            return value == null ? (object)DBNull.Value : Convert.ToString(value);
        }

        private static string SettingsDatabase()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PlotSettingsFile));
            return PlotSettingsFile;
        }

        private static SqliteConnection Open(string database, string tables)
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + database);
            connection.Open();
            Execute(connection, tables);
            return connection;
        }

        private static void Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (SqliteCommand command = Command(connection, sql, values))
            {
                command.ExecuteNonQuery();
            }
        }

        private static object Scalar(SqliteConnection connection, string sql, params object[] values)
        {
            using (SqliteCommand command = Command(connection, sql, values))
            {
                return command.ExecuteScalar();
            }
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, params object[] values)
        {
            SqliteCommand command = new SqliteCommand(sql, connection);
            foreach (object value in values)
            {
                command.Parameters.Add(new SqliteParameter { Value = value });
            }
            return command;
        }

        private static DataTable Select(string database, string tables, string sql, params object[] values)
        {
            DataTable table = new DataTable();
            using (SqliteConnection connection = Open(database, tables))
            using (SqliteCommand command = Command(connection, sql, values))
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(command))
            {
                adapter.Fill(table);
            }
            return table;
        }
    }
}
