// Stand-in for Xamarin.Forms' FormsAppCompatActivity: loads the app, shows its pages and sends start, sleep and resume.
using System.ComponentModel;
using Android.OS;
using AndroidX.AppCompat.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        private Application _application;
        private Platform _platform;
        private bool _started;
        private bool _startSent;
        private bool _sleeping;

        /// <summary>
        /// Only stored in this stub and never read; Xamarin.Forms inflates these layout resources
        /// for the navigation toolbar and the tab bar.
        /// </summary>
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application;
            Application.SetCurrentApplication(application);
            _platform = new Platform(this, application);
            application.PropertyChanged += OnApplicationPropertyChanged;
            if (application.MainPage != null) _platform.SetPage(application.MainPage);
            if (_started) SendStart();
        }

        private void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage)) _platform.SetPage(_application.MainPage);
        }

        private void SendStart()
        {
            _startSent = true;
            _application.SendStart();
        }

        protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        protected override void OnStart()
        {
            base.OnStart();
            _started = true;
            if (_application == null) return;
            if (!_startSent) SendStart();
            else Resume();
        }

        protected override void OnResume()
        {
            base.OnResume();
            Resume();
        }

        private void Resume()
        {
            if (_application == null || !_sleeping) return;
            _sleeping = false;
            _application.SendResume();
        }

        protected override void OnStop()
        {
            base.OnStop();
            _started = false;
            if (_application == null || !_startSent || _sleeping) return;
            _sleeping = true;
            _application.SendSleep();
        }

        /// <summary>Back goes to the top modal page or the main page first; if none takes it, the activity's.</summary>
        public override void OnBackPressed()
        {
            if (_platform != null && _platform.SendBackButtonPressed()) return;
            base.OnBackPressed();
        }
    }
}
