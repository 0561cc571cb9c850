/*
 * Holds one measurement as flat properties. The first group takes the raw scale packets: weight,
 * unit, state bytes and flags, heart rate, and impedance codes with their decoded values. The
 * patient group and the derived metrics come from the patient record and those readings.
 * BioDadosParser.Parse fills it from the packet list and a Paciente. The tests read it directly
 * and also through Newtonsoft.Json. Anything the parser does not set keeps its default of 0, false
 * or null.
 */
using BalancaTorreWinUI3.Helpers;

namespace BalancaTorreWinUI3.Model
{
    /// <summary>
    /// Uma medição de bioimpedância, preenchida por BioDadosParser e enviada como JSON para
    /// Win850/Windows850. Os nomes das propriedades são as chaves do JSON.
    /// </summary>
    public class BioDados
    {
        // ── Pacotes da balança ──
        public double weightKg { get; set; }
        /// <summary>
        /// Stays PP_UNIT_KG when no valid unit packet is parsed; the packet "050001" gives
        /// PP_UNIT_LB in the tests.
        /// </summary>
        public PPUnitType unit { get; set; }
        /// <summary>
        /// Raw bytes of the last state packet; they stay 0 when that packet is missing or too
        /// short, as "0300" is.
        /// </summary>
        public byte statePacketLowByte { get; set; }
        public byte statePacketHighByte { get; set; }
        /// <summary>
        /// Both this flag and isMeasurementComplete come from the state packet; "03000480" sets
        /// both.
        /// </summary>
        public bool isStableWeight { get; set; }
        public bool isMeasurementComplete { get; set; }
        /// <summary>
        /// Kept only when the state packet flags a successful reading and the rate lies from 40 to
        /// 200. Otherwise it stays 0 and isHeartRating stays false.
        /// </summary>
        public int heartRate { get; set; }
        public bool isHeartRating { get; set; }

        // ── Impedância: códigos brutos (décimos de ohm) e valores decodificados ──
        public int impedance { get; set; }
        /// <summary>
        /// The 100 kHz code stays 0 for a single-frequency impedance packet. The tests expect 4500
        /// here and 450.0 in impedance100DeCode.
        /// </summary>
        public int impedance100EnCode { get; set; }
        public double impedance100DeCode { get; set; }
        /// <summary>
        /// The segmented layout gives 20 kHz then 100 kHz codes for right arm, left arm, trunk,
        /// right leg and left leg. impedance is then the mean of the two 20 kHz leg codes, for
        /// example (2200 + 2000) / 2 = 2100.
        /// </summary>
        public int z20KhzRightArmEnCode { get; set; }
        public int z20KhzLeftArmEnCode { get; set; }
        public int z20KhzTrunkEnCode { get; set; }
        public int z20KhzRightLegEnCode { get; set; }
        public int z20KhzLeftLegEnCode { get; set; }
        public int z100KhzRightArmEnCode { get; set; }
        public int z100KhzLeftArmEnCode { get; set; }
        public int z100KhzTrunkEnCode { get; set; }
        public int z100KhzRightLegEnCode { get; set; }
        public int z100KhzLeftLegEnCode { get; set; }
        /// <summary>
        /// Each decoded value is its code divided by 10: 950 → 95.0, 180 → 18.0.
        /// </summary>
        public double z20KhzRightArmDeCode { get; set; }
        public double z20KhzLeftArmDeCode { get; set; }
        public double z20KhzTrunkDeCode { get; set; }
        public double z20KhzRightLegDeCode { get; set; }
        public double z20KhzLeftLegDeCode { get; set; }
        public double z100KhzRightArmDeCode { get; set; }
        public double z100KhzLeftArmDeCode { get; set; }
        public double z100KhzTrunkDeCode { get; set; }
        public double z100KhzRightLegDeCode { get; set; }
        public double z100KhzLeftLegDeCode { get; set; }

        // ── Paciente ──
        public BioDadosUser appUser { get; set; }
        /// <summary>
        /// Altura em centímetros.
        /// </summary>
        public decimal height { get; set; }
        /// <summary>
        /// 0 = feminino, 1 = masculino.
        /// </summary>
        public int sex { get; set; }
        /// <summary>
        /// Whole years since the birth date, one less while this year's birthday is still ahead; it
        /// is filled even when no metric can be computed.
        /// </summary>
        public int age { get; set; }

        // ── Composição corporal ──
        public double bmi { get; set; }
        /// <summary>
        /// Percentage of weight with one decimal: an external 14 kg on 70 kg gives 20.0, and the
        /// built-in estimate is kept within 5.0 to 50.0.
        /// </summary>
        public double fat { get; set; }
        /// <summary>
        /// The Lefu hook's value wins, then an external value between zero and the weight, else
        /// estimate × weight: 18.1% of 70 → 12.67.
        /// </summary>
        public double bodyFatKg { get; set; }
        /// <summary>
        /// Weight minus bodyFatKg: 70 − 12.67 → 57.3.
        /// </summary>
        public double loseFatWeightKg { get; set; }
        public double boneKg { get; set; }
        public double mineralKg { get; set; }
        public double muscleKg { get; set; }
        /// <summary>
        /// muscleKg over weight with one decimal: 53.7 / 70 → 76.7.
        /// </summary>
        public double musclePercentage { get; set; }
        public double visceralFat { get; set; }
        public double vfPercentage { get; set; }
        public int bmr { get; set; }
        /// <summary>
        /// waterKg over weight: 40 / 70 → 57.1.
        /// </summary>
        public double waterPercentage { get; set; }
        public double waterKg { get; set; }
        public double waterECWKg { get; set; }
        public double waterICWKg { get; set; }
        public double proteinPercentage { get; set; }
        public double proteinKg { get; set; }
        /// <summary>
        /// Depends on sex and height: at 1.75 m the tests expect 67.3 for a man and 64.3 for a
        /// woman.
        /// </summary>
        public double bodyStandardWeightKg { get; set; }
        /// <summary>
        /// Standard weight minus measured weight: 67.3 − 70 → −2.7.
        /// </summary>
        public double controlWeightKg { get; set; }
        public double fatControlKg { get; set; }
        public double bodyMuscleControl { get; set; }
        /// <summary>
        /// Weight as a whole percentage of standard weight: 70 / 67.3 × 100 → 104.
        /// </summary>
        public double obesity { get; set; }
        public double bodyFatSubCutKg { get; set; }
        public double cellMassKg { get; set; }
        public double skeletalMuscleKg { get; set; }
        public double bonePercentage { get; set; }
        public double whr { get; set; }
        /// <summary>
        /// A Lefu value of 0 counts as absent here, so the parser's own figure is kept.
        /// </summary>
        public double smi { get; set; }

        // ── Segmentos ──
        public double bodyFatKgRightArm { get; set; }
        public double bodyFatKgLeftArm { get; set; }
        public double bodyFatKgTrunk { get; set; }
        public double bodyFatKgRightLeg { get; set; }
        public double bodyFatKgLeftLeg { get; set; }
        public double bodyFatRateRightArm { get; set; }
        public double bodyFatRateLeftArm { get; set; }
        public double bodyFatRateTrunk { get; set; }
        public double bodyFatRateRightLeg { get; set; }
        public double bodyFatRateLeftLeg { get; set; }
        public double muscleKgRightArm { get; set; }
        public double muscleKgLeftArm { get; set; }
        public double muscleKgTrunk { get; set; }
        public double muscleKgRightLeg { get; set; }
        public double muscleKgLeftLeg { get; set; }
        public double muscleRateRightArm { get; set; }
        public double muscleRateLeftArm { get; set; }
        public double muscleRateTrunk { get; set; }
        public double muscleRateRightLeg { get; set; }
        public double muscleRateLeftLeg { get; set; }

        // ── Níveis: 0 baixo, 1 normal, 2 alto ──
        public int rightArmMuscleLevel { get; set; }
        /// <summary>
        /// At 1.75 m a man of 45 kg gets muscle and fat level 0, 70 kg gets muscle 2 and fat 1, 120
        /// kg gets 2 and 2.
        /// </summary>
        public int leftArmMuscleLevel { get; set; }
        public int trunkMuscleLevel { get; set; }
        public int rightLegMuscleLevel { get; set; }
        public int leftLegMuscleLevel { get; set; }
        public int rightArmFatLevel { get; set; }
        public int leftArmFatLevel { get; set; }
        public int trunkFatLevel { get; set; }
        public int rightLegFatLevel { get; set; }
        public int leftLegFatLevel { get; set; }

        // ── Equilíbrio: 0 normal, 1 leve défice, 2 défice significativo ──
        public int balanceArmsLevel { get; set; }
        /// <summary>
        /// Each comes from CalculateBalanceLevel on two sides; parsed left and right estimates are
        /// equal, so these stay 0.
        /// </summary>
        public int balanceLegsLevel { get; set; }
        public int balanceArmLegLevel { get; set; }
        public int balanceFatArmsLevel { get; set; }
        public int balanceFatLegsLevel { get; set; }
        public int balanceFatArmLegLevel { get; set; }

        // ── Resumo ──
        public int bodyScore { get; set; }
        /// <summary>
        /// For 70 kg, 1.75 m and 30 years the tests expect bodyScore 81, bodyType 5 and bodyAge 28;
        /// all stay 0 without weight, impedance or positive height.
        /// </summary>
        public int bodyType { get; set; }
        public int bodyAge { get; set; }
        public int bodyHealth { get; set; }
        public int fatGrade { get; set; }
    }
}
