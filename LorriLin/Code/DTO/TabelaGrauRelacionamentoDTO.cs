/*
 * Maps relationship degrees to the GrauRelacionamento table, keyed by idGrauRelacionamento. ret
 * and msg are stored as columns too.
 */
using SQLite;

namespace LorriLin.Code.DTO
{
    [Table("GrauRelacionamento")]
    public class TabelaGrauRelacionamentoDTO
    {
        public string ret { get; set; }
        public string msg { get; set; }
        [PrimaryKey]
        public int idGrauRelacionamento { get; set; }
        public string sdscGrauRelacionamento { get; set; }

        public TabelaGrauRelacionamentoDTO()
        {
            //init
        }
    }
}
