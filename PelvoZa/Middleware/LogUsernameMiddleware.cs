using Serilog.Context;

namespace PelvoZa.Middleware
{
    /// <summary>
    /// Adds the signed-in user's name to every log event of the request.
    /// </summary>
    public class LogUsernameMiddleware
    {
        private readonly RequestDelegate _next;

        public LogUsernameMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            using (LogContext.PushProperty("UserName", context.User?.Identity?.Name))
            {
                await _next(context);
            }
        }
    }
}
