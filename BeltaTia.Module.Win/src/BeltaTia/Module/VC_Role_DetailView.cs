/*
 * Exports the selected security roles of a list view to an XML file and imports such a file back
 * into the current database. Export clones the roles from their own session into a second session
 * whose data store is an in-memory DataSet, so saving each clone fills the DataSet's tables, and
 * those tables are what gets written to disk. Import reads the file into a DataSet and walks its
 * RoleBase rows. Each row is matched to an existing role by name, or a new Role is created for it.
 * The role's stored permissions are then replaced with the PersistentPermission rows tied to that
 * row's Oid. All of this runs in one transaction on the view's session.
 */
using System;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.BaseImpl;
using System.IO;
using System.Xml;
using DevExpress.Xpo;

using System.Data;

namespace BeltaTia.Module {
    public class VC_Role_DetailView : ViewController
    {
        public VC_Role_DetailView()
        {
            InitializeComponent();
            RegisterActions(components);
			// The controller activates for list views of Role objects, so both actions appear in
			// role lists.
			this.TargetObjectType = typeof(DevExpress.Persistent.BaseImpl.Role);
            TargetViewType = ViewType.ListView;
        }
        private IContainer components;
        private SimpleAction saExportaRole;
        private SimpleAction saImportaRole;

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.saExportaRole = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
			this.saImportaRole = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
			// 
			// saExportaRole
			// 
			this.saExportaRole.Caption = "Exportar";
			this.saExportaRole.Category = "ObjectsCreation";
			this.saExportaRole.ConfirmationMessage = null;
			this.saExportaRole.Id = "saExportaRole";
			this.saExportaRole.ImageName = null;
			this.saExportaRole.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Caption;
			this.saExportaRole.SelectionDependencyType = DevExpress.ExpressApp.Actions.SelectionDependencyType.RequireMultipleObjects;
			this.saExportaRole.Shortcut = null;
			this.saExportaRole.Tag = null;
			this.saExportaRole.TargetObjectsCriteria = null;
			this.saExportaRole.TargetViewId = null;
			this.saExportaRole.ToolTip = null;
			this.saExportaRole.TypeOfView = null;
			this.saExportaRole.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saExportaRole_Execute);
			// 
			// saImportaRole
			// 
			this.saImportaRole.Caption = "Importar";
			this.saImportaRole.Category = "ObjectsCreation";
			this.saImportaRole.ConfirmationMessage = null;
			this.saImportaRole.Id = "saImportaRole";
			this.saImportaRole.ImageName = null;
			this.saImportaRole.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Caption;
			this.saImportaRole.Shortcut = null;
			this.saImportaRole.Tag = null;
			this.saImportaRole.TargetObjectsCriteria = null;
			this.saImportaRole.TargetViewId = null;
			this.saImportaRole.ToolTip = null;
			this.saImportaRole.TypeOfView = null;
			this.saImportaRole.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saImportaRole_Execute);
		}

		#endregion
		
        private void saExportaRole_Execute(object sender, SimpleActionExecuteEventArgs e) {
            // With nothing selected the export does nothing, and no file dialog is shown.
            if(e.SelectedObjects.Count > 0) {
                // The first selected role's session is used as the clone source for every selected
                // object.
                Session originalSession = (e.SelectedObjects[0] as DevExpress.Persistent.BaseImpl.Role).Session;
                DataSet roleDataSet = new DataSet();
                // AutoCreateOption.DatabaseAndSchema lets the DataSet store create tables as
                // clones are saved, so roleDataSet starts empty and gains a table per persisted
                // type.
                Session exportSession = new Session(new SimpleDataLayer(new DataSetDataStore(roleDataSet, DevExpress.Xpo.DB.AutoCreateOption.DatabaseAndSchema)));
                SimpleObject.CloneIXPSimpleObjectHelper cloneIXPSimpleObjectHelper = new SimpleObject.CloneIXPSimpleObjectHelper(originalSession, exportSession);
                foreach(object o in e.SelectedObjects) {
                    DevExpress.Persistent.BaseImpl.Role Role = cloneIXPSimpleObjectHelper.Clone(o as DevExpress.Persistent.BaseImpl.Role, false);
                    // Saving the clone in exportSession is what writes its rows into roleDataSet.
                    Role.Save();
                }
                System.Windows.Forms.SaveFileDialog diag = new System.Windows.Forms.SaveFileDialog();
                diag.DefaultExt = ".xml";
                // If the dialog is cancelled, the cloned rows are discarded and no file is
                // written.
                if (diag.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    roleDataSet.WriteXml(diag.FileName);
                }
            }
        }

        private void saImportaRole_Execute(object sender, SimpleActionExecuteEventArgs e) {
            DataSet roleDataSet = new DataSet();
            System.Windows.Forms.OpenFileDialog diag = new System.Windows.Forms.OpenFileDialog();
            diag.DefaultExt = ".xml";
            if(diag.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // With DTD processing prohibited and no resolver, the reader fails on a DTD rather
                // than fetching external entities or documents.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(diag.FileName, readerSettings)) {
                    roleDataSet.ReadXml(reader);
                }
                roleDataSet.AcceptChanges();
                // The view's object space must be XPO-based, or this cast throws.
                Session session = ((XPObjectSpace)this.View.ObjectSpace).Session;
                session.BeginTransaction();
                // The file must contain a RoleBase table, because its rows drive the whole import.
                foreach(DataRow row in roleDataSet.Tables["RoleBase"].Rows) {
                    string name = row["Name"].ToString();
                    string oid = row["Oid"].ToString();
                    // Roles are matched by name, so importing the same file twice updates the same
                    // role rather than adding a second one.
                    RoleBase role = session.FindObject<RoleBase>(DevExpress.Data.Filtering.CriteriaOperator.Parse("Name = ?", name));
                    if(role == null) {
                        role = new Role(session);
                        role.Name = name;
                    }
                    // Existing permissions are deleted first, so the role ends with exactly the
                    // file's permissions instead of a union with the old ones.
                    session.Delete(role.PersistentPermissions);
                    // The Role column holds the exporting database's oid, which is why the filter
                    // uses the file's oid. A file of roles without permissions has no such table.
                    if(roleDataSet.Tables["PersistentPermission"] != null)
                    foreach(DataRow permission in roleDataSet.Tables["PersistentPermission"].Select(String.Format("Role = '{0}'", oid))) {
                        // Each stored permission string is turned back into a permission object
                        // and wrapped in a new PersistentPermission in this session.
                        role.PersistentPermissions.Add(new DevExpress.Persistent.BaseImpl.PersistentPermission(session, DevExpress.ExpressApp.Security.PermissionBase.FromXmlString(permission["SerializedPermission"].ToString())));
                    }
                    role.Save();
                }
                // Nothing reaches the database until every row has been processed.
                session.CommitTransaction();
            }
        }
    }
}
