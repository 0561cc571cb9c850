/*
 * Builds the packet strings and patients the parser tests use. Peso and Impedancia encode numbers
 * with BitConverter, and Hex turns the bytes into uppercase text without separators. Medir parses
 * a weight packet plus the fixed impedance packet, with no state packet, for the given patient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BalancaTorreWinUI3.Helpers;
using BalancaTorreWinUI3.Model;
using Xunit;

// BioDadosParser's hooks are static, so no two tests may parse at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BalancaTorreWinUI3.Tests
{
    /// <summary>
    /// Builds fff3 packets as MainWindow hands them to the parser: uppercase hex, no separators.
    /// </summary>
    internal static class Pacotes
    {
        /// <summary>
        /// The tests expect impedance 5000 and 100 kHz code 4500 from the first packet and heart
        /// rate 72 from the second.
        /// </summary>
        public const string Impedancia5000 = "020000028813000094110000";
        public const string EstadoComFrequencia72 = "0300548148";

        public static string Peso(double kg)
        {
            // Weight is sent as hundredths in two bytes: 70 kg → 7000 → bytes 58 1B →
            // "11008000581B". Above 655.35 kg the ushort cast wraps.
            int centesimos = (int)Math.Round(kg * 100);
            return "11008000" + Hex(BitConverter.GetBytes((ushort)centesimos));
        }

        public static string Impedancia(string cabecalho, params int[] valores)
        {
            // Each int becomes four bytes in BitConverter order, appended after the header.
            return cabecalho + string.Concat(valores.Select(v => Hex(BitConverter.GetBytes(v))));
        }

        public static Paciente Paciente(string sexo = "M", decimal altura = 1.75m, int idade = 30)
        {
            // The birth date is exactly idade years before today, so the parsed age equals idade.
            return new Paciente
            {
                Id = Guid.NewGuid(),
                IdUsuario = Guid.NewGuid(),
                Nome = "Paciente de Teste",
                Altura = altura,
                Sexo = sexo,
                DataNascimento = DateTime.Today.AddYears(-idade)
            };
        }

        public static BioDados Medir(double kg, Paciente paciente)
        {
            // With no state packet, isStableWeight and heartRate stay at their defaults.
            return BioDadosParser.Parse(new List<string> { Peso(kg), Impedancia5000 }, paciente);
        }

        /// <summary>
        /// BitConverter.ToString gives "58-1B"; removing the dashes gives the packet form.
        /// </summary>
        private static string Hex(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "");
    }
}
