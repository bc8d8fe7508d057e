/*
 * Holds a single shared instance of a seeded random sequence, reachable through Get. The
 * constructor records itself and registers a shutdown hook that clears that record; Deinit
 * unregisters the hook and clears both.
 */
using System;
using leash.core.subsystems;
using leash.core.shutdown;
using leash.core.logging;

public class PuzzleRandomNumberSequence : RandomNumberSequence
{
    private static PuzzleRandomNumberSequence ms_pInstance = null;
    public static Action m_Shutdown = null;

    public PuzzleRandomNumberSequence()
    {
        StaticLogEmitter.Assert(ms_pInstance == null, LogGroups.Util,"PuzzleRandomNumberSequence", "ctor", "Attempted to instantiate two PuzzleRandomNumberSequences.");
        ms_pInstance = this;

        m_Shutdown = () =>
        {
            ms_pInstance = null;
        };

        SubsystemContainerSingleton<GameSystems>.Get<IShutdownHook>().AddHook(m_Shutdown);
    }

    public void Deinit()
    {
        // Removing the hook before nulling m_Shutdown keeps the same delegate reference that
        // AddHook received.
        SubsystemContainerSingleton<GameSystems>.Get<IShutdownHook>().RemoveHook(m_Shutdown);

        ms_pInstance = null;
        m_Shutdown = null;
    }

    public static PuzzleRandomNumberSequence Get()
    {
        return ms_pInstance;
    }
}
