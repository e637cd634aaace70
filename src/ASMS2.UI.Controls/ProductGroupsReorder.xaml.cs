using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using Sydevan.Asms2.DataModelling;
using Sydevan.Asms2.Localization;
using ASMS2.Common;

namespace ASMS2.UI.Controls
{
    /// <summary>
    /// Interaction logic for ProductGroupsReorder.xaml
    /// </summary>
    public partial class ProductGroupsReorder : UserControl
    {
        List<ProductGroupTable> productgroups;
		
        public List<ProductGroupTable> ProductGroups
        {
            get { return productgroups; }
            set
            {
                // The caller's list is used directly, not copied.
                productgroups = value;
                ProductGroupTreeList.ItemsSource = productgroups;
               
            }
        }

        
        /// <summary>Constructor</summary>
        public ProductGroupsReorder()
        {
            InitializeComponent();
            this.fieldName.Header = Languages.GetLocalizedString("productGroupName");
            this.fieldCondition.Header = Languages.GetLocalizedString("condition");
            ProductGroupsDDMgr.Drop += new TreeListDropEventHandler(ProductGroupsDDMgr_Drop);
        }

        /// <summary>
        /// Moves a product group by replacing its parent link. A new ProductGroupTreeTable copies
        /// ChildId, SqlWhere and Criteria from the old link, then the old link is deleted and the
        /// new one saved.
        /// </summary>
        void ProductGroupsDDMgr_Drop(object sender, TreeListDropEventArgs e)
        {
            // Only a single row dropped on a node is handled. Any other drop is cancelled.
            if (e.DraggedRows.Count == 1 && e.TargetNode != null)
            {
                TreeListNode draggedNode = (TreeListNode)e.DraggedRows[0];
                ProductGroupTable targetGroup = (ProductGroupTable)e.TargetNode.Content;
                ProductGroupTreeTable oldParent = (draggedNode.Content as ProductGroupTable).Parent;
                var newParent = Sydevan.Data.Business.Context.Create<ProductGroupTreeTable>();
                // A group with no parent link is left where it was.
                if (oldParent != null)
                {
                    newParent.ChildId=oldParent.ChildId;
                    newParent.SqlWhere = oldParent.SqlWhere;
                    newParent.Criteria = oldParent.Criteria;
                    switch (e.DropTargetType)
                    {
                        case DropTargetType.InsertRowsIntoNode:
                            // Dropped onto a node, the target becomes the parent and the group
                            // keeps its old sequence number.
                            newParent.SeqNb = oldParent.SeqNb;
                            newParent.Id = targetGroup.Id;
                            oldParent.Delete();
                            newParent.Save();
                            break;
                        case DropTargetType.InsertRowsAfter:
                            // A target with ParentId 0 sits at product level, so moving beside it
                            // is refused with a warning.
                            if (targetGroup.ParentId == 0)
                            {
                                ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("errorCantMoveToProductLevel"));
                            e.Handled = true;
                                break;
                            }
                            // Placed after the target, the group takes the target's SeqNb minus 1.
                            // For example, a target at 5 gives 4.
                            newParent.SeqNb = targetGroup.Parent.SeqNb - 1;
                            newParent.Id = targetGroup.ParentId;
                            oldParent.Delete();
                            newParent.Save();
                            break;
                        case DropTargetType.InsertRowsBefore:
                            if (targetGroup.ParentId == 0)
                            {
                                ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("errorCantMoveToProductLevel"));
                            e.Handled = true;
                                break;
                            }
                            // Placed before the target, the group takes the target's SeqNb plus 1.
                            // For example, a target at 5 gives 6.
                            newParent.SeqNb = targetGroup.Parent.SeqNb + 1;
                            newParent.Id = targetGroup.ParentId;
                            oldParent.Delete();
                            newParent.Save();
                            break;
                   
                        default:
                            break;
                    }

                   
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        
    }
}
