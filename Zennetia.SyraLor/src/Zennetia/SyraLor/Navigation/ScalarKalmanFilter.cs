using System;

namespace Zennetia.SyraLor.Navigation
{
    /// <summary>
    /// Kalman filter of one scalar value and its rate of change (constant-velocity model).
    /// Measurements of the value are blended with the prediction; a measured rate of change may
    /// be given too, double.MaxValue meaning that none is known.
    /// </summary>
    internal class ScalarKalmanFilter
    {
        // state: value and its rate of change
        private double x, v;
        // covariance of the state
        private double p00, p01, p11;
        // process noise of value and rate, per second
        private double qValue, qRate;
        // measurement noise
        private double r;

        /// <summary>
        /// Starts the filter again from a value.
        /// </summary>
        /// <param name="valueProcessNoise">Process noise of the value, per second.</param>
        /// <param name="rateProcessNoise">Process noise of the rate of change, per second.</param>
        /// <param name="initialValueVariance">Initial variance of the value.</param>
        /// <param name="initialRateVariance">Initial variance of the rate of change.</param>
        /// <param name="measurementNoise">Variance of a measurement.</param>
        /// <param name="initialValue">Starting value; the rate starts at zero.</param>
        public void ResetState(double valueProcessNoise, double rateProcessNoise, double initialValueVariance,
                               double initialRateVariance, double measurementNoise, double initialValue)
        {
            qValue = valueProcessNoise;
            qRate = rateProcessNoise;
            p00 = initialValueVariance;
            p01 = 0;
            p11 = initialRateVariance;
            r = measurementNoise;
            x = initialValue;
            v = 0;
        }

        /// <summary>
        /// Advances the filter by <paramref name="seconds"/> and blends in a measurement.
        /// </summary>
        /// <param name="value">Measured value.</param>
        /// <param name="seconds">Time since the last measurement.</param>
        /// <param name="rate">Measured rate of change, or double.MaxValue when unknown.</param>
        public void RecieveMeasurement(double value, double seconds, double rate)
        {
            Predict(seconds);

            // value measurement: H = [1 0]
            double s = p00 + r;
            double k0 = p00 / s, k1 = p01 / s;
            double y = value - x;
            x += k0 * y;
            v += k1 * y;
            double n00 = (1 - k0) * p00, n01 = (1 - k0) * p01, n11 = p11 - k1 * p01;
            p00 = n00; p01 = n01; p11 = n11;

            if (rate != double.MaxValue && !double.IsNaN(rate) && !double.IsInfinity(rate))
            {
                // rate measurement: H = [0 1]
                s = p11 + r;
                k0 = p01 / s; k1 = p11 / s;
                y = rate - v;
                x += k0 * y;
                v += k1 * y;
                n00 = p00 - k0 * p01; n01 = (1 - k1) * p01; n11 = (1 - k1) * p11;
                p00 = n00; p01 = n01; p11 = n11;
            }
        }

        /// <summary>
        /// The value extrapolated <paramref name="seconds"/> past the last measurement; the state
        /// is not changed.
        /// </summary>
        public double CurrentValue(double seconds)
        {
            return x + v * seconds;
        }

        private void Predict(double dt)
        {
            if (dt <= 0)
                return;
            x += v * dt;
            // P = F P F' + Q dt, F = [1 dt; 0 1]
            double n00 = p00 + 2 * dt * p01 + dt * dt * p11 + qValue * dt;
            double n01 = p01 + dt * p11;
            double n11 = p11 + qRate * dt;
            p00 = n00; p01 = n01; p11 = n11;
        }
    }
}
