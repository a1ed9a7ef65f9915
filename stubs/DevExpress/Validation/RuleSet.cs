// Stand-in for the XAF rule set (Validator.RuleSet), its results and ValidationException: written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DevExpress.Persistent.Validation
{
    public class CustomNeedToValidateRuleEventArgs : EventArgs
    {
        public CustomNeedToValidateRuleEventArgs(IRule rule, object target, ContextIdentifiers contexts)
        {
            Rule = rule; Target = target; ContextIDs = contexts; NeedToValidateRule = true;
        }
        public IRule Rule { get; private set; }
        public object Target { get; private set; }
        public ContextIdentifiers ContextIDs { get; private set; }
        public bool NeedToValidateRule { get; set; }
        public bool Handled { get; set; }
    }

    public class NeedToValidateObjectEventArgs : EventArgs { }

    public class RuleSetValidationResultItem
    {
        public RuleSetValidationResultItem(RuleValidationResult ruleResult) { RuleResult = ruleResult; }
        public RuleValidationResult RuleResult { get; private set; }
        public IRule Rule { get { return RuleResult.Rule; } }
        public object Target { get { return RuleResult.Target; } }
        public ValidationState State { get { return RuleResult.State; } }
        public string ErrorMessage { get { return RuleResult.ErrorMessage; } }
    }

    public class RuleSetValidationResult
    {
        public RuleSetValidationResult() { Results = new List<RuleSetValidationResultItem>(); }
        public List<RuleSetValidationResultItem> Results { get; private set; }
        public ValidationState State { get { return Results.Any(r => r.State == ValidationState.Invalid) ? ValidationState.Invalid : ValidationState.Valid; } }
        public IEnumerable<RuleSetValidationResultItem> BrokenRules { get { return Results.Where(r => r.State == ValidationState.Invalid); } }
        public string ErrorMessage { get { return string.Join(Environment.NewLine, BrokenRules.Select(r => r.ErrorMessage)); } }
    }

    public class ValidationException : Exception
    {
        public ValidationException(RuleSetValidationResult result) : this(result.ErrorMessage, result) { }
        public ValidationException(string message, RuleSetValidationResult result) : base(message) { Result = result; }
        public RuleSetValidationResult Result { get; private set; }
    }

    public partial class RuleSet
    {
        public static event EventHandler<CustomNeedToValidateRuleEventArgs> CustomNeedToValidateRule;
        // The objects being validated together (RuleUniqueValue compares with them too).
        [ThreadStatic] internal static IList<object> CurrentTargets;

        readonly List<IRule> registeredRules = new List<IRule>();
        readonly Dictionary<Type, List<IRule>> declaredRules = new Dictionary<Type, List<IRule>>();

        // Code rules (RuleBase<T> classes) registered by the modules.
        public IList<IRule> RegisteredRules { get { return registeredRules; } }

        public IEnumerable<IRule> GetRules(Type targetType)
        {
            var chain = new List<Type>();
            for (var t = targetType; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            return chain.SelectMany(DeclaredRules)
                .Concat(registeredRules.Where(r => r.Properties.TargetType != null && r.Properties.TargetType.IsAssignableFrom(targetType)));
        }

        List<IRule> DeclaredRules(Type type)
        {
            lock (declaredRules)
            {
                List<IRule> rules;
                if (declaredRules.TryGetValue(type, out rules)) return rules;
                rules = new List<IRule>();
                var ids = new HashSet<string>();
                Action<MemberInfo, string> add = (member, memberName) =>
                {
                    foreach (RuleBaseAttribute a in member.GetCustomAttributes(typeof(RuleBaseAttribute), false))
                    {
                        string gid = a.GetType().Name.Replace("Attribute", "") + "_" + type.Name + (memberName == null ? "" : "_" + memberName);
                        for (int i = 2; ids.Contains(gid); i++) gid = gid.Split('#')[0] + "#" + i;
                        var rule = a.CreateRule(type, member is Type ? null : member, gid);
                        ids.Add(rule.Id);
                        rules.Add(rule);
                    }
                };
                add(type, null);
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (var p in type.GetProperties(flags)) add(p, p.Name);
                declaredRules[type] = rules;
                return rules;
            }
        }

        public RuleSetValidationResult ValidateTarget(object target, ContextIdentifiers contexts)
        {
            return ValidateAllTargets(new[] { target }, contexts);
        }

        public RuleSetValidationResult ValidateAllTargets(IEnumerable targets, ContextIdentifiers contexts)
        {
            var result = new RuleSetValidationResult();
            var list = targets.Cast<object>().Where(t => t != null).ToList();
            var saved = CurrentTargets;
            CurrentTargets = list;
            try
            {
                foreach (var target in list)
                    foreach (var rule in GetRules(target.GetType()).ToList())
                    {
                        if (!contexts.Intersects(rule.Properties.TargetContextIDs)) continue;
                        var e = new CustomNeedToValidateRuleEventArgs(rule, target, contexts);
                        var handler = CustomNeedToValidateRule;
                        if (handler != null) handler(this, e);
                        if (e.Handled && !e.NeedToValidateRule) continue;
                        result.Results.Add(new RuleSetValidationResultItem(rule.Validate(target)));
                    }
            }
            finally { CurrentTargets = saved; }
            return result;
        }

        // Validates and throws ValidationException when a rule is broken.
        public RuleSetValidationResult Validate(object target, ContextIdentifiers contexts)
        {
            return ThrowIfInvalid(ValidateTarget(target, contexts));
        }

        public RuleSetValidationResult ValidateAll(IEnumerable targets, ContextIdentifiers contexts)
        {
            return ThrowIfInvalid(ValidateAllTargets(targets, contexts));
        }

        static RuleSetValidationResult ThrowIfInvalid(RuleSetValidationResult result)
        {
            if (result.State == ValidationState.Invalid) throw new ValidationException(result);
            return result;
        }
    }

    public static class Validator
    {
        static readonly RuleSet ruleSet = new RuleSet();
        public static RuleSet RuleSet { get { return ruleSet; } }
    }
}
