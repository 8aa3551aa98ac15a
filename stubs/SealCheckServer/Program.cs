// Stand-in for the app's server (its PHP API can't be had here): UserAPI.php and CaptureAPI.php
// under /SEALCHECK/api/ on 127.0.0.1, answering from the users file beside it and from what it
// stores in its data folder; the users' photos under /SEALCHECK/fotos/.
// Usage: SealCheckServer PORT DATA_FOLDER
using System.Text.Json.Nodes;

// The data folder is made absolute because the photo paths stored in captures.json are read later
// from other working directories.
string data = Path.GetFullPath(args[1]);
Directory.CreateDirectory(Path.Combine(data, "fotos"));
string capturesFile = Path.Combine(data, "captures.json");
// The users file is read once at start, so edits to it need a restart.
var users = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")))!.AsArray();
// One lock serialises every append to and read of captures.json and resets.txt across concurrent
// requests.
var fileLock = new object();

var app = WebApplication.Create();

app.MapPost("/SEALCHECK/api/UserAPI.php", (HttpRequest request) =>
{
    var form = request.Form;
    var user = users.FirstOrDefault(u => (string?)u!["Mail"] == form["m"]);
    switch (form["op"])
    {
        case "1":
            if (user == null || (string?)user["Password"] != form["c"])
                return "Usuario o contraseña incorrectos.";
            // The user is cloned so that removing Mail and Password does not strip them from the
            // list that later logins check.
            var answer = user.DeepClone().AsObject();
            answer.Remove("Mail");
            answer.Remove("Password");
            answer["PathPhotoUsers"] = $"{request.Scheme}://{request.Host}/SEALCHECK/fotos/";
            return answer.ToJsonString();
        case "2":
            if (user == null)
                return "El correo " + form["m"] + " no está registrado.";
            lock (fileLock)
                File.AppendAllText(Path.Combine(data, "resets.txt"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {form["m"]}\n");
            return "OK";
    }
    return "Operación desconocida.";
});

// The fields that the sync sends, with the names of the app's Capture ("t", the seal type, has
// none there).
var fields = new Dictionary<string, string>
{
    ["i"] = "IdUser", ["j"] = "ContainerNumber", ["p"] = "PrimaryNumber", ["t"] = "Tipo",
    ["a"] = "DescLocation", ["d"] = "Fecha", ["u"] = "Remarks", ["l"] = "Location"
};

app.MapPost("/SEALCHECK/api/CaptureAPI.php", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    switch (form["op"])
    {
        case "0":
            return "OK";
        case "1":
            var capture = new JsonObject();
            foreach (var field in fields)
            {
                // Every mapped field must be present, even as an empty string; the first missing
                // one is named.
                if (!form.ContainsKey(field.Key))
                    return "Falta el campo " + field.Key + ".";
                capture[field.Value] = form[field.Key].ToString();
            }
            // A missing or zero-length seal photo is refused; the app counts that answer as a
            // record with issues.
            if (form.Files["scanimage"] is not { Length: > 0 })
                return "Falta la foto del sello.";
            if (form.ContainsKey("ic"))
                capture["IdSupervisor"] = int.Parse(form["ic"]!);
            if (form.ContainsKey("r"))
                capture["ReplacedPrimaryNumber"] = form["r"].ToString();
            // A non-numeric "i" or an unparsable "d" throws, so the request fails instead of
            // answering with text.
            capture["IdUser"] = int.Parse(form["i"]!);
            capture["Fecha"] = DateTime.Parse(form["d"]!).ToString("s");
            // The GUID prefix keeps photos of two captures with the same seal from overwriting
            // each other.
            string id = Guid.NewGuid().ToString("N");
            foreach (var (part, name) in new[] { ("scanimage", "FotoSello"), ("foto1", "Foto1"), ("foto2", "Foto2"), ("foto3", "Foto3") })
            {
                var file = form.Files[part];
                if (file == null)
                    continue;
                // Only the extension of the sent name is kept, so "sello.jpg" is saved as
                // ID_scanimage.jpg.
                string path = Path.Combine(data, "fotos", id + "_" + part + Path.GetExtension(file.FileName.Trim('"')));
                using (var stream = File.Create(path))
                    await file.CopyToAsync(stream);
                capture[name] = path;
            }
            lock (fileLock)
                File.AppendAllText(capturesFile, capture.ToJsonString() + "\n");
            return "OK";
        case "2":
            lock (fileLock)
            {
                if (!File.Exists(capturesFile))
                    return "NO";
                // The last line wins when a seal was sent more than once; the raw JSON line is
                // returned, which the app recognises by its "{".
                return File.ReadLines(capturesFile).LastOrDefault(line => (string?)JsonNode.Parse(line)!["PrimaryNumber"] == form["p"]) ?? "NO";
            }
    }
    return "Operación desconocida.";
});

// User photos come from the fotos folder beside the binary, and every file is sent as image/png.
app.MapGet("/SEALCHECK/fotos/{name}", (string name) =>
    Results.File(Path.Combine(AppContext.BaseDirectory, "fotos", Path.GetFileName(name)), "image/png"));

app.Run("http://127.0.0.1:" + args[0]);
