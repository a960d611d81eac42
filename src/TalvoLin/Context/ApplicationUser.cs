namespace TalvoLin.Context
{
    /// <summary>
    /// The driver a job belongs to.
    /// </summary>
    public class ApplicationUser
    {
        public string Id { get; set; }

        public string UserName { get; set; }

        public string Email { get; set; }
    }
}
