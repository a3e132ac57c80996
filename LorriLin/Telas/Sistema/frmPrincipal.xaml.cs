using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LorriLin.Code.DTO;
using LorriLin.Code;

namespace LorriLin.Telas.Sistema
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmPrincipal : MasterDetailPage
    {
        public frmPrincipal()
        {
            InitializeComponent();
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;
            if (Code.Acesso.TrocarSenha == "S")
            {
                // Pushed on the Detail's navigation, since this page is in no NavigationPage. Not
                // awaited, so the constructor goes on and refreshes notifications before the push
                // completes.
                Detail.Navigation.PushAsync(new frmSistemaAlterarSenha());
            }
            
            MasterPage.AtualizaNotificacoes();
        }

        void ListView_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as ItensMenuDTO;
            if (item == null)
                return;

            // TargetType must be a Page type with a public parameterless constructor, or the cast
            // or creation throws.
            var page = (Page)System.Activator.CreateInstance(item.TargetType);
            page.Title = item.Title;
            MasterPage.AtualizaNotificacoes();

            Detail = new NavigationPage(page);
            // Closes the side menu after a choice.
            IsPresented = false;            
            
            // Clearing the selection lets the same menu item raise ItemSelected again; the handler
            // returns early on the resulting null selection.
            MasterPage.ListView.SelectedItem = null;
        }
    }
}
