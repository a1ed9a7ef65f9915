/*
 * Holds the filter values a user enters before running a service-order report and turns them into
 * an XPO criteria. The date setters keep each start/end pair ordered and widen them to whole days.
 * GetCriteria then refuses an empty filter and joins one condition per filled field with And,
 * while ToString lists the filled fields for display. The object is never stored and exists only
 * while the report parameters are shown.
 */
using System;
using System.Text;
using System.Collections.Generic;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Validation;
using System.Linq;
using System.Security;

namespace BeltaTia.Module
{
    [NonPersistent]
    public class RPOrdemServico : DevExpress.ExpressApp.Reports.ReportParametersObjectBase
    {
        /// <summary>
        /// The object space and report data type are passed unchanged to the framework base class.
        /// </summary>
        public RPOrdemServico(DevExpress.ExpressApp.IObjectSpace objectSpace, System.Type reportDataType) : base(objectSpace, reportDataType) { }

        /// <summary>
        /// Creation dates filter only as a pair; the setters keep the start at midnight and the end
        /// at 23:59:59.
        /// </summary>
        private DateTime? _DataCriacao_Inicial;
        private DateTime? _DataCriacao_Final;

        private DateTime? _DataExec_Inicial;
        private DateTime? _DataExec_Final;

        private Usuario _Responsavel;

        private Empresa _EmpresaContratante;
        private Empresa _EmpresaSolicitante;
        private Empresa _EmpresaFaturamento;

        /// <summary>
        /// These are direct selections, and any one of them alone satisfies the non-empty check in
        /// GetCriteria.
        /// </summary>
        private OrdemServico _CodOrdemServico;
        private Proposta _CodPropostaAtual;
        private PropostaAtual _CodPlanilha;

        public override CriteriaOperator GetCriteria()
        {
            CriteriaOperator result;


            // At least one of these must be set: both creation dates, an order, a proposal, a
            // CodPlanilha or an execution start. Companies or Responsavel on their own do not
            // count, so choosing only a company throws the localized msgPeriodoNaoInformado
            // message.
            if (!(DataCriacao_Inicial != null && DataCriacao_Final != null ||
                    CodOrdemServico != null || CodPropostaAtual != null ||
                    CodPlanilha != null || DataExec_Inicial != null))
            {
                throw new Exception(CaptionHelper.GetLocalizedText(@"Messages", @"msgPeriodoNaoInformado"));
            }
           
            if (DataCriacao_Inicial != null && DataCriacao_Final != null)
            {
                // Creation bounds are used only as a pair. With one missing, the filter falls back
                // to the full DateTime range, which still gives the later And calls a non-null
                // base. Example: with only CodPlanilha set, the result is DhCriacao
                // Between(MinValue, MaxValue) And CodPlanilha = ?.
                result = CriteriaOperator.Parse("DhCriacao Between(?, ?)", Convert.ToDateTime(DataCriacao_Inicial), Convert.ToDateTime(DataCriacao_Final)); 
            }
            else
            {
                result = CriteriaOperator.Parse("DhCriacao Between(?, ?)", DateTime.MinValue, DateTime.MaxValue);
            }
            
            // Only the start date is checked. Setting it also sets DataExec_Final when that is
            // empty; an end cleared afterwards leaves the range open after the start.
            if (DataExec_Inicial != null )
            {
                result = CriteriaOperator.And(result, CriteriaOperator.Parse("DhExecucao Between(?, ?)", DataExec_Inicial, DataExec_Final ?? DateTime.MaxValue));               
            }

            if (EmpresaSolicitante != null)
            {
                // Companies are matched by their CodBusinessPessoa key, not by object. The
                // requesting company sits on the order itself, while the contracting and billing
                // companies are reached through the proposal's contract.
                result = CriteriaOperator.And(result, CriteriaOperator.Parse("CodEmpresaSolicit.CodBusinessPessoa = ?", EmpresaSolicitante.CodBusinessPessoa));
            }

            if (EmpresaContratante != null)
            {
                result = CriteriaOperator.And(result, CriteriaOperator.Parse("CodPropostaAtual.CodPropostaContrato.CodEmpresaContr.CodBusinessPessoa = ?", EmpresaContratante.CodBusinessPessoa));
            }

            if (EmpresaFaturamento != null)
            {
                result = CriteriaOperator.And(result, CriteriaOperator.Parse("CodPropostaAtual.CodPropostaContrato.CodEmpresaFat.CodBusinessPessoa = ?", EmpresaFaturamento.CodBusinessPessoa));
            }

            if (Responsavel != null)
            {
                // The responsible user is matched by Registro.
                result = CriteriaOperator.And(result, CriteriaOperator.Parse("ResponsavelOS.Registro = ?", Responsavel.Registro));
            }

            if (CodOrdemServico != null)
            {
                result = CriteriaOperator.And(result, CriteriaOperator.Parse("CodOrdemServico = ?", CodOrdemServico));
            }

            if (CodPropostaAtual != null)
            {
                // Compares the contract of the order's current proposal with the chosen Proposta
                // object.
                result = CriteriaOperator.And(result, CriteriaOperator.Parse("CodPropostaAtual.CodPropostaContrato = ?", CodPropostaAtual));
            }

            if (CodPlanilha != null)
            {
                result = CriteriaOperator.And(result, CriteriaOperator.Parse("CodPlanilha = ?", CodPlanilha));                
            }

            // Each filled filter narrows the result through And, so an order number combined with
            // a company keeps only rows that match both.
            return result;
        }

        /// <summary>
        /// Concatenates "Caption: value | " for each filled field in declaration order and keeps
        /// the trailing separator; with nothing filled it returns an empty string. Dates print in
        /// the current culture's short date format, companies by DescBusinessPessoa and other
        /// objects by their display text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (DataCriacao_Inicial != null)
            {
                sb.Append(CaptionHelper.GetMemberCaption(this.GetType(), @"DataCriacao_Inicial") + ": " + DataCriacao_Inicial.Value.ToShortDateString() + " | ");
            }

            if (DataCriacao_Final != null)
            {
                sb.Append(CaptionHelper.GetMemberCaption(this.GetType(), @"DataCriacao_Final") + ": " + DataCriacao_Final.Value.ToShortDateString() + " | ");
            }

            if (DataExec_Inicial != null)
            {
                sb.Append(CaptionHelper.GetMemberCaption(this.GetType(), @"DataExec_Inicial") + ": " + DataExec_Inicial.Value.ToShortDateString() + " | ");
            }

            if (DataExec_Final != null)
            {
                sb.Append(CaptionHelper.GetMemberCaption(this.GetType(), @"DataExec_Final") + ": " + DataExec_Final.Value.ToShortDateString() + " | ");
            }

            if (EmpresaSolicitante != null)
            {
                sb.Append(CaptionHelper.GetMemberCaption(this.GetType(), @"EmpresaSolicitante") + ": " + EmpresaSolicitante.DescBusinessPessoa + " | ");
            }

            if (EmpresaContratante != null)
            {
                sb.Append(CaptionHelper.GetMemberCaption(this.GetType(), @"EmpresaContratante") + ": " + EmpresaContratante.DescBusinessPessoa + " | ");
            }

            if (EmpresaFaturamento != null)
            {
                sb.Append(CaptionHelper.GetMemberCaption(this.GetType(), @"EmpresaFaturamento") + ": " + EmpresaFaturamento.DescBusinessPessoa + " | ");
            }

            if (Responsavel != null)
            {
                sb.Append(CaptionHelper.GetMemberCaption(this.GetType(), @"Responsavel") + ": " + CaptionHelper.GetDisplayText(Responsavel) + " | ");
            }

            if (CodOrdemServico != null)
            {
                sb.Append(CaptionHelper.GetMemberCaption(this.GetType(), @"CodOrdemServico") + ": " + CaptionHelper.GetDisplayText(CodOrdemServico) + " | ");
            }

            if (CodPropostaAtual != null)
            {
                sb.Append(CaptionHelper.GetMemberCaption(this.GetType(), @"CodPropostaAtual") + ": " + CaptionHelper.GetDisplayText(CodPropostaAtual) + " | ");
            }

            if (CodPlanilha != null)
            {
                sb.Append(CaptionHelper.GetMemberCaption(this.GetType(), @"CodPlanilha") + ": " + CaptionHelper.GetDisplayText(CodPlanilha) + " | ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// This is a separate virtual overload, not an override. For OrdemServico it builds only
        /// the creation-date range from the raw nullable bounds, without the emptiness check, and
        /// for any other type it returns null.
        /// </summary>
        public virtual DevExpress.Data.Filtering.CriteriaOperator GetCriteria(Type DataType)
        {
            CriteriaOperator result = null;
            if (DataType == typeof(OrdemServico))
            {
                result = CriteriaOperator.Parse("DhCriacao Between(?, ?)", DataCriacao_Inicial, DataCriacao_Final);
            }
            return result;
        }

        /// <summary>
        /// Returns an empty array, so no sort order is imposed on the report data.
        /// </summary>
        public override DevExpress.Xpo.SortProperty[] GetSorting()
        {
            List<SortProperty> sortProperties = new List<SortProperty>();
            return sortProperties.ToArray();
        }

        /// <summary>
        /// ImmediatePostData sends each change straight back, so the adjusted partner date shows at
        /// once.
        /// </summary>
        [ImmediatePostData(true)]
        public DateTime? DataCriacao_Inicial
        {
            get
            {
                return this._DataCriacao_Inicial;
            }
            set
            {
                this._DataCriacao_Inicial = value;
                // The comparison uses the new value before truncation. Example: with the end
                // empty, setting 14:30 on day D assigns the end through its setter, which stores D
                // 23:59:59, and this start then becomes D 00:00:00.
                if ((_DataCriacao_Inicial.HasValue == true) && ((_DataCriacao_Final.HasValue == false) || (_DataCriacao_Final < _DataCriacao_Inicial)))
                {
                    DataCriacao_Final = _DataCriacao_Inicial;
                }
                if (_DataCriacao_Inicial.HasValue == true)
                {
                    _DataCriacao_Inicial = _DataCriacao_Inicial.Value.Date;
                }
            }
        }

        [ImmediatePostData(true)]
        public DateTime? DataCriacao_Final
        {
            get
            {
                return this._DataCriacao_Final;
            }
            set
            {
                this._DataCriacao_Final = value;
                // An end earlier than the start pulls the start back to it. Example: with the
                // start at D 00:00, setting the end to D-2 10:00 sends D-2 10:00 to the start
                // setter, which finds no conflict and stores D-2 00:00; the end then becomes D-2
                // 23:59:59. The recursion stops because the two values compare equal.
                if ((_DataCriacao_Final.HasValue == true) && ((_DataCriacao_Inicial.HasValue == false) || (_DataCriacao_Final < _DataCriacao_Inicial)))
                {
                    DataCriacao_Inicial = _DataCriacao_Final;
                }
                if (_DataCriacao_Final.HasValue == true)
                {
                    // Widening the end to 23:59:59 makes the Between in GetCriteria reach up to
                    // 23:59:59 of the last day.
                    _DataCriacao_Final = _DataCriacao_Final.Value.Date.Add(new TimeSpan(23, 59, 59));
                }
            }
        }

        [ImmediatePostData(true)]
        public DateTime? DataExec_Inicial
        {
            get
            {
                return this._DataExec_Inicial;
            }
            set
            {
                this._DataExec_Inicial = value;
                // Follows the same pairing as the creation dates: a start with no end, or with an
                // end before it, is copied into DataExec_Final, whose setter then widens it to
                // 23:59:59.
                if ((_DataExec_Inicial.HasValue == true) && ((_DataExec_Final.HasValue == false) || (_DataExec_Final < _DataExec_Inicial)))
                {
                    DataExec_Final = _DataExec_Inicial;
                }
                if (_DataExec_Inicial.HasValue == true)
                {
                    _DataExec_Inicial = _DataExec_Inicial.Value.Date;
                }
            }
        }

        [ImmediatePostData(true)]
        public DateTime? DataExec_Final
        {
            get
            {
                return this._DataExec_Final;
            }
            set
            {
                this._DataExec_Final = value;
                // Mirrors the creation end: an earlier end moves the start back, and the start
                // setter then truncates it to midnight.
                if ((_DataExec_Final.HasValue == true) && ((_DataExec_Inicial.HasValue == false) || (_DataExec_Final < _DataExec_Inicial)))
                {
                    DataExec_Inicial = _DataExec_Final;
                }
                if (_DataExec_Final.HasValue == true)
                {
                    _DataExec_Final = _DataExec_Final.Value.Date.Add(new TimeSpan(23, 59, 59));
                }
            }
        }

        /// <summary>
        /// The remaining setters only store the value. They adjust no other field, and GetCriteria
        /// and ToString read them.
        /// </summary>
        public Usuario Responsavel
        {
            get
            {
                return this._Responsavel;
            }
            set
            {
                this._Responsavel = value;
            }
        }

        public Empresa EmpresaContratante
        {
            get
            {
                return this._EmpresaContratante;
            }
            set
            {
                this._EmpresaContratante = value;
            }
        }

        public Empresa EmpresaSolicitante
        {
            get
            {
                return this._EmpresaSolicitante;
            }
            set
            {
                this._EmpresaSolicitante = value;
            }
        }

        public Empresa EmpresaFaturamento
        {
            get
            {
                return this._EmpresaFaturamento;
            }
            set
            {
                this._EmpresaFaturamento = value;
            }
        }

        public OrdemServico CodOrdemServico
        {
            get
            {
                return this._CodOrdemServico;
            }
            set
            {
                this._CodOrdemServico = value;
            }
        }

        public Proposta CodPropostaAtual
        {
            get
            {
                return this._CodPropostaAtual;
            }
            set
            {
                this._CodPropostaAtual = value;
            }
        }

        public PropostaAtual CodPlanilha
        {
            get
            {
                return this._CodPlanilha;
            }
            set
            {
                this._CodPlanilha = value;
            }
        }
    }
}
