/*
 * Base for queued platform operations that tracks a four-state status. Status moves to Working
 * before StartWorkInternal runs, so a subclass that finishes at once sets Success or Fail after
 * it; WorkSucceeded and WorkFailed likewise set the status before their hooks.
 */
using UnityEngine;

using leash.core.logging;

internal abstract class PlatformOperation
{
    public enum Status
    {
        None,
        Working,
        Success,
        Fail
    }

    public Status m_eStatus { get; private set; }
    public PlatformOperation()
    {
        m_eStatus = Status.None;
    }

    public void StartWork()
    {
        m_eStatus = Status.Working;
        StartWorkInternal();
    }
    public void UpdateWork()
    {
        UpdateWorkInternal();
    }

    protected abstract void StartWorkInternal();
    protected void WorkSucceeded()
    {
        m_eStatus = Status.Success;
        WorkSucceededInternal();
    }
    protected abstract void WorkSucceededInternal();
    protected void WorkFailed()
    {
        m_eStatus = Status.Fail;
        WorkFailedInternal();
    }
    protected abstract void WorkFailedInternal();

    protected virtual void UpdateWorkInternal()
    {

    }
}
