/*
 * Checks the reservation view query, which joins reservations, projects, products and location
 * movements, and ProjectCompletion's check against the open quantity. The Reservations helper
 * builds all sources in memory; a movement belongs to a project through its Reference text.
 */
using System.Linq;
using Sydevan.Asms2;
using Sydevan.Asms2.ItemLocation;
using Sydevan.Asms2.Reservations;
using Xunit;

namespace ASMS2.Tests
{
    public class ReservationTests
    {
        /// <summary>Project 1 reserved 10 boards and took back 3, and 2 of them moved out for it; it also reserved 4 screws. Project 2 used all its 5 boards.</summary>
        private static IQueryable<ReservationView> Reservations(int? productTypeId = null)
        {
            var reservations = new[]
            {
                new Reservation { Id = 1, ProjectId = 1, ProductId = 10, Quantity = 10 },
                new Reservation { Id = 2, ProjectId = 1, ProductId = 10, Quantity = -3 },
                new Reservation { Id = 3, ProjectId = 1, ProductId = 11, Quantity = 4 },
                new Reservation { Id = 4, ProjectId = 2, ProductId = 10, Quantity = 5 }
            };
            var projects = new[] { new Project { Id = 1, Name = "Kitchen" }, new Project { Id = 2, Name = "Hall" } };
            var products = new[] { new Product { Id = 10, TypeId = 7, Name = "Board" }, new Product { Id = 11, TypeId = 8, Name = "Screw" } };
            var movements = new[]
            {
                new ProductLocationMovement { ProductId = 10, Quantity = 2, Reference = "1" },
                new ProductLocationMovement { ProductId = 10, Quantity = 5, Reference = "2" },
                new ProductLocationMovement { ProductId = 10, Quantity = 9, Reference = "" }
            };
            // productTypeId keeps only products of that type; null keeps them all.
            return ReservationView.CreateQuery<ReservationView>(reservations.AsQueryable(), projects.AsQueryable(), products.AsQueryable(),
                movements.AsQueryable(), productTypeId);
        }

        [Fact]
        public void TheOpenQuantityIsWhatTheProjectReservedLessWhatMovedOutForIt()
        {
            var rows = Reservations().ToList().OrderBy(x => x.ProjectId).ThenBy(x => x.ProductId)
                .Select(x => (x.Id, x.ProjectName, x.ProductId, x.Quantity, x.UsedQuantity)).ToList();
            // Kitchen boards: 10 − 3 = 7 reserved, reported under Id 2, and 2 moved with Reference
            // "1". Hall: 5 reserved and 5 moved. The 9 with an empty Reference count for no
            // project.
            Assert.Equal(new[] { (2, "Kitchen", 10, 7, 2), (3, "Kitchen", 11, 4, 0), (4, "Hall", 10, 5, 5) }, rows);
            // Type 8 holds only the Screw (11).
            Assert.Equal(new[] { 11 }, Reservations(8).Select(x => x.ProductId));

            var completion = new ProjectCompletion { ProjectId = 1, Product = 10, Quantity = 6 };
            completion.RefreshProducts(Reservations());
            // Open quantity is 7 − 2 = 5, so asking for 6 sets an error naming it, and asking for
            // 5 clears the error to "".
            Assert.Equal(5, completion.OpenQuantity);
            Assert.Contains("open quantity, 5", completion.Error);
            completion.Quantity = 5;
            Assert.Equal("", completion.Error);
        }
    }
}
