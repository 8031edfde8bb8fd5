// Stand-in for the upload site that LanleRo posts its videos to (appSettings UploadURL), which
// can't be had here. It takes the multipart post at /upload, saves the files and the form fields
// it got into a folder of their own under the temp folder's LanleRoUploads (or --folder), and answers 200.
WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = null);
WebApplication app = builder.Build();
string folder = app.Configuration["folder"] ?? Path.Combine(Path.GetTempPath(), "LanleRoUploads");

app.MapPost("/upload", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    string to = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fffffff"));
    Directory.CreateDirectory(to);
    foreach (IFormFile file in form.Files)
    {
        using FileStream saved = File.Create(Path.Combine(to, Path.GetFileName(file.FileName)));
        await file.CopyToAsync(saved);
    }
    await File.WriteAllLinesAsync(Path.Combine(to, "fields.txt"), form.Select(field => field.Key + "=" + field.Value));
    Console.WriteLine("Saved " + form.Files.Count + " files and " + form.Count + " fields in " + to);
    return Results.Ok();
});

app.Run();
