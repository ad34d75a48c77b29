/*
 * Runs an SMS reminder Windows service. OnStart starts a worker thread that reads the database and
 * log file locations from the registry. About once a minute the worker finds upcoming appointments
 * whose reminder lead time has passed, sends those not yet sent successfully through CybenoGateway
 * and stores a Historic row. OnStop raises bStopping and waits until the worker clears bRunning.
 * Gateway credentials are read from the database Settings table before each send.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Configuration.Install;
using Microsoft.Win32;
using System.Linq;
using System.Threading;
using System.IO;

namespace Cybeno.SMS.Service.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator",
                                                                 "9.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.SettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The DefaultSettingValue applies when no user value is saved; these settings name a
        /// registry key and two value names inside it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"Software\Cybeno.SMS")]
        public string RegKeyAddIn {
            get {
                return ((string)(this["RegKeyAddIn"]));
            }
            set {
                this["RegKeyAddIn"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DBFile")]
        public string RegKeyDB {
            get {
                return ((string)(this["RegKeyDB"]));
            }
            set {
                this["RegKeyDB"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LogFile")]
        public string RegKeyLogFile {
            get {
                return ((string)(this["RegKeyLogFile"]));
            }
            set {
                this["RegKeyLogFile"] = value;
            }
        }
    }
}

namespace Cybeno.SMS.Service {
    public partial class CybenoService : ServiceBase {
        /// <summary>
        /// True while the worker loop runs; OnStop waits for it to turn false.
        /// </summary>
        private bool bRunning = false;
        /// <summary>
        /// Set by OnStop and polled by the worker between reminders and every five seconds while
        /// idle.
        /// </summary>
        private bool bStopping = false;
        private RemindersDB remindersDB = null;
        private string sLogFilePath = null;
        /// <summary>
        /// The gateway fields are reloaded before each send, so database edits apply without a
        /// restart.
        /// </summary>
        private string sServiceURL = null;
        private string sServicePass = null;
        private string sServiceMobile = null;

        public CybenoService() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns at once; registry and database work happens on the new thread.
        /// </summary>
        protected override void OnStart(string[] args) {
            Thread thrd = new Thread(new ThreadStart(ThreadMain));
            thrd.Start();
        }

        /// <summary>
        /// Polls every 100 ms until the worker finishes its current step.
        /// </summary>
        protected override void OnStop() {
            bStopping = true;
            while (bRunning) Thread.Sleep(100);
        }        

        private void ThreadMain() {
            try {
                // Opens the HKLM key named by RegKeyAddIn; its values named by RegKeyDB and
                // RegKeyLogFile give the data context's connection and the log path. A missing key
                // or value throws into the catch.
                RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Properties.Settings.Default.RegKeyAddIn);
                remindersDB = new RemindersDB(rkey.GetValue(Properties.Settings.Default.RegKeyDB).ToString());
                sLogFilePath = rkey.GetValue(Properties.Settings.Default.RegKeyLogFile).ToString();
            } catch (Exception excpt) {
                WriteToEventLog("Fallo al inicializar el servicio: " + excpt.Message, EventLogEntryType.Error);
                // Requests a service stop; sLogFilePath may still be null here, so the message
                // above may reach only the event log.
                Stop();
            }

            bRunning = true;
            while (!bStopping) {
                try {
                    // Deferred query run by the foreach: one row per appointment-reminder pair,
                    // inner joins drop appointments without reminders, and past appointments are
                    // excluded.
                    var reminders = from app in remindersDB.Appointments
                                    where app.Occurs >= DateTime.Now
                                    join appRem in remindersDB.AppointmentReminders
                                    on app.AppointmentID equals appRem.AppointmentID
                                    join Rem in remindersDB.Reminders
                                    on appRem.ReminderID equals Rem.ReminderID
                                    select new {
                                        To = app.To,
                                        TemplateID = app.TemplateID,
                                        CustomMessage = app.CustomMessage,
                                        Occurs = app.Occurs,
                                        Days = Rem.Days,
                                        Hours = Rem.Hours,
                                        Minutes = Rem.Minutes,
                                        AppointmentID = app.AppointmentID,
                                        ReminderID = Rem.ReminderID
                                    };

                    foreach (var reminder in reminders) {
                        if (bStopping) break;
                        if (reminder.To.Trim().Length == 0 || !reminder.TemplateID.HasValue) continue;

                        // Due time is Occurs minus the lead time: 10:00 with 1 day, 2 hours and 30
                        // minutes is due at 07:30 the day before.
                        DateTime dt = reminder.Occurs.Subtract(new TimeSpan(reminder.Days, reminder.Hours, reminder.Minutes, 0));
                        if (DateTime.Now >= dt) {
                            bool bSend = true;

                            // Only a successful earlier row blocks the send, so a failing reminder
                            // is retried each pass and adds a Historic row each time.
                            var historics = remindersDB.Historic.Where(h => h.AppointmentID.Equals(reminder.AppointmentID) && h.ReminderID.Equals(reminder.ReminderID));
                            if (historics.Count() > 0) {
                                foreach (Historic h in historics) if (h.SentOK) bSend = false;
                            }

                            if (bSend) {
                                // Get template text
                                string MessageText = null;
                                // TemplateID 0 selects CustomMessage; any other value must match
                                // exactly one template, else Single throws and the pass ends.
                                if (reminder.TemplateID == 0) MessageText = reminder.CustomMessage; else {
                                    var templates = remindersDB.Templates.Where(t => t.TemplateID == reminder.TemplateID);
                                    MessageText = templates.Select(t => t.Text).Single();
                                }
                                // Empty text skips the reminder without a history row.
                                if (MessageText.Trim().Length == 0) continue;

                                // Process special tokens:
                                MessageText = MessageText.Replace("$DIA$", reminder.Occurs.ToShortDateString());
                                // Like $DIA$, formatted with the current culture's short pattern.
                                MessageText = MessageText.Replace("$HORA$", reminder.Occurs.ToShortTimeString());

                                string sTo = "";
                                // Trims each recipient and rejoins them, so " a ; b" becomes "a;b"
                                // for the gateway and the history row.
                                foreach (string s in reminder.To.Split(';')) {
                                    if (sTo.Length > 0) sTo += ";";
                                    sTo += s.Trim();
                                }

                                // Stored as failed unless the gateway reports success.
                                Historic historic = new Historic() {
                                    AppointmentID = reminder.AppointmentID,
                                    ReminderID = reminder.ReminderID,
                                    Date = DateTime.Now,
                                    SentTo = sTo,
                                    Message = MessageText,
                                    SentOK = false
                                };

                                // LoadSetting creates missing keys with empty values, which the
                                // check below reports.
                                sServiceURL = LoadSetting("SERVICEURL");
                                sServiceMobile = LoadSetting("SERVICEMOBILE");
                                sServicePass = LoadSetting("SERVICEPASS");

                                // Nothing is sent, yet the failed history row is still saved.
                                if ((sServiceURL.Length == 0) || (sServicePass.Length == 0) || (sServiceMobile.Length == 0)) {
                                    WriteToEventLog("Parámetros de configuración de Cybeno SMS inválidos", EventLogEntryType.Warning);
                                } else {
                                    string sError = CybenoGateway.SendMessage(sServiceURL, sServiceMobile, sServicePass, sTo, MessageText);
                                    // An empty result from the gateway means success; any other
                                    // text goes to the log file.
                                    if (sError.Length > 0) WriteToLogFile(sError); else historic.SentOK = true;
                                }

                                // Save in database
                                remindersDB.Historic.InsertOnSubmit(historic);
                                remindersDB.SubmitChanges();
                            }
                        }
                    }
                } catch (Exception excpt) {
                    // Any exception ends the current pass; the next pass runs after the usual
                    // wait, on a new context, so inserts that failed to save are not tried again.
                    WriteToEventLog("Error inesperado: " + excpt.Message, EventLogEntryType.Error);
                    remindersDB = new RemindersDB(remindersDB.Connection);
                }

                // Esperar 60 segundos hasta la siguiente verificación...
                if (!bStopping) {
                    // Twelve 5000 ms sleeps make the 60-second wait, while a stop request ends it
                    // within about five seconds.
                    for (int i = 1; i <= 12; i++) {
                        System.Threading.Thread.Sleep(5000);
                        if (bStopping) break;
                    }
                }
            }
            bRunning = false;
        }

        /// <summary>
        /// Returns the value stored for a key in the database Settings table, or inserts an empty
        /// row and returns "". Key is the primary key, so Single sees one row.
        /// </summary>
        private string LoadSetting(string sKey) {
            var settings = remindersDB.Settings.Where(setting => setting.Key == sKey);
            if (settings.Count() > 0) return settings.Select(s => s.Value).Single(); else {
                // This Settings is the RemindersDB table entity, not Properties.Settings.
                Settings setting = new Settings() { Key = sKey, Value = "" };
                remindersDB.Settings.InsertOnSubmit(setting);
                remindersDB.SubmitChanges();

                return "";
            }
        }

        /// <summary>
        /// Event log failures are swallowed; the message is always appended to the log file too.
        /// </summary>
        private void WriteToEventLog(string sMessage, EventLogEntryType type) {
            try {
                using (EventLog eventLog = new EventLog() { Source = "Cybeno.SMS.Service" }) {
                    eventLog.WriteEntry(sMessage, type);
                }
            } catch {
                // Do nothing...
            }
            WriteToLogFile(sMessage);
        }

        private void WriteToLogFile(string sMessage) {
            try {
                // Opens in append mode for each message; any failure, including a null path, is
                // ignored.
                StreamWriter log = new StreamWriter(sLogFilePath, true);
                log.WriteLine(sMessage);
                log.Flush();
                log.Close();
            } catch {
                // Do nothing...
            }
        }
    }
}
