/*
 * Declares a contract for types holding a settable Soneta business Session.
 */
using Soneta.Business;

namespace dorbenor.tools.Tools
{
    public interface IParseHelper
    {
        Session Session { get; set; }
    }
}
