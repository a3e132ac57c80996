using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LorriLin.Code.BLL;
using LorriLin.Code;
using System.Net.Http;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmLogout : ContentPage
    {
        SuporteBLL suporte = new SuporteBLL();
        public frmLogout()
        {
            InitializeComponent();
            clsVG.Tela_Ativa = clsVG.Tela_Sistema_Logout;

            ExecutaLogOut();
        }
        private async void ExecutaLogOut()
        {
            string retornoTransferencia;
            // An empty Hash means no active session, so the server calls are skipped.
            if (Acesso.Hash != "")
            {
                try
                {
                    retornoTransferencia = "";

                    // Unwrap makes transferencia finish only when the awaited transfer finishes; without it,
                    // the await would end once the async lambda reached its first await. The
                    // server calls run off the UI thread, which stays free while they last.
                    var transferencia = Task.Factory.StartNew(async () =>
                    {
                        suporte.Respostas_Nao_Lidas_Consulta_Servidor_e_Envia_Leitura("");
                        retornoTransferencia = await suporte.Transferencia_Executa("", true);
                    }).Unwrap();
                    await transferencia;

                    Autenticacao autenticacao = new Autenticacao();
                    suporte.Usuario_Grava(Acesso.Usuario, Acesso.Senha, "N", "", "", "");
                    autenticacao.Logout();
                    Application.Current.MainPage = new frmLogin();
                }
                catch (Exception err)
                {
                    // Any failure above leaves MainPage unchanged, keeping this screen shown, and
                    // tells the driver why.
                    System.Console.WriteLine("Erro no logout:" + err.Message);
                    await DisplayAlert("Ops", "Erro no logout:" + err.Message, "OK");
                }
            }
            else
            {
                Application.Current.MainPage = new frmLogin();
            }
        }
    }
}
