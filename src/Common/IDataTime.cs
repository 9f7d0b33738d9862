/*
 * Lets callers get the current UTC time through an interface.
 */
using System;

namespace Renrilix.Partners.Api.Common
{
    public interface IDataTime
    {
        DateTime UtcNow { get; }
    }
}
