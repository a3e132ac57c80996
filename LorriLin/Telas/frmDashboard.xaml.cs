/*
 * Code-behind for a page that only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmDashboard : ContentPage
    {
        public frmDashboard()
        {
            InitializeComponent();
        }
    }
}
