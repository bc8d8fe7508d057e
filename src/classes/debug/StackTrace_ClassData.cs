using System;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using leash.core;
using System.Linq;
using leash.core.logging;

/// <summary>
/// Class describing a stack trace.
/// </summary>
namespace leash.core.debug
{
    /// <summary>
    /// Keeps frames as this project's own StackFrame so Unity can serialize a trace. Index 0 is the
    /// point of execution.
    /// </summary>
    [Serializable]
    public class StackTrace
    {
        /// <summary>
        /// Initializes a new instance of the StackTrace class from a System.Diagnostics.StackTrace
        /// </summary>
        /// <param name="systemStackTrace">The System.Diagnostics.StackTrace to construct the StackTrace from</param>
        public StackTrace(System.Diagnostics.StackTrace systemStackTrace)
        {
            // Frames are copied in GetFrames order, so index 0 stays the innermost frame.
            var systemStackFrames = systemStackTrace.GetFrames();
            foreach (var systemStackFrame in systemStackFrames)
            {
                m_StackFrames.Add(new StackFrame(systemStackFrame));
            }
        }

        /// <summary>
        /// Constructs a new stack trace from a enumerable set of stack frames
        /// </summary>
        /// <param name="aStackFrames">Enumerable set of stack frames to construct the stack trace from</param>
        public StackTrace(IEnumerable<StackFrame> aStackFrames)
        {
            // Frames are copied into this trace's own list, so later changes to the source
            // sequence don't show up here. A null sequence throws ArgumentNullException.
            m_StackFrames.AddRange(aStackFrames);
        }
        
        /// <summary>
        /// Gets the number of frames in the stack trace
        /// </summary>
        public int FrameCount { get { return m_StackFrames.Count; } }

        /// <summary>
        /// An indexer to get the stack frame
        /// </summary>
        /// <param name="uIdx">Frame index, frame 0 is the point of execution</param>
        /// <returns></returns>
        public StackFrame this[int uIdx]
        {
            get { return GetFrame(uIdx); }
        }

        /// <summary>
        /// Gets a given stack frame in the stack trace.
        /// Frame 0 is the point of execution
        /// </summary>
        /// <param name="uIdx">Index of stack frame requested</param>
        /// <returns>The given StackFrame if it exists</returns>
        public StackFrame GetFrame(int uIdx)
        {
            // Rejects any index outside 0..FrameCount-1 and reports the offending index. An empty
            // trace rejects every index.
            if (uIdx < 0 || uIdx >= m_StackFrames.Count)
            {
                throw new ArgumentOutOfRangeException("uIdx", uIdx, "Stack frame index out of bounds.");
            }

            return m_StackFrames[uIdx];
        }

        /// <summary>
        /// Converts the stack trace to a displayable string
        /// </summary>
        /// <returns>The stack trace as a displayable string</returns>
        public override string ToString ()
        {
            StringBuilder sb = new StringBuilder ();
            // Each frame goes on its own line, indented three spaces. An empty trace gives an
            // empty string.
            foreach (var sf in m_StackFrames)
            {
                sb.Append("   ");
                sb.AppendLine(sf.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Initialized at declaration so both constructors start from an empty list.
        /// </summary>
        [SerializeField]
        List<StackFrame> m_StackFrames = new List<StackFrame>();
    }
    
    
    #region Serialization wrapper for StackTrace

    /// <summary>
    /// Wrapper for stack trace objects to be sent across to the serializer.
    /// This is needed to handle proper serialization of null values (i.e. exception
    /// types that dont have stack traces).
    /// </summary>
    [Serializable]
    class StackTraceWrapper
    {
        /// <summary>
        /// Constructs a new stack trace handle.
        /// </summary>
        /// <param name="stackTrace">The stack trace to handle.</param>
        public StackTraceWrapper(StackTrace stackTrace)
        {
            // The flag is stored separately because Unity serialization does not keep null for
            // fields of serializable classes. After a round trip, m_StackTrace can come back as an
            // empty object instead of null.
            m_IsNull = (stackTrace == null);
            m_StackTrace = stackTrace;
        }

        /// <summary>
        /// Gets the stack trace.
        /// </summary>
        public StackTrace StackTrace
        {
            get
            {
                // Tests the flag rather than m_StackTrace, so a trace that was null when wrapped
                // reads back as null.
                if (m_IsNull)
                {
                    return null;
                }

                return m_StackTrace;
            }
        }

        [SerializeField] 
        bool m_IsNull;

        [SerializeField]
        StackTrace m_StackTrace;
    }

    #endregion
}
