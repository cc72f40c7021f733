/*
 * Registers the Android implementations of the app's services in an Autofac container. Types
 * registered with SingleInstance share one object for the container's lifetime, while the rest get
 * a fresh object on every resolve, so those services keep no state between users.
 */
namespace VisionExchangeApp.Models.Droid
{
    using System.Net.Http;
    using Autofac;
    using VisionExchangeApp.Infrastractures.Rtp;
    using VisionExchangeApp.Infrastructures.Codec;
    using VisionExchangeApp.Infrastructures.Environment;
    using VisionExchangeApp.Infrastructures.FileSystem;
    using VisionExchangeApp.Infrastructures.Websocket;
    using VisionExchangeApp.Models.Services.Configuration;
    using VisionExchangeApp.Models.Services.Discover;
    using VisionExchangeApp.Services.Configuration;
    using VisionExchangeApp.Services.Network;
    using VisionExchangeApp.Services.Platform;
    using VisionExchangeApp.Services.VisionExchangeAPI;

    /// <summary>
    /// Android DI Module.
    /// </summary>
    public class Module : global::Autofac.Module
    {
        /// <inheritdoc/>
        protected override void Load(ContainerBuilder builder)
        {
            // No lifetime is given, so Autofac's default applies: each resolve of IFileSystem, and
            // of the next four registrations, builds a new instance.
            builder.RegisterType<FileSystem>().As<IFileSystem>();
            builder.RegisterType<WebsocketClient>().As<IWebsocketClient>();
            builder.RegisterType<ScreenEncoder>().As<IScreenEncoder>();
            builder.RegisterType<SpeakerEncoder>().As<ISpeakerEncoder>();
            builder.RegisterType<RtpTransmitter>().As<IRtpTransmitter>();
            builder.RegisterType<NetworkService>().As<INetworkService>().SingleInstance();
            builder.RegisterType<PlatformService>().As<Models.Services.Platform.IPlatformService>();
            builder.RegisterType<DiscoverService>().As<IDiscoverService>().SingleInstance();
            builder.RegisterType<ConfigurationService>().As<IConfigurationService>().SingleInstance();
            builder.RegisterType<SettingService>().As<ISettingService>().SingleInstance();
            // Any component that asks for an HttpMessageHandler gets this single handler. If the
            // shared module, which maps HttpClientHandler to the same service, is registered in
            // the same container, Autofac resolves whichever registration was added last.
            builder.RegisterType<SslValidationHttpClientHandler>().As<HttpMessageHandler>().SingleInstance();
            builder.RegisterType<VisionExchangeService>().As<IVisionExchangeService>().SingleInstance();
            builder.RegisterType<Environment>().As<Models.Infrastructures.Environment.IEnvironment>();
        }
    }
}
