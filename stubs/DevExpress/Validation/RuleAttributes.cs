// Stand-in for the XAF validation rule attributes: written from the callers in BeltaTia.
using System;
using System.Reflection;

namespace DevExpress.Persistent.Validation
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CodeRuleAttribute : Attribute { }

    public abstract class RuleBaseAttribute : Attribute
    {
        protected RuleBaseAttribute(string id, string contexts) { Id = id; TargetContextIDs = contexts; }
        public string Id { get; set; }
        public string TargetContextIDs { get; set; }
        public string CustomMessageTemplate { get; set; }
        public string TargetCriteria { get; set; }

        // member == null for a class-level rule.
        internal abstract IRule CreateRule(Type targetType, MemberInfo member, string generatedId);

        protected RuleBaseProperties MakeProperties(Type targetType, MemberInfo member, string generatedId)
        {
            var p = new RuleBaseProperties
            {
                Id = string.IsNullOrEmpty(Id) ? generatedId : Id,
                TargetType = targetType,
                TargetContextIDs = TargetContextIDs,
                CustomMessageTemplate = CustomMessageTemplate,
                TargetCriteria = TargetCriteria,
                TargetPropertyName = member != null ? member.Name : null,
            };
            return p;
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class RuleRequiredFieldAttribute : RuleBaseAttribute
    {
        public RuleRequiredFieldAttribute() : this(null, DefaultContexts.Save) { }
        public RuleRequiredFieldAttribute(DefaultContexts context) : this(null, context) { }
        public RuleRequiredFieldAttribute(string id, DefaultContexts context) : base(id, context.ToString()) { }
        public RuleRequiredFieldAttribute(string id, string contexts) : base(id, contexts) { }
        internal override IRule CreateRule(Type t, MemberInfo m, string gid) { return new RuleRequiredField(MakeProperties(t, m, gid)); }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class RuleUniqueValueAttribute : RuleBaseAttribute
    {
        public RuleUniqueValueAttribute(DefaultContexts context) : this(null, context) { }
        public RuleUniqueValueAttribute(string id, DefaultContexts context) : base(id, context.ToString()) { }
        internal override IRule CreateRule(Type t, MemberInfo m, string gid) { return new RuleUniqueValue(MakeProperties(t, m, gid)); }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class RuleRegularExpressionAttribute : RuleBaseAttribute
    {
        public RuleRegularExpressionAttribute(string id, DefaultContexts context, string pattern) : base(id, context.ToString()) { Pattern = pattern; }
        public string Pattern { get; private set; }
        public bool InvertResult { get; set; }
        internal override IRule CreateRule(Type t, MemberInfo m, string gid)
        {
            var p = MakeProperties(t, m, gid);
            p.InvertResult = InvertResult;
            return new RuleRegularExpression(p, Pattern);
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class RuleFromBoolPropertyAttribute : RuleBaseAttribute
    {
        public RuleFromBoolPropertyAttribute(string id, DefaultContexts context, string messageTemplate) : base(id, context.ToString()) { MessageTemplate = messageTemplate; }
        public string MessageTemplate { get; private set; }
        public string UsedProperties { get; set; }
        public bool InvertResult { get; set; }
        internal override IRule CreateRule(Type t, MemberInfo m, string gid)
        {
            var p = MakeProperties(t, m, gid);
            p.InvertResult = InvertResult;
            return new RuleFromBoolProperty(p, MessageTemplate, UsedProperties);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RuleCriteriaAttribute : RuleBaseAttribute
    {
        public RuleCriteriaAttribute(string id, DefaultContexts context, string criteria) : base(id, context.ToString()) { Criteria = criteria; }
        public string Criteria { get; private set; }
        internal override IRule CreateRule(Type t, MemberInfo m, string gid) { return new RuleCriteria(MakeProperties(t, m, gid), Criteria); }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RuleCombinationOfPropertiesIsUniqueAttribute : RuleBaseAttribute
    {
        public RuleCombinationOfPropertiesIsUniqueAttribute(DefaultContexts context, string targetProperties) : base(null, context.ToString()) { TargetProperties = targetProperties; }
        public string TargetProperties { get; private set; }
        public string MessageTemplateCombinationOfPropertiesMustBeUnique { get; set; }
        internal override IRule CreateRule(Type t, MemberInfo m, string gid)
        {
            var p = MakeProperties(t, m, gid);
            if (string.IsNullOrEmpty(p.CustomMessageTemplate)) p.CustomMessageTemplate = MessageTemplateCombinationOfPropertiesMustBeUnique;
            return new RuleCombinationOfPropertiesIsUnique(p, TargetProperties);
        }
    }
}
