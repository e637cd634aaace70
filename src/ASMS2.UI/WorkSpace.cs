/*
 * Holds the binding state for the editing screens: metadata, lists, the selected row and the
 * product and location edit targets, with every instance setter raising PropertyChanged so bound
 * views refresh. Setting SelectedData rebuilds a one-row ExtendedDataTable through
 * GetBindingTable(true), moves the change handler to the new row and leaves the row in edit mode.
 * Later writes to a "...Name" column of the selected row refresh the matching "_Display..." entry.
 * InltializeSelectedData needs SelectedData and its Properties already set, which GetBindingTable
 * does. The static members only forward to ClientServiceManager.
 */
using ASMS2.BO;
using ASMS2.BO.Generic;
using ASMS2.ClientSVC;
using Sydevan.Asms2;
using Sydevan.Data.Cache;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Collections.ObjectModel;
using Product = Sydevan.Asms2.Product;

namespace ASMS2.UI
{
    /// <summary>
    /// Instance state is per workspace, while metadata trees come from ClientServiceManager on each
    /// read.
    /// </summary>
    public class WorkSpace : INotifyPropertyChanged, IDisposable
    {
        // Interface Data :
        private PropertySet mEntity;
        private PropertySet mProductType;
        private PropertySetTable mLocationType;
        private BindingList mProducts;
        private BindingList mLocations;
        private BindingList mItemLocations;

        // Edit / View :
        private PropertySet mMetaData;
        private BindingList mData;
        private BindingRow mSelectedData;

        // Edit Detail :
        private PropertySet mMetaDataDetail;
        private ObservableCollection<Property> mProperties;

        // Edit Product :
        private Product mProduct;

        // Edit ProductItemLocation :
        private ItemLocation mItemLocation;

        // MoveProduct :
        private ItemLocation mProductItemTo;
        private ItemLocation mProductItemFrom;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given member name; with no subscribers nothing happens.
        /// </summary>
        public void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Not cached here: each read returns whatever ClientServiceManager currently holds.
        /// </summary>
        public static TreeNode<PropertySet> MetadataProductTypes
        {
            get
            {
                return ClientServiceManager.MetadataProductTypes;
            }
        }
        public static TreeNode<PropertySet> MetadataLocationTypes
        {
            get
            {
                return ClientServiceManager.MetadataLocationTypes;
            }
        }
        public static PropertySet MetadataLocationType
        {
            get
            {
                return ClientServiceManager.MetadataLocationType;
            }
        }

        public static void Initialize()
        {

        }

        public void Dispose()
        {
        }

        #region binded properties

        public PropertySet Entity
        {
            get
            {
                return mEntity;
            }
            set
            {
                mEntity = value;
                // CheckDbColumnNames runs only for a non-null value; assigning null still notifies
                // bindings.
                if (value != null) value.CheckDbColumnNames();
                NotifyPropertyChanged("Entity");
            }
        }

        public PropertySet ProductType
        {
            get
            {
                return mProductType;
            }
            set
            {
                mProductType = value;
                if (value != null) value.CheckDbColumnNames();
                NotifyPropertyChanged("ProductType");
            }
        }
        public PropertySetTable LocationType
        {
            get
            {
                return mLocationType;
            }
            set
            {
                mLocationType = value;
                NotifyPropertyChanged("LocationType");
            }
        }

        public BindingList Products
        {
            get
            {
                return mProducts;
            }
            set
            {
                mProducts = value;
                NotifyPropertyChanged("Products");
            }
        }

        public BindingList Locations
        {
            get
            {
                return mLocations;
            }
            set
            {
                mLocations = value;
                NotifyPropertyChanged("Locations");
            }
        }

        public BindingList ItemLocations
        {
            get
            {
                return mItemLocations;
            }
            set
            {
                mItemLocations = value;
                NotifyPropertyChanged("ItemLocations");
            }
        }

        public PropertySet MetaData
        {
            get
            {
                return mMetaData;
            }
            set
            {
                mMetaData = value;
                if (value != null) value.CheckDbColumnNames();
                NotifyPropertyChanged("MetaData");
            }
        }

        public BindingList Data
        {
            get
            {
                return mData;
            }
            set
            {
                mData = value;
                NotifyPropertyChanged("Data");
            }
        }

        public BindingRow SelectedData
        {
            get
            {
                return mSelectedData;
            }
            set
            {
                // The old row is unhooked first, so its later edits no longer update display
                // fields through this workspace.
                if (mSelectedData is not null)
                    mSelectedData.PropertyChanged -= this.SelectedData_PropertyChanged;
                mSelectedData = value;
                // The binding table is prepared before views are notified, so they see a row that
                // is already validated and in edit mode; for a null value the previous table is
                // unbound and null comes back.
                GetBindingTable(true);
                NotifyPropertyChanged("SelectedData");
                // Hooking only after GetBindingTable means the writes it makes to the row, such as
                // zeroed foreign keys and display texts, do not re-enter the handler.
                if (mSelectedData is not null)
                    mSelectedData.PropertyChanged += this.SelectedData_PropertyChanged;
            }
        }
        /// <summary>
        /// For a changed column like "SupplierName", the "Name" suffix is cut to "Supplier",
        /// property-set properties whose DBColumnName matches ignoring case are found, and
        /// "_DisplaySupplier", if present, is rewritten; other changes are ignored.
        /// </summary>
        void SelectedData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectedData.Properties != null &&
                e.PropertyName.EndsWith("Name", StringComparison.InvariantCultureIgnoreCase))
            {
                var props = SelectedData
                    .Properties
                    .Where(x =>
                        x.IsPropertySet &&
                        e.PropertyName
                            .Substring(0, e.PropertyName.Length - "Name".Length)
                            .Equals(x.DBColumnName, StringComparison.CurrentCultureIgnoreCase));

                foreach (var prop in props)
                {
                    var displayName = "_Display" + prop.DBColumnName;
                    if (SelectedData.ContainsKey(displayName))
                    {
                        // A null new value gives text like "Supplier ()" because of the
                        // null-conditional ToString.
                        SelectedData[displayName] = prop.GetDisplayName() + " (" + SelectedData[e.PropertyName]?.ToString() + ")";
                    }
                }
            }
        }

        /// <summary>
        /// Lets callers refresh SelectedData bindings without rebuilding the binding table.
        /// </summary>
        public void NotifySelectedDataChanged()
        {
            NotifyPropertyChanged("SelectedData");
        }


        public PropertySet MetaDataDetail
        {
            get
            {
                return mMetaDataDetail;
            }
            set
            {
                mMetaDataDetail = value;
                if (value != null) value.CheckDbColumnNames();
                NotifyPropertyChanged("MetaDataDetail");
            }
        }

        public ObservableCollection<Property> Properties
        {
            get
            {
                return mProperties;
            }
            set
            {
                mProperties = value;
                NotifyPropertyChanged("Properties");
            }
        }

        public Product Product
        {
            get
            {
                return mProduct;
            }
            set
            {
                mProduct = value;
                NotifyPropertyChanged("Product");
            }
        }

        public ItemLocation ItemLocation
        {
            get
            {
                return mItemLocation;
            }
            set
            {
                mItemLocation = value;
                NotifyPropertyChanged("ItemLocation");
            }
        }

        public ItemLocation ProductItemTo
        {
            get
            {
                return mProductItemTo;
            }
            set
            {
                mProductItemTo = value;
                NotifyPropertyChanged("ProductItemTo");
            }
        }

        public ItemLocation ProductItemFrom
        {
            get
            {
                return mProductItemFrom;
            }
            set
            {
                mProductItemFrom = value;
                NotifyPropertyChanged("ProductItemFrom");
            }
        }

        #endregion

        #region binding table (last edited)
        /// <summary>
        /// The last table built; kept so calls without create can hand it back while it is still
        /// bound to the same row.
        /// </summary>
        ExtendedDataTable bindingTable = null;
        /// <summary>
        /// Returns a table whose single row is bound to SelectedData; with create it always builds
        /// a new one, without create it returns the cached table only if still bound to
        /// SelectedData, and otherwise returns null.
        /// </summary>
        public ExtendedDataTable GetBindingTable(bool create = false)
        {
            if (SelectedData != null)
            {
                if (SelectedData.Properties == null)
                {
                    // Metadata is looked up by the row's TypeId; a missing TypeId reads as 0.
                    SelectedData.Properties = ClientServiceManager.GetMetaDataFromData(SelectedData, SelectedData.GetIntOrZero("TypeId")).Properties.ToList();
                }

                if (create)
                {
                    // With create the property list is always reloaded, even right after the lazy
                    // load above.
                    SelectedData.Properties = ClientServiceManager.GetMetaDataFromData(SelectedData, SelectedData.GetIntOrZero("TypeId")).Properties.ToList();

                    SelectedData.Validate(true);
                    // Detaches the previous table from its row before it is replaced.
                    if (bindingTable != null) bindingTable.SetBoundRow(null);
                    var sw = Stopwatch.StartNew();
                    bindingTable = new ExtendedDataTable();
                    bindingTable.TableName = "EditingRow";

                    // Antes de inicializar a tabela de binding, comprova que as FK estejam classificadas,
                    // para corriigr caso alguma linha não carregou o campo NAME.
                    bindingTable.SetBoundRow(SelectedData);
                    var typeId = SelectedData.GetIntOrZero("TypeId");
                    // A positive TypeId uses the cached type's NameFormula to resolve reference
                    // names; otherwise references are refreshed with no formula.
                    if (typeId > 0)
                    {
                        var propSet = CacheFactory.Get<PropertySetTable>(typeId);
                        bindingTable.DataSet.RefreshReferences(propSet.NameFormula);
                    }
                    else
                    {
                        bindingTable.DataSet.RefreshReferences(null);
                    }
                    // The table built from one bound row, so index 0 is that row.
                    var bindingRow = bindingTable.Rows[0] as ExtendedDataRow;

                    // Se é uma nova linha entitie inicializa as fk com zeo:
                    if (bindingRow.Id == 0)
                    {
                        foreach (var fk in bindingTable.GetForeignKeyColumns())
                        {
                            bindingRow[fk.Column] = 0;
                        }
                    }

                    // Pega as FKs da tabela com ReferenceSiblings é ReferencedTable
                    var fks = bindingTable
                        .GetForeignKeyColumns()
                        .Where(x => x.ReferenceSiblings.Any(n => n.ReferencedColumn.IsNameColumn));

                    // fk é a coluna da tabela da entidade que tem a referérncia para uma coluna IsNameColumn:
                    foreach (var fk in fks)
                    {
                        // Vai na tabela referenciada para ajustar o ID referenciado:
                        var refid = fk.Get<int?>(bindingRow);

                        // Prepara a FK se não tinha correspondencia para classificação de referência
                        if (refid != null)
                        {
                            var refRow = fk.ReferencedTable.GetRow(refid.Value);
                            // A referenced row with a blank Name gets "(initial)" so the reference
                            // still has text to classify.
                            if (refRow != null && refRow["Name"].ToString().Trim().Length == 0)
                            {
                                refRow["Name"] = "(initial)";
                                // AcceptChanges keeps the placeholder from counting as a pending
                                // change on the referenced table.
                                refRow.AcceptChanges();
                            }
                        }
                        // Matching is by column name ignoring case; a foreign key "Supplier" maps
                        // to name column "SupplierName" and display key "_DisplaySupplier".
                        var rp = SelectedData
                            .Properties
                            .FirstOrDefault(x => x.DBColumnName.Equals(fk.Name, StringComparison.InvariantCultureIgnoreCase));
                        if (rp != null)
                        {
                            var name = rp.DBColumnName + "Name";
                            var displayName = "_Display" + rp.DBColumnName;

                            // When the display key does not exist yet, the pending edit is
                            // cancelled before the key is written; editing is reopened below.
                            if (!SelectedData.ContainsKey(displayName))
                            {
                                SelectedData.CancelEdit();
                            }

                            // With display name "Supplier" and name value "Acme" this stores
                            // "Supplier (Acme)".
                            SelectedData[displayName] = rp.GetDisplayName() + " (" + SelectedData[name] + ")";
                        }
                    }

                    // Callers always receive the row in edit mode, whether the table is new or
                    // reused.
                    if (!SelectedData.IsEditing)
                    {
                        SelectedData.BeginEdit();
                    }
                    return bindingTable;
                }
                else
                {
                    // Reuse requires the cached table to still be bound to this exact row;
                    // otherwise null is returned.
                    if (bindingTable != null && bindingTable.IsBoundRow(SelectedData))
                    {
                        if (!SelectedData.IsEditing)
                        {
                            SelectedData.BeginEdit();
                        }
                        return bindingTable;
                    }
                }
            }
            else
            {
                // No selection: the old table is unbound and null is returned.
                if (bindingTable != null) bindingTable.SetBoundRow(null);
            }
            return null;
        }
        #endregion

        #region InltializeSelectedData
        /// <summary>
        /// Writes default values into SelectedData; SelectedData and its Properties must be
        /// non-null, so call it after GetBindingTable has loaded them.
        /// </summary>
        internal void InltializeSelectedData()
        {
            var ps = TypeDescriptor.GetProperties(typeof(object));
            // Properties with Id 0 or less have no stored definition and are skipped.
            foreach (Property property in SelectedData.Properties.Where(x => x.Id > 0))
            {
                // The full definition is fetched by id because it carries the default value
                // expression.
                Property propInterface = ClientServiceManager.GetPropertyById(property.Id, true);
                if (propInterface.HasDefaultValue)
                {
                    // The expression is evaluated against the row itself, so defaults can depend
                    // on other columns already set, in property-list order.
                    SelectedData[property.DBColumnName] = ExtendedDataSet.Evaluator(propInterface.DefaultValueExpression, SelectedData);
                }
            }
        }
        #endregion
    }
}
