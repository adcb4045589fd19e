// Stand-in for the game program: it registers its own services, loads a mod, keeps the calendar,
// the prototypes and the entities, and drives the simulation.
using System.Reflection;
using Mafi;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Simulation;

namespace Stubs
{
    /// <summary>A month every 600 ticks (60 game seconds at 10 ticks a second), 12 months a year.</summary>
    public sealed class Calendar : ICalendar
    {
        public const int TicksPerMonth = 600;

        public long Ticks { get; private set; }
        public GameDate CurrentDate => new((int)(Ticks / (12 * TicksPerMonth)) + 1, (int)(Ticks / TicksPerMonth % 12) + 1);

        internal void Tick() => Ticks++;
    }

    public sealed class Game
    {
        private readonly Dictionary<Type, Type> m_registered = new();
        private readonly Dictionary<Type, object> m_instances = new();
        private readonly List<Entity> m_entities = new();

        public Calendar Calendar { get; } = new();
        public ProtosDb Protos { get; } = new();

        public Game()
        {
            m_instances[typeof(ICalendar)] = Calendar;
        }

        /// <summary>Registers what the mod's assembly marks [GlobalDependency], then lets the mod add its prototypes.</summary>
        public void LoadMod(IMod mod)
        {
            foreach (Type type in mod.GetType().Assembly.GetTypes())
            {
                var dependency = type.GetCustomAttribute<GlobalDependencyAttribute>();
                if (dependency == null) continue;
                var services = type.GetInterfaces().ToList();
                if (dependency.Mode == RegistrationMode.AsEverything)
                {
                    for (Type t = type; t != typeof(object); t = t.BaseType) services.Add(t);
                }
                foreach (Type service in services) m_registered[service] = type;
                if (dependency.InitializeAfterRegistration) Resolve(type);
            }
            mod.RegisterPrototypes(Protos);
        }

        /// <summary>Builds a registered class once, by constructor injection from what is registered.</summary>
        private object Resolve(Type type)
        {
            type = m_registered.GetValueOrDefault(type, type);
            if (!m_instances.TryGetValue(type, out object instance))
            {
                ConstructorInfo constructor = type.GetConstructors().Single();
                instance = constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
                m_instances[type] = instance;
            }
            return instance;
        }

        public T Add<T>(T entity) where T : Entity
        {
            entity.Id = new EntityId(m_entities.Count + 1);
            m_entities.Add(entity);
            return entity;
        }

        /// <summary>Each tick advances the calendar first, then updates the entities.</summary>
        public void Tick(int ticks = 1)
        {
            for (int i = 0; i < ticks; i++)
            {
                Calendar.Tick();
                foreach (var entity in m_entities.OfType<IEntityWithSimUpdate>()) entity.SimUpdate();
            }
        }
    }
}
