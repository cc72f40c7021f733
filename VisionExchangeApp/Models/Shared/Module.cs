/*
 * Registers the services shared by all platforms, using plain or stub implementations where the
 * platform modules use their own.
 */
namespace VisionExchangeApp.Models.Shared
{
    using System.Net.Http;
    using Autofac;
    using VisionExchangeApp.Infrastructures.Websocket;
    using VisionExchangeApp.Models.Services.Configuration;
    using VisionExchangeApp.Models.Services.Discover;
    using VisionExchangeApp.Models.Shared.Infrastructures;
    using VisionExchangeApp.Services.Configuration;
    using VisionExchangeApp.Services.VisionExchangeAPI;

    /// <summary>
    /// Common DI Module.
    /// </summary>
    public class Module : global::Autofac.Module
    {
        /// <inheritdoc/>
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<WebsocketClient>().As<IWebsocketClient>();
            // One plain HttpClientHandler instance is shared by every consumer of
            // HttpMessageHandler, including the single VisionExchangeHttpClient.
            builder.RegisterType<HttpClientHandler>().As<HttpMessageHandler>().SingleInstance();
            builder.RegisterType<VisionExchangeHttpClient>().As<IVisionExchangeHttpClient>().SingleInstance();
            builder.RegisterType<VisionExchangeService>().As<IVisionExchangeService>().SingleInstance();
            builder.RegisterType<ConfigurationService>().As<IConfigurationService>().SingleInstance();
            builder.RegisterType<SettingService>().As<ISettingService>().SingleInstance();
            // This implementation reports NaN for both height and width, so callers must check for
            // NaN before using either value.
            builder.RegisterType<ScreenSizeService>().As<Services.Screen.IScreenSizeService>().SingleInstance();
            base.Load(builder);
        }
    }
}
