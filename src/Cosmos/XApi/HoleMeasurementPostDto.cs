/*
 * Turns a hole's locally held values into a lazy sequence of measurement posts for upload. A post
 * is emitted only where the hole's current value differs from the newest stored Cosmos measurement
 * of the same property. Each check takes the newest stored measurement for its property as the
 * baseline and compares within a tolerance. It takes the time from the hole's parameter history,
 * or from five minutes before the local current time when there is none. All posts share one
 * device name and the active login's user name. Because the method is an iterator, nothing is read
 * or parsed until the caller enumerates the result, and any parse exception surfaces then.
 */
using Cosmos.Authentication;
using Cosmos.Holes.Contracts;
using Cosmos.Holes.Contracts.Post;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.SPCommon;
using Galmevo.SPCommon.Classes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Cosmos.XApi
{
    public static class HoleMeasurementPostDto
    {
        /// <summary>
        /// Yields up to eight posts in fixed order: water, wet-sides reduction, diameter, measured
        /// length, a zero-length abandonment flag, temperature, not-drilled and abandoned. Both the
        /// zero-length check and the not-drilled check yield the LengthAbandoned property.
        /// </summary>
        internal static IEnumerable<HoleMeasurementPost> FromSPHole (SPHole hole)
        {
            const string deviceName = "SHOTPLUS";
            // Falls back to a fixed label when there is no authenticator instance, active login or
            // user name, so every post carries a user.
            string userName = CosmosAuthenticator.Instance?.ActiveLogin?.Username ?? "unknown SP user";
            if (hole.WetState != WetStateType.Dry)
            {
                // Water depth is considered only for holes whose wet state is not Dry.
                var holeMeasurement = hole.CosmosMeasurements.HoleMeasurements.Where(x => x.Property == SPCosmosHoleMeasurement.PropertyEnum.DepthToWater).LastOrDefault();
                // Posts when a depth exists and either nothing is stored or the difference exceeds
                // 0.01. For example, 4.2 against a stored "4.205" is skipped, while 4.2 against
                // "4.25" is posted. A stored value that is not an invariant-culture number makes
                // double.Parse throw.
                if (hole.DepthToWaterEx != null && (holeMeasurement?.Value == null || Math.Abs(hole.DepthToWaterEx.Value - double.Parse(holeMeasurement.Value, CultureInfo.InvariantCulture)) > 0.01))
                {
                    var parameter = hole.LoadingTracking.GetParameterHistory(HoleModeQuery.Current, HoleParamType.DepthToWater).LastOrDefault();
                    // The time is the newest Current-mode DepthToWater history entry; without one,
                    // five minutes before local now is used, and either is converted to UTC.
                    var timestamp = (parameter == null ? DateTime.Now.Subtract(TimeSpan.FromMinutes(5)): parameter.Timestamp).ToUniversalTime();

                    yield return new HoleMeasurementPost { DeviceName = deviceName, HoleName = hole.HoleID, Property = HoleMeasurementProperty.Water, TimeOccurred = timestamp, UserName = userName, Value = hole.DepthToWaterEx.Value.ToString(CultureInfo.InvariantCulture) };
                }
            }

            var wetSidesMeasurement = hole.CosmosMeasurements.HoleMeasurements.Where(x => x.Property == SPCosmosHoleMeasurement.PropertyEnum.DepthToWetSides).LastOrDefault();
            // The wet-sides figure compared and sent is hole length minus WetSidesEx. For example,
            // length 12 and WetSidesEx 3 give 9, which is checked against the stored
            // DepthToWetSides value with the same 0.01 tolerance.
            if (hole.WetSidesEx != null && (wetSidesMeasurement?.Value == null || Math.Abs((hole.Length - hole.WetSidesEx.Value) - double.Parse(wetSidesMeasurement.Value, CultureInfo.InvariantCulture)) > 0.01))
            {
                // Its time comes from the WaterReduction history rather than a wet-sides entry.
                var parameter = hole.LoadingTracking.GetParameterHistory(HoleModeQuery.Current, HoleParamType.WaterReduction).LastOrDefault();
                var timestamp = (parameter == null ? DateTime.Now.Subtract(TimeSpan.FromMinutes(5)) : parameter.Timestamp).ToUniversalTime();

                yield return new HoleMeasurementPost { DeviceName = deviceName, HoleName = hole.HoleID, Property = HoleMeasurementProperty.WaterReduction, TimeOccurred = timestamp, UserName = userName, Value = (hole.Length - hole.WetSidesEx.Value).ToString(CultureInfo.InvariantCulture) };
            }

            if (hole.MeasuredDiameter != null)
            {
                var holeMeasurement = hole.CosmosMeasurements.HoleMeasurements.Where(x => x.Property == SPCosmosHoleMeasurement.PropertyEnum.Diameter).LastOrDefault();
                // MeasuredDiameter is divided by 1000 before comparing and posting, so 115 becomes
                // 0.115, which is sent with three decimals.
                if (holeMeasurement?.Value == null || Math.Abs((hole.MeasuredDiameter.Value / 1000.0) - double.Parse(holeMeasurement.Value, CultureInfo.InvariantCulture)) > 0.01)
                {
                    // Diameter time comes from the hole's DrillDataUtc instead of parameter
                    // history.
                    yield return new HoleMeasurementPost { DeviceName = deviceName, HoleName = hole.HoleID, Property = HoleMeasurementProperty.Diameter, TimeOccurred = (hole.DrillDataUtc != null ? hole.DrillDataUtc.Value : DateTime.Now.Subtract(TimeSpan.FromMinutes(5))).ToUniversalTime(), UserName = userName, Value = (hole.MeasuredDiameter.Value / 1000.0).ToString("f3", CultureInfo.InvariantCulture) };
                }
            }

            // Lengths of 0.011 or less are skipped here and handled by the abandonment check
            // below.
            if (hole.MeasuredLength != null && hole.MeasuredLength > 0.011)
            {
                var holeMeasurement = hole.CosmosMeasurements.HoleMeasurements.Where(x => x.Property == SPCosmosHoleMeasurement.PropertyEnum.Length).LastOrDefault();
                var parameter = hole.LoadingTracking.GetParameterHistory(HoleModeQuery.Current, HoleParamType.MeasuredLength).LastOrDefault();
                var timestamp = (parameter == null ? DateTime.Now.Subtract(TimeSpan.FromMinutes(5))  : parameter.Timestamp).ToUniversalTime();

                if (holeMeasurement?.Value == null || Math.Abs(hole.MeasuredLength.Value - double.Parse(holeMeasurement.Value, CultureInfo.InvariantCulture)) > 0.01)
                {
                    yield return new HoleMeasurementPost { DeviceName = deviceName, HoleName = hole.HoleID, Property = HoleMeasurementProperty.Length, TimeOccurred = timestamp, UserName = userName, Value = hole.MeasuredLength.Value.ToString(CultureInfo.InvariantCulture) };
                }
            }

            // Yields LengthAbandoned "true" on every enumeration, without comparing against stored
            // measurements.
            if (hole.Length <= 0.011) //If set to 0 on dozer screens
            {
                yield return new HoleMeasurementPost { DeviceName = deviceName, HoleName = hole.HoleID, Property = HoleMeasurementProperty.LengthAbandoned, TimeOccurred = DateTime.Now.Subtract(TimeSpan.FromMinutes(5)).ToUniversalTime(), UserName = userName, Value = "true" };
            }

            if (hole.Temperature != null)
            {
                var parameter = hole.LoadingTracking.GetParameterHistory(HoleModeQuery.Current, HoleParamType.Temperature).LastOrDefault();
                var timestamp = (parameter == null ? DateTime.Now.Subtract(TimeSpan.FromMinutes(5))  : parameter.Timestamp).ToUniversalTime();
                var holeMeasurement = hole.CosmosMeasurements.HoleMeasurements.Where(x => x.Property == SPCosmosHoleMeasurement.PropertyEnum.Temperature).LastOrDefault();
                // Temperature uses a wider tolerance of 0.1 and is sent with three decimals.
                if (hole.Temperature != null && (holeMeasurement?.Value == null || Math.Abs(hole.Temperature.Value - double.Parse(holeMeasurement.Value, CultureInfo.InvariantCulture)) > 0.1))
                {
                    yield return new HoleMeasurementPost { DeviceName = deviceName, HoleName = hole.HoleID, Property = HoleMeasurementProperty.Temperature, TimeOccurred = timestamp, UserName = userName, Value = hole.Temperature.Value.ToString("f3", CultureInfo.InvariantCulture) };
                }
            }

            var measurement = hole.CosmosMeasurements.HoleMeasurements.Where(x => x.Property == SPCosmosHoleMeasurement.PropertyEnum.NotDrilled).LastOrDefault();
            // Unlike the Current-mode queries above, this reads SaveChanges-mode history with an
            // extra true argument. Any entry counts as the flag having been set, so a change back
            // to false can still be posted.
            var notDrilledParameter = hole.LoadingTracking.GetParameterHistory(HoleModeQuery.SaveChanges, HoleParamType.NotDrilled, true).LastOrDefault();
            if (notDrilledParameter != null || hole.NotDrilled)
            {
                var timestamp = notDrilledParameter == null ? DateTime.Now.Subtract(TimeSpan.FromMinutes(5)).ToUniversalTime() : notDrilledParameter.Timestamp.ToUniversalTime();
                // Posts when nothing is stored or the stored flag differs from NotDrilled; a
                // stored value that is not a boolean string makes bool.Parse throw. The value sent
                // comes from HoleStateIsNotDrilled, not from NotDrilled.
                if (measurement?.Value == null || (bool.Parse(measurement.Value) != hole.NotDrilled))
                {
                    yield return new HoleMeasurementPost { DeviceName = deviceName, HoleName = hole.HoleID, Property = HoleMeasurementProperty.LengthAbandoned, TimeOccurred = timestamp, UserName = userName, Value = hole.HoleStateIsNotDrilled.ToString() };
                }
            }

            var abandonedMeasurement = hole.CosmosMeasurements.HoleMeasurements.Where(x => x.Property == SPCosmosHoleMeasurement.PropertyEnum.Abandoned).LastOrDefault();
            var abandonedParameter = hole.LoadingTracking.GetParameterHistory(HoleModeQuery.SaveChanges, HoleParamType.IsAbandoned, true).LastOrDefault();
            // Follows the not-drilled pattern, using IsAbandoned history and the stored Abandoned
            // measurement; the value sent comes from HoleStateIsAbandoned.
            if (abandonedParameter != null || hole.IsAbandoned)
            {
                var timestamp = abandonedParameter == null ? DateTime.Now.Subtract(TimeSpan.FromMinutes(5)).ToUniversalTime() : abandonedParameter.Timestamp.ToUniversalTime();
                if (abandonedMeasurement?.Value == null || (bool.Parse(abandonedMeasurement.Value) != hole.IsAbandoned))
                {
                    yield return new HoleMeasurementPost { DeviceName = deviceName, HoleName = hole.HoleID, Property = HoleMeasurementProperty.Abandoned, TimeOccurred = timestamp, UserName = userName, Value = hole.HoleStateIsAbandoned.ToString() };
                }
            }

            yield break;
        }
    }
}
