/* 替身（stand-in）：泰禾光电（Zenlano）相机的原生 SDK CamTH.dll（代替真实设备与厂商驱动）。
 * 只导出 ZenlanoCamSdk.cs 实际调用的 56 个入口（其余声明按需绑定，从不调用）。
 * 模拟两台相机（USB 与网口）：曝光/帧率/增益带范围检查，ROI 窗口与 8 个 Fid 行窗口，合并（求和/平均），
 * 水平/垂直翻转；按帧率出帧，像素为小端 uint16，值 = (列 + 行) × 曝光（毫秒）× 增益，按位深截断。
 * 由 EmbeddedHardwareRobotics.csproj 用 cc -shared -fPIC 编译为输出目录里的 CamTH.dll。 */
#include <pthread.h>
#include <string.h>
#include <time.h>

enum { OK = 0, ERR_PARAM = 1, ERR_STATE = 2, ERR_TIMEOUT = 3 };

typedef struct { char DriverName[256]; char DriverId[256]; int InterfaceType; unsigned CameraType;
                 char CameraName[256]; unsigned SerialNumber; unsigned CamLogicVer; } ZenlanoCamDriver;
typedef struct { unsigned ModelId; const char* Name; unsigned MaxWidth; unsigned MaxHeight; unsigned char PixelDepth;
                 unsigned InterfaceMask; unsigned Flags; int InterfaceType; unsigned SerialNumber; unsigned SoftwareVersion; } ZenlanoCameraModel;

#define MAX_W 640
#define MAX_H 256

static const ZenlanoCameraModel models[] = {
    { 0x0501, "TH-640U", 640, 256, 12, 1, 0, 1, 0, 0x0100 },
    { 0x0502, "TH-512N", 512, 128, 14, 2, 0, 2, 0, 0x0100 },
};

typedef struct {
    const char* id; const char* name; int interfaceType; unsigned sn; const ZenlanoCameraModel* model;
    pthread_mutex_t lock; pthread_cond_t changed;
    int open, streaming;
    float exposure, fps;                        /* 微秒，帧/秒 */
    unsigned gain, trigger, binH, binV, left, top, width, height;  /* 窗口为未合并像素 */
    int average, hflip, vflip, agc;
    unsigned fidOn[8], fidTop[8], fidHeight[8];
    double nextTick;
    unsigned char* frame;                       /* 有效到下一次取帧、停止或关闭 */
} Device;

static unsigned char frames[2][MAX_W * 8 * MAX_H * 2];   /* 8 个 Fid 窗口可重叠 */

static Device devices[2] = {
    { "USB#0001", "Zenlano USB3 Camera", 1, 0x5A100001, &models[0], PTHREAD_MUTEX_INITIALIZER, PTHREAD_COND_INITIALIZER, .frame = frames[0] },
    { "NET#0002", "Zenlano GigE Camera", 2, 0x5A100002, &models[1], PTHREAD_MUTEX_INITIALIZER, PTHREAD_COND_INITIALIZER, .frame = frames[1] },
};

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

/* 句柄有效且相机已打开时加锁返回，否则返回 NULL */
static Device* lockOpen(void* h)
{
    Device* d = h;
    if (d != &devices[0] && d != &devices[1])
        return NULL;
    pthread_mutex_lock(&d->lock);
    if (d->open)
        return d;
    pthread_mutex_unlock(&d->lock);
    return NULL;
}

#define BEGIN Device* d = lockOpen(h); if (!d) return ERR_STATE;
#define END(r) do { int r_ = (r); pthread_mutex_unlock(&d->lock); return r_; } while (0)
#define GET(value) { BEGIN *out = (value); END(OK); }
#define SET(ok, field) { BEGIN if (!(ok)) END(ERR_PARAM); d->field = v; pthread_cond_broadcast(&d->changed); END(OK); }

/* 输出的传感器行：打开的 Fid 行窗口依序拼接，都关闭时为 ROI 窗口；返回行数 */
static unsigned rows(Device* d, unsigned* list)
{
    unsigned n = 0, any = 0;
    for (int i = 0; i < 8; i++)
        if (d->fidOn[i] && (any = 1))
            for (unsigned r = 0; r < d->fidHeight[i]; r++)
                list[n++] = d->fidTop[i] + r;
    if (!any)
        for (unsigned r = 0; r < d->height; r++)
            list[n++] = d->top + r;
    return n;
}

static void makeFrame(Device* d)
{
    unsigned list[8 * MAX_H], n = rows(d, list), w = d->width / d->binH, hgt = n / d->binV;
    unsigned max = (1u << d->model->PixelDepth) - 1;
    double scale = d->exposure / 1000.0 * d->gain / (d->average ? d->binH * d->binV : 1);
    for (unsigned r = 0; r < hgt; r++)
        for (unsigned c = 0; c < w; c++)
        {
            double sum = 0;
            for (unsigned i = 0; i < d->binV; i++)
                for (unsigned j = 0; j < d->binH; j++)
                    sum += list[r * d->binV + i] + d->left + c * d->binH + j;
            double v = sum * scale;
            unsigned p = v > max ? max : (unsigned)v;
            unsigned k = (d->vflip ? hgt - 1 - r : r) * w + (d->hflip ? w - 1 - c : c);
            d->frame[2 * k] = p & 0xFF;
            d->frame[2 * k + 1] = p >> 8;
        }
}

int ZenlanoCam_EnumCameras(ZenlanoCamDriver* list, int maxCount, int* count)
{
    if (!list || !count || maxCount < 0)
        return ERR_PARAM;
    int n = maxCount < 2 ? maxCount : 2;
    for (int i = 0; i < n; i++)
    {
        memset(&list[i], 0, sizeof list[i]);
        strcpy(list[i].DriverName, "CamTH");
        strcpy(list[i].DriverId, devices[i].id);
        strcpy(list[i].CameraName, devices[i].name);
        list[i].InterfaceType = devices[i].interfaceType;
        list[i].CameraType = devices[i].model->ModelId;
        list[i].SerialNumber = devices[i].sn;
        list[i].CamLogicVer = 0x0100;
    }
    *count = n;
    return OK;
}

int ZenlanoCam_Open(const char* driverId, void** handle)
{
    for (int i = 0; driverId && handle && i < 2; i++)
    {
        Device* d = &devices[i];
        if (strcmp(driverId, d->id) != 0)
            continue;
        pthread_mutex_lock(&d->lock);
        int busy = d->open;
        if (!busy)
        {
            d->open = 1; d->streaming = 0;
            d->exposure = 1000; d->fps = 50; d->gain = 1; d->trigger = 0; d->binH = d->binV = 1;
            d->average = d->hflip = d->vflip = d->agc = 0;
            d->left = d->top = 0; d->width = d->model->MaxWidth; d->height = d->model->MaxHeight;
            memset(d->fidOn, 0, sizeof d->fidOn);
            *handle = d;
        }
        pthread_mutex_unlock(&d->lock);
        return busy ? ERR_STATE : OK;
    }
    return ERR_PARAM;
}

int ZenlanoCam_Close(void* h)
{
    BEGIN
    d->open = d->streaming = 0;
    pthread_cond_broadcast(&d->changed);
    END(OK);
}

int ZenlanoCam_DriverStart(void* h)
{
    BEGIN
    d->streaming = 1;
    d->nextTick = now() + 1.0 / d->fps;
    pthread_cond_broadcast(&d->changed);
    END(OK);
}

int ZenlanoCam_DriverStop(void* h)
{
    BEGIN
    d->streaming = 0;
    pthread_cond_broadcast(&d->changed);
    END(OK);
}

/* 自由运行时等到下一个 1/fps 节拍出一帧；未采集、触发模式（无触发源）时到超时返回；关闭时立即返回 */
int ZenlanoCam_WaitForFrame(void* h, void** frameData, unsigned timeoutMs)
{
    BEGIN
    double deadline = now() + timeoutMs / 1000.0;
    for (;;)
    {
        if (!d->open)
            END(ERR_STATE);
        double t = now(), until = deadline;
        int running = d->streaming && d->trigger == 0;
        if (running && t >= d->nextTick)
        {
            makeFrame(d);
            d->nextTick = d->nextTick + 1.0 / d->fps > t ? d->nextTick + 1.0 / d->fps : t + 1.0 / d->fps;
            *frameData = d->frame;
            END(OK);
        }
        if (t >= deadline)
            END(ERR_TIMEOUT);
        if (running && d->nextTick < until)
            until = d->nextTick;
        struct timespec ts = { (time_t)until, (long)((until - (time_t)until) * 1e9) };
        pthread_cond_timedwait(&d->changed, &d->lock, &ts);
    }
}

int ZenlanoCam_GetCamSN(void* h, unsigned* out) GET(d->sn)
int ZenlanoCam_GetCamType(void* h, unsigned* out) GET(d->model->ModelId)
int ZenlanoCam_ReturnUSBType(void* h, int* out) GET(d->interfaceType == 1 ? 3 : 0)

int ZenlanoCam_GetCameraModel(unsigned modelId, const ZenlanoCameraModel** model)
{
    for (int i = 0; i < 2; i++)
        if (models[i].ModelId == modelId)
            return *model = &models[i], OK;
    return ERR_PARAM;
}

/* 帧率不超过 1e6/曝光（微秒） */
int ZenlanoCam_ReturnExposureInf(void* h, float* out) GET(d->exposure)
int ZenlanoCam_ReturnMinExposureInf(void* h, float* out) GET(10)
int ZenlanoCam_ReturnMaxExposureInf(void* h, float* out) GET(100000)
int ZenlanoCam_SendExposure(void* h, float v) SET(v >= 10 && v <= 100000 && v * d->fps <= 1.0001e6, exposure)
int ZenlanoCam_ReturnFps(void* h, float* out) GET(d->fps)
int ZenlanoCam_ReturnMinFps(void* h, float* out) GET(1)
int ZenlanoCam_ReturnMaxFps(void* h, float* out) GET(500)
int ZenlanoCam_SendFps(void* h, float v) SET(v >= 1 && v <= 500 && v * d->exposure <= 1.0001e6, fps)
int ZenlanoCam_ReturnGainInf(void* h, unsigned* out) GET(d->gain)
int ZenlanoCam_ReturnMinGainInf(void* h, unsigned* out) GET(1)
int ZenlanoCam_ReturnMaxGainInf(void* h, unsigned* out) GET(16)
int ZenlanoCam_SendGain(void* h, unsigned v) SET(v >= 1 && v <= 16, gain)

/* 报告未合并像素；行数为打开的 Fid 行窗口之和（top 为第一个打开的窗口），都关闭时为 ROI 窗口 */
int ZenlanoCam_ReturnRoiInf(void* h, unsigned* left, unsigned* top, unsigned* width, unsigned* height)
{
    BEGIN
    unsigned list[8 * MAX_H];
    *left = d->left; *width = d->width; *height = rows(d, list);
    *top = *height ? list[0] : d->top;
    END(OK);
}

int ZenlanoCam_SendRoi(void* h, unsigned l, unsigned t, unsigned w, unsigned hgt)
{
    BEGIN
    if (!w || !hgt || l + w > d->model->MaxWidth || t + hgt > d->model->MaxHeight)
        END(ERR_PARAM);
    d->left = l; d->top = t; d->width = w; d->height = hgt;
    END(OK);
}

int ZenlanoCam_SendHRoi(void* h, unsigned l, unsigned w)
{
    BEGIN
    if (!w || l + w > d->model->MaxWidth)
        END(ERR_PARAM);
    d->left = l; d->width = w;
    END(OK);
}

int ZenlanoCam_ReturnFidRoiInf(void* h, unsigned* out)
    GET(d->fidOn[0] | d->fidOn[1] | d->fidOn[2] | d->fidOn[3] | d->fidOn[4] | d->fidOn[5] | d->fidOn[6] | d->fidOn[7])

static int sendFid(void* h, int i, unsigned char enable, unsigned top, unsigned height)
{
    BEGIN
    if (enable && (!height || top + height > d->model->MaxHeight))
        END(ERR_PARAM);
    d->fidOn[i] = enable != 0; d->fidTop[i] = top; d->fidHeight[i] = height;
    END(OK);
}

static int returnFid(void* h, int i, unsigned* enable, unsigned* top, unsigned* height)
{
    BEGIN
    *enable = d->fidOn[i]; *top = d->fidTop[i]; *height = d->fidHeight[i];
    END(OK);
}

#define FID(i) \
    int ZenlanoCam_SendFid##i##VRoi(void* h, unsigned char e, unsigned t, unsigned n) { return sendFid(h, i, e, t, n); } \
    int ZenlanoCam_ReturnFid##i##VRoiInf(void* h, unsigned* e, unsigned* t, unsigned* n) { return returnFid(h, i, e, t, n); }
FID(0) FID(1) FID(2) FID(3) FID(4) FID(5) FID(6) FID(7)

int ZenlanoCam_ReturnBinningHSizeInf(void* h, unsigned* out) GET(d->binH)
int ZenlanoCam_SendBinningHSize(void* h, unsigned v) SET(v == 1 || v == 2 || v == 4, binH)
int ZenlanoCam_ReturnBinningVSizeInf(void* h, unsigned* out) GET(d->binV)
int ZenlanoCam_SendBinningVSize(void* h, unsigned v) SET(v == 1 || v == 2 || v == 4, binV)
int ZenlanoCam_ReturnBinningModeInf(void* h, int* out) GET(d->average)
int ZenlanoCam_SendBinningMode(void* h, unsigned char v) SET(v <= 1, average)
/* 0 自由运行，1 单帧触发，2 外触发 */
int ZenlanoCam_ReturnTriggerModeInf(void* h, unsigned* out) GET(d->trigger)
int ZenlanoCam_SendTriggerMode(void* h, unsigned v) SET(v <= 2, trigger)
int ZenlanoCam_ReturnHFlipInf(void* h, int* out) GET(d->hflip)
int ZenlanoCam_SendHFlip(void* h, unsigned char v) SET(v <= 1, hflip)
int ZenlanoCam_ReturnVFlipInf(void* h, int* out) GET(d->vflip)
int ZenlanoCam_SendVFlip(void* h, unsigned char v) SET(v <= 1, vflip)
int ZenlanoCam_ReturnAgcInf(void* h, int* out) GET(d->agc)
int ZenlanoCam_SendAgc(void* h, unsigned char v) SET(v <= 1, agc)
