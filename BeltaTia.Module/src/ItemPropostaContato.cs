/*
 * Persists, through XPO, one row joining a quotation item to a contact; every setter goes through
 * SetPropertyValue, so the session sees each change and saves it on commit.
 */
using DevExpress.Xpo;
using System.ComponentModel;

namespace BeltaTia.Module {
    /// <summary>
    /// Links a contact to a quotation item, with flags for which notifications the contact
    /// receives. It is shown by its contact.
    /// </summary>
    [DefaultProperty("CodContato")]
    public class ItemPropostaContato : XPLiteObject {
        int _CodItemPropostaContato;
        ItemProposta _CodItemProposta;
        Contato _CodContato;
        bool _NotificacaoLaudo;
        bool _NotificacaoRecebimento;
        /// <summary>
        /// Key(true) makes the storage generate this integer key on save, and Browsable(false)
        /// hides it from the user.
        /// </summary>
        [Browsable(false)]
        [Key(true)]
        public int CodItemPropostaContato {
            get { return _CodItemPropostaContato; }
            set { SetPropertyValue("CodItemPropostaContato", ref _CodItemPropostaContato, value); }
        }
        /// <summary>
        /// XPO pairs this reference with the collection that declares the same association name, so
        /// renaming it on only one side breaks the link.
        /// </summary>
        [Association("ItemPropostaContato-ItemProposta")]
        public ItemProposta CodItemProposta {
            get { return _CodItemProposta; }
            set { SetPropertyValue<ItemProposta>("CodItemProposta", ref _CodItemProposta, value); }
        }
        public Contato CodContato {
            get { return _CodContato; }
            set { SetPropertyValue<Contato>("CodContato", ref _CodContato, value); }
        }
        public bool NotificacaoLaudo {
            get { return _NotificacaoLaudo; }
            set { SetPropertyValue<bool>("NotificacaoLaudo", ref _NotificacaoLaudo, value); }
        }
        public bool NotificacaoRecebimento {
            get { return _NotificacaoRecebimento; }
            set { SetPropertyValue<bool>("NotificacaoRecebimento", ref _NotificacaoRecebimento, value); }
        }
        /// <summary>
        /// XPO calls this constructor with the session that owns the object when it loads or
        /// creates one.
        /// </summary>
        public ItemPropostaContato(Session session)
            : base(session) {
        }
    }
}
