/*
 * Contract for a use case that names its collaboration and knowledge space and runs
 * asynchronously.
 */
using System.Threading.Tasks;

public interface IUCExample
{
    string getCollaborationName();

    string getKnowledgeSpaceName();

    Task<bool> run();
}
