using Android.Content;
using Plugin.CurrentActivity;

namespace VisionExchangeApp.Services
{
    /// <summary>
    /// Opens the phone's image gallery; MainActivity answers its result with a
    /// SelectedImageMessage.
    /// </summary>
    public class ImageGalleryService : IImageGalleryService
    {
        internal const int GalleryRequestCode = 11;

        public void ShowImageGallery()
        {
            var intent = new Intent(Intent.ActionPick);
            intent.SetType("image/*");
            CrossCurrentActivity.Current.Activity.StartActivityForResult(intent, GalleryRequestCode);
        }
    }
}
