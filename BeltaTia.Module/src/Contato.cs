/*
 * Defines a persistent contact whose fields are stored through XPO and whose views are shaped by
 * conditional appearance rules, most of which lock editing once AutorizadoInternet is true. The
 * company lookup is fed by EmpresasProposta, which is built from a proposal held only in memory
 * through CodProposta. That same proposal decides whether the company is shown and whether it is
 * required. Principal phone and e-mail are each edited through a pair of properties, and only one
 * of each pair is visible, depending on whether the matching collection is empty. The OnChanged
 * override adds any chosen principal phone or e-mail to its owning collection. Descricao and Nome
 * build display text from the name, the company and the principal contacts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Base;

namespace BeltaTia.Module
{
    /// <summary>
    /// Optimistic locking is turned off, so concurrent saves are not checked against a lock field.
    /// With deferred deletion off, Delete removes the row instead of marking it. The Delete action
    /// is disabled while AutorizadoInternet is true.
    /// </summary>
    [DevExpress.Xpo.OptimisticLocking(false)]
    [DevExpress.Xpo.DeferredDeletion(false)]
    [DevExpress.ExpressApp.ConditionalAppearance.Appearance("appearContato_Actions_AutorizadoInternet", AppearanceItemType = "Action", TargetItems = "Delete", Enabled = false, Criteria = "AutorizadoInternet = true")]
    public class Contato : XPCustomObject, IContato, ICadastroUnimaster
    {
        public Contato(Session session)
            : base(session)
        {
        }

        private int codContato;
        /// <summary>
        /// Key(true) makes XPO generate this integer key when the object is first saved.
        /// </summary>
        [Key(true)]
        [Browsable(false)]
        public int CodContato
        {
            get { return codContato; }
            set { SetPropertyValue<int>("CodContato", ref codContato, value); }
        }

        private Proposta _CodProposta;
        /// <summary>
        /// Not persisted, so it is set again on each use. Calling OnChanged with its name lets
        /// views re-evaluate the IsNull(CodProposta) criteria on CodBusinessPessoa.
        /// </summary>
        [NonPersistent]
        [Browsable(false)]
        public Proposta CodProposta
        {
            get { return _CodProposta; }
            set
            {
                _CodProposta = value;
                OnChanged("CodProposta");
            }
        }

        private string descContato;
        [RuleRequiredField("ruleContatoDescContato", DefaultContexts.Save ,CustomMessageTemplate="É necessário preecher o nome do contato")]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("appearContato_DescContato_AutorizadoInternet", Enabled = false, Criteria = "AutorizadoInternet = true")]
        public string DescContato
        {
            get { return descContato; }
            set { SetPropertyValue<string>("DescContato", ref descContato, value); }
        }

        private string sobrenome;
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("appearContato_Sobrenome_AutorizadoInternet", Enabled = false, Criteria = "AutorizadoInternet = true")]
        public string Sobrenome
        {
            get { return sobrenome; }
            set { SetPropertyValue<string>("Sobrenome", ref sobrenome, value); }
        }
        
        private string setor;
        public string Setor
        {
            get { return setor; }
            set { SetPropertyValue<string>("Setor", ref setor, value); }
        }

        private List<Empresa> _EmpresasProposta;

        /// <summary>
        /// Matches companies by CodBusinessPessoa rather than by reference, so the same company
        /// loaded as another instance is not added twice. It needs _EmpresasProposta to be
        /// non-null, which the EmpresasProposta getter ensures before calling it.
        /// </summary>
        private bool ContemEmpresa(Empresa e)
        {
            foreach (Empresa empresa in _EmpresasProposta)
            {
                if (empresa.CodBusinessPessoa == e.CodBusinessPessoa)
                    return true;
            }
            return false;
        }
        [NonPersistent]
        public List<Empresa> EmpresasProposta
        {
            // The list is cached and only grows. Each read appends whichever of the proposal's
            // requesting, billing and contracting companies is not yet present. If all three are
            // the same company, the list holds one entry. Entries from an earlier CodProposta stay
            // in the list after it changes.
            get
            {
                if (_EmpresasProposta == null)
                {
                    _EmpresasProposta = new List<Empresa>();
                }
                if (CodProposta != null)
                {
                    if ( (CodProposta.CodEmpresaSolicit != null) && (!ContemEmpresa(CodProposta.CodEmpresaSolicit)))
                    {
                        _EmpresasProposta.Add(CodProposta.CodEmpresaSolicit);
                    }
                    if ((CodProposta.CodEmpresaFat != null) && (!ContemEmpresa(CodProposta.CodEmpresaFat)))
                    {
                        _EmpresasProposta.Add(CodProposta.CodEmpresaFat);
                    }
                    if ((CodProposta.CodEmpresaContr != null) && (!ContemEmpresa(CodProposta.CodEmpresaContr)))
                    {
                        _EmpresasProposta.Add(CodProposta.CodEmpresaContr);
                    }
                }
                return _EmpresasProposta;
            }
        }
        


        private string cargo;
        public string Cargo
        {
            get { return cargo; }
            set { SetPropertyValue<string>("Cargo", ref cargo, value); }
        }
        
        private BeltatiaPessoa codBusinessPessoa;
        /// <summary>
        /// The company is required on save only when a proposal is set, and it is hidden when none
        /// is set. DataSourceProperty limits the lookup to the companies of the proposal.
        /// </summary>
        [Association("Contato-BeltatiaPessoa")]
        [RuleRequiredField("ruleContato_CodBusinessPessoa", DefaultContexts.Save, CustomMessageTemplate = "É necessário selecionar a empresa", TargetCriteria="Not(IsNull(CodProposta))")]
        [DataSourceProperty("EmpresasProposta")]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caContato_CodBusinessPessoa",  Visibility = ViewItemVisibility.Hide, Criteria = "IsNull(CodProposta)")]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("appearContato_Empresa_AutorizadoInternet", Enabled = false, Criteria = "AutorizadoInternet = true")]
        public BeltatiaPessoa CodBusinessPessoa
        {
            get { return codBusinessPessoa; }
            set
            {
                SetPropertyValue<BeltatiaPessoa>("CodBusinessPessoa", ref codBusinessPessoa, value);                
            }
        }

        private PessoaSexo _Sexo;
        public PessoaSexo Sexo
        {
            get { return _Sexo; }
            set { SetPropertyValue("Sexo", ref _Sexo, value); }
        }

        private DateTime _Aniversario;
        public DateTime Aniversario
        {
            get { return _Aniversario; }
            set { SetPropertyValue("Aniversario", ref _Aniversario, value); }
        }

        /// <summary>
        /// Shown when no company is set or the company is exactly an Empresa; hidden for any other
        /// BeltatiaPessoa type, including Empresa subclasses.
        /// </summary>
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caAprovaProposta", Visibility = ViewItemVisibility.Hide,
             Criteria = "(!IsNull(CodBusinessPessoa)) && (!IsExactType(CodBusinessPessoa, 'BeltaTia.Module.Empresa'))")]
        public bool AprovaProposta
        {
            get { return _AprovaProposta; }
            set { SetPropertyValue("AprovaProposta", ref _AprovaProposta, value); }
        }
        private bool _AprovaProposta;

        /// <summary>
        /// Uses the same visibility rule as AprovaProposta.
        /// </summary>
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caRecebeAvisoRecebimento", Visibility = ViewItemVisibility.Hide,
            Criteria = "(!IsNull(CodBusinessPessoa)) && (!IsExactType(CodBusinessPessoa, 'BeltaTia.Module.Empresa'))")]
        public bool RecebeAvisoRecebimento
        {
            get { return _RecebeAvisoRecebimento; }
            set { SetPropertyValue("RecebeAvisoRecebimento", ref _RecebeAvisoRecebimento, value); }
        }
        private bool _RecebeAvisoRecebimento;

        /// <summary>
        /// Aggregated makes each phone part of this contact, so phones are saved and deleted
        /// together with it.
        /// </summary>
        [Association("ContatoTelefone-Contato")]
        [Aggregated]
        public XPCollection<ContatoTelefone> Telefones
        {
            get
            {
                return GetCollection<ContatoTelefone>("Telefones");
            }
        }

        private ContatoTelefone _TelefonePrincipal;
        /// <summary>
        /// Shown only when at least one phone exists. It is chosen from Telefones, and setting it
        /// also adds the phone to Telefones through OnChanged.
        /// </summary>
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caContato_TelefonePrincipal", Visibility = ViewItemVisibility.Hide,
           Criteria = "Telefones.Count=0")]
        [DataSourceProperty("Telefones")]
        public ContatoTelefone TelefonePrincipal
        {
            get
            {
                return _TelefonePrincipal;
            }
            set
            {
                SetPropertyValue("TelefonePrincipal", ref _TelefonePrincipal, value);
            }
        }

        /// <summary>
        /// Aliases TelefonePrincipal and is shown only when Telefones is empty. With the
        /// ObjectProperty editor, a first phone can be created in place. The setter goes through
        /// TelefonePrincipal, so that phone is added to the collection as well.
        /// </summary>
        [PersistentAlias("TelefonePrincipal")]
        [EditorAlias("ObjectProperty")]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caContato_TelefonePrincipal_Novo", Visibility = ViewItemVisibility.Hide,
          Criteria = "Telefones.Count>0")]
        public ContatoTelefone TelefonePrincipal_Novo
        {
            get { return TelefonePrincipal; }
            set { TelefonePrincipal = value; }
        }
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("appearContato_Emails_AutorizadoInternet", Enabled = false, Criteria = "AutorizadoInternet = true")]
        [Association("ContatoEmail-Contato")]
        [Aggregated()]        
        public XPCollection<ContatoEmail> Emails
        {
            get
            {
                return GetCollection<ContatoEmail>("Emails");
            }
        }

        private ContatoEmail _EmailPrincipal;
        /// <summary>
        /// Works like TelefonePrincipal, with a visibility rule based on Emails.Count. Editing is
        /// also locked while AutorizadoInternet is true.
        /// </summary>
        [DataSourceProperty("Emails")]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("appearContato_EmailPrincipal_AutorizadoInternet", Enabled = false, Criteria = "AutorizadoInternet = true")]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caContato_EmailPrincipal", Visibility = ViewItemVisibility.Hide,
          Criteria = "Emails.Count=0")]
        public ContatoEmail EmailPrincipal
        {
            get
            {
                return _EmailPrincipal;
            }
            set
            {
                SetPropertyValue("EmailPrincipal", ref _EmailPrincipal, value);
            }
        }

        /// <summary>
        /// Is the e-mail counterpart of TelefonePrincipal_Novo. It is visible only when Emails is
        /// empty, and assigning it passes through EmailPrincipal.
        /// </summary>
        [PersistentAlias("EmailPrincipal")]
        [EditorAlias("ObjectProperty")]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("appearContato_EmailPrincipal_Novo_AutorizadoInternet", Enabled = false, Criteria = "AutorizadoInternet = true")]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caContato_EmailPrincipal_Novo", Visibility = ViewItemVisibility.Hide,
          Criteria = "Emails.Count>0")]
        public ContatoEmail EmailPrincipal_Novo
        {
            get { return EmailPrincipal; }
            set { EmailPrincipal = value; }
        }

        [NonPersistent]
        public string NomeSobreNome
        {
            get
            {
                // A null part becomes empty text, so a contact with no surname still ends with a
                // trailing space.
                return this.DescContato + " " + this.Sobrenome;
            }            
        }

        [NonPersistent]
        public string Descricao
        {
            get
            {
                // Adds a parenthesised list of the company, the principal phone and the principal
                // e-mail, in that order, skipping any that are null. For example, with name A,
                // surname B, no company, phone 1234 and no e-mail, the result is "A B (Fone:
                // 1234)". With none of the three, the result is just "A B".
                string s = this.DescContato + " " + this.Sobrenome;                
                string d = "";
                if (this.CodBusinessPessoa != null)
                {
                    d = d + "Empresa: " + this.CodBusinessPessoa.DescBusinessPessoa;
                }
                if (this.TelefonePrincipal != null)
                {
                    if (d != "")
                        d = d + ", ";
                    d = d + "Fone: " + this.TelefonePrincipal.Numero;
                }
                if (this.EmailPrincipal != null)
                {
                    if (d != "")
                        d = d + ", ";
                    d = d + "E-mail: " + this.EmailPrincipal.Email;
                }
                if (d != "")
                    s = s + " (" + d + ")";

                return s;
            }            
        }

        private string _departamento;
        public string Departamento
        {
            get { return _departamento; }
            set { SetPropertyValue<string>("Departamento", ref _departamento, value); }
        }

        private bool _AutorizadoInternet;
        public bool AutorizadoInternet
        {
            get { return _AutorizadoInternet; }
            set { SetPropertyValue<bool>("AutorizadoInternet", ref _AutorizadoInternet, value); }
        }

        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            // The base call runs first, so the change notification is raised before the collection
            // is touched. Setting null adds nothing and removes nothing, so a previous principal
            // stays in the collection.
            base.OnChanged(propertyName, oldValue, newValue);
            if (propertyName == "TelefonePrincipal")
            {
                if (newValue != null)
                {
                    this.Telefones.Add(newValue as ContatoTelefone);
                }
            }
            if (propertyName == "EmailPrincipal")
            {
                if (newValue != null)
                {
                    this.Emails.Add(newValue as ContatoEmail);
                }
            }
        }



        private string _Adicional1;
        /// <summary>
        /// Size(300) sets the column length for each of the five extra text fields.
        /// </summary>
        [Size(300)]
        public string Adicional1
        {
            get { return _Adicional1; }
            set { SetPropertyValue<string>("Adicional1", ref _Adicional1, value); }
        }


        private string _Adicional2;
        [Size(300)]
        public string Adicional2
        {
            get { return _Adicional2; }
            set { SetPropertyValue<string>("Adicional2", ref _Adicional2, value); }
        }


        private string _Adicional3;
        [Size(300)]
        public string Adicional3
        {
            get { return _Adicional3; }
            set { SetPropertyValue<string>("Adicional3", ref _Adicional3, value); }
        }

        private string _Adicional4;
        [Size(300)]
        public string Adicional4
        {
            get { return _Adicional4; }
            set { SetPropertyValue<string>("Adicional4", ref _Adicional4, value); }
        }

        private string _Adicional5;
        [Size(300)]
        public string Adicional5
        {
            get { return _Adicional5; }
            set { SetPropertyValue<string>("Adicional5", ref _Adicional5, value); }
        }

        #region IContato Members

        [NonPersistent]
        public string Nome
        {
            // Joins the name and surname with a char space, so the text matches NomeSobreNome.
            get { return DescContato + ' ' + Sobrenome; }
        }

        [NonPersistent]
        public string Email
        {
            get
            {
                // Returns an empty string, never null, when there is no principal e-mail.
                if (EmailPrincipal != null)
                    return EmailPrincipal.Email;
                return "";
            }
        }

        #endregion
    }
}
