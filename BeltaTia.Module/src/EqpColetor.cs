using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp;
using System.ComponentModel;
using TalnerenLib;

namespace BeltaTia.Module
{
    [DefaultProperty("DESCEQPCOL")] 
    [DeferredDeletion(false)]             //  Referente a deletar um registro que já esta em uso no sistema.
    [OptimisticLocking(false)] // está sendo usado para desabilitar o smart lock no DevExpress
    public class EqpColetor : XPCustomObject  // este registro esta no banco
    {
        public EqpColetor(Session session): base(session) { } // Construtor herança da XPCustomObject

        // ATRIBUTOS
        #region ATRIBUTOS

        int _CODEQPCOL;
        /// <summary>
        /// Auto-incremented key, hidden from views.
        /// </summary>
        [Key(true)]                     // key gera para campos incrementados automaticamente, que compõem o PK
        [Browsable(false)]
        public int CODEQPCOL { get { return _CODEQPCOL; } set { SetPropertyValue("CODEQPCOL", ref _CODEQPCOL, value); } }

        public string ABREVEQPCOL { get { return _ABREVEQPCOL; } set { SetPropertyValue<string>("ABREVEQPCOL", ref _ABREVEQPCOL, value); } }
        string _ABREVEQPCOL;

        public string DESCEQPCOL { get { return _DESCEQPCOL; } set { SetPropertyValue<string>("DESCEQPCOL", ref _DESCEQPCOL, value); } }
        string _DESCEQPCOL;

        #endregion
    }
}
