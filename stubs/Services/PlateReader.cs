// Stand-in for the licence plate reader service: POST v2/recognize_bytes with the base64 image as a
// JSON string answers results [{plate, confidence}] read from the image itself by Debian's
// tesseract-ocr.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using TalvoLin.Droid.Helpers;

namespace TalvoLin.Stubs
{
    public static class PlateReader
    {
        public static void Map(WebApplication app)
        {
            app.MapPost("/v2/recognize_bytes", async (HttpContext c) =>
            {
                var image = Convert.FromBase64String(JsonConvert.DeserializeObject<string>(await new StreamReader(c.Request.Body).ReadToEndAsync()));
                var file = Path.GetTempFileName();
                File.WriteAllBytes(file, image);
                var tesseract = Process.Start(new ProcessStartInfo("tesseract", $"{file} stdout --psm 7 tsv") { RedirectStandardOutput = true, RedirectStandardError = true });
                var tsv = await tesseract.StandardOutput.ReadToEndAsync();
                await tesseract.WaitForExitAsync();
                File.Delete(file);
                // tsv columns: level page block par line word left top width height conf text
                var words = tsv.Split('\n').Skip(1).Select(l => l.Split('\t')).Where(w => w.Length == 12 && w[10] != "-1" && w[11].Trim() != "").ToList();
                var plate = new string(string.Concat(words.Select(w => w[11])).Where(char.IsLetterOrDigit).ToArray()).ToUpper();
                var data = new Api.PlateData { results = new System.Collections.Generic.List<Api.results>() };
                if (plate.Length > 0)
                    data.results.Add(new Api.results { plate = plate, confidence = words.Average(w => double.Parse(w[10], CultureInfo.InvariantCulture)).ToString("0.0", CultureInfo.InvariantCulture) });
                return Results.Content(JsonConvert.SerializeObject(data), "application/json");
            });
        }
    }
}
