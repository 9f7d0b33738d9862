/*
 * Wraps a single DateTime value in a settable Date property.
 */
using System;

namespace Renrilix.Partners.Api.Workers.Metrika
{
    public class DateInfo
    {
        public DateTime Date { get; set; }
    }
}
