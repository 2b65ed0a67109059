// Stand-in for the app's backend: the endpoints Shared.Server.ServerHelper calls, answered from ServerStore.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5001
// (without --urls it listens at ASPNETCORE_URLS, else TANGO_SERVER_URL, else http://127.0.0.1:5001).
using WebModels;

namespace TangoServer
{
    public static class ServerApp
    {
        public const string DefaultUrl = "http://127.0.0.1:5001";

        public static async Task Main(string[] args)
        {
            var app = Build(args, null);
            await app.RunAsync();
        }

        /**
         * Starts a server in this process; pass "http://127.0.0.1:0" for a free port and read it back from app.Urls.
         * */
        public static async Task<WebApplication> StartAsync(string url)
        {
            var app = Build(Array.Empty<string>(), url);
            await app.StartAsync();
            return app;
        }

        public static WebApplication Build(string[] args, string url)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ApplicationName = typeof(ServerApp).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });

            if (url == null && string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                var envUrl = Environment.GetEnvironmentVariable("TANGO_SERVER_URL");
                url = string.IsNullOrEmpty(envUrl) ? DefaultUrl : envUrl;
            }
            if (url != null)
            {
                builder.WebHost.UseUrls(url);
            }

            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            builder.Services.AddSingleton<ServerStore>();

            var app = builder.Build();
            MapEndpoints(app);
            return app;
        }

        static void MapEndpoints(WebApplication app)
        {
            // Feedback, exception reports and telemetry; the ForMe comments list reads them back.
            app.MapPost("/comments", (Comment comment, ServerStore store) =>
            {
                store.AddComment(comment);
                return Results.Ok();
            });
            app.MapGet("/comments", (ServerStore store) => store.GetComments());

            // Users: created on first contact, then the same id for the same account.
            app.MapPost("/users/icloud", (string iCloudUnid, ServerStore store) => store.AddOrGetICloudUser(iCloudUnid));
            app.MapPost("/users/google", (string account, ServerStore store) => store.AddOrGetGoogleUser(account));
            app.MapDelete("/users/{guid}", (string guid, ServerStore store) => store.RemoveUser(guid) ? Results.Ok() : Results.NotFound());

            // Progress.
            app.MapGet("/users/{guid}/progress/count", (string guid, ServerStore store) => store.ProgressCount(guid));
            app.MapPost("/users/{guid}/progress/sync", (string guid, ProgSync request, ServerStore store) =>
            {
                var result = store.Sync(guid, request);
                return result == null ? Results.NotFound() : Results.Ok(result);
            });

            // The author's ForMe data.
            app.MapGet("/kanjifixer/kanji", (string kj, ServerStore store) =>
            {
                var kanji = store.GetKanji(kj);
                return kanji == null ? Results.NotFound() : Results.Ok(kanji);
            });
            app.MapPut("/kanjifixer/kanji", (KanjiFixer_Kanji kanji, ServerStore store) =>
            {
                if (string.IsNullOrEmpty(kanji?.Kj))
                {
                    return Results.BadRequest();
                }
                store.UpdateKanji(kanji);
                return Results.Ok(true);
            });
            app.MapGet("/kanjifixer/jisho", (string j, ServerStore store) =>
            {
                var jisho = store.GetJisho(j);
                return jisho == null ? Results.NotFound() : Results.Ok(jisho);
            });
            app.MapPost("/kanjifixer/jisho", (KanjiFixer_Jisho jisho, ServerStore store) => store.AddJisho(jisho));
            app.MapGet("/kanjifixer/wordqa", (string word, ServerStore store) => store.GetWordQAs(word));
            app.MapPut("/kanjifixer/wordqa", (KanjiFixer_WordQA qa, ServerStore store) =>
            {
                store.AddOrUpdateWordQA(qa);
                return Results.Ok();
            });

            app.MapGet("/autoparser/words", (ServerStore store) => store.GetAutoParserWords());
            app.MapPost("/autoparser/words", (List<AutoParser_Word> words, ServerStore store) =>
            {
                store.AddAutoParserWords(words);
                return Results.Ok();
            });
            app.MapGet("/autoparser/sents", (ServerStore store) => store.GetAutoParsedSents());
            app.MapPost("/autoparser/sents", (List<AutoParser_ParsedSent> sents, ServerStore store) =>
            {
                store.AddAutoParsedSents(sents);
                return Results.Ok();
            });
            app.MapGet("/autoparser/settings", (ServerStore store) => store.GetAutoParserSettings());
            app.MapPut("/autoparser/settings", (AutoParserSettings settings, ServerStore store) =>
            {
                store.UpdateAutoParserSettings(settings);
                return Results.Ok();
            });
            app.MapGet("/jparser/settings", (ServerStore store) => store.GetJParserSettings());
            app.MapPut("/jparser/settings", (JParserSettings settings, ServerStore store) =>
            {
                store.UpdateJParserSettings(settings);
                return Results.Ok();
            });

            // Stroke data for the cord editor: the body lists the app's characters that have none yet.
            app.MapPost("/writing/next", (List<string> appChars, ServerStore store) =>
            {
                var next = store.GetNextWritingData(appChars);
                return next == null ? Results.NoContent() : Results.Ok(next);
            });
            app.MapPut("/writing", (WritingData data, ServerStore store) =>
            {
                if (string.IsNullOrEmpty(data?.j))
                {
                    return Results.BadRequest();
                }
                store.UpdateWritingData(data);
                return Results.Ok();
            });
        }
    }
}
