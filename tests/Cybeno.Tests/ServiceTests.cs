/*
 * Drives the service end to end: each test builds a fresh site with one template, two reminders
 * and appointment 1 due soon, runs one or two passes, then checks the gateway's outbox, the
 * Historic and Settings tables and the log. A pass is recognised by polling for its visible
 * effect, not by waiting a fixed time.
 */
using System;
using System.Linq;
using Xunit;

namespace Cybeno.Tests {
    public class ServiceTests {
        static readonly DateTime Now = DateTime.Now;
        /// <summary>
        /// Two hours past the current whole hour: at 14:37 this gives 16:00, between one and two
        /// hours ahead, so within reminder 1's 3-hour window and not yet past.
        /// </summary>
        static readonly DateTime Soon = Now.Date.AddHours(Now.Hour + 2);

        static ReminderSite NewSite() {
            ReminderSite site = new ReminderSite();
            site.Exec("INSERT INTO Templates VALUES (1, 'Cita el $DIA$ a las $HORA$')");
            // Reminder 1: 3 h before; reminder 2: 1 day before.
            site.Exec("INSERT INTO Reminders VALUES (1, 0, 3, 0), (2, 1, 0, 0)");
            // The spaces around the numbers and the ';' are expected to be dropped: outbox and
            // Historic show 600111222;600333444.
            site.AddAppointment(1, " 600111222 ; 600333444", 1, null, Soon, 1);
            return site;
        }

        [Fact]
        public void SendsEachDueReminderOnceAndStops() {
            using (ReminderSite site = NewSite()) {
                // Appointment 2 uses template 0 with its own text; 3 is three days away with a
                // one-day reminder, so not yet due; 4 is already five minutes past; 5 has only
                // spaces as recipient. Only 1 and 2 are expected out.
                site.AddAppointment(2, "600555666", 0, "Mensaje propio", Soon, 1);
                site.AddAppointment(3, "600777888", 1, null, Soon.AddDays(3), 2);
                site.AddAppointment(4, "600999000", 1, null, DateTime.Now.AddMinutes(-5), 1);
                site.AddAppointment(5, "  ", 1, null, Soon, 1);
                site.Exec("INSERT INTO Settings VALUES ('SERVICEURL', @p0), ('SERVICEMOBILE', 'cybeno'), ('SERVICEPASS', 'secreto')", site.GatewayURL);

                site.RunPass(() => site.Outbox().Length >= 2);

                string text = "Cita el " + Soon.ToShortDateString() + " a las " + Soon.ToShortTimeString();
                Assert.Equal(new[] { "600111222;600333444\t" + text, "600555666\tMensaje propio" }, site.Outbox());
                Assert.Equal(new[] { "1 600111222;600333444 " + text + " True", "2 600555666 Mensaje propio True" },
                    site.Rows("SELECT AppointmentID, SentTo, Message, SentOK FROM Historic ORDER BY AppointmentID").Select(r => string.Join(" ", r)));

                // A second start sends only what has become due since.
                site.AddAppointment(6, "600123123", 0, "Otra cita", Soon, 1);
                site.RunPass(() => site.Outbox().Length >= 3);

                Assert.Equal("600123123\tOtra cita", site.Outbox().Last());
                // Appointments 1 and 2 already have Historic rows, so exactly three lines and
                // three rows show nothing was sent twice.
                Assert.Equal(3, site.Outbox().Length);
                Assert.Equal(3, site.Rows("SELECT * FROM Historic").Count);
            }
        }

        [Fact]
        public void FailedSendsAreRecordedAndRetried() {
            using (ReminderSite site = NewSite()) {
                // With no Settings rows at all the service logs the configuration as invalid.
                site.RunPass(() => site.Log().Contains("Parámetros de configuración de Cybeno SMS inválidos"));

                // The service then adds the three keys with empty values, which join as the key
                // and a trailing space.
                Assert.Equal(new[] { "SERVICEMOBILE ", "SERVICEPASS ", "SERVICEURL " },
                    site.Rows("SELECT [Key], Value FROM Settings ORDER BY [Key]").Select(r => string.Join(" ", r)));
                // The send that could not happen is still recorded, with SentOK false.
                Assert.Equal(new[] { "False" }, site.Rows("SELECT SentOK FROM Historic").Select(r => r[0].ToString()));

                // The URL and login become right but the password is 'otra', so the gateway
                // refuses the login.
                site.Exec("UPDATE Settings SET Value = CASE [Key] WHEN 'SERVICEURL' THEN @p0 WHEN 'SERVICEMOBILE' THEN 'cybeno' ELSE 'otra' END", site.GatewayURL);
                site.RunPass(() => site.Log().Contains("ERROR: wrong login or password"));

                Assert.Empty(site.Outbox());
                // A second False row shows the same reminder was tried again on the next start
                // rather than skipped after its first failure.
                Assert.Equal(new[] { "False", "False" }, site.Rows("SELECT SentOK FROM Historic").Select(r => r[0].ToString()));
            }
        }

        [Fact]
        public void SettingsChangedWhileRunningAreUsedOnTheNextPass() {
            using (ReminderSite site = NewSite()) {
                site.Exec("INSERT INTO Settings VALUES ('SERVICEURL', @p0), ('SERVICEMOBILE', 'cybeno'), ('SERVICEPASS', 'otra')", site.GatewayURL);
                // The password is corrected while the service runs, so the next pass must pick it
                // up without a restart; Historic then holds the failed try and the successful one
                // in that order.
                site.RunPass(() => site.Log().Contains("ERROR: wrong login or password"),
                    () => site.Exec("UPDATE Settings SET Value = 'secreto' WHERE [Key] = 'SERVICEPASS'"), () => site.Outbox().Length > 0);

                Assert.Equal(new[] { "False", "True" }, site.Rows("SELECT SentOK FROM Historic ORDER BY Date").Select(r => r[0].ToString()));
            }
        }

        [Fact]
        public void ChangesThatFailedToSaveAreNotTriedAgain() {
            using (ReminderSite site = NewSite()) {
                // The database refuses new rows for one pass, as when another program holds it.
                site.Exec("CREATE TRIGGER Ocupada BEFORE INSERT ON Settings BEGIN SELECT RAISE(ABORT, 'database is locked'); END");
                // While the trigger stands, the service's insert of the missing Settings keys
                // fails and is logged as unexpected; once it is dropped, the next pass still finds
                // the settings missing and logs them invalid.
                site.RunPass(() => site.Log().Contains("Error inesperado"),
                    () => site.Exec("DROP TRIGGER Ocupada"), () => site.Log().Contains("Parámetros de configuración de Cybeno SMS inválidos"));

                // Three rows, not six: the inserts refused in the first pass were dropped, not
                // replayed alongside the second pass's.
                Assert.Equal(3, site.Rows("SELECT * FROM Settings").Count);
                // One Historic row: the first pass's unsaved record of its failed send was not
                // written later either.
                Assert.Equal(new[] { "False" }, site.Rows("SELECT SentOK FROM Historic").Select(r => r[0].ToString()));
            }
        }
    }
}
