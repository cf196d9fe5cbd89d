/*
 * An output port that takes its type and binding rules from another port but keeps its own value
 * and bound variable. The value moves only when UpdateLinkedPort copies the linked port's current
 * value into this port. Between calls, this port keeps the last copied value.
 */
using System;


namespace CytaZa
{
    public class OutputTunnelPort<T> : OutputPort<T>, IOutputLinkedPort
    {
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

        public OutputTunnelPort(OutputPort<T> linkedPort)
        {
            this.linkedPort = linkedPort;
        }

        /// <summary>
        /// A non-null variable is bound only when its value type fits OutputType; an incompatible
        /// one is ignored and leaves the previous binding in place. Null always unbinds.
        /// </summary>
        public override void SetBoundVariable(IScriptVariable variable)
        {
            if (variable != null && OutputType.IsAssignableFrom(variable.InputType))
            {
                VariableGeneral = variable;
            }
            else if (variable == null)
            {
                VariableGeneral = null;
            }
        }

        /// <summary>
        /// Uses the linked port's rule, which can differ from the assignability check in
        /// SetBoundVariable.
        /// </summary>
        public override bool CanBind(IScriptVariable variable)
        {
            return linkedPort.CanBind(variable);
        }

        /// <summary>
        /// One-way pull: changes to this port's value are never pushed back to the linked port.
        /// </summary>
        public void UpdateLinkedPort()
        {
            Value = linkedPort.Value;
        }
    }
}
