/*
 * Forwards Unity's per-frame Update and LateUpdate calls to the shared DashSystem instance, and
 * records a clean-exit log step when the application quits.
 */
using UnityEngine;

namespace SpellBrigadeDash
{
    /// <summary>
    /// Drives the dash system each frame.
    /// </summary>
    public class DashRunner : MonoBehaviour
    {
        public DashRunner(System.IntPtr ptr) : base(ptr)
        {
        }

        public void Update()
        {
            DashSystem.Instance.Update();
        }

        public void LateUpdate()
        {
            DashSystem.Instance.LateUpdate();
        }

        public void OnApplicationQuit()
        {
            ModLog.Step(ModLog.CleanExit);
        }
    }
}
