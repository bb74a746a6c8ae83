/*
 * Describes an F-Score based detection strategy through fixed values: a display name and
 * description, the server-side class to run, no data and no input JavaScript function, and the
 * JavaScript call that builds its output form dialog.
 */
using obtaza;

namespace gind_csharp_driver_rest
{
    public class FScoreStrategy : DetectionStrategy
    {
        public string getName()
        {
            return "F-Score detection";
        }

        public string getDescription()
        {
            return "Calcul a simple deviation of models based on F-Score methodology";
        }

        public fr_ixvitor_gind_model.data2 getData()
        {
            return null;
        }

        public string getClass()
        {
            return "fr.ixvitor.gind.monitoring.detection.FScoreDetection";
        }

        public string getInputJavascriptFunctionToCall()
        {
            return null;
        }

        public string getOutputJavascriptFunctionToCall()
        {
            return "this.createFScoreStrategyDetectionFormDialog(options)";
        }
    }
}
