/*
 * Bundles a sampled process, an endpoint address and a request header context into one request
 * object.
 */
using fr_ixvitor_gind_model;

namespace gind_csharp_driver_rest {
    public class RunProcessRequest
    {
        public sampledProcess sampledProcess { get; set; }

        public string endpointAddress { get; set; }
        public RequestHeaderContext requestHeaderContext { get; set; }
    }
}
