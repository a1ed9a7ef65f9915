// Stand-in for the XAF model generators, generator updaters and the xafml differences merge: written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model.NodeGenerators;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Model.Core
{
    public interface IModelNodesGeneratorUpdater
    {
        Type GeneratorType { get; }
        void UpdateNode(ModelNode node);
    }

    public sealed class ModelNodesGeneratorUpdaters : IEnumerable<IModelNodesGeneratorUpdater>
    {
        readonly List<IModelNodesGeneratorUpdater> items = new List<IModelNodesGeneratorUpdater>();
        public void Add(IModelNodesGeneratorUpdater updater) { if (updater != null) items.Add(updater); }
        internal void Run(Type generatorType, ModelNode node)
        {
            foreach (IModelNodesGeneratorUpdater u in items.ToList())
                if (u.GeneratorType.IsAssignableFrom(generatorType)) u.UpdateNode(node);
        }
        public IEnumerator<IModelNodesGeneratorUpdater> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class ModelNodesGeneratorBase
    {
        protected internal abstract void GenerateNodesCore(ModelNode node);
        // Fills the node, then runs the updaters registered for this generator.
        public void GenerateNodes(ModelNode node)
        {
            // These nodes are filled eagerly when GenerateNodes is called. In XAF, a node's
            // children are generated on first access. The registered updaters run right after, for
            // this generator's type and any updater registered for one of its base types.
            GenerateNodesCore(node);
            ModelApplication root = node.Root;
            if (root != null) root.Updaters.Run(GetType(), node);
        }
    }

    internal enum ListViewKind { List, Lookup, Nested }

    internal static class ModelBuilder
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ModelListView, object> kinds = new System.Runtime.CompilerServices.ConditionalWeakTable<ModelListView, object>();
        internal static ListViewKind GetKind(ModelListView lv)
        {
            object k;
            if (kinds.TryGetValue(lv, out k)) return (ListViewKind)k;
            return lv.Id != null && lv.Id.EndsWith("_LookupListView") ? ListViewKind.Lookup : ListViewKind.List;
        }
        internal static string GetNestedOwner(ModelListView lv) { return lv.GetRaw("__NestedMember") as string; }

        public static bool CanBeModelClass(Type t)
        {
            if (t == null || t == typeof(object) || t == typeof(string) || t.IsPrimitive || t.IsEnum || t.IsArray || t.IsGenericTypeDefinition || t.IsPointer) return false;
            if (!(t.IsClass || t.IsInterface) || t.IsValueType) return false;
            string ns = t.Namespace ?? "";
            if (ns == "System" || ns.StartsWith("System.") || ns == "DevExpress.Xpo" || ns.StartsWith("DevExpress.Xpo.") || ns.StartsWith("Microsoft.")) return false;
            return !typeof(Delegate).IsAssignableFrom(t);
        }

        public static void Build(ModelApplication app, IEnumerable<Type> types)
        {
            app.BoTypes.AddRange(types.Where(CanBeModelClass).Distinct());
            new ModelBOModelClassNodesGenerator().GenerateNodes((ModelNode)app.BOModel);
            new ModelViewsNodesGenerator().GenerateNodes((ModelNode)app.Views);
            new ModelNavigationItemNodesGenerator().GenerateNodes((ModelNode)app.NavigationItems);
            app.IsBuilt = true;
        }

        public static ModelClass AddClass(ModelBOModel bo, Type type)
        {
            ModelClass existing = (ModelClass)bo[type.FullName];
            if (existing != null) return existing;
            if (CanBeModelClass(type.BaseType)) AddClass(bo, type.BaseType);
            ModelClass c = (ModelClass)bo.CreateChild(typeof(ModelClass), "Class", type.FullName);
            c.ClassType = type;
            foreach (ModelDefaultAttribute md in Attribute.GetCustomAttributes(type, typeof(ModelDefaultAttribute), false))
                c.SetRaw(md.PropertyName, md.PropertyValue, "");
            new ModelBOModelMemberNodesGenerator().GenerateNodes((ModelNode)c.OwnMembers);
            return c;
        }

        public static IModelClass AddClassWithViews(ModelApplication app, Type type)
        {
            var bo = (ModelBOModel)app.BOModel;
            var before = new HashSet<IModelClass>(bo);
            ModelClass c = AddClass(bo, type);
            foreach (ModelClass added in bo.Where(x => !before.Contains(x)).Cast<ModelClass>().ToList())
                GenerateViews((ModelViews)app.Views, added);
            return c;
        }

        public static void GenerateViews(ModelViews views, ModelClass c)
        {
            string shortName = c.ShortName;
            AddListView(views, shortName + "_ListView", c, ListViewKind.List, null);
            AddListView(views, shortName + "_LookupListView", c, ListViewKind.Lookup, null);
            if (views[shortName + "_DetailView"] == null)
            {
                var dv = (ModelDetailView)views.CreateChild(typeof(ModelDetailView), "DetailView", shortName + "_DetailView");
                dv.SetRaw("ClassName", c.Name, "");
                GenerateContent(dv);
            }
            ITypeInfo ti = c.TypeInfo;
            if (ti == null) return;
            foreach (IMemberInfo m in ti.OwnMembers.Where(x => x.IsList && x.IsVisible))
            {
                Type element = m.ListElementType;
                if (!CanBeModelClass(element) || !(XafTypesInfo.Instance.FindTypeInfo(element).IsDomainComponent)) continue;
                ModelApplication app = views.Root;
                IModelClass ec = app.BOModel[element.FullName] ?? AddClassWithViews(app, element);
                AddListView(views, shortName + "_" + m.Name + "_ListView", (ModelClass)ec, ListViewKind.Nested, m);
            }
        }

        static void AddListView(ModelViews views, string id, ModelClass c, ListViewKind kind, IMemberInfo nestedMember)
        {
            if (views[id] != null) return;
            var lv = (ModelListView)views.CreateChild(typeof(ModelListView), "ListView", id);
            lv.SetRaw("ClassName", c.Name, "");
            kinds.Add(lv, kind);
            if (nestedMember != null)
            {
                IMemberInfo back = nestedMember.AssociatedMemberInfo;
                if (back != null) lv.SetRaw("__NestedMember", back.Name, "");
            }
            GenerateContent(lv);
        }

        public static void GenerateContent(ModelNode view)
        {
            if (view is ModelListView && ((ModelListView)view).ModelClass != null)
                new ModelListViewColumnsNodesGenerator().GenerateNodes((ModelNode)((ModelListView)view).Columns);
            else if (view is ModelDetailView && ((ModelDetailView)view).ModelClass != null)
                new ModelDetailViewItemsNodesGenerator().GenerateNodes((ModelNode)((ModelDetailView)view).Items);
        }

        internal static bool ShowInView<T>(IMemberInfo mi) where T : BoolValueAttribute
        {
            T a = mi.FindAttribute<T>();
            return a == null || a.Value;
        }
    }

    // Applies Model.DesignedDiffs.xafml documents: attributes set values by name, unknown elements stay plain nodes.
    public static class ModelDiffsMerger
    {
        public const string DiffsResourceSuffix = "Model.DesignedDiffs.xafml";
        public static void MergeAssemblyResources(ModelApplication app, Assembly assembly)
        {
            string[] names;
            try { names = assembly.GetManifestResourceNames(); } catch (NotSupportedException) { return; }
            foreach (string name in names.Where(n => n.EndsWith(DiffsResourceSuffix, StringComparison.OrdinalIgnoreCase)))
                using (Stream s = assembly.GetManifestResourceStream(name)) Merge(app, XDocument.Load(s).Root, "");
            MergeLocalized(app, assembly, names, null);
            // The SDK puts "*.Localization.<culture>.xafml" into satellite assemblies.
            string location = assembly.IsDynamic ? "" : assembly.Location;
            if (string.IsNullOrEmpty(location)) return;
            string simpleName = assembly.GetName().Name;
            foreach (string dir in Directory.GetDirectories(Path.GetDirectoryName(location)))
            {
                if (!File.Exists(Path.Combine(dir, simpleName + ".resources.dll"))) continue;
                try
                {
                    Assembly satellite = assembly.GetSatelliteAssembly(System.Globalization.CultureInfo.GetCultureInfo(Path.GetFileName(dir)));
                    MergeLocalized(app, satellite, satellite.GetManifestResourceNames(), Path.GetFileName(dir));
                }
                catch (Exception e) when (e is System.Globalization.CultureNotFoundException || e is FileNotFoundException || e is FileLoadException) { }
            }
        }
        // Satellite resources lose the culture from their name; the satellite's culture is the aspect then.
        static void MergeLocalized(ModelApplication app, Assembly assembly, string[] names, string culture)
        {
            const string localized = "Model.DesignedDiffs.Localization.";
            foreach (string name in names)
            {
                int at = name.IndexOf(localized.TrimEnd('.'), StringComparison.OrdinalIgnoreCase);
                if (at < 0 || !name.EndsWith(".xafml", StringComparison.OrdinalIgnoreCase)) continue;
                int length = name.Length - at - localized.Length - ".xafml".Length;
                string aspect = length > 0 ? name.Substring(at + localized.Length, length) : culture;
                if (string.IsNullOrEmpty(aspect)) continue;
                app.AddAspect(aspect);
                using (Stream s = assembly.GetManifestResourceStream(name)) Merge(app, XDocument.Load(s).Root, aspect);
            }
        }
        public static void MergeFile(ModelApplication app, string fileName)
        {
            if (File.Exists(fileName)) Merge(app, XDocument.Load(fileName).Root, "");
        }
        /// <summary>
        /// Each document's values go straight into the one node tree, so a document merged later
        /// overwrites what an earlier one set for the same aspect. In XAF, each set of differences
        /// stays a separate layer over the generated model.
        /// </summary>
        public static void Merge(ModelApplication app, XElement root, string aspect)
        {
            if (root != null) MergeNode(app, root, aspect ?? "", false);
        }
        static string KeyName(Type t)
        {
            return t == typeof(ModelClass) || t == typeof(ModelMember) || t == typeof(ModelLocalizationGroup) || t == typeof(ModelLocalizationItem) ? "Name" : "Id";
        }
        static void MergeAttributes(ModelNode node, XElement element, string aspect, string keyName)
        {
            foreach (XAttribute a in element.Attributes())
            {
                string name = a.Name.LocalName;
                if (a.IsNamespaceDeclaration || name == "Removed" || name == keyName) continue;
                node.SetRaw(name, a.Value, aspect);
            }
        }
        static void MergeNode(ModelNode node, XElement element, string aspect, bool attributesDone)
        {
            if (!attributesDone) MergeAttributes(node, element, aspect, node.KeyValueName);
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                Type type = node.GetChildNodeType(name);
                string keyName = KeyName(type);
                XAttribute keyAttr = child.Attribute(keyName) ?? (type == typeof(ModelNode) ? child.Attribute("Name") : null);
                string key = keyAttr == null ? null : keyAttr.Value;
                ModelNode existing = node.FindChild(name, key);
                XAttribute removed = child.Attribute("Removed");
                if (removed != null && string.Equals(removed.Value, "True", StringComparison.OrdinalIgnoreCase))
                {
                    if (existing != null) existing.Remove();
                    continue;
                }
                // A class the differences name that no module exports joins the model with its views.
                if (existing == null && node is ModelBOModel) existing = ((ModelBOModel)node).GetClass(DevExpress.ExpressApp.DC.ReflectionUtils.FindType(key)) as ModelNode;
                if (existing == null)
                {
                    existing = node.CreateChild(type, name, key);
                    MergeAttributes(existing, child, aspect, keyAttr == null ? null : keyAttr.Name.LocalName);
                    if (existing is ModelObjectView) ModelBuilder.GenerateContent(existing);
                    MergeNode(existing, child, aspect, true);
                }
                else MergeNode(existing, child, aspect, false);
            }
        }
    }
}

namespace DevExpress.ExpressApp.Model.NodeGenerators
{
    using DevExpress.ExpressApp.Model.Core;

    public abstract class ModelNodesGeneratorUpdater<T> : IModelNodesGeneratorUpdater where T : ModelNodesGeneratorBase
    {
        public Type GeneratorType { get { return typeof(T); } }
        public abstract void UpdateNode(ModelNode node);
    }

    public class ModelBOModelClassNodesGenerator : ModelNodesGeneratorBase
    {
        protected internal override void GenerateNodesCore(ModelNode node)
        {
            var bo = (ModelBOModel)node;
            foreach (Type t in node.Root.BoTypes) ModelBuilder.AddClass(bo, t);
        }
    }

    public class ModelBOModelMemberNodesGenerator : ModelNodesGeneratorBase
    {
        protected internal override void GenerateNodesCore(ModelNode node)
        {
            ModelClass c = (ModelClass)node.ParentNode;
            ITypeInfo ti = c.TypeInfo;
            if (ti == null) return;
            foreach (IMemberInfo mi in ti.OwnMembers)
            {
                if (node.FindChild("Member", mi.Name) != null) continue;
                ModelNode m = node.CreateChild(typeof(ModelMember), "Member", mi.Name);
                foreach (ModelDefaultAttribute md in mi.FindAttributes<ModelDefaultAttribute>())
                    m.SetRaw(md.PropertyName, md.PropertyValue, "");
            }
        }
    }

    public class ModelViewsNodesGenerator : ModelNodesGeneratorBase
    {
        protected internal override void GenerateNodesCore(ModelNode node)
        {
            foreach (ModelClass c in node.Root.BOModel.Cast<ModelClass>().ToList()) ModelBuilder.GenerateViews((ModelViews)node, c);
        }
    }

    public class ModelListViewColumnsNodesGenerator : ModelNodesGeneratorBase
    {
        protected internal override void GenerateNodesCore(ModelNode node)
        {
            var lv = (ModelListView)node.ParentNode;
            IModelClass c = lv.ModelClass;
            if (c == null) return;
            ListViewKind kind = ModelBuilder.GetKind(lv);
            string backReference = ModelBuilder.GetNestedOwner(lv);
            string defaultProperty = c.DefaultProperty;
            int index = 0;
            foreach (IModelMember m in c.AllMembers)
            {
                IMemberInfo mi = m.MemberInfo;
                if (mi == null || !mi.IsVisible || mi.IsList || node.FindChild("ColumnInfo", m.Name) != null) continue;
                bool visible = ModelBuilder.ShowInView<VisibleInListViewAttribute>(mi);
                if (kind == ListViewKind.Lookup)
                {
                    VisibleInLookupListViewAttribute a = mi.FindAttribute<VisibleInLookupListViewAttribute>();
                    visible = a != null ? a.Value : (defaultProperty == null ? visible : m.Name == defaultProperty);
                }
                if (kind == ListViewKind.Nested && m.Name == backReference) visible = false;
                ModelNode col = node.CreateChild(typeof(ModelColumn), "ColumnInfo", m.Name);
                col.SetRaw("Index", visible ? index++ : -1, "");
            }
        }
    }

    public class ModelDetailViewItemsNodesGenerator : ModelNodesGeneratorBase
    {
        protected internal override void GenerateNodesCore(ModelNode node)
        {
            var dv = (ModelDetailView)node.ParentNode;
            IModelClass c = dv.ModelClass;
            if (c == null) return;
            foreach (IModelMember m in c.AllMembers)
            {
                IMemberInfo mi = m.MemberInfo;
                if (mi == null || !mi.IsVisible || !ModelBuilder.ShowInView<VisibleInDetailViewAttribute>(mi) || node.FindChild("PropertyEditor", m.Name) != null) continue;
                ModelNode item = node.CreateChild(typeof(ModelPropertyEditor), "PropertyEditor", m.Name);
                if (mi.IsList)
                {
                    IModelClass owner = c;
                    for (IModelClass k = c; k != null; k = k.BaseClass) if (k.OwnMembers[m.Name] != null) { owner = k; break; }
                    item.SetRaw("View", owner.ShortName + "_" + m.Name + "_ListView", "");
                }
            }
        }
    }

    public class ModelNavigationItemNodesGenerator : ModelNodesGeneratorBase
    {
        protected internal override void GenerateNodesCore(ModelNode node)
        {
            var root = (ModelRootNavigationItems)node;
            var items = (ModelNavigationItems)root.Items;
            foreach (ModelClass c in node.Root.BOModel.Cast<ModelClass>().ToList())
            {
                ITypeInfo ti = c.TypeInfo;
                if (ti == null) continue;
                NavigationItemAttribute nav = ti.FindAttribute<NavigationItemAttribute>(false);
                string group = null;
                if (nav != null) group = nav.IsNavigationItem ? nav.GroupName : null;
                else if (ti.FindAttribute<DefaultClassOptionsAttribute>(false) != null) group = "Default";
                if (group == null) continue;
                var groupNode = (ModelNavigationItem)items[group] ?? (ModelNavigationItem)items.CreateChild(typeof(ModelNavigationItem), "Item", group);
                string viewId = c.ShortName + "_ListView";
                var itemsOfGroup = (ModelNavigationItems)groupNode.Items;
                if (itemsOfGroup[viewId] != null) continue;
                ModelNode item = itemsOfGroup.CreateChild(typeof(ModelNavigationItem), "Item", viewId);
                item.SetRaw("ViewId", viewId, "");
            }
        }
    }
}
