/*
 * Declares sensor control: finding sensors by protocol, starting and stopping them singly or in
 * batches, and sending an event through a JSON connector sensor. In that call, the optional
 * arguments carry position and body, presence or smoke data. isSimulation reports whether the
 * implementation simulates.
 */
using gind_csharp_driver_rest;
using System;
using fr_ixvitor_gind_model;
using System.Threading.Tasks;

namespace obtaza
{

    public enum Protocol
    {
        WSN, TWITTER, JSON_Connector, REST, UNDEFINED
    };

    public interface IEvents
    {
        Task<RealSensor[]> findSensorsByProtocol(Protocol protocol);
        Task<Boolean> startSensors(RealSensor[] sensor);
        Task<Boolean> stopSensors(RealSensor[] sensor);
        Task<Boolean> startSensor(RealSensor sensor);
        Task<Boolean> stopSensor(RealSensor sensor);
        Task<Boolean> sendEventOnJSONConnector(RealSensor sensor, position1 position = null, dataBody bodyEvent = null, dataPresence presenceEvent = null, dataSmoke smokeEvent = null);
        bool isSimulation();
    }
}
