/*
 * Tests the child types of location types and how locations are saved. The class swaps the static
 * ClientServiceManager.RunCommand delegate, which takes a command text and its values, for a
 * recorder and restores it in Dispose. The Database commands collection stops other classes that
 * swap the same delegate from running at the same time.
 */
using System;
using System.Collections.Generic;
using ASMS2.BO;
using ASMS2.ClientSVC;
using Sydevan.Asms2;
using Sydevan.Data.Cache;
using Xunit;

namespace ASMS2.Tests
{
    [Collection("Database commands")]
    public class LocationTypeTests : IDisposable
    {
        private readonly Func<string, object[], object> mRunCommand = ClientServiceManager.RunCommand;

        public void Dispose()
        {
            ClientServiceManager.RunCommand = mRunCommand;
        }

        [Fact]
        public void AllowedChildTypesAreTheTypesRowsAndATypeComesWithItsSubtypes()
        {
            // Type 1 allows 3 and 4, and 3 allows 5. The assertions expect only the direct rows,
            // so 5 does not appear under 1, and 5 has no children.
            CacheFactory.Put(new[]
            {
                new PropertySetSets { Id = 1, ChildId = 3 },
                new PropertySetSets { Id = 1, ChildId = 4 },
                new PropertySetSets { Id = 3, ChildId = 5 }
            });

            Assert.Equal(new[] { 3, 4 }, new PropertySetTable { Id = 1 }.GetChildPropertySets());
            Assert.Equal(new[] { 5 }, new PropertySetTable { Id = 3 }.GetChildPropertySets());
            Assert.Empty(new PropertySetTable { Id = 5 }.GetChildPropertySets());
        }
    
        [Fact]
        public void ANewLocationIsInsertedWithItsTypesColumnsAndAStoredOneWritesOnlyWhatChanged()
        {
            // Shelf, type 91, is a child of Location, type 90, and each set has one property
            // column.
            CacheFactory.Put(new[]
            {
                new PropertySetTable { Id = 90, Name = "Location", Type = 2 },
                new PropertySetTable { Id = 91, Name = "Shelf", Type = 2, ParentId = 90 }
            });
            CacheFactory.Put(new[]
            {
                new Property { Id = 900, PropertySetId = 90, Name = "Code", DBColumnName = "P900_Code" },
                new Property { Id = 910, PropertySetId = 91, Name = "Levels", DBColumnName = "P910_Levels" }
            });
            var commands = new List<string>();
            // The recorder gives 7 as the result of every command, which an insert takes as the
            // new Id.
            ClientServiceManager.RunCommand = (text, values) =>
            {
                commands.Add(text + " | " + string.Join(",", values));
                return 7;
            };

            // Defaults for type 91 give a row with the columns of 91 and its parent 90, plus
            // TypeId. The insert writes all of them, the unset P900_Code showing as empty in the
            // recorded values, and the 7 from OUTPUT INSERTED.[Id] becomes the row's Id.
            BindingRow created = ClientServiceManager.GetStorageTypeDefaults(91);
            created["P910_Levels"] = 4;
            Assert.True(ClientServiceManager.UpdateLocation(created));
            Assert.Equal(7, created["Id"]);
            Assert.False(created.IsDirty);

            var stored = new BindingRow(new Dictionary<string, object> { ["Id"] = 3, ["Name"] = "A1", ["P900_Code"] = "X" });
            Assert.False(stored.IsDirty);
            stored["Name"] = "A2";
            Assert.True(stored.IsDirty);
            // Only the changed Name goes into the UPDATE, keyed by Id 3. The row is clean after
            // that, and SystemUpdateLocation records no further command, since the list holds just
            // two.
            Assert.True(ClientServiceManager.UpdateLocation(stored));
            ClientServiceManager.SystemUpdateLocation(stored);
            Assert.Equal(new[]
            {
                "INSERT INTO [Location] ([P900_Code], [P910_Levels], [TypeId]) OUTPUT INSERTED.[Id] VALUES (@p0, @p1, @p2) | ,4,91",
                "UPDATE [Location] SET [Name] = @p0 WHERE [Id] = @p1 | A2,3"
            }, commands);

            // When the command throws, UpdateLocation returns false instead of throwing. The row
            // stays dirty, and its initial values keep the last saved A2.
            ClientServiceManager.RunCommand = (text, values) => throw new InvalidOperationException("refused");
            stored["Name"] = "A3";
            Assert.False(ClientServiceManager.UpdateLocation(stored));
            Assert.True(stored.IsDirty);
            Assert.Equal("A2", stored.InitialDictionary["Name"]);
        }
    }
}
