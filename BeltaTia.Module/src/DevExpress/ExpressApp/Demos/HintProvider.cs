/*
 * HintProvider implements IHintProvider by returning the hint string fixed at construction.
 */
namespace DevExpress.ExpressApp.Demos {
    public class HintProvider : IHintProvider {
        private string hint;
        public HintProvider(string hint) {
            this.hint = hint;
        }
        public string Hint{
            get { return hint; }
        }
    }
}
