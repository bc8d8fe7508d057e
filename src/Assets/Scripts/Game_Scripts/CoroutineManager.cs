/*
 * Runs coroutines on a hidden host object that Initialize creates, and returns wrappers that
 * callers can yield on until the inner enumerator runs out. StartCoroutine and StopCoroutine need
 * Initialize to have run first. Shutdown destroys the host object, which also ends any coroutines
 * still running on it.
 */
using System.Collections;
using leash.core.logging;
using leash.core.subsystems;
using UnityEngine;

namespace leash.game {
  internal class CoroutineWrapper : CustomYieldInstruction, ICoroutine {
    public readonly Coroutine Coro;
    private bool m_IsRunning = true;

    //Public Components--------------------------------------------------------
    public override bool keepWaiting {
      get { return m_IsRunning; }
    }

    //Functions----------------------------------------------------------------
    public CoroutineWrapper(MonoBehaviour target, IEnumerator coro) {
      Coro = target.StartCoroutine(InnerCoro(coro));
    }

    /// <summary>
    /// Steps the caller's enumerator by hand so the flag can be cleared once it is exhausted; each
    /// yielded value passes straight through to Unity.
    /// </summary>
    private IEnumerator InnerCoro(IEnumerator coro) {
      while (coro.MoveNext()) {
        yield return coro.Current;
      }
      m_IsRunning = false;
    }
  }

  internal class CoroutineManager : ISubsystem, ICoroutineManager {
    private GameObject m_GO;
    private MonoBehaviour m_Component;

    public CoroutineManager() {
    }

    public System.Type[] GetDependencies() {
      return new System.Type[0];
    }

    public IEnumerator Initialize(SubsystemContainer container) {
      m_GO = new GameObject("CoroutineManager");
      m_Component = m_GO.AddComponent<CoroutineHost>();
      yield return InitializeResult.Success;
    }

    public void Shutdown() {
      Object.Destroy(m_GO);
      m_GO = null;
      m_Component = null;
    }

    public ICoroutine StartCoroutine(IEnumerator coro) {
      return new CoroutineWrapper(m_Component, coro);
    }

    public void StopCoroutine(ICoroutine coro) {
      // Only wrappers made by this manager can be stopped; any other ICoroutine is ignored.
      CoroutineWrapper wrapper = coro as CoroutineWrapper;
      if (wrapper != null) {
        m_Component.StopCoroutine(wrapper.Coro);
      }
    }
  }
}
