// Stand-in for the XPO side of the criteria evaluator (members, keys, types, free joins): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;

namespace DevExpress.Xpo.Helpers
{
    public static class XpoHooks
    {
        static bool installed;
        static EvaluatorHooks.MemberResolver previousResolver;
        static readonly Dictionary<string, CriteriaOperator> aliases = new Dictionary<string, CriteriaOperator>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static List<Type> xpoTypes;
        static int assemblyCount;

        public static void Install()
        {
            if (installed) return;
            installed = true;
            previousResolver = EvaluatorHooks.ResolveMember;
            EvaluatorHooks.ResolveMember = ResolveMember;
            EvaluatorHooks.GetKey = GetKey;
            EvaluatorHooks.ResolveType = ResolveType;
            EvaluatorHooks.GetObjectsOfType = GetObjectsOfType;
        }

        static bool ResolveMember(object target, string memberName, out object value)
        {
            value = null;
            var o = target as XPBaseObject;
            if (o == null) return previousResolver != null && previousResolver(target, memberName, out value);
            if (memberName == "ObjectType") { value = new XPObjectType(o.GetType()); return true; }
            var m = o.ClassInfo.FindMember(memberName);
            if (m == null) return false;
            if (m.IsAliased)
            {
                CriteriaOperator expr;
                lock (aliases)
                    if (!aliases.TryGetValue(m.AliasExpression, out expr)) aliases[m.AliasExpression] = expr = CriteriaOperator.Parse(m.AliasExpression);
                value = new ExpressionEvaluator(expr).Evaluate(o);
                return true;
            }
            if (m.IsPublic) return false;
            value = m.GetValue(o);
            return true;
        }

        // Identity of a stored row: (root class, key). New objects without a key have none.
        static bool GetKey(object obj, out object key)
        {
            key = null;
            var o = obj as XPBaseObject;
            if (o == null || !o.ClassInfo.IsPersistent || o.ClassInfo.KeyProperty == null) return false;
            var k = XpoStorage.KeyOf(o);
            if (o.isNew && XpoStorage.IsEmptyKey(k)) return false;
            key = Tuple.Create(o.ClassInfo.TableRoot.ClassType, k);
            return true;
        }

        static Type ResolveType(string name)
        {
            var known = XpoDefault.Dictionary.Classes.Where(c => c.ClassType != null).Select(c => c.ClassType).ToList();
            return known.FirstOrDefault(t => t.FullName == name) ?? known.FirstOrDefault(t => t.Name == name)
                ?? AllXpoTypes().FirstOrDefault(t => t.FullName == name) ?? AllXpoTypes().FirstOrDefault(t => t.Name == name);
        }

        static IEnumerable GetObjectsOfType(object context, Type type)
        {
            var o = context as XPBaseObject;
            var session = o != null ? o.Session : XpoDefault.Session;
            return session.QueryObjects(session.GetClassInfo(type), null);
        }

        internal static Type FindType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName)) return null;
            lock (types)
            {
                Type t;
                if (types.TryGetValue(fullName, out t)) return t;
                t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName, false)).FirstOrDefault(x => x != null);
                if (t != null) types[fullName] = t;
                return t;
            }
        }

        // Every loaded persistent-object class (rescanned when assemblies are added).
        internal static List<Type> AllXpoTypes()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            lock (types)
            {
                if (xpoTypes != null && assemblyCount == assemblies.Length) return xpoTypes;
                var list = new List<Type>();
                foreach (var a in assemblies)
                {
                    Type[] all;
                    try { all = a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
                    list.AddRange(all.Where(t => t.IsClass && typeof(IXPSimpleObject).IsAssignableFrom(t)));
                }
                assemblyCount = assemblies.Length;
                return xpoTypes = list;
            }
        }
    }
}
