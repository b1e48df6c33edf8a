/*
 * Tests for the sample download and upload flow and for the device recipe and pending-change
 * lists. Downloaded samples first go into OCSamplesTransition. Ticked ones are then stored in the
 * database and in OCSampleRecords, and a later download drops samples already stored. Device
 * recipe lists and DeviceChanges are exercised in memory, with no database involved.
 */
using soldaNix.Classes;
using soldaNix.Dialog;
using soldaNix.Models;
using Xunit;

namespace soldaNix.Tests
{
    public class SampleTests : DatabaseTest
    {
        /// <summary>
        /// The sample and device recipe lists are shared and outlive a test, so each test starts
        /// with them empty.
        /// </summary>
        public SampleTests()
        {
            Collections.OCSampleRecords.Clear();
            Collections.OCSamplesTransition.Clear();
            Collections.OCDeviceRecipes.Clear();
        }

        /// <summary>
        /// Builds a downloaded sample with a fixed start time, area and status. Only the reference
        /// varies between samples.
        /// </summary>
        private static SampleRecordsTransition Sample(string reference) => new SampleRecordsTransition
        {
            SampleRecordUniqueRef = reference,
            SampleRecordStartDateTime = new DateTime(2026, 11, 30, 8, 15, 0),
            SampleRecordArea = "Cleanroom A",
            SampleRecordStatus = 1
        };

        /// <summary>
        /// Reads every stored sample row straight from the table, bypassing the lists.
        /// </summary>
        private List<SampleRecords> Stored() => db.GetConnectionSingleton().Table<SampleRecords>().ToList();

        [Fact]
        public void DownloadOffersOnlyNewSamplesAndStoresTheTickedOnes()
        {
            Collections.FillSamplesTransition(new[] { Sample("BX-1"), Sample("BX-2"), Sample("BX-3") });
            // The two untouched samples still count as ticked, so they start out selected once
            // offered.
            Collections.OCSamplesTransition.Single(s => s.SampleRecordUniqueRef == "BX-2").IsSelected = false;

            // Storing returns how many samples were saved and empties the offer list. Start time
            // and area must survive the trip.
            Assert.Equal(2, Collections.StoreSelectedSamples());
            Assert.Empty(Collections.OCSamplesTransition);
            Assert.Equal(new[] { "BX-1", "BX-3" }, Stored().Select(s => s.SampleRecordUniqueRef));
            Assert.Equal("Cleanroom A", Stored()[0].SampleRecordArea);
            Assert.Equal(new DateTime(2026, 11, 30, 8, 15, 0), Stored()[0].SampleRecordStartDateTime);

            // The next download offers only what the database still lacks.
            Collections.FillSamplesTransition(new[] { Sample("BX-1"), Sample("BX-2"), Sample("BX-3") });
            Assert.Equal("BX-2", Collections.OCSamplesTransition.Single().SampleRecordUniqueRef);
        }

        [Fact]
        public void UploadedToEnVigilFlagIsKeptInDatabaseAndList()
        {
            Collections.FillSamplesTransition(new[] { Sample("BX-1"), Sample("BX-2") });
            Collections.StoreSelectedSamples();
            // The first listed record is BX-1, matching the first stored row checked below.
            int sent = Collections.OCSampleRecords[0].SampleRecordID;

            // The flag is set separately in the database and in the list, and both must show it
            // only for BX-1.
            db.UpdateSampleRecordUploadedToEnVigil(sent, true);
            Collections.UpdateSampleRecordUploadedToEnVigil(sent, true);

            Assert.Equal(new[] { true, false }, Stored().Select(s => s.SampleRecordUploadedToEnVigil));
            Assert.Equal("BX-2", Collections.OCSampleRecords.Single(s => !s.SampleRecordUploadedToEnVigil).SampleRecordUniqueRef);
        }

        [Fact]
        public void LibraryRecipeGoesOnTheDeviceListUnderTheNextID()
        {
            Collections.SetDeviceRecipes(new List<DeviceRecipes> { new DeviceRecipes { DeviceRecipeID = 4, DeviceRecipeName = "1000L Continuous 100 L/min" } });

            // The new entry takes the id after 4 and copies the library recipe's run count and
            // target volume.
            var added = Collections.AddDeviceRecipe(new LibraryRecipes { LibraryRecipeName = "2000L Intermittent 100 L/min", LibraryRecipeNoRuns = 2, LibraryRecipeTargetVolume = 2000 });

            Assert.Equal(5, added.DeviceRecipeID);
            Assert.Equal((2, 2000), (added.DeviceRecipeNoRuns, added.DeviceRecipeTargetVolume));
            Assert.Equal(new[] { 4, 5 }, Collections.OCDeviceRecipes.Select(r => r.DeviceRecipeID));
        }

        [Fact]
        public void DeviceRecipeListReadBackTellsWhetherItDiffered()
        {
            var onDevice = new List<DeviceRecipes> { new DeviceRecipes { DeviceRecipeID = 1, DeviceRecipeName = "1000L Continuous 100 L/min" } };
            // Setting the list reports true when its contents change. A new but equal list reports
            // false, so entries are compared by content. An empty list reports true and clears the
            // list.
            Assert.True(Collections.SetDeviceRecipes(onDevice));
            Assert.False(Collections.SetDeviceRecipes(new List<DeviceRecipes> { new DeviceRecipes { DeviceRecipeID = 1, DeviceRecipeName = "1000L Continuous 100 L/min" } }));
            Assert.True(Collections.SetDeviceRecipes(new List<DeviceRecipes>()));
            Assert.Empty(Collections.OCDeviceRecipes);
        }

        [Fact]
        public void PendingDeviceChangesResetByTypeOrAll()
        {
            // DeviceChanges is a shared instance, so it is reset before changes are added.
            var changes = DeviceChanges.Instance;
            changes.ResetDeviceChanges(100);
            changes.AddDeviceChange((int)Globals.DeviceDataUploadTypes.DeviceRecipe, "1000L Continuous 100 L/min");
            changes.AddDeviceChange(7, "other");

            Assert.Equal(new[] { "1000L Continuous 100 L/min" }, changes.GetDeviceChanges((int)Globals.DeviceDataUploadTypes.DeviceRecipe));
            // Resetting the recipe type leaves type 7's change in place. Only the All reset below
            // clears it.
            changes.ResetDeviceChanges((int)Globals.DeviceDataUploadTypes.DeviceRecipe);
            Assert.Empty(changes.GetDeviceChanges((int)Globals.DeviceDataUploadTypes.DeviceRecipe));
            Assert.Single(changes.GetDeviceChanges(7));
            changes.ResetDeviceChanges((int)Globals.DeviceDataUploadTypes.All);
            Assert.Empty(changes.GetDeviceChanges(7));
        }
    }
}
