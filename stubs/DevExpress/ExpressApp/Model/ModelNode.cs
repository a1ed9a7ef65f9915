// Stand-in for the XAF model node base: a value bag per aspect plus child nodes; extension interfaces are emitted: written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using DevExpress.ExpressApp.DC;

namespace DevExpress.ExpressApp.Model.Core
{
    public class ModelNode : IModelNode
    {
        readonly Dictionary<string, Dictionary<string, object>> layers = new Dictionary<string, Dictionary<string, object>>();
        readonly List<ModelNode> nodes = new List<ModelNode>();
        ModelNode parent;

        public string NodeName { get; internal set; }
        protected internal virtual string KeyValueName { get { return "Id"; } }
        public virtual string Id
        {
            get { return GetRaw(KeyValueName) as string; }
            set { SetRaw(KeyValueName, value, ""); }
        }
        public IModelNode Parent { get { return parent; } }
        internal ModelNode ParentNode { get { return parent; } }
        internal ModelApplication Root
        {
            get { ModelNode n = this; while (n.parent != null) n = n.parent; return n as ModelApplication; }
        }
        public IModelApplication Application { get { return Root; } }
        internal IList<ModelNode> Nodes { get { return nodes; } }
        public int NodeCount { get { return nodes.Count; } }
        public int? Index
        {
            get { object v = GetRaw("Index"); return v == null ? (int?)null : (int)DevExpress.ExpressApp.DC.ReflectionUtils.ConvertTo(v, typeof(int)); }
            set { SetValue("Index", value); }
        }

        // Values: the current aspect, then its neutral parent, then the default layer.
        internal object GetRaw(string name)
        {
            object v;
            return TryGetRaw(name, out v) ? v : null;
        }
        internal bool TryGetRaw(string name, out object value)
        {
            ModelApplication root = Root;
            string aspect = root == null ? "" : root.CurrentAspect;
            while (!string.IsNullOrEmpty(aspect))
            {
                Dictionary<string, object> layer;
                if (layers.TryGetValue(aspect, out layer) && layer.TryGetValue(name, out value)) return true;
                int dash = aspect.LastIndexOf('-');
                aspect = dash > 0 ? aspect.Substring(0, dash) : "";
            }
            Dictionary<string, object> dflt;
            if (layers.TryGetValue("", out dflt) && dflt.TryGetValue(name, out value)) return true;
            value = null;
            return false;
        }
        internal bool HasValue(string name) { object v; return TryGetRaw(name, out v); }
        internal void SetRaw(string name, object value, string aspect)
        {
            Dictionary<string, object> layer;
            if (!layers.TryGetValue(aspect ?? "", out layer)) layers[aspect ?? ""] = layer = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            layer[name] = value;
        }
        internal void ClearValue(string name) { foreach (var l in layers.Values) l.Remove(name); }
        string WriteAspect { get { ModelApplication root = Root; return root == null ? "" : root.CurrentAspect; } }

        protected T Get<T>(string name, Func<T> compute)
        {
            object v;
            if (TryGetRaw(name, out v)) return (T)DevExpress.ExpressApp.DC.ReflectionUtils.ConvertTo(v, typeof(T));
            return compute == null ? default(T) : compute();
        }
        protected void Set(string name, object value) { SetRaw(name, value, WriteAspect); }

        public T GetValue<T>(string name)
        {
            object v;
            if (TryGetRaw(name, out v)) return (T)DevExpress.ExpressApp.DC.ReflectionUtils.ConvertTo(v, typeof(T));
            PropertyInfo p = FindNodeProperty(name);
            if (p != null) return (T)DevExpress.ExpressApp.DC.ReflectionUtils.ConvertTo(p.GetValue(this, null), typeof(T));
            return default(T);
        }
        public void SetValue<T>(string name, T value) { Set(name, value); }
        PropertyInfo FindNodeProperty(string name)
        {
            foreach (Type t in new[] { GetType() }.Concat(GetType().GetInterfaces()))
            {
                PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (p != null && p.GetIndexParameters().Length == 0 && p.CanRead) return p;
            }
            return null;
        }

        // Called by the emitted extension properties.
        public object GetExtensionValue(string name, RuntimeTypeHandle interfaceHandle, RuntimeTypeHandle propertyHandle)
        {
            Type iface = Type.GetTypeFromHandle(interfaceHandle);
            Type propertyType = Type.GetTypeFromHandle(propertyHandle);
            object v;
            if (TryGetRaw(name, out v)) return DevExpress.ExpressApp.DC.ReflectionUtils.ConvertTo(v, propertyType);
            MethodInfo logic = DomainLogics.FindGetter(iface, name);
            if (logic != null) return DevExpress.ExpressApp.DC.ReflectionUtils.ConvertTo(logic.Invoke(null, new object[] { this }), propertyType);
            PropertyInfo p = iface.GetProperty(name);
            DefaultValueAttribute dv = p == null ? null : (DefaultValueAttribute)Attribute.GetCustomAttribute(p, typeof(DefaultValueAttribute));
            if (dv != null) return DevExpress.ExpressApp.DC.ReflectionUtils.ConvertTo(dv.Value, propertyType);
            return propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null;
        }
        public void SetExtensionValue(string name, object value) { Set(name, value); }

        public IModelNode GetNode(int index) { return nodes[index]; }
        public IModelNode GetNode(string id) { return nodes.FirstOrDefault(n => n.Id == id); }
        internal ModelNode FindChild(string nodeName, string key)
        {
            return nodes.FirstOrDefault(n => n.NodeName == nodeName && (key == null ? n.Id == null : n.Id == key));
        }
        public T AddNode<T>(string id) where T : IModelNode
        {
            Type concrete = ModelNodeTypes.GetConcreteType(typeof(T));
            ModelNode n = CreateChild(concrete, ModelNodeTypes.GetNodeName(concrete), id);
            return (T)(object)n;
        }
        internal ModelNode CreateChild(Type concrete, string nodeName, string key)
        {
            ModelApplication root = Root;
            ModelNode node = root != null ? root.CreateNodeInstance(concrete) : (ModelNode)Activator.CreateInstance(concrete);
            node.NodeName = nodeName;
            node.parent = this;
            if (key != null) node.SetRaw(node.KeyValueName, key, "");
            nodes.Add(node);
            return node;
        }
        protected internal TNode GetChild<TNode>(string nodeName) where TNode : ModelNode
        {
            ModelNode n = FindChild(nodeName, null);
            return (TNode)(n ?? CreateChild(typeof(TNode), nodeName, null));
        }
        internal void AttachDetached(ModelNode owner) { parent = owner; }
        public void Remove() { if (parent != null) { parent.nodes.Remove(this); parent = null; } }
        protected internal virtual Type GetChildNodeType(string elementName) { return typeof(ModelNode); }
        internal IEnumerable<KeyValuePair<string, object>> DefaultValues
        {
            get { Dictionary<string, object> d; return layers.TryGetValue("", out d) ? d.ToList() : new List<KeyValuePair<string, object>>(); }
        }
        public override string ToString() { return (NodeName ?? GetType().Name) + (Id == null ? "" : " " + Id); }
    }

    // A node whose children are items of one interface, enumerable and indexed by id.
    public class ModelNodeList<T> : ModelNode, IEnumerable<T> where T : class
    {
        public T this[string id] { get { return GetNode(id) as T; } }
        public IEnumerator<T> GetEnumerator() { return Nodes.OfType<T>().ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    internal static class DomainLogics
    {
        static Dictionary<Type, List<Type>> logics;
        static int assemblyCount;
        static readonly object sync = new object();
        public static MethodInfo FindGetter(Type iface, string property)
        {
            List<Type> types;
            lock (sync)
            {
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                if (logics == null || assemblies.Length != assemblyCount)
                {
                    assemblyCount = assemblies.Length;
                    logics = new Dictionary<Type, List<Type>>();
                    foreach (Assembly a in assemblies)
                    {
                        if (a.IsDynamic) continue;
                        Type[] all;
                        try { all = a.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
                        foreach (Type t in all)
                        {
                            object[] attrs;
                            try { attrs = t.GetCustomAttributes(typeof(DomainLogicAttribute), false); } catch (Exception) { continue; }
                            foreach (DomainLogicAttribute dl in attrs)
                            {
                                if (!logics.TryGetValue(dl.InterfaceType, out types)) logics[dl.InterfaceType] = types = new List<Type>();
                                types.Add(t);
                            }
                        }
                    }
                }
                if (!logics.TryGetValue(iface, out types)) return null;
            }
            foreach (Type t in types)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(x => x.Name == "Get_" + property && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsAssignableFrom(iface));
                if (m != null) return m;
            }
            return null;
        }
    }

    // Builds, once per node class and extender set, a subclass implementing the extension interfaces over the value bag.
    internal static class ModelNodeEmitter
    {
        static ModuleBuilder module;
        static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();
        static int counter;
        public static Type GetExtendedType(Type concrete, IList<Type> extensions)
        {
            var missing = new List<Type>();
            foreach (Type ext in extensions)
                foreach (Type i in new[] { ext }.Concat(ext.GetInterfaces()))
                    if (!i.IsAssignableFrom(concrete) && !missing.Contains(i)) missing.Add(i);
            if (missing.Count == 0) return concrete;
            string key = concrete.AssemblyQualifiedName + "|" + string.Join("|", missing.Select(t => t.AssemblyQualifiedName).OrderBy(s => s));
            lock (cache)
            {
                Type result;
                if (cache.TryGetValue(key, out result)) return result;
                if (module == null)
                {
                    AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("DevExpress.StandIn.ModelExtensions"), AssemblyBuilderAccess.Run);
                    module = ab.DefineDynamicModule("DevExpress.StandIn.ModelExtensions");
                }
                TypeBuilder tb = module.DefineType("ModelExtensions." + concrete.Name + "_" + (++counter), TypeAttributes.Public | TypeAttributes.Class, concrete, missing.ToArray());
                tb.DefineDefaultConstructor(MethodAttributes.Public);
                MethodInfo getter = typeof(ModelNode).GetMethod("GetExtensionValue");
                MethodInfo setter = typeof(ModelNode).GetMethod("SetExtensionValue");
                const MethodAttributes attrs = MethodAttributes.Private | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.SpecialName;
                foreach (Type iface in missing)
                {
                    foreach (PropertyInfo p in iface.GetProperties())
                    {
                        PropertyBuilder pb = tb.DefineProperty(iface.FullName + "." + p.Name, PropertyAttributes.None, p.PropertyType, null);
                        MethodInfo get = p.GetGetMethod();
                        if (get != null)
                        {
                            MethodBuilder mb = tb.DefineMethod(iface.FullName + ".get_" + p.Name, attrs, p.PropertyType, Type.EmptyTypes);
                            ILGenerator il = mb.GetILGenerator();
                            il.Emit(OpCodes.Ldarg_0);
                            il.Emit(OpCodes.Ldstr, p.Name);
                            il.Emit(OpCodes.Ldtoken, iface);
                            il.Emit(OpCodes.Ldtoken, p.PropertyType);
                            il.Emit(OpCodes.Call, getter);
                            il.Emit(OpCodes.Unbox_Any, p.PropertyType);
                            il.Emit(OpCodes.Ret);
                            tb.DefineMethodOverride(mb, get);
                            pb.SetGetMethod(mb);
                        }
                        MethodInfo set = p.GetSetMethod();
                        if (set != null)
                        {
                            MethodBuilder mb = tb.DefineMethod(iface.FullName + ".set_" + p.Name, attrs, typeof(void), new[] { p.PropertyType });
                            ILGenerator il = mb.GetILGenerator();
                            il.Emit(OpCodes.Ldarg_0);
                            il.Emit(OpCodes.Ldstr, p.Name);
                            il.Emit(OpCodes.Ldarg_1);
                            if (p.PropertyType.IsValueType) il.Emit(OpCodes.Box, p.PropertyType);
                            il.Emit(OpCodes.Call, setter);
                            il.Emit(OpCodes.Ret);
                            tb.DefineMethodOverride(mb, set);
                            pb.SetSetMethod(mb);
                        }
                    }
                    foreach (MethodInfo m in iface.GetMethods().Where(x => !x.IsSpecialName))
                    {
                        MethodBuilder mb = tb.DefineMethod(iface.FullName + "." + m.Name, attrs & ~MethodAttributes.SpecialName, m.ReturnType, m.GetParameters().Select(x => x.ParameterType).ToArray());
                        ILGenerator il = mb.GetILGenerator();
                        il.Emit(OpCodes.Newobj, typeof(NotSupportedException).GetConstructor(Type.EmptyTypes));
                        il.Emit(OpCodes.Throw);
                        tb.DefineMethodOverride(mb, m);
                    }
                }
                result = tb.CreateType();
                cache[key] = result;
                return result;
            }
        }
    }
}
