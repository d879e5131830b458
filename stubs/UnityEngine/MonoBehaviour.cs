// Headless stand-in for the Unity engine (see README): MonoBehaviour (coroutines, Invoke by name, print).
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;
        internal int m_Order;       // creation order (OnGUI and Update order)

        /// <summary>
        /// The constructor is empty and logs nothing in this stub, whereas Unity warns that a
        /// MonoBehaviour must be added with AddComponent rather than created with new.
        /// </summary>
        public MonoBehaviour() { }

        public bool useGUILayout { get; set; } = true;

        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time);

        public void CancelInvoke() => EngineHost.CancelInvoke(this, null);

        public void CancelInvoke(string methodName) => EngineHost.CancelInvoke(this, methodName);

        public bool IsInvoking() => EngineHost.IsInvoking(this, null);

        public bool IsInvoking(string methodName) => EngineHost.IsInvoking(this, methodName);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineHost.StartCoroutine(this, routine);
        }

        public void StopAllCoroutines() => EngineHost.StopCoroutines(this);

        public static void print(object message) => Debug.Log(message);
    }
}
