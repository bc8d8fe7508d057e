namespace leash.core.logging
{
    /// <summary>
    /// A structure which contains a lazily-instantiated LogEmitter.
    /// 
    /// To avoid unnecessarily allocating memory when a LogEmitter is not used, it is preferred to lazily instantiate an emitter. 
    /// 
    /// The primary use-case for this object is when we don't immediately know the name of our scope - that is, when the object
    /// containing this container has to query a data object. Until we've retrieved the name of the scope, we don't want to cache
    /// a static emitter that is incorrect.
    /// </summary>
    public struct LogEmitterContainer
    {
        /// <summary>
        /// Initializes the emitter container.
        /// </summary>
        /// <param name="group">The group without which we cannot construct the individually lazy-initialized log emitter.</param>
        /// <param name="scope">The scope which will be referenced by our scoped log emitter later on.</param>
        public LogEmitterContainer(LogGroup group, string scope)
        {
            m_LogEmitter = null;
            m_Group = group;
            m_Scope = scope;
        }

        /// <summary>
        /// Gets the log emitter associated with this container, lazily instantiating as needed.
        /// </summary>
        public LogEmitter Emitter
        {
            // Because this is a struct, the cached emitter lives in whichever copy ran the getter.
            // Copies made before first access each create their own emitter. Access through a
            // readonly field works on a temporary, which builds a new emitter every time.
            get
            {
                if (m_LogEmitter == null)
                {
                    m_LogEmitter = new LogEmitter(m_Group, m_Scope);
                }
                return m_LogEmitter;
            }
        }

        private LogEmitter m_LogEmitter;
        private readonly LogGroup m_Group;
        private readonly string m_Scope;
    }
}
