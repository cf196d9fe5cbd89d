/*
 * Wraps another OutputPort<T> and forwards type information, the value, variable binding, reset
 * and text to it. Reads and writes made through the proxy act on the linked port's own state, so
 * two proxies of one port always agree. LinkedPort exposes the wrapped port for callers that need
 * it directly.
 */
using System;


namespace CytaZa
{
    public class OutputProxyPort<T> : OutputPort<T>
    {
        /// <summary>
        /// The constructor accepts null without a check; every forwarding member then throws a
        /// NullReferenceException.
        /// </summary>
        private OutputPort<T> linkedPort = null;

        public OutputPort<T> LinkedPort
        {
            get { return linkedPort; }
        }

        public override Type OutputType
        {
            get { return linkedPort.OutputType; }
        }

        public override TypeCode OutputTypeCode
        {
            get { return linkedPort.OutputTypeCode; }
        }

        /// <summary>
        /// No value is stored here: a set changes the linked port immediately, and a get reflects
        /// the linked port's latest value.
        /// </summary>
        public override T Value
        {
            get
            {
                return linkedPort.Value;
            }
            set
            {
                linkedPort.Value = value;
            }
        }

        public override ScriptVariable<T> Variable
        {
            get { return linkedPort.Variable; }
            // Binding through the proxy binds the linked port itself, so the binding is shared and
            // not copied.
            set { linkedPort.Variable = value; }
        }

        public override IScriptVariable VariableGeneral
        {
            get { return linkedPort.VariableGeneral; }
            set { linkedPort.VariableGeneral = value; }
        }

        public override bool HasVariableBound
        {
            get { return linkedPort.HasVariableBound; }
        }

        public OutputProxyPort(OutputPort<T> linkedPort)
        {
            this.linkedPort = linkedPort;
        }

        public override object GetValue()
        {
            return linkedPort.GetValue();
        }

        public override IScriptVariable GetBoundVariable()
        {
            return linkedPort.GetBoundVariable();
        }

        public override void SetBoundVariable(IScriptVariable variable)
        {
            linkedPort.SetBoundVariable(variable);
        }

        public override bool CanBind(IScriptVariable variable)
        {
            return linkedPort.CanBind(variable);
        }

        /// <summary>
        /// Passes setModified through unchanged, so any modified marking happens on the linked
        /// port.
        /// </summary>
        public override void Reset(bool setModified)
        {
            linkedPort.Reset(setModified);
        }

        public override void ResetValue()
        {
            linkedPort.ResetValue();
        }

        public override string ToString()
        {
            return linkedPort.ToString();
        }
    }
}
