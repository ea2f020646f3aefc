/*
 * Builds the hole post for Cosmos from an SPHole. It combines the hole's design, type and material
 * names from the shared blast context, the strata intercepts, and flags that tell the receiver
 * which design rules it may apply. A separate check decides whether a hole has enough data to
 * send.
 */
using Cosmos.Holes.Contracts.Post;
using Galmevo.CommonDesign;
using static Galmevo.CommonDesign.BlastContext;
using Galmevo.EVLibrary;
using Galmevo.SPCommon;
using Galmevo.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cosmos.XApi
{
    // Dto's should not need to know anything else beyond SPHole (to reduce dependencies)
    public static class HolePostDto
    {
        internal static HolePost FromSPHole(SPHole x, bool includeInitiators)
        {
            // Hole type and material type are looked up by the hole's keys in the shared blast
            // context, and their names are sent instead of the keys.
            var holeType = Context.SPDesignData.HoleDefaults.HoleTypes[x.HoleType];

            // AllowTruncatedDesign is set when any local source applies: manual edits, a
            // temperature, strata, or non-Cosmos, MWD or SDOB rules. Initiator rules are disabled
            // by manual edits, non-Cosmos initiator rules or an assumed-wet hole. HasProfileTrace
            // needs a gamma log with at least one SPGammaLog entry.
            return new HolePost
            {
                Design = HoleDesignPostDto.FromSPHole(x, includeInitiators),
                DisableChangeDesignRules = x.CosmosDisableChangeDesignRules,
                HoleType = holeType.Name,
                MaterialType = Context.SPDefaultValues.MaterialTypes[x.MaterialType],
                StrataIntercepts = GetStrataIntercepts(x),
                Name = x.HoleID,
                GradeZ = (decimal?)x.DesignGradeRL,
                AllowTruncatedDesign = x.Loading.ManuallyEditted || x.Temperature != null || x.Loading.StrataCount > 0 || x.Loading.NonCosmosRuleApplied || x.Loading.MwdRulesApplied || x.Loading.SdobRulesApplied,
                DisableChangeInitiatorDesignRules = x.Loading.ManuallyEditted || x.Loading.NonCosmosInitiatorRuleApplied || x.AssumeWet,
                HasProfileTrace = x.GammaLog != null && x.SPGammaLog.Count > 0,
            };
        }

        /// <summary>
        /// Indicates whether we have sufficient data to send the hole from SPClient to MPCosmos.
        /// </summary>
        public static bool IsValidToSend(SPHole x)
        {
            // Requires a non-empty hole ID and that the design passes its own validity check.
            return !string.IsNullOrEmpty(x.HoleID) && HoleDesignPostDto.IsValidToSend(x);
        }

        private static SortedList<int, decimal> GetStrataIntercepts(SPHole hole)
        {

            // The default limit is 8, raised by feature flags.
            var interceptLimit = 8;   //defaulting to 8 strata intercepts
            if (SPFeatures.Allow12Intercepts)
            {
                interceptLimit = 12;
            }
            // Checked after the 12 flag, so 24 applies when both features are on.
            if (SPFeatures.Allow24Intercepts)
            {
                interceptLimit = 24;
            }

            

            var strataIntercepts = new SortedList<int, decimal>();
            // Stops at the smaller of the limit and the blast's intercept-name count, and keeps
            // only values from 0 up to below 100, keyed by 1-based position. For example, limit 8
            // with 3 names and intercepts -1, 3.5, 120 gives {2: 3.5}.
            for (var i = 0; i < Math.Min(interceptLimit, (hole.Owner as SPBlast).SPDefaultValues.InterceptNames.Count); i++)
                if (hole.Intercepts[i] >= 0 && hole.Intercepts[i] < 100)
                    strataIntercepts.Add(i + 1, (decimal)hole.Intercepts[i]);
            return strataIntercepts;
        }
    }
}
