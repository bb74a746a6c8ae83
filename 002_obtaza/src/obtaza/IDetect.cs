using System.Threading.Tasks;
using fr_ixvitor_evremex_model;
using evremex_csharp_utils;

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
