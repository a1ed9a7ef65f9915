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
    public interface IHintTemplate {
        string Hint { get; set; }
    }
}
