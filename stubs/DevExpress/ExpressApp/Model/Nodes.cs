// Stand-in for the XAF model node classes (BOModel, Views, Columns, Items, NavigationItems, Localization): written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Model.Core
{
    public class ModelApplication : ModelNodeList<IModelNode>, IModelApplication, IModelApplicationServices
    {
        readonly CurrentAspectProvider aspectProvider = new CurrentAspectProvider();
        readonly List<string> aspects = new List<string> { "" };
        internal ModelInterfaceExtenders Extenders { get; private set; }
        internal ModelNodesGeneratorUpdaters Updaters { get; private set; }
        internal List<Type> BoTypes { get; private set; }
        internal bool IsBuilt;

        public static ModelApplication Create(ModelInterfaceExtenders extenders, ModelNodesGeneratorUpdaters updaters)
        {
            extenders = extenders ?? new ModelInterfaceExtenders();
            ModelApplication app = (ModelApplication)Activator.CreateInstance(GetNodeType(extenders, typeof(ModelApplication)));
            app.Extenders = extenders;
            app.Updaters = updaters ?? new ModelNodesGeneratorUpdaters();
            app.BoTypes = new List<Type>();
            app.NodeName = "Application";
            return app;
        }
        static Type GetNodeType(ModelInterfaceExtenders extenders, Type concrete)
        {
            var exts = new List<Type>();
            foreach (Type i in concrete.GetInterfaces())
                foreach (Type e in extenders.GetInterfaceExtenders(i)) if (!exts.Contains(e)) exts.Add(e);
            return exts.Count == 0 ? concrete : ModelNodeEmitter.GetExtendedType(concrete, exts);
        }
        internal ModelNode CreateNodeInstance(Type concrete) { return (ModelNode)Activator.CreateInstance(GetNodeType(Extenders, concrete)); }

        public string CurrentAspect { get { return aspectProvider.CurrentAspect; } }
        public ICurrentAspectProvider CurrentAspectProvider { get { return aspectProvider; } }
        public IList<string> Aspects { get { return aspects; } }
        internal void AddAspect(string aspect) { if (!aspects.Contains(aspect)) aspects.Add(aspect); }

        public string Title { get { return Get<string>("Title", null); } set { Set("Title", value); } }
        public string Company { get { return Get<string>("Company", null); } set { Set("Company", value); } }
        public string Description { get { return Get<string>("Description", null); } set { Set("Description", value); } }
        public IModelBOModel BOModel { get { return GetChild<ModelBOModel>("BOModel"); } }
        public IModelViews Views { get { return GetChild<ModelViews>("Views"); } }
        public IModelRootNavigationItems NavigationItems { get { return GetChild<ModelRootNavigationItems>("NavigationItems"); } }
        public IModelLocalization Localization { get { return GetChild<ModelLocalization>("Localization"); } }
        public IModelOptions Options { get { return GetChild<ModelOptions>("Options"); } }
        protected internal override Type GetChildNodeType(string elementName)
        {
            switch (elementName)
            {
                case "BOModel": return typeof(ModelBOModel);
                case "Views": return typeof(ModelViews);
                case "NavigationItems": return typeof(ModelRootNavigationItems);
                case "Localization": return typeof(ModelLocalization);
                case "Options": return typeof(ModelOptions);
            }
            return typeof(ModelNode);
        }
    }

    public static class ModelNodeTypes
    {
        static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>
        {
            { typeof(IModelClass), typeof(ModelClass) }, { typeof(IModelMember), typeof(ModelMember) },
            { typeof(IModelListView), typeof(ModelListView) }, { typeof(IModelDetailView), typeof(ModelDetailView) },
            { typeof(IModelColumn), typeof(ModelColumn) }, { typeof(IModelPropertyEditor), typeof(ModelPropertyEditor) },
            { typeof(IModelStaticText), typeof(ModelStaticText) }, { typeof(IModelNavigationItem), typeof(ModelNavigationItem) },
            { typeof(IModelLocalizationGroup), typeof(ModelLocalizationGroup) }, { typeof(IModelLocalizationItem), typeof(ModelLocalizationItem) },
        };
        static readonly Dictionary<Type, string> names = new Dictionary<Type, string>
        {
            { typeof(ModelClass), "Class" }, { typeof(ModelMember), "Member" }, { typeof(ModelListView), "ListView" },
            { typeof(ModelDetailView), "DetailView" }, { typeof(ModelColumn), "ColumnInfo" }, { typeof(ModelPropertyEditor), "PropertyEditor" },
            { typeof(ModelStaticText), "StaticText" }, { typeof(ModelNavigationItem), "Item" },
            { typeof(ModelLocalizationGroup), "LocalizationGroup" }, { typeof(ModelLocalizationItem), "LocalizationItem" },
        };
        public static Type GetConcreteType(Type nodeInterface)
        {
            Type t;
            if (concrete.TryGetValue(nodeInterface, out t)) return t;
            return typeof(ModelNode).IsAssignableFrom(nodeInterface) && !nodeInterface.IsAbstract ? nodeInterface : typeof(ModelNode);
        }
        public static string GetNodeName(Type concreteType)
        {
            string n;
            return names.TryGetValue(concreteType, out n) ? n : concreteType.Name;
        }
    }

    public class ModelOptions : ModelNode, IModelOptions
    {
        public string FormattingCulture { get { return Get<string>("FormattingCulture", null); } set { Set("FormattingCulture", value); } }
    }

    public class ModelBOModel : ModelNodeList<IModelClass>, IModelBOModel
    {
        public IModelClass GetClass(Type type)
        {
            if (type == null) return null;
            IModelClass c = this[type.FullName];
            // Unlike XAF, where GetClass returns null for a type with no class node, this stub
            // adds the class and its views on first request. It does so once the model is built
            // and ModelBuilder.CanBeModelClass accepts the type.
            if (c == null && Root != null && Root.IsBuilt && ModelBuilder.CanBeModelClass(type))
                c = ModelBuilder.AddClassWithViews(Root, type);
            return c;
        }
        protected internal override Type GetChildNodeType(string elementName) { return elementName == "Class" ? typeof(ModelClass) : typeof(ModelNode); }
    }

    public class ModelClass : ModelNode, IModelClass
    {
        internal Type ClassType;
        protected internal override string KeyValueName { get { return "Name"; } }
        public string Name { get { return Id; } }
        public string ShortName { get { ITypeInfo ti = TypeInfo; return ti != null ? ti.Name : (Name ?? "").Split('.').Last(); } }
        public ITypeInfo TypeInfo { get { return ClassType != null ? XafTypesInfo.Instance.FindTypeInfo(ClassType) : XafTypesInfo.Instance.FindTypeInfo(Name); } }
        public string Caption { get { return Get("Caption", () => ModelCaptions.ClassCaption(TypeInfo, ShortName)); } set { Set("Caption", value); } }
        public string ImageName
        {
            get { return Get("ImageName", () => { ImageNameAttribute a = TypeInfo == null ? null : TypeInfo.FindAttribute<ImageNameAttribute>(); return a == null ? null : a.ImageName; }); }
            set { Set("ImageName", value); }
        }
        public string KeyProperty { get { return Get("KeyProperty", () => TypeInfo == null || TypeInfo.KeyMember == null ? null : TypeInfo.KeyMember.Name); } }
        public string DefaultProperty { get { return Get("DefaultProperty", () => TypeInfo == null || TypeInfo.DefaultMember == null ? null : TypeInfo.DefaultMember.Name); } }
        public IModelClass BaseClass
        {
            get
            {
                ITypeInfo ti = TypeInfo;
                return ti == null || ti.Base == null || Root == null ? null : Root.BOModel[ti.Base.FullName];
            }
        }
        public IModelBOModelClassMembers OwnMembers { get { return GetChild<ModelBOModelClassMembers>("OwnMembers"); } }
        public IEnumerable<IModelMember> AllMembers
        {
            get
            {
                var result = OwnMembers.ToList();
                var names = new HashSet<string>(result.Select(m => m.Name));
                IModelClass b = BaseClass;
                if (b != null) result.AddRange(b.AllMembers.Where(m => names.Add(m.Name)));
                return result;
            }
        }
        public IModelMember FindMember(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            IModelMember m = AllMembers.FirstOrDefault(x => x.Name == name);
            if (m != null || TypeInfo == null || TypeInfo.FindMember(name) == null) return m;
            // A path or a member not in the model: a detached member node under this class.
            ModelMember detached = (ModelMember)(Root != null ? Root.CreateNodeInstance(typeof(ModelMember)) : new ModelMember());
            detached.NodeName = "Member";
            detached.SetRaw("Name", name, "");
            detached.AttachDetached((ModelNode)OwnMembers);
            return detached;
        }
        IModelView FindView(string name, string suffix)
        {
            string id = Get<string>(name, () => ShortName + suffix);
            return Root == null || id == null ? null : Root.Views[id];
        }
        public IModelListView DefaultListView { get { return FindView("DefaultListView", "_ListView") as IModelListView; } set { Set("DefaultListView", value == null ? null : value.Id); } }
        public IModelDetailView DefaultDetailView { get { return FindView("DefaultDetailView", "_DetailView") as IModelDetailView; } set { Set("DefaultDetailView", value == null ? null : value.Id); } }
        public IModelListView DefaultLookupListView { get { return FindView("DefaultLookupListView", "_LookupListView") as IModelListView; } set { Set("DefaultLookupListView", value == null ? null : value.Id); } }
        protected internal override Type GetChildNodeType(string elementName) { return elementName == "OwnMembers" ? typeof(ModelBOModelClassMembers) : typeof(ModelNode); }
    }

    public class ModelBOModelClassMembers : ModelNodeList<IModelMember>, IModelBOModelClassMembers
    {
        protected internal override Type GetChildNodeType(string elementName) { return elementName == "Member" ? typeof(ModelMember) : typeof(ModelNode); }
    }

    public class ModelMember : ModelNode, IModelMember
    {
        protected internal override string KeyValueName { get { return "Name"; } }
        public string Name { get { return Id; } }
        public IModelClass ModelClass { get { return ParentNode == null ? null : ParentNode.ParentNode as IModelClass; } }
        public IMemberInfo MemberInfo { get { IModelClass c = ModelClass; return c == null || c.TypeInfo == null ? null : c.TypeInfo.FindMember(Name); } }
        public Type Type { get { IMemberInfo mi = MemberInfo; return mi == null ? typeof(object) : mi.MemberType; } }
        public string Caption { get { return Get("Caption", () => ModelCaptions.MemberCaption(MemberInfo, Name)); } set { Set("Caption", value); } }
        public bool AllowEdit
        {
            get
            {
                return Get("AllowEdit", () =>
                {
                    object ro;
                    if (TryGetRaw("ReadOnly", out ro)) return !(bool)ReflectionUtils.ConvertTo(ro, typeof(bool));
                    IMemberInfo mi = MemberInfo;
                    return mi == null || !mi.IsReadOnly || mi.IsList;
                });
            }
            set { Set("AllowEdit", value); }
        }
        T Attr<T>() where T : Attribute { IMemberInfo mi = MemberInfo; return mi == null ? null : mi.FindAttribute<T>(); }
        public bool ImmediatePostData { get { return Get("ImmediatePostData", () => { var a = Attr<ImmediatePostDataAttribute>(); return a != null && a.Value; }); } set { Set("ImmediatePostData", value); } }
        public string DataSourceProperty { get { return Get("DataSourceProperty", () => { var a = Attr<DataSourcePropertyAttribute>(); return a == null ? null : a.DataSourceProperty; }); } set { Set("DataSourceProperty", value); } }
        public string DataSourceCriteria { get { return Get("DataSourceCriteria", () => { var a = Attr<DataSourceCriteriaAttribute>(); return a == null ? null : a.DataSourceCriteria; }); } set { Set("DataSourceCriteria", value); } }
        public string DisplayFormat { get { return Get<string>("DisplayFormat", null); } set { Set("DisplayFormat", value); } }
        public string EditMask { get { return Get<string>("EditMask", null); } set { Set("EditMask", value); } }
        /// <summary>
        /// The default here is the EditorAlias attribute's alias text itself. XAF instead maps that
        /// alias to a registered property editor and gives that editor's Type.
        /// </summary>
        public string PropertyEditorType { get { return Get("PropertyEditorType", () => { var a = Attr<EditorAliasAttribute>(); return a == null ? null : a.Alias; }); } set { Set("PropertyEditorType", value); } }
    }

    public class ModelViews : ModelNodeList<IModelView>, IModelViews
    {
        protected internal override Type GetChildNodeType(string elementName)
        {
            switch (elementName)
            {
                case "ListView": return typeof(ModelListView);
                case "DetailView": return typeof(ModelDetailView);
            }
            return typeof(ModelView);
        }
    }

    public class ModelView : ModelNode, IModelView
    {
        public virtual string Caption { get { return Get<string>("Caption", () => Id); } set { Set("Caption", value); } }
        public virtual string ImageName { get { return Get<string>("ImageName", null); } set { Set("ImageName", value); } }
    }

    public class ModelObjectView : ModelView, IModelObjectView
    {
        public IModelClass ModelClass
        {
            get { string name = Get<string>("ClassName", null); return name == null || Root == null ? null : Root.BOModel[name]; }
            set { Set("ClassName", value == null ? null : value.Name); }
        }
        public override string Caption { get { return Get("Caption", () => ModelClass != null ? ModelClass.Caption : Id); } set { Set("Caption", value); } }
        public override string ImageName { get { return Get("ImageName", () => ModelClass != null ? ModelClass.ImageName : null); } set { Set("ImageName", value); } }
        public bool AllowEdit { get { return Get("AllowEdit", () => true); } set { Set("AllowEdit", value); } }
        public bool AllowNew { get { return Get("AllowNew", () => true); } set { Set("AllowNew", value); } }
        public bool AllowDelete { get { return Get("AllowDelete", () => true); } set { Set("AllowDelete", value); } }
    }

    public class ModelListView : ModelObjectView, IModelListView
    {
        public IModelColumns Columns { get { return GetChild<ModelColumns>("Columns"); } }
        public IModelDetailView DetailView
        {
            get
            {
                string id = Get<string>("DetailViewID", null);
                if (id != null && Root != null) return Root.Views[id] as IModelDetailView;
                return ModelClass == null ? null : ModelClass.DefaultDetailView;
            }
            set { Set("DetailViewID", value == null ? null : value.Id); }
        }
        public string Criteria { get { return Get<string>("Criteria", null); } set { Set("Criteria", value); } }
        public string EditorType { get { return Get<string>("EditorType", null); } set { Set("EditorType", value); } }
        protected internal override Type GetChildNodeType(string elementName) { return elementName == "Columns" ? typeof(ModelColumns) : typeof(ModelNode); }
    }

    public class ModelDetailView : ModelObjectView, IModelDetailView
    {
        public IModelViewItems Items { get { return GetChild<ModelViewItems>("Items"); } }
        protected internal override Type GetChildNodeType(string elementName) { return elementName == "Items" ? typeof(ModelViewItems) : typeof(ModelNode); }
    }

    public class ModelViewItems : ModelNodeList<IModelViewItem>, IModelViewItems
    {
        protected internal override Type GetChildNodeType(string elementName)
        {
            switch (elementName)
            {
                case "PropertyEditor": return typeof(ModelPropertyEditor);
                case "StaticText": return typeof(ModelStaticText);
            }
            return typeof(ModelViewItem);
        }
    }

    public class ModelViewItem : ModelNode, IModelViewItem
    {
        public virtual string Caption { get { return Get<string>("Caption", () => Id); } set { Set("Caption", value); } }
        internal IModelObjectView OwnerView
        {
            get { for (ModelNode n = ParentNode; n != null; n = n.ParentNode) if (n is IModelObjectView) return (IModelObjectView)n; return null; }
        }
    }

    public class ModelMemberViewItem : ModelViewItem, IModelMemberViewItem
    {
        public string PropertyName { get { return Get("PropertyName", () => Id); } set { Set("PropertyName", value); } }
        public IModelMember ModelMember
        {
            get { IModelObjectView v = OwnerView; return v == null || v.ModelClass == null ? null : v.ModelClass.FindMember(PropertyName); }
        }
        public override string Caption { get { return Get("Caption", () => ModelMember != null ? ModelMember.Caption : Id); } set { Set("Caption", value); } }
        public bool AllowEdit { get { return Get("AllowEdit", () => ModelMember == null || ModelMember.AllowEdit); } set { Set("AllowEdit", value); } }
        public IModelView View
        {
            get { string id = Get<string>("View", null); return id == null || Root == null ? null : Root.Views[id]; }
            set { Set("View", value == null ? null : value.Id); }
        }
        public bool ImmediatePostData { get { return Get("ImmediatePostData", () => ModelMember != null && ModelMember.ImmediatePostData); } set { Set("ImmediatePostData", value); } }
        public string DataSourceProperty { get { return Get("DataSourceProperty", () => ModelMember == null ? null : ModelMember.DataSourceProperty); } set { Set("DataSourceProperty", value); } }
        public string DataSourceCriteria { get { return Get("DataSourceCriteria", () => ModelMember == null ? null : ModelMember.DataSourceCriteria); } set { Set("DataSourceCriteria", value); } }
        public string PropertyEditorType { get { return Get("PropertyEditorType", () => ModelMember == null ? null : ModelMember.PropertyEditorType); } set { Set("PropertyEditorType", value); } }
        public string DisplayFormat { get { return Get("DisplayFormat", () => ModelMember == null ? null : ModelMember.DisplayFormat); } set { Set("DisplayFormat", value); } }
    }

    public class ModelPropertyEditor : ModelMemberViewItem, IModelPropertyEditor { }

    public class ModelStaticText : ModelViewItem, IModelStaticText
    {
        public string Text { get { return Get("Text", () => ""); } set { Set("Text", value); } }
    }

    public class ModelColumns : ModelNodeList<IModelColumn>, IModelColumns
    {
        protected internal override Type GetChildNodeType(string elementName) { return elementName == "ColumnInfo" ? typeof(ModelColumn) : typeof(ModelNode); }
    }

    public class ModelColumn : ModelMemberViewItem, IModelColumn
    {
        public int Width { get { return Get("Width", () => 0); } set { Set("Width", value); } }
        public int SortIndex { get { return Get("SortIndex", () => -1); } set { Set("SortIndex", value); } }
        public DevExpress.Data.ColumnSortOrder SortOrder { get { return Get("SortOrder", () => DevExpress.Data.ColumnSortOrder.None); } set { Set("SortOrder", value); } }
        public int GroupIndex { get { return Get("GroupIndex", () => -1); } set { Set("GroupIndex", value); } }
    }

    public class ModelRootNavigationItems : ModelNode, IModelRootNavigationItems
    {
        public IModelNavigationItems Items { get { return GetChild<ModelNavigationItems>("Items"); } }
        public IModelNavigationItem StartupNavigationItem
        {
            get { string id = Get<string>("StartupNavigationItem", null); return id == null ? null : ModelNavigationItem.Find(Items, id); }
            set { Set("StartupNavigationItem", value == null ? null : value.Id); }
        }
        protected internal override Type GetChildNodeType(string elementName) { return elementName == "Items" ? typeof(ModelNavigationItems) : typeof(ModelNode); }
    }

    public class ModelNavigationItems : ModelNodeList<IModelNavigationItem>, IModelNavigationItems
    {
        protected internal override Type GetChildNodeType(string elementName) { return elementName == "Item" ? typeof(ModelNavigationItem) : typeof(ModelNode); }
    }

    public class ModelNavigationItem : ModelNode, IModelNavigationItem
    {
        public string Caption { get { return Get("Caption", () => View != null ? View.Caption : Id); } set { Set("Caption", value); } }
        public string ImageName { get { return Get("ImageName", () => View != null ? View.ImageName : null); } set { Set("ImageName", value); } }
        public string ToolTip { get { return Get<string>("ToolTip", null); } set { Set("ToolTip", value); } }
        public bool Visible { get { return Get("Visible", () => true); } set { Set("Visible", value); } }
        public IModelView View
        {
            get { string id = Get<string>("ViewId", null); return id == null || Root == null ? null : Root.Views[id]; }
            set { Set("ViewId", value == null ? null : value.Id); }
        }
        public string ObjectKey { get { return Get<string>("ObjectKey", null); } set { Set("ObjectKey", value); } }
        public IModelNavigationItems Items { get { return GetChild<ModelNavigationItems>("Items"); } }
        protected internal override Type GetChildNodeType(string elementName) { return elementName == "Items" ? typeof(ModelNavigationItems) : typeof(ModelNode); }
        internal static IModelNavigationItem Find(IModelNavigationItems items, string id)
        {
            foreach (IModelNavigationItem i in items)
            {
                if (i.Id == id) return i;
                IModelNavigationItem found = Find(i.Items, id);
                if (found != null) return found;
            }
            return null;
        }
    }

    public class ModelLocalization : ModelNodeList<IModelLocalizationGroup>, IModelLocalization
    {
        protected internal override Type GetChildNodeType(string elementName) { return elementName == "LocalizationGroup" ? typeof(ModelLocalizationGroup) : typeof(ModelNode); }
    }

    public class ModelLocalizationGroup : ModelNodeList<IModelLocalizationItemBase>, IModelLocalizationGroup
    {
        protected internal override string KeyValueName { get { return "Name"; } }
        public string Name { get { return Id; } }
        protected internal override Type GetChildNodeType(string elementName)
        {
            switch (elementName)
            {
                case "LocalizationItem": return typeof(ModelLocalizationItem);
                case "LocalizationGroup": return typeof(ModelLocalizationGroup);
            }
            return typeof(ModelNode);
        }
    }

    public class ModelLocalizationItem : ModelNode, IModelLocalizationItem
    {
        protected internal override string KeyValueName { get { return "Name"; } }
        public string Name { get { return Id; } }
        public string Value { get { return Get<string>("Value", null); } set { Set("Value", value); } }
    }

    public static class ModelCaptions
    {
        // "NomeLogin" -> "Nome Login", "UIMessageContainer" -> "UI Message Container".
        public static string SplitName(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (i > 0 && char.IsUpper(c) && name[i - 1] != ' ' && name[i - 1] != '_'
                    && (char.IsLower(name[i - 1]) || (i + 1 < name.Length && char.IsLower(name[i + 1]) && char.IsUpper(name[i - 1]))))
                    sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }
        public static string ClassCaption(ITypeInfo typeInfo, string fallbackName)
        {
            if (typeInfo != null)
            {
                System.ComponentModel.DisplayNameAttribute d = typeInfo.FindAttribute<System.ComponentModel.DisplayNameAttribute>();
                if (d != null && !string.IsNullOrEmpty(d.DisplayName)) return d.DisplayName;
                return SplitName(typeInfo.Name);
            }
            return SplitName(fallbackName);
        }
        public static string MemberCaption(IMemberInfo member, string name)
        {
            if (member != null)
            {
                System.ComponentModel.DisplayNameAttribute d = member.FindAttribute<System.ComponentModel.DisplayNameAttribute>();
                if (d != null && !string.IsNullOrEmpty(d.DisplayName)) return d.DisplayName;
            }
            string last = (name ?? "").Split('.').Last();
            return SplitName(last);
        }
    }
}
