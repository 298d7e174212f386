/*
 * Shows the splash layout, then on a pool thread chooses the next screen from the cache. A missing
 * or expired token leads to login; otherwise a cached agent leads to agent home and a cached
 * client to client home, and anything else falls back to login. After a two-second pause it starts
 * that activity and finishes, so Back does not return to the splash.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace VelvaTec.Droid.Activities
{
    [Activity(Label = "Reezo", MainLauncher = true, Theme = "@style/AppTheme.NoActionBar")]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_splash);

            Task.Factory.StartNew(() =>
            {
                Intent intent = null;
                if (Cache.Instance.AuthToken == null || Cache.Instance.AuthToken.Expired)
                {
                    intent = new Intent(this, typeof(LoginActivity));
                }
                else if (Cache.Instance.Agent != null)
                {
                    intent = new Intent(this, typeof(AgentHomeActivity));
                }
                else if (Cache.Instance.Client != null)
                {
                    intent = new Intent(this, typeof(ClientHomeActivity));
                }
                else
                {
                    intent = new Intent(this, typeof(LoginActivity));
                }

                // Sleeping on the pool thread keeps the UI thread free, so the splash layout stays
                // drawn during the pause.
                Thread.Sleep(2000);

                StartActivity(intent);
                Finish();
            });
        }
    }
}
