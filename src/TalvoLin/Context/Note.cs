using System;

namespace TalvoLin.Context
{
    /// <summary>
    /// A note the driver added to a job.
    /// </summary>
    public class Note
    {
        public int Id { get; set; }

        public string Text { get; set; }

        public DateTime CreatedAt { get; set; }
    }
}
