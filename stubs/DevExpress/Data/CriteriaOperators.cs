// Stand-in for the DevExpress criteria operator classes: written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DevExpress.Data.Filtering
{
    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Like, BitwiseAnd, BitwiseOr, BitwiseXor, Divide, Modulo, Multiply, Plus, Minus }
    public enum GroupOperatorType { And, Or }
    public enum UnaryOperatorType { BitwiseNot, Plus, Minus, Not, IsNull }
    public enum Aggregate { Exists, Count, Max, Min, Avg, Sum, Single }
    /// <summary>
    /// This stub's enum holds only a subset of the library's function types, which include many
    /// more, such as date-part and date-arithmetic functions.
    /// </summary>
    public enum FunctionOperatorType
    {
        None, Custom, Iif, IsNull, IsNullOrEmpty, LocalDateTimeToday, LocalDateTimeNow, Now, Today, Contains, StartsWith, EndsWith,
        Upper, Lower, Len, Substring, Concat, Trim, ToStr, GetDate, AddDays
    }

    public interface ICustomFunctionOperator
    {
        string Name { get; }
        object Evaluate(params object[] operands);
        Type ResultType(params Type[] operands);
    }

    public class CriteriaParserException : Exception
    {
        public CriteriaParserException(string message) : base(message) { }
    }

    public abstract class CriteriaOperator
    {
        internal const int POr = 1, PAnd = 2, PNot = 3, PCompare = 4, PBitwise = 5, PAdd = 6, PMul = 7, PUnary = 8, PPrimary = 9;
        static readonly Dictionary<string, ICustomFunctionOperator> customFunctions = new Dictionary<string, ICustomFunctionOperator>(StringComparer.OrdinalIgnoreCase);

        internal virtual int Precedence { get { return PPrimary; } }

        public static CriteriaOperator Parse(string criteria, params object[] parameters)
        {
            if (string.IsNullOrWhiteSpace(criteria)) return null;
            return new CriteriaParser(criteria, parameters).ParseAll();
        }

        public static CriteriaOperator And(params CriteriaOperator[] operands) { return Combine(GroupOperatorType.And, operands); }
        public static CriteriaOperator And(IEnumerable<CriteriaOperator> operands) { return Combine(GroupOperatorType.And, operands); }
        public static CriteriaOperator Or(params CriteriaOperator[] operands) { return Combine(GroupOperatorType.Or, operands); }

        static CriteriaOperator Combine(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            var list = (operands ?? Enumerable.Empty<CriteriaOperator>()).Where(o => !ReferenceEquals(o, null)).ToList();
            if (list.Count == 0) return null;
            return list.Count == 1 ? list[0] : new GroupOperator(type, list);
        }

        public static string ToString(CriteriaOperator op) { return ReferenceEquals(op, null) ? string.Empty : op.ToString(); }

        public static void RegisterCustomFunction(ICustomFunctionOperator f)
        {
            lock (customFunctions) customFunctions[f.Name] = f;
        }

        public static ICustomFunctionOperator GetCustomFunction(string name)
        {
            ICustomFunctionOperator f;
            lock (customFunctions) return name != null && customFunctions.TryGetValue(name, out f) ? f : null;
        }

        internal static string Wrap(CriteriaOperator op, int minPrecedence)
        {
            if (ReferenceEquals(op, null)) return "null";
            return op.Precedence < minPrecedence ? "(" + op + ")" : op.ToString();
        }

        internal static string Join(IEnumerable<CriteriaOperator> ops)
        {
            return string.Join(", ", ops.Select(o => Wrap(o, POr)));
        }

        internal static int Hash(params object[] parts)
        {
            int h = 17;
            foreach (var p in parts) h = h * 31 + (p == null ? 0 : p.GetHashCode());
            return h;
        }

        internal static int HashList(IEnumerable<CriteriaOperator> ops)
        {
            int h = 19;
            foreach (var o in ops) h = h * 31 + (ReferenceEquals(o, null) ? 0 : o.GetHashCode());
            return h;
        }

        internal static bool ListEquals(List<CriteriaOperator> a, List<CriteriaOperator> b)
        {
            return a.Count == b.Count && a.Zip(b, Equals).All(x => x);
        }

        internal static string FormatValue(object v)
        {
            var inv = CultureInfo.InvariantCulture;
            if (v == null || v is DBNull) return "null";
            if (v is string) return "'" + ((string)v).Replace("'", "''") + "'";
            if (v is bool) return (bool)v ? "True" : "False";
            if (v is Enum || v is char) return FormatValue(v.ToString());
            if (v is long) return ((long)v).ToString(inv) + "L";
            if (v is decimal) return ((decimal)v).ToString(inv) + "m";
            if (v is float) return ((float)v).ToString("R", inv) + "f";
            if (v is double)
            {
                string s = ((double)v).ToString("R", inv);
                return s.IndexOfAny(new[] { '.', 'E' }) >= 0 ? s : s + ".0";
            }
            if (v is DateTime)
            {
                var d = (DateTime)v;
                return "#" + d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss.FFFFFFF", inv).TrimEnd('.') + "#";
            }
            if (v is Guid) return "{" + v + "}";
            if (v is IConvertible && Type.GetTypeCode(v.GetType()) >= TypeCode.SByte && Type.GetTypeCode(v.GetType()) <= TypeCode.UInt64)
                return Convert.ToString(v, inv);
            return FormatValue(Convert.ToString(v, inv));
        }
    }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty() { }
        public OperandProperty(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
        public override string ToString() { return "[" + PropertyName + "]"; }
        public override bool Equals(object obj) { var o = obj as OperandProperty; return o != null && o.PropertyName == PropertyName; }
        public override int GetHashCode() { return Hash("P", PropertyName); }
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue() { }
        public OperandValue(object value) { Value = value; }
        public object Value { get; set; }
        public override string ToString() { return FormatValue(Value); }
        public override bool Equals(object obj)
        {
            var o = obj as OperandValue;
            return o != null && (o is OperandParameter) == (this is OperandParameter) && Equals(o.Value, Value);
        }
        public override int GetHashCode() { return Hash("V", Value); }
    }

    public class ConstantValue : OperandValue
    {
        public ConstantValue() { }
        public ConstantValue(object value) : base(value) { }
    }

    public class OperandParameter : OperandValue
    {
        public OperandParameter() { }
        public OperandParameter(string parameterName) { ParameterName = parameterName; }
        public OperandParameter(string parameterName, object value) : base(value) { ParameterName = parameterName; }
        public string ParameterName { get; set; }
        public override string ToString() { return "?" + ParameterName; }
        public override bool Equals(object obj) { return base.Equals(obj) && ((OperandParameter)obj).ParameterName == ParameterName; }
        public override int GetHashCode() { return Hash(base.GetHashCode(), ParameterName); }
    }

    public class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator() { }
        public BinaryOperator(string propertyName, object value) : this(propertyName, value, BinaryOperatorType.Equal) { }
        public BinaryOperator(string propertyName, object value, BinaryOperatorType type)
            : this(new OperandProperty(propertyName), value as CriteriaOperator ?? new OperandValue(value), type) { }
        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type)
        {
            LeftOperand = leftOperand; RightOperand = rightOperand; OperatorType = type;
        }
        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperator RightOperand { get; set; }
        public BinaryOperatorType OperatorType { get; set; }

        internal override int Precedence
        {
            get
            {
                switch (OperatorType)
                {
                    case BinaryOperatorType.BitwiseAnd: case BinaryOperatorType.BitwiseOr: case BinaryOperatorType.BitwiseXor: return PBitwise;
                    case BinaryOperatorType.Plus: case BinaryOperatorType.Minus: return PAdd;
                    case BinaryOperatorType.Multiply: case BinaryOperatorType.Divide: case BinaryOperatorType.Modulo: return PMul;
                    default: return PCompare;
                }
            }
        }

        internal static readonly string[] Symbols = { "=", "<>", ">", "<", "<=", ">=", "Like", "&", "|", "^", "/", "%", "*", "+", "-" };

        public override string ToString()
        {
            return Wrap(LeftOperand, Precedence) + " " + Symbols[(int)OperatorType] + " " + Wrap(RightOperand, Precedence + 1);
        }
        public override bool Equals(object obj)
        {
            var o = obj as BinaryOperator;
            return o != null && o.OperatorType == OperatorType && Equals(o.LeftOperand, LeftOperand) && Equals(o.RightOperand, RightOperand);
        }
        public override int GetHashCode() { return Hash("B", OperatorType, LeftOperand, RightOperand); }
    }

    public class GroupOperator : CriteriaOperator
    {
        public GroupOperator() { Operands = new List<CriteriaOperator>(); }
        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands) : this(type, (IEnumerable<CriteriaOperator>)operands) { }
        public GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = type;
            Operands = new List<CriteriaOperator>(operands ?? Enumerable.Empty<CriteriaOperator>());
        }
        public GroupOperatorType OperatorType { get; set; }
        public List<CriteriaOperator> Operands { get; private set; }
        internal override int Precedence { get { return OperatorType == GroupOperatorType.And ? PAnd : POr; } }

        public override string ToString()
        {
            return string.Join(OperatorType == GroupOperatorType.And ? " And " : " Or ",
                Operands.Where(o => !ReferenceEquals(o, null)).Select(o => Wrap(o, Precedence + 1)));
        }
        public override bool Equals(object obj)
        {
            var o = obj as GroupOperator;
            return o != null && o.OperatorType == OperatorType && ListEquals(o.Operands, Operands);
        }
        public override int GetHashCode() { return Hash("G", OperatorType, HashList(Operands)); }
    }

    public class UnaryOperator : CriteriaOperator
    {
        public UnaryOperator() { }
        public UnaryOperator(UnaryOperatorType operatorType, CriteriaOperator operand) { OperatorType = operatorType; Operand = operand; }
        public UnaryOperator(UnaryOperatorType operatorType, string propertyName) : this(operatorType, new OperandProperty(propertyName)) { }
        public CriteriaOperator Operand { get; set; }
        public UnaryOperatorType OperatorType { get; set; }
        internal override int Precedence
        {
            get { return OperatorType == UnaryOperatorType.Not ? PNot : OperatorType == UnaryOperatorType.IsNull ? PPrimary : PUnary; }
        }

        public override string ToString()
        {
            switch (OperatorType)
            {
                case UnaryOperatorType.Not: return "Not " + Wrap(Operand, PNot);
                case UnaryOperatorType.IsNull: return "IsNull(" + Wrap(Operand, POr) + ")";
            }
            string sign = OperatorType == UnaryOperatorType.Minus ? "-" : OperatorType == UnaryOperatorType.Plus ? "+" : "~";
            return sign + (Operand is OperandValue ? "(" + Operand + ")" : Wrap(Operand, PUnary));
        }
        public override bool Equals(object obj)
        {
            var o = obj as UnaryOperator;
            return o != null && o.OperatorType == OperatorType && Equals(o.Operand, Operand);
        }
        public override int GetHashCode() { return Hash("U", OperatorType, Operand); }
    }

    public class InOperator : CriteriaOperator
    {
        public InOperator() { Operands = new List<CriteriaOperator>(); }
        public InOperator(string propertyName, IEnumerable values)
        {
            LeftOperand = new OperandProperty(propertyName);
            Operands = new List<CriteriaOperator>();
            foreach (var v in values) Operands.Add(v as CriteriaOperator ?? new OperandValue(v));
        }
        public InOperator(CriteriaOperator leftOperand, params CriteriaOperator[] operands)
        {
            LeftOperand = leftOperand;
            Operands = new List<CriteriaOperator>(operands ?? new CriteriaOperator[0]);
        }
        public CriteriaOperator LeftOperand { get; set; }
        public List<CriteriaOperator> Operands { get; private set; }
        internal override int Precedence { get { return PCompare; } }

        public override string ToString() { return Wrap(LeftOperand, PBitwise) + " In (" + Join(Operands) + ")"; }
        public override bool Equals(object obj)
        {
            var o = obj as InOperator;
            return o != null && Equals(o.LeftOperand, LeftOperand) && ListEquals(o.Operands, Operands);
        }
        public override int GetHashCode() { return Hash("I", LeftOperand, HashList(Operands)); }
    }

    public class BetweenOperator : CriteriaOperator
    {
        public BetweenOperator() { }
        public BetweenOperator(string propertyName, object beginValue, object endValue)
            : this(new OperandProperty(propertyName), beginValue as CriteriaOperator ?? new OperandValue(beginValue),
                   endValue as CriteriaOperator ?? new OperandValue(endValue)) { }
        public BetweenOperator(CriteriaOperator testExpression, CriteriaOperator beginExpression, CriteriaOperator endExpression)
        {
            TestExpression = testExpression; BeginExpression = beginExpression; EndExpression = endExpression;
        }
        public CriteriaOperator TestExpression { get; set; }
        public CriteriaOperator BeginExpression { get; set; }
        public CriteriaOperator EndExpression { get; set; }
        internal override int Precedence { get { return PCompare; } }

        public override string ToString()
        {
            return Wrap(TestExpression, PBitwise) + " Between(" + Wrap(BeginExpression, POr) + ", " + Wrap(EndExpression, POr) + ")";
        }
        public override bool Equals(object obj)
        {
            var o = obj as BetweenOperator;
            return o != null && Equals(o.TestExpression, TestExpression) && Equals(o.BeginExpression, BeginExpression) && Equals(o.EndExpression, EndExpression);
        }
        public override int GetHashCode() { return Hash("Bt", TestExpression, BeginExpression, EndExpression); }
    }

    public class FunctionOperator : CriteriaOperator
    {
        public FunctionOperator() { Operands = new List<CriteriaOperator>(); }
        public FunctionOperator(FunctionOperatorType operatorType, params CriteriaOperator[] operands) : this(operatorType, (IEnumerable<CriteriaOperator>)operands) { }
        public FunctionOperator(FunctionOperatorType operatorType, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = operatorType;
            Operands = new List<CriteriaOperator>(operands ?? Enumerable.Empty<CriteriaOperator>());
        }
        public FunctionOperatorType OperatorType { get; set; }
        public List<CriteriaOperator> Operands { get; private set; }

        public override string ToString() { return OperatorType + "(" + Join(Operands) + ")"; }
        public override bool Equals(object obj)
        {
            var o = obj as FunctionOperator;
            return o != null && o.OperatorType == OperatorType && ListEquals(o.Operands, Operands);
        }
        public override int GetHashCode() { return Hash("F", OperatorType, HashList(Operands)); }
    }

    public class AggregateOperand : CriteriaOperator
    {
        public AggregateOperand() { }
        public AggregateOperand(OperandProperty collectionProperty, CriteriaOperator aggregatedExpression, Aggregate type, CriteriaOperator condition)
        {
            CollectionProperty = collectionProperty; AggregatedExpression = aggregatedExpression; AggregateType = type; Condition = condition;
        }
        public OperandProperty CollectionProperty { get; set; }
        public CriteriaOperator AggregatedExpression { get; set; }
        public Aggregate AggregateType { get; set; }
        public CriteriaOperator Condition { get; set; }

        internal static string Format(string head, CriteriaOperator condition, Aggregate type, CriteriaOperator expression, bool join)
        {
            string s = head + (ReferenceEquals(condition, null) ? "" : "[" + condition + "]");
            if (type == Aggregate.Exists && ReferenceEquals(expression, null) && (join || !ReferenceEquals(condition, null))) return s;
            string call = type + "(" + (ReferenceEquals(expression, null) ? "" : expression.ToString()) + ")";
            return head.Length == 0 ? call : s + "." + call;
        }
        public override string ToString()
        {
            return Format(ReferenceEquals(CollectionProperty, null) ? "" : CollectionProperty.ToString(), ReferenceEquals(CollectionProperty, null) ? null : Condition, AggregateType, AggregatedExpression, false);
        }
        public override bool Equals(object obj)
        {
            var o = obj as AggregateOperand;
            return o != null && o.AggregateType == AggregateType && Equals(o.CollectionProperty, CollectionProperty)
                && Equals(o.AggregatedExpression, AggregatedExpression) && Equals(o.Condition, Condition);
        }
        public override int GetHashCode() { return Hash("A", AggregateType, CollectionProperty, AggregatedExpression, Condition); }
    }

    public class JoinOperand : CriteriaOperator
    {
        public JoinOperand() { }
        public JoinOperand(string joinTypeName, CriteriaOperator condition, Aggregate type, CriteriaOperator aggregatedExpression)
        {
            JoinTypeName = joinTypeName; Condition = condition; AggregateType = type; AggregatedExpression = aggregatedExpression;
        }
        public string JoinTypeName { get; set; }
        public CriteriaOperator Condition { get; set; }
        public Aggregate AggregateType { get; set; }
        public CriteriaOperator AggregatedExpression { get; set; }

        public override string ToString() { return AggregateOperand.Format("[<" + JoinTypeName + ">]", Condition, AggregateType, AggregatedExpression, true); }
        public override bool Equals(object obj)
        {
            var o = obj as JoinOperand;
            return o != null && o.JoinTypeName == JoinTypeName && o.AggregateType == AggregateType
                && Equals(o.Condition, Condition) && Equals(o.AggregatedExpression, AggregatedExpression);
        }
        public override int GetHashCode() { return Hash("J", JoinTypeName, AggregateType, Condition, AggregatedExpression); }
    }
}
