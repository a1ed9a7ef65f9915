/*
 * Collects report filters for proposals and turns them into an XPO criteria: a required date
 * range, plus optional sales channel, status, status reason, responsible user and three company
 * lists. The date setters keep the range ordered and whole-day. GetCriteria() builds the filter
 * for PropostaAtual or Proposta reports. GetCriteria(Type) builds a reduced filter for
 * ItemOBJAtual. ToString and the label properties turn the chosen filters into display text.
 * RPCotacoesAprovadas only switches the date test from creation date to approval date.
 */
using System;
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Reports;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using System.Collections.Generic;
using System.Text;
using DevExpress.Persistent.BaseImpl;

namespace BeltaTia.Module {
    [NonPersistent]
    public class RPCotacoes : ReportParametersObjectBase {
        /// <summary>
        /// When true, GetCriteria() tests DhAprovacao instead of DataCriacao against the range.
        /// GetCriteria(Type) ignores it and always tests DataCriacao.
        /// </summary>
        public bool FiltrarAprovadas;
        DateTime? _DataCriacao_Inicial;
        [ImmediatePostData]
        public DateTime? DataCriacao_Inicial {  
            get { return _DataCriacao_Inicial; }
            set {
                _DataCriacao_Inicial = value;
                // The comparison uses the raw incoming value, before truncation. Example: with the
                // end at 5 Mar, setting the start to 10 Mar 14:30 first sets the end to 10 Mar
                // 14:30. In the nested setter the values are equal, so it does not call back here,
                // and it stores 10 Mar 23:59:59. Then this setter trims the start to 10 Mar 00:00.
                if(_DataCriacao_Inicial.HasValue && (!_DataCriacao_Final.HasValue || _DataCriacao_Final < _DataCriacao_Inicial))
                    DataCriacao_Final = DataCriacao_Inicial;
                // Truncation runs after the end has been adjusted, so the range always starts at
                // midnight of the chosen day.
                if(_DataCriacao_Inicial.HasValue)
                    _DataCriacao_Inicial = _DataCriacao_Inicial.Value.Date;
            }
        }
        DateTime? _DataCriacao_Final;
        [ImmediatePostData]
        public DateTime? DataCriacao_Final {
            get { return _DataCriacao_Final; }
            set {
                _DataCriacao_Final = value;
                // Mirror of the start setter: an empty or later start is pulled down to the new
                // end. Clearing a date writes nothing back, so clearing both ends stops here.
                if(_DataCriacao_Final.HasValue && (!_DataCriacao_Inicial.HasValue || _DataCriacao_Final < _DataCriacao_Inicial))
                    DataCriacao_Inicial = DataCriacao_Final;
                // Extending to 23:59:59 lets the inclusive Between in GetCriteria cover the whole
                // final day, up to its last whole second.
                if(_DataCriacao_Final.HasValue)
                    _DataCriacao_Final = _DataCriacao_Final.Value.Date.Add(new TimeSpan(23, 59, 59));
            }
        }
        CanaldeVenda _CanalVenda;
        public CanaldeVenda CanalVenda {
            get { return _CanalVenda; }
            set { _CanalVenda = value; }
        }
        StatusProposta _Status;
        public StatusProposta Status {
            get { return _Status; }
            set { _Status = value; }
        }
        MotivoStatusProposta _MotivoStatus;
        /// <summary>
        /// The lookup for this property offers only the reasons reachable through the selected
        /// Status's MotivoStatusProposta property. Nothing here clears MotivoStatus when Status
        /// changes.
        /// </summary>
        [DataSourceProperty("Status.MotivoStatusProposta")]
        public MotivoStatusProposta MotivoStatus {
            get { return _MotivoStatus; }
            set { _MotivoStatus = value; }
        }
        Usuario _Responsavel;
        public Usuario Responsavel {
            get { return _Responsavel; }
            set { _Responsavel = value; }
        }
        /// <summary>
        /// Created on first read and never null. There is no setter, so the UI and callers add and
        /// remove companies on this same list. An empty list means no company filter.
        /// </summary>
        IList<Empresa> _EmpresaContratante;
        public IList<Empresa> EmpresaContratante {
            get {
                if(_EmpresaContratante == null) {
                    _EmpresaContratante = new BindingList<Empresa>();
                }
                return _EmpresaContratante;
            }
        }
        IList<Empresa> _EmpresaSolicitante;
        public IList<Empresa> EmpresaSolicitante {
            get {
                if(_EmpresaSolicitante == null) {
                    _EmpresaSolicitante = new BindingList<Empresa>();
                }
                return _EmpresaSolicitante;
            }
        }
        IList<Empresa> _EmpresaFaturamento;
        public IList<Empresa> EmpresaFaturamento {
            get {
                if(_EmpresaFaturamento == null) {
                    _EmpresaFaturamento = new BindingList<Empresa>();
                }
                return _EmpresaFaturamento;
            }
        }
        public RPCotacoes(IObjectSpace objectSpace, Type reportDataType)
            : base(objectSpace, reportDataType) {
        }
        /// <summary>
        /// Both dates are required, and a missing one raises the localized msgPeriodoNaoInformado
        /// message. Each optional filter that is set is ANDed onto the date test. A report type
        /// other than the two handled below returns null.
        /// </summary>
        public override CriteriaOperator GetCriteria() {
            if(!DataCriacao_Inicial.HasValue || !DataCriacao_Final.HasValue)
                throw new System.Exception(CaptionHelper.GetLocalizedText("Messages", "msgPeriodoNaoInformado"));
            CriteriaOperator fc = null;
            // For PropostaAtual every path goes through CodProposta, because the fields live on
            // the linked proposal.
            if(ReportDataType == typeof(PropostaAtual)) {
                if(!FiltrarAprovadas)
                    fc = CriteriaOperator.Parse("CodProposta.DataCriacao Between(?, ?)", DataCriacao_Inicial, DataCriacao_Final);
                else
                    fc = CriteriaOperator.Parse("CodProposta.DhAprovacao Between(?, ?)", DataCriacao_Inicial, DataCriacao_Final);
                // Channel and responsible are matched by their key values, CodBusinessPessoa and
                // Registro. Status and MotivoStatus are passed as objects.
                if(CanalVenda != null)
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse("CodProposta.CanalVenda.CodBusinessPessoa = ?", CanalVenda.CodBusinessPessoa));
                if(Status != null)
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse("CodProposta.Status = ?", Status));
                if(MotivoStatus != null)
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse("CodProposta.MotivoStatus = ?", MotivoStatus));
                if(Responsavel != null)
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse("CodProposta.Responsavel.Registro = ?", Responsavel.Registro));
                // The codes are written into the criteria text rather than passed as parameters.
                // Two companies with codes 12 and 40 give
                // "CodProposta.CodEmpresaContr.CodBusinessPessoa in (12, 40)".
                if(EmpresaContratante.Count > 0) {
                    string emps = string.Empty;
                    foreach(Empresa emp in EmpresaContratante) {
                        if(emps != string.Empty)
                            emps += ", ";
                        emps += emp.CodBusinessPessoa;
                    }
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse(string.Format("CodProposta.CodEmpresaContr.CodBusinessPessoa in ({0})", emps)));
                }
                if(EmpresaSolicitante.Count > 0) {
                    string emps = string.Empty;
                    foreach(Empresa emp in EmpresaSolicitante) {
                        if(emps != string.Empty)
                            emps += ", ";
                        emps += emp.CodBusinessPessoa;
                    }
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse(string.Format("CodProposta.CodEmpresaSolicit.CodBusinessPessoa in ({0})", emps)));
                }
                if(EmpresaFaturamento.Count > 0) {
                    string emps = string.Empty;
                    foreach(Empresa emp in EmpresaFaturamento) {
                        if(emps != string.Empty)
                            emps += ", ";
                        emps += emp.CodBusinessPessoa;
                    }
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse(string.Format("CodProposta.CodEmpresaFat.CodBusinessPessoa in ({0})", emps)));
                }
            }
            else if(ReportDataType == typeof(Proposta)) {
                // Same filters as the PropostaAtual branch, applied to the proposal's own
                // properties without the CodProposta prefix.
                if(!FiltrarAprovadas)
                    fc = CriteriaOperator.Parse("DataCriacao Between(?, ?)", DataCriacao_Inicial, DataCriacao_Final);
                else
                    fc = CriteriaOperator.Parse("DhAprovacao Between(?, ?)", DataCriacao_Inicial, DataCriacao_Final);
                if(CanalVenda != null)
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse("CanalVenda.CodBusinessPessoa = ?", CanalVenda.CodBusinessPessoa));
                if(Status != null)
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse("Status = ?", Status));
                if(MotivoStatus != null)
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse("MotivoStatus = ?", MotivoStatus));
                if(Responsavel != null)
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse("Responsavel.Registro = ?", Responsavel.Registro));
                if(EmpresaContratante.Count > 0) {
                    string emps = string.Empty;
                    foreach(Empresa emp in EmpresaContratante) {
                        if(emps != string.Empty)
                            emps += ", ";
                        emps += emp.CodBusinessPessoa;
                    }
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse(string.Format("CodEmpresaContr.CodBusinessPessoa in ({0})", emps)));
                }
                if(EmpresaSolicitante.Count > 0) {
                    string emps = string.Empty;
                    foreach(Empresa emp in EmpresaSolicitante) {
                        if(emps != string.Empty)
                            emps += ", ";
                        emps += emp.CodBusinessPessoa;
                    }
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse(string.Format("CodEmpresaSolicit.CodBusinessPessoa in ({0})", emps)));
                }
                if(EmpresaFaturamento.Count > 0) {
                    string emps = string.Empty;
                    foreach(Empresa emp in EmpresaFaturamento) {
                        if(emps != string.Empty)
                            emps += ", ";
                        emps += emp.CodBusinessPessoa;
                    }
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse(string.Format("CodEmpresaFat.CodBusinessPessoa in ({0})", emps)));
                }
            }
            // Null when ReportDataType matched neither branch.
            return fc;
        }
        /// <summary>
        /// Lists only the non-date filters, each as "Caption: display text | ", and keeps the
        /// trailing separator. Company lists show quoted descriptions, e.g. Empresa: "A", "B" | .
        /// The result is an empty string when no optional filter is set.
        /// </summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            if(CanalVenda != null)
                sb.Append(CaptionHelper.GetMemberCaption(GetType(), "CanalVenda") + ": " + CaptionHelper.GetDisplayText(CanalVenda) + " | ");
            if(MotivoStatus != null)
                sb.Append(CaptionHelper.GetMemberCaption(GetType(), "MotivoStatus") + ": " + CaptionHelper.GetDisplayText(MotivoStatus) + " | ");
            if(Responsavel != null)
                sb.Append(CaptionHelper.GetMemberCaption(GetType(), "Responsavel") + ": " + CaptionHelper.GetDisplayText(Responsavel) + " | ");
            if(Status != null)
                sb.Append(CaptionHelper.GetMemberCaption(GetType(), "Status") + ": " + CaptionHelper.GetDisplayText(Status) + " | ");
            if(EmpresaContratante.Count > 0) {
                sb.Append(CaptionHelper.GetMemberCaption(GetType(), "EmpresaContratante") + ": ");
                string emps = string.Empty;
                foreach(Empresa contr in EmpresaContratante) {
                    if(emps != string.Empty)
                        emps += ", ";
                    emps += "\"" + contr.DescBusinessPessoa + "\"";
                }
                sb.Append(emps);
                sb.Append(" | ");
            }
            if(EmpresaSolicitante.Count > 0) {
                sb.Append(CaptionHelper.GetMemberCaption(GetType(), "EmpresaSolicitante") + ": ");
                string emps = string.Empty;
                foreach(Empresa contr in EmpresaSolicitante) {
                    if(emps != string.Empty)
                        emps += ", ";
                    emps += "\"" + contr.DescBusinessPessoa + "\"";
                }
                sb.Append(emps);
                sb.Append(" | ");
            }
            if(EmpresaFaturamento.Count > 0) {
                sb.Append(CaptionHelper.GetMemberCaption(GetType(), "EmpresaFaturamento") + ": ");
                string emps = string.Empty;
                foreach(Empresa contr in EmpresaFaturamento) {
                    if(emps != string.Empty)
                        emps += ", ";
                    emps += "\"" + contr.DescBusinessPessoa + "\"";
                }
                sb.Append(emps);
                sb.Append(" | ");
            }
            return sb.ToString();
        }
        /// <summary>
        /// Unlike GetCriteria(), this overload does not check that the dates are set. It applies
        /// only the date range, the channel and the three company lists, all reached through
        /// CodItemOBJ.CodItemProposta.CodProposta. Status, reason, responsible and FiltrarAprovadas
        /// are not used, and types other than ItemOBJAtual get null.
        /// </summary>
        public virtual CriteriaOperator GetCriteria(Type DataType) {
            CriteriaOperator fc = null;
            if(DataType == typeof(ItemOBJAtual)) {
                fc = CriteriaOperator.Parse("CodItemOBJ.CodItemProposta.CodProposta.DataCriacao Between(?, ?)", DataCriacao_Inicial, DataCriacao_Final);
                if(CanalVenda != null)
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse("CodItemOBJ.CodItemProposta.CodProposta.CanalVenda.CodBusinessPessoa = ?", CanalVenda.CodBusinessPessoa));
                if(EmpresaContratante.Count > 0) {
                    string emps = string.Empty;
                    foreach(Empresa emp in EmpresaContratante) {
                        if(emps != string.Empty)
                            emps += ", ";
                        emps += emp.CodBusinessPessoa;
                    }
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse(string.Format("CodItemOBJ.CodItemProposta.CodProposta.CodEmpresaContr.CodBusinessPessoa in ({0})", emps)));
                }
                if(EmpresaSolicitante.Count > 0) {
                    string emps = string.Empty;
                    foreach(Empresa emp in EmpresaSolicitante) {
                        if(emps != string.Empty)
                            emps += ", ";
                        emps += emp.CodBusinessPessoa;
                    }
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse(string.Format("CodItemOBJ.CodItemProposta.CodProposta.CodEmpresaSolicit.CodBusinessPessoa in ({0})", emps)));
                }
                if(EmpresaFaturamento.Count > 0) {
                    string emps = string.Empty;
                    foreach(Empresa emp in EmpresaFaturamento) {
                        if(emps != string.Empty)
                            emps += ", ";
                        emps += emp.CodBusinessPessoa;
                    }
                    fc = CriteriaOperator.And(fc, CriteriaOperator.Parse(string.Format("CodItemOBJ.CodItemProposta.CodProposta.CodEmpresaFat.CodBusinessPessoa in ({0})", emps)));
                }
            }
            return fc;
        }
        /// <summary>
        /// Returns an empty array, so no sort order is imposed on the report data.
        /// </summary>
        public override SortProperty[] GetSorting() {
            List<SortProperty> l = new List<SortProperty>();
            return l.ToArray();
        }

        /// <summary>
        /// Joins the descriptions with ", " and no quotes, unlike ToString. An empty list yields an
        /// empty string.
        /// </summary>
        private string MontaLabelEmpresas(IList<Empresa> Lista) {
            string result = string.Empty;
            foreach(Empresa emp in Lista) {
                if(!string.IsNullOrEmpty(result))
                    result += ", ";
                result += emp.DescBusinessPessoa;
            }
            return result;
        }
        /// <summary>
        /// Recomputed on every read, so it always reflects the current contents of the list.
        /// </summary>
        public string EmpresaContratanteLabel {
            get { return MontaLabelEmpresas(EmpresaContratante); }
        }
        public string EmpresaSolicitanteLabel {
            get { return MontaLabelEmpresas(EmpresaSolicitante); }
        }
        public string EmpresaFaturamentoLabel {
            get { return MontaLabelEmpresas(EmpresaFaturamento); }
        }
    }
    [NonPersistent]
    public class RPCotacoesAprovadas : RPCotacoes {
        public RPCotacoesAprovadas(IObjectSpace objectSpace, Type reportDataType) : base(objectSpace, reportDataType) {
            // Set after the base constructor runs. Every criteria built by this subclass therefore
            // filters on approval date.
            FiltrarAprovadas = true;
        }
    }
}
