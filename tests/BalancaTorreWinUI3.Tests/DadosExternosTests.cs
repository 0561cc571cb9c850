/*
 * Checks how Parse uses its two static hooks. The Lefu dictionary outranks the external fat value,
 * and a zero entry counts as absent. An external fat mass counts only below the weight. A hook
 * that throws leaves the built-in estimate in place. Each test sets hooks, parses 70 kg for the
 * default patient and checks the fields.
 */
using System;
using System.Collections.Generic;
using BalancaTorreWinUI3.Helpers;
using Xunit;

namespace BalancaTorreWinUI3.Tests
{
    /// <summary>
    /// The only tests that set BioDadosParser's static hooks; each one is set back afterwards.
    /// </summary>
    public class DadosExternosTests : IDisposable
    {
        /// <summary>
        /// xUnit runs each test on a fresh instance and disposes it afterwards, so clearing both
        /// hooks here returns later tests to the estimates.
        /// </summary>
        public void Dispose()
        {
            BioDadosParser.ObterDadosLefu = null;
            BioDadosParser.ObterGorduraKgExterna = null;
        }

        [Fact]
        public void ValoresLefuTemPrioridadeEZeroContaComoAusente()
        {
            // ppSmi is 0 so the asserts can show a zero entry being ignored.
            BioDadosParser.ObterDadosLefu = (bio, paciente) => new Dictionary<string, double>
            {
                ["ppBodyfatKg"] = 14,
                ["ppMuscleKg"] = 50,
                ["ppWaterKg"] = 40,
                ["ppProteinKg"] = 12,
                ["ppBoneKg"] = 3,
                ["ppBodySkeletalKg"] = 30,
                ["ppSmi"] = 0
            };
            // This alone would give 10 kg and 14.3%; the asserts expect 14 kg, so the dictionary
            // takes precedence.
            BioDadosParser.ObterGorduraKgExterna = (bio, paciente) => 10;

            var bio = Pacotes.Medir(70, Pacotes.Paciente());

            Assert.Equal(14, bio.bodyFatKg);
            // Percentages are recomputed against the 70 kg weight: 14 / 70 → 20.0, 50 / 70 → 71.4,
            // 40 / 70 → 57.1.
            Assert.Equal(20.0, bio.fat);
            Assert.Equal(50, bio.muscleKg);
            Assert.Equal(71.4, bio.musclePercentage);
            Assert.Equal(40, bio.waterKg);
            Assert.Equal(57.1, bio.waterPercentage);
            Assert.Equal(12, bio.proteinKg);
            Assert.Equal(3, bio.boneKg);
            Assert.Equal(30, bio.skeletalMuscleKg);
            // Not 0, so the zero ppSmi fell back to the parser's own value.
            Assert.Equal(7.1, bio.smi);
        }

        [Theory]
        [InlineData(10, 10, 14.3)]
        [InlineData(70, 12.67, 18.1)] // não menor que o peso: estimativa
        public void GorduraExternaSoValeEntreZeroEOPeso(double externa, double gorduraKg, double gordura)
        {
            BioDadosParser.ObterGorduraKgExterna = (bio, paciente) => externa;

            var bio = Pacotes.Medir(70, Pacotes.Paciente());

            // 10 kg is accepted: 10 / 70 → 14.3. 70 kg is not below the weight, so the 18.1%
            // estimate gives 0.181 × 70 → 12.67 kg.
            Assert.Equal(gorduraKg, bio.bodyFatKg);
            Assert.Equal(gordura, bio.fat);
        }

        [Fact]
        public void DelegateQueFalhaCaiNaEstimativa()
        {
            BioDadosParser.ObterDadosLefu = (bio, paciente) => throw new InvalidOperationException("indisponível");
            BioDadosParser.ObterGorduraKgExterna = (bio, paciente) => 10;

            var bio = Pacotes.Medir(70, Pacotes.Paciente());

            // The external hook still returns 10, yet the estimate is expected, so a throwing Lefu
            // hook also drops the external value.
            Assert.Equal(18.1, bio.fat);
            Assert.Equal(53.7, bio.muscleKg);
        }
    }
}
