/*
 * Read-only criteria parameter named CurrentDate235959 that evaluates to today at 23:59:59 local
 * time.
 */
using System;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp;

namespace BeltaTia.Module {
    public class CurrentDate235959Parameter : ReadOnlyParameter {
        public CurrentDate235959Parameter()
            : base("CurrentDate235959", typeof(DateTime)) {
        }

        public override object CurrentValue {
            get {
                
                // Tomorrow's midnight minus one second, recomputed on each read.
                return DateTime.Today.AddDays(1).AddSeconds(-1);
            }


        }
        
    }
}
