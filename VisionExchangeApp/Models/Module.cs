/*
 * Registers ScreenMirroringService with Autofac as IScreenMirroringService, so the container hands
 * out one shared instance.
 */
using Autofac;
using VisionExchangeApp.Models.Services.Mirroring;

namespace VisionExchangeApp.Models {
	public class Module : Autofac.Module {
		protected override void Load(ContainerBuilder builder) {
			builder.RegisterType<ScreenMirroringService>().As<IScreenMirroringService>().SingleInstance();

			base.Load(builder);
		}
	}
}
