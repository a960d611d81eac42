using Android.App.Job;
using Android.Content;

namespace TalvoLin.Droid.Helpers
{
    public static class JobSchedulerHelpers
    {
        /// <summary>
        /// A JobInfo builder for the job service T under the given job id.
        /// </summary>
        public static JobInfo.Builder CreateJobBuilderUsingJobId<T>(this Android.Content.Context context, int jobId) where T : JobService
        {
            var component = new ComponentName(context, Java.Lang.Class.FromType(typeof(T)));
            return new JobInfo.Builder(jobId, component);
        }
    }
}
