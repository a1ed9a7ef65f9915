// Stand-in for the DevExpress in-memory criteria evaluator: written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DevExpress.Data.Filtering.Helpers
{
    public static class EvaluatorHooks
    {
        public delegate bool MemberResolver(object target, string memberName, out object value);
        public delegate bool KeyResolver(object obj, out object key);
        public static MemberResolver ResolveMember;
        public static KeyResolver GetKey;
        public static Func<string, Type> ResolveType;
        public static Func<object, Type, IEnumerable> GetObjectsOfType;
        public static Func<string, object> ResolveParameter;
    }

    public class ExpressionEvaluator
    {
        readonly CriteriaOperator criteria;

        /// <summary>
        /// This stub takes only the criteria and reads member values by reflection or through
        /// EvaluatorHooks.ResolveMember, and it always compares strings ordinally. The DevExpress
        /// evaluator is built with property descriptors or an evaluator context descriptor that
        /// supply those values, and it has a case-sensitivity option.
        /// </summary>
        public ExpressionEvaluator(CriteriaOperator criteria) { this.criteria = criteria; }

        public object ThisObject { get; set; }

        public object Evaluate(object target) { return new Run(ThisObject, target, null).Eval(criteria); }

        public bool Fit(object target) { return ReferenceEquals(criteria, null) || Run.ToBool(Evaluate(target)); }

        public IEnumerable Filter(IEnumerable objects)
        {
            var list = new List<object>();
            foreach (var o in objects) if (Fit(o)) list.Add(o);
            return list;
        }

        public object EvaluateOnObjects(IEnumerable objects) { return new Run(ThisObject, null, objects).Eval(criteria); }

        sealed class Run
        {
            static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
            static readonly Dictionary<Tuple<Type, string>, MemberInfo> members = new Dictionary<Tuple<Type, string>, MemberInfo>();
            static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

            readonly object thisObject;
            readonly IEnumerable topObjects;
            readonly List<object> stack = new List<object>();

            public Run(object thisObject, object target, IEnumerable topObjects)
            {
                this.thisObject = thisObject;
                this.topObjects = topObjects;
                stack.Add(target);
            }

            public object Eval(CriteriaOperator op)
            {
                if (ReferenceEquals(op, null)) return null;
                var prop = op as OperandProperty;
                if (prop != null) return Property(prop.PropertyName);
                var val = op as OperandValue;
                if (val != null) return Constant(val);
                var group = op as GroupOperator;
                if (group != null)
                {
                    bool and = group.OperatorType == GroupOperatorType.And;
                    foreach (var o in group.Operands)
                        if (!ReferenceEquals(o, null) && ToBool(Eval(o)) != and) return !and;
                    return and;
                }
                var bin = op as BinaryOperator;
                if (bin != null) return Binary(bin.OperatorType, Eval(bin.LeftOperand), Eval(bin.RightOperand));
                var un = op as UnaryOperator;
                if (un != null) return Unary(un.OperatorType, Eval(un.Operand));
                var inOp = op as InOperator;
                if (inOp != null)
                {
                    var left = Eval(inOp.LeftOperand);
                    return inOp.Operands.Any(o => AreEqual(left, Eval(o)));
                }
                var between = op as BetweenOperator;
                if (between != null)
                {
                    var t = Eval(between.TestExpression);
                    return Compare(t, Eval(between.BeginExpression)) >= 0 && Compare(t, Eval(between.EndExpression)) <= 0;
                }
                var func = op as FunctionOperator;
                if (func != null) return Function(func);
                var agg = op as AggregateOperand;
                if (agg != null)
                {
                    if (ReferenceEquals(agg.CollectionProperty, null))
                    {
                        var top = topObjects ?? stack[0] as IEnumerable;
                        if (top == null) throw new InvalidOperationException("A top-level aggregate needs EvaluateOnObjects: " + op);
                        return Aggregate(top, agg.Condition, agg.AggregatedExpression, agg.AggregateType);
                    }
                    var coll = Property(agg.CollectionProperty.PropertyName);
                    if (coll != null && (coll is string || !(coll is IEnumerable)))
                    {
                        if (agg.AggregateType == Filtering.Aggregate.Count && agg.Condition == null) return Member(coll, "Count");
                        throw new InvalidOperationException("'" + agg.CollectionProperty.PropertyName + "' is not a collection.");
                    }
                    return Aggregate((IEnumerable)coll, agg.Condition, agg.AggregatedExpression, agg.AggregateType);
                }
                var join = op as JoinOperand;
                if (join != null)
                {
                    var type = FindType(join.JoinTypeName);
                    if (type == null) throw new InvalidOperationException("Type '" + join.JoinTypeName + "' not found.");
                    if (EvaluatorHooks.GetObjectsOfType == null) throw new InvalidOperationException("No EvaluatorHooks.GetObjectsOfType for a free join.");
                    var objects = EvaluatorHooks.GetObjectsOfType(stack[stack.Count - 1] ?? thisObject, type);
                    return Aggregate(objects, join.Condition, join.AggregatedExpression, join.AggregateType);
                }
                throw new NotSupportedException("Criteria operator " + op.GetType().Name);
            }

            object Constant(OperandValue v)
            {
                var s = v.Value as string;
                var par = v as OperandParameter;
                if (par != null && v.Value == null && par.ParameterName != null && EvaluatorHooks.ResolveParameter != null)
                    return EvaluatorHooks.ResolveParameter(par.ParameterName);
                if (s == null || !s.StartsWith("@")) return v.Value;
                if (string.Equals(s, "@This", StringComparison.OrdinalIgnoreCase) || s.StartsWith("@This.", StringComparison.OrdinalIgnoreCase))
                    return Property(s);
                var resolved = EvaluatorHooks.ResolveParameter != null ? EvaluatorHooks.ResolveParameter(s.Substring(1)) : null;
                return resolved ?? s;
            }

            object Property(string path)
            {
                int up = 0;
                while (path.StartsWith("^.")) { up++; path = path.Substring(2); }
                if (up >= stack.Count) throw new InvalidOperationException("'^.' has no outer object in '" + path + "'.");
                object cur = stack[stack.Count - 1 - up];
                var segs = SplitPath(path);
                int i = 0;
                if (string.Equals(segs[0], "@This", StringComparison.OrdinalIgnoreCase)) { cur = thisObject ?? stack[0]; i = 1; }
                for (; i < segs.Count; i++)
                {
                    if (cur == null || cur is DBNull) return null;
                    cur = Member(cur, segs[i]);
                }
                return cur is DBNull ? null : cur;
            }

            static List<string> SplitPath(string path)
            {
                var list = new List<string>();
                int depth = 0, start = 0;
                for (int i = 0; i < path.Length; i++)
                {
                    if (path[i] == '<') depth++;
                    else if (path[i] == '>') depth--;
                    else if (path[i] == '.' && depth == 0) { list.Add(path.Substring(start, i - start)); start = i + 1; }
                }
                list.Add(path.Substring(start));
                return list;
            }

            static object Member(object obj, string name)
            {
                if (name.StartsWith("<"))
                {
                    int e = name.IndexOf('>');
                    if (!IsOfType(obj, name.Substring(1, e - 1).Trim(), false)) return null;
                    name = name.Substring(e + 1);
                    if (name.Length == 0) return obj;
                }
                object value;
                if (EvaluatorHooks.ResolveMember != null && EvaluatorHooks.ResolveMember(obj, name, out value)) return value;
                var type = obj.GetType();
                var key = Tuple.Create(type, name);
                MemberInfo m;
                lock (members)
                {
                    if (!members.TryGetValue(key, out m)) members[key] = m = FindMember(type, name);
                }
                var pi = m as PropertyInfo;
                if (pi != null) return pi.GetValue(obj, null);
                var fi = m as FieldInfo;
                if (fi != null) return fi.GetValue(obj);
                if (string.Equals(name, "This", StringComparison.OrdinalIgnoreCase)) return obj;
                throw new InvalidOperationException("Property '" + name + "' not found on '" + type.FullName + "'.");
            }

            static MemberInfo FindMember(Type type, string name)
            {
                foreach (var ignoreCase in new[] { false, true })
                {
                    var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | (ignoreCase ? BindingFlags.IgnoreCase : 0);
                    for (var t = type; t != null; t = t.BaseType)
                    {
                        var pi = t.GetProperties(flags).FirstOrDefault(x => string.Equals(x.Name, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) && x.GetIndexParameters().Length == 0);
                        if (pi != null) return pi;
                        var fi = t.GetField(name, flags);
                        if (fi != null) return fi;
                    }
                }
                return null;
            }

            static Type FindType(string name)
            {
                var t = EvaluatorHooks.ResolveType != null ? EvaluatorHooks.ResolveType(name) : null;
                if (t != null) return t;
                lock (types)
                {
                    if (types.TryGetValue(name, out t)) return t;
                    var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    t = assemblies.Select(a => a.GetType(name, false)).FirstOrDefault(x => x != null);
                    if (t == null) foreach (var asm in assemblies)
                    {
                        Type[] all;
                        try { all = asm.GetTypes(); }
                        catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                        t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name);
                        if (t != null) break;
                    }
                    if (t != null) types[name] = t;
                    return t;
                }
            }

            static bool IsOfType(object obj, string name, bool exact)
            {
                var resolved = FindType(name);
                if (resolved != null) return exact ? obj.GetType() == resolved : resolved.IsInstanceOfType(obj);
                for (var t = obj.GetType(); t != null; t = exact ? null : t.BaseType)
                    if (t.FullName == name || t.Name == name) return true;
                return false;
            }

            object Aggregate(IEnumerable items, CriteriaOperator condition, CriteriaOperator expression, Aggregate type)
            {
                if (items == null) return type == Filtering.Aggregate.Count ? (object)0 : type == Filtering.Aggregate.Exists ? (object)false : null;
                int count = 0, values = 0;
                object acc = null;
                foreach (var item in items)
                {
                    stack.Add(item);
                    try
                    {
                        if (!ReferenceEquals(condition, null) && !ToBool(Eval(condition))) continue;
                        count++;
                        if (type == Filtering.Aggregate.Exists) return true;
                        if (type == Filtering.Aggregate.Count) continue;
                        var v = ReferenceEquals(expression, null) ? item : Eval(expression);
                        if (type == Filtering.Aggregate.Single)
                        {
                            if (count > 1) throw new InvalidOperationException("Single() found more than one object.");
                            acc = v;
                            continue;
                        }
                        if (v == null || v is DBNull) continue;
                        values++;
                        if (acc == null) acc = v;
                        else if (type == Filtering.Aggregate.Sum || type == Filtering.Aggregate.Avg) acc = Arith(BinaryOperatorType.Plus, acc, v);
                        else if (type == Filtering.Aggregate.Max ? Compare(v, acc) > 0 : Compare(v, acc) < 0) acc = v;
                    }
                    finally { stack.RemoveAt(stack.Count - 1); }
                }
                switch (type)
                {
                    case Filtering.Aggregate.Exists: return false;
                    case Filtering.Aggregate.Count: return count;
                    case Filtering.Aggregate.Avg:
                        if (acc == null) return null;
                        if (acc is decimal) return (decimal)acc / values;
                        return Convert.ToDouble(acc, Inv) / values;
                    default: return acc;
                }
            }

            object Function(FunctionOperator f)
            {
                var ops = f.Operands;
                switch (f.OperatorType)
                {
                    case FunctionOperatorType.Iif:
                        int i = 0;
                        for (; i + 1 < ops.Count; i += 2) if (ToBool(Eval(ops[i]))) return Eval(ops[i + 1]);
                        return i < ops.Count ? Eval(ops[i]) : null;
                    case FunctionOperatorType.IsNull:
                        var first = Eval(ops[0]);
                        if (ops.Count == 1) return first == null;
                        return first ?? Eval(ops[1]);
                    case FunctionOperatorType.Custom:
                        return Custom(f);
                }
                var a = ops.Select(Eval).ToArray();
                switch (f.OperatorType)
                {
                    case FunctionOperatorType.IsNullOrEmpty: return a[0] == null || (a[0] is string && ((string)a[0]).Length == 0);
                    case FunctionOperatorType.LocalDateTimeToday:
                    case FunctionOperatorType.Today: return DateTime.Today;
                    case FunctionOperatorType.LocalDateTimeNow:
                    case FunctionOperatorType.Now: return DateTime.Now;
                    case FunctionOperatorType.Concat: return string.Concat(a.Select(ToStr));
                }
                if (a.Any(x => x == null)) return null;
                switch (f.OperatorType)
                {
                    case FunctionOperatorType.Contains: return ToStr(a[0]).Contains(ToStr(a[1]));
                    case FunctionOperatorType.StartsWith: return ToStr(a[0]).StartsWith(ToStr(a[1]), StringComparison.Ordinal);
                    case FunctionOperatorType.EndsWith: return ToStr(a[0]).EndsWith(ToStr(a[1]), StringComparison.Ordinal);
                    case FunctionOperatorType.Upper: return ToStr(a[0]).ToUpperInvariant();
                    case FunctionOperatorType.Lower: return ToStr(a[0]).ToLowerInvariant();
                    case FunctionOperatorType.Len: return ToStr(a[0]).Length;
                    case FunctionOperatorType.Trim: return ToStr(a[0]).Trim();
                    case FunctionOperatorType.ToStr: return ToStr(a[0]);
                    case FunctionOperatorType.Substring:
                        var s = ToStr(a[0]);
                        int start = Convert.ToInt32(a[1], Inv);
                        return a.Length > 2 ? s.Substring(start, Convert.ToInt32(a[2], Inv)) : s.Substring(start);
                    case FunctionOperatorType.GetDate: return Convert.ToDateTime(a[0], Inv).Date;
                    case FunctionOperatorType.AddDays: return Convert.ToDateTime(a[0], Inv).AddDays(Convert.ToDouble(a[1], Inv));
                }
                // Any function not handled above, such as GetYear or AddMonths, throws here in
                // this stub, whereas the DevExpress evaluator computes such functions.
                throw new NotSupportedException("Function " + f.OperatorType);
            }

            object Custom(FunctionOperator f)
            {
                var name = f.Operands.Count > 0 && f.Operands[0] is OperandValue ? ((OperandValue)f.Operands[0]).Value as string : null;
                var a = f.Operands.Skip(1).Select(Eval).ToArray();
                var fn = CriteriaOperator.GetCustomFunction(name);
                if (fn != null) return fn.Evaluate(a);
                if (string.Equals(name, "IsExactType", StringComparison.OrdinalIgnoreCase))
                    return a[0] != null && IsOfType(a[0], ToStr(a[1]), true);
                if (string.Equals(name, "IsInstanceOfType", StringComparison.OrdinalIgnoreCase))
                    return a[0] != null && IsOfType(a[0], ToStr(a[1]), false);
                throw new InvalidOperationException("Custom function '" + name + "' is not registered.");
            }

            public static bool ToBool(object v)
            {
                if (v == null || v is DBNull) return false;
                if (v is bool) return (bool)v;
                return Convert.ToBoolean(v, Inv);
            }

            static string ToStr(object v) { return v == null ? null : Convert.ToString(v, Inv); }

            static object Unary(UnaryOperatorType type, object v)
            {
                if (v is DBNull) v = null;
                switch (type)
                {
                    case UnaryOperatorType.Not: return !ToBool(v);
                    case UnaryOperatorType.IsNull: return v == null;
                    case UnaryOperatorType.Plus: return v;
                }
                if (v == null) return null;
                if (type == UnaryOperatorType.BitwiseNot)
                {
                    long l = ~Convert.ToInt64(v, Inv);
                    return Rank(v) == 1 ? (object)(int)l : l;
                }
                if (v is double) return -(double)v;
                if (v is float) return -(float)v;
                if (v is decimal) return -(decimal)v;
                if (v is long) return -(long)v;
                return -Convert.ToInt32(v, Inv);
            }

            static object Binary(BinaryOperatorType type, object l, object r)
            {
                if (l is DBNull) l = null;
                if (r is DBNull) r = null;
                switch (type)
                {
                    case BinaryOperatorType.Equal: return AreEqual(l, r);
                    case BinaryOperatorType.NotEqual: return !AreEqual(l, r);
                    case BinaryOperatorType.Greater: return Compare(l, r) > 0;
                    case BinaryOperatorType.Less: return Compare(l, r) < 0;
                    case BinaryOperatorType.GreaterOrEqual: return Compare(l, r) >= 0;
                    case BinaryOperatorType.LessOrEqual: return Compare(l, r) <= 0;
                    case BinaryOperatorType.Like:
                        if (l == null || r == null) return false;
                        var pattern = "^" + string.Concat(ToStr(r).Select(c => c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()))) + "$";
                        return Regex.IsMatch(ToStr(l), pattern, RegexOptions.Singleline);
                }
                return Arith(type, l, r);
            }

            static int Rank(object v)
            {
                if (v == null) return 0;
                switch (Type.GetTypeCode(v.GetType()))
                {
                    case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16: case TypeCode.Int32: return 1;
                    case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64: return 2;
                    case TypeCode.Decimal: return 3;
                    case TypeCode.Single: case TypeCode.Double: return 4;
                    default: return 0;
                }
            }

            static object Arith(BinaryOperatorType op, object a, object b)
            {
                if (a == null || b == null) return null;
                if (op == BinaryOperatorType.Plus && (a is string || b is string)) return ToStr(a) + ToStr(b);
                if (a is DateTime && b is DateTime && op == BinaryOperatorType.Minus) return (DateTime)a - (DateTime)b;
                if (a is DateTime && b is TimeSpan) return op == BinaryOperatorType.Minus ? (DateTime)a - (TimeSpan)b : (DateTime)a + (TimeSpan)b;
                int ra = Rank(a), rb = Rank(b), r = Math.Max(ra, rb);
                if (ra == 0 || rb == 0) throw new InvalidOperationException("Cannot apply " + op + " to '" + a + "' and '" + b + "'.");
                if (r == 4)
                {
                    double x = Convert.ToDouble(a, Inv), y = Convert.ToDouble(b, Inv);
                    switch (op)
                    {
                        case BinaryOperatorType.Plus: return x + y;
                        case BinaryOperatorType.Minus: return x - y;
                        case BinaryOperatorType.Multiply: return x * y;
                        case BinaryOperatorType.Divide: return x / y;
                        case BinaryOperatorType.Modulo: return x % y;
                    }
                }
                else if (r == 3)
                {
                    decimal x = Convert.ToDecimal(a, Inv), y = Convert.ToDecimal(b, Inv);
                    switch (op)
                    {
                        case BinaryOperatorType.Plus: return x + y;
                        case BinaryOperatorType.Minus: return x - y;
                        case BinaryOperatorType.Multiply: return x * y;
                        case BinaryOperatorType.Divide: return x / y;
                        case BinaryOperatorType.Modulo: return x % y;
                    }
                }
                else
                {
                    long x = Convert.ToInt64(a, Inv), y = Convert.ToInt64(b, Inv), z;
                    switch (op)
                    {
                        case BinaryOperatorType.Plus: z = x + y; break;
                        case BinaryOperatorType.Minus: z = x - y; break;
                        case BinaryOperatorType.Multiply: z = x * y; break;
                        case BinaryOperatorType.Divide: z = x / y; break;
                        case BinaryOperatorType.Modulo: z = x % y; break;
                        case BinaryOperatorType.BitwiseAnd: z = x & y; break;
                        case BinaryOperatorType.BitwiseOr: z = x | y; break;
                        default: z = x ^ y; break;
                    }
                    return r == 1 ? (object)(int)z : z;
                }
                throw new InvalidOperationException("Cannot apply " + op + " to '" + a + "' and '" + b + "'.");
            }

            static bool TryKey(object o, out object key)
            {
                key = null;
                return !(o is IConvertible) && !(o is Guid) && EvaluatorHooks.GetKey != null && EvaluatorHooks.GetKey(o, out key);
            }

            static object RawKey(object key)
            {
                var t = key == null ? null : key.GetType();
                if (t == null || !t.IsGenericType) return key;
                var d = t.GetGenericTypeDefinition();
                if (d == typeof(Tuple<,>)) return t.GetProperty("Item2").GetValue(key, null);
                if (d == typeof(ValueTuple<,>)) return t.GetField("Item2").GetValue(key);
                if (d == typeof(KeyValuePair<,>)) return t.GetProperty("Value").GetValue(key, null);
                return key;
            }

            static bool AreEqual(object a, object b)
            {
                if (a is DBNull) a = null;
                if (b is DBNull) b = null;
                if (a == null || b == null) return a == null && b == null;
                if (ReferenceEquals(a, b)) return true;
                object ka, kb;
                bool ha = TryKey(a, out ka), hb = TryKey(b, out kb);
                if (ha && hb) return Equals(ka, kb);
                if (ha) return AreEqual(RawKey(ka), b);
                if (hb) return AreEqual(a, RawKey(kb));
                var c = Compare(a, b);
                return c.HasValue ? c == 0 : a.Equals(b);
            }

            static int? Compare(object a, object b)
            {
                if (a is DBNull) a = null;
                if (b is DBNull) b = null;
                if (a == null || b == null) return null;
                if (a is string && b is string) return Math.Sign(string.CompareOrdinal((string)a, (string)b));
                if (b is string) return CompareWithString(a, (string)b);
                if (a is string) return -CompareWithString(b, (string)a);
                int ra = Rank(a), rb = Rank(b);
                if (ra > 0 && rb > 0)
                {
                    if (ra == 4 || rb == 4) return Convert.ToDouble(a, Inv).CompareTo(Convert.ToDouble(b, Inv));
                    return Convert.ToDecimal(a, Inv).CompareTo(Convert.ToDecimal(b, Inv));
                }
                if (a.GetType() == b.GetType() && a is IComparable) return ((IComparable)a).CompareTo(b);
                return null;
            }

            static int? CompareWithString(object o, string s)
            {
                if (o is Enum || o is char) return Math.Sign(string.CompareOrdinal(o.ToString(), s));
                if (o is bool) return Math.Sign(string.Compare(o.ToString(), s, StringComparison.OrdinalIgnoreCase));
                if (Rank(o) > 0)
                {
                    double d;
                    if (!double.TryParse(s, NumberStyles.Float, Inv, out d)) return null;
                    return Compare(o, Rank(o) == 4 ? (object)d : decimal.Parse(s, NumberStyles.Float, Inv));
                }
                DateTime dt;
                if (o is DateTime && DateTime.TryParse(s, Inv, DateTimeStyles.None, out dt)) return ((DateTime)o).CompareTo(dt);
                Guid g;
                if (o is Guid && Guid.TryParse(s, out g)) return ((Guid)o).CompareTo(g);
                return null;
            }
        }
    }
}
