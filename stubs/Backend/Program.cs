// Replacement for the servers that the app calls. Requests arrive as /<original host>/<path>
// (the device network's rewriting); each is answered from the data folder beside this file.
var app = WebApplication.CreateBuilder(args).Build();
app.MapGet("/", () => "Music backend replacement");
app.Run();
