// Stand-in for the XAF conditional appearance module and AppearanceController: written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;

namespace DevExpress.ExpressApp.ConditionalAppearance
{
    public sealed class ConditionalAppearanceModule : ModuleBase { }

    public class ApplyAppearanceEventArgs : EventArgs
    {
        public ApplyAppearanceEventArgs(IAppearanceBase appearanceObject, string itemType, string itemName, object item, object[] contextObjects)
        {
            AppearanceObject = appearanceObject; ItemType = itemType; ItemName = itemName; Item = item; ContextObjects = contextObjects;
        }
        public IAppearanceBase AppearanceObject { get; private set; }
        public string ItemType { get; private set; }
        public string ItemName { get; private set; }
        public object Item { get; private set; }
        public object[] ContextObjects { get; private set; }
        public bool Handled { get; set; }
    }

    public class CollectAppearanceRulesEventArgs : EventArgs
    {
        public CollectAppearanceRulesEventArgs(Type objectType, List<IAppearanceRuleProperties> rules) { ObjectType = objectType; AppearanceRules = rules; }
        public Type ObjectType { get; private set; }
        public List<IAppearanceRuleProperties> AppearanceRules { get; private set; }
    }

    // The item an appearance is applied to: a view item (Visible, AllowEdit) or an action (Active, Enabled).
    public class AppearanceItem : IAppearanceVisibility, IAppearanceEnabled
    {
        public const string Key = "Appearance";
        public AppearanceItem(object target) { Target = target; }
        public object Target { get; private set; }
        public ViewItemVisibility Visibility
        {
            get
            {
                var vi = Target as ViewItem; var a = Target as ActionBase;
                bool visible = vi != null ? vi.Visible : a == null || a.Active[Key];
                return visible ? ViewItemVisibility.Show : ViewItemVisibility.Hide;
            }
            set
            {
                var vi = Target as ViewItem; var a = Target as ActionBase;
                bool visible = value == ViewItemVisibility.Show;
                if (vi != null) vi.Visible = visible;
                if (a != null) { if (visible) a.Active.RemoveItem(Key); else a.Active.SetItemValue(Key, false); }
            }
        }
        public bool Enabled
        {
            get
            {
                var pe = Target as PropertyEditor; var a = Target as ActionBase;
                return pe != null ? pe.AllowEdit[Key] : a == null || a.Enabled[Key];
            }
            set
            {
                var list = Target is PropertyEditor ? ((PropertyEditor)Target).AllowEdit : Target is ActionBase ? ((ActionBase)Target).Enabled : null;
                if (list == null) return;
                if (value) list.RemoveItem(Key); else list.SetItemValue(Key, false);
            }
        }
        /// <summary>
        /// Only visibility and enabled state are applied in this stub, and the appearance's
        /// FontColor and BackColor are dropped. XAF's conditional appearance also paints editors
        /// with a rule's font and background colours.
        /// </summary>
        public void Apply(IAppearanceBase appearance)
        {
            Visibility = appearance.Visibility ?? ViewItemVisibility.Show;
            Enabled = appearance.Enabled ?? true;
        }
    }

    // Applies the [Appearance] rules of the view's object type to its view items (detail views) and
    // to the actions of the frame's controllers, on activation, current object / selection change,
    // object change, commit/reload and after the controls are created.
    public class AppearanceController : ViewController
    {
        public event EventHandler<ApplyAppearanceEventArgs> CustomApplyAppearance;
        public event EventHandler<ApplyAppearanceEventArgs> AppearanceApplied;
        public event EventHandler<CollectAppearanceRulesEventArgs> CollectAppearanceRules;

        protected override void OnFrameAssigned()
        {
            base.OnFrameAssigned();
            Frame.ViewChanged += (s, e) => { if (IsActive && View != null) Refresh(); };
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            if (View is DetailView)
            {
                View.CurrentObjectChanged += View_Changed;
                ((DetailView)View).ViewEditModeChanged += View_Changed;
            }
            else View.SelectionChanged += View_Changed;
            if (View.ObjectSpace != null)
            {
                View.ObjectSpace.ObjectChanged += ObjectSpace_ObjectChanged;
                View.ObjectSpace.Committed += View_Changed;
                View.ObjectSpace.Reloaded += View_Changed;
            }
            Refresh();
        }

        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
            Refresh();
        }

        protected override void OnDeactivated()
        {
            View.CurrentObjectChanged -= View_Changed;
            View.SelectionChanged -= View_Changed;
            if (View is DetailView) ((DetailView)View).ViewEditModeChanged -= View_Changed;
            if (View.ObjectSpace != null)
            {
                View.ObjectSpace.ObjectChanged -= ObjectSpace_ObjectChanged;
                View.ObjectSpace.Committed -= View_Changed;
                View.ObjectSpace.Reloaded -= View_Changed;
            }
            var reset = new AppearanceObject();
            foreach (var a in FrameActions()) new AppearanceItem(a).Apply(reset);
            var ov = View as ObjectView;
            if (ov != null) foreach (var i in ov.Items) new AppearanceItem(i).Apply(reset);
            base.OnDeactivated();
        }

        void View_Changed(object sender, EventArgs e) { Refresh(); }

        void ObjectSpace_ObjectChanged(object sender, ObjectChangedEventArgs e)
        {
            // A detail view's items may show members of other objects (paths such as "Plano.ConsCondicoes").
            if (e.Object == null || View is DetailView || ContextObjects().Contains(e.Object)) Refresh();
        }

        IEnumerable<ActionBase> FrameActions()
        {
            return Frame == null ? Enumerable.Empty<ActionBase>() : Frame.Controllers.SelectMany(c => c.Actions).ToList();
        }

        object[] ContextObjects()
        {
            if (View is DetailView) return View.CurrentObject == null ? new object[0] : new[] { View.CurrentObject };
            return View.SelectedObjects.Cast<object>().ToArray();
        }

        List<IAppearanceRuleProperties> ActiveRules()
        {
            var ov = View as ObjectView;
            if (ov == null || ov.ObjectTypeInfo == null) return new List<IAppearanceRuleProperties>();
            var e = new CollectAppearanceRulesEventArgs(ov.ObjectTypeInfo.Type, AppearanceRuleHelper.CollectRules(ov.ObjectTypeInfo.Type));
            if (CollectAppearanceRules != null) CollectAppearanceRules(this, e);
            return e.AppearanceRules.Where(r => AppearanceRuleHelper.IsInContext(r, View.Id, View is DetailView, View is ListView)).ToList();
        }

        public void Refresh()
        {
            if (View == null || !IsActive) return;
            var rules = ActiveRules();
            var context = ContextObjects();
            var dv = View as DetailView;
            // This stub refreshes only detail view items and frame actions. XAF also applies
            // ViewItem rules to list view cells through its list editors.
            if (dv != null)
                foreach (var item in dv.Items.ToList()) Apply(rules, "ViewItem", item.Id, new AppearanceItem(item), context);
            foreach (var action in FrameActions())
            {
                if (rules.Any(r => AppearanceRuleHelper.Targets(r, "Action", action.Id))) Apply(rules, "Action", action.Id, new AppearanceItem(action), context);
                else new AppearanceItem(action).Apply(new AppearanceObject());
            }
        }

        void Apply(List<IAppearanceRuleProperties> rules, string itemType, string itemName, AppearanceItem item, object[] context)
        {
            var appearance = AppearanceRuleHelper.GetAppearance(rules, itemType, itemName, context);
            var e = new ApplyAppearanceEventArgs(appearance, itemType, itemName, item, context);
            if (CustomApplyAppearance != null) CustomApplyAppearance(this, e);
            if (!e.Handled) item.Apply(appearance);
            if (AppearanceApplied != null) AppearanceApplied(this, e);
        }

        // For list editors: the appearance of one cell (column item) of a row object; null when a handler took it over.
        public IAppearanceBase GetCellAppearance(string itemName, object rowObject)
        {
            var context = new[] { rowObject };
            var appearance = AppearanceRuleHelper.GetAppearance(ActiveRules(), "ViewItem", itemName, context);
            var e = new ApplyAppearanceEventArgs(appearance, "ViewItem", itemName, null, context);
            if (CustomApplyAppearance != null) CustomApplyAppearance(this, e);
            if (AppearanceApplied != null) AppearanceApplied(this, e);
            return e.Handled ? null : appearance;
        }
    }
}
