/*
 * Recomputes profiles on a profile invalidation: Update starts a calculation only when the mask
 * flags INVLD_PROFILE, and DoCalculation casts the owner to ProfileWorkboxEntityOwner and calls
 * UpdateProfiles.
 */
using System.Collections.Generic;

using Galmevo.EVLibrary;

namespace Galmevo.SPCommon.Printing
{
    public class SPProfileCalculation : BaseCalculation
    {
        private IEntityOwner _Owner;

        protected override void DoCalculation(List<string> problems)
        {
            (_Owner as ProfileWorkboxEntityOwner).UpdateProfiles();
        }

        public override void Update(IInvalidationSet mask, List<string> problems)
        {
            if (mask.IsInvalid(SPInvalidationSet.INVLD_PROFILE))
            {
                StartCalculation(problems);
            }
        }

        public override IEntityOwner Owner
        {
            get { return _Owner; }
            set { _Owner = value; }
        }
    }
}
