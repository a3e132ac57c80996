/*
 * Lets the locally stored user change their password. The constructor loads the saved user record
 * through SuporteBLL and fills the login field. When Acesso.TrocarSenha is "S", it also fills in
 * the current password. The button handler normalises and validates the four entries, and only
 * calls Alterar_Senha when every check passes. Alterar_Senha sends the change through DorvaLorDAL,
 * saves the new password locally, clears the flag and replaces the main page with the login
 * screen.
 */
using System;
using LorriLin.Code;
using LorriLin.Code.DAL;
using LorriLin.Code.BLL;
using LorriLin.Code.DTO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmSistemaAlterarSenha : ContentPage
    {
        #region Variaveis

        private SuporteBLL suporte = new SuporteBLL();
        TabelaUsuarioDTO Usuario = new TabelaUsuarioDTO();
        /// <summary>
        /// Login and password from the stored record; both stay empty when the lookup returns null.
        /// </summary>
        string UsuarioGravado = "";
        string SenhaGravada = "";

        #endregion

        #region Construtor

        public frmSistemaAlterarSenha()
        {
            InitializeComponent();
            // A null result leaves every field blank, so the user must type the login and current
            // password.
            Usuario = suporte.Usuario_Consulta("");
            if (Usuario != null)
            {
                UsuarioGravado = Usuario.Login;
                SenhaGravada = Usuario.Senha;
                txtUsuario.Text = UsuarioGravado;
                if (Acesso.TrocarSenha == "S")
                {
                    txtSenhaAtual.Text = SenhaGravada;
                }
            }

        }
        
        protected override void OnAppearing()
        {
            // Records this screen as the active one in the shared clsVG state.
            clsVG.Tela_Ativa = clsVG.Tela_Sistema_Alteracao_de_Senha;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        #endregion

        #region Botão Alterar Senha
        private void BtnAlteraSenha_Click(object sender, EventArgs args)
        {
            // Null entries become empty strings so Trim below cannot throw; the trimmed values are
            // written back into the fields.
            txtSenhaAtual.Text = txtSenhaAtual.Text ?? "";
            txtSenhaNova.Text = txtSenhaNova.Text ?? "";
            txtSenhaNova2.Text = txtSenhaNova2.Text ?? "";
            txtUsuario.Text = txtUsuario.Text ?? "";

            txtSenhaAtual.Text = txtSenhaAtual.Text.Trim();
            txtUsuario.Text = txtUsuario.Text.Trim();
            txtSenhaNova.Text = txtSenhaNova.Text.Trim();
            txtSenhaNova2.Text = txtSenhaNova2.Text.Trim();

            if (txtSenhaAtual.Text == "" || txtUsuario.Text == "")
            {
                lblMensagem.Text = "Informe o usuário e a senha atual";
            }
            else if (txtSenhaNova.Text == "" || txtSenhaNova2.Text == "")
            {
                lblMensagem.Text = "Informe a senha nova e a confirmação";
            }
            else if (txtSenhaNova.Text.Length < 4 || txtSenhaNova.Text.Length > 20)
            {
                lblMensagem.Text = "Informe entre 4 e 20 caracteres";
            }
            else if (txtSenhaNova.Text != txtSenhaNova2.Text)
            {
                lblMensagem.Text = "A senha nova e confirmação estão diferentes";
            }
            else
            {
                Alterar_Senha();
            }
        }
        #endregion

        #region Altera senha

        private void Alterar_Senha()
        {
            // Quotes are stripped after validation, so a typed "ab'cd" (5 characters) is sent and
            // saved as "abcd".
            string atual = txtSenhaAtual.Text.Trim().Replace("'", "");
            string nova = txtSenhaNova.Text.Trim().Replace("'", ""); 
            string resultado = DorvaLorDAL.Muda_Senha_Acesso(atual, nova);
            // An empty string from Muda_Senha_Acesso means success; any other text is shown as the
            // error.
            if (resultado == "")
            {
                // Atualiza Usuário
                suporte.Usuario_Grava(txtUsuario.Text, nova, "N", Acesso.Hash, Acesso.APIMapProvedor, Acesso.APIMapChave);
                Acesso.TrocarSenha = "N";
                Application.Current.MainPage = new frmLogin();
            }
            else
                lblMensagem.Text = resultado;
        }
        #endregion

    }
}
