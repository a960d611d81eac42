/*
 * Checks the login screen through Device. Empty, wrong and correct credentials are tried in turn,
 * after permissions are granted by the first tap. A saved session is reused on restart until the
 * user signs out.
 */
using Xunit;

namespace TalvoLin.Tests
{
    public class SignInTests
    {
        [Fact]
        public void EmptyFieldIsRefusedAfterPermissionsAreGranted()
        {
            Assert.Contains("activity: LoginActivity", Device.Start());
            // The first tap only triggers the permission request, so the empty-field toast comes
            // from the second tap.
            Assert.Contains("toast: All permissions are required to continue.", Device.Do("tap button1"));
            Assert.Contains("toast: Username or password is empty", Device.Do("type editText2 driver", "tap button1"));
        }

        [Fact]
        public void WrongPasswordIsRefusedAndTheRightOneOpensTheJobList()
        {
            Device.Start();
            var screen = Device.Do("tap button1", "type editText2 driver", "type editText1 wrong", "tap button1");
            Assert.Contains("toast: Incorrect login details. Please try again", screen);
            screen = Device.Do("type editText1 secret", "tap button1");
            Assert.Contains("activity: MainActivity", screen);
            Assert.Contains("txtNavEmail \"driver@talvolin.example\"", screen);
        }

        [Fact]
        public void SavedSessionSkipsTheFormAndSignOutClearsIt()
        {
            Device.Start();
            Device.SignIn();
            // With fresh set to false, the app restarts without clearing stored data, so the saved
            // session opens the job list directly. After nav_about lands on the login screen, the
            // next restart stays there, showing the session was cleared.
            Assert.Contains("activity: MainActivity", Device.Start(fresh: false));
            Assert.Contains("activity: LoginActivity", Device.Do("menu nav_about"));
            Assert.Contains("activity: LoginActivity", Device.Start(fresh: false));
        }
    }
}
