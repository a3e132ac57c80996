/*
 * Maps one delivery record to the Encomendas table, keyed by the integer idencomenda. Most values,
 * including weights, counts, coordinates and dates, are held as strings. sqlite-net maps every
 * public property, so ret and msg are stored too.
 */
using SQLite;

namespace LorriLin.Code.DTO
{
    [Table("Encomendas")]
    public class TabelaEncomendaDTO
    {
        public string ret { get; set; }
        public string msg { get; set; }
        public string idatribuicaoconta { get; set; }
        public string scdremessa { get; set; }
        /// <summary>
        /// A second row with the same idencomenda can't be inserted as a new row.
        /// idordematribuicao, idAgrupamento and idOrdemEntregaMotorista are the only other integer
        /// columns.
        /// </summary>
        [PrimaryKey]
        public int idencomenda { get; set; }
        public string scdencomenda { get; set; }
        public string scep { get; set; }
        public string npesototal { get; set; }
        public string nqtdvolumes { get; set; }
        public string slogradouro { get; set; }
        public string scomplogradouro { get; set; }
        public string snumlogr { get; set; }
        public string sbairro { get; set; }
        public string scidade { get; set; }
        public string sestado { get; set; }
        public string latitudeEndereco { get; set; }
        public string longitudeEndereco { get; set; }
        public string stelefone { get; set; }
        public int idordematribuicao { get; set; }
        public string sdscconsumidor { get; set; }
        public string sreatribuida { get; set; }
        public string dtprevisaodistribuicao { get; set; }
        public string sdsctomador { get; set; }
        public string sencomendacodbarras { get; set; }
        public string sexigefotobaixaentrega { get; set; }
        public string idPedido { get; set; }
        public string idPedidoCodigo { get; set; }
        public string scdpedidotomador { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string imagemAtribuida { get; set; }
        /// <summary>
        /// idocorrenciacodigo and idGrauRelacionamento are text here, while CodigoOcorrencia and
        /// GrauRelacionamento key them as int.
        /// </summary>
        public string idocorrenciacodigo { get; set; }
        public string idGrauRelacionamento { get; set; }
        public string dtocorrencia { get; set; }
        public string idocorrencia { get; set; }
        public string observacaoocorrencia { get; set; }
        public string dtuploadocorrencia { get; set; }
        public string dtuploadimagem { get; set; }
        public string errouploadocorrencia { get; set; }
        public string errouploadimagem { get; set; }
        public string respostaocorrencia { get; set; }
        public string dtrespostaocorrencia { get; set; }
        public string dtdownloadrespostaocorrencia { get; set; }
        public string dtleiturarespostaocorrencia { get; set; }
        public string dtuploadrespostaocorrencialeitura { get; set; }
        public string dtrespostaocorrenciaFormatada { get; set; }
        public string novafoto { get; set; }
        public int idAgrupamento { get; set; }
        public int idOrdemEntregaMotorista { get; set; }

        public TabelaEncomendaDTO()
        {
            //init
        }
    }
}
