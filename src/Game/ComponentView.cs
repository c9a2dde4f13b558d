/*
 * Wraps a Unity component together with naming data from Il2CppNames. The first entry of the name
 * chain becomes FullName, and WrapAsOwnType supplies both a wrapped object and its interop type.
 * Of builds one view for each usable component on a GameObject.
 */
using HarmonyLib;
using SpellBrigadeDash.Core;
using UnityEngine;
using UnityEngine.Events;

namespace SpellBrigadeDash.Game
{
    internal sealed class ComponentView
    {
        public ComponentView(Component component)
        {
            Component = component;
            Chain = Il2CppNames.Chain(component);
            // An empty chain gives the placeholder "?" instead of failing on index 0.
            FullName = Chain.Count > 0 ? Chain[0] : "?";
            Wrapped = Il2CppNames.WrapAsOwnType(component, out var interopType);
            InteropType = interopType;
        }

        public Component Component { get; }
        public string FullName { get; }
        /// <summary>
        /// Keeps the text after the last dot, so "A.B.Widget" becomes "Widget". A name without a
        /// dot is returned whole.
        /// </summary>
        public string ShortName => FullName.Contains('.') ? FullName[(FullName.LastIndexOf('.') + 1)..] : FullName;
        public List<string> Chain { get; }
        public Type? InteropType { get; }
        public object? Wrapped { get; }

        public static List<ComponentView> Of(GameObject go)
        {
            var views = new List<ComponentView>();
            foreach (var c in go.GetComponents<Component>())
            {
                if (c == null) continue;
                // A view whose construction throws is logged at debug level and left out, so the
                // list can be shorter than the component count.
                try
                {
                    views.Add(new ComponentView(c));
                }
                catch (Exception ex)
                {
                    ModLog.Debug($"ComponentView failed: {ex.Message}");
                }
            }

            return views;
        }
    }
}
