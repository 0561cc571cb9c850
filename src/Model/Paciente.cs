using System;

namespace BalancaTorreWinUI3.Model
{
    /// <summary>
    /// Paciente carregado da API do portal (Win850/Paciente/{id}).
    /// </summary>
    public class Paciente
    {
        public Guid Id { get; set; }
        public Guid IdUsuario { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// Altura em metros, por exemplo 1.75.
        /// </summary>
        public decimal Altura { get; set; }
        /// <summary>
        /// "F" para feminino; qualquer outro valor é tratado como masculino.
        /// </summary>
        public string Sexo { get; set; }
        public DateTime DataNascimento { get; set; }
    }
}
