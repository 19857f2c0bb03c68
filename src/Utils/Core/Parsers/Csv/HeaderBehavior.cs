/*
 * Enumerates three ways a CSV parser can treat a file's header line.
 */
namespace DorbeNor.Utils.Core.Parsers.Csv;

public enum HeaderBehavior
{
    NoHeader,
    Ignore,
    AsFirstRecord
}
