namespace leash.core.debug
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Text;
    using UnityEngine;

    /// <summary>
    /// Unity can store a captured frame because the fields are private and marked [SerializeField].
    /// Only the constructors write them, so a frame is read-only afterwards.
    /// </summary>
    [Serializable]
    public class StackFrame
    {
        /// <summary>
        /// Construct a StackFrame from a System.Diagnostics.StackFrame
        /// </summary>
        /// <param name="systemStackFrame">System stack frame to construct from</param>
        public StackFrame (System.Diagnostics.StackFrame systemStackFrame)
        {
            // GetMethod can return null for frames without method info. Such a frame gets a
            // placeholder name and no parameter string.
            var method = systemStackFrame.GetMethod();
            if (method != null)
            {
                // Produces "Namespace.Type.Method". A nested declaring type shows FullName's '+'
                // separator, as in "Outer+Inner.Method".
                m_MethodName = string.Format("{0}.{1}", method.DeclaringType.FullName, method.Name);
                // This virtual call runs from the constructor, so an override in a subclass runs
                // before that subclass's own constructor body has set its fields.
                m_MethodParameters = GenerateMethodParametersString(method);
            }
            else
            {
                m_MethodName = "<unknown method>";
                m_MethodParameters = null;
            }

            // Without debug symbols the file name is null and the line and column are 0. ToString
            // treats both as absent.
            m_FileName = systemStackFrame.GetFileName();
            m_FileLineNumber = systemStackFrame.GetFileLineNumber();
            m_FileColumnNumber = systemStackFrame.GetFileColumnNumber();
        }

        /// <summary>
        /// Construct a StackFrame from individual parameters
        /// </summary>
        /// <param name="strMethodName">The name of the method</param>
        /// <param name="strMethodParameters">A string describing the parameters of the method</param>
        /// <param name="strFileName">The name of the file where this method resides</param>
        /// <param name="uFileLineNumber">The line number in the file where it is being called</param>
        /// <param name="uFileColumnNumber">The column number in the line, where it is being called.</param>
        public StackFrame (
            string strMethodName, 
            string strMethodParameters, 
            string strFileName, 
            int uFileLineNumber, 
            int uFileColumnNumber)
        {
            m_MethodName = strMethodName;
            m_MethodParameters = strMethodParameters;
            m_FileName = strFileName;
            m_FileLineNumber = uFileLineNumber;
            m_FileColumnNumber = uFileColumnNumber;
        }

        /// <summary>
        /// Gets the method name
        /// </summary>
        public string MethodName { get {return m_MethodName; } }

        /// <summary>
        /// Gets the method parameters
        /// </summary>
        public string MethodParameters {get{return m_MethodParameters;}}

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        public string FileName { get { return m_FileName; } }

        /// <summary>
        /// Gets the file line number.
        /// </summary>
        public int FileLineNumber { get { return m_FileLineNumber; } }

        /// <summary>
        /// Gets the file column number
        /// </summary>
        public int FileColumnNumber { get { return m_FileColumnNumber; } }

        /// <summary>
        /// Converts this stack frame into a displayable string
        /// </summary>
        /// <returns>This stack frame converted into a displayable string</returns>
        public override string ToString ()
        {
            StringBuilder sb = new StringBuilder();
            // With a null method name the "at ..." part is dropped, and so are the parameters,
            // even when they are set.
            if (m_MethodName != null)
            {
                sb.Append("at ");
                sb.Append(m_MethodName);
                if (m_MethodParameters != null)
                {
                    sb.Append(m_MethodParameters);
                }
            }
            if (m_FileName != null)
            {
                if (m_FileLineNumber > 0)
                {
                    sb.AppendFormat(" in {0}:line {1}", m_FileName, m_FileLineNumber);
                }
                else
                {
                    sb.AppendFormat(" in {0}", m_FileName);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// This function is called when we are converting the method into a string.
        /// This base class implementation generates the parameter string "(Type1 val1, Type2 val2)",
        /// in which " ByRef" is appended to the type if the parameter is an "out" or "ref" parameter.
        /// To get more information, override this method.
        /// </summary>
        /// <param name="method">The method whose parameters are described</param>
        /// <returns>The parameter string of the method</returns>
        protected virtual string GenerateMethodParametersString(MethodBase method)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            
            var parameters = method.GetParameters();
            // Example: void M(ref int a, string b) gives "(Int32 ByRef a, System.String b)".
            for (int parameterIndex = 0; parameterIndex < parameters.Length; parameterIndex++)
            {
                ParameterInfo parameter = parameters[parameterIndex];

                if (parameterIndex > 0)
                {
                    sb.Append(", ");
                }
                
                var parameterType = parameter.ParameterType;
                bool bIsByRef = parameterType.IsByRef;
                if (bIsByRef)
                {
                    // A ByRef type's name ends in '&', so the element type's name is used and "
                    // ByRef" is appended after it.
                    parameterType = parameterType.GetElementType();
                }
                // Only classes get the namespace prefix. Value types such as Int32 show the bare
                // type name.
                if (parameterType.IsClass && parameterType.Namespace != string.Empty)
                {
                    sb.AppendFormat("{0}.", parameterType.Namespace);
                }
                sb.Append(parameterType.Name);
                if (bIsByRef)
                {
                    sb.Append(" ByRef");
                }
                sb.AppendFormat(" {0}" , parameter.Name);
            }

            sb.Append(")");
            return sb.ToString();
        }
        
        /// <summary>
        /// Unity stores these fields by name, so renaming one loses values that were already
        /// stored.
        /// </summary>
        [SerializeField]
        string m_MethodName;

        [SerializeField]
        string m_MethodParameters;

        [SerializeField]
        string m_FileName;

        [SerializeField]
        int m_FileLineNumber;

        [SerializeField]
        int m_FileColumnNumber;
    }
}
