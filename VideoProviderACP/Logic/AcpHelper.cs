/*
 * Wraps one ACP client so that callers can talk to a vision device with protobuf messages over two
 * service ports. The file-service port handles configuration updates and opening, closing or
 * triggering an object, and the camera port handles scanning, IP setup, init and uninit,
 * properties, play and pause, configuration download and status. Each request method builds a
 * message, sends it with AcpCall using an id group and offset, parses any response, and returns
 * the transport code while passing the service result through out parameters. Topic subscriptions
 * store a per-topic handler in static dictionaries and give libacp a shared static delegate, which
 * parses each message and dispatches it by topic.
 */
using sinsegye.acpsharp.acp.native;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;

using Filesrc;
using Google.Protobuf;
using sinsegye.acpsharp.acp;
using Visiondriver;
using static sinsegye.acpsharp.acp.native.ACPNativeMethods;
using Visiondriver.Enumdef;
using Visiondriver.Analog;
using Visiondriver.Acquisitionctl;
using Visiondriver.Imageformat;
using Visiondriver.Analog.Get;

namespace VideoProviderACP.Logic
{
    public class AcpHelper
    {
        /// <summary>
        /// Public and replaced by ReConnect, so every request and subscription call in this class
        /// goes through whichever client instance is current at the time of the call.
        /// </summary>
        public AcpClient acpClient;
        public string _targetId;
        private AcpClientConfig _acpClientConfig;

        /// <summary>
        /// Every file-protocol call in this class goes to port 502 and every camera call goes to
        /// port 503.
        /// </summary>
        private ushort filePort = 502;
        private ushort cameraPort = 503;
        /// <summary>
        /// Both timeouts are passed to every AcpCall. They are typed ushort, so any value placed
        /// here must fit in 0 to 65535.
        /// </summary>
        private ushort sendTimeout = 3 * 1000;
        private ushort receiveTimeout = 5 * 1000;
        /// <summary>
        /// On the file port, fileIdGroup (0) is always sent as the id group, and the other members
        /// are sent as the offset that selects the operation within that group.
        /// </summary>
        private enum fileIdOffset
        {
            fileIdGroup = 0,
            upData = 1,
            openOnline = 2,
            closeOnline = 3,
            TriggerImage = 4
        }
        /// <summary>
        /// On the camera port, these values are sent as the id group, and the offset is always 0.
        /// </summary>
        private enum cameraSettingIdGroup
        {
            ScanRequest = 0,
            IpSetRequest = 1,
            PropertyRequest = 2,//获取全部相机属性
            CameraCtlRequest = 3,
            CameraDownloadRequest = 4,
            CameraStatusRequest = 5
        }
        public AcpHelper(AcpClientConfig acpClientConfig)
        {
            _acpClientConfig = acpClientConfig;
            this.acpClient = new AcpClient(acpClientConfig);
            this._targetId = string.Join(".", _acpClientConfig.DeviceID.ToString().Split('.').Take(4));
        }

        /// <summary>
        /// Builds a fresh client from the stored config and makes no call on the old one. Topic
        /// handlers stay in the static dictionaries, but this method does not subscribe the new
        /// client to any topic.
        /// </summary>
        public void ReConnect()
        {
            this.acpClient = new AcpClient(_acpClientConfig);
        }

        #region 文件协议

        /// <summary>
        /// 更新指定文件夹下配置
        /// </summary>
        /// <param name="Dirpath"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public AcpErrorCode UpdateConfig(String Dirpath, out string error)
        {
            // error stays empty only when the parsed Result is true; the transport outcome is
            // reported separately by the returned code.
            error = "";
            var updateRequest = new FileSrcUpdateReq()
            {
                Dirpath = { Dirpath }
            };
            // The returned code comes straight from AcpCall, and the code below does not change it
            // based on the parsed content.
            AcpErrorCode ret = acpClient.AcpCall(filePort, (uint)fileIdOffset.fileIdGroup, (uint)fileIdOffset.upData, updateRequest.ToByteArray(), out byte[] response, sendTimeout, receiveTimeout);

            // 解析响应消息
            FileSrcResp updateResult = new FileSrcResp();
            // With a null response, the message keeps its protobuf defaults, so Result is false
            // and ErrMessage is empty. A failed call therefore leaves error as "", and only ret
            // shows the failure.
            if (response != null)
            {
                updateResult.MergeFrom(response);
            }
            if (updateResult.Result == false)
            {
                error = updateResult.ErrMessage;
            }
            return ret;
        }

        /// <summary>
        /// 打开指定设备
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public AcpErrorCode OpenOnline(String objectId, out string error)
        {
            error = "";
            var openRequest = new FileSrcOperationReq()
            {
                ObjId = objectId
            };
            // Same pattern as UpdateConfig, but it sends an object id with the openOnline offset.
            AcpErrorCode ret = acpClient.AcpCall(filePort, (uint)fileIdOffset.fileIdGroup, (uint)fileIdOffset.openOnline, openRequest.ToByteArray(), out byte[] response, sendTimeout, receiveTimeout);

            // 解析响应消息
            FileSrcResp openResult = new FileSrcResp();
            // A null response leaves Result false with an empty ErrMessage, as in UpdateConfig.
            if (response != null)
            {
                openResult.MergeFrom(response);
            }
            if (openResult.Result == false)
            {
                error = openResult.ErrMessage;
            }
            return ret;
        }

        /// <summary>
        /// 关闭指定设备
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public AcpErrorCode CloseOnline(String objectId, out string error)
        {
            error = "";
            var closeRequest = new FileSrcOperationReq()
            {
                ObjId = objectId
            };
            // Sends the object id with the closeOnline offset; the response is handled the same
            // way as in OpenOnline.
            AcpErrorCode ret = acpClient.AcpCall(filePort, (uint)fileIdOffset.fileIdGroup, (uint)fileIdOffset.closeOnline, closeRequest.ToByteArray(), out byte[] response, sendTimeout, receiveTimeout);

            // 解析响应消息
            FileSrcResp closeResult = new FileSrcResp();
            if (response != null)
            {
                closeResult.MergeFrom(response);
            }
            if (closeResult.Result == false)
            {
                error = closeResult.ErrMessage;
            }
            return ret;
        }

        /// <summary>
        /// 触发指定设备采集一帧图像
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public AcpErrorCode TriggerImage(String objectId, out string error)
        {
            error = "";
            var triggerImageRequest = new FileSrcOperationReq()
            {
                ObjId = objectId
            };
            // Sends the object id with the TriggerImage offset; the response is handled the same
            // way as in OpenOnline.
            AcpErrorCode ret = acpClient.AcpCall(filePort, (uint)fileIdOffset.fileIdGroup, (uint)fileIdOffset.TriggerImage, triggerImageRequest.ToByteArray(), out byte[] response, sendTimeout, receiveTimeout);

            // 解析响应消息
            FileSrcResp triggerImageResult = new FileSrcResp();
            if (response != null)
            {
                triggerImageResult.MergeFrom(response);
            }
            if (triggerImageResult.Result == false)
            {
                error = triggerImageResult.ErrMessage;
            }
            return ret;
        }

        #endregion

        #region 相机设置接口

        public AcpErrorCode ScanningDevice(DrvType drvType, out Error error, out List<Visiondriver.Device.DeviceInfo> deviceinfos)
        {
            // deviceinfos stays null unless the parsed Error is Success, so callers must check
            // error before they use the list.
            error = Error.Failed;
            deviceinfos = null;
            var scanRequest = new ScanRequest()
            {
                Type = drvType
            };
            AcpErrorCode ret = acpClient.AcpCall(cameraPort, (uint)cameraSettingIdGroup.ScanRequest, 0, scanRequest.ToByteArray(), out byte[] response, sendTimeout, receiveTimeout);

            // 解析响应消息
            ScanResponse scanResponse = new ScanResponse();
            if (response != null)
            {
                scanResponse.MergeFrom(response);
            }
            else
            {
                // Forces Failed when there is no response, so a transport failure never appears as
                // a successful empty scan.
                scanResponse.Error = Error.Failed;
            }

            if (scanResponse.Error == Error.Success)
            {
                // Copies the repeated field into a new List, so the caller does not hold the
                // protobuf collection.
                deviceinfos = scanResponse.Deviceinfos.ToList();
            }
            error = scanResponse.Error;
            return ret;
        }

        public AcpErrorCode SettingIP(string sn, string ip, string mask, out bool ipSetResult, out bool maskSetResult, out Error error)
        {
            error = Error.Failed;
            ipSetResult = false;
            maskSetResult = false;
            var ipSetRequest = new IpSetRequest()
            {
                Ip = ip,
                Mask = mask,
                Sn = sn
            };

            // Sends the serial number together with the new IP and mask in a single request.
            AcpErrorCode ret = acpClient.AcpCall(cameraPort, (uint)cameraSettingIdGroup.IpSetRequest, 0, ipSetRequest.ToByteArray(), out byte[] response, sendTimeout, receiveTimeout);

            // 解析响应消息
            IpSetResponse ipResp = new IpSetResponse();
            // Without a response, both result flags stay false and error stays Failed; with one,
            // error is Success when both parts were set.
            if (response != null)
            {
                ipResp.MergeFrom(response);
                ipSetResult = ipResp.BSetIp;
                maskSetResult = ipResp.BSetMask;
                error = ipSetResult && maskSetResult ? Error.Success : Error.Failed;
            }
            return ret;
        }

        public AcpErrorCode DeviceInit(string sn, out Error error)
        {
            // The Failed preset is overwritten below by the parsed Error. With a null response,
            // that is the Error enum's zero value from an empty message, not this preset.
            error = Error.Failed;
            var cameraCtlRequest = new CameraCtlRequest()
            {
                Sn = sn,
                Type = CameraCtlType.Init
            };

            // Init and Uninit use the same CameraCtlRequest group and differ only in the Type
            // field.
            AcpErrorCode ret = acpClient.AcpCall(cameraPort, (uint)cameraSettingIdGroup.CameraCtlRequest, 0, cameraCtlRequest.ToByteArray(), out byte[] response, sendTimeout, receiveTimeout);

            // 解析响应消息
            CameraCtlResponse cameraCtlResp = new CameraCtlResponse();
            if (response != null)
            {
                cameraCtlResp.MergeFrom(response);
            }
            error = cameraCtlResp.Error;
            return ret;
        }

        public AcpErrorCode DeviceUninit(string sn, out Error error)
        {
            error = Error.Failed;
            var cameraCtlRequest = new CameraCtlRequest()
            {
                Sn = sn,
                Type = CameraCtlType.Uninit
            };

            // Same as DeviceInit, but with CameraCtlType.Uninit.
            AcpErrorCode ret = acpClient.AcpCall(cameraPort, (uint)cameraSettingIdGroup.CameraCtlRequest, 0, cameraCtlRequest.ToByteArray(), out byte[] response, sendTimeout, receiveTimeout);
            // 解析响应消息
            CameraCtlResponse cameraCtlResp = new CameraCtlResponse();
            if (response != null)
            {
                cameraCtlResp.MergeFrom(response);
            }
            error = cameraCtlResp.Error;
            return ret;
        }

        /// <summary>
        /// The property paths in info are turned into a request by AnalysisProto before anything is
        /// sent, so a bad path throws and no call is made. propertyResponse is always a new
        /// message, which is empty when there was no response.
        /// </summary>
        public AcpErrorCode ACPSetProperties(IDictionary<string, object> info, out PropertyResponse propertyResponse, out Error error)
        {
            error = Error.Failed;
            AcpErrorCode ret = acpClient.AcpCall(cameraPort, (uint)cameraSettingIdGroup.PropertyRequest, 0, (AnalysisProto(info)).ToByteArray(), out byte[] response, sendTimeout, receiveTimeout);
            // 解析响应消息
            propertyResponse = new PropertyResponse();
            if (response != null)
            {
                propertyResponse.MergeFrom(response);
            }
            error = propertyResponse.Error;
            return ret;
        }

        /// <summary>
        /// Runs the same steps as ACPSetProperties on the thread pool. Exceptions from
        /// AnalysisProto or the call surface when the task is awaited, and error is taken from the
        /// parsed message.
        /// </summary>
        public async Task<(AcpErrorCode, PropertyResponse, Error)> ACPSetPropertiesAsync(IDictionary<string, object> info)
        {
            return await Task.Run(() =>
            {
                AcpErrorCode ret = acpClient.AcpCall(cameraPort, (uint)cameraSettingIdGroup.PropertyRequest, 0, (AnalysisProto(info)).ToByteArray(), out byte[] response, sendTimeout, receiveTimeout);
                // 解析响应消息
                PropertyResponse propertyResponse = new PropertyResponse();
                if (response != null)
                {
                    propertyResponse.MergeFrom(response);
                }
                Error error = propertyResponse.Error;
                return (ret, propertyResponse, error);
            });
        }

        /// <summary>
        /// Asks for all properties of one camera: the format, analog and acquisition-control parts
        /// each carry an empty GetReq, and no set values are included.
        /// </summary>
        public AcpErrorCode ACPGetAllProperty(string sn, out PropertyResponse propertyResponse, out Error error)
        {
            error = Error.Failed;
            propertyResponse = null;
            var propertyRequest = new PropertyRequest()
            {
                Sn = sn,
                FormatReq = new ImageFormatRequest()
                {
                    GetReq = new Visiondriver.Imageformat.Get.ImageFormatGetRequest()
                },
                AnalogReq = new AnalogRequest()
                {
                    GetReq = new AnalogGetRequest()
                },
                CtlReq = new AcquisitionCtlRequest()
                {
                    GetReq = new Visiondriver.Acquisitionctl.Get.AcquisitionCtlGetRequest()
                }
            };
            AcpErrorCode ret = acpClient.AcpCall(cameraPort, (uint)cameraSettingIdGroup.PropertyRequest, 0, propertyRequest.ToByteArray(), out byte[] response, sendTimeout, receiveTimeout);
            // 解析响应消息
            propertyResponse = new PropertyResponse();
            if (response != null)
            {
                propertyResponse.MergeFrom(response);
            }
            // As in the other camera calls, a null response leaves propertyResponse empty, and
            // error becomes the enum's zero value.
            error = propertyResponse.Error;
            return ret;
        }


        /// <summary>
        /// Each key is a dot-separated path of public property names starting at PropertyRequest.
        /// For example, "CtlReq.GetReq" reads or creates CtlReq and then sets its GetReq to the
        /// value. Nested objects are created on demand, and keys that share a prefix fill the same
        /// nested object.
        /// </summary>
        private PropertyRequest AnalysisProto(IDictionary<string, object> info)
        {
            var propertyRequest = Activator.CreateInstance<PropertyRequest>();
            foreach (var keyValuePair in info)
            {
                object target = propertyRequest;
                Type currentType = typeof(PropertyRequest);
                // A null value in info throws here, because GetType is called on it.
                Type type = keyValuePair.Value.GetType();
                var propertyAddressArray = keyValuePair.Key.Split('.');
                for (int i = 0; i < propertyAddressArray.Length; i++)
                {
                    string propertyName = propertyAddressArray[i];
                    // GetProperty uses the exact, case-sensitive name and finds only public
                    // properties.
                    PropertyInfo propertyInfo = currentType.GetProperty(propertyName);

                    if (propertyInfo == null)
                    {
                        // One unknown segment aborts the whole request, and none of the earlier
                        // keys are sent.
                        throw new Exception($"在类型{currentType}中找不到属性{propertyName}");
                    }

                    if (i == propertyAddressArray.Length - 1)// 最后一级属性，设置值
                    {
                        Type propertyType = propertyInfo.PropertyType;
                        // A direct assignment is used when the value's type is the property type
                        // or derives from it. The branches below convert only string or long
                        // values to int, float or bool. Any other mismatch, such as a double for
                        // an int property, is skipped silently, and the field keeps its default.
                        if (propertyType.IsAssignableFrom(type))
                        {
                            propertyInfo.SetValue(target, keyValuePair.Value);
                        }
                        else if (propertyType == typeof(int) && type == typeof(string))//一般压测脚本写的string转
                        {
                            // String values from scripts are parsed here. A non-numeric string
                            // such as "abc" throws a FormatException from Convert.ToInt32.
                            propertyInfo.SetValue(target, Convert.ToInt32(keyValuePair.Value));
                        }
                        else if (propertyType == typeof(float) && type == typeof(string))//一般压测脚本写的string转
                        {
                            propertyInfo.SetValue(target, Convert.ToSingle(keyValuePair.Value));

                        }
                        else if (propertyType == typeof(bool) && type == typeof(string))//一般压测脚本写的string转
                        {
                            // Convert.ToBoolean accepts only "True" or "False" text, in any letter
                            // case; other strings such as "1" throw.
                            propertyInfo.SetValue(target, Convert.ToBoolean(keyValuePair.Value));
                        }
                        else if (propertyType == typeof(int) && type == typeof(long))
                        {
                            // A long outside the int range, for example 3000000000, throws an
                            // OverflowException instead of being truncated.
                            propertyInfo.SetValue(target, Convert.ToInt32(keyValuePair.Value));
                        }
                        else if (propertyType == typeof(float) && type == typeof(long))
                        {
                            propertyInfo.SetValue(target, Convert.ToSingle(keyValuePair.Value));
                        }
                        else if (propertyType == typeof(bool) && type == typeof(long))
                        {
                            // Any non-zero long becomes true, and 0 becomes false.
                            propertyInfo.SetValue(target, Convert.ToBoolean(keyValuePair.Value));
                        }
                    }
                    else // 不是最后一级，继续递归
                    {
                        // An existing nested object is reused, so a later key such as
                        // "CtlReq.GetReq" after another "CtlReq..." key adds to the same CtlReq
                        // instead of replacing it.
                        object value = propertyInfo.GetValue(target);
                        if (value == null)
                        {
                            value = Activator.CreateInstance(propertyInfo.PropertyType);
                            // The new instance is attached to its parent before the walk
                            // continues, so the value set at the last segment ends up inside
                            // propertyRequest.
                            propertyInfo.SetValue(target, value);
                        }

                        target = value;
                        currentType = propertyInfo.PropertyType;
                    }
                }
            }
            return propertyRequest;
        }
        #endregion

        #region 视频协议


        #region 设置相机协议
        /// <summary>
        /// These delegates are kept in static fields so they stay reachable for as long as native
        /// code may call them. A delegate created inline at the subscribe call could be
        /// garbage-collected while libacp still holds its pointer.
        /// </summary>
        public static pfnSubscribeCallbackClient heartSubscriberCallback = new pfnSubscribeCallbackClient(MsgHeartHandler);
        public static pfnSubscribeCallbackClient frameSubscriberCallback = new pfnSubscribeCallbackClient(MsgHandler);

        public AcpErrorCode ACPSubTopic(String Topic, Action<ImageDisplayFrameInfo> callback)
        {
            // The handler is stored before subscribing, so a frame delivered right after Subscribe
            // finds it. The entry stays even if Subscribe returns an error.
            _callbacks[Topic] = callback;
            return acpClient.libacp_Subscribe(Topic, frameSubscriberCallback);
        }

        public AcpErrorCode ACPSubHeartTopic(String Topic, Action<HeartMessage> callback)
        {
            _heartCallbacks[Topic] = callback;
            // Heartbeat topics use their own dictionary and callback delegate, so the same topic
            // name can hold a frame handler and a heartbeat handler separately.
            return acpClient.libacp_Subscribe(Topic, heartSubscriberCallback);
        }

        /// <summary>
        /// These handlers are static and shared by every AcpHelper instance, keyed by topic, so each
        /// message reaches the handler of its own topic; a later ACPSubTopic or ACPSubHeartTopic
        /// call on the same topic replaces that topic's handler.
        /// </summary>
        public static readonly ConcurrentDictionary<string, Action<ImageDisplayFrameInfo>> _callbacks = new();
        public static readonly ConcurrentDictionary<string, Action<HeartMessage>> _heartCallbacks = new();

        public AcpErrorCode ACPUnSubTopic(String Topic)
        {
            // Only the libacp subscription is removed. The topic's handler remains in the static
            // dictionary until a later subscribe on that topic replaces it.
            return acpClient.libacp_Unsubscribe(Topic);

        }

        /// <summary>
        /// Copies req_len bytes out of native memory before parsing, so the parsed message does not
        /// depend on the native buffer after this call. A zero length gives an empty array, and an
        /// empty frame message is still passed to the handler.
        /// </summary>
        static void MsgHandler(uint idGroup, uint idOffset, string szTopic, nint req, uint req_len, nint lpContext)
        {
            byte[] requestBody = new byte[req_len];
            System.Runtime.InteropServices.Marshal.Copy(req, requestBody, 0, (int)req_len);
            ImageDisplayFrameInfo response = new ImageDisplayFrameInfo();
            if (requestBody != null)
            {
                response.MergeFrom(requestBody);
            }
            // Frames that arrive before a handler is registered for their topic are parsed and then
            // dropped.
            if (_callbacks.TryGetValue(szTopic, out var callback))
                callback(response);
        }

        static void MsgHeartHandler(uint idGroup, uint idOffset, string szTopic, nint req, uint req_len, nint lpContext)
        {
            // Same copying and dispatch as MsgHandler, but the bytes are parsed as a HeartMessage
            // and looked up in _heartCallbacks.
            byte[] requestBody = new byte[req_len];
            System.Runtime.InteropServices.Marshal.Copy(req, requestBody, 0, (int)req_len);
            HeartMessage response = new HeartMessage();
            if (requestBody != null)
            {
                response.MergeFrom(requestBody);
            }
            if (_heartCallbacks.TryGetValue(szTopic, out var callback))
                callback(response);

        }
        #endregion

        /// <summary>
        ///  启动相机
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public AcpErrorCode ACPStartCamera(string sn, out Error error)
        {
            error = Error.Failed;
            var cameraCtlRequest = new CameraCtlRequest()
            {
                Sn = sn,
                Type = CameraCtlType.Play
            };

            // Play and Pause share the CameraCtlRequest group with Init and Uninit, and only the
            // Type field selects the action.
            AcpErrorCode ret = acpClient.AcpCall(cameraPort, (uint)cameraSettingIdGroup.CameraCtlRequest, 0, cameraCtlRequest.ToByteArray(), out byte[] response, sendTimeout, receiveTimeout);

            // 解析响应消息
            CameraCtlResponse cameraCtlResp = new CameraCtlResponse();
            if (response != null)
            {
                cameraCtlResp.MergeFrom(response);
            }
            error = cameraCtlResp.Error;
            return ret;
        }


        public AcpErrorCode ACPPauseCamera(string sn, out Error error)
        {
            error = Error.Failed;
            var cameraCtlRequest = new CameraCtlRequest()
            {
                Sn = sn,
                Type = CameraCtlType.Pause
            };

            // Same flow as ACPStartCamera, but with CameraCtlType.Pause.
            AcpErrorCode ret = acpClient.AcpCall(cameraPort, (uint)cameraSettingIdGroup.CameraCtlRequest, 0, cameraCtlRequest.ToByteArray(), out byte[] response, sendTimeout, receiveTimeout);

            // 解析响应消息
            CameraCtlResponse cameraCtlResp = new CameraCtlResponse();
            if (response != null)
            {
                cameraCtlResp.MergeFrom(response);
            }
            error = cameraCtlResp.Error;
            return ret;
        }
        /// <summary>
        /// count is sent as Size next to a copy of bytes, and nothing here checks that count
        /// matches bytes.Length.
        /// </summary>
        public AcpErrorCode ACPDownConfiguration(int count, byte[] bytes, out Error error)
        {
            error = Error.Failed;
            var cameraDownloadRequest = new CameraDownloadRequest()
            {
                Size = count,
                Data = ByteString.CopyFrom(bytes)
            };

            // No serial number is sent with this request, so the download request names no camera.
            AcpErrorCode ret = acpClient.AcpCall(cameraPort, (uint)cameraSettingIdGroup.CameraDownloadRequest, 0, cameraDownloadRequest.ToByteArray(), out byte[] response, sendTimeout, receiveTimeout);
            CameraDownloadResponse cameraDownloadResp = new CameraDownloadResponse();
            if (response != null)
            {
                cameraDownloadResp.MergeFrom(response);
            }
            error = cameraDownloadResp.Error;
            return ret;
        }


        public AcpErrorCode ACPGetCameraStatus(string sn, out CameraStatus cameraStatus)
        {
            // The NullStatus preset is overwritten at the end by the parsed Status. With a null
            // response, that is the CameraStatus enum's zero value from an empty message.
            cameraStatus = CameraStatus.NullStatus;
            var cameraStatusRequest = new CameraStatusRequest()
            {
                Sn = sn
            };

            AcpErrorCode ret = acpClient.AcpCall(cameraPort, (uint)cameraSettingIdGroup.CameraStatusRequest, 0, cameraStatusRequest.ToByteArray(), out byte[] response, sendTimeout, receiveTimeout);
            CameraStatusResponse cameraStatusResp = new CameraStatusResponse();
            if (response != null)
            {
                cameraStatusResp.MergeFrom(response);
            }
            cameraStatus = cameraStatusResp.Status;
            return ret;
        }



        #endregion
    }
}
