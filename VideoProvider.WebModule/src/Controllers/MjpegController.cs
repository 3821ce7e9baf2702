/*
 * Exposes two anonymous endpoints. One returns the configuration held by the frame-provider
 * registry. The other looks up a running provider by sn and streams its JPEG frames as a
 * multipart/x-mixed-replace response until the request is aborted. This controller never creates
 * providers; it only reads ones already in the registry.
 */
using FrameProvider.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using VideoProvider.Common.Config;

namespace VideoProvider.WebModule.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class MjpegController : ControllerBase
    {
        private readonly FrameProviderRegistry _registry;

        public MjpegController(FrameProviderRegistry registry)
        {
            _registry = registry;
        }



        [AllowAnonymous]
        [HttpGet("config")]
        public async Task<VideoProviderConfig> GetConfig()
        {
            return _registry.Config;
        }

        [AllowAnonymous]
        [HttpGet]
        public async Task GetByQuery(
                [FromQuery] string sn,
                [FromQuery] int width = 0,
                [FromQuery] int height = 0,
                [FromQuery] int fps = 25)
        {
            // A missing or blank sn ends with 400 and a plain-text body before any streaming
            // headers are set.
            if (string.IsNullOrWhiteSpace(sn))
            {
                Response.StatusCode = StatusCodes.Status400BadRequest;
                await Response.BodyWriter.WriteAsync("sn is required"u8.ToArray());
                return;
            }

            // The registry lookup ignores case, and it finds a provider only after Create has
            // stored one under that sn; otherwise the response is 404.
            if (!_registry.TryGet(sn, out var provider))
            {
                Response.StatusCode = StatusCodes.Status404NotFound;
                await Response.BodyWriter.WriteAsync("provider not started for given sn"u8.ToArray());
                return;
            }

            Response.StatusCode = StatusCodes.Status200OK;
            Response.Headers["Cache-Control"] = "no-cache, no-store, must-revalidate";
            Response.Headers["Pragma"] = "no-cache";
            Response.Headers["Expires"] = "0";
            Response.Headers["Connection"] = "keep-alive";
            // The boundary named here must match the "--frame" line written before every part, or
            // clients cannot split the stream into frames.
            Response.ContentType = "multipart/x-mixed-replace; boundary=frame";

            var boundaryBytes = "--frame\r\n"u8.ToArray();

            var ct = HttpContext.RequestAborted;
            // Clamping keeps the divisor below positive and bounded, so fps=0 becomes 1 and
            // fps=100 becomes 60.
            fps = Math.Clamp(fps, 1, 60);
            // The interval is the frame period in stopwatch ticks; with a frequency of 10,000,000
            // and fps 25 it is 400,000.
            var interval = System.Diagnostics.Stopwatch.Frequency / fps;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var next = sw.ElapsedTicks;
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    var frame = provider.GetNextFrame(width, height); // ReadOnlyMemory<byte> JPEG

                    if (frame.IsEmpty)
                    {
                        // No frame yet: yield briefly
                        await Task.Delay(10, ct);
                        continue;
                    }

                    // Write one complete multipart part
                    await Response.Body.WriteAsync(boundaryBytes, ct);

                    // Content-Length tells the client exactly how many JPEG bytes follow the blank
                    // line.
                    var head =
                        $"Content-Type: image/jpeg\r\n" +
                        $"Content-Length: {frame.Length}\r\n\r\n";
                    await Response.Body.WriteAsync(System.Text.Encoding.ASCII.GetBytes(head), ct);

                    await Response.Body.WriteAsync(frame, ct);

                    await Response.Body.WriteAsync("\r\n"u8.ToArray(), ct);
                    // Flushing sends each frame to the client at once instead of leaving it in the
                    // response buffer.
                    await Response.Body.FlushAsync(ct);
                    // === Pace output to the requested frame rate ===
                    next += interval;
                    var nowTicks = sw.ElapsedTicks;
                    var sleepTicks = next - nowTicks;
                    if (sleepTicks > 0)
                    {
                        // This converts stopwatch ticks to TimeSpan ticks of 100 ns; sleeping
                        // until next, rather than for a whole interval, absorbs the time spent
                        // writing.
                        await Task.Delay(TimeSpan.FromTicks(sleepTicks * TimeSpan.TicksPerSecond / System.Diagnostics.Stopwatch.Frequency), ct);
                    }
                    else
                    {
                        // Running late: skip the missed slots so the schedule does not fall further behind
                        var late = (-sleepTicks) / interval + 1;
                        // For example, interval 400,000 and sleepTicks -900,000 give late 3, so
                        // next moves 1,200,000 ahead to 300,000 ticks after now.
                        next += late * interval;
                    }
                }
            }
            catch (OperationCanceledException) { /* client disconnected */ }
            catch
            {
            }
        }
    }
}
