// Stand-in for the engine's event module (UnityEngine.Events): runtime listeners plus persistent (target, method) calls run by reflection.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    class PersistentCall { public Object target; public string method; }

    public abstract class UnityEventBase
    {
        readonly List<PersistentCall> persistent = new List<PersistentCall>();
        public int GetPersistentEventCount() => persistent.Count;
        public string GetPersistentMethodName(int index) => persistent[index].method;
        public Object GetPersistentTarget(int index) => persistent[index].target;
        // What a scene or prefab would wire in the editor; the stand-in's scene builders call it.
        public void AddPersistentListener(Object target, string methodName) => persistent.Add(new PersistentCall { target = target, method = methodName });

        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in persistent.ToArray())
            {
                if (!call.target) continue;
                var methods = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == call.method);
                // Picks the method by name and parameter count alone, with no parameter-type
                // check, and falls back to a parameterless overload; Unity instead looks the
                // method up with the argument types stored for the call.
                var method = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length) ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
                if (method == null) throw new System.MissingMethodException(call.target.GetType().Name, call.method);
                try { method.Invoke(method.IsStatic ? null : call.target, method.GetParameters().Length == 0 ? null : args); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke()
        {
            InvokePersistent();
            foreach (var call in calls.ToArray()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (var call in calls.ToArray()) call(arg0);
        }
    }
}
