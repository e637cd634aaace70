/*
 * Builds the right panel group that shows the current workspace object's name and metadata
 * properties, as read-only or editable fields. CreateLayoutGroup checks that the metadata, object,
 * properties and entity are present, styles the group, adds a Name field bound to
 * SelectedData[Name], and adds one item per property in SeqNb order. Nested property sets become
 * child groups through RightPanelLayoutGroupPropertySet, and simple properties become items from
 * RightPanelFieldEditFactory. The combo selection handler writes the chosen code's Id back into
 * the workspace's selected data.
 */
using ASMS2.BO;
using ASMS2.Common;
using ASMS2.UI.Controls;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ASMS2.UI
{
    class RightPanelLayoutGroupProperties : RightPanelLayoutGroup
    {
        internal RightPanelLayoutGroupProperties(RightPanelDetailsControl RightPanel) : base(RightPanel) { }

        public static readonly Dictionary<string, RightPanelLayoutGroupProperties> layoutGroups = new Dictionary<string, RightPanelLayoutGroupProperties>();

        //This is actually a ComboBox, but keep the handler name as this one 
        void ListQueryProperty_SelectedIndexChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // The property comes from the editor's Tag and the workspace from its DataContext. The
            // code Id is stored under the property's plain Name.
            if (sender is ComboBoxEdit)
            {
                ComboBoxEdit lueb = sender as ComboBoxEdit;
                Code code = lueb.SelectedItem as Code;
                if (code == null) return;

                Property p = lueb.Tag as Property;
                WorkSpace ws = lueb.DataContext as WorkSpace;
                if (ws == null || p == null) return;

                var data = ws.SelectedData;
                data[p.Name] = code.Id;
            }
        }

        /// <summary>
        /// Returns null when a required workspace part or the current object is missing. With
        /// HideEmptyFields it also returns null when no property field was added.
        /// </summary>
        internal override LayoutGroup CreateLayoutGroup(Common.MonitoringScope ms, bool Collapsed = false, bool HideEmptyFields = false)
        {
            if (this.WorkSpace.MetaDataDetail == null) return null;

            if (CurrentObject == null) return null;
            if (this.WorkSpace.Properties == null)
            {
                Common.Logger.Info("WorkSpace.Properties is NULL");
                return null;
            }
            if (this.WorkSpace.Entity == null) return null;
            var atLeastOne = false;

            // Read-only groups get a pale background. Editable ones start an edit on the current
            // object before any editors are bound.
            if (!Editable)
            {
                this.LayoutGroup.Background = new SolidColorBrush(System.Windows.Media.Colors.PaleGoldenrod);
            }
            else
            {
                CurrentObject.BeginEdit();
            }
            
            LayoutGroup.View = LayoutGroupView.GroupBox;
            LayoutGroup.Orientation = System.Windows.Controls.Orientation.Vertical;
            LayoutGroup.IsCollapsed = Collapsed;
            var entityName = this.WorkSpace.Entity.Name;
            TextEdit txtEditName = null;
            
            LayoutGroup.Header = TranslationManager.GetTranslationPropertySetLabel(entityName, null, this.WorkSpace.Entity.Id);

            if (CurrentObject.ContainsKey("Name"))
            {
                var containsValues = true;

                if ( HideEmptyFields )
                {
                    if ( string.IsNullOrWhiteSpace(CurrentObject["Name"] as string)) containsValues = false;
                }

                if ( containsValues )
                {
                    // The Name field does not set atLeastOne. So with HideEmptyFields, a group
                    // whose only value is its name is still dropped.
                    atLeastOne = false;
                    LayoutItem layLoad = new LayoutItem();
                    layLoad.Label = TranslationManager.GetTranslationGeneralLabel("Name", null, TranslationLabel.Name);
                    txtEditName = new TextEdit();
                    // The binding path goes through the DataContext's SelectedData, and
                    // PropertyChanged pushes each keystroke into the data at once.
                    Binding bb2 = new Binding("SelectedData[Name]");
                    bb2.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    txtEditName.SetBinding(DevExpress.Xpf.Editors.TextEditBase.TextProperty, bb2);
                    if (!Editable)
                    {
                        txtEditName.IsReadOnly = true;
                        txtEditName.EditMode = EditMode.InplaceInactive;
                    }
                    layLoad.Content = txtEditName;
                    LayoutGroup.Children.Add(layLoad);
                }
            }

            if (this.WorkSpace.Properties != null)
            {
                var factory = new RightPanelFieldEditFactory(this);

                foreach (Property p in (from x in this.WorkSpace.Properties orderby x.SeqNb select x))
                {
                    // Data keys combine the id and name, e.g. Id 12 and Name "Color" give
                    // "P12_Color". The four fields checked below use their plain name as the key.
                    string realName = "P" + p.Id + "_" + p.Name;
                    // These name and type fields are excluded from the per-property list. Name is
                    // already shown above.
                    if (p.Name == "Name") continue;
                    if (p.Name == "LocationTypeId") continue;
                    if (p.Name == "ProductTypeId") continue;
                    if (p.Name.Eq("TypeId")) continue;
                    if (p.Name.Eq("TypeName")) continue;

                    if (p.Name.Eq("ParentId") || p.Name.Eq("IsLocked") || p.Name.Eq("IgnoreQuantity") || p.Name.Eq("IgnoreOnExport"))
                    {
                        realName = p.Name;
                    }

                    //in view mode, the properties are not all displayed
                    if (!Editable && (!CurrentObject.ContainsKey(realName)))
                    {
                        Common.Logger.Info("Field with name '" + realName + "' found in metadata, but missing from data!");
                        continue;
                    }

                    //NOT showing the fields that are EMPTY
                    if (HideEmptyFields)
                    {
                        //don't display this object if the value is empty. 
                        if (CurrentObject[realName] == null) continue;
                        // A value is treated as empty when it is null or its text is blank, for
                        // example "  ".
                        if (string.IsNullOrWhiteSpace(CurrentObject[realName].ToString())) continue;
                    }

                    atLeastOne = true;
                    if (p.IsPropertySet)
                    {
                        // The nested group inherits this group's GroupEditable and GroupWorkSpace
                        // before it is built with the same monitoring scope.
                        RightPanelLayoutGroupPropertySet rplg = new RightPanelLayoutGroupPropertySet(p, panel);
                        rplg.GroupEditable = GroupEditable;
                        rplg.GroupWorkSpace = GroupWorkSpace;
                        LayoutGroup lg = rplg.CreateLayoutGroup(ms);
                        if (lg != null)
                        {
                            // The child group is tagged with its property so it can be traced back
                            // to its metadata.
                            lg.Tag = p;
                            LayoutGroup.Children.Add(lg);
                        }
                        else
                        {
                            Common.Logger.Info("Cannot create layout group for property " + p.Name);
                            continue;
                        }
                    }
                    else
                    {
                        // Simple properties get an editor item from the factory, keyed by the
                        // computed data name.
                        LayoutItem layLoad = factory.CreateElement(p, realName);
                        LayoutGroup.Children.Add(layLoad);
                    }
                }
            }

            if (HideEmptyFields && !atLeastOne)
                return null;

            return LayoutGroup;
        }
    }
}
