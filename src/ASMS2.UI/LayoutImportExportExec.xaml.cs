/*
 * Hosts the import/export screen and the static entry points that run export, delete, import and
 * reception jobs. The constructor localizes captions, wires the two buttons to the wizard starters
 * and re-applies license checks whenever the license device is found or lost. Each wizard starter
 * builds an execution with Context.Create and sets its profile and parameters. It then chains
 * wizard pages with ContinueWith/EndWith and shows them through Dialog.ShowWizardDialog, reporting
 * errors to ApplicationManager.ManageException. Reception and product paths save a preview and
 * check its first row, optionally printing a label through the fire-and-forget PreviewLabel;
 * ExecuteSilentReception throws its errors to the caller instead.
 */
using Sydevan.Asms2;
using Sydevan.Asms2.Delete;
using Sydevan.Asms2.Export;
using Sydevan.Asms2.Import;
using Sydevan.Asms2.Localization;
using Sydevan.Asms2.Reception;
using Sydevan.Data;
using Sydevan.Data.Business;
using Sydevan.Data.Dynamic;
using Sydevan.UI;
using Sydevan.UI.Modal;
using ASMS2.BL;
using ASMS2.BO;
using ASMS2.BO.EF;
using ASMS2.ClientSVC;
using ASMS2.Common;
using ASMS2.DAL;
using ASMS2.UI.Reports;
using DevExpress.Xpf.Bars;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ASMS2.UI
{
    /// <summary>
    /// Interaction logic for LayoutImportExportExec.xaml
    /// </summary>
    public partial class LayoutImportExportExec : UserControl
    {
        public LayoutImportExportExec()
        {
            try
            {
                InitializeComponent();
                
                ButtonImportInvoke.Content = Languages.GetLocalizedString("startImportButton");
                ButtonExportInvoke.Content = Languages.GetLocalizedString("startExportButton");
                ButtonRefresh.Content = Languages.GetLocalizedString("refreshButton");
                PanelLog.Caption = Languages.GetLocalizedString("importExportLog");
                ActionsGroup.Header = Languages.GetLocalizedString("importExportActions");

                ButtonImportInvoke.ItemClick += ButtonImportInvoke_ItemClick;
                ButtonExportInvoke.ItemClick += ButtonExportInvoke_ItemClick;
                Loaded += LayoutImportExportExec_Loaded;
                UIConfigurationOptions.InitializeLayoutManager(DockManagerLayoutGroupImportExportExec);

               // ApplyLicense sets control properties, which WPF allows only on the control's own
               // thread, so both license event handlers route it through Dispatcher.Invoke.
               Sydevan.SydevanLibrary.SydevanInfo.ProductLicenseActivation.Default.CodeMeterFound += (x, y) =>
               {
                   Dispatcher.Invoke(new Action(() => ApplyLicense()));
               };
               Sydevan.SydevanLibrary.SydevanInfo.ProductLicenseActivation.Default.CodeMeterLost += (x, y) =>
              {
                 
                  Dispatcher.Invoke(new Action(() => ApplyLicense()));

              };

                // Applied once at construction so the initial state matches the current license
                // before any found/lost event fires.
                ApplyLicense();
            }
            catch (Exception e)
            {
                ApplicationManager.ManageException(e);
            }
        }

        private void ApplyLicense()
        {
            // Export stays visible if any one of the three export-format modules is licensed; it
            // is hidden only when all three are missing.
            if (!ApplicationManager.HasModule("EXT_EXPORT_JSON") &&
                !ApplicationManager.HasModule("EXT_EXPORT_TXT") &&
                !ApplicationManager.HasModule("EXT_EXPORT_Xml"))
            {
                ButtonExportInvoke.IsVisible = false;
            }
            else
            {
                ButtonExportInvoke.IsVisible = true;
            }

            // The whole control is disabled unless some export or import profile count is above
            // zero, e.g. counts 0 and 0 disable it, while 0 and 2 enable it.
            this.IsEnabled = ApplicationManager.NofModule("EXT_NOOFEXPORTPROF") > 0 || ApplicationManager.NofModule("EXT_NOOFIMPORTPROF") > 0;
        }
        private void ButtonExportInvoke_ItemClick(object sender, ItemClickEventArgs e)
        {
            StartExportWizard(null);
        }

        /// <summary>
        /// A null profileId, as the toolbar button passes, leaves the profile unset on the
        /// execution.
        /// </summary>
        public static void StartExportWizard(int? profileId)
        {

            try
            {
                var execution = Context.Create<ExportExecution>();
                execution.ExportProfileId = profileId;

                // Three stages: the execution page, a page built from GetResult(), and an end step
                // that saves and reports the saved count and the target file name.
                Dialog.ShowWizardDialog(Wizard
                    .CreateWizard<ExportExecution>(execution)
                    .ContinueWith(x => x.CreateNext(x.Entity.GetResult()).EndWith(r =>
                     {
                         var recs = r.Entity.Save();
                         return $"{recs} {Languages.GetLocalizedString("itemsExportedTo")} {r.Entity.FileName}";
                     }))
                );
                // Runs once ShowWizardDialog has returned, with the execution object as the
                // audited item.
                ASMS2.DAL.DAL_Audit.InsertAuditEntry(Environment.UserName, AuditEntryType.ExportToFile, AuditEventSource.UserAction, execution);

            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }




        /// <summary>
        /// Same shape as StartExportWizard but for DeleteExecution: the profile id goes into
        /// ExportProfileId and the end step returns a fixed finished message rather than a count.
        /// </summary>
        public static void StartDeleteWizard(int? profileId)
        {

            try
            {
                var execution = Context.Create<DeleteExecution>();
                execution.ExportProfileId = profileId;

                Dialog.ShowWizardDialog(Wizard
                    .CreateWizard<DeleteExecution>(execution)
                    .ContinueWith(x => x.CreateNext(x.Entity.GetResult()).EndWith(y =>
                    {

                        return UserMessage.OK("Finished execution");
                    }))
                );

                ASMS2.DAL.DAL_Audit.InsertAuditEntry(Environment.UserName, AuditEntryType.DeleteRows, AuditEventSource.UserAction, execution);
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }
        /// <summary>
        /// Runs a reception import with no dialog, taking location, product, quantity and purchase
        /// order straight from the arguments. It saves the preview and checks only its first row.
        /// Nothing is caught here, so a missing reception profile or a row error message throws to
        /// the caller.
        /// </summary>
        public static void ExecuteSilentReception(int locationid, int productid, int quantity, string purchaseOrder)
        {
            var prof = ConfigManager.ReceptionProfileId;
            if (prof.HasValue)
            {
                int magprof = prof.GetValueOrDefault();
                var importmag = Context.Create<ImportExecution>();

                importmag.EntityTypePrefix = null;
                importmag.ImportProfileId = magprof;
                importmag.Parameters.SetLocationId(locationid);
                importmag.Parameters.SetProductId(productid);
                importmag.Parameters.SetQuantity(quantity);
                importmag.Parameters.SetPurchaseOrder(purchaseOrder);

                var res = importmag.Preview();
                res.Save();
                var rres = res.Rows.First();
                // The product is loaded twice: once as the service object, used to find the label
                // and its product type, and once as the data-model entity, whose dictionary
                // supplies the printed values.
                if (importmag.Parameters.ShouldPrint())
                {
                    var prod = ClientServiceManager.GetProductById(productid);
                    // The filter is a string expression built from the numeric id; indexing [0]
                    // throws if no product matches.
                    var realprod = (Sydevan.Asms2.Product)Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.Product>().SelectAll().Where($"Id={productid}").ToLocalList()[0];
                    PreviewLabel(prod, realprod.ToDictionary(), 1);

                }
                if (!string.IsNullOrWhiteSpace(rres.ErrorMessage))
                    throw new Exception(rres.ErrorMessage);
            }
            else throw new InvalidOperationException("ReceptionProfileId setting is missing");
        }

        /// <summary>
        /// async void, so callers cannot await it or see its exceptions, which are caught below.
        /// Task.Yield returns control to the caller at once, and the rest runs as a continuation.
        /// </summary>
        public static async void StartReceptionWizard(int id)
        {
            try
            {

                await Task.Yield();
                var prof = ConfigManager.ReceptionProfileId;
                if (prof.HasValue)
                {
                    int magprof = prof.GetValueOrDefault();
                    var importmag = Context.Create<ImportExecution>();

                    importmag.EntityTypePrefix = null;
                    importmag.ImportProfileId = magprof;
                    // Only the location is preset, unlike ExecuteSilentReception; the single-page
                    // wizard's EndWith step does the preview, save and label print.
                    importmag.Parameters.SetLocationId(id);


                    var wizard = Wizard.CreateWizard<ImportExecution>(importmag)
                        .EndWith(x =>
                        {
                            var res = x.Entity.Preview();
                            res.Save();
                            var rres = res.Rows.First();


                            // Labels are printed only for reception rows, using the product id of
                            // the saved reception entity.
                            if (rres.Entity is ReceptionEntity receptionresult)
                            {


                                if (importmag.Parameters.ShouldPrint())
                                {
                                    var prod = ClientServiceManager.GetProductById(receptionresult.ProductId);
                                    var realprod = (Sydevan.Asms2.Product)Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.Product>().SelectAll().Where($"Id={receptionresult.ProductId}").ToLocalList()[0];
                                    PreviewLabel(prod, realprod.ToDictionary(), 1);
                                }
                            }

                            // A non-blank error message on the first row becomes an exception in
                            // place of the success text.
                            if (!string.IsNullOrWhiteSpace(rres.ErrorMessage))
                                throw new Exception(rres.ErrorMessage);
                            return "Saved successfully";

                        });

                    // The dialog is shown through the main window's dispatcher so it opens on the
                    // UI thread even though this method resumed after an await.
                    await ApplicationManager.MainWindow.Dispatcher.InvokeAsync(() => Dialog.ShowWizardDialog(wizard));

                }
                else
                    throw new InvalidOperationException("ReceptionProfileId setting is missing");
            }
            catch (Exception e)
            {
                ApplicationManager.ManageException(e);
            }
        }


        /// <summary>
        /// Returns the dialog's result, or false after reporting an exception. When entityType is
        /// given without a profileId, the execution's first import profile is used, or null if it
        /// has none; a given id is passed to SetPrototype.
        /// </summary>
        public static bool StartImportWizard(int? profileId, int? id = null, string entityType = null, bool prototypeOnly = false)
        {

            try
            {

                var importmag = Context.Create<ImportExecution>();
                importmag.EntityTypePrefix = entityType;
                if (!string.IsNullOrEmpty(entityType) && !profileId.HasValue)
                    profileId = importmag.ImportProfiles.Select(x => (int?)x.Id).FirstOrDefault();
                importmag.ImportProfileId = profileId;
                if (id.HasValue)
                {
                    importmag.Parameters.SetPrototype(id);
                }
                Wizard<ImportExecution> wizard = null;
                // Profiles with a source file get a three-step flow: preview, save, then a
                // summary. For example, 8 successful rows out of 10 previewed gives "8 rows
                // imported; 2 rows skipped". Other profiles use one page that previews, saves and
                // inspects the first row.
                if (importmag.Parameters != null && importmag.Parameters.HasSourceFile())
                {
                    wizard = Wizard.CreateWizard<ImportExecution>(importmag)
                     .ContinueWith(p =>
                     {
                         var results = p.Entity.Preview();
                         return p.CreateNext(results)
                         .ContinueWith(r =>
                         {

                             r.Entity.Save();
                             return r.CreateNext(r.Entity).EndWith(rs =>
                             {
                                 var imported = rs.Entity.Rows.Count(p => p.Success);
                                 return $"{imported} {Languages.GetLocalizedString("rowsImported")}; {rs.Entity.Preview.Count() - imported} {Languages.GetLocalizedString("rowsSkipped")}";

                             });
                         });
                     });
                }
                else wizard = Wizard.CreateWizard<ImportExecution>(importmag)
                     .EndWith(x =>
                     {
                         var res = x.Entity.Preview();
                         res.Save();
                         var rres = res.Rows.First();
                         // Here an error aborts only when the row's Id also equals 0; a row with
                         // an id and a message goes on to the printing checks.
                         if (!string.IsNullOrWhiteSpace(rres.ErrorMessage) && Equals(rres.Id, 0))
                             throw new Exception(rres.ErrorMessage);


                         if (rres.Entity is ReceptionEntity receptionresult)
                         {


                             if (importmag.Parameters.ShouldPrint())
                             {
                                 var prod = ClientServiceManager.GetProductById(receptionresult.ProductId);
                                 var realprod = (Sydevan.Asms2.Product)Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.Product>().SelectAll().Where($"Id={receptionresult.ProductId}").ToLocalList()[0];
                                 PreviewLabel(prod, realprod.ToDictionary(), 1);
                             }
                             
                         }
                         // Product rows print LabelCount() copies from the saved entity's own
                         // values and return the label-opened message; the reception branch above
                         // prints one copy.
                         if (importmag.Parameters.ShouldPrint() && rres.Entity is Sydevan.Asms2.Product)
                         {
                             PreviewLabel(ClientServiceManager.GetProductById(rres.Id), rres.Entity.ToDictionary(), importmag.Parameters.LabelCount());
                             return Languages.GetLocalizedString("productSavedOpenLabel");
                         }
                         return "Saved successfully";

                     });

                 
                return Dialog.ShowWizardDialog(wizard);


            }
            catch (Exception e)
            {
                ApplicationManager.ManageException(e);
                return false;
            }
        }

        /// <summary>
        /// async void and fire-and-forget, so callers go on before printing starts. The label
        /// lookup runs on the thread pool through Task.Run, and the await resumes on the captured
        /// synchronization context, if any. Errors from the lookup or the print are reported, not
        /// thrown.
        /// </summary>
        private static async void PreviewLabel(ASMS2.BO.Product prod, IDictionary<string, object> data, int count)
        {
            try
            {
                var labelSetting = await Task.Run(() => ReportsLogic.FindLabel(prod.BindingRow));
                var reportManager = new ReportManager(labelSetting);
                reportManager.Print(prod.ProductTypeId, data, count);
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        private void ButtonImportInvoke_ItemClick(object sender, ItemClickEventArgs e)
        {
            StartImportWizard(null);
        }



        private void LayoutImportExportExec_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void RefreshGrid()
        {
        }

    }


}
