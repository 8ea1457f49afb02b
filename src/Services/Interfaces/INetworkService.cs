/*
 * Declares one generic GET: the request type goes in and the result type comes back, with error
 * display off by default.
 */
using VirtualCard.Helpers.Enums;

namespace VirtualCard.Services.Interfaces;

public interface INetworkService
{
    Task<ResultType> Get<ResultType, RequestType>(RequestType request, Endpoints endpoints, bool showError = false);
}
