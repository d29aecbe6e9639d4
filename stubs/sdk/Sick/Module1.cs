// Stand-in for SICK's native SampleApiDll (the C++ Ranger3 and TriSpector classes over GenICam/GenTL) behind the
// IXMELIO wrapper (IXMELIO.Ranger3, IXMELIO.TRI.Trispector): the native types BrateLio.Ranger3, SickCam.Trispector,
// their CAM_STATUS enums, the std maps, and the global Module1 whose members stand for the native member calls. Each
// camera object simulates one device: a state machine (disconnected → connected → started → stopped), a parameter
// table that the getters read and the CSV export/import writes and reads, and range frames of Width × Height while
// started.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using Status = BrateLio.CAM_STATUS;

namespace BrateLio
{
    // same values as IXMELIO.CAM_STATUS
    internal enum CAM_STATUS { All_OK = 1, CAM_IS_CONNECTED, ALWAYS_GRAB, CAM_IS_STOPPED, CAM_IS_DISCONNECTED, ERROR_CAM_IS_STARTED, ERROR_CAM_IS_DISCONNECTED, ERROR_IMAGE_NOT_READY, ERROR_CSV_PATH, ERROR_NULL_PTR_DEV, UNKNOWN }

    internal struct Ranger3 { internal IntPtr Handle; }
}

namespace SickCam
{
    internal enum CAM_STATUS { All_OK = 1, CAM_IS_CONNECTED, StreamOn, CAM_IS_STOPPED, CAM_IS_DISCONNECTED, ERROR_CAM_IS_STARTED, ERROR_CAM_IS_DISCONNECTED, ERROR_IMAGE_NOT_READY, ERROR_CSV_PATH, ERROR_NULL_PTR_DEV, UNKNOWN }

    internal struct Trispector { internal IntPtr Handle; }
}

namespace std
{
    internal struct CategoryMap { internal IntPtr Handle; }            // vector<string>: categories
    internal struct CategoryParamStringMap { internal IntPtr Handle; } // map<string, vector<string>>: category → parameter names
    internal struct ParamPointerMap { internal IntPtr Handle; }        // map<string, Param*>: parameter name → value
}

internal static unsafe class Module1
{
    private sealed class Camera
    {
        public readonly bool Found;
        public readonly Dictionary<string, string> Parameters = new Dictionary<string, string>();
        public readonly Dictionary<string, string> CategoryOf = new Dictionary<string, string>();
        public Status State = Status.CAM_IS_DISCONNECTED;
        public long FrameCount;

        // table: category, name, value, ...
        public Camera(string ip_mac, bool isIP, params string[] table)
        {
            Found = isIP ? IPAddress.TryParse(ip_mac, out _) : PhysicalAddress.TryParse(ip_mac, out _);
            for (int i = 0; i < table.Length; i += 3)
            {
                CategoryOf[table[i + 1]] = table[i];
                Parameters[table[i + 1]] = table[i + 2];
            }
        }

        public double this[string name] => double.Parse(Parameters[name], CultureInfo.InvariantCulture);
    }

    private static T* Alloc<T>(object state) where T : unmanaged
    {
        T* p = (T*)NativeMemory.AllocZeroed((nuint)sizeof(T));
        *(IntPtr*)p = GCHandle.ToIntPtr(GCHandle.Alloc(state));
        return p;
    }

    private static S Get<S>(void* p) where S : class => p == null ? null : (S)GCHandle.FromIntPtr(*(IntPtr*)p).Target;

    private static void Free(void* p)
    {
        GCHandle.FromIntPtr(*(IntPtr*)p).Free();
        NativeMemory.Free(p);
    }

    // 状态迁移：当前状态为 refused 时拒绝
    private static Status Move(void* p, Status refused, Status to)
    {
        Camera c = Get<Camera>(p);
        if (c == null || !c.Found) return Status.ERROR_NULL_PTR_DEV;
        lock (c)
        {
            if (c.State == refused) return refused == Status.ALWAYS_GRAB ? Status.ERROR_CAM_IS_STARTED : Status.ERROR_CAM_IS_DISCONNECTED;
            c.State = to;
        }
        return Status.All_OK;
    }

    private static Status Connect(void* p) => Move(p, Status.ALWAYS_GRAB, Status.CAM_IS_CONNECTED);
    private static Status Start(void* p) => Move(p, Status.CAM_IS_DISCONNECTED, Status.ALWAYS_GRAB);
    private static Status Stop(void* p) => Move(p, Status.CAM_IS_DISCONNECTED, Status.CAM_IS_STOPPED);
    private static Status Disconnect(void* p) => Move(p, Status.ALWAYS_GRAB, Status.CAM_IS_DISCONNECTED);
    private static Status Ready(void* p) => Get<Camera>(p) is Camera c && c.Found ? Status.All_OK : Status.ERROR_NULL_PTR_DEV;

    // 采集一帧：仅在启动后；每帧的轮廓随帧号平移一格
    private static Status Grab(void* p, out ushort[] range, out int width, out int height, out long id)
    {
        Camera c = Get<Camera>(p);
        range = null; width = height = 0; id = 0;
        if (c == null) return Status.ERROR_NULL_PTR_DEV;
        lock (c)
        {
            if (c.State != Status.ALWAYS_GRAB) return Status.ERROR_IMAGE_NOT_READY;
            width = (int)c["Width"];
            height = (int)c["Height"];
            id = ++c.FrameCount;
        }
        range = new ushort[width * height];
        for (int i = 0; i < range.Length; i++) range[i] = (ushort)((i % width + id) % 4096);
        return Status.All_OK;
    }

    public static void Sleep(uint ms) => Thread.Sleep((int)ms);

    #region Ranger3
    public static BrateLio.Ranger3* NewRanger(string ip_mac, bool isIP) => Alloc<BrateLio.Ranger3>(new Camera(ip_mac, isIP,
        "ImageFormatControl", "Width", "1280", "ImageFormatControl", "Height", "100",
        "Rectification", "DoRectify", "True", "Rectification", "RectificationSpread", "1.2",
        "Rectification", "ScaleY", "0.1", "Rectification", "MissingData", "0",
        "AcquisitionControl", "TimeOut", "1000", "AcquisitionControl", "BufferCount", "20"));
    public static std.CategoryMap* NewCategoryMap() => Alloc<std.CategoryMap>(new List<string>());
    public static std.CategoryParamStringMap* NewCategoryParamStringMap() => Alloc<std.CategoryParamStringMap>(new Dictionary<string, List<string>>());
    public static std.ParamPointerMap* NewParamPointerMap() => Alloc<std.ParamPointerMap>(new Dictionary<string, string>());
    public static void DeleteRanger(BrateLio.Ranger3* p, uint flags) => Free(p);
    public static void DeleteCategoryMap(std.CategoryMap* p, uint flags) => Free(p);
    public static void DeleteCategoryParamStringMap(std.CategoryParamStringMap* p, uint flags) => Free(p);
    public static void DeleteParamPointerMap(std.ParamPointerMap* p, uint flags) => Free(p);

    public static Status IsRangerReady(BrateLio.Ranger3* p) => Ready(p);
    public static Status ConnectRanger(BrateLio.Ranger3* p) => Connect(p);
    public static Status StartRanger(BrateLio.Ranger3* p) => Start(p);
    public static Status StopRanger(BrateLio.Ranger3* p) => Stop(p);
    public static Status DisconnectRanger(BrateLio.Ranger3* p) => Disconnect(p);
    public static Status GetRangerStatus(BrateLio.Ranger3* p) => Get<Camera>(p).State;
    public static Status GetRangerImage(BrateLio.Ranger3* p, out ushort[] range, out int width, out int height, out long id) => Grab(p, out range, out width, out height, out id);
    public static long GetRangerImageId(BrateLio.Ranger3* p) => Get<Camera>(p).FrameCount;

    public static double GetRangerRectSpread(BrateLio.Ranger3* p) => Get<Camera>(p)["RectificationSpread"];
    public static double GetRangerScaleY(BrateLio.Ranger3* p) => Get<Camera>(p)["ScaleY"];
    public static float GetRangerMissingData(BrateLio.Ranger3* p) => (float)Get<Camera>(p)["MissingData"];
    public static uint GetRangerTimeOut(BrateLio.Ranger3* p) => (uint)Get<Camera>(p)["TimeOut"];
    public static bool GetRangerDoRectify(BrateLio.Ranger3* p) => bool.Parse(Get<Camera>(p).Parameters["DoRectify"]);
    public static uint GetRangerBufferCount(BrateLio.Ranger3* p) => (uint)Get<Camera>(p)["BufferCount"];

    // 关闭标定：不再校正
    public static Status SetRangerCalibrationOff(BrateLio.Ranger3* p)
    {
        Get<Camera>(p).Parameters["DoRectify"] = "False";
        return Status.All_OK;
    }

    public static Status DeleteRangerFileFromCamera(BrateLio.Ranger3* p) => Get<Camera>(p).State == Status.CAM_IS_DISCONNECTED ? Status.ERROR_CAM_IS_DISCONNECTED : Status.All_OK;

    public static Status GetRangerParameterInfo(BrateLio.Ranger3* p, std.CategoryMap* cate, std.CategoryParamStringMap* map, bool update)
    {
        Camera c = Get<Camera>(p);
        List<string> categories = Get<List<string>>(cate);
        Dictionary<string, List<string>> names = Get<Dictionary<string, List<string>>>(map);
        categories.Clear();
        names.Clear();
        foreach (KeyValuePair<string, string> kv in c.CategoryOf)
        {
            if (!names.ContainsKey(kv.Value)) { categories.Add(kv.Value); names[kv.Value] = new List<string>(); }
            names[kv.Value].Add(kv.Key);
        }
        return Status.All_OK;
    }

    public static Status GetRangerParameterPointers(BrateLio.Ranger3* p, std.ParamPointerMap* map, bool print)
    {
        Dictionary<string, string> all = Get<Dictionary<string, string>>(map);
        all.Clear();
        foreach (KeyValuePair<string, string> kv in Get<Camera>(p).Parameters) all[kv.Key] = kv.Value;
        return Status.All_OK;
    }

    // CSV：每行 "名称,值"
    public static Status ExportRangerConfiguration(BrateLio.Ranger3* p, string path)
    {
        try { File.WriteAllLines(path, Get<Camera>(p).Parameters.Select(kv => kv.Key + "," + kv.Value)); }
        catch (IOException) { return Status.ERROR_CSV_PATH; }
        return Status.All_OK;
    }

    public static Status ImportRangerConfiguration(BrateLio.Ranger3* p, string path)
    {
        Camera c = Get<Camera>(p);
        if (!File.Exists(path)) return Status.ERROR_CSV_PATH;
        lock (c)
        {
            if (c.State == Status.ALWAYS_GRAB) return Status.ERROR_CAM_IS_STARTED;
            foreach (string[] cells in File.ReadAllLines(path).Select(l => l.Split(',')))
                if (cells.Length == 2 && c.Parameters.ContainsKey(cells[0].Trim())) c.Parameters[cells[0].Trim()] = cells[1].Trim();
        }
        return Status.All_OK;
    }
    #endregion

    #region Trispector
    public static SickCam.Trispector* NewTrispector(string ip_mac, bool isIP) => Alloc<SickCam.Trispector>(new Camera(ip_mac, isIP,
        "ImageFormatControl", "Width", "800", "ImageFormatControl", "Height", "100",
        "Scan3dControl", "ScaleY", "0.05", "AcquisitionControl", "TimeOut", "1000", "AcquisitionControl", "BufferCount", "10"));
    public static void DeleteTrispector(SickCam.Trispector* p, uint flags) => Free(p);

    public static SickCam.CAM_STATUS IsTrispectorReady(SickCam.Trispector* p) => (SickCam.CAM_STATUS)Ready(p);
    public static SickCam.CAM_STATUS ConnectTrispector(SickCam.Trispector* p) => (SickCam.CAM_STATUS)Connect(p);
    public static SickCam.CAM_STATUS StartTrispector(SickCam.Trispector* p) => (SickCam.CAM_STATUS)Start(p);
    public static SickCam.CAM_STATUS StopTrispector(SickCam.Trispector* p) => (SickCam.CAM_STATUS)Stop(p);
    public static SickCam.CAM_STATUS DisconnectTrispector(SickCam.Trispector* p) => (SickCam.CAM_STATUS)Disconnect(p);
    public static SickCam.CAM_STATUS GetTrispectorStatus(SickCam.Trispector* p) => (SickCam.CAM_STATUS)Get<Camera>(p).State;
    public static SickCam.CAM_STATUS GetTrispectorImage(SickCam.Trispector* p, out ushort[] range, out int width, out int height, out long id) => (SickCam.CAM_STATUS)Grab(p, out range, out width, out height, out id);
    public static long GetTrispectorImageId(SickCam.Trispector* p) => Get<Camera>(p).FrameCount;

    public static double GetTrispectorScaleY(SickCam.Trispector* p) => Get<Camera>(p)["ScaleY"];
    public static uint GetTrispectorTimeOut(SickCam.Trispector* p) => (uint)Get<Camera>(p)["TimeOut"];
    public static uint GetTrispectorBufferCount(SickCam.Trispector* p) => (uint)Get<Camera>(p)["BufferCount"];
    #endregion
}
