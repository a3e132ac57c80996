using LorriLin.Code.Interfaces;
using LorriLin.Droid.DAL;
using LorriLin.Plataforma;
using LorriLin.Telas.Orientacao.AndroidAntigo;
using Plugin.DeviceInfo;
using Xamarin.Forms;

namespace LorriLin.Droid
{
    /// <summary>
    /// The start, where the Android head's MainActivity would stand: it brings up the stand-in
    /// host, registers this head's platform services and loads the app.
    /// </summary>
    public static class MainActivity
    {
        public static void Main()
        {
            OnCreate();
            Host.Terminal();
        }

        /// <summary>
        /// Caminho is registered before the app exists, because App's fields open the database
        /// through ICaminho. A phone before Android 6.0 gets the warning screen instead.
        /// </summary>
        public static App OnCreate()
        {
            Host.Inicia();
            DependencyService.Register<ICaminho, Caminho>();
            DependencyService.Register<IQrCodeScanningService, QrCodeScanningService>();

            App app = null;
            Host.Roda(() =>
            {
                app = new App();
                if (CrossDeviceInfo.Current.VersionNumber.Major < 6)
                {
                    app.MainPage = new frmAndroidAntigo();
                }
            });
            return app;
        }
    }
}
