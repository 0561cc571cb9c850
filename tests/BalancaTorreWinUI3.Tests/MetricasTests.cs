/*
 * Checks the metrics Parse derives from weight, the fixed impedance packet and the patient. It
 * also calls CalcularIdade directly and the private CalculateBalanceLevel through reflection. Most
 * cases use 70 kg and a 30-year-old man of 1.75 m, whose fat estimate is 18.1%.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BalancaTorreWinUI3.Helpers;
using Xunit;

namespace BalancaTorreWinUI3.Tests
{
    public class MetricasTests
    {
        [Fact]
        public void MetricasDerivadasDoExemploDosComentarios()
        {
            var bio = Pacotes.Medir(70, Pacotes.Paciente());

            // 57.3 is 70 − 12.67 kg of fat; 76.7 is 53.7 / 70; −2.7 is 67.3 − 70; 104 is 70 / 67.3
            // as a percentage.
            Assert.Equal(57.3, bio.loseFatWeightKg);
            Assert.Equal(1607, bio.bmr);
            Assert.Equal(76.7, bio.musclePercentage);
            Assert.Equal(67.3, bio.bodyStandardWeightKg);
            Assert.Equal(-2.7, bio.controlWeightKg);
            Assert.Equal(104, bio.obesity);
            Assert.Equal(81, bio.bodyScore);
            Assert.Equal(5, bio.bodyType);
            Assert.Equal(28, bio.bodyAge);
        }

        [Theory]
        [InlineData("F", 0, 33.1, 64.3)]
        [InlineData("M", 1, 18.1, 67.3)]
        public void MulherEHomemTemGorduraEPesoPadraoProprios(string sexo, int sex, double gordura, double pesoPadrao)
        {
            var bio = Pacotes.Medir(70, Pacotes.Paciente(sexo));

            // "F" maps to sex 0 and any other value to 1; the fat estimate and the standard weight
            // both change with it.
            Assert.Equal(sex, bio.sex);
            Assert.Equal(gordura, bio.fat);
            Assert.Equal(pesoPadrao, bio.bodyStandardWeightKg);
        }

        [Theory]
        [InlineData("M", 1.75, 18, 40, 5.0)]
        [InlineData("F", 1.50, 30, 150, 50.0)]
        public void GorduraEstimadaFicaEntre5e50PorCento(string sexo, double altura, int idade, double kg, double gordura)
        {
            var bio = Pacotes.Medir(kg, Pacotes.Paciente(sexo, (decimal)altura, idade));

            // Both rows reach a bound: a light, young, tall man drops to 5.0 and a heavy, short
            // woman rises to 50.0.
            Assert.Equal(gordura, bio.fat);
        }

        [Theory]
        [InlineData(false, true, 1.75)]
        [InlineData(true, false, 1.75)]
        [InlineData(true, true, 0)]
        public void SemPesoImpedanciaOuAlturaPositivosNaoHaMetricas(bool comPeso, bool comImpedancia, double altura)
        {
            var pacotes = new List<string>();
            if (comPeso) pacotes.Add(Pacotes.Peso(70));
            if (comImpedancia) pacotes.Add(Pacotes.Impedancia5000);

            // Each row lacks a weight packet, an impedance packet or a positive height; the
            // metrics stay 0 while age is still filled.
            var bio = BioDadosParser.Parse(pacotes, Pacotes.Paciente(altura: (decimal)altura));

            Assert.Equal(0, bio.bmi);
            Assert.Equal(0, bio.fat);
            Assert.Equal(0, bio.bodyScore);
            Assert.Equal(30, bio.age);
        }

        [Theory]
        [InlineData(45, 0, 0)]
        [InlineData(50, 1, 0)]
        [InlineData(70, 2, 1)]
        [InlineData(120, 2, 2)]
        public void NiveisSegmentaisDeMusculoEGordura(double kg, int nivelMusculo, int nivelGordura)
        {
            // Only weight varies, so the levels follow it: the asserted segments move from low to
            // high as kilograms rise.
            var bio = Pacotes.Medir(kg, Pacotes.Paciente());

            Assert.Equal(nivelMusculo, bio.rightArmMuscleLevel);
            Assert.Equal(nivelGordura, bio.rightArmFatLevel);
            Assert.Equal(nivelGordura, bio.trunkFatLevel);
        }

        [Theory]
        [InlineData(100, 90, 0)]
        [InlineData(100, 80, 1)]
        [InlineData(100, 70, 2)]
        [InlineData(0, 0, 0)]
        public void NivelDeEquilibrioPelaDiferencaSobreAMedia(double valor1, double valor2, int nivel)
        {
            // Left and right estimates are always equal, so Parse alone never leaves level 0.
            var calcular = typeof(BioDadosParser).GetMethod("CalculateBalanceLevel", BindingFlags.NonPublic | BindingFlags.Static);

            // Traced as difference over mean: 10 / 95 → 10.5% gives 0, 20 / 90 → 22.2% gives 1, 30
            // / 85 → 35.3% gives 2, and two zeros give 0.
            Assert.Equal(nivel, (int)calcular.Invoke(null, new object[] { valor1, valor2 }));
        }

        [Theory]
        [InlineData(-1, 30)] // aniversário foi ontem
        [InlineData(1, 29)]  // aniversário é amanhã
        public void IdadeDescontaOAniversarioQueAindaNaoChegou(int dias, int idade)
        {
            var paciente = Pacotes.Paciente();
            // CalcularIdade and Parse must agree on both sides of the birthday.
            paciente.DataNascimento = DateTime.Today.AddYears(-30).AddDays(dias);

            Assert.Equal(idade, BioDadosParser.CalcularIdade(paciente.DataNascimento));
            Assert.Equal(idade, Pacotes.Medir(70, paciente).age);
        }
    }
}
