/*
 * Declares access to a graph model store. It covers pushing a model with or without getting one
 * back, reloading, finding nodes by type, property and status, and running a Cypher query. It also
 * covers reading or removing nodes and edges by id, and subscribing a callback address to a topic.
 */
using System.Threading.Tasks;
using fr_ixvitor_gind_model;
using System.Xml;

namespace obtaza
{
    public interface IModels
    {
        Task push(genericModel model);
        Task<genericModel> pushpull(genericModel model, XmlQualifiedName packageQName = null);
        Task<genericModel> reload(XmlQualifiedName packageQName = null);
        Task<node[]> getNodesByTypesAndOrProperties(XmlQualifiedName[] types, property[] properties, statusType node_status);
        Task<genericModel> query(string cypherQuery);
        Task<string> subscribeOn(XmlQualifiedName topic, string callbackAddress);
        Task<node> getNodeById(string id);
        Task<edge> getEdgeById(string id);
        Task<node> removeNodeById(string id);
        Task<edge> removeEdgeById(string id);
    }
}
