/*
 * Finds components by interop type or generic type. Any exception is turned into an empty list or
 * a null result, so callers need no try blocks of their own.
 */
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Runtime;
using SpellBrigadeDash.Core;
using UnityEngine;

namespace SpellBrigadeDash.Game
{
    /// <summary>
    /// Small wrappers around UnityEngine.Object.FindObjectsOfType and GetComponent that swallow
    /// interop failures and hand back plain null instead of destroyed objects.
    /// </summary>
    internal static class UnityFind
    {
        public static List<Component> All(Type interopType)
        {
            var list = new List<Component>();
            try
            {
                // Converts the managed interop type into the Il2Cpp runtime type that
                // FindObjectsOfType takes.
                var searchType = Il2CppType.From(interopType);
                foreach (var o in UnityEngine.Object.FindObjectsOfType(searchType))
                {
                    // Skips null entries and any object whose TryCast to Component fails.
                    var comp = o == null ? null : o.TryCast<Component>();
                    if (comp != null) list.Add(comp);
                }
            }
            catch (Exception ex)
            {
                // The key is built from the type's Name alone, so types with the same Name in
                // different namespaces share one key.
                ModLog.WarnOnce("find-" + interopType.Name, $"FindObjectsOfType({interopType.Name}) failed: {ex.Message}");
            }

            return list;
        }

        public static T? Get<T>(GameObject go) where T : Component
        {
            // Unity's overloaded != turns a destroyed component into a real null.
            try { var c = go.GetComponent<T>(); return c != null ? c : null; } catch { return null; }
        }

        /// <summary>
        /// Goes through Get, so an exception reports false.
        /// </summary>
        public static bool Has<T>(GameObject go) where T : Component => Get<T>(go) != null;

        public static T? InChildren<T>(GameObject go) where T : Component
        {
            // Passing true also searches inactive children.
            try { var c = go.GetComponentInChildren<T>(true); return c != null ? c : null; } catch { return null; }
        }
    }
}
