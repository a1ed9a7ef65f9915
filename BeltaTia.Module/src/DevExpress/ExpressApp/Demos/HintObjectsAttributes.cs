/*
 * Defines a class-level hint attribute and the interfaces for reading hints. HintAttribute keeps
 * its four constructor values in fields and returns them through the read-only IHintProviderEx
 * members, so a hint cannot change after the attribute is built.
 */
using System;
using DevExpress.ExpressApp;

namespace DevExpress.ExpressApp.Demos {
    /// <summary>
    /// ListView is 0, so testing for it as a flag always succeeds.
    /// </summary>
    [Flags]
    public enum HintTargets {
        ListView = 0x00,
        DetailVew = 0x01
    }
    public interface IHintProvider {
        string Hint { get; }
    }
    public interface IHintProviderEx : IHintProvider {
        ViewType TargetViewType { get; }
        string HintPropertyName { get; }
        string HintCriteria { get; }
    }
    /// <summary>
    /// Unlike IHintProvider, Hint here has a setter, so an implementer receives a hint rather than
    /// supplying one.
    /// </summary>
    public interface IHintTemplate {
        string Hint { get; set; }
    }
    /// <summary>
    /// AllowMultiple lets one class carry several hints, each read back as a separate attribute
    /// instance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class HintAttribute : Attribute, IHintProviderEx {
        private string hint;
        private ViewType targetViewType;
        private string hintPropertyName;
        private string hintCriteria;
        /// <summary>
        /// Values are stored without checks, so a null string comes back unchanged from its getter.
        /// </summary>
        public HintAttribute(string hint, ViewType targetViewType, string hintPropertyName, string hintCriteria) {
            this.hint = hint;
            this.targetViewType = targetViewType;
            this.hintPropertyName = hintPropertyName;
            this.hintCriteria = hintCriteria;
        }
        public string Hint { get { return hint; } }
        public ViewType TargetViewType { get { return targetViewType; } }
        public string HintPropertyName { get { return hintPropertyName; } }
        public string HintCriteria { get { return hintCriteria; } }
    }
}
