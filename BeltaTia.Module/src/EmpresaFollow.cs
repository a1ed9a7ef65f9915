/*
 * Holds three independent types that share no state. EmpresaFollow is a persistent follow-up note
 * for an Empresa: it is dated at creation and highlighted while overdue and not acknowledged.
 * VC_Contato_DetailView links a Contato being edited to the Proposta shown in the main window.
 * EventoPlanejamentoAppointment is a non-persistent holder that pairs a scheduler appointment with
 * an EventoPlanejamento and display data.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Security;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using System.ComponentModel;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using System.Drawing;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Xpo;
using System.ServiceModel;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Validation;
using DevExpress.XtraReports.UI;
using DevExpress.ExpressApp.ConditionalAppearance;


namespace BeltaTia.Module
{
    /// <summary>
    /// Paints every item of the record (TargetItems "*") light coral while Reconhecido is false and
    /// DataFollow is before the start of today. For example, a note dated yesterday is highlighted,
    /// but one dated today at 10:00 is not, because the comparison is strict against midnight.
    /// </summary>
    [Appearance("caEmpresaFollowAtrasada", FontColor = "Black", Criteria = "(Reconhecido == false) && (DataFollow < LocalDateTimeToday())", Priority = 1, BackColor = "LightCoral", TargetItems = "*")]
    [DefaultProperty("DataFollow")]
    public class EmpresaFollow : XPCustomObject
    {
        public EmpresaFollow(DevExpress.Xpo.Session session) : base(session) { }

        int _CodEmpresaFollow;
        /// <summary>
        /// Key(true) lets XPO generate the key value; Browsable(false) keeps it out of the UI.
        /// </summary>
        [Browsable(false)]
        [Key(true)]
        public int CodEmpresaFollow
        {
            get { return _CodEmpresaFollow; }
            // SetPropertyValue stores the value and raises change notification, so the session
            // tracks the edit; the other setters follow the same pattern.
            set { SetPropertyValue("CodEmpresaFollow", ref _CodEmpresaFollow, value); }
        }

        CategoriaFollow _CodCategoriaFollow;
        public CategoriaFollow CodCategoriaFollow
        {
            get { return _CodCategoriaFollow; }
            set 
            { 
                SetPropertyValue("CodCategoriaFollow", ref _CodCategoriaFollow, value); 
            }
        }

        Empresa _CodEmpresa;
        /// <summary>
        /// XPO pairs this reference with the Empresa collection that declares the same association
        /// name, so both names must stay identical.
        /// </summary>
        [Association("EmpresaFollow-Empresa")]
        public Empresa CodEmpresa
        {
            get { return _CodEmpresa; }
            set { SetPropertyValue("CodEmpresa", ref _CodEmpresa, value); }
        }

        bool _Reconhecido;
        public bool Reconhecido
        {
            get { return _Reconhecido; }
            set { SetPropertyValue("Reconhecido", ref _Reconhecido, value); }
        }

        DateTime _DataFollow;
        public DateTime DataFollow
        {
            get { return _DataFollow; }
            set { SetPropertyValue("DataFollow", ref _DataFollow, value); }
        }

        string _DescEmpresaFollow;
        /// <summary>
        /// Unlimited size maps to an unbounded text column instead of the default string length.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string DescEmpresaFollow
        {
            get { return _DescEmpresaFollow; }
            set { SetPropertyValue("DescEmpresaFollow", ref _DescEmpresaFollow, value); }
        }

        /// <summary>
        /// Runs only for newly created objects, not for ones loaded from the database, so stored
        /// dates are kept. The default includes the time of day, which keeps a note created today
        /// out of the overdue highlight.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            this.DataFollow = DateTime.Now;
        }
    }
    public class VC_Contato_DetailView : ViewController
    {
        private System.ComponentModel.IContainer components = null;

        public VC_Contato_DetailView()
        {
            InitializeComponent();
            RegisterActions(components);
            // The controller activates only for the view with this id.
            TargetViewId = "Contato_DetailView";
        }
        /// <summary>
        /// If the main window shows a Proposta detail view while a Contato detail view opens, the
        /// contact's CodProposta is set to that proposal, replacing any earlier value. When the
        /// main window shows a list view or another object type, nothing changes.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();
            Contato selectedObject = this.View.CurrentObject as Contato;
            if(this.Application.MainWindow.View as DevExpress.ExpressApp.DetailView != null)
            {
                DevExpress.ExpressApp.DetailView vs = this.Application.MainWindow.View as DevExpress.ExpressApp.DetailView;

                if (selectedObject != null)
                {
                    if(vs.CurrentObject is Proposta)
                    {
                        selectedObject.CodProposta = vs.CurrentObject as Proposta;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
    /// <summary>
    /// Not stored by XPO; every value is set by whoever builds the object, except
    /// NumeroOrdemServico, which is derived.
    /// </summary>
    [NonPersistent]
    public class EventoPlanejamentoAppointment
    {
        string _Key;
        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }
        EventoPlanejamento _CodEventoPlanejamento;
        public EventoPlanejamento CodEventoPlanejamento
        {
            get { return _CodEventoPlanejamento; }
            set { _CodEventoPlanejamento = value; }
        }

        string _NumeroOrdemServico;
        public string NumeroOrdemServico
        {
            get { 
                // Read-only and computed on first read, then cached. Once found, the number stays
                // even if CodEventoPlanejamento is later replaced. While any link in the chain is
                // null, null is returned and the lookup is tried again on the next read.
                if (_NumeroOrdemServico == null && CodEventoPlanejamento != null && CodEventoPlanejamento.CodOrdemServico != null)
                {
                    _NumeroOrdemServico = CodEventoPlanejamento.CodOrdemServico.NumeroOrdemServico;
                }
                return _NumeroOrdemServico; }
        }

        DevExpress.XtraScheduler.Appointment _Evento;
        public DevExpress.XtraScheduler.Appointment Evento
        {
            get { return _Evento; }
            set { _Evento = value; }
        }

        Color _CorLabel;
        public Color CorLabel
        {
            get { return _CorLabel; }
            set { _CorLabel = value; }
        }

        string _DescLabel;
        public string DescLabel
        {
            get { return _DescLabel; }
            set { _DescLabel = value; }
        }

        string _Observacao;
        public string Observacao
        {
            get { return _Observacao; }
            set { _Observacao = value; }
        }

        DateTime _DhEvento;
        public DateTime DhEvento
        {
            get
            {
                return _DhEvento;
            }
            set { _DhEvento = value; }
        }

        OrdemServico _CodOrdemServico;
        public OrdemServico CodOrdemServico
        {
            get { return _CodOrdemServico; }
            set { _CodOrdemServico = value; }
        }
    }
}
