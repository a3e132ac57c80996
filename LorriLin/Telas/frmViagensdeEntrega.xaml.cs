/*
 * Code-behind for a Xamarin.Forms page whose layout comes from build-time compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmViagensdeEntrega : ContentPage
    {
        public frmViagensdeEntrega()
        {
            // Builds the XAML-declared elements; named elements are null before this call.
            InitializeComponent();
        }
    }
}
