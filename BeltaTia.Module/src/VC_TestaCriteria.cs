/*
 * Lets a user type a criteria string into a parametrized action and apply it as the only filter on
 * the current list view. The controller is deactivated unless the TestaCriteria application
 * setting is exactly "S".
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Xpo;
using BeltaTia.Module;
using DevExpress.ExpressApp.Model;
using System.Configuration;
using DevExpress.ExpressApp.Xpo;

namespace BeltaTia.Module
{
    public partial class VC_TestaCriteria : DevExpress.ExpressApp.ViewController<ListView>
    {
        public VC_TestaCriteria()
        {
            InitializeComponent();
            this.RegisterActions(components);
            TargetViewType = ViewType.ListView;
            // A missing setting is null, which also differs from "S", so the controller stays off
            // by default.
            if (ConfigurationManager.AppSettings["TestaCriteria"] != "S")
            {
                Active["TestaCriteria"] = false;
            }
        }

        private void paAplicarCriteria_Execute(object sender, ParametrizedActionExecuteEventArgs e)
        {
            // Clearing first removes any earlier "filtro" entry and other criteria, so only the
            // typed expression filters the list.
            View.CollectionSource.Criteria.Clear();
            // A string that fails to parse throws here, before the try, after the previous
            // criteria have already been cleared.
            View.CollectionSource.Criteria.Add("filtro", DevExpress.Data.Filtering.CriteriaOperator.Parse(e.ParameterCurrentValue.ToString()));
            try
            {
                View.Refresh();
            }
            catch (Exception vException)
            {
                // If the refresh fails, the filter is cleared again so the view is not left
                // holding that filter, and then the exception is passed on.
                View.CollectionSource.Criteria.Clear();
                throw vException;
            }
        }
    }
}
