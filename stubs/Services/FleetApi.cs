// Stand-in for the fleet API server: keeps the users and their customers from users.json and the
// jobs while it runs, and answers the app's calls in the shapes the app reads (the app's own models).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using TalvoLin.Context;
using TalvoLin.Droid.Helpers;
using TalvoLin.Droid.Retrofit.Models;

namespace TalvoLin.Stubs
{
    public static class FleetApi
    {
        class User : UserDataResponse { public string Password { get; set; } }

        public static void Map(WebApplication app)
        {
            var users = JsonConvert.DeserializeObject<List<User>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")));
            var tokens = new Dictionary<string, User>();
            var jobs = new List<(User user, Job job)>();
            IResult Json(object o) => Results.Content(JsonConvert.SerializeObject(o), "application/json");

            app.MapPost("/token", async (HttpContext c) =>
            {
                var form = await c.Request.ReadFormAsync();
                var user = users.FirstOrDefault(u => u.Username == form["username"] && u.Password == form["password"]);
                if (form["grant_type"] != "password" || user == null)
                    return Results.BadRequest(new { error = "invalid_grant" });
                var token = Guid.NewGuid().ToString("N");
                lock (tokens) tokens[token] = user;
                var data = new UserDataResponse
                {
                    Username = user.Username, UserEmail = user.UserEmail, UserId = user.UserId, CameraQuality = user.CameraQuality,
                    CameraWidth = user.CameraWidth, CameraHeight = user.CameraHeight, TokenExpire = DateTime.UtcNow.AddDays(2), Customers = user.Customers
                };
                return Json(new LoginResponse { access_token = token, userdata = JsonConvert.SerializeObject(data) });
            });

            var api = app.MapGroup("/api/job").AddEndpointFilter(async (ctx, next) =>
            {
                var header = ctx.HttpContext.Request.Headers.Authorization.ToString();
                lock (tokens)
                    if (!header.StartsWith("Bearer ") || !tokens.TryGetValue(header.Substring(7), out var user))
                        return Results.Unauthorized();
                    else ctx.HttpContext.Items["user"] = user;
                return await next(ctx);
            });
            User Caller(HttpContext c) => (User)c.Items["user"];
            async Task<JobHelper> Body(HttpContext c) => JsonConvert.DeserializeObject<JobHelper>(await new StreamReader(c.Request.Body).ReadToEndAsync());
            Job Find(HttpContext c, int id) { lock (jobs) return jobs.FirstOrDefault(j => j.user == Caller(c) && j.job.Id == id).job; }
            void AddNote(Job job, string text) { if (!string.IsNullOrEmpty(text)) job.Notes.Add(new Note { Id = job.Notes.Count + 1, Text = text, CreatedAt = DateTime.UtcNow }); }

            api.MapGet("/checkPending", (HttpContext c, string userId) =>
            {
                lock (jobs) return Json(jobs.Where(j => j.user.UserId == userId && j.user == Caller(c)
                    && j.job.Status != JobStatus.Completed && j.job.Status != JobStatus.Canceled).Select(j => j.job).ToList());
            });

            api.MapPost("/start", async (HttpContext c) =>
            {
                var h = await Body(c);
                var customer = Caller(c).Customers.FirstOrDefault(x => x.Id == h.CustomerId);
                if (customer == null) return Results.BadRequest("Unknown customer");
                Job job;
                lock (jobs)
                {
                    var id = jobs.Count + 1;
                    job = new Job
                    {
                        Id = id, Identyfier = $"JOB-{id:0000}", CreatedAt = DateTime.UtcNow, StartDate = DateTime.UtcNow, Status = JobStatus.InTransit,
                        Customer = customer, Vehicle = h.Job?.Vehicle, StartMileage = h.Job?.StartMileage, StartLatitude = h.Latitude, StartLongitude = h.Longitude,
                        StartPostcode = h.StartPostcode, FinishPostcode = h.FinishPostcode, StartFullAddress = h.StartFullAddress, FinishFullAddress = h.FinishFullAddress,
                        Assets = new List<Asset>(), Signatures = new List<Signature>(), Notes = new List<Note>()
                    };
                    jobs.Add((Caller(c), job));
                }
                return Json(job);
            });

            api.MapPost("", async (HttpContext c) =>
            {
                var h = await Body(c);
                var job = Find(c, h.Job.Id);
                if (job == null) return Results.NotFound();
                AddNote(job, h.Notes);
                return Json(job);
            });

            api.MapPost("/abort", async (HttpContext c) =>
            {
                var h = await Body(c);
                var job = Find(c, h.Job.Id);
                if (job == null) return Results.NotFound();
                if (string.IsNullOrEmpty(h.Notes)) return Results.BadRequest("Notes are required.");
                AddNote(job, h.Notes);
                job.Status = JobStatus.Canceled;
                job.FinishDate = DateTime.UtcNow;
                return Json(job);
            });

            api.MapPost("/complete", async (HttpContext c) =>
            {
                var h = await Body(c);
                var job = Find(c, h.Job.Id);
                if (job == null) return Results.NotFound();
                AddNote(job, h.Notes);
                job.FinishMileage = h.Job.FinishMileage;
                job.FinishFuelLevel = h.Job.FinishFuelLevel;
                job.WasFuelAdded = h.Job.WasFuelAdded;
                job.FinishLatitude = h.Job.FinishLatitude;
                job.FinishLongitude = h.Job.FinishLongitude;
                job.FinishDate = DateTime.UtcNow;
                job.Status = JobStatus.Completed;
                return Results.Text(job.Id.ToString());
            });

            api.MapPost("/images", (HttpContext c, int jobId, string url, string comment, int state) =>
            {
                var job = Find(c, jobId);
                if (job == null) return Results.NotFound();
                lock (job) job.Assets.Add(new Asset { Id = job.Assets.Count + 1, EndPoint = url, Comments = comment, ImgState = state == 2 ? ImgState.Finish : ImgState.Start, Synced = true });
                return Results.Ok();
            });

            api.MapPost("/addsignature", (HttpContext c, int jobId, string url, string name) =>
            {
                var job = Find(c, jobId);
                if (job == null) return Results.NotFound();
                lock (job) job.Signatures.Add(new Signature { Id = job.Signatures.Count + 1, Endpoint = url, Name = name, Synced = true });
                return Results.Ok();
            });

            app.MapGet("/jobs", () => { lock (jobs) return Json(jobs.Select(j => j.job).ToList()); });
        }
    }
}
