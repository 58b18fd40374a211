using System;
using UnityEngine;

namespace LethalCasinoExtended.Games
{
    /// <summary>
    /// Flight curve for Crash.
    /// multiplier(t) = exp(k * t^alpha).
    /// </summary>
    public static class CrashFlightCurve
    {
        /// <summary>
        /// Exponential growth exponent. >1 keeps the curve flat at the start
        /// and steepens it toward the end of the flight.
        /// </summary>
        public const float Alpha = 1.35f;

        /// <summary>
        /// Curve scale factor k.
        /// </summary>
        public const float K = 0.0309618f;

        /// <summary>
        /// Hard ceiling on the crash point. A crash never rolls above this value,
        /// so the curve is only read up to the cap.
        /// </summary>
        public const float MaxCrashMultiplier = 250f;

        /// <summary>
        /// House edge, used as the instant-bust (1.00x) probability.
        /// </summary>
        public const float HouseEdge = 0.04f;

        /// <summary>
        /// Continuous (un-rounded) multiplier at a given flight time.
        /// </summary>
        public static float GetContinuousMultiplierAtTime(float elapsedSeconds)
        {
            // Also keeps negative times away from Pow, which gives NaN for a negative base with a
            // fractional exponent.
            if (elapsedSeconds <= 0f) return 1f;
            float exponent = K * Mathf.Pow(elapsedSeconds, Alpha);
            // Example: t = 10 s gives 10^1.35 ≈ 22.39, times K ≈ 0.693, so exp gives about 2.00x.
            return Mathf.Exp(exponent);
        }

        /// <summary>
        /// Multiplier at a given flight time, rounded to 2 decimals.
        /// </summary>
        public static float GetMultiplierAtTime(float elapsedSeconds)
        {
            // Math.Round defaults to banker's rounding on exact midpoints.
            return (float)(Math.Round(
                (double)GetContinuousMultiplierAtTime(elapsedSeconds),
                2));
        }

        /// <summary>
        /// Inverse curve: flight duration needed before the multiplier reaches the
        /// target value.
        /// </summary>
        public static float GetDurationForMultiplier(float multiplier)
        {
            if (multiplier <= 1f) return 0f;
            float ln = Mathf.Log(multiplier);
            // Example: 2.00x gives ln 2 / K ≈ 22.39, whose 1/1.35 power is 10 s. The 250x cap is
            // reached near 46.5 s.
            return Mathf.Pow(ln / K, 1f / Alpha);
        }

        /// <summary>
        /// Rolls a crash multiplier with a 4.0% house edge:
        /// - 4.00% chance of an instant 1.00x Bust.
        /// - 96.00% chance of a valid flight ceiling weighted inverse-proportionally
        ///   so half of all valid rolls crash below the 2.00x mark.
        /// Outcome is independent of the cash-out threshold (threshold stays
        /// client-side).
        /// </summary>
        public static float GenerateCrashMultiplier(System.Random rng = null)
        {
            if (rng == null) rng = new System.Random();

            double u = rng.NextDouble();

            // 4% chance of an instant 1.00x Bust.
            if (u < HouseEdge)
            {
                return 1f;
            }

            // Otherwise, a valid flight that survives the instant bust.
            // Map the uniform interval U on (0.04, 1) to the raw ceiling.
            double rawCeiling = (1.0 - HouseEdge) / (1.0 - u);
            // u lies in [0.04, 1), so the raw value starts at exactly 1.00 and grows without bound
            // as u nears 1. P(crash ≥ x) = 0.96 / x, and u = 0.52 gives 2.00x. Every roll above u
            // ≈ 0.99616 lands on the 250x cap.
            float clamped = Mathf.Clamp((float)rawCeiling, 1f, MaxCrashMultiplier);
            // Round to 2 decimals so the reported point matches the
            // level the ship flew to.
            return (float)Math.Round((double)clamped, 2);
        }
    }
}
