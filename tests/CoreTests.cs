using Calrero.FlowMeter;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Products;

namespace FlowMeter.Tests;

public class CoreTests
{
    [Fact]
    public void LoadingRegistersThePrototypesAndTheCalendar()
    {
        var world = new TestWorld();
        var paths = new[] { FlowMeterIds.Entities.FlowMeterLoose, FlowMeterIds.Entities.FlowMeterFlat, FlowMeterIds.Entities.FlowMeterFluid }
            .Select(id => world.Game.Protos.Get<LayoutEntityProto>(id).PrefabPath);
        Assert.Equal(3, paths.Distinct().Count());
        Assert.Same(world.Game.Calendar, FlowMeterCalendarBridge.Instance);
    }

    [Fact]
    public void CountsOnlyWhatPassed()
    {
        var storage = new ProductStorage(5);
        var world = new TestWorld(storage);
        Assert.Equal(3, world.Meter.ReceiveAsMuchAs(TestWorld.Iron, 3));
        Assert.Equal(2, world.Meter.ReceiveAsMuchAs(TestWorld.Iron, 4));
        Assert.Equal(0, world.Meter.ReceiveAsMuchAs(TestWorld.Coal, 1));
        var data = world.Meter.GetThroughputData();
        Assert.Equal(5, storage.Quantity);
        Assert.Equal(5, world.Meter.TotalItemsScanned);
        Assert.Equal(5, data[0].LifetimeCount);
        Assert.Equal(5, data[1].LifetimeCount);
        Assert.Null(data[2]);

        var unconnected = new TestWorld(null);
        Assert.Equal(0, unconnected.Meter.ReceiveAsMuchAs(TestWorld.Iron, 3));
        Assert.Equal(0, unconnected.Meter.TotalItemsScanned);
        Assert.Null(unconnected.Meter.GetThroughputData()[1]);
    }

    [Fact]
    public void ProductSlotsInFirstSeenOrderAndASeventeenthInOverallOnly()
    {
        var world = new TestWorld();
        var products = Enumerable.Range(0, 17).Select(i => new ProductProto("P" + i, "P" + i, "")).ToArray();
        foreach (var product in products) world.Meter.ReceiveAsMuchAs(product, 1);
        world.Meter.ReceiveAsMuchAs(products[0], 1);
        world.Meter.ReceiveAsMuchAs(products[16], 1);

        var data = world.Meter.GetThroughputData();
        Assert.Equal(17, data.Length);
        Assert.Equal(products.Take(16), data.Skip(1).Select(slot => slot.Product));
        Assert.Equal(2, data[1].LifetimeCount);
        Assert.Equal(19, data[0].LifetimeCount);
    }

    [Fact]
    public void RatesAndHistoriesFollowTheCalendar()
    {
        var world = new TestWorld();
        world.Run(1199, (TestWorld.Iron, 1));                    // month 1 (599 ticks) and month 2 (600 ticks)
        world.Run(6000, (TestWorld.Iron, 2), (TestWorld.Coal, 1)); // months 3 to 12; coal first seen in tick 1 of month 3
        world.Run(300, (TestWorld.Coal, 4));                     // half of month 1 of year 2

        var data = world.Meter.GetThroughputData();
        var iron = data[1];
        var coal = data[2];
        Assert.Equal(new double[] { 0, 1200, 1200, 1200, 1200, 1200, 1200, 1200, 1200, 1200, 1200, 600 }, iron.GetMonthlyHistory());
        Assert.Equal(new double[] { 0, (599 + 600 + 12000) * 600.0 / 7199 }, iron.GetAnnualHistory().Take(2));
        Assert.Equal(0, iron.MonthlyRate);
        // Coal took Overall's ticks of month 3 (1) and of year 1 (1200) when first seen.
        Assert.Equal(new double[] { 2400, 600, 600, 600, 600, 600, 600, 600, 600, 600, 600, 0 }, coal.GetMonthlyHistory());
        Assert.Equal(new double[] { 2400, 6000 * 600.0 / 7199, 0 }, coal.GetAnnualHistory().Take(3));
        Assert.Equal(2400, coal.AnnualRate);
        Assert.Equal(2400, data[0].MonthlyRate);
        Assert.Equal((13199 + 6000) * 600.0 / 7199, data[0].GetAnnualHistory()[1], 9);
        Assert.Equal(749, world.Meter.UiUpdateTrigger);
    }

    [Fact]
    public void FormatFlowRate()
    {
        Assert.Equal("0", FlowMeterUtilities.FormatFlowRate(0));
        Assert.Equal("30", FlowMeterUtilities.FormatFlowRate(30.04));
        Assert.Equal("22.5", FlowMeterUtilities.FormatFlowRate(22.5));
        Assert.Equal("12.3k", FlowMeterUtilities.FormatFlowRate(12345));
        Assert.Equal("12k", FlowMeterUtilities.FormatFlowRate(12000));
        Assert.Equal("1k", FlowMeterUtilities.FormatFlowRate(999.96));
        Assert.Equal("4.5M", FlowMeterUtilities.FormatFlowRate(4_480_000));
        Assert.Equal("1M", FlowMeterUtilities.FormatFlowRate(999_960));
    }
}
