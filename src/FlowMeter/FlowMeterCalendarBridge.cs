using Mafi;
using Mafi.Core.Simulation;

namespace Calrero.FlowMeter
{
    /// <summary>
    /// Utility na zachytávání ICalendar mimo Agenty přes Dependency injection.
    /// </summary>
    [GlobalDependency(RegistrationMode.AsAllInterfaces, false, true)]
    public class FlowMeterCalendarBridge
    {
        /// <summary>
        /// Null until the container constructs the bridge; callers must not read it earlier.
        /// </summary>
        public static ICalendar Instance { get; private set; }

        public FlowMeterCalendarBridge(ICalendar calendar)
        {
            // Each construction overwrites the shared calendar reference.
            Instance = calendar;
        }
    }
}
