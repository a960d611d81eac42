namespace TalvoLin.Droid.Helpers
{
    /// <summary>
    /// Answer to the token request; userdata is the JSON of UserDataResponse, stored as it is.
    /// </summary>
    public class LoginResponse
    {
        public string access_token { get; set; }

        public string userdata { get; set; }
    }
}
