/*
 * Declares loading a use-case context by knowledge space and collaboration name, and switching the
 * project between real, simulated and design modes.
 */
using gind_csharp_utils;
using System.Threading.Tasks;

namespace obtaza
{
    public enum ProjectMode
    {
        Real, Simulate, Design
    };

    public interface IMetaModels
    {
        Task<UsecaseContext> getUsecaseContext(string knowledgeSpaceName, string collobarationName);
        void setProjectMode(ProjectMode mode);
    }
}
