/*
 * Wraps a sensor node together with an agent handler and reads the sensor's name and protocol from
 * the node's properties.
 */
using obtaza;
using fr_ixvitor_gind_model;
using gind_csharp_utils;
using System;

namespace gind_csharp_driver_rest {
    public class RealSensor
    {
        private node node;
        private agentHandler agentHandler;

        private int numberOfEventsReceived;

        /// <summary>
        /// A null handler is replaced by a new agentHandler, so getAgentHandler returns null only
        /// if setAgentHandler is later given null.
        /// </summary>
        public RealSensor(node node, agentHandler agentHandler)
        {
            this.node = node;
            this.agentHandler = agentHandler;
            if (this.agentHandler == null)
            {
                this.agentHandler = new agentHandler();
            }
        }
        public string getName()
        {
            return PropertyUtil.findPropertyByName("name", node.property, false).value;
        }

        public Protocol getProtocol()
        {
            if (PropertyUtil.findPropertyByName("protocol", node.property, true) != null)
            {
                // Spaces become underscores before parsing, so a protocol value A B maps to the
                // enum member A_B. A value that names no member makes Enum.Parse throw, while a
                // missing property gives UNDEFINED.
                return (Protocol)Enum.Parse(typeof(Protocol), PropertyUtil.findPropertyByName("protocol", node.property, true).value.Replace(" ", "_"));
            }
            return Protocol.UNDEFINED;
        }

        public node getNode()
        {
            return this.node;
        }

        public agentHandler getAgentHandler()
        {
            return this.agentHandler;
        }

        public void setAgentHandler(agentHandler agentHandler)
        {
            this.agentHandler = agentHandler;
        }
    }
}
