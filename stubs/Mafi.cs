// Stand-in for the game's core library: only the members that the mod calls, doing plain work.
using Mafi.Core;
using Mafi.Core.Entities.Static;
using Mafi.Localization;

namespace Mafi
{
    public enum RegistrationMode { AsEverything, AsAllInterfaces }

    /// <summary>Marks a class that the game's container registers when it loads the mod.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class GlobalDependencyAttribute : Attribute
    {
        public GlobalDependencyAttribute(RegistrationMode mode, bool reserved = false, bool initializeAfterRegistration = false)
        {
            Mode = mode;
            InitializeAfterRegistration = initializeAfterRegistration;
        }

        public RegistrationMode Mode { get; }
        /// <summary>Built as soon as it is registered.</summary>
        public bool InitializeAfterRegistration { get; }
    }

    public static class Log
    {
        public static void Info(string message) => Console.WriteLine("[info] " + message);
        public static void Warning(string message) => Console.WriteLine("[warning] " + message);
    }

    /// <summary>The class of a mod that the game calls.</summary>
    public interface IMod
    {
        void RegisterPrototypes(ProtosDb protosDb);
    }
}

namespace Mafi.Localization
{
    public readonly record struct LocStr(string TranslatedString);

    public readonly record struct LocStrFormatted(string Value)
    {
        public static implicit operator LocStrFormatted(LocStr str) => new(str.TranslatedString);
    }

    public static class LocExtensions
    {
        public static LocStr AsLoc(this string text) => new(text);
    }
}

namespace Mafi.Core
{
    public abstract class Proto(Proto.ID id)
    {
        public readonly record struct ID(string Value);

        public ID Id { get; } = id;
    }

    /// <summary>What a frame knows of the game's time.</summary>
    public readonly record struct GameTime(bool IsGamePaused, int GameSpeedMult);

    public sealed class ProtosDb
    {
        private readonly Dictionary<Proto.ID, Proto> m_protos = new();

        public void Add(Proto proto) => m_protos.Add(proto.Id, proto);
        public T Get<T>(Proto.ID id) where T : Proto => m_protos.GetValueOrDefault(id) as T;
    }
}

namespace Mafi.Core.Simulation
{
    public readonly record struct GameDate(int Year, int Month);

    public interface ICalendar
    {
        GameDate CurrentDate { get; }
    }

    /// <summary>An entity that the game updates on every simulation tick.</summary>
    public interface IEntityWithSimUpdate
    {
        void SimUpdate();
    }
}

namespace Mafi.Core.Entities
{
    /// <summary>The game's ids start at 1.</summary>
    public readonly record struct EntityId(int Value)
    {
        public override string ToString() => Value.ToString();
    }

    public abstract class Entity
    {
        public EntityId Id { get; internal set; }
    }
}

namespace Mafi.Core.Entities.Static
{
    public class StaticEntityProto(Proto.ID id) : Proto(id);

    public interface ILayoutEntity;
}

namespace Mafi.Core.Entities.Static.Layout
{
    public class LayoutEntityProto(Proto.ID id, string prefabPath) : StaticEntityProto(id)
    {
        public string PrefabPath { get; } = prefabPath;
    }

    public abstract class LayoutEntity(LayoutEntityProto prototype) : Entities.Entity, ILayoutEntity
    {
        public LayoutEntityProto Prototype { get; } = prototype;
    }
}

namespace Mafi.Core.Products
{
    public sealed class ProductProto(string id, string name, string iconPath) : Proto(new ID(id))
    {
        public sealed record ProtoStrings(LocStr Name);

        public ProtoStrings Strings { get; } = new(name.AsLoc());
        public string IconPath { get; } = iconPath;
    }

    /// <summary>Something that takes products, such as the transport or building after another.</summary>
    public interface IProductReceiver
    {
        /// <summary>Returns how much of the quantity it took.</summary>
        int ReceiveAsMuchAs(ProductProto product, int quantity);
    }

    /// <summary>Takes what fits in its capacity and counts it.</summary>
    public sealed class ProductStorage(int capacity) : IProductReceiver
    {
        public int Quantity { get; private set; }

        public int ReceiveAsMuchAs(ProductProto product, int quantity)
        {
            int taken = Math.Min(quantity, capacity - Quantity);
            Quantity += taken;
            return taken;
        }
    }
}
