// Stand-in for the Android renderers (no Android here): the visible page as text, with the names
// the page's code gives its elements, numbered list rows built from their templates, and the open
// alert.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LorriLin.Plataforma
{
    public static partial class Host
    {
        record LinhaDaLista(object Item, int Grupo, int NoGrupo, Element Conteudo);

        /// <summary>The visible page as text, with the open alert below it.</summary>
        public static string Tela()
        {
            var texto = new StringBuilder();
            Roda(() =>
            {
                AtualizaVisivel();
                if (visivel != null)
                {
                    texto.AppendLine("==== " + visivel.Title + " [" + visivel.GetType().Name + "]");
                    foreach (var linha in Desenha(visivel))
                        texto.AppendLine(linha);
                }
                if (alertas.Count > 0)
                {
                    var alerta = alertas.Peek();
                    texto.AppendLine("+--- " + alerta.Title);
                    texto.AppendLine("| " + alerta.Message);
                    texto.AppendLine("| " + (alerta.Accept != null ? "yes: " + alerta.Accept + "   no: " + alerta.Cancel : "ok: " + alerta.Cancel));
                    texto.AppendLine("+---");
                }
            });
            return texto.ToString();
        }

        static string Nome(Element elemento)
        {
            var campo = visivel?.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).FirstOrDefault(c => c.GetValue(visivel) == elemento);
            return campo?.Name ?? "";
        }

        static Element Acha(string nome)
        {
            var campo = visivel.GetType().GetField(nome, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return (Element)campo?.GetValue(visivel) ?? throw new InvalidOperationException("Nenhum elemento chamado " + nome);
        }

        static IEnumerable<Element> Todos(Element elemento)
        {
            if (elemento is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return elemento;
            foreach (var filho in ((IElementController)elemento).LogicalChildren)
                foreach (var descendente in Todos(filho))
                    yield return descendente;
        }

        static IEnumerable<LinhaDaLista> Linhas(Element lista)
        {
            IEnumerable fonte;
            DataTemplate modelo, cabecalho;
            bool agrupada;
            if (lista is ListView listView)
            {
                (fonte, modelo, cabecalho, agrupada) = (listView.ItemsSource, listView.ItemTemplate, listView.GroupHeaderTemplate, listView.IsGroupingEnabled);
            }
            else
            {
                var colecao = (CollectionView)lista;
                (fonte, modelo, cabecalho, agrupada) = (colecao.ItemsSource, colecao.ItemTemplate, colecao.GroupHeaderTemplate, colecao.IsGrouped);
            }
            if (fonte == null)
                yield break;
            int grupo = 0;
            foreach (var item in fonte)
            {
                if (!agrupada)
                {
                    yield return new LinhaDaLista(item, 0, grupo++, Cria(modelo, item, lista));
                    continue;
                }
                yield return new LinhaDaLista(null, grupo, -1, Cria(cabecalho, item, lista));
                int noGrupo = 0;
                foreach (var filho in (IEnumerable)item)
                    yield return new LinhaDaLista(filho, grupo, noGrupo++, Cria(modelo, filho, lista));
                grupo++;
            }
        }

        static Element Cria(DataTemplate modelo, object item, Element lista)
        {
            if (modelo is DataTemplateSelector seletor)
                modelo = seletor.SelectTemplate(item, lista);
            var conteudo = modelo == null ? new Label { Text = item?.ToString() } : (Element)modelo.CreateContent();
            conteudo.BindingContext = item;
            return conteudo;
        }

        static List<string> Desenha(Element elemento)
        {
            var linhas = new List<string>();
            if (elemento == null || (elemento is VisualElement visual && !visual.IsVisible))
                return linhas;
            switch (elemento)
            {
                case Label rotulo:
                    if (!string.IsNullOrEmpty(rotulo.Text))
                        linhas.Add(rotulo.Text);
                    break;
                case Entry entrada:
                    linhas.Add(Nome(entrada) + " (" + entrada.Placeholder + "): " + (entrada.IsPassword ? new string('*', (entrada.Text ?? "").Length) : entrada.Text));
                    break;
                case SearchBar busca:
                    linhas.Add(Nome(busca) + " (" + busca.Placeholder + "): " + busca.Text);
                    break;
                case Button botao:
                    linhas.Add("[" + botao.Text + "]" + (botao.IsEnabled ? "" : " (desativado)"));
                    break;
                case Picker lista:
                    linhas.Add(Nome(lista) + " (" + lista.Title + "): " + (lista.SelectedIndex >= 0 ? lista.Items[lista.SelectedIndex] : ""));
                    linhas.AddRange(lista.Items.Select((item, i) => "    " + i + ") " + item));
                    break;
                case DatePicker data:
                    // The date is always printed as dd/MM/yyyy, whatever the picker's Format is,
                    // while Android shows it in that Format.
                    linhas.Add(Nome(data) + ": " + data.Date.ToString("dd/MM/yyyy"));
                    break;
                case ActivityIndicator atividade:
                    if (atividade.IsRunning)
                        linhas.Add("(aguarde ...)");
                    break;
                case Image imagem:
                    // Only a file source is printed; an image from a URI or a stream prints
                    // nothing here, though Android draws it.
                    if (imagem.Source is FileImageSource arquivo && !string.IsNullOrEmpty(arquivo.File))
                        linhas.Add("[imagem " + arquivo.File + "]");
                    break;
                case ListView _:
                case CollectionView _:
                    linhas.Add(Nome(elemento) + ":");
                    int numero = 0;
                    foreach (var linha in Linhas(elemento))
                    {
                        var texto = Desenha(linha.Conteudo);
                        if (linha.Item == null)
                            linhas.Add("  == " + string.Join(" ", texto));
                        else
                            linhas.AddRange(texto.Select((t, i) => (i == 0 ? "  " + (numero++) + ") " : "      ") + t));
                    }
                    break;
                case Map mapa:
                    if (mapa.VisibleRegion != null)
                        linhas.Add(string.Format(CultureInfo.InvariantCulture, "Mapa: centro {0:0.######}, {1:0.######} raio {2:0} m", mapa.VisibleRegion.Center.Latitude, mapa.VisibleRegion.Center.Longitude, mapa.VisibleRegion.Radius.Meters));
                    linhas.AddRange(mapa.Pins.Select(p => string.Format(CultureInfo.InvariantCulture, "  pino {0} - {1} ({2:0.######}, {3:0.######})", p.Label, p.Address, p.Position.Latitude, p.Position.Longitude)));
                    break;
                case SignaturePadView assinatura:
                    linhas.Add("Assinatura: " + assinatura.Tracos.Count + " traço(s)");
                    break;
                case TextCell celula:
                    linhas.Add(celula.Text);
                    break;
                case StackLayout pilha when pilha.Orientation == StackOrientation.Horizontal:
                case Grid _:
                    var partes = ((IElementController)elemento).LogicalChildren.Select(Desenha).ToList();
                    if (partes.All(p => p.Count <= 1))
                    {
                        string junto = string.Join(" ", partes.SelectMany(p => p));
                        if (junto != "")
                            linhas.Add(junto);
                    }
                    else
                        linhas.AddRange(partes.SelectMany(p => p));
                    break;
                default:
                    // Any other control prints only what its logical children print, so a control
                    // with a value of its own, such as a Switch or an Editor, shows nothing here
                    // though Android draws it.
                    foreach (var filho in ((IElementController)elemento).LogicalChildren)
                        linhas.AddRange(Desenha(filho));
                    break;
            }
            return linhas;
        }
    }
}
