/*
 * Maps occurrence codes to the sqlite-net table CodigoOcorrencia, keyed by idocorrenciacodigo. ret
 * and msg carry no [Ignore], so they become columns alongside the code data.
 */
using SQLite;

namespace LorriLin.Code.DTO
{
    [Table("CodigoOcorrencia")]
    public class TabelaCodigoOcorrenciaDTO
    {
        public string ret { get; set; }
        public string msg { get; set; }
        [PrimaryKey]
        public int idocorrenciacodigo { get; set; }
        public string sdscocorrencia { get; set; }
        public string ssituacao { get; set; }
        public int idocorrenciacodigopai { get; set; }
        public string idocorrenciacodigoformatado { get; set; }
        public string idocorrenciacodigoPaiformatado { get; set; }

        public TabelaCodigoOcorrenciaDTO()
        {
            //init
        }
    }
}
