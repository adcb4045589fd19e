using Calrero.Unity;
using Mafi.Core;
using Mafi.Core.Products;
using UnityEngine;

namespace FlowMeter.Tests;

public class ViewTests
{
    [Fact]
    public void ScanPlaysOncePerFrameInWhichTheTotalRose()
    {
        var model = new GameObject("FlowMeterFlat");
        new GameObject("CanvasHeapScaler").transform.SetParent(model.transform);
        var screen = new GameObject("ImageScanGraphic");
        screen.transform.SetParent(model.transform);
        screen.AddComponent<Animator>();
        var world = new TestWorld(new ProductStorage(int.MaxValue), model);
        var view = Assert.IsType<FlowMeterView>(world.Game.Views[world.Meter]);
        var animator = view.gameObject.GetComponentsInChildren<Animator>(true).Single();

        world.Run(3, (TestWorld.Iron, 1));
        world.Game.RenderFrame(new GameTime(false, 2));
        Assert.Equal(("DoScan", 2f), (animator.Triggers.Single(), animator.speed));

        world.Game.RenderFrame(new GameTime(false, 3));
        Assert.Equal((1, 3f), (animator.Triggers.Count, animator.speed));

        world.Run(1, (TestWorld.Iron, 1));
        world.Game.RenderFrame(new GameTime(true, 1));
        Assert.Equal((1, 3f), (animator.Triggers.Count, animator.speed));

        world.Game.RenderFrame(new GameTime(false, 1));
        Assert.Equal((2, 1f), (animator.Triggers.Count, animator.speed));
    }

    [Fact]
    public void WithABlankModelTheViewWarnsAndTheMeterStillRuns()
    {
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            var world = new TestWorld(new ProductStorage(int.MaxValue));
            world.Run(10, (TestWorld.Iron, 1));
            world.Game.RenderFrame(new GameTime(false, 1));
            Assert.Equal(10, world.Meter.TotalItemsScanned);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("[warning] FlowMeterView: Could not find 'CanvasHeapScaler'", log.ToString());
        Assert.Contains("[warning] FlowMeterView: Could not find 'ImageScanGraphic'", log.ToString());
    }
}
