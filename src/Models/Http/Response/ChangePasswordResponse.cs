/*
 * Holds the reply to a password change: a session value, codes, a success flag and an optional
 * message.
 */
namespace VirtualCard.Models.Http.Response;

public class ChangePasswordResponse
{
    public string sesion { get; set; }

    public int op { get; set; }

    public bool ok { get; set; }

    public string? msg { get; set; }

    public int origen { get; set; }
}
