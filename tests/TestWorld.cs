using Calrero.FlowMeter;
using Calrero.FlowMeter.Core;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Products;
using Stubs;
using UnityEngine;

// The calendar bridge and the UI clock are shared by all games.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlowMeter.Tests;

/// <summary>A game with the mod loaded and one flat meter built in it.</summary>
internal sealed class TestWorld
{
    public readonly Game Game = new();
    public readonly FlowMeterEntity Meter;
    public static readonly ProductProto Iron = new("IronOre", "Iron ore", "Assets/Products/IronOre.svg");
    public static readonly ProductProto Coal = new("Coal", "Coal", "Assets/Products/Coal.svg");

    /// <summary>Without a model for the meter's prefab path the game gives the view a blank placeholder.</summary>
    public TestWorld(IProductReceiver output, GameObject model = null)
    {
        Game.LoadMod(new FlowMeterMod());
        var prototype = Game.Protos.Get<LayoutEntityProto>(FlowMeterIds.Entities.FlowMeterFlat);
        if (model != null) Game.Models.AddPrefab(prototype.PrefabPath, model);
        Meter = Game.Add(new FlowMeterEntity(prototype));
        Meter.Output = output;
    }

    public TestWorld() : this(new ProductStorage(int.MaxValue)) { }

    /// <summary>Each tick, after the game's tick, the transport brings each product's quantity.</summary>
    public void Run(int ticks, params (ProductProto Product, int Quantity)[] flow)
    {
        for (int i = 0; i < ticks; i++)
        {
            Game.Tick();
            foreach (var (product, quantity) in flow) Meter.ReceiveAsMuchAs(product, quantity);
        }
    }
}
