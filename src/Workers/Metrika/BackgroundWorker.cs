/*
 * Declares an empty BackgroundWorker class with no members or behaviour.
 */
namespace Renrilix.Partners.Api.Workers.Metrika
{
    public class BackgroundWorker
    {
    }
}
