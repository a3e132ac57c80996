/*
 * Login screen that fills in any locally stored credentials, checks the typed input and
 * authenticates on a background task while a one-second UI timer polls for the result. TarefaLogin
 * writes its outcome into Retorno and then clears EmExecucao. The timer sees that, and either
 * replaces the main page with frmPrincipal or re-enables the button and shows the message. When
 * the server reports offline, the login still succeeds if the typed user and password equal the
 * stored ones.
 */
using LorriLin;
using LorriLin.Code;
using LorriLin.Code.BLL;
using LorriLin.Code.DTO;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmLogin : ContentPage
    {
        /// <summary>
        /// Handshake flag between the background task and the timer: the timer keeps firing while
        /// it is true.
        /// </summary>
        bool EmExecucao = false;
        SuporteBLL suporte = new SuporteBLL();
        TabelaUsuarioDTO Usuario = new TabelaUsuarioDTO();
        string UsuarioGravado = "";
        string SenhaGravada = "";
        string Retorno = "";
        /// <summary>
        /// Sentinel value of Retorno meaning login succeeded and the main screen should open.
        /// </summary>
        string Chamar_Principal = "Chamar Principal!";
        string Acessando = "Acessando...";
        string Acessar = "Acessar";

        public frmLogin()
        {
            InitializeComponent();

            clsVG.Tela_Ativa = clsVG.Tela_Sistema_Login;

            // When no stored user comes back, the saved fields stay empty, so an offline login can
            // never succeed.
            Usuario = suporte.Usuario_Consulta("");

            if (Usuario != null)
            {
                UsuarioGravado = Usuario.Login;
                SenhaGravada = Usuario.Senha;

                txtUsuario.Text = UsuarioGravado;
                txtSenha.Text = SenhaGravada;
            }
            lblVersao.Text = "Versão " + clsVG.Versao;
            // Any Producao value other than "S", compared case-insensitively, tags the version
            // label as homologation.
            if(clsVG.Producao.ToUpper() != "S")
            {
                lblVersao.Text += " (Homologação)";
            }
            


        }

        private void BtnAcessar_Click(object sender, EventArgs args)
        {
            // Null becomes empty and the fields are trimmed in place, so TarefaLogin later reads
            // the trimmed values.
            txtSenha.Text = txtSenha.Text == null ? "" : txtSenha.Text; 
            txtUsuario.Text = txtUsuario.Text == null ? "" : txtUsuario.Text; 
            txtSenha.Text = txtSenha.Text.Trim();
            txtUsuario.Text = txtUsuario.Text.Trim();

            if (txtSenha.Text == "" || txtUsuario.Text == "")
            {
                lblMensagem.Text = "Informe o usuário e senha";
                return;
            }

            Fazer_Login();
        }

        

        private void Fazer_Login()
        {
            // Hides the store button that an earlier message may have shown.
            BtnAbrirLoja.IsVisible = false;
            clsVG.API_Sincronismo_Em_Execucao = true;
            clsVG.API_Erro_Execucao_Sincronismo = 0;
            Retorno = "";
            try
            {
                acRun.IsRunning = true;
                EmExecucao = true;
                BtnAcessar.Text = Acessando;
                BtnAcessar.IsEnabled = false;

                // Returning EmExecucao from the callback stops the timer once the task has
                // finished.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (!EmExecucao)
                    {
                        acRun.IsRunning = false;
                        clsVG.API_Sincronismo_Em_Execucao = false;
                        if (Retorno == Chamar_Principal)
                        {
                            Retorno = "";
                            Application.Current.MainPage = new LorriLin.Telas.Sistema.frmPrincipal();
                        }
                        else
                        {
                            BtnAcessar.Text = Acessar;
                            BtnAcessar.IsEnabled = true;
                            ExibeMensagem();
                        }
                    }

                    return EmExecucao;
                });

                // Authentication runs off the UI thread so the spinner keeps animating.
                Task.Run(() => {
                    TarefaLogin();
                });

            }
            catch (Exception ex)
            {
                BtnAcessar.Text = Acessar;
                BtnAcessar.IsEnabled = true;
                Retorno = "Erro no procedimento de login: " + ex.Message;
                clsVG.API_Sincronismo_Em_Execucao = false;
            }

            // Retorno was reset above, so this shows the error set by the catch block.
            ExibeMensagem();
        }

        private void ExibeMensagem()
        {
            if (Retorno != "")
            {
                lblMensagem.Text = Retorno;
                // Messages that mention the application name get a button that opens the store.
                if (Retorno.Contains(clsVG.Aplicativo))
                {
                    BtnAbrirLoja.IsVisible = true;
                }
            }
            
        }

        
        [Obsolete]
        private void btnAbriLoja_Click(object sender, EventArgs e)
        {
            LorriLin.Code.clsFuncoes.ChamaroGooglePlay();
        }

        private async void TarefaLogin()
        {
            try
            {
                Autenticacao objAutenticacao = new Autenticacao();

                // An empty result means the server accepted the login; otherwise Retorno holds an
                // error text or clsVG.Offline.
                Retorno = objAutenticacao.Login(txtUsuario.Text, txtSenha.Text);

                if (Retorno == "")
                {
                    Retorno = suporte.Usuario_Valida_Dados_Existentes(txtUsuario.Text, txtSenha.Text);
                }

                if (Retorno == "")
                {
                    // Saves the credentials with the session hash and map settings, then runs the
                    // transfer before the main screen opens.
                    suporte.Usuario_Grava(txtUsuario.Text, txtSenha.Text, "S", Acesso.Hash, Acesso.APIMapProvedor, Acesso.APIMapChave);
                    await suporte.Transferencia_Executa("", false);
                    Retorno = Chamar_Principal;
                }
                else if (Retorno == clsVG.Offline)
                {

                    // For example, stored "ana"/"123" with typed "ana"/"123" passes, while empty
                    // stored values always fail.
                    if (SenhaGravada != "" && UsuarioGravado != "" && txtUsuario.Text == UsuarioGravado && txtSenha.Text == SenhaGravada)
                    {
                        // An offline session has no server hash.
                        Acesso.Hash = "";
                        Acesso.Nome = txtUsuario.Text;
                        Acesso.Senha = SenhaGravada;
                        Acesso.Usuario = txtUsuario.Text;

                        Retorno = Chamar_Principal;
                    }
                    else
                    {
                        Retorno = "Sistema Off-line impossível validar usuário e senha!";
                    }

                    
                }


            }
            catch (Exception ex)
            {
                // Any exception becomes the message that the timer shows.
                Retorno = "Aconteceu um erro: " + ex.Message;
            }

            // Cleared last, so the timer reads the final Retorno.
            EmExecucao = false;


        }
    }
}
