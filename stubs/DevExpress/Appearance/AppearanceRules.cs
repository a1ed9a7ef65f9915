// Stand-in for XAF conditional appearance rules ([Appearance], rule collection and evaluation): written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.ExpressApp.Editors;

namespace DevExpress.ExpressApp.ConditionalAppearance
{
    public enum AppearanceItemType { ViewItem, Action, LayoutItem }

    public interface IAppearanceRuleProperties
    {
        string Id { get; }
        Type DeclaringType { get; }
        string TargetItems { get; set; }
        string Criteria { get; set; }
        string AppearanceItemType { get; set; }
        string Context { get; set; }
        int Priority { get; set; }
        ViewItemVisibility? Visibility { get; set; }
        bool? Enabled { get; set; }
        Color? FontColor { get; set; }
        Color? BackColor { get; set; }
    }

    public interface IAppearanceBase
    {
        bool? Enabled { get; set; }
        ViewItemVisibility? Visibility { get; set; }
        Color? FontColor { get; set; }
        Color? BackColor { get; set; }
    }

    public interface IAppearanceVisibility { ViewItemVisibility Visibility { get; set; } }

    public interface IAppearanceEnabled { bool Enabled { get; set; } }

    // Null = the rules leave that aspect as it is by default (visible, enabled, default colours).
    public class AppearanceObject : IAppearanceBase
    {
        public bool? Enabled { get; set; }
        public ViewItemVisibility? Visibility { get; set; }
        public Color? FontColor { get; set; }
        public Color? BackColor { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class AppearanceAttribute : Attribute
    {
        internal ViewItemVisibility? visibility; internal bool? enabled;
        public AppearanceAttribute(string id) { Id = id; AppearanceItemType = "ViewItem"; Context = "Any"; }
        public AppearanceAttribute(string id, string criteria) : this(id) { Criteria = criteria; }
        public AppearanceAttribute(string id, AppearanceItemType appearanceItemType, string criteria) : this(id, criteria) { AppearanceItemType = appearanceItemType.ToString(); }
        public string Id { get; private set; }
        public string Criteria { get; set; }
        public string TargetItems { get; set; }
        public string AppearanceItemType { get; set; }
        public string Context { get; set; }
        public int Priority { get; set; }
        public ViewItemVisibility Visibility { get { return visibility ?? ViewItemVisibility.Show; } set { visibility = value; } }
        public bool Enabled { get { return enabled ?? true; } set { enabled = value; } }
        public string FontColor { get; set; }
        public string BackColor { get; set; }
    }

    public class AppearanceRule : IAppearanceRuleProperties
    {
        public AppearanceRule(AppearanceAttribute a, Type declaringType, string memberName)
        {
            Id = a.Id; DeclaringType = declaringType;
            TargetItems = string.IsNullOrEmpty(a.TargetItems) ? memberName : a.TargetItems;
            Criteria = a.Criteria; AppearanceItemType = a.AppearanceItemType; Context = a.Context; Priority = a.Priority;
            Visibility = a.visibility; Enabled = a.enabled;
            if (!string.IsNullOrEmpty(a.FontColor)) FontColor = Color.FromName(a.FontColor);
            if (!string.IsNullOrEmpty(a.BackColor)) BackColor = Color.FromName(a.BackColor);
        }
        public string Id { get; private set; }
        public Type DeclaringType { get; private set; }
        public string TargetItems { get; set; }
        public string Criteria { get; set; }
        public string AppearanceItemType { get; set; }
        public string Context { get; set; }
        public int Priority { get; set; }
        public ViewItemVisibility? Visibility { get; set; }
        public bool? Enabled { get; set; }
        public Color? FontColor { get; set; }
        public Color? BackColor { get; set; }
    }

    public static class AppearanceRuleHelper
    {
        static readonly Dictionary<Type, List<Tuple<AppearanceAttribute, Type, string>>> declared = new Dictionary<Type, List<Tuple<AppearanceAttribute, Type, string>>>();

        // Fresh rule objects (callers may edit them) for a class, its bases and their properties.
        public static List<IAppearanceRuleProperties> CollectRules(Type objectType)
        {
            // This stub reads rules only from [Appearance] attributes on the class and its base
            // classes. XAF also collects appearance rules defined in the application model.
            var result = new List<IAppearanceRuleProperties>();
            for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                result.InsertRange(0, Declared(t).Select(d => (IAppearanceRuleProperties)new AppearanceRule(d.Item1, d.Item2, d.Item3)));
            return result;
        }

        static List<Tuple<AppearanceAttribute, Type, string>> Declared(Type t)
        {
            lock (declared)
            {
                List<Tuple<AppearanceAttribute, Type, string>> list;
                if (declared.TryGetValue(t, out list)) return list;
                list = t.GetCustomAttributes(typeof(AppearanceAttribute), false).Cast<AppearanceAttribute>()
                    .Select(a => Tuple.Create(a, t, (string)null)).ToList();
                foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    list.AddRange(p.GetCustomAttributes(typeof(AppearanceAttribute), false).Cast<AppearanceAttribute>().Select(a => Tuple.Create(a, t, p.Name)));
                declared[t] = list;
                return list;
            }
        }

        public static IEnumerable<string> Split(string list)
        {
            return (list ?? "").Split(';', ',').Select(s => s.Trim()).Where(s => s.Length > 0);
        }

        // Context: "Any", "DetailView", "ListView" or view ids.
        public static bool IsInContext(IAppearanceRuleProperties rule, string viewId, bool isDetailView, bool isListView)
        {
            var contexts = Split(rule.Context).ToList();
            return contexts.Count == 0 || contexts.Any(c => c == "Any" || (c == "DetailView" && isDetailView) || (c == "ListView" && isListView) || c == viewId);
        }

        public static bool Targets(IAppearanceRuleProperties rule, string itemType, string itemName)
        {
            string ruleType = string.IsNullOrEmpty(rule.AppearanceItemType) ? "ViewItem" : rule.AppearanceItemType;
            bool typeMatch = ruleType == itemType || (itemType == "ViewItem" && ruleType == "LayoutItem");
            return typeMatch && Split(rule.TargetItems).Any(t => t == "*" || t == itemName);
        }

        // A rule with no criteria always applies; otherwise it applies when every context object fits.
        public static bool Fits(IAppearanceRuleProperties rule, object[] contextObjects)
        {
            if (string.IsNullOrWhiteSpace(rule.Criteria)) return true;
            if (contextObjects.Length == 0) return false;
            var op = CriteriaOperator.Parse(rule.Criteria);
            return contextObjects.All(o => new ExpressionEvaluator(op) { ThisObject = o }.Fit(o));
        }

        // The combined appearance of one item: fitting rules in ascending priority, later ones win.
        public static AppearanceObject GetAppearance(IEnumerable<IAppearanceRuleProperties> rules, string itemType, string itemName, object[] contextObjects)
        {
            var result = new AppearanceObject();
            foreach (var r in rules.Where(r => Targets(r, itemType, itemName)).OrderBy(r => r.Priority).Where(r => Fits(r, contextObjects)))
            {
                if (r.Visibility.HasValue) result.Visibility = r.Visibility;
                if (r.Enabled.HasValue) result.Enabled = r.Enabled;
                if (r.FontColor.HasValue) result.FontColor = r.FontColor;
                if (r.BackColor.HasValue) result.BackColor = r.BackColor;
            }
            return result;
        }
    }
}
