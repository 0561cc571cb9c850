namespace BalancaTorreWinUI3.Model
{
    /// <summary>
    /// Dados do paciente enviados junto com a medição (BioDados.appUser).
    /// </summary>
    public class BioDadosUser
    {
        public string accountId { get; set; }
        /// <summary>
        /// Altura em metros, como vem do paciente.
        /// </summary>
        public decimal height { get; set; }
        public string userName { get; set; }
        public string usuarioIdGuid { get; set; }
        public string pacienteIdGuid { get; set; }
        /// <summary>
        /// Data de nascimento em milissegundos Unix.
        /// </summary>
        public long birthdayTime { get; set; }
    }
}
