/*
 * A XAML markup extension placed on an event that returns a handler of that event's delegate type,
 * bound to this instance's Handler. When raised, the handler cancels any pending row edit in the
 * named grid, runs the default action of each selected row and then refreshes the grid.
 */
using ASMS2.BO.Generic;
using DevExpress.Xpf.Grid;
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Xaml;

namespace Sydevan.Desktop.Extensions
{
    public class GetDefaultActionExtension : MarkupExtension
    {
        public string GridName { get; set; }
        private GridControl Grid { get; set; }

        public GetDefaultActionExtension() : base()
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var nameResolver = serviceProvider.GetService(typeof(IXamlNameResolver)) as IXamlNameResolver;
            if (nameResolver == null)
                throw new InvalidOperationException("The CallAction extension can't retrieved the IProvideValueTarget service.");

            // The grid is looked up by name once, when XAML supplies the value; a name that does
            // not resolve or names a non-GridControl leaves Grid null.
            Grid = nameResolver.Resolve(GridName) as GridControl;

            var service = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (service == null)
                throw new InvalidOperationException("The CallAction extension can't retrieved the IProvideValueTarget service.");

            // The target property must be an event; the delegate type is taken from the first
            // parameter of its add accessor, so the returned delegate has exactly the type that
            // event accepts.
            var handlerType = (service.TargetProperty as EventInfo).GetAddMethod().GetParameters()[0].ParameterType;

            return Delegate.CreateDelegate(handlerType,  
                this, ReflectionExtensions.GetMethodInfo<GetDefaultActionExtension>(this, x => x.Handler(null, null)));
        }

        public void Handler(object s, EventArgs e)
        {
            Grid.View.CancelRowEdit();
            foreach(var item in Grid.SelectedItems)
            {
                // Each selected item is expected to wrap an ExtendedDataRow in a DataRowView; the
                // cast fails for any other item type.
                var row = item as System.Data.DataRowView;
                ((ExtendedDataRow)row.Row).DoDefaultAction();
            }
            Grid.RefreshData();
        }
    }
}
