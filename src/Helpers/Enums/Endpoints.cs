/*
 * Lists the two endpoint names, login and chpwd, as enum members.
 */
namespace VirtualCard.Helpers.Enums;

public enum Endpoints
{
    login,
    chpwd
}
