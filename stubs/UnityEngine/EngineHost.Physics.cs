// Stand-in engine host, physics part: EngineHost.Reset restores the layer names and both collision matrices
// and clears the walkable area.
namespace UnityEngine;

public static partial class EngineHost
{
    static partial void ResetPhysics()
    {
        LayerMask.ResetNames();
        Physics.ResetMatrix();
        Physics2D.ResetMatrix();
        AI.NavMesh.Clear();
    }
}
