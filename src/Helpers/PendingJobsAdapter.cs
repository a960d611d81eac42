/*
 * Lists jobs by their Identyfier text in a list view. Tapping a row opens JobProgressActivity,
 * passing the whole job serialized as JSON in the "job" extra. A small Java listener class bridges
 * a C# delegate to Android's click interface.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TalvoLin.Context;
using Java.Security;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TalvoLin.Droid.Helpers
{
    internal class PendingJobsAdapter : BaseAdapter<Job>
    {
        private List<Job> mItems;
        private Android.Content.Context mContext;

        public PendingJobsAdapter(Android.Content.Context context, List<Job> items)
        {
            mItems = items;
            mContext = context;
        }

        public override int Count
        {
            get { return mItems.Count; }
        }

        public override long GetItemId(int position)
        {
            // Uses the job's own Id, so ids stay stable across recycling, unlike a position-based
            // id.
            return mItems[position].Id;
        }
        public override Job this[int position]
        {
            get { return mItems[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;
            if (row == null)
            {
                row = LayoutInflater.From(mContext).Inflate(Resource.Layout.pendingTextView, null, false);

            }

            TextView txtName = row.FindViewById<TextView>(Resource.Id.itemTextView);
            txtName.Text = mItems[position].Identyfier;

            // A new listener is built on each bind and replaces the row's previous one, so a
            // recycled row opens the job at its current position.
            LocalOnclickListener lClick = new LocalOnclickListener();
            lClick.HandleOnClick = () => {

                Intent intent = new Intent(mContext, typeof(Activities.JobProgressActivity));
                // The job is serialized at click time, so edits made to the list item before the
                // tap are included.
                intent.PutExtra("job", JsonConvert.SerializeObject(mItems[position]));
                mContext.StartActivity(intent);

            };

            row.SetOnClickListener(lClick);

            return row;
        }
        /// <summary>
        /// OnClick calls HandleOnClick directly, so the action must be set before the row can be
        /// tapped.
        /// </summary>
        public class LocalOnclickListener : Java.Lang.Object, View.IOnClickListener
        {
            public void OnClick(View v)
            {
                HandleOnClick();
            }

            public Action HandleOnClick { get; set; }
        }
    }
}
