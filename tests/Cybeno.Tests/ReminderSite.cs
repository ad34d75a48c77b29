/*
 * Sets up a throwaway site for each test and watches what the service does there. The constructor
 * must run first: it writes the registry values the service reads, builds the schema and starts
 * the gateway, whose URL tests then put into Settings. Tests seed and read the database straight
 * through SQLite, not through the SqlCe wrapper, and judge a pass by the gateway's outbox file and
 * the service's log. Dispose ends only the gateway; the temporary folder stays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

namespace Cybeno.Tests {
    /// <summary>
    /// A folder with the service's registry values, a database made from RemindersDB.sql and the
    /// gateway stand-in on 127.0.0.1, login "cybeno", password "secreto"; the service runs from the
    /// test's output folder under mono-service, as the README starts it.
    /// </summary>
    sealed class ReminderSite : IDisposable {
        internal static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        public readonly string GatewayURL;
        readonly Process gateway;

        public ReminderSite() {
            // Mono keeps registry keys as folders with a values.xml under MONO_REGISTRY_PATH,
            // which RunPass points here, so the service's DBFile and LogFile land inside Dir.
            string key = Directory.CreateDirectory(Path.Combine(Dir, "registry/LocalMachine/software/cybeno.sms")).FullName;
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values><value name=\"DBFile\" type=\"string\">" + Path.Combine(Dir, "Reminders.sdf") + "</value>" +
                "<value name=\"LogFile\" type=\"string\">" + Path.Combine(Dir, "cybeno.log") + "</value></values>");
            // The whole schema script runs as one command; opening the connection creates
            // Reminders.sdf as a SQLite file if it is missing.
            Exec(File.ReadAllText(Path.Combine(Bin, "RemindersDB.sql")));

            // Binding port 0 lets the system pick a free port; the listener is stopped at once so
            // the gateway can bind that port itself.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            GatewayURL = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            gateway = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} cybeno secreto \"{2}\"",
                Path.Combine(Bin, "CybenoGateway.exe"), GatewayURL, Path.Combine(Dir, "outbox.txt"))) {
                UseShellExecute = false, RedirectStandardOutput = true
            });
            // The gateway prints its first line only after its listener has started, so reading it
            // makes sure the port is listening before any test goes on.
            gateway.StandardOutput.ReadLine();
        }

        public void Exec(string sql, params object[] values) {
            using (SqliteConnection connection = Open())
            using (SqliteCommand command = new SqliteCommand(sql, connection)) {
                // Values bind to @p0, @p1 and so on in order, so the SQL text must name its
                // parameters that way.
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        }

        public List<object[]> Rows(string sql) {
            List<object[]> rows = new List<object[]>();
            using (SqliteConnection connection = Open())
            using (SqliteDataReader reader = new SqliteCommand(sql, connection).ExecuteReader()) {
                while (reader.Read()) {
                    object[] row = new object[reader.FieldCount];
                    // Columns come in table order; NULL comes back as DBNull, which string.Join in
                    // the tests turns into an empty string.
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }

        SqliteConnection Open() {
            SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(Dir, "Reminders.sdf"));
            connection.Open();
            return connection;
        }

        public void AddAppointment(int id, string to, int templateID, string customMessage, DateTime occurs, int reminderID) {
            // Values fill columns by position, so they must follow the column order
            // RemindersDB.sql gives Appointments; the second insert ties the appointment to one
            // reminder.
            Exec("INSERT INTO Appointments VALUES (@p0, @p1, @p2, @p3, @p4)", id, to, templateID, customMessage, occurs);
            Exec("INSERT INTO AppointmentReminders VALUES (@p0, @p1)", id, reminderID);
        }

        public string[] Outbox() {
            string path = Path.Combine(Dir, "outbox.txt");
            // A missing outbox means nothing was sent yet, so it reads as no lines instead of
            // throwing.
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        public string Log() {
            string path = Path.Combine(Dir, "cybeno.log");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>
        /// Starts the service, waits until its first pass shows <paramref name="done"/>, then asks
        /// it to stop (SIGTERM) and checks that it ends. With <paramref name="change"/>, it makes
        /// that change while the service runs and waits for the next pass to show <paramref name="nextDone"/>.
        /// </summary>
        public void RunPass(Func<bool> done, Action change = null, Func<bool> nextDone = null) {
            // --no-daemon keeps mono-service in the foreground so this Process is the service
            // itself; -l puts its lock file in Dir, apart from other sites.
            ProcessStartInfo start = new ProcessStartInfo("mono-service", "--no-daemon \"-l:" + Path.Combine(Dir, "lock") + "\" Cybeno.SMS.Service.exe") {
                WorkingDirectory = Bin, UseShellExecute = false
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
            using (Process service = Process.Start(start)) {
                try {
                    // Polls every 100 ms for up to 30 s; done is checked once more after the loop
                    // so the assertion sees the final state and the log explains a failure.
                    for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
                    Assert.True(done(), "the pass did not happen: " + Log());
                    if (change != null) {
                        change();
                        // Up to 90 s here, since this waits for a later pass of a service already
                        // running rather than its first.
                        for (int i = 0; i < 900 && !nextDone(); i++) Thread.Sleep(100);
                        Assert.True(nextDone(), "the next pass did not happen: " + Log());
                    }
                } finally {
                    // Runs even when an assertion above failed, so no service process outlives the
                    // test; SIGTERM lets mono-service stop the service through its normal stop
                    // path.
                    Process.Start("kill", "-TERM " + service.Id).WaitForExit();
                    Assert.True(service.WaitForExit(30000), "the service did not stop");
                }
            }
        }

        public void Dispose() {
            gateway.Kill();
            gateway.WaitForExit();
        }
    }
}
