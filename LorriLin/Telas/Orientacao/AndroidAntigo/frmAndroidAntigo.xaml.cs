/*
 * Code-behind for a compiled-XAML Xamarin.Forms page whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas.Orientacao.AndroidAntigo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmAndroidAntigo : ContentPage
    {
        public frmAndroidAntigo()
        {
            // Builds the page from its XAML; it must run before any XAML-defined element is used.
            InitializeComponent();
        }
    }
}
