/*
 * Declares enumerations for a scale's weight units and for its impedance, zero-capture, weight,
 * measurement-result, heart-rate, power and measurement-mode states.
 */
namespace BalancaTorreWinUI3.Helpers
{
    /// <summary>
    /// No member has an explicit value, so each takes its position from zero: PP_UNIT_KG is 0 and
    /// PP_UNIT_JIN is 3, and reordering members changes any cast or stored number.
    /// </summary>
    public enum PPUnitType
    {
        PP_UNIT_KG,
        PP_UNIT_LB,
        PP_UNIT_ST,
        PP_UNIT_JIN
    }

    public enum PPScaleStateImpedanceType
    {
        PP_SCALE_STATE_IMPEDANCE_TESTING,
        PP_SCALE_STATE_IMPEDANCE_SUCCESS,
        PP_SCALE_STATE_IMPEDANCE_FAIL
    }

    public enum PPScaleStateCaptureZeroType
    {
        PP_SCALE_STATE_CAPTURE_ZERO_ING,
        PP_SCALE_STATE_CAPTURE_ZERO_SUCCESS
    }

    /// <summary>
    /// By declaration order, unstable is 0, stable is 1 and locked is 2.
    /// </summary>
    public enum PPScaleStateWeightType
    {
        PP_SCALE_STATE_WEIGHT_UNSTABLE,
        PP_SCALE_STATE_WEIGHT_STABLE,
        PP_SCALE_STATE_WEIGHT_LOCKED
    }

    public enum PPScaleStateMeasureResultType
    {
        PP_SCALE_STATE_MEASURE_RESULT_TESTING,
        PP_SCALE_STATE_MEASURE_RESULT_SUCCESS,
        PP_SCALE_STATE_MEASURE_RESULT_FAIL
    }

    public enum PPScaleStateHeartRateType
    {
        PP_SCALE_STATE_HEART_RATE_TESTING,
        PP_SCALE_STATE_HEART_RATE_SUCCESS,
        PP_SCALE_STATE_HEART_RATE_FAIL
    }

    public enum PPScaleStatePowerType
    {
        PP_SCALE_STATE_POWER_NORMAL,
        PP_SCALE_STATE_POWER_LOW
    }

    /// <summary>
    /// Values run from 0 to 3; casting an integer outside that range still compiles and gives an
    /// unnamed value.
    /// </summary>
    public enum PPScaleStateMeasureModeType
    {
        PP_SCALE_STATE_MEASURE_MODE_NORMAL,
        PP_SCALE_STATE_MEASURE_MODE_BABY,
        PP_SCALE_STATE_MEASURE_MODE_PREGNANT,
        PP_SCALE_STATE_MEASURE_MODE_ATHLETE
    }
}
