/*
 * Parses weight, impedance and a state packet with heart rate for the default patient. It
 * serializes the result with Newtonsoft.Json and reads the JSON back. The checks confirm that
 * property names are the keys and that patient data appears both at the top level and inside
 * appUser.
 */
using System;
using System.Collections.Generic;
using BalancaTorreWinUI3.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BalancaTorreWinUI3.Tests
{
    public class MedicaoTests
    {
        [Fact]
        public void MedicaoCompletaViraJsonComValoresMedidosECalculados()
        {
            var paciente = Pacotes.Paciente();
            var pacotes = new List<string> { Pacotes.Peso(70), Pacotes.Impedancia5000, Pacotes.EstadoComFrequencia72 };

            // As MainWindow does once the end flag arrives.
            string json = JsonConvert.SerializeObject(BioDadosParser.Parse(pacotes, paciente), Formatting.Indented);

            var dados = JObject.Parse(json);
            Assert.Equal(70.0, (double)dados["weightKg"]);
            Assert.Equal(5000, (int)dados["impedance"]);
            Assert.Equal(4500, (int)dados["impedance100EnCode"]);
            // The decoded value is the code over ten: 4500 → 450.0.
            Assert.Equal(450.0, (double)dados["impedance100DeCode"]);
            Assert.Equal(22.8, (double)dados["bmi"]);
            Assert.Equal(18.1, (double)dados["fat"]);
            Assert.Equal(72, (int)dados["heartRate"]);
            Assert.True((bool)dados["isHeartRating"]);
            Assert.Equal(30, (int)dados["age"]);
            Assert.Equal(1, (int)dados["sex"]);
            // Top-level height is in centimetres while appUser.height keeps the patient's metres.
            Assert.Equal(175m, (decimal)dados["height"]);

            var usuario = dados["appUser"];
            Assert.Equal("Paciente de Teste", (string)usuario["userName"]);
            Assert.Equal(paciente.Id.ToString(), (string)usuario["pacienteIdGuid"]);
            Assert.Equal(paciente.IdUsuario.ToString(), (string)usuario["usuarioIdGuid"]);
            // accountId and usuarioIdGuid both carry the patient's IdUsuario.
            Assert.Equal(paciente.IdUsuario.ToString(), (string)usuario["accountId"]);
            Assert.Equal(1.75m, (decimal)usuario["height"]);
            // The birth date goes through DateTimeOffset, so the milliseconds include the local
            // offset of the machine running the test.
            Assert.Equal(new DateTimeOffset(paciente.DataNascimento).ToUnixTimeMilliseconds(), (long)usuario["birthdayTime"]);
        }
    }
}
