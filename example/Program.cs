// 示例：找到 Basler 相机（pylon 替身）采集几帧，用 Hyperspectral.Index 的指数计算中间一列光谱的 CRI1；
// 在 127.0.0.1 上启动云台替身，经 UDP 连接，转到一个角度再读回。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cameras;
using Cameras.Basler;
using Cameras.Parms;
using Hyperspectral.Index;
using Hyperspectral.Tools;
using PanTilt.Core;
using PanTilt.Entities;
using PanTilt.Enums;
using Stubs.Devices;

// 相机：枚举、打开、设置参数
var info = (BaslerCameraInfo)new BaslerEnumerate().GetCameras()[0];
// 波长标定（真实相机的出厂数据）：lam = 400 + 1.25 n
info.Coefficients = new[] { 400f, 1.25f };
// With the calibration above, the last of the 480 bands, n = 479, falls at 400 + 1.25 × 479 =
// 998.75 nm.
info.Bands = 480;
info.Binning = 1;
var camera = new BaslerCamera(info);
camera.OpenCamera();
camera.SetParams(new ExposureTime { Value = 2000 }, new PixelFormat { Value = EnumPixelFormat.Mono12 });
Console.WriteLine($"Basler {info.SensorSN} ({info.ConnectionMethod}) opened");

// 采集 3 帧
var frames = new List<GrabData>();
// Frames are appended under a lock on the list itself.
camera.GrabedData += d => { lock (frames) frames.Add(d); };
camera.StartGrab();
// SpinUntil gives up after 5000 ms and its result is ignored, so fewer than three frames may
// arrive; Take(3) prints only those, and frames[0] below throws if none came.
SpinWait.SpinUntil(() => frames.Count >= 3, 5000);
camera.StopGrab();
foreach (var f in frames.Take(3))
    Console.WriteLine($"frame {f.FrameId}: {f.Samples} samples x {f.Bands} bands, {f.PixelFormat}, {f.Values.Length} bytes");

float[] wavelength = camera.GetWavelength().Value;
Console.WriteLine($"wavelengths: {wavelength.Length}, {wavelength[0]} - {wavelength[^1]} nm");
camera.CloseCamera();

// 中间一列的光谱（Mono12 每像素 2 字节）与类胡萝卜素反射指数 CRI1
var frame = frames[0];
int column = frame.Samples / 2;
// Values is Bands rows of Samples pixels at two bytes each, so band b of the column starts at byte
// (b × Samples + column) × 2; for 640 samples, column 320 and band 2 that is (1280 + 320) × 2 =
// 3200.
float[] spectrum = Enumerable.Range(0, frame.Bands).Select(b => (float)BitConverter.ToUInt16(frame.Values, (b * frame.Samples + column) * 2)).ToArray();
var cri1 = new CarotenoidReflectanceIndex1();
// Each index parameter's wavelength in nm becomes a band index through FindClosestBand over the
// camera's wavelengths, giving the two rows whose values go to Calculate.
int[] bands = cri1.GetIndexParams().Select(p => PolynomialFitter.FindClosestBand(wavelength, p.Value)).ToArray();
Console.WriteLine($"CRI1 of column {column}: {cri1.Calculate(spectrum[bands[0]], spectrum[bands[1]]):G4} (R510 = {spectrum[bands[0]]}, R550 = {spectrum[bands[1]]})");

// 云台：替身在 127.0.0.1 的 UDP 端口上应答
using var head = new PanTiltHead(false, 1);
var config = new AppConfigInfo();
config.PanTiltBaseInfos.Add(new PanTiltBaseInfo { Add = 1 });
var manager = PanTiltManager.Instance;
manager.Init(null, c => { }, () => config);
manager.RefreshPanTilt(0);
Console.WriteLine($"pan-tilt connected: {await manager.ConnectUdp("127.0.0.1", head.Port)}");
Console.WriteLine($"move to 20 deg: {await manager.MoveToAngle(EnumBaseAngleType.Horizontal, 20, 10)}");
// 云台按速度转动，读回角度直到到位
double angle = 0;
// Polls at most 50 times, 100 ms apart, so for about 5 s, and stops once the read-back angle is
// within 0.01° of 20.
for (int i = 0; i < 50 && Math.Abs(angle - 20) > 0.01; i++)
{
    await Task.Delay(100);
    angle = (await manager.ReadHAngle()).Value;
    Console.WriteLine($"horizontal angle: {angle} deg");
}
manager.Close();
