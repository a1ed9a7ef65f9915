// Stand-in for the XAF validation module (module, rule registration, save-time check): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Validation;

namespace DevExpress.Persistent.Validation
{
    public partial class RuleSet
    {
        /// <summary>
        /// The object space argument is ignored and the call goes to the overload without it, so
        /// rules see only the target and contexts; XAF passes it on to rules that read data.
        /// </summary>
        public RuleSetValidationResult Validate(IObjectSpace objectSpace, object target, ContextIdentifiers contexts) { return Validate(target, contexts); }
        public RuleSetValidationResult ValidateAll(IObjectSpace objectSpace, IEnumerable targets, ContextIdentifiers contexts) { return ValidateAll(targets, contexts); }
        public RuleSetValidationResult ValidateTarget(IObjectSpace objectSpace, object target, ContextIdentifiers contexts) { return ValidateTarget(target, contexts); }
        public RuleSetValidationResult ValidateAllTargets(IObjectSpace objectSpace, IEnumerable targets, ContextIdentifiers contexts) { return ValidateAllTargets(targets, contexts); }
    }
}

namespace DevExpress.ExpressApp.Validation
{
    public sealed class ValidationModule : ModuleBase
    {
        public override void Setup(ApplicationModulesManager moduleManager)
        {
            base.Setup(moduleManager);
            RuleBase.MemberCaption = CaptionHelper.GetMemberCaption;
            // Only classes marked CodeRule become rules here; XAF also builds rules from rule
            // attributes on business classes and from the application model.
            foreach (var assembly in moduleManager.Modules.Select(m => m.GetType().Assembly).Distinct())
                foreach (var t in SafeGetTypes(assembly).Where(t => t.IsDefined(typeof(CodeRuleAttribute), false)))
                    ValidationRulesRegistrator.RegisterRule(moduleManager, t, typeof(IRuleBaseProperties));
        }
    }

    public static class ValidationRulesRegistrator
    {
        // Adds one instance of a RuleBase<T> class to Validator.RuleSet (once per rule class).
        public static void RegisterRule(ApplicationModulesManager moduleManager, Type ruleType, Type propertiesType)
        {
            var rules = Validator.RuleSet.RegisteredRules;
            lock (rules)
            {
                if (rules.Any(r => r.GetType() == ruleType)) return;
                IRule rule = ruleType.GetConstructor(Type.EmptyTypes) != null
                    ? (IRule)Activator.CreateInstance(ruleType)
                    : (IRule)Activator.CreateInstance(ruleType, new RuleBaseProperties { Id = ruleType.Name });
                rules.Add(rule);
            }
        }
    }

    // Checks the objects to save of a root view's object space in the "Save" context before each
    // commit; a broken rule throws ValidationException, so the commit does not happen.
    public class PersistenceValidationController : ViewController
    {
        IObjectSpace objectSpace;

        protected override void OnActivated()
        {
            base.OnActivated();
            if (View.IsRoot && View.ObjectSpace != null)
            {
                objectSpace = View.ObjectSpace;
                objectSpace.Committing += ObjectSpace_Committing;
            }
        }

        protected override void OnDeactivated()
        {
            if (objectSpace != null) objectSpace.Committing -= ObjectSpace_Committing;
            objectSpace = null;
            base.OnDeactivated();
        }

        void ObjectSpace_Committing(object sender, CancelEventArgs e)
        {
            var os = (IObjectSpace)sender;
            // Deleted objects are only skipped here; XAF's controller checks them in the Delete
            // context.
            var targets = os.GetObjectsToSave(false).Cast<object>().Where(o => !os.IsDeletedObject(o)).ToList();
            Validator.RuleSet.ValidateAll(os, targets, DefaultContexts.Save);
        }
    }
}
