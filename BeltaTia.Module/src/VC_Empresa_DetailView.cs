/*
 * Gathers XAF view controllers and XPO persistent classes. The Empresa detail view controller
 * warns when the current record's CNPJ already exists on another Empresa record, remembers which
 * CNPJ it warned about so the warning is not repeated, and locks the TpoPessoa and Cadastro
 * editors depending on the record's state. The PermissaoAcesso list view controller builds one
 * toggle action per boolean member ending in "Access" from the application model. The Filiais
 * controller disables link and unlink while the master Empresa has a Holding.
 * UIPeriodoContainerObject is a non-persistent dialog object whose start and end dates are kept in
 * order.
 */
namespace BeltaTia.Module
{
	using System;
	using System.ComponentModel;
	using System.Linq;
	using DevExpress.ExpressApp;
	using DevExpress.ExpressApp.Model;
	using DevExpress.ExpressApp.Actions;
	using DevExpress.ExpressApp.Editors;
	using DevExpress.ExpressApp.SystemModule;
	using DevExpress.ExpressApp.ConditionalAppearance;
	using DevExpress.Data.Filtering;
	using DevExpress.Persistent.Base;
	using DevExpress.Persistent.Validation;
	using DevExpress.Xpo;

    public partial class VC_Empresa_DetailView : ViewController<DetailView>
	{
		/// <summary>
		/// InitializeComponent creates saValidaCNPJSemBloqueioCad inside components, and
		/// RegisterActions(components) attaches that action to this controller, so the action
		/// exists before any handler calls DoExecute on it.
		/// </summary>
		public VC_Empresa_DetailView()
		{
			InitializeComponent();
			TargetObjectType = typeof(Empresa);
			RegisterActions(components);
			alertado = false;
			CNPJValidado = String.Empty;
		}
		/// <summary>
		/// alertado and CNPJValidado work as a pair: after a warning for CNPJ X both are set, and
		/// repeated checks of X stay silent; once the CNPJ becomes Y, alertado is cleared at the
		/// start of the execute handler so Y can warn again.
		/// </summary>
		private bool alertado;
		private string CNPJValidado;
		private AppearanceController appearanceController;
		/// <summary>
		/// Runs the action through DoExecute, so a CNPJ edit reaches the same Execute handler as
		/// pressing the button.
		/// </summary>
		private void ValidaCNPJ()
		{
			saValidaCNPJSemBloqueioCad.DoExecute();
		}
		/// <summary>
		/// State is reset on every activation, and the Changed subscription is made only on the
		/// object that is current at activation time.
		/// </summary>
		protected override void OnActivated()
		{
			base.OnActivated();
			alertado = false;
			CNPJValidado = String.Empty;
			ObjectSpace.ObjectChanged += new EventHandler<ObjectChangedEventArgs>(ObjectSpace_ObjectChanged);
			BeltatiaPessoa vPessoa = View.CurrentObject as BeltatiaPessoa;
			if (vPessoa != null)
			{
				vPessoa.Changed    += new DevExpress.Xpo.ObjectChangeEventHandler(currentPessoa_Changed);
			}
			#region Aparencia
			// The AppearanceController is looked up again here so its CustomApplyAppearance event
			// can adjust editor state per item.
			appearanceController = Frame.GetController<AppearanceController>();
			if (appearanceController != null)
			{
				appearanceController.CustomApplyAppearance += new EventHandler<ApplyAppearanceEventArgs>(appearanceController_CustomApplyAppearance);
			}
			#endregion
		}

		/// <summary>
		/// Called for each appearance item; only the TpoPessoa and Cadastro items are changed.
		/// Example: CodBusinessPessoa 0 leaves TpoPessoa editable; CodBusinessPessoa 5 with
		/// Cadastro Definitivo disables both TpoPessoa and Cadastro; CodBusinessPessoa 5 with
		/// Cadastro Provisorio leaves both editable.
		/// </summary>
		private void appearanceController_CustomApplyAppearance(object sender, ApplyAppearanceEventArgs e)
		{
			Empresa vEmpresa = View.CurrentObject as Empresa;
			if (vEmpresa != null)
			{
				if (e.ItemName == "TpoPessoa")
				{
					if (vEmpresa.CodBusinessPessoa != 0)
					{
						if (vEmpresa.Cadastro == TipoCadastro.Provisorio)
						{
							e.AppearanceObject.Enabled = true;
						}
						else
						{
							e.AppearanceObject.Enabled = false;//naopode mudar
						}
					}
					else
					{
						e.AppearanceObject.Enabled = true;//pode mudar pois é criacao
					}
				}
				if (e.ItemName == "Cadastro")
				{
					if (vEmpresa.Cadastro == TipoCadastro.Definitivo)
					{
						e.AppearanceObject.Enabled = false;
					}
					else
					{
						e.AppearanceObject.Enabled = true;
					}
				}
			}
		}
		/// <summary>
		/// Mirrors OnActivated. Removing a newly created delegate still works because delegates
		/// compare equal by target and method.
		/// </summary>
		protected override void OnDeactivated()
		{
			base.OnDeactivated();
			alertado = false;
			CNPJValidado = String.Empty;
			ObjectSpace.ObjectChanged -= new EventHandler<ObjectChangedEventArgs>(ObjectSpace_ObjectChanged);
			BeltatiaPessoa vPessoa = View.CurrentObject as BeltatiaPessoa;
			if (vPessoa != null)
			{
				vPessoa.Changed     -= new DevExpress.Xpo.ObjectChangeEventHandler(currentPessoa_Changed);
			}
			#region Aparencia
			appearanceController = Frame.GetController<AppearanceController>();
			if (appearanceController != null)
			{
				appearanceController.CustomApplyAppearance -= new EventHandler<ApplyAppearanceEventArgs>(appearanceController_CustomApplyAppearance);
			}
			#endregion
		}

		private void currentPessoa_Changed(object sender, DevExpress.Xpo.ObjectChangeEventArgs e)
		{
			// The OldValue check means the first assignment from null does not validate. Example:
			// a CNPJ typed into an empty field triggers nothing, while changing an existing CNPJ
			// runs ValidaCNPJ.
			if (e.PropertyName == "CNPJ" && e.OldValue != null)
			{
				ValidaCNPJ();
			}
		}

        void ObjectSpace_ObjectChanged(object sender, ObjectChangedEventArgs e)
		{
		}
		/// <summary>
		/// Warns only when the CNPJ is set, belongs to another Empresa record and has not already
		/// been warned about. The existence query runs before the alertado test, so it is issued
		/// even when the warning will be suppressed.
		/// </summary>
		private void saValidaCNPJSemBloqueioCad_Execute(object sender, SimpleActionExecuteEventArgs e)
		{
			BeltatiaPessoa vPessoa = View.CurrentObject as BeltatiaPessoa;
			alertado = alertado && (vPessoa.CNPJ == CNPJValidado);

			if (vPessoa != null &&
				  vPessoa.CNPJ != null &&
				  existeCPF_CNPJ("CNPJ", vPessoa.CNPJ, vPessoa.CodBusinessPessoa, vPessoa.Session) &&
				  !alertado)
			{
				UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, "Alerta: \n\nEste CNPJ já está cadastrado no sistema.");
				alertado = true;
				// Recording the warned CNPJ is what lets the next execution detect whether the
				// value has changed since the warning.
				CNPJValidado = vPessoa.CNPJ;
			}
		}
		/// <summary>
		/// Returns true when another record holds the document. Two or more matches always count;
		/// exactly one match counts only when its CodBusinessPessoa differs from codPessoa.
		/// Example: a single match with the same code as codPessoa is the record itself, so the
		/// result is false.
		/// </summary>
		private static bool existeCPF_CNPJ(string tipoDocumento, string numDocumento, int codPessoa, Session s)
		{
			// tipoDocumento is formatted into the criteria text, so it must be a property name.
			// numDocumento is bound to the ? parameter, and matches are restricted to objects
			// whose ObjectType is Empresa.
			CriteriaOperator vF = CriteriaOperator.Parse(String.Format("ObjectType.TypeName = 'BeltaTia.Module.Empresa' AND {0} = ?", tipoDocumento), numDocumento);
			XPCollection<BeltatiaPessoa> vC = new XPCollection<BeltatiaPessoa>(s, vF);
			if (vC.Count > 0)
			{
				if (vC.Count == 1)
				{
					if (vC[0].CodBusinessPessoa != codPessoa)
						return true;
				}
				else
					return true;
			}
			return false;
		}
	}
	public partial class VC_PermissaoAcesso_ListView : ViewController
	{
		/// <summary>
		/// The prefix marks the actions this controller generates, and saAccess_Execute strips it
		/// from an action Id to recover the member name.
		/// </summary>
		private string vActionPrefix = "saPermissao_";

		public VC_PermissaoAcesso_ListView()
		{
			InitializeComponent();
			RegisterActions(components);
			TargetObjectType = typeof(PermissaoAcesso);
			TargetViewType = ViewType.ListView;
		}
		/// <summary>
		/// Actions are created only when none with the prefix exist yet, so view controls that are
		/// created again do not duplicate them. They are then registered in the last RecordEdit
		/// container of the template, if there is one.
		/// </summary>
		protected override void OnViewControlsCreated()
		{
			base.OnViewControlsCreated();
			//add to RecordEdit Menu
			if (Actions.Any(a => a.Id.StartsWith(vActionPrefix)) == false)
			{
				CriaActions();
			}
			var rec = Frame.Template.GetContainers().LastOrDefault(s => s.ContainerId == "RecordEdit");
			if (rec != null)
			{
				foreach (var action in Actions.Where(a => a.Id.StartsWith(vActionPrefix)))
				{
					rec.Register(action);
				}
			}
		}
		void CriaActions()
		{
			// Reads the members from the application model. Each own bool member whose name ends
			// in "Access" gets an action with Id prefix + member name and the member's model
			// caption.
			IModelClass vMC = Application.Model.BOModel.GetClass(typeof(PermissaoAcesso));
			var vMembers = vMC.OwnMembers.Where(c => c.Name.EndsWith("Access") && c.Type == typeof(bool));
			foreach (var vMbr in vMembers)
			{
				SimpleAction vAc = new SimpleAction(this, vActionPrefix + vMbr.Name, DevExpress.Persistent.Base.PredefinedCategory.RecordEdit);
				vAc.Caption = vMbr.Caption;
				vAc.Execute += new SimpleActionExecuteEventHandler(saAccess_Execute);
			}
		}
		/// <summary>
		/// Sets every selected object to the negation of the first selected object's value.
		/// Example: with values true and false selected, both become false. The changes are then
		/// committed in one CommitChanges call.
		/// </summary>
		void saAccess_Execute(object sender, SimpleActionExecuteEventArgs e)
		{
			if (e.SelectedObjects.Count > 0)
			{
				SimpleAction sa = sender as SimpleAction;
				string vName = sa.Id.Replace(vActionPrefix, "");
				bool vV = Convert.ToBoolean((e.SelectedObjects[0] as PermissaoAcesso).GetMemberValue(vName));
				foreach (PermissaoAcesso item in e.SelectedObjects)
				{
					item.SetMemberValue(vName, !vV);
					item.Save();
				}
				ObjectSpace.CommitChanges();
			}
		}
	}

	public partial class VC_Clientes_Filiais : ViewController
	{
		public VC_Clientes_Filiais()
		{
			InitializeComponent();
			RegisterActions(components);
			// TargetViewId limits this controller to the Empresa_Filiais_ListView view.
			TargetViewId = "Empresa_Filiais_ListView";
		}
		/// <summary>
		/// MasterObjectChanged is subscribed so the link and unlink state follows the master
		/// Empresa when it changes, not only at activation.
		/// </summary>
		protected override void OnActivated()
		{
			base.OnActivated();
			UpdateActions();
			if (View is ListView && (View as ListView).CollectionSource is DevExpress.ExpressApp.PropertyCollectionSource)
			{
				((View as ListView).CollectionSource as DevExpress.ExpressApp.PropertyCollectionSource).MasterObjectChanged +=
				    new EventHandler(collectionSource_MasterObjectChanged);
			}
		}
		protected override void OnDeactivated()
		{
			if (View is ListView && (View as ListView).CollectionSource is DevExpress.ExpressApp.PropertyCollectionSource)
			{
				((View as ListView).CollectionSource as DevExpress.ExpressApp.PropertyCollectionSource).MasterObjectChanged -=
				    new EventHandler(collectionSource_MasterObjectChanged);
			}
			base.OnDeactivated();
		}
		private void collectionSource_MasterObjectChanged(object sender, EventArgs e)
		{
			UpdateActions();
		}
		/// <summary>
		/// Enabled is a keyed list of votes. Setting the "HoldingPreenchido" key to false disables
		/// the action, and removing that key leaves only the other votes. The tooltips are set in
		/// the disabled branch only.
		/// </summary>
		private void UpdateActions()
		{
			if (View is ListView)
			{
				DevExpress.ExpressApp.PropertyCollectionSource vCS = (DevExpress.ExpressApp.PropertyCollectionSource)(View as ListView).CollectionSource;
				Empresa selectedObject = vCS.MasterObject as Empresa;
				LinkUnlinkController vLC = Frame.GetController<LinkUnlinkController>();
				if (selectedObject != null && selectedObject.Holding != null)
				{
					vLC.LinkAction.Enabled.SetItemValue("HoldingPreenchido", false);
					vLC.LinkAction.ToolTip = "Desabilitado pois esta empresa já possui Holding";
					vLC.UnlinkAction.Enabled.SetItemValue("HoldingPreenchido", false);
					vLC.UnlinkAction.ToolTip = "Desabilitado pois esta empresa já possui Holding";
				}
				else
				{
					vLC.LinkAction.Enabled.RemoveItem("HoldingPreenchido");
					vLC.UnlinkAction.Enabled.RemoveItem("HoldingPreenchido");
				}
			}
		}
		protected override void UpdateActionActivity(ActionBase action)
		{
			base.UpdateActionActivity(action);
		}
	}
	/// <summary>
	/// Plain [Key] does not auto-generate, so CodNormaTecnica must be assigned before saving.
	/// </summary>
	[DefaultProperty("DescNormaTec")]
	[DeferredDeletion(false)]
	[OptimisticLocking(false)]
	public class Normatecnica : XPCustomObject
	{
		Decimal xCodNormaTecnica;
		[System.ComponentModel.Browsable(false)]
		[Key]
		public Decimal CodNormaTecnica
		{
			get { return xCodNormaTecnica; }
			set { SetPropertyValue("CodNormaTecnica", ref xCodNormaTecnica, value); }
		}
		String xDescNormaTec;
		public String DescNormaTec
		{
			get { return xDescNormaTec; }
			set { SetPropertyValue<String>("DescNormaTec", ref xDescNormaTec, value); }
		}
		String xSiglaNormaTec;
		public String SiglaNormaTec
		{
			get { return xSiglaNormaTec; }
			set { SetPropertyValue<String>("SiglaNormaTec", ref xSiglaNormaTec, value); }
		}
		String xAnoNormaTec;
		public String AnoNormaTec
		{
			get { return xAnoNormaTec; }
			set { SetPropertyValue<String>("AnoNormaTec", ref xAnoNormaTec, value); }
		}
		String xDescInstituicao;
		public String DescInstituicao
		{
			get { return xDescInstituicao; }
			set { SetPropertyValue<String>("DescInstituicao", ref xDescInstituicao, value); }
		}
		public Normatecnica(Session session) : base(session) { }
	}
	/// <summary>
	/// Hides the New, Delete, Edit and SwitchToEditMode actions whenever the custom criteria
	/// function EhIntegracaoUnilims evaluates to true.
	/// </summary>
	[DeferredDeletion(false)]
	[OptimisticLocking(false)]
    [DefaultProperty("NMCLASSE")]
    [Appearance("caTCLASSE_ReadOnlyIntegracao", AppearanceItemType = "Action", TargetItems = "New, Delete, Edit, SwitchToEditMode", Visibility = ViewItemVisibility.Hide, Criteria = "Custom('EhIntegracaoUnilims')")]
    public class TCLASSE : XPCustomObject
	{
		int xCDCLASSE;
		[System.ComponentModel.Browsable(false)]
		[Key(true)]
		[SelectMax]
		public int CDCLASSE
		{
			get { return xCDCLASSE; }
			set { SetPropertyValue("CDCLASSE", ref xCDCLASSE, value); }
		}
		string xNMCLASSE;
		/// <summary>
		/// Saving a second TCLASSE with an NMCLASSE already in use fails validation in the Save
		/// context.
		/// </summary>
		[RuleUniqueValue(DefaultContexts.Save)]
		public string NMCLASSE
		{
			get { return xNMCLASSE; }
			set { SetPropertyValue<string>("NMCLASSE", ref xNMCLASSE, value); }
		}
		public TCLASSE(Session session) : base(session) { }
	}
	[DeferredDeletion(false)]
	[OptimisticLocking(false)]
	public class Estado : XPCustomObject
	{
		int codEstado;
		[System.ComponentModel.Browsable(false)]
		[Key(true)]
		public int CodEstado
		{
			get { return codEstado; }
			set { SetPropertyValue("CodEstado", ref codEstado, value); }
		}
		Pais codPais;
		public Pais CodPais
		{
			get { return codPais; }
			set { SetPropertyValue<Pais>("CodPais", ref codPais, value); }
		}
		string descEstado;
		public string DescEstado
		{
			get { return descEstado; }
			set { SetPropertyValue<string>("DescEstado", ref descEstado, value); }
		}
		string abrevEstado;
		public string AbrevEstado
		{
			get { return abrevEstado; }
			set { SetPropertyValue<string>("AbrevEstado", ref abrevEstado, value); }
		}

		/// <summary>
		/// Computed and not stored. Example: DescEstado "Bahia" gives "Estado(Bahia)", and a null
		/// DescEstado gives "Estado()".
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[NonPersistent]
		public string Identificacao
		{
			get { return "Estado(" + this.DescEstado + ")"; }
		}

		public Estado(Session session) : base(session) { }
	}
	[DeferredDeletion(false)]
	[OptimisticLocking(false)]
	public class V_EQPUSUARIO_DXAF : XPCustomObject
	{
		/// <summary>
		/// PK is a string key with no auto-generation, so each row must supply its own value.
		/// </summary>
		String _PK;
		[Key]
		[System.ComponentModel.Browsable(false)]
		public string PK
		{
			get { return _PK; }
			set { SetPropertyValue<String>("PK", ref _PK, value); }
		}
		Equipe _CODEQUIPE;
		public Equipe CODEQUIPE
		{
			get { return _CODEQUIPE; }
			set { SetPropertyValue<Equipe>("CODEQUIPE", ref _CODEQUIPE, value); }
		}
		Usuario _REGISTRO;
		[Association("EqpUsuario-Usuario")]
		public Usuario REGISTRO
		{
			get { return _REGISTRO; }
			set { SetPropertyValue<Usuario>("REGISTRO", ref _REGISTRO, value); }
		}
		public V_EQPUSUARIO_DXAF(Session session) : base(session) { }
	}

    [NonPersistent]
    public class UIPeriodoContainerObject : XPBaseObject
    {
        public UIPeriodoContainerObject(Session session) : base(session) { }
        /// <summary>
        /// The dates are set through their properties, so OnChanged runs for each of them. Example:
        /// Inicio day 10 and Fim day 5 first pull DhFim up to day 10, then setting DhFim to day 5
        /// pulls DhInicio down to day 5, so both end on day 5.
        /// </summary>
        public UIPeriodoContainerObject(Session session, string Msg, DateTime Inicio, DateTime Fim)
            : base(session)
        {
            _Mensagem = Msg;
            this.DhInicio = Inicio;
            this.DhFim = Fim;
        }
        string _Mensagem;
        public string Mensagem
        {
            get { return _Mensagem; }
        }
        DateTime _DhInicio;
        [ImmediatePostData]
        public DateTime DhInicio
        {
            get { return _DhInicio; }
            set { SetPropertyValue("DhInicio", ref _DhInicio, value); }
        }
        DateTime _DhFim;
        [ImmediatePostData]
        public DateTime DhFim
        {
            get { return _DhFim; }
            set { SetPropertyValue("DhFim", ref _DhFim, value); }
        }
        /// <summary>
        /// Keeps DhInicio no later than DhFim by moving the other end to match. The nested
        /// assignment leaves the two values equal, so the follow-up OnChanged call does nothing
        /// more and the recursion stops.
        /// </summary>
        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);
            if (propertyName == "DhInicio")
            {
                if (DhFim < DhInicio)
                    this.DhFim = DhInicio;
            }
            else
            {
                if (propertyName == "DhFim")
                {
                    if (DhFim < DhInicio)
                        this.DhInicio = DhFim;
                }
            }
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// Overload for customizing a popup window. A nested object space keeps the dialog's edits
        /// away from the parent, and with SaveOnAccept false nothing is committed, so the accepting
        /// handler must read DhInicio and DhFim itself.
        /// </summary>
        public static void PegaPeriodo(ViewController vc, CustomizePopupWindowParamsEventArgs e, string Msg, DateTime Inicio, DateTime Fim,
            EventHandler<DevExpress.ExpressApp.SystemModule.DialogControllerAcceptingEventArgs> accepting)
        {
            DevExpress.ExpressApp.Xpo.XPObjectSpace os = vc.View.ObjectSpace.CreateNestedObjectSpace() as DevExpress.ExpressApp.Xpo.XPObjectSpace;
            e.View = vc.Application.CreateDetailView(os, new UIPeriodoContainerObject(os.Session, Msg, Inicio, Fim));
            e.View.Caption = Msg;
            (e.View as DetailView).ViewEditMode = DevExpress.ExpressApp.Editors.ViewEditMode.Edit;
            e.DialogController.SaveOnAccept = false;
            e.DialogController.Accepting += accepting;
        }

        /// <summary>
        /// Overload for a SimpleAction. It has no popup controller, so it has to request a modal
        /// window and add its own DialogController carrying the accepting handler.
        /// </summary>
        public static void PegaPeriodo(ViewController vc, SimpleActionExecuteEventArgs e, string Msg, DateTime Inicio, DateTime Fim,
            EventHandler<DevExpress.ExpressApp.SystemModule.DialogControllerAcceptingEventArgs> accepting)
        {
            DevExpress.ExpressApp.Xpo.XPObjectSpace os = vc.View.ObjectSpace.CreateNestedObjectSpace() as DevExpress.ExpressApp.Xpo.XPObjectSpace;
            e.ShowViewParameters.CreatedView = vc.Application.CreateDetailView(os, new UIPeriodoContainerObject(os.Session, Msg, Inicio, Fim));
            e.ShowViewParameters.CreatedView.Caption = Msg;
            (e.ShowViewParameters.CreatedView as DetailView).ViewEditMode = DevExpress.ExpressApp.Editors.ViewEditMode.Edit;
            e.ShowViewParameters.TargetWindow = TargetWindow.NewModalWindow;
            DevExpress.ExpressApp.SystemModule.DialogController dc = new DevExpress.ExpressApp.SystemModule.DialogController();
            dc.Accepting += accepting;
            dc.SaveOnAccept = false;
            e.ShowViewParameters.Controllers.Add(dc);
        }
    }
}
