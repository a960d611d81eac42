/*
 * Holds Street, County and Town values together with the full postcode string.
 */
using System.Net.Http;

namespace TalvoLin.Droid.Helpers
{
    public class Postcode
    {
        public string Street { get; set; }

        public string County { get; set; }

        public string Town { get; set; }

        public string PostcodeFull { get; set; }
    }
}
