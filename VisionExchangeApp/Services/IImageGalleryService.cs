/*
 * Declares a contract that opens an image gallery; the sign-in page's folder command calls it.
 */
namespace VisionExchangeApp.Services
{
	public interface IImageGalleryService
	{
		void ShowImageGallery();
	}
}
