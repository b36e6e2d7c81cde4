// Stand-in for the class server, which can't be had: a small HTTP + websocket server that keeps
// the lesson's state in memory, loaded at start from data.json. Every request except the
// websocket handshake and the uploaded files under /files must carry the teacher's auth token
// in the Authorization header; without it the answer is 401.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using ClassServer;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
WebApplication app = builder.Build();
State state = State.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));
Hub hub = new Hub(state);
state.Hub = hub;

app.UseWebSockets();
app.Use(async (ctx, next) =>
{
    if (ctx.Request.Path == "/ws" || ctx.Request.Path.StartsWithSegments("/files"))
    {
        await next();
        return;
    }
    if (ctx.Request.Headers.Authorization.ToString() != state.TeacherAuth)
    {
        ctx.Response.StatusCode = 401;
        await ctx.Response.WriteAsync("{\"OK\":false,\"Status\":401,\"Msg\":\"unauthorized\"}");
        return;
    }
    await next();
});

Api.Map(app, state);
LiveApi.Map(app, state);

app.Map("/ws", async ctx =>
{
    if (!ctx.WebSockets.IsWebSocketRequest || !int.TryParse(ctx.Request.Query["lesson_id"], out int lessonId))
    {
        ctx.Response.StatusCode = 400;
        return;
    }
    using WebSocket ws = await ctx.WebSockets.AcceptWebSocketAsync();
    await hub.Serve(lessonId, ws);
});

app.Run();
