/*
 * Checks the MJPEG endpoint of the running web app and, separately, the player that turns raw
 * camera frames into JPEG. WebFixture is built once for all VideoTests and starts a separate web
 * process on its own copy of the build folder, so the tests can change its config files freely.
 * Jpegs reads the endless multipart stream until enough frame boundaries have arrived and cuts out
 * the JPEG bodies by their Content-Length headers.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Google.Protobuf;
using SixLabors.ImageSharp.Diagnostics;
using sinsegye.acpsharp.acp;
using VideoProvider.Common.Config;
using VideoProviderACP.Logic;

namespace DrvAcp.Tests;

/// <summary>
/// Runs the web as "dotnet ScadaWeb.dll" from a copy of its build folder whose VideoProvider.json
/// enables the stand-in camera CAM-01 of Config/AcpDevices.json and a second camera CAM-02 added
/// there, on a free loopback port.
/// </summary>
public class WebFixture : IAsyncLifetime
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "AcpWeb" + Guid.NewGuid().ToString("N"));
    private Process web;

    public HttpClient Http { get; private set; }

    public async Task InitializeAsync()
    {
        var outDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
        // Trimming the trailing slash makes outDir the framework folder, so its Parent is the
        // build configuration folder; for example, from tests/DrvAcp.Tests/bin/Debug/net10.0 five
        // steps up reach the root and the path ends in ScadaWeb/bin/Debug/net10.0.
        string webDir = Path.Combine(outDir.FullName, "..", "..", "..", "..", "..", "ScadaWeb", "bin", outDir.Parent.Name, "net10.0");
        // Files whose relative path starts with Log are skipped, which leaves out the Log folder
        // of the copied build.
        foreach (string file in Directory.GetFiles(webDir, "*", SearchOption.AllDirectories)
            .Where(file => !Path.GetRelativePath(webDir, file).StartsWith("Log")))
        {
            string target = Path.Combine(dir, Path.GetRelativePath(webDir, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        File.WriteAllText(Path.Combine(dir, "Config", "VideoProvider.json"), """
            { "enabled": true, "acpConfigs": [ { "address": "127.0.0.1.1.1", "sn": "CAM-01", "deviceType": 2, "controlDevice": true },
              { "address": "127.0.0.1.1.1", "sn": "CAM-02", "deviceType": 2, "controlDevice": true } ] }
            """);
        string devices = Path.Combine(dir, "Config", "AcpDevices.json");
        // Inserts CAM-02 at the front of the cameras array by plain text replacement; if the
        // search text does not match the file exactly, the file stays unchanged and CAM-02 is
        // missing.
        File.WriteAllText(devices, File.ReadAllText(devices).Replace("""
            "cameras": [
            """, """
            "cameras": [ { "sn": "CAM-02", "fps": 10, "running": true, "frames": [ "AcpCam3.jpg" ] },
            """));

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // Standard output is redirected and read into a handler that ignores it, which keeps the
        // pipe drained so the web process does not block on a full output buffer.
        web = Process.Start(new ProcessStartInfo("dotnet", $"ScadaWeb.dll --urls http://127.0.0.1:{port}")
        { WorkingDirectory = dir, RedirectStandardOutput = true });
        web.OutputDataReceived += (_, _) => { };
        web.BeginOutputReadLine();

        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") };
        // Up to 100 failed attempts are retried 200 ms apart, and the 101st failure is not caught
        // and fails the fixture; a non-success status also throws HttpRequestException, so it is
        // retried as well.
        for (int i = 0; ; i++)
        {
            try
            {
                (await Http.GetAsync("/api/Mjpeg/config")).EnsureSuccessStatusCode();
                break;
            }
            catch (HttpRequestException) when (i < 100)
            {
                await Task.Delay(200);
            }
        }
    }

    public async Task DisposeAsync()
    {
        web.Kill();
        await web.WaitForExitAsync();
        Directory.Delete(dir, true);
    }
}

public class VideoTests(WebFixture f) : IClassFixture<WebFixture>
{
    [Fact]
    public async Task Mjpeg_GivesConfigAndStreamsCameraFrames()
    {
        string config = await f.Http.GetStringAsync("/api/Mjpeg/config");
        Assert.Contains("\"sn\":\"CAM-01\"", config);

        var jpegs = await Jpegs("CAM-01");
        // Latin1 maps each byte to one character, so the strings compare raw bytes; each frame
        // must begin with the JPEG start marker and end with the end marker.
        Assert.All(jpegs, jpeg => Assert.True(jpeg.StartsWith("\xFF\xD8") && jpeg.EndsWith("\xFF\xD9")));
        Assert.True(jpegs.Distinct().Count() > 1, "The stream does not follow the camera");
    }

    [Fact]
    public async Task Mjpeg_StreamsEachCameraItsOwnFrames()
    {
        // CAM-02 shows one picture only, while CAM-01 shows three
        Assert.Single((await Jpegs("CAM-02")).Distinct());
    }

    /// <summary>
    /// Reads the first 8 JPEG frames of a camera's stream.
    /// </summary>
    private async Task<List<string>> Jpegs(string sn)
    {
        using var response = await f.Http.GetAsync("/api/Mjpeg?sn=" + sn, HttpCompletionOption.ResponseHeadersRead);
        Assert.Equal("multipart/x-mixed-replace", response.Content.Headers.ContentType.MediaType);
        using Stream stream = await response.Content.ReadAsStreamAsync();
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
        var data = new MemoryStream();
        var buffer = new byte[65536];
        // Nine boundaries are awaited because the eighth frame is only known to be complete once
        // the ninth boundary follows it; the 15 s token ends a read that stalls.
        while (Regex.Count(Encoding.Latin1.GetString(data.ToArray()), "--frame\r\n") < 9)
            data.Write(buffer, 0, await stream.ReadAsync(buffer, cts.Token));

        // RemoveEmptyEntries drops the empty text before the first boundary; each part's body
        // starts after the blank line that ends its headers and runs for Content-Length
        // characters, which with Latin1 equals bytes.
        return Encoding.Latin1.GetString(data.ToArray()).Split("--frame\r\n", StringSplitOptions.RemoveEmptyEntries)[..8].Select(part =>
        {
            Assert.StartsWith("Content-Type: image/jpeg\r\n", part);
            int length = int.Parse(Regex.Match(part, @"Content-Length: (\d+)").Groups[1].Value);
            return part.Substring(part.IndexOf("\r\n\r\n") + 4, length);
        }).ToList();
    }

    [Fact]
    public async Task Mjpeg_WithoutSnOrForUnknownSn_IsRefused()
    {
        Assert.Equal(HttpStatusCode.BadRequest, (await f.Http.GetAsync("/api/Mjpeg")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await f.Http.GetAsync("/api/Mjpeg?sn=CAM-99")).StatusCode);
    }
}

public class VideoPlayerTests
{
    [Fact]
    public void RawFrames_AreCachedAsJpeg_AndReleaseTheirImages()
    {
        var player = new AcpImagePlayer(new AcpHelper(new AcpClientConfig { DeviceID = "127.0.0.1.1.1" }), new ACPProviderConfig { Sn = "RAW-1" }).Start();
        long undisposed = MemoryDiagnostics.TotalUndisposedAllocationCount;
        foreach (uint channels in new uint[] { 1, 3 })
        {
            byte[] frame = new ImageDisplayFrameInfo
            {
                TransType = TransmitType.Raw,
                RawImageInfo = new RawImageInfo { Width = 64, Height = 48, Channels = channels },
                ImageData = ByteString.CopyFrom(new byte[64 * 48 * channels])
            }.ToByteArray();
            // The callback takes an unmanaged pointer, so the frame is copied into native memory;
            // that memory is freed right after the call and the player still gives a JPEG
            // afterwards, so the callback keeps its own data.
            nint buffer = Marshal.AllocHGlobal(frame.Length);
            Marshal.Copy(frame, 0, buffer, frame.Length);
            AcpHelper.frameSubscriberCallback(0, 0, "RAW-1", buffer, (uint)frame.Length, 0);
            Marshal.FreeHGlobal(buffer);
            Assert.Equal([0xFF, 0xD8], player.GetNextFrame(0, 0).Span[..2].ToArray());
        }
        // Getting back to the starting count means each image made while converting the 1- and
        // 3-channel frames was disposed.
        Assert.Equal(undisposed, MemoryDiagnostics.TotalUndisposedAllocationCount);
        player.Dispose();
    }
}
