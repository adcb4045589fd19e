using Mafi.Core.Entities.Static;

namespace Calrero.FlowMeter
{
	/// <summary>
	/// Unique ids of prototypes.
	/// </summary>
	public static class FlowMeterIds
	{
		/// <summary>
		/// These id strings identify the prototypes; changing one makes them different prototypes.
		/// </summary>
		public static class Entities
		{
			//For loose meters
			public static readonly StaticEntityProto.ID FlowMeterLoose = new StaticEntityProto.ID("VelraTecLoose");

			//For flat meters
			public static readonly StaticEntityProto.ID FlowMeterFlat = new StaticEntityProto.ID("VelraTecFlat");

            //For fluid meters
			public static readonly StaticEntityProto.ID FlowMeterFluid = new StaticEntityProto.ID("VelraTecFluid");
		}

	}
}
