using Xunit;

namespace TalvoLin.Tests
{
    public class SignInTests
    {
        [Fact]
        public void EmptyFieldIsRefusedAfterPermissionsAreGranted()
        {
            Assert.Contains("activity: LoginActivity", Device.Start());
            Assert.Contains("toast: All permissions are required to continue.", Device.Do("tap button1"));
            Assert.Contains("toast: Username or password is empty", Device.Do("type editText2 driver", "tap button1"));
        }
    }
}
