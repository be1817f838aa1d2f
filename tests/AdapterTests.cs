/*
 * Checks OSAdapterInfo against machine descriptions that Machine.Adapter builds and
 * Machine.Refreshed loads. The tests cover counts, name and index lookups, driver indexes, vendor
 * checks, grouping of adapters that share a bus, and the choice of primary and active adapter.
 * They also check answers for out-of-range indexes and for a machine file that does not exist, and
 * confirm that lookups stay whole while another thread refreshes.
 */
using System.Threading;
using Xunit;

namespace PRIRETIA.ACE.DEM.Graphics.Tests
{
    public class AdapterTests
    {
        /// <summary>
        /// Another vendor's active display first, then an absent adapter of this vendor and the
        /// primary one on the same bus.
        /// </summary>
        private static readonly string ThreeAdapters =
            Machine.Adapter(@"\\.\DISPLAY1", "10DE", 4, 0, true, true, false, "osindex = 7\n") +
            Machine.Adapter(@"\\.\DISPLAY2", "1002", 1, 1, false, false, false, "osindex = 6\n") +
            Machine.Adapter(@"\\.\DISPLAY3", "1002", 1, 0, true, true, true, "osindex = 5\n");

        [Fact]
        public void RefreshListsTheAdaptersOfTheMachine()
        {
            // Three adapters are listed but only two are present, because DISPLAY2 is absent; the
            // index follows list order, so DISPLAY2 is 1 whatever its osindex line says.
            OSAdapterInfo adapters = Machine.Refreshed(ThreeAdapters);

            Assert.Equal(3, adapters.GetAdapterCount());
            Assert.Equal(2, adapters.GetPresentAdapterCount());
            Assert.Equal(1, adapters.GetDEMAdapterIndex(@"\\.\DISPLAY2"));
            // Driver indexes come from the osindex lines, 5 for DISPLAY3 and 7 for DISPLAY1, and
            // can be looked up by name or by list index.
            Assert.Equal(5, adapters.GetDriverIndex(@"\\.\DISPLAY3"));
            Assert.Equal(7, adapters.GetDriverIndex(0));
            Assert.False(adapters.IsPRIRETIAAdapter(0));
            Assert.True(adapters.IsPRIRETIAAdapter(1));

            int[] associated;
            // DISPLAY2 and DISPLAY3 share bus 1, so each lists the other and not itself; DISPLAY1,
            // alone on bus 4, gets 0 and an empty array, not null.
            Assert.Equal(1, adapters.GetAssociatedAdapters(1, out associated));
            Assert.Equal(new[] { 2 }, associated);
            Assert.Equal(1, adapters.GetAssociatedAdapters(2, out associated));
            Assert.Equal(new[] { 1 }, associated);
            Assert.Equal(0, adapters.GetAssociatedAdapters(0, out associated));
            Assert.Empty(associated);
        }

        [Fact]
        public void PrimaryAndActiveFollowTheDisplays()
        {
            OSAdapterInfo adapters = Machine.Refreshed(ThreeAdapters);

            Assert.Equal(2, adapters.GetPrimary());
            Assert.Equal(2, adapters.GetActive(2));
            // DISPLAY2 is off: the other vendor's active display is passed over for DISPLAY3.
            Assert.Equal(2, adapters.GetActive(1));
            Assert.True(adapters.GetActive(@"\\.\DISPLAY3"));
            Assert.False(adapters.GetActive(@"\\.\DISPLAY2"));
            // Lookup by name is case-sensitive: the lower-case name finds nothing.
            Assert.False(adapters.GetActive(@"\\.\display3"));
        }

        [Fact]
        public void LookupsDuringARefreshSeeTheWholeList()
        {
            OSAdapterInfo adapters = Machine.Refreshed(ThreeAdapters);
            // 2000 refreshes run on another thread while the main thread keeps reading; every read
            // must see the full three-adapter list, never an empty or half-built one.
            Thread refresher = new Thread(() =>
            {
                for (int i = 0; i < 2000; i++)
                {
                    adapters.RefreshAdapterInfo(false);
                }
            });
            refresher.Start();

            int[] associated;
            while (refresher.IsAlive)
            {
                Assert.True(adapters.IsPRIRETIAAdapter(1));
                Assert.Equal(1, adapters.GetAssociatedAdapters(1, out associated));
                Assert.Equal(2, adapters.GetDEMAdapterIndex(@"\\.\DISPLAY3"));
            }
            refresher.Join();
        }

        [Fact]
        public void ActiveIsNoneWhenOnlyAnotherVendorsDisplayIsOn()
        {
            OSAdapterInfo adapters = Machine.Refreshed(
                Machine.Adapter(@"\\.\DISPLAY1", "10DE", 4, 0, true, true, true) +
                Machine.Adapter(@"\\.\DISPLAY2", "1002", 1, 0, true, false, false));

            // DISPLAY2 is present but off, and the only active display belongs to the other
            // vendor, so there is nothing to fall back to.
            Assert.Equal(-1, adapters.GetActive(1));
        }

        [Fact]
        public void LookupsOutOfRangeGiveMinusOneOrFalse()
        {
            OSAdapterInfo adapters = Machine.Refreshed(ThreeAdapters);
            int[] associated;

            Assert.Equal(-1, adapters.GetDEMAdapterIndex(@"\\.\DISPLAY9"));
            Assert.Equal(-1, adapters.GetDriverIndex(@"\\.\DISPLAY9"));
            // Indexes -1 and 3 lie just outside 0 to 2, and each lookup answers -1, false or 0
            // without throwing.
            Assert.Equal(-1, adapters.GetDriverIndex(-1));
            Assert.Equal(-1, adapters.GetDriverIndex(3));
            Assert.Equal(-1, adapters.GetActive(3));
            Assert.False(adapters.IsPRIRETIAAdapter(-1));
            Assert.False(adapters.IsPRIRETIAAdapter(3));
            Assert.Equal(0, adapters.GetAssociatedAdapters(3, out associated));
            Assert.Empty(associated);
        }

        [Fact]
        public void WithoutAMachineFileThereAreNoAdapters()
        {
            // A machine file that does not exist gives an empty list rather than an exception, and
            // GetPrimary then returns -1.
            Machine.UsePath("/nonexistent/dem-machine.txt");
            OSAdapterInfo adapters = new OSAdapterInfo();
            adapters.RefreshAdapterInfo(true);

            Assert.Equal(0, adapters.GetAdapterCount());
            Assert.Equal(0, adapters.GetPresentAdapterCount());
            Assert.Equal(-1, adapters.GetPrimary());
            Assert.False(adapters.GetActive(@"\\.\DISPLAY1"));
        }
    }
}
