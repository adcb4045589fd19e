// Stand-in for the game's UI library: components that each wrap one UI Toolkit element, the
// inspector base and the observers that the game's UI update calls; and for its entity views:
// the views that the game makes for entities, and the models they sit on.
using Mafi.Core;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Syncers;
using Mafi.Localization;
using Mafi.Unity.Ui;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using Mafi.Unity.UiToolkit.Style;
using UnityEngine;
using UnityEngine.UIElements;
using Label = Mafi.Unity.UiToolkit.Library.Label;

namespace Mafi.Core.Syncers
{
    public interface ISyncerOwner
    {
        /// <summary>Called by the game's UI update.</summary>
        List<Action> Syncers { get; }
    }

    public static class SyncerExtensions
    {
        public static Syncer<T> Observe<T>(this ISyncerOwner owner, Func<T> getter) => new(owner, getter);
    }

    public sealed class Syncer<T>(ISyncerOwner owner, Func<T> getter)
    {
        /// <summary>The action runs on the first UI update and then whenever the value changed.</summary>
        public void Do(Action<T> action)
        {
            bool first = true;
            T last = default;
            owner.Syncers.Add(() =>
            {
                T value = getter();
                if (!first && EqualityComparer<T>.Default.Equals(value, last)) return;
                first = false;
                last = value;
                action(value);
            });
        }
    }
}

namespace Mafi.Unity
{
    public sealed class UiContext
    {
        /// <summary>The screen.</summary>
        public VisualElement Root { get; } = new() { name = "Screen" };
    }
}

namespace Mafi.Unity.UiToolkit.Style
{
    /// <summary>A length; 1 pt = 1 px here. <see cref="Auto"/> leaves the size unset.</summary>
    public readonly record struct Px(float Value)
    {
        public static Px Auto => default;
    }

    public static class PxExtensions
    {
        public static Px pt(this int value) => new(value);
        public static Px px(this int value) => new(value);
    }
}

namespace Mafi.Unity.UiToolkit.Component
{
    /// <summary>Wraps one element, exposed through exactly one property of that type.</summary>
    public abstract class UiComponent
    {
        protected UiComponent(VisualElement element = null)
        {
            Element = element ?? new VisualElement { name = GetType().Name };
        }

        public VisualElement Element { get; }
    }

    public static class UiComponentExtensions
    {
        private static T Set<T>(this T component, Action<InlineStyle> set) where T : UiComponent
        {
            set(component.Element.style);
            return component;
        }

        public static T Add<T>(this T component, UiComponent child) where T : UiComponent
        {
            component.Element.Add(child.Element);
            return component;
        }

        public static void Clear(this UiComponent component) => component.Element.Clear();

        public static T Tooltip<T>(this T component, LocStrFormatted tooltip) where T : UiComponent
        {
            component.Element.tooltip = tooltip.Value;
            return component;
        }

        public static T AlignSelfStretch<T>(this T component) where T : UiComponent => component.Set(s => s.alignSelf = Align.Stretch);
        public static T MarginLeft<T>(this T component, Px margin) where T : UiComponent => component.Set(s => s.marginLeft = margin.Value);
        public static T MarginRight<T>(this T component, Px margin) where T : UiComponent => component.Set(s => s.marginRight = margin.Value);
        public static T MarginTop<T>(this T component, Px margin) where T : UiComponent => component.Set(s => s.marginTop = margin.Value);
        public static T MarginBottom<T>(this T component, Px margin) where T : UiComponent => component.Set(s => s.marginBottom = margin.Value);
        public static T Width<T>(this T component, Px width) where T : UiComponent => component.Set(s => s.width = width.Value);
        public static T Size<T>(this T component, Px size) where T : UiComponent => component.Size(size, size);
        public static T Size<T>(this T component, Px width, Px height) where T : UiComponent
            => component.Set(s => (s.width, s.height) = (width.Value, height.Value));
        public static T FontBold<T>(this T component) where T : UiComponent => component.Set(s => s.unityFontStyleAndWeight = FontStyle.Bold);
        public static T FontSize<T>(this T component, int size) where T : UiComponent => component.Set(s => s.fontSize = size);
    }
}

namespace Mafi.Unity.UiToolkit.Library
{
    public class Label() : UiComponent(new UnityEngine.UIElements.Label())
    {
        public Label Value(LocStrFormatted text)
        {
            ((UnityEngine.UIElements.Label)Element).text = text.Value;
            return this;
        }
    }

    public class Row : UiComponent
    {
        public Row()
        {
            Element.style.flexDirection = FlexDirection.Row;
        }
    }

    /// <summary>There is no layout engine, so the gap is not kept.</summary>
    public class Column : UiComponent
    {
        public Column(Px gap) { }
    }

    public class PanelRow : Row
    {
        public PanelRow(Px padding)
        {
            Element.style.paddingLeft = Element.style.paddingRight = padding.Value;
        }
    }

    /// <summary>Its element is named by the icon's path.</summary>
    public class Icon : UiComponent
    {
        public Icon(string path)
        {
            Element.name = path;
        }

        public Icon NoTint() => this;
    }

    public static class Button
    {
        public const string General = "General";
    }

    /// <summary>Its element is named by the icon's path; a <see cref="ClickEvent"/> runs the action, then the OnClick handlers.</summary>
    public class ButtonIcon : UiComponent
    {
        public ButtonIcon(string buttonStyle, string iconPath, Action action)
        {
            Element.name = iconPath;
            Element.RegisterCallback<ClickEvent>(_ => action());
        }

        public ButtonIcon Compact() => this;
        public ButtonIcon IconSize(Px size) => this.Size(size);

        public ButtonIcon OnClick(EventCallback<ClickEvent> handler)
        {
            Element.RegisterCallback(handler);
            return this;
        }
    }
}

namespace Mafi.Unity.Ui
{
    /// <summary>A header row, holding the title and any buttons, above the body.</summary>
    public sealed class Panel : UiComponent
    {
        private readonly Label m_title = new();

        public Row Header { get; } = new();

        public Panel(UiComponent body)
        {
            this.Add(Header.Add(m_title)).Add(body);
        }

        public Panel Title(LocStrFormatted title)
        {
            m_title.Value(title);
            return this;
        }
    }
}

namespace Mafi.Unity.Ui.Library.Inspectors
{
    /// <summary>An inspector window; the game opens it on an entity and closes it.</summary>
    public abstract class InspectorBase : ISyncerOwner
    {
        internal readonly VisualElement Window = new() { name = "Inspector" };
        internal object Target;

        public List<Action> Syncers { get; } = new();
    }

    public abstract class BaseInspector<T> : InspectorBase where T : class
    {
        protected BaseInspector(UiContext context) { }

        public T Entity => Target as T;

        /// <summary>The game's status bar is not drawn here.</summary>
        protected void EmbedStatusToTheTop() { }

        protected Panel AddPanelWithHeader(UiComponent body)
        {
            var panel = new Panel(body);
            Window.Add(panel.Element);
            return panel;
        }
    }
}

namespace Mafi.Unity.Entities
{
    public abstract class EntityMb : MonoBehaviour;

    /// <summary>Registered by a mod; the game makes each entity's view through the one for its type.</summary>
    public interface IEntityMbFactory<T>
    {
        EntityMb Create(T entity);
    }

    /// <summary>A view that the game updates every frame.</summary>
    public interface IEntityMbWithRenderUpdate
    {
        void RenderUpdate(GameTime time);
    }

    public sealed class ProtoModelFactory
    {
        private readonly Dictionary<string, GameObject> m_prefabs = new();

        /// <summary>The game's art: the prefab for a prototype's prefab path.</summary>
        public void AddPrefab(string prefabPath, GameObject prefab) => m_prefabs[prefabPath] = prefab;

        /// <summary>A copy of the prefab (its named objects and their component types), else a blank placeholder object.</summary>
        public GameObject CreateModelFor<T>(T proto) where T : LayoutEntityProto
            => m_prefabs.TryGetValue(proto.PrefabPath, out GameObject prefab) ? Copy(prefab) : new GameObject(proto.PrefabPath);

        private static GameObject Copy(GameObject original)
        {
            var copy = new GameObject(original.name);
            foreach (Component component in original.Components.Where(c => c is not Transform))
            {
                copy.Add((Component)Activator.CreateInstance(component.GetType()));
            }
            foreach (Transform child in original.transform.children) Copy(child.gameObject).transform.SetParent(copy.transform);
            return copy;
        }
    }
}

namespace Mafi.Unity.Entities.Static
{
    public abstract class StaticEntityMb : EntityMb
    {
        /// <summary>Binds the view to its entity; the stand-in keeps nothing of it.</summary>
        public void Initialize(ILayoutEntity entity) { }
    }
}
