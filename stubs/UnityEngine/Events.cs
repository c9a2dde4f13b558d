// Stand-in for UnityEngine.Events: the UnityAction delegate and UnityEvent with runtime listeners.
namespace UnityEngine.Events;

public delegate void UnityAction<T0>(T0 arg0);

public class UnityEvent<T0>
{
    readonly List<UnityAction<T0>> _calls = new();
    public void AddListener(UnityAction<T0> call) => _calls.Add(call);
    public void RemoveListener(UnityAction<T0> call) => _calls.Remove(call);
    public void RemoveAllListeners() => _calls.Clear();
    public void Invoke(T0 arg0) { foreach (var c in _calls.ToArray()) c(arg0); }
}
