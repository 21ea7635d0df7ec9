// fliravi.cpp: a stand-in replacement for the native FLIR AVI reader "fliravi.dll" that
// 001_PelroNex/src/FlirAvi.cs calls through [DllImport("fliravi.dll")] (Mono loads this as
// libfliravi.so). Own code, written from the C# caller only; the file is read with OpenCV's
// VideoCapture. A frame is delivered as 24 bpp BGR, top-down, rows padded to a multiple of 4 bytes
// (the layout of a Format24bppRgb bitmap), frame numbers are 1-based, time is in seconds from the
// start and Duration in milliseconds. Each handle has its own capture, so two handles may read one
// file from two threads.
#include <opencv2/core.hpp>
#include <opencv2/imgproc.hpp>
#include <opencv2/videoio.hpp>

#include <algorithm>
#include <cmath>
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <mutex>
#include <string>
#include <unistd.h>

#define EXPORT extern "C" __attribute__((visibility("default")))

namespace {

struct Avi {
    cv::VideoCapture cap;
    std::mutex mutex;
    std::string error;
    int width = 0, height = 0, stride = 0, count = 0, next = 0;  // next: 0-based frame the capture reads next
    double fps = 0;
};

// Reads the frame at the capture's position into buf (stride-padded BGR).
bool readInto(Avi& a, uint8_t* buf)
{
    cv::Mat frame, bgr;
    if (!a.cap.read(frame) || frame.empty()) { a.error = "cannot read frame " + std::to_string(a.next + 1); return false; }
    ++a.next;
    if (frame.channels() == 1) cv::cvtColor(frame, bgr, cv::COLOR_GRAY2BGR);
    else if (frame.channels() == 4) cv::cvtColor(frame, bgr, cv::COLOR_BGRA2BGR);
    else bgr = frame;
    if (bgr.cols != a.width || bgr.rows != a.height) cv::resize(bgr, bgr, cv::Size(a.width, a.height));
    for (int y = 0; y < a.height; ++y) {
        std::memcpy(buf + (size_t)y * a.stride, bgr.ptr(y), (size_t)a.width * 3);
        std::memset(buf + (size_t)y * a.stride + a.width * 3, 0, a.stride - a.width * 3);
    }
    return true;
}

}  // namespace

EXPORT void fliravi_RegisterAll() {}

EXPORT void* fliravi_CreateObject() { return new Avi(); }

EXPORT bool fliravi_Open(void* h, const char* path)
{
    Avi& a = *static_cast<Avi*>(h);
    std::lock_guard<std::mutex> lock(a.mutex);
    a.cap.release();
    if (access(path, R_OK) != 0 || (!a.cap.open(path, cv::CAP_FFMPEG) && !a.cap.open(path, cv::CAP_ANY))) { a.error = std::string("cannot open ") + path; return false; }
    a.width = (int)a.cap.get(cv::CAP_PROP_FRAME_WIDTH);
    a.height = (int)a.cap.get(cv::CAP_PROP_FRAME_HEIGHT);
    a.count = (int)a.cap.get(cv::CAP_PROP_FRAME_COUNT);
    a.fps = a.cap.get(cv::CAP_PROP_FPS);
    a.stride = (a.width * 3 + 3) & ~3;
    a.next = 0;
    if (a.width <= 0 || a.height <= 0 || a.count <= 0) {
        a.cap.release();
        a.error = std::string("no video frames in ") + path;
        return false;
    }
    return true;
}

EXPORT void fliravi_Close(void* h)
{
    Avi& a = *static_cast<Avi*>(h);
    std::lock_guard<std::mutex> lock(a.mutex);
    a.cap.release();
    a.count = 0;
}

EXPORT void fliravi_DestroyObject(void* h) { delete static_cast<Avi*>(h); }

// Returned to a C# string: the marshaler frees it (free/g_free), so it is malloc'ed here.
EXPORT char* fliravi_LastError(void* h)
{
    if (!h) return strdup("invalid handle");
    Avi& a = *static_cast<Avi*>(h);
    std::lock_guard<std::mutex> lock(a.mutex);
    return strdup(a.error.c_str());
}

EXPORT void fliravi_FrameSize(void* h, int32_t* width, int32_t* height, int32_t* nbytes)
{
    Avi& a = *static_cast<Avi*>(h);
    *width = a.width;
    *height = a.height;
    *nbytes = a.stride * a.height;
}

EXPORT void* fliravi_AllocateFrame(void* h)
{
    Avi& a = *static_cast<Avi*>(h);
    return std::calloc((size_t)std::max(1, a.stride * a.height), 1);
}

EXPORT void fliravi_FreeAllocatedFrame(void*, void* mem) { std::free(mem); }

EXPORT int32_t fliravi_NumberOfFrames(void* h) { return static_cast<Avi*>(h)->count; }

EXPORT double fliravi_FrameRate(void* h) { return static_cast<Avi*>(h)->fps; }

EXPORT int64_t fliravi_Duration(void* h)
{
    Avi& a = *static_cast<Avi*>(h);
    return a.fps > 0 ? (int64_t)std::llround(a.count * 1000.0 / a.fps) : 0;
}

// Frame n (1-based) into buf; time = (n - 1) / fps seconds.
EXPORT bool fliravi_GetFrame(void* h, int32_t n, void* buf, double* time)
{
    Avi& a = *static_cast<Avi*>(h);
    std::lock_guard<std::mutex> lock(a.mutex);
    if (n < 1 || n > a.count) { a.error = "frame " + std::to_string(n) + " out of range 1.." + std::to_string(a.count); return false; }
    if (n - 1 != a.next) {
        a.cap.set(cv::CAP_PROP_POS_FRAMES, n - 1);
        a.next = n - 1;
    }
    if (!readInto(a, static_cast<uint8_t*>(buf))) return false;
    *time = a.fps > 0 ? (n - 1) / a.fps : 0;
    return true;
}

// The frame after the last one read; frameNumber is its 1-based number.
EXPORT bool fliravi_GetNextFrame(void* h, void* buf, double* time, int32_t* frameNumber)
{
    Avi& a = *static_cast<Avi*>(h);
    std::lock_guard<std::mutex> lock(a.mutex);
    if (a.next >= a.count) { a.error = "end of video"; return false; }
    int n = a.next + 1;
    if (!readInto(a, static_cast<uint8_t*>(buf))) return false;
    *frameNumber = n;
    *time = a.fps > 0 ? (n - 1) / a.fps : 0;
    return true;
}
