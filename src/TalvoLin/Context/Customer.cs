namespace TalvoLin.Context
{
    /// <summary>
    /// A customer the signed-in user may start jobs for.
    /// </summary>
    public class Customer
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }
    }
}
