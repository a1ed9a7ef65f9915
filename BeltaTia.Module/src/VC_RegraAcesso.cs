/*
 * Keeps each RegraAcesso's PermissaoAcesso list in step with the model classes flagged
 * VisibleInRegraAcesso. Permissions are synchronized when a new rule is created and again before
 * Refresh runs in a detail view. Each flagged class gets a full-access permission, permissions for
 * classes no longer flagged are deleted, and a System.Object permission is always ensured. The
 * handlers are attached in OnActivated and detached in OnDeactivated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Security;

namespace BeltaTia.Module {
    public class VC_RegraAcesso : ViewController {
        private NewObjectViewController vNewController;
        private RefreshController vRefreshController;
        private IContainer components;

        public VC_RegraAcesso() {
            InitializeComponent();
            RegisterActions(components);
            TargetObjectType = typeof(RegraAcesso);
        }
        protected override void OnActivated() {
            base.OnActivated();
            vNewController = Frame.GetController<NewObjectViewController>();
            if(vNewController != null) {
                vNewController.ObjectCreated += new EventHandler<ObjectCreatedEventArgs>(vNewController_ObjectCreated);
            }
            vRefreshController = Frame.GetController<RefreshController>();
            if(vRefreshController != null) {
                vRefreshController.RefreshAction.Executing += new CancelEventHandler(RefreshAction_Executing);
            }
        }
        protected override void OnDeactivated() {
            if(vNewController != null) {
                vNewController.ObjectCreated -= new EventHandler<ObjectCreatedEventArgs>(vNewController_ObjectCreated);
            }
            if(vRefreshController != null) {
                vRefreshController.RefreshAction.Executing -= new CancelEventHandler(RefreshAction_Executing);
            }
            base.OnDeactivated();
        }

        /// <summary>
        /// The new rule is filled with permissions but not committed here. It is saved with the
        /// rest of the object space.
        /// </summary>
        private void vNewController_ObjectCreated(object sender, ObjectCreatedEventArgs e) {
            RegraAcesso ra = e.CreatedObject as RegraAcesso;
            if(ra != null) {
                CriaPermissoes(ra);
            }
        }
        /// <summary>
        /// Returns true only if something was added or removed. RefreshAction_Executing uses that
        /// result to decide whether to commit. Classes are matched by comparing the model class
        /// Name with the permission's ObjectTypeFullName.
        /// </summary>
        private Boolean CriaPermissoes(RegraAcesso ra) {
            Boolean Result = false;
            IEnumerable<IModelClass> ObjetosVisiveis = Application.Model.BOModel.OfType<IModelVisibleInRegraAcesso>()
                .Where(c => c.VisibleInRegraAcesso && !ra.PermissoesAcesso.Any(r => r.ObjectTypeFullName == (c as IModelClass).Name))
                .Select(c => c as IModelClass);
            foreach(IModelClass c in ObjetosVisiveis) {
                ra.PermissoesAcesso.Add(new PermissaoAcesso(ra.Session,
                    new ObjectAccessPermission(c.TypeInfo.Type, ObjectAccess.Read | ObjectAccess.Create | ObjectAccess.Write | ObjectAccess.Delete | ObjectAccess.Navigate)));
                Result = true;
            }
            // ToList materializes the matches before the loop removes from the same collection it
            // was filtering. Without it, the collection would change while it was being
            // enumerated. Permissions for System.Object are excluded, so they are never deleted
            // here.
            IEnumerable<PermissaoAcesso> ObjetosToRemove = ra.PermissoesAcesso
                .Where(c => c.ClassType != typeof(object) && !Application.Model.BOModel.OfType<IModelVisibleInRegraAcesso>()
                    .Any(m => m.VisibleInRegraAcesso && (m as IModelClass).Name == c.ObjectTypeFullName)).ToList();
            foreach(PermissaoAcesso pa in ObjetosToRemove) {
                ra.PermissoesAcesso.Remove(pa);
                pa.Delete();
                Result = true;
            }
            // This check reads ra.Permissions rather than PermissoesAcesso. A System.Object
            // permission is added only when none is found there.
            if(!ra.Permissions.OfType<ObjectAccessPermission>().Any(s => s.ObjectType == typeof(System.Object))) {
                ra.PermissoesAcesso.Add(new PermissaoAcesso(ra.Session,
                    new ObjectAccessPermission(typeof(System.Object), ObjectAccess.Read | ObjectAccess.Create | ObjectAccess.Write | ObjectAccess.Delete | ObjectAccess.Navigate)));
                Result = true;
            }
            return Result;
        }
        /// <summary>
        /// Runs before the refresh reloads the object, and commits only when permissions actually
        /// changed. The sync is persisted instead of being discarded by the reload. In list views
        /// nothing is done.
        /// </summary>
        private void RefreshAction_Executing(object sender, CancelEventArgs e) {
            if(View is DetailView) {
                RegraAcesso ra = View.CurrentObject as RegraAcesso;
                if(ra != null) {
                    if(CriaPermissoes(ra)) {
                        ObjectSpace.CommitChanges();
                    }
                }
            }
        }
        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent() {
        }
    }
}
