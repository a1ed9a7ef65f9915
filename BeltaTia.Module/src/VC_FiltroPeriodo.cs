/*
 * Restricts root list views to a date range on a field named by FiltroPeriodoAttribute on the
 * listed type, and shows the range as a hint on web pages. The range starts as the current month,
 * is reloaded from the ASP.NET session per view id in OnActivated, and is applied once the view
 * controls exist. The Alterar action opens a period dialog; accepting it stores the new range in
 * the fields and the session and applies the filter again. Only pages whose template content
 * implements IHintTemplate get the filter at all.
 */
using System;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.Actions;
using System.Collections.Generic;
using System.Web.SessionState;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Xpo;
using System.Web;
using System.Web.UI;
using DevExpress.ExpressApp.Demos;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Web.Templates;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.SystemModule;


namespace BeltaTia.Module
{
    public class VC_FiltroPeriodo : ViewController
    {
        /// <summary>
        /// Current range bounds shared by LoadCriteria, ApplyCriteria and the dialog callback.
        /// </summary>
        private DateTime mDataInicial;
        private DateTime mDataFinal;
        private IContainer components;
        private SimpleAction saFiltrarPeriodo;

        /// <summary>
        /// Collection source the criterion is written to; it keeps its last value if a later view
        /// is not a ListView.
        /// </summary>
        private CollectionSourceBase mListViewCollectionSource;

        public VC_FiltroPeriodo()
        {
            InitializeComponent();
            this.RegisterActions(components);

            TargetViewType = ViewType.ListView;
            TargetViewNesting = Nesting.Root;

            // Definir valor padrão
            mDataInicial = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            // The end is one second before the 1st of the next month, so the range covers the 1st
            // at 00:00:00 through the last day at 23:59:59.
            mDataFinal = mDataInicial.AddMonths(1).AddSeconds(-1);

            mListViewCollectionSource = null;
        }

        /// <summary>
        /// OnActivated runs before this, so dates restored from the session are already in the
        /// fields when the criterion is built.
        /// </summary>
        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
            ApplyCriteria();
        }
        protected override void OnActivated()
        {
            base.OnActivated();
            LoadCriteria();
        }

        private void ApplyCriteria()
        {
            if (View is ListView)
            {
                mListViewCollectionSource = (View as ListView).CollectionSource;
            }
            if (mListViewCollectionSource != null)
            {
                BaseXafPage xafPage = Frame.Template as BaseXafPage;
                // Both the filter and the hint are set only inside this check, so a template whose
                // content lacks IHintTemplate gets an unfiltered list.
                if (xafPage != null && xafPage.TemplateContent is IHintTemplate)
                {
                    IEnumerable<FiltroPeriodoAttribute> attribs = mListViewCollectionSource.ObjectTypeInfo.FindAttributes<FiltroPeriodoAttribute>();
                    string xf = "";
                    foreach (FiltroPeriodoAttribute attrib in attribs)
                    {
                        // The first attribute with an empty ViewID or one equal to the current
                        // view id wins; any later matches are ignored.
                        if (attrib.ViewID == "" || attrib.ViewID == View.Id)
                        {
                            xf = attrib.CampoFiltro;
                            break;
                        }
                    }
                    if (xf != "")
                    {
                        // Writing under the fixed key "FiltroPeriodo" replaces the previous range
                        // instead of adding another condition. BetweenOperator includes both
                        // bounds.
                        mListViewCollectionSource.Criteria["FiltroPeriodo"] = new BetweenOperator(xf,
                                                                                                mDataInicial,
                                                                                                mDataFinal);

                        string FieldCaption = CaptionHelper.GetMemberCaption(mListViewCollectionSource.ObjectTypeInfo.Type, xf);
                        // Localized hint text built from the field caption and both bounds.
                        string hint = CaptionHelper.GetLocalizedText("VC_FiltroPeriodo", "FiltroHint", FieldCaption, mDataInicial, mDataFinal);
                        (xafPage.TemplateContent as IHintTemplate).Hint = hint;
                    }
                }
            }
        }
        /// <summary>
        /// Each bound falls back separately; the end default derives from the start just loaded, so
        /// a stored start with no stored end yields that start plus one month minus one second.
        /// </summary>
        private void LoadCriteria()
        {
            if (Frame.Template is Page)
            {
                HttpSessionState session = ((Frame.Template as Page).Session);
                if (session["FiltroPeriodo_DataInicial_" + View.Id] != null)
                {
                    mDataInicial = Convert.ToDateTime(session["FiltroPeriodo_DataInicial_" + View.Id]);
                }
                else
                {
                    mDataInicial = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                }
                if (session["FiltroPeriodo_DataFinal_" + View.Id] != null)
                {
                    mDataFinal = Convert.ToDateTime(session["FiltroPeriodo_DataFinal_" + View.Id]);
                }
                else
                {
                    mDataFinal = mDataInicial.AddMonths(1).AddSeconds(-1);
                }
            }
        }

        private void saFiltrarPeriodo_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            string DialogTitle = CaptionHelper.GetLocalizedText("VC_FiltroPeriodo", "FiltroDialogTitle");
            // Opens the dialog prefilled with the current range and passes the callback that
            // receives the user's choice.
            UIPeriodoContainerObject.PegaPeriodo(this, e, DialogTitle, mDataInicial, mDataFinal, saFiltrarPeriodo_PeriodoAccepting);
        }
        /// <summary>
        /// The session keys written here must match those read in LoadCriteria, so the range
        /// survives the page being recreated; without a session only the fields change.
        /// </summary>
        public void saFiltrarPeriodo_PeriodoAccepting(object sender, DialogControllerAcceptingEventArgs e)
        {
            UIPeriodoContainerObject uiPeriodoContainerObject = e.AcceptActionArgs.CurrentObject as UIPeriodoContainerObject;
            if (uiPeriodoContainerObject != null)
            {
                mDataFinal = uiPeriodoContainerObject.DhFim;
                mDataInicial = uiPeriodoContainerObject.DhInicio;

                if (HttpContext.Current != null && HttpContext.Current.Session != null)
                {
                    HttpContext.Current.Session["FiltroPeriodo_DataInicial_" + View.Id] = mDataInicial;
                    HttpContext.Current.Session["FiltroPeriodo_DataFinal_" + View.Id] = mDataFinal;
                }
                // Applies the new range at once instead of waiting for the next activation.
                ApplyCriteria();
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

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.saFiltrarPeriodo = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // saFiltrarPeriodo
            // 
            this.saFiltrarPeriodo.Caption = "Alterar";
            this.saFiltrarPeriodo.Category = "HintAction";
            this.saFiltrarPeriodo.ConfirmationMessage = null;
            this.saFiltrarPeriodo.Id = "saFiltrarPeriodo";
            this.saFiltrarPeriodo.ImageName = null;
            this.saFiltrarPeriodo.Shortcut = null;
            this.saFiltrarPeriodo.Tag = null;
            this.saFiltrarPeriodo.TargetObjectsCriteria = null;
            this.saFiltrarPeriodo.TargetViewId = null;
            this.saFiltrarPeriodo.ToolTip = null;
            this.saFiltrarPeriodo.TypeOfView = null;
            this.saFiltrarPeriodo.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saFiltrarPeriodo_Execute);
            // 
            // VC_FiltroPeriodo
            // 
            this.TargetViewType = ViewType.ListView;
            this.TypeOfView = typeof(ListView);
        }
        #endregion
    }

    /// <summary>
    /// AllowMultiple lets one class carry several filters, each tied to a different view id, with
    /// one empty ViewID as the default.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class,AllowMultiple=true)]
    public class FiltroPeriodoAttribute : System.Attribute
    {
        private string _CampoFiltro = "";
        private string _ViewID = "";

        public FiltroPeriodoAttribute(string Campo)
        {
            _CampoFiltro = Campo;
        }
        /// <summary>
        /// An empty ViewID, as set by the one-argument constructor, matches every view of the
        /// class.
        /// </summary>
        public FiltroPeriodoAttribute(string Campo, string ViewID)
        {
            _CampoFiltro = Campo;
            _ViewID = ViewID;
        }
        public string CampoFiltro
        {
            get { return _CampoFiltro; }
        }
        public string ViewID
        {
            get { return _ViewID; }
        }
    }
}
