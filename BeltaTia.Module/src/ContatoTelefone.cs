/*
 * Persistent phone entry linked to a Contato through the ContatoTelefone-Contato association. It
 * holds a phone type, a number and an extension, and exposes a read-only Descrição that joins the
 * number and extension for display.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.ExpressApp.DC;
using System.ComponentModel;
using DevExpress.Persistent.Validation;

namespace BeltaTia.Module
{
    /// <summary>
    /// DefaultProperty points at the computed Descrição, so views caption the record with number
    /// plus extension rather than the bare number.
    /// </summary>
    [DeferredDeletionAttribute(false), OptimisticLockingAttribute(false), DefaultProperty("Descrição")]
    public class ContatoTelefone : XPCustomObject, ICadastroUnimaster
    {
        private int _CodContatoTelefone;
        private Contato _CodContato;
        private TipoTelefone _Tipo;
        private String _Numero;
        private String _Ramal;

        public ContatoTelefone(Session session) : base(session) { }

        /// <summary>
        /// Key(true) lets XPO generate the key value, and Browsable(false) keeps it out of the UI.
        /// </summary>
        [Browsable(false)]
        [Key(true)]
        public int CodContatoTelefone
        {
            get { return _CodContatoTelefone; }
            set { SetPropertyValue<int>("CodContatoTelefone", ref _CodContatoTelefone, value); }
        }

        [Association("ContatoTelefone-Contato")]
        [Browsable(false)]
        public Contato CodContato
        {
            get { return _CodContato; }
            set { SetPropertyValue<Contato>("CodContato", ref _CodContato, value); }
        }

        public TipoTelefone Tipo
        {
            get { return _Tipo; }
            set { SetPropertyValue<TipoTelefone>("Tipo", ref _Tipo, value); }
        }

        public String Numero
        {
            get { return _Numero; }
            set { SetPropertyValue<String>("Numero", ref _Numero, value); }
        }

        public String Ramal
        {
            get { return _Ramal; }
            set { SetPropertyValue<String>("Ramal", ref _Ramal, value); }
        }

        public String Descrição
        {
            // The extension is appended only when present: Numero "3333-4444" with Ramal "12"
            // gives "3333-4444 R. 12", while a null or empty Ramal gives just "3333-4444".
            get { return String.IsNullOrEmpty(Ramal) ? Numero : Numero + " R. " + Ramal; }
        }

    }
}
