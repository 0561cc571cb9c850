/*
 * Checks how Parse reads each packet by its hex prefix. It covers weight (01 and 11), impedance
 * (02, single-frequency or segmented), state (03) and unit (05). It also checks that empty, short
 * or unknown packets are skipped and that a later packet replaces an earlier one.
 */
using System.Collections.Generic;
using BalancaTorreWinUI3.Helpers;
using BalancaTorreWinUI3.Model;
using Xunit;

namespace BalancaTorreWinUI3.Tests
{
    public class PacotesTests
    {
        private static BioDados Parse(params string[] pacotes)
        {
            return BioDadosParser.Parse(new List<string>(pacotes), Pacotes.Paciente());
        }

        [Fact]
        public void PesoEmCentesimosLittleEndianTambemNoPrefixo01()
        {
            // Same body as Peso(70) with prefix 01: 58 1B read little-endian is 7000 hundredths →
            // 70.0.
            Assert.Equal(70.0, Parse("01008000581B").weightKg);
        }

        [Fact]
        public void FrequenciaUnicaLeSoOValorDe50kHz()
        {
            // With a single frequency only the first value is read; the second one is not taken as
            // the 100 kHz code.
            var bio = Parse(Pacotes.Impedancia("02000001", 1000, 2000));

            Assert.Equal(1000, bio.impedance);
            Assert.Equal(0, bio.impedance100EnCode);
        }

        [Fact]
        public void LayoutSegmentadoLeCadaParteNaSuaPosicaoEUsaAMediaDasPernas()
        {
            // Ten values, a 20 kHz and 100 kHz pair per segment in the order right arm, left arm,
            // trunk, right leg, left leg.
            var bio = Parse(Pacotes.Impedancia("02001F00", 1000, 900, 1100, 950, 200, 180, 2200, 2100, 2000, 1800));

            Assert.Equal(1000, bio.z20KhzRightArmEnCode);
            Assert.Equal(900, bio.z100KhzRightArmEnCode);
            Assert.Equal(1100, bio.z20KhzLeftArmEnCode);
            Assert.Equal(950, bio.z100KhzLeftArmEnCode);
            Assert.Equal(200, bio.z20KhzTrunkEnCode);
            Assert.Equal(180, bio.z100KhzTrunkEnCode);
            Assert.Equal(2200, bio.z20KhzRightLegEnCode);
            Assert.Equal(2100, bio.z100KhzRightLegEnCode);
            Assert.Equal(2000, bio.z20KhzLeftLegEnCode);
            Assert.Equal(1800, bio.z100KhzLeftLegEnCode);
            Assert.Equal(95.0, bio.z100KhzLeftArmDeCode);
            Assert.Equal(18.0, bio.z100KhzTrunkDeCode);
            Assert.Equal(2100, bio.impedance);
        }

        [Fact]
        public void SemPernasAImpedanciaPrincipalVemDaPosicaoPadrao()
        {
            var bio = Parse(Pacotes.Impedancia("02000300", 1000, 900, 1100, 950));

            // Hex offset 4 holds bytes 03 00 E8 03, read little-endian.
            Assert.Equal(0x03E80003, bio.impedance);
        }

        [Fact]
        public void EstadoMarcaPesoEstavelEMedicaoCompleta()
        {
            var bio = Parse("03000480");

            Assert.True(bio.isStableWeight);
            Assert.True(bio.isMeasurementComplete);
            // Without a valid heart-rate reading the rate stays 0.
            Assert.Equal(0, bio.heartRate);
        }

        [Theory]
        [InlineData("0300400027")] // frequência 39, abaixo de 40
        [InlineData("0300000048")] // 72 sem o bit de sucesso da frequência
        public void FrequenciaCardiacaSoValeComSucessoEntre40e200(string estado)
        {
            var bio = Parse(estado);

            Assert.Equal(0, bio.heartRate);
            Assert.False(bio.isHeartRating);
        }

        [Fact]
        public void PacoteDeUnidade()
        {
            Assert.Equal(PPUnitType.PP_UNIT_LB, Parse("050001").unit);
        }

        [Fact]
        public void PacotesVaziosCurtosOuDesconhecidosSaoIgnorados()
        {
            // Each string is empty, too short for its prefix or has the unknown prefix FF, so
            // nothing is set and unit keeps PP_UNIT_KG.
            var bio = Parse("", "1", "0100800058", "0200000", "0300", "05", "FF008000581B");

            Assert.Equal(0, bio.weightKg);
            Assert.Equal(0, bio.impedance);
            Assert.Equal(0, bio.statePacketLowByte);
            Assert.Equal(PPUnitType.PP_UNIT_KG, bio.unit);
        }

        [Fact]
        public void PacotePosteriorSobrescreveOAnterior()
        {
            // Packets are applied in list order, so the 20 kg packet replaces the 70 kg one.
            Assert.Equal(20.0, Parse(Pacotes.Peso(70), Pacotes.Peso(20)).weightKg);
        }
    }
}
