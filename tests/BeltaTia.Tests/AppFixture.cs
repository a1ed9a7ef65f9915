using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using BeltaTia.Win;
using DevExpress.ExpressApp;
using Npgsql;
using Xunit;

namespace BeltaTia.Tests
{
    /// <summary>
    /// A fresh PostgreSQL database for the test run (on the server of App.config), with the LIMS
    /// stand-in objects loaded, the application started on it once and the program's own rows
    /// (BeltaTia.Win/initial-data.sql) loaded after that start, as the README says.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        readonly string serverConnection;
        readonly string databaseName = "beltatia_test_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + System.Diagnostics.Process.GetCurrentProcess().Id;

        public AppFixture()
        {
            string configured = ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString;
            string prefix = configured.StartsWith("XpoProvider=", StringComparison.OrdinalIgnoreCase) ? configured.Substring(0, configured.IndexOf(';') + 1) : "";
            var builder = new NpgsqlConnectionStringBuilder(configured.Substring(prefix.Length));
            serverConnection = builder.ConnectionString;
            Execute(serverConnection, "create database " + databaseName);
            builder.Database = databaseName;
            DatabaseConnection = builder.ConnectionString;
            ConnectionString = prefix + DatabaseConnection;
            foreach (string file in Directory.GetFiles(Path.Combine(RepositoryRoot, "stubs", "lims-db"), "*.sql").OrderBy(f => f))
                Execute(DatabaseConnection, File.ReadAllText(file));
            Application = CreateApplication();
            Execute(DatabaseConnection, File.ReadAllText(Path.Combine(RepositoryRoot, "BeltaTia.Win", "initial-data.sql")));
            GC.KeepAlive(AppSettings.StartSystem);
            // The mail server stand-in, with the program's mail settings (CFGNetC rows) pointing at it.
            Mail = new SmtpSink.Sink(Path.Combine(Path.GetTempPath(), databaseName + "_mail"));
            IObjectSpace os = Application.CreateObjectSpace();
            string[] mail = { "UNILIVE_SMTP", "127.0.0.1", "UNILIVE_PORT", Mail.Port.ToString(), "UNILIVE_USARSSL", "N", "UNILIVE_FROM", "beltatia@localhost" };
            for (int i = 0; i < mail.Length; i += 2)
            {
                var setting = os.CreateObject<BeltaTia.Module.CFGNetC>();
                setting.PARAMNETC = mail[i]; setting.VALORNETC = mail[i + 1];
            }
            os.CommitChanges();
        }

        public string ConnectionString { get; private set; }
        public string DatabaseConnection { get; private set; }
        /// <summary>The application started once on the fresh database.</summary>
        public BeltaTiaWindowsFormsApplication Application { get; private set; }
        /// <summary>The SMTP sink: each message sent lands as a .eml file in Mail.Folder.</summary>
        public SmtpSink.Sink Mail { get; private set; }

        public static string RepositoryRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "BeltaTia.sln"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        /// <summary>A new start of the program on the test database: modules set up and the database updated.</summary>
        public BeltaTiaWindowsFormsApplication CreateApplication()
        {
            var application = new BeltaTiaWindowsFormsApplication();
            application.ConnectionString = ConnectionString;
            application.Setup();
            return application;
        }

        public object Scalar(string sql)
        {
            using (var connection = new NpgsqlConnection(DatabaseConnection))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                    return command.ExecuteScalar();
            }
        }

        static void Execute(string connectionString, string sql)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            Mail.Dispose();
            Directory.Delete(Mail.Folder, true);
            NpgsqlConnection.ClearAllPools();
            Execute(serverConnection, "drop database if exists " + databaseName + " with (force)");
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    /// <summary>
    /// Changes appSettings keys for the duration of a test; the values come back on Dispose.
    /// </summary>
    public sealed class AppSettings : IDisposable
    {
        readonly Dictionary<string, string> previous = new Dictionary<string, string>();

        public AppSettings(params string[] keysAndValues)
        {
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                previous[keysAndValues[i]] = ConfigurationManager.AppSettings[keysAndValues[i]];
                Set(keysAndValues[i], keysAndValues[i + 1]);
            }
        }

        // Mono rebuilds ConfigurationManager.AppSettings from the loaded configuration on each read, so
        // the change goes into that configuration; on .NET Framework the cached collection is changed.
        const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        static readonly FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", hidden);
        // The configuration the test run started with: a System.Web page replaces it for the whole process,
        // so Dispose puts it back.
        internal static readonly object StartSystem = configSystem == null ? null : configSystem.GetValue(null);

        static void Set(string key, string value)
        {
            object system = StartSystem;
            FieldInfo loaded = system == null ? null : system.GetType().GetField("cfg", hidden);
            if (loaded != null)
            {
                KeyValueConfigurationCollection settings = ((Configuration)loaded.GetValue(system)).AppSettings.Settings;
                settings.Remove(key);
                if (value != null) settings.Add(key, value);
                return;
            }
            NameValueCollection cached = ConfigurationManager.AppSettings;
            PropertyInfo readOnly = typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", hidden);
            readOnly.SetValue(cached, false, null);
            if (value == null) cached.Remove(key); else cached[key] = value;
            readOnly.SetValue(cached, true, null);
        }

        public void Dispose()
        {
            if (StartSystem != null) configSystem.SetValue(null, StartSystem);
            foreach (var entry in previous) Set(entry.Key, entry.Value);
        }
    }
}
