/*
 * Implements ISessionListener with empty virtual handlers for every session and row event, so a
 * subclass overrides only the events it needs and inherits no-ops for the rest.
 */
using Soneta.Business;

namespace DorbeNor.Utils.Enova
{
    public abstract class SessionListenerBase : ISessionListener
    {
        public virtual void Created(Session session)
        {
        }

        public virtual void BusinessCommit(Session session)
        {
        }

        public virtual void Saving(Session session)
        {
        }

        public virtual void Saved(Session session)
        {
        }

        public virtual void ServerSaving(Session session)
        {
        }

        public virtual void ServerSaved(Session session)
        {
        }

        /// <summary>
        /// Row-level events; the handlers above receive the whole Session instead.
        /// </summary>
        public virtual void OnLoaded(Row row)
        {
        }

        public virtual void OnAdded(Row row)
        {
        }

        public virtual void OnDeleting(Row row)
        {
        }

        public virtual void OnDeleted(Row row)
        {
        }
    }
}
