/*
 * Declares a contract to load camera-roll images and return a file name by index.
 */
namespace VisionExchangeApp.Services
{
	public interface ICamerarollImageService
	{
		void GetCamerarollImage();
		object GetFileName(int index);
	}
}
