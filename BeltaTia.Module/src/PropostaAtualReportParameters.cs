/*
 * Collects the filters a user fills in for a proposal report and turns them into XPO criteria.
 * GetCriteria and GetCriteria(Type) first call Validar, which demands a creation period, a
 * proposal or a contract validity start. They then AND together one condition per filled field,
 * walking from the report row to its proposal: CodProposta here, CodPropostaContrato in the
 * subclass. The date setters keep each range ordered and stretched to whole days, Produtos holds
 * the chosen commercial objects and feeds a product condition, and ToString renders the filters as
 * a caption line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Reports;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using System.ComponentModel;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
namespace BeltaTia.Module
{
    [NonPersistent]
    public class PropostaAtualReportParameters : ReportParametersObjectBase, IPropertyChanged
    {

        /// <summary>
        /// The product picker tells which property its list changed; the form reads it again.
        /// </summary>
        public void ChangedProperty(string propertyName)
        {
            // The lookup is by name, so propertyName is expected to be a declared property such as
            // Produtos. SetModified then flags that single member instead of the whole object.
            ObjectSpace.SetModified(this, XafTypesInfo.Instance.FindTypeInfo(GetType()).FindMember(propertyName));
        }
        
        #region Campos

        /// <summary>
        /// The date fields hold normalized values: the property setters cut each start to 00:00 and
        /// stretch each end to 23:59:59 of its day, so Between in the criteria covers whole days.
        /// </summary>
        private DateTime? _DataCriacao_Inicial;
        private DateTime? _DataCriacao_Final;
        private Empresa _CodEmpresaSolicitante;
        private Empresa _CodEmpresaContratante;
        private Empresa _CodEmpresaFaturamento;
        private StatusProposta _Status;
        private MotivoStatusProposta _MotivoStatus;
        private CanaldeVenda _CanalVenda;
        private Proposta _CodProposta;
        private DateTime? _DataValidadeContrato_Inicial;
        private DateTime? _DataValidadeContrato_Final;
        private Ramoativ _Ramo;

        #endregion
        
        #region Construtor

        public PropostaAtualReportParameters(IObjectSpace objectSpace, Type reportDataType)
            : base(objectSpace, reportDataType)
        {
        }

        #endregion
        
        #region Propriedades

        /// <summary>
        /// Created on the first read of Produtos and never reassigned, so the picker, ToString and
        /// every criteria builder share one list instance.
        /// </summary>
        private IList<OBJComercial> _Produtos;

        #endregion

        #region Métodos

        /// <summary>
        /// Each filled field adds one condition on the row's CodProposta, and all conditions are
        /// joined with AND; fields left null add nothing.
        /// </summary>
        public override CriteriaOperator GetCriteria()
        {
            // Validar runs before any condition is built, so a missing anchor stops the report
            // with an exception instead of returning a null, unfiltered criteria.
            Validar();
            CriteriaOperator lcRetorno = null;

            //Aplica o filtro de período, quando informado (Validar aceita a proposta ou a vigência no lugar dele)
            if (DataCriacao_Inicial != null && DataCriacao_Final != null)
                lcRetorno = CriteriaOperator.Parse("CodProposta.DataCriacao Between(?, ?)", DataCriacao_Inicial, DataCriacao_Final);

            if (CodEmpresaSolicitante != null)
            {
                // CriteriaOperator.And skips a null operand, so whichever condition comes first
                // becomes the whole criteria and later ones wrap it. Companies are matched by
                // their CodBusinessPessoa value.
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodProposta.CodEmpresaSolicit.CodBusinessPessoa = ?", CodEmpresaSolicitante.CodBusinessPessoa));
            }

            if (CodEmpresaContratante != null)
            {
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodProposta.CodEmpresaContr.CodBusinessPessoa = ?", CodEmpresaContratante.CodBusinessPessoa));
            }

            if (CodEmpresaFaturamento != null)
            {
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodProposta.CodEmpresaFat.CodBusinessPessoa = ?", CodEmpresaFaturamento.CodBusinessPessoa));
            }
            
            if (CanalVenda != null)
            {
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodProposta.CanalVenda.CodBusinessPessoa = ?", CanalVenda.CodBusinessPessoa));
            }

            if (CodProposta != null)
            {
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodProposta.CodProposta = ?", CodProposta.CodProposta));
            }

            // The validity range is applied only when both ends are set; the
            // DataValidadeContrato_Inicial setter fills in the end whenever it is empty.
            if (DataValidadeContrato_Inicial != null)
            {
                if (DataValidadeContrato_Final != null)
                {
                    lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodProposta.DataValidadeContrato Between(?, ?)", DataValidadeContrato_Inicial, DataValidadeContrato_Final));
                }
            }

            if (Ramo != null)
            {
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodProposta.CodEmpresaSolicit.Ramo.CodRamoativ = ?", Ramo.CodRamoativ));
            }

            if (Status != null)
            {
                // Status and MotivoStatus are passed as persistent objects, so XPO compares the
                // proposal's reference with the selected object's key.
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodProposta.Status = ?", Status));
            }

            if (MotivoStatus != null)
            {
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodProposta.MotivoStatus = ?", MotivoStatus));
            }

            // Produtos is never null because its getter creates the list, so Count can be read
            // directly; an empty selection adds no product condition.
            if (Produtos.Count > 0)
            {
                string lsAuxLoop = string.Empty;
                
                foreach (OBJComercial I in Produtos)
                {
                    if (lsAuxLoop != string.Empty)
                    {
                        lsAuxLoop += ", ";
                    }
                    
                    // Codes are joined with ", " and no quotes or brackets: two products with
                    // codes 3 and 7 give the text 3, 7, which becomes in(3, 7) below. A duplicate
                    // product repeats its code.
                    lsAuxLoop += I.CodObjComercial;
                }
                // The codes are written into the criteria text and parsed, not passed as ?
                // parameters. [<ItemOBJ>][...] is an XPO free join that holds when at least one
                // ItemOBJ row belongs to the outer row's CodProposta (^ is the outer row) and has
                // a commercial object in the list.
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse(string.Format("[<ItemOBJ>][CodItemProposta.CodProposta = ^.CodProposta and CodOBJComercial.CodObjComercial in({0})]", lsAuxLoop)));
            }

            return lcRetorno;
        }

        /// <summary>
        /// Throws unless at least one anchor is set: both creation dates, a proposal, or a contract
        /// validity start. For example, only CodProposta set passes, while only
        /// CodEmpresaSolicitante set throws. It is protected so the subclass's builders share the
        /// same rule.
        /// </summary>
        protected void Validar()
        {
            //Verifica se o período foi informado
            if (DataCriacao_Inicial == null || DataCriacao_Final == null)
            {
                //Valida o parâmetro opcional de número da proposta
                if (CodProposta == null)
                {
                    if (DataValidadeContrato_Inicial == null)
                    {
                        // The message is looked up in the Messages localization group under
                        // msgPeriodoNaoInformado, so its wording lives in the application model
                        // rather than here.
                        throw new Exception(CaptionHelper.GetLocalizedText("Messages", "msgPeriodoNaoInformado"));
                    }
                }
            }
        }

        /// <summary>
        /// For ItemOBJAtual rows the same filters walk CodItemOBJ.CodItemProposta.CodProposta. For
        /// any other DataType only the product condition can be built, so with no products the
        /// result is null. Validar still runs for every type.
        /// </summary>
        public virtual CriteriaOperator GetCriteria(Type DataType)
        {
            Validar();
            CriteriaOperator lcRetorno = null;

            if(DataType == typeof(ItemOBJAtual))
            {

                //Aplica o filtro de período, quando informado
                if (DataCriacao_Inicial != null && DataCriacao_Final != null)
                    lcRetorno = CriteriaOperator.Parse("CodItemOBJ.CodItemProposta.CodProposta.DataCriacao Between(?, ?)", DataCriacao_Inicial, DataCriacao_Final);

                if (CodEmpresaSolicitante != null)
                {
                    lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodItemOBJ.CodItemProposta.CodProposta.CodEmpresaSolicit.CodBusinessPessoa = ?", CodEmpresaSolicitante.CodBusinessPessoa));
                }

                if (CodEmpresaContratante != null)
                {
                    lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodItemOBJ.CodItemProposta.CodProposta.CodEmpresaContr.CodBusinessPessoa = ?", CodEmpresaContratante.CodBusinessPessoa));
                }

                if (CodEmpresaFaturamento != null)
                {
                    lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodItemOBJ.CodItemProposta.CodProposta.CodEmpresaFat.CodBusinessPessoa = ?", CodEmpresaFaturamento.CodBusinessPessoa));
                }
                
                if (CanalVenda != null)
                {
                    lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodItemOBJ.CodItemProposta.CodProposta.CanalVenda.CodBusinessPessoa = ?", CanalVenda.CodBusinessPessoa));
                }

                if (CodProposta != null)
                {
                    lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodItemOBJ.CodItemProposta.CodProposta.CodProposta = ?", CodProposta.CodProposta));
                }

                if (DataValidadeContrato_Inicial != null)
                {
                    if (DataValidadeContrato_Final != null)
                    {
                        lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodItemOBJ.CodItemProposta.CodProposta.DataValidadeContrato Between(?, ?)", DataValidadeContrato_Inicial, DataValidadeContrato_Final));
                    }
                }

                if (Ramo != null)
                {
                    lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodItemOBJ.CodItemProposta.CodProposta.CodEmpresaSolicit.Ramo.CodRamoativ = ?", Ramo.CodRamoativ));
                }

                if (Status != null)
                {
                    lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodItemOBJ.CodItemProposta.CodProposta.Status = ?", Status));
                }

                if (MotivoStatus != null)
                {
                    lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodItemOBJ.CodItemProposta.CodProposta.MotivoStatus = ?", MotivoStatus));
                }


            }


            // Unlike GetCriteria(), the products become a direct in() on the row's CodItemOBJ
            // path, not a free-join subquery. Codes are joined the same way, so codes 3 and 7 give
            // in(3, 7).
            if (Produtos.Count > 0)
            {
                string lsAuxLoop = string.Empty;

                foreach (OBJComercial I in Produtos)
                {
                    if (lsAuxLoop != string.Empty)
                    {
                        lsAuxLoop += ", ";
                    }

                    lsAuxLoop += I.CodObjComercial;
                }
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse(string.Format("CodItemOBJ.CodOBJComercial.CodObjComercial in({0})", lsAuxLoop)));
            }

            return lcRetorno;
        }

        /// <summary>
        /// Returns an empty array, so these parameters impose no sort order.
        /// </summary>
        public override SortProperty[] GetSorting()
        {
            List<SortProperty> lcRetorno = new List<SortProperty>();
            return lcRetorno.ToArray();
        }

        #endregion
        
        #region Propriedades

        /// <summary>
        /// ImmediatePostData makes the editor post each change at once, so the range adjustment
        /// made in the setter shows up in the paired date editor right away.
        /// </summary>
        [ImmediatePostData(true)]
        public DateTime? DataCriacao_Inicial
        {
            get { return _DataCriacao_Inicial; }
            // The raw value is stored before the range check so the nested DataCriacao_Final call
            // sees it; the cut to 00:00 comes after. Example: a start of 14:30 with no end calls
            // the end setter with 14:30. That value is not earlier than the start, so it goes no
            // further and becomes 23:59:59, and then the start becomes 00:00 of the same day. The
            // mutual calls stop because each setter passes its own value, which the other does not
            // find out of order.
            set
            {
                _DataCriacao_Inicial = value;
                if (_DataCriacao_Inicial != null && (_DataCriacao_Final == null || _DataCriacao_Final < _DataCriacao_Inicial))
                {
                    DataCriacao_Final = _DataCriacao_Inicial;
                }
                if (_DataCriacao_Inicial != null)
                {
                    _DataCriacao_Inicial = _DataCriacao_Inicial.Value.Date;
                }
            }
        }

        [ImmediatePostData(true)]
        public DateTime? DataCriacao_Final
        {
            get { return _DataCriacao_Final; }
            set
            {
                _DataCriacao_Final = value;
                // Mirror of the start setter: a missing start, or an end earlier than the start,
                // pulls the start to the end's day. Example: with the start at 00:00 on one day,
                // an end set to 09:00 the day before moves the start to 00:00 of that earlier day,
                // and the end then becomes 23:59:59 of it.
                if (_DataCriacao_Final != null && (_DataCriacao_Inicial == null || _DataCriacao_Final < _DataCriacao_Inicial))
                {
                    DataCriacao_Inicial = _DataCriacao_Final;
                }
                if (_DataCriacao_Final != null)
                {
                    // 23:59:59 instead of the next midnight keeps Between covering the whole last
                    // day without reaching into the following one.
                    _DataCriacao_Final = _DataCriacao_Final.Value.Date.Add(new TimeSpan(23, 59, 59));
                }
            }
        }

        public Empresa CodEmpresaSolicitante
        {
            get { return _CodEmpresaSolicitante; }
            set { _CodEmpresaSolicitante = value; }
        }

        public Empresa CodEmpresaContratante
        {
            get { return _CodEmpresaContratante; }
            set { _CodEmpresaContratante = value; }
        }

        public Empresa CodEmpresaFaturamento
        {
            get { return _CodEmpresaFaturamento; }
            set { _CodEmpresaFaturamento = value; }
        }

        public StatusProposta Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        /// <summary>
        /// DataSourceProperty fills the MotivoStatus lookup from the selected Status's
        /// MotivoStatusProposta collection, so reasons that belong to other statuses are not
        /// offered.
        /// </summary>
        [DataSourceProperty("Status.MotivoStatusProposta")]
        public MotivoStatusProposta MotivoStatus
        {
            get { return _MotivoStatus; }
            set { _MotivoStatus = value; }
        }

        public CanaldeVenda CanalVenda
        {
            get { return _CanalVenda; }
            set { _CanalVenda = value; }
        }

        public Proposta CodProposta
        {
            get { return _CodProposta; }
            set { _CodProposta = value; }
        }

        [ImmediatePostData(true)]
        public DateTime? DataValidadeContrato_Inicial
        {
            get { return _DataValidadeContrato_Inicial; }
            set
            {
                _DataValidadeContrato_Inicial = value;
                // Same ordering and whole-day rules as the creation dates: an empty or earlier end
                // is pulled to the start, and the start is then cut to 00:00.
                if (_DataValidadeContrato_Inicial != null && (_DataValidadeContrato_Final == null || _DataValidadeContrato_Final < _DataValidadeContrato_Inicial))
                {
                    DataValidadeContrato_Final = _DataValidadeContrato_Inicial;
                }
                if (_DataValidadeContrato_Inicial != null)
                {
                    _DataValidadeContrato_Inicial = _DataValidadeContrato_Inicial.Value.Date;
                }
            }
        }

        [ImmediatePostData(true)]
        public DateTime? DataValidadeContrato_Final
        {
            get { return _DataValidadeContrato_Final; }
            set
            {
                _DataValidadeContrato_Final = value;
                if (_DataValidadeContrato_Final != null && (_DataValidadeContrato_Inicial == null || _DataValidadeContrato_Final < _DataValidadeContrato_Inicial))
                {
                    DataValidadeContrato_Inicial = _DataValidadeContrato_Final;
                }
                if (_DataValidadeContrato_Final != null)
                {
                    _DataValidadeContrato_Final = _DataValidadeContrato_Final.Value.Date.Add(new TimeSpan(23, 59, 59));
                }
            }
        }

        public Ramoativ Ramo
        {
            get { return _Ramo; }
            set { _Ramo = value; }
        }

        /// <summary>
        /// Read-only display text: the descriptions of the chosen products joined with ", ", or an
        /// empty string when none is chosen.
        /// </summary>
        public string ProdutosLabel
        {
            get
            {
                string lsAuxLoop = "";

                foreach (OBJComercial I in Produtos)
                {
                    if (lsAuxLoop != "")
                    {
                        lsAuxLoop += ", ";
                    }

                    lsAuxLoop += I.DescOBJComercial;

                }

                return lsAuxLoop;
            }
        }

        /// <summary>
        /// A getter-only list, created lazily as a BindingList. Callers change the selection by
        /// adding and removing items, and BindingList raises ListChanged for each change.
        /// </summary>
        public IList<OBJComercial> Produtos
        {
            get
            {
                if (_Produtos == null)
                {
                    _Produtos = new BindingList<OBJComercial>();
                }
                return _Produtos;
            }
        }

        #endregion

        #region ToString()

        /// <summary>
        /// Builds "Caption: value | " pieces in a fixed order, using each member's localized
        /// caption and skipping fields left null. No filters give an empty string, and any
        /// non-empty result ends with " | ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder lsRetorno = new StringBuilder();

            if (DataCriacao_Inicial != null)
            {
                lsRetorno.Append(CaptionHelper.GetMemberCaption(this.GetType(), "DataCriacao_Inicial") + ": " + DataCriacao_Inicial.Value.ToShortDateString() + " | ");
            }
            if (DataCriacao_Final != null)
            {
                lsRetorno.Append(CaptionHelper.GetMemberCaption(this.GetType(), "DataCriacao_Final") + ": " + DataCriacao_Final.Value.ToShortDateString() + " | ");
            }
            if (CodEmpresaSolicitante != null)
            {
                lsRetorno.Append(CaptionHelper.GetMemberCaption(this.GetType(), "CodEmpresaSolicitante") + ": " + CodEmpresaSolicitante.DescBusinessPessoa + " | ");
            }
            if (CodEmpresaContratante != null)
            {
                lsRetorno.Append(CaptionHelper.GetMemberCaption(this.GetType(), "CodEmpresaContratante") + ": " + CodEmpresaContratante.DescBusinessPessoa + " | ");
            }
            if (CodEmpresaFaturamento != null)
            {
                lsRetorno.Append(CaptionHelper.GetMemberCaption(this.GetType(), "CodEmpresaFaturamento") + ": " + CodEmpresaFaturamento.DescBusinessPessoa + " | ");
            }
            if (CanalVenda != null)
            {
                lsRetorno.Append(CaptionHelper.GetMemberCaption(this.GetType(), "CanalVenda") + ": " + CaptionHelper.GetDisplayText(CanalVenda) + " | ");
            }
            if (CodProposta != null)
            {
                lsRetorno.Append(CaptionHelper.GetMemberCaption(this.GetType(), "CodProposta") + ": " + CaptionHelper.GetDisplayText(CodProposta) + " | ");
            }
            if (DataValidadeContrato_Inicial != null)
            {
                lsRetorno.Append(CaptionHelper.GetMemberCaption(this.GetType(), "DataValidadeContrato_Inicial") + ": " + DataValidadeContrato_Inicial.Value.ToShortDateString() + " | ");
            }
            if (DataValidadeContrato_Final != null)
            {
                lsRetorno.Append(CaptionHelper.GetMemberCaption(this.GetType(), "DataValidadeContrato_Final") + ": " + DataValidadeContrato_Final.Value.ToShortDateString() + " | ");
            }
            if (Ramo != null)
            {
                lsRetorno.Append(CaptionHelper.GetMemberCaption(this.GetType(), "Ramo") + ": " + CaptionHelper.GetDisplayText(Ramo) + " | ");
            }
            if (Status != null)
            {
                lsRetorno.Append(CaptionHelper.GetMemberCaption(this.GetType(), "Status") + ": " + CaptionHelper.GetDisplayText(Status) + " | ");
            }
            if (Produtos.Count > 0)
            {
                lsRetorno.Append(CaptionHelper.GetMemberCaption(this.GetType(), "Produtos") + ": ");

                string lsAux = string.Empty;

                foreach (OBJComercial I in Produtos)
                {

                    if (lsAux != string.Empty)
                    {
                        lsAux += ", ";
                    }

                    // Each product's display text is wrapped in double quotes, so two products
                    // read "A", "B".
                    lsAux += '"' + CaptionHelper.GetDisplayText(I) + '"';


                }

                lsRetorno.Append(lsAux);


                lsRetorno.Append(" | ");
            }

            return lsRetorno.ToString();
        }

        #endregion
    }
    /// <summary>
    /// The same filters for reports whose rows reach their proposal through CodPropostaContrato. It
    /// inherits the fields, setters, Validar and ToString, and its criteria builders add no Status
    /// or MotivoStatus condition.
    /// </summary>
    [NonPersistent]
    public class PropostaAtualReportParameters_Contrato : PropostaAtualReportParameters
    {

        public PropostaAtualReportParameters_Contrato(IObjectSpace objectSpace, Type reportDataType)
            : base(objectSpace, reportDataType)
        {
        }

        /// <summary>
        /// Validar runs first for the same reason as in the base class. The product subquery links
        /// the contract's items to the outer row through ^.CodPropostaContrato.
        /// </summary>
        public override CriteriaOperator GetCriteria()
        {
            Validar();
            CriteriaOperator lcRetorno = null;

            //Aplica o filtro de período, quando informado (Validar aceita a proposta ou a vigência no lugar dele)
            if (DataCriacao_Inicial != null && DataCriacao_Final != null)
                lcRetorno = CriteriaOperator.Parse("CodPropostaContrato.DataCriacao Between(?, ?)", DataCriacao_Inicial, DataCriacao_Final);

            if (CodEmpresaSolicitante != null)
            {
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodPropostaContrato.CodEmpresaSolicit.CodBusinessPessoa = ?", CodEmpresaSolicitante.CodBusinessPessoa));
            }

            if (CodEmpresaContratante != null)
            {
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodPropostaContrato.CodEmpresaContr.CodBusinessPessoa = ?", CodEmpresaContratante.CodBusinessPessoa));
            }

            if (CodEmpresaFaturamento != null)
            {
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodPropostaContrato.CodEmpresaFat.CodBusinessPessoa = ?", CodEmpresaFaturamento.CodBusinessPessoa));
            }
            
            if (CanalVenda != null)
            {
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodPropostaContrato.CanalVenda.CodBusinessPessoa = ?", CanalVenda.CodBusinessPessoa));
            }

            if (CodProposta != null)
            {
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodPropostaContrato.CodProposta = ?", CodProposta.CodProposta));
            }

            if (DataValidadeContrato_Inicial != null)
            {
                if (DataValidadeContrato_Final != null)
                {
                    lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodPropostaContrato.DataValidadeContrato Between(?, ?)", DataValidadeContrato_Inicial, DataValidadeContrato_Final));
                }
            }

            if (Ramo != null)
            {
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodPropostaContrato.CodEmpresaSolicit.Ramo.CodRamoativ = ?", Ramo.CodRamoativ));
            }

            if (Produtos.Count > 0)
            {
                string lsAuxLoop = string.Empty;

                foreach (OBJComercial I in Produtos)
                {
                    if (lsAuxLoop != string.Empty)
                    {
                        lsAuxLoop += ", ";
                    }

                    lsAuxLoop += I.CodObjComercial;
                }
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse(string.Format("[<ItemOBJ>][CodItemProposta.CodProposta = ^.CodPropostaContrato and CodOBJComercial.CodObjComercial in({0})]", lsAuxLoop)));
            }

            return lcRetorno;
        }

        /// <summary>
        /// For ItemOBJAtual rows the filters walk CodItemOBJContrato.CodItemProposta.CodProposta.
        /// For any other DataType only the product condition can apply, so with no products the
        /// result is null.
        /// </summary>
        public override CriteriaOperator GetCriteria(Type DataType)
        {
            Validar();
            CriteriaOperator lcRetorno = null;

            if (DataType == typeof(ItemOBJAtual))
            {
                //Aplica o filtro de período, quando informado
                if (DataCriacao_Inicial != null && DataCriacao_Final != null)
                    lcRetorno = CriteriaOperator.Parse("CodItemOBJContrato.CodItemProposta.CodProposta.DataCriacao Between(?, ?)", DataCriacao_Inicial, DataCriacao_Final);

                if (CodEmpresaSolicitante != null)
                {
                    lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodItemOBJContrato.CodItemProposta.CodProposta.CodEmpresaSolicit.CodBusinessPessoa = ?", CodEmpresaSolicitante.CodBusinessPessoa));
                }
                if (CodEmpresaContratante != null)
                {
                    lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodItemOBJContrato.CodItemProposta.CodProposta.CodEmpresaContr.CodBusinessPessoa = ?", CodEmpresaContratante.CodBusinessPessoa));
                }

                if (CodEmpresaFaturamento != null)
                {
                    lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodItemOBJContrato.CodItemProposta.CodProposta.CodEmpresaFat.CodBusinessPessoa = ?", CodEmpresaFaturamento.CodBusinessPessoa));
                }

                if (CanalVenda != null)
                {
                    lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodItemOBJContrato.CodItemProposta.CodProposta.CanalVenda.CodBusinessPessoa = ?", CanalVenda.CodBusinessPessoa));
                }

                if (CodProposta != null)
                {
                    lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodItemOBJContrato.CodItemProposta.CodProposta.CodProposta = ?", CodProposta.CodProposta));
                }

                if (DataValidadeContrato_Inicial != null)
                {
                    if (DataValidadeContrato_Final != null)
                    {
                        lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodItemOBJContrato.CodItemProposta.CodProposta.DataValidadeContrato Between(?, ?)", DataValidadeContrato_Inicial, DataValidadeContrato_Final));
                    }
                }

                if (Ramo != null)
                {
                    lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse("CodItemOBJContrato.CodItemProposta.CodProposta.CodEmpresaSolicit.Ramo.CodRamoativ = ?", Ramo.CodRamoativ));
                }
            }

            if (Produtos.Count > 0)
            {
                string lsAuxLoop = string.Empty;

                foreach (OBJComercial I in Produtos)
                {
                    if (lsAuxLoop != string.Empty)
                    {
                        lsAuxLoop += ", ";
                    }

                    lsAuxLoop += I.CodObjComercial;
                }
                // The direct in() uses the CodItemOBJContrato path for every DataType, as the base
                // version does with CodItemOBJ.
                lcRetorno = CriteriaOperator.And(lcRetorno, CriteriaOperator.Parse(string.Format("CodItemOBJContrato.CodOBJComercial.CodObjComercial in({0})", lsAuxLoop)));
            }

            return lcRetorno;
        }

    }
}
