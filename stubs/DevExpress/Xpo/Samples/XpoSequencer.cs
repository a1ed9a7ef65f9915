// Stand-in for the UserFriendlyID sample's XpoSequencer (named counters in the database): written from the callers in BeltaTia.
using System;
using DevExpress.Xpo;

namespace UserFriendlyID
{
    public static class XpoSequencer
    {
        // Next value of the named counter (1 for a new name), taken on the store's own connection and
        // committed at once, so concurrent callers never get the same number.
        public static int GetNextValue(IDataLayer dataLayer, string sequenceName)
        {
            var layer = dataLayer as SimpleDataLayer;
            if (layer == null) throw new ArgumentException("XpoSequencer needs a SimpleDataLayer.", "dataLayer");
            return layer.Store.NextSequencerValue(sequenceName);
        }
    }
}
