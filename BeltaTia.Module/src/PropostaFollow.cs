/*
 * Persistent follow-up entry linked to a Proposta through an association. It holds a date,
 * unlimited text and an acknowledged flag. New entries are dated with the current time. A
 * conditional appearance colours all items light coral while an entry is unacknowledged and its
 * date is before today. Historico exposes all follow-ups of the same proposal, including this one.
 */
using System;
using System.ComponentModel;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.Xpo;

namespace BeltaTia.Module
{
    [DeferredDeletion(false)]
    [OptimisticLocking(false)]
    [Appearance("caPropostaFollowAtrasada", FontColor = "Black", BackColor = "LightCoral", Priority=1, TargetItems = "*", Criteria = "(Reconhecido == false) && (DataFollow < LocalDateTimeToday())")]
    [DefaultProperty("DataFollow")]
    public class PropostaFollow : XPCustomObject
    {
        public PropostaFollow(Session session) : base(session) { } 
        
        private int _CodPropostaFollow;
        /// <summary>
        /// The key is generated by XPO on insert and hidden from generated views.
        /// </summary>
        [Key(true), Browsable(false)]
        public int CodPropostaFollow
        {
            get { return _CodPropostaFollow; }
            set { SetPropertyValue("CodPropostaFollow", ref _CodPropostaFollow, value); }
        }

        private Proposta _CodProposta;
        [Association("PropostaFollow-Proposta")]
        public Proposta CodProposta
        {
            get { return _CodProposta; }
            set { SetPropertyValue<Proposta>("CodProposta", ref _CodProposta, value); }
        }

        private DateTime _DataFollow;
        public DateTime DataFollow
        {
            get { return _DataFollow; }
            set { SetPropertyValue("DataFollow", ref _DataFollow, value); }
        }

        private string _DescFollow;
        [Size(SizeAttribute.Unlimited)]
        public string DescFollow
        {
            get { return _DescFollow; }
            set { SetPropertyValue<string>("DescFollow", ref _DescFollow, value); }
        }

        bool _Reconhecido;
        public bool Reconhecido
        {
            get { return _Reconhecido; }
            set { SetPropertyValue<bool>("Reconhecido", ref _Reconhecido, value); }
        }

        [NonPersistent]
        public XPCollection<PropostaFollow> Historico
        {
            get 
            {
                // Without a proposal, Historico returns null rather than an empty collection.
                if ( CodProposta == null )
                {
                    return null;
                }
                return CodProposta.Follows;
            }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Now includes the time of day, but the overdue rule compares against
            // LocalDateTimeToday(). An entry dated today at 10:00 is therefore not overdue until
            // the next day.
            DataFollow = System.DateTime.Now;
        }
    }
}
