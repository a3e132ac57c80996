/*
 * Data shapes exchanged with a remote API and stored in a local SQLite database. Callers build
 * request shapes such as LoginPostDTO and RunDTO, which wraps APIDTO, and many classes carry a
 * ret/msg pair next to their data fields. Only the five classes marked with SQLite.Table map to
 * local tables through SQLite-net attributes; the rest are plain property bags. Many counts, ids
 * and coordinates are kept as strings, so the same value can be an int in one class and a string
 * in another.
 */
using System;
using SQLite;

namespace LorriLin.Code.DTO
{
    /// <summary>
    /// ret and msg follow the status and message pair repeated across this file; property names are
    /// used as they stand, so renaming one changes the name any name-based mapping sees.
    /// </summary>
    public class ConsultaEndPoint
    {
        public string ret { get; set; }
        public string msg { get; set; }
        public string uchaveAcesso { get; set; }
        public string EndPoint { get; set; }
    }
    /// <summary>
    /// Session data for a logged-in user with no SQLite attributes, so it is not a local table;
    /// TabelaUsuarioDTO is stored and shares the map provider and key fields and a hash field with
    /// it.
    /// </summary>
    public class LoginTableDTO
    {

        public string usuario { get; set; }
        public string hash { get; set; }
        public string nome { get; set; }
        public string conta { get; set; }
        public string tipo { get; set; }
        public string scdconta { get; set; }
        public string smiddleapi { get; set; }
        public string smodelotrabalho { get; set; }
        public string strocasenha { get; set; }

        public string idusuario { get; set; }
        public string idusuariopai { get; set; }
        public string Sistema { get; set; }
        public string Driver { get; set; }
        public string host { get; set; }
        public string path { get; set; }
        public string APIMapProvedor { get; set; }
        public string APIMapChave { get; set; }


    }
    /// <summary>
    /// table is typed object, so the compiler checks nothing about its contents; callers must test
    /// or cast its runtime type before reading it.
    /// </summary>
    public class ApiRetornoDTO
    {

        public string Erro_execucao { get; set; }
        public Object table { get; set; }
    }

    public class ApiRetornoPadraoDTO
    {
        public string ret { get; set; }
        public string msg { get; set; }

    }
    public class LoginPostDTO
    {
        public string usuario { get; set; }
        public string senha { get; set; }
        public string sistema { get; set; }
        public string serial { get; set; }
    }
    /// <summary>
    /// parametros is typed object, so any shape compiles, and a mismatch with what the procedure
    /// expects shows up only at run time.
    /// </summary>
    public class APIDTO
    {
        public string procedimento { get; set; }
        public Object parametros { get; set; }

    }
    /// <summary>
    /// Pairs a session hash with one APIDTO, nesting the procedure call one level below the hash.
    /// </summary>
    public class RunDTO
    {
        public string hash { get; set; }
        public APIDTO api { get; set; }

    }
    public class RetornoOcorrenciaDTO
    {
        public string ret { get; set; }
        public string msg { get; set; }
        public string idocorrencia { get; set; }
    }
    /// <summary>
    /// Quantities and money values are strings here, so sums or comparisons need parsing first; id
    /// is the only int field.
    /// </summary>
    public class ViewExtratoMotoristaSintetico
    {

        public string ret { get; set; }
        public string msg { get; set; }
        public int id { get; set; }
        public string Documento { get; set; }
        public string Tipo { get; set; }
        public string Quantidade { get; set; }
        public string Valor { get; set; }
        public string ValorTotal { get; set; }        
        public string ProximaFuncao { get; set; }
        public string ValorTotalExtrato { get; set; }
        public string QuantidadeTotal { get; set; }

    }

    /// <summary>
    /// Reduced form of ViewExtratoMotoristaSintetico carrying only the status pair, a quantity, the
    /// total and ProximaFuncao, all as strings.
    /// </summary>
    public class ViewExtratoMotoristaSinteticoData
    {
        public string ret { get; set; }
        public string msg { get; set; }
        public string Quantidade { get; set; }
        public string ValorTotal { get; set; }
        public string ProximaFuncao { get; set; }

    }
    /// <summary>
    /// Per-item detail keyed by the text scdencomenda, with valor also kept as text.
    /// </summary>
    public class ViewExtratoMotoristaAnaliticoData
    {
        public string ret { get; set; }
        public string msg { get; set; }
        public string scdencomenda { get; set; }
        public string valor { get; set; }
    }

    public class ViewExtratoMotoristaAnalitico
    {
        public string ret { get; set; }
        public string msg { get; set; }
        public string Data { get; set; }
        public string Historico { get; set; }
        public string Observacao { get; set; }
        public string Valor { get; set; }
    }

    
    /// <summary>
    /// nqtdvolumes is an int here but a string in ViewPrestacaodeContasDTO, so moving a value
    /// between them needs conversion.
    /// </summary>
    public class ViewPrestacaodeContasResumoDTO
    {
        public string resumo { get; set; }
        public string status { get; set; }
        public int nqtdvolumes { get; set; }
    }

    /// <summary>
    /// Every field except idPedido is a string, including nqtdvolumes and npesototal; idPedido and
    /// idPedidoCodigo are separate and nothing here keeps them in step.
    /// </summary>
    public class ViewPrestacaodeContasDTO
    {
        public string ret { get; set; }
        public string msg { get; set; }
        public string idatribuicaoconta { get; set; }
        public string scdremessa { get; set; }
        public string idencomenda { get; set; }
        public string scdencomenda { get; set; }
        public string scep { get; set; }
        public string npesototal { get; set; }
        public string nqtdvolumes { get; set; }
        public string slogradouro { get; set; }
        public string scomplogradouro { get; set; }
        public string snumlogr { get; set; }
        public string sestado { get; set; }
        public string idordematribuicao { get; set; }
        public string sreatribuida { get; set; }
        public string ssituacaoencomenda { get; set; }
        public string situacaoParaentregador { get; set; }
        public string Cordefundo { get; set; }
        public int idPedido { get; set; }
        public string idPedidoCodigo { get; set; }
        public string sdscconsumidor { get; set; }
        public string scidade { get; set; }

    }

    /// <summary>
    /// Remittance code with a volume count held as int.
    /// </summary>
    public class ViewRemessaDTO
    {
        public string scdremessa { get; set; }
        public int nqtdvolumes { get; set; }
    }


    /// <summary>
    /// Text fields plus three bool flags; the flags start false on a new instance and do not follow
    /// the text fields, so each must be set explicitly.
    /// </summary>
    public class ViewTransferenciaPendenteDTO
    {
        public int idencomenda { get; set; }
        public string scdencomenda { get; set; }
        public string scep { get; set; }
        public string sdscconsumidor { get; set; }
        public string dtocorrencia { get; set; }
        public string imagemAtribuida { get; set; }
        public string observacaoocorrencia { get; set; }
        public string sdscocorrencia { get; set; }
        public string sdscGrauRelacionamento { get; set; }
        public string errouploadocorrencia { get; set; }
        public string errouploadimagem { get; set; }
        public string dtuploadocorrencia { get; set; }

        public bool BotaoApaga { get; set; }
        public bool BotaoTroca { get; set; }
        public bool ImagemVisivel { get; set; }
    }

    /// <summary>
    /// All fields are strings, including the id and the date, so sorting by dtrespostaocorrencia
    /// sorts text, not dates.
    /// </summary>
    public class ViewRespostasNaoLidasDTO
    {
        public string idencomenda { get; set; }
        public string scdencomenda { get; set; }
        public string sdscconsumidor { get; set; }
        public string slogradouro { get; set; }
        public string dtrespostaocorrencia { get; set; }
        public string respostaocorrencia { get; set; }
        public string acao { get; set; }
        public string corAcao { get; set; }
    }
    
    /// <summary>
    /// Grouping row with one text key and an int volume count.
    /// </summary>
    public class ViewAgrupamentoConsumidor
    {
        public string sdscconsumidor { get; set; }
        public int QtdVolumes { get; set; }
    }

    /// <summary>
    /// Address grouping: the five address parts form the key and QtdVolumes is an int count.
    /// </summary>
    public class ViewAgrupaEncomendaDTO
    {
        public string slogradouro { get; set; }
        public string snumlogr { get; set; }
        public string scep { get; set; }
        public string sbairro { get; set; }
        public string scomplogradouro { get; set; }
        public int QtdVolumes { get; set; }
    }
    /// <summary>
    /// idencomenda, idPedido, idordematribuicao, idAgrupamento and idOrdemEntregaMotorista are
    /// ints, while nqtdvolumes is a string; the two bool flags start false until set.
    /// </summary>
    public class ViewListadeVolumes
    {
        public int idencomenda { get; set; }
        public int idPedido { get; set; }
        public string scdpedidotomador { get; set; }
        public string scdencomenda { get; set; }
        public string nqtdvolumes { get; set; }
        public string scdremessa { get; set; }
        public int idordematribuicao { get; set; }
        public string scep { get; set; }
        public string sdscconsumidor { get; set; }
        public string slogradouro { get; set; }
        public string snumlogr { get; set; }
        public string scomplogradouro { get; set; }
        public string sbairro { get; set; }
        public string scidade { get; set; }
        public string sestado { get; set; }
        public string stelefone { get; set; }

        public string sdsctomador { get; set; }
        public string dtrespostaocorrenciaFormatada { get; set; }
        public string respostaocorrencia { get; set; }
        public int idAgrupamento { get; set; }
        public string DescricaoAgrupamento { get; set; }
        public bool respostaOcorrenciaVisivel { get; set; }
        public bool ordenacaoMotoristaVisivel { get; set; }
        public int idOrdemEntregaMotorista { get; set; }
        
    }

    /// <summary>
    /// Long reply in which every field is a string, with both raw and formatted date fields for the
    /// same events kept side by side.
    /// </summary>
    public class ViewRetornoRespostasNaoLidasDTO
    {
        public string ret { get; set; }
        public string msg { get; set; }
        public string dtfechamentoocorrencia { get; set; }
        public string sdscstatusocorrencia { get; set; }
        public string ncdstatusocorrencia { get; set; }
        public string idocorrencia { get; set; }
        public string idencomenda { get; set; }
        public string idatribuicaoconta { get; set; }
        public string dtatribuicaoformatada { get; set; }
        public string dtaberturaocorrenciaformatada { get; set; }
        public string scdencomenda { get; set; }
        public string dtprimeiroregistro { get; set; }
        public string scep { get; set; }
        public string nqtdvolumes { get; set; }
        public string npesototal { get; set; }
        public string sdscconsumidor { get; set; }
        public string slogradouro { get; set; }
        public string snumlogr { get; set; }
        public string scomplogradouro { get; set; }
        public string sbairro { get; set; }
        public string scidade { get; set; }
        public string sestado { get; set; }
        public string stelefone { get; set; }
        public string sdscocorrencia { get; set; }
        public string sobservacaoabertura { get; set; }
        public string sobservacaofechamento { get; set; }
        public string dtfechamentoocorrenciaformatada { get; set; }
        public string sdsctomador { get; set; }
        public string idocorrenciacodigo { get; set; }


    }


    //gera lista de endereços e coordenadas para mostrar no mapa
    public class ViewEnderecosMapaDTO
    {
        /// <summary>
        /// Carries coordinates twice: latitudeMapa and longitudeMapa as double, 0 when unset, and
        /// latitudeEndereco and longitudeEndereco as strings, null when unset; the pairs are not
        /// linked, so updating one leaves the other unchanged.
        /// </summary>
        public string sdescricao { get; set; }
        public string scep { get; set; }
        public string slogradouro { get; set; }
        public string scomplogradouro { get; set; }
        public string snumlogr { get; set; }
        public string sbairro { get; set; }
        public string scidade { get; set; }
        public string sestado { get; set; }
        public double latitudeMapa { get; set; }
        public double longitudeMapa { get; set; }
        public string latitudeEndereco { get; set; }
        public string longitudeEndereco { get; set; }

        public int idordematribuicao { get; set; }
        public int QtdVolumes { get; set; }
        public int idordemRealEntrega { get; set; }

    }

    /// <summary>
    /// Point and distance as doubles; a new instance is 0, 0 with distance 0 until assigned.
    /// </summary>
    public class ViewRegiaoeDistancia
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double DistanciaEmMetros { get; set; }
    }

    /// <summary>
    /// SQLite-net maps this class to table Usuario; with PrimaryKey and AutoIncrement, inserting
    /// with Id 0 lets SQLite pick the next Id, which SQLite-net writes back to the object.
    /// </summary>
    [SQLite.Table("Usuario")]
    public class TabelaUsuarioDTO
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Login { get; set; }
        public string Senha { get; set; }
        /// <summary>
        /// Logado is text, not bool, so any test of it is a string comparison.
        /// </summary>
        public string Logado { get; set; }
        public string Hash { get; set; }
        public string APIMapProvedor { get; set; }
        public string APIMapChave { get; set; }


    }

    /// <summary>
    /// Percurso rows keep coordinates as strings, so numeric use needs parsing and text ordering
    /// differs from numeric ordering.
    /// </summary>
    [SQLite.Table("Percurso")]
    public class TabelaPercurso
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Descricao { get; set; }

    }

    /// <summary>
    /// Data is a string column, so ordering by it sorts as text, not as a date.
    /// </summary>
    [SQLite.Table("RegistroGPS")]
    public class TabelaRegistroGPS
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Data { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Erro { get; set; }

    }

    /// <summary>
    /// The key is the string idatribuicaoconta without AutoIncrement, so the caller supplies it; a
    /// plain insert with an existing value fails the primary key, while SQLite-net InsertOrReplace
    /// overwrites the row.
    /// </summary>
    [SQLite.Table("Atribuicao")]
    public class TabelaAtribuicaoDTO
    {
        public string dtAtribuicao { get; set; }
        [PrimaryKey]
        public string idatribuicaoconta { get; set; }
        public string dtdownload { get; set; }
        public string dtultimoupload { get; set; }
    }
    /// <summary>
    /// IdAgrupamento is an int key without AutoIncrement, so the caller sets it, and two rows with
    /// the same value collide on insert.
    /// </summary>
    [SQLite.Table("Agrupamento")]
    public class TabelaAgrupaEncomendaDTO
    {
        [PrimaryKey]
        public int IdAgrupamento { get; set; }
        public string DescricaoAgrupamento { get; set; }
        public string ChaveAgrupamento { get; set; }
        public int QtdVolumes { get; set; }


    }
}
