/*
 * While a detail view is active, hooks the global RuleSet.CustomNeedToValidateRule event so that
 * each rule check consults a ConfiguraValidacao record matching the rule's Id. A record with
 * Habilitada false suppresses the rule. When no record exists, the rule is run here directly, and
 * if it fails, a new enabled record is saved with the error message and the target type's name.
 * Later checks of that rule can then be switched off by editing the record. Subscribing in
 * OnActivated and unsubscribing in OnDeactivated limits the static event's hold on this controller
 * to the time its view is active.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Validation;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace BeltaTia.Module
{
    public class VC_ConfiguraValidacao : ViewController<DetailView>
    {
        private System.ComponentModel.IContainer components;

        public VC_ConfiguraValidacao()
        {
            InitializeComponent();
            RegisterActions(components);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // RuleSet's event is static, so while this controller is active the handler sees rule
            // checks from anywhere in the application.
            RuleSet.CustomNeedToValidateRule += RuleSet_CustomNeedToValidateRule;
        }

        protected override void OnDeactivated()
        {
            RuleSet.CustomNeedToValidateRule -= RuleSet_CustomNeedToValidateRule;
            base.OnDeactivated();
        }

        private void RuleSet_CustomNeedToValidateRule(object sender, CustomNeedToValidateRuleEventArgs e) {
            IObjectSpace objectSpace = null;
            // This object space serves as a gate for the rest of the handler and as the session
            // for new records. Existing records are looked up through the view's own ObjectSpace.
            try
            {
                objectSpace = Application.CreateObjectSpace();
            }
            catch (NullReferenceException ex)
            {
                if (Application is IRestartApplication)
                {
                    DevExpress.Persistent.Base.Tracing.Tracer.LogSubSeparator("Erro NullReference da VC_ConfiguraValidacao log do erro:");
                    DevExpress.Persistent.Base.Tracing.Tracer.LogError(ex);
                    DevExpress.Persistent.Base.Tracing.Tracer.LogSubSeparator("Reiniciando a aplicação...");

                    // Application is replaced by the restarted instance. objectSpace stays null,
                    // so this check falls through and leaves the default decision in place.
                    Application = (Application as IRestartApplication).RestartApplication();

                    DevExpress.Persistent.Base.Tracing.Tracer.LogText("Aplicação reiniciada com sucesso");
                }                
                else {
                    // Applications that cannot restart get the NullReferenceException rethrown to
                    // the caller.
                    throw ex;                    
                }
            }
            
            if (objectSpace != null) {
                RuleBase rule = e.Rule as RuleBase;
                
                if (rule != null) {
                    // The handler acts only when the target's type equals the rule's target type
                    // or derives from it. Rules for unrelated types keep their default decision.
                    if (e.Target.GetType() == e.Rule.Properties.TargetType ||
                        e.Target.GetType().IsSubclassOf(e.Rule.Properties.TargetType)) {
                            // Before the view's controls exist, no lookup is done and the rule
                            // follows its default.
                            if (View != null && View.IsControlCreated) {
                                ConfiguraValidacao validacao = ObjectSpace.FindObject<ConfiguraValidacao>(new BinaryOperator("IdValidacao", e.Rule.Id));
                            
                                if (validacao != null) {
                                    // Only a disabled record marks the check handled and stops. An
                                    // enabled record sets NeedToValidateRule to true but leaves
                                    // Handled false.
                                    e.NeedToValidateRule = validacao.Habilitada;
                                    if (!e.NeedToValidateRule) {
                                        e.Handled = true;
                                        return;
                                    }
                                }
                                else {
                                    // Failures inside this block are swallowed, including rule
                                    // errors, a non-XPO object space in the cast or a failed
                                    // commit. The check then proceeds as if no record existed.
                                    try
                                    {
                                        // Running the rule here captures its message. A record is
                                        // created only on Invalid, so rules that pass get no
                                        // record until they first fail.
                                        RuleValidationResult result = rule.Validate(e.Target);

                                        if (result != null && result.State == ValidationState.Invalid) {
                                            validacao = new ConfiguraValidacao(((XPObjectSpace)objectSpace).Session);
                                            validacao.IdValidacao = e.Rule.Id;
                                            validacao.TextoValidacao = result.ErrorMessage;
                                            validacao.Habilitada = true;
                                            validacao.NomeObjeto = rule.Properties.TargetType.Name;
                                            validacao.Save();
                                            // The flush writes the record through its session, and
                                            // the object space's commit then completes it.
                                            validacao.Session.FlushChanges();
                                            objectSpace.CommitChanges();
                                        }                                    
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                    }
                }
            }
        }

        private void validationController_NeedToValidateObject(object sender, NeedToValidateObjectEventArgs e)
        {
        }

        #region Designer generated code


        /// <summary>
        /// Disposes the designer container along with the controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
