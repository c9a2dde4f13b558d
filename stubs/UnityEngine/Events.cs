// Stand-in for UnityEngine.Events, which src/Game/ComponentView.cs imports (it uses none of its types).
namespace UnityEngine.Events;

public delegate void UnityAction();
