/*
 * Builds a swipeable carousel of three orientation pages and makes it the app's main page when
 * constructed.
 */
using LorriLin.Telas.Orientacao.ErroGPS;
using LorriLin.Telas.Orientacao.Informacoes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas.Orientacao
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmCarousel : ContentPage
    {

        public frmCarousel()
        {
            InitializeComponent();
            var carouselPage = new CarouselPage();
            // Swipe order follows insertion order, and the first child added is shown first.
            carouselPage.Children.Add(new frmSolucaodeProblemas());
            carouselPage.Children.Add(new frmExplicacaoGPS());
            carouselPage.Children.Add(new frmInformacoesDispositivo());

            // Replacing MainPage drops the previous page stack, so users cannot navigate back to
            // it.
            Application.Current.MainPage = carouselPage;
        }
    }
}
