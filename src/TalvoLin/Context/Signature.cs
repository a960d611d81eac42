/*
 * A signature record with its stored Endpoint, a Name, a SignatureType and a Synced flag.
 */
using TalvoLin.Droid.Helpers;
using System;

namespace TalvoLin.Context
{
    public class Signature
    {
        public int Id { get; set; }

        public string Endpoint { get; set; }

        public string Name { get; set; }

        public SignatureType Type { get; set; }

        public bool Synced { get; set; }
    }
}
