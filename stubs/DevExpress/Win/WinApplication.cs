// Stand-in for the XAF WinApplication and its show-view strategy: written from the callers in BeltaTia.
using System;
using System.IO;
using System.Linq;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Scheduler.Win;
using DevExpress.ExpressApp.TreeListEditors.Win;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.Persistent.Base.General;

namespace DevExpress.ExpressApp.Win
{
    // Everything up to Setup, logon, views and editors works without a display; only Start and the windows it shows create controls.
    public class WinApplication : XafApplication
    {
        public bool IsUIStarted { get; private set; }
        public static bool HasDisplay
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")); }
        }
        public string UserModelDifferenceFilePath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Model.xafml"); } }

        protected override ShowViewStrategyBase CreateShowViewStrategy() { return new WinShowViewStrategy(this); }

        public override ListEditor CreateListEditor(IModelListView modelListView, CollectionSourceBase collectionSource)
        {
            string editorType = modelListView.EditorType;
            Type objectType = modelListView.ModelClass == null || modelListView.ModelClass.TypeInfo == null ? null : modelListView.ModelClass.TypeInfo.Type;
            bool tree = string.IsNullOrEmpty(editorType)
                ? objectType != null && typeof(ITreeNode).IsAssignableFrom(objectType) && Modules.Any(m => m is TreeListEditorsWindowsFormsModule)
                : editorType == typeof(TreeListEditor).FullName || editorType == typeof(TreeListEditor).Name;
            if (tree) return new TreeListEditor(modelListView);
            // Events (IEvent) are shown in a scheduler once the Win scheduler module is loaded.
            bool scheduler = string.IsNullOrEmpty(editorType)
                ? objectType != null && typeof(IEvent).IsAssignableFrom(objectType) && Modules.Any(m => m is SchedulerWindowsFormsModule)
                : editorType == typeof(SchedulerListEditor).FullName || editorType == typeof(SchedulerListEditor).Name;
            return scheduler ? (ListEditor)new SchedulerListEditor(modelListView) : new GridListEditor(modelListView);
        }
        public override ViewItem CreateDetailViewEditor(IModelViewItem itemModel, Type objectType)
        {
            ViewItem item = base.CreateDetailViewEditor(itemModel, objectType);
            if (item == null || item.GetType() != typeof(PropertyEditor)) return item;
            var member = (IModelMemberViewItem)itemModel;
            return member.PropertyEditorType == "ObjectProperty" || member.PropertyEditorType == "DetailProperty"
                ? new ObjectPropertyEditor(objectType, member) : new WinPropertyEditor(objectType, member);
        }
        public override bool AskConfirmation(ActionBase action, string message)
        {
            return IsUIStarted ? WinUI.Confirm(this, message) : base.AskConfirmation(action, message);
        }

        // Logon form (when the security asks for logon parameters) until the logon succeeds or is cancelled, then the main window and the message loop.
        public override void Start()
        {
            Setup();
            IsUIStarted = true;
            Reports.ReportServiceController.PreviewShown += ReportServiceController_PreviewShown;
            try { WinUI.Run(this); }
            finally { IsUIStarted = false; Reports.ReportServiceController.PreviewShown -= ReportServiceController_PreviewShown; }
        }
        void ReportServiceController_PreviewShown(object sender, Reports.ReportPreviewEventArgs e) { WinUI.ShowPreview(this, e.Report); }

        public virtual void HandleException(Exception e)
        {
            if (IsUIStarted || HasDisplay)
            {
                try { WinUI.ShowError(this, e); return; }
                catch (Exception uiError) { Console.Error.WriteLine(uiError.Message); }
            }
            Console.Error.WriteLine(e);
        }
    }

    // Windows stay in the core's window list; once the UI runs, each shown window also gets a form (modal ones block until closed).
    public class WinShowViewStrategy : ShowViewStrategyBase
    {
        public WinShowViewStrategy(WinApplication application) : base(application) { }
        public new WinApplication Application { get { return (WinApplication)base.Application; } }
        protected override void ShowWindow(Window window, bool isModal, Frame sourceFrame)
        {
            // A list view that opened a window on its own object space shows what that window commits.
            var sourceList = sourceFrame == null ? null : sourceFrame.View as ListView;
            IObjectSpace os = window.View == null ? null : window.View.ObjectSpace;
            if (sourceList != null && os != null && os != sourceList.ObjectSpace)
                os.Committed += (s, e) =>
                {
                    if (!sourceList.IsDisposed) sourceList.ShowCommittedChanges();
                };
            base.ShowWindow(window, isModal, sourceFrame);
            if (Application.IsUIStarted) WinUI.ShowWindow(Application, window, isModal);
        }
    }
}
