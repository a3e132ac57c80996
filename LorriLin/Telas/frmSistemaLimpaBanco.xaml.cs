/*
 * Screen that wipes the local database after several guards pass: a password was typed, the
 * session is online (non-empty hash), the trimmed input equals the stored session password, and no
 * transfers are pending. When all pass, it clears the database, logs out, writes the same user
 * credentials back through SuporteBLL and shows the login page. Every outcome and any exception is
 * reported in lblMensagem.
 */
using LorriLin.Code;
using LorriLin.Code.BLL;
using LorriLin.Code.DAL;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmSistemaLimpaBanco : ContentPage
    {
        public frmSistemaLimpaBanco()
        {
            InitializeComponent();

            this.BtnLimpar.Clicked += this.BtnLimpar_Click;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Records this page as the active screen in shared global state each time it is shown.
            clsVG.Tela_Ativa = clsVG.Tela_Motorista_Limpa_Banco;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

        }

        private void BtnLimpar_Click(object sender, EventArgs args)
        {
            try
            {

                // Checked before Trim because calling Trim on null would throw; blank or
                // whitespace-only input is caught later, after trimming.
                if (this.txtSenha.Text == null)
                {
                    this.lblMensagem.Text = "Informe a senha para validar!";
                }
                else
                {
                    this.txtSenha.Text = this.txtSenha.Text.Trim();
                    // An empty hash is treated as an offline session, so the wipe is refused
                    // before the password is compared.
                    if (Acesso.Hash == "")
                    {
                        this.lblMensagem.Text = "Este procedimento só pode ser feito on-line!";
                    }
                    else if (this.txtSenha.Text == "")
                    {
                        this.lblMensagem.Text = "Informe a senha para limpar!";
                    }
                    else
                    {
                        if (this.txtSenha.Text != Acesso.Senha)
                        {
                            this.lblMensagem.Text = "A senha informada está incorreta";
                        }
                        else
                        {
                            SuporteBLL objSB = new SuporteBLL();
                            // The wipe runs only when this count is exactly zero; for example, 3
                            // gives "Existe(m) 3 transferência(s) pendentes…".
                            int Qtd = objSB.Transferencia_Pendente_Quantidade(true);
                            if (Qtd == 0)
                            {
                                // Captured before the wipe and logout, then passed to
                                // Usuario_Grava afterwards.
                                string vUsuario = Acesso.Usuario;
                                string vSenha = Acesso.Senha;

                                Autenticacao objA = new Autenticacao();
                                BancoDAL objBD = new BancoDAL();
                                objBD.Limpa_Banco();
                                objA.Logout();
                                objSB.Usuario_Grava(vUsuario, vSenha, "N", "", "", "");

                                Application.Current.MainPage=new frmLogin();
                            } else
                            {
                                this.lblMensagem.Text = "Existe(m) " +
                                                         Qtd.ToString() +
                                                         " transferência(s) pendentes. Atualize ou apague da fila de transferência antes de executar esse procedimento!";
                            }

                        }
                    }

                    

                }

            }
            catch (Exception exception)
            {
                // Steps that finished before the exception are not undone, so the database may
                // already be cleared when this message shows.
                this.lblMensagem.Text = "Ocorreu um erro, erro: " + exception.Message;
            }
        }
    }
}
