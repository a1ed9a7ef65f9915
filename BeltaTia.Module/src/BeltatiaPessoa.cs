/*
 * Defines the persistent base for business parties, people and companies alike, and a concrete
 * supplier subtype with a save-time duplicate-CPF rule. TpoPessoa drives most of the behaviour:
 * appearance rules hide the fields that do not apply, and validation rules fire only for the
 * matching type. Three pairs of properties share one backing field each (Nome/DescBusinessPessoa,
 * SobreNome/NomeFantasia, RG/InscrEstadual), so the same column holds either a person's or a
 * company's data. Validation is further limited to records that are not Empresa or whose Cadastro
 * is Definitivo. Before saving, a missing status defaults to active; after saving, Empresa records
 * are passed to a stored procedure when two configuration flags are both "S".
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using TalnerenLib;
using DevExpress.Data.Filtering;

namespace BeltaTia.Module 
{
    /// <summary>
    /// Rows are physically deleted rather than marked, and XPO keeps no optimistic-lock field for
    /// this hierarchy. The class is abstract, so only subclasses such as FornecedorDXAF are
    /// created, and Identificacao supplies their display text.
    /// </summary>
    [DevExpress.Xpo.OptimisticLocking(false)]
    [DevExpress.Xpo.DeferredDeletion(false)]
    [DefaultProperty("Identificacao")] // isso dará uma referência default para a propriedade
    public abstract class BeltatiaPessoa : XPCustomObject {
        public BeltatiaPessoa(Session session) : base(session) { }
        
        //-------------------------------------------------------------------
        #region Propriedades

        int _CodBusinessPessoa;
        [Key(true)]
        public int CodBusinessPessoa { get { return _CodBusinessPessoa; } set { SetPropertyValue("CodBusinessPessoa", ref _CodBusinessPessoa, value); } }

        string _DescBusinessPessoa;
        /// <summary>
        /// Required only for companies (Juridica) and shown only for them in detail views; a
        /// person's value in this same field is edited through Nome.
        /// </summary>
        [RuleRequiredField("", DefaultContexts.Save, TargetCriteria = "TpoPessoa='Juridica' and (Cadastro='Definitivo' or ObjectType.TypeName <> 'BeltaTia.Module.Empresa')")]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caDescBusinessPessoa", Visibility = ViewItemVisibility.Hide, Criteria = "TpoPessoa<>'Juridica'", Context = "DetailView")]
        [DevExpress.Xpo.Size(255)]
        public string DescBusinessPessoa { get { return _DescBusinessPessoa; } set { SetPropertyValue<string>("DescBusinessPessoa", ref _DescBusinessPessoa, value); } }

        /// <summary>
        /// Alias over the same field as DescBusinessPessoa, so a person's first name is stored in
        /// the DescBusinessPessoa column. For ProdutorRural, Nome stays visible and
        /// DescBusinessPessoa is hidden, and neither required rule applies.
        /// </summary>
        [PersistentAlias("DescBusinessPessoa")]
        [RuleRequiredField("", DefaultContexts.Save, TargetCriteria = "TpoPessoa='Fisica' and (Cadastro='Definitivo' or ObjectType.TypeName <> 'BeltaTia.Module.Empresa')")]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caNome", Visibility = ViewItemVisibility.Hide, Criteria = "TpoPessoa='Juridica'", Context = "DetailView")]
        [DevExpress.Xpo.Size(255)]
        public string Nome { get { return _DescBusinessPessoa; } set { SetPropertyValue<string>("Nome", ref _DescBusinessPessoa, value); } }

        string _NomeFantasia;
        [DevExpress.Xpo.Size(255)]
        [RuleRequiredField("", DefaultContexts.Save, TargetCriteria = "TpoPessoa='Juridica' and (Cadastro='Definitivo' or ObjectType.TypeName <> 'BeltaTia.Module.Empresa')")]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caNomeFantasia", Visibility = ViewItemVisibility.Hide, Criteria = "TpoPessoa<>'Juridica'", Context = "DetailView")]
        public string NomeFantasia { get { return _NomeFantasia; } set { SetPropertyValue<string>("NomeFantasia", ref _NomeFantasia, value); } }

        /// <summary>
        /// Shares _NomeFantasia, so a person's surname is stored as the trade name; Identificacao
        /// depends on this pairing.
        /// </summary>
        [PersistentAlias("NomeFantasia")]
        [DevExpress.Xpo.Size(255)]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caSobreNome", Visibility = ViewItemVisibility.Hide, Criteria = "TpoPessoa='Juridica'")]
        [RuleRequiredField("", DefaultContexts.Save, TargetCriteria = "TpoPessoa='Fisica' and (Cadastro='Definitivo' or ObjectType.TypeName <> 'BeltaTia.Module.Empresa')")]
        public string SobreNome { get { return _NomeFantasia; } set { SetPropertyValue<string>("SobreNome", ref _NomeFantasia, value); } }

        string _CNPJ;
        /// <summary>
        /// The inverted regex rejects a value made up only of spaces, dots, underscores, slashes or
        /// hyphens, i.e. an input mask with no digits: "  .   .   /    -  " fails,
        /// "12.345.678/0001-90" passes. ImmediatePostData pushes each change to the object at once,
        /// so appearances depending on it refresh.
        /// </summary>
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caCNPJ", Visibility = ViewItemVisibility.Hide, Criteria = "TpoPessoa='Fisica'")]
        [RuleRegularExpression("", DefaultContexts.Save, @"^[ ._/-]+$", CustomMessageTemplate = "\"{TargetPropertyName}\" não pode ficar em banco.",
        TargetCriteria = "TpoPessoa='Juridica' and (Cadastro='Definitivo' or ObjectType.TypeName <> 'BeltaTia.Module.Empresa')", InvertResult = true)]
        [DevExpress.Persistent.Base.ImmediatePostData]
        public string CNPJ { get { return _CNPJ; } set { SetPropertyValue<string>("CNPJ", ref _CNPJ, value); } }

        string _CPF;
        /// <summary>
        /// Same blank-mask check as CNPJ, applied to Fisica records instead.
        /// </summary>
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caCPF", Visibility = ViewItemVisibility.Hide, Criteria = "TpoPessoa='Juridica'")]
        [RuleRegularExpression("", DefaultContexts.Save, @"^[ ._/-]+$", CustomMessageTemplate = "\"{TargetPropertyName}\" não pode ficar em banco.", TargetCriteria = "TpoPessoa='Fisica' and (Cadastro='Definitivo' or ObjectType.TypeName <> 'BeltaTia.Module.Empresa')", InvertResult = true)]
        public string CPF { get { return _CPF; } set { SetPropertyValue<string>("CPF", ref _CPF, value); } }

        /// <summary>
        /// Picks the document for the type: CPF for Fisica, CNPJ for Juridica, both in one labelled
        /// string for ProdutorRural, and an empty string for any other value. OnSaved sends this
        /// value as pcnpj.
        /// </summary>
        public string CPF_CNPJ {
            get {
                switch(TpoPessoa) {
                    case TipoPessoa.Fisica: return CPF;
                    case TipoPessoa.Juridica: return CNPJ;
                    case TipoPessoa.ProdutorRural: return String.Format("CPF: {0}, CPNJ: {1}", CPF, CNPJ);
                    default: return "";
                }
            }
        }

        string _InscrEstadual;
        /// <summary>
        /// The editor is disabled while the record is marked exempt. The blank-mask check applies
        /// only to companies that are not exempt, so leaving the value blank requires ticking
        /// InscrEstadualIsento.
        /// </summary>
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caInscrEstadual", Visibility = ViewItemVisibility.Hide, Criteria = "TpoPessoa='Fisica'")]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caIEDesabilitaIsento", Enabled = false, Criteria = "InscrEstadualIsento='True'")]
        [RuleRegularExpression("", DefaultContexts.Save, @"^[ ._/-]+$", CustomMessageTemplate = "\"{TargetPropertyName}\" para ficar em banco é necessário marcar como Isento", TargetCriteria = "TpoPessoa='Juridica' and InscrEstadualIsento=false and (Cadastro='Definitivo' or ObjectType.TypeName <> 'BeltaTia.Module.Empresa')", InvertResult = true)]
        public string InscrEstadual { get { return _InscrEstadual; } set { SetPropertyValue<string>("InscrEstadual", ref _InscrEstadual, value); } }

        /// <summary>
        /// Shares _InscrEstadual, so a person's RG is stored in the state-registration column; it
        /// is required for Fisica.
        /// </summary>
        [PersistentAlias("InscrEstadual")]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caRG", Visibility = ViewItemVisibility.Hide, Criteria = "TpoPessoa='Juridica'")]
        [RuleRequiredField("", DefaultContexts.Save, TargetCriteria = "TpoPessoa='Fisica' and (Cadastro='Definitivo' or ObjectType.TypeName <> 'BeltaTia.Module.Empresa')")]
        public string RG { get { return _InscrEstadual; } set { SetPropertyValue<string>("RG", ref _InscrEstadual, value); } }

        bool _InscrEstadualIsento;
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caInscrEstadualIsento", Visibility = ViewItemVisibility.Hide, Criteria = "TpoPessoa='Fisica'")]
        [DevExpress.Persistent.Base.ImmediatePostData]
        public bool InscrEstadualIsento { get { return _InscrEstadualIsento; } set { SetPropertyValue<bool>("InscrEstadualIsento", ref _InscrEstadualIsento, value); } }

        /// <summary>
        /// Same exemption pattern as InscrEstadual, driven by InscrMunicipalIsento.
        /// </summary>
        string _InscrMunicipal;
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caInscrMunicipal", Visibility = ViewItemVisibility.Hide, Criteria = "TpoPessoa='Fisica'")]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caIMDesabilitaIsento", Enabled = false, Criteria = "InscrMunicipalIsento='True'")]
        [RuleRegularExpression("",DefaultContexts.Save,@"^[ ._/-]+$",CustomMessageTemplate = "\"{TargetPropertyName}\" para ficar em banco é necessário marcar como Isento", TargetCriteria = "TpoPessoa='Juridica' and InscrMunicipalIsento=false and (Cadastro='Definitivo' or ObjectType.TypeName <> 'BeltaTia.Module.Empresa')",  InvertResult = true)]
        public string InscrMunicipal { get { return _InscrMunicipal; } set { SetPropertyValue<string>("InscrMunicipal", ref _InscrMunicipal, value); } }

        bool _InscrMunicipalIsento;
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caInscrMunicipalIsento", Visibility = ViewItemVisibility.Hide, Criteria = "TpoPessoa='Fisica'")]
        [DevExpress.Persistent.Base.ImmediatePostData]
        public bool InscrMunicipalIsento { get { return _InscrMunicipalIsento; } set { SetPropertyValue<bool>("InscrMunicipalIsento", ref _InscrMunicipalIsento, value); } }

        Empresa _Holding;
        /// <summary>
        /// The lookup offers only Empresa records that have no holding of their own. The field is
        /// hidden for non-companies and for any record that some Empresa already names as its
        /// holding, so in the editor a holding cannot itself be given one.
        /// </summary>
        [Association("Beltatiapessoa-Holding"), DevExpress.Persistent.Base.DataSourceCriteria("IsNull(Holding)")]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caHolding", Visibility = ViewItemVisibility.Hide, Criteria = "(TpoPessoa<>'Juridica') or [<Empresa>][Holding = '@This.CodBusinessPessoa']")]
        public Empresa Holding { get { return _Holding; } set { SetPropertyValue<Empresa>("Holding", ref _Holding, value); } }

        Ramoativ _Ramo;
        /// <summary>
        /// Required for every type except CanaldeVenda, with the usual exception for non-Definitivo
        /// Empresa records.
        /// </summary>
        [RuleRequiredField("", DefaultContexts.Save, TargetCriteria = "(ObjectType.TypeName <> 'BeltaTia.Module.CanaldeVenda') and ((Cadastro='Definitivo') or (ObjectType.TypeName <> 'BeltaTia.Module.Empresa'))")]
        public Ramoativ Ramo { get { return _Ramo; } set { SetPropertyValue<Ramoativ>("Ramo", ref _Ramo, value); } }

        TipoCadastro _Cadastro;
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caCadastro")]
        public TipoCadastro Cadastro { get { return _Cadastro; } set { SetPropertyValue<TipoCadastro>("Cadastro", ref _Cadastro, value); } }

        string _HomePage;
        [RuleRegularExpression("", DefaultContexts.Save, @"^(https?://)?[A-z0-9.-]+\.[A-z]{2,}(/\S*)?$", CustomMessageTemplate = "Endereço de internet inválido",
        TargetCriteria = "Cadastro='Definitivo' or ObjectType.TypeName <> 'BeltaTia.Module.Empresa'")]
        public string HomePage { get { return _HomePage; } set { SetPropertyValue<string>("HomePage", ref _HomePage, value); } }

        string _EMail;
        [RuleRegularExpression("", DefaultContexts.Save, @"^[A-z0-9._%-]+@[A-z0-9.-]+\.[A-z]{2,}$", CustomMessageTemplate = "Email inválido",
        TargetCriteria = "Cadastro='Definitivo' or ObjectType.TypeName <> 'BeltaTia.Module.Empresa'")]
        public string EMail { get { return _EMail; } set { SetPropertyValue<string>("EMail", ref _EMail, value); } }

        [NonPersistent]
        public string Identificacao
        {
            // For Fisica, joins the trimmed first name and surname with one space, falling back to
            // whichever one is present or to an empty string; Nome " Ana" and SobreNome "Souza "
            // give "Ana Souza". Every other type uses only the trimmed NomeFantasia.
            get { 
                if(TpoPessoa == TipoPessoa.Fisica)
                {
                    if (string.IsNullOrEmpty(Nome)) 
                    {
                        if (string.IsNullOrEmpty(SobreNome)) return string.Empty;
                        return SobreNome.Trim();
                    }

                    if (string.IsNullOrEmpty(SobreNome)) return Nome.Trim();

                    return string.Format("{0} {1}", Nome.Trim(), SobreNome.Trim());
                }
                else
                {
                    if (string.IsNullOrEmpty(NomeFantasia)) return string.Empty;
                    return NomeFantasia.Trim();
                }
            }
        }

        /// <summary>
        /// Aggregated: the contacts belong to this record and are deleted along with it.
        /// </summary>
        [Aggregated, Association("Contato-BeltatiaPessoa")]
        public XPCollection<Contato> Contatos { get { return GetCollection<Contato>("Contatos"); } }

        decimal limiteCredito;
        public decimal LimiteCredito
        {
            get { return limiteCredito; }
            set { SetPropertyValue("LimiteCredito", ref limiteCredito, value); }
        }

        Contato contatoPadrao;
        /// <summary>
        /// Choices are limited to this record's own Contatos; the field is hidden while the key is
        /// still 0, as on a new object.
        /// </summary>
        [DataSourceProperty("Contatos"), DevExpress.ExpressApp.ConditionalAppearance.Appearance("caContatoPadrao", Visibility = ViewItemVisibility.Hide, Criteria = "CodBusinessPessoa = 0")]
        public Contato ContatoPadrao
        {
            get { return contatoPadrao; }
            set { SetPropertyValue("ContatoPadrao", ref contatoPadrao, value); }
        }
        /// <summary>
        /// Delayed: the address is fetched on first read rather than together with the record.
        /// OnSaved reads it many times, and only the first read loads it.
        /// </summary>
        [Delayed]
        [RuleRequiredField("", DefaultContexts.Save, TargetCriteria = "Cadastro='Definitivo' or ObjectType.TypeName <> 'BeltaTia.Module.Empresa'")]
        [DevExpress.Persistent.Base.ImmediatePostDataAttribute(true), DevExpress.Persistent.Base.EditorAlias("ObjectProperty")]
        public DXAF_Endereco Endereco
        {
            get { return GetDelayedPropertyValue<DXAF_Endereco>("Endereco"); }
            set { SetDelayedPropertyValue<DXAF_Endereco>("Endereco", value); }
        }
        ClassificacaoEmpresa _Classificacao;
        public ClassificacaoEmpresa Classificacao
        {
            get { return _Classificacao; }
            set { SetPropertyValue<ClassificacaoEmpresa>("Classificacao", ref _Classificacao, value); }
        }
        
        TipoPessoa _TpoPessoa;
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caTpPessoa")]
        [DevExpress.Persistent.Base.ImmediatePostData]
        public TipoPessoa TpoPessoa
        {
            get { return _TpoPessoa; }
            set { SetPropertyValue<TipoPessoa>("TpoPessoa", ref _TpoPessoa, value); }
        }

        /// <summary>
        /// XPO calls this only for newly created objects, so new records start as not exempt while
        /// loaded records keep their stored flags.
        /// </summary>
        public override void AfterConstruction() 
        {
            base.AfterConstruction();
            InscrEstadualIsento = false;
            InscrMunicipalIsento = false;
        }

        string _Adicional1;
        [DevExpress.Xpo.Size(300)]
        public string Adicional1 { get { return _Adicional1; } set { SetPropertyValue<string>("Adicional1", ref _Adicional1, value); } }

        string _Adicional2;
        [DevExpress.Xpo.Size(300)]
        public string Adicional2 { get { return _Adicional2; } set { SetPropertyValue<string>("Adicional2", ref _Adicional2, value); } }

        string _Adicional3;
        [DevExpress.Xpo.Size(300)]
        public string Adicional3 { get { return _Adicional3; } set { SetPropertyValue<string>("Adicional3", ref _Adicional3, value); } }

        string _Adicional4;
        [DevExpress.Xpo.Size(300)]
        public string Adicional4 { get { return _Adicional4; } set { SetPropertyValue<string>("Adicional4", ref _Adicional4, value); } }

        string _Adicional5;
        [DevExpress.Xpo.Size(300)]
        public string Adicional5 { get { return _Adicional5; } set { SetPropertyValue<string>("Adicional5", ref _Adicional5, value); } }

        Constantes _ConsStatus;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        [DevExpress.Persistent.Base.DataSourceCriteria("GruConsts = 44")]
        public Constantes ConsStatus { get { return _ConsStatus; } set { SetPropertyValue<Constantes>("ConsStatus", ref _ConsStatus, value); } }
        /// <summary>
        /// Reads as true only when the linked status has Abrev "A"; a null status reads as false.
        /// </summary>
        [NonPersistent]
        public bool StatusCadastro
        {
            get { return _ConsStatus == null ? false : _ConsStatus.Abrev == "A"; }
            // The lookup combines the DataSourceCriteria declared on ConsStatus with Abrev='A' or
            // 'I', so the attribute text and this query must stay in step. If no Constantes
            // matches, ConsStatus becomes null.
            set {
                char sAbrev = value ? 'A' : 'I';
                var DSC = (string)UniReflection.GetPropertyAttributeValue(this.GetType(), "ConsStatus", "DataSourceCriteria");
                ConsStatus = Session.FindObject<Constantes>(CriteriaOperator.Parse(DSC + " and Abrev='" + sAbrev + "'"));
            }
        }
  
        /// <summary>
        /// The default is applied before base.OnSaving so it is stored with this save; any record
        /// saved without a status becomes active.
        /// </summary>
        protected override void OnSaving() {
            if (_ConsStatus == null) StatusCadastro = true;
            base.OnSaving();
        }
        #endregion

        protected override void OnSaved()
        {
            base.OnSaved();

            // Both configuration values must equal "S" exactly; any other value turns replication
            // off.
            bool integrar =
                   CFGNetC.ObterValor(Session, "BELTATIA_CADASTROSDOUNIMASTER") == "S"
                && CFGNetC.ObterValor(Session, "INTEGRACAO_BELTATIA") == "S";

            // Only Empresa instances are replicated. Because this runs after the save,
            // CodBusinessPessoa already holds the generated key.
            if(integrar && this is Empresa)
            {
                // The command comes from the session's provider. Clearing its parameters first
                // keeps any left over from earlier use out of this call.
                DbCommand cmd = UniLIMSXPOOracleProvider.ObterComandoDaSessao(Session);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "PKGBELTATIA.ReplicaClienteUBParaFornecedor";
                cmd.Parameters.Clear();

                AddParameter(cmd, "pcodbusinesspessoa", CodBusinessPessoa);
                AddParameter(cmd, "pdescbusinesspessoa", DescBusinessPessoa);
                AddParameter(cmd, "pnomefantasia", NomeFantasia);
                // Because CPF_CNPJ is sent, a Fisica record passes its CPF here and a
                // ProdutorRural record the combined labelled text.
                AddParameter(cmd, "pcnpj", CPF_CNPJ);
                AddParameter(cmd, "pinscrestadual", InscrEstadual ?? "");
                AddParameter(cmd, "phomepage", HomePage ?? "");
                // Enum values are sent as their underlying integers.
                AddParameter(cmd, "pclassificacao", (int)Classificacao);
                AddParameter(cmd, "ptpopessoa", (int)TpoPessoa);
                AddParameter(cmd, "pemail", EMail ?? "");

                AddParameter(cmd, "pdescramoativ", Ramo != null ? Ramo.DescRamoativ : "");

                // Each address part falls back to "" when Endereco or the linked record is null;
                // the municipality is reached through the neighbourhood.
                AddParameter(cmd, "pdesclogra", Endereco != null ? (Endereco.CodLogra != null ? Endereco.CodLogra.DescLogra : "") : "");
                AddParameter(cmd, "pdescbairro", Endereco != null ? (Endereco.CodBairro != null ? Endereco.CodBairro.DescBairro : "") : "");
                AddParameter(cmd, "pdescmunicipio", Endereco != null ? (Endereco.CodBairro != null ? (Endereco.CodBairro.CodMunicipio != null ?  Endereco.CodBairro.CodMunicipio.DescMunicipio : "") : "") : "");
                AddParameter(cmd, "pabrevestado", Endereco != null ? (Endereco.CodEstado != null ? Endereco.CodEstado.AbrevEstado : "") : "");
                AddParameter(cmd, "pdescestado", Endereco != null ? (Endereco.CodEstado != null ? Endereco.CodEstado.DescEstado : "") : "");
                // Cep and Complemento may still be null here, and AddParameter turns null into
                // DBNull.
                AddParameter(cmd, "pcep", Endereco != null ? Endereco.Cep : "");
                AddParameter(cmd, "pcomplemento", Endereco != null ? Endereco.Complemento : "");
                // Numero is typed as Int16 and is sent as null when there is no address.
                AddParameter(cmd, "pnumero", Endereco != null ? (int?)Endereco.Numero : null, DbType.Int16);
                AddParameter(cmd, "pabrevtpologra", Endereco != null ? (Endereco.CodTpoLogra != null ? Endereco.CodTpoLogra.AbrevTpoLogra : "") : "");
                AddParameter(cmd, "pabrevtitlogra", Endereco != null ? (Endereco.CodTitLogra != null ? Endereco.CodTitLogra.AbrevTitLogra : "") : "");
                AddParameter(cmd, "pdescprep", Endereco != null ? (Endereco.CodPrep != null ? Endereco.CodPrep.DescPrep : "") : "");

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A null value becomes DBNull.Value. DbType is set only when given; otherwise the provider
        /// infers the type from the value.
        /// </summary>
        void AddParameter(DbCommand pComando, string ParameterName, object Value, DbType? type = null)
        {
            DbParameter objPar = pComando.CreateParameter();
            objPar.ParameterName = ParameterName;
            if (Value == null)
                objPar.Value = DBNull.Value;
            else
                objPar.Value = Value;

            if (type.HasValue)
                objPar.DbType = type.Value;

            pComando.Parameters.Add(objPar);
        }
    }

    /// <summary>
    /// Concrete subtype exposed in the UI with no members of its own; FornecedorDXAFRule validates
    /// it.
    /// </summary>
    [DevExpress.Persistent.Base.DefaultClassOptions]
    public class FornecedorDXAF : BeltatiaPessoa 
    { 
        public FornecedorDXAF(Session session) : base(session) { }
    }

    /// <summary>
    /// Code rule "ValidaFornCNPJCPF" checked in the Save context. SkipNullOrEmptyValues is false in
    /// both constructors, so IsValidInternal runs even when CPF and CNPJ are empty and makes the
    /// decision itself.
    /// </summary>
    [CodeRule]
    public class FornecedorDXAFRule : RuleBase<FornecedorDXAF>
    {
        public override System.Collections.ObjectModel.ReadOnlyCollection<string> UsedProperties
        {
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[] { "CNPJ", "CPF" }); }
        }
        public FornecedorDXAFRule() : base("ValidaFornCNPJCPF", "Save")
        {
            Properties.SkipNullOrEmptyValues = false;
        }
        public FornecedorDXAFRule(IRuleBaseProperties properties) : base(properties) { properties.SkipNullOrEmptyValues = false; }

        protected override bool IsValidInternal(FornecedorDXAF target, out string errorMessageTemplate)
        {
            errorMessageTemplate = string.Empty;

            // The duplicate check runs only for non-Juridica records that have a CPF and a
            // Definitivo Cadastro; every other record passes.
            bool temCPF = target.TpoPessoa != TipoPessoa.Juridica && !string.IsNullOrEmpty(target.CPF);

            if (temCPF && target.Cadastro == TipoCadastro.Definitivo) 
            {
                if (!existeCPF_CNPJ("CPF", target.CPF, target.CodBusinessPessoa, target.Session))
                {
                    errorMessageTemplate = "\"CPF\" já cadastrado.";
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Returns true when the document is free: no FornecedorDXAF has that value, or exactly one
        /// does and it is the target itself. For a target with code 7, one match with code 7 gives
        /// true; one match with code 9, or any two matches, gives false and the "já cadastrado"
        /// message.
        /// </summary>
        static bool existeCPF_CNPJ(string tipoDocumento, string numDocumento, int codPessoa, Session s)
        {
            // tipoDocumento is inserted as a property name, so it must name a property of
            // BeltatiaPessoa; the number is passed as a query parameter.
            CriteriaOperator critFilter = CriteriaOperator.Parse(String.Format("ObjectType.TypeName = 'BeltaTia.Module.FornecedorDXAF' AND {0} = ?", tipoDocumento), numDocumento);
            var fornecedores = new XPCollection<BeltatiaPessoa>(s, critFilter);
            if (fornecedores.Count > 0)
            {
                if (fornecedores.Count == 1)
                {
                    if (fornecedores[0].CodBusinessPessoa != codPessoa) return false;
                }
                else return false;
            }
            return true;
        }
    }
}
