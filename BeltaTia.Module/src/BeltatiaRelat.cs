/*
 * Extends the framework's ReportData record with one persisted flag, MostraRelatorio, which goes
 * through SetPropertyValue so the session tracks its changes.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Persistent.BaseImpl;

namespace BeltaTia.Module {
    public class BeltatiaRelat : ReportData {
        public BeltatiaRelat(Session session)
            : base(session) {
        }
        /// <summary>
        /// Ties the report to the given data type, which is passed on to the ReportData base.
        /// </summary>
        public BeltatiaRelat(Session session, Type dataType)
            : base(session, dataType) {
        }

        private bool _mostraRelatorio;
        /// <summary>
        /// SetPropertyValue is keyed by the property name "MostraRelatorio".
        /// </summary>
        public bool MostraRelatorio
        {
            get { return _mostraRelatorio; }
            set { SetPropertyValue<bool>("MostraRelatorio", ref _mostraRelatorio, value); }
        }
    }
}
