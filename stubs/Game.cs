// Stand-in for the game program: it registers its own services, loads a mod, keeps the calendar,
// the prototypes, the entities and their views, drives the simulation and the frames, opens
// inspectors, runs the UI update and the UI clock, and prints the screen as text.
using System.Globalization;
using System.Reflection;
using System.Text;
using Mafi;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Simulation;
using Mafi.Unity;
using Mafi.Unity.Entities;
using Mafi.Unity.Ui.Library.Inspectors;
using UnityEngine;
using UnityEngine.UIElements;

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
        private readonly Dictionary<Entity, EntityMb> m_views = new();
        private InspectorBase m_inspector;

        public Calendar Calendar { get; } = new();
        public ProtosDb Protos { get; } = new();
        public UiContext Ui { get; } = new();
        public ProtoModelFactory Models { get; } = new();
        public IReadOnlyDictionary<Entity, EntityMb> Views => m_views;

        public Game()
        {
            m_instances[typeof(ICalendar)] = Calendar;
            m_instances[typeof(UiContext)] = Ui;
            m_instances[typeof(ProtoModelFactory)] = Models;
            Ui.Root.worldBound = new Rect(0, 0, 1920, 1080);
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
            Type factory = typeof(IEntityMbFactory<>).MakeGenericType(entity.GetType());
            if (m_registered.ContainsKey(factory))
            {
                m_views[entity] = (EntityMb)factory.GetMethod("Create").Invoke(Resolve(factory), new object[] { entity });
            }
            return entity;
        }

        /// <summary>One tick: the calendar advances first, then the entities are updated.</summary>
        public void Tick()
        {
            Calendar.Tick();
            foreach (var entity in m_entities.OfType<IEntityWithSimUpdate>()) entity.SimUpdate();
        }

        /// <summary>One frame: the views that have a render update get it.</summary>
        public void RenderFrame(GameTime time)
        {
            foreach (var view in m_views.Values.OfType<IEntityMbWithRenderUpdate>()) view.RenderUpdate(time);
        }

        /// <summary>Opens the inspector that the mod registered for the entity's type.</summary>
        public InspectorBase OpenInspector(Entity entity)
        {
            CloseInspector();
            m_inspector = (InspectorBase)Resolve(typeof(BaseInspector<>).MakeGenericType(entity.GetType()));
            m_inspector.Target = entity;
            Ui.Root.Add(m_inspector.Window);
            UiUpdate();
            return m_inspector;
        }

        public void CloseInspector()
        {
            if (m_inspector == null) return;
            m_inspector.Window.RemoveFromHierarchy();
            m_inspector.Target = null;
            m_inspector = null;
        }

        /// <summary>Calls the open inspector's observers.</summary>
        public void UiUpdate() => m_inspector?.Syncers.ForEach(sync => sync());

        public void AdvanceUiClock(long milliseconds) => UiClock.Shared.Advance(milliseconds);

        /// <summary>The element and all below it, depth first.</summary>
        public static IEnumerable<VisualElement> Tree(VisualElement element)
            => element.Children().SelectMany(Tree).Prepend(element);

        /// <summary>
        /// The visible screen (or the part from an element), one line an element: its kind, text or
        /// name, non-zero width and height, tooltip, and userData where it is a string.
        /// </summary>
        public string RenderScreen(VisualElement from = null)
        {
            var screen = new StringBuilder();
            void Render(VisualElement element, int depth)
            {
                if (element.style.display == DisplayStyle.None) return;
                screen.Append(' ', 2 * depth).Append(element.GetType().Name)
                    .Append(element is Label label ? $" \"{label.text}\"" : element.name == null ? "" : " " + element.name);
                if (element.style.width != 0) screen.Append(" w=").Append(element.style.width.ToString(CultureInfo.InvariantCulture));
                if (element.style.height != 0) screen.Append(" h=").Append(element.style.height.ToString(CultureInfo.InvariantCulture));
                if (element.tooltip != null) screen.Append($" tooltip=\"{element.tooltip}\"");
                if (element.userData is string data) screen.Append($" [{data}]");
                screen.AppendLine();
                foreach (VisualElement child in element.Children()) Render(child, depth + 1);
            }
            Render(from ?? Ui.Root, 0);
            return screen.ToString();
        }
    }
}
