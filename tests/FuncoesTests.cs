/*
 * Calls clsFuncoes directly, with no phone or server: date conversions between the server's
 * compact stamps and the phone's slash formats, and text cleanup.
 */
using System;
using LorriLin.Code;
using Xunit;

namespace LorriLin.Tests
{
    /// <summary>The date and text rules that events, replies and uploads rest on.</summary>
    public class FuncoesTests
    {
        [Fact]
        public void DatasConvertemEntreOsFormatosDoServidorEDoCelular()
        {
            Assert.Equal("05/03/2024 14:30:00", clsFuncoes.Formata_DataHora("20240305143000", "dd/mm/yyyy hh:mm:ss"));
            Assert.Equal("05/03/2024 00:00:00", clsFuncoes.Formata_DataHora("20240305", "DD/MM/YYYY HH:MM:SS"));
            Assert.Equal("20240305143000", clsFuncoes.Formata_DataHora("05/03/2024 14:30", "compactadatahora"));
            // Input too short for a date gives an empty string rather than an exception.
            Assert.Equal("", clsFuncoes.Formata_DataHora("2024", "dd/mm/yyyy"));
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), clsFuncoes.Retorna_Formato_Data("202403051430", "yyyymmddhhmmss"));
            Assert.Equal(new DateTime(2024, 3, 5), clsFuncoes.Retorna_Formato_Data("05/03/2024", "dd/mm/yyyy hh:mm:ss"));
            // Ten digits, with the minutes missing, raise a plain Exception, while the twelve
            // digits above are accepted with seconds taken as zero.
            Assert.Throws<Exception>(() => clsFuncoes.Retorna_Formato_Data("2024030514", "yyyymmddhhmmss"));
        }

        [Fact]
        public void TextoPerdeAcentosESinaisEFicaMaiusculo()
        {
            Assert.Equal("DAVILA E CIA, RUA SAO JOAO", clsFuncoes.Formata_Texto(" D'Ávila & Cia; \"Rua São João\" "));
            Assert.Equal("", clsFuncoes.Formata_Texto(null));
        }
    }
}
