/*
 * Carries two request flags, onlyCurrentUser and withoutThread, both false until set.
 */
namespace gind_csharp_driver_rest {
    public class RequestHeaderContext
    {
        public bool onlyCurrentUser { get; set; }
        public bool withoutThread { get; set; }
        public RequestHeaderContext()
        {
        }
    }
}
