/*
 * Strips from each generated list-view column set every column whose member has
 * GenerateListViewColumn with GenerateColumn set to false.
 */
using DevExpress.ExpressApp.Model.NodeGenerators;
using DevExpress.ExpressApp.Model;
using System.Collections.Generic;

namespace BeltaTia.Module
{
    public class MyColumnsNodesUpdater : ModelNodesGeneratorUpdater<ModelListViewColumnsNodesGenerator>
    {
        public override void UpdateNode(DevExpress.ExpressApp.Model.Core.ModelNode node)
        {
            IModelColumns modelList = (IModelColumns)node;
            List<IModelColumn> removedColumnsList = new List<IModelColumn>();

            foreach (IModelColumn column in modelList)
            {
                GenerateListViewColumnAttribute attrColumnGenerateVisibilityAttribute =
                    ((IModelMemberViewItem)column).ModelMember.MemberInfo.FindAttribute<GenerateListViewColumnAttribute>(true);
                if (attrColumnGenerateVisibilityAttribute != null && attrColumnGenerateVisibilityAttribute.GenerateColumn == false)
                {
                    removedColumnsList.Add(column);
                }
            }
            // Removal happens in a second loop because removing nodes while enumerating modelList
            // would change the collection being iterated.
            foreach (IModelColumn column in removedColumnsList)
            {
                column.Remove();
            }
        }
    }
}
