/*
 * Startup screen that picks whether the app opens the main screen or the login screen. OnAppearing
 * starts a background task that reads the stored user and retries authentication. Two UI timers
 * watch for the result: a 2-second timer waits for EmExecucao to drop and then replaces
 * App.Current.MainPage according to Retorno, and a 20-second timer shows BtnAcessar as a manual
 * way out. The task and the timers share only EmExecucao and Retorno.
 */
using LorriLin.Code;
using LorriLin.Code.BLL;
using LorriLin.Code.DTO;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmCarregandoSistema : ContentPage
    {
        private bool                        EmExecucao       = false;
        /// <summary>
        /// Keeps the 20-second timer alive; it is cleared when that timer fires or when the page
        /// disappears, whichever comes first.
        /// </summary>
        private bool                        TimerSecundario;
        private SuporteBLL                  suporte          = new SuporteBLL();
        private TabelaUsuarioDTO            Usuario          = new TabelaUsuarioDTO();
        /// <summary>
        /// Outcome of the loading task: empty while pending, one of the two marker strings below to
        /// pick the next screen, or any other text as an error message to show.
        /// </summary>
        private string                      Retorno          = "";
        private string                      Chamar_Login     = "Tela de Login!";
        private string                      Chamar_Principal = "Tela de Principal!";

        public frmCarregandoSistema()
        {
            InitializeComponent();

            lblVersao.Text = "Versão " + clsVG.Versao;

            // Any Producao value other than "S", in any letter case, adds the homologation suffix
            // to the version label.
            if (clsVG.Producao.ToUpper() != "S")
            {
                lblVersao.Text = lblVersao.Text + " (Homologação)";
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Retorno = "";

            try
            {
                acRun.IsRunning = true;
                EmExecucao = true;
                TimerSecundario = true;

                // Abre o botão de cancelar, caso o sistema fique enrolado.

                Device.StartTimer(TimeSpan.FromSeconds(20), () =>
                {
                    if (TimerSecundario == true)
                    {
                        TimerSecundario = false;
                        BtnAcessar.IsVisible = true;
                    }

                    // Returning false stops the timer, so the button is revealed at most once.
                    return TimerSecundario;
                });




                // Verifica se a tarefa de carregamento já foi terminada.

                Device.StartTimer(TimeSpan.FromSeconds(2), () =>
                {
                    // Nothing happens while the task still runs; returning EmExecucao keeps this
                    // timer ticking until then and stops it on the first tick after.
                    if (EmExecucao == false)
                    {
                        acRun.IsRunning = false;

                        clsVG.API_Sincronismo_Em_Execucao = false;

                        if (Retorno == Chamar_Principal)
                        {
                            Retorno = "";

                            App.Current.MainPage = new Sistema.frmPrincipal();
                        }
                        else
                        if (Retorno == Chamar_Login)
                        {
                            Retorno = "";

                            App.Current.MainPage = new frmLogin();
                        }
                        else
                        if (Retorno != "")
                        {
                            // Any other non-empty Retorno is error text, so the page stays where
                            // it is and shows it in red with the button.
                            ExibeMensagem();
                        }
                    }

                    return EmExecucao;
                });




                // Inicia a tarefa de carregamento

                Task task = Task.Run(() =>
                {
                    TarefaCarregamento();
                });
            }
            catch (Exception ex)
            {
                Retorno = "Erro no procedimento de login: " + ex.Message;
            }


            // This shows a message only if starting the timers or the task threw.
            ExibeMensagem();
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Makes the 20-second timer stop on its next tick without revealing the button.
            TimerSecundario = false;
        }


        private void ExibeMensagem()
        {
            if (Retorno != "")
            {
                lblMensagem.Text = Retorno;
                lblMensagem.TextColor = Color.Red;

                BtnAcessar.IsVisible = true;
            }
        }


        private void TarefaCarregamento()
        {
            // Variáveis

            Autenticacao auth = new Autenticacao();
            string Rtn = "";


            // Processo

            try
            {
                Usuario = suporte.Usuario_Consulta("");

                // With no stored user, the login screen is the only option.
                if (Usuario == null)
                {
                    Retorno = Chamar_Login;

                    EmExecucao = false;

                    return;
                }

                // Only a user whose Logado is "S" is authenticated again; any other value goes
                // straight to login.
                if (Usuario.Logado == "S")
                {
                    Rtn = "";

                    Usuario.Hash = Usuario.Hash ?? "";
                    if (Usuario.Hash != "")
                    {
                        // An empty result means the stored hash was accepted; a non-empty
                        // result falls back to the saved login and password.
                        Rtn = auth.Login(Usuario.Hash, clsVG.validacaoHash);
                    }

                    // An empty stored hash was never validated, so it also falls back to the
                    // saved login and password.
                    if (Rtn == "" && Usuario.Hash != "")
                    {
                        Acesso.Senha = Usuario.Senha;
                        Acesso.Usuario = Usuario.Login;
                    }
                    else
                    {
                        Rtn = auth.Login(Usuario.Login, Usuario.Senha);
                    }


                    // An empty result and the clsVG.Offline marker both open the main screen; any
                    // other result counts as a failed login.
                    if ((Rtn == "") || (Rtn == clsVG.Offline))
                    {
                        // When offline, Acesso is filled from the stored record with an empty
                        // Hash, so a later BtnAcessar click picks the login screen.
                        if (Rtn == clsVG.Offline)
                        {
                            Acesso.Hash = "";
                            Acesso.Nome = Usuario.Login;
                            Acesso.Senha = Usuario.Senha;
                            Acesso.Usuario = Usuario.Login;

                            Acesso.APIMapChave = Usuario.APIMapChave ?? "";
                            Acesso.APIMapProvedor = Usuario.APIMapProvedor ?? "";
                        }

                        Retorno = Chamar_Principal;
                    }
                    else
                    {
                        Retorno = Chamar_Login;
                    }
                }
                else
                {
                    Retorno = Chamar_Login;
                }
            }
            catch (Exception ex)
            {
                Retorno = "Aconteceu um erro: " + ex.Message;
            }


            // This is cleared after Retorno is set, so the polling timer never sees a finished
            // task without its outcome; caught exceptions also reach this line.
            EmExecucao = false;
        }

        private void BtnAcessar_Click(object sender, EventArgs e)
        {
            // An empty Acesso.Hash, as the offline path sets it, leads to login; otherwise the
            // main screen opens.
            if (Acesso.Hash == "")
            {
                App.Current.MainPage = new frmLogin();
            }
            else
            {
                App.Current.MainPage = new Sistema.frmPrincipal();
            }
        }
    }
}
