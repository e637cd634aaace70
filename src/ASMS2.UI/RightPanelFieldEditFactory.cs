using System;
using System.Windows.Data;
using ASMS2.BO;
using ASMS2.UI.Controls;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.LayoutControl;
using Sydevan.Asms2;
using Sydevan.Data.Cache;

namespace ASMS2.UI
{
    /// <summary>Makes the right panel's field of a property: its label beside an editor of the selected row's column, by the property's type.</summary>
    internal class RightPanelFieldEditFactory
    {
        private readonly RightPanelLayoutGroup mGroup;

        internal RightPanelFieldEditFactory(RightPanelLayoutGroup group)
        {
            mGroup = group;
        }

        /// <summary>
        /// The field of the property over the column: a check box for a yes/no, the lookup table's value editor for a lookup (over
        /// the cached items), else a text box of the property's type. Read only when the group is; else a change recomputes the
        /// panel's formulas and rules.
        /// </summary>
        internal LayoutItem CreateElement(Property property, string column)
        {
            BaseEdit editor = CreateEditor(property);
            editor.Tag = property;
            editor.SetBinding(BaseEdit.EditValueProperty, new Binding("SelectedData[" + column + "]")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            if (mGroup.Editable)
            {
                editor.EditValueChanged += (sender, e) => mGroup.Panel.ComputeFormulas(editor).ComputeFormattingRules();
            }
            else
            {
                editor.IsReadOnly = true;
                editor.EditMode = EditMode.InplaceInactive;
            }
            mGroup.Panel.EditControls[column] = editor;
            return new LayoutItem
            {
                Label = property.GetDisplayName(),
                Content = editor,
                Tag = property,
                ToolTip = TranslationManager.GetTranslationPropertyTooltip(null, property.Id)
            };
        }

        private static BaseEdit CreateEditor(Property property)
        {
            if (property.IsBoolean)
            {
                return new CheckEdit();
            }
            if (property.IsLookup && property.LookupTableId.HasValue)
            {
                CacheFactory.GetCache<LookupTableItem>().EnsureAll();
                return new LookupTableItemEdit { LookupTableId = property.LookupTableId.Value };
            }
            return new TextEdit { EditValueType = Nullable.GetUnderlyingType(property.NetType) ?? property.NetType };
        }
    }
}
