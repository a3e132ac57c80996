/*
 * Holds one location reading for the Localizacao table. DorvaLorDAL.PegaLocalizacao fills it with
 * dot-decimal coordinate strings, or with "0" and an Erro text when no fix is available.
 */
using SQLite;

namespace LorriLin.Code.DTO
{
    [Table("Localizacao")]
    public class TabelaLocalizacaoDTO
    {
        public string ret { get; set; }
        public string msg { get; set; }
        /// <summary>
        /// The reading's time text is the key, so two readings with the same stamp can't both be
        /// inserted.
        /// </summary>
        [PrimaryKey]
        public string dtregistro { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Altitude { get; set; }
        public string Erro { get; set; }
        public string dttransferencia { get; set; }
        public TabelaLocalizacaoDTO()
        {
            //init
        }
    }
}
