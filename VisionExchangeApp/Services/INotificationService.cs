/*
 * Declares registration, and adding and removing notification requests with a title, subtitle,
 * body and time interval.
 */
namespace VisionExchangeApp.Services
{
	public interface INotificationService
	{
		void Regist();
		void AddRequest(string title, string subTitle, string body, double timeInterval = 1);
		void RemoveRequest();
	}
	
}
