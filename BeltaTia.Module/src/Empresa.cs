/*
 * Company record built on BeltatiaPessoa, with collections for observations, follow-ups, branches
 * and groups. When Beltatia.IntegracaoUnilims is on, it is also tied to a supply sector row in the
 * UniLIMS Oracle schema. getSetorAbast reads the sector mapped to this company's CodBusinessPessoa
 * through raw SQL on the session's connection, and creates it when asked. OnChanged uses the same
 * lookup to keep that sector's description in step with the company name. EmpresaRule is a code
 * validation rule bound to the Save context.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.Data;
using DevExpress.Xpo.Metadata;
using DevExpress.Persistent.Base.General;
using DevExpress.Persistent.Base.Security;
using System.Data.OracleClient;
using System.Data.Common;

namespace BeltaTia.Module
{
    [DefaultClassOptions]
    public class Empresa : BeltatiaPessoa, ICadastroUnimaster
    {
        private bool clienteInadimplente;

        public Empresa(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// The delinquency flag is hidden while CodBusinessPessoa is 0, so it only shows once the
        /// company has a business code.
        /// </summary>
        [Appearance("HideFilho", Visibility = ViewItemVisibility.Hide, Criteria="CodBusinessPessoa = 0")]
        public bool ClienteInadimplente
        {
            get { return clienteInadimplente; }
            set { SetPropertyValue<bool>("ClienteInadimplente", ref clienteInadimplente, value); }
        }

        /// <summary>
        /// Renames the linked sector when a name field changes. A null oldValue skips first
        /// assignments, which have no earlier name. A CodBusinessPessoa of 0 skips companies that
        /// have no mapping key.
        /// </summary>
        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);
            if (oldValue != null && this.CodBusinessPessoa != 0 && Beltatia.IntegracaoUnilims)
            {
                if (propertyName == "DescBusinessPessoa" || propertyName == "NomeFantasia" || propertyName == "Nome")
                {
                    if (oldValue != newValue && CodBusinessPessoa != 0)
	                {
                        // Passing false only looks up the mapping and never inserts a sector here,
                        // so a company without a sector stays without one.
                        int? codSetorAbast = getSetorAbast(false);
                        if (codSetorAbast.HasValue)
                        {
                            SetorAbast setorAbast = Session.FindObject<SetorAbast>(new BinaryOperator("CODSETORABAST", codSetorAbast));
                            if (setorAbast != null)
                            {
                                // The description is recomputed from DescBusinessPessoa whichever
                                // of the three name properties changed, and is truncated to 50
                                // characters.
                                setorAbast.DESCSETORABAST = NomeSetorAbast();
                                setorAbast.Save();
                            }
                        }
                    }
                }
            }
        }

        [AggregatedAttribute]
        [Association("EmpresaOBS-Empresa")]
        public XPCollection<EmpresaOBS> Observacoes
        {
            get
            {
                return GetCollection<EmpresaOBS>("Observacoes");
            }
        }

        /// <summary>
        /// The branch picker offers only objects of exactly this type that have no holding of their
        /// own and whose TpoPessoa is Juridica.
        /// </summary>
        [Association("Beltatiapessoa-Holding"), DataSourceCriteria("IsExactType(@This,'BeltaTia.Module.Empresa') && IsNull(Holding) && (TpoPessoa=='Juridica')")]
        public XPCollection<BeltatiaPessoa> Filiais
        {
            get
            {
                return GetCollection<BeltatiaPessoa>("Filiais");
            }
        }

        /// <summary>
        /// The sector name is the first 50 characters of DescBusinessPessoa. An 80-character name
        /// yields 50 characters, and a 20-character name is kept whole. DescBusinessPessoa must be
        /// non-null, since Substring is called on it.
        /// </summary>
        public String NomeSetorAbast()
        {
            return DescBusinessPessoa.Substring(0, Math.Min(50, DescBusinessPessoa.Length));
        }

        /// <summary>
        /// Returns the sector code mapped to this company. It returns null when integration is off,
        /// or when no mapping exists and CriarSeNaoExistir is false. With true, it creates the
        /// sector and mapping rows and returns the new code.
        /// </summary>
        public int? getSetorAbast(Boolean CriarSeNaoExistir)
        {
            int? codSetorAbast = null;

            if (Beltatia.IntegracaoUnilims)
            {
                // The command is obtained from the XPO session through UniLIMSXPOOracleProvider,
                // so the query runs on the session's Oracle connection.
                using (DbCommand Comando = UniLIMSXPOOracleProvider.ObterComandoDaSessao(Session))
                {
                    Comando.CommandType = System.Data.CommandType.Text;
                    Comando.CommandText = "SELECT CODSETORABAST FROM SETORABASTCLIENTEUB WHERE CODBUSINESSPESSOA = :codbusinesspessoa";

                    DbParameter ParametroPessoa = Comando.CreateParameter();
                    ParametroPessoa.ParameterName = "codbusinesspessoa";
                    ParametroPessoa.Value = this.CodBusinessPessoa;
                    Comando.Parameters.Add(ParametroPessoa);

                    using (DbDataReader SetorAbastR = Comando.ExecuteReader())
                    {
                        if (SetorAbastR.Read())
                        {
                            // If several mappings exist for the same company, only the first row
                            // read is used.
                            codSetorAbast = Convert.ToInt32(SetorAbastR["CODSETORABAST"]);
                        }
                    }
                }

                if (CriarSeNaoExistir && !codSetorAbast.HasValue)
                {
                    using (DbCommand Comando = UniLIMSXPOOracleProvider.ObterComandoDaSessao(Session))
                    {

                        // The new code is the current maximum plus one, or 1 when setorabast is
                        // empty because nvl turns the null max into 1; for example, a max of 7
                        // gives 8. RETURNING hands the code back through the output parameter read
                        // below.
                        Comando.CommandText = "insert into setorabast(codsetorabast, descsetorabast) values (nvl((select max(codsetorabast)+1 from setorabast), 1), :descsetorabast) returning codsetorabast into :codsetorabast";

                        DbParameter Parametro = Comando.CreateParameter();
                        Parametro.ParameterName = "codsetorabast";
                        Parametro.DbType = System.Data.DbType.Int32;
                        Parametro.Direction = System.Data.ParameterDirection.Output;
                        Comando.Parameters.Add(Parametro);

                        Parametro = Comando.CreateParameter();
                        Parametro.ParameterName = "descsetorabast";
                        Parametro.Value = NomeSetorAbast();
                        Comando.Parameters.Add(Parametro);

                        Comando.ExecuteNonQuery();
                        codSetorAbast = Convert.ToInt32(Comando.Parameters["codsetorabast"].Value);

                        Comando.CommandText = "INSERT INTO SETORABASTCLIENTEUB (CODBUSINESSPESSOA, CODSETORABAST) VALUES (:codbusinesspessoa, :codsetorabast)";
                        // The same command object is reused for the mapping insert, so the first
                        // statement's parameters are cleared before the new pair is bound.
                        Comando.Parameters.Clear();

                        Parametro = Comando.CreateParameter();
                        Parametro.ParameterName = "codbusinesspessoa";
                        Parametro.Value = CodBusinessPessoa;
                        Comando.Parameters.Add(Parametro);

                        Parametro = Comando.CreateParameter();
                        Parametro.ParameterName = "codsetorabast";
                        Parametro.Value = codSetorAbast.Value;
                        Comando.Parameters.Add(Parametro);

                        Comando.ExecuteScalar();
                    }
                }
            }

            return codSetorAbast;
        }

        [Association("EmpresaFollow-Empresa")]
        [Aggregated]
        public XPCollection<EmpresaFollow> Follows
        {
            get
            {
                return GetCollection<EmpresaFollow>("Follows");
            }
        }

        [Association("RelEmpresaGrupo", typeof(EmpresaGrupo), UseAssociationNameAsIntermediateTableName = true)]
        public XPCollection Grupos
        {
            get
            {
                return GetCollection("Grupos");
            }
        }
        [DevExpress.Xpo.NonPersistent, GenerateListViewColumn(false)]
        public String GruposText
        {
            get
            {
                // Builds a comma-separated list of group descriptions; for example, groups A and B
                // give "A, B". While the object is loading, it returns an empty string without
                // touching the Grupos collection.
                if (!IsLoading)
                {
                    String LabelsText = "";
                    foreach (EmpresaGrupo Label in Grupos)
                    {
                        if (LabelsText != "")
                            LabelsText += ", ";
                        LabelsText += Label.DescEmpresaGrupo;
                    }
                    return LabelsText;
                }
                return "";
            }
        }
    }

    [CodeRule()]
    public class EmpresaRule : RuleBase<Empresa>
    {
        /// <summary>
        /// Declares CPF and CNPJ as the properties this rule reports against, so its results attach
        /// to those fields.
        /// </summary>
        public override System.Collections.ObjectModel.ReadOnlyCollection<string> UsedProperties
        {
            get
            {
                string[] result = new string[] { "CPF", "CNPJ" };
                return new System.Collections.ObjectModel.ReadOnlyCollection<string>(result);
            }
        }


        /// <summary>
        /// Registers the rule under the id ValidaEmpresaCNPJCPF for the Save context. Setting
        /// SkipNullOrEmptyValues to false makes it evaluate even when CPF and CNPJ are empty.
        /// </summary>
        public EmpresaRule()
            : base("ValidaEmpresaCNPJCPF", DefaultContexts.Save)
        {
            Properties.SkipNullOrEmptyValues = false;
        }

        public EmpresaRule(IRuleBaseProperties properties)
            : base(properties)
        {
            properties.SkipNullOrEmptyValues = false;
        }

        protected override bool IsValidInternal(Empresa target, out String errorMessageTemplate)
        {
            errorMessageTemplate = String.Empty;
            return true;
        }
    }
}
