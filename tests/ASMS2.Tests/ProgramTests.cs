using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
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

            workSpace.SelectedData = row;

            var table = workSpace.GetBindingTable();
            Assert.True(row.IsEditing);
            Assert.Equal("Bolt", table.Rows[0]["Name"]);
            workSpace.SelectedData = null;
            Assert.Null(workSpace.GetBindingTable());
        }

        [Fact]
        public void TheArrowsOfTheProductionOrderControlAreResourcesOfTheProgram()
        {
            var names = new List<string>();
            using (var reader = new ResourceReader(typeof(WorkSpace).Assembly.GetManifestResourceStream("ASMS2.g.resources")))
            {
                IDictionaryEnumerator entry = reader.GetEnumerator();
                while (entry.MoveNext())
                {
                    names.Add((string)entry.Key);
                }
            }

            Assert.Empty(new[] { "arrow_right", "arrow_right_plus", "arrow_left", "arrow_left_plus" }
                .Select(x => "images/" + x + ".png").Except(names));
        }
    }
}
