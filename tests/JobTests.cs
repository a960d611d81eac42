/*
 * Drives the app's job screens through the Device helper, then checks both the returned screen
 * text and the jobs the fleet API stored, read back with Device.Jobs. Most tests start from
 * OpenNewJob, which leaves the newest job's progress screen open. Each test then applies Device.Do
 * steps to that screen. The abort test also reads the local DatabaseService queue to see which
 * entries survive.
 */
using System.Linq;
using Xunit;

namespace TalvoLin.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Starts the app, signs in with the default account, creates a job and opens the last row
        /// of the pending list. The Contains check makes sure NewJob landed on the list before that
        /// row is tapped. Returns the opened job's screen text.
        /// </summary>
        static string OpenNewJob()
        {
            Device.Start();
            Device.SignIn();
            var list = Device.NewJob();
            Assert.Contains("lstPendingJobs", list);
            return Device.Do(Device.LastJobRow());
        }

        [Fact]
        public void NewJobIsListedAndOpensWithItsDetails()
        {
            var screen = OpenNewJob();
            Assert.Contains("activity: JobProgressActivity", screen);
            Assert.Contains("txtCustomer \"Eastgate Leasing\"", screen);
            Assert.Contains("txtStart \"5 Park Row, Leeds\"", screen);
            Assert.Contains("txtFinish \"10 Oxford Road, Manchester\"", screen);
            Assert.Contains("txtMileage \"12000\"", screen);
            // The registration is read from the stored job rather than the screen, so this checks
            // what was sent, not only what was displayed.
            Assert.Equal("AB12 CDE", (string)Device.Jobs().Last()["Vehicle"]["CarReg"]);
        }

        [Fact]
        public void NewJobNeedsCustomersEveryFieldAndAKnownPostcode()
        {
            Device.Start();
            // The newdriver account is used because, as the toast shows, it has no customers, so
            // the new-job menu is refused before the form opens.
            Device.SignIn("newdriver");
            Assert.Contains("toast: Customers are not setup", Device.Do("menu nav_newJob"));
            Device.Start();
            Device.SignIn();
            // Signing in again with the default account reaches the form. Tapping start with
            // nothing entered trips the required-field check. The unknown postcode is then looked
            // up on that same form.
            Assert.Contains("toast: All fields are required", Device.Do("menu nav_newJob", "tap btnStart"));
            Assert.Contains("toast: Postcode not found", Device.Do("type txtStartPostcode ZZ9 9ZZ", "tap btnStartAddress"));
        }

        [Fact]
        public void EmptyNoteIsSentAsNa()
        {
            OpenNewJob();
            // Saving without typing anything stores the note text as n/a, read back from the first
            // note of the last job.
            Assert.Contains("toast: Job Updated", Device.Do("tap btnNote", "tap btnSave"));
            Assert.Equal("n/a", (string)Device.Jobs().Last()["Notes"][0]["Text"]);
        }

        [Fact]
        public void AbortNeedsANoteThenCancelsTheJobAndDropsOnlyItsQueuedEntries()
        {
            Device.Start();
            Device.SignIn();
            Device.NewJob();
            Device.NewJob();
            // Two jobs are created so the aborted job's queued entry can be told apart from
            // another job's entry. The second-to-last job is kept and the last one is aborted.
            var jobs = Device.Jobs();
            int other = (int)jobs[jobs.Count - 2]["Id"], aborted = (int)jobs.Last()["Id"];
            // The aborted job's entry is queued first, so its local id differs from its job id.
            Device.QueueSignature(Device.LastJobRow());
            Device.QueueSignature(Device.LastJobRow(1));
            Device.Do(Device.LastJobRow());
            // The first save, with an empty note, is refused. Only after a note is typed does the
            // abort reach the completion screen.
            Assert.Contains("toast: Notes are required.", Device.Do("tap btnAbort", "tap btnSave"));
            Assert.Contains("activity: JobCompleteActivity", Device.Do("type txtNote flat tyre", "tap btnSave"));
            Assert.Equal(3, (int)Device.Jobs().Last()["Status"]);
            // Only the aborted job's entry must be gone from the local queue, while the other
            // job's entry must remain.
            var entries = new TalvoLin.Droid.Helpers.DatabaseService().GetEntries();
            Assert.DoesNotContain(entries, e => e.SyncedId == aborted);
            Assert.Contains(entries, e => e.SyncedId == other);
            Assert.Contains("activity: MainActivity", Device.Do("tap btnContinue"));
        }

        [Fact]
        public void CompleteSendsTheFuelLevelAndAsksForAfterImages()
        {
            OpenNewJob();
            // Confirming the dialog opens the fuel screen. Each seek returns the label shown for
            // that position: for example, position 40 reads 50% and position 1 reads 25%.
            Device.Do("tap btnComplete", "dialog Yes");
            Assert.Contains("\"Fuel level is 50%\"", Device.Do("seek sbFuel 40"));
            Assert.Contains("\"Fuel level is 100%\"", Device.Do("seek sbFuel 76"));
            Assert.Contains("\"Fuel level is 0%\"", Device.Do("seek sbFuel 0"));
            Assert.Contains("\"Fuel level is 25%\"", Device.Do("seek sbFuel 1"));
            Assert.Contains("activity: StartJobImagesActivity", Device.Do("check cbFuelAdded", "tap btnNote"));
            // The last seek was position 1, so FinishFuelLevel is expected as 0.25, matching the
            // 25% label. Ticking cbFuelAdded sets WasFuelAdded.
            var job = Device.Jobs().Last();
            Assert.Equal(2, (int)job["Status"]);
            Assert.Equal(0.25m, (decimal)job["FinishFuelLevel"]);
            Assert.True((bool)job["WasFuelAdded"]);
        }

        [Fact]
        public void BackFromAJobReturnsToTheList()
        {
            OpenNewJob();
            Assert.Contains("activity: MainActivity", Device.Do("back"));
        }

        [Fact]
        public void BackWithARefusedTokenSignsOut()
        {
            OpenNewJob();
            // Storing a token the server refuses makes back navigation sign out, so the login
            // screen returns and GetUserData yields null.
            TalvoLin.Droid.Helpers.LocalData.AddData("token", "expired");
            Assert.Contains("activity: LoginActivity", Device.Do("back"));
            Assert.Null(TalvoLin.Droid.Helpers.LocalData.GetUserData());
        }
    }
}
