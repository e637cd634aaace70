/*
 * Checks that settings classes declared abstract, with their rules and trigger registered in a
 * static constructor, are made by Context.Create as instances of a generated proxy type that
 * shares its base's rules. It also checks that read-only rules and triggers act on that proxy and
 * that a Json.NET round trip into rules.ProxyType keeps both values and behaviour. A last test
 * projects layouts and component items into view types and filters the items with a criteria
 * string.
 */
using System.Linq;
using Newtonsoft.Json;
using Sydevan.Asms2.Production;
using Sydevan.Data;
using Sydevan.Data.Business;
using Sydevan.Data.Dynamic;
using Xunit;

namespace ASMS2.Tests
{
    public class SettingsProxyTests
    {
        /// <summary>The pattern of the screens' settings (ProductionOrdersControlSettings), nested in WPF controls that tests cannot load.</summary>
        public abstract class ControlSettings : BusinessEntity
        {
            /// <summary>
            /// Runs once, when the type is first used. In each rule, the second lambda is the
            /// condition under which the first lambda's property is read-only, and the optional
            /// text is the message IsReadOnly hands back.
            /// </summary>
            static ControlSettings()
            {
                Context.AddReadOnlyRule<ControlSettings>(x => x.ShowOptimizeButton, x => !x.ShowGrid);
                Context.AddReadOnlyRule<ControlSettings>(x => x.ImportProfile1, x => !x.ShowRightButton, "needs the button");
                // Sets ShowOptimizeButton to false when ShowGrid turns false. The second test
                // shows that it fires only when the condition changes to true, not on every set
                // while it holds.
                Context.AddTrigger<ControlSettings>(x => !x.ShowGrid, x => x.ShowOptimizeButton = false);
            }

            /// <summary>
            /// Protected because the class is abstract; a created instance starts with the grid and
            /// the right button shown.
            /// </summary>
            protected ControlSettings()
            {
                ShowGrid = true;
                ShowRightButton = true;
            }

            /// <summary>
            /// Virtual, so a derived proxy type can override each property.
            /// </summary>
            public virtual bool ShowGrid { get; set; }
            public virtual bool ShowOptimizeButton { get; set; }
            public virtual bool ShowRightButton { get; set; }
            public virtual int? ImportProfile1 { get; set; }
        }

        [Fact]
        public void AbstractSettingsAreMadeAsProxiesThatKeepRulesAndTriggersThroughJson()
        {
            ControlSettings settings = Context.Create<ControlSettings>();
            BusinessRules rules = Context.GetRules<ControlSettings>();

            Assert.True(settings.ShowGrid);
            // The proxy's own type maps to the same rules object, so rules looked up from an
            // instance at runtime are those registered for ControlSettings.
            Assert.Same(rules, Context.GetRules(settings.GetType()));
            Assert.False(rules.IsReadOnly(settings, nameof(ControlSettings.ShowOptimizeButton), out _));
            settings.ShowRightButton = false;
            Assert.True(rules.IsReadOnly(settings, nameof(ControlSettings.ImportProfile1), out string message));
            Assert.Equal("needs the button", message);

            settings.ShowOptimizeButton = true;
            settings.ImportProfile1 = 4;
            string json = JsonConvert.SerializeObject(settings);
            // The target is rules.ProxyType and not the abstract class, which Json.NET cannot
            // instantiate.
            var read = (ControlSettings)JsonConvert.DeserializeObject(json, rules.ProxyType);

            Assert.Equal(rules.ProxyType, read.GetType());
            // All four values come back as written, including ShowRightButton false and
            // ImportProfile1 4.
            Assert.Equal((true, true, false, 4), (read.ShowGrid, read.ShowOptimizeButton, read.ShowRightButton, read.ImportProfile1));

            // Turning ShowGrid false fires the trigger, which clears ShowOptimizeButton, and the
            // read-only rule on that property now holds as well.
            read.ShowGrid = false;
            Assert.False(read.ShowOptimizeButton);
            Assert.True(rules.IsReadOnly(read, nameof(ControlSettings.ShowOptimizeButton), out _));
        }

        [Fact]
        public void TriggerRunsOnlyWhenItsConditionBecomesTrue()
        {
            ControlSettings settings = Context.Create<ControlSettings>();
            settings.ShowGrid = false;
            settings.ShowOptimizeButton = true;

            // ShowGrid is already false when it is set again, and ImportProfile1 is an unrelated
            // property. Neither makes the condition become true, so the ShowOptimizeButton set
            // just before stays true.
            settings.ShowGrid = false;
            settings.ImportProfile1 = 2;

            Assert.True(settings.ShowOptimizeButton);
        }

        [Fact]
        public void ViewsOfLayoutsAndTheirItemsKeepTheirSourceAndFilterByLayout()
        {
            // One layout with Id 3, and two items of which only Id 1 belongs to layout 3.
            var layouts = new[] { new Layout { Id = 3, IdPO = 7, SeqNo = 2 } }.AsQueryable();
            var items = new[] { new ComponentItem { Id = 1, IdLayout = 3 }, new ComponentItem { Id = 2, IdLayout = 4 } }.AsQueryable();

            LayoutView view = layouts.CreateProjection<LayoutView>().Single();
            // The criteria text is applied to the projection, yet GetSourceType still reports
            // ComponentItem, the type the projection was made from.
            IQueryable shown = CriteriaFilter.Apply(items.CreateProjection<ComponentItemView>(), "IdLayout = 3");

            Assert.Equal((3, (int?)7, 2), (view.Id, view.IdPO, view.SeqNo));
            Assert.Equal(new[] { 1 }, shown.Cast<ComponentItemView>().Select(x => x.Id));
            Assert.Equal(typeof(ComponentItem), shown.GetSourceType());
        }
    }
}
