/*
 * Fetches a context value by its type and casts it to T.
 */
using Soneta.Business;

namespace DorbeNor.Utils.Enova.ExtensionMethods
{
    public static class ContextExtensions
    {
        public static T Get<T>(this Context context, bool throwException = false) => (T)context[typeof(T), throwException];
    }
}
