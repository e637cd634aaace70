using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using Sydevan.Asms2.Localization;
using Sydevan.Data;
using Sydevan.Data.Business;

namespace Sydevan.UI
{
    /// <summary>
    /// Edits the entity rows that Factory gives and Filter keeps, in a grid under a bar of action buttons.
    /// </summary>
    public class MultiGridEditor : UserControl
    {
        private readonly StatusBarControl mBar = new StatusBarControl();
        private readonly GridControl mGrid = new GridControl
        {
            View = new TableView(),
            CanUserAddRows = false,
            CanUserDeleteRows = false
        };
        private Func<IQueryable> mFactory;
        private string mFilter;

        public MultiGridEditor()
        {
            mGrid.AutoGeneratingColumn += Grid_AutoGeneratingColumn;
            DockPanel.SetDock(mBar, Dock.Top);
            DockPanel panel = new DockPanel();
            panel.Children.Add(mBar);
            panel.Children.Add(mGrid);
            Content = panel;
        }

        public Func<IQueryable> Factory
        {
            get => mFactory;
            set
            {
                mFactory = value;
                Run(RefreshRows);
            }
        }

        public string Filter
        {
            get => mFilter;
            set
            {
                mFilter = value;
                Run(RefreshRows);
            }
        }

        public void AddRefreshButton()
        {
            AddButton(Languages.GetLocalizedString("refreshButton", "Refresh"), RefreshRows);
        }

        public void AddDeleteButton()
        {
            AddButton(Languages.GetLocalizedString("deleteButton", "Delete"), DeleteSelectedRow);
        }

        public void AddApplyButton()
        {
            AddButton(Languages.GetLocalizedString("applyButton", "Apply"), SaveChanges);
        }

        private void AddButton(string caption, Action action)
        {
            BarButtonItem item = new BarButtonItem { Content = caption };
            item.ItemClick += (sender, e) => Run(action);
            mBar.Items.Add(item);
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }

        private void RefreshRows()
        {
            if (mFactory == null)
            {
                mGrid.ItemsSource = null;
                return;
            }
            IQueryable rows = CriteriaFilter.Apply(mFactory(), mFilter);
            IList items = (IList)Activator.CreateInstance(typeof(ObservableCollection<>).MakeGenericType(rows.ElementType));
            foreach (object row in rows)
            {
                items.Add(row);
            }
            mGrid.ItemsSource = items;
        }

        private void DeleteSelectedRow()
        {
            if (mGrid.SelectedItem is BusinessEntity row)
            {
                DbContext context = row.DbContext;
                context.Set(row.GetType()).Remove(row);
                context.SaveChanges();
                ((IList)mGrid.ItemsSource).Remove(row);
            }
        }

        private void SaveChanges()
        {
            mGrid.CommitEdit(DataGridEditingUnit.Row, true);
            foreach (DbContext context in mGrid.Items.OfType<BusinessEntity>().Select(x => x.DbContext).Distinct())
            {
                context.SaveChanges();
            }
        }

        private void Grid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.PropertyDescriptor is PropertyDescriptor property)
            {
                e.Cancel = property.Attributes[typeof(NotMappedAttribute)] != null;
                e.Column.IsReadOnly = property.Attributes[typeof(KeyAttribute)] != null;
            }
        }
    }
}
