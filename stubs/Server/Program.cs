// Stand-in for the company's time-attendance server.
using System.Collections.Concurrent;
using System.Text.Json;

var app = CompanyServer.Start(args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5080",
    Path.Combine(AppContext.BaseDirectory, "users.json"));
await app.WaitForShutdownAsync();

public static class CompanyServer
{
    public class User
    {
        public string empresa { get; set; }
        public string usuario { get; set; }
        public string clave { get; set; }
        public string nombre { get; set; }
        public string card { get; set; }
        public List<string> funciones { get; set; }
        public bool changePassword { get; set; }
        public string appColor { get; set; }
    }

    public static WebApplication Start(string url, string usersFile)
    {
        var users = JsonSerializer.Deserialize<List<User>>(File.ReadAllText(usersFile));
        var sessions = new ConcurrentDictionary<string, User>();
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();

        app.MapPost("/login", (User login) =>
        {
            var user = users.FirstOrDefault(u => u.empresa == login.empresa && u.usuario == login.usuario && u.clave == login.clave);
            if (user == null) return Results.Json(new { msg = "Wrong company, user or password" });

            var sesion = Guid.NewGuid().ToString("N");
            sessions[sesion] = user;
            return Results.Json(new { user.nombre, user.card, id_user = user.usuario, user.funciones, user.changePassword, user.appColor, sesion, op = 1, ok = true });
        });

        app.MapPost("/chpwd", (HttpRequest request, User change) =>
        {
            string sesion = request.Headers["sesion"];
            if (sesion == null || !sessions.TryGetValue(sesion, out var user)) return Results.Json(new { msg = "Session not valid, log in again" });
            if (string.IsNullOrEmpty(change.clave)) return Results.Json(new { msg = "Empty password" });

            user.clave = change.clave;
            user.changePassword = false;
            return Results.Json(new { sesion, op = 1, ok = true });
        });

        app.StartAsync().Wait();
        return app;
    }
}
