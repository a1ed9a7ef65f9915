// Stand-in for the XAF enums and small value types: written from the callers in BeltaTia.
using System;

namespace DevExpress.ExpressApp
{
    public enum ViewType { Any, ListView, DetailView, DashboardView }
    public enum Nesting { Any, Root, Nested }
    public enum TargetWindow { Default, Current, NewWindow, NewModalWindow }
    public enum NewWindowTarget { Default, Separate, MdiChild }
    public enum WindowType { Any, Main, Child }

    public struct TemplateContext : IEquatable<TemplateContext>
    {
        readonly string name;
        public TemplateContext(string name) { this.name = name; }
        public string Name { get { return name ?? ""; } }
        public static readonly TemplateContext Undefined = new TemplateContext("");
        public static readonly TemplateContext ApplicationWindow = new TemplateContext("ApplicationWindow");
        public static readonly TemplateContext View = new TemplateContext("View");
        public static readonly TemplateContext PopupWindow = new TemplateContext("PopupWindow");
        public static readonly TemplateContext LookupWindow = new TemplateContext("LookupWindow");
        public static readonly TemplateContext NestedFrame = new TemplateContext("NestedFrame");
        public static readonly TemplateContext LogonWindow = new TemplateContext("LogonWindow");
        public bool Equals(TemplateContext other) { return Name == other.Name; }
        public override bool Equals(object obj) { return obj is TemplateContext && Equals((TemplateContext)obj); }
        public override int GetHashCode() { return Name.GetHashCode(); }
        public override string ToString() { return Name; }
        public static bool operator ==(TemplateContext a, TemplateContext b) { return a.Equals(b); }
        public static bool operator !=(TemplateContext a, TemplateContext b) { return !a.Equals(b); }
    }
}

namespace DevExpress.ExpressApp.Editors
{
    public enum ViewEditMode { View, Edit }
    public enum ViewItemVisibility { Show, Hide, ShowEmptySpace }
}

namespace DevExpress.ExpressApp.Actions
{
    public enum SelectionDependencyType { Independent, RequireSingleObject, RequireMultipleObjects }
    public enum TargetObjectsCriteriaMode { TrueAtLeastForOne, TrueForAll }
    public enum ActionMeaning { Unknown, Accept, Cancel }
    public enum SingleChoiceActionItemType { ItemIsMode, ItemIsOperation }
}

namespace DevExpress.ExpressApp.Templates
{
    public enum ActionItemPaintStyle { Default, Caption, Image, CaptionAndImage }
}

namespace DevExpress.Persistent.Base
{
    public enum PredefinedCategory
    {
        Unspecified, Edit, RecordEdit, View, Reports, Tools, Filters, Search, FullTextSearch, Save, Close, Export,
        ObjectsCreation, RecordsNavigation, OpenObject, Appearance, Options, Print, PopupActions, Menu, Diagnostic, Unlink, Link
    }
}
