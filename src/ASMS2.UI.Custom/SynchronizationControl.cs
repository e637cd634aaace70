/*
 * Builds a docked screen that lists synchronization profiles in a read-only grid and, when the
 * stored settings ask for it, a second grid of sync aliases filtered to the selected profile. The
 * public commands act on the current row of gridTop: copying, running, deleting, exporting to
 * JSON, or opening a wizard to create or edit a profile, most of them refreshing the grid
 * afterwards. ResetControl builds the whole layout from scratch, so it runs in the constructor and
 * again after Configure saves changed settings. The nested settings class keeps its values as one
 * JSON configuration row read through the shared cache.
 */
using Sydevan.Asms2;
using Sydevan.Asms2.Settings;
using Sydevan.Asms2.Sync;
using Sydevan.Data;
using Sydevan.Data.Business;
using Sydevan.UI;
using Sydevan.UI.Modal;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ASMS2.UI.Custom
{
    public class SynchronizationControl : UserControl
    {
        DockLayoutManager docking;
        MultiGridEditor aliases;
        public MultiGridEditor gridTop;

        public SynchronizationControl()
        {
            ResetControl();
        }

        /// <summary>
        /// Replaces Content with a new DockLayoutManager and new grids on every call, so gridTop
        /// and aliases point at fresh editors afterwards and the old selection handler goes away
        /// with the old grid.
        /// </summary>
        void ResetControl()
        {
            var settings = SynchronizationControlSettings.Instance;
            Content = docking = new DockLayoutManager();
            docking.LayoutRoot = new LayoutGroup() { Orientation = System.Windows.Controls.Orientation.Vertical };

            var grid = gridTop = new MultiGridEditor();
            grid.AddRowCountLabel();
            grid.AllowGridViewsCustomization = true;
            grid.GridViewLayoutsKey = "GridViews_Synchronization";
            grid.SingleGridCaption = "Synchronization Profiles";
            grid.IsReadOnly = true; //just preview here, we need a wizard (and not a grid) for creating, editing or deleing synchronization profiles 

            grid.Factory = () => (Asms2DbContext.GetThreadContext().Set<SyncProfile>());
            docking.LayoutRoot.Items.Add(new LayoutPanel() { ShowCaption = false, Content = grid });

            if (settings.ShowAliasesGrid)
            {
                aliases = new MultiGridEditor();
                aliases.AddRowCountLabel();
                aliases.AllowGridViewsCustomization = true;
                aliases.GridViewLayoutsKey = "GridViews_SyncAliases";
                // Starts with a filter that matches no rows, so the aliases grid stays empty until
                // a profile is selected.
                aliases.Filter = "False";
                aliases.SingleGridCaption = "Synchronization Aliases Log";

                aliases.AddButton("Reset", x => (string)null, "Reset");
                aliases.AddDeleteButton();
                aliases.AddRefreshButton();

                aliases.IsReadOnly = true;
                aliases.Factory = () => (Asms2DbContext.GetThreadContext().Set<SyncAlias>());
                docking.LayoutRoot.Items.Add(new LayoutPanel() { ShowCaption = false, Content = aliases });

                // Keeps the aliases grid in step with the profile grid, for example selecting
                // profile 7 sets the filter to "SyncProfileId = 7", and clearing the selection
                // empties it again.
                grid.SelectionChanged += (sender, e) =>
                {
                    var sp = grid.CurrentItem as SyncProfile;
                    if (sp == null)
                    {
                        aliases.Filter = "False";
                        return;
                    }
                    aliases.Filter = "SyncProfileId = " + sp.Id.ToString();
                };
            }
        }


        /// <summary>
        /// Loads the selected profile by Id, saves a copy of it, then confirms and refreshes;
        /// nothing happens when the row has no Id.
        /// </summary>
        public void CopySync()
        {
            var id = gridTop.CurrentItem.GetValue<Int32?>("Id");
            if (id != null)
            {
                Asms2DbContext.GetThreadContext().Set<SyncProfile>().Single(x => x.Id == id.Value).Copy().Save();
                WpfHelpers.ProcessMessage(UserMessage.OK("Sync profile was copied"));
                gridTop.RefreshData();
            }
        }

        /// <summary>
        /// Opens a two-step wizard: the first step edits the header, the second is built from the
        /// header's mappings, and finishing saves the header entity and returns "OK".
        /// </summary>
        void ShowSyncWizard(SyncHeader header)
        {
            Dialog.ShowWizardDialog(Wizard.CreateWizard(header)
                        .ContinueWith(x => x.CreateNext(x.Entity.GetMappings())
                        .EndWith(y => { x.Entity.Save(); return "OK"; })));
        }

        public void CreateSync()
        {
            var header = Context.Create<SyncHeader>();
            ShowSyncWizard(header);
            gridTop.RefreshData();
        }

        /// <summary>
        /// Runs the selected profile's synchronization and reports the row count it returns.
        /// </summary>
        public void SyncNow()
        {
            var entity = gridTop.CurrentItem;
            if (entity != null)
            {
                int rows = 0;
                var id = entity.GetValue<int>("Id");
                var viewName = entity.GetValue<string>("ViewName");
                var odbTable = entity.GetValue<string>("OdbcTable");
                string fileName = String.Empty;
                // A profile with neither a view name nor an ODBC table takes its data from a file,
                // so the user must pick one; cancelling the dialog ends the command without
                // syncing.
                if ((String.IsNullOrWhiteSpace(viewName)) && (String.IsNullOrWhiteSpace(odbTable)))
                {
                    var ofd = new Microsoft.Win32.OpenFileDialog();
                    ofd.Title = "Please select the sync source file";
                    if (ofd.ShowDialog().GetValueOrDefault())
                        fileName = ofd.FileName;
                    else
                        return;
                }
                // The count is written inside the closure and read after Execute returns, for the
                // message below.
                LongRunning.Execute(() =>
                {
                    rows = SyncProfile.SyncNow(id, fileName, false);
                });
                gridTop.RefreshData();
                DXMessageBox.Show("Synchronized " + rows + " rows", "Sync", MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }

        public async void DeleteSync()
        {
            await gridTop.Delete();
        }

        public void EditSync()
        {
            var entity = gridTop.CurrentItem;
            if (entity != null)
            {
                // The wizard gets a new header that carries only the selected profile's Id.
                var header = Context.Create<SyncHeader>();
                header.ProfileId = entity.GetValue<int>("Id");
                ShowSyncWizard(header);
                gridTop.RefreshData();
            }
        }


        public void Configure()
        {
            var settings = SynchronizationControlSettings.Instance;
            // Saving and rebuilding happen only when the dialog returns true; rebuilding is what
            // adds or removes the aliases grid.
            if (Dialog.ShowDialog("Configuration", settings, x => null, false))
            {
                settings.Save();
                ResetControl();//show or hide aliases grid
            }
        }

        /// <summary>
        /// Returns the selected profile serialized as JSON, or null when the row has no Id.
        /// </summary>
        public string SaveSync()
        {
            var entity = gridTop.CurrentItem;
            var id = entity.GetValue<Int32?>("Id");
            if (id != null)
            {
                return Asms2DbContext.GetThreadContext().Set<SyncProfile>().Single(x => x.Id == id.Value).ToJson();
            }
            return null;
        }

        /// <summary>
        /// Rebuilds a header from JSON and lets the user review it in the wizard before it is
        /// saved.
        /// </summary>
        internal void FromJson(string json)
        {
            var header = SyncHeader.FromJson(json);
            ShowSyncWizard(header);
            gridTop.RefreshData();
        }


        /// <summary>
        /// Settings are stored as one ConfigurationSetting row named by Key, holding this object
        /// serialized as JSON.
        /// </summary>
        public abstract class SynchronizationControlSettings : BusinessEntity
        {
            public static string Key { get { return "SynchronizationControlSettings"; } }

            public override int Save()
            {
                // The cached row only gives the Id; the entity is reloaded in the new context so
                // that context can track and update it.
                var setting = Sydevan.Data.Cache.CacheFactory.Get<ConfigurationSetting>().Where(x => x.SettingName == Key).FirstOrDefault();
                using (var ctx = Asms2DbContext.CreateContext())
                {
                    if (setting != null)
                    {
                        setting = ctx.Set<ConfigurationSetting>().FirstOrDefault(x => x.Id == setting.Id);
                        ctx.Entry(setting).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        setting = ctx.AddNew<ConfigurationSetting>();
                        setting.SettingName = Key;
                        setting.SettingFormat = "JSON";
                        setting.SettingType = "UI";
                    }
                    setting.Settings = Newtonsoft.Json.JsonConvert.SerializeObject(this);
                    ctx.SaveChanges();
                    // Invalidating the cache entry makes the next Instance read see the saved
                    // JSON.
                    Sydevan.Data.Cache.CacheFactory.Invalidate(setting);
                    return 1;
                }
            }

            public static SynchronizationControlSettings Instance
            {
                get
                {
                    // Each read builds a new object, either deserialized into the proxy type
                    // registered for this abstract class or created with defaults when no JSON is
                    // stored, so callers edit a copy until they call Save.
                    var json = Sydevan.Data.Cache.CacheFactory.Get<ConfigurationSetting>().Where(x => x.SettingName == Key).Select(x => x.Settings).FirstOrDefault();
                    if (!String.IsNullOrWhiteSpace(json))
                        return (SynchronizationControlSettings)Newtonsoft.Json.JsonConvert.DeserializeObject(json, Context.GetRules<SynchronizationControlSettings>().ProxyType);
                    else
                        return Context.Create<SynchronizationControlSettings>();
                }
            }

            public virtual bool ShowAliasesGrid { get; set; }
        }
    }
}
