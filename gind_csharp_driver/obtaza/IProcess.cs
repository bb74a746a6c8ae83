/*
 * Declares the process life cycle. It covers deducing reports, optionally under a satisfaction
 * strategy, and deploying a process node, then undeploying it with the returned DeployResult. It
 * also covers running asynchronously with a callback address, then supervising, pausing, resuming,
 * cancelling or deleting by instance id, and reading or subscribing to an instance's exchanges.
 * ProcessStrategy describes a named generator instance with extra input properties.
 */
using gind_csharp_driver_rest;
using fr_ixvitor_gind_model;
using System.Threading.Tasks;
using gind_csharp_utils;

namespace obtaza
{
    public interface ProcessStrategy
    {
        string getName();
        processGeneratorInstance getProcessGeneratorInstance();
        property[] getSpecificInputs();
    }

    public interface IProcess
    {
        Task<report[]> deduce(SatisfactionStrategy satisfactionStrategy = null);
        Task<DeployResult> deploy(node processNode);
        Task<bool> undeploy(DeployResult deployResult);
        Task<string> runASync(RunProcessRequest runRequest, string callbackAddress);
        Task<bool> supervise(string processInstanceId);
        Task<bool> subscribeExchangesByInstance(string processInstanceId, string callbackAddress);
        Task<exchange[]> exchangesByInstance(string processInstanceId);
        Task<bool> pause(string processInstanceId);
        Task<bool> resume(string processInstanceId);
        Task<bool> delete(string processInstanceId);
        Task<bool> cancel(string processInstanceId);
    }
}
