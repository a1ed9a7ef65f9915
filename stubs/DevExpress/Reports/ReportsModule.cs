// Stand-in for the XAF Reports module (report data, parameters objects, run/preview controllers): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.XtraReports.UI;

namespace DevExpress.ExpressApp.Reports
{
    public sealed class ReportsModule : ModuleBase
    {
        public ReportsModule() { AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.ReportData)); }
    }

    // What a stored report gives: its name, the type it lists and the layout (XtraReport XML).
    public interface IReportData
    {
        string ReportName { get; }
        Type DataType { get; }
        byte[] Content { get; set; }
    }

    [NonPersistent]
    public abstract class ReportParametersObjectBase
    {
        protected ReportParametersObjectBase(IObjectSpace objectSpace, Type reportDataType)
        {
            ObjectSpace = objectSpace;
            ReportDataType = reportDataType;
        }
        [Browsable(false)] public IObjectSpace ObjectSpace { get; private set; }
        [Browsable(false)] public Type ReportDataType { get; private set; }
        public virtual CriteriaOperator GetCriteria() { return null; }
        public virtual SortProperty[] GetSorting() { return new SortProperty[0]; }
    }

    // The report of a ReportData: lists the objects of DataType that fit Criteria, in Sorting order.
    public class XafReport : XtraReport
    {
        public IObjectSpace ObjectSpace { get; set; }
        public Type DataType { get; set; }
        public Type ReportParametersObjectType { get; set; }
        public ReportParametersObjectBase ReportParametersObject { get; set; }
        public CriteriaOperator Criteria { get; set; }
        public SortProperty[] Sorting { get; set; }

        public static XafReport Load(IReportData data, IObjectSpace objectSpace)
        {
            XafReport report = new XafReport();
            byte[] content = data.Content;
            if (content != null && content.Length > 0)
                using (var ms = new MemoryStream(content)) report.LoadLayout(ms);
            report.Name = data.ReportName;
            report.DataType = data.DataType ?? report.DataType;
            report.SetObjectSpace(objectSpace);
            return report;
        }
        public void Save(IReportData data)
        {
            using (var ms = new MemoryStream()) { SaveLayout(ms); data.Content = ms.ToArray(); }
        }
        // Subreports that are XafReports read from the same object space.
        void SetObjectSpace(IObjectSpace objectSpace)
        {
            ObjectSpace = objectSpace;
            foreach (SubreportBase s in Bands.SelectMany(b => b.Controls).OfType<SubreportBase>())
                if (s.ReportSource is XafReport) ((XafReport)s.ReportSource).SetObjectSpace(objectSpace);
        }

        protected override IEnumerable GetSourceRows()
        {
            if (DataSource != null || DataType == null || ObjectSpace == null) return base.GetSourceRows();
            IList list = ObjectSpace.CreateCollection(DataType, Criteria);
            var xp = list as XPCollection;
            if (xp != null && Sorting != null && Sorting.Length > 0) xp.Sorting = new SortingCollection(Sorting);
            return list;
        }

        internal override void WriteLayout(XElement e)
        {
            if (DataType != null) e.Add(new XAttribute("DataType", DataType.FullName));
            if (ReportParametersObjectType != null) e.Add(new XAttribute("ParametersObjectType", ReportParametersObjectType.FullName));
        }
        internal override void ReadLayout(XElement e)
        {
            DataType = ResolveType((string)e.Attribute("DataType"));
            ReportParametersObjectType = ResolveType((string)e.Attribute("ParametersObjectType"));
        }
    }

    public class ReportPreviewEventArgs : EventArgs
    {
        public ReportPreviewEventArgs(XafReport report) { Report = report; }
        public XafReport Report { get; private set; }
    }

    // Headless preview: the report lists its rows; the last one is kept and announced for a UI to show.
    public class ReportServiceController : Controller
    {
        public static XafReport LastPreview { get; private set; }
        public static event EventHandler<ReportPreviewEventArgs> PreviewShown;

        public void ShowPreview(IReportData reportData, CriteriaOperator criteria) { ShowPreview(reportData, criteria, null, null); }
        public virtual void ShowPreview(IReportData reportData, CriteriaOperator criteria, SortProperty[] sorting, ReportParametersObjectBase parametersObject)
        {
            IObjectSpace os = parametersObject != null ? parametersObject.ObjectSpace : Application.CreateObjectSpace();
            XafReport report = XafReport.Load(reportData, os);
            report.Criteria = criteria;
            report.Sorting = sorting;
            report.ReportParametersObject = parametersObject;
            report.CreateDocument();
            LastPreview = report;
            if (PreviewShown != null) PreviewShown(this, new ReportPreviewEventArgs(report));
        }
    }

    // On a report list or detail view: run the report (asking for its parameters object first) or open the designer.
    public class ReportsController : ViewController
    {
        public ReportsController()
        {
            TargetObjectType = typeof(IReportData);
            ExecuteReportAction = new SimpleAction(this, "ExecuteReport", PredefinedCategory.Reports)
                { Caption = "Show Report", SelectionDependencyType = SelectionDependencyType.RequireSingleObject };
            ExecuteReportAction.Execute += (s, e) => ShowReport((IReportData)e.CurrentObject, e.ShowViewParameters);
            // No Execute handler is attached to ShowReportDesignerAction in this stub, so running
            // it does nothing, unlike XAF, where this action opens the report designer for the
            // selected report.
            ShowReportDesignerAction = new SimpleAction(this, "ShowReportDesigner", PredefinedCategory.Reports)
                { Caption = "Show Report Designer", SelectionDependencyType = SelectionDependencyType.RequireSingleObject };
        }
        public SimpleAction ExecuteReportAction { get; private set; }
        public SimpleAction ShowReportDesignerAction { get; private set; }

        // Without a parameters object type the preview opens at once; otherwise its detail view is shown in a
        // dialog, and accepting it takes its criteria and sorting (GetCriteria may refuse with an exception).
        public void ShowReport(IReportData reportData, ShowViewParameters showViewParameters)
        {
            ReportServiceController service = Frame.GetController<ReportServiceController>();
            IObjectSpace os = Application.CreateObjectSpace();
            Type parametersType = XafReport.Load(reportData, os).ReportParametersObjectType;
            if (parametersType == null) { service.ShowPreview(reportData, null); return; }
            var parameters = (ReportParametersObjectBase)Activator.CreateInstance(parametersType, os, reportData.DataType);
            showViewParameters.CreatedView = Application.CreateDetailView(os, parameters);
            showViewParameters.TargetWindow = TargetWindow.NewModalWindow;
            showViewParameters.Context = TemplateContext.PopupWindow;
            DialogController dc = Application.CreateController<DialogController>();
            dc.SaveOnAccept = false;
            dc.Accepting += (s, e) => service.ShowPreview(reportData, parameters.GetCriteria(), parameters.GetSorting(), parameters);
            showViewParameters.Controllers.Add(dc);
        }
    }

    public class EditReportController : ViewController
    {
        public EditReportController()
        {
            TargetObjectType = typeof(IReportData);
            // EditReportAction gets no Execute handler in this stub, so executing it does nothing,
            // unlike XAF, where editing a report opens it in the report designer.
            EditReportAction = new SimpleAction(this, "EditReport", PredefinedCategory.Reports)
                { Caption = "Edit Report", SelectionDependencyType = SelectionDependencyType.RequireSingleObject };
        }
        public SimpleAction EditReportAction { get; private set; }
    }
}

namespace DevExpress.ExpressApp.Reports.Win
{
    public sealed class ReportsWindowsFormsModule : ModuleBase
    {
        public ReportsWindowsFormsModule() { RequiredModuleTypes.Add(typeof(ReportsModule)); }
    }
}
