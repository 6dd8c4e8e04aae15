/*
 * Lists customer setup states; NotFound is -1, below the non-negative states.
 */
namespace LorreLio.AppServer.ServiceModel.Services
{
    public enum CustomerStatus
    {
        None = 0,
        Requested = 1,
        Accepted = 2,
        Installed = 3,
        Deleted = 4,
        AcceptedWithConnectionString = 5,
        NotFound = -1
    }
}
