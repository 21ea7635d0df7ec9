// mocalib.cpp: a stand-in replacement for the native photogrammetry library "mocalib.dll"
// that 001_PelroNex/src/Photogrammetry/Mocalib.cs calls through [DllImport("mocalib.dll")]
// (Mono loads this as libmocalib.so). Own code, written from the C# callers only: the exports,
// parameter lists and struct layouts follow the DllImport lines; the work is done with OpenCV and
// a small Levenberg-Marquardt where OpenCV has no routine. AI_Init/AI_Detect stand in for an
// object-detection model that cannot be had: they report the bright regions of the image.
#include <opencv2/calib3d.hpp>
#include <opencv2/core.hpp>
#include <opencv2/imgproc.hpp>

#include <algorithm>
#include <cmath>
#include <cstdint>
#include <functional>
#include <mutex>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))

// Layouts of the C# structs (LayoutKind.Sequential, all doubles unless noted).
struct InteriorOpenCV { double fx, fy, cx, cy, k1, k2, p1, p2, k3; };
struct ExteriorOpenCV { double rx, ry, rz, tx, ty, tz; };  // also RelativeOpenCV: x_cam = R(r)·X + t
struct Exterior { double omega, phi, kappa, Xo, Yo, Zo; };  // degrees; also PhExterior, Absolute
struct ChessImage { int width, height, patternWidth, patternHeight; double fieldSize; };

namespace {

typedef std::vector<double> Vec;

cv::Matx33d camMat(const InteriorOpenCV& io) { return {io.fx, 0, io.cx, 0, io.fy, io.cy, 0, 0, 1}; }
cv::Mat distCoeffs(const InteriorOpenCV& io) { return (cv::Mat_<double>(1, 5) << io.k1, io.k2, io.p1, io.p2, io.k3); }
void setInterior(InteriorOpenCV& io, const cv::Mat& K, const cv::Mat& D)
{
    cv::Mat d = cv::Mat::zeros(1, 5, CV_64F);
    D.reshape(1, 1).colRange(0, std::min(5, (int)D.total())).copyTo(d.colRange(0, std::min(5, (int)D.total())));
    io = {K.at<double>(0, 0), K.at<double>(1, 1), K.at<double>(0, 2), K.at<double>(1, 2),
          d.at<double>(0), d.at<double>(1), d.at<double>(2), d.at<double>(3), d.at<double>(4)};
}
// Pixels to undistorted normalised coordinates (iterated to convergence, not OpenCV's default 5 steps).
std::vector<cv::Point2d> normalise(const InteriorOpenCV& io, const std::vector<cv::Point2d>& px)
{
    std::vector<cv::Point2d> out;
    cv::undistortPoints(px, out, camMat(io), distCoeffs(io), cv::noArray(), cv::noArray(),
                        cv::TermCriteria(cv::TermCriteria::COUNT + cv::TermCriteria::EPS, 100, 1e-12));
    return out;
}
cv::Matx33d rodrigues(const cv::Vec3d& r) { cv::Matx33d R; cv::Rodrigues(r, R); return R; }
cv::Vec3d rodrigues(const cv::Matx33d& R) { cv::Vec3d r; cv::Rodrigues(R, r); return r; }

// Exterior.RMatrix of Mocolib.cs: photogrammetric omega-phi-kappa rotation (radians here).
cv::Matx33d rPhi(double o, double p, double k)
{
    double so = std::sin(o), co = std::cos(o), sp = std::sin(p), cp = std::cos(p), sk = std::sin(k), ck = std::cos(k);
    return {ck * cp, ck * sp * so + sk * co, -ck * sp * co + sk * so,
            -sk * cp, -sk * sp * so + ck * co, sk * sp * co + ck * so,
            sp, -cp * so, co * cp};
}
const double DEG = CV_PI / 180.0;

// Exterior.ToExteriorOpenCV: R = PhiToEcv.RMatrix·RMatrix with PhiToEcv = diag(-1, 1, -1), t = -R·X0.
void toOpenCV(const Exterior& e, cv::Matx33d& R, cv::Vec3d& t)
{
    R = cv::Matx33d(-1, 0, 0, 0, 1, 0, 0, 0, -1) * rPhi(e.omega * DEG, e.phi * DEG, e.kappa * DEG);
    t = -(R * cv::Vec3d(e.Xo, e.Yo, e.Zo));
}

// One pinhole camera with OpenCV's 5-term distortion; the same model as cv::projectPoints.
struct Cam {
    InteriorOpenCV io;
    cv::Matx33d R;
    cv::Vec3d t;
    cv::Vec3d centre() const { return -(R.t() * t); }
};
Cam cam(const InteriorOpenCV& io, const ExteriorOpenCV& e) { return {io, rodrigues(cv::Vec3d(e.rx, e.ry, e.rz)), {e.tx, e.ty, e.tz}}; }
Cam cam(const InteriorOpenCV& io, const Exterior& e) { Cam c{io, {}, {}}; toOpenCV(e, c.R, c.t); return c; }

// Camera-frame point to pixel; false when the point is not in front of the camera.
bool projectCam(const InteriorOpenCV& io, const cv::Vec3d& x, cv::Point2d& uv)
{
    double a = x[0] / x[2], b = x[1] / x[2], r2 = a * a + b * b;
    double rad = 1 + r2 * (io.k1 + r2 * (io.k2 + r2 * io.k3));
    double xd = a * rad + 2 * io.p1 * a * b + io.p2 * (r2 + 2 * a * a);
    double yd = b * rad + io.p1 * (r2 + 2 * b * b) + 2 * io.p2 * a * b;
    uv = {io.fx * xd + io.cx, io.fy * yd + io.cy};
    return x[2] > 0;
}
bool project(const Cam& c, const cv::Vec3d& X, cv::Point2d& uv) { return projectCam(c.io, c.R * X + c.t, uv); }

// Levenberg-Marquardt on f(p) -> residuals, Jacobian by central differences with the given steps.
// On return N = JᵀJ at p and ssq = sum of squared residuals. False when it did not converge or f
// reported an invalid parameter vector (a point behind a camera) at the start.
bool levmar(const std::function<bool(const Vec&, Vec&)>& f, Vec& p, const Vec& step, cv::Mat& N, double& ssq)
{
    const int m = (int)p.size();
    Vec r, r1, r2;
    if (!f(p, r)) return false;
    auto sq = [](const Vec& v) { double s = 0; for (double x : v) s += x * x; return s; };
    cv::Mat J((int)r.size(), m, CV_64F);
    auto jacobian = [&]() {
        for (int j = 0; j < m; ++j) {
            Vec q = p;
            q[j] = p[j] + step[j]; bool ok = f(q, r1);
            q[j] = p[j] - step[j]; ok = f(q, r2) && ok;
            for (size_t i = 0; i < r.size(); ++i) J.at<double>((int)i, j) = ok ? (r1[i] - r2[i]) / (2 * step[j]) : 0;
        }
        N = J.t() * J;
    };
    ssq = sq(r);
    double lambda = 1e-3;
    bool converged = false;
    for (int it = 0; it < 200 && !converged; ++it) {
        jacobian();
        cv::Mat g = J.t() * cv::Mat(r);
        for (;;) {
            cv::Mat A = N.clone(), dp;
            for (int j = 0; j < m; ++j) A.at<double>(j, j) += lambda * std::max(N.at<double>(j, j), 1e-12);
            Vec q = p;
            bool small = true, solved = cv::solve(A, -g, dp, cv::DECOMP_CHOLESKY);
            for (int j = 0; solved && j < m; ++j) { q[j] += dp.at<double>(j); small = small && std::fabs(dp.at<double>(j)) < 1e-4 * step[j]; }
            if (solved && f(q, r1) && sq(r1) <= ssq) {
                double prev = ssq;
                p = q; r = r1; ssq = sq(r);
                lambda = std::max(lambda * 0.1, 1e-12);
                converged = small || prev - ssq <= 1e-14 * prev + 1e-30;
                break;
            }
            lambda *= 10;
            if (lambda > 1e10) { converged = true; break; }  // no descent left: at the minimum
        }
    }
    jacobian();
    return converged;
}

// Least-squares point from n >= 2 rays, starting at X (in place). N, ssq as in levmar.
bool refinePoint(const std::vector<Cam>& cams, const std::vector<cv::Point2d>& obs, cv::Vec3d& X, cv::Mat& N, double& ssq)
{
    cv::Vec3d shift(0, 0, 0);  // work near the cameras so that the difference steps fit the scale
    for (auto& c : cams) shift += c.centre() * (1.0 / cams.size());
    double scale = 0;
    for (auto& c : cams) scale += cv::norm(X - c.centre()) / cams.size();
    double h = 1e-6 * std::max(scale, 1e-6);
    Vec p{X[0] - shift[0], X[1] - shift[1], X[2] - shift[2]};
    auto f = [&](const Vec& q, Vec& r) {
        r.resize(2 * cams.size());
        bool ok = true;
        for (size_t i = 0; i < cams.size(); ++i) {
            cv::Point2d uv;
            ok = project(cams[i], cv::Vec3d(q[0], q[1], q[2]) + shift, uv) && ok;
            r[2 * i] = uv.x - obs[i].x;
            r[2 * i + 1] = uv.y - obs[i].y;
        }
        return ok;
    };
    bool ok = levmar(f, p, {h, h, h}, N, ssq);
    X = cv::Vec3d(p[0], p[1], p[2]) + shift;
    for (auto& c : cams) ok = ok && (c.R * X + c.t)[2] > 0;
    return ok;
}

// Linear (DLT) point from n >= 2 rays: undistorted normalised coordinates and P = [R|t].
// Works relative to the mean camera centre, so large world coordinates keep their precision.
cv::Vec3d linearPoint(const std::vector<Cam>& cams, const std::vector<cv::Point2d>& obs)
{
    cv::Vec3d shift(0, 0, 0);
    for (auto& c : cams) shift += c.centre() * (1.0 / cams.size());
    cv::Mat A((int)cams.size() * 2, 4, CV_64F);
    for (size_t i = 0; i < cams.size(); ++i) {
        std::vector<cv::Point2d> nrm = normalise(cams[i].io, {obs[i]});
        cv::Vec3d t = cams[i].t + cams[i].R * shift;
        for (int k = 0; k < 4; ++k) {
            double p0 = k < 3 ? cams[i].R(0, k) : t[0], p1 = k < 3 ? cams[i].R(1, k) : t[1], p2 = k < 3 ? cams[i].R(2, k) : t[2];
            A.at<double>(2 * (int)i, k) = nrm[0].x * p2 - p0;
            A.at<double>(2 * (int)i + 1, k) = nrm[0].y * p2 - p1;
        }
    }
    cv::Mat X;
    cv::SVD::solveZ(A, X);
    double w = X.at<double>(3);
    return cv::Vec3d(X.at<double>(0), X.at<double>(1), X.at<double>(2)) * (1.0 / w) + shift;
}

cv::Mat grayFromBgrx(const uint8_t* img, int w, int h)
{
    cv::Mat g;
    cv::cvtColor(cv::Mat(h, w, CV_8UC4, const_cast<uint8_t*>(img)), g, cv::COLOR_BGRA2GRAY);
    return g;
}

typedef std::vector<std::vector<cv::Point3f>> ObjPts;
typedef std::vector<std::vector<cv::Point2f>> ImgPts;

// Flattened per-image arrays (image after image) to OpenCV's nested vectors.
void unflatten(int nImg, const int* ppi, const double* x, const double* y, ImgPts& img)
{
    img.assign(nImg, {});
    for (int i = 0, k = 0; i < nImg; ++i)
        for (int j = 0; j < ppi[i]; ++j, ++k) img[i].emplace_back((float)x[k], (float)y[k]);
}
void unflatten(int nImg, const int* ppi, const double* x, const double* y, const double* z, ObjPts& obj)
{
    obj.assign(nImg, {});
    for (int i = 0, k = 0; i < nImg; ++i)
        for (int j = 0; j < ppi[i]; ++j, ++k) obj[i].emplace_back((float)x[k], (float)y[k], (float)z[k]);
}

// Projects object points of one view into the flattened x, y arrays from offset k.
void projectInto(const std::vector<cv::Point3f>& obj, const Cam& c, double* x, double* y, int k)
{
    for (auto& P : obj) {
        cv::Point2d uv;
        project(c, cv::Vec3d(P.x, P.y, P.z), uv);
        x[k] = uv.x; y[k] = uv.y; ++k;
    }
}

double stereoRing(bool fixedInterior, int w, int h, int nImg, const int* ppi, double* lxi, double* lyi, double* rxi, double* ryi,
                  const double* xo, const double* yo, const double* zo, InteriorOpenCV* lio, InteriorOpenCV* rio, ExteriorOpenCV* ro)
{
    try {
        ObjPts obj;
        ImgPts li, ri;
        unflatten(nImg, ppi, xo, yo, zo, obj);
        unflatten(nImg, ppi, lxi, lyi, li);
        unflatten(nImg, ppi, rxi, ryi, ri);
        cv::Mat K1(camMat(*lio)), D1 = distCoeffs(*lio), K2(camMat(*rio)), D2 = distCoeffs(*rio), R, T, E, F;
        std::vector<cv::Mat> rv, tv;
        if (lio->fx <= 0) cv::calibrateCamera(obj, li, cv::Size(w, h), K1, D1, rv, tv);  // no interior given yet
        if (rio->fx <= 0) cv::calibrateCamera(obj, ri, cv::Size(w, h), K2, D2, rv, tv);
        double rms = cv::stereoCalibrate(obj, li, ri, K1, D1, K2, D2, cv::Size(w, h), R, T, E, F,
                                         fixedInterior ? cv::CALIB_FIX_INTRINSIC : cv::CALIB_USE_INTRINSIC_GUESS,
                                         cv::TermCriteria(cv::TermCriteria::COUNT + cv::TermCriteria::EPS, 100, 1e-10));
        setInterior(*lio, K1, D1);
        setInterior(*rio, K2, D2);
        cv::Vec3d r = rodrigues(cv::Matx33d(R)), t(T.at<double>(0), T.at<double>(1), T.at<double>(2));
        *ro = {r[0], r[1], r[2], t[0], t[1], t[2]};
        // Reprojected corners: per view, the board pose that fits both images with the ring fixed.
        for (int i = 0, k = 0; i < nImg; k += ppi[i], ++i) {
            cv::Vec3d rv0, tv0;
            cv::solvePnP(obj[i], li[i], K1, D1, rv0, tv0);
            Vec p{rv0[0], rv0[1], rv0[2], tv0[0], tv0[1], tv0[2]};
            auto poses = [&](const Vec& q, Cam& cl, Cam& cr) {
                cl = {*lio, rodrigues(cv::Vec3d(q[0], q[1], q[2])), {q[3], q[4], q[5]}};
                cr = {*rio, cv::Matx33d(R) * cl.R, cv::Matx33d(R) * cl.t + t};
            };
            auto f = [&](const Vec& q, Vec& res) {
                Cam cl, cr;
                poses(q, cl, cr);
                res.clear();
                for (size_t j = 0; j < obj[i].size(); ++j) {
                    cv::Point2d a, b;
                    cv::Vec3d X(obj[i][j].x, obj[i][j].y, obj[i][j].z);
                    project(cl, X, a); project(cr, X, b);
                    res.insert(res.end(), {a.x - li[i][j].x, a.y - li[i][j].y, b.x - ri[i][j].x, b.y - ri[i][j].y});
                }
                return true;
            };
            double ht = 1e-6 * std::max(cv::norm(tv0), 1e-6), ssq;
            cv::Mat N;
            levmar(f, p, {1e-7, 1e-7, 1e-7, ht, ht, ht}, N, ssq);
            Cam cl, cr;
            poses(p, cl, cr);
            projectInto(obj[i], cl, lxi, lyi, k);
            projectInto(obj[i], cr, rxi, ryi, k);
        }
        return rms;
    } catch (const cv::Exception&) {
        return -1;
    }
}

// Template (gray) search: best TM_CCOEFF_NORMED position of the template centre within sw x sh
// around (x, y); false when the template is flat, the window is empty or the score is below 0.5.
bool searchTemplate(const cv::Mat& tmpl, const cv::Mat& img, int sw, int sh, int& x, int& y)
{
    cv::Scalar mean, sd;
    cv::meanStdDev(tmpl, mean, sd);
    if (sd[0] < 1e-6) return false;
    int tw = tmpl.cols, th = tmpl.rows;
    cv::Rect roi = cv::Rect(x - sw / 2 - tw / 2, y - sh / 2 - th / 2, sw + tw, sh + th) & cv::Rect(0, 0, img.cols, img.rows);
    if (roi.width < tw || roi.height < th) return false;
    cv::Mat res;
    cv::matchTemplate(img(roi), tmpl, res, cv::TM_CCOEFF_NORMED);
    double best;
    cv::Point loc;
    cv::minMaxLoc(res, nullptr, &best, nullptr, &loc);
    if (!(best >= 0.5)) return false;
    x = roi.x + loc.x + tw / 2;
    y = roi.y + loc.y + th / 2;
    return true;
}

// The image pair kept by mocalib_MatchPointInit.
struct MatchPair {
    cv::Mat left, right;
    InteriorOpenCV lio{}, rio{};
    cv::Matx33d R = cv::Matx33d::eye();
    cv::Vec3d t;
} g_pair;
std::mutex g_pairMutex;

// Finds (x, y) of src in dst along its epipolar curve: the src ray's points at inverse depth
// rho >= 0 lie, in dst camera coordinates, on R·d + rho·t (d the undistorted ray), projected with
// dst's distortion. A window around the point (21 x 21, larger if that is flat) is compared by
// normalised cross-correlation; the best sample is refined to a sub-pixel 2-D correlation peak.
bool matchAlongEpipolar(const cv::Mat& src, const cv::Mat& dst, const InteriorOpenCV& sio, const InteriorOpenCV& dio,
                        const cv::Matx33d& R, const cv::Vec3d& t, double x, double y, double& ox, double& oy)
{
    const double minScore = 0.7;
    int cx = (int)std::lround(x), cy = (int)std::lround(y), r = 0, n = 0;
    cv::Mat T;
    double tnorm = 0;
    for (int half : {10, 20, 40}) {  // the smallest window (21, 41, 81 px) with some texture
        n = (2 * half + 1) * (2 * half + 1);
        if (src.empty() || cx < half || cy < half || cx + half >= src.cols || cy + half >= src.rows) break;
        src(cv::Rect(cx - half, cy - half, 2 * half + 1, 2 * half + 1)).convertTo(T, CV_64F);
        T -= cv::mean(T)[0];
        tnorm = cv::norm(T);
        if (tnorm >= 2.0 * std::sqrt((double)n)) { r = half; break; }  // std dev >= 2 grey levels
    }
    if (r == 0) return false;
    auto ncc = [&](int u, int v) {
        if (u < r || v < r || u + r >= dst.cols || v + r >= dst.rows) return -2.0;
        double s = 0, s1 = 0, s2 = 0;
        for (int j = -r; j <= r; ++j) {
            const uint8_t* row = dst.ptr<uint8_t>(v + j) + u - r;
            const double* tr = T.ptr<double>(j + r);
            for (int i = 0; i <= 2 * r; ++i) { s += tr[i] * row[i]; s1 += row[i]; s2 += (double)row[i] * row[i]; }
        }
        double var = s2 - s1 * s1 / n;
        return var > 1e-9 ? s / (tnorm * std::sqrt(var)) : -2.0;
    };
    std::vector<cv::Point2d> nrm = normalise(sio, {{x, y}});
    cv::Vec3d d = R * cv::Vec3d(nrm[0].x, nrm[0].y, 1);
    double tn = cv::norm(t), f = std::max(dio.fx, dio.fy);
    if (tn <= 0 || f <= 0) return false;
    double drho = 0.5 / (f * tn);  // about half a pixel of disparity per step
    double best = -2;
    cv::Point bp, last(-1, -1);
    for (double rho = 0; rho * tn <= 10; rho += drho) {  // down to a tenth of the baseline
        cv::Point2d uv;
        if (!projectCam(dio, d + rho * t, uv)) continue;  // behind the other camera
        cv::Point p((int)std::lround(uv.x), (int)std::lround(uv.y));
        if (p == last) continue;
        last = p;
        double s = ncc(p.x, p.y);
        if (s > best) { best = s; bp = p; }
    }
    if (best < minScore) return false;
    for (int k = 0; k < 5; ++k) {  // climb to the 2-D peak next to the curve
        cv::Point nb = bp;
        double nbest = best;
        for (int j = -1; j <= 1; ++j)
            for (int i = -1; i <= 1; ++i) {
                double s = ncc(bp.x + i, bp.y + j);
                if (s > nbest) { nbest = s; nb = bp + cv::Point(i, j); }
            }
        if (nb == bp) break;
        bp = nb; best = nbest;
    }
    auto sub = [](double a, double b, double c) {
        double den = a - 2 * b + c;
        return (a < -1 || c < -1 || den >= 0) ? 0.0 : std::max(-0.5, std::min(0.5, 0.5 * (a - c) / den));
    };
    // the window was cut at the rounded point: carry its sub-pixel offset over
    ox = bp.x + sub(ncc(bp.x - 1, bp.y), best, ncc(bp.x + 1, bp.y)) + (x - cx);
    oy = bp.y + sub(ncc(bp.x, bp.y - 1), best, ncc(bp.x, bp.y + 1)) + (y - cy);
    return true;
}

void triangulateTwo(const Cam& l, const Cam& r, int n, const double* xl, const double* yl, const double* xr, const double* yr,
                    double* xo, double* yo, double* zo, double* rpjerr)
{
    if (n <= 0) return;
    std::vector<cv::Point2d> pl, pr;
    for (int i = 0; i < n; ++i) { pl.emplace_back(xl[i], yl[i]); pr.emplace_back(xr[i], yr[i]); }
    std::vector<cv::Point2d> nl = normalise(l.io, pl), nr = normalise(r.io, pr);
    cv::Vec3d shift = 0.5 * (l.centre() + r.centre()), tl = l.t + l.R * shift, tr = r.t + r.R * shift;  // precision
    cv::Matx34d P1, P2;
    for (int a = 0; a < 3; ++a)
        for (int b = 0; b < 4; ++b) { P1(a, b) = b < 3 ? l.R(a, b) : tl[a]; P2(a, b) = b < 3 ? r.R(a, b) : tr[a]; }
    cv::Mat X4;
    cv::triangulatePoints(P1, P2, nl, nr, X4);
    X4.convertTo(X4, CV_64F);
    std::vector<Cam> cams{l, r};
    for (int i = 0; i < n; ++i) {
        double w = X4.at<double>(3, i);
        cv::Vec3d X = cv::Vec3d(X4.at<double>(0, i) / w, X4.at<double>(1, i) / w, X4.at<double>(2, i) / w) + shift, Xr = X;
        cv::Mat N;
        double ssq;
        if (refinePoint(cams, {pl[i], pr[i]}, Xr, N, ssq)) X = Xr;  // minimise the pixel error with distortion
        cv::Point2d a, b;
        project(l, X, a);
        project(r, X, b);
        double e2 = std::pow(cv::norm(a - pl[i]), 2) + std::pow(cv::norm(b - pr[i]), 2);
        xo[i] = X[0]; yo[i] = X[1]; zo[i] = X[2];
        if (rpjerr) rpjerr[i] = std::sqrt(e2 / 2);
    }
}

}  // namespace

EXPORT bool mocalib_FindChessboardCorners(const ChessImage* ci, const uint8_t* img, double* xi, double* yi, double* xo, double* yo, double* zo)
{
    const int W = ci->patternWidth, H = ci->patternHeight;
    if (W < 2 || H < 2 || ci->width <= 0 || ci->height <= 0) return false;
    cv::Mat gray = grayFromBgrx(img, ci->width, ci->height);
    std::vector<cv::Point2f> c;
    if (!cv::findChessboardCorners(gray, cv::Size(W, H), c, cv::CALIB_CB_ADAPTIVE_THRESH | cv::CALIB_CB_NORMALIZE_IMAGE)) return false;
    double spacing = 1e9;
    for (int r = 0; r < H; ++r)
        for (int k = 0; k < W; ++k) {
            if (k + 1 < W) spacing = std::min(spacing, (double)cv::norm(c[r * W + k] - c[r * W + k + 1]));
            if (r + 1 < H) spacing = std::min(spacing, (double)cv::norm(c[r * W + k] - c[(r + 1) * W + k]));
        }
    int win = std::max(2, std::min(11, (int)(spacing * 0.4)));
    cv::cornerSubPix(gray, c, cv::Size(win, win), cv::Size(-1, -1),
                     cv::TermCriteria(cv::TermCriteria::EPS + cv::TermCriteria::COUNT, 50, 0.001));
    // Fixed order whatever way OpenCV walked the board: corner 0 is the grid corner nearest the
    // image's top left (least x + y), rows run rightwards rather than downwards (square boards).
    auto idx = [&](int k, int r, int col) {
        if (k & 1) r = H - 1 - r;
        if (k & 2) col = W - 1 - col;
        if (k & 4) std::swap(r, col);
        return r * W + col;
    };
    int best = 0;
    for (int k = 1; k < (W == H ? 8 : 4); ++k) {
        cv::Point2f a = c[idx(k, 0, 0)], b = c[idx(best, 0, 0)];
        float ux = c[idx(k, 0, W - 1)].x - a.x, bx = c[idx(best, 0, W - 1)].x - b.x;
        if (a.x + a.y < b.x + b.y || (a == b && ux > bx)) best = k;
    }
    for (int r = 0, i = 0; r < H; ++r)
        for (int col = 0; col < W; ++col, ++i) {
            cv::Point2f p = c[idx(best, r, col)];
            xi[i] = p.x; yi[i] = p.y;
            xo[i] = col * ci->fieldSize; yo[i] = r * ci->fieldSize; zo[i] = 0;
        }
    return true;
}

EXPORT double mocalib_CalibrateCamera(int w, int h, int nImg, const int* ppi, double* xi, double* yi, const double* xo,
                                      const double* yo, const double* zo, InteriorOpenCV* io)
{
    try {
        ObjPts obj;
        ImgPts img;
        unflatten(nImg, ppi, xo, yo, zo, obj);
        unflatten(nImg, ppi, xi, yi, img);
        bool planar = true;
        for (auto& v : obj) for (auto& p : v) planar = planar && p.z == 0;
        cv::Mat K(camMat(*io)), D = distCoeffs(*io);
        std::vector<cv::Mat> rv, tv;
        // A non-planar target needs the caller's interior as the starting guess (Mocalib.cs).
        double rms = cv::calibrateCamera(obj, img, cv::Size(w, h), K, D, rv, tv, planar ? 0 : cv::CALIB_USE_INTRINSIC_GUESS);
        setInterior(*io, K, D);
        for (int i = 0, k = 0; i < nImg; k += ppi[i], ++i) {
            cv::Vec3d r(rv[i]), t(tv[i]);
            projectInto(obj[i], Cam{*io, rodrigues(r), t}, xi, yi, k);
        }
        return rms;
    } catch (const cv::Exception&) {
        return -1;
    }
}

EXPORT double mocalib_CalibrateStereoRing(int w, int h, int nImg, const int* ppi, double* lxi, double* lyi, double* rxi, double* ryi,
                                          const double* xo, const double* yo, const double* zo, InteriorOpenCV* lio, InteriorOpenCV* rio,
                                          ExteriorOpenCV* ro)
{
    return stereoRing(true, w, h, nImg, ppi, lxi, lyi, rxi, ryi, xo, yo, zo, lio, rio, ro);
}

EXPORT double mocalib_CalibrateStereoRing2(int w, int h, int nImg, const int* ppi, double* lxi, double* lyi, double* rxi, double* ryi,
                                           const double* xo, const double* yo, const double* zo, InteriorOpenCV* lio, InteriorOpenCV* rio,
                                           ExteriorOpenCV* ro)
{
    return stereoRing(false, w, h, nImg, ppi, lxi, lyi, rxi, ryi, xo, yo, zo, lio, rio, ro);
}

// Exterior orientation by solvePnP; returns the RMS pixel error (-1 on failure), residuals are
// projected minus observed.
EXPORT double mocalib_CameraExterior(int n, const double* xi, const double* yi, const double* xo, const double* yo, const double* zo,
                                     const InteriorOpenCV* io, ExteriorOpenCV* eo, double* rx, double* ry)
{
    if (n < 4) return -1;
    try {
        cv::Point3d shift(0, 0, 0);  // solve near the points: world coordinates may be large (UTM)
        for (int i = 0; i < n; ++i) shift += cv::Point3d(xo[i], yo[i], zo[i]) * (1.0 / n);
        std::vector<cv::Point3d> obj;
        std::vector<cv::Point2d> img;
        for (int i = 0; i < n; ++i) { obj.emplace_back(cv::Point3d(xo[i], yo[i], zo[i]) - shift); img.emplace_back(xi[i], yi[i]); }
        cv::Mat K(camMat(*io)), D = distCoeffs(*io);
        cv::Vec3d r, t;
        if (!cv::solvePnP(obj, img, K, D, r, t, false, cv::SOLVEPNP_SQPNP)) return -1;
        cv::solvePnPRefineLM(obj, img, K, D, r, t);
        Cam c{*io, rodrigues(r), t};
        double ssq = 0;
        for (int i = 0; i < n; ++i) {
            cv::Point2d uv;
            project(c, cv::Vec3d(obj[i]), uv);
            rx[i] = uv.x - xi[i]; ry[i] = uv.y - yi[i];
            ssq += rx[i] * rx[i] + ry[i] * ry[i];
        }
        t -= c.R * cv::Vec3d(shift);  // back to the caller's world frame
        *eo = {r[0], r[1], r[2], t[0], t[1], t[2]};
        return std::sqrt(ssq / n);
    } catch (const cv::Exception&) {
        return -1;
    }
}

EXPORT void mocalib_Triangulate(const InteriorOpenCV* lio, const ExteriorOpenCV* leo, const InteriorOpenCV* rio, const ExteriorOpenCV* reo, int n,
                                const double* xl, const double* yl, const double* xr, const double* yr, double* xo, double* yo, double* zo,
                                double* rpjerr)
{
    triangulateTwo(cam(*lio, *leo), cam(*rio, *reo), n, xl, yl, xr, yr, xo, yo, zo, rpjerr);
}

// Returns the RMS pixel reprojection error over the two images.
EXPORT double mocalib_TriangulateSP(const InteriorOpenCV* lio, const ExteriorOpenCV* leo, const InteriorOpenCV* rio, const ExteriorOpenCV* reo,
                                    double xl, double yl, double xr, double yr, double* xo, double* yo, double* zo)
{
    double e = 0;
    triangulateTwo(cam(*lio, *leo), cam(*rio, *reo), 1, &xl, &yl, &xr, &yr, xo, yo, zo, &e);
    return e;
}

EXPORT void mocalib_Reproject(const InteriorOpenCV* io, const ExteriorOpenCV* eo, int n, const double* xo, const double* yo, const double* zo,
                              double* x, double* y)
{
    if (n <= 0) return;
    std::vector<cv::Point3d> obj;
    std::vector<cv::Point2d> img;
    for (int i = 0; i < n; ++i) obj.emplace_back(xo[i], yo[i], zo[i]);
    cv::projectPoints(obj, cv::Vec3d(eo->rx, eo->ry, eo->rz), cv::Vec3d(eo->tx, eo->ty, eo->tz), cv::Mat(camMat(*io)), distCoeffs(*io), img);
    for (int i = 0; i < n; ++i) { x[i] = img[i].x; y[i] = img[i].y; }
}

// Model coordinates (the left camera's OpenCV frame) to world: X = Rᵀ(x - t) with R, t of
// abs.ToExteriorOpenCV(), the inverse of the projection CalculateImageCoords uses.
EXPORT void mocalib_Absolute(const Exterior* abs, int n, const double* xm, const double* ym, const double* zm, double* xo, double* yo, double* zo)
{
    cv::Matx33d R;
    cv::Vec3d t;
    toOpenCV(*abs, R, t);
    for (int i = 0; i < n; ++i) {
        cv::Vec3d X = R.t() * (cv::Vec3d(xm[i], ym[i], zm[i]) - t);
        xo[i] = X[0]; yo[i] = X[1]; zo[i] = X[2];
    }
}

EXPORT void mocalib_AbsoluteSP(const Exterior* abs, double xm, double ym, double zm, double* xo, double* yo, double* zo)
{
    mocalib_Absolute(abs, 1, &xm, &ym, &zm, xo, yo, zo);
}

// Least-squares intersection of n >= 2 rays from the initial point in xo, yo, zo; so = sigma0
// (pixels), sx, sy, sz = standard deviations of the point from the normal matrix.
EXPORT bool mocalib_PhotogrammetricTriangulation(const InteriorOpenCV* io, const Exterior* ex, int n, const double* xi, const double* yi,
                                                 double* xo, double* yo, double* zo, double* so, double* sx, double* sy, double* sz)
{
    if (n < 2) return false;
    try {
        std::vector<Cam> cams;
        std::vector<cv::Point2d> obs;
        for (int i = 0; i < n; ++i) { cams.push_back(cam(io[i], ex[i])); obs.emplace_back(xi[i], yi[i]); }
        cv::Vec3d X(*xo, *yo, *zo);
        cv::Mat N;
        double ssq;
        bool ok = refinePoint(cams, obs, X, N, ssq);
        if (!ok) {  // start behind a camera or no convergence: start again from the linear solution
            X = linearPoint(cams, obs);
            ok = refinePoint(cams, obs, X, N, ssq);
        }
        if (!ok) return false;
        cv::Mat Q;
        if (cv::invert(N, Q, cv::DECOMP_SVD) == 0) return false;
        double s0 = std::sqrt(ssq / (2 * n - 3));
        *xo = X[0]; *yo = X[1]; *zo = X[2];
        *so = s0;
        *sx = s0 * std::sqrt(Q.at<double>(0, 0));
        *sy = s0 * std::sqrt(Q.at<double>(1, 1));
        *sz = s0 * std::sqrt(Q.at<double>(2, 2));
        return true;
    } catch (const cv::Exception&) {
        return false;
    }
}

// Space resection from the given exterior (in/out); so = sigma0 (pixels), err = standard
// deviations of omega, phi, kappa (degrees) and Xo, Yo, Zo; rx, ry = projected minus observed.
EXPORT bool mocalib_PhotogrammetricResection(const InteriorOpenCV* io, Exterior* ex, int n, const double* xi, const double* yi,
                                             const double* xo, const double* yo, const double* zo, double* rx, double* ry, double* so,
                                             Exterior* err)
{
    if (n < 3) return false;
    try {
        cv::Vec3d shift(0, 0, 0);
        for (int i = 0; i < n; ++i) shift += cv::Vec3d(xo[i], yo[i], zo[i]) * (1.0 / n);
        double scale = 0;
        for (int i = 0; i < n; ++i) scale += cv::norm(cv::Vec3d(xo[i], yo[i], zo[i]) - cv::Vec3d(ex->Xo, ex->Yo, ex->Zo)) / n;
        double h = 1e-6 * std::max(scale, 1e-6);
        Vec p{ex->omega * DEG, ex->phi * DEG, ex->kappa * DEG, ex->Xo - shift[0], ex->Yo - shift[1], ex->Zo - shift[2]};
        auto camOf = [&](const Vec& q) {
            Exterior e{q[0] / DEG, q[1] / DEG, q[2] / DEG, q[3], q[4], q[5]};
            return cam(*io, e);
        };
        auto f = [&](const Vec& q, Vec& r) {
            Cam c = camOf(q);
            r.resize(2 * n);
            bool ok = true;
            for (int i = 0; i < n; ++i) {
                cv::Point2d uv;
                ok = project(c, cv::Vec3d(xo[i], yo[i], zo[i]) - shift, uv) && ok;
                r[2 * i] = uv.x - xi[i];
                r[2 * i + 1] = uv.y - yi[i];
            }
            return ok;
        };
        cv::Mat N, Q;
        double ssq;
        if (!levmar(f, p, {1e-7, 1e-7, 1e-7, h, h, h}, N, ssq)) return false;
        Vec r;
        if (!f(p, r) || cv::invert(N, Q, cv::DECOMP_SVD) == 0) return false;
        double s0 = n > 3 ? std::sqrt(ssq / (2 * n - 6)) : 0;
        *ex = {p[0] / DEG, p[1] / DEG, p[2] / DEG, p[3] + shift[0], p[4] + shift[1], p[5] + shift[2]};
        double sd[6];
        for (int j = 0; j < 6; ++j) sd[j] = s0 * std::sqrt(std::max(Q.at<double>(j, j), 0.0)) / (j < 3 ? DEG : 1);
        *err = {sd[0], sd[1], sd[2], sd[3], sd[4], sd[5]};
        for (int i = 0; i < n; ++i) { rx[i] = r[2 * i]; ry[i] = r[2 * i + 1]; }
        *so = s0;
        return true;
    } catch (const cv::Exception&) {
        return false;
    }
}

EXPORT void mocalib_MatchPointInit(const InteriorOpenCV* lio, const InteriorOpenCV* rio, const ExteriorOpenCV* ro, const uint8_t* limg,
                                   const uint8_t* rimg, int w, int h)
{
    std::lock_guard<std::mutex> lock(g_pairMutex);
    g_pair.left = grayFromBgrx(limg, w, h);
    g_pair.right = grayFromBgrx(rimg, w, h);
    g_pair.lio = *lio;
    g_pair.rio = *rio;
    g_pair.R = rodrigues(cv::Vec3d(ro->rx, ro->ry, ro->rz));
    g_pair.t = cv::Vec3d(ro->tx, ro->ty, ro->tz);
}

EXPORT bool mocalib_MatchPoint_LR(double xl, double yl, double* xr, double* yr)
{
    std::lock_guard<std::mutex> lock(g_pairMutex);
    auto& g = g_pair;
    return matchAlongEpipolar(g.left, g.right, g.lio, g.rio, g.R, g.t, xl, yl, *xr, *yr);
}

EXPORT bool mocalib_MatchPoint_RL(double xr, double yr, double* xl, double* yl)
{
    std::lock_guard<std::mutex> lock(g_pairMutex);
    auto& g = g_pair;
    return matchAlongEpipolar(g.right, g.left, g.rio, g.lio, g.R.t(), -(g.R.t() * g.t), xr, yr, *xl, *yl);
}

// Not called by the C#: a 15 x 15 template around (xl, yl) of the left image, searched in the
// right image within sw x sh around the same position; the match centre goes to xr, yr.
EXPORT bool mocalib_TemplateMatch(const uint8_t* limg, const uint8_t* rimg, int w, int h, int xl, int yl, int sw, int sh, int* xr, int* yr)
{
    const int r = 7;
    if (xl < r || yl < r || xl + r >= w || yl + r >= h) return false;
    cv::Mat tmpl = grayFromBgrx(limg, w, h)(cv::Rect(xl - r, yl - r, 2 * r + 1, 2 * r + 1));
    int x = xl, y = yl;
    if (!searchTemplate(tmpl, grayFromBgrx(rimg, w, h), sw, sh, x, y)) return false;
    *xr = x; *yr = y;
    return true;
}

// The form Mocalib.MatchTemplate calls: template (tw x th, 32 bpp), image (w x h, 32 bpp); the
// template centre is searched within sw x sh around (x, y), which receive the best position.
EXPORT bool mocalib_TemplateMatch2(const uint8_t* tmpl, const uint8_t* img, int w, int h, int tw, int th, int sw, int sh, int* x, int* y)
{
    if (tw <= 0 || th <= 0 || w <= 0 || h <= 0) return false;
    return searchTemplate(grayFromBgrx(tmpl, tw, th), grayFromBgrx(img, w, h), sw, sh, *x, *y);
}

// Stand-in for the detection model: nothing to load.
EXPORT bool AI_Init(const char* /*modelPath*/) { return true; }

// Stand-in for the detection model: the bright connected regions (Otsu threshold, 8-connected,
// at least 4 pixels), largest first, at most n, as class 1 with score = mean grey level / 255;
// boxes xmin, ymin, width, height. Unused entries stay zero.
EXPORT void AI_Detect(const uint8_t* img, int w, int h, int* classid, float* score, int* loc, int n)
{
    if (n <= 0) return;
    std::fill(classid, classid + n, 0);
    std::fill(score, score + n, 0.f);
    std::fill(loc, loc + 4 * n, 0);
    if (w <= 0 || h <= 0) return;
    cv::Mat gray = grayFromBgrx(img, w, h), bin, labels, stats, centroids;
    double lo, hi;
    cv::minMaxLoc(gray, &lo, &hi);
    if (hi - lo < 16) return;  // no contrast: nothing stands out
    cv::threshold(gray, bin, 0, 255, cv::THRESH_BINARY | cv::THRESH_OTSU);
    int k = cv::connectedComponentsWithStats(bin, labels, stats, centroids, 8, CV_32S);
    std::vector<double> sum(k, 0);
    for (int y = 0; y < h; ++y)
        for (int x = 0; x < w; ++x) sum[labels.at<int>(y, x)] += gray.at<uint8_t>(y, x);
    std::vector<int> order;
    for (int i = 1; i < k; ++i)
        if (stats.at<int>(i, cv::CC_STAT_AREA) >= 4) order.push_back(i);
    std::stable_sort(order.begin(), order.end(),
                     [&](int a, int b) { return stats.at<int>(a, cv::CC_STAT_AREA) > stats.at<int>(b, cv::CC_STAT_AREA); });
    for (int j = 0; j < (int)order.size() && j < n; ++j) {
        int i = order[j];
        classid[j] = 1;
        score[j] = (float)(sum[i] / stats.at<int>(i, cv::CC_STAT_AREA) / 255.0);
        loc[4 * j] = stats.at<int>(i, cv::CC_STAT_LEFT);
        loc[4 * j + 1] = stats.at<int>(i, cv::CC_STAT_TOP);
        loc[4 * j + 2] = stats.at<int>(i, cv::CC_STAT_WIDTH);
        loc[4 * j + 3] = stats.at<int>(i, cv::CC_STAT_HEIGHT);
    }
}
