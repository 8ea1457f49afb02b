/*
 * Declares login for a UserModel, returning a bool; error display defaults to on.
 */
using VirtualCard.Models;

namespace VirtualCard.Services.Interfaces;

public interface ILoginService
{
    Task<bool> LoginUser(UserModel user, bool needShowError = true);
}
