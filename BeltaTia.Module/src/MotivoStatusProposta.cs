using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using System.ComponentModel;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo.DB;
using TalnerenLib;

namespace BeltaTia.Module
{
    [DefaultProperty("DescMotivo")]
    [DefaultClassOptions]
    public class MotivoStatusProposta : XPLiteObject
    {
        public MotivoStatusProposta(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        int _CodMotivo;
        [Key(true)]
        [Browsable(false)]
        public int CodMotivo
        {
            get { return _CodMotivo; }
            set { SetPropertyValue<int>("CodMotivo", ref _CodMotivo, value); }
        }

        StatusProposta _StatusProposta;
        /// <summary>
        /// The association name must match the one on StatusProposta.MotivoStatusProposta. Setting
        /// this reference adds the reason to that status's collection, and because that side is
        /// Aggregated, the reason is deleted along with its status.
        /// </summary>
        [Association("StatusProposta-MotivoStatusProposta")]
        public StatusProposta StatusProposta
        {
            get { return _StatusProposta; }
            set { SetPropertyValue<StatusProposta>("StatusProposta", ref _StatusProposta, value); }
        }

        string _DescMotivo;
        [DevExpress.Xpo.DisplayName("Motivo")]
        public string DescMotivo
        {
            get { return _DescMotivo; }
            set { SetPropertyValue<string>("DescMotivo", ref _DescMotivo, value); }
        }
    }
}
