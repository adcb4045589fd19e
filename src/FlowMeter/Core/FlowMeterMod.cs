using Mafi;
using Mafi.Core;
using Mafi.Core.Entities.Static.Layout;

namespace Calrero.FlowMeter.Core
{
    /// <summary>
    /// The class the game calls: registers the prototypes of the three meter variants.
    /// </summary>
    public sealed class FlowMeterMod : IMod
    {
        public void RegisterPrototypes(ProtosDb protosDb)
        {
            protosDb.Add(new LayoutEntityProto(FlowMeterIds.Entities.FlowMeterLoose, "Assets/FlowMeter/FlowMeterLoose.prefab"));
            protosDb.Add(new LayoutEntityProto(FlowMeterIds.Entities.FlowMeterFlat, "Assets/FlowMeter/FlowMeterFlat.prefab"));
            protosDb.Add(new LayoutEntityProto(FlowMeterIds.Entities.FlowMeterFluid, "Assets/FlowMeter/FlowMeterFluid.prefab"));
        }
    }
}
