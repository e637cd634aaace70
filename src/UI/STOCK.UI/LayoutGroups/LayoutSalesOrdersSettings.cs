using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;
using Sydevan.Asms2.Settings;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;

namespace ASMS2.UI.LayoutGroups
{
    /// <summary>
    /// Settings of the layout sales orders user control.
    /// </summary>
    public abstract class LayoutSalesOrdersSettings : BusinessEntity
    {
        public static string Key => "LayoutSalesOrdersSettings";

        public override int Save()
        {
            var setting = CacheFactory.Get<ConfigurationSetting>().Where(x => x.SettingName == Key).FirstOrDefault();

            using (var dx = Sydevan.Asms2.Asms2DbContext.CreateContext())
            {
                if (setting != null)
                {
                    setting = dx.Set<ConfigurationSetting>().FirstOrDefault(x => x.Id == setting.Id);
                    dx.Entry(setting).State = System.Data.Entity.EntityState.Modified;
                }
                else
                {
                    setting = dx.AddNew<Sydevan.Asms2.Settings.ConfigurationSetting>();
                    setting.SettingName = Key;
                    setting.SettingFormat = "JSON";
                    setting.SettingType = "UI";
                }

                setting.Settings = JsonConvert.SerializeObject(this);

                dx.SaveChanges();

                CacheFactory.Invalidate(setting);

                return 1;
            }
        }

        public static LayoutSalesOrdersSettings Instance
        {
            get
            {
                var temp = CacheFactory.Get<ConfigurationSetting>().Where(x => x.SettingName == Key).Select(x => x.Settings).FirstOrDefault();

                if (!System.String.IsNullOrWhiteSpace(temp))
                {
                    return (LayoutSalesOrdersSettings)JsonConvert.DeserializeObject(temp, Sydevan.Data.Business.Context.GetRules<LayoutSalesOrdersSettings>().ProxyType);
                }

                return Context.Create<LayoutSalesOrdersSettings>();
            }
        }

        public LayoutSalesOrdersSettings()
        {
            ShowOperations = false;
        }

        [Display(Name = "Show Opertions")]
        public virtual bool ShowOperations { get; set; }
    }
}
