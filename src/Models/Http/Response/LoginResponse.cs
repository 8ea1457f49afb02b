/*
 * Holds the login reply. It carries user and card identity, session, logo and color branding, the
 * enabled features and whether a password change is required.
 */
namespace VirtualCard.Models.Http.Response;

public class LoginResponse
{
    public string nombre { get; set; }

    public string card { get; set; }

    public string id_user { get; set; }

    public string logo { get; set; }

    public int origen { get; set; }

    public string version { get; set; }

    /// <summary>
    /// Lista de funcionalidades habilitadas
    /// </summary>
    public List<string> funciones { get; set; }

    public int op { get; set; }

    public string sesion { get; set; }

    /// <summary>
    /// The resultado, msg and device_id fields are typed as object, so their content shape is not
    /// fixed by this class.
    /// </summary>
    public object resultado { get; set; }

    public object? msg { get; set; }

    /// <summary>
    /// True: debe cambiar el password
    /// </summary>
    public bool changePassword { get; set; }

    public object? device_id { get; set; }

    public string appColor { get; set; }

    public string appLogo { get; set; }
}
