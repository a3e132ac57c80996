/*
 * Code-behind for a page whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmConferirViagem : ContentPage
    {
        public frmConferirViagem()
        {
            InitializeComponent();
        }
    }
}
