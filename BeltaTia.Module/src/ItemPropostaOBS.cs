/*
 * Timestamped note attached to a proposal item through the ItemPropostaOBS-ItemProposta
 * association. It holds free text of up to 2000 characters, an author name and a Contato
 * reference. On creation, AfterConstruction fills in the author from the logged-in user and the
 * time, so callers only set the text and the item.
 */
using System;
using TalnerenLib;
using DevExpress.ExpressApp;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using System.ComponentModel;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;

namespace BeltaTia.Module
{
    [OptimisticLocking(false)]
    [DeferredDeletion(false)]
    public class ItemPropostaOBS : XPCustomObject
    {
        public ItemPropostaOBS(Session session) : base(session) { }

        int _CodItemPropostaOBS;

        [Key(true)]
        [Browsable(false)]
        public int CodItemPropostaOBS
        {
            get { return _CodItemPropostaOBS; }
            set { SetPropertyValue<int>("CodItemPropostaOBS", ref _CodItemPropostaOBS, value); }
        }

        ItemProposta _CodItemProposta;

        /// <summary>
        /// The association name must match the counterpart collection on ItemProposta so that XPO
        /// pairs both ends.
        /// </summary>
        [Association("ItemPropostaOBS-ItemProposta", typeof(ItemProposta))]
        public ItemProposta CodItemProposta
        {
            get { return _CodItemProposta; }
            set { SetPropertyValue<ItemProposta>("CodItemProposta", ref _CodItemProposta, value); }
        }

        DateTime _DhItemPropostaOBS;
        
        public DateTime DhItemPropostaOBS
        {
            get { return _DhItemPropostaOBS; }
            set { SetPropertyValue<DateTime>("DhItemPropostaOBS", ref _DhItemPropostaOBS, value); }
        }

        string _DescItemPropostaOBS;

        /// <summary>
        /// Column length of 2000 characters.
        /// </summary>
        [Size(2000)]
        public string DescItemPropostaOBS
        {
            get { return _DescItemPropostaOBS; }
            set { SetPropertyValue<string>("DescItemPropostaOBS", ref _DescItemPropostaOBS, value); }
        }

        string _AutorItemPropostaOBS;

        public string AutorItemPropostaOBS
        {
            get { return _AutorItemPropostaOBS; }
            set { SetPropertyValue<string>("AutorItemPropostaOBS", ref _AutorItemPropostaOBS, value); }
        }

        Contato _CodContatoAprovacao;

        public Contato CodContatoAprovacao
        {
            get { return _CodContatoAprovacao; }
            set { SetPropertyValue<Contato>("CodContatoAprovacao", ref _CodContatoAprovacao, value); }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // AfterConstruction runs for new objects only, not when a row is loaded; with no
            // logged-in Usuario the author stays unset.
            Usuario l_Usuario = SecuritySystem.CurrentUser as Usuario;
            if (l_Usuario != null)
            {
                // Looks the user up again by Registro in this object's own Session and takes the
                // name from that copy.
                Usuario usrSalvo = Session.FindObject<Usuario>(CriteriaOperator.Parse("Registro = ?", l_Usuario.Registro));
                AutorItemPropostaOBS = usrSalvo.UserName;
            }
            // Local time, set even when no user is logged in.
            DhItemPropostaOBS = DateTime.Now;
        }
    }
}
