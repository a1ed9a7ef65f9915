// Stand-in for the DevExpress criteria text parser: written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DevExpress.Data.Filtering
{
    internal class CriteriaParser
    {
        enum Kind { End, Ident, Name, Value, Param, Sym }
        class Token { public Kind Kind; public string Text; public object Value; public int Pos; }

        static readonly string[] Keywords = { "and", "or", "not", "like", "in", "between", "is" };
        static readonly string[] Symbols2 = { "==", "<>", "!=", "<=", ">=", "&&", "||" };
        const string Symbols1 = "()[],.+-*/%=<>!~&|^";

        readonly string src;
        readonly object[] args;
        readonly List<Token> toks;
        int p, argIndex;

        public CriteriaParser(string text, object[] parameters)
        {
            src = text;
            args = parameters ?? new object[0];
            toks = Tokenize();
        }

        CriteriaParserException Error(string message, int pos)
        {
            return new CriteriaParserException(message + " at position " + pos + " in criteria: " + src);
        }

        static bool IdentStart(char c) { return char.IsLetter(c) || c == '_' || c == '@'; }
        static bool IdentPart(char c) { return char.IsLetterOrDigit(c) || c == '_'; }
        static bool IsKeyword(string s) { return Keywords.Any(k => string.Equals(k, s, StringComparison.OrdinalIgnoreCase)); }

        List<Token> Tokenize()
        {
            var list = new List<Token>();
            int i = 0, n = src.Length;
            var inv = CultureInfo.InvariantCulture;
            while (true)
            {
                while (i < n && char.IsWhiteSpace(src[i])) i++;
                var t = new Token { Pos = i };
                list.Add(t);
                if (i >= n) { t.Kind = Kind.End; return list; }
                char c = src[i];
                Token prev = list.Count > 1 ? list[list.Count - 2] : null;
                if (c == '\'')
                {
                    var sb = new System.Text.StringBuilder();
                    for (i++; ; i++)
                    {
                        if (i >= n) throw Error("Unterminated string", t.Pos);
                        if (src[i] == '\'') { if (i + 1 < n && src[i + 1] == '\'') { sb.Append('\''); i++; } else { i++; break; } }
                        else sb.Append(src[i]);
                    }
                    t.Kind = Kind.Value; t.Value = sb.ToString();
                }
                else if (char.IsDigit(c))
                {
                    int s = i; bool frac = false;
                    while (i < n && char.IsDigit(src[i])) i++;
                    if (i + 1 < n && src[i] == '.' && char.IsDigit(src[i + 1])) { frac = true; i++; while (i < n && char.IsDigit(src[i])) i++; }
                    if (i + 1 < n && (src[i] == 'e' || src[i] == 'E') && (char.IsDigit(src[i + 1]) || (i + 2 < n && (src[i + 1] == '-' || src[i + 1] == '+') && char.IsDigit(src[i + 2]))))
                    {
                        frac = true; i += 2;
                        while (i < n && char.IsDigit(src[i])) i++;
                    }
                    string num = src.Substring(s, i - s);
                    char suf = i < n && !(i + 1 < n && IdentPart(src[i + 1])) ? char.ToLowerInvariant(src[i]) : '\0';
                    t.Kind = Kind.Value;
                    if (suf == 'm') { i++; t.Value = decimal.Parse(num, NumberStyles.Float, inv); }
                    else if (suf == 'l' && !frac) { i++; t.Value = long.Parse(num, inv); }
                    else if (suf == 'f') { i++; t.Value = float.Parse(num, NumberStyles.Float, inv); }
                    else if (suf == 'd') { i++; t.Value = double.Parse(num, NumberStyles.Float, inv); }
                    else if (frac) t.Value = double.Parse(num, NumberStyles.Float, inv);
                    else
                    {
                        int iv; long lv;
                        if (int.TryParse(num, NumberStyles.None, inv, out iv)) t.Value = iv;
                        else if (long.TryParse(num, NumberStyles.None, inv, out lv)) t.Value = lv;
                        else t.Value = decimal.Parse(num, inv);
                    }
                    if (i < n && IdentPart(src[i])) throw Error("Invalid number", t.Pos);
                }
                else if (IdentStart(c) || (c == '^' && i + 1 < n && src[i + 1] == '.'))
                {
                    int s = i;
                    while (true)
                    {
                        while (i + 1 < n && src[i] == '^' && src[i + 1] == '.') i += 2;
                        if (i >= n || !IdentStart(src[i])) throw Error("Identifier expected", i);
                        for (i++; i < n && IdentPart(src[i]); i++) { }
                        if (i + 1 < n && src[i] == '.' && IdentStart(src[i + 1])) { i++; continue; }
                        break;
                    }
                    t.Kind = Kind.Ident; t.Text = src.Substring(s, i - s);
                }
                else if (c == '[' && !(prev != null && ((prev.Kind == Kind.Ident && !IsKeyword(prev.Text)) || prev.Kind == Kind.Name || (prev.Kind == Kind.Sym && prev.Text == "]"))))
                {
                    int e = src.IndexOf(']', i);
                    if (e < 0) throw Error("Unterminated '['", i);
                    t.Kind = Kind.Name; t.Text = src.Substring(i + 1, e - i - 1).Trim();
                    i = e + 1;
                }
                else if (c == '#' || c == '{')
                {
                    int e = src.IndexOf(c == '#' ? '#' : '}', i + 1);
                    if (e < 0) throw Error("Unterminated literal", i);
                    string body = src.Substring(i + 1, e - i - 1);
                    t.Kind = Kind.Value;
                    try { t.Value = c == '#' ? (object)DateTime.Parse(body, inv) : Guid.Parse(body); }
                    catch (FormatException) { throw Error("Invalid literal '" + body + "'", i); }
                    i = e + 1;
                }
                else if (c == '?')
                {
                    int s = ++i;
                    while (i < n && IdentPart(src[i])) i++;
                    t.Kind = Kind.Param; t.Text = i > s ? src.Substring(s, i - s) : null;
                }
                else
                {
                    string two = i + 1 < n ? src.Substring(i, 2) : null;
                    t.Kind = Kind.Sym;
                    if (two != null && Symbols2.Contains(two)) { t.Text = two; i += 2; }
                    else if (Symbols1.IndexOf(c) >= 0) { t.Text = c.ToString(); i++; }
                    else throw Error("Unexpected character '" + c + "'", i);
                }
            }
        }

        Token Cur { get { return toks[p]; } }
        bool IsSym(string s) { return Cur.Kind == Kind.Sym && Cur.Text == s; }
        bool IsKw(string k) { return Cur.Kind == Kind.Ident && string.Equals(Cur.Text, k, StringComparison.OrdinalIgnoreCase); }
        bool Accept(string s) { if (!IsSym(s)) return false; p++; return true; }
        void Expect(string s) { if (!Accept(s)) throw Error("'" + s + "' expected", Cur.Pos); }

        public CriteriaOperator ParseAll()
        {
            var r = ParseOr();
            if (Cur.Kind != Kind.End) throw Error("Unexpected '" + (Cur.Text ?? Convert.ToString(Cur.Value)) + "'", Cur.Pos);
            return r;
        }

        CriteriaOperator ParseOr()
        {
            var list = new List<CriteriaOperator> { ParseAnd() };
            while (IsKw("or") || IsSym("||")) { p++; list.Add(ParseAnd()); }
            return list.Count == 1 ? list[0] : new GroupOperator(GroupOperatorType.Or, list);
        }

        CriteriaOperator ParseAnd()
        {
            var list = new List<CriteriaOperator> { ParseNot() };
            while (IsKw("and") || IsSym("&&")) { p++; list.Add(ParseNot()); }
            return list.Count == 1 ? list[0] : new GroupOperator(GroupOperatorType.And, list);
        }

        CriteriaOperator ParseNot()
        {
            if (IsKw("not") || IsSym("!")) { p++; return new UnaryOperator(UnaryOperatorType.Not, ParseNot()); }
            return ParseComparison();
        }

        static readonly Dictionary<string, BinaryOperatorType> Comparisons = new Dictionary<string, BinaryOperatorType>
        {
            { "=", BinaryOperatorType.Equal }, { "==", BinaryOperatorType.Equal }, { "<>", BinaryOperatorType.NotEqual }, { "!=", BinaryOperatorType.NotEqual },
            { "<", BinaryOperatorType.Less }, { ">", BinaryOperatorType.Greater }, { "<=", BinaryOperatorType.LessOrEqual }, { ">=", BinaryOperatorType.GreaterOrEqual },
        };

        CriteriaOperator ParseComparison()
        {
            var left = ParseBinary(0);
            while (true)
            {
                BinaryOperatorType bt;
                if (Cur.Kind == Kind.Sym && Comparisons.TryGetValue(Cur.Text, out bt)) { p++; left = new BinaryOperator(left, ParseBinary(0), bt); continue; }
                int save = p;
                bool negate = false;
                if (IsKw("not")) { negate = true; p++; }
                CriteriaOperator r;
                if (IsKw("like")) { p++; r = new BinaryOperator(left, ParseBinary(0), BinaryOperatorType.Like); }
                else if (IsKw("in"))
                {
                    p++;
                    Expect("(");
                    var items = new List<CriteriaOperator>();
                    if (!IsSym(")")) do items.Add(ParseOr()); while (Accept(","));
                    Expect(")");
                    r = new InOperator(left, items.ToArray());
                }
                else if (IsKw("between"))
                {
                    p++;
                    Expect("(");
                    var b = ParseOr(); Expect(",");
                    var e = ParseOr(); Expect(")");
                    r = new BetweenOperator(left, b, e);
                }
                else if (!negate && IsKw("is"))
                {
                    p++;
                    if (IsKw("not")) { negate = true; p++; }
                    if (!IsKw("null")) throw Error("'null' expected", Cur.Pos);
                    p++;
                    r = new UnaryOperator(UnaryOperatorType.IsNull, left);
                }
                else { p = save; return left; }
                left = negate ? new UnaryOperator(UnaryOperatorType.Not, r) : r;
            }
        }

        static readonly string[][] BinaryLevels = { new[] { "&", "|", "^" }, new[] { "+", "-" }, new[] { "*", "/", "%" } };

        CriteriaOperator ParseBinary(int level)
        {
            if (level == BinaryLevels.Length) return ParseUnary();
            var left = ParseBinary(level + 1);
            while (Cur.Kind == Kind.Sym && BinaryLevels[level].Contains(Cur.Text))
            {
                var bt = (BinaryOperatorType)Array.IndexOf(BinaryOperator.Symbols, Cur.Text);
                p++;
                left = new BinaryOperator(left, ParseBinary(level + 1), bt);
            }
            return left;
        }

        CriteriaOperator ParseUnary()
        {
            if (Accept("-"))
            {
                if (Cur.Kind == Kind.Value && Cur.Value != null && !(Cur.Value is string) && Type.GetTypeCode(Cur.Value.GetType()) >= TypeCode.Int32 && Type.GetTypeCode(Cur.Value.GetType()) <= TypeCode.Decimal)
                {
                    object v = Cur.Value; p++;
                    if (v is int) return new ConstantValue(-(int)v);
                    if (v is long) return new ConstantValue(-(long)v);
                    if (v is float) return new ConstantValue(-(float)v);
                    if (v is double) return new ConstantValue(-(double)v);
                    return new ConstantValue(-(decimal)v);
                }
                return new UnaryOperator(UnaryOperatorType.Minus, ParseUnary());
            }
            if (Accept("+")) return new UnaryOperator(UnaryOperatorType.Plus, ParseUnary());
            if (Accept("~")) return new UnaryOperator(UnaryOperatorType.BitwiseNot, ParseUnary());
            return ParsePrimary();
        }

        CriteriaOperator ParsePrimary()
        {
            var t = Cur;
            switch (t.Kind)
            {
                case Kind.Value:
                    p++;
                    return new ConstantValue(t.Value);
                case Kind.Param:
                    p++;
                    if (t.Text != null) return new OperandParameter(t.Text, null);
                    object a = argIndex < args.Length ? args[argIndex] : null;
                    argIndex++;
                    return a as CriteriaOperator ?? new OperandValue(a);
                case Kind.Name:
                    p++;
                    if (t.Text.StartsWith("<") && t.Text.EndsWith(">"))
                    {
                        string type = t.Text.Substring(1, t.Text.Length - 2).Trim();
                        return AggregateSuffix(null, type, IsSym("[") ? ParseCondition() : null);
                    }
                    return CollectionPostfix(new OperandProperty(t.Text));
                case Kind.Ident:
                    p++;
                    return ParseIdent(t.Text);
                case Kind.Sym:
                    if (Accept("("))
                    {
                        var e = ParseOr();
                        Expect(")");
                        return e;
                    }
                    if (Accept("<"))
                    {
                        if (Cur.Kind != Kind.Ident) throw Error("Type name expected", Cur.Pos);
                        string type = Cur.Text; p++;
                        Expect(">");
                        if (Cur.Kind != Kind.Ident) throw Error("Property name expected", Cur.Pos);
                        string name = Cur.Text; p++;
                        return ParseIdent("<" + type + ">" + name);
                    }
                    break;
            }
            throw Error(t.Kind == Kind.End ? "Unexpected end" : "Unexpected '" + t.Text + "'", t.Pos);
        }

        static bool TryAggregate(string name, out Aggregate agg)
        {
            agg = Aggregate.Exists;
            return name != null && Enum.GetNames(typeof(Aggregate)).Any(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase))
                && Enum.TryParse(name, true, out agg);
        }

        static int LastDot(string path)
        {
            int start = 0, depth = 0, dot = -1;
            while (path.IndexOf("^.", start, StringComparison.Ordinal) == start) start += 2;
            for (int i = start; i < path.Length; i++)
            {
                if (path[i] == '<') depth++;
                else if (path[i] == '>') depth--;
                else if (path[i] == '.' && depth == 0) dot = i;
            }
            return dot;
        }

        CriteriaOperator ParseIdent(string text)
        {
            if (string.Equals(text, "true", StringComparison.OrdinalIgnoreCase)) return new ConstantValue(true);
            if (string.Equals(text, "false", StringComparison.OrdinalIgnoreCase)) return new ConstantValue(false);
            if (string.Equals(text, "null", StringComparison.OrdinalIgnoreCase)) return new ConstantValue(null);
            int dot = LastDot(text);
            Aggregate agg;
            if (IsSym("("))
            {
                int pos = Cur.Pos;
                var a = ParseArgs();
                if (dot > 0)
                {
                    if (!TryAggregate(text.Substring(dot + 1), out agg)) throw Error("Unknown aggregate '" + text + "'", pos);
                    return MakeAggregate(new OperandProperty(text.Substring(0, dot)), null, agg, a, null, pos);
                }
                if (string.Equals(text, "IsNull", StringComparison.OrdinalIgnoreCase) && a.Count == 1)
                    return new UnaryOperator(UnaryOperatorType.IsNull, a[0]);
                if (string.Equals(text, "Custom", StringComparison.OrdinalIgnoreCase))
                {
                    var name = a.Count > 0 ? a[0] as OperandValue : null;
                    if (name == null || !(name.Value is string)) throw Error("Custom function name expected", pos);
                    a[0] = new ConstantValue(name.Value);
                    return new FunctionOperator(FunctionOperatorType.Custom, a);
                }
                if (TryAggregate(text, out agg)) return MakeAggregate(null, null, agg, a, null, pos);
                FunctionOperatorType ft;
                if (Enum.GetNames(typeof(FunctionOperatorType)).Any(x => string.Equals(x, text, StringComparison.OrdinalIgnoreCase))
                    && Enum.TryParse(text, true, out ft) && ft != FunctionOperatorType.None && ft != FunctionOperatorType.Custom)
                    return new FunctionOperator(ft, a);
                a.Insert(0, new ConstantValue(text));
                return new FunctionOperator(FunctionOperatorType.Custom, a);
            }
            if (dot > 0 && string.Equals(text.Substring(dot + 1), "Count", StringComparison.OrdinalIgnoreCase))
                return new AggregateOperand(new OperandProperty(text.Substring(0, dot)), null, Aggregate.Count, null);
            return CollectionPostfix(new OperandProperty(text));
        }

        List<CriteriaOperator> ParseArgs()
        {
            Expect("(");
            var list = new List<CriteriaOperator>();
            if (!IsSym(")")) do list.Add(ParseOr()); while (Accept(","));
            Expect(")");
            return list;
        }

        CriteriaOperator ParseCondition()
        {
            Expect("[");
            var c = IsSym("]") ? null : ParseOr();
            Expect("]");
            return c;
        }

        CriteriaOperator CollectionPostfix(OperandProperty prop)
        {
            Aggregate agg;
            if (IsSym("[")) return AggregateSuffix(prop, null, ParseCondition());
            if (IsSym(".") && toks[p + 1].Kind == Kind.Ident && TryAggregate(toks[p + 1].Text, out agg)) return AggregateSuffix(prop, null, null);
            return prop;
        }

        CriteriaOperator AggregateSuffix(OperandProperty collection, string joinType, CriteriaOperator condition)
        {
            Aggregate agg = Aggregate.Exists;
            var a = new List<CriteriaOperator>();
            int pos = Cur.Pos;
            if (IsSym(".") && toks[p + 1].Kind == Kind.Ident && TryAggregate(toks[p + 1].Text, out agg))
            {
                p += 2;
                if (IsSym("(")) a = ParseArgs();
            }
            return MakeAggregate(collection, joinType, agg, a, condition, pos);
        }

        CriteriaOperator MakeAggregate(OperandProperty collection, string joinType, Aggregate agg, List<CriteriaOperator> a, CriteriaOperator condition, int pos)
        {
            if (a.Count > 1) throw Error("Aggregate " + agg + " takes at most one argument", pos);
            var expr = a.Count == 1 ? a[0] : null;
            if (joinType != null) return new JoinOperand(joinType, condition, agg, expr);
            return new AggregateOperand(collection, expr, agg, condition);
        }
    }
}
