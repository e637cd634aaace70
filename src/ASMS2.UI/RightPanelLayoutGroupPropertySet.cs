/*
 * Builds and drives the right-panel group for one property whose values come from a referenced
 * property set. CreateLayoutGroup makes a collapsible group box with a live or fallback header.
 * For named sets it adds a name combo, filled by LoadPropSetSelector, then one editor per other
 * property of the set, each bound to a column of the form "P{outer}x{inner}_{name}". Picking a
 * named entry copies that row's values into the workspace data and locks the matching editors;
 * picking CUSTOM (key 0) unlocks them. The names list, the lazily fetched candidate rows and
 * cmbName are shared state, and they exist only once CreateLayoutGroup has run.
 */
using ASMS2.BO;
using ASMS2.ClientSVC;
using ASMS2.Common;
using ASMS2.UI.Controls;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.LayoutControl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ASMS2.UI
{
    internal class RightPanelLayoutGroupPropertySet : RightPanelLayoutGroupProperties
    {
        /// <summary>
        /// Combo items keyed by property-set row id. Key 0 is always the inserted "CUSTOM" entry,
        /// and UpdateHeader reads its labels from here.
        /// </summary>
        private ObservableCollection<KeyValuePair<int, string>> names = new ObservableCollection<KeyValuePair<int, string>>();
        private ASMS2.BO.Property psprop;
        /// <summary>
        /// Stays null until CreateLayoutGroup runs for a referenced set with names.
        /// LoadPropSetSelector and UpdateHeader must only be reached after that.
        /// </summary>
        private Sydevan.UI.QueryEdit cmbName = null;
        /// <summary>
        /// Lazily filled by PossiblePropertySets and kept for the lifetime of this instance.
        /// </summary>
        private ASMS2.BO.BindingList propsetrows;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="parent"></param>
        internal RightPanelLayoutGroupPropertySet(ASMS2.BO.Property prop, Controls.RightPanelDetailsControl parent) : base(parent)
        {
            this.psprop = prop;
            this.bOverwriteTemplate = false;
            // Construction fails at once without a referenced set, because nearly every member
            // dereferences psprop.ReferencedPropertySet.
            if (psprop.ReferencedPropertySet == null)
            {
                throw new ArgumentNullException("psprop.ReferencedPropertySet");
            }
        }

        /// <summary>
        /// 
        /// </summary>
        internal BO.BindingList PossiblePropertySets
        {
            get
            {
                // Runs only on first access. It fetches the named sets, and if the object's
                // current id is positive but missing from them, it fetches that single row and
                // appends it. For example, current id 12 is absent, so row 12 is loaded; if it has
                // no name it gets "(custom)" and is added.
                if (propsetrows == null)
                {
                    int currentId = CurrentObject.GetInt(psprop.DBColumnName);
                    propsetrows = ClientServiceManager.GetNamedPropertySets(psprop.ReferencedPropertySet.Name);
                    //NOTE Il s'agit d'une property set lié à la sélection
                    //on vérifie que la valeur actuelle est bien parmi les possibles sinon on la rajoute,
                    if (currentId > 0)
                    {
                        var current = propsetrows.FirstOrDefault(x => x.GetIntOrZero("Id") == currentId);
                        if (current == null)
                        {
                            current = ClientServiceManager.GetPropertySetValue(psprop.ReferencedPropertySet.Name, currentId);
                            if (current != null)
                            {
                                if (string.IsNullOrWhiteSpace(current.GetStringOrEmpty("Name")))
                                {
                                    current["Name"] = "(custom)";
                                }
                                propsetrows.Add(current);
                            }
                        }
                    }
                }
                return propsetrows;
            }
        }

        internal bool bOverwriteTemplate { get; set; }

        /// <summary>
        /// 
        /// </summary>
        internal bool CanOverwriteTemplate
        {
            get
            {
                // True only when the reference column holds a positive id; a null or missing value
                // reads as 0 and gives false.
                return CurrentObject.GetIntOrZero(this.psprop.DBColumnName) > 0;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        internal bool IsNew
        {
            get
            {
                // An Id of zero, negative or missing marks the object as not yet saved.
                return CurrentObject.GetIntOrZero("Id") <= 0;
            }
        }

        private bool IsSelectionMode { get; set; }

        /// <summary>
        /// 
        /// </summary>
        internal int PropertySetId
        {
            get
            {
                // Reads the same column the combo is bound to, converted through SafeConvert.Int;
                // the private setter writes it straight back into CurrentObject.
                return Common.SafeConvert.Int(CurrentObject[psprop.DBColumnName]);
            }
            private set
            {
                CurrentObject[psprop.DBColumnName] = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void LoadPropSetSelector()
        {
            // With a binding table available, the combo is fed from a query data source; without
            // one, it is filled from the in-memory names list below.
            ASMS2.BO.Generic.ExtendedDataTable dcTable = WorkSpace.GetBindingTable(false);
            if (dcTable != null)
            {
                //NOTE cette colonne est propre au Table data.
                dcTable.GetColumn(psprop.DBColumnName);
                // Si nom défini on donne 1 choix et on réinitialise la liste des choix possibles à chaque sélection.
                if (Sydevan.Data.Cache.CacheFactory.Get<Sydevan.Asms2.PropertySetTable>(psprop.ReferencedPropertySetId).HasName == true)
                {
                    // The data source is assigned only while ItemsSource is still empty, so
                    // repeated calls keep the first favourites query ("Favourite = True") instead
                    // of rebuilding it.
                    cmbName.IsTextEditable = false;
                    if (cmbName.ItemsSource == null)
                    {
                        cmbName.Tag = psprop;
                        cmbName.NullValueButtonPlacement = null;
                        cmbName.DataSource = Sydevan.UI.QueryDataSource.Get(psprop.ReferencedPropertySet.Name, string.Empty, "Favourite = True");
                    }
                }
                else
                {
                    // The cached set table reports no name, so the whole group that holds the name
                    // combo is hidden. This assumes cmbName sits inside a LayoutItem within a
                    // LayoutGroup, as CreateLayoutGroup arranges.
                    var lg = ((cmbName.Parent as LayoutItem).Parent as LayoutGroup);
                    lg.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Rebuilt on every call: the candidate sets are sorted by name, then CUSTOM is
                // inserted at index 0 so it heads the list whatever the sort gives.
                names.Clear();
                if (PossiblePropertySets != null && PossiblePropertySets.Count > 0)
                {
                    foreach (BindingRow br in PossiblePropertySets.OrderBy(x => x.GetStringOrEmpty("Name")))
                    {
                        names.Add(new KeyValuePair<int, string>(br.GetInt("Id"), br.GetStringOrEmpty("Name")));
                    }
                }
                names.Insert(0, new KeyValuePair<int, string>(0, "CUSTOM"));
                cmbName.IsTextEditable = false;
                cmbName.ItemsSource = names;
                cmbName.ValueMember = "Key";
                cmbName.DisplayMember = "Value";
                cmbName.Tag = psprop;
                UpdateHeader();
            }
        }

        public void UpdateHeader()
        {
            int currentId = CurrentObject.GetIntOrZero(psprop.DBColumnName);
            // The label is found by matching the column's id against names. For example, property
            // "Engine" with column value 0 shows "Engine [CUSTOM]", and an id absent from names
            // shows "Engine [(null)]".
            LayoutGroup.Header = string.Format("{0} [{1}]", psprop.Name, names.Where(x => x.Key == currentId).Select(x => x.Value).FirstOrDefault() ?? "(null)");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="Collapsed"></param>
        /// <returns></returns>
        internal LayoutGroup CreateLayoutGroup(ASMS2.Common.MonitoringScope ms, bool Collapsed = false)
        {
            // Returns null, building nothing, when there is no current object or the referenced
            // set has no properties to show.
            if (CurrentObject == null)
                return null;
            if (psprop.ReferencedPropertySet.Properties == null || psprop.ReferencedPropertySet.Properties.Count == 0)
                return null;
            try
            {
                if (ms == null)
                    ms = new Common.MonitoringScope();
                ms.Debug("Creating layout group for " + psprop.ReferencedPropertySet.Name);
                LayoutGroup = new DevExpress.Xpf.LayoutControl.LayoutGroup();
                this.LayoutGroup.View = DevExpress.Xpf.LayoutControl.LayoutGroupView.GroupBox;
                this.LayoutGroup.Orientation = Orientation.Vertical;
                // Allow collapsing everywhere
                this.LayoutGroup.IsCollapsible = true;
                // The caller's Collapsed flag is applied first. When it is false, a stored per-set
                // state, if present, overrides it: a stored true leaves the group expanded and a
                // stored false collapses it.
                this.LayoutGroup.IsCollapsed = Collapsed;
                LayoutGroup.Margin = new Thickness(0, 3, 0, 0);
                if (!Collapsed)
                {

                    var propSetCollapsedState = ClientServiceManager.GetPropertySetCollapsedState(psprop.ReferencedPropertySet.Id);
                    if (propSetCollapsedState != null)
                    {
                        LayoutGroup.IsCollapsed = !Convert.ToBoolean(propSetCollapsedState);
                    }
                }
                // The Tag holds the referenced set id as a string, and both collapse/expand
                // handlers read this Tag.
                LayoutGroup.Tag = psprop.ReferencedPropertySet.Id.ToString();
                LayoutGroup.Collapsed += LayoutGroup_Collapsed;
                LayoutGroup.Expanded += LayoutGroup_Expanded;

                string displayColumnTemp = "_Display" + psprop.DBColumnName;
                // When the workspace carries a "_Display" column for this property, the header
                // binds to it and follows changes; otherwise it is a fixed text ending in "
                // (...)".
                if (WorkSpace.SelectedData.ContainsKey(displayColumnTemp))
                {
                    LayoutGroup.SetBinding(DevExpress.Xpf.LayoutControl.LayoutGroup.HeaderProperty, new System.Windows.Data.Binding("SelectedData[" + displayColumnTemp + "]"));
                }
                else
                {
                    LayoutGroup.Header = psprop.GetDisplayName() + " (...)";
                }
                // Gestion standardisaiton des NOMS
                if (psprop.ReferencedPropertySet.HasName)
                {
                    LayoutGroup layoutGroupName = new DevExpress.Xpf.LayoutControl.LayoutGroup();
                    LayoutItem elementName = new LayoutItem();
                    elementName.Label = TranslationManager.GetTranslationGeneralLabel("Name", null, TranslationLabel.Name);
                    cmbName = new Sydevan.UI.QueryEdit();
                    // The edit button is added only in an editable panel, and only if the set
                    // allows custom values or lets users edit or delete values.
                    if (panel.Editable)
                    {
                        if (psprop.ReferencedPropertySet.AllowCustomValues || psprop.ReferencedPropertySet.AllowUsersToDeleteValues || psprop.ReferencedPropertySet.AllowUsersToEditValues)
                        {
                            cmbName.NullText = "(none)";
                            ButtonInfo bi = new ButtonInfo()
                            {
                                GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Edit,
                            };
                            bi.Click += (object s, RoutedEventArgs e) =>
                            {
                                var propSet = Sydevan.Data.Cache.CacheFactory.Get<Sydevan.Asms2.PropertySetTable>(psprop.ReferencedPropertySetId);
                                if (propSet != null)
                                {
                                    // Opens the grid editor on the currently referenced row.
                                    // "Name" is passed only when the cached set table reports no
                                    // name.
                                    var result = Sydevan.UI.Modal.GridEditDialog.Edit(propSet.Name, "", CurrentObject.GetIntOrZero(psprop.DBColumnName), propSet.HasName == false ? "Name" : "");
                                    if (result.HasValue)
                                    {
                                        // Writing null first and then the dialog result makes the
                                        // column change even when the dialog returns the id
                                        // already stored.
                                        CurrentObject[psprop.DBColumnName] = null;
                                        CurrentObject[psprop.DBColumnName] = result;
                                    }
                                }
                                else
                                {
                                    // This throw happens at click time, outside CreateLayoutGroup,
                                    // so its catch block does not handle it.
                                    throw new Exception("Property Set " + psprop.ReferencedPropertySetId + " was not found");
                                }
                            };
                            cmbName.Buttons.Add(bi);
                        }
                    }
                    // Two-way binding to the same SelectedData column that the edit button and
                    // PropertySetId use, pushed back on every change.
                    System.Windows.Data.Binding bindingName = new System.Windows.Data.Binding("SelectedData[" + psprop.DBColumnName + "]") { UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged };
                    {
                        bindingName.Mode = System.Windows.Data.BindingMode.TwoWay;
                        bindingName.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                    }

                    cmbName.SetBinding(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty, bindingName);
                    cmbName.AllowSpinOnMouseWheel = false;
                    elementName.Content = cmbName;
                    // A read-only panel shows the combo as an inactive in-place editor without
                    // buttons. In an editable panel, the selection handler is attached only when
                    // the owning set is not a product type.
                    if (!panel.Editable)
                    {
                        cmbName.IsReadOnly = true;
                        cmbName.ShowEditorButtons = false;
                        cmbName.ImmediatePopup = false;
                        cmbName.EditMode = EditMode.InplaceInactive;
                    }
                    else if (psprop.ParentPropertySet.IsProductType == false)
                    {
                        cmbName.SelectedIndexChanged += cmbName_SelectedIndexChanged;
                    }
                    // Registered under the bare column name, alongside the per-property editors
                    // that cmbName_SelectedIndexChanged finds by their composite column names.
                    panel.EditControls[psprop.DBColumnName] = cmbName;
                    layoutGroupName.Children.Add(elementName);
                    // Must follow the assignment of cmbName above, because LoadPropSetSelector
                    // configures it and may hide its parent group.
                    LoadPropSetSelector();
                    this.LayoutGroup.Children.Add(layoutGroupName);
                }
                RightPanelFieldEditFactory elementFactory = new RightPanelFieldEditFactory(this);
                // Editors follow SeqNb order. The "Name" property is skipped because the combo
                // above already represents it.
                foreach (var p in psprop.ReferencedPropertySet.Properties.OrderBy(p => p.SeqNb))
                {
                    if (p.Name != "Name")
                    {
                        //NOTE here we don's use display column because the property set instances are named columns.
                        var editingColumn = "P" + psprop.Id + "x" + p.Id + "_" + p.Name;
                        if (p.InnerProperty != null)
                        {
                            p.InnerProperty = null;
                        }
                        // only add this propertyset value if optional values are enabled (or we are in editing mode) 
                        if (panel.Editable || CurrentObject.ContainsKey(editingColumn))
                        {
                            // default values set for container location
                            if (p.IsBoolean)
                            {
                                // Boolean container flags get defaults from the workspace's
                                // location ParentId property. Its ParentPropertySetId picks one of
                                // three branches below; a branch that ends in continue stores the
                                // value without creating an editor.
                                var LocationParent = this.WorkSpace.Properties.FirstOrDefault(x => x.Name == "ParentId" && x.ParentPropertySet.IsLocationType == true);
                                if (LocationParent != null)
                                {
                                    // Branch 4: IsContainer, CanContainProducts and
                                    // CanContainContainers are all forced to false and get no
                                    // editor.
                                    if (LocationParent.ParentPropertySetId == 4) // Magazin
                                    {
                                        if (p.Name.Eq("IsContainer")
                                                || p.Name.Eq("CanContainProducts")
                                                || p.Name.Eq("CanContainContainers"))
                                        {
                                            this.WorkSpace.SelectedData[editingColumn] = false;
                                            continue;
                                        }
                                    }
                                    else if (LocationParent.ParentPropertySetId == 5) // Rond
                                    {
                                        // Branch 5: IsContainer is forced to false with no editor.
                                        // Both Can* flags default to true only when the stored
                                        // value isn't already a bool, so an existing choice is
                                        // kept.
                                        if (p.Name.Eq("IsContainer"))
                                        {
                                            this.WorkSpace.SelectedData[editingColumn] = false;
                                            continue;
                                        }
                                        else if (p.Name.Eq("CanContainProducts"))
                                        {
                                            if (!(this.WorkSpace.SelectedData[editingColumn] is bool))
                                            {
                                                this.WorkSpace.SelectedData[editingColumn] = true;
                                            }
                                        }
                                        else if (p.Name.Eq("CanContainContainers"))
                                        {
                                            if (!(this.WorkSpace.SelectedData[editingColumn] is bool))
                                            {
                                                this.WorkSpace.SelectedData[editingColumn] = true;
                                            }
                                        }
                                    }
                                    else //Other            
                                    {
                                        // Every other parent: IsContainer is forced to true with
                                        // no editor. CanContainProducts defaults to true and
                                        // CanContainContainers to false, again only when no bool
                                        // is stored yet.
                                        if (p.Name.Eq("IsContainer"))
                                        {
                                            this.WorkSpace.SelectedData[editingColumn] = true;
                                            continue;
                                        }
                                        else if (p.Name.Eq("CanContainProducts"))
                                        {
                                            if (!(this.WorkSpace.SelectedData[editingColumn] is bool))
                                            {
                                                this.WorkSpace.SelectedData[editingColumn] = true;
                                            }
                                        }
                                        else if (p.Name.Eq("CanContainContainers"))
                                        {
                                            if (!(this.WorkSpace.SelectedData[editingColumn] is bool))
                                            {
                                                this.WorkSpace.SelectedData[editingColumn] = false;
                                            }
                                        }
                                    }
                                }
                            }
                            var item = elementFactory.CreateElement(p, editingColumn);
                            // In an editable panel, a set that disallows custom values makes each
                            // generated editor read-only. This assumes the factory's item content
                            // is a BaseEdit.
                            if (psprop.ReferencedPropertySet.AllowCustomValues == false && this.Editable == true)
                            {
                                (item.Content as BaseEdit).IsReadOnly = true;
                            }
                            this.LayoutGroup.Children.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported and swallowed, so a half-built group can still be returned
                // below.
                ApplicationManager.ManageException(ex);
            }

            return LayoutGroup;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayoutGroup_Expanded(object sender, EventArgs e)
        {
            // When the sender's Tag is a Property, stores "True" under PropSetUI for that
            // referenced set and the current Windows user; any other Tag leaves nothing saved.
            LayoutGroup lg = sender as LayoutGroup;
            if (lg == null)
                return;
            Property p = lg.Tag as Property;
            if (p != null)
            {
                ConfigurationSettingManager.SaveModifiedSetting(new ConfigurationSetting()
                {
                    Settings = "True",
                    SettingType = "PropSetUI",
                    SettingName = p.ReferencedPropertySetId.ToString(),
                    SettingFormat = "Text",
                    UserName = Environment.UserName
                });
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayoutGroup_Collapsed(object sender, EventArgs e)
        {
            // Mirror of LayoutGroup_Expanded that stores "False" for the same setting key.
            LayoutGroup lg = sender as LayoutGroup;
            if (lg == null)
                return;
            Property p = lg.Tag as Property;
            if (p != null)
            {
                ConfigurationSettingManager.SaveModifiedSetting(new ConfigurationSetting()
                {
                    Settings = "False",
                    SettingType = "PropSetUI",
                    SettingName = p.ReferencedPropertySetId.ToString(),
                    SettingFormat = "Text",
                    UserName = Environment.UserName
                });
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbName_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                DevExpress.Xpf.Editors.ComboBoxEdit comboName = sender as DevExpress.Xpf.Editors.ComboBoxEdit;
                if (panel.Editable == false)
                    return;
                // Only the KeyValuePair items from the in-memory names list are handled; any other
                // selected item is ignored.
                if (!(comboName.SelectedItem is KeyValuePair<int, string>))
                {
                    return;
                }
                KeyValuePair<int, string> propSelected = (KeyValuePair<int, string>)comboName.SelectedItem;
                UpdateHeader();
                // Key 0 is CUSTOM. Every tagged LayoutItem in the group gets the regular brush and
                // an editable editor, and no values are copied.
                if (propSelected.Key == 0) // default value is Id =0 (Custom) -->we unlock the fields
                {
                    foreach (FrameworkElement element in LayoutGroup.Children)
                    {
                        if (element != null && element is LayoutItem && element.Tag != null)
                        {
                            (element as LayoutItem).Foreground = UIConstants.REGULARBRUSH;
                            DevExpress.Xpf.Editors.BaseEdit edv = (element as LayoutItem).Content as DevExpress.Xpf.Editors.BaseEdit;
                            edv.IsReadOnly = false;
                            Property p = edv.Tag as Property;
                        }
                    }
                    return;
                }
                //Retrieve objet
                var result = PossiblePropertySets.FirstOrDefault(s => s["Name"].ToString() == propSelected.Value);
                if (result == null)
                    return;
                // Gestion des fields.
                Property prop = comboName.Tag as Property;
                // The Tag was set to psprop when the combo was filled, so a missing Tag means the
                // combo wasn't prepared by this class.
                if (prop == null)
                    throw new ArgumentNullException("Tag missing");
                // The flag stays true while values are copied and is reset in finally even when a
                // mismatch throws.
                IsSelectionMode = true;
                try
                {
                    string editingColumn = null;
                    int outerId = 0;
                    string displayTemp = null;
                    int idprop = 0;
                    foreach (var kvp in result)
                    {
                        // Id, Name and EditId are skipped. Each other key is parsed into an inner
                        // property id, name and optional outer id, then rebuilt into the editing
                        // column; for example, prop.Id 7 and parsed 12/"Width" give "P7x12_Width".
                        if (!kvp.Key.Eq("Id") && !kvp.Key.Eq("Name") && !kvp.Key.Eq("EditId") && Property.ExtractIdAndName(kvp.Key, out idprop, out displayTemp, out outerId))
                        {
                            editingColumn = "P" + prop.Id + "x" + idprop + "_" + displayTemp;
                            // A positive outer id that differs from this property, or from the
                            // editor property's InnerProperty, aborts the copy. The outer catch
                            // then reports the error.
                            if (outerId > 0 && prop.Id != outerId)
                            {
                                throw new InvalidOperationException();
                            }
                            var edit = panel.EditControls[editingColumn];
                            if (edit != null)
                            {
                                LayoutItem item = edit.Parent as LayoutItem;
                                var tg = item.Tag;
                                Property p = edit.Tag as Property;
                                if (outerId > 0)
                                {
                                    if ((p.InnerProperty == null || p.InnerProperty.Id != outerId))
                                    {
                                        throw new InvalidOperationException();
                                    }
                                }
                                // Copies the named set's value into the workspace and greys out
                                // and locks that editor, so the field follows the chosen set until
                                // CUSTOM is picked again.
                                this.WorkSpace.SelectedData[editingColumn] = kvp.Value;
                                item.Foreground = UIConstants.READONLYBRUSH;
                                edit.IsReadOnly = true;
                            }
                        }
                    }
                }
                finally
                {
                    IsSelectionMode = false;
                }
            }
            catch (Exception ex)
            {
                // Failures here go to the main window's handler, not
                // ApplicationManager.ManageException as in CreateLayoutGroup.
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

    }
}
