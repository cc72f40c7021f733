// Stand-in for Plugin.CurrentActivity: the activity the host last created, started or resumed.
using Android.App;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private sealed class CurrentActivityImplementation : ICurrentActivity
        {
            private Activity _activity;

            /// <summary>Set explicitly, else the activity in the foreground.</summary>
            public Activity Activity
            {
                get => _activity ?? Application.ForegroundActivity;
                set => _activity = value;
            }
        }
    }
}
