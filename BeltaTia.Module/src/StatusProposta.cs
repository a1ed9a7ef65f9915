/*
 * Persists a proposal status that can own a set of reasons, with flags for whether a reason is
 * allowed or required. Statuses flagged Sistema have their description and type locked in the UI.
 * ObterStatusSistema fetches such a status by using a TipoStatusProposta value as its key.
 * TipoStatusDesc gives the display caption of the type without storing it.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using System.ComponentModel;
using DevExpress.Persistent.Validation;
using TalnerenLib;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.ConditionalAppearance;

namespace BeltaTia.Module
{
    [DefaultProperty("DescStatus")]
    [DefaultClassOptions]
    public class StatusProposta : XPLiteObject
    {
        public StatusProposta(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// The enum's numeric value is used directly as CodStatus, so each system status row must
        /// have a key equal to its enum value. GetObjectByKey returns null when no row has that
        /// key.
        /// </summary>
        public static StatusProposta ObterStatusSistema(Session session, TipoStatusProposta TipoStatus)
        {
            return session.GetObjectByKey<StatusProposta>(
                Convert.ToInt32(TipoStatus));
        }

        int _CodStatus;
        [Key(true)]
        [Browsable(false)]
        public int CodStatus
        {
            get { return _CodStatus; }
            set { SetPropertyValue<int>("CodStatus", ref _CodStatus, value); }
        }

        bool _Sistema;
        [DefaultValue(false)]
        [Appearance("appear_StatusProposta.Sistema", Enabled=false)]
        public bool Sistema
        {
            get { return _Sistema; }
            set { SetPropertyValue<bool>("Sistema", ref _Sistema, value); }
        }

        string _DescStatus;
        [Appearance("appear_StatusProposta.DescStatus", Enabled = false, Criteria = "Sistema = true")]
        public string DescStatus
        {
            get { return _DescStatus; }
            set { SetPropertyValue<string>("DescStatus", ref _DescStatus, value); }
        }

        TipoStatusProposta _TipoStatus;
        [Appearance("appear_StatusProposta.TipoStatus", Enabled = false, Criteria = "Sistema = true")]
        public TipoStatusProposta TipoStatus
        {
            get { return _TipoStatus; }
            set { SetPropertyValue<TipoStatusProposta>("TipoStatus", ref _TipoStatus, value); }
        }

        /// <summary>
        /// The value is not stored: it reads _TipoStatus on each access, so it always follows the
        /// current TipoStatus.
        /// </summary>
        [NonPersistent,
        DXDisplayName(typeof(TipoStatusProposta), "DescTipoStatus")]
        public string TipoStatusDesc
        {
            get
            {
                return CaptionHelper.GetDisplayText(_TipoStatus);
            }
        }

        bool _PermiteMotivo;
        [DefaultValue(false)]
        public bool PermiteMotivo
        {
            get { return _PermiteMotivo; }
            set { SetPropertyValue<bool>("PermiteMotivo", ref _PermiteMotivo, value); }
        }

        bool _ObrigaMotivo;
        [DefaultValue(false)]
        public bool ObrigaMotivo
        {
            get { return _ObrigaMotivo; }
            set { SetPropertyValue<bool>("ObrigaMotivo", ref _ObrigaMotivo, value); }
        }

        /// <summary>
        /// Aggregated makes the reasons part of the status, so they are edited with it and deleted
        /// when it is deleted.
        /// </summary>
        [Association("StatusProposta-MotivoStatusProposta"), Aggregated]
        public XPCollection<MotivoStatusProposta> MotivoStatusProposta
        {
            get
            {
                return GetCollection<MotivoStatusProposta>("MotivoStatusProposta");
            }
        }
    }
}
