/*
 * Holds a user's credentials and node id, together with the use case context that
 * MetaModelsDriverClient loads and the other clients read back. UsecaseContext is that context.
 */
using obtaza;
using System;
using System.Text;

namespace gind_csharp_utils
{
    public class SystemUser
    {
        /// <summary>
        /// This is a single shared instance, so a context set on it is seen by every client holding
        /// it.
        /// </summary>
        public static readonly SystemUser DEFAULT_ADMIN = new SystemUser("admin", "admin", "admin");

        private string login;
        private string password;
        private string nodeId;
        /// <summary>
        /// Null until setUsecaseContext is called.
        /// </summary>
        private UsecaseContext usecaseContext;

        public SystemUser(string login, string password, string nodeId)
        {
            this.login = login;
            this.password = password;
            this.nodeId = nodeId;
        }

        public string getToken()
        {
            // Base64 of the UTF-8 text login:password; login u with password p gives "dTpw".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password));
        }

        public string getNodeId()
        {
            return nodeId;
        }

        public UsecaseContext getUsecaseContext()
        {
            return usecaseContext;
        }

        public void setUsecaseContext(UsecaseContext usecaseContext)
        {
            this.usecaseContext = usecaseContext;
        }
    }

    public class UsecaseContext
    {
        public string collaborationName;
        public string knowledgeSpaceName;
        public domain effectiveDomain;
        public ProjectMode projectMode;

        public class domain
        {
            public string name;
        }

        public string getCollaborationName()
        {
            return collaborationName;
        }

        public string getKnowledgeSpaceName()
        {
            return knowledgeSpaceName;
        }

        public domain getEffectiveDomain()
        {
            return effectiveDomain;
        }
    }
}
