// Stand-in for Plugin.CurrentActivity: the activity the host last created, started or resumed.
using Android.App;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private sealed class CurrentActivityImplementation : ICurrentActivity
        {
            /// <summary>The activity in the foreground.</summary>
            public Activity Activity => Application.ForegroundActivity;
        }
    }
}
