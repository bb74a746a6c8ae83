/*
 * Declares a detection strategy and a service that runs detection with it against a process
 * instance. The strategy is described by name, description, class, data, and the JavaScript
 * functions to call for input and output.
 */
using System.Threading.Tasks;
using fr_ixvitor_gind_model;
using gind_csharp_utils;

namespace obtaza
{
    public interface DetectionStrategy
    {
        string getName();
        string getDescription();
        string getClass();
        data2 getData();
        string getInputJavascriptFunctionToCall();
        string getOutputJavascriptFunctionToCall();
    }

    public interface IDetect
    {
        Task<detectResponse> detect(DetectionStrategy strategy, string processInstanceId);
    }
}
