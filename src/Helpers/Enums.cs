/*
 * Shared values for job lifecycle, signer type and image stage.
 */
namespace TalvoLin.Droid.Helpers
{
    public enum JobStatus
    {
        New, InTransit, Completed, Canceled
    }

    public enum SignatureType
    {
        Customer, User
    }

    public enum ImgState
    {
        Start, During, Finish
    }
}
