/*
 * Tests two UI-side helpers: picking label definitions out of the configuration settings, and
 * WorkSpace binding a selected row for editing. Parallel test runs are turned off for the whole
 * assembly, so tests that replace shared static state, such as cache contents or service
 * delegates, run one at a time.
 */
using System.Collections.Generic;
using System.Linq;
using ASMS2.BO;
using ASMS2.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ASMS2.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void ProductLabelDefinitionsAreTheLabelProductSettings()
        {
            ConfigurationSettingManager.ConfiguratonSettings = new List<ConfigurationSetting>
            {
                new ConfigurationSetting { SettingName = "Small", SettingType = "labelproduct" },
                new ConfigurationSetting { SettingName = "Grid", SettingType = "Grid" },
                new ConfigurationSetting { SettingName = "Large", SettingType = "LabelProduct" },
            };

            // SettingType is matched without regard to case: "labelproduct" and "LabelProduct"
            // count and "Grid" does not, and the original order is kept.
            var labels = ConfigurationSettingManager.GetProductLabelDefs();

            Assert.Equal(new[] { "Small", "Large" }, labels.Select(x => x.SettingName));
        }

        [Fact]
        public void SelectedRowIsBoundForEditing()
        {
            var row = new BindingRow();
            row["Id"] = 0;
            row["Name"] = "Bolt";
            var workSpace = new WorkSpace();

            // Setting SelectedData starts editing on the row and binds it into a table; setting
            // null removes the table.
            workSpace.SelectedData = row;

            var table = workSpace.GetBindingTable();
            Assert.True(row.IsEditing);
            Assert.Equal("Bolt", table.Rows[0]["Name"]);
            workSpace.SelectedData = null;
            Assert.Null(workSpace.GetBindingTable());
        }
    }
}
