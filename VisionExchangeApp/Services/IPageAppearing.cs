/*
 * Declares an event-handler-shaped callback that runs when a page appears.
 */
using System;

namespace VisionExchangeApp.Services
{
	public interface IPageAppearing
	{
		void OnAppear(object sender, EventArgs e);
	}
}
