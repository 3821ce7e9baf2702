/*
 * Supplies the latest camera frame as JPEG bytes by subscribing to an ACP topic named by the
 * device serial and caching each frame it receives. Start subscribes with OnFrame as the callback
 * and, when device control is on, runs the camera through scan, property read, init, pause and
 * start; Stop unsubscribes and pauses. OnFrame stores a JPEG and its size under _lock, and
 * GetNextFrame reads that cache from the caller's thread and rescales on request.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using FrameProvider.Common;
using Google.Protobuf;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using sinsegye.acpsharp.acp.native;
using VideoProvider.Common.Config;
using Visiondriver.Device;
using Visiondriver.Enumdef;

namespace VideoProviderACP.Logic
{
    public sealed class AcpImagePlayer : IFrameProvider
    {
        private AcpHelper _acp;
        private string _topic;
        private readonly bool _controlCamera;
        private volatile bool _started;
        private byte[] _latestJpeg;
        private int _latestWidth;
        private int _latestHeight;
        private readonly object _lock = new object();
        private readonly int _defaultJpegQuality = 100;
        /// <summary>
        /// Starts as DhVision, but the constructor always overwrites it from config.DeviceType, and
        /// Start passes it to ScanningDevice.
        /// </summary>
        Visiondriver.Enumdef.DrvType drvType = DrvType.DhVision;

        public AcpImagePlayer(AcpHelper acp, ACPProviderConfig config)
        {
            _acp = acp;
            // A null Sn throws here, and Start replaces the topic only with a non-blank argument,
            // so _topic is never null.
            _topic = config.Sn ?? throw new ArgumentNullException(nameof(config.Sn));
            _controlCamera = config.ControlDevice;
            drvType = (DrvType)config.DeviceType;
        }

        /// <summary>
        /// 启动 ACP 订阅与相机控制流程。
        /// 可选传入 topic 作为方法参数；若为 null/空，则使用构造时从配置解析出的 Topic。
        /// </summary>
        public AcpImagePlayer Start(string topic = null)
        {
            // A second Start does nothing and ignores its topic argument, even when it differs.
            if (_started) return this;

            if (!string.IsNullOrWhiteSpace(topic))
            {
                _topic = topic;
            }

            //获取一次当前相机的状态
            _acp.ACPGetCameraStatus(_topic, out _);

            // On failure this throws before _started is set, so Stop stays a no-op and Start can
            // be retried.
            var err = _acp.ACPSubTopic(_topic, OnFrame);
            if (err != default(ACPNativeMethods.AcpErrorCode))
            {
                throw new InvalidOperationException($"ACP 订阅失败: {err}");
            }

            if (_controlCamera)
            {
                // The results of these calls are discarded, so a failing step neither stops the
                // later steps nor makes Start fail.
                _acp.ScanningDevice(drvType,out _,out _);
                _acp.ACPGetAllProperty(_topic,  out _, out _);
                _acp.DeviceInit(_topic, out _);
                _acp.ACPPauseCamera(_topic, out _);
                _acp.ACPStartCamera(_topic, out _);
            }

            _started = true;
            return this;
        }

        public void Stop()
        {
            if (!_started) return;
            // Unsubscribe errors are swallowed so that the pause and the reset of _started still
            // happen.
            try
            {
                _acp.ACPUnSubTopic(_topic);
            }
            catch { }

            if (_controlCamera)
            {
                try
                {
                    _acp.ACPPauseCamera(_topic, out _);
                }
                catch
                {
                }
            }

            _started = false;
        }

        public void Dispose()
        {
            Stop();
            lock (_lock)
            {
                _latestJpeg = null;
                _latestWidth = 0;
                _latestHeight = 0;
            }

            //此处特意设置_acp=null
            //1.因为ACP是一个异步的回调过程，在stop后，但可能在此瞬间还有一个准备回调的操作。
            //2.容易导致EXCEPT0很难排查问题。设置为null后，调用抛NULL异常，这个比较好排查.
            _acp = null;
        }

        private void OnFrame(ImageDisplayFrameInfo info)
        {
            try
            {
                // A null frame, or a TransType other than Compressed or Raw, leaves the cache
                // unchanged.
                if (info == null) return;

                switch (info.TransType)
                {
                    case TransmitType.Compressed:
                        FromCompressedAndCache(info);
                        break;
                    case TransmitType.Raw:
                        FromRawAndCache(info);
                        break;
                    default:
                        break;
                }
            }
            catch
            {
                // 吞掉异常，避免回调线程抛异常导致不稳定
            }
        }

        public ReadOnlyMemory<byte> GetNextFrame(int targetWidth, int targetHeight)
        {
            // 读取当前最近帧
            byte[] src;
            int width, height;
            // Only the reference and the size are taken under the lock. The cached array is always
            // replaced and never written into, so it stays intact after the lock is released and
            // is returned without a copy.
            lock (_lock)
            {
                if (_latestJpeg == null) return ReadOnlyMemory<byte>.Empty;
                src = _latestJpeg;
                width = _latestWidth;
                height = _latestHeight;
            }

            // A non-positive target, or one equal to the cached size, returns the cached JPEG as
            // is; for a 1920×1080 frame, both 0×0 and 1920×1080 do this.
            if (targetWidth <= 0 || targetHeight <= 0 ||
                (targetWidth == width && targetHeight == height))
            {
                return src;
            }

            // 需要时进行等比缩放并重新编码为 JPEG
            using var image = Image.Load<Rgba32>(src);
            image.Mutate(x =>
            {
                x.AutoOrient();

                // Pad fits the image inside the target while keeping its aspect, and centres it on
                // black. A 1920×1080 frame asked for at 640×640 becomes 640×360 with 140 black
                // rows above and below.
                var opts = new ResizeOptions
                {
                    Size = new SixLabors.ImageSharp.Size(targetWidth, targetHeight),
                    Sampler = KnownResamplers.Bicubic,
                    Position = AnchorPositionMode.Center,
                    Mode = ResizeMode.Pad,
                    PadColor = SixLabors.ImageSharp.Color.Black
                };

                x.Resize(opts);
            });
            // The width×height value is only the initial capacity, and the stream grows if the
            // JPEG is larger.
            using var ms = new MemoryStream(targetWidth * targetHeight);
            image.Save(ms, new JpegEncoder { Quality = _defaultJpegQuality });
            return ms.ToArray();
        }

        private void FromCompressedAndCache(ImageDisplayFrameInfo info)
        {
            if (info.ImageData == null || info.ImageData.Length == 0) return;

            var encoded = info.ImageData.ToByteArray();
            var format = Image.DetectFormat(encoded);
            //说明原始数据是JPG，直接缓存不需要做解码操作
            if (format is JpegFormat jpegFormat)
            {
                // A JPEG is cached as received, without decoding. Identify reads only the header
                // to get the size, and a null result stores 0×0.
                var imageInfo = Image.Identify(encoded);
                var width = imageInfo?.Width ?? 0;
                var height = imageInfo?.Height ?? 0;
                lock (_lock)
                {
                    _latestJpeg = encoded;
                    _latestWidth = width;
                    _latestHeight = height;
                }

                return;
            }

            // Other formats are decoded, set upright by AutoOrient and re-encoded at quality 100,
            // so the cache always holds JPEG.
            using var image = Image.Load<Rgba32>(encoded);

            image.Mutate(x =>
            {
                x.AutoOrient();
            });
            using var ms = new MemoryStream(image.Width * image.Height);
            image.Save(ms, new JpegEncoder { Quality = _defaultJpegQuality });
            lock (_lock)
            {
                _latestJpeg = ms.ToArray();
                _latestWidth = image.Width;
                _latestHeight = image.Height;
            }
        }

        private void FromRawAndCache(ImageDisplayFrameInfo info)
        {
            if (info.RawImageInfo == null) return;

            var width = (int)info.RawImageInfo.Width;
            var height = (int)info.RawImageInfo.Height;
            int channels = (int)info.RawImageInfo.Channels;
            var depth = (int)info.RawImageInfo.Depth;

            // Only depth 0 is accepted, and any other depth drops the frame.
            if (depth != 0)
            {
                return;
            }

            if (width <= 0 || height <= 0) return;

            var bytes = info.ImageData?.ToByteArray();
            if (bytes == null || bytes.Length == 0) return;

            using Image pixels = channels == 1
                ? Image.LoadPixelData<L8>(bytes, width, height)
                : (channels == 3
                    ? Image.LoadPixelData<Rgb24>(bytes, width, height)
                    : null);
            // One channel loads as 8-bit grey and three as 24-bit RGB; any other channel count
            // gives null and the frame is dropped. The buffer must hold width×height×channels
            // bytes, for example 921,600 for 640×480×3, or LoadPixelData throws and OnFrame
            // swallows the exception.
            using var rgba = pixels?.CloneAs<Rgba32>();
            if (rgba == null) return;

            rgba.Mutate(x => { x.AutoOrient(); });
            using var ms = new MemoryStream(width * height);
            rgba.Save(ms, new JpegEncoder { Quality = _defaultJpegQuality });
            lock (_lock)
            {
                _latestJpeg = ms.ToArray();
                _latestWidth = width;
                _latestHeight = height;
            }
        }
    }
}
