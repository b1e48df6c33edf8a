/*
 * Tests for the library areas, locations, recipes, tours and tour details, checking that database
 * calls and the in-memory lists in Collections agree. Each test writes through Database on the new
 * file set up by DatabaseTest, then reads back through Database, the raw connection or the lists.
 * Tests that use a Collections list clear it first, because those lists outlive a single test.
 */
using soldaNix.Classes;
using soldaNix.Models;
using Xunit;

namespace soldaNix.Tests
{
    public class LibraryTests : DatabaseTest
    {
        [Fact]
        public void AreasHoldTheirOwnLocations()
        {
            // Both areas are added unarchived, so the false filter below must return both.
            int cleanroom = db.AddLibraryArea("Cleanroom A", 0);
            int corridor = db.AddLibraryArea("Corridor", 0);
            db.AddLibraryLocation(cleanroom, "Bench 1");
            db.AddLibraryLocation(corridor, "Door 3");
            db.AddLibraryLocation(cleanroom, "Bench 2");
            // Renaming the corridor afterwards checks that the read-back shows the new name, not
            // the one it was added with.
            db.UpdateLibraryArea(corridor, "Grade B corridor");

            // The read-back groups locations under their area. Bench 2 was added after Door 3, yet
            // it must still land in Cleanroom A's list, after Bench 1.
            var areas = db.GetLibraryAreaLocations(false);
            Assert.Equal(new[] { "Cleanroom A", "Grade B corridor" }, areas.Select(a => a.LibraryAreaName));
            Assert.Equal(new[] { "Bench 1", "Bench 2" }, areas[0].Locations.Select(l => l.LibraryLocationName));
            // Every location listed under the corridor carries the corridor's id as its area id.
            Assert.All(areas[1].Locations, l => Assert.Equal(corridor, l.LibraryLocationAreaID));
            Assert.Single(areas[1].Locations);
        }

        [Fact]
        public void ArchivedAreasAndLocationsOnlyWhenAsked()
        {
            int area = db.AddLibraryArea("Old store", 1);
            // AddLibraryLocation takes no archived flag, so an archived location is inserted
            // straight through the connection.
            db.GetConnectionSingleton().Insert(new LibraryLocationsTbl { LibraryLocationName = "Shelf", LibraryLocationAreaID = area, LibraryLocationArchived = 1 });

            // With archived rows excluded, the archived area and its location vanish together.
            // With them included, the one area comes back holding its one location.
            Assert.Empty(db.GetLibraryAreaLocations(false));
            Assert.Single(db.GetLibraryAreaLocations(true).Single().Locations);
        }

        [Fact]
        public void AreaAndLocationAddsReachTheList()
        {
            // Clearing first matters because OCLibraryAreas is shared and may still hold areas
            // from another test.
            Collections.OCLibraryAreas.Clear();
            int area = db.AddLibraryArea("Cleanroom A", 0);
            Collections.AddLibraryArea(area, "Cleanroom A", 0);
            int location = db.AddLibraryLocation(area, "Bench 1");
            Collections.AddLibraryLocation(location, area, "Bench 1");
            // Renaming in the list must change the listed area in place. The location added under
            // it must stay attached afterwards.
            Collections.UpdateLibraryArea(area, "Cleanroom B");

            var listed = Collections.OCLibraryAreas.Single();
            Assert.Equal("Cleanroom B", listed.LibraryAreaName);
            Assert.Equal(location, listed.Locations.Single().LibraryLocationID);
        }

        [Fact]
        public void RecipeNamesAreUnique()
        {
            // An unknown name gives id 0. Names differing only in flow rate count as different
            // recipes.
            Assert.Equal(0, db.GetLibraryRecipeID("1000L Continuous 50 L/min"));
            int id = db.AddLibraryRecipe("1000L Continuous 50 L/min", 0, 0, 1, 1000);
            Assert.Equal(id, db.GetLibraryRecipeID("1000L Continuous 50 L/min"));
            Assert.Equal(0, db.GetLibraryRecipeID("1000L Continuous 100 L/min"));
            Assert.Equal("1000L Continuous 50 L/min", db.GetLibraryRecipeName(id));
            // An id with no recipe behind it yields no name.
            Assert.Equal("", db.GetLibraryRecipeName(id + 1));
        }

        [Fact]
        public void EditedRecipeRenamesItsTours()
        {
            int recipe = db.AddLibraryRecipe("1000L Continuous 50 L/min", 0, 0, 1, 1000);
            int other = db.AddLibraryRecipe("500L Continuous 50 L/min", 0, 0, 1, 500);
            var conn = db.GetConnectionSingleton();
            var morning = new LibraryToursTbl { LibraryTourName = "Morning", LibraryTourRecipeID = recipe, LibraryTourRecipeName = "1000L Continuous 50 L/min" };
            var evening = new LibraryToursTbl { LibraryTourName = "Evening", LibraryTourRecipeID = other, LibraryTourRecipeName = "500L Continuous 50 L/min" };
            conn.Insert(morning);
            conn.Insert(evening);
            Collections.OCLibraryTours.Clear();
            // Only the morning tour is placed on the list, so the list check below covers a single
            // entry.
            Collections.OCLibraryTours.Add(new LibraryTours { LibraryTourID = morning.LibraryTourID, LibraryTourName = "Morning", LibraryTourRecipeID = recipe });

            // What RecipeDialog does on an edit.
            db.UpdateLibraryRecipe(recipe, "2000L Intermittent 100 L/min", 1, 900, 2, 2000);
            // Only tours tied to this recipe id come back, so the evening tour on the other recipe
            // is left untouched. Each tour is renamed both in the database and in the list.
            foreach (var tour in db.GetLibraryToursByRecipeID(recipe))
            {
                db.UpdateLibraryTourRecipe(tour.LibraryTourID, "2000L Intermittent 100 L/min", recipe);
                Collections.UpdateLibraryTourRecipe(tour.LibraryTourID, "2000L Intermittent 100 L/min", recipe);
            }

            Assert.Equal(recipe, db.GetLibraryRecipeID("2000L Intermittent 100 L/min"));
            // The edit's fifth and fourth arguments come back as run count 2 and interval 900.
            Assert.Equal((2, 900), (db.GetLibraryRecipe(recipe).LibraryRecipeNoRuns, db.GetLibraryRecipe(recipe).LibraryRecipeInterval));
            Assert.Equal("2000L Intermittent 100 L/min", conn.Find<LibraryToursTbl>(morning.LibraryTourID).LibraryTourRecipeName);
            Assert.Equal("500L Continuous 50 L/min", conn.Find<LibraryToursTbl>(evening.LibraryTourID).LibraryTourRecipeName);
            Assert.Equal("2000L Intermittent 100 L/min", Collections.OCLibraryTours.Single().LibraryTourRecipeName);
        }

        [Fact]
        public void ClearingAToursDetailsKeepsTheOthers()
        {
            Collections.OCLibraryTourDetails.Clear();
            Collections.AddLibraryTourDetails(1, 10, 1, 0, 0);
            Collections.AddLibraryTourDetails(2, 11, 1, 0, 0);
            Collections.AddLibraryTourDetails(3, 10, 2, 0, 1);

            // Details whose tour id is 10 are removed, which is the first and third entries. Only
            // the entry for tour 11 remains.
            Collections.ClearDeviceTourDetails(10);
            Assert.Equal(11, Collections.OCLibraryTourDetails.Single().LibraryTourDetailsTourID);
        }
    }
}
