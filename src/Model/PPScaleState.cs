using BalancaTorreWinUI3.Helpers;

namespace BalancaTorreWinUI3.Model
{
    /// <summary>
    /// Estado da balança lido dos bytes baixo e alto do pacote "03".
    /// </summary>
    public class PPScaleState
    {
        public PPScaleStateCaptureZeroType CaptureZeroType { get; set; }
        public PPScaleStateWeightType WeightType { get; set; }
        public PPScaleStateImpedanceType ImpedanceType { get; set; }
        public PPScaleStateHeartRateType HeartRateType { get; set; }
        public PPScaleStateMeasureResultType MeasureResultType { get; set; }
        public PPScaleStateMeasureModeType MeasureModeType { get; set; }
        public PPScaleStatePowerType PowerType { get; set; }
    }
}
