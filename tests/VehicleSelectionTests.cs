/*
 * Builds VehicleSelection objects from IDs over a two-brand database and checks how complete they
 * are, their string forms from each starting level, equality, filtering by brand and trimming back
 * to the year.
 */
using System.Collections.Generic;
using MelbeBex.Common.External.VehicleSelection;
using Xunit;

namespace MelbeBex.Tests
{
    public class VehicleSelectionTests
    {
        [Fact]
        public void AFullPathGivesTheWholeSelection()
        {
            VehicleSelectionProvider provider = XDatabase.CreateAndOpen(XDatabase.Equipment("1701120101010101"), XDatabase.Equipment("1101120101010101"));

            VehicleSelection selection = new VehicleSelection("1701120101010101");
            VehicleSelection other = new VehicleSelection("1101120101010101");

            Assert.True(selection.IsCompleteSelection);
            Assert.Equal(typeof(VehicleEquipment), selection.EndingType);
            Assert.Equal("1701120101010101", selection.GetLongestID());
            // ToString adds the engine volume, 1.2L, while ToShortString leaves it out.
            Assert.Equal("Volkswagen - Model 1701 - 2012 - Gasoline - Engine 1701120101 1.2L - System 170112010101 - Gearbox 17011201010101 - Equipment 1701120101010101", selection.ToString());
            Assert.Equal("Volkswagen - Model 1701 - 2012 - Gasoline - Engine 1701120101 - System 170112010101 - Gearbox 17011201010101 - Equipment 1701120101010101", selection.ToShortString());
            // The year-based forms start at the system type; passing true starts after it, at the
            // engine.
            Assert.Equal("Gasoline - Engine 1701120101 1.2L - System 170112010101 - Gearbox 17011201010101 - Equipment 1701120101010101", selection.ToStringFromYear());
            Assert.Equal("Engine 1701120101 - System 170112010101 - Gearbox 17011201010101 - Equipment 1701120101010101", selection.ToStringFromSystemType(true));
            // The status list form drops the system type.
            Assert.Equal("Volkswagen - Model 1701 - 2012 - Engine 1701120101 1.2L - System 170112010101 - Gearbox 17011201010101 - Equipment 1701120101010101", selection.ToStringForStatusList());
            // Only selections under brand 17 are kept.
            Assert.Equal(new[] { selection }, VehicleSelection.GetVehicleSelctionsLimitedBy(provider.GetBrandFromID("17"), new List<VehicleSelection> { other, selection }));
            // Two selections built from the same ID count as one in a HashSet, so equality follows
            // the selected parts.
            Assert.Equal(2, new HashSet<VehicleSelection> { selection, other, new VehicleSelection("1701120101010101") }.Count);
            // With only gearbox and equipment set, the string covers just those two levels.
            Assert.Equal("Gearbox 17011201010101 - Equipment 1701120101010101", new VehicleSelection { VehicleGearbox = selection.VehicleGearbox, VehicleEquipment = selection.VehicleEquipment }.ToStringFromSystemType());

            selection.ClearAfterType(typeof(VehicleYear));
            Assert.False(selection.IsCompleteSelection);
            Assert.Equal(typeof(VehicleYear), selection.EndingType);
            Assert.Equal("170112", selection.GetLongestID());
            Assert.Equal("Volkswagen - Model 1701 - 2012", selection.ToString());
            // Nothing follows the year any more, so the year-based form is empty.
            Assert.Equal("", selection.ToStringFromYear());
            // A four-digit ID stops the selection at the model.
            Assert.Equal("Volkswagen - Model 1701", new VehicleSelection("1701").ToString());
        }
    }
}
