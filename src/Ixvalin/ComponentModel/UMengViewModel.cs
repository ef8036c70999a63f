using Ixvalin.WebApi;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// The scene's analytics (UMeng through the Android plugin): the analytics events, the sessions, and the profile
    /// of the signed-in user.
    /// </summary>
    public sealed class UMengViewModel : AnalyticsViewModel
    {
        protected override void OnUserStateChanged(PrivateUserData user)
        {
            base.OnUserStateChanged(user);

            if (user != null)
            {
                OnProfileSignIn(user.uuid.ToString());
            }
            else
            {
                OnProfileSignOff();
            }
        }
    }
}
