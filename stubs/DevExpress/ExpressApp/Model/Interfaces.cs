// Stand-in for the XAF application model interfaces: written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model.Core;

namespace DevExpress.ExpressApp.Model
{
    public interface IModelNode
    {
        IModelApplication Application { get; }
        IModelNode Parent { get; }
        int NodeCount { get; }
        int? Index { get; set; }
        IModelNode GetNode(int index);
        IModelNode GetNode(string id);
        T GetValue<T>(string name);
        void SetValue<T>(string name, T value);
        T AddNode<T>(string id) where T : IModelNode;
        void Remove();
    }

    public interface IModelApplication : IModelNode
    {
        string Title { get; set; }
        string Company { get; set; }
        string Description { get; set; }
        IModelBOModel BOModel { get; }
        IModelViews Views { get; }
        /// <summary>
        /// NavigationItems sits directly on the application interface in this stub. In XAF it comes
        /// from the system module's IModelApplicationNavigationItems extension, so XAF code reaches
        /// it by casting the application node to that interface.
        /// </summary>
        IModelRootNavigationItems NavigationItems { get; }
        IModelLocalization Localization { get; }
        IModelOptions Options { get; }
    }

    public interface IModelApplicationServices
    {
        string CurrentAspect { get; }
        ICurrentAspectProvider CurrentAspectProvider { get; }
        IList<string> Aspects { get; }
    }

    public interface IModelOptions : IModelNode
    {
        string FormattingCulture { get; set; }
    }

    public interface IModelBOModel : IModelNode, IEnumerable<IModelClass>
    {
        IModelClass this[string name] { get; }
        IModelClass GetClass(Type type);
    }

    public interface IModelClass : IModelNode
    {
        string Name { get; }
        string ShortName { get; }
        string Caption { get; set; }
        string ImageName { get; set; }
        ITypeInfo TypeInfo { get; }
        string KeyProperty { get; }
        string DefaultProperty { get; }
        IModelClass BaseClass { get; }
        IModelBOModelClassMembers OwnMembers { get; }
        IEnumerable<IModelMember> AllMembers { get; }
        IModelMember FindMember(string name);
        IModelListView DefaultListView { get; set; }
        IModelDetailView DefaultDetailView { get; set; }
        IModelListView DefaultLookupListView { get; set; }
    }

    public interface IModelBOModelClassMembers : IModelNode, IEnumerable<IModelMember>
    {
        IModelMember this[string name] { get; }
    }

    public interface IModelMember : IModelNode
    {
        string Name { get; }
        string Caption { get; set; }
        Type Type { get; }
        IMemberInfo MemberInfo { get; }
        IModelClass ModelClass { get; }
        bool AllowEdit { get; set; }
        bool ImmediatePostData { get; set; }
        string DataSourceProperty { get; set; }
        string DataSourceCriteria { get; set; }
        string DisplayFormat { get; set; }
        string EditMask { get; set; }
        /// <summary>
        /// A string in this stub, unlike XAF, where PropertyEditorType is a System.Type that names
        /// the editor class.
        /// </summary>
        string PropertyEditorType { get; set; }
    }

    public interface IModelViews : IModelNode, IEnumerable<IModelView>
    {
        IModelView this[string id] { get; }
    }

    public interface IModelView : IModelNode
    {
        string Id { get; set; }
        string Caption { get; set; }
        string ImageName { get; set; }
    }

    public interface IModelObjectView : IModelView
    {
        IModelClass ModelClass { get; set; }
        bool AllowEdit { get; set; }
        bool AllowNew { get; set; }
        bool AllowDelete { get; set; }
    }

    public interface IModelListView : IModelObjectView
    {
        IModelColumns Columns { get; }
        IModelDetailView DetailView { get; set; }
        string Criteria { get; set; }
        string EditorType { get; set; }
    }

    public interface IModelDetailView : IModelObjectView
    {
        IModelViewItems Items { get; }
    }

    public interface IModelViewItem : IModelNode
    {
        string Id { get; set; }
        string Caption { get; set; }
    }

    public interface IModelViewItems : IModelNode, IEnumerable<IModelViewItem>
    {
        IModelViewItem this[string id] { get; }
    }

    public interface IModelMemberViewItem : IModelViewItem
    {
        string PropertyName { get; set; }
        IModelMember ModelMember { get; }
        bool AllowEdit { get; set; }
        IModelView View { get; set; }
        bool ImmediatePostData { get; set; }
        string DataSourceProperty { get; set; }
        string DataSourceCriteria { get; set; }
        string PropertyEditorType { get; set; }
        string DisplayFormat { get; set; }
    }

    public interface IModelPropertyEditor : IModelMemberViewItem { }

    public interface IModelStaticText : IModelViewItem
    {
        string Text { get; set; }
    }

    public interface IModelColumns : IModelNode, IEnumerable<IModelColumn>
    {
        IModelColumn this[string id] { get; }
    }

    public interface IModelColumn : IModelMemberViewItem
    {
        int Width { get; set; }
        int SortIndex { get; set; }
        DevExpress.Data.ColumnSortOrder SortOrder { get; set; }
        int GroupIndex { get; set; }
    }

    public interface IModelRootNavigationItems : IModelNode
    {
        IModelNavigationItems Items { get; }
        IModelNavigationItem StartupNavigationItem { get; set; }
    }

    public interface IModelNavigationItems : IModelNode, IEnumerable<IModelNavigationItem>
    {
        IModelNavigationItem this[string id] { get; }
    }

    public interface IModelNavigationItem : IModelNode
    {
        string Id { get; set; }
        string Caption { get; set; }
        string ImageName { get; set; }
        string ToolTip { get; set; }
        bool Visible { get; set; }
        IModelView View { get; set; }
        string ObjectKey { get; set; }
        IModelNavigationItems Items { get; }
    }

    public interface IModelLocalization : IModelNode, IEnumerable<IModelLocalizationGroup>
    {
        IModelLocalizationGroup this[string name] { get; }
    }

    public interface IModelLocalizationItemBase : IModelNode
    {
        string Name { get; }
    }

    public interface IModelLocalizationGroup : IModelLocalizationItemBase, IEnumerable<IModelLocalizationItemBase>
    {
        IModelLocalizationItemBase this[string name] { get; }
    }

    public interface IModelLocalizationItem : IModelLocalizationItemBase
    {
        string Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    public class ModelDefaultAttribute : Attribute
    {
        public ModelDefaultAttribute(string propertyName, string propertyValue) { PropertyName = propertyName; PropertyValue = propertyValue; }
        public string PropertyName { get; private set; }
        public string PropertyValue { get; private set; }
    }

    // Extension interfaces registered by modules; each is implemented on the node classes that implement its base.
    public sealed class ModelInterfaceExtenders
    {
        readonly List<KeyValuePair<Type, Type>> items = new List<KeyValuePair<Type, Type>>();
        public void Add<TTargetInterface, TExtenderInterface>() { Add(typeof(TTargetInterface), typeof(TExtenderInterface)); }
        public void Add(Type targetInterface, Type extenderInterface)
        {
            var pair = new KeyValuePair<Type, Type>(targetInterface, extenderInterface);
            if (!items.Contains(pair)) items.Add(pair);
        }
        public IEnumerable<Type> GetInterfaceExtenders(Type targetInterface)
        {
            foreach (var p in items) if (p.Key == targetInterface) yield return p.Value;
        }
        public IList<KeyValuePair<Type, Type>> Items { get { return items.AsReadOnly(); } }
    }
}

namespace DevExpress.ExpressApp.Model.Core
{
    public interface ICurrentAspectProvider
    {
        string CurrentAspect { get; set; }
    }

    public class CurrentAspectProvider : ICurrentAspectProvider
    {
        public const string DefaultAspect = "";
        string current = DefaultAspect;
        public event EventHandler CurrentAspectChanged;
        public string CurrentAspect
        {
            get { return current; }
            set
            {
                value = value ?? DefaultAspect;
                if (current == value) return;
                current = value;
                if (CurrentAspectChanged != null) CurrentAspectChanged(this, EventArgs.Empty);
            }
        }
    }
}
