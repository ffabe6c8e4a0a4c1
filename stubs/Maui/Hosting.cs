// Stand-in for MAUI Hosting (MauiApp, MauiAppBuilder, UseMauiApp): the built app hands its Application
// to the platform, here the console host, through Services.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Hosting
{
    public sealed class MauiAppBuilder
    {
        internal Func<Application> LagApp;
        public MauiApp Build() => new(LagApp);
    }

    public sealed class MauiApp(Func<Application> lagApp) : IServiceProvider
    {
        public static MauiAppBuilder CreateBuilder() => new();
        public IServiceProvider Services => this;
        public object GetService(Type serviceType) => serviceType == typeof(Application) ? lagApp() : null;
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : Application, new()
        {
            builder.LagApp = () => new TApp();
            return builder;
        }
    }
}
